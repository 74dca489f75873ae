namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// This class represents the base class for all SCPI commands which can be sent to <see cref="Zenneria"/>.
	/// </summary>
	public abstract class Ls346ScpiCommand
	{
		/// <summary>
		/// This returns the SCPI command string that represents the command to send
		///		to <see cref="Zenneria"/>.
		/// </summary>
		/// <returns>The SCPI command.</returns>
		public abstract string ToScpi();
	}
}
