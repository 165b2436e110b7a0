/*
 * Turns a customer data file held in a byte array into the program's startup objects: rules,
 * exclusions, pagers, pager groups, code and element texts, text triggers, character conversions,
 * and the port and CYNETO settings. The caller supplies every target list and config object in the
 * constructor, and ReadKdf fills them in place instead of returning new ones. ReadKdf first has
 * checkKdf validate the header, the descriptor table and the per-record checksums, widening a
 * version 1.0 file to the current record layout. It then hands each field descriptor, by its ident
 * letter, to a reader method. Relation readers resolve record numbers through maps built by
 * earlier readers in the same call, so the order of fields in the file matters.
 */
namespace IntelHexComm.KdfInterpreter
{
    // standard libs
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    using static IntelHexComm.Structures.Kdf;

    // helper
    using AlneZo.DataClasses;
    using AlneZo.KdfInterpreter;
    using AlneZo.Protocol;

    /// <summary>
    /// Alg. Klasse, welche zur Erkennung des Inhaltes der Kundendatei dient.
    /// Aus der kdf-Datei werden die Startup-Daten für das Programm generiert.
    /// </summary>
    /// \ingroup global_vars
    public class KdfReader : IKdfReader
    {
        /// <summary>
        /// Caller-owned pager list, filled in place by readCynetoPager and cleared at the start of
        /// every ReadKdf through m_allObjectLists.
        /// </summary>
        private List<Pager> m_pagerList;
        private List<PagerGroup> m_pagerGroupList;
        private List<Rule> m_rulesList;
        private List<RuleExclusion> m_exclusionList;
        /// <summary>
        /// Replaced wholesale by each 'X' field, because readCodeTexte clears it before reading.
        /// </summary>
        private List<SysText> m_codeTextList;
        /// <summary>
        /// Only appended to by 'T' fields; it is not among the lists ReadKdf clears at the start.
        /// </summary>
        private List<ElementText> m_elementTextList;

        /// <summary>
        /// Receives the general flags from the 'S' field and the CYNETO settings from the 'K'
        /// field; 'Y' fields append to its CharacterConversions list.
        /// </summary>
        private CynetoConfig m_cynetoConfig;
        /// <summary>
        /// Panel-side port settings, written both by the 'S' field and by 'R' records with the BMZ
        /// protocol, so whichever of these comes later in the file decides the final values.
        /// </summary>
        private BMZ_CYNETO_PortConfig m_bmzPortConfig;
        /// <summary>
        /// CYNETO-side port settings: line parameters come from non-BMZ 'R' records and the port
        /// address from the 'K' field.
        /// </summary>
        private BMZ_CYNETO_PortConfig m_cynetoPortConfig;
        /// <summary>
        /// Tells readAllgemein and readCynetoConfig whether the active protocol uses plan numbers
        /// and time zones; the matching settings are forced off when it does not.
        /// </summary>
        private IProtocolSpecificDataProvider m_protocolData;

        /// <summary>
        /// The four lists that ReadKdf clears before each read, so a second call does not append to
        /// the results of the first.
        /// </summary>
        private readonly IList[] m_allObjectLists;

        /// <summary>
        /// Protocol byte from the last 'S' field read; it keeps its previous value when a file has
        /// no 'S' field.
        /// </summary>
        private byte m_protocolNo;

        /// <summary>
        /// Ermittelt das Protokoll, welches in der Kdf-Datei hinterlegt ist
        /// </summary>
        public byte ProtocolNo
        {
            get { return m_protocolNo; }
        }

        /// <summary>
        /// C'tor2
        /// </summary>
        /// <param name="_ruleList"></param>
        /// <param name="_exclusionList"></param>
        /// <param name="_pagerGroupList"></param>
        /// <param name="_pagerList"></param>
        /// <param name="_codeTextList"></param>
        /// <param name="_elementTextList"></param>
        /// <param name="_cynetoConfig"></param>
        /// <param name="_bmzPortConfig"></param>
        /// <param name="_cynetoPortConfig"></param>
        /// <param name="_protocolData"></param>
        public KdfReader(List<Rule> _ruleList, List<RuleExclusion> _exclusionList,
            List<PagerGroup> _pagerGroupList, List<Pager> _pagerList,
            List<SysText> _codeTextList, List<ElementText> _elementTextList,
            CynetoConfig _cynetoConfig, BMZ_CYNETO_PortConfig _bmzPortConfig, BMZ_CYNETO_PortConfig _cynetoPortConfig,
            IProtocolSpecificDataProvider _protocolData)
        {
            // Only references are stored, so every reader method writes straight into these
            // caller-owned objects.
            m_rulesList = _ruleList;
            m_exclusionList = _exclusionList;
            m_pagerGroupList = _pagerGroupList;
            m_pagerList = _pagerList;
            m_codeTextList = _codeTextList;
            m_elementTextList = _elementTextList;

            m_cynetoConfig = _cynetoConfig;
            m_bmzPortConfig = _bmzPortConfig;
            m_cynetoPortConfig = _cynetoPortConfig;
            m_protocolData = _protocolData;

            // Built after the fields are assigned so the array holds the same list instances; the
            // code text and element text lists are not part of it.
            m_allObjectLists = new IList[] { m_rulesList, m_exclusionList, m_pagerList, m_pagerGroupList };
        }

