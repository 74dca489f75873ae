using FluentValidation.Results;
using PrisaDex.Zenneria.Validators;
using PrisaDex.Zenneria.ViewModels;
using PrisaDex.MLInfrastructure;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using PrisaDex.Zenneria.OptionCards.ViewModels;

namespace PrisaDex.Zenneria.OptionCards.Settings
{
	/// <summary>
	/// This class is used to store all of the settings of an input which are used
	///		for controlling the temperature reading.
	/// </summary>
	[DataContract(Namespace = "")]
	public class Ls346TemperatureInputSettings : Ls346InputSettingsBase, ILs346TemperatureInputSettings
	{
		private const double DefaultTemperatureLimitInKelvin = 0.0;

		#region Fields

		/// <summary>
		/// Assigned in the constructor body, so it is still null while the base constructor runs;
		/// Validate allows for that.
		/// </summary>
		private readonly Ls346TemperatureInputSettingsValidator validator;
		#region Sensor Settings

		private bool compensationEnabled;
		private Ls346TemperatureSensorType temperatureSensorType;
		private int? range;
		private Ls346ReadingType readingType;
		private Ls346InputUnits units;
		private bool autoRangeEnabled;
		private int curveNumber;

		#endregion

		#region Max/Min

		private double temperatureLimitInKelvin;

		#endregion

		#region Filter

		private bool filterEnabled;
		private int filterPoints;
		private int filterWindowSize;

		#endregion

		#region Alarm

		private bool alarmEnabled;
		private double alarmHighLimit;
		private double alarmLowLimit;
		private double alarmDeadband;
		private bool alarmLatchEnabled;
		private bool alarmAudible;
		private bool alarmVisible;

		#endregion

		#endregion

		#region Constructors

		public Ls346TemperatureInputSettings(Ls346InputChannel channel) : base(channel)
		{
			// The validator exists before the defaults are applied. The defaults go through
			// virtual setters, so subclass overrides already apply before the subclass constructor
			// body runs.
			this.validator = new Ls346TemperatureInputSettingsValidator();
			InitializeDefaultSettings();
		}

		#endregion

		#region Properties

		[DataMember]
		public virtual Ls346TemperatureSensorType TemperatureSensorType
		{
			get { return temperatureSensorType; }
			set { SetProperty(ref temperatureSensorType, value); }
		}

		/// <summary>
		/// This property represents the programmable auto range mode.
		/// </summary>
		[DataMember]
		public virtual bool AutoRangeEnabled
		{
			get { return autoRangeEnabled; }
			set
			{
				SetProperty(ref autoRangeEnabled, value);
				// Enabling auto range clears any fixed range, and Range changes after the flag, so
				// listeners see the flag first. Disabling auto range leaves Range untouched, so a
				// fixed range has to be set separately.
				if (value)
				{
					Range = null;
				}
			}
		}

		/// <summary>
		/// Gets whether the input takes thermocouples only.
		/// </summary>
		public virtual bool ThermocoupleOnlyInput => false;

		/// <summary>
		/// This property represents the curve number used for this channel input.
		/// </summary>
		[DataMember]
		public int CurveNumber
		{
			get { return curveNumber; }
			set { SetProperty(ref curveNumber, value); }
		}

		/// <summary>
		/// This property represents the user specified range of values in which to fix the temperature input value to.
		/// </summary>
		[DataMember]
		public int? Range
		{
			get { return range; }
			set { SetProperty(ref range, value); }
		}

		/// <summary>
		/// This property represents the input compensation flag.
		/// </summary>
		[DataMember]
		public bool CompensationEnabled
		{
			get { return compensationEnabled; }
			set { SetProperty(ref compensationEnabled, value); }
		}

		/// <summary>
		/// This property represents the selected reading type for the input.
		/// </summary>
		[DataMember]
		public Ls346ReadingType ReadingType
		{
			get { return readingType; }
			set { SetProperty(ref readingType, value); }
		}

		/// <summary>
		/// This property represents the units used for the sensor.
		/// </summary>
		[DataMember]
		public Ls346InputUnits Units
		{
			get { return units; }
			set { SetProperty(ref units, value); }
		}

		/// <summary>
		/// In Kelvin for calculations. Maximum/Minimum Temperature.<para />
		///		If the sensor is valid and its temperature is above this value, an over temperature error will be generated.<para />
		///		This value must be >= 0 and <= 4000 K.
		/// </summary>
		[DataMember]
		public double TemperatureLimitInKelvin
		{
			get { return temperatureLimitInKelvin; }
			set { SetProperty(ref temperatureLimitInKelvin, value); }
		}

