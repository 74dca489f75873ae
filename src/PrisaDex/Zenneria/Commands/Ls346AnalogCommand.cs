using System.Globalization;
using System.Text;

namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// This class represents the ANALOG command used to configure the analog output voltage limits.
	/// </summary>
	public class Ls346AnalogCommand : Ls346ScpiCommand
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="output"></param>
		public Ls346AnalogCommand(Ls346OutputChannel output)
		{
			Output = output;
			// Both limits default to 0, so an unconfigured command sends "0,0".
			HighValue = 0.0;
			LowValue = 0.0;
		}

		/// <summary>
		/// This property represents the analog output to retrieve value for.
		/// </summary>
		public Ls346OutputChannel Output { get; }

		/// <summary>
		/// This property sets or returns the upper limit for the output voltage corresponding to the high value.<para />
		///		This only applies when the output is in the appropriate mode. <para />
		///		This value must be (less than or equal to 10 Volts, (Hi >= Lo)).
		/// </summary>
		public double HighValue { get; set; }

		/// <summary>
		/// This property sets or returns the lower limit for the output voltage corresponding to the low value.<para />
		///		This only applies when the output is in the appropriate mode. This value must be (greater than or equal to 0 Volts,(Hi≥Lo  )).
		/// </summary>
		public double LowValue { get; set; }

		/// <summary>
		/// This method formats the command into the equivalent SCPI command string.
		/// </summary>
		/// <returns>The SCPI command to send.</returns>
		public override string ToScpi()
		{
			var result = new StringBuilder();

			result.Append("ANALOG ");
			// The output channel is sent as its integer enum value, so enum values must match the
			// instrument's channel numbers.
			result.Append(((int)Output) + ",");
			// High comes before low. Invariant culture keeps 2.5 as "2.5" under comma-decimal
			// locales, so a command reads "ANALOG <n>,2.5,0".
			result.Append(HighValue.ToString(CultureInfo.InvariantCulture) + ",");
			result.Append(LowValue.ToString(CultureInfo.InvariantCulture));

			return result.ToString();
		}
	}
}