        /// <summary>
        /// Einlesen der übergebenen kdf-Datei, generieren der Meldungs-, Geräte- und Anzeigergruppenliste
        /// </summary>
        /// <param name="_kdf">Die Kdf-Datei</param>
        /// <returns>Fehlerdetetektion, false = Fehler</returns>
        public bool ReadKdf(byte[] _kdf)
        {
            // Clearing goes through the caller's own list instances, so the caller sees the lists
            // emptied even when the read then fails.
            foreach (IList it in m_allObjectLists)
                it.Clear();

            // Passed by ref because a version 1.0 file is rebuilt into a larger buffer; from here
            // on _kdf and every field address refer to the converted layout.
            List<datafield> fields = checkKdf(ref _kdf);

            // A null result means the header, a checksum or the version import failed; an empty
            // list, from a file declaring zero fields, is valid and leads to a true result with
            // emptied rule, exclusion, pager and group lists.
            if (fields == null)
                return false;

            // Map the record numbers stored in the file to the objects built for them; relation
            // fields such as 'N', 'B', 'E', 'Q' and 'W' look up both ends here, so the fields they
            // refer to must appear earlier in the descriptor table.
            Dictionary<int, Rule> ruleNumberMap = new Dictionary<int, Rule>();
            Dictionary<int, RuleExclusion> exclusionNumberMap = new Dictionary<int, RuleExclusion>();
            Dictionary<int, Pager> pagerNumberMap = new Dictionary<int, Pager>();
            Dictionary<int, PagerGroup> pagerGrpNumberMap = new Dictionary<int, PagerGroup>();
            
            // Text triggers never reach a caller-visible list; they are kept only so 'Q' and 'W'
            // records can copy their text and option onto rules and exclusions.
            Dictionary<int, TextTrigger> triggerNumberMap = new Dictionary<int, TextTrigger>();

            // Fields are handled in descriptor-table order. A failing reader returns false at once
            // and leaves everything read so far in the target objects, and idents without a case
            // are skipped.
            foreach (datafield field in fields)
            {
                // The ident byte is read as a letter; checkRecords has already required that the
                // same byte starts every record of the field.
                switch (Convert.ToChar(field.Ident))
                {
                    case 'S':
                        // Sets the general flags and the panel-side port; an 'R' field placed
                        // after it can overwrite that port again.
                        if (!readAllgemein(_kdf, field, m_bmzPortConfig, m_cynetoConfig, m_protocolData))
                            return false;
                        break;
                    case 'X':
                        if (!readCodeTexte(_kdf, field, m_codeTextList))
                            return false;
                        break;
                    case 'R':
                        if (!ReadSios(_kdf, field, m_cynetoPortConfig, m_bmzPortConfig))
                            return false;
                        break;
                    case 'T':
                        if (!ReadElementText(_kdf, field, m_elementTextList))
                            return false;
                        break;
                    case 'K':
                        // Also writes the CYNETO port address, which the 'R' records never touch.
                        if (!readCynetoConfig(_kdf, field, m_cynetoConfig, m_cynetoPortConfig, m_protocolData))
                            return false;
                        break;
                    case 'H':
                        // Must precede the 'J', 'N' and 'Q' fields, which resolve rule numbers
                        // through ruleNumberMap.
                        if (!readCynetoRules(_kdf, field, m_rulesList, ruleNumberMap))
                            return false;
                        break;
                    case 'J':
                        // Each exclusion names its parent rule, so the 'H' field must already have
                        // been read.
                        if (!readCynetoExclusion(_kdf, field, m_exclusionList, exclusionNumberMap, ruleNumberMap))
                            return false;
                        break;
                    case 'L':
                        if (!readCynetoPager(_kdf, field, m_pagerList, pagerNumberMap))
                            return false;
                        break;
                    case 'M':
                        if (!readCynetoPagerGrp(_kdf, field, m_pagerGroupList, pagerGrpNumberMap))
                            return false;
                        break;
                    case 'N':
                        // Attaches pagers or pager groups to rules and needs the 'H', 'L' and 'M'
                        // fields read before it.
                        if (!readRuleRelation<Rule>(_kdf, field, m_rulesList, ruleNumberMap,
                            m_pagerList, pagerNumberMap, m_pagerGroupList, pagerGrpNumberMap))
                            return false;
                        break;
                    // The exclusion flags below are recomputed after the 'B' relations are
                    // attached. An exclusion with no target pager and no target group blocks the
                    // CYNETO message instead of redirecting it.
                    case 'B':
                        if (!readRuleRelation<RuleExclusion>(_kdf, field, m_exclusionList, exclusionNumberMap,
                            m_pagerList, pagerNumberMap, m_pagerGroupList, pagerGrpNumberMap))
                            return false;

                        // The loop covers every exclusion, not only those touched by this field.
                        // Example: an exclusion with one target pager ends up false, while one
                        // with neither pagers nor groups ends up true.
                        foreach (RuleExclusion exclusion in m_exclusionList)
                        {
                            exclusion.BlockCynetoMessage = false;

                            if (exclusion.TargetPagerList.Count == 0 && exclusion.TargetPagerGroupList.Count == 0)
                            {
                                exclusion.BlockCynetoMessage = true;
                            }
                        }
                        break;
                    case 'E':
                        // Fills the member pagers of each group, so both 'L' and 'M' must come
                        // before it.
                        if (!readPagerGrpRelation(_kdf, field, m_pagerGroupList, pagerGrpNumberMap,
                            m_pagerList, pagerNumberMap))
                            return false;
                        break;
                    case 'F':
                        if (!readTextTrigger(_kdf, field, triggerNumberMap))
                            return false;
                        break;
                    case 'Q':
                        // Both trigger relation fields need 'F' first, plus 'H' for rules or 'J'
                        // for exclusions.
                        if (!readRuleTriggerRelation<Rule>(_kdf, field, ruleNumberMap, triggerNumberMap))
                            return false;
                        break;
                    case 'W':
                        if (!readRuleTriggerRelation<RuleExclusion>(_kdf, field, exclusionNumberMap, triggerNumberMap))
                            return false;
                        break;
                    case 'Y':
                        // Appends to the config's existing conversion list without clearing it
                        // first.
                        if (!readUnicodeConvert(_kdf, field, m_cynetoConfig.CharacterConversions))
                            return false;
                        break;
                }
            }

            // Reached only when every field was read without a reader failing.
            return true;
        }

        /// <summary>
        /// Reads the single general record at the field's address, ignoring the field's record
        /// count, and always reports success.
        /// </summary>
        private bool readAllgemein(byte[] _kdf, datafield _field, BMZ_CYNETO_PortConfig _bmzConfig, CynetoConfig _cynetoConfig, IProtocolSpecificDataProvider _protocolData)
        {
            // Maps the bytes at the field's address onto the record layout; checkRecords has
            // already confirmed that the record fits in the buffer and sums to zero.
            TKDAllgemein tkdAllgemein = Sylelia.Utils.buffer_to_struct<TKDAllgemein>(_kdf, (int)_field.Adr);
            ReadBmzConfig(tkdAllgemein, _bmzConfig);
            // Kept for the ProtocolNo property.
            m_protocolNo = tkdAllgemein.Protocol;

            // Flags
            _cynetoConfig.ShowEventDescriptionText = true;

            // Bit 0x20 of lkgdisp enables plan numbers, but the protocol check below can still
            // switch them off, so the file setting only counts when the protocol uses plan
            // numbers.
            _cynetoConfig.ShowPlannumber = (tkdAllgemein.lkgdisp & 0x20) != 0;

            if (!_protocolData.ProtocolNeedsPlannumber)
            {
                _cynetoConfig.ShowPlannumber = false;
            }

            // The leading-zeros setting is a single bit test against DPO_VORNULLEN_ANZEIGEN.
            _cynetoConfig.LeadingZeros = (tkdAllgemein.DisplayProtokollOption & DPO_VORNULLEN_ANZEIGEN) != 0;
            
            // Byte 10 of Sys is taken as a Sonderversion only when the enum defines that value;
            // otherwise the config keeps the Sonderversion it already had.
            if (Enum.IsDefined(typeof(Sonderversion), tkdAllgemein.Sys[10]))
            {
                _cynetoConfig.Sonderversion = (Sonderversion)tkdAllgemein.Sys[10];
            }

            return true;
        }

