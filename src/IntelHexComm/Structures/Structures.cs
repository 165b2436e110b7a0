/*
 * Defines the binary record layouts and constants for a configuration file, along with two small
 * entries that pair an enum value with a text. Each nested struct in Kdf uses sequential layout
 * with Pack = 1, so its marshalled bytes follow the field order with no padding. Fixed-length
 * arrays are inlined through ByValArray with a SizeConst. Most records begin with an Ident byte
 * and a ushort Nummer and end with a CheckSum byte. The records that implement IKdfRecord let code
 * holding only that interface read and set Nummer and set CheckSum without knowing the rest of the
 * layout. TKDHeader combines a FixHeaderInfo with DATAFIELDNUM datafield entries.
 */
using System;
using System.Runtime.InteropServices;


namespace IntelHexComm.Structures
{
    /// <summary>
    /// Exposes a TextNumber and its text through ISysText. A default instance has number 0 and a
    /// null text, so Text can return null.
    /// </summary>
    public struct SystemTextEntry : ISysText
    {
        public TextNumber number;
        public string text;

        public SystemTextEntry(TextNumber number, string text)
        {
            this.number = number;
            this.text = text;
        }

        /// <summary>
        /// The explicit cast keeps only the low 16 bits in the default unchecked context. An enum
        /// value of 5 yields 5.
        /// </summary>
        public ushort Nummer
        {
            get
            { return (ushort)number; }
        }

        public string Text
        {
            get
            { return text; }
        }
    }

    /// <summary>
    /// Same shape as SystemTextEntry but keyed by a Codes value, so code texts and system texts can
    /// be handled alike through ISysText.
    /// </summary>
    public struct CodeTextEntry : ISysText
    {
        public Codes code;
        public string text;

        public CodeTextEntry(Codes code, string text)
        {
            this.code = code;
            this.text = text;
        }

        /// <summary>
        /// Converts the Codes value with the same unchecked ushort cast as SystemTextEntry.Nummer.
        /// </summary>
        public ushort Nummer
        {
            get
            { return (ushort)code; }
        }

        public string Text
        {
            get
            { return text; }
        }
    }
    /// <summary>
    /// Holds the shared constants and the packed struct layouts. The structs are nested here, so
    /// outside code names them as Kdf.TKDText and so on.
    /// </summary>
    public static class Kdf
    {
        /// <summary>
        /// Sets the length of TKDHeader.df. Each datafield adds 9 bytes to the header, so 22
        /// entries take 198 bytes.
        /// </summary>
        public const int DATAFIELDNUM = 22;
        /// <summary>
        /// These identifiers are chars, while every record's Ident field is a byte, so storing one
        /// needs an explicit (byte) cast.
        /// </summary>
        public const char ALLGEMIDENT = 'S';
        public const char CODEIDENT = 'C';
        public const char CODETEXTIDENT = 'X';
        public const char CHARSETIDENT = 'Z';
        public const char SIOIDENT = 'R';
        public const char TEXTIDENT = 'T';
        public const char SYSTEXTIDENT = 'D';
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

        public const int DPO_VORNULLEN_ANZEIGEN = 8;

        /// <summary>
        /// The protocol codes 1 to 6 and 128 all fit the one-byte Protocol and Protokoll fields of
        /// TKDAllgemein and TKDSio.
        /// </summary>
        public const int SIOPROT_CYNETO       = 1;
        public const int SIOPROT_PCTAB      = 2;
        public const int SIOPROT_FATMOBIL   = 3;
        public const int SIOPROT_WIBOND_DISPLAY = 4;
        public const int SIOPROT_PRINTER    = 5;
        public const int SIOPROT_CYNETO_X     = 6;
        public const int SIOPROT_BMZ        = 128;

        /// <summary>
        /// Parity codes 0 to 4 fit the one-byte SIOparity and Paritaet fields.
        /// </summary>
        public const int SIOPARITY_NONE     = 0;
        public const int SIOPARITY_ODD      = 1;
        public const int SIOPARITY_EVEN     = 2;
        public const int SIOPARITY_0        = 3;
        public const int SIOPARITY_1        = 4;

        /// <summary>
        /// Value 1 is not defined here, so a stop-bit code is not the same as the number of stop
        /// bits.
        /// </summary>
        public const int STOPBITS_1 = 0;
        public const int STOPBITS_2 = 2;

        /// <summary>
        /// Arrays declared with one of these lengths plus one hold one extra element. For example,
        /// REGELTXTLEN 40 gives 41 elements.
        /// </summary>
        public const int SYSTXTLEN = 20;
        /// <summary>
        /// TKDText uses this without the extra element, so its Text field is exactly 40 bytes.
        /// </summary>
        public const int ELEMENT_TXTSIZE = 40;
        public const int REGELTXTLEN = 40;
        public const int REGELNAMELEN = 32;

