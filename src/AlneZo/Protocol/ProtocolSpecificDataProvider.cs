using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlneZo.DataClasses;
using AlneZo.KdfInterpreter;
using AlneZo.Support;
using AlneZo.SystemTexte;
using AlneZo.TextImport;
using IntelHexComm.Structures;
using static IntelHexComm.Structures.Kdf;
using Sylelia;

namespace AlneZo.Protocol
{
    /// <summary>
    /// What KdfReader and KdfWriter take from the panel protocol: its fixed blocks and flags.
    /// </summary>
    public interface IProtocolSpecificDataProvider
    {
        byte[] GetTkdAllgemein();
        byte[] GetTkdCode();
        byte[] GetTkdCharSet();
        byte[] GetTkdSysText();
        byte[] GetTkdCodeText();
        bool ProtocolNeedsPlannumber { get; }
        bool ProtocolNeedsTimezone { get; }
    }

    /// <summary>
    /// Serial settings of the general block, stored as the parity character the reader knows.
    /// </summary>
    public enum SioParity : byte
    {
        Bits7Even = (byte)'e',
        Bits8NoPar2stop = (byte)'n'
    }

    /// <summary>
    /// The languages of the gateway's system and code texts that the program holds.
    /// </summary>
    public enum KdfTextLanguage
    {
        French,
        Dutch
    }

    /// <summary>
    /// Defaults of a panel protocol; each provider overrides what its protocol needs. The base
    /// supplies the general block, the code table, the character set and the texts.
    /// </summary>
    public class ProtocolSpecificDataProvider : IProtocolSpecificDataProvider
    {
        /// <summary>
        /// The language of the system texts 'D' and code texts 'X'.
        /// </summary>
        public KdfTextLanguage Language { get; set; }

        /// <summary>
        /// The general block 'S' with the fixed values the comments in Structures.cs give.
        /// </summary>
        public virtual byte[] GetTkdAllgemein()
        {
            TKDAllgemein gen = Utils.create_struct<TKDAllgemein>();
            gen.Ident = (byte)ALLGEMIDENT;
            gen.Nummer = 1;
            gen.ICDeep[0] = 1;
            gen.IMTAddress = 1;
            gen.SIObaud = 9600;
            gen.SIOparity = (byte)'n';
            gen.PermLEDCtrl = 0x03;
            gen.ErrSumRel = 1;
            gen.ErrInterface = 1;
            gen.ExtendWord = 0xFF;
            gen.IFAMadr = 1;
            gen.DisplayProtokollOption = 0x0100;
            gen.FbfOption = 0x80000000;
            gen.CheckSum = KdfHelper.CalcChecksum(gen);
            return Utils.struct_to_buffer(ref gen);
        }

        /// <summary>
        /// The code table 'C', one to one from the supported event codes.
        /// </summary>
        public virtual byte[] GetTkdCode()
        {
            return KdfHelper.BuildOneToOneCodeTable(GetSupportedEventCodes(), new byte[0]);
        }

        /// <summary>
        /// The character set 'Z' of 13-byte records. The files hold no table, so this is its
        /// plainest valid form: one empty record.
        /// </summary>
        public virtual byte[] GetTkdCharSet()
        {
            byte[] block = new byte[13];
            block[0] = (byte)CHARSETIDENT;
            block[1] = 1;
            block[12] = KdfHelper.CalcChecksum(block, 12);
            return block;
        }

        public virtual byte[] GetTkdSysText()
        {
            return buildTextBlock(SYSTEXTIDENT, Language == KdfTextLanguage.Dutch
                ? KdfSystemTexteNl.DefSystemTexte.Cast<ISysText>() : KdfSystemTexteFr.DefSystemTexte.Cast<ISysText>());
        }

        public virtual byte[] GetTkdCodeText()
        {
            return buildTextBlock(CODETEXTIDENT, Language == KdfTextLanguage.Dutch
                ? KdfSystemTexteNl.DefCodeTexte.Cast<ISysText>() : KdfSystemTexteFr.DefCodeTexte.Cast<ISysText>());
        }

        /// <summary>
        /// One TKDSysText per entry, its text cut to SYSTXTLEN bytes.
        /// </summary>
        byte[] buildTextBlock(char _ident, IEnumerable<ISysText> _texts)
        {
            List<byte> block = new List<byte>();
            foreach (ISysText entry in _texts)
            {
                TKDSysText record = Utils.create_struct<TKDSysText>();
                record.Ident = (byte)_ident;
                record.Nummer = entry.Nummer;
                byte[] text = Encoding.Default.GetBytes(entry.Text);
                Buffer.BlockCopy(text, 0, record.Text, 0, Math.Min(SYSTXTLEN, text.Length));
                record.CheckSum = KdfHelper.CalcChecksum(record);
                block.AddRange(Utils.struct_to_buffer(ref record));
            }
            return block.ToArray();
        }

        /// <summary>
        /// The panel-side serial record: the general block's baud rate, 8 data bits, no parity,
        /// one stop bit.
        /// </summary>
        public virtual TKDSio GetBMZSio()
        {
            TKDSio sio = Utils.create_struct<TKDSio>();
            sio.Protokoll = SIOPROT_BMZ;
            sio.Baud = Utils.buffer_to_struct<TKDAllgemein>(GetTkdAllgemein()).SIObaud;
            sio.DatenBits = 8;
            return sio;
        }

        public virtual bool ProtocolNeedsTextWaitTime
        {
            get { return false; }
        }

        public virtual bool ProtocolNeedsPlannumber
        {
            get { return false; }
        }

        public virtual bool ProtocolNeedsTimezone
        {
            get { return false; }
        }

        public virtual ushort DefaultTextWaitTime
        {
            get { return 0; }
        }

        /// <summary>
        /// Code, object and element text, as KdfReader gives files without a text rule.
        /// </summary>
        public virtual string DefaultTextRule
        {
            get { return "[C] [O] [E]"; }
        }

        /// <summary>
        /// A new list on each call, holding the generic CSV importer.
        /// </summary>
        public virtual List<ITextImport> GetAvaliableTextImporter()
        {
            return new List<ITextImport> { new CsvTextImporter() };
        }

        public virtual List<DeviceType> GetSupportedDeviceTypes()
        {
            return Enum.GetValues(typeof(DeviceType)).Cast<DeviceType>().ToList();
        }

        public virtual List<EventCodes> GetSupportedEventCodes()
        {
            return Enum.GetValues(typeof(EventCodes)).Cast<EventCodes>().ToList();
        }

        public virtual List<CharacterConversion> GetDeviceSpecificCharacterConversions()
        {
            return new List<CharacterConversion>();
        }

        /// <summary>
        /// Default and every placeholder from CodeText to HexCode.
        /// </summary>
        public virtual List<Placeholder> GetSupportedTextPlaceholder()
        {
            return Enum.GetValues(typeof(Placeholder)).Cast<Placeholder>()
                .Where(p => p >= Placeholder.Default && p <= Placeholder.HexCode).ToList();
        }
    }
}