        /// <summary>
        /// Overwrite _bmzConfig Values with Values from _tkdAllgemein
        /// </summary>
        /// <param name="_tkdAllgemein"></param>
        /// <param name="_bmzConfig"></param>
        public static void ReadBmzConfig(TKDAllgemein _tkdAllgemein, BMZ_CYNETO_PortConfig _bmzConfig)
        {
            // Public static helper that overwrites baud, parity, stop bit and address, and leaves
            // the data bits untouched.
            _bmzConfig.Baudrate = _tkdAllgemein.SIObaud;

            // The parity byte is read as a character. Example: 'e' yields even, while an unlisted
            // byte such as 'x' falls back to none.
            switch (Convert.ToChar(_tkdAllgemein.SIOparity))
            {
                case 'n':
                    _bmzConfig.Parity = ParityBits.none;
                    break;
                case 'o':
                    _bmzConfig.Parity = ParityBits.odd;
                    break;
                case 'e':
                    _bmzConfig.Parity = ParityBits.even;
                    break;
                case '0':
                    _bmzConfig.Parity = ParityBits.zero;
                    break;
                case '1':
                    _bmzConfig.Parity = ParityBits.one;
                    break;
                default:
                    _bmzConfig.Parity = ParityBits.none;
                    break;
            }

            // The general record carries no stop bit setting, so one stop bit is always set here.
            _bmzConfig.StopBit = StopBits.one;
            _bmzConfig.PortAdress = Convert.ToByte(_tkdAllgemein.IMTAddress);
        }

        private bool readCodeTexte(byte[] _kdf, datafield _field, List<SysText> _codeTextList)
        {
            // Clearing first means a later 'X' field replaces the texts of an earlier one instead
            // of adding to them.
            _codeTextList.Clear();
            return KdfHelper.ReadCodeText(_kdf, _field, _codeTextList);
        }

        private bool ReadSios(byte[] _kdf, datafield _field, BMZ_CYNETO_PortConfig _cynetoPortConfig,
            BMZ_CYNETO_PortConfig _bmzPortConfig)
        {
            // Each SIO record is routed to exactly one of the two port configs by its protocol
            // value.
            foreach (var tkdSio in KdfHelper.GetRecords<TKDSio>(_kdf, _field))
            {
                BMZ_CYNETO_PortConfig config = null;

                // Only the BMZ protocol configures the panel-side port. Every other protocol value
                // goes to the CYNETO port, so with several such records the last one wins.
                switch (tkdSio.Protokoll)
                {
                    case SIOPROT_BMZ:
                        config = _bmzPortConfig;
                        break;
                    default:
                        config = _cynetoPortConfig;
                        break;
                }

                if (config != null)
                {
                    ReadTkdSio(tkdSio, config);
                }
            }

            return true;
        }

        /// <summary>
        /// Overwrite Portconfig with Values read from tkdSio
        /// </summary>
        /// <param name="kdfSio"></param>
        /// <param name="portConfig"></param>
        public static void ReadTkdSio(TKDSio kdfSio, BMZ_CYNETO_PortConfig portConfig)
        {
            // The stored baud value is taken as it is, with no range check.
            portConfig.Baudrate = (int)kdfSio.Baud;

            // Only 7 or 8 data bits are accepted. Example: a stored 9 or 0 becomes 7.
            switch (kdfSio.DatenBits)
            {
                case 7:
                case 8:
                    portConfig.DataBits = kdfSio.DatenBits;
                    break;
                default:
                    portConfig.DataBits = 7;
                    break;
            }

            // Unknown parity codes fall back to none, as in ReadBmzConfig.
            switch (kdfSio.Paritaet)
            {
                case SIOPARITY_NONE:
                    portConfig.Parity = ParityBits.none;
                    break;
                case SIOPARITY_ODD:
                    portConfig.Parity = ParityBits.odd;
                    break;
                case SIOPARITY_EVEN:
                    portConfig.Parity = ParityBits.even;
                    break;
                case SIOPARITY_0:
                    portConfig.Parity = ParityBits.zero;
                    break;
                case SIOPARITY_1:
                    portConfig.Parity = ParityBits.one;
                    break;
                default:
                    portConfig.Parity = ParityBits.none;
                    break;
            }

            // Only STOPBITS_1 yields one stop bit; every other value, including 1 in the shared
            // branch, yields two.
            switch (kdfSio.StopBits)
            {
                case STOPBITS_1:
                    portConfig.StopBit = StopBits.one;
                    break;
                case STOPBITS_2:
                    portConfig.StopBit = StopBits.two;
                    break;
                default:
                case 1:
                    portConfig.StopBit = StopBits.two;
                    break;
            }
        }

