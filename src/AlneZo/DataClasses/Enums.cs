using IntelHexComm.Structures;

namespace AlneZo.DataClasses
{
    /// <summary>
    /// The device types of the panel elements, numbered as in the gateway's customer data.
    /// </summary>
    public enum DeviceType : ushort
    {
        DEV_ANYTYPE,
        DEV_UE,
        DEV_AK,
        DEV_LOOP,
        DEV_EARTH,
        DEV_NETZ,
        DEV_AKKU,
        DEV_COM,
        DEV_SYS,
        DEV_UE_F,
        DEV_AK_F,
        DEV_IN,
        DEV_OUT,
        DEV_AE,
        DEV_NETW,
        DEV_FSD,
        DEV_UE_T,
        DEV_ERKUND,
        DEV_SI,
        DEV_SERIF,
        DEV_PARIF,
        DEV_BFST,
        DEV_LOESCH,
        DEV_NETD,
        DEV_COPRO,
        DEV_SYLELIA,
        DEV_FUSE,
        DEV_LINE,
        DEV_OV,
        DEV_EXT,
        DEV_ABF,
        DEV_FBF,
        DEV_UZ,
        DEV_FSE,
        DEV_FSD_EN,
        DEV_DECKEL,
        DEV_OUT_A,
        DEV_BLITZL,
        DEV_SUMMER,
        DEV_CTRL,
        DEV_ALORG,
        DEV_LPT,
        DEV_LB,
        DEV_TUER,
        DEV_USER,
        DEV_MEM,
        DEV_SPRK,
        DEV_MODUL,
        DEV_MELD,
        DEV_GRP,
        DEV_P_IN,
        DEV_BEREICH,
        DEV_ADR32,
        DEV_ADR16,
        DEV_LOGO,
        DEV_GRPMELD,
        DEV_PROTOCOL,
        DEV_MB_IN,
        DEV_MB_OUT,
        DEV_MB,
        DEV_LI,
        DEV_PSB,
        DEV_UEF,
        DEV_FM,
        DEV_RAL,
        DEV_NETZAKKU,
        DEV_BSE,
        DEV_BPA,
        DEV_SE,
        DEV_RS_OUT,
        DEV_AREA,
        DEV_PAGER,
        DEV_RTC,
        DEV_HZ,
        DEV_ZR,
        DEV_MONITOR,
        DEV_DISPLAY,
        DEV_RAUCH,
        DEV_FBFTAST,
        DEV_COM_EDP,
        DEV_PRLTG,
        DEV_REV,
        DEV_BMZ,
        DEV_AK_DBM,
        DEV_RS232,
        DEV_CYNETO,
        DEV_CPU,
        DEV_BATTERY,
        DEV_RELAY,
        DEV_HARDWARE,
        DEV_SOFTWARE,
        DEV_ADC,
        DEV_WEB,
        DEV_TEL,
        DEV_MODBUS,
        DEV_SST,
        DEV_UE_ESSER,
        DEV_NETZ_ESSER,
        DEV_SIEMENS_GRP,
        DEV_VERZ
    }

    /// <summary>
    /// The event groups a rule or text applies to. Alle_Ereignisse matches every event; each
    /// other value is the number of the gateway's code (Codes) for that group, as the code texts
    /// ('X') are matched by (byte)EventCode and the providers' code tables name these codes.
    /// </summary>
    public enum EventCodes : byte
    {
        Alle_Ereignisse = 0xFF,
        Alarme = (byte)Codes.feuer,
        Störungen = (byte)Codes.stoe,
        Abschaltungen = (byte)Codes.absch,
        TechnischeMeldungen = (byte)Codes.tech_al,
        Voralarme = (byte)Codes.alarm,
        Aktivierungen = (byte)Codes.ausgeloest,
        Informationen = (byte)Codes.information,
        GasAlarme = (byte)Codes.gas,
        TestModi = (byte)Codes.pruefbetrieb,
        TestAktivierungen = (byte)Codes.ausgel_test,
        ErstAlarmZmaZga = (byte)Codes.g2m_abh,
        // The files show no code of its own (its providers list it where others list Alarme),
        // so it keeps its place in this list as its plain value.
        AufzeichnungsKontrolle = 11,
        InspektionsAlarme = (byte)Codes.feuer_rev,
        Revisionen = (byte)Codes.revision,
        // Only NSC offers it, with a table built from its event codes; named after Codes.hinw.
        Hinweise = (byte)Codes.hinw
    }

    public enum RuleTypes
    {
        In = 0,
        Out = 1,
        InAndOut = 2
    }

    public enum ParityBits
    {
        none,
        odd,
        even,
        zero,
        one
    }

    public enum StopBits
    {
        one,
        onePointFive,
        two
    }

    /// <summary>
    /// Special firmware versions of the gateway. The program knows none by name, so a
    /// configuration keeps the standard one (0).
    /// </summary>
    public enum Sonderversion : byte
    {
    }

    /// <summary>
    /// What a rule's text trigger is compared with; the values are Kdf.TEXTTRIGGER_CODE and
    /// Kdf.TEXTTRIGGER_ELEMENT.
    /// </summary>
    public enum TKdfTextTriggerOptions : byte
    {
        TTRG_OPT_EQ_CODETEXT = 1,
        TTRG_OPT_EQ_ELEMENTTEXT = 4
    }
}
