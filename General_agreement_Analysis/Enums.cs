/*
 * Lists the byte codes the meter protocol uses for commands, ranges, global marks, function marks,
 * units and extra marks. AgreementObj, MeterAllDataShow and LogDataType cast raw frame bytes
 * straight to these types, so a byte with no member still casts and keeps its number. The
 * Description attributes supply display text through GetEnumDesc in AgreementDataprocessing. That
 * method falls back to the member name, or to the number itself when the value has no member.
 */
using System.ComponentModel;

namespace General_agreement_Analysis
{
    /// <summary>
    /// Cast from the byte after the frame header. These members carry no Description, so
    /// GetEnumDesc returns their names. Several codes that MeterCMD sends, such as 0xC1, 0xC2,
    /// 0xBF, 0xBA, 0xB9 and 0xAD, have no member here and would show as numbers.
    /// </summary>
    public enum Enum_CMD                                                 //命令表
    {
        None = 0,
        Real = 0xC3,
        Battery = 0xC5,
        HOLD = 0x90,
        MaxMin = 0x91,
        VEL_TEMP_TYPE_K = 0xA2,
        Backlight = 0xA3,
        UP = 0xA4,
        Down = 0xA5,
        Sound = 0xA6,
        PowerOff = 0xA7,
        DeviceName = 0xAC,
        DeviceSerialNumber = 0xAE,
        DeviceVersion = 0xAF,
        /// <summary>
        /// These three codes select the count, record and header branches of the AgreementObj
        /// constructor; every other code goes to the measurement branch.
        /// </summary>
        LogGroupAll = 0xB0,
        LogGroupInfo = 0xB1,
        LogGroupData = 0xB2,
        LogClear = 0xB3,
        Buzz = 0xB4,
        StorageFull = 0xB5,
       
        Max = 0xB6,

        Light = 0xB7,

        Mode = 0xB8,

        Rang = 0xBB,

        INRUSH = 0xBC,

        Calibration = 0xBD,
    }

    /// <summary>
    /// Read from the byte right after the command in a measurement frame. Each description equals
    /// its member name, except None, which shows as empty text.
    /// </summary>
    public enum Enum_Gear                    //档位
    {
        [Description("")]
        None = 0,
        [Description("CH_DCV")]
        CH_DCV = 1,
        [Description("CH_OHM_BZ_DIO_CAP")]
        CH_OHM_BZ_DIO_CAP = 2,
        [Description("CH_HZ")]
        CH_HZ = 3,
        [Description("CH_TYPE_K")]
        CH_TYPE_K = 4,
        [Description("CH_10A")]
        CH_10A = 5,
        [Description("CH_MA")]
        CH_MA = 6,
        [Description("CH_UA")]
        CH_UA = 7,
        [Description("CH_FLEXIBLE_COIL")]
        CH_FLEXIBLE_COIL = 8,
        [Description("CH_ACV")]
        CH_ACV = 9,
    }