		#region Filter Properties
		/// <summary>
		/// This property represents the filter enabled flag.<para />
		///		If enabled, data that is outside the filter window is rejected.
		/// </summary>
		[DataMember]
		public bool FilterEnabled
		{
			get { return filterEnabled; }
			set { SetProperty(ref filterEnabled, value); }
		}

		/// <summary>
		/// This property represents the number of readings which must be outside of the window
		///		before the sensor value is changed.<para />
		///		This value must be >= 2 and <= 64
		/// </summary>
		[DataMember]
		public int FilterPoints
		{
			get { return filterPoints; }
			set { SetProperty(ref filterPoints, value); }
		}

		/// <summary>
		/// This property represents the range (in % of reading) from the current reading that will allow
		///		the new value to immediately replace the old value.<para />
		///		This value must be > 0 and <= 80
		/// </summary>
		[DataMember]
		public int FilterWindowSize
		{
			get { return filterWindowSize; }
			set { SetProperty(ref filterWindowSize, value); }
		} 
		#endregion Filter Properties

		#region Alarm Properties

		/// <summary>
		/// This property represents the alarm enabled flag.<para />
		///		If true, the hardware will apply limits and generate an alarm, when applicable.
		/// </summary>
		[DataMember]
		public bool AlarmEnabled
		{
			get { return alarmEnabled; }
			set { SetProperty(ref alarmEnabled, value); }
		}

		/// <summary>
		/// This property sets or returns the alarm high value.<para />
		///		This value must be >= LowValue and <= 400 in respective temperature units.
		/// </summary>
		[DataMember]
		public double AlarmHighLimit
		{
			get { return alarmHighLimit; }
			set { SetProperty(ref alarmHighLimit, value); }
		}

		/// <summary>
		/// This property sets or returns the low alarm value.<para />
		///		This value must be >= 0 and <= HighValue in respective temperature units.
		/// </summary>
		[DataMember]
		public double AlarmLowLimit
		{
			get { return alarmLowLimit; }
			set { SetProperty(ref alarmLowLimit, value); }
		}

		/// <summary>
		/// This property is a deadband temperature and holds and alarm in effect if reverts to normal conditions within the deadband.<para />
		///		This value must be >= 0 and <= 100% of the difference between the low to high alarm value.
		/// </summary>
		[DataMember]
		public double AlarmDeadband
		{
			get { return alarmDeadband; }
			set { SetProperty(ref alarmDeadband, value); }
		}

		/// <summary>
		/// This property retrieves and sets the alarm latch flag.<para />
		///		If latch is turned on, an alarm state must be manually cleared by acknowledging the alarm.
		/// </summary>
		[DataMember]
		public bool AlarmLatchEnabled
		{
			get { return alarmLatchEnabled; }
			set { SetProperty(ref alarmLatchEnabled, value); }
		}

		/// <summary>
		/// This property retrieves and sets if the alarm is audible. The instrument will emit a audible buzz if set to true.
		/// </summary>
		[DataMember]
		public bool AlarmAudible
		{
			get { return alarmAudible; }
			set { SetProperty(ref alarmAudible, value); }
		}

		/// <summary>
		/// This property retrieves and sets if the alarm is visible. The instrument will display an LED bar 
		///		if set to true.
		/// </summary>
		[DataMember]
		public bool AlarmVisible
		{
			get { return alarmVisible; }
			set { SetProperty(ref alarmVisible, value); }
		}

		#endregion Alarm Properties
		#endregion Properties

		#region Methods

		public override Ls346InputSettingsViewModelBase BuildSettingsViewModel()
		{
			return new Ls346TemperatureInputSettingsViewModel(this);
		}

