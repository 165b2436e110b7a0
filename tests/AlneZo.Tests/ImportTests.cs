/*
 * Tests text import end to end. Export builds the same three elements, the second without text, in
 * the file format of each importer. Import writes those bytes to a temporary file, runs
 * MainWindow.ImportTexts, pumps the message loop until ImportRunning turns false, and returns the
 * status bar text. The theory checks that the element-text count shown after import is still shown
 * after a save and reopen. Two further tests cover a CSV file without the '#' headings, and an
 * importer aborted from its own ElementTextImported handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AlneZo.DataClasses;
using AlneZo.Protocol;
using AlneZo.TextImport;
using Xunit;

namespace AlneZo.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// A heading line, a line holding only a separator, the column headings, and then three
        /// rows of group, detector and text in heading order: 100/1 "Halle" (followed by a tab),
        /// 200/2 with an empty text, and 300/3 "Lager".
        /// </summary>
        const string Csv = "#ImportText;Halle 3\n;\n#ImportGruppe;#ImportMelder;#ImportText\n100;1;Halle\t\n200;2;\n300;3;Lager\n";

        /// <summary>
        /// Three elements, the second without text, in the format of _importer.
        /// </summary>
        static byte[] Export(string _importer)
        {
            switch (_importer)
            {
                case "CsvTextImporter":
                    return Encoding.ASCII.GetBytes(Csv);
                case "WinmagTextImporter":
                    // The Winmag data is the CSV with every semicolon turned into a tab, so
                    // "100;1;Halle\t" becomes "100\t1\tHalle\t".
                    return Encoding.ASCII.GetBytes(Csv.Replace(';', '\t'));
                case "BoschTextImporter":
                    // Each Bosch row is the group, a tab, the detector, nine tabs, the text and a
                    // newline; for the second element that is "200\t2", nine tabs and "\n" with
                    // nothing between them.
                    return Encoding.ASCII.GetBytes("MPP\n##DATEN\n" + string.Join("", new[] { "100\t1", "200\t2", "300\t3" }
                        .Select((z, i) => z + new string('\t', 9) + new[] { "Halle", "", "Lager" }[i] + "\n")));
                default: // PRC: 14-byte record (group high byte first), 40 bytes of text when Info has bit 128
                    List<byte> prc = new List<byte>();
                    foreach (var e in new[] { Tuple.Create(100, "Halle"), Tuple.Create(200, ""), Tuple.Create(300, "Lager") })
                    {
                        // The group goes to offsets 4 and 5, high byte first, so 300 = 0x012C is
                        // stored as 0x01, 0x2C; offset 6 holds 1 for every element.
                        prc.AddRange(new byte[] { 0x80, 0, 0, 0, (byte)(e.Item1 >> 8), (byte)e.Item1, 1, 0, 0, 0, 0, 0, 0, 0 });
                        // The text is padded with NUL to exactly 40 bytes, so every element takes
                        // 14 + 40 = 54 bytes and the empty text becomes 40 zero bytes.
                        prc.AddRange(Encoding.ASCII.GetBytes(e.Item2.PadRight(40, '\0')));
                    }
                    return prc.ToArray();
            }
        }

        static string Import(MainWindow _window, ITextImport _importer, byte[] _data, ImportOptions _options)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, _data);
            // Reading Handle creates the window handle, if it does not exist yet, before the
            // import is started.
            IntPtr handle = _window.Handle;
            _window.ImportTexts(_importer, path, _options);
            // Pumps the message loop on this thread until ImportRunning is false; without it the
            // loop would spin and no window messages would be processed.
            while (_window.ImportRunning)
                Application.DoEvents();
            // Opening with FileShare.None throws if any handle to the file is still open, so this
            // fails the test if the importer has not released the file.
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();   // the importer has closed it
            File.Delete(path);
            return KdfTests.Status(_window);
        }

        /// <summary>
        /// The expected count is 2 with NoEmptyTextElements, because element 200 has no text, and 3
        /// without options.
        /// </summary>
        [Theory]
        [InlineData(0, "CsvTextImporter", ImportOptions.NoEmptyTextElements, 2)]
        [InlineData(0, "CsvTextImporter", ImportOptions.NoOptions, 3)]
        [InlineData(0, "BoschTextImporter", ImportOptions.NoEmptyTextElements, 2)]
        [InlineData(0, "BoschTextImporter", ImportOptions.NoOptions, 3)]
        [InlineData(2, "PrcTextImporter", ImportOptions.NoEmptyTextElements, 2)]
        [InlineData(2, "PrcTextImporter", ImportOptions.NoOptions, 3)]
        [InlineData(1, "WinmagTextImporter", ImportOptions.NoEmptyTextElements, 2)]
        [InlineData(1, "WinmagTextImporter", ImportOptions.NoOptions, 3)]
        public void ImportedTextsAreSavedAndOpened(int _provider, string _importer, ImportOptions _options, int _count)
        {
            string path = Path.GetTempFileName();
            using (MainWindow window = new MainWindow())
            {
                ProtocolSpecificDataProvider provider = MainWindow.CreateProviders()[_provider];
                window.NewConfiguration(provider, KdfTextLanguage.French);
                // Picks the importer by class name from the provider's list; Single fails unless
                // exactly one matches.
                ITextImport importer = provider.GetAvaliableTextImporter().Single(i => i.GetType().Name == _importer);
                Assert.Contains(_count + " Elementtexte", Import(window, importer, Export(_importer), _options));
                Assert.True(window.SaveFile(path));
                // Switching to an empty Nsc configuration before opening makes the second count
                // come from the saved file, not from what is still loaded.
                window.NewConfiguration(new NscDataProvider(), KdfTextLanguage.French);
                Assert.True(window.OpenFile(path));
                Assert.Contains(_count + " Elementtexte", KdfTests.Status(window));
            }
            File.Delete(path);
        }

        [Fact]
        public void CsvWithoutHeadingsImportsNothing()
        {
            using (MainWindow window = new MainWindow())
            {
                // The headings lack the '#Import' markers, so no row is taken as data.
                string status = Import(window, new CsvTextImporter(), Encoding.ASCII.GetBytes("Gruppe;Melder;Text\n100;1;Halle\n"), ImportOptions.NoOptions);
                Assert.Contains("0 Elementtexte", status);
                Assert.Contains("Keine Texte importiert", status);
            }
        }

        [Fact]
        public void AbortKeepsTextsFoundSoFar()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, Export("CsvTextImporter"));
            CsvTextImporter importer = new CsvTextImporter();
            // Abort is called from the handler of the first imported element, so the returned list
            // holds only that element.
            importer.ElementTextImported += (s, e) => importer.Abort();
            List<ElementText> texts = importer.ImportTextElements(path, ImportOptions.NoOptions);
            File.Delete(path);
            Assert.Equal("Halle", texts.Single().Text);
            Assert.Equal(100u, texts[0].Zone);
        }
    }
}
