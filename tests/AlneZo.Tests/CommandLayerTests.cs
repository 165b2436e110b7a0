/*
 * Runs IhexCommandLayer against a device played on a background thread, the two joined by a pair
 * of Pipe streams. The device side decodes the program's frames with m_deviceRx and records each
 * command and each ACK it receives. It answers through a callback, either with raw bytes or with
 * records that m_deviceTx encodes onto its end of the pipe. m_stop ends the device loop once the
 * layer's call has returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IntelHexCodec;
using IntelHexComm;
using Xunit;

namespace AlneZo.Tests
{
    public class CommandLayerTests
    {
        /// <summary>One end of an in-memory link: what it writes, the other end reads.</summary>
        private class Pipe : Stream
        {
            /// <summary>
            /// Must be set on both ends before either writes; startDevice links them to each other.
            /// </summary>
            public Pipe Other;
            private readonly BlockingCollection<byte> m_in = new BlockingCollection<byte>();

            public override int Read(byte[] _buffer, int _offset, int _count)
            {
                int n = 0;
                byte b;
                // Waits up to 20 ms for the first byte and not at all for the rest, so a read
                // returns what is queued at once, or 0 after 20 ms, much as FtdiUsbStream.Read
                // does; 5 queued bytes with a _count of 256 return 5.
                while (n < _count && m_in.TryTake(out b, n == 0 ? 20 : 0))
                    _buffer[_offset + n++] = b;
                return n;
            }

            public override void Write(byte[] _buffer, int _offset, int _count)
            {
                for (int i = 0; i < _count; i++)
                    Other.m_in.Add(_buffer[_offset + i]);
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { return 0; } }
            public override long Position { get; set; }
            public override void Flush() { }
            public override long Seek(long _offset, SeekOrigin _origin) { return 0; }
            public override void SetLength(long _value) { }
        }

        private readonly Pipe m_program = new Pipe();
        private readonly Pipe m_device = new Pipe();
        private readonly IhexCodec m_deviceRx = new IhexCodec(new Encoder(), new Decoder());
        private readonly IhexCodec m_deviceTx = new IhexCodec(new Encoder(), new Decoder());
        private readonly List<IhexRecord> m_commands = new List<IhexRecord>();
        private int m_acks;
        private volatile bool m_stop;

        /// <summary>
        /// Plays the device on a thread: decodes what the program sends with the program's codec
        /// and answers each command through _answer.
        /// </summary>
        private void startDevice(Action<IhexRecord> _answer)
        {
            m_program.Other = m_device;
            m_device.Other = m_program;
            m_deviceTx.FrameEncoded += (job, data) => m_device.Write(data, 0, data.Length);
            m_deviceRx.FrameAck += job => m_acks++;
            // m_deviceRx has no FrameEncoded handler, so the ACK it raises for each command never
            // reaches the program; only what _answer writes does, which is why a silent callback
            // means no answer at all.
            m_deviceRx.FrameDecoded += (job, data) =>
            {
                IhexRecord command = new IhexRecord().FromBuffer(data) as IhexRecord;
                m_commands.Add(command);
                _answer(command);
            };
            byte[] buffer = new byte[256];
            Thread thread = new Thread(() =>
            {
                // Each round hands Decode the count of its read, 0 when nothing came within 20 ms.
                while (!m_stop)
                    m_deviceRx.Decode(buffer, m_device.Read(buffer, 0, buffer.Length));
            });
            thread.IsBackground = true;
            thread.Start();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NakOrNoAnswerFailsAfterMaxRetry(bool _nak)
        {
            // The NAK code goes as a hex pair, the form the program's decoder reads.
            startDevice(command => { if (_nak) m_device.Write(new byte[] { 0x15, (byte)'0', (byte)'3', 0x0D }, 0, 4); });
            IhexCommandLayer layer = new IhexCommandLayer(new IhexCodec(new Encoder(), new Decoder()), m_program);
            layer.Timeout = 300;
            layer.MaxRetry = 2;

            Stopwatch watch = Stopwatch.StartNew();
            // MaxRetry 2 lets tries 0, 1 and 2 run, so the command goes out three times; with no
            // answer each try waits the full 300 ms, 900 ms in all, while each NAK ends its wait
            // at once.
            Assert.False(layer.SendCommandReceiveAck(new IhexCommandFactory().CreateSOCCommand()));
            m_stop = true;

            Assert.Equal(3, m_commands.Count);
            Assert.All(m_commands, command => Assert.Equal(CommandCode.SOC, command.Code));
            if (_nak)
                Assert.True(watch.ElapsedMilliseconds < 300, "a NAK ends the wait");
            else
                Assert.True(watch.ElapsedMilliseconds >= 900, "each try waits Timeout");
        }

        [Fact]
        public void ReceivedRecordsGoToTheirAddressesUntilEof()
        {
            startDevice(command =>
            {
                // The records come out of address order, then EOF, then one more after it. The
                // layer places each at its address in the 0x30-byte buffer, so received is the
                // highest end, 0x10 + 2 = 0x12. The record after EOF is dropped because the answer
                // is already set, which leaves buffer[0x20] at 0.
                m_deviceTx.Encode(0, new IhexRecord(0x10, CommandCode.DATA, new byte[] { 5, 6 }).ToBuffer());
                m_deviceTx.Encode(0, new IhexRecord(0x00, CommandCode.DATA, new byte[] { 1, 2, 3 }).ToBuffer());
                m_deviceTx.Encode(0, new IhexRecord(0, CommandCode.EOF, null).ToBuffer());
                m_deviceTx.Encode(0, new IhexRecord(0x20, CommandCode.DATA, new byte[] { 9 }).ToBuffer());
            });
            IhexCommandLayer layer = new IhexCommandLayer(new IhexCodec(new Encoder(), new Decoder()), m_program);
            List<int> addresses = new List<int>();
            layer.DataReceiveStatus += (sender, e) => addresses.Add(e.Address);
            byte[] buffer = new byte[0x30];

            int received;
            Assert.True(layer.SendCommandReceiveData(new IhexCommandFactory().CreateReadCommand(0x80028, 0x12), buffer, out received));
            // Gives the device thread time to take the program's ACKs of the last frames before
            // m_stop ends it and they are counted.
            Thread.Sleep(100);
            m_stop = true;

            Assert.Equal(0x12, received);
            Assert.Equal(new byte[] { 1, 2, 3 }, new ArraySegment<byte>(buffer, 0, 3));
            Assert.Equal(new byte[] { 5, 6 }, new ArraySegment<byte>(buffer, 0x10, 2));
            Assert.Equal(0, buffer[0x20]);
            // DataReceiveStatus fires once per data record in arrival order, and neither for EOF
            // nor for the late record.
            Assert.Equal(new[] { 0x10, 0x00 }, addresses);
            Assert.InRange(m_acks, 3, 4);   // each frame up to EOF is acked, the one after it if read with them
            Assert.Equal(CommandCode.RECEIVE, Assert.Single(m_commands).Code);
        }
    }
}
