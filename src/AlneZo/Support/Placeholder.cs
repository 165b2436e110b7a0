namespace AlneZo.Support
{
    /// <summary>
    /// The placeholders of a text rule. CodeText up to TypeText count from 0, so that a text
    /// trigger option (Kdf.TEXTTRIGGER_CODE = 1 ... TEXTTRIGGER_TYPE = 8) less one names its
    /// placeholder.
    /// </summary>
    public enum Placeholder
    {
        None = -2,
        Default = -1,
        CodeText = 0,
        AddressText,
        ObjectText,
        ElementText,
        EventText,
        ParentText,
        GrandparentText,
        TypeText,
        EventTime,
        EventDate,
        SystemTime,
        SystemDate,
        HexCode,
        ElementIdHost,
        ElementIdSequenceNo,
        RelaisAndZaehler
    }
}
