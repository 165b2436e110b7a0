/*
 * Holds the gateway's settings for the pager system as plain properties. Two of them,
 * MonitorCynetoInterface and CynetoWithoutAck, are not stored: each is read from one bit of Flags.
 */
using System.Collections.Generic;

namespace AlneZo.DataClasses
{
    /// <summary>
    /// The gateway's settings towards the pager system (CYNETO).
    /// </summary>
    public class CynetoConfig
    {
        public bool ShowEventDescriptionText { get; set; }
        public bool ShowPlannumber { get; set; }
        public bool LeadingZeros { get; set; }
        public bool AutoDST { get; set; }
        /// <summary>
        /// These two read-only flags can change only by assigning Flags. Each is true when its Kdf
        /// bit is set in Flags.
        /// </summary>
        public bool MonitorCynetoInterface { get { return (Flags & IntelHexComm.Structures.Kdf.ESPAKONFIG_UEBERWACHUNG) != 0; } }
        public bool CynetoWithoutAck { get { return (Flags & IntelHexComm.Structures.Kdf.ESPAKONFIG_OHNE_ACK) != 0; } }
        public bool CynetoSlave { get; set; }
        public Sonderversion Sonderversion { get; set; }
        public ushort Flags { get; set; }
        public byte CynetoAdress { get; set; }
        public ushort MessagePause { get; set; }
        public ushort TextWaitTime { get; set; }
        public string DefaultTextRule { get; set; } = "";
        public uint CynetoComTimeout { get; set; } = 120000;
        public sbyte Timezone { get; set; }
        public uint RefreshEventTime { get; set; }
        /// <summary>
        /// The list is created empty and is changed in place. MakeReport prints it as a section of
        /// its own.
        /// </summary>
        public List<CharacterConversion> CharacterConversions { get; } = new List<CharacterConversion>();
    }
}
