namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// This class represents the definition to the SCPI command "SETP".
	/// </summary>
	public class Ls346ControlSetpointCommand : Ls346ScpiCommand
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="output">The output state to interface with.</param>
		public Ls346ControlSetpointCommand(Ls346OutputChannel output)
		{
			Output = output;
			Setpoint = 0.0;
		}

		/// <summary>
		/// This property represents the analog output to retrieve value for.
		/// </summary>
		public Ls346OutputChannel Output { get; }

		/// <summary>
		/// This property sets or gets the closed loop set temperature.<para />
		///		Units are based on sensor units set by the "INTYPE" command.<para />
		///		This must be >= 0 and <= 400.
		/// </summary>
		public double Setpoint { get; set; }

		/// <summary>
		/// This method formats the command into the equivalent SCPI command string.
		/// </summary>
		/// <returns>The SCPI command to send.</returns>
		public override string ToScpi()
		{
			// Invariant formatting keeps the decimal point, so a setpoint of 4.2 gives "SETP
			// <n>,4.2" with no space after the comma. The range is not checked here.
			return FormattableString.Invariant($"SETP {(int)Output},{Setpoint}");
		}
	}
}
