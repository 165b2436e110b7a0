/*
 * Tests the configuration report. Texts flattens a page's rows into their cell texts in order. The
 * first test opens the file from ViewTests.KdfFile and builds the report on a fixed layout area.
 * It checks the page count, each page's first and last text, and the texts of every section. The
 * second test prints a 150-pager report through a preview controller to obtain real margin bounds.
 * It then builds the report on that area and checks that the page counts agree and that the table
 * header precedes the rows on each page.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using AlneZo.DataClasses;
using AlneZo.Printing;
using Reports;
using Xunit;

namespace AlneZo.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// The layout area, in display units: origin 100,100 and size 627 by 969.
        /// </summary>
        static readonly RectangleF A4 = new RectangleF(100, 100, 627, 969);

        static List<string> Texts(ReportPage _page)
        {
            return _page.Rows.SelectMany(r => r.Cols).Select(c => c.Text).ToList();
        }

        [Fact]
        public void ReportOfAnOpenedFileHasEverySectionOnThreePages()
        {
            using (MainWindow window = new MainWindow())
            {
                string path = ViewTests.KdfFile();
                Assert.True(window.OpenFile(path));
                // The window has already loaded the file, so it is deleted before the report is
                // built.
                File.Delete(path);
                ReportDocument document = window.MakeReport().Build(A4, GraphicsUnit.Display);
                List<string> texts = document.Pages.SelectMany(Texts).ToList();
                Assert.Equal(3, document.Pages.Count);
                // Every page starts with the window title and ends with the footer, whose @page@
                // and @pages@ placeholders are still unreplaced in the built page.
                Assert.All(document.Pages, p => Assert.Equal(new[] { window.Text, "Seite  @page@ / @pages@" }, new[] { Texts(p).First(), Texts(p).Last() }));
                foreach (string text in new[] { "Pager (2)", "Anna", "0815", "Pagergruppen (2)", "Technik", "Bernd (4711)", "Ausnahmen (1)", "Nachts",
                    "Technische Meldungen", "DEV_MELD", "Brand", "BMZ-Schnittstelle (1)", "CYNETO-Schnittstelle (1)", "19200", "CYNETO-Einstellungen (1)", "7",
                    "Codetexte (15)", "Feuer", "Elementtexte (1)", "12", "3", "Lager", "Zeichenumsetzung (1)", "'&' (0x0026)", " Import  Komma-separierte Werte (*.csv) " })
                {
                    Assert.Contains(text, texts);
                }
                // A value cell directly follows its label; these are the exclusion's AlarmTXCount
                // of 12 and Priority of 10.
                Assert.Equal(new[] { "12", "10" }, new[] { "Übertragungsversuche", "Priorität" }.Select(t => texts[texts.IndexOf(t) + 1]));
            }
        }

        [Fact]
        public void LongTableRepeatsItsHeaderOnEveryPrintedPage()
        {
            var report = new ConfigurationReport("Test");
            report.AddSection(new PagerReportMaker(), "Pager", Enumerable.Range(1, 150).Select(i => new Pager("N" + i)).ToList());
            var controller = new PreviewPrintController();
            PrintDocument printDocument = report.CreatePrintDocument();
            printDocument.PrintController = controller;
            Rectangle area = Rectangle.Empty;
            // Keeps the margin bounds the printer reports, so the report below is laid out on the
            // same area the preview used.
            printDocument.PrintPage += (s, e) => area = e.MarginBounds;
            printDocument.Print();
            List<ReportPage> pages = report.Build(area, GraphicsUnit.Display).Pages;
            Assert.Equal(pages.Count, controller.GetPreviewPageInfo().Length);
            Assert.True(pages.Count > 2);
            List<List<string>> texts = pages.Select(Texts).ToList();
            // On every page, the first pager-name cell comes right after the "Pagertelefonnummer"
            // heading, so the header is repeated before the rows.
            Assert.All(texts, t => Assert.Equal(t.IndexOf("Pagertelefonnummer") + 1, t.FindIndex(x => x.StartsWith("N"))));
            // All 150 names appear across the pages in order, none lost and none repeated.
            Assert.Equal(Enumerable.Range(1, 150).Select(i => "N" + i), texts.SelectMany(t => t.Where(x => x.StartsWith("N"))));
        }
    }
}
