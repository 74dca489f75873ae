using MCSPlatformCommon.Drivers;

namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// This class represents the SCPI command "RAMP" which is used to retrieve and configure the output of the specified channel.
	/// </summary>
	public class Ls346SetpointRampCommand : Ls346ScpiCommand
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="output">The output state to interface with.</param>
		public Ls346SetpointRampCommand(Ls346OutputChannel output)
		{
			// Neither IsEnabled nor the rate is set here, so a new command sends ramping disabled
			// with a rate of 0.
			Output = output;
		}

		/// <summary>
		/// This property represents the output to retrieve value for.
		/// </summary>
		public Ls346OutputChannel Output { get; }

		/// <summary>
		/// This method retrieves the Ramp enable flag. If true, setpoint
		///		ramping is enabled.
		/// </summary>
		public bool IsEnabled { get; set; }

		/// <summary>
		/// This method retrieves the Ramp rate in units/minute.<para />
		///		Units are based on sensor units set by the "INTYPE" command.<para />
		///		This value must be positive.<para />
		///		The instrument ignores this value if ramping is turned off, but retains the value in asetup memory.
		/// </summary>
		public double RampRateInDegreesPerMin { get; set; }

		/// <summary>
		/// This method formats the command into the equivalent SCPI command string.
		/// </summary>
		/// <returns>The SCPI command to send.</returns>
		public override string ToScpi()
		{
			// Invariant formatting keeps a rate of 1.5 as "1.5" under any UI culture. The rule
			// that the rate must be positive is not enforced, so zero or negative values are sent
			// unchanged.
			return FormattableString.Invariant($"RAMP {(int)Output},{IsEnabled.ToScpi()},{RampRateInDegreesPerMin}");
		}
	}
}
