/*
 * Adds preview and print commands to the file menu. Each command builds a new ConfigurationReport
 * from the current configuration, so it shows the data as it stands when opened. MakeReport hands
 * each list, or each single setting, to its own report maker in a fixed section order.
 */
using System.Windows.Forms;
using AlneZo.Printing;
using AlneZo.TextImport;

namespace AlneZo
{
    /// <summary>
    /// Print preview and printing of the configuration report.
    /// </summary>
    public partial class MainWindow
    {
        void initPrint()
        {
            // These items go in ahead of the last two menu items, as the import item does. Print
            // is inserted after preview, so it lands after it.
            m_fileMenu.DropDownItems.Insert(m_fileMenu.DropDownItems.Count - 2,
                new ToolStripMenuItem(_Text("Druckvorschau…"), null, (s, e) => printPreviewDialog()));
            m_fileMenu.DropDownItems.Insert(m_fileMenu.DropDownItems.Count - 2,
                new ToolStripMenuItem(_Text("Drucken…"), null, (s, e) => printDialog()));
        }

        /// <summary>
        /// The report of the configuration shown, under the window's title: one section per part,
        /// the BMZ and the CYNETO port each a section of the port report.
        /// </summary>
        public ConfigurationReport MakeReport()
        {
            ConfigurationReport report = new ConfigurationReport(Text);
            report.AddSection(new PagerReportMaker(), _Text("Pager"), m_pagerList);
            report.AddSection(new PagerGroupReportMaker(), _Text("Pagergruppen"), m_pagerGroupList);
            report.AddSection(new ExclusionReportMaker(), _Text("Ausnahmen"), m_exclusionList);
            // Single settings are wrapped in one-element arrays so they pass the same way as the
            // lists. One PortConfigReportMaker type serves both ports.
            report.AddSection(new PortConfigReportMaker(), _Text("BMZ-Schnittstelle"), new[] { m_bmzPortConfig });
            report.AddSection(new PortConfigReportMaker(), _Text("CYNETO-Schnittstelle"), new[] { m_cynetoPortConfig });
            report.AddSection(new CynetoConfigReportMaker(), _Text("CYNETO-Einstellungen"), new[] { m_cynetoConfig });
            report.AddSection(new CodeTextReportMaker(), _Text("Codetexte"), m_codeTextList);
            report.AddSection(new ElementTextReportMaker(), _Text("Elementtexte"), m_elementTextList);
            // The character conversions live inside the CYNETO settings, not in a list of their
            // own.
            report.AddSection(new CharacterConversionReportMaker(), _Text("Zeichenumsetzung"), m_cynetoConfig.CharacterConversions);
            // This section lists the same importers that the import dialog offers for the current
            // protocol.
            report.AddSection(new ImporterReportMaker(), _Text("Textimport"), m_protocolProvider.GetAvaliableTextImporter());
            return report;
        }

        void printPreviewDialog()
        {
            using (PrintPreviewDialog dialog = new PrintPreviewDialog() { Document = MakeReport().CreatePrintDocument(), Width = 800, Height = 900 })
                dialog.ShowDialog(this);
        }

        void printDialog()
        {
            using (PrintDialog dialog = new PrintDialog() { Document = MakeReport().CreatePrintDocument() })
            {
                // The document is printed only after the user confirms, with the printer settings
                // chosen in the dialog.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    dialog.Document.Print();
            }
        }
    }
}
