namespace AlneZo.DataClasses
{
    /// <summary>
    /// A character of the configuration's texts and the byte the pager system receives for it.
    /// </summary>
    public class CharacterConversion
    {
        public char OriginalCharacter { get; private set; }
        public byte ConvertedCharacterByteValue { get; private set; }

        public CharacterConversion(char _original, byte _converted)
        {
            OriginalCharacter = _original;
            ConvertedCharacterByteValue = _converted;
        }
    }
}
