/*
 * Prints element texts as a five-column table. StartReport writes the counted title, opens the
 * table and adds localized headers, ReportElement adds one row per ElementText, and FinishReport
 * closes the table.
 */
using System;
using AlneZo.DataClasses;
using Reports;

namespace AlneZo.Printing
{
    public class ElementTextReportMaker : IReportMaker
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

            _str.XmlAppendFormat("<h> <ch>{0}</ch> <ch>{1}</ch> <ch>{2}</ch> <ch>{3}</ch> <ch>{4}</ch> </h>", _Text("Ereigniscode"), _Text("DeviceType"), _Text("Gruppe"), _Text("Melder"), _Text("Elementtext"));
        }

        public void ReportElement(XmlStringBuilder _str, Object _element)
        {
            // Elements that are not ElementText are skipped without output.
            ElementText elementText = _element as ElementText;
            if (elementText != null)
            {
                // EventCode and DeviceType are converted to strings and used as localization keys,
                // while the numeric fields and Text are printed as they are.
                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> <c>{3}</c> <c>{4}</c> <c>{5}</c> </r>", 
                    _Text(elementText.EventCode.ToString()), _Text(elementText.DeviceType.ToString()), 
                    elementText.Panel.ToString(), elementText.Zone.ToString(), elementText.Detectror.ToString(), elementText.Text);
            }
        }

        public void FinishReport(XmlStringBuilder _str)
        {
            _str.XmlAppendFormat("</t>");
        }

        private static String _Text(String key) { return MainWindow._Text(key); }
    }
}
