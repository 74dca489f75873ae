namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// This class represents the definition to the SCPI command "MOUT".
	/// </summary>
	public class Ls346ManualOutputCommand : Ls346ScpiCommand
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="output">The output state to interface with.</param>
		public Ls346ManualOutputCommand(Ls346OutputChannel output)
		{
			Output = output;
			ManualOutput = 0.0;
		}

		/// <summary>
		/// This property represents the analog output to retrieve value for.
		/// </summary>
		public Ls346OutputChannel Output { get; }

		/// <summary>
		/// This property sets or gets manual out percentage of channels 1 through 4.
		/// </summary>
		public double ManualOutput { get; set; }

		/// <summary>
		/// This method formats the command into the equivalent SCPI command string.
		/// </summary>
		/// <returns>The SCPI command to send.</returns>
		public override string ToScpi()
		{
			// The manual output percentage is formatted invariantly, so 12.5 gives "MOUT
			// <n>,12.5".
			return FormattableString.Invariant($"MOUT {(int)Output},{ManualOutput}");
		}
	}
}
