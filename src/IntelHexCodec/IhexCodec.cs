/*
 * Frames records for a serial link and parses them back. Decode feeds each character through the
 * IDecoder, which yields whole bytes, into a state machine for start code, length, address, type,
 * data, checksum and end code. It stores fields in one of two alternating input buffers and keeps
 * a running byte sum. A finished frame raises FrameDecoded or FrameError and answers with ACK or
 * NAK through FrameEncoded. A bad character mid-frame also sends a NAK and restarts the search.
 * Encode writes start code, hex pairs of data and checksum, and end code, then raises FrameEncoded
 * with a copy.
 */
using System;

namespace IntelHexCodec
{
    /// <summary>
    /// Intel®Hex codec layer.
    /// </summary>
    public class IhexCodec : ICodec
    {
        #region Public Events

        /// <summary>
        /// Notify a new frame decoded.
        /// </summary>
        public event FrameCallback FrameDecoded;

        /// <summary>
        /// Notify a new frame encoded.
        /// </summary>
        public event FrameCallback FrameEncoded;

        /// <summary>
        /// Notify a bad frame decoded.
        /// </summary>
        public event FrameCallback FrameError;

        /// <summary>
        /// Notify an NAK frame.
        /// </summary>
        public event NakCallback FrameNak;

        /// <summary>
        /// Notify a ACK frame.
        /// </summary>
        public event AckCallback FrameAck;

        /// <summary>
        /// Raise frame decoded event.
        /// </summary>
        protected void callFrameDecoded(int _job, byte[] _data)
        {
            if (FrameDecoded != null) FrameDecoded(_job, _data);
        }

        /// <summary>
        /// Raise frame encoded event.
        /// </summary>
        protected void callFrameEncoded(int _job, byte[] _data)
        {
            if (FrameEncoded != null) FrameEncoded(_job, _data);
        }

        /// <summary>
        /// Raise frame error event.
        /// </summary>
        protected void callFrameError(int _job, byte[] _data)
        {
            if (FrameError != null) FrameError(_job, _data);
        }

        /// <summary>
        /// Raise frame nak event.
        /// </summary>
        protected void callFrameNak(int _job, byte _code)
        {
            if (FrameNak != null) FrameNak(_job, _code);
        }

        /// <summary>
        /// Raise frame ack event.
        /// </summary>
        protected void callFrameAck(int _job)
        {
            if (FrameAck != null) FrameAck(_job);
        }
        #endregion
        
        public IhexCodec(IEncoder _encoder, IDecoder _decoder)
        {
            // Input buffers are 147 bytes, but putToInputBuf stops at 142. The 142-byte output
            // holds 2n+4 characters for n data bytes, so Encode fits at most 69 data bytes, and
            // more overruns the array and throws IndexOutOfRangeException.
            m_currentIn = 0;
            m_inputBuffer = new byte[2][];
            m_inputBuffer[0] = new byte[147];
            m_inputBuffer[1] = new byte[147];
            m_outputBuffer = new byte[142];

            m_decoder = _decoder;
            if(m_decoder == null)
            {
                throw new ArgumentNullException("_decoder");
            }
            m_encoder = _encoder;
            if(m_encoder == null)
            {
                throw new ArgumentNullException("_encoder");
            }

            // This call comes last because it also resets m_decoder, which must be assigned by
            // then.
            resetInputBuf();
        }

        /// <summary>
        /// The base address and memory selector are only stored, and nothing in this class reads
        /// them except the getters.
        /// </summary>
        public virtual void SetBaseAddress(ushort _baseadr)
        {
            m_baseAddress = _baseadr;
        }

        public virtual ushort GetBaseAddress()
        {
            return m_baseAddress;
        }

        public virtual void SetMemorySelector(byte _memsel)
        {
            m_memorySelector = _memsel;
        }

        public virtual byte GetMemorySelector()
        {
            return m_memorySelector;
        }

