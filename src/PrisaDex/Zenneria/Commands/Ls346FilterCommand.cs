using MCSPlatformCommon.Drivers;

namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// This class is used to create an FILTER command that is used to set the input filter parameters.
	/// </summary>
	public class Ls346FilterCommand : Ls346ScpiCommand
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="inputChannel">The target input channel for this command.</param>
		public Ls346FilterCommand(Ls346InputChannel inputChannel)
		{
			InputChannel = inputChannel;
		}

		/// <summary>
		/// This property represents the input to retrieve the alarm.
		/// </summary>
		public Ls346InputChannel InputChannel { get; }

		/// <summary>
		/// This property represents the filter enabled flag.<para />
		///		If enabled, data that is outside the filter window is rejected.
		/// </summary>
		public bool FilterEnabled { get; set; }

		/// <summary>
		/// This property represents the number of readings which must be outside of the window
		///		before the sensor value is changed.<para />
		///		This value must be >= 2 and <= 64
		/// </summary>
		public int Points { get; set; }

		/// <summary>
		/// This property represents the range (in % of reading) from the current reading that will allow
		///		the new value to immediately replace the old value.<para />
		///		This value must be > 0 and <= 80
		/// </summary>
		public int WindowSize { get; set; }

		/// <inheritdoc />
		public override string ToScpi()
		{
			// The channel is written by member name, as in "FILTER C1, ...". Points and WindowSize
			// go out as set, because this class does not hold them to 2–64 and 1–80; callers must
			// keep them in range.
			return $"FILTER {InputChannel}, {FilterEnabled.ToScpi()}, {Points}, {WindowSize}";
		}
	}
}
