using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using AlneZo.DataClasses;
using AlneZo.Printing;
using Reports;
using Xunit;

namespace AlneZo.Tests
{
    public class ReportTests
    {
        static readonly RectangleF A4 = new RectangleF(100, 100, 627, 969);

        static List<string> Texts(ReportPage _page)
        {
            return _page.Rows.SelectMany(r => r.Cols).Select(c => c.Text).ToList();
        }

        [Fact]
        public void SmallConfigurationReportHasEverySectionOnTwoPages()
        {
            var p1 = new Pager("P1") { PagerPhoneNumber = "0815" };
            var group = new PagerGroup("G1");
            group.Pagers.Add(p1);
            var exclusion = new RuleExclusion("Ausnahme 1", new Rule("Regel 1")) { EventEnumCode = EventCodes.TechnischeMeldungen };
            var cyneto = new CynetoConfig { CynetoAdress = 7 };
            cyneto.CharacterConversions.Add(new CharacterConversion('Ä', 65));
            var report = new ConfigurationReport("Test");
            report.AddSection(new PagerReportMaker(), "Pager", new[] { p1 });
            report.AddSection(new PagerGroupReportMaker(), "Pagergruppen", new[] { group });
            report.AddSection(new ExclusionReportMaker(), "Ausnahmen", new[] { exclusion });
            report.AddSection(new PortConfigReportMaker(), "BMZ", new[] { new BMZ_CYNETO_PortConfig() });
            report.AddSection(new CynetoConfigReportMaker(), "CYNETO", new[] { cyneto });
            report.AddSection(new CodeTextReportMaker(), "Codetexte", new[] { new SysText(EventCodes.Alarme, "Feuer") });
            report.AddSection(new ElementTextReportMaker(), "Elementtexte", new[] { new ElementText(EventCodes.Alarme, DeviceType.DEV_MELD, 0, 12, 3, "Lager") });
            report.AddSection(new CharacterConversionReportMaker(), "Zeichen", cyneto.CharacterConversions);
            ReportDocument document = report.Build(A4, GraphicsUnit.Display);
            Assert.Equal(2, document.Pages.Count);
            Assert.All(document.Pages, p => Assert.Equal(new[] { "Test", "Seite  @page@ / @pages@" }, new[] { Texts(p).First(), Texts(p).Last() }));
            List<string> texts = document.Pages.SelectMany(Texts).ToList();
            foreach (string text in new[] { "Pager (1)", "P1", "0815", "Pagergruppen (1)", "G1", "P1 (0815)", "Ausnahmen (1)", "Ausnahme 1",
                "Technische Meldungen", "DEV_ANYTYPE", "Regel 1", "BMZ (1)", "9600", "CYNETO (1)", "7", "0", "Codetexte (1)", "Feuer",
                "Elementtexte (1)", "DEV_MELD", "12", "3", "Lager", "Zeichen (1)", "'Ä' (0x00C4)", "'A' (65 / 0x41)" })
            {
                Assert.Contains(text, texts);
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
            printDocument.PrintPage += (s, e) => area = e.MarginBounds;
            printDocument.Print();
            List<ReportPage> pages = report.Build(area, GraphicsUnit.Display).Pages;
            Assert.Equal(pages.Count, controller.GetPreviewPageInfo().Length);
            Assert.True(pages.Count > 2);
            List<List<string>> texts = pages.Select(Texts).ToList();
            Assert.All(texts, t => Assert.Equal(t.IndexOf("Pagertelefonnummer") + 1, t.FindIndex(x => x.StartsWith("N"))));
            Assert.Equal(Enumerable.Range(1, 150).Select(i => "N" + i), texts.SelectMany(t => t.Where(x => x.StartsWith("N"))));
        }
    }
}