        private bool readCynetoConfig(byte[] _kdf, datafield _field, CynetoConfig _cynetoConfig, BMZ_CYNETO_PortConfig _cynetoPortConfig, IProtocolSpecificDataProvider _protocolData)
        {
            // Reads the single CYNETO config record at the field's address; the stored record
            // length _field.Len then decides below which trailing members are used.
            TKDCynetoKonfig tkdCynetoKonfig = Sylelia.Utils.buffer_to_struct<TKDCynetoKonfig>(_kdf, (int)_field.Adr);

            // Flags is kept as the raw value; the fallback text rule below tests its bits 0x01 and
            // 0x02.
            _cynetoConfig.Flags = tkdCynetoKonfig.Flags;
            _cynetoConfig.CynetoAdress = tkdCynetoKonfig.CynetoAdr;
            _cynetoConfig.MessagePause = tkdCynetoKonfig.MsgPause;
            _cynetoConfig.TextWaitTime = tkdCynetoKonfig.TextWartezeit;
            
            // Older files have a shorter CYNETO config record. Fields beyond the stored length are
            // used only when the record is long enough to hold them.
            if (_field.Len >= IntelHexComm.Structures.Kdf.SIZEOF_ESPAKONFIG_MIT_TEXTRULE)
            {
                // With a long enough record the stored text rule is used as it is. Shorter records
                // get a rule built from Flags: a set bit 0x01 drops "[C] ", a set bit 0x02 drops
                // "[O] ", and "[E]" is always present. Example: Flags 0x01 gives "[O] [E]" and
                // Flags 0x00 gives "[C] [O] [E]".
                _cynetoConfig.DefaultTextRule = getString(tkdCynetoKonfig.OriginalTextRule);
                // A stored timeout of zero is replaced by a fixed default.
                _cynetoConfig.CynetoComTimeout = (tkdCynetoKonfig.ComTimeout > 0) ? tkdCynetoKonfig.ComTimeout : 120000;
            }
            else
            {
                // Kompatibilitätscode zur Tastatur, verstehen wir das richtig hast du keins von den flags programmiert ist default also alles aktiv.  
                _cynetoConfig.DefaultTextRule = string.Format("{0}{1}{2}",
                    ((_cynetoConfig.Flags & 0x01) != 0) ? "" : "[C] ",
                    ((_cynetoConfig.Flags & 0x02) != 0) ? "" : "[O] ",
                    "[E]");
            }

            // The same length rule applies to the time zone members; shorter records fall back to
            // the local machine's offset with automatic daylight saving.
            if (_field.Len >= IntelHexComm.Structures.Kdf.SIZEOF_ESPAKONFIG_MIT_TIMEZONE)
            {
                _cynetoConfig.Timezone = tkdCynetoKonfig.Timezone;
                _cynetoConfig.AutoDST = (tkdCynetoKonfig.AutoDST != 0);
            }
            else
            {
                // Uses the local UTC offset at the moment of reading; TimeSpan.Hours drops the
                // minutes, so an offset of +5:30 gives 5.
                TimeSpan tsUTCOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                _cynetoConfig.Timezone = (sbyte)tsUTCOffset.Hours;
                _cynetoConfig.AutoDST = true;
            }
            // Applied after both branches, so it overrides file values and local values alike.
            if (!_protocolData.ProtocolNeedsTimezone)
            {
                _cynetoConfig.Timezone = 0;
                _cynetoConfig.AutoDST = false;
            }
            // Read regardless of the record length.
            _cynetoConfig.RefreshEventTime = tkdCynetoKonfig.RefreshEventTime;


            // port config
            _cynetoPortConfig.PortAdress = tkdCynetoKonfig.EigenAdr;

            return true;
        }

        /// <summary>
        /// Builds one Rule per 'H' record; the record number is the key that later relation fields
        /// use.
        /// </summary>
        private bool readCynetoRules(byte[] _kdf, datafield _field, List<Rule> _rulesList, Dictionary<int, Rule> _ruleNumberMap)
        {
            foreach (TKDCynetoRegel tkdCynetoRule in KdfHelper.GetRecords<TKDCynetoRegel>(_kdf, _field))
            {
                Rule rule = new Rule(getString(tkdCynetoRule.Info.Name));

                rule.AlarmTXCount = tkdCynetoRule.Info.TxCount;
                rule.CustomMessage = getString(tkdCynetoRule.Info.OriginalText);
                // Group and detector ranges come from the record's from and to objects, while only
                // the from object's type sets DeviceType below.
                rule.DetectorGroupRangeEnd = (int)tkdCynetoRule.Info.ObjBis.gruppe;
                rule.DetectorGroupRangeStart = (int)tkdCynetoRule.Info.ObjVon.gruppe;
                rule.DetectorRangeEnd = tkdCynetoRule.Info.ObjBis.melder;
                rule.DetectorRangeStart = tkdCynetoRule.Info.ObjVon.melder;
                rule.EventEnumCode = kdfCodeToEventCode(tkdCynetoRule.Info.Code);
                rule.PagerBleepMode = tkdCynetoRule.Info.BleepMode;
                rule.Priority = tkdCynetoRule.Info.Priority;

                // Set calltype
                rule.CallType = tkdCynetoRule.Info.CallType;

                // Event kind maps to in, out or both; any unknown value is treated as both.
                switch (tkdCynetoRule.Info.EventArt)
                {
                    case EVENTART_KOMMEND:
                        rule.RuleType = RuleTypes.In;
                        break;
                    case EVENTART_GEHEND:
                        rule.RuleType = RuleTypes.Out;
                        break;
                    case EVENTART_BEIDE:
                    default:
                        rule.RuleType = RuleTypes.InAndOut;
                        break;
                }

                // Any nonzero EigenText marks the custom message as in use.
                rule.UseCustomMessage = !(tkdCynetoRule.Info.EigenText == 0);
                
                // Example: a from-object type that the DeviceType enum does not define becomes
                // DEV_ANYTYPE.
                if (Enum.IsDefined(typeof (DeviceType), tkdCynetoRule.Info.ObjVon.typ))
                {
                    rule.DeviceType = (DeviceType) tkdCynetoRule.Info.ObjVon.typ;
                }
                else
                {
                    rule.DeviceType = DeviceType.DEV_ANYTYPE;
                }

                // Dictionary.Add throws ArgumentException on a repeated record number, so
                // duplicate rule numbers end the read with an exception rather than a false
                // result.
                _ruleNumberMap.Add(tkdCynetoRule.Nummer, rule);
                _rulesList.Add(rule);
            }
            return true;
        }

        private EventCodes kdfCodeToEventCode(byte _code)
        {
            return KdfHelper.KdfCodeToEventCode(_code);
        }

