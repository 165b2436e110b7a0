using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlneZo.DataClasses;
using IntelHexComm.Structures;
using static IntelHexComm.Structures.Kdf;
using Sylelia;

namespace AlneZo.KdfInterpreter
{
    /// <summary>
    /// Shared work of the .kdf reader, writer and the protocol providers: code tables,
    /// checksums, record access and the code and type conversions.
    /// </summary>
    public static class KdfHelper
    {
        /// <summary>
        /// One row of a protocol's code table: the panel's code and the gateway code it stands for.
        /// </summary>
        public class CodeTableEntry
        {
            public ushort ExternCode { get; set; }
            public byte InternCode { get; set; }
        }

        /// <summary>
        /// Builds the code block 'C': one TKDCode per entry, in the given order, numbered from 1.
        /// </summary>
        public static byte[] BuildCodeTable(CodeTableEntry[] _entries)
        {
            int len = Utils.size_of<TKDCode>.Size;
            byte[] block = new byte[_entries.Length * len];
            for (int i = 0; i < _entries.Length; i++)
            {
                TKDCode code = Utils.create_struct<TKDCode>();
                code.Ident = (byte)CODEIDENT;
                code.Nummer = (ushort)(i + 1);
                code.ExtCode = _entries[i].ExternCode;
                code.Code = _entries[i].InternCode;
                code.Attr = 3; // as the comment on TKDCode.Attr gives it
                code.CheckSum = CalcChecksum(code);
                Buffer.BlockCopy(Utils.struct_to_buffer(ref code), 0, block, i * len, len);
            }
            return block;
        }

        /// <summary>
        /// Builds a code table in which every given event code and extra code stands for itself,
        /// in ascending order and closed by the 0xFFFF/0xFF entry. Alle_Ereignisse is no code.
        /// </summary>
        public static byte[] BuildOneToOneCodeTable(List<EventCodes> _eventCodes, byte[] _extraCodes)
        {
            List<CodeTableEntry> entries = _eventCodes.Where(c => c != EventCodes.Alle_Ereignisse).Select(EventCodeToKdf)
                .Concat(_extraCodes).Distinct().OrderBy(c => c)
                .Select(c => new CodeTableEntry { ExternCode = c, InternCode = c }).ToList();
            entries.Add(new CodeTableEntry { ExternCode = 0xFFFF, InternCode = 0xFF });
            return BuildCodeTable(entries.ToArray());
        }

        /// <summary>
        /// See Kdf_1_0.CalcChecksum(byte[], int).
        /// </summary>
        public static byte CalcChecksum(byte[] _buffer, int _length)
        {
            return Kdf_1_0.CalcChecksum(_buffer, _length);
        }

        /// <summary>
        /// See Kdf_1_0.CalcChecksum&lt;T&gt;: the CheckSum field must be cleared first.
        /// </summary>
        public static byte CalcChecksum<T>(T _record) where T : struct
        {
            return Kdf_1_0.CalcChecksum(_record);
        }

        /// <summary>
        /// The records of a data field: FieldNum records of Len bytes from Adr.
        /// </summary>
        public static IEnumerable<T> GetRecords<T>(byte[] _kdf, datafield _field) where T : struct
        {
            return GetRecords<T>(_kdf, _field.FieldNum, _field.Len, (int)_field.Adr);
        }

        /// <summary>
        /// _count records of _recordLen bytes each, from _startAddress in _buffer.
        /// </summary>
        public static IEnumerable<T> GetRecords<T>(byte[] _buffer, int _count, int _recordLen, int _startAddress) where T : struct
        {
            for (int i = 0; i < _count; i++)
            {
                yield return Utils.buffer_to_struct<T>(_buffer, _startAddress + i * _recordLen);
            }
        }

        /// <summary>
        /// Reads the code texts 'X' of the event codes into _codeTexts; records of other gateway
        /// codes are left out. The texts are decoded as KdfWriter encodes them (Encoding.Default).
        /// </summary>
        public static bool ReadCodeText(byte[] _kdf, datafield _field, List<SysText> _codeTexts)
        {
            foreach (TKDSysText record in GetRecords<TKDSysText>(_kdf, _field))
            {
                EventCodes code = KdfCodeToEventCode((byte)record.Nummer);
                if (record.Nummer < 0xFF && Enum.IsDefined(typeof(EventCodes), code))
                {
                    _codeTexts.Add(new SysText(code, Encoding.Default.GetString(record.Text).Split('\0')[0]));
                }
            }
            return true;
        }

        // The values of EventCodes are the gateway's code numbers, and the files tell nothing
        // about device type numbers other than DeviceType's own, so these four are plain casts.

        public static EventCodes KdfCodeToEventCode(byte _code)
        {
            return (EventCodes)_code;
        }

        public static byte EventCodeToKdf(EventCodes _code)
        {
            return (byte)_code;
        }

        public static DeviceType KdfTypeToDeviceType(ushort _type)
        {
            return (DeviceType)_type;
        }

        public static ushort DeviceTypeToKdf(DeviceType _type)
        {
            return (ushort)_type;
        }
    }
}
