using System;

namespace IntelHexCodec
{
    /// <summary>
    /// One Intel HEX record: address, record type and data. Its buffer is
    /// [data length][address high][address low][type][data].
    /// </summary>
    public class IhexRecord : ICommand
    {
        private ushort m_address;
        private CommandCode m_code;
        private byte[] m_data;

        public IhexRecord() : this(0, CommandCode.DATA, null)
        {
        }

        public IhexRecord(ushort _address, CommandCode _code, byte[] _data)
        {
            m_address = _address;
            m_code = _code;
            m_data = _data ?? new byte[0];
        }

        public ushort Address
        {
            get { return m_address; }
        }

        public CommandCode Code
        {
            get { return m_code; }
        }

        public byte[] Data
        {
            get { return m_data; }
        }

        /// <summary>The number of data bytes.</summary>
        public int Length
        {
            get { return m_data.Length; }
        }

        public byte[] ToBuffer()
        {
            byte[] buffer = new byte[4 + m_data.Length];
            buffer[0] = (byte)m_data.Length;
            buffer[1] = Sylelia.Utils.hi_byte(m_address);
            buffer[2] = Sylelia.Utils.lo_byte(m_address);
            buffer[3] = (byte)m_code;
            Buffer.BlockCopy(m_data, 0, buffer, 4, m_data.Length);
            return buffer;
        }

        /// <summary>
        /// Reads a decoded buffer, in which the codec has put the address low byte first. Takes
        /// as many data bytes as the length byte says and the buffer holds.
        /// </summary>
        public ICommand FromBuffer(byte[] _data)
        {
            byte[] data = new byte[Math.Min(_data[0], _data.Length - 4)];
            Buffer.BlockCopy(_data, 4, data, 0, data.Length);
            return new IhexRecord(Sylelia.Utils.make_word(_data[2], _data[1]), (CommandCode)_data[3], data);
        }
    }
}
