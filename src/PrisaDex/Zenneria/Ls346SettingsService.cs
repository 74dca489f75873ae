/*
 * Fills an Ls346Settings object from an LS346 driver. A simulated driver only gets its option
 * cards and user curves from the simulator settings. A real driver is asked for its option cards,
 * then each user curve location is read. After that, SCPI queries for every temperature input and
 * then for every output are registered on builders from the injected factory. Each response
 * callback writes its parsed fields into the matching settings object. The order matters: the
 * input queries read SelectedOptionCards after the cards are stored, and the setpoint callback for
 * outputs uses input units from the batch run before it.
 */
using System;
using System.Linq;
using PrisaDex.Zenneria.Enums;
using PrisaDex.Zenneria.OptionCards;
using PrisaDex.Zenneria.OptionCards.Settings;
using PrisaDex.MCSPlatform.SensorCurves;
using PrisaDex.MLInfrastructure;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.Drivers;

namespace PrisaDex.Zenneria
{
    /// <summary>
    /// The settings service for the LS346. Used to collect the settings from the instrument, if connected.
    /// </summary>
    public class Ls346SettingsService : ILs346SettingsService
    {
        #region Fields
        #region Private Fields
        /// <summary>
        /// The factory is called once per batch, so input and output queries go to separate
        /// builders.
        /// </summary>
        private readonly Func<IScpiQueryBuilder> scpiQueryBuilderFactory;
        #endregion //Private Fields
        #endregion //Fields

        #region Constructor
        public Ls346SettingsService(Func<IScpiQueryBuilder> scpiQueryBuilderFactory)
        {
            this.scpiQueryBuilderFactory = scpiQueryBuilderFactory;
        }
        #endregion //Constructor

        #region Properties

        #region Public Properties

        #region MonitorPaneTemplate
        public IMonitorPaneTemplate MonitorPaneTemplate { get; set; }
        #endregion MonitorPaneTemplate

        #endregion //Public Properties

        #endregion //Properties

        #region Methods

        #region Public Methods