        /// <summary>
        /// Stored in the one-byte RegelInfo.EventArt field.
        /// </summary>
        public const int EVENTART_KOMMEND = 0;
        public const int EVENTART_GEHEND = 1;
        public const int EVENTART_BEIDE = 2;

        public const int PAGERNAMELEN = 32;
        public const int PAGERTELNOLEN = 32;

        /// <summary>
        /// Bit flags combined in TKDCynetoKonfig.Flags; each value is a single distinct bit, so they
        /// can be ORed together and tested with AND.
        /// </summary>
        public const int ESPAKONFIG_OHNE_CODE = 0x0001;
        public const int ESPAKONFIG_OHNE_GRPMLD = 0x0002;
        public const int ESPAKONFIG_UEBERWACHUNG = 0x0004;
        public const int ESPAKONFIG_RESERVE = 0x0008;
        public const int ESPAKONFIG_OHNE_ACK = 0x0010;
        public const int ESPAKONFIG_WARTE_BMZTEXT = 0x0020;
        /// <summary>
        /// Byte count of a configuration record that ends before DefaultTextRule: Ident 1, Nummer
        /// 2, Flags 2, CynetoAdr 1, EigenAdr 1, MsgPause 2, TextWartezeit 2, plus five further bytes.
        /// </summary>
        public const int SIZEOF_ESPAKONFIG_OHNE_TEXTRULE = 16;

        public const int CYNETO_TXT_LEN = 255;

        /// <summary>
        /// These are consecutive values 1 to 8, not single bits like the ESPAKONFIG flags, so they
        /// cannot be combined with OR.
        /// </summary>
        public const int TEXTTRIGGER_CODE = 0x01;
        public const int TEXTTRIGGER_ADDRESS = 0x02;
        public const int TEXTTRIGGER_OBECTINFO = 0x03;
        public const int TEXTTRIGGER_ELEMENT = 0x04;
        public const int TEXTTRIGGER_EVENT = 0x05;
        public const int TEXTTRIGGER_PARENT = 0x06;
        public const int TEXTTRIGGER_GRANDPARENT = 0x07;
        public const int TEXTTRIGGER_TYPE = 0x08;

        /// <summary>
        /// These two are mutable static fields, not constants. 139 equals TKDCynetoKonfig's bytes
        /// from Ident through ComTimeout (11 + 41 + 82 + 4 = 138) plus the one-byte CheckSum.
        /// </summary>
        public static int SIZEOF_ESPAKONFIG_MIT_TEXTRULE = 139;
        public static int SIZEOF_ESPAKONFIG_OHNE_TIMEZONE = 139;
        /// <summary>
        /// Derived from the marshalled size of TKDCynetoKonfig, so it follows any change to that
        /// struct; the two fixed 139 values describe older, shorter layouts and do not follow it.
        /// </summary>
        public static int SIZEOF_ESPAKONFIG_MIT_TIMEZONE = Sylelia.Utils.size_of<TKDCynetoKonfig>.Size;         

        /// <summary>
        /// The implementers are structs, so a call through an IKdfRecord reference changes a boxed
        /// copy. To keep SetNummer or SetChecksum changes, marshal from that same reference.
        /// </summary>
        public interface IKdfRecord
        {
            void SetNummer(ushort _nummer);
            ushort GetNummer();
            void SetChecksum(byte _checksum);
        }

        /// <summary>
        /// Backed by byte, matching the width of FixHeaderInfo.VersionX and VersionY. Both members
        /// have the value 1.
        /// </summary>
        public enum Version : byte
        {
            X = 1,
            Y = 1
        }
        
        /// <summary>
        /// Packed to 1 + 2 + 21 + 1 = 25 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct TKDSysText : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = SYSTXTLEN + 1)]//assumes SYSTXTLEN==20, need this to replicate C "padding" or add filler bytes 
            public byte[] Text;
            /// <summary>
            /// CheckSum is the last byte of every record shown here. Adding a field after it would
            /// move it.
            /// </summary>
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        /// <summary>
        /// Packed to 56 bytes: 15 bytes of header fields, 40 of text and the checksum.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDText : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            public byte Code;
            public ushort melder;
            public UInt32 gruppe;
            public ushort typ;
            public byte zentrale;
            public byte TxtIndex1;
            public byte TxtIndex2;
            /// <summary>
            /// In a default instance this array is null. Assign new byte[ELEMENT_TXTSIZE] before
            /// marshalling.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ELEMENT_TXTSIZE)]
            public byte[] Text;
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        /// <summary>
        /// 17 bytes. It is embedded inline, not by reference, so RegelInfo carries two full copies.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ObjektInfo
        {
            public ushort melder;
            public UInt32 gruppe;
            public ushort typ;
            public UInt32 plannummer;

            public byte zentrale;
            public UInt32 Reserve;
        }

