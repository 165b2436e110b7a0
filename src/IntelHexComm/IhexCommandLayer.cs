using System;
using System.IO;
using System.Threading;
using IntelHexCodec;
using Sylelia;

namespace IntelHexComm
{
    /// <summary>
    /// Sends commands over a stream with the current codec and waits for the device's answer:
    /// an ACK, a NAK, or data records up to an EOF record. Every frame the codec raises, its own
    /// ACKs and NAKs too, is written to the stream. A NAK or no answer within Timeout sends the
    /// command again, MaxRetry times at most.
    /// </summary>
    public class IhexCommandLayer
    {
        private ICodec m_codec;
        private Stream m_stream;
        private ManualResetEvent m_cancelEvent = new ManualResetEvent(false);
        private bool m_userCancel;
        private int m_timeout = 1000;
        private int m_maxRetry = 2;
        private byte[] m_readBuffer = new byte[1024];
        private byte[] m_rxBuffer;   // where data records go while data is awaited, else null
        private int m_rxCount;
        private Code? m_answer;      // ACK, NAK or EOF (the EOF record) once the answer is in

        public event EventHandler<DataReceiveStatusEventArgs> DataReceiveStatus;

        public IhexCommandLayer(ICodec _codec, Stream _stream)
        {
            m_stream = _stream;
            Codec = _codec;
        }

        /// <summary>The codec for the next command; may be null until a command is sent.</summary>
        public ICodec Codec
        {
            get { return m_codec; }
            set
            {
                if (m_codec != null)
                {
                    m_codec.FrameEncoded -= onFrameEncoded;
                    m_codec.FrameDecoded -= onFrameDecoded;
                    m_codec.FrameAck -= onFrameAck;
                    m_codec.FrameNak -= onFrameNak;
                }
                m_codec = value;
                if (m_codec != null)
                {
                    m_codec.FrameEncoded += onFrameEncoded;
                    m_codec.FrameDecoded += onFrameDecoded;
                    m_codec.FrameAck += onFrameAck;
                    m_codec.FrameNak += onFrameNak;
                }
            }
        }

        /// <summary>The longest wait in ms for the next frame of an answer.</summary>
        public int Timeout
        {
            get { return m_timeout; }
            set { m_timeout = value; }
        }

        /// <summary>How often a command is sent again after a NAK or no answer.</summary>
        public int MaxRetry
        {
            get { return m_maxRetry; }
            set { m_maxRetry = value; }
        }

        /// <summary>True once Abort has been called.</summary>
        public bool UserCancel
        {
            get { return m_userCancel; }
        }

        /// <summary>Set by Abort; every wait of this layer ends on it.</summary>
        public WaitHandle CancelEvent
        {
            get { return m_cancelEvent; }
        }

        public void Abort()
        {
            m_userCancel = true;
            m_cancelEvent.Set();
        }

        public bool SendCommandReceiveAck(ICommand _command)
        {
            return transact(_command);
        }

        /// <summary>
        /// Sends the command and copies each data record of the answer into the buffer at the
        /// record's address (the offset from the start of what was asked for), up to the EOF
        /// record. _bytesReceived is the end of the highest record.
        /// </summary>
        public bool SendCommandReceiveData(ICommand _command, byte[] _buffer, out int _bytesReceived)
        {
            m_rxBuffer = _buffer;
            bool result = transact(_command);
            m_rxBuffer = null;
            _bytesReceived = m_rxCount;
            return result;
        }

        public bool SendCommandWithoutAck(ICommand _command)
        {
            m_codec.Encode(0, _command.ToBuffer());
            return true;
        }

        private bool transact(ICommand _command)
        {
            Code expected = m_rxBuffer == null ? Code.ACK : Code.EOF;
            for (int tries = 0; tries <= m_maxRetry && !m_userCancel; tries++)
            {
                m_answer = null;
                m_rxCount = 0;
                m_codec.Encode(0, _command.ToBuffer());

                // Each frame that comes in starts the timeout anew.
                Clock clock = new Clock(true);
                while (m_answer == null && clock.TotalMilliseconds < m_timeout && !m_cancelEvent.WaitOne(0, false))
                {
                    int count = m_stream.Read(m_readBuffer, 0, m_readBuffer.Length);
                    if (m_codec.Decode(m_readBuffer, count))
                        clock = new Clock(true);
                }
                if (m_answer == expected)
                    return true;
            }
            return false;
        }

        private void onFrameEncoded(int _job, byte[] _data)
        {
            m_stream.Write(_data, 0, _data.Length);
        }

        private void onFrameDecoded(int _job, byte[] _data)
        {
            IhexRecord record = new IhexRecord().FromBuffer(_data) as IhexRecord;
            if (m_rxBuffer == null || m_answer != null)
                return;
            if (record.Code == CommandCode.EOF)
            {
                m_answer = Code.EOF;
            }
            else if (record.Code == CommandCode.DATA)
            {
                int length = Math.Max(0, Math.Min(record.Length, m_rxBuffer.Length - record.Address));
                Buffer.BlockCopy(record.Data, 0, m_rxBuffer, record.Address, length);
                m_rxCount = Math.Max(m_rxCount, record.Address + length);
                if (DataReceiveStatus != null)
                    DataReceiveStatus(this, new DataReceiveStatusEventArgs(record.Address));
            }
        }

        private void onFrameAck(int _job)
        {
            // While data is awaited an ACK is no answer.
            if (m_rxBuffer == null)
                m_answer = Code.ACK;
        }

        private void onFrameNak(int _job, byte _code)
        {
            m_answer = Code.NAK;
        }
    }

    /// <summary>Tells at which address a data record of an answer was received.</summary>
    public class DataReceiveStatusEventArgs : EventArgs
    {
        private int m_address;

        public int Address
        {
            get { return m_address; }
        }

        public DataReceiveStatusEventArgs(int _address)
        {
            m_address = _address;
        }
    }

    /// <summary>A transfer with the device that runs in the background and reports to the window.</summary>
    public interface ITransfer
    {
        void Transfer();
        void CancelTransfer();
        void Close();
        event EventHandler<TransferProgressEventArgs> TransferProgress;
        event EventHandler<TransferFailedEventArgs> TransferFailed;
        event EventHandler<TransferSuccessEventArgs> TransferSuccess;
    }
}
