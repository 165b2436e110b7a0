using System;

namespace AlneZo.TextImport
{
    /// <summary>
    /// Options of a text import.
    /// </summary>
    [Flags]
    public enum ImportOptions
    {
        NoOptions = 0,
        NoEmptyTextElements = 1
    }

    /// <summary>
    /// Reads an enum value from a table cell: its name (any case) or its number.
    /// </summary>
    public static class EnumToString<T> where T : struct
    {
        public static bool TryParse(string _text, out T _value)
        {
            return Enum.TryParse(_text.Trim(), true, out _value);
        }
    }
}
