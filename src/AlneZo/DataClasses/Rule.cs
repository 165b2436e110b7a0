/*
 * Decides which events go to which pagers and groups. The name is fixed at construction, the
 * target lists start empty and are filled in place, and every other setting is a plain property.
 */
using System.Collections.Generic;

namespace AlneZo.DataClasses
{
    /// <summary>
    /// Which events (code, device type, element range, incoming or outgoing, text triggers) are
    /// sent to which pagers and pager groups, and how.
    /// </summary>
    public class Rule
    {
        public string Name { get; private set; }
        public byte AlarmTXCount { get; set; }
        public byte PagerBleepMode { get; set; }
        public byte Priority { get; set; }
        public byte CallType { get; set; }
        public bool UseCustomMessage { get; set; }
        public string CustomMessage { get; set; } = "";
        public byte TextTrigger1Option { get; set; }
        public string TextTrigger1SearchString { get; set; } = "";
        public byte TextTrigger2Option { get; set; }
        public string TextTrigger2SearchString { get; set; } = "";
        public int DetectorGroupRangeStart { get; set; }
        public int DetectorGroupRangeEnd { get; set; }
        public int DetectorRangeStart { get; set; }
        public int DetectorRangeEnd { get; set; }
        /// <summary>
        /// Alle_Ereignisse (0xFF) makes the rule apply to every event group.
        /// </summary>
        public EventCodes EventEnumCode { get; set; }
        public RuleTypes RuleType { get; set; }
        public DeviceType DeviceType { get; set; }
        /// <summary>
        /// The lists hold references to shared Pager and PagerGroup objects. A change to a pager
        /// therefore shows in every rule that targets it.
        /// </summary>
        public List<Pager> TargetPagerList { get; } = new List<Pager>();
        public List<PagerGroup> TargetPagerGroupList { get; } = new List<PagerGroup>();

        public Rule(string _name)
        {
            Name = _name;
        }
    }
}
