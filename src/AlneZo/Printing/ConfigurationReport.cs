using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Xml;
using Reports;

namespace AlneZo.Printing
{
    /// <summary>
    /// The configuration report: sections written by report makers into one XML document, laid out
    /// by ReportDocument and printed page by page through a PrintDocument.
    /// </summary>
    public class ConfigurationReport
    {
        private XmlStringBuilder m_str = new XmlStringBuilder();
        private string m_caption;
        private Font m_font = new Font(FontFamily.GenericSansSerif, 9f);
        private ReportDocument m_document;
        private int m_page;

        public ConfigurationReport(string _caption)
        {
            m_caption = _caption;
        }

        /// <summary>
        /// Adds one section: the maker writes its title, each element and its end.
        /// </summary>
        public void AddSection(IReportMaker _maker, string _title, ICollection _elements)
        {
            _maker.StartReport(m_str, _title, _elements.Count);
            foreach (object element in _elements)
            {
                _maker.ReportElement(m_str, element);
            }
            _maker.FinishReport(m_str);
        }

        /// <summary>
        /// Lays the report out into pages of the given area (in 1/100 inch, as the printer gives it)
        /// in the given unit, Display or Point.
        /// </summary>
        public ReportDocument Build(RectangleF _area, GraphicsUnit _unit)
        {
            float scale = (_unit == GraphicsUnit.Point) ? 0.72f : 1f;
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<report>" + m_str + "</report>");
            xml.DocumentElement.SetAttribute("caption", m_caption);
            m_document = new ReportDocument(_unit);
            m_document.Build(new RectangleF(_area.X * scale, _area.Y * scale, _area.Width * scale, _area.Height * scale),
                m_font, 1f, xml.DocumentElement, false);
            return m_document;
        }

        /// <summary>
        /// A document that lays the report out on the printer's margin area when its first page is
        /// printed and draws one report page per printed page.
        /// </summary>
        public PrintDocument CreatePrintDocument()
        {
            PrintDocument document = new PrintDocument();
            document.DocumentName = m_caption;
            document.BeginPrint += delegate { m_page = 0; };
            document.PrintPage += delegate(object _sender, PrintPageEventArgs _e)
            {
                if (m_page == 0)
                {
                    // Mono draws text in a cell only where the unit is the page's own: 1/100 inch
                    // on a preview page, points on a printer page.
                    bool preview = document.PrintController != null && document.PrintController.IsPreview;
                    Build(_e.MarginBounds, preview ? GraphicsUnit.Display : GraphicsUnit.Point);
                }
                m_document.Pages[m_page++].Render(_e.Graphics);
                _e.HasMorePages = m_page < m_document.Pages.Count;
            };
            return document;
        }
    }
}
