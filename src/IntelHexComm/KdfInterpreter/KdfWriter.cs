using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Sylelia;
using AlneZo.DataClasses;
using AlneZo.KdfInterpreter;
using static IntelHexComm.Structures.Kdf;
using AlneZo.Protocol;

namespace IntelHexComm.KdfInterpreter
{
    /// <summary>
    /// Builds the binary configuration image: a TKDHeader, then the fixed protocol blocks, then the
    /// generated tables. Each header datafield gives a table's ident, start address, record length
    /// and record count.
    /// </summary>
    public class KdfWriter : IKdfWriter
    {
        /**
         * Members
         */
        List<Pager> m_pagerList;
        List<PagerGroup> m_pagerGroupList;
        List<Rule> m_rulesList;
        List<RuleExclusion> m_exclusionList;
        List<SysText> m_codeTextList;
        List<ElementText> m_elementTextList;
        CynetoConfig m_cynetoConfig;
        BMZ_CYNETO_PortConfig m_bmzPortConfig;
        BMZ_CYNETO_PortConfig m_cynetoPortConfig;
        IProtocolSpecificDataProvider m_protocolDataProvider;

        /// <summary>
        /// Holds a list of TKD records of type rule.
        /// </summary>
        List<TKDCynetoRegel> m_kdfRules = new List<TKDCynetoRegel>();

        /// <summary>
        /// Holds a list of TKD records of type exclusion.
        /// </summary>
        List<TKDCynetoAusnahme> m_kdfExclusions = new List<TKDCynetoAusnahme>();

        /// <summary>
        /// Holds a list of TKD records of type pager group.
        /// </summary>
        List<TKDCynetoPagerGrp> m_kdfPagerGroups = new List<TKDCynetoPagerGrp>();

        /// <summary>
        /// Holds a list of TKD records of type pager.
        /// </summary>
        List<TKDCynetoPager> m_kdfPagers = new List<TKDCynetoPager>();

        /// <summary>
        /// Holds a list of TKD records of type rule to pager relation.
        /// </summary>
        List<TKDPagerRelation> m_kdfRuleToPager = new List<TKDPagerRelation>();

        /// <summary>
        /// Holds a list of TKD records of type exclusion to pager relation.
        /// </summary>
        List<TKDPagerRelation> m_kdfExclusionToPager = new List<TKDPagerRelation>();

        /// <summary>
        /// Holds a list of TKD records of type pager group to pager relation.
        /// </summary>
        List<TKDPagerGrpZuPager> m_kdfPagerGroupToPager = new List<TKDPagerGrpZuPager>();

        /// <summary>
        /// Holds a list of TKD records of type cyneto config.
        /// </summary>
        List<TKDCynetoKonfig> m_kdfCynetoKonfig = new List<TKDCynetoKonfig>();

        /// <summary>
        /// Holds a list of TKD records of type text trigger.
        /// </summary>
        List<TKDTextTrigger> m_kdfTextTrigger = new List<TKDTextTrigger>();

        /// <summary>
        /// Holds a list of TKD records of type rule to text trigger.
        /// </summary>
        List<TKDTriggerRelation> m_kdfRuleToTrigger = new List<TKDTriggerRelation>();

        /// <summary>
        /// Holds a list of TKD records of type exclusion to text trigger.
        /// </summary>
        List<TKDTriggerRelation> m_kdfExclusionToTrigger = new List<TKDTriggerRelation>();

        /// <summary>
        /// Holds a list of TKD records of type unicode conversion.
        /// </summary>
        List<TKDUnicodeKonvert> m_kdfUnicodeKonvert = new List<TKDUnicodeKonvert>();

        /// <summary>
        /// Holds a list of TKD records of type code.
        /// </summary>
        List<TKDCode> m_kdfCodeTable = new List<TKDCode>();

        /// <summary>
        /// Holds a list of TKD records of type event text.
        /// </summary>
        List<TKDText> m_kdfTextTable = new List<TKDText>();

        /// <summary>
        /// Holds a list of TKD records of type sio structure.
        /// </summary>
        List<TKDSio> m_kdfSios = new List<TKDSio>();

        /// <summary>
        /// Stores which ident and number are assigned to each KDF table.
        /// </summary>
        Dictionary<ICollection, byte> m_kdfTableIdentMap =
            new Dictionary<ICollection, byte>(new Utils.ReferenceEqualityComparer<ICollection>());

        /**
         * Constructor and initializer
         */
        public KdfWriter(List<Rule> _ruleList, List<RuleExclusion> _exclusionList, List<PagerGroup> _pagerGroupList,
                         List<Pager> _pagerList, List<SysText> _codeTextList, List<ElementText> _elementTextList,
                         CynetoConfig _cynetoConfig, BMZ_CYNETO_PortConfig _bmzPortConfig, BMZ_CYNETO_PortConfig _cynetoPortConfig,
                         IProtocolSpecificDataProvider _protocolDataProvider)
        {
            m_rulesList = _ruleList;
            m_exclusionList = _exclusionList;
            m_pagerGroupList = _pagerGroupList;
            m_pagerList = _pagerList;
            m_codeTextList = _codeTextList;
            m_elementTextList = _elementTextList;
            m_cynetoConfig = _cynetoConfig;
            m_bmzPortConfig = _bmzPortConfig;
            m_cynetoPortConfig = _cynetoPortConfig;
            m_protocolDataProvider = _protocolDataProvider;

            // Tables are keyed by list reference, not by content, so two empty lists still get
            // separate idents. fillHeaderAndCopyDataField looks each list up here and skips any
            // list that has no entry.
            m_kdfTableIdentMap.Add(m_kdfSios, identToByte('R'));
            m_kdfTableIdentMap.Add(m_kdfRules, identToByte('H'));
            m_kdfTableIdentMap.Add(m_kdfExclusions, identToByte('J'));
            m_kdfTableIdentMap.Add(m_kdfPagerGroups, identToByte('M'));
            m_kdfTableIdentMap.Add(m_kdfPagers, identToByte('L'));
            m_kdfTableIdentMap.Add(m_kdfRuleToPager, identToByte('N'));
            m_kdfTableIdentMap.Add(m_kdfExclusionToPager, identToByte('B'));
            m_kdfTableIdentMap.Add(m_kdfPagerGroupToPager, identToByte('E'));
            m_kdfTableIdentMap.Add(m_kdfCynetoKonfig, identToByte('K'));
            m_kdfTableIdentMap.Add(m_kdfTextTrigger, identToByte('F'));
            m_kdfTableIdentMap.Add(m_kdfRuleToTrigger, identToByte('Q'));
            m_kdfTableIdentMap.Add(m_kdfExclusionToTrigger, identToByte('W'));
            m_kdfTableIdentMap.Add(m_kdfUnicodeKonvert, identToByte('Y'));
            m_kdfTableIdentMap.Add(m_kdfTextTable, identToByte('T'));
        }

        /**
         * PUBLIC
         */
        public bool WriteKdf(out byte[] _kdf)
        {
            // Each call appends to the record lists and never clears them, so an instance builds
            // one image. A second call would write every table twice.
            _kdf = null;

            //Create all the kdf records from the intelhelper and put them in our lists
            createKdfRecords();

            //Crate the Kdf buffer with the correct size
            _kdf = createKdfBuffer();

            //Copy all the kdf records from the lists into the byte array
            copyKdfRecords(_kdf);

            //We are done with the CYNETO specific Kdf
            return true;
        }

