using MCSPlatformCommon.Drivers;

namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// This class represents the SCPI command "HTRLIM" which is used to retrieve and configure the heater limit settings.
	/// </summary>
	public class Ls346HeaterLimitCommand : Ls346ScpiCommand
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="output">The output state to interface with.</param>
		public Ls346HeaterLimitCommand(Ls346OutputChannel output)
		{
			Output = output;
			Enabled = false;
			ShortResistance = 0.0;
			// Defaults are disabled with both resistances at 0. These values are sent unless the
			// caller sets them.
			OpenResistance = 0.0;
		}

		/// <summary>
		/// This property represents the analog output to retrieve value for.
		/// </summary>
		public Ls346OutputChannel Output { get; }

		/// <summary>
		/// This property sets or gets the safety limit for the heater output current.<para />
		///		Disabling sets the heater range to off, re-enabling sets it to on.
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// This property sets or gets the heater Short Resistance safety limit.<para />
		///		This is a trip value for the resistance measured at the output and must be >= 0.
		/// </summary>
		public double ShortResistance { get; set; }

		/// <summary>
		/// This property sets or gets the minimum allowable load resistance.<para />
		///		This must be >= 1 and <= 1000.
		/// </summary>
		public double OpenResistance { get; set; }

		/// <summary>
		/// This method formats the command into the equivalent SCPI command string.
		/// </summary>
		/// <returns>The SCPI command to send.</returns>
		public override string ToScpi()
		{
			// Field order is enable, short resistance, open resistance. Invariant formatting keeps
			// 0.5 as "0.5" whatever the culture.
			return FormattableString.Invariant($"HTRLIM {(int) Output},{Enabled.ToScpi()},{ShortResistance},{OpenResistance}");
		}
	}
}
