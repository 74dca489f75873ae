using PrisaDex.Zenneria.Enums;

namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// This class is used to create an HTRSET command that is used to set the heater parameters including
	///		the desired power compliance mode.
	/// </summary>
	public class Ls346HeaterSetupCommand : Ls346ScpiCommand
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="output">The output state to interface with.</param>
		public Ls346HeaterSetupCommand(Ls346OutputChannel output)
		{
			Output = output;
			// With these defaults an unconfigured command sends "HTRSET <n>,25,100,<unit>", with
			// the unit code taken from Ls346OutputUnits.Power.
			HeaterResistance = 25.0;
			MaxOutput = 100.0;
			OutputUnit = Ls346OutputUnits.Power;
		}

		/// <summary>
		/// This property represents the analog output to retrieve value for.
		/// </summary>
		public Ls346OutputChannel Output { get; }

		/// <summary>
		/// This property sets or returns the resistance in ohms of the heater for proper open/short circuit load output detection.<para />
		///		This must be positive.
		/// </summary>
		public double HeaterResistance { get; set; }

		/// <summary>
		/// This property sets or returns the maximum output.
		/// </summary>
		public double MaxOutput { get; set; }

		/// <summary>
		/// This property sets or returns the unit of measure for the heater output. 
		/// </summary>
		public Ls346OutputUnits OutputUnit { get; set; }

		/// <inheritdoc />
		public override string ToScpi()
		{
			// The unit goes out as its integer enum value, so reordering Ls346OutputUnits changes
			// what the instrument receives.
			return FormattableString.Invariant($"HTRSET {(int) Output},{HeaterResistance},{MaxOutput},{(int) OutputUnit}");
		}
	}
}
