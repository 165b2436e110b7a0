/*
 * Turns configuration objects into report markup. Each of the four makers writes a titled heading
 * and opens a borderless table in StartReport, appends rows for one object per ReportElement call,
 * and closes the table in FinishReport, so the three calls must come in that order for the markup
 * to stay well formed. The elements written (p, h, t, r, c, ch) are the ones ReportDocument reads
 * when it lays out pages. Labels are looked up through MainWindow._Text. Each maker skips elements
 * of any other type, so a mixed list adds nothing for foreign objects.
 */
using System.Windows.Forms;
using Reports;
using AlneZo.DataClasses;
using AlneZo.Support;

namespace AlneZo.Printing
{
    #region ExclusionReportMaker

    /// <summary>
    /// Lists every exclusion as a block of label/value rows headed by its name, followed by an
    /// empty row that separates it from the next block.
    /// </summary>
    public class ExclusionReportMaker :
        IReportMaker
    {
        #region IReportMaker Members

        /// <summary>
        /// The two empty paragraphs give vertical space before the heading, and the element count
        /// follows the title in parentheses, e.g. "Title (3)". The table is left open for the rows
        /// that ReportElement writes.
        /// </summary>
        public void StartReport(XmlStringBuilder _str, string _title, int _elementCount)
        {
            _str.XmlAppendFormat(@"
                <p/><p/>
                <h>{0} ({1})</h>
                <t showBorder='false'>
                ", _title, _elementCount);
        }

        public void ReportElement(XmlStringBuilder _str, object _element)
        {
            // A null element or one of another type falls through the check and writes nothing.
            RuleExclusion currentRuleExclusion = _element as RuleExclusion;

            if (currentRuleExclusion != null)
            {
                EventCodeString eventString = new EventCodeString(currentRuleExclusion.EventEnumCode);



                // Inside a table, ReportDocument treats an h child as the table header. It gets
                // the grey header background and is repeated on the next page when a row breaks
                // onto it, so the current exclusion's name is printed again there.
                _str.XmlAppendFormat("<h> <ch>{0}</ch> <c/> </h>", currentRuleExclusion.Name);
                // The code string object is passed as a format argument, so its ToString text is
                // escaped by XmlAppendFormat like any other value.
                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>", _Text("Ereigniscode"), eventString);

                DeviceTypeString devicestr_enum = new DeviceTypeString(currentRuleExclusion.DeviceType);
                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>", _Text("DeviceType"), devicestr_enum);


                // This row appears only when a reference rule is set.
                if (currentRuleExclusion.ReferenceRule != null)
                {
                    _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>",
                        _Text("Ausnahme zu Regel"),
                        currentRuleExclusion.ReferenceRule.Name);
                }

                // Start and end both zero stand for the whole range. Any other pair is printed as
                // "start - end", e.g. 3 and 7 give "3 - 7".
                if ((currentRuleExclusion.DetectorGroupRangeStart == 0) &&
                    (currentRuleExclusion.DetectorGroupRangeEnd == 0))
                {
                    _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>",
                    _Text("Meldergruppen"), _Text("Alle Meldergruppen"));
                }
                else
                {
                    _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>",
                        _Text("Meldergruppen"),
                        currentRuleExclusion.DetectorGroupRangeStart +
                        " - " + currentRuleExclusion.DetectorGroupRangeEnd);
                }

                if ((currentRuleExclusion.DetectorRangeStart == 0) &&
                    (currentRuleExclusion.DetectorRangeEnd == 0))
                {
                    _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>",
                    _Text("Melder"), _Text("Alle Melder"));
                }
                else
                {
                    _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>",
                        _Text("Melder"),
                        currentRuleExclusion.DetectorRangeStart +
                        " - " + currentRuleExclusion.DetectorRangeEnd);
                }

                // A RuleType value outside the three cases leaves the value cell empty.
                string RuleType = "";
                switch (currentRuleExclusion.RuleType)
                {
                    case RuleTypes.In: RuleType = _Text("kommenden Ereignissen"); break;
                    case RuleTypes.Out: RuleType = _Text("gehenden Ereignissen"); break;
                    case RuleTypes.InAndOut: RuleType = _Text("kommenden und gehenden Ereignissen"); break;
                }

                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>", _Text("Meldung bei"), RuleType);

                if (currentRuleExclusion.UseCustomMessage)
                {
                    // The quotes belong to the format string, so they stay literal while the
                    // message inside them is escaped by XmlAppendFormat.
                    _str.XmlAppendFormat("<r> <c>{0}</c> <c>\"{1}\"</c> </r>",
                        _Text("Meldetext"), currentRuleExclusion.CustomMessage);
                }
                else
                {
                    _str.XmlAppendFormat(@"<r> <c>{0}</c> <c>{1}</c> </r>", _Text("Meldetext"), _Text("Standardtext"));
                }

                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>",
                    _Text("Übertragungsversuche"), DataDisplayHelper.CynetoSettingsToString(currentRuleExclusion.AlarmTXCount));

                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>",
                    _Text("Pager Bleepmodus"), DataDisplayHelper.CynetoSettingsToString(currentRuleExclusion.PagerBleepMode));

                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>",
                    _Text("Priorität"), DataDisplayHelper.CynetoSettingsToString(currentRuleExclusion.Priority));

                _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>",
                    _Text("Rufart"), DataDisplayHelper.CynetoSettingsToString(currentRuleExclusion.CallType));

                // The label is written only in the first filter row and then cleared, so a second
                // filter shows with an empty label cell beneath the first.
                string TextFilterLabel = _Text("Textfilter");
                // A filter is printed only when it has search text and an option above zero. The
                // option is stored one above the Placeholder value, so option 1 maps to
                // Placeholder 0.
                if ((currentRuleExclusion.TextTrigger1SearchString.Length > 0) &&
                    (currentRuleExclusion.TextTrigger1Option > 0))
                {
                    _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1} : \"{2}\"</c> </r>",
                       TextFilterLabel,
                       TextRuleHelper.GetPlaceholderLabelText(
                       (Placeholder)(currentRuleExclusion.TextTrigger1Option - 1)),
                       currentRuleExclusion.TextTrigger1SearchString);
                    TextFilterLabel = "";
                }

                // Uses whatever label the first filter left: empty if the first filter was
                // printed, the full label if it was not.
                if ((currentRuleExclusion.TextTrigger2SearchString.Length > 0) &&
                    (currentRuleExclusion.TextTrigger2Option > 0))
                {
                    _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1} : \"{2}\"</c> </r>",
                        TextFilterLabel,
                        TextRuleHelper.GetPlaceholderLabelText(
                        (Placeholder)(currentRuleExclusion.TextTrigger2Option - 1)),
                        currentRuleExclusion.TextTrigger2SearchString);
                }

                // When output is blocked, neither target list is printed.
                if (currentRuleExclusion.BlockCynetoMessage)
                {
                    _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>", _Text("Pagergruppen/Pager"), _Text("Ausgabe Blockiert!"));
                }
                else
                {
                    // Both lists follow the same pattern: the label stands beside the first entry
                    // only, and an empty list prints no row at all, not even the label.
                    string Label = _Text("Pagergruppen");
                    foreach (PagerGroup pagerGroup in currentRuleExclusion.TargetPagerGroupList)
                    {
                        _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>", Label, pagerGroup.GroupName);
                        Label = "";
                    }

                    Label = _Text("Pager");
                    foreach (Pager currentPager in currentRuleExclusion.TargetPagerList)
                    {
                        _str.XmlAppendFormat("<r> <c>{0}</c> <c>{1}</c> </r>", Label, currentPager.PagerName);
                        Label = "";
                    }
                }

                // Append bypasses escaping, which suits a fixed markup fragment.
                _str.Append("<r><c/><c/></r>");// Leerer Absatz
            }
        }

        /// <summary>
        /// Closes the table that StartReport opened; without this call the markup ends inside the
        /// table.
        /// </summary>
        public void FinishReport(XmlStringBuilder _str)
        {
            _str.XmlAppendFormat("</t>");
        }

        #endregion

        /// <summary>
        /// Label lookup shared by the methods above; each maker carries its own copy.
        /// </summary>
        static string _Text(string key)
        {
            return MainWindow._Text(key);
        }
    }

    #endregion

    #region PagerGroupReportMaker

    /// <summary>
    /// Prints each group as rows of its pagers, with the group name in bold in the first column of
    /// the first row only.
    /// </summary>
    public class PagerGroupReportMaker :
        IReportMaker
    {
        #region IReportMaker Members

        public void StartReport(XmlStringBuilder _str, string _title, int _elementCount)
        {
            _str.XmlAppendFormat(@"
                <p/><p/>
                <h>{0} ({1})</h>
                <t showBorder='false'>
                ", _title, _elementCount);
        }

        public void ReportElement(XmlStringBuilder _str, object _element)
        {
            PagerGroup currentPagerGroup = _element as PagerGroup;

            // A group without pagers produces only the separating empty row.
            if (currentPagerGroup != null)
            {
                string PagerGroupLabel = currentPagerGroup.GroupName;

                foreach (Pager currentPager in currentPagerGroup.Pagers)
                {
                    // The phone number follows the name in parentheses, e.g. "name (number)".
                    _str.XmlAppendFormat(@"
                    <r>
                        <ch>{0}</ch> <c>{1} ({2})</c>
                    </r>
                    ", PagerGroupLabel, currentPager.PagerName, currentPager.PagerPhoneNumber);
                    PagerGroupLabel = "";
                }

                _str.Append("<r><c/><c/></r>");// Leerer Absatz
            }
        }


        public void FinishReport(XmlStringBuilder _str)
        {
            _str.XmlAppendFormat("</t>");
        }

        #endregion

        static string _Text(string key)
        {
            return MainWindow._Text(key);
        }
    }

    #endregion

    #region PagerReportMaker

    /// <summary>
    /// Prints one row per pager beneath a header row of column captions.
    /// </summary>
    public class PagerReportMaker :
        IReportMaker
    {
        #region IReportMaker Members

        public void StartReport(XmlStringBuilder _str, string _title, int _elementCount)
        {
            _str.XmlAppendFormat(@"
                <p/><p/>
                <h>{0} ({1})</h>
                <t showBorder='false'>
                ", _title, _elementCount);
            // This header row is the table's h child, so ReportDocument repeats it after each page
            // break inside the table.
            _str.XmlAppendFormat(@"<h> <ch>{0}</ch> <ch>{1}</ch> </h>", _Text("Pagername"), _Text("Pagertelefonnummer"));
        }

        public void ReportElement(XmlStringBuilder _str, object _element)
        {
            Pager currentPager = _element as Pager;

            if (currentPager != null)
            {
                // No separator row is written here, so pagers follow one another directly.
                _str.XmlAppendFormat(@"
                <r>
                    <c>{0}</c> <c>{1}</c>
                </r>
                ", currentPager.PagerName, currentPager.PagerPhoneNumber);
            }
        }

        public void FinishReport(XmlStringBuilder _str)
        {
            _str.XmlAppendFormat("</t>");
        }

        #endregion

        static string _Text(string key)
        {
            return MainWindow._Text(key);
        }
    }

    #endregion

    #region PortConfigReportMaker

    /// <summary>
    /// Prints one group of rows per port configuration: address, baud rate, data bits, parity and
    /// stop bits.
    /// </summary>
    public class PortConfigReportMaker :
        IReportMaker
    {
        #region IReportMaker Members

        public void StartReport(XmlStringBuilder _str, string _title, int _elementCount)
        {
            _str.XmlAppendFormat(@"
                <p/><p/>
                <h>{0} ({1})</h>
                <t showBorder='false'>
                ", _title, _elementCount);
        }

        public void ReportElement(XmlStringBuilder _str, object _element)
        {
            BMZ_CYNETO_PortConfig BMZ_Cyneto_Port = _element as BMZ_CYNETO_PortConfig;
            if (BMZ_Cyneto_Port != null)
            {
                _str.XmlAppendFormat(@"<r> <c>{0}</c> <c>{1}</c> </r>", _Text("Eigene Adresse"), BMZ_Cyneto_Port.PortAdress);
                _str.XmlAppendFormat(@"<r> <c>{0}</c> <c>{1}</c> </r>", _Text("Baudrate"), BMZ_Cyneto_Port.Baudrate);
                _str.XmlAppendFormat(@"<r> <c>{0}</c> <c>{1}</c> </r>", _Text("Datenbits"), BMZ_Cyneto_Port.DataBits);

                string parity = "";
                // Values outside the listed members print as "?"; placing default first does not
                // change which case matches.
                switch (BMZ_Cyneto_Port.Parity)
                {
                    default: parity = "?"; break;
                    case ParityBits.even: parity = _Text("Gerade"); break;
                    case ParityBits.odd: parity = _Text("Ungerade"); break;
                    case ParityBits.none: parity = _Text("Keine"); break;
                    case ParityBits.zero: parity = _Text("Null"); break;
                    case ParityBits.one: parity = _Text("Eins"); break;
                }

                _str.XmlAppendFormat(@"<r> <c>{0}</c> <c>{1}</c> </r>", _Text("Parität"), parity);

                string stopBits = "";
                // The half step is written as "1.5" directly, without a label lookup.
                switch (BMZ_Cyneto_Port.StopBit)
                {
                    default: stopBits = "?"; break;
                    case StopBits.one: stopBits = "1"; break;
                    case StopBits.onePointFive: stopBits = "1.5"; break;
                    case StopBits.two: stopBits = "2"; break;
                }

                _str.XmlAppendFormat(@"<r> <c>{0}</c> <c>{1}</c> </r>", _Text("Stoppbits"), stopBits);
            }
        }

        public void FinishReport(XmlStringBuilder _str)
        {
            _str.XmlAppendFormat("</t>");
        }

        #endregion

        static string _Text(string key)
        {
            return MainWindow._Text(key);
        }
    }

    #endregion
}
