namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// This class represents the SCPI command "RANGE" which sets the heater power range for controlled outputs. If the value is zero, 
	/// 	the heater is off and in manual control mode.
	/// </summary>
	public class Ls346HeaterRangeCommand : Ls346ScpiCommand
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="output">The output state to interface with.</param>
		public Ls346HeaterRangeCommand(Ls346OutputChannel output)
		{
			Output = output;
			// Defaults to Off, so a command sent without setting Range turns the heater off.
			Range = Ls346HeaterRange.Off;
		}
		/// <summary>
		/// This property represents the analog output to retrieve value for.
		/// </summary>
		public Ls346OutputChannel Output { get; }

		/// <summary>
		/// This setting sets or gets the heater power range.<para />
		///		If the value is zero, the heater is off and in manual control mode.
		/// </summary>
		public Ls346HeaterRange Range { get; set; }

		/// <summary>
		/// This method formats the command into the equivalent SCPI command string.
		/// </summary>
		/// <returns>The SCPI command to send.</returns>
		public override string ToScpi()
		{
			// Both arguments are numeric, unlike the input commands, which send the channel by
			// name. Heater3 at High gives "RANGE 3,2".
			return $"RANGE {(int) Output},{(int) Range}";
		}
	}
}
