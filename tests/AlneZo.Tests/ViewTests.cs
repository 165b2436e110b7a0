/*
 * Tests the list views of MainWindow and ObjectListView. KdfFile writes a fixed configuration to a
 * temporary file; this class and ReportTests open it, and the caller deletes it. The first test
 * checks list rows, a tooltip, and details that follow the selected pager or group, and that a new
 * configuration clears them. The second checks that Set with a shorter collection removes surplus
 * rows without changing check boxes or state images.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlneZo.DataClasses;
using AlneZo.Protocol;
using AlneZo.Support;
using IntelHexComm.KdfInterpreter;
using ObjectList;
using Xunit;

namespace AlneZo.Tests
{
    public class ViewTests
    {
        static string[] Rows(ListView _view)
        {
            // Each row becomes its first column, '|', and its second subitem; a row without a
            // second subitem would throw.
            return _view.Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.SubItems[1].Text).ToArray();
        }

        /// <summary>
        /// A .kdf file written by KdfWriter: pagers Anna and Bernd, group Technik (Bernd) and the
        /// empty group Leer, one rule with an exclusion, a code text and an element text.
        /// </summary>
        internal static string KdfFile()
        {
            Pager anna = new Pager("Anna") { PagerPhoneNumber = "0815" }, bernd = new Pager("Bernd") { PagerPhoneNumber = "4711" };
            PagerGroup technik = new PagerGroup("Technik");
            technik.Pagers.Add(bernd);
            Rule rule = new Rule("Brand") { EventEnumCode = EventCodes.Alarme };
            rule.TargetPagerList.Add(anna);
            RuleExclusion exclusion = new RuleExclusion("Nachts", rule) { EventEnumCode = EventCodes.TechnischeMeldungen, DeviceType = DeviceType.DEV_MELD,
                AlarmTXCount = 12, Priority = 10 };
            exclusion.TargetPagerGroupList.Add(technik);
            byte[] kdf;
            // The groups are listed Technik first and then the empty Leer; the report test looks
            // for CynetoAdress 7 and the '&' character conversion.
            Assert.True(new KdfWriter(new List<Rule> { rule }, new List<RuleExclusion> { exclusion }, new List<PagerGroup> { technik, new PagerGroup("Leer") },
                new List<Pager> { anna, bernd }, new List<SysText> { new SysText(EventCodes.Alarme, "Feuer") },
                new List<ElementText> { new ElementText(EventCodes.Alarme, DeviceType.DEV_MELD, 0, 12, 3, "Lager") }, new CynetoConfig() { CynetoAdress = 7, CharacterConversions = { new CharacterConversion('&', (byte)'+') } },
                new BMZ_CYNETO_PortConfig(), new BMZ_CYNETO_PortConfig() { Baudrate = 19200 }, new EsserDataProvider()).WriteKdf(out kdf));
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, kdf);
            return path;
        }

        [Fact]
        public void OpenedFileShowsListsAndTheDetailsOfTheSelectedPagerAndGroup()
        {
            using (MainWindow window = new MainWindow())
            {
                window.Show();
                string path = KdfFile();
                Assert.True(window.OpenFile(path));
                File.Delete(path);
                // Finds each control by name among all nested children; [0] fails if none is
                // found.
                ListView pagers = (ListView)window.Controls.Find("pagers", true)[0], groups = (ListView)window.Controls.Find("pagerGroups", true)[0];
                ListView details = (ListView)window.Controls.Find("details", true)[0];
                Assert.Equal(new[] { "Anna|0815", "Bernd|4711" }, Rows(pagers));
                // A group row lists each member name followed by "; ", so Technik shows "Bernd; "
                // and the empty Leer shows nothing.
                Assert.Equal(new[] { "Technik|Bernd; ", "Leer|" }, Rows(groups));
                Assert.Equal("Pagername: Bernd\nPagernummer: 4711\n", pagers.Items[1].ToolTipText);
                pagers.Items[1].Selected = true;
                // Selecting a pager fills the details list with its name and number; selecting a
                // group afterwards replaces those rows with the group's.
                Assert.Equal(new[] { "Pagername:|Bernd", "Pagernummer:|4711" }, Rows(details));
                groups.Items[1].Selected = true;
                Assert.Equal(new[] { "Gruppenname:|Leer", "Receiver:|" }, Rows(details));
                // A new configuration empties both the pager list and the details list.
                window.NewConfiguration(new EsserDataProvider(), KdfTextLanguage.French);
                Assert.Empty(pagers.Items);
                Assert.Empty(details.Items);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SetWithAShorterCollectionDropsTheSurplusRows(bool _stateImages)
        {
            using (var images = new ImageList())
            using (var view = new ObjectListView<KeyValuePair<string, string>>(new DetailsViewAdapter()))
            {
                view.UseStateImage = _stateImages;
                view.StateImageList = _stateImages ? images : null;
                var rows = new ObjectListObjectCollection<KeyValuePair<string, string>>(view, false);
                var group = new PagerGroup("Alle");
                group.Pagers.Add(new Pager("A"));
                // Two group rows plus two pager rows give four rows, the same pairs shown by the
                // details list above.
                rows.Set(DataDisplayHelper.PagerGroupToDetailsList(group).Concat(DataDisplayHelper.PagerToDetailsList(group.Pagers[0])).ToList());
                Assert.Equal(4, view.Items.Count);
                // Setting a one-element list must remove the three surplus rows and leave only
                // "k|v".
                rows.Set(new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("k", "v") });
                Assert.Equal(new[] { "k|v" }, Rows(view));
                Assert.False(view.CheckBoxes);
                Assert.Same(view.StateImageList, _stateImages ? images : null);
            }
        }
    }
}