        /**
         * PRIVATE
         */
        byte[][] getLanguageSpecificFixKdfBlock()
        {
            return new List<byte[]>
            {
                m_protocolDataProvider.GetTkdAllgemein(),
                m_protocolDataProvider.GetTkdCode(),
                m_protocolDataProvider.GetTkdCharSet(),
                m_protocolDataProvider.GetTkdSysText(),
                m_protocolDataProvider.GetTkdCodeText()
            }.ToArray();
        }

        /// <summary>
        /// Generates a TKD byte array with all kdf records contained in our lists.
        /// </summary>
        /// <param name="_kdf">The complete Kdf byte array in which the kdf records are copied to.</param>
        void copyKdfRecords(byte[] _kdf)
        {
            UInt32 lastKdfAddress = 0;
            int dataFieldIndex = 0;

            //Build the Kdf header an start address for the data tables
            TKDHeader kdfHeader = BuildKdfHeader(_kdf, ref lastKdfAddress, ref dataFieldIndex);

            //Now add all the normal kdf records to the array byte
            fillHeaderAndCopyDataField(_kdf, ref lastKdfAddress, ref kdfHeader.df[dataFieldIndex++], m_kdfSios);
            fillHeaderAndCopyDataField(_kdf, ref lastKdfAddress, ref kdfHeader.df[dataFieldIndex++], m_kdfRules);
            fillHeaderAndCopyDataField(_kdf, ref lastKdfAddress, ref kdfHeader.df[dataFieldIndex++], m_kdfExclusions);
            fillHeaderAndCopyDataField(_kdf, ref lastKdfAddress, ref kdfHeader.df[dataFieldIndex++], m_kdfPagerGroups);
            fillHeaderAndCopyDataField(_kdf, ref lastKdfAddress, ref kdfHeader.df[dataFieldIndex++], m_kdfPagers);
            fillHeaderAndCopyDataField(_kdf, ref lastKdfAddress, ref kdfHeader.df[dataFieldIndex++], m_kdfRuleToPager);
            fillHeaderAndCopyDataField(_kdf, ref lastKdfAddress, ref kdfHeader.df[dataFieldIndex++], m_kdfExclusionToPager);
            fillHeaderAndCopyDataField(_kdf, ref lastKdfAddress, ref kdfHeader.df[dataFieldIndex++], m_kdfPagerGroupToPager);
            fillHeaderAndCopyDataField(_kdf, ref lastKdfAddress, ref kdfHeader.df[dataFieldIndex++], m_kdfCynetoKonfig);
            fillHeaderAndCopyDataField(_kdf, ref lastKdfAddress, ref kdfHeader.df[dataFieldIndex++], m_kdfTextTrigger);
            fillHeaderAndCopyDataField(_kdf, ref lastKdfAddress, ref kdfHeader.df[dataFieldIndex++], m_kdfRuleToTrigger);
            fillHeaderAndCopyDataField(_kdf, ref lastKdfAddress, ref kdfHeader.df[dataFieldIndex++], m_kdfExclusionToTrigger);
            fillHeaderAndCopyDataField(_kdf, ref lastKdfAddress, ref kdfHeader.df[dataFieldIndex++], m_kdfUnicodeKonvert);
            fillHeaderAndCopyDataField(_kdf, ref lastKdfAddress, ref kdfHeader.df[dataFieldIndex++], m_kdfTextTable);

            //Copy the modified header into the buffer
            kdfHeader.CheckSum = 0;
            // The checksum is zeroed before it is computed so the old value does not feed into the
            // new sum. The header goes into the buffer last because its datafields are only
            // complete once every table has been copied.
            kdfHeader.CheckSum = KdfHelper.CalcChecksum(kdfHeader);
            byte[] headerBuffer = Utils.struct_to_buffer<TKDHeader>(ref kdfHeader);
            Buffer.BlockCopy(headerBuffer, 0, _kdf, 0, headerBuffer.Length);
        }

        /// <summary>
        /// Performes common operations for all kdf block types and then add the block
        /// to the kdf array.
        /// </summary>
        /// <param name="_kdf">The complete Kdf byte array in which the kdf records are copied to.</param>
        /// <param name="lastKdfAddress">Position in _kdf where the next block will begin.</param>
        /// <param name="_field">The datafield that corresponds to the block to copy.</param>
        /// <param name="_block">The block that contains all kdf records of a certain type.</param>
        /// <param name="_num">The number of Kdf records a block consists of.</param>
        void FillHeaderAndAddKdfBlock(byte[] _kdf, ref UInt32 lastKdfAddress, ref datafield _field,
                                           byte[] _block, int _num)
        {
            // An empty block leaves the datafield unchanged. If the block is not empty, _num must
            // be non-zero, because Len is the block length divided by _num. For example, 120 bytes
            // with _num 4 gives Len 30.
            if (_block.Length > 0)
            {
                // The table ident is taken from the first byte of the block, so every block must
                // start with its record ident.
                _field.Ident = identToByte((char)_block[0]);
                _field.Adr = lastKdfAddress;
                _field.FieldNum = (ushort)_num;
                _field.Len = (ushort)(_block.Length / _num);
                Buffer.BlockCopy(_block, 0, _kdf, (int)lastKdfAddress, _block.Length);
                lastKdfAddress += (uint)_block.Length;
            }
        }


        /// <summary>
        /// Crates the Kdf header and copies all Kdf records into the buffer.
        /// </summary>
        /// <param name="_kdf">The complete Kdf byte array in which the kdf records are copied to.</param>
        TKDHeader BuildKdfHeader(byte[] _kdf, ref UInt32 lastKdfAddress, ref int dataFieldIndex)
        {
            TKDHeader kdfHeader = Utils.create_struct<TKDHeader>();
            // FieldNum DATAFIELDNUM (22) is the total of the datafields written: 5 fixed blocks,
            // 3 dummy tables and the 14 generated tables.
            kdfHeader.fixInfo.VersionX = 1;
            kdfHeader.fixInfo.VersionY = 1;
            kdfHeader.fixInfo.Ident[0] = (byte)'F';
            kdfHeader.fixInfo.Ident[1] = (byte)'A';
            kdfHeader.fixInfo.Ident[2] = (byte)'T';
            kdfHeader.fixInfo.Ident[3] = (byte)'N';
            kdfHeader.fixInfo.Ident[4] = (byte)'T';
            kdfHeader.fixInfo.Ident[5] = (byte)'K';
            kdfHeader.fixInfo.Ident[6] = (byte)'D';
            kdfHeader.fixInfo.Ident[7] = (byte)'F';
            kdfHeader.fixInfo.Ident[8] = 0;
            kdfHeader.fixInfo.Len = (ushort)Utils.size_of<TKDHeader>.Size;
            kdfHeader.fixInfo.FieldNum = DATAFIELDNUM;

            // Data starts directly after the header. The header bytes themselves are copied in at
            // offset 0 at the end of copyKdfRecords.
            lastKdfAddress = (uint)Utils.size_of<TKDHeader>.Size;

            //Copy all fix block structures from CYNETO and append them to the Kdf array
            byte[][] fixBlockList = getLanguageSpecificFixKdfBlock();
            foreach (byte[] block in fixBlockList)
            {
                // The block is copied first so that preCopyBlockModify changes the copy, not the
                // array the provider returned.
                byte[] tmp = new byte[block.Length];
                Buffer.BlockCopy(block, 0, tmp, 0, block.Length);

                // Ident comes from the first byte of the block. FieldNum is reset here because
                // preCopyBlockModify sets it only for the idents it knows.
                kdfHeader.df[dataFieldIndex].Adr = lastKdfAddress;
                kdfHeader.df[dataFieldIndex].Ident = identToByte((char)tmp[0]);
                kdfHeader.df[dataFieldIndex].FieldNum = 0;

                preCopyBlockModify(ref kdfHeader.df[dataFieldIndex], ref tmp);

                Buffer.BlockCopy(tmp, 0, _kdf, (int)lastKdfAddress, tmp.Length);
                // The address advances by the length of the block from the provider.
                // createKdfBuffer sizes the buffer with these same lengths.
                lastKdfAddress += (uint)block.Length;
                dataFieldIndex++;
            }

            //Write the dummy records for the V (LCD-Ausgabe), I (Direkt-TX Schnittstelle) and P (Direktsummer) tables
            char[] dummyIdents = { 'V',
                                   'I',
                                   'P' };

            // These tables take a header slot but no data bytes. They point at the current address
            // with zero records, and Len 0xFFFF marks them as dummies.
            foreach (char ident in dummyIdents)
            {
                kdfHeader.df[dataFieldIndex].Adr = lastKdfAddress;
                kdfHeader.df[dataFieldIndex].Ident = identToByte(ident);
                kdfHeader.df[dataFieldIndex].FieldNum = 0;
                kdfHeader.df[dataFieldIndex].Len = 0xFFFF;
                dataFieldIndex++;
            }

            return kdfHeader;
        }