        /// <summary>
        /// Packs to 232 bytes. Code and the two ObjektInfo blocks take 35, the byte text and flags
        /// 45, the two ushort arrays 148, and the last fields 4.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RegelInfo
        {
            public byte Code;

            public ObjektInfo ObjVon;
            public ObjektInfo ObjBis;

            public byte EventArt;

            public byte EigenText;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = REGELTXTLEN + 1)]
            public byte[] Text;

            public byte TxCount;
            public byte BleepMode;


            /// <summary>
            /// Unlike Text, these arrays hold 16-bit units, so 33 elements take 66 bytes. A .NET
            /// char is a UTF-16 code unit and fits each element with a (ushort) cast.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = REGELNAMELEN + 1)]
            public ushort[] Name;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = REGELTXTLEN + 1)]
            public ushort[] OriginalText;

            public byte Priority;
            
            public byte CallType;
            
            public ushort Reserve;
        }

        /// <summary>
        /// 1 + 2 + 232 + 4 + 1 = 240 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDCynetoRegel : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            public RegelInfo Info;
            public UInt32 Reserve;
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        /// <summary>
        /// Two bytes longer than TKDCynetoRegel (242) because RegelIndex sits between Nummer and
        /// Info.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDCynetoAusnahme : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            public ushort RegelIndex;	//Nummer des referenzierten CynetoRegel-Elements, deshalb vmtl. nicht Grundlage des Datenbank-Eintrags

            public RegelInfo Info;

            public UInt32 Reserve;
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };


        /// <summary>
        /// 1 + 2 + 66 + 33 + 1 + 4 + 1 = 108 bytes. Name is 16-bit units, while TelNo is bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDCynetoPager : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = PAGERNAMELEN + 1)]
            public ushort[] Name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = PAGERTELNOLEN + 1)]
            public byte[] TelNo;
            public byte MaxPrio;
            public UInt32 Reserve;
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        /// <summary>
        /// 74 bytes. The layout is the same as TKDCynetoPager without TelNo and MaxPrio.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDCynetoPagerGrp : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = PAGERNAMELEN + 1)]
            public ushort[] Name;
            public UInt32 Reserve;
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        /// <summary>
        /// 9 bytes. Index and Pager are ushort numbers referring to other records.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDPagerRelation : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            public ushort Index;
            public ushort Pager;//bzw. Pagergruppe

            public byte PagerIstGrp;
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        /// <summary>
        /// 8 bytes holding two ushort record numbers.
        /// </summary>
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
        /// Packs to 145 bytes. Every ESPAKONFIG flag lies in the low byte of the ushort Flags.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDCynetoKonfig : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            public ushort Flags;
            public byte CynetoAdr;
            public byte EigenAdr;
            public ushort MsgPause;
            public ushort TextWartezeit;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = REGELTXTLEN + 1)]
            public byte[] DefaultTextRule;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = REGELTXTLEN + 1)]
            public ushort[] OriginalTextRule;//the standard one!
            public UInt32 ComTimeout;

            /// <summary>
            /// Signed, so it holds -128 to 127.
            /// </summary>
            public sbyte Timezone;
            public byte AutoDST; // Boolean flag = Win7- if true no translation from local to UTC time
            public UInt32 RefreshEventTime;           

            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        /// <summary>
        /// 130 bytes. Start and Length are single bytes, limited to 0 to 255.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDTextTrigger : IKdfRecord
        {
            public byte Ident;
            public ushort Nummer;
            public byte Option;
            public byte Start;
            public byte Length;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = REGELTXTLEN + 1)]
            public byte[] Text;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = REGELTXTLEN + 1)]
            public ushort[] OriginalText;//the standard one!
            public byte CheckSum;

            public void SetNummer(ushort _nummer) { Nummer = _nummer; }
            public ushort GetNummer() { return Nummer; }
            public void SetChecksum(byte _checksum) { CheckSum = _checksum; }
        };

        /// <summary>
        /// 8 bytes linking two ushort indices.
        /// </summary>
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

        /// <summary>
        /// 9 bytes. The 32-bit Unicode field can hold any code point, which is mapped to the
        /// one-byte AsciiCode.
        /// </summary>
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

        /// <summary>
        /// 15 bytes. VersionY comes before VersionX, and swapping the fields would swap the bytes
        /// on disk.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FixHeaderInfo
        {
            public ushort Len; //sollte in der Liste am Anfang stehen?!?!?!?
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public byte[] Ident;
            public byte VersionY;
            public byte VersionX;
            public byte FieldNum;
            public byte Reserve;

            //Info
            // In SIOload wird FieldNum als byte gelesen - deshalb kein Padding. Was aber ist, wenn FieldNum als ushort definiert ist??????
            // beim PC an Mobil ist reserve ein ushort, was bedeutungslos ist da alles auf bytes ausgerichtet ist
        };

        /// <summary>
        /// 9 bytes, the unit that DATAFIELDNUM multiplies inside TKDHeader. Adr is 32 bits and
        /// FieldNum is 16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct datafield
        {
            public byte Ident;
            public ushort FieldNum;
            public ushort Len;
            public UInt32 Adr;
        };

        /// <summary>
        /// Packs to 75 bytes. It has Ident, Nummer and CheckSum but does not implement IKdfRecord,
        /// so interface-based code cannot number it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDAllgemein
        {
            public byte Ident;
            public ushort Nummer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] ICDeep;//fest 1??
            public ushort IMTAddress;
            /// <summary>
            /// 16 bits, so a rate above 65535 such as 115200 does not fit here. TKDSio.Baud is
            /// 32-bit.
            /// </summary>
            public ushort SIObaud;
            public byte SIOparity;
            public byte Protocol;
            public byte IMTCtrl;            //fest 0??
            public byte PermLEDNr;
            public byte ClassNr;
            public byte CodeNr;
            public ushort EventNr;
            public byte PermLEDCtrl;        //fest 0x03
            public byte ErrSumRel;          //fest 1??
            public byte ErrInterface;       //fest 1??
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2 * 6)]
            public byte[] Sys;
            public byte Printer;            //fest 0???? 
            public ushort ExtendWord;       //fest 0XFF????
            public byte IFAMadr;            //fest 1??
            public byte IntEventLatches;    //fest 0???
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] IntEventMask;     // fest 0??? (beginnt auf ungeradem Adresse) m.Z.n.V. bei Pondus shared.c und imt63.h                         
            public byte lkgdisp;            //fest 0 ???? beeindruckt zumindest hier die langen Events nicht. Kann also nicht 1 sein
            public byte LEDintensity;       // beeindruckt zumindest hier die F-IMT64 nicht.
            public byte SelfChkLen;
            public byte Impuls;             //fest 0??
            public byte SIOProtChk;         //fest 0?? OHW-neu
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] dummy;
            public ushort DisplayProtokollOption;   //fest FDP_ELEMENT = 1<<8 (Z.B. 0x0100) oder FDP_CODE = 1<<11 (0x0800)
            public byte Zentralenoffset;
            public byte Zentralennummer;    //Portnummer fuer Pondus, daher vmtl nicht relevant
            public uint FbfOption;          //fest WBFOp_CTRLSTACK 0x80000000, oder Nur WBFOp_CTRLSTACK maskiert WBFOp_EVALSTACK_WIBOND = 0x5FFFFFFF
            public byte CheckSum;           //muss neu gebildet werden
        };

                
        /// <summary>
        /// 11 bytes. Like TKDAllgemein and TKDSio, it does not implement IKdfRecord.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDCode
        {
            public byte Ident;
            public ushort Nummer; // wird intern ggf. durch zwei geteilt
            public ushort ExtCode;//eigentlich keine Relevanz
            public byte Code;//eigentlich keine Relevanz
            public byte SumRel;//wird nur ausgewertet wenn Nummer <=255 ??
            public byte DatIC;
            public byte DigBit;//Punkt f blnkt an (fest??)
            public byte Attr;//= 3 KDCODE_BLINK??==UI_ATTR_HATLINE?? UI_ATTR_HATLINE=0x0020
            public byte CheckSum;	//muss neu gebildet werden
        };

        /// <summary>
        /// 15 + 22 × 9 + 1 = 214 bytes. df must hold exactly DATAFIELDNUM entries when marshalled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDHeader
        {
            public FixHeaderInfo fixInfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DATAFIELDNUM)]
            public datafield[] df;
            public byte CheckSum;
        };

        /// <summary>
        /// 21 bytes. Its Baud is 32-bit, unlike TKDAllgemein.SIObaud.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TKDSio
        {
            public byte Ident;
            public ushort Nummer;
            public byte Protokoll;
            public UInt32 Baud;
            public byte DatenBits;
            public byte Paritaet;
            public byte StopBits;
            public byte Handshake;
            public UInt32 Option1;
            public UInt32 Option2;
            public byte CheckSum;
        };

    }
}
