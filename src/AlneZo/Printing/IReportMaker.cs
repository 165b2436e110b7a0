using Reports;

namespace AlneZo.Printing
{
    /// <summary>
    /// Writes one section of the configuration report as report markup: StartReport once, then
    /// ReportElement for each element, then FinishReport.
    /// </summary>
    public interface IReportMaker
    {
        void StartReport(XmlStringBuilder _str, string _title, int _elementCount);
        void ReportElement(XmlStringBuilder _str, object _element);
        void FinishReport(XmlStringBuilder _str);
    }
}