        /// <summary>
        /// The codes go out as raw bytes, not hex pairs, and use job 0.
        /// </summary>
        public virtual void SendACK()
        {
            byte[] ack = new byte[2];
            ack[0] = (byte)Code.ACK;
            ack[1] = (byte)Code.EOF;

            callFrameEncoded(0, ack);
        }

        public virtual void SendNAK(byte _nakcode)
        {
            byte[] nak = new byte[3];

            nak[0] = (byte)Code.NAK;
            // The NAK code is sent raw as well, for example 4 after a checksum error.
            nak[1] = _nakcode;
            nak[2] = (byte)Code.EOF;

            callFrameEncoded(0, nak);
        }

        public virtual void Encode(int _job, byte[] _data)
        {
            int size;
            byte[] buffer = getOutputBuf();
            // encodeImpl fills the shared buffer in place, so copying exactly size bytes gives
            // subscribers their own array that a later Encode cannot change.
            size = encodeImpl(_job, buffer, _data);

            if (size > 0)
            {
                byte[] outbuf;
                
                outbuf = new byte[size];
                Array.Copy(buffer, outbuf, size);
                callFrameEncoded(_job, outbuf);
            }
        }

        public virtual bool Decode(byte[] _input, int _size)
        {
            bool complete = false;

            // Every byte is processed even after a frame completes, so one call may finish several
            // frames and raise events for each. The result is true if any of them completed.
            for (int i = 0; i < _size; i++)
            {
                complete |= decodeImpl(_input[i]);
            }

            return complete;
        }

