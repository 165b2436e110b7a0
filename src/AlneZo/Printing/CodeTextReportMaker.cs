/*
 * Prints event codes with their texts as a two-column table. StartReport writes the counted title,
 * the table start and localized headers, ReportElement adds a row per SysText, and FinishReport
 * closes the table.
 */
using System;
using AlneZo.DataClasses;
using Reports;

namespace AlneZo.Printing
{
    public class CodeTextReportMaker : IReportMaker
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

            _str.XmlAppendFormat("<h> <ch>{0}</ch> <ch>{1}</ch> </h>", _Text("Ereigniscode"), _Text("Ereignistext"));
        }

        public void ReportElement(XmlStringBuilder _str, Object _element)
        {
            SysText sysText = _element as SysText;
            if (sysText != null)
            {
                // The event code's ToString result is used as a localization key, so the first
                // column shows its translated name. The text is written as stored, and elements
                // that are not SysText add nothing.
                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>", _Text(sysText.EventCode.ToString()), sysText.Text);
            }
        }

        public void FinishReport(XmlStringBuilder _str)
        {
            _str.XmlAppendFormat("</t>");
        }

        private static String _Text(String key) { return MainWindow._Text(key); }
    }
}
