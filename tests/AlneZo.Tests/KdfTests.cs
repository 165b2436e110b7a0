/*
 * Helpers and tests for KDF files. Dump renders an object graph as text through its public
 * properties, so that a configuration written by KdfWriter and one read back by KdfReader can be
 * compared as strings. Status joins the texts of the window's status bar. Field reads the file
 * header and finds a data field by its ident character, giving each test the offset, record length
 * and record count of one block. The tests cover a full write-and-read round trip, provider blocks
 * in a written file, the protocol after save and open, a corrupted file, and text rule expansion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlneZo.DataClasses;
using AlneZo.Protocol;
using AlneZo.Support;
using IntelHexComm.KdfInterpreter;
using IntelHexComm.Structures;
using Sylelia;
using Xunit;

namespace AlneZo.Tests
{
    public class KdfTests
    {
        /// <summary>
        /// Public properties as text; pagers, groups and rules inside another object by name.
        /// </summary>
        internal static string Dump(object _o, bool _top = true)
        {
            if (_o == null) return "null";
            // Pagers, groups and rules inside another object are rendered by name only, so a
            // rule's target list shows "Anna" rather than the whole pager; at top level they are
            // dumped in full.
            if (!_top && _o is Pager) return ((Pager)_o).PagerName;
            if (!_top && _o is PagerGroup) return ((PagerGroup)_o).GroupName;
            if (!_top && _o is Rule) return ((Rule)_o).Name;
            // String is tested before IEnumerable because a string is also an enumerable of chars
            // and would otherwise be dumped character by character.
            if (_o is string || _o is Enum || _o.GetType().IsPrimitive) return _o.ToString();
            // Elements keep the list's _top flag, so a top-level List<Pager> dumps each pager with
            // all of its properties.
            if (_o is IEnumerable) return "[" + string.Join(",", ((IEnumerable)_o).Cast<object>().Select(x => Dump(x, _top))) + "]";
            // Property values are dumped with _top false; both sides compared are of the same
            // type, so the properties come out in the same order.
            return "{" + string.Join(";", _o.GetType().GetProperties().Select(p => p.Name + "=" + Dump(p.GetValue(_o), false))) + "}";
        }

        internal static string Status(MainWindow _window)
        {
            // Single throws unless the window has exactly one StatusStrip; the item texts are
            // joined with single spaces.
            return string.Join(" ", _window.Controls.OfType<StatusStrip>().Single().Items.Cast<ToolStripItem>().Select(i => i.Text));
        }

        static Kdf.datafield Field(byte[] _kdf, char _ident)
        {
            // Reads the TKDHeader struct from the start of the buffer and returns the first entry
            // of its df array whose Ident equals the character; First throws if there is none.
            return Utils.buffer_to_struct<Kdf.TKDHeader>(_kdf).df.First(f => f.Ident == (byte)_ident);
        }

        [Fact]
        public void ConfigurationComesBackEqual()
        {
            // Sets nearly every field of every part of a configuration away from its default,
            // writes it, reads it into fresh empty objects, and compares each pair through Dump.
            Pager p1 = new Pager("Anna") { PagerPhoneNumber = "0815", MaxPriority = 3 };
            Pager p2 = new Pager("Bernd") { PagerPhoneNumber = "4711", MaxPriority = 1 };
            PagerGroup group = new PagerGroup("Technik");
            group.Pagers.Add(p2);
            Rule rule = new Rule("Brand Halle") { AlarmTXCount = 2, PagerBleepMode = 1, Priority = 4, CallType = 1, UseCustomMessage = true,
                CustomMessage = "Feuer in Halle", TextTrigger1Option = 1, TextTrigger1SearchString = "Feu", TextTrigger2Option = 4,
                TextTrigger2SearchString = "Halle", DetectorGroupRangeStart = 10, DetectorGroupRangeEnd = 20, DetectorRangeStart = 1,
                DetectorRangeEnd = 9, EventEnumCode = EventCodes.Abschaltungen, RuleType = RuleTypes.Out, DeviceType = DeviceType.DEV_AK };
            rule.TargetPagerList.Add(p1);
            rule.TargetPagerGroupList.Add(group);
            RuleExclusion exclusion = new RuleExclusion("Nachts", rule) { EventEnumCode = EventCodes.Voralarme, RuleType = RuleTypes.InAndOut,
                TextTrigger1Option = 4, TextTrigger1SearchString = "Lager", CustomMessage = "" };
            exclusion.TargetPagerList.Add(p2);
            CynetoConfig cyneto = new CynetoConfig() { ShowEventDescriptionText = true, ShowPlannumber = true, LeadingZeros = true, AutoDST = true,
                Flags = Kdf.ESPAKONFIG_UEBERWACHUNG, CynetoAdress = 3, MessagePause = 5, TextWaitTime = 7, DefaultTextRule = "[C] [E]",
                CynetoComTimeout = 60000, Timezone = 2, RefreshEventTime = 30 };
            cyneto.CharacterConversions.Add(new CharacterConversion('ä', 0x84));
            BMZ_CYNETO_PortConfig bmz = new BMZ_CYNETO_PortConfig() { Baudrate = 19200, DataBits = 7, Parity = ParityBits.even, StopBit = StopBits.two, PortAdress = 4 };
            BMZ_CYNETO_PortConfig cynetoPort = new BMZ_CYNETO_PortConfig() { Baudrate = 38400, Parity = ParityBits.odd, PortAdress = 9 };
            // One SysText per EventCodes value except Alle_Ereignisse, with a text built from the
            // numeric code, for example "Text 5" for code 5.
            List<SysText> codeTexts = Enum.GetValues(typeof(EventCodes)).Cast<EventCodes>().Where(c => c != EventCodes.Alle_Ereignisse)
                .Select(c => new SysText(c, "Text " + (byte)c)).ToList();
            // The second element text uses an event code and device type with no named enum
            // member, so the round trip also covers raw values.
            List<ElementText> elementTexts = new List<ElementText> { new ElementText(EventCodes.Voralarme, DeviceType.DEV_AK, 1, 100000, 5, "Flur links"),
                new ElementText((EventCodes)254, (DeviceType)199, 0, 7, 0, "Import") };
            // Written and read are index-aligned: same positions, same types. This lets the loop
            // at the end compare them pairwise.
            object[] written = { new List<Rule> { rule }, new List<RuleExclusion> { exclusion }, new List<PagerGroup> { group },
                new List<Pager> { p1, p2 }, codeTexts, elementTexts, cyneto, bmz, cynetoPort };
            byte[] kdf;
            Assert.True(new KdfWriter((List<Rule>)written[0], (List<RuleExclusion>)written[1], (List<PagerGroup>)written[2],
                (List<Pager>)written[3], codeTexts, elementTexts, cyneto, bmz, cynetoPort, new Fs20DataProvider()).WriteKdf(out kdf));

            object[] read = { new List<Rule>(), new List<RuleExclusion>(), new List<PagerGroup>(), new List<Pager>(), new List<SysText>(),
                new List<ElementText>(), new CynetoConfig(), new BMZ_CYNETO_PortConfig(), new BMZ_CYNETO_PortConfig() };
            KdfReader reader = new KdfReader((List<Rule>)read[0], (List<RuleExclusion>)read[1], (List<PagerGroup>)read[2], (List<Pager>)read[3],
                (List<SysText>)read[4], (List<ElementText>)read[5], (CynetoConfig)read[6], (BMZ_CYNETO_PortConfig)read[7],
                (BMZ_CYNETO_PortConfig)read[8], new Fs20DataProvider());
            Assert.True(reader.ReadKdf(kdf));
            Assert.Equal(44, reader.ProtocolNo);
            Kdf.datafield triggers = Field(kdf, 'F');   // place 1 is the standard event text's
            // Reads each TKDTextTrigger record at Adr + i * Len. The rule's two triggers and the
            // exclusion's one must give FieldNum 3, numbered 2, 3 and 4.
            Assert.Equal(new[] { 2, 3, 4 }, Enumerable.Range(0, triggers.FieldNum)
                .Select(i => (int)Utils.buffer_to_struct<Kdf.TKDTextTrigger>(kdf, (int)triggers.Adr + i * triggers.Len).Nummer));
            for (int i = 0; i < written.Length; i++)
                Assert.Equal(Dump(written[i]), Dump(read[i]));
        }

        public static IEnumerable<object[]> ProviderIndices()
        {
            // Indices 0 to 11, one test case per provider returned by MainWindow.CreateProviders.
            return Enumerable.Range(0, 12).Select(i => new object[] { i });
        }

        [Theory]
        [MemberData(nameof(ProviderIndices))]
        public void ProviderBlocksAppearInItsFile(int _index)
        {
            using (MainWindow window = new MainWindow())
            {
                ProtocolSpecificDataProvider provider = MainWindow.CreateProviders()[_index];
                window.NewConfiguration(provider, KdfTextLanguage.French);
                byte[] kdf = window.WriteKdf();
                // The provider's own TKDAllgemein block must reappear in the file's 'S' field with
                // the same Protocol, SIObaud and IMTAddress.
                Kdf.TKDAllgemein own = Utils.buffer_to_struct<Kdf.TKDAllgemein>(provider.GetTkdAllgemein());
                Kdf.TKDAllgemein gen = Utils.buffer_to_struct<Kdf.TKDAllgemein>(kdf, (int)Field(kdf, 'S').Adr);
                Assert.Equal(own.Protocol, gen.Protocol);
                Assert.Equal(own.SIObaud, gen.SIObaud);
                Assert.Equal(own.IMTAddress, gen.IMTAddress);
                Kdf.datafield sio = Field(kdf, 'R');
                // The BMZ serial settings are the second record of the 'R' field, one record
                // length past Adr.
                Assert.Equal(provider.GetBMZSio().Baud, Utils.buffer_to_struct<Kdf.TKDSio>(kdf, (int)sio.Adr + sio.Len).Baud);
                byte[] code = provider.GetTkdCode();
                Kdf.datafield c = Field(kdf, 'C');
                // The 'C' field spans FieldNum * Len bytes, which must equal the provider's code
                // table byte for byte.
                Assert.Equal(code, kdf.Skip((int)c.Adr).Take(c.FieldNum * c.Len).ToArray());
                // The table's last record must carry ExtCode 0xFFFF.
                Assert.Equal(0xFFFF, Utils.buffer_to_struct<Kdf.TKDCode>(code, code.Length - c.Len).ExtCode);
            }
        }

        /// <summary>
        /// Each row gives the provider index at saving, the index selected before opening, and the
        /// protocol name expected in the title. The two rows saved with index 7 expect different
        /// names depending on the current provider.
        /// </summary>
        [Theory]
        [InlineData(2, 0, "Esser")]
        [InlineData(7, 7, "IhdObdabex")]
        [InlineData(7, 0, "Ihd")]
        public void SavedFileOpensWithItsProtocol(int _saved, int _current, string _expected)
        {
            string path = Path.GetTempFileName();
            using (MainWindow window = new MainWindow())
            {
                window.NewConfiguration(MainWindow.CreateProviders()[_saved], KdfTextLanguage.Dutch);
                Assert.True(window.SaveFile(path));
                // Captured right after saving, so the status after opening must match it exactly.
                string status = Status(window);
                window.NewConfiguration(MainWindow.CreateProviders()[_current], KdfTextLanguage.French);
                Assert.True(window.OpenFile(path));
                Assert.Equal("AlneZo - " + _expected + " - " + Path.GetFileName(path), window.Text);
                Assert.Equal(status, Status(window));
            }
            File.Delete(path);
        }

        [Fact]
        public void DamagedFileIsRefusedAndConfigurationStays()
        {
            string path = Path.GetTempFileName();
            using (MainWindow window = new MainWindow())
            {
                window.NewConfiguration(new EsserDataProvider(), KdfTextLanguage.French);
                byte[] kdf = window.WriteKdf();
                // Flips the lowest bit of the byte 5 past the start of the 'K' field. OpenFile
                // must then return false, leave the title of the Nsc configuration in place, and
                // report "nicht gelesen".
                kdf[Field(kdf, 'K').Adr + 5] ^= 0x01;
                File.WriteAllBytes(path, kdf);
                window.NewConfiguration(new NscDataProvider(), KdfTextLanguage.French);
                string title = window.Text;
                Assert.False(window.OpenFile(path));
                Assert.Equal(title, window.Text);
                Assert.Contains("nicht gelesen", Status(window));
            }
            File.Delete(path);
        }

        /// <summary>
        /// With element text "ABCDEF": "[E2]" drops the first two characters; "[E1,3]" takes three
        /// from index 1; "[E-2]" keeps the last two; "[E0,-1]" drops the last one. Quoted text
        /// inside a bracket surrounds the value. The bracket with P yields nothing, because the
        /// parent text is empty. "[X41]" yields 'A'. "[...E20]" yields nothing, since 20 is past
        /// the six characters.
        /// </summary>
        [Theory]
        [InlineData("[E2]", "CDEF")]
        [InlineData("[E1,3]", "BCD")]
        [InlineData("[E-2]", "EF")]
        [InlineData("[E0,-1]", "ABCDE")]
        [InlineData("['Ort: 'E'!'] [C]", "Ort: ABCDEF! Feu")]
        [InlineData("['Ort: 'P'!']x", "x")]
        [InlineData("a[X41]b", "aAb")]
        [InlineData("x['Ort: 'E20]y", "xy")]
        public void TextRuleExpands(string _rule, string _expected)
        {
            TextRuleHelper helper = new TextRuleHelper() { TextRule = _rule };
            helper.TextInfoStrings.elementText = "ABCDEF";
            helper.TextInfoStrings.codeText = "Feu";
            helper.TextInfoStrings.parentText = "";
            // 80 is the length limit passed to the generator.
            Assert.Equal(_expected, helper.GenerateTextFromRule(80));
        }

        /// <summary>
        /// The part before the slash is padded to five digits and the part after it to two, so
        /// "12/0" becomes "00012/00".
        /// </summary>
        [Theory]
        [InlineData("12/0", "00012/00")]
        [InlineData("0/5", "00000/05")]
        public void ObjectTextGetsLeadingZeros(string _text, string _expected)
        {
            Assert.Equal(_expected, TextRuleHelper.GenerateObjectText(_text, true));
        }
    }
}
