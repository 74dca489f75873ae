using System.Text;
using PrisaDex.MLInfrastructure;

namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// This class represents the OUTMODE command used to configure an output channel.
	/// </summary>
	public class Ls346OutputModeCommand : Ls346ScpiCommand
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="output"></param>
		public Ls346OutputModeCommand(Ls346OutputChannel output)
		{
			Output = output;
			// Defaults are mode Off, control input A, and both flags off.
			OutputMode = Ls346OutputMode.Off;
			InputChannel = Ls346InputChannel.A;
			PowerupEnabled = false;
			WarmupEnabled = false;
		}

		/// <summary>
		/// This property represents the analog output to retrieve value for.
		/// </summary>
		public Ls346OutputChannel Output { get; }

		/// <summary>
		/// This property sets or returns the mode of operation of the specified control output.
		/// </summary>
		public Ls346OutputMode OutputMode { get; set; }

		/// <summary>
		/// This property sets or returns the input for the control loop for the specified output channel.
		/// </summary>
		public Ls346InputChannel InputChannel { get; set; }

		/// <summary>
		/// This property sets or returns the powerup enable flag.<para />
		///		If set to true, control mode is active after power cycle.
		/// </summary>
		public bool PowerupEnabled { get; set; }

		/// <summary>
		/// This property sets or returns the warmup filter enable flag.<para />
		///		If set to 1, PID is temporarily set to <see cref="Ls346OutputMode.Off"/> if input is outside filter settings.
		/// </summary>
		public bool WarmupEnabled { get; set; }

		/// <summary>
		/// This method formats the command into the equivalent SCPI command string.
		/// </summary>
		/// <returns>The SCPI command to send.</returns>
		public override string ToScpi()
		{
			var result = new StringBuilder();

			result.Append("OUTMODE ");
			result.Append((int)Output + ",");
			// The mode goes out as its integer enum value, so the Ls346OutputMode values must
			// equal the instrument's mode codes.
			result.Append((int)OutputMode + ",");
			// The input is sent as its description text, not its name or number. Changing a
			// description changes the command string.
			result.Append(InputChannel.GetDescription() + ",");
			// The flags are written as literal "1" and "0" here rather than through the ToScpi
			// extension.
			result.Append((PowerupEnabled ? "1" : "0") + ",");
			result.Append(WarmupEnabled ? "1" : "0");

			return result.ToString();
		}
	}
}