        protected virtual bool decodeImpl(byte _input)
        {
            bool complete = false;
            // The raw character is kept because checkInFrame must test the second hex digit
            // itself, not the byte assembled from it. A control code arriving mid-frame is not a
            // hex digit, so it is caught there.
            byte raw = _input;

            // put returns false after the first digit of a pair and for characters it rejects, so
            // those cause no state change here.
            if (m_decoder.put(_input))
            {
                _input = m_decoder.get();
            }
            else
            {
                return false; /* keep looping */
            }

            switch (m_state)
            {
                case State.GET_START:
                    switch ((Code)_input)
                    {
                        case Code.ACK:
                            if (putToInputBuf(_input))
                            {
                                m_state = State.ACK_EOF;
                            }
                            break;

                        case Code.NAK:
                            if (putToInputBuf(_input))
                            {
                                m_state = State.GET_NAKCODE;
                                m_stateInLen = 1;
                            }
                            else
                            {
                                resetInputBuf();
                            }
                            break;

                        // The start code is remembered but not stored. The buffer therefore begins
                        // with the length byte, and the sum covers only the fields after the start
                        // code.
                        case Code.SOF:
                        case Code.SOF2:
                            m_inputSOF = _input;
                            m_state = State.GET_LEN;
                            m_stateInLen = 1;
                            break;

                        default:
                            break;
                    }

                    break;

                case State.GET_LEN:
                    if (checkInFrame(raw))
                    {
                        if (!putToInputBuf(_input))
                        {
                            resetInputBuf();
                        }
                        // m_stateInLen counts the bytes still owed to the current field: 1 for
                        // length, 2 for address, 1 for type, and the record length for data.
                        if (--m_stateInLen == 0)
                        {
                            m_state = State.GET_ADR;
                            m_stateInLen = 2;
                        }
                    }
                    break;

                case State.GET_ADR:
                    if (checkInFrame(raw))
                    {
                        if (!putToInputBuf(_input))
                        {
                            resetInputBuf();
                        }
                        if (--m_stateInLen == 0)
                        {
                            byte hi, lo;
                            
                            // The two address bytes are swapped in place, so 0x12 then 0x34 as
                            // received are stored as 0x34, 0x12.
                            lo = getInputBuf()[m_inputLength - 1];
                            hi = getInputBuf()[m_inputLength - 2];
                            getInputBuf()[m_inputLength - 2] = lo;
                            getInputBuf()[m_inputLength - 1] = hi;

                            m_state = State.GET_TYPE;
                            m_stateInLen = 1;
                        }
                    }
                    break;

                case State.GET_TYPE:
                    if (checkInFrame(raw))
                    {
                        if (!putToInputBuf(_input))
                        {
                            resetInputBuf();
                        }
                        if (--m_stateInLen == 0)
                        {
                            // The record parsed from the buffer so far supplies the data length,
                            // and zero skips straight to the checksum.
                            IhexRecord rec = new IhexRecord().FromBuffer(getInputBuf()) as IhexRecord;
                            
                            if (rec.Length > 0)
                            {
                                m_state = State.GET_DATA;
                                m_stateInLen = rec.Length;
                            }
                            else
                            {
                                m_state = State.GET_CS;
                                m_stateInLen = 1;
                            }
                        }
                    }
                    break;

                case State.GET_DATA:
                    if (checkInFrame(raw))
                    {
                        if (!putToInputBuf(_input))
                        {
                            resetInputBuf();
                        }
                        if (--m_stateInLen == 0)
                        {
                            m_state = State.GET_CS;
                            m_stateInLen = 1;
                        }
                    }
                    break;

                case State.GET_CS:
                    // The checksum byte is added to the sum but not stored, and the total must
                    // wrap to 0. Example: length 0x01, address 0x00 0x10, type 0x00 and data 0x55
                    // sum to 0x66, so checksum 0x9A gives 0x100, which wraps to 0 and is accepted.
                    m_inputCS = (byte)(m_inputSum + _input);
                    m_state = State.GET_EOF;
                    m_stateInLen = 1;

                    /* special case for boot-load-record */
                    if (m_inputSOF == (byte)Code.SOF2)
                    {
                        // Forcing m_inputCS to 0 means the checksum is never checked for these
                        // frames. The jump tests this same byte against EOF; otherwise GET_EOF,
                        // already set, waits for the end code.
                        m_inputCS = 0;
                        goto case State.GET_EOF;
                    }
                    break;

                case State.GET_EOF:
                    // Any other unit is ignored while waiting for the end code.
                    if (_input == (byte)Code.EOF)
                    {
                        if (m_inputCS == 0)
                        {
                            // The whole buffer array is passed, not trimmed to the frame length.
                            // The switchInputBuf below keeps it from being refilled until the
                            // frame after next.
                            callFrameDecoded(0, getInputBuf());
                            SendACK();
                            complete = true;
                        }
                        else
                        {
                            callFrameError(0, getInputBuf());
                            SendNAK(4); // 4 - checksum error
                            complete = true;
                        }
                        switchInputBuf();
                    }
                    break;

                case State.GET_NAKCODE:
                    if (putToInputBuf(_input))
                    {
                        m_state = State.NAK_EOF;
                    }
                    break;

                // This completes on whatever unit follows the ACK, and its value is not compared
                // with EOF.
                case State.ACK_EOF:
                    callFrameAck(0);
                    complete = true;
                    resetInputBuf();
                    break;

                case State.NAK_EOF:
                    callFrameNak(0, _input);
                    complete = true;
                    resetInputBuf();
                    break;

                default:
                    resetInputBuf();
                    break;
            }

            return complete;
        }

        /// <summary>
        /// Get the current buffer
        /// </summary>
        protected virtual byte[] getInputBuf()
        {
            // m_currentIn only ever holds 0 or 1, because switchInputBuf flips it with XOR 1.
            return m_inputBuffer[m_currentIn == 1 ? 1 : 0];
        }

        protected virtual void switchInputBuf()
        {
            m_currentIn ^= 1;
            resetInputBuf();
        }

        protected virtual bool putToInputBuf(byte _b)
        {
            byte[] buffer = getInputBuf();
            
            // The byte sum wraps modulo 256, which the checksum test relies on. When the buffer is
            // full, the method stores nothing and returns false.
            if (m_inputLength < 142)
            {
                buffer[m_inputLength] = _b;
                m_inputSum += _b;
                m_inputLength++;

                return true;
            }
            
            return false;
        }

