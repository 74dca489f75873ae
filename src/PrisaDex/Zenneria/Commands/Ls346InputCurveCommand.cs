using System.Text;

namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// This class represents the SCPI command "INCRV" which is used to select an input sensor curve.
	/// </summary>
	public class Ls346InputCurveCommand : Ls346ScpiCommand
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="inputChannel">The input state to interface with.</param>
		public Ls346InputCurveCommand(Ls346InputChannel inputChannel)
		{
			InputChannel = inputChannel;
			// Curve 0 is sent unless CurveNumber is set.
			CurveNumber = 0;
		}

		/// <summary>
		/// This property represents the input to retrieve value for.
		/// </summary>
		public Ls346InputChannel InputChannel { get; }

		/// <summary>
		/// This property represents the curve number selected for the input.
		/// </summary>
		public int CurveNumber { get; set; }

		/// <summary>
		/// This method formats the command into the equivalent SCPI command string.
		/// </summary>
		/// <returns>The SCPI command to send.</returns>
		public override string ToScpi()
		{
			var scpiString = new StringBuilder();

			scpiString.Append("INCRV ");
			// String concatenation uses the member name, so D1 with curve 5 gives "INCRV D1,5".
			scpiString.Append(InputChannel + ",");
			scpiString.Append(CurveNumber);

			return scpiString.ToString();
		}
	}
}
