using System;
using System.Text;

namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// This class represents the INTYPE SCPI command used to configure the temperature type for a particular input.
	/// </summary>
	public class Ls346TemperatureInputTypeCommand : Ls346ScpiCommand
	{
		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="inputChannel"></param>
		public Ls346TemperatureInputTypeCommand(Ls346InputChannel inputChannel)
		{
			// A freshly built command describes a diode with autorange on, so ToScpi sends range 0
			// and none of the range defaults below.
			InputChannel = inputChannel;
			SensorType = Ls346TemperatureSensorType.Diode;
			AutoRangeEnabled = true;
			DiodeInputRange = Ls346DiodeInputRange.R2_5V;
			PtcInputRange = Ls346PtcInputRange.R10;
			NtcInputRange = Ls346NtcInputRange.R100;
			Reversal = false;
			Units = Ls346InputUnits.Kelvin;
		}

		/// <summary>
		/// This property represents the input to retrieve value for.
		/// </summary>
		public Ls346InputChannel InputChannel { get; }

		/// <summary>
		/// This property returns or sets the sensor type.
		/// </summary>
		public Ls346TemperatureSensorType SensorType { get; set; }

		/// <summary>
		/// This property represents the flag if autorange should be enabled.
		/// </summary>
		public bool AutoRangeEnabled { get; set; }

		/// <summary>
		/// This property represents the diode input range in volts.
		/// </summary>
		public Ls346DiodeInputRange DiodeInputRange { get; set; }

		/// <summary>
		/// This property represents the PTC input range in ohms.
		/// </summary>
		public Ls346PtcInputRange PtcInputRange { get; set; }

		/// <summary>
		/// This property represents the NTC input range in ohms.
		/// </summary>
		public Ls346NtcInputRange NtcInputRange { get; set; }

		/// <summary>
		/// This property returns the reversal style of the input.<para />
		///		True indicates a 120 Hz square wave, false indicates a 15 Hz square wave.
		/// </summary>
		public bool Reversal { get; set; }

		/// <summary>
		/// This property returns the units for the temperature scale. Only supports
		///		the following values:<para />
		///		 - <see cref="Ls346InputUnits.Kelvin"/>
		///		 - <see cref="Ls346InputUnits.Celsius"/>
		/// </summary>
		public Ls346InputUnits Units { get; set; }

		/// <summary>
		/// This method formats the command into the equivalent SCPI command string.
		/// </summary>
		/// <returns>The SCPI command to send.</returns>
		public override string ToScpi()
		{
			// Field order is channel, sensor type, autorange, range, reversal, units. The channel
			// is appended by its enum name, while sensor type, range and units are appended as
			// their numeric values.
			var scpiString = new StringBuilder();

			scpiString.Append("INTYPE ");
			scpiString.Append(InputChannel + ",");
			scpiString.Append((int)SensorType + ",");
			scpiString.Append((AutoRangeEnabled ? "1" : "0") + ",");

			// With autorange on, the range field is always 0 and the per-type range properties are
			// ignored.
			if (AutoRangeEnabled)
			{
				scpiString.Append("0,");
			}
			else
			{
				// Only the range property matching SensorType is sent. The other two keep their
				// values but have no effect.
				switch (SensorType)
				{
					case Ls346TemperatureSensorType.Diode:
						scpiString.Append((int)DiodeInputRange + ",");
						break;
					case Ls346TemperatureSensorType.PtcRtd:
						scpiString.Append((int)PtcInputRange + ",");
						break;
					case Ls346TemperatureSensorType.NtcRtd:
						scpiString.Append((int)NtcInputRange + ",");
						break;
					case Ls346TemperatureSensorType.Disabled:
						scpiString.Append("0,");
						break;
					// An undefined sensor type throws only when autorange is off. With autorange
					// on, any SensorType value passes through unchecked.
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			scpiString.Append((Reversal ? "1" : "0") + ",");
			scpiString.Append((int)Units);

			return scpiString.ToString();
		}
	}
}
