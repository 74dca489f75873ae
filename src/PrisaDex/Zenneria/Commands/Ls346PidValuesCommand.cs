namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// This class represents the SCPI command "PID" used to set or get the PID values.
	/// </summary>
	public class Ls346PidValuesCommand : Ls346ScpiCommand
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="output">The output state to interface with.</param>
		public Ls346PidValuesCommand(Ls346OutputChannel output)
		{
			// These defaults (P 20, I 10, D 0) are what ToScpi sends unless the caller overrides
			// them.
			Output = output;
			Proportional = 20.0;
			Integral = 10.0;
			Derivative = 0.0;
		}

		/// <summary>
		/// This property represents the analog output to retrieve value for.
		/// </summary>
		public Ls346OutputChannel Output { get; }

		/// <summary>
		/// This property sets or returns the Proportional value of the PID loop.<para />
		///		This value must be >= 0 and <= 10,000.
		/// </summary>
		public double Proportional { get; set; }

		/// <summary>
		/// This property sets or returns the Integral value of the PID loop in seconds.<para />
		///		This value must be >= 0 and <= 10,000.
		/// </summary>
		public double Integral { get; set; }

		/// <summary>
		/// This property sets or returns the Derivative value of the PID loop.<para />
		///		This value must be >= 0 and <= 2,500.
		/// </summary>
		public double Derivative { get; set; }

		/// <summary>
		/// This method formats the command into the equivalent SCPI command string.
		/// </summary>
		/// <returns>The SCPI command to send.</returns>
		public override string ToScpi()
		{
			// Output 1 with the defaults gives "PID 1,20,10,0". The ranges in the property docs
			// are not checked here, so out-of-range values are sent as they are.
			return FormattableString.Invariant($"PID {(int)Output},{Proportional},") +
			       FormattableString.Invariant($"{Integral},{Derivative}");
		}
	}
}
