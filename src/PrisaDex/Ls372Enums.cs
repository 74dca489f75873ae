namespace PrisaDex
{
    using PrisaDex.MLInfrastructure;
    using PrisaDex.MLInfrastructure.VisaIo;
    using MLInfrastructure;
    using System;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Output for displaying of the heater (Current or Power)
    /// </summary>
    [Scriptable]
    public enum Ls372HeaterOutputDisplay
    {
        /// <summary>
        /// Current
        /// </summary>
        [Description("Current")]
        Current = 1,

        /// <summary>
        /// Power
        /// </summary>
        [Description("Power")]
        Power = 2
    }

    //AutoOff          0
    //Continuous       1

    [Scriptable]
    public enum Ls372WarmupMode
    {
        /// <summary>
        /// Auto off mode.
        /// </summary>
        [Description("Auto Off")]
        AutoOff = 0,

        /// <summary>
        /// Continuous mode
        /// </summary>
        [Description("Continuous")]
        Continuous = 1
    }

    /// <summary>
    ///  The available warmup heater maximum currents. “0” for user specified,
    ///  ”1” for 0.45 A, and ”2” for 0.63 A
    /// </summary>
    [Scriptable]
    public enum Ls372WarmupHeaterMaxCurrent
    {
        /// <summary>
        /// User Specified
        /// </summary>
        [Description("User Specified")]
        UserSpecified = 0,

        /// <summary>
        /// 0.45 A
        /// </summary>
        [Description("0.45 A")]
        I0_45A = 1,

        /// <summary>
        /// 0.63 A
        /// </summary>
        [Description("0.63 A")]
        I0_63A = 2

    }

    /// <summary>
    /// The warmup heater resistances. ”1” for 25 Ω and ”2” for 50 Ω
    /// </summary>
    [Scriptable]
    public enum Ls372WarmupHeaterResistance
    {
        /// <summary>
        /// Values start at 1, so default(Ls372WarmupHeaterResistance), which is 0, matches no
        /// member.
        /// </summary>
        [Description("25 Ω")]
        R25Ohms = 1,

        [Description("50 Ω")]
        R50Ohms = 2
    }


    /// <summary>
    /// Resistance measurement ranges (in Ω)
    /// </summary>
    [Scriptable]
    public enum Ls372ResistanceMeasurementRange
    {
        /// <summary>
        /// Members climb in half-decade steps, each pair of steps multiplying the range by ten,
        /// with 6.32 close to two times the square root of ten. For example, R2mOhm is 1 and R2Ohm
        /// is 7: six steps and a factor of 1000 apart.
        /// </summary>
        [Description("2.0 mΩ")]
        R2mOhm = 1,

        [Description("6.32 mΩ")]
        R6_32mOhm = 2,

        [Description("20.0 mΩ")]
        R20mOhm = 3,

        [Description("63.2 mΩ")]
        R63_2mOhm = 4,

        [Description("200 mΩ")]
        R200mOhm = 5,

        [Description("632 mΩ")]
        R632mOhm = 6,

        [Description("2.00 Ω")]
        R2Ohm = 7,

        [Description("6.32 Ω")]
        R6_32Ohm = 8,

        [Description("20.0 Ω")]
        R20Ohm = 9,

        [Description("63.2 Ω")]
        R63_2Ohm = 10,

        [Description("200 Ω")]
        R200Ohm = 11,

        [Description("632 Ω")]
        R632Ohm = 12,

        [Description("2.00 kΩ")]
        R2kOhm = 13,

        [Description("6.32 kΩ")]
        R6_32kOhm = 14,

        [Description("20.0 kΩ")]
        R20kOhm = 15,

        [Description("63.2 kΩ")]
        R63_2kOhm = 16,

        [Description("200 kΩ")]
        R200kOhm = 17,

        [Description("632 kΩ")]
        R632kOhm = 18,

        [Description("2.00 MΩ")]
        R2MegaOhm = 19,

        [Description("6.32 MΩ")]
        R6_32MegaOhm = 20,

        [Description("20.0 MΩ")]
        R20MegaOhm = 21,

        [Description("63.2 MΩ")]
        R63_2MegaOhm = 22
    }

    /// <summary>
    /// Voltage Excitation range
    /// </summary>
    [Scriptable]
    public enum Ls372VoltageExcitationRange
    {
        /// <summary>
        /// The same half-decade ladder as the resistance ranges: R2uV is 1 and R2mV is 7, a factor
        /// of 1000 apart.
        /// </summary>
        [Description("2.00 μV")]
        R2uV = 1,

        [Description("6.32 μV")]
        R6_32uV = 2,

        [Description("20.0 μV")]
        R20uV = 3,

        [Description("63.2 μV")]
        R63_2uV = 4,

        [Description("200 μV")]
        R200uV = 5,

        [Description("632 μV")]
        R632uV = 6,

        [Description("2.0 mV")]
        R2mV = 7,

        [Description("6.32 mV")]
        R6_32mV = 8,

        [Description("20.0 mV")]
        R20mV = 9,

        [Description("63.2 mV")]
        R63_2mV = 10,

        [Description("200 mV")]
        R200mV = 11,

        [Description("632 mV")]
        R632mV = 12
    }

    /// <summary>
    /// Current Excitation range on the ACT channel (max. DC Current in Ohm)
    /// </summary>
    //1 316pA     632k
    //2 1nA       200k
    //3 3.16nA    63.2k
    //4 10nA      20k
    //5 31.6nA    6.32k
    //6 100nA     2k

    [Scriptable]
    public enum Ls372ControlCurrentExcitationRange
    {
        /// <summary>
        /// Each current and resistance pair multiplies to about 200 µV, e.g. 316 pA × 632 kΩ ≈ 0.2
        /// mV and 100 nA × 2 kΩ = 0.2 mV, so a higher current goes with a lower resistance.
        /// </summary>
        [Description("316 pA/632 kΩ")]
        R316pA = 1,

        [Description("1.00 nA/200 kΩ")]
        R1nA = 2,

        [Description("3.16 nA/63.2 kΩ")]
        R3_16nA = 3,

        [Description("10.0 nA/20 kΩ")]
        R10nA = 4,

        [Description("31.6 nA/6.32 kΩ")]
        R31_6nA = 5,

        [Description("100 nA/2 kΩ")]
        R100nA = 6
    }

    /// <summary>
    /// Current Excitation range (max. DC Current in mA)
    /// </summary>
    [Scriptable]
    public enum Ls372CurrentExcitationRange
    {
        /// <summary>
        /// Twenty-two half-decade steps from 1.00 pA (value 1) to 31.6 mA (value 22). Value 13 is
        /// 1.00 µA: twelve steps and six decades above value 1.
        /// </summary>
        [Description("1.00 pA")]
        R1pA = 1,

        [Description("3.16 pA")]
        R3_16pA = 2,

        [Description("10.0 pA")]
        R10pA = 3,

        [Description("31.6 pA")]
        R31_6pA = 4,

        [Description("100 pA")]
        R100pA = 5,

        [Description("316 pA")]
        R316pA = 6,

        [Description("1.00 nA")]
        R1nA = 7,

        [Description("3.16 nA")]
        R3_16nA = 8,

        [Description("10.0 nA")]
        R10nA = 9,

        [Description("31.6 nA")]
        R31_6nA = 10,

        [Description("100 nA")]
        R100nA = 11,

        [Description("316 nA")]
        R316nA = 12,

        [Description("1.00 µA")]
        R1uA = 13,

        [Description("3.16 µA")]
        R3_16uA = 14,

        [Description("10.0 µA")]
        R10uA = 15,

        [Description("31.6 µA")]
        R31_6uA = 16,

        [Description("100 µA")]
        R100uA = 17,

        [Description("316  µA")]
        R316uA = 18,

        [Description("1.00 mA")]
        R1mA = 19,

        [Description("3.16 mA")]
        R3_16mA = 20,

        [Description("10.0 mA")]
        R10mA = 21,

        [Description("31.6 mA")]
        R31_6mA = 22
    }

    /// <summary>
    /// Unipolar, Bipolar Mode
    /// </summary>
    [Scriptable]
    public enum Ls372Polarity
    {
        [Description("Unipolar")]
        Unipolar = 0,

        [Description("Bipolar")]
        Bipolar = 1
    }

    /// <summary>
    /// Sample heater output.
    /// </summary>
    [Scriptable]
    public enum Ls372SampleHeaterRange
    {
        /// <summary>
        /// Off is 0 and so is the default value. The monitor pane also falls back to Off when the
        /// range data channel holds null.
        /// </summary>
        [Description("Off")]
        Off = 0,

        [Description("31.6 µA")]
        R31_6uA = 1,

        [Description("100 µA")]
        R100uA = 2,

        [Description("316 µA")]
        R316uA = 3,

        [Description("1.00 mA")]
        R1mA = 4,

        [Description("3.16 mA")]
        R3_16mA = 5,

        [Description("10.0 mA")]
        R10mA = 6,

        [Description("31.6 mA")]
        R31_6mA = 7,

        [Description("100 mA")]
        R100mA = 8
    }

    /// <summary>
    /// Still (and warm-up) heater output range: on or off.
    /// </summary>
    [Scriptable]
    public enum Ls372StillHeaterRange
    {
        /// <summary>
        /// The member is named Normal but is displayed as On.
        /// </summary>
        [Description("Off")]
        Off = 0,

        [Description("On")]
        Normal = 1
    }

    /// <summary>
    /// Output control mode
    /// </summary>
    [Scriptable]
    public enum Ls372OutputControlMode
    {
        [Description("Off")]
        Off = 0,

        [Description("Monitor Out")]
        MonitorOut = 1,

        [Description("Open Loop (Manual)")]
        OpenLoop = 2,

        [Description("Zone")]
        Zone = 3,

        [Description("Still")]
        Still = 4,

        [Description("Closed Loop (PID)")]
        ClosedLoop = 5,

        [Description("Warm Up")]
        WarmUp = 6
    }

    //Input Reading Status Byte Weighting
    //Valid                                    0
    //Current source overload                  1
    //Common mode overload                     2
    //Mixer overload                           4
    //Different amplifier overload             8
    //sensor units over                        16
    //sensor units under                       32
    //Temperature over                         64
    //Temperature under                        128

    /// <summary>
    /// Status of Ls372 when reading the temp from PrisaDex 372 AC Resistant Bridge
    /// </summary>
    [Flags]
    [Scriptable]
    public enum Ls372InputReadingStatus : byte
    {
        /// <summary>
        /// Valid has no bits set, so a reading is valid only when the whole status is zero.
        /// HasFlag(Valid) is true for every value, so test for Valid by equality. Faults combine by
        /// OR, e.g. CS_OVL | R_OVER is 0x11.
        /// </summary>
        Valid = 0,

        [Description("Current source overload")]
        CS_OVL = 1,

        [Description("Common mode overload")]
        VCM_OVL = 2,

        [Description("Mixer overload")]
        VMIX_OVL = 4,

        [Description("Differential amplifier overload")]
        VDIF_OVL = 8,

        [Description("Sensor units over")]
        R_OVER = 0x10,

        [Description("Sensor units under")]
        R_UNDER = 0x20,

        [Description("Temperature over")]
        T_OVER = 0x40,

        /// <summary>
        /// The eight single-bit flags fill the byte exactly, with no bit left for another flag.
        /// </summary>
        [Description("Temperature under")]
        T_UNDER = 0x80
    }


    [Scriptable]
    public enum Ls372Channel
    {
        /// <summary>
        /// A is -1, outside the numbered 1 to 16 range. Its description "A" is what the monitor
        /// pane uses to build data-channel names.
        /// </summary>
        [Description("A")]
        A = -1,

        [Description("0")]
        None = 0,

        /// <summary>
        /// All is the same value as None, so the two cannot be told apart at run time. Both carry
        /// the description "0", so either name gives the same text.
        /// </summary>
        [Description("0")]
        All = None,

        [Description("1")]
        _1 = 1,

        [Description("2")]
        _2 = 2,

        [Description("3")]
        _3 = 3,

        [Description("4")]
        _4 = 4,

        [Description("5")]
        _5 = 5,

        [Description("6")]
        _6 = 6,

        [Description("7")]
        _7 = 7,

        [Description("8")]
        _8 = 8,

        [Description("9")]
        _9 = 9,

        [Description("10")]
        _10 = 10,

        [Description("11")]
        _11 = 11,

        [Description("12")]
        _12 = 12,

        [Description("13")]
        _13 = 13,

        [Description("14")]
        _14 = 14,

        [Description("15")]
        _15 = 15,

        [Description("16")]
        _16 = 16
    }

    /// <summary>
    /// Reading status.
    /// </summary>
    [Scriptable]
    public enum Ls372InputSettleStatus
    {
        /// <summary>
        /// No explicit values: Valid is 0, FirmwareFilter 1 and Hardware 2. Inserting a member
        /// renumbers every member after it.
        /// </summary>
        Valid,

        [Description("Firmware filter")]
        FirmwareFilter,

        Hardware
    }

    namespace Enums
    {
        [Scriptable]
        public enum Ls372ScanMode
        {
            [Description("Manual")]
            Manual = 0,

            [Description("AutoScan")]
            AutoScan = 1
        }

        /// <summary>
        /// The revision of which output is associated with the model 3716 scanctrl
        /// </summary>

        public enum Ls372AssociatedOutput
        {
            /// <summary>
            /// None is selected.
            /// </summary>
            [Description("None")]
            None = 0,

            /// <summary>
            /// SAMPLE is selected.
            /// </summary>
            [Description("Sample")]
            Sample = 1,

            /// <summary>
            /// WARMUP is selected.
            /// </summary>
            [Description("Warmup")]
            Warmup = 2
        }
    }
    /// <summary>
    /// Excitation frequencies for use with the resistive bridge, in the range of 9.8 Hz to 18.2 Hz.
    /// </summary>
    /// 1 9.8 Hz
    /// 2 13.7 Hz
    /// 3 16.2 Hz
    /// 4 11.6 Hz
    /// 5 18.2 Hz

    [Scriptable]
    public enum Ls372Frequency
    {
        /// <summary>
        /// Values are codes, not sorted by frequency. Code 4 is 11.6 Hz, which lies between codes 1
        /// and 2, so ordering by value does not order by frequency.
        /// </summary>
        [Description("9.8 Hz")]
        F9_8Hz = 1,

        [Description("13.7 Hz")]
        F13_7Hz = 2,

        [Description("16.2 Hz")]
        F16_2Hz = 3,

        [Description("11.6 Hz")]
        F11_6Hz = 4,

        [Description("18.2 Hz")]
        F18_2Hz = 5,


    }


    /// <summary>
    /// The heater register status flags; reset after each read.
    /// </summary>
    /// RAMPW            0x01
    //VRC              0x02
    //VRM              0x04
    //ALARM            0x08
    //OVLD             0x10
    //ESB              0x20
    //MSS              0x40
    //RAMPS            0x80
    [Flags]
    [Scriptable]
    public enum Ls372Status
    {
        /// <summary>
        /// Single-bit flags within one byte, and several can be set together, e.g. ALARM | OVLD is
        /// 0x18.
        /// </summary>
        None = 0x00,
        RAMPW = 0x01,
        VRC = 0x02,
        VRM = 0x04,
        ALARM = 0x08,
        OVLD = 0x10,
        ESB = 0x20,
        MSS = 0x40,
        RAMPS = 0x80
    }

    /// <summary>
    /// The revision of which temperature coefficient is used.
    /// </summary>
    [Scriptable]
    public enum Ls372TemperatureCoefficient
    {
        /// <summary>
        /// Values start at 1, and 0 is not a named coefficient.
        /// </summary>
        [Description("Negative")]
        Negative = 1,

        [Description("Positive")]
        Positive = 2
    }

    /// <summary>
    /// The available units for control input channel excitation.
    /// </summary>
    /// ”Unit” 1     K
    // ””       2     Ω
    [Scriptable]
    public enum Ls372Units
    {
        /// <summary>
        /// Also exposed as an input's display units. There is no 0 member.
        /// </summary>
        [Description("K")]
        Kelvin = 1,

        [Description("Ω")]
        Ohms = 2
    }

    /// <summary>
    /// Additional instruments or features installed in the instrument.
    /// </summary>
    //NONE = 0;
    //SCANNER3708 = 1;
    //SCANNER3726 = 2;
    [Scriptable]
    public enum Ls372Option
    {
        /// <summary>
        /// When the option is None, the monitor pane marks no channel as active.
        /// </summary>
        [Description("None")]
        None = 0,

        [Description("3708")]
        Scanner3708 = 1,

        [Description("3726/3716")]
        Scanner3726 = 2
    }

    /// <summary>
    /// The heater ranges for the control channel
    /// </summary>
    [Scriptable]
    public enum Ls372Heater
    {
        /// <summary>
        /// Sample is 0, so a heater field left at its default reads as Sample.
        /// </summary>
        [Description("Sample")]
        Sample = 0,

        [Description("Warm up")]
        Warmup = 1,

        [Description("Still")]
        Still = 2
    }
}
