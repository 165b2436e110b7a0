/*
 * Defines byte-exact record layouts for a data file made of a header and typed records, plus the
 * checksum used on them. Every struct uses sequential layout with Pack = 1, so marshalled fields
 * follow one another without padding and each size below is just the sum of its field sizes.
 * Twelve of the structs begin with a one-byte Ident and a 16-bit Nummer and end with a CheckSum
 * byte. Those implementing IKdfRecord expose Nummer and CheckSum to generic code. CalcChecksum
 * produces the byte that makes the covered bytes sum to zero modulo 256.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace IntelHexComm.Structures
{
    public static class Kdf_1_0
    {
        /// <summary>
        /// Sums the first _length bytes and returns the low byte of the negated sum, so adding the
        /// result to those bytes gives 0 modulo 256. Example: bytes 0x10, 0x20 and 0x05 sum to
        /// 0x35, the result is 0xCB, and 0x35 + 0xCB = 0x100. A _length of 0 yields 0, and a
        /// _length beyond the buffer throws IndexOutOfRangeException.
        /// </summary>
        public static byte CalcChecksum(byte[] _buffer, int _length)
        {
            uint accum = 0;
            for (int di = 0; di < _length; ++di)
            {
                // In C#'s default unchecked context the uint sum wraps past its maximum. Wrapping
                // leaves the low byte unchanged, and that byte is the only part used.
                accum += _buffer[di];
            }
            // Negating a uint yields a long in C#, and the unchecked cast keeps only its low 8
            // bits; for example, -0x35 becomes 0xCB.
            return unchecked((byte) -accum);
        }

        /// <summary>
        /// Checksums the byte buffer returned for _kdfSatz over its full Length. If that buffer
        /// includes the struct's own CheckSum byte, that byte enters the sum. With it at 0 the
        /// result is the value to store, and with a correct checksum already in place the result is
        /// 0.
        /// </summary>
        public static byte CalcChecksum<T>(T _kdfSatz) where T : struct
        {
            // _kdfSatz is a by-value parameter, so ref passes this local copy, not the caller's
            // struct.
            byte[] buffer = Sylelia.Utils.struct_to_buffer(ref _kdfSatz);

            return CalcChecksum(buffer, buffer.Length);
        }

        public enum Version
        {
            X = 1,
            Y = 0,
        }

        /// <summary>
        /// The implementers are structs, so calling these methods through an IKdfRecord variable
        /// acts on a boxed copy. The changes are visible only through that same box.
        /// </summary>
        public interface IKdfRecord
        {
            void SetNummer(ushort _nummer);
            ushort GetNummer();
            void SetChecksum(byte _checksum);
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ObjektInfo
        {
            public ushort melder;
            public uint gruppe;
            public ushort typ;
            public byte zentrale;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RegelInfo
        {
            public byte Code;
            public ObjektInfo ObjVon;
            public ObjektInfo ObjBis;
            public byte EventArt;
            public byte EigenText;
            /// <summary>
            /// Text has one byte per element, while OriginalText has 16-bit elements; both have
            /// REGELTXTLEN + 1 = 41 elements.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = REGELTXTLEN + 1)]
            public byte[] Text;
            public byte TxCount;
            public byte BleepMode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = REGELNAMELEN + 1)]
            public UInt16[] Name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = REGELTXTLEN + 1)]
            public UInt16[] OriginalText;
        };

        /// <summary>
        /// These constants are declared after RegelInfo but can be used there, because C# resolves
        /// constants regardless of declaration order.
        /// </summary>
        public const int REGELTXTLEN = 40;
        public const int REGELNAMELEN = 32;

        public const int EVENTART_KOMMEND = 0;
        public const int EVENTART_GEHEND = 1;
        public const int EVENTART_BEIDE = 2;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDCynetoRegel : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            public RegelInfo Info;
            public uint Reserve;
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDCynetoAusnahme : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            public ushort RegelIndex;
            public RegelInfo Info;
            public uint Reserve;
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        public const int PAGERNAMELEN = 32;
        public const int PAGERTELNOLEN = 32;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDCynetoPager : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = PAGERNAMELEN + 1)]
            public UInt16[] Name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = PAGERTELNOLEN + 1)]
            public byte[] TelNo;
            public byte MaxPrio;
            public uint Reserve;
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDCynetoPagerGrp : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = PAGERNAMELEN + 1)]
            public UInt16[] Name;
            public uint Reserve;
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDPagerRelation : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            public ushort Index;
            public ushort Pager;
            public byte PagerIstGrp;
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDPagerGrpZuPager : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            public ushort PagerGruppe;
            public ushort Pager;
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        /// <summary>
        /// Bit flags to be OR-ed into TKDCynetoKonfig.Flags. Each one is a distinct power of two.
        /// </summary>
        public const int ESPAKONFIG_OHNE_CODE = 1;
        public const int ESPAKONFIG_OHNE_GRPMLD = 2;
        public const int ESPAKONFIG_UEBERWACHUNG = 4;
        public const int ESPAKONFIG_RESERVE = 8;
        public const int ESPAKONFIG_OHNE_ACK = 16;
        public const int ESPAKONFIG_WARTE_BMZTEXT = 32;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDCynetoKonfig : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            /// <summary>
            /// Holds the ESPAKONFIG_ bits, which all fit in the low byte of this 16-bit field.
            /// Example: 20 = ESPAKONFIG_OHNE_ACK (16) | ESPAKONFIG_UEBERWACHUNG (4); test a bit
            /// with (Flags &amp; ESPAKONFIG_OHNE_ACK) != 0.
            /// </summary>
            public ushort Flags;
            public byte CynetoAdr;
            public byte EigenAdr;
            public ushort MsgPause;
            public ushort TextWartezeit;
            public uint Reserve;
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDTextTrigger : IKdfRecord
        {
            public byte Ident; 			      /* Ident für Gesamtinfo  */
            public ushort Nummer;
            public byte Option;
            public byte Start;
            public byte Length;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = REGELTXTLEN + 1)]  // CONST = REGELTXTLEN + 1
            public byte[] Text;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = REGELTXTLEN + 1)]  // CONST = REGELTXTLEN + 1
            public UInt16[] OriginalText;
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDTriggerRelation : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            public ushort RegelIndex;
            public ushort TriggerIndex;
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDUnicodeKonvert : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            public UInt32 Unicode;
            public byte AsciiCode;
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        /*--------------------------------------------------*/
        /* KDF-Struktur                                     */
        /*--------------------------------------------------*/

        public const int DATAFIELDNUM = 23;

        /// <summary>
        /// These constants are 16-bit chars, but each is an ASCII letter, so it fits a one-byte
        /// Ident field after a cast.
        /// </summary>
        public const char ALLGEMIDENT = 'S';
        public const char SIOIDENT = 'R';
        public const char ESPAREGELIDENT = 'H';
        public const char ESPAAUSNAHMEIDENT = 'J';
        public const char ESPAKONFIGIDENT = 'K';

        public const char ESPAPAGERIDENT = 'L';
        public const char ESPAPAGERGRPIDENT = 'M';
        public const char ESPARELATIONREGELIDENT = 'N';
        public const char ESPARELATIONAUSNAHMEIDENT = 'B';
        public const char ESPARELATIONPAGERGRPIDENT = 'E';

        public const char ESPATEXTTRIGGERIDENT = 'F';
        public const char ESPARELATIONREGELTRIGGERIDENT = 'Q';
        public const char ESPARELATIONAUSNAHMETRIGGERIDENT = 'W';

        public const char UNICODEKONVIDENT = 'Y';

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct datafield
        {
            /// <summary>
            /// 9 bytes; Len is 16 bits and Adr is 32 bits wide.
            /// </summary>
            public byte Ident;
            public UInt16 FieldNum;
            public UInt16 Len;
            public UInt32 Adr;
        };

        /*************************************************/
        /* Grunddatenrecord                              */
        /*************************************************/
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDAllgemein
        {
            public byte Ident;
            public UInt16 Nummer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] ICDeep;
            public UInt16 IMTAddress;
            public UInt16 SIObaud;
            public byte SIOparity;
            public byte Protocol;		/* Anpassung ans phys. Protocoll */
            public byte IMTCtrl;  		/* if $FF controlls		 */
            public byte PermLEDNr;		/* Schalteingang f. Dauerleucht. */
            public byte ClassNr;		/* welcher Eingang Kommend/Gehend*/
            public byte CodeNr;
            public UInt16 EventNr;
            public byte PermLEDCtrl;	/* gesteuert durch Regel Event [0..n]*/
            public byte ErrSumRel;		/* Regel bei Syst-Fehler     	 */
            public byte ErrInterface;	/* Schnittstellen-Error aktiv	 */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] Sys;
            public byte Printer;		/* Printer-Interface AUS/[ON=EIN]*/
            public UInt16 ExtendWord;	/* Global-Ext-Melder d.int.Repeat*/
            public byte IFAMadr;
            public byte IntEventLatches;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] IntEventMask;
            public byte lkgdisp;		/* 133 -> Bargraph direkt	 */
            public byte LEDintensity;	/* 4 Stufen		   [0..3]*/
            public byte SelfChkLen;
            public byte Impuls;      	/* Impulsausgänge SRQ + DTR 7 
                                           ENA_BUSY1     0x01
                                           ENA_BUSY2     0x02
                                           ENA_ONLINE1   0x04
                                           ENA_ONLINE2   0x08
                                           ENA_ANZEIGE1  0x10
                                           ENA_ANZEIGE2  0x20
                                           ENA_ERROR     0x40
                                           IMPULS        0x80
                                           */
            public byte SIOProtChk;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] dummy;
            public UInt16 DisplayProtokollOption;   /* steuert das Verhalten bei END-Meldung	*/
            public byte Zentralenoffset;   // offset to Addresses if first card number is > 0, +addr to outgoing IMT event
                                           // Display changes from LLZZ to 0LLZ  (LL Loop number, ZZ detector number)

            public byte Zentralennummer;   // for event pres to have 0 card number if first card is not 0
            public UInt32 FbfOption;
            public byte CheckSum;
        };


        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDHeader
        {
            /*------------------*/
            /* Datensatz-Laenge */
            /*------------------*/
            public UInt16 Len;		/* Laenge ohne Checksumme */
            /*-----------------------------*/
            /* Identifikation der Fabrik   */
            /*-----------------------------*/
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public byte[] Ident;
            public byte VersionY;
            public byte VersionX;
            public byte FieldNum;
            public byte Reserve;

            /// <summary>
            /// The marshalled array holds DATAFIELDNUM = 23 entries of 9 bytes each (207 bytes), a
            /// size that is fixed whatever FieldNum holds.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = Kdf_1_0.DATAFIELDNUM)]
            public Kdf_1_0.datafield[] df;
            public byte CheckSum;
        };

        // SIO Setting

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDSio
        {
            public byte Ident;
            public UInt16 Nummer;

            public byte Protokoll;      // [0] = Cyneto,	[1]  = Bmz, [2] = = SE  [3] = Drucker
            public UInt32 Baud; 	    // [32]= 300..38400 	/* Baudrate */
            public byte DatenBits;      // [4] = 7 Bit, 8 Bit
            public byte Paritaet;       // [5] = gerade

            public byte StopBits;       // [6]=1,  [7]=2
            public byte Handshake;      // [8] = XON/XOFF,	 [9] = CTS/RTS, [10] = DSR/DTR

            public UInt32 Option1;
            public UInt32 Option2;
            public byte CheckSum;
        };
    }
}
