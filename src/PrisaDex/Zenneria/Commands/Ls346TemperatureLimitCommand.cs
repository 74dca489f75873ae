namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// This class represents the TLIMIT SCPI command used to configure the temperature input limit.
	/// </summary>
	public class Ls346TemperatureLimitCommand : Ls346ScpiCommand
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="inputChannel"></param>
		public Ls346TemperatureLimitCommand(Ls346InputChannel inputChannel)
		{
			InputChannel = inputChannel;
		}

		/// <summary>
		/// This property represents the input to retrieve value for.
		/// </summary>
		public Ls346InputChannel InputChannel { get; }

		/// <summary>
		/// This property sets or returns the temperature limit.<para />
		///		If the input exceeds this limit, the output is forced to its lowest setting.<para />
		///		Temperature limit of zero means that the limit is disabled. <para />
		///		This values are always in Kelvin. This value is >= 0 and <= 400.
		/// </summary>
		public double TemperatureLimit { get; set; }

		/// <summary>
		/// This method formats the command into the equivalent SCPI command string.
		/// </summary>
		/// <returns>The SCPI command to send.</returns>
		public override string ToScpi()
		{
			// The channel is sent by its enum name, not its number. A limit of 0 disables it, and
			// the 0 to 400 range in the doc is not checked here.
			return FormattableString.Invariant($"TLIMIT {InputChannel},{TemperatureLimit}");
		}
	}
}