        /// <summary>
        /// Populates the settings with data read from a connected instrument.
        /// </summary>
        /// <param name="settings">Ls346 settings.</param>
        /// <param name="driver">Ls346Driver</param>
        /// <returns><see cref="bool"/> true or false.</returns>
        public bool ReadSettingsFromInstrument(Ls346Settings settings, ILs346Driver driver)
        {
            // for simulator
            if (driver.IsSimulated)
            {
                // On the simulated path no input or output queries are sent, so those settings
                // keep their current values.
                settings.Ls346SimulatorSettings.ApplyToSettings(settings);

                return true;
            }

            // CARDS?
            bool GetCards()
            {
                // The reply is expected to hold at least four comma-separated fields, which map in
                // order to slots E, F, G and H; any further fields are ignored.
                var optionCardsArray = driver.Query("CARDS?").Split(',');

                settings.OptionCardE = optionCardsArray[0].FromScpi<Ls346OptionCard>();
                settings.OptionCardF = optionCardsArray[1].FromScpi<Ls346OptionCard>();
                settings.OptionCardG = optionCardsArray[2].FromScpi<Ls346OptionCard>();
                settings.OptionCardH = optionCardsArray[3].FromScpi<Ls346OptionCard>();

                return true;
            }

            void GetSensorCurves()
            {
                // Clearing first means curves no longer present on the instrument do not linger.
                settings.UserCurves.Clear();
                // The location range is inclusive at both ends; locations where ReadCurve returns
                // null get no entry, so keys are only occupied locations.
                for (var curveNumber = driver.FirstUserCurveLocation; curveNumber <= driver.LastUserCurveLocation; curveNumber++)
                {
                    var curve = driver.ReadCurve(curveNumber);

                    if (curve != null)
                    {
                        settings.UserCurves.Add(curveNumber, curve);
                    }
                }
            }

            void BuildTemperatureInputSettingsQueries()
            {
                // Registers five queries for one input, each addressed by the input's channel,
                // with a parsing callback and an empty second action; the builder is passed by ref
                // but not reassigned here.
                void AddTemperatureInputSettingsQueries(Ls346TemperatureInputSettings temperatureInputSettings, ref IScpiQueryBuilder queryBuilder)
                {
                    queryBuilder.RegisterQuery($"INTYPE? {temperatureInputSettings.Input}", response =>
                    {
                        var responseArray = response.Split(',');

                        temperatureInputSettings.TemperatureSensorType = responseArray[0].FromScpi<Ls346TemperatureSensorType>();

                        // A disabled sensor returns after the type, so autorange, range,
                        // compensation and units keep their previous values.
                        if (temperatureInputSettings.TemperatureSensorType == Ls346TemperatureSensorType.Disabled) return;

                        temperatureInputSettings.AutoRangeEnabled = responseArray[1].FromScpi();

                        // Field 2 is parsed with the range enum that matches the sensor type and
                        // then stored as an int, so Range means different things for each type;
                        // any type other than Disabled, Diode, NtcRtd or PtcRtd throws inside the
                        // callback.
                        switch (temperatureInputSettings.TemperatureSensorType)
                        {
                            case Ls346TemperatureSensorType.Diode:
                                {
                                    var range = responseArray[2].FromScpi<Ls346DiodeInputRange>();
                                    temperatureInputSettings.Range = (int) range;
                                    break;
                                }
                            case Ls346TemperatureSensorType.NtcRtd:
                                {
                                    var range = responseArray[2].FromScpi<Ls346NtcInputRange>();
                                    temperatureInputSettings.Range = (int) range;
                                    break;
                                }
                            case Ls346TemperatureSensorType.PtcRtd:
                                {
                                    var range = responseArray[2].FromScpi<Ls346PtcInputRange>();
                                    temperatureInputSettings.Range = (int) range;
                                    break;
                                }
                            default:
                                throw new InvalidOperationException($"Unexpected sensor type {temperatureInputSettings.TemperatureSensorType}.");
                        }

                        // Fields 3 and 4 follow the range, giving at least five fields for an
                        // enabled sensor.
                        temperatureInputSettings.CompensationEnabled = responseArray[3].FromScpi();
                        temperatureInputSettings.Units = responseArray[4].FromScpi<Ls346InputUnits>();
                    }, () => { });

                    queryBuilder.RegisterQuery($"INCRV? {temperatureInputSettings.Input}", response =>
                    {
                        temperatureInputSettings.CurveNumber = response.ScpiConvert<int>();
                    }, () => { });

                    queryBuilder.RegisterQuery($"TLIMIT? {temperatureInputSettings.Input}", response =>
                    {
                        temperatureInputSettings.TemperatureLimitInKelvin = response.ScpiConvert<double>();
                    }, () => { });

                    // FILTER? replies are read as three fields in the order enable flag, point
                    // count, window size.
                    queryBuilder.RegisterQuery($"FILTER? {temperatureInputSettings.Input}", response =>
                    {
                        var responseArray = response.Split(',');

                        temperatureInputSettings.FilterEnabled = responseArray[0].FromScpi();
                        temperatureInputSettings.FilterPoints = responseArray[1].ScpiConvert<int>();
                        temperatureInputSettings.FilterWindowSize = responseArray[2].ScpiConvert<int>();
                    }, () => { });

                    // ALARM? replies are read as seven fields: enable, high limit, low limit,
                    // deadband, latch, audible and visible.
                    queryBuilder.RegisterQuery($"ALARM? {temperatureInputSettings.Input}", response =>
                    {
                        var responseArray = response.Split(',');

                        temperatureInputSettings.AlarmEnabled = responseArray[0].FromScpi();
                        temperatureInputSettings.AlarmHighLimit = responseArray[1].ScpiConvert<double>();
                        temperatureInputSettings.AlarmLowLimit = responseArray[2].ScpiConvert<double>();
                        temperatureInputSettings.AlarmDeadband = responseArray[3].ScpiConvert<double>();
                        temperatureInputSettings.AlarmLatchEnabled = responseArray[4].FromScpi();
                        temperatureInputSettings.AlarmAudible = responseArray[5].FromScpi();
                        temperatureInputSettings.AlarmVisible = responseArray[6].FromScpi();

                    }, () => { });
                }

                // One builder collects the queries for all inputs: the base inputs first, then
                // those on option cards.
                var queryBuilder = scpiQueryBuilderFactory();
                foreach (var baseInputSettings in settings.BaseInputSettings)
                {
                    AddTemperatureInputSettingsQueries(baseInputSettings, ref queryBuilder);
                }

                // Empty card slots are skipped here, and cards with no input collection are
                // skipped inside the loop.
                var availableOptionCards = settings.SelectedOptionCards.Values.Where(card => card != null);
                foreach (var optionCard in availableOptionCards)
                {
                    if (optionCard.InputSettingsCollection == null) continue;

                    // OfType keeps only temperature inputs, so other input kinds on a card are not
                    // queried.
                    var optionCardTemperatureInputSettings = optionCard.InputSettingsCollection.OfType<Ls346TemperatureInputSettings>();
                    foreach (var optionCardSettings in optionCardTemperatureInputSettings)
                    {
                        AddTemperatureInputSettingsQueries(optionCardSettings, ref queryBuilder);
                    }
                }

                // The whole input batch runs here, before any output query is built.
                queryBuilder.ExecuteQuery(driver);
            }

            void BuildTemperatureOutputSettingsQueries()
            {
                void AddOutputSettingsQueries(Ls346OutputSettings outputSetting, ref IScpiQueryBuilder queryBuilder)
                {
                    // Outputs are addressed by the integer value of their Ls346OutputChannel.
                    queryBuilder.RegisterQuery($"OUTMODE? {(int) outputSetting.Output}", response =>
                    {
                        var responseArray = response.Split(',');

                        outputSetting.OutputMode = responseArray[0].FromScpi<Ls346OutputMode>();
                        // The second field depends on the mode: in mirroring mode it names the
                        // output being mirrored and Input keeps its previous value; otherwise it
                        // names the controlling input.
                        if (outputSetting.OutputMode == Ls346OutputMode.Mirroring)
                        {
                            outputSetting.MirrorOutput = responseArray[1].FromScpi<Ls346OutputChannel>();
                        }
                        else
                        {
                            outputSetting.Input = responseArray[1].FromScpi<Ls346InputChannel>();
                        }

                        outputSetting.PowerUpEnabled = responseArray[2].FromScpi();
                    }, () => { });

                    // Heater queries are sent only for channels ordered at or before Heater4 in
                    // the enum; later channels get just OUTMODE?, MOUT? and PID?.
                    if (outputSetting.Output <= Ls346OutputChannel.Heater4)
                    {
                        queryBuilder.RegisterQuery($"HTRSET? {(int) outputSetting.Output}", response =>
                        {
                            var responseArray = response.Split(',');

                            outputSetting.HeaterResistance = responseArray[0].ScpiConvert<double>();
                            outputSetting.MaxOutput = responseArray[1].ScpiConvert<double>();
                            outputSetting.OutputUnits = responseArray[2].FromScpi<Ls346OutputUnits>();
                        }, () => { });

                        queryBuilder.RegisterQuery($"RANGE? {(int) outputSetting.Output}", response =>
                        {
                            outputSetting.Range = response.FromScpi<Ls346HeaterRange>();
                        }, () => { });

                        queryBuilder.RegisterQuery($"HTRLIM? {(int) outputSetting.Output}", response =>
                        {
                            var responseArray = response.Split(',');

                            outputSetting.ShortOpenProtectionEnabled = responseArray[0].FromScpi();
                            outputSetting.ShortResistanceLimit = responseArray[1].ScpiConvert<double>();
                            outputSetting.OpenResistanceLimit = responseArray[2].ScpiConvert<double>();
                        }, () => { });

                        queryBuilder.RegisterQuery($"SETP? {(int) outputSetting.Output}", response =>
                        {
                            // Depends on outputSetting.Input, which the OUTMODE? callback
                            // registered earlier in this same batch sets.
                            if (outputSetting.Input == Ls346InputChannel.None) return;

                            // Searches the base inputs first, then temperature inputs on selected
                            // cards, and takes the first whose channel matches; its Units came
                            // from the input batch already executed.
                            var inputSettings = settings.BaseInputSettings
                                .Concat(settings.SelectedOptionCards.Values.Where(card => card?.InputSettingsCollection != null)
                                    .SelectMany(card => card.InputSettingsCollection.OfType<Ls346TemperatureInputSettings>()))
                                .FirstOrDefault(s => s.Input == outputSetting.Input);
                            // With no matching input, or with Input set to None, the setpoint
                            // keeps its previous value rather than taking a unit-less one.
                            if (inputSettings == null) return;
                            outputSetting.TemperatureSetpoint = new Temperature(response.ScpiConvert<double>(), inputSettings.Units.ToTemperatureUnits());
                        }, () => { });
                    }

                    // MOUT? and PID? are registered for every output, heater or not.
                    queryBuilder.RegisterQuery($"MOUT? {(int) outputSetting.Output}", response =>
                    {
                        outputSetting.ManualOutput = response.ScpiConvert<double>();
                    }, () => { });

                    queryBuilder.RegisterQuery($"PID? {(int) outputSetting.Output}", response =>
                    {
                        var responseArray = response.Split(',');

                        outputSetting.Proportional = responseArray[0].ScpiConvert<double>();
                        outputSetting.Integral = responseArray[1].ScpiConvert<double>();
                        outputSetting.Derivative = responseArray[2].ScpiConvert<double>();
                    }, () => { });
                }

                // A fresh builder keeps the output queries apart from the input batch that has
                // already run.
                var queryBuilder = scpiQueryBuilderFactory();
                foreach (var outputSetting in settings.AvailableOutputSettings)
                {
                    AddOutputSettingsQueries(outputSetting, ref queryBuilder);
                }

                queryBuilder.ExecuteQuery(driver);
            }

            // Cards come first because the input batch walks SelectedOptionCards, and inputs come
            // before outputs because SETP? needs the input units.
            if (!GetCards()) return false;
            GetSensorCurves();
            BuildTemperatureInputSettingsQueries();
            BuildTemperatureOutputSettingsQueries();


            return true;
        }

        #endregion //Public Methods
        #endregion //Methods
    }
}
