/*
 * Prints character conversions as a two-column table in the report markup collected by
 * XmlStringBuilder. StartReport writes the title with the element count, opens a borderless table
 * and adds localized column headers. ReportElement adds one row per CharacterConversion, and
 * FinishReport closes the table, so the three calls must run in that order.
 */
using System;
using AlneZo.DataClasses;
using Reports;

namespace AlneZo.Printing
{
    public class CharacterConversionReportMaker : IReportMaker
    {
        /**********************
         *  INTERFACE METHODS *
         **********************/
        public void StartReport(XmlStringBuilder _str, string _title, int _elementCount)
        {
            _str.XmlAppendFormat(@"
                <p/><p/>
                <h>{0} ({1})</h>
                <t showBorder='false'>
                ", _title, _elementCount);

            _str.XmlAppendFormat("<h> <ch>{0}</ch> <ch>{1}</ch> </h>", _Text("Unicode"), _Text("Ausgabe"));
        }

        public void ReportElement(XmlStringBuilder _str, Object _element)
        {
            CharacterConversion conversion = _element as CharacterConversion;
            // Elements of any other type are skipped and write nothing.
            if (conversion != null)
            {
                // Example: OriginalCharacter 'Ä' with byte value 65 prints 'Ä' (0x00C4) and 'A'
                // (65 / 0x41). Argument {3} is used twice, once as a decimal and once as hex.
                _str.XmlAppendFormat(@"
                <r>
                    <c>'{0}' (0x{1:X4})</c> <c>'{2}' ({3} / 0x{3:X2})</c>
                </r>
                ",
                    conversion.OriginalCharacter,
                    (ushort)conversion.OriginalCharacter,
                    (char)conversion.ConvertedCharacterByteValue,
                    conversion.ConvertedCharacterByteValue);
            }
        }

        public void FinishReport(XmlStringBuilder _str)
        {
            _str.XmlAppendFormat("</t>");
        }

        private static String _Text(String key) { return MainWindow._Text(key); }
    }
}