        /// <summary>
        /// Some fix field blocks like sio or code also need some modification
        /// before they are compatible to other protocols.
        /// </summary>
        /// <param name="_field">The field that describes the block. Will be altered by the function.</param>
        /// <param name="_block">The data of the block. Will be altered by the function.</param>
        void preCopyBlockModify(ref datafield _field, ref byte[] _block)
        {
            // Idents not listed here keep the Adr and Ident set by the caller, with FieldNum 0 and
            // Len unset.
            switch((char)_field.Ident)
            {
                case 'S':
                    TKDAllgemein gen = Utils.buffer_to_struct<TKDAllgemein>(_block);

                    // The baud rate stored in this block is capped at 57600. The R records from
                    // SioToKdf keep the full configured rate.
                    gen.SIObaud = (ushort)Math.Min(57600, m_bmzPortConfig.Baudrate);

                    // This block encodes parity as a character: 'n', 'o', 'e', '0' or '1'. The SIO
                    // records use the numbers 0 to 4 instead. Unknown values fall back to 'n'.
                    switch(m_bmzPortConfig.Parity)
                    {
                        case ParityBits.none:
                            gen.SIOparity = (byte)'n';
                            break;

                        case ParityBits.odd:
                            gen.SIOparity = (byte)'o';
                            break;

                        case ParityBits.even:
                            gen.SIOparity = (byte)'e';
                            break;

                        case ParityBits.zero:
                            gen.SIOparity = (byte)'0';
                            break;

                        case ParityBits.one:
                            gen.SIOparity = (byte)'1';
                            break;

                        default:
                            gen.SIOparity = (byte)'n';
                            break;
                    }

                    gen.IMTAddress = m_bmzPortConfig.PortAdress;

                    //Enable plannumber in the display if supported by the driver and set by the CYNETO configuration
                    if (m_cynetoConfig.ShowPlannumber && m_protocolDataProvider.ProtocolNeedsPlannumber)
                        gen.lkgdisp |= 0x20;
                    else
                        gen.lkgdisp &= 0xDF;

                    //Enable "Zeros" in display
                    if (m_cynetoConfig.LeadingZeros)
                        gen.DisplayProtokollOption |= DPO_VORNULLEN_ANZEIGEN;
                    else
                        gen.DisplayProtokollOption &= 0xFFF7;

                    //The "Sonderversion" value determines which feature set will be unlocked
                    //by the system
                    gen.Sys[10] = (byte)m_cynetoConfig.Sonderversion;

                    //Checksum calculation
                    gen.CheckSum = 0;
                    // Any change to gen must come before this line, or the stored checksum no
                    // longer matches the record.
                    gen.CheckSum = KdfHelper.CalcChecksum(gen);
                    
                    _block = Utils.struct_to_buffer(gen);
                    // The rebuilt S block is exactly one TKDAllgemein, so FieldNum works out to 1.
                    _field.Len = (ushort)Utils.size_of<TKDAllgemein>.Size;
                    _field.FieldNum = (ushort)(_block.Length / _field.Len);
                    break;

                case 'C':
                    _field.Len = (ushort)Utils.size_of<TKDCode>.Size;
                    _field.FieldNum = (ushort)(_block.Length / _field.Len);
                    break;

                case 'Z':
                    // Records in the Z block are taken as 13 bytes long, so FieldNum is the block
                    // length divided by 13.
                    _field.Len = 13;
                    _field.FieldNum = (ushort)(_block.Length / _field.Len);
                    break;

                case 'X':
                    _field.Len = (ushort)Utils.size_of<TKDSysText>.Size;
                    _field.FieldNum = (ushort)(_block.Length / _field.Len);
                    
                    //Extract both languages from the block and copy the selected one back into the block
                    Dictionary<ushort, string> eventNameMap = new Dictionary<ushort, string>();
                    foreach (SysText st in m_codeTextList)
                    {
                        // The key is cut to a byte, so codes that differ by a multiple of 256
                        // share one slot. For example, 0x0101 and 0x0001 both land at 1, and the
                        // later entry in m_codeTextList wins.
                        eventNameMap[(byte)st.EventCode] = st.Text;
                    }
                    int offset = 0;
                    // The new block keeps the original length and record order. Only the Text
                    // contents change, so Adr and FieldNum stay valid.
                    byte[] newBlock = new byte[_block.Length];
                    foreach (TKDSysText text in KdfHelper.GetRecords<TKDSysText>(
                                                                _block,
                                                                _field.FieldNum,
                                                                _field.Len,
                                                                0))
                    {
                        //Construct new block entry for the modified struct member
                        byte[] recordBuffer = new byte[_field.Len];
                        // The record starts from a zeroed buffer, so bytes past the copied text
                        // stay 0.
                        TKDSysText recordStruct = Utils.buffer_to_struct<TKDSysText>(recordBuffer);
                        recordStruct.Ident = text.Ident;
                        recordStruct.Nummer = text.Nummer;

                        string configuredText;
                        if (eventNameMap.TryGetValue(text.Nummer, out configuredText))
                        {
                            //Overwrite the predefined string with our own version
                            byte[] stringBytes = Encoding.Default.GetBytes(configuredText);
                            // Configured texts longer than the record's Text field are cut to its
                            // length. They are encoded with the system default ANSI code page, not
                            // through cynetoTextEncoding.
                            Buffer.BlockCopy(stringBytes, 0, recordStruct.Text, 0, Math.Min(recordStruct.Text.Length, stringBytes.Length));
                        }
                        else
                        {
                            //Overwrite the predefined string with the one from the block
                            Buffer.BlockCopy(text.Text, 0, recordStruct.Text, 0, text.Text.Length);
                        }

                        recordStruct.CheckSum = 0;
                        // The checksum is computed again because the text changed.
                        recordStruct.CheckSum = KdfHelper.CalcChecksum(recordStruct);

                        //Place the new record at the end of the block
                        Buffer.BlockCopy(Utils.struct_to_buffer(ref recordStruct), 0, newBlock, offset, _field.Len);
                        offset += _field.Len;
                    }

                    _block = newBlock;
                    break;

                case 'D':
                    _field.Len = (ushort)Utils.size_of<TKDSysText>.Size;
                    _field.FieldNum = (ushort)(_block.Length / _field.Len);
                    break;

                case 'Y':
                    //Do nothing
                    break;
            }
        }

