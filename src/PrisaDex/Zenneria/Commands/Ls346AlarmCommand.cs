using MCSPlatformCommon.Drivers;

namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// This class is used to create an ALARM command that is used to set the input alarm limits, action and 
	///		the alarm enable flag.
	/// </summary>
	public class Ls346AlarmCommand : Ls346ScpiCommand
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="inputChannel">The target input channel for this command.</param>
		public Ls346AlarmCommand(Ls346InputChannel inputChannel)
		{
			// No range checks are made here. Limits, deadband and flags are sent exactly as set.
			InputChannel = inputChannel;
		}

		/// <summary>
		/// This property represents the input to retrieve the alarm.
		/// </summary>
		public Ls346InputChannel InputChannel { get; }

		/// <summary>
		/// This property retrieves and sets the alarm enabled flag.
		/// </summary>
		public bool AlarmEnabled { get; set; }

		/// <summary>
		/// This property sets or returns the alarm high value.<para />
		///		This value must be >= LowValue and <= 400 in respective temperature units.
		/// </summary>
		public double HighLimit { get; set; }

		/// <summary>
		/// This property sets or returns the low alarm value.<para />
		///		This value must be >= 0 and <= 400 in respective temperature units.
		/// </summary>
		public double LowLimit { get; set; }

		/// <summary>
		/// This property is a deadband temperature and holds and alarm in effect if reverts to normal conditions within the deadband.<para />
		///		This value must be >= 0 and <= 100% of the difference between the low to high alarm value.
		/// </summary>
		public double Deadband { get; set; }

		/// <summary>
		/// This property retrieves and sets the alarm latch flag.<para />
		///		If latch is turned on, an alarm state must be manually cleared by acknowledging the alarm.
		/// </summary>
		public bool LatchEnabled { get; set; }

		/// <summary>
		/// This property retrieves and sets if the alarm is audible. The instrument will emit
		///		a audible buzz if set to true.
		/// </summary>
		public bool Audible { get; set; }

		/// <summary>
		/// This property retrieves and sets if the alarm is visible. The instrument will display an LED bar 
		///		if set to true.
		/// </summary>
		public bool Visible { get; set; }

		/// <inheritdoc />
		public override string ToScpi()
		{
			// Only the numeric fields pass through FormattableString.Invariant, so a low limit of
			// 1.5 is always written as "1.5". Fields are separated by ", " in the order enable,
			// high, low, deadband, latch, audible, visible.
			return $"ALARM {InputChannel}, {AlarmEnabled.ToScpi()}, " +
			       FormattableString.Invariant($"{HighLimit}, {LowLimit}, {Deadband}, {LatchEnabled.ToScpi()}, ") +
			       $"{Audible.ToScpi()}, {Visible.ToScpi()}";
		}
	}
}