    /// <summary>
    /// Read from the byte five places after the command; value 1 is displayed as HOLD.
    /// </summary>
    public enum Enum_GlobaMark
    {
        [Description("")]
        None = 0,
        [Description("HOLD")]
        Max = 1,
    }
    /// <summary>
    /// Read from byte 5 of a measurement record of 8 bytes or more, and from byte 0 of a
    /// LogDataType description. The letter-named members are displayed by their descriptions. Codes
    /// 13, 14, 17 to 23 and 37 have no member, so GetEnumDesc shows them as numbers.
    /// </summary>
    public enum Enum_FunMark
    {
        [Description("")]
        None = 0,
        [Description("Auto")]
        A = 1,
        [Description("Rel")]
        B = 2,
        [Description("Max")]
        C = 3,
        [Description("Min")]
        D = 4,
        [Description("Pmax")]
        E = 5,
        [Description("Pmin")]
        F = 6,
        [Description("G")]
        G = 7,
        [Description("H")]
        H = 8,
        [Description("I")]
        I = 9,
        [Description("Notice")]
        J = 10,
        [Description("Time")]
        K = 11,
        [Description("Δ")]
        Biao = 12,
        [Description("Fast")]
        Fast = 15,
        [Description("Slow")]
        Slow = 16,
        [Description("TypeK")]
        TypeK = 24,
        [Description("Him")]
        Himd = 25,
        [Description("Val")]
        Val = 26,
        [Description("Light")]
        Light = 27,
        [Description("Humd")]
        HumdOnly = 28,
        [Description("Flow")]
        Flow = 29,
        [Description("Area")]
        Area = 30,
        [Description("T Temp")]
        T_Temp = 31,
        [Description("IR Temp")]
        IR_Temp = 32,
        [Description("L")]
        Color_L = 33,
        [Description("a")]
        Color_A = 34,
        [Description("b")]
        Color_B = 35,
        [Description("Dif")]
        Color_Dif = 36,
        [Description("DIF")]
        Dif = 38,
    }
    /// <summary>
    /// Read from byte 6 of a measurement record and from byte 1 of a LogDataType description. Some
    /// texts repeat across codes, such as KV for 1 and 7, V for 2 and 8, and mV for 3 and 9, so the
    /// text alone cannot tell those DC and AC codes apart. Codes 62 to 65 have no member.
    /// </summary>
    public enum Enum_Unit                  //单位标记
    {
        [Description("")]
        None = 0,
        [Description("KV")]
        KV_DC = 1,
        [Description("V")]
        V_DC = 2,
        [Description("mV")]
        mV_DC = 3,
        [Description("A")]
        A_DC = 4,
        [Description("mA")]
        mA_DC = 5,
        [Description("μA")]
        μA_DC = 6,
        [Description("KV")]
        KV_AC = 7,
        [Description("V")]
        V_AC = 8,
        [Description("mV")]
        mV_AC = 9,
        [Description("A~")]
        A_AC = 10,
        [Description("mA~")]
        mA_AC = 11,
        [Description("μA~")]
        μA_AC = 12,
        [Description("kV AC+DC")]
        KV_ACDC = 13,
        [Description("V AC+DC")]
        V_ACDC = 14,
        [Description("mV AC+DC")]
        mV_ACDC = 15,
        [Description("A AC+DC")]
        A_ACDC = 16,
        [Description("mA AC+DC")]
        mA_ACDC = 17,
        [Description("μA AC+DC")]
        μA_ACDC = 18,
        [Description("MHz")]
        MHz = 19,
        [Description("KHz")]
        KHz = 20,
        [Description("Hz")]
        Hz = 21,
        [Description("MΩ")]
        MΩ = 22,
        [Description("KΩ")]
        KΩ = 23,
        [Description("Ω")]
        Ω = 24,
        [Description("F")]
        F = 25,
        [Description("mF")]
        mF = 26,
        [Description("uF")]
        uF = 27,
        [Description("nF")]
        nF = 28,
        [Description("pF")]
        pF = 29,
        [Description("%")]
        Sign = 30,
        [Description("S")]
        S = 31,
        [Description("@")]
        At = 32,
        [Description("E")]
        E = 33,
        [Description("°C")]
        Temp_C = 34,
        [Description("°F")]
        Temp_F = 35,
        [Description("K")]
        Temp_K = 36,
        [Description("VDF")]
        VFD = 37,
        [Description("m/s")]
        Speed_ms = 38,
        [Description("km/h")]
        Speed_kmh = 39,
        [Description("ft/min")]
        Speed_ftmin = 40,
        [Description("MPH")]
        Speed_mph = 41,
        [Description("knots")]
        Speed_knots = 42,
        [Description("%RH")]
        Humidity = 43,
        [Description("dBA")]
        Noise_dba = 44,
        [Description("dbC")]
        Noise_dbc = 45,
        [Description("kPa")]
        Pressure = 46,
        [Description("ms")]
        ms = 47,
        [Description("Lux")]
        Lux = 48,
        [Description("Fc")]
        Fc = 49,
        [Description("CMM")]
        CMM = 50,
        [Description("CFM")]
        CFM = 51,
        [Description("cm²")]
        CM2 = 52,
        [Description("ft²")]
        Ft2 = 53,
        [Description("in²")]
        in2 = 54,
        [Description("KW/h")]
        KWH = 55,
        [Description("PF")]
        KWF = 56,
        [Description("THD")]
        THD = 57,
        [Description("||||")]
        Ramp = 58,
        [Description("KW")]
        ActivePower = 59,
        [Description("kVA")]
        ApparentPower = 60,
        [Description("%TPM")]
        TPM = 61,
        [Description("CD")]
        Illumination = 66,
        [Description("bar")]
        Bar = 67,
        [Description("ozin²")]
        Ozin = 68,
        [Description("psi")]
        Psi = 69,
        [Description("inHg")]
        InHg = 70,
        [Description("mbar")]
        Mbar = 71,
        [Description("mmHg")]
        MmHg = 72,
        [Description("kgcm²")]
        Kgcm = 73,
        [Description("inH₂O")]
        Inwater = 74,
        [Description("ftH₂O")]
        Ftwater = 75,
        [Description("cmH₂O")]
        Cmwater = 76,
    }

    /// <summary>
    /// Read from byte 7 of a measurement record of 8 bytes or more. Only 0, 3, 4 and 17 are named,
    /// and 5-byte log records never set it, so for them it stays None.
    /// </summary>
    public enum Enum_OtherMark
    {
        [Description("")]
        None = 0,
        [Description("Max")]
        Max = 3,
        [Description("Min")]
        Min = 4,
        [Description("Avg")]
        Avg = 17,
    }
}
