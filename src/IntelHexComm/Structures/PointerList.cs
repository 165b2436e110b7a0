using System.Runtime.InteropServices;

namespace IntelHexComm.Structures
{
    /// <summary>
    /// The gateway's answer to GETPTRLIST: where its customer data is read and written, how
    /// long the stored data is and how much room there is. All numbers are little-endian.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PointerList
    {
        public uint KDReadAdr;
        public byte KDReadSel;
        public uint KDWriteAdr;
        public byte KDWriteSel;
        public uint KDFLen;
        /// <summary>In bytes, or in KB where KDMaxLenType is 1.</summary>
        public ushort KDMaxLen;
        public byte KDMaxLenType;
    }
}
