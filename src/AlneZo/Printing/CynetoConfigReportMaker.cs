/*
 * Prints one CynetoConfig as a table of label/value rows. Every label and the yes/no and mode
 * values are translated through MainWindow._Text. StartReport opens the titled, borderless table,
 * ReportElement writes nine rows for one configuration, and FinishReport closes the table. Unlike
 * the other report makers, no column header row is written.
 */
using System;
using AlneZo.DataClasses;
using Reports;

namespace AlneZo.Printing
{
    public class CynetoConfigReportMaker : IReportMaker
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
        }

        public void ReportElement(XmlStringBuilder _str, Object _element)
        {
            // An element of any other type writes no rows, leaving the table empty.
            CynetoConfig cynetoConfig = _element as CynetoConfig;
            if (cynetoConfig != null)
            {
                // The chosen German phrase is a localization key rather than printed text, and it
                // is translated in the next call. The variable value is reused for every row
                // below.
                string value = cynetoConfig.ShowPlannumber ? "Anzeigen der Plannummer" : "Anzeigen von Gruppe / Melder";
                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>", 
                    _Text("Plannummernanzeige"), _Text(value));

                // The text rule and the CYNETO address are printed as stored without translation;
                // the rule is wrapped in literal quotes.
                _str.XmlAppendFormat("<r> <c>{0}</c> <c>\"{1}\"</c> </r>",
                    _Text("Text-Regel"), cynetoConfig.DefaultTextRule);

                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>",
                    _Text("CYNETO Adresse"), cynetoConfig.CynetoAdress);

                // CynetoComTimeout is divided by 1000, an integer division that truncates to whole
                // seconds. Example: 2500 is shown as 2.
                if (cynetoConfig.MonitorCynetoInterface) value = _Text("Ja") + String.Format(" ({0} {1})", cynetoConfig.CynetoComTimeout / 1000, _Text("Sekunden"));
                else value = _Text("Nein");
                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>",
                    _Text("CYNETO Überwachung einschalten"), value);
                
                value = cynetoConfig.CynetoWithoutAck ? _Text("Ja") : _Text("Nein");
                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>",
                    _Text("Die CYNETO-Gegenstelle sendet kein ACK"), value);

                value = cynetoConfig.LeadingZeros ? _Text("Ja") : _Text("Nein");
                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>",
                    _Text("Objekt-Text wird mit Vornullen generiert"), value);

                // MessagePause is printed unchanged with a milliseconds unit, whereas the timeout
                // above is divided down to seconds.
                value = String.Format("{0} {1}", cynetoConfig.MessagePause, _Text("Millisekunden"));
                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>",
                    _Text("Wartezeit zwischen versandten Pagermeldeungen"), value);

                // Formatting of the special-version value is left entirely to
                // SonderversionString.ToString.
                value = new SonderversionString(cynetoConfig.Sonderversion).ToString();
                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>",
                    _Text("CYNETO Sonderversion"), value);

                value = cynetoConfig.CynetoSlave ? _Text("Verhalten als Slave") : _Text("Verhalten als Master");
                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>",
                    _Text("Master / Slave Verhalten"), value);
            }
        }

        public void FinishReport(XmlStringBuilder _str)
        {
            _str.XmlAppendFormat("</t>");
        }

        private static String _Text(String key) { return MainWindow._Text(key); }
    }
}
