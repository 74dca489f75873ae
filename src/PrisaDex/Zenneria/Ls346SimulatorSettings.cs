/*
 * Stores a serializable simulated LS346 configuration: four option card slots that start as None,
 * and a dictionary of user curves pre-filled with six synthetic curves when constructed.
 * ApplyToSettings writes the cards and curves into a live Ls346Settings, which the settings
 * service does instead of querying a simulated driver. Copy and Equals cover the same members: the
 * four cards and the curve dictionary.
 */
using System.Globalization;
using System.Runtime.Serialization;
using PrisaDex.MCSPlatform.SensorCurves;

namespace PrisaDex.Zenneria
{
    [DataContract(Namespace = "")]
    public sealed class Ls346SimulatorSettings
    {
        #region Constructor

        /// <summary>
        /// DataContractSerializer creates instances without calling this constructor, so a
        /// deserialized object gets its cards and curves only from the serialized data.
        /// </summary>
        public Ls346SimulatorSettings()
        {
            OptionCardE = Ls346OptionCard.None;
            OptionCardF = Ls346OptionCard.None;
            OptionCardG = Ls346OptionCard.None;
            OptionCardH = Ls346OptionCard.None;

            SimulatorUserCurves = new CurveDictionary();
            PopulateSimulatorUserCurves();
        }

        #endregion //Constructor


        #region Properties

        #region Public Properties

        #region OptionCardE

        [DataMember]
        public Ls346OptionCard OptionCardE { get; set; }

        #endregion //OptionCardE

        #region OptionCardF

        [DataMember]
        public Ls346OptionCard OptionCardF { get; set; }

        #endregion //OptionCardF

        #region OptionCardG

        [DataMember]
        public Ls346OptionCard OptionCardG { get; set; }

        #endregion //OptionCardG

        #region OptionCardH

        [DataMember]
        public Ls346OptionCard OptionCardH { get; set; }

        #endregion //OptionCardH

        #region SimulatorUserCurves

        [DataMember]
        public CurveDictionary SimulatorUserCurves { get; private set; }

        #endregion //SimulatorUserCurves


        #endregion //Public Properties

        #endregion //Properties


        #region Methods

        #region Public Methods

        /// <summary>
        /// Applies the simulated data to actual Ls346 settings.
        /// </summary>
        /// <param name="settings">The actual Ls346 settings to apply this simulated data to.</param>
        public void ApplyToSettings(Ls346Settings settings)
        {
            settings.OptionCardE = OptionCardE;
            settings.OptionCardF = OptionCardF;
            settings.OptionCardG = OptionCardG;
            settings.OptionCardH = OptionCardH;

            // Existing user curves are dropped and replaced by the simulator's entries under the
            // same curve numbers.
            settings.UserCurves.Clear();
            foreach (var kvp in SimulatorUserCurves)
            {
                settings.UserCurves.Add(kvp.Key, kvp.Value);
            }
        }
        public Ls346SimulatorSettings Copy()
        {
            // The constructor builds the six default curves here, but they are then replaced by
            // the copy taken from this instance.
            var copy = new Ls346SimulatorSettings();

            void CopyOptionCardSettings()
            {
                copy.OptionCardE = OptionCardE;
                copy.OptionCardF = OptionCardF;
                copy.OptionCardG = OptionCardG;
                copy.OptionCardH = OptionCardH;
            }

            CopyOptionCardSettings();

            copy.SimulatorUserCurves = SimulatorUserCurves.Copy();
            return copy;
        }

        /// <summary>
        /// Determines whether the other object holds the same simulated settings.
        /// </summary>
        public override bool Equals(object other)
        {
            // Any non-Ls346SimulatorSettings value, including null, compares unequal.
            if (!(other is Ls346SimulatorSettings otherLs346SimulatorSettings))
            {
                return false;
            }

            if (ReferenceEquals(this, otherLs346SimulatorSettings))
            {
                return true;
            }

            var equals = OptionCardE == otherLs346SimulatorSettings.OptionCardE;
            equals &= OptionCardF == otherLs346SimulatorSettings.OptionCardF;
            equals &= OptionCardG == otherLs346SimulatorSettings.OptionCardG;
            equals &= OptionCardH == otherLs346SimulatorSettings.OptionCardH;
            // The curve dictionaries are compared only when all four card slots already match.
            if (equals)
            {
                equals &= SimulatorUserCurves.Equals(otherLs346SimulatorSettings.SimulatorUserCurves);
            }

            return equals;
        }

        #endregion //Public Methods


        #region Private Methods

        private void PopulateSimulatorUserCurves()
        {
            // Builds one curve and stores it under curveNumber: Limit is the ending temperature as
            // an invariant-culture string, and the serial number is twice the curve number, so
            // curve 23 gets "46".
            void BuildSimulatedCurve(int curveNumber, double startingTemperature, double endingTemperature, int numberOfPoints, CurveFormats format)
            {
                var curve = new Curve
                {
                    Format = format,
                    Limit = endingTemperature.ToString(CultureInfo.InvariantCulture),
                    Name = string.Format("Simulated Curve {0}", curveNumber),
                    SerialNumber = (2 * curveNumber).ToString()
                };

                void BuildBreakpoints()
                {
                    var currentTemperature = endingTemperature;
                    // The step spreads the range over numberOfPoints - 1 gaps; for curve 31, (125
                    // - 25) / 49 is about 2.0408.
                    var temperatureStep = (endingTemperature - startingTemperature) / (numberOfPoints - 1);
                    // The loop adds numberOfPoints - 1 breakpoints, starting at the ending
                    // temperature and falling by one step each time, with x values i * 0.01; for
                    // curve 31 these run from (0.01, 125) to about (0.49, 27.04).
                    for (var i = 1; i < numberOfPoints; i++)
                    {
                        var breakpoint = new Breakpoint(i * .01, currentTemperature);
                        curve.Breakpoints.Add(breakpoint);

                        currentTemperature -= temperatureStep;
                    }

                    // The last breakpoint is set to the starting temperature itself instead of one
                    // more subtraction, so rounding cannot move it; for curve 31 this is (0.50,
                    // 25).
                    curve.Breakpoints.Add(new Breakpoint(.01 * numberOfPoints, startingTemperature));
                }

                BuildBreakpoints();
                SimulatorUserCurves.Add(curveNumber, curve);
            }

            // Six curves are created, at locations 23, 24, 25, 31, 32 and 33, with three different
            // curve formats.
            BuildSimulatedCurve(23, 1, 201, 100, CurveFormats.Volts);
            BuildSimulatedCurve(24, 4, 400, 110, CurveFormats.Volts);
            BuildSimulatedCurve(25, 20, 375, 100, CurveFormats.Volts);
            BuildSimulatedCurve(31, 25, 125, 50, CurveFormats.Ohms);
            BuildSimulatedCurve(32, 30, 150, 50, CurveFormats.LogOhms);
            BuildSimulatedCurve(33, 35, 175, 60, CurveFormats.LogOhms);
        }
        #endregion //Private Methods
        #endregion //Methods
    }
}
