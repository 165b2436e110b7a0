/*
 * Builds output text from a rule string by replacing bracketed placeholders with fields of a
 * shared TextInfo record, and also supplies each placeholder's letter, default rule, label and
 * description. Callers fill the TextInfo, through SetInfoText or TextInfoStrings, set TextRule,
 * and then call GenerateTextFromRule. That method scans the rule once with a small state machine
 * and stops at a given maximum length. A placeholder has the form [letter offset,length], may
 * carry quoted text before the letter or after the numbers, and the hex form [X..] emits a single
 * character. Clone returns a copy with its own TextInfo, so later changes to one do not show in
 * the other.
 */
using System;
using System.Linq;
using System.Text;

namespace AlneZo.Support
{
    public class TextRuleHelper : ICloneable
    {
        #region enums Flag, State

        /// <summary>
        /// Bits combined while GenerateTextFromRule runs. The two NEGATIV bits and the hexcode bit
        /// describe the current placeholder and stay set until it completes or a new '[' starts.
        /// ADD_CHARACTER and ADD_REPLACEMENT are cleared before each character and request output
        /// after the switch. RULE_COMPLETE ends the placeholder and resets everything.
        /// </summary>
        [Flags]
        private enum Flag
        {
            None = 0x00,
            FL_OFFSET_NEGATIV = 0x01,
            FL_LENGTH_NEGATIV = 0x02,
            FL_ADD_CHARACTER = 0x04,
            FL_ADD_REPLACEMENT = 0x08,
            FL_OFFSET_IS_HEXCODE = 0x10,
            FL_RULE_COMPLETE = 0x20
        }

        /// <summary>
        /// Parser position in a rule: START is plain text, TYPE expects the letter or an opening
        /// quote, PRETEXT copies quoted text before the letter, OFFSET, LENGTH and LENGTH_CONT read
        /// the numbers, POSTTEXT copies quoted text after them, and FINISH skips to the closing
        /// ']'.
        /// </summary>
        private enum State
        {
            ST_START,
            ST_TYPE,
            ST_PRETEXT,
            ST_OFFSET,
            ST_LENGTH,
            ST_LENGTH_CONT,
            ST_POSTTEXT,
            ST_FINISH
        }

        #endregion

        #region TextInfo

        /// <summary>
        /// Source texts for the placeholders, one field per letter except X. Fields start as null,
        /// and GenerateTextFromRule writes no substring for a placeholder whose field is null.
        /// </summary>
        public class TextInfo
        {
            public string codeText;
            public string addressText;
            public string objectText;
            public string typeText;
            public string eventText;
            public string elementText;
            public string parentText;
            public string grandParentText;
            public string eventTimeText;
            public string eventDateText;
            public string systemTimeText;
            public string systemDateText;
            public string elementIdHostText;
            public string elementIdSeqText;
        }

        #endregion

        private TextInfo m_textInfo = new TextInfo();

        /// <summary>
        /// Read by GetInfoText, SetInfoText and GenerateTextFromRule. The setter replaces the whole
        /// object, so two helpers given the same TextInfo see each other's changes.
        /// </summary>
        public TextInfo TextInfoStrings
        {
            get { return m_textInfo; }
            set { m_textInfo = value; }
        }

        /// <summary>
        /// Parsed by GenerateTextFromRule; an empty rule gives an empty result.
        /// </summary>
        private string m_textRule = "";

        public string TextRule
        {
            get { return m_textRule; }
            set { m_textRule = value; }
        }

        /// <summary>
        /// Letters that follow '[' (or a closing pretext quote) in a rule and choose the source
        /// text. X instead makes the following digits a character code.
        /// </summary>
        public const char CODE_CHAR      = 'C';
        public const char ADDRESS_CHAR   = 'A';
        public const char OBJECT_CHAR    = 'O';
        public const char ELEMENT_CHAR   = 'E';
        public const char EVENT_CHAR     = 'D';
        public const char PARENT_CHAR    = 'P';
        public const char GRANDPARENT_CHAR = 'G';
        public const char TYPE_CHAR      = 'T';
        public const char EVENTTIME_CHAR = 'H';
        public const char EVENTDATE_CHAR = 'J';
        public const char SYSTIME_CHAR   = 'K';
        public const char SYSDATE_CHAR   = 'L';
        public const char HEXCODE_CHAR   = 'X';
        public const char ELEMID_HOST_CHAR  = 'R';
        public const char ELEMID_SEQ_CHAR   = 'S';
        /// <summary>
        /// Single quote that encloses literal text placed before the letter or after the offset and
        /// length numbers.
        /// </summary>
        public const char PRETEXT_CHAR   = '\'';