        protected virtual void resetInputBuf()
        {
            // Only the counters and state are cleared, and the buffer contents remain. Resetting
            // the decoder drops any half-received hex digit.
            m_inputLength = 0;
            m_inputSum = 0;
            m_inputCS = 0;
            m_state = State.GET_START;
            m_stateInLen = 0;

            m_decoder.reset();
        }

        protected virtual bool checkInFrame(byte _input)
        {
            // Since put only reports a unit for a control code or a completed pair, a non-hex raw
            // character here means a control code arrived inside a frame.
            bool input_ok = Decoder.ishex(_input);
            if (!input_ok)
            {
                callFrameError(0, getInputBuf());
                SendNAK(2); // 1 - addr error; 2 - length error; 3 - type error
                resetInputBuf();

                return false;
            }

            return true;
        }

        protected virtual byte[] getOutputBuf()
        {
            return m_outputBuffer;
        }

        protected virtual void switchOutputBuf()
        {
        }

        protected virtual byte getChecksum(byte[] _data, int _size)
        {
            byte sum = 0;

            for (int i = 0; i < _size; i++)
            {
                sum += _data[i];
            }

            // This is two's-complement negation: for bytes 0x01 and 0x02 the sum is 3 and the
            // result is 0xFD. A sum of 0 gives 0x100, which the cast turns into 0.
            return (byte)(0X100 - sum); /* NEGATIVE(SUM(B2:B35)) */
        }

        protected virtual byte encodeImpl(int _job, byte[] _buffer, byte[] _data)
        {
            byte cs = 0;
            int index = 0;

            // _job plays no part in encoding. Example: data {0x01, 0x02} produces SOF,
            // '0','1','0','2','F','D', EOF, which is 8 bytes, while empty data still yields SOF,
            // '0','0', EOF.
            cs = getChecksum(_data, _data.Length);

            m_encoder.reset();

            _buffer[index++] = (byte)Code.SOF;
            
            for (int i = 0; i < _data.Length; i++)
            {
                m_encoder.put(_data[i]);
                _buffer[index++] = m_encoder.get();
                _buffer[index++] = m_encoder.get();
            }

            /* last record is checksum */
            m_encoder.put(cs);
            _buffer[index++] = m_encoder.get();
            _buffer[index++] = m_encoder.get();

            _buffer[index++] = (byte)Code.EOF;

            return (byte)index;
        }
        /// <summary>
        /// Values 0 to 7 walk through a data frame, while ACK_EOF and NAK_EOF wait for the unit
        /// that ends an ACK or NAK reply.
        /// </summary>
        private enum State
        {
            GET_START = 0,
            GET_LEN = 1,
            GET_ADR = 2,
            GET_TYPE = 3,
            GET_DATA = 4,
            GET_CS = 5,
            GET_NAKCODE = 6,
            GET_EOF = 7,

            ACK_EOF = 8,
            NAK_EOF = 9,
        }
		/// <summary>
		/// These are the two alternating receive buffers, selected by m_currentIn.
		/// </summary>
		private byte[][] m_inputBuffer;
		private byte m_currentIn;
		private byte[] m_outputBuffer;

		private IDecoder m_decoder;
		private IEncoder m_encoder;

		/// <summary>
		/// m_inputLength is the fill level of the current buffer and m_inputSum the wrapping sum of
		/// its bytes. m_inputCS is that sum plus the received checksum.
		/// </summary>
		private int m_inputLength;
		private byte m_inputSum;
		private byte m_inputCS;
		private byte m_inputSOF;

		private State m_state;
		/// <summary>
		/// Bytes still expected for the current field.
		/// </summary>
		private int m_stateInLen;

		private byte m_memorySelector;
		private ushort m_baseAddress;
    }
}
