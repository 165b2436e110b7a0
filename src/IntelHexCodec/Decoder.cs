/*
 * Turns a stream of ASCII characters into bytes, one put call per character. Two hex digits in
 * either case combine into one byte, while the protocol's control codes pass through as single
 * bytes. put reports when a byte is ready, and get takes it and rearms the state so the next pair
 * can start. Any other character discards a half-received byte.
 */
namespace IntelHexCodec
{
	/// <summary>
	/// Decoder is used as helper by other decoder.
	/// </summary>
	public class Decoder : IDecoder
	{
		private const byte STATE_INVALID = 0;
		private const byte STATE_VALID = 2;

		private byte state;
		private byte value;
		
        /// <summary>
        /// Folding with 0x20 maps 'A'-'F' onto 'a'-'f' and leaves '0'-'9' unchanged, so 'F' and 'f'
        /// both give 15. Characters outside those ranges give 0.
        /// </summary>
        public static byte hextobin(byte _ch)
        {
            const byte UX20 = 0X20;

            _ch |= UX20;

            if (_ch >= 0X30 && _ch <= 0X39)
            {
                return (byte)(_ch - 0X30);
            }
            else if (_ch >= 0X61 && _ch <= 0X66)
            {
                return (byte)(_ch - 0X61 + 10);
            }

            return 0;
        }

        public static bool ishex(byte _ch)
        {
            const byte UX20 = 0X20;

            _ch |= UX20;

            if (_ch >= 0X30 && _ch <= 0X39)
            {
                return true;
            }
            else if (_ch >= 0X61 && _ch <= 0X66)
            {
                return true;
            }

            return false;
        }

        public Decoder()
        {
            reset();
        }

        public bool put(byte _b)
        {
            switch ((Code)_b)
            {
                case Code.ACK:
                case Code.EOF:
                case Code.NAK:
                case Code.SOF2:
                case Code.SOF:
                    value = _b;
                    state = STATE_VALID;
                    break;

                default:
                    if (ishex(_b))
                    {
                        _b = hextobin(_b);

                        // Once a full byte is waiting, further digits are ignored until get is
                        // called. The old value needs no clearing because two 4-bit shifts push it
                        // out, so '3' then 'F' gives 0x3F.
                        if (state < STATE_VALID)
                        {
                            value <<= 4;
                            value |= (byte)(_b & 0X0F);
                            state++;
                        }
                    }
                    else
                    {
                        state = STATE_INVALID;
                    }
                    break;
            }

            return state == STATE_VALID;
        }
        
        public byte get()
        {
            if (state == STATE_VALID)
            {
                state = STATE_INVALID;
            }
            
            return value;
        }

        public void reset()
        {
            state = STATE_INVALID;
            value = 0;
        }
	}
}