        /// <summary>
        /// Mirrors readCynetoRules for exclusions, with the added step of linking each exclusion to
        /// its parent rule.
        /// </summary>
        private bool readCynetoExclusion(byte[] _kdf, datafield _field, List<RuleExclusion> _exclusionList,
            Dictionary<int, RuleExclusion> _exclusionNumberMap, Dictionary<int, Rule> _ruleNumberMap)
        {
            foreach (TKDCynetoAusnahme tkdCynetoExclusion in KdfHelper.GetRecords<TKDCynetoAusnahme>(_kdf, _field))
            {
                Rule pRule;

                // An unknown parent rule number fails the whole read.
                if (!_ruleNumberMap.TryGetValue(tkdCynetoExclusion.RegelIndex, out pRule))
                    return false;

                RuleExclusion exclusion = new RuleExclusion(getString(tkdCynetoExclusion.Info.Name), pRule);

                exclusion.AlarmTXCount = tkdCynetoExclusion.Info.TxCount;
                exclusion.CustomMessage = getString(tkdCynetoExclusion.Info.OriginalText);
                exclusion.DetectorGroupRangeEnd = (int)tkdCynetoExclusion.Info.ObjBis.gruppe;
                exclusion.DetectorGroupRangeStart = (int)tkdCynetoExclusion.Info.ObjVon.gruppe;
                exclusion.DetectorRangeEnd = tkdCynetoExclusion.Info.ObjBis.melder;
                exclusion.DetectorRangeStart = tkdCynetoExclusion.Info.ObjVon.melder;
                exclusion.EventEnumCode = kdfCodeToEventCode(tkdCynetoExclusion.Info.Code);
                exclusion.PagerBleepMode = tkdCynetoExclusion.Info.BleepMode;
                exclusion.Priority = tkdCynetoExclusion.Info.Priority;

                // Set calltype
                exclusion.CallType = tkdCynetoExclusion.Info.CallType;

                switch (tkdCynetoExclusion.Info.EventArt)
                {
                    case EVENTART_KOMMEND:
                        exclusion.RuleType = RuleTypes.In;
                        break;
                    case EVENTART_GEHEND:
                        exclusion.RuleType = RuleTypes.Out;
                        break;
                    case EVENTART_BEIDE:
                    default:
                        exclusion.RuleType = RuleTypes.InAndOut;
                        break;
                }

                exclusion.UseCustomMessage = !(tkdCynetoExclusion.Info.EigenText == 0);

                if (Enum.IsDefined(typeof (DeviceType), tkdCynetoExclusion.Info.ObjVon.typ))
                {
                    exclusion.DeviceType = (DeviceType) tkdCynetoExclusion.Info.ObjVon.typ;
                }
                else
                {
                    exclusion.DeviceType = DeviceType.DEV_ANYTYPE;
                }

                // As with rules, a repeated exclusion number makes Add throw.
                _exclusionNumberMap.Add(tkdCynetoExclusion.Nummer, exclusion);
                _exclusionList.Add(exclusion);
            }
            return true;
        }

        /// <summary>
        /// Pagers get only name, phone number and maximum priority here; group membership and rule
        /// targets are attached by later fields.
        /// </summary>
        private bool readCynetoPager(byte[] _kdf, datafield _field, List<Pager> _pagerList, Dictionary<int, Pager> _pagerNumberMap)
        {
            foreach (TKDCynetoPager tkdCynetoPager in KdfHelper.GetRecords<TKDCynetoPager>(_kdf, _field))
            {
                Pager pager = new Pager(getString(tkdCynetoPager.Name));
                pager.PagerPhoneNumber = getString(tkdCynetoPager.TelNo);
                pager.MaxPriority = tkdCynetoPager.MaxPrio;

                // A repeated pager number makes Add throw.
                _pagerNumberMap.Add(tkdCynetoPager.Nummer, pager);
                _pagerList.Add(pager);
            }
            return true;
        }

        /// <summary>
        /// Creates empty groups whose members are filled in later by 'E' records.
        /// </summary>
        private bool readCynetoPagerGrp(byte[] _kdf, datafield _field, List<PagerGroup> _pagerGroupList, Dictionary<int, PagerGroup> _pagerGrpNumberMap)
        {
            foreach (TKDCynetoPagerGrp tkdCynetoPagerGrp in KdfHelper.GetRecords<TKDCynetoPagerGrp>(_kdf, _field))
            {
                PagerGroup pagerGrp = new PagerGroup(getString(tkdCynetoPagerGrp.Name));

                _pagerGrpNumberMap.Add(tkdCynetoPagerGrp.Nummer, pagerGrp);
                _pagerGroupList.Add(pagerGrp);
            }
            return true;
        }

        /// <summary>
        /// Serves both 'N' (rules) and 'B' (exclusions) through the type parameter; each relation
        /// record links one rule or exclusion to one pager or one pager group.
        /// </summary>
        private bool readRuleRelation<T>(byte[] _kdf, datafield _field, List<T> _rulesList, Dictionary<int, T> _ruleNumberMap,
            List<Pager> _pagerList, Dictionary<int, Pager> _pagerNumberMap,
            List<PagerGroup> _pagerGroupList, Dictionary<int, PagerGroup> _pagerGrpNumberMap) where T : Rule
        {
            foreach (TKDPagerRelation tkdPagerRelation in KdfHelper.GetRecords<TKDPagerRelation>(_kdf, _field))
            {
                T pRule;

                if (!_ruleNumberMap.TryGetValue(tkdPagerRelation.Index, out pRule))
                    return false;

                // A nonzero PagerIstGrp means the Pager member holds a group number, which is
                // looked up in the group map instead of the pager map.
                if (tkdPagerRelation.PagerIstGrp != 0)
                {
                    PagerGroup pagerGrp;

                    if (!_pagerGrpNumberMap.TryGetValue(tkdPagerRelation.Pager, out pagerGrp))
                        return false;

                    // Target lists are not checked for duplicates, so a repeated relation record
                    // adds the same target twice.
                    pRule.TargetPagerGroupList.Add(pagerGrp);
                    continue;
                }

                Pager pager;

                // Any unresolved rule, pager or group number fails the read.
                if (!_pagerNumberMap.TryGetValue(tkdPagerRelation.Pager, out pager))
                    return false;

                pRule.TargetPagerList.Add(pager);
            }
            return true;
        }

        /// <summary>
        /// Each record adds one pager to one group, and both numbers must already be known.
        /// </summary>
        private bool readPagerGrpRelation(byte[] _kdf, datafield _field, List<PagerGroup> _pagerGroupList,
            Dictionary<int, PagerGroup> _pagerGrpNumberMap, List<Pager> _pagerList, Dictionary<int, Pager> _pagerNumberMap)
        {
            foreach (TKDPagerGrpZuPager tkdPagerGrpToPager in KdfHelper.GetRecords<TKDPagerGrpZuPager>(_kdf, _field))
            {
                PagerGroup pagerGrp;
                
                if (!_pagerGrpNumberMap.TryGetValue(tkdPagerGrpToPager.PagerGruppe, out pagerGrp))
                    return false;

                Pager pager;

                if (!_pagerNumberMap.TryGetValue(tkdPagerGrpToPager.Pager, out pager))
                    return false;

                pagerGrp.Pagers.Add(pager);
            }
            return true;
        }

