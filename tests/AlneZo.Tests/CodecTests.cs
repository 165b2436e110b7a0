/*
 * Checks IhexCodec against itself. A command from IhexCommandFactory is encoded, and its frame is
 * fed back into the same codec's decoder. The handlers collect every frame the codec raises, each
 * decoded record and the error count. xUnit builds a new instance for each test, so the lists and
 * the count start empty.
 */
using System.Collections.Generic;
using IntelHexCodec;
using Xunit;

namespace AlneZo.Tests
{
    public class CodecTests
    {
        private readonly IhexCodec m_codec = new IhexCodec(new Encoder(), new Decoder());
        private readonly List<byte[]> m_sent = new List<byte[]>();
        private readonly List<IhexRecord> m_decoded = new List<IhexRecord>();
        private int m_errors;

        public CodecTests()
        {
            m_codec.FrameEncoded += (job, data) => m_sent.Add(data);
            m_codec.FrameDecoded += (job, data) => m_decoded.Add(new IhexRecord().FromBuffer(data) as IhexRecord);
            m_codec.FrameError += (job, data) => m_errors++;
        }

        /// <summary>
        /// Keeps the first frame of the encoded command and clears the list, so that afterwards
        /// m_sent holds only the frames the decoder raises in answer.
        /// </summary>
        private byte[] encode(ICommand _command)
        {
            m_codec.Encode(0, _command.ToBuffer());
            byte[] frame = m_sent[0];
            m_sent.Clear();
            return frame;
        }

        [Theory]
        [InlineData(0x1234, 3)]
        [InlineData(0xBEEF, 0)]
        public void EncodedCommandDecodesToTheSameRecordAndIsAcked(int _address, int _length)
        {
            byte[] data = new byte[_length];
            for (int i = 0; i < _length; i++)
                data[i] = (byte)(0xA0 + i);
            byte[] frame = encode(new IhexCommandFactory().CreateWriteCommand((ushort)_address, data));

            Assert.True(m_codec.Decode(frame, frame.Length));

            IhexRecord record = Assert.Single(m_decoded);
            Assert.Equal(_address, record.Address);
            Assert.Equal(CommandCode.DATA, record.Code);
            Assert.Equal(data, record.Data);
            // Decoding a good frame makes the codec answer on its own with a single frame of ACK
            // then EOF.
            Assert.Equal(new byte[] { (byte)Code.ACK, (byte)Code.EOF }, Assert.Single(m_sent));
            Assert.Equal(0, m_errors);
        }

        [Theory]
        [InlineData(-3, (byte)'0', 4)]   // checksum "FA" changed to "0A"
        [InlineData(5, (byte)':', 2)]    // a new frame starts inside the address
        [InlineData(9, (byte)'\r', 2)]   // the frame ends inside the data
        public void BadFrameGivesErrorAndNak(int _index, byte _char, byte _nakCode)
        {
            byte[] frame = encode(new IhexCommandFactory().CreateWriteCommand(0x0100, new byte[] { 1, 2 }));
            // A negative index counts back from the end of the frame, so -3 changes the third byte
            // from the end.
            frame[_index < 0 ? frame.Length + _index : _index] = _char;

            m_codec.Decode(frame, frame.Length);

            Assert.Empty(m_decoded);
            Assert.Equal(1, m_errors);
            // Each kind of damage yields one error and one NAK frame whose second byte is the
            // case's code, 4 or 2 here, and no decoded record.
            Assert.Equal(new byte[] { (byte)Code.NAK, _nakCode, (byte)Code.EOF }, Assert.Single(m_sent));
        }
    }
}