        /// <summary>
        /// Looks a key up through MainWindow._Text; used for the label and description strings
        /// below.
        /// </summary>
        private static string _Text(string key)
        {
            return MainWindow._Text(key);
        }

        #region Place ID, text rules, labels, descriptions

        /// <summary>
        /// Gives the same letters that GenerateTextFromRule matches. A Placeholder value without a
        /// letter throws ArgumentException.
        /// </summary>
        public static Char GetPlaceholderId(Placeholder _placeholder)
        {
            switch (_placeholder)
            {
                case Placeholder.CodeText:          return CODE_CHAR;
                case Placeholder.AddressText:       return ADDRESS_CHAR;
                case Placeholder.ObjectText:        return OBJECT_CHAR;
                case Placeholder.ElementText:       return ELEMENT_CHAR;
                case Placeholder.EventText:         return EVENT_CHAR;
                case Placeholder.ParentText:        return PARENT_CHAR;
                case Placeholder.GrandparentText:   return GRANDPARENT_CHAR;
                case Placeholder.TypeText:          return TYPE_CHAR;
                case Placeholder.EventTime:         return EVENTTIME_CHAR;
                case Placeholder.EventDate:         return EVENTDATE_CHAR;
                case Placeholder.SystemTime:        return SYSTIME_CHAR;
                case Placeholder.SystemDate:        return SYSDATE_CHAR;
                case Placeholder.HexCode:           return HEXCODE_CHAR;
                case Placeholder.ElementIdHost:     return ELEMID_HOST_CHAR;
                case Placeholder.ElementIdSequenceNo: return ELEMID_SEQ_CHAR;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Default rule to insert for a placeholder, such as "[A]". Hex gets a two-digit default
        /// code, so the result is "[X21]".
        /// </summary>
        public static string GetPlaceholderTextRule(Placeholder _placeholder)
        {
            if (_placeholder == Placeholder.HexCode)
            {
                const byte Anzeige_Default = 0x21;  // ORIGINAL-Vorgabe

                return "[" + HEXCODE_CHAR + Anzeige_Default.ToString("X2") + "]";
            }
            else
                return "[" + GetPlaceholderId(_placeholder) + "]";
        }

        /// <summary>
        /// Unknown values give an empty string rather than the exception thrown by
        /// GetPlaceholderId.
        /// </summary>
        public static string GetPlaceholderLabelText(Placeholder _placeholder)
        {
            switch (_placeholder)
            {
                case Placeholder.CodeText:
                    return _Text("Code-Text");
                case Placeholder.AddressText:
                    return _Text("Adress-Text");
                case Placeholder.ObjectText:
                    return _Text("Objekt-Text");
                case Placeholder.ElementText:
                    return _Text("Element-Text");
                case Placeholder.EventText:
                    return _Text("Ereignis-Text");
                case Placeholder.ParentText:
                    return _Text("Eltern-Text");
                case Placeholder.GrandparentText:
                    return _Text("Großeltern-Text");
                case Placeholder.TypeText:
                    return _Text("Element-Typ-Text");
                case Placeholder.EventTime:
                    return (string)(multiLanguage._Text)"Event-Time-Text";
                case Placeholder.EventDate:
                    return (string)(multiLanguage._Text)"Event-Date-Text";
                case Placeholder.SystemTime:
                    return (string)(multiLanguage._Text)"System-Time-Text";
                case Placeholder.SystemDate:
                    return (string)(multiLanguage._Text)"System-Date-Text";
                case Placeholder.HexCode:
                    return (string)(multiLanguage._Text)"HexCode-Text";
                case Placeholder.ElementIdHost:
                    return (string)(multiLanguage._Text)"ElementId-Host-Text";
                case Placeholder.ElementIdSequenceNo:
                    return (string)(multiLanguage._Text)"ElementId-Seq-Text";
                default:
                    return "";
            }
        }

        /// <summary>
        /// The ObjectText and HexCode descriptions span two lines joined with CR LF; unknown values
        /// give an empty string.
        /// </summary>
        public static string GetPlaceholderDescriptionText(Placeholder _placeholder)
        {
            switch (_placeholder)
            {
                case Placeholder.CodeText:
                    return _Text("Generierter Text des Ereigniscodes (über CynetoProg-Win manipulierbar).");
                case Placeholder.AddressText:
                    return _Text("Text der BMZ für die Elementadresse.");
                case Placeholder.ObjectText:
                    return _Text("Generierte Standardausgabe für die Objekt-Informationen des Elements,") + "\r\n" 
                        + _Text("(für Melder z.B. Gruppe/Melder, sonst eine Kombination aus Typ-Text und Adress-Text).");
                case Placeholder.ElementText:
                    return _Text("Kundentext der BMZ für das Element.");
                case Placeholder.EventText:
                    return _Text("Beschreibungstext der BMZ für die Art des Ereignisses.");
                case Placeholder.ParentText:
                    return _Text("Kundentext der BMZ für die Elternebene des Elements.");
                case Placeholder.GrandparentText:
                    return _Text("Kundentext der BMZ für die Großelternebene des Elements.");
                case Placeholder.TypeText:
                    return _Text("Text der BMZ für die Art des Elements.");
                case Placeholder.EventTime:
                    return (string)(multiLanguage._Text)"Zeit des Auftretens des Ereignisses";
                case Placeholder.EventDate:
                    return (string)(multiLanguage._Text)"Datum des Auftretens des Ereingisses";
                case Placeholder.SystemTime:
                    return (string)(multiLanguage._Text)"Aktuelle Uhrzeit des Systems";
                case Placeholder.SystemDate:
                    return (string)(multiLanguage._Text)"Aktuelles Datum des Systems";
                case Placeholder.HexCode:
                    return (string)(multiLanguage._Text)"Beliebiger Hexadezimalwert für 1 Byte (00...FF)" + "\r\n" + (string)(multiLanguage._Text)"z.B. \"[X1F]\" fuer 0x1F";
                case Placeholder.ElementIdHost:
                    return (string)(multiLanguage._Text)"Element-ID des Objektes, Host-Teil";
                case Placeholder.ElementIdSequenceNo:
                    return (string)(multiLanguage._Text)"Element-ID des Objektes, Sequencenummer-Teil";
                default:
                    return "";
            }
        }

        #endregion

        #region GetInfoText, SetInfoText

        /// <summary>
        /// HexCode has no stored text and gives an empty string; unknown values throw
        /// ArgumentException.
        /// </summary>
        public string GetInfoText(Placeholder _placeholder)
        {
            switch (_placeholder)
            {
                case Placeholder.CodeText:          return TextInfoStrings.codeText;
                case Placeholder.AddressText:       return TextInfoStrings.addressText;
                case Placeholder.ObjectText:        return TextInfoStrings.objectText;
                case Placeholder.ElementText:       return TextInfoStrings.elementText;
                case Placeholder.EventText:         return TextInfoStrings.eventText;
                case Placeholder.ParentText:        return TextInfoStrings.parentText;
                case Placeholder.GrandparentText:   return TextInfoStrings.grandParentText;
                case Placeholder.TypeText:          return TextInfoStrings.typeText;
                case Placeholder.EventTime:         return TextInfoStrings.eventTimeText;
                case Placeholder.EventDate:         return TextInfoStrings.eventDateText;
                case Placeholder.SystemTime:        return TextInfoStrings.systemTimeText;
                case Placeholder.SystemDate:        return TextInfoStrings.systemDateText;
                case Placeholder.HexCode:           return "";
                case Placeholder.ElementIdHost:     return TextInfoStrings.elementIdHostText;
                case Placeholder.ElementIdSequenceNo:   return TextInfoStrings.elementIdSeqText;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// HexCode is accepted and ignored, because X draws its value from the rule itself; unknown
        /// values throw ArgumentException.
        /// </summary>
        public void SetInfoText(Placeholder _placeholder, string _text)
        {
            switch (_placeholder)
            {
                case Placeholder.CodeText:
                    TextInfoStrings.codeText = _text;
                    break;
                case Placeholder.AddressText:
                    TextInfoStrings.addressText = _text;
                    break;
                case Placeholder.ObjectText:
                    TextInfoStrings.objectText = _text;
                    break;
                case Placeholder.ElementText:
                    TextInfoStrings.elementText = _text;
                    break;
                case Placeholder.EventText:
                    TextInfoStrings.eventText = _text;
                    break;
                case Placeholder.ParentText:
                    TextInfoStrings.parentText = _text;
                    break;
                case Placeholder.GrandparentText:
                    TextInfoStrings.grandParentText = _text;
                    break;
                case Placeholder.TypeText:
                    TextInfoStrings.typeText = _text;
                    break;
                case Placeholder.EventTime:
                    TextInfoStrings.eventTimeText = _text;
                    break;
                case Placeholder.EventDate:
                    TextInfoStrings.eventDateText = _text;
                    break;
                case Placeholder.SystemTime:
                    TextInfoStrings.systemTimeText = _text;
                    break;
                case Placeholder.SystemDate:
                    TextInfoStrings.systemDateText = _text;
                    break;
                case Placeholder.HexCode:
                    break;
                case Placeholder.ElementIdHost:
                    TextInfoStrings.elementIdHostText = _text;
                    break;
                case Placeholder.ElementIdSequenceNo:
                    TextInfoStrings.elementIdSeqText = _text;
                    break;
                default:
                    throw new ArgumentException();
            }
        }

        #endregion

        /// <summary>
        /// Normalises an object text of the form "group/number". With _leadingZeros, "2/9" becomes
        /// "00002/09"; without it, " 02 / 9" becomes "2/9". If the first part is not a number, the
        /// input comes back unchanged. If only the second part fails, just the first number is kept
        /// ("2/x" gives "00002"). Anything after a second '/' is dropped ("2/9/4" gives
        /// "00002/09"). A null input throws NullReferenceException at Split.
        /// </summary>
        public static string GenerateObjectText(string _objectText, bool _leadingZeros )
        {
            // Parse the string for "d/d" (WG/Melder) format, i.e., "2/9", and pad each number with the
            // appropriate amount of zeroes to make it look "more proper."

            string[] arrText = _objectText.Split('/');
            int iWG;
            int Melder;

            if (arrText.Length >= 1)
            {
                // int.TryParse reads leading zeros itself, so "000" gives 0.
                if (arrText.Length > 0 && int.TryParse(arrText[0].Trim(), out iWG))
                {
                    // Pads to five digits for the first number and two for the second; longer
                    // numbers are not cut, so 123456 stays "123456".
                    if (_leadingZeros)
                        _objectText = String.Format("{0:00000}", iWG);
                    else
                        _objectText = String.Format("{0}", iWG);

                    if (arrText.Length > 1 && int.TryParse(arrText[1].Trim(), out Melder))
                    {
                        if (_leadingZeros)
                            _objectText += String.Format("/{0:00}", Melder);
                        else
                            _objectText += String.Format("/{0}", Melder);
                    }
                }
            }
            return _objectText;
        }

        /// <summary>
        /// Expands m_textRule using the current TextInfo and writes at most _maxOutLength
        /// characters. Plain characters are copied, and '[' starts a placeholder. With addressText
        /// "ABCDEFG": "[A]" gives all seven, "[A2]" gives "CDEFG", "[A2,3]" gives "CDE", "[A-3]"
        /// gives "EFG", "[A1,-2]" gives "BCDE", "['Adr: 'A]" gives "Adr: ABCDEFG", and "[A'!']"
        /// gives "ABCDEFG!".
        /// </summary>
        public string GenerateTextFromRule(int _maxOutLength)
        {
            Flag flag = Flag.None;
            State state = State.ST_START;
            int iOffset = 0;
            int iLength = 0;
            int iHexcode = 0;
            // Source text of the current placeholder. It stays null for X and for unknown letters,
            // which skips the substring branch below.
            string ersatzText = null;
            char cText = '\0';

            StringBuilder _sb = new StringBuilder(80);
            int i = 0;
            // Output length at which the current placeholder's pretext began, or -1; used to
            // remove the pretext if the replacement comes out empty.
            int iPretextStart = -1;

            // With _maxOutLength of zero or less, nothing is appended and the first plain
            // character ends the loop.
            while (i < m_textRule.Length)
            {
                cText = m_textRule[i++];

                // Output requests apply to one character only, while the placeholder bits
                // (negative, hex) stay set.
                flag &= ~Flag.FL_ADD_CHARACTER;
                flag &= ~Flag.FL_ADD_REPLACEMENT;

                // A '[' always restarts parsing, even inside quoted text or numbers, so an open
                // placeholder is dropped without a replacement.
                if (cText == '[')
                {
                    state = State.ST_START;
                }

                switch (state)
                {
                    case State.ST_START:
                        if (cText == '[')
                        {
                            iOffset = 0;
                            iLength = 0;

                            // Also clears the negative and hex bits left by a placeholder that
                            // this '[' abandoned.
                            flag = Flag.None;

                            state = State.ST_TYPE;
                        }
                        else
                        {
                            // alle nicht zur Formatierung verwendeten Zeichen reiche weiter
                            flag |= Flag.FL_ADD_CHARACTER;
                        }
                        break;

                    case State.ST_TYPE:
                        // Default next state; the pretext and unknown-letter cases below override
                        // it.
                        state = State.ST_OFFSET;

                        switch (cText)
                        {
                            case ADDRESS_CHAR:
                                ersatzText = m_textInfo.addressText;
                                break;
                            case CODE_CHAR:
                                ersatzText = m_textInfo.codeText;
                                break;
                            case EVENT_CHAR:
                                ersatzText = m_textInfo.eventText;
                                break;
                            case ELEMENT_CHAR:
                                ersatzText = m_textInfo.elementText;
                                break;
                            case OBJECT_CHAR:
                                ersatzText = m_textInfo.objectText;
                                break;
                            case TYPE_CHAR:
                                ersatzText = m_textInfo.typeText;
                                break;
                            case PARENT_CHAR:
                                ersatzText = m_textInfo.parentText;
                                break;
                            case GRANDPARENT_CHAR:
                                ersatzText = m_textInfo.grandParentText;
                                break;
                            case EVENTTIME_CHAR:
                                ersatzText = m_textInfo.eventTimeText;
                                break;
                            case EVENTDATE_CHAR:
                                ersatzText = m_textInfo.eventDateText;
                                break;
                            case SYSTIME_CHAR:
                                ersatzText = m_textInfo.systemTimeText;
                                break;
                            case SYSDATE_CHAR:
                                ersatzText = m_textInfo.systemDateText;
                                break;
                            // X has no source text. The digits that follow are read as hex into
                            // iHexcode, so "[X1F]" appends the character with code 0x1F.
                            case HEXCODE_CHAR:
                                ersatzText = null;
                                flag |= Flag.FL_OFFSET_IS_HEXCODE;
                                iHexcode = 0;
                                break;
                            case ELEMID_HOST_CHAR:
                                ersatzText = m_textInfo.elementIdHostText;
                                break;
                            case ELEMID_SEQ_CHAR:
                                ersatzText = m_textInfo.elementIdSeqText;
                                break;
                                
                            // A quote instead of a letter opens pretext. The placeholder letter
                            // comes after the closing quote.
                            case PRETEXT_CHAR:
                                state = State.ST_PRETEXT;
                                iPretextStart = _sb.Length;
                                break;
                            // Unknown letter: the '[' and this character are written as plain
                            // text, and the rest follows as plain text too, so "[Z1]" comes out as
                            // "[Z1]".
                            default:
                                ersatzText = null;
                                if (_sb.Length < _maxOutLength)
                                {
                                    // alle ungültigen Zeichen werden 1:1 kopiert
                                    // bis auf das '['
                                    _sb.Append('[');
                                }
                                flag |= Flag.FL_ADD_CHARACTER;

                                // neuer Versuch
                                state = State.ST_START;
                                break;
                        }

                        // Length defaults to the whole source text, so a placeholder without
                        // ",length" copies from the offset to the end.
                        if (ersatzText != null)
                        {
                            iLength = ersatzText.Length;
                        }
                        break;

                    // Pretext characters go straight into the output.
                    case State.ST_PRETEXT:
                        if (cText == PRETEXT_CHAR)
                        {
                            // The closing quote returns to ST_TYPE, so the next character must be
                            // the placeholder letter.
                            state = State.ST_TYPE;
                        }
                        else
                        {
                            flag |= Flag.FL_ADD_CHARACTER;
                        }
                        break;


                    // Characters not tested here are ignored, so "[A 2]" behaves like "[A2]". A
                    // '-' anywhere before ',' marks the offset as counted from the end.
                    case State.ST_OFFSET:
                        if (cText == '-')
                        {
                            flag |= Flag.FL_OFFSET_NEGATIV;
                        }
                        else if (cText == ',')
                        {
                            state = State.ST_LENGTH;
                        }
                        else if (cText == ']')
                        {
                            flag |= Flag.FL_ADD_REPLACEMENT;
                            flag |= Flag.FL_RULE_COMPLETE;
                        }
                        else if (cText == PRETEXT_CHAR)
                        {
                            // A quote ends the numbers: the replacement is written now, and the
                            // quoted text that follows is appended after it.
                            flag |= Flag.FL_ADD_REPLACEMENT;
                            state = State.ST_POSTTEXT;
                        }
                        else if ((flag & Flag.FL_OFFSET_IS_HEXCODE) != 0)
                        {
                            // Non-hex characters between hex digits are skipped.
                            if (Uri.IsHexDigit(cText))
                            {
                                // Each hex digit shifts the code by four bits; more than two
                                // digits are not rejected.
                                iHexcode = (iHexcode * 16) + Uri.FromHex(cText);
                            }
                        }
                        else if (Char.IsDigit(cText))
                        {
                            iOffset = (iOffset * 10) + (cText - '0');
                        }
                        break;

                    // A '-' before the number means "leave off this many characters at the end".
                    // Any character other than '-', a digit or ']' abandons the replacement, and
                    // ST_FINISH then waits for ']'.
                    case State.ST_LENGTH:
                        if (cText == '-')
                        {
                            flag |= Flag.FL_LENGTH_NEGATIV;
                        }
                        else if (Char.IsDigit(cText))
                        {
                            // The first digit replaces the default whole-text length.
                            iLength = (cText - '0');
                            state = State.ST_LENGTH_CONT;
                        }
                        else if (cText == ']')
                        {
                            flag |= Flag.FL_ADD_REPLACEMENT;
                            flag |= Flag.FL_RULE_COMPLETE;
                        }
                        else
                        {
                            state = State.ST_FINISH;
                        }
                        break;

                    case State.ST_LENGTH_CONT:
                        if (Char.IsDigit(cText))
                        {
                            iLength = (iLength * 10) + (cText - '0');
                        }
                        else if (cText == PRETEXT_CHAR)
                        {
                            flag |= Flag.FL_ADD_REPLACEMENT;
                            state = State.ST_POSTTEXT;
                        }
                        else if (cText == ']')
                        {
                            flag |= Flag.FL_ADD_REPLACEMENT;
                            flag |= Flag.FL_RULE_COMPLETE;
                        }
                        else
                        {
                            state = State.ST_FINISH;
                        }
                        break;

                    // Post text is copied only when the source text is non-empty, so "[A'!']"
                    // prints nothing for an empty address text. It is also dropped for X, whose
                    // ersatzText is null.
                    case State.ST_POSTTEXT:
                        if (cText == PRETEXT_CHAR)
                        {
                            state = State.ST_FINISH;
                        }
                        else if (ersatzText != null && ersatzText.Length > 0)
                        {
                            flag |= Flag.FL_ADD_CHARACTER;
                        }
                        break;

                    // Skips everything up to the ']' that closes the placeholder.
                    case State.ST_FINISH:
                        if (cText == ']')
                        {
                            flag |= Flag.FL_RULE_COMPLETE;
                        }
                        break;

                    default:
                        state = State.ST_START;
                        break;
                }

                // Once the output is full, the whole loop stops and later text and placeholders
                // are not read.
                if ((flag & Flag.FL_ADD_CHARACTER) != 0)
                {
                    if (_sb.Length < _maxOutLength)
                    {
                        _sb.Append(cText);
                    }
                    else
                        break; // Hole String ist voll
                }

                // Runs on the character that closed the numbers (']' or a quote), after that
                // character has been handled.
                if ((flag & Flag.FL_ADD_REPLACEMENT) != 0)
                {
                    if (ersatzText != null)
                    {
                        int outIndex = 0;
                        string out_str;

                        // A negative offset counts from the end: "-3" on a 7-character text gives
                        // offset 4.
                        if ((flag & Flag.FL_OFFSET_NEGATIV) != 0)
                        {
                            iOffset = ersatzText.Length - iOffset;
                        }
                        // A negative length keeps all but the last n characters after the offset:
                        // offset 1 and "-2" on 7 characters give length 7-1-2 = 4.
                        if ((flag & Flag.FL_LENGTH_NEGATIV) != 0)
                        {
                            iLength = ersatzText.Length - iOffset - iLength;
                        }
                        // Clamping keeps Substring in range, so offset 9 on 7 characters gives an
                        // empty result instead of an exception.
                        iOffset = Math.Max(0, Math.Min(iOffset, ersatzText.Length));
                        iLength = Math.Max(0, Math.Min(iLength, ersatzText.Length));
                        out_str = ersatzText.Substring(iOffset, Math.Min(iLength, ersatzText.Length - iOffset));

                        // An empty result removes the pretext already written, so "['Adr: 'A]"
                        // with an empty address text leaves nothing. This branch runs only when
                        // the source text is non-null.
                        if (iPretextStart >= 0 && out_str.Length == 0)
                            _sb.Length = iPretextStart;
                        
                        // Copies one character at a time, so the output stops exactly at
                        // _maxOutLength even partway through a replacement.
                        while (iLength-- != 0 && _sb.Length < _maxOutLength && outIndex < out_str.Length)
                        {
                            _sb.Append(out_str[outIndex++]);
                        }

                    }
                    else if ((flag & Flag.FL_OFFSET_IS_HEXCODE) != 0)
                    {
                        // The hex code becomes one char of that value; with no digits, as in
                        // "[X]", the code is 0.
                        if (_sb.Length < _maxOutLength)
                        {
                            _sb.Append((Char)(iHexcode));
                        }
                    }
                }

                // Ends the placeholder; iOffset and iLength are reset only by the next '['.
                if ((flag & Flag.FL_RULE_COMPLETE) != 0)
                {
                    flag = Flag.None;
                    state = State.ST_START;
                    iPretextStart = -1;
                }
            }

            // A placeholder still open at the end of the rule adds no replacement, but pretext
            // already copied stays.
            return _sb.ToString();
        }

        /// <summary>
        /// Copies the rule and every TextInfo field into a fresh TextInfo, so later changes to
        /// either helper's texts leave the other alone.
        /// </summary>
        public Object Clone()
        {
            TextRuleHelper txh = new TextRuleHelper();

            txh.TextRule = this.TextRule;

            txh.TextInfoStrings.codeText = this.TextInfoStrings.codeText;
            txh.TextInfoStrings.addressText = this.TextInfoStrings.addressText;
            txh.TextInfoStrings.objectText = this.TextInfoStrings.objectText;
            txh.TextInfoStrings.elementText = this.TextInfoStrings.elementText;
            txh.TextInfoStrings.eventText = this.TextInfoStrings.eventText;
            txh.TextInfoStrings.grandParentText = this.TextInfoStrings.grandParentText;
            txh.TextInfoStrings.parentText = this.TextInfoStrings.parentText;
            txh.TextInfoStrings.typeText = this.TextInfoStrings.typeText;
            txh.TextInfoStrings.eventTimeText = this.TextInfoStrings.eventTimeText;
            txh.TextInfoStrings.eventDateText = this.TextInfoStrings.eventDateText;
            txh.TextInfoStrings.systemTimeText = this.TextInfoStrings.systemTimeText;
            txh.TextInfoStrings.systemDateText = this.TextInfoStrings.systemDateText;
            txh.TextInfoStrings.elementIdHostText = this.TextInfoStrings.elementIdHostText;
            txh.TextInfoStrings.elementIdSeqText = this.TextInfoStrings.elementIdSeqText;

            return txh;
        }

    }
}
