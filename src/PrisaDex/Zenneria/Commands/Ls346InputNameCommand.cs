namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// This class represents the SCPI command "INNAME" which enables the user to set the name of the specified input.<para />
	///		After entering Name into this command, it appears on the instrument's input/scan status screen and all other parameter screens related to that input.
	/// </summary>
	public class Ls346InputNameCommand : Ls346ScpiCommand
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="inputChannel">The input state to interface with.</param>
		public Ls346InputNameCommand(Ls346InputChannel inputChannel)
		{
			InputChannel = inputChannel;
			// Starts empty rather than null.
			Name = string.Empty;
		}

		/// <summary>
		/// This property represents the input to retrieve value for.
		/// </summary>
		public Ls346InputChannel InputChannel { get; }

		/// <summary>
		/// This property gets or sets the channel alias name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// This method formats the command into the equivalent SCPI command string.
		/// </summary>
		/// <returns>The SCPI command to send.</returns>
		public override string ToScpi()
		{
			// Name goes between double quotes exactly as given, and the channel goes by member
			// name. Channel B named Cold gives INNAME B, "Cold".
			return $"INNAME {InputChannel}, \"{Name}\"";
		}
	}
}
