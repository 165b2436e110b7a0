/*
 * Turns one byte into two uppercase ASCII hex characters, and get hands them out one at a time.
 * After both are taken, get returns 0 until the next put.
 */
using System.Text;

namespace IntelHexCodec
{
	/// <summary>
	/// Encoder is used as helper by other encoders.
	/// </summary>
	public class Encoder : IEncoder
	{
		private byte state;
		private byte[] byteStr;
		
		public static void bintohex(byte _b, byte[] _hexstr)
		{
		    byte tmp;
		    tmp = (byte)((_b >> 4) & 0x0F);
		    // Adding 7 past 9 skips from the digit range to 'A', so 0x3F gives '3' then 'F'.
		    if (tmp > 9) tmp += 0x07;
		    _hexstr[0] = (byte)(tmp + 0X30);
		    tmp = (byte)(_b & 0x0F);
		    if (tmp > 9) tmp += 0X07;
		    _hexstr[1] = (byte)(tmp + 0X30);
		}
		
		public Encoder()
		{
			byteStr = new byte[3];
			reset();
		}
		
        public bool put(byte _b)
        {
            bintohex(_b, byteStr);
            state = 0;

            return true;
        }

        public byte get()
        {
            byte value = 0;

            if (state < 2 && byteStr != null)
            {
                value = byteStr[state];
                state++;
            }

            return value;
        }
        
        public void reset()
        {
            state = 0;
            byteStr[0] = 0;
            byteStr[1] = 0;
        }
	}
}