        int findHeaderDataField(ref TKDHeader _kdfHeader, char _ident)
        {
            // Only the first FieldNum datafields are searched. Returns -1 if no datafield has the
            // ident.
            for (int i = 0; i < _kdfHeader.fixInfo.FieldNum; i++)
            {
                if (_kdfHeader.df[i].Ident == identToByte(_ident))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Copy all kdf records from the given collection into the dstBuf, writes the field header
        /// with last address, data length etc and adjusts the _lastAddress pointer to the new lastAddress.
        /// </summary>
        /// <typeparam name="T">The structure type of th collection to copy.</typeparam>
        /// <param name="_dstBuf">Pointer to the beginning of the destination buffer.</param>
        /// <param name="_lastAddress">Pointer to the position in _dstBuf directly after the final fix block was written.</param>
        /// <param name="_field">Pointer to the field instance which shall be used for this collection.</param>
        /// <param name="_kdfTable">The collection that shall be copied into _dstBuf.</param>
        void fillHeaderAndCopyDataField<T>(byte[] _dstBuf, ref UInt32 _lastAddress, ref datafield _field, ICollection<T> _kdfTable) where T : struct
        {
            byte identByte;
            // A table that was never registered in the constructor is skipped, leaving its
            // datafield and the address unchanged.
            if (!m_kdfTableIdentMap.TryGetValue((ICollection)_kdfTable, out identByte))
                return;

            _field.Ident = identByte;
            // FieldNum is cast to ushort, so a table with more than 65535 records wraps around.
            _field.FieldNum = (ushort)_kdfTable.Count;
            _field.Len = (ushort)Utils.size_of<T>.Size;
            _field.Adr = _lastAddress;

            byte[] buffer;
            foreach (T kdfRecord in _kdfTable)
            {
                buffer = Utils.struct_to_buffer<T>(kdfRecord);
                // Records are written back to back, with no padding between them, starting at
                // _lastAddress.
                Buffer.BlockCopy(buffer, 0, _dstBuf, (int)_lastAddress, buffer.Length);
                _lastAddress += (uint)buffer.Length;
            }
        }

        /// <summary>
        /// Creates a Kdf byte array and calculates the size needed for the kdf array. Includes the fix
        /// bytes needed for all protocols.
        /// </summary>
        byte[] createKdfBuffer()
        {
            //Calculate Kdf size
            int kdfSize = 0;
            // The fixed blocks are requested again here, so the provider must return the same
            // lengths each time. BuildKdfHeader advances by these same lengths.
            byte[][] fixBlockList = getLanguageSpecificFixKdfBlock();
            kdfSize += Utils.size_of<TKDHeader>.Size;
            foreach (byte[] block in fixBlockList)
            {
                kdfSize += block.Length;
            }

            // Dummy tables add no bytes. Each generated table adds its record count times its
            // struct size.
            kdfSize += calcKdfSize(m_kdfSios);
            kdfSize += calcKdfSize(m_kdfRules);
            kdfSize += calcKdfSize(m_kdfExclusions);
            kdfSize += calcKdfSize(m_kdfPagerGroups);
            kdfSize += calcKdfSize(m_kdfPagers);
            kdfSize += calcKdfSize(m_kdfRuleToPager);
            kdfSize += calcKdfSize(m_kdfExclusionToPager);
            kdfSize += calcKdfSize(m_kdfPagerGroupToPager);
            kdfSize += calcKdfSize(m_kdfCynetoKonfig);
            kdfSize += calcKdfSize(m_kdfTextTrigger);
            kdfSize += calcKdfSize(m_kdfRuleToTrigger);
            kdfSize += calcKdfSize(m_kdfExclusionToTrigger);
            kdfSize += calcKdfSize(m_kdfUnicodeKonvert);
            kdfSize += calcKdfSize(m_kdfTextTable);

            return new byte[kdfSize];
        }

        /// <summary>
        /// Create the kdf data structures which have to be for written into the byte array
        /// </summary>
        void createKdfRecords()
        {
            // Create SIO records
            m_kdfSios.Add(SioToKdf(SIOPROT_CYNETO, m_cynetoPortConfig, 1));
            // Record 1 is the CYNETO port with its protocol. Record 2 is the panel port with the
            // BMZ protocol.
            m_kdfSios.Add(SioToKdf(SIOPROT_BMZ, m_bmzPortConfig, 2));

            // Create Rule records
            Dictionary<Rule, int> rRuleMap = new Dictionary<Rule, int>(
                                          new Utils.ReferenceEqualityComparer<Rule>());
            // Rules are numbered from 1 in list order. rRuleMap keeps that number for later
            // lookups, and it matches the Nummer inside each rule record.
            int currentKdfNum = 1;
            foreach(Rule rule in m_rulesList)
            {
                m_kdfRules.Add(ruleToKdf(rule, currentKdfNum));
                rRuleMap.Add(rule, currentKdfNum++);
            }

            // Create RuleException records and map them to their parent rules
            SortedDictionary<ushort, List<RuleExclusion>> exKdfMap = new SortedDictionary<ushort, List<RuleExclusion>>();
            foreach (RuleExclusion excl in m_exclusionList)
            {
                // Exclusions are grouped by parent rule number. Exclusions whose parent rule is
                // not in m_rulesList are left out of the table entirely.
                int ruleIndex = findElementInKdf(excl.ReferenceRule, rRuleMap);

                // Invalid indicies are always the result of an error
                if (ruleIndex < 0)
                    continue;

                List<RuleExclusion> singleMap;
                if (!exKdfMap.TryGetValue((ushort)ruleIndex, out singleMap))
                {
                    singleMap = new List<RuleExclusion>();
                    exKdfMap.Add((ushort)ruleIndex, singleMap);
                }

                singleMap.Add(excl);
            }

            Dictionary<RuleExclusion, int> rExclusionMap = new Dictionary<RuleExclusion, int>(
                                                                         new Utils.ReferenceEqualityComparer<RuleExclusion>());
            ConvertToKdfCallback<RuleExclusion, TKDCynetoAusnahme> exConvertFunc =
                delegate(RuleExclusion _ex, ushort _key)
                {
                    return exclusionToKdf(_ex, _key);
                };
            // The SortedDictionary makes exclusions come out ordered by parent rule number, and
            // they are numbered from 1 in that order. For example, exclusions on rules 3, 1, 3 get
            // numbers 2, 1, 3. rExclusionMap stores these numbers for the relation tables.
            fillFromMap<TKDCynetoAusnahme, RuleExclusion>(m_kdfExclusions, exKdfMap, rExclusionMap, exConvertFunc);

            // Create PagerGroup table
            Dictionary<PagerGroup, int> rPagerGroupMap = new Dictionary<PagerGroup, int>(
                                                                         new Utils.ReferenceEqualityComparer<PagerGroup>());
            // Pager groups and pagers are each numbered from 1 in list order. The relation records
            // refer to these numbers.
            currentKdfNum = 1;
            foreach (PagerGroup pg in m_pagerGroupList)
            {
                m_kdfPagerGroups.Add(pagerGroupToKdf(pg, currentKdfNum));
                rPagerGroupMap.Add(pg, currentKdfNum++);
            }

            // Create Pager table
            Dictionary<Pager, int> rPagerMap = new Dictionary<Pager, int>(
                                                          new Utils.ReferenceEqualityComparer<Pager>());
            currentKdfNum = 1;
            foreach (Pager pager in m_pagerList)
            {
                m_kdfPagers.Add(pagerToKdf(pager, currentKdfNum));
                rPagerMap.Add(pager, currentKdfNum++);
            }

            // Create rule to pager/pager group mapping
            SortedDictionary<ushort, List<TKDPagerRelation>> rRulePageMap = new SortedDictionary<ushort, List<TKDPagerRelation>>();
            foreach (Rule rule in m_rulesList)
            {
                // Every rule in m_rulesList is in rRuleMap, so this index is never negative.
                int ruleIndex = findElementInKdf(rule, rRuleMap);

                //Add all normal pager entries
                foreach (Pager pager in rule.TargetPagerList)
                {
                    int pagerIndex = findElementInKdf(pager, rPagerMap);

                    // Invalid indicies are always the result of an error
                    if (pagerIndex < 0)
                        continue;

                    List<TKDPagerRelation> singleMap;
                    if (!rRulePageMap.TryGetValue((ushort)ruleIndex, out singleMap))
                    {
                        singleMap = new List<TKDPagerRelation>();
                        rRulePageMap.Add((ushort)ruleIndex, singleMap);
                    }

                    // Pagers and groups of one rule share one list. Pagers come first, then
                    // groups, and the last argument tells them apart.
                    singleMap.Add(ruleRelationToKdf(ruleIndex, pagerIndex, false));
                }

                //Now add the pager groups
                foreach (PagerGroup pagerGroup in rule.TargetPagerGroupList)
                {
                    int groupIndex = findElementInKdf(pagerGroup, rPagerGroupMap);

                    // Invalid indicies are always the result of an error
                    if (groupIndex < 0)
                        continue;

                    List<TKDPagerRelation> singleMap;
                    if (!rRulePageMap.TryGetValue((ushort)ruleIndex, out singleMap))
                    {
                        singleMap = new List<TKDPagerRelation>();
                        rRulePageMap.Add((ushort)ruleIndex, singleMap);
                    }

                    singleMap.Add(ruleRelationToKdf(ruleIndex, groupIndex, true));
                }
            }

            ConvertToKdfCallback<TKDPagerRelation, TKDPagerRelation> prConvertFunc =
                delegate(TKDPagerRelation _rel, ushort _key)
                {
                    return _rel;
                };
            // The relations are numbered from 1 in rule-number order. fillFromMap sets each Nummer
            // and checksum, which were left as 0 until now. No reverse map is needed, so null is
            // passed.
            fillFromMap<TKDPagerRelation, TKDPagerRelation>(m_kdfRuleToPager, rRulePageMap, null, prConvertFunc);

            //Create exclusion to pager/pager group mapping
            SortedDictionary<ushort, List<TKDPagerRelation>> rExclusionPageMap = new SortedDictionary<ushort, List<TKDPagerRelation>>();
            foreach (RuleExclusion exclusion in m_exclusionList)
            {
                // Exclusions left out of the table are not in rExclusionMap; they get no relations.
                int exclusionIndex = findElementInKdf(exclusion, rExclusionMap);
                if (exclusionIndex < 0)
                    continue;

                // Rule may not be mapped to any pager or group
                foreach (Pager pager in exclusion.TargetPagerList)
                {
                    int pagerIndex = findElementInKdf(pager, rPagerMap);

                    // Invalid indicies are always the result of an error
                    if (pagerIndex < 0)
                        continue;

                    List<TKDPagerRelation> singleMap;
                    if (!rExclusionPageMap.TryGetValue((ushort)exclusionIndex, out singleMap))
                    {
                        singleMap = new List<TKDPagerRelation>();
                        rExclusionPageMap.Add((ushort)exclusionIndex, singleMap);
                    }

                    singleMap.Add(exclusionRelationToKdf(exclusionIndex, pagerIndex, false));
                }
                foreach (PagerGroup pagerGroup in exclusion.TargetPagerGroupList)
                {
                    int groupIndex = findElementInKdf(pagerGroup, rPagerGroupMap);

                    // Invalid indicies are always the result of an error
                    if (groupIndex < 0)
                        continue;

                    List<TKDPagerRelation> singleMap;
                    if (!rExclusionPageMap.TryGetValue((ushort)exclusionIndex, out singleMap))
                    {
                        singleMap = new List<TKDPagerRelation>();
                        rExclusionPageMap.Add((ushort)exclusionIndex, singleMap);
                    }

                    singleMap.Add(exclusionRelationToKdf(exclusionIndex, groupIndex, true));
                }
            }

            // The same pass-through converter as for rules is used, because the records are
            // already built. Only numbering and checksum are added here.
            fillFromMap<TKDPagerRelation, TKDPagerRelation>(m_kdfExclusionToPager, rExclusionPageMap, null, prConvertFunc);

            //Create pager group to pager mapping
            SortedDictionary<ushort, List<TKDPagerGrpZuPager>> rPageGroupPageMap = new SortedDictionary<ushort, List<TKDPagerGrpZuPager>>();
            foreach (PagerGroup pagerGroup in m_pagerGroupList)
            {
                // Every group in m_pagerGroupList is in rPagerGroupMap, so this index is never
                // negative.
                int groupIndex = findElementInKdf(pagerGroup, rPagerGroupMap);

                //Then all children pagers
                foreach (Pager pager in pagerGroup.Pagers)
                {
                    int pagerIndex = findElementInKdf(pager, rPagerMap);

                    //Invalid indicies are always the result of an error
                    if (pagerIndex < 0)
                        continue;

                    List<TKDPagerGrpZuPager> singleMap;
                    if (!rPageGroupPageMap.TryGetValue((ushort)groupIndex, out singleMap))
                    {
                        singleMap = new List<TKDPagerGrpZuPager>();
                        rPageGroupPageMap.Add((ushort)groupIndex, singleMap);
                    }

                    singleMap.Add(pagerGroupRelationToKdf(groupIndex, pagerIndex));
                }
            }

            ConvertToKdfCallback<TKDPagerGrpZuPager, TKDPagerGrpZuPager> pgConvertFunc =
                delegate(TKDPagerGrpZuPager _rel, ushort _key)
                {
                    return _rel;
                };
            fillFromMap<TKDPagerGrpZuPager, TKDPagerGrpZuPager>(
                        m_kdfPagerGroupToPager,
                        rPageGroupPageMap,
                        null,
                        pgConvertFunc);

            // Create CYNETO Config
            CynetoConfigToKdf();

            //Begin with two because of the standard event text at place 1
            int textTriggerCount = 2;
            // One counter runs across rules and exclusions, so trigger numbers are unique in the
            // shared F table. For example, a rule with two triggers gets 2 and 3, and a following
            // exclusion with one trigger gets 4. Relation numbers restart at 1 for each relation
            // table.
            processTextTriggers(m_rulesList, m_kdfRuleToTrigger, rRuleMap, ref textTriggerCount);
            processTextTriggers(m_exclusionList, m_kdfExclusionToTrigger, rExclusionMap, ref textTriggerCount);

            //Generate Unicode conversion table
            if (m_cynetoConfig.CharacterConversions != null)
            {
                // Conversion records are numbered from 1 in configuration order. No Y records are
                // written when CharacterConversions is null.
                currentKdfNum = 1;
                foreach (CharacterConversion conv in m_cynetoConfig.CharacterConversions)
                {
                    m_kdfUnicodeKonvert.Add(unicodeConversionToKdf(conv, currentKdfNum));
                    currentKdfNum++;
                }
            }

            // Create event text table
            currentKdfNum = 1;
            foreach (ElementText et in m_elementTextList)
            {
                // Event texts are numbered from 1 in list order.
                m_kdfTextTable.Add(ElementTextToKdf(et, currentKdfNum++));
            }
        }

        TKDSio SioToKdf(int _protocol, BMZ_CYNETO_PortConfig _portConfig, int _num)
        {
            TKDSio kdfSio = Utils.create_struct<TKDSio>();
            kdfSio.Ident    = identToByte('R');
            kdfSio.Nummer   = (ushort)_num;
            kdfSio.Protokoll= (byte)_protocol;
            kdfSio.Baud     = (UInt32)_portConfig.Baudrate;
            kdfSio.DatenBits= _portConfig.DataBits;
            switch(_portConfig.Parity)
            {
                case ParityBits.none:  kdfSio.Paritaet = SIOPARITY_NONE; break;
                case ParityBits.odd:   kdfSio.Paritaet = SIOPARITY_ODD; break;
                case ParityBits.even:  kdfSio.Paritaet = SIOPARITY_EVEN; break;
                case ParityBits.zero:  kdfSio.Paritaet = SIOPARITY_0; break;
                case ParityBits.one:   kdfSio.Paritaet = SIOPARITY_1; break;
                default:               kdfSio.Paritaet = SIOPARITY_NONE; break;
            }

            switch(_portConfig.StopBit)
            {
                case StopBits.one: kdfSio.StopBits = STOPBITS_1; break;
                // A one-and-a-half stop bit setting is written as STOPBITS_1, like one stop bit.
                case StopBits.two: kdfSio.StopBits = STOPBITS_2; break;
                case StopBits.onePointFive:
                default: kdfSio.StopBits = STOPBITS_1; break;
            }
            
            // This are trigger flags
            kdfSio.Option1  = 0;
            kdfSio.Option2  = 0;
            // This is the falg for RTS/CTS devices
            kdfSio.Handshake = 0;
            // The checksum is zeroed first so any value from create_struct does not feed into it.
            kdfSio.CheckSum = 0;
            kdfSio.CheckSum = KdfHelper.CalcChecksum(kdfSio);
            return kdfSio;
        }

        /// <summary>
        /// Converts a event text to a Kdf event text record.
        /// </summary>
        TKDText ElementTextToKdf(ElementText _elementText, int _num)
        {
            TKDText tKdfText = Utils.create_struct<TKDText>();
            tKdfText.Ident = identToByte('T');
            tKdfText.Nummer = (ushort)_num;

            tKdfText.Code = KdfHelper.EventCodeToKdf(_elementText.EventCode);
            tKdfText.typ = KdfHelper.DeviceTypeToKdf(_elementText.DeviceType);
            tKdfText.zentrale = _elementText.Panel;
            tKdfText.gruppe = _elementText.Zone;
            tKdfText.melder = _elementText.Detectror;

            //Standard text to display
            tKdfText.TxtIndex1 = 1;
            tKdfText.TxtIndex2 = 1;

            //Copy string directly...
            copyTextToKdf(_elementText.Text, tKdfText.Text, null, tKdfText.Text.Length);
            
            //...calculate checksum...
            tKdfText.CheckSum = KdfHelper.CalcChecksum(tKdfText);

            //...and done
            return tKdfText;
        }

        void strcpy(byte[] dst, string src)
        {
            for (int i = 0; i < dst.Length; i++)
                dst[i] = 0;

            // dst is zero-filled first and at most dst.Length - 1 characters are written, so the
            // result always ends with a 0. For example, with dst of 10 bytes and a 20-character
            // src, 9 bytes are written and byte 9 stays 0.
            ASCIIEncoding enc = new ASCIIEncoding();
            enc.GetBytes(
                src,
                0,
                Math.Min(src.Length, dst.Length - 1),
                dst,
                0);
        }
        
        /**
         * Converts the plain CYNETO config into a Kdf one
         */
        void CynetoConfigToKdf()
        {
            TKDCynetoKonfig kdfConfig = Utils.create_struct<TKDCynetoKonfig>();
            kdfConfig.Ident = identToByte('K');
            // Exactly one configuration record is written, and it is number 1.
            kdfConfig.Nummer = 1;

            kdfConfig.Flags = m_cynetoConfig.Flags;
            kdfConfig.CynetoAdr = m_cynetoConfig.CynetoAdress;
            // The device's own address comes from the CYNETO port configuration, not from
            // CynetoConfig.
            kdfConfig.EigenAdr = m_cynetoPortConfig.PortAdress;
            kdfConfig.MsgPause = m_cynetoConfig.MessagePause;
            kdfConfig.TextWartezeit = m_cynetoConfig.TextWaitTime;

            copyTextToKdf(
                m_cynetoConfig.DefaultTextRule,
                kdfConfig.DefaultTextRule,
                kdfConfig.OriginalTextRule,
                REGELTXTLEN);

            kdfConfig.ComTimeout = m_cynetoConfig.CynetoComTimeout;

            // Timezone and DST are written only when the protocol uses them. Otherwise both are 0.
            if (m_protocolDataProvider.ProtocolNeedsTimezone)
            {
                kdfConfig.AutoDST = (byte)(m_cynetoConfig.AutoDST ? 1 : 0);
                kdfConfig.Timezone = m_cynetoConfig.Timezone;
            }
            else
            {
                kdfConfig.AutoDST = 0;
                kdfConfig.Timezone = 0;
            }

            kdfConfig.RefreshEventTime = m_cynetoConfig.RefreshEventTime;

            //Calc new checksum nad we are done here...
            kdfConfig.CheckSum = KdfHelper.CalcChecksum(kdfConfig);
            m_kdfCynetoKonfig.Add(kdfConfig);
        }

        void processTextTriggers<T>(List<T> _rulesList, List<TKDTriggerRelation> _relationList, Dictionary<T, int> _numMap,
                                    ref int _triggerNum)
            where T : Rule
        {
            int ruleRelationNum = 1;
            foreach (T rule in _rulesList)
            {
                // An exclusion left out of its table gets no triggers.
                if (!_numMap.ContainsKey(rule))
                    continue;
                // An empty search string adds no trigger and no relation, and does not use up a
                // number. TextTrigger1SearchString and TextTrigger2SearchString must not be null.
                if (rule.TextTrigger1SearchString.Length > 0)
                {
                    m_kdfTextTrigger.Add(
                        textTriggerToKdf(
                        rule.TextTrigger1SearchString,
                        rule.TextTrigger1Option,
                        0,
                        40, _triggerNum));
                    // The relation records the rule's table number from _numMap together with the
                    // trigger number just assigned.
                    _relationList.Add(triggerRelationToKdf(rule, _numMap, _triggerNum, ruleRelationNum));
                    _triggerNum++;
                    ruleRelationNum++;
                }

                if (rule.TextTrigger2SearchString.Length > 0)
                {
                    m_kdfTextTrigger.Add(
                        textTriggerToKdf(
                        rule.TextTrigger2SearchString,
                        rule.TextTrigger2Option,
                        0, 40, _triggerNum));
                    _relationList.Add(triggerRelationToKdf(rule, _numMap, _triggerNum, ruleRelationNum));
                    _triggerNum++;
                    ruleRelationNum++;
                }
            }
        }

        void fillFromMap<KdfElem, T>(List<KdfElem> _listToFill, SortedDictionary<ushort, List<T>> _map,
            IDictionary<T, int> _numMap, ConvertToKdfCallback<T, KdfElem> _convertFunc)
            where KdfElem : struct, IKdfRecord
        {
            // Numbering runs from 1 across all keys in ascending key order. Inside one key, list
            // order is kept.
            int currKdfNum = 1;

            foreach (KeyValuePair<ushort, List<T>> kv in _map)
            {
                foreach (T element in kv.Value)
                {
                    if (_numMap != null)
                        _numMap.Add(element, currKdfNum);

                    KdfElem tmpTKD = _convertFunc(element, kv.Key);
                    // Nummer and checksum are set here for every record, so the converters may
                    // leave both at 0. The checksum has to be computed after Nummer is set.
                    tmpTKD.SetNummer((ushort)currKdfNum);
                    tmpTKD.SetChecksum(
                        KdfHelper.CalcChecksum(tmpTKD)
                    );

                    _listToFill.Add(tmpTKD);
                    currKdfNum++;
                }
            }
        }

        /**
         * Convert TKDCynetoRegel structure to KDF compatible format.
         */        
        TKDCynetoRegel ruleToKdf(Rule _rule, int _num)
        {
            TKDCynetoRegel tKdfRule   = Utils.create_struct<TKDCynetoRegel>();
            tKdfRule.Ident          = identToByte('H');
            tKdfRule.Nummer         = (ushort)_num;
            tKdfRule.Info.Code      = eventCodeToKdf(_rule.EventEnumCode);
            // The range start and end share one device type. Panel is always 0.
            tKdfRule.Info.ObjVon.melder = (ushort)_rule.DetectorRangeStart;
            tKdfRule.Info.ObjVon.gruppe = (UInt32)_rule.DetectorGroupRangeStart;
            tKdfRule.Info.ObjVon.zentrale = 0; // Zentrale is for ORGA bank only, no need to support this here
            tKdfRule.Info.ObjVon.typ    = (ushort)_rule.DeviceType;
            tKdfRule.Info.ObjBis.melder = (ushort)_rule.DetectorRangeEnd;
            tKdfRule.Info.ObjBis.gruppe = (UInt32)_rule.DetectorGroupRangeEnd;
            tKdfRule.Info.ObjBis.zentrale = 0; // Zentrale is for ORGA bank only, no need to support this here
            tKdfRule.Info.ObjBis.typ    = (ushort)_rule.DeviceType;
            tKdfRule.Info.EventArt      = (byte)_rule.RuleType;
            tKdfRule.Info.EigenText     = (byte)(_rule.UseCustomMessage ? 1 : 0);
            tKdfRule.Info.TxCount       = _rule.AlarmTXCount;
            tKdfRule.Info.BleepMode     = _rule.PagerBleepMode;
            tKdfRule.Info.Priority      = _rule.Priority;
            tKdfRule.Info.CallType      = _rule.CallType;

            // Former "Trigger1Txt" and "Trigger2Txt" are now
            // somewhere else (see TextTrigger table)
            // "Reserve" is for later extension... maybe
            copyTextToKdf(_rule.Name, null, tKdfRule.Info.Name, REGELNAMELEN);
            copyTextToKdf(_rule.CustomMessage, tKdfRule.Info.Text, tKdfRule.Info.OriginalText, REGELTXTLEN);
            tKdfRule.Reserve = 0;
            tKdfRule.CheckSum   = KdfHelper.CalcChecksum(tKdfRule);

            return tKdfRule;
        }

        void copyTextToKdf(
            string _srcText,
            byte[] _dstByteArray,
            ushort[] _dstUnicodeArray,
            int _arraySize)
        {
            // The same character count, capped at _arraySize, goes into both the byte form and the
            // UTF-16 form. _srcText must not be null, and each target array must hold at least
            // that many elements.
            if (_dstByteArray != null)
                Array.Copy(cynetoTextEncoding(_srcText), _dstByteArray, Math.Min(_srcText.Length, _arraySize));
            if (_dstUnicodeArray != null)
                Utils.array_convert_copy<char, ushort>(_srcText.ToCharArray(), _dstUnicodeArray, Math.Min(_srcText.Length, _arraySize));
        }

        byte eventCodeToKdf(EventCodes _eventCode)
        {
            return KdfHelper.EventCodeToKdf(_eventCode);
        }

        TKDCynetoAusnahme exclusionToKdf(RuleExclusion _exclusion, int _ruleIndex)
        {
            TKDCynetoAusnahme tExclusion = Utils.create_struct<TKDCynetoAusnahme>();
            tExclusion.Ident = identToByte('J');
            // Nummer and CheckSum stay 0 here. fillFromMap sets both once the record's place in
            // the sorted order is known.
            tExclusion.Nummer = 0;
            tExclusion.RegelIndex                   = (ushort)_ruleIndex;
            tExclusion.Info.Code                    = eventCodeToKdf(_exclusion.EventEnumCode);
            tExclusion.Info.ObjVon.melder           = (ushort)_exclusion.DetectorRangeStart;
            tExclusion.Info.ObjVon.gruppe           = (UInt32)_exclusion.DetectorGroupRangeStart;
            tExclusion.Info.ObjVon.zentrale         = 0; // Zentrale is for ORGA bank only, no need to support this here
            tExclusion.Info.ObjVon.typ              = (ushort)_exclusion.DeviceType;
            tExclusion.Info.ObjBis.melder           = (ushort)_exclusion.DetectorRangeEnd;
            tExclusion.Info.ObjBis.gruppe           = (UInt32)_exclusion.DetectorGroupRangeEnd;
            tExclusion.Info.ObjBis.zentrale         = 0; // Zentrale is for ORGA bank only, no need to support this here
            tExclusion.Info.ObjBis.typ              = (ushort)_exclusion.DeviceType;
            tExclusion.Info.EventArt                = (byte)_exclusion.RuleType;
            tExclusion.Info.EigenText               = (byte)(_exclusion.UseCustomMessage ? 1 : 0);
            tExclusion.Info.TxCount                 = _exclusion.AlarmTXCount;
            tExclusion.Info.BleepMode               = _exclusion.PagerBleepMode;
            tExclusion.Info.Priority                = _exclusion.Priority;
            tExclusion.Info.CallType                = _exclusion.CallType;
            
            copyTextToKdf(_exclusion.Name, null, tExclusion.Info.Name, REGELNAMELEN);
            copyTextToKdf(_exclusion.CustomMessage, tExclusion.Info.Text, tExclusion.Info.OriginalText, REGELTXTLEN);
            tExclusion.Reserve                      = 0;
            tExclusion.CheckSum                     = 0;
            return tExclusion;
        }

        TKDCynetoPagerGrp pagerGroupToKdf(PagerGroup _pagerGroup, int _num)
        {
            TKDCynetoPagerGrp tPagerGroup = Utils.create_struct<TKDCynetoPagerGrp>();
            tPagerGroup.Ident = identToByte('M');
            tPagerGroup.Nummer = (ushort)_num;
            
            // The name is cut to 32 UTF-16 code units.
            Utils.array_convert_copy<char, ushort>(
                _pagerGroup.GroupName.ToCharArray(),
                tPagerGroup.Name,
                Math.Min(_pagerGroup.GroupName.Length, PAGERNAMELEN));
            tPagerGroup.CheckSum = KdfHelper.CalcChecksum(tPagerGroup);
            return tPagerGroup;
        }

        TKDCynetoPager pagerToKdf(Pager _pager, int _num)
        {
            TKDCynetoPager tPager = Utils.create_struct<TKDCynetoPager>();
            tPager.Ident = identToByte('L');
            tPager.Nummer = (ushort)_num;
            Utils.array_convert_copy<char, ushort>(
                _pager.PagerName.ToCharArray(),
                tPager.Name,
                Math.Min(_pager.PagerName.Length, PAGERNAMELEN));

            // The phone number is encoded as ASCII, where characters outside ASCII become '?'. At
            // most 32 bytes are copied.
            Array.Copy(
                Encoding.ASCII.GetBytes(_pager.PagerPhoneNumber),
                tPager.TelNo,
                Math.Min(_pager.PagerPhoneNumber.Length, PAGERTELNOLEN));
            tPager.MaxPrio = _pager.MaxPriority;
            tPager.CheckSum = KdfHelper.CalcChecksum(tPager);
            return tPager;
        }

        TKDPagerRelation ruleRelationToKdf(int _ruleIndex, int _pagerIndex, bool _isGrp)
        {
            TKDPagerRelation tRelation = Utils.create_struct<TKDPagerRelation>();
            tRelation.Ident     = identToByte('N');
            // Nummer and CheckSum stay 0 here. fillFromMap fills them in.
            tRelation.Nummer    = 0;
            tRelation.Index     = (ushort)_ruleIndex;
            tRelation.Pager     = (ushort)_pagerIndex;
            tRelation.PagerIstGrp = (byte)(_isGrp ? 1 : 0);
            tRelation.CheckSum  = 0;
            return tRelation;
        }

        TKDPagerRelation exclusionRelationToKdf(int _exclusionIndex, int _pagerIndex, bool _isGrp)
        {
            TKDPagerRelation tRelation = Utils.create_struct<TKDPagerRelation>();
            tRelation.Ident = identToByte('B');
            tRelation.Nummer = 0;
            tRelation.Index = (ushort)_exclusionIndex;
            tRelation.Pager = (ushort)_pagerIndex;
            tRelation.PagerIstGrp = (byte)(_isGrp ? 1 : 0);
            tRelation.CheckSum = 0;
            return tRelation;
        }

        TKDPagerGrpZuPager pagerGroupRelationToKdf(int _groupIndex, int _pagerIndex)
        {
            TKDPagerGrpZuPager tRelation = Utils.create_struct<TKDPagerGrpZuPager>();
            tRelation.Ident = identToByte('E');
            tRelation.Nummer = 0;
            tRelation.PagerGruppe = (ushort)_groupIndex;
            tRelation.Pager = (ushort)_pagerIndex;
            tRelation.CheckSum = 0;
            return tRelation;
        }

        TKDTextTrigger textTriggerToKdf(string _triggerText, byte _option, int _start, int _length, int _num)
        {
            TKDTextTrigger tTrigger = Utils.create_struct<TKDTextTrigger>();
            tTrigger.Ident      = identToByte('F');
            tTrigger.Nummer     = (ushort)_num;
            tTrigger.Option     = _option;
            // Start and Length are cast to byte, so they must be in the range 0 to 255. Callers
            // pass 0 and 40.
            tTrigger.Start      = (byte)_start;
            tTrigger.Length     = (byte)_length;

            copyTextToKdf(
                _triggerText,
                tTrigger.Text,
                tTrigger.OriginalText,
                REGELTXTLEN);

            tTrigger.CheckSum   = KdfHelper.CalcChecksum(tTrigger);
            return tTrigger;
        }

        TKDTriggerRelation triggerRelationToKdf<T>(T _rule, Dictionary<T, int> _numMap, int _triggerNum, int _num)
            where T : Rule
        {
            TKDTriggerRelation trigger = Utils.create_struct<TKDTriggerRelation>();
            // The ident depends on the exact type argument: Q for Rule and W for RuleExclusion.
            // Any other type leaves Ident at its default value.
            if (typeof(T) == typeof(Rule))
                trigger.Ident = identToByte('Q');
            else if (typeof(T) == typeof(RuleExclusion))
                trigger.Ident = identToByte('W');

            trigger.Nummer = (ushort)_num;

            int kdfNum;
            if (!_numMap.TryGetValue(_rule, out kdfNum))
                kdfNum = -1;

            // A rule missing from _numMap gives -1, which is stored as 0xFFFF after the cast to
            // ushort.
            trigger.RegelIndex = (ushort)kdfNum;
            trigger.TriggerIndex = (ushort)_triggerNum;
            trigger.CheckSum = KdfHelper.CalcChecksum(trigger);

            return trigger;
        }

        TKDUnicodeKonvert unicodeConversionToKdf(CharacterConversion _conv, int _num)
        {
            TKDUnicodeKonvert conv = Utils.create_struct<TKDUnicodeKonvert>();
            conv.Ident = identToByte('Y');
            conv.Nummer = (ushort)_num;
            conv.Unicode = _conv.OriginalCharacter;
            conv.AsciiCode = _conv.ConvertedCharacterByteValue;
            conv.CheckSum = KdfHelper.CalcChecksum(conv);

            return conv;
        }

        byte identToByte(char _ident)
        {
            // Convert.ToByte throws OverflowException for characters above 255. All idents used
            // here are ASCII letters.
            return Convert.ToByte(_ident);
        }

        int findElementInKdf<T>(T _element, IDictionary<T, int> _numMap)
        {
            int index;

            if (_numMap.TryGetValue(_element, out index))
                return index;
            else
                return -1;
        }

        int calcKdfSize<T>(ICollection<T> _kdfTable) where T : struct
        {
            // The byte count of a table is its record count times the marshalled struct size. For
            // example, 3 records of 50 bytes take 150 bytes.
            return _kdfTable.Count * Utils.size_of<T>.Size;
        }

        byte[] cynetoTextEncoding(string _input)
        {
          // The output is one byte per input character, so the byte count always equals the string
          // length.
          byte[] output = new byte[_input.Length];
          int outputIndex = 0;
          bool conversionFound = false;

          foreach (char testChar in _input)
          {
            conversionFound = false;
            //Test wether or not character has to be converted
            foreach (CharacterConversion conv in m_cynetoConfig.CharacterConversions)
            {
              // The conversion table is checked before the pass-through. The first matching entry
              // wins, and it applies even to characters below 256.
              if (testChar == conv.OriginalCharacter)
              {
                output[outputIndex++] = conv.ConvertedCharacterByteValue;
                conversionFound = true;
                break;
              }
            }
            //Character was not found in conversion table
            if (!conversionFound)
            {
              // Characters below 256 with no conversion are stored as their code value. Higher
              // characters become '?'.
              if (testChar < 256)
              {
                output[outputIndex++] = Convert.ToByte(testChar);
              }
              else
              {
                //Invalid character: Insert question mark instead
                output[outputIndex++] = Convert.ToByte('?');
              }
            }
          }
          return output;
        }

        /// <summary>
        /// Converts one source element into its record. _key is the map key the element was grouped
        /// under, such as the parent rule number.
        /// </summary>
        private delegate K ConvertToKdfCallback<T, K>(T _element, ushort _key);
    }
}
