/*
 * Intel Hex codec variant whose Encode passes the given bytes out unchanged, as a copy and only
 * when non-empty, while decoding is inherited.
 */
using System;

namespace IntelHexCodec
{
	class HexLineCodec : IhexCodec
	{
		public HexLineCodec(IEncoder _encoder, IDecoder _decoder) : base(_encoder, _decoder)
		{
		}
		
		public override void Encode(int _job, byte[] _data)
		{
			int size = _data.Length;
			if(size > 0)
			{
				byte[] result = new byte[size];
				System.Buffer.BlockCopy(_data, 0, result, 0, size);
                callFrameEncoded(_job, result);
			}
		}
	}
}
