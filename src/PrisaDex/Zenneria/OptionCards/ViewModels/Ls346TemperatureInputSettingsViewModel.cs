using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Ioc;
using PrisaDex.MCSPlatform.SensorCurves;
using PrisaDex.MCSPlatform.SensorCurves.ViewModels;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Interfaces;
using PrisaDex.MLInfrastructure.Types;
using PrisaDex.Zenneria.OptionCards.Settings;
using PrisaDex.Zenneria.OptionCards.Views;
using PrisaDex.Zenneria.ViewModels;

namespace PrisaDex.Zenneria.OptionCards.ViewModels
{
    /// <summary> ViewModel class for Ls346 Temperature Input Settings </summary>
    public class Ls346TemperatureInputSettingsViewModel :
        Ls346InputSettingsViewModelBase
    {
        private readonly DelegateCommand launchCurvePickerCommand;
        private readonly ICurveSelectionDialogService curveSelectionDialogService;
        private readonly ICurveMonitorService curveMonitorService;

        /// <summary> Constructor </summary>
        ///
        /// <param name="model"> The model. </param>
        public Ls346TemperatureInputSettingsViewModel(Ls346TemperatureInputSettings model) : base(model)
        {
            // Both services come from the global container, which must be set up before any of
            // these view models is built.
            curveSelectionDialogService = ContainerLocator.Container.Resolve<ICurveSelectionDialogService>();
            curveMonitorService = ContainerLocator.Container.Resolve<ICurveMonitorService>();
            // Can-execute depends on IsDriverConnected; Model_PropertyChanged re-queries it when
            // that changes.
            launchCurvePickerCommand = new DelegateCommand(LaunchCurvePicker, CanLaunchCurvePicker);

            // The enum lists raise no change notification, so they must be built before the view
            // below binds to them.
            BuildEnumLists();
            BuildAvailableRanges();
            ShowOnMonitorPaneVisible = true;
            // Created last so that its bindings read a fully set-up view model.
            InputSettingsView = new Ls346TemperatureInputDisplayView { DataContext = this };
        }

        /// <summary>
        /// Gets the launch curve picker command
        /// </summary>
        public ICommand LaunchCurvePickerCommand
        {
            get { return launchCurvePickerCommand; }
        }

        /// <summary>
        /// Gets the edit image
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage EditImage
        {
            // A new bitmap is loaded on every read.
            get { return ImageResourceLoader.LoadCallingAssemblyBitmap("EditSmall.png"); }
        }

        /// <summary> Gets or sets a value indicating whether this object is enabled. </summary>
        ///
        /// <value> true if this object is enabled, false if not. </value>
        public override bool IsEnabled
        {
            get
            {
                return TemperatureSensorType != Ls346TemperatureSensorType.Disabled;
            }
        }

        /// <summary> Gets and sets the measurement type </summary>
        ///
        /// <value> The temperature sensor type. </value>
        public Ls346TemperatureSensorType TemperatureSensorType
        {
            get => TemperatureInputSettings.TemperatureSensorType;
            set
            {
                // An unchanged value returns early, with no notifications and no compensation
                // reset.
                if (TemperatureInputSettings.TemperatureSensorType == value) return;

                TemperatureInputSettings.TemperatureSensorType = value;

                // Compensation can only be used with RTD and NTC sensors. If the user changes the sensor type, update the compensation
                // property if necessary
                if (value == Ls346TemperatureSensorType.Diode)
                    CompensationEnabled = false;

                // These derived properties depend on the sensor type. The range list is rebuilt
                // separately, in Model_PropertyChanged.
                RaisePropertyChanged(nameof(TemperatureSensorType));
                RaisePropertyChanged(nameof(SensorDataType));
                RaisePropertyChanged(nameof(CompensationOptionAllowed));
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary> Gets the sensor type display value. </summary>
        ///
        /// <value> The sensor type display value. </value>
        public string SensorTypeDisplayValue
        {
            get { return TemperatureSensorType.GetDescription(); }
        }

        /// <summary> Gets the sensor data type. </summary>
        ///
        /// <exception cref="ArgumentOutOfRangeException"> Thrown when one or more arguments are outside
        ///                                                the required range. </exception>
        ///
        /// <value> The sensor type. </value>
        public DataType? SensorDataType
        {
            get
            {
                // Any sensor type not listed here throws ArgumentOutOfRangeException, so each new
                // enum member needs a case.
                switch (TemperatureSensorType)
                {
                    case Ls346TemperatureSensorType.Disabled:
                        return null;
                    case Ls346TemperatureSensorType.PtcRtd:
                    case Ls346TemperatureSensorType.NtcRtd:
                        return DataType.Resistance;
                    case Ls346TemperatureSensorType.Diode:
                        return DataType.Voltage;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary> Gets or sets the range. NULL enables auto-range </summary>
        ///
        /// <value> The range. </value>
        public int? Range
        {
            get { return TemperatureInputSettings.Range; }
            set
            {
                // Equal values return early without notifying; SetDefaultRange relies on this.
                if (TemperatureInputSettings.Range == value)
                    return;

                TemperatureInputSettings.Range = value;
                RaisePropertyChanged(nameof(Range));
                // The model is revalidated after every range change.
                Model.ValidateModel();
            }
        }

        /// <summary> Gets the range display value </summary>
        ///
        /// <value> The range display value. </value>
        public string RangeDisplayValue
        {
            // When no entry matches, FirstOrDefault yields a default pair whose Key is null.
            // Example: Range 5 against the PtcRtd list (null, 0, 1, 2) shows null.
            get { return AvailableRanges.ToList().FirstOrDefault(r => r.Value == Range).Key; }
        }

        /// <summary> Gets or sets the curve. </summary>
        ///
        /// <remarks> 0 = default curve. 21 = custom. Otherwise, number of a loaded curve. </remarks>
        ///
        /// <value> The curve number. </value>
        public int CurveNumber
        {
            get { return TemperatureInputSettings.CurveNumber; }
            set
            {
                if (TemperatureInputSettings.CurveNumber == value)
                    return;
                TemperatureInputSettings.CurveNumber = value;
                RaisePropertyChanged(nameof(CurveNumber));
                RaisePropertyChanged(nameof(SelectedCurveDisplayValue));
                Model.ValidateModel();
            }
        }

        /// <summary>
        /// Gets the selected curve display value
        /// </summary>
        public string SelectedCurveDisplayValue
        {
            get
            {
                // Instrument curves are searched before user curves, so the first match by
                // location wins. Example: CurveNumber 22 with a user curve at 22 shows "22", a
                // tab, then its description; no match shows "[None]".
                var curve =
                    curveMonitorService.InstrumentCurves.Concat(curveMonitorService.UserCurves)
                        .FirstOrDefault(c => c.Location == CurveNumber);
                return curve != null ? $"{curve.Location}\t{curve.Description}" : "[None]";
            }
        }

        /// <summary> Gets or sets a value indicating whether the compensation enabled. </summary>
        ///
        /// <value> The compensation option. </value>
        public bool CompensationEnabled
        {
            get { return TemperatureInputSettings.CompensationEnabled; }
            set
            {
                if (TemperatureInputSettings.CompensationEnabled == value)
                    return;

                TemperatureInputSettings.CompensationEnabled = value;
                RaisePropertyChanged(nameof(CompensationEnabled));
            }
        }

        /// <summary> Gets or sets a value indicating whether this object is driver connected. </summary>
        ///
        /// <value> true if this object is driver connected, false if not. </value>
        public bool IsDriverConnected
        {
            get { return Model.IsDriverConnected; }
            set
            {
                if (Model.IsDriverConnected == value)
                    return;

                Model.IsDriverConnected = value;

                RaisePropertyChanged(nameof(IsDriverConnected));
            }
        }

        /// <summary> Compensation only applies to RTD and NTC sensors </summary>
        ///
        /// <value> The compensation option allowed. </value>
        public bool CompensationOptionAllowed
        {
            // Matches the setter of TemperatureSensorType, which turns compensation off when a
            // diode is chosen.
            get { return TemperatureSensorType != Ls346TemperatureSensorType.Diode; }
        }

        /// <summary> Gets and sets the reading type </summary>
        ///
        /// <value> The reading type. </value>
        public Ls346ReadingType ReadingType
        {
            get => TemperatureInputSettings.ReadingType;
            set
            {
                if (TemperatureInputSettings.ReadingType == value) return;
                TemperatureInputSettings.ReadingType = value;
                RaisePropertyChanged(nameof(ReadingType));
            }
        }

        /// <summary> Gets the reading type display value </summary>
        ///
        /// <value> The reading type display value. </value>
        public string ReadingTypeDisplayValue
        {
            get { return ReadingType.GetDescription(); }
        }

        /// <summary> Gets and sets the units </summary>
        ///
        /// <value> The units. </value>
        public Ls346InputUnits Units
        {
            get => TemperatureInputSettings.Units;
            set
            {
                if (TemperatureInputSettings.Units == value) return;
                TemperatureInputSettings.Units = value;
                RaisePropertyChanged(nameof(Units));
                RaisePropertyChanged(nameof(UnitsDisplayValue));
            }
        }

        /// <summary> Gets the units display value </summary>
        ///
        /// <value> The units display value. </value>
        public string UnitsDisplayValue
        {
            get { return Units.GetDescription(); }
        }

        /// <summary> Gets or sets the temperature limit. </summary>
        ///
        /// <value> The temperature limit. </value>
        public Temperature TemperatureLimit
        {
            get
            {
                var temperatureLimitInKelvin = new Temperature(TemperatureInputSettings.TemperatureLimitInKelvin, MLInfrastructure.Enums.TemperatureUnits.Kelvin);

                // Only temperature readings are converted into the display units; other reading
                // types return the stored value as Kelvin, unchanged.
                if (ReadingType != Ls346ReadingType.Temperature)
                    return temperatureLimitInKelvin;

                // Convert to units
                return temperatureLimitInKelvin.ConvertTo(Units.ToTemperatureUnits());
            }
            set
            {
                // The stored limit is always in Kelvin, whatever units the caller used.
                var temperature = value.ConvertTo(MLInfrastructure.Enums.TemperatureUnits.Kelvin);

                // A conversion that yields no value is ignored, and the stored limit is kept.
                if (!temperature.Value.HasValue) return;

                if (
                    MathHelper.AreEqual(TemperatureInputSettings.TemperatureLimitInKelvin, temperature.Value.Value)
                )
                    return;

                TemperatureInputSettings.TemperatureLimitInKelvin = temperature.Value.Value;
                RaisePropertyChanged(nameof(TemperatureLimit));
            }
        }

        /// <summary> Gets or sets a value indicating whether the filter enabled. </summary>
        ///
        /// <value> The filter enabled. </value>
        public bool FilterEnabled
        {
            get { return TemperatureInputSettings.FilterEnabled; }
            set
            {
                if (TemperatureInputSettings.FilterEnabled == value)
                    return;
                TemperatureInputSettings.FilterEnabled = value;
                RaisePropertyChanged(nameof(FilterEnabled));
                Model.ValidateModel();
            }
        }

        /// <summary> Gets or sets the filter points. </summary>
        ///
        /// <value> The filter points. </value>
        public int FilterPoints
        {
            get { return TemperatureInputSettings.FilterPoints; }
            set
            {
                if (TemperatureInputSettings.FilterPoints == value)
                    return;
                TemperatureInputSettings.FilterPoints = value;
                RaisePropertyChanged(nameof(FilterPoints));
                Model.ValidateModel();
            }
        }

        /// <summary> Gets or sets the filter window. </summary>
        ///
        /// <value> The filter window. </value>
        public int FilterWindowSize
        {
            get { return TemperatureInputSettings.FilterWindowSize; }
            set
            {
                if (TemperatureInputSettings.FilterWindowSize == value)
                    return;
                TemperatureInputSettings.FilterWindowSize = value;
                RaisePropertyChanged(nameof(FilterWindowSize));
                Model.ValidateModel();
            }
        }

        /// <summary> Gets or sets a value indicating whether the alarm enabled. </summary>
        ///
        /// <value> The alarm enabled. </value>
        public bool AlarmEnabled
        {
            get { return TemperatureInputSettings.AlarmEnabled; }
            set
            {
                if (TemperatureInputSettings.AlarmEnabled == value)
                    return;
                TemperatureInputSettings.AlarmEnabled = value;
                RaisePropertyChanged(nameof(AlarmEnabled));
                Model.ValidateModel();
            }
        }

        /// <summary> Gets or sets the alarm high limit. </summary>
        ///
        /// <value> The alarm high limit. </value>
        public double AlarmHighLimit
        {
            get { return TemperatureInputSettings.AlarmHighLimit; }
            set
            {
                if (MathHelper.AreEqual(TemperatureInputSettings.AlarmHighLimit, value)) return;
                TemperatureInputSettings.AlarmHighLimit = value;
                RaisePropertyChanged(nameof(AlarmHighLimit));
                RaisePropertyChanged(nameof(AlarmHighLimitDisplayValue));
                Model.ValidateModel();
            }
        }

        /// <summary> Gets the alarm high limit display value </summary>
        ///
        /// <value> The alarm high limit display value. </value>
        public string AlarmHighLimitDisplayValue
        {
            get { return $"{AlarmHighLimit} V"; }
        }

        /// <summary> Gets or sets the alarm low limit. </summary>
        ///
        /// <value> The alarm low limit. </value>
        public double AlarmLowLimit
        {
            get { return TemperatureInputSettings.AlarmLowLimit; }
            set
            {
                if (MathHelper.AreEqual(TemperatureInputSettings.AlarmLowLimit, value)) return;
                TemperatureInputSettings.AlarmLowLimit = value;
                RaisePropertyChanged(nameof(AlarmLowLimit));
                RaisePropertyChanged(nameof(AlarmLowLimitDisplayValue));
                Model.ValidateModel();
            }
        }

        /// <summary> Gets the alarm low limit display value </summary>
        ///
        /// <value> The alarm low limit display value. </value>
        public string AlarmLowLimitDisplayValue
        {
            get { return $"{AlarmLowLimit} V"; }
        }

        /// <summary> Gets or sets the alarm deadband. </summary>
        ///
        /// <value> The alarm deadband. </value>
        public double AlarmDeadband
        {
            get { return TemperatureInputSettings.AlarmDeadband; }
            set
            {
                if (MathHelper.AreEqual(TemperatureInputSettings.AlarmDeadband, value)) return;
                TemperatureInputSettings.AlarmDeadband = value;
                RaisePropertyChanged(nameof(AlarmDeadband));
                RaisePropertyChanged(nameof(AlarmDeadbandDisplayValue));
                Model.ValidateModel();
            }
        }

        /// <summary> Gets the alarm deadband display value </summary>
        ///
        /// <value> The alarm deadband display value. </value>
        public string AlarmDeadbandDisplayValue
        {
            get { return $"{AlarmDeadband} V"; }
        }

        /// <summary> Gets or sets a value indicating whether the alarm latch enabled. </summary>
        ///
        /// <value> The alarm latch enabled. </value>
        public bool AlarmLatchEnabled
        {
            get { return TemperatureInputSettings.AlarmLatchEnabled; }
            set
            {
                if (TemperatureInputSettings.AlarmLatchEnabled == value)
                    return;
                TemperatureInputSettings.AlarmLatchEnabled = value;
                RaisePropertyChanged(nameof(AlarmLatchEnabled));
            }
        }

        /// <summary> Gets or sets a value indicating whether the alarm audible. </summary>
        ///
        /// <value> The alarm audible. </value>
        public bool AlarmAudible
        {
            get { return TemperatureInputSettings.AlarmAudible; }
            set
            {
                if (TemperatureInputSettings.AlarmAudible == value)
                    return;
                TemperatureInputSettings.AlarmAudible = value;
                RaisePropertyChanged(nameof(AlarmAudible));
            }
        }

        /// <summary> Gets or sets a value indicating whether the alarm visible. </summary>
        ///
        /// <value> The alarm visible. </value>
        public bool AlarmVisible
        {
            get { return TemperatureInputSettings.AlarmVisible; }
            set
            {
                if (TemperatureInputSettings.AlarmVisible == value)
                    return;
                TemperatureInputSettings.AlarmVisible = value;
                RaisePropertyChanged(nameof(AlarmVisible));
            }
        }

        /// <summary> Gets the available sensor types. </summary>
        ///
        /// <value> The available sensor types. </value>
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableSensorTypes { get; private set; }

        /// <summary> Gets a value indicating whether the sensor enabled. </summary>
        ///
        /// <value> true if sensor enabled, false if not. </value>
        public bool SensorEnabled => TemperatureSensorType != Ls346TemperatureSensorType.Disabled;
        /// <summary> Gets the available ranges. </summary>
        ///
        /// <value> The available ranges. </value>
        public IReadOnlyCollection<KeyValuePair<string, int?>> AvailableRanges { get; private set; }

        /// <summary> Gets the available reading types. </summary>
        ///
        /// <value> The available reading types. </value>
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableReadingTypes { get; private set; }

        /// <summary> Gets the available units. </summary>
        ///
        /// <value> The available units. </value>
        public IReadOnlyCollection<KeyValuePair<string, Enum>> AvailableUnits { get; private set; }

        private Ls346TemperatureInputSettings TemperatureInputSettings
        {
            // The cast holds because the constructor only accepts Ls346TemperatureInputSettings as
            // the model.
            get { return (Ls346TemperatureInputSettings) Model; }
        }

        protected override void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Mirrors model changes onto the view-model properties, so changes made on the model
            // outside this view model still refresh the bindings.
            base.Model_PropertyChanged(sender, e);

            if(e.PropertyName == nameof(Ls346TemperatureInputSettings.CurveNumber))
            {
                RaisePropertyChanged(nameof(CurveNumber));
                RaisePropertyChanged(nameof(SelectedCurveDisplayValue));
            }

            if (e.PropertyName == nameof(Ls346TemperatureInputSettings.TemperatureSensorType))
            {
                RaisePropertyChanged(nameof(SensorDataType));
                RaisePropertyChanged(nameof(SensorTypeDisplayValue));

                // The range list for the new sensor type is rebuilt before a default Range is set,
                // so the combobox can find the selected item.
                BuildAvailableRanges();
                SetDefaultRange();
            }

            if (e.PropertyName == nameof(Ls346TemperatureInputSettings.AutoRangeEnabled))
            {
                RaisePropertyChanged(nameof(Range));
                RaisePropertyChanged(nameof(RangeDisplayValue));
            }

            if (e.PropertyName == nameof(Ls346TemperatureInputSettings.Range))
            {
                RaisePropertyChanged(nameof(Range));
                RaisePropertyChanged(nameof(RangeDisplayValue));
            }

            if (e.PropertyName == nameof(TemperatureInputSettings.IsDriverConnected))
            {
                RaisePropertyChanged(nameof(IsDriverConnected));
                // CanLaunchCurvePicker reads IsDriverConnected, so the command's enabled state
                // must be re-queried here.
                launchCurvePickerCommand.RaiseCanExecuteChanged();
            }

            if (e.PropertyName == nameof(Ls346TemperatureInputSettings.Units))
            {
                RaisePropertyChanged(nameof(Units));
                RaisePropertyChanged(nameof(UnitsDisplayValue));

                // If user switches units, update the temperature limit textbox.
                RaisePropertyChanged(nameof(TemperatureLimit));
            }

            if (e.PropertyName == nameof(Ls346TemperatureInputSettings.ReadingType))
            {
                RaisePropertyChanged(nameof(ReadingType));
                RaisePropertyChanged(nameof(ReadingTypeDisplayValue));

                // If user changes Reading type, update the temperature limit textbox.
                RaisePropertyChanged(nameof(TemperatureLimit));
            }

            if (e.PropertyName == nameof(Ls346TemperatureInputSettings.TemperatureLimitInKelvin))
            {
                RaisePropertyChanged(nameof(TemperatureLimit));
            }

            if (e.PropertyName == nameof(TemperatureInputSettings.FilterEnabled))
            {
                RaisePropertyChanged(nameof(FilterEnabled));
            }

            if (e.PropertyName == nameof(TemperatureInputSettings.FilterPoints))
            {
                RaisePropertyChanged(nameof(FilterPoints));
            }

            if (e.PropertyName == nameof(TemperatureInputSettings.FilterWindowSize))
            {
                RaisePropertyChanged(nameof(FilterWindowSize));
            }

            if (e.PropertyName == nameof(TemperatureInputSettings.AlarmEnabled))
            {
                RaisePropertyChanged(nameof(AlarmEnabled));
            }

            if (e.PropertyName == nameof(TemperatureInputSettings.AlarmHighLimit))
            {
                RaisePropertyChanged(nameof(AlarmHighLimit));
                RaisePropertyChanged(nameof(AlarmHighLimitDisplayValue));
            }

            if (e.PropertyName == nameof(TemperatureInputSettings.AlarmLowLimit))
            {
                RaisePropertyChanged(nameof(AlarmLowLimit));
                RaisePropertyChanged(nameof(AlarmLowLimitDisplayValue));
            }

            if (e.PropertyName == nameof(TemperatureInputSettings.AlarmDeadband))
            {
                RaisePropertyChanged(nameof(AlarmDeadband));
                RaisePropertyChanged(nameof(AlarmDeadbandDisplayValue));
            }

            if (e.PropertyName == nameof(TemperatureInputSettings.AlarmLatchEnabled))
            {
                RaisePropertyChanged(nameof(AlarmLatchEnabled));
            }

            if (e.PropertyName == nameof(TemperatureInputSettings.AlarmAudible))
            {
                RaisePropertyChanged(nameof(AlarmAudible));
            }

            if (e.PropertyName == nameof(TemperatureInputSettings.AlarmVisible))
            {
                RaisePropertyChanged(nameof(AlarmVisible));
            }
        }

        /// <summary> Launch curve picker can execute. </summary>
        ///
        /// <returns> true if it succeeds, false if it fails. </returns>
        private bool CanLaunchCurvePicker()
        {
            return IsDriverConnected;
        }

        /// <summary>
        /// Launches the curve picker
        /// </summary>
        private void LaunchCurvePicker()
        {
            // A null result means nothing was chosen.
            var result = curveSelectionDialogService.LaunchCurveSelectionDialog(AvailableSensorTypes, IsDriverConnected);

            // None
            if(result == null) return;

            // A user curve was selected
            if (result.CurveImportResult != null)
            {
                // The new curve goes to the index of the first blank user curve, plus 21
                int index = 21;
                // Example: with no user curves the new curve goes to 21; with four user curves
                // whose first empty one is at position 2, it goes to 23.
                if (curveMonitorService.UserCurves.Count > 0)
                {
                    var emptyCurve = curveMonitorService.UserCurves.FirstOrDefault(c => c.OriginalCurve == null);
                    if (emptyCurve == null)
                    {
                        // Every user location is taken, so nothing is added and CurveNumber stays
                        // as it was.
                        ContainerLocator.Container.Resolve<ICommonDialogService>().ShowErrorDialog(this, "Curve Import", "No user curve location is free.");
                        return;
                    }

                    // A user curve at position p sits at curve location p + 21.
                    index = curveMonitorService.UserCurves.IndexOf(emptyCurve) + 21;
                }

                var newCurve = new CurveViewModel(index, result.CurveImportResult);
                // The curve is added before CurveNumber is set, so SelectedCurveDisplayValue,
                // refreshed by that setter, already finds it.
                curveMonitorService.AddUserCurve(newCurve);
                CurveNumber = index;
            }
            else
            {
                // A curve that is loaded in the instrument or user curve was selected
                if (result.ExistingCurveResult != null)
                {
                    CurveNumber = result.ExistingCurveResult.Location;
                }
                else
                {
                    // The cast expects a Ls346TemperatureSensorType value; anything else throws
                    // InvalidCastException.
                    if (result.SelectedNoCurveSensorType.Value != null) 
                    {
                        // The curve is cleared before the sensor type changes. The type change
                        // then rebuilds the ranges and resets Range through Model_PropertyChanged.
                        CurveNumber = 0; // no curve
                        TemperatureSensorType = (Ls346TemperatureSensorType)result.SelectedNoCurveSensorType.Value;
                    }
                }
            }
        }

        private void BuildEnumLists()
        {
            AvailableSensorTypes = typeof(Ls346TemperatureSensorType).ToKeyValueList();
            AvailableReadingTypes = typeof(Ls346ReadingType).ToKeyValueList();
            AvailableUnits = typeof(Ls346InputUnits).ToKeyValueList();
        }

        private void BuildAvailableRanges()
        {
            // Each value is the range index written to Range, and null stands for auto range.
            // Diode offers no auto range, and the disabled list maps an empty label to 0.
            switch (TemperatureSensorType)
            {
                case Ls346TemperatureSensorType.Diode:
                    AvailableRanges = new List<KeyValuePair<string, int?>>
                    {
                        new KeyValuePair<string, int?>(Ls346DiodeInputRange.R2_5V.GetDescription(), 0)
                    };
                    break;
                case Ls346TemperatureSensorType.PtcRtd:
                    AvailableRanges= new List<KeyValuePair<string, int?>>
                    {
                        new KeyValuePair<string, int?>("Auto range", null),
                        new KeyValuePair<string, int?>(Ls346PtcInputRange.R10.GetDescription(), 0),
                        new KeyValuePair<string, int?>(Ls346PtcInputRange.R100.GetDescription(), 1),
                        new KeyValuePair<string, int?>(Ls346PtcInputRange.R1000.GetDescription(), 2)
                    };
                    break;
                case Ls346TemperatureSensorType.NtcRtd:
                    AvailableRanges = new List<KeyValuePair<string, int?>>
                    {
                        new KeyValuePair<string, int?>("Auto range", null),
                        new KeyValuePair<string, int?>(Ls346NtcInputRange.R100.GetDescription(), 0),
                        new KeyValuePair<string, int?>(Ls346NtcInputRange.R300.GetDescription(), 1),
                        new KeyValuePair<string, int?>(Ls346NtcInputRange.R1000.GetDescription(), 2),
                        new KeyValuePair<string, int?>(Ls346NtcInputRange.R3000.GetDescription(), 3),
                        new KeyValuePair<string, int?>(Ls346NtcInputRange.R10000.GetDescription(), 4),
                        new KeyValuePair<string, int?>(Ls346NtcInputRange.R30000.GetDescription(), 5),
                        new KeyValuePair<string, int?>(Ls346NtcInputRange.R100000.GetDescription(), 6),
                    };
                    break;
                case Ls346TemperatureSensorType.Disabled:
                default:
                    AvailableRanges = new List<KeyValuePair<string, int?>>
                    {
                        new KeyValuePair<string, int?>(string.Empty, 0),
                        new KeyValuePair<string, int?>("Auto range", null),
                    };
                    break;
            }

            // The lists are replaced rather than changed, so the bound controls and their
            // selections need these notifications to refresh.
            RaisePropertyChanged(nameof(SensorEnabled));
            RaisePropertyChanged(nameof(AvailableRanges));
            RaisePropertyChanged(nameof(Range));
            RaisePropertyChanged(nameof(RangeDisplayValue));
        }

        private void SetDefaultRange()
        {
            // If a range is selected before the available range list gets repopulated, there will be no item selected in the combobox.
            // Setting it to null prompts it to refresh itself instead.
            switch (TemperatureSensorType)
            {
                case Ls346TemperatureSensorType.Diode:
                    // Diode has no auto-range entry, so the range stays at 0.
                    Range = 0;
                    break;
                case Ls346TemperatureSensorType.PtcRtd:
                    // Setting 0 first makes the following null a real change. The Range setter
                    // returns early on an equal value, so without this step an already-null Range
                    // would raise no notification and the refreshed combobox would show no
                    // selection.
                    Range = 0;
                    Range = null;
                    break;
                case Ls346TemperatureSensorType.NtcRtd:
                    Range = 0;
                    Range = null;
                    break;
                case Ls346TemperatureSensorType.Disabled:
                default:
                    Range = 0;
                    Range = null;
                    break;
            }
        }
    }
}