		public override Ls346InputSettingsBase Copy()
		{
			// Range is assigned after AutoRangeEnabled, so the copy keeps the source's Range even
			// where enabling auto range would have cleared it.
			return new Ls346TemperatureInputSettings(Input)
			{
				Name = Name,
				TemperatureSensorType = TemperatureSensorType,
				CurveNumber = CurveNumber,
				AutoRangeEnabled = AutoRangeEnabled,
				Range = Range,
				CompensationEnabled = CompensationEnabled,
				ReadingType = ReadingType,
				Units = Units,
				ShowOnMonitorPane = ShowOnMonitorPane,
				TemperatureLimitInKelvin = TemperatureLimitInKelvin,

				FilterEnabled = FilterEnabled,
				FilterPoints = FilterPoints,
				FilterWindowSize = FilterWindowSize,

				AlarmEnabled = AlarmEnabled,
				AlarmHighLimit = AlarmHighLimit,
				AlarmLowLimit = AlarmLowLimit,
				AlarmDeadband = AlarmDeadband,
				AlarmLatchEnabled = AlarmLatchEnabled,
				AlarmAudible = AlarmAudible,
				AlarmVisible = AlarmVisible,
			};
		}

		public override bool Equals(object other)
		{
			var otherSettings = other as Ls346TemperatureInputSettings;

			if (otherSettings == null)
			{
				return false;
			}

			// The same instance is equal without comparing any fields.
			if (otherSettings == this)
			{
				return true;
			}

			var areEqual = base.Equals(otherSettings);

			// The detailed settings are compared except when at least one side is synchronous and
			// at least one side is connected. Example: if A is synchronous and B is connected,
			// filter and alarm differences are ignored and only base equality and ReadingType
			// decide.
			var areSynchronous = SynchronousSettingsEnabled || otherSettings.SynchronousSettingsEnabled;
			var areConnected = IsDriverConnected || otherSettings.IsDriverConnected;

			if (!areSynchronous || !areConnected)
			{
				areEqual &=
					// General
					TemperatureSensorType == otherSettings.TemperatureSensorType &&
					CurveNumber == otherSettings.CurveNumber &&
					AutoRangeEnabled == otherSettings.AutoRangeEnabled &&
					Range == otherSettings.Range &&
					CompensationEnabled == otherSettings.CompensationEnabled &&
					Units == otherSettings.Units &&
					MathHelper.AreEqual(TemperatureLimitInKelvin, otherSettings.TemperatureLimitInKelvin) &&

					// Filter
					FilterEnabled == otherSettings.FilterEnabled &&
					FilterPoints == otherSettings.FilterPoints &&
					FilterWindowSize == otherSettings.FilterWindowSize &&

					// Alarm
					AlarmEnabled == otherSettings.AlarmEnabled &&
					MathHelper.AreEqual(AlarmHighLimit, otherSettings.AlarmHighLimit) &&
					MathHelper.AreEqual(AlarmLowLimit, otherSettings.AlarmLowLimit) &&
					MathHelper.AreEqual(AlarmDeadband, otherSettings.AlarmDeadband) &&
					AlarmLatchEnabled == otherSettings.AlarmLatchEnabled &&
					AlarmAudible == otherSettings.AlarmAudible &&
					AlarmVisible == otherSettings.AlarmVisible;
			}

			// ReadingType is compared in every case.
			areEqual &=
				ReadingType == otherSettings.ReadingType;

			return areEqual;
		}

		public override int GetHashCode()
		{
			// Only base state feeds the hash. The fields compared above are left out because
			// Equals ignores them in the synchronous, connected case, and equal objects must hash
			// alike.
			return base.GetHashCode();
		}

		protected override ValidationResult Validate()
		{
			// With no validator yet, an empty result with no errors is returned.
			return validator?.Validate(this) ?? new ValidationResult();
		}

		private void InitializeDefaultSettings()
		{
			TemperatureSensorType = Ls346TemperatureSensorType.Disabled;
			// Reads Input, so the base constructor must already have stored the channel.
			Name = "Input " + Input.GetDescription();
			CurveNumber = 0;
			// AutoRangeEnabled is set before Range, so Range ends as null whichever way the flag's
			// setter behaves.
			AutoRangeEnabled = false;
			Range = null;
			CompensationEnabled = false;
			ReadingType = Ls346ReadingType.Temperature;
			Units = Ls346InputUnits.Kelvin;
			ShowOnMonitorPane = false;

			// The limit starts at 0 K.
			TemperatureLimitInKelvin = DefaultTemperatureLimitInKelvin;

			FilterEnabled = false;
			FilterPoints = 8;
			FilterWindowSize = 10;

			AlarmEnabled = false;
			AlarmHighLimit = 99999;
			AlarmLowLimit = 0;
			AlarmDeadband = 0;
			AlarmLatchEnabled = false;
			AlarmAudible = true;
			AlarmVisible = true;
		} 
		#endregion
	}
}