        /// <summary>
        /// Triggers are stored only in the number map; no list collects them.
        /// </summary>
        private bool readTextTrigger(byte[] _kdf, datafield _field, Dictionary<int, TextTrigger> _triggerNumberMap)
        {
            foreach (TKDTextTrigger tkdTextTrigger in KdfHelper.GetRecords<TKDTextTrigger>(_kdf, _field))
            {
                TextTrigger tt = new TextTrigger(getString(tkdTextTrigger.OriginalText), tkdTextTrigger.Option);
                _triggerNumberMap.Add(tkdTextTrigger.Nummer, tt);
            }
            return true;
        }

        /// <summary>
        /// Works in two passes: it first groups the triggers of each rule or exclusion in record
        /// order, then copies at most two of them onto the target's trigger properties.
        /// </summary>
        private bool readRuleTriggerRelation<T>(byte[] _kdf, datafield _field, Dictionary<int, T> _ruleNumberMap, Dictionary<int, TextTrigger> _triggerNumberMap) where T : Rule
        {
            // Keyed by the rule object itself, so triggers from several records for the same rule
            // end up in one list.
            Dictionary<T, List<TextTrigger>> ruleTriggerMap = new Dictionary<T, List<TextTrigger>>();

            foreach (TKDTriggerRelation tkdTriggerRelation in KdfHelper.GetRecords<TKDTriggerRelation>(_kdf, _field))
            {
                T pRule;

                // Unknown rule or trigger numbers fail the read.
                if (!_ruleNumberMap.TryGetValue(tkdTriggerRelation.RegelIndex, out pRule))
                    return false;

                TextTrigger triggerEntry;

                if (!_triggerNumberMap.TryGetValue(tkdTriggerRelation.TriggerIndex, out triggerEntry))
                    return false;

                List<TextTrigger> triggerList;

                if (!ruleTriggerMap.TryGetValue(pRule, out triggerList))
                {
                    triggerList = new List<TextTrigger>();
                    ruleTriggerMap[pRule] = triggerList;
                }

                triggerList.Add(triggerEntry);
            }

            // foreach rule, create the 2 text trigger properties
            foreach (var entry in ruleTriggerMap)
            {
                // Rules without any trigger record are not in this map and keep their current
                // trigger properties.
                T pRule = entry.Key;
                List<TextTrigger> triggerList = entry.Value;

                // Example: a rule with triggers A, B and C gets A in slot 1 and B in slot 2; C is
                // ignored because the loop breaks after filling slot 2.
                int i = 1;

                foreach (TextTrigger trigger in triggerList)
                {
                    if (i == 1)
                    {
                        // The zero option is replaced on the shared trigger object, so any rule
                        // handled later that refers to the same trigger sees the replaced option.
                        if (trigger.Option == 0)
                        {
                            // TTRG_OPT_TEXTCONTAINS = 0 -> wird nicht unterstützt....
                            trigger.Option = (byte) TKdfTextTriggerOptions.TTRG_OPT_EQ_CODETEXT;
                        }
                        pRule.TextTrigger1SearchString = trigger.TriggerText;
                        pRule.TextTrigger1Option = trigger.Option;
                        i++;
                        continue;
                    }
                    else
                    {
                        // In slot 2 a zero option becomes the element-text comparison rather than
                        // the code-text one.
                        if (trigger.Option == 0)
                        {
                            // TTRG_OPT_TEXTCONTAINS = 0 -> wird nicht unterstützt....
                            trigger.Option = (byte) TKdfTextTriggerOptions.TTRG_OPT_EQ_ELEMENTTEXT;
                        }
                        pRule.TextTrigger2SearchString = trigger.TriggerText;
                        pRule.TextTrigger2Option = trigger.Option;
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Each record maps one Unicode value to one ASCII code; entries are appended, so repeated
        /// 'Y' fields add up.
        /// </summary>
        private bool readUnicodeConvert(byte[] _kdf, datafield _field, List<CharacterConversion> _list)
        {
            foreach (TKDUnicodeKonvert tkdChar in KdfHelper.GetRecords<TKDUnicodeKonvert>(_kdf, _field))
            {
                _list.Add(new CharacterConversion((char)tkdChar.Unicode, tkdChar.AsciiCode));
            }
            return true;
        }

        /// <summary>
        /// Each record becomes an ElementText keyed by event code, device type and the record's
        /// zentrale, gruppe and melder values.
        /// </summary>
        private bool ReadElementText(byte[] _kdf, datafield _field, List<ElementText> _elementTextList)
        {
            foreach (TKDText tkdElementText in KdfHelper.GetRecords<TKDText>(_kdf, _field))
            {
                string text = getString(tkdElementText.Text);
                EventCodes code = kdfCodeToEventCode(tkdElementText.Code);
                DeviceType type = KdfHelper.KdfTypeToDeviceType(tkdElementText.typ);

                _elementTextList.Add(new ElementText(code, type, tkdElementText.zentrale, tkdElementText.gruppe, tkdElementText.melder, text));
            }
            return true;
        }

        /// <summary>
        /// Validates the file and returns its field descriptors, or null on any failure. The checks
        /// run from the header tests through to the per-record checksums, and only then is an older
        /// version converted.
        /// </summary>
        private List<datafield> checkKdf(ref byte[] _kdf)
        {
            List<datafield> dataFields = new List<datafield>();

            // check if kdf is big enough to hold FixHeaderInfo
            int fixHeaderSize = Sylelia.Utils.size_of<FixHeaderInfo>.Size;

            // A buffer shorter than the fixed header cannot be parsed at all.
            if (_kdf.Length < fixHeaderSize)
                return null;

            // check if FixHeaderInfo is valid
            FixHeaderInfo fhInfo = Sylelia.Utils.buffer_to_struct<FixHeaderInfo>(_kdf);

            // The ident is compared after getString has removed trailing NUL characters.
            string ident = getString(fhInfo.Ident);

            if (ident != "FATNTKDF")
                return null;

            // check if file is empty
            if (fhInfo.FieldNum == 0)
                return dataFields;

            // check if kdf is big enough to hold n datafields as FhInfo defined
            if (fhInfo.Len < (fixHeaderSize + (Sylelia.Utils.size_of<datafield>.Size * fhInfo.FieldNum)))
                return null;

            // check if kdf is readable
            int arrayPos = fixHeaderSize;
            // The size test above compares the header's declared length with the room these
            // descriptors need. The descriptors lie back to back right after the fixed header;
            // example: with a 16-byte header, 12-byte descriptors and 3 fields they occupy bytes
            // 16 to 51.
            for (int i = 0; i < fhInfo.FieldNum; i++)
            {
                datafield dataField = Sylelia.Utils.buffer_to_struct<datafield>(_kdf, arrayPos);
                dataFields.Add(dataField);
                arrayPos += Sylelia.Utils.size_of<datafield>.Size;
            }

            // After the loop arrayPos points just past the last descriptor; the increment makes
            // the checksum range below include one more byte.
            arrayPos++;

            // check if header checksum is correct
            if (KdfHelper.CalcChecksum(_kdf, arrayPos) != 0x00)
                return null;

            // Every field's records must pass checkRecords before any version conversion is
            // attempted.
            foreach (var field in dataFields)
            {
                if (!checkRecords(_kdf, field))
                    return null;
            }

            // Any version other than 1.1 needs an import step, which may replace both the buffer
            // and the descriptor list.
            if ((fhInfo.VersionX != 1) || (fhInfo.VersionY != 1))
            {
                if (!importKdfVersion(ref _kdf, fhInfo, ref dataFields))
                    return null;
            }

            return dataFields;
        }

        /// <summary>
        /// Only major version 1 with minor version 0 can be converted; every other version makes
        /// checkKdf fail.
        /// </summary>
        private bool importKdfVersion(ref byte[] _kdf, FixHeaderInfo _headerInfo, ref List<datafield> _datafields)
        {
            // check import is supported
            if (_headerInfo.VersionX != 1)
                return false;

            switch (_headerInfo.VersionY)
            {
                case 0:
                    return importKdfVersion_1_0(ref _kdf, _headerInfo, ref _datafields);
            }
            return false;
        }

        /// <summary>
        /// Checks up to FieldNum records of Len bytes each, starting at the field's address; each
        /// record must begin with the field's ident byte, and its bytes must sum to zero modulo
        /// 256.
        /// </summary>
        private bool checkRecords(byte[] _kdf, datafield _field)
        {
            uint recordAdr = _field.Adr;

            for (int i = 0; i < _field.FieldNum; i++)
            {
                // Once the address reaches the buffer end the loop stops and the remaining records
                // go unchecked, while a record that starts inside the buffer but runs past its end
                // fails.
                if (recordAdr >= _kdf.Length)
                    break;

                if (recordAdr + _field.Len > _kdf.Length)
                    return false;

                if (_kdf[recordAdr] != _field.Ident)
                    return false;

                int checkSum = 0;

                // Example: a 3-byte record 0x48, 0x10, 0xA8 sums to 0x100, whose low byte is zero,
                // so it passes; with 0xA9 as the last byte it fails.
                for (int j = 0; j < _field.Len; j++)
                {
                    checkSum += _kdf[recordAdr + j];
                }

                if ((checkSum & 0xff) != 0)
                {
                    return false;
                }

                recordAdr += _field.Len;
            }

            return true;
        }

        /// <summary>
        /// Converts each element to char through array_convert_copy, then trims only trailing NUL
        /// characters. Example: 'A', 'B', 0, 0 gives "AB", while the embedded NUL in 'A', 0, 'B' is
        /// kept.
        /// </summary>
        private string getString<T>(T[] _seq)
        {
            char[] s = new char[_seq.Length];
            
            Sylelia.Utils.array_convert_copy<T, char>(_seq, s, _seq.Length);
                 
            return new string(s).TrimEnd('\0');
        }

        /// <summary>
        /// Rewrites a version 1.0 file into the current layout: every 'H' and 'J' record is widened
        /// into the current struct, and all other fields are copied unchanged into a new, larger
        /// buffer.
        /// </summary>
        private bool importKdfVersion_1_0(ref byte[] _kdf, FixHeaderInfo _headerInfo, ref List<datafield> _datafields)
        {
            // available fields: H, I, J
            List<char> recordsToPatch = new List<char> {'H', 'J'};

            // offset each field with (change record len / total records len)
            int shiftPerRecord = Sylelia.Utils.size_of<TKDCynetoRegel>.Size - Sylelia.Utils.size_of<Structures.Kdf_1_0.TKDCynetoRegel>.Size;

            // The growth is the size difference between the new and old rule struct, counted for
            // every 'H' and 'J' record. Example: old 100 bytes and new 120 bytes give 20 per
            // record, so 5 'H' and 3 'J' records need 160 extra bytes.
            int neededShiftSize = 0;

            foreach (datafield fieldInfo in _datafields)
            {
                if (recordsToPatch.Contains((char)fieldInfo.Ident))
                {
                    neededShiftSize += fieldInfo.FieldNum*shiftPerRecord;
                }
            }

            // Collects the descriptors with their new addresses and record lengths, in the same
            // order as the input.
            List<datafield> newFields = new List<datafield>();

            // make _kdf bigger
            byte[] newData = new byte[_kdf.LongLength + neededShiftSize];

            // Write position in newData; fields are laid out back to back after the header, so any
            // gaps between fields in the old file disappear.
            int copyToOffset = 0;

            // 1) copy the whole header
            if (!safeCopy(_kdf, 0, newData, 0, _headerInfo.Len))
                return false;

            // The header is copied as it was, so the descriptors stored inside it keep their old
            // addresses and lengths; callers work from the returned list instead.
            copyToOffset += _headerInfo.Len;

            // 2) copy all records
            foreach (datafield fieldInfo in _datafields)
            {
                datafield newFieldInfo = fieldInfo;
                // The new address is where this field's records start in newData.
                newFieldInfo.Adr = (uint)copyToOffset;

                switch ((char)fieldInfo.Ident)
                {
                    case 'H':
                        // An 'H' or 'J' field whose record length differs from the old struct size
                        // fails the import instead of being converted.
                        if (fieldInfo.Len != Sylelia.Utils.size_of<Structures.Kdf_1_0.TKDCynetoRegel>.Size)
                            return false;

                        newFieldInfo.Len = (ushort)Sylelia.Utils.size_of<TKDCynetoRegel>.Size;

                        foreach (Structures.Kdf_1_0.TKDCynetoRegel pattern in 
                            KdfHelper.GetRecords<Structures.Kdf_1_0.TKDCynetoRegel>(_kdf, fieldInfo))
                        {
                            // Members copied below come from the old record; members not copied
                            // keep whatever create_struct gives them.
                            TKDCynetoRegel newRecord = Sylelia.Utils.create_struct<TKDCynetoRegel>();
                            
                            newRecord.Ident = pattern.Ident;
                            newRecord.Nummer = pattern.Nummer;
                            newRecord.CheckSum = pattern.CheckSum;
                            
                            newRecord.Info.BleepMode = pattern.Info.BleepMode;
                            newRecord.Info.Code = pattern.Info.Code;
                            newRecord.Info.EigenText = pattern.Info.EigenText;
                            newRecord.Info.EventArt = pattern.Info.EventArt;
                            newRecord.Info.TxCount = pattern.Info.TxCount;

                            pattern.Info.Name.CopyTo(newRecord.Info.Name, 0);
                            pattern.Info.OriginalText.CopyTo(newRecord.Info.OriginalText, 0);
                            pattern.Info.Text.CopyTo(newRecord.Info.Text, 0);

                            newRecord.Info.ObjVon.gruppe = pattern.Info.ObjVon.gruppe;
                            newRecord.Info.ObjVon.melder = pattern.Info.ObjVon.melder;
                            newRecord.Info.ObjVon.typ = pattern.Info.ObjVon.typ;
                            newRecord.Info.ObjVon.zentrale = pattern.Info.ObjVon.zentrale;

                            newRecord.Info.ObjBis.gruppe = pattern.Info.ObjBis.gruppe;
                            newRecord.Info.ObjBis.melder = pattern.Info.ObjBis.melder;
                            newRecord.Info.ObjBis.typ = pattern.Info.ObjBis.typ;
                            newRecord.Info.ObjBis.zentrale = pattern.Info.ObjBis.zentrale;

                            // Serialising the new struct yields a record of the new length, which
                            // matches the Len set for this field.
                            byte[] newRecordArr = Sylelia.Utils.struct_to_buffer(ref newRecord);

                            if (!safeCopy(newRecordArr, 0, newData, copyToOffset, newRecordArr.Length))
                                return false;

                            copyToOffset += newRecordArr.Length;
                        }
                        break;
                    case 'J':
                        if (fieldInfo.Len != Sylelia.Utils.size_of<Structures.Kdf_1_0.TKDCynetoAusnahme>.Size)
                            return false;

                        newFieldInfo.Len = (ushort)Sylelia.Utils.size_of<TKDCynetoAusnahme>.Size;

                        foreach (Structures.Kdf_1_0.TKDCynetoAusnahme pattern in
                            KdfHelper.GetRecords<Structures.Kdf_1_0.TKDCynetoAusnahme>(_kdf, fieldInfo))
                        {
                            TKDCynetoAusnahme newRecord = Sylelia.Utils.create_struct<TKDCynetoAusnahme>();

                            newRecord.Ident = pattern.Ident;
                            newRecord.Nummer = pattern.Nummer;
                            newRecord.CheckSum = pattern.CheckSum;

                            newRecord.RegelIndex = pattern.RegelIndex;

                            newRecord.Info.BleepMode = pattern.Info.BleepMode;
                            newRecord.Info.Code = pattern.Info.Code;
                            newRecord.Info.EigenText = pattern.Info.EigenText;
                            newRecord.Info.EventArt = pattern.Info.EventArt;
                            newRecord.Info.TxCount = pattern.Info.TxCount;

                            pattern.Info.Name.CopyTo(newRecord.Info.Name, 0);
                            pattern.Info.OriginalText.CopyTo(newRecord.Info.OriginalText, 0);
                            pattern.Info.Text.CopyTo(newRecord.Info.Text, 0);

                            newRecord.Info.ObjVon.gruppe = pattern.Info.ObjVon.gruppe;
                            newRecord.Info.ObjVon.melder = pattern.Info.ObjVon.melder;
                            newRecord.Info.ObjVon.typ = pattern.Info.ObjVon.typ;
                            newRecord.Info.ObjVon.zentrale = pattern.Info.ObjVon.zentrale;

                            newRecord.Info.ObjBis.gruppe = pattern.Info.ObjBis.gruppe;
                            newRecord.Info.ObjBis.melder = pattern.Info.ObjBis.melder;
                            newRecord.Info.ObjBis.typ = pattern.Info.ObjBis.typ;
                            newRecord.Info.ObjBis.zentrale = pattern.Info.ObjBis.zentrale;

                            byte[] newRecordArr = Sylelia.Utils.struct_to_buffer(ref newRecord);

                            if (!safeCopy(newRecordArr, 0, newData, copyToOffset, newRecordArr.Length))
                                return false;

                            copyToOffset += newRecordArr.Length;
                        }
                        break;
                    default:
                        // just copy all remaining records
                        int fieldLen = fieldInfo.FieldNum*fieldInfo.Len;

                        // Other fields are copied as one block of FieldNum times Len bytes from
                        // their old address; a block reaching past the old buffer fails the
                        // import.
                        if (!safeCopy(_kdf, (int) fieldInfo.Adr, newData, copyToOffset, fieldLen))
                            return false;

                        copyToOffset += fieldLen;
                        break;
                }

                // 3) build new position array
                newFields.Add(newFieldInfo);
            }

            // 4) actually return the new structure
            _kdf = newData;
            // Both ref parameters are replaced only after every field has been copied, so a failed
            // import leaves the caller's buffer and list unchanged.
            _datafields = newFields;

            return true;
        }

        /// <summary>
        /// Copies only when both ranges lie inside their arrays and otherwise returns false, so an
        /// out-of-range block fails the import instead of throwing.
        /// </summary>
        private bool safeCopy(byte[] _src, int _srcOffset, byte[] _dst, int _dstOffset, int _size)
        {
            if (_srcOffset >= 0 && _srcOffset + _size <= _src.Length &&
                _dstOffset >= 0 && _dstOffset + _size <= _dst.Length)
            {
                Buffer.BlockCopy(_src, _srcOffset, _dst, _dstOffset, _size);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Helper Class
        /// </summary>
        private class TextTrigger
        {
            /// <summary>
            /// Pairs a trigger text with its match option; Option is writable because
            /// readRuleTriggerRelation replaces a zero option.
            /// </summary>
            private string m_triggerText;
            /// <summary>
            /// Text to search
            /// </summary>
            public string TriggerText
            {
                get { return m_triggerText; }
                set { m_triggerText = value; }
            }

            private byte m_option;
            /// <summary>
            /// Search option
            /// </summary>
            public byte Option
            {
                get { return m_option; }
                set { m_option = value; }
            }

            /// <summary>
            /// C'tor
            /// </summary>
            /// <param name="_triggerText"></param>
            /// <param name="_option"></param>
            public TextTrigger(string _triggerText, byte _option)
            {
                m_triggerText = _triggerText;
                m_option = _option;
            }
        }
    }
}
