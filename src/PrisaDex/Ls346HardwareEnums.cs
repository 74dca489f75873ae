using System;
using System.ComponentModel;
using PrisaDex.MLInfrastructure;

namespace PrisaDex
{
	/// <summary>
	/// This enumeration represents the 346 heaters where each value is interchangable with <see cref="Ls346OutputChannel"/>.
	/// </summary>
	public enum Ls346OutputChannel
	{
		/// <summary>
		/// Starts at 1 so the cast value is the heater number sent to the instrument. For example,
		/// (int)Heater3 is 3 and Heater10 is 10.
		/// </summary>
		Heater1 = 1,
		Heater2,
		Heater3,
		Heater4,
		Heater5,
		Heater6,
		Heater7,
		Heater8,
		Heater9,
		Heater10
	}

	/// <summary>
	/// This enumeration represents the input channel to interface with.
	/// </summary>
	public enum Ls346InputChannel
	{
		/// <summary>
		/// None is -1 so that A stays at 0 and the channels form the contiguous range 0 to 25.
		/// Commands format channels by member name, not by Description, so renaming a member
		/// changes the text sent.
		/// </summary>
		[Description("NONE")]
		None = -1,
		A = 0,
		B = 1,
		C1 = 2,
		C2 = 3,
		C3 = 4,
		C4 = 5,
		D1 = 6,
		D2 = 7,
		D3 = 8,
		D4 = 9,
		E1 = 10,
		E2 = 11,
		E3 = 12,
		E4 = 13,
		F1 = 14,
		F2 = 15,
		F3 = 16,
		F4 = 17,
		G1 = 18,
		G2 = 19,
		G3 = 20,
		G4 = 21,
		H1 = 22,
		H2 = 23,
		H3 = 24,
		H4 = 25
	}

	/// <summary>
	/// This enumeration represents the units in which the input temperature
	///		is measured.
	/// </summary>
	public enum Ls346InputUnits
	{
		Kelvin,
		Celsius
	}

	/// <summary>
	/// This enumerations contains values representing the power range of heater.
	/// </summary>
	[Scriptable]
	public enum Ls346HeaterRange
	{
		/// <summary>
		/// Member order sets the values Off 0, LowOrOn 1 and High 2. RANGE sends these as integers,
		/// so reordering changes the command.
		/// </summary>
		[Scriptable]
		Off,
		[Scriptable]
		LowOrOn,
		[Scriptable]
		High
	}

	/// <summary>
	/// This enumeration represents the output analog range.
	/// </summary>
	[Scriptable]
	public enum Ls346AnalogOutputRange
	{
		[Scriptable]
		[Description("OFF")]
		Off,
		[Scriptable]
		[Description("ON")]
		On
	}

    [Scriptable]
    public enum Ls346DiodeInputRange
    {
        [Scriptable]
        [Description("2.5 V")]
        R2_5V,
    }

    /// <summary>
    /// This enumeration contains values representing the range of a NTC RTD.
    /// </summary>
    public enum Ls346NtcInputRange
    {
        /// <summary>
        /// Implicit values run from R100 = 0 to R100000 = 6, so member order is significant.
        /// </summary>
        [Description("100 Ω")]
        R100,
        [Description("300 Ω")]
        R300,
        [Description("1000 Ω")]
        R1000,
        [Description("3000 Ω")]
        R3000,
        [Description("10k Ω")]
        R10000,
        [Description("30k Ω")]
        R30000,
        [Description("100k Ω")]
        R100000
    }

    /// <summary>
    /// This enumeration defines the measurement status of each input. It will state if there is a problem with the 
    /// measurement, which can trigger an alarm notification for active inputs.
    /// </summary>
    [Flags]
    [Scriptable]
    public enum Ls346InputStatus
    {
        /// <summary>
        /// OK is zero and so has no bit of its own, and HasFlag(OK) is true for every value. Only
        /// bits 1, 16, 32, 64 and 128 are defined. For example, 80 reads as SensorUnder and
        /// TemperatureUnder.
        /// </summary>
        [Description("OK")]
        OK = 0,
        [Description("Settling")]
        HardwareSettling = 1,
        [Description("T. Under")]
        TemperatureUnder = 16,
        [Description("T. Over")]
        TemperatureOver = 32,
        [Description("S. Under")]
        SensorUnder = 64,
        [Description("S. Over")]
        SensorOver = 128,
    }

    [Flags]
    [Scriptable]
    public enum Ls346AnalogOper
    {
        /// <summary>
        /// These bits sit at the same positions as the ramping bits of heaters 1 to 4 in
        /// Ls346HeaterOper, one 4-bit group per output starting at bit 1.
        /// </summary>
        [Description("Analog 5 Ramping")]
        Analog5Ramping = 1 << 1,
        [Description("Analog 6 Ramping")]
        Analog6Ramping = 1 << 5,
        [Description("Analog 7 Ramping")]
        Analog7Ramping = 1 << 9,
        [Description("Analog 8 Ramping")]
        Analog8Ramping = 1 << 13
    }

    /// <summary>
    /// This enumeration defines all of the heater operation statuses.
    /// </summary>
    [Flags]
    [Scriptable]
    public enum Ls346HeaterOper
    {
        /// <summary>
        /// Each heater n owns a 4-bit group, with error at bit 4(n-1) and ramping one bit higher.
        /// Heater 3 gives 256 and 512. No member is zero, so an empty value prints as "0".
        /// </summary>
        [Description("Heater 1 Error")]
        Heater1Error = 1 << 0,
        [Description("Heater 1 Ramping")]
        Heater1Ramping = 1 << 1,
        [Description("Heater 2 Error")]
        Heater2Error = 1 << 4,
        [Description("Heater 2 Ramping")]
        Heater2Ramping = 1 << 5,
        [Description("Heater 3 Error")]
        Heater3Error = 1 << 8,
        [Description("Heater 3 Ramping")]
        Heater3Ramping = 1 << 9,
        [Description("Heater 4 Error")]
        Heater4Error = 1 << 12,
        [Description("Heater 4 Ramping")]
        Heater4Ramping = 1 << 13
    }
}
