using System;

namespace IntelHexCodec
{
	/// <summary>
	/// A codec for test purposes.
	/// </summary>
	public class NullCodec : ICodec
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
		/// Notify a NAK frame.
		/// </summary>
		public event NakCallback FrameNak;

		/// <summary>
		/// Notify an ACK frame.
		/// </summary>
		public event AckCallback FrameAck;

		#endregion
		
		#region Public Methods

		/// <summary>
		/// Encode a record.
		/// </summary>
		/// <param name="_job">The job number, used to retrieve specific job.</param>
		/// <param name="_data">The data input to encode.</param>
		/// <remarks>Will raise <see cref="FrameEncoded"/> event when complete.</remarks>
		public void Encode(int _job, byte[] _data)
		{
			// Passes the data through unchanged under the caller's job number, with no framing or
			// checksum.
			if(FrameEncoded != null)
			{
				FrameEncoded(_job, _data);
			}
		}

		/// <summary>
		/// Decode a raw <b>bytes</b> buffer.
		/// </summary>
		/// <param name="_input">The input (an array of bytes).</param>
		/// <param name="_size">The size of the data to decode.</param>
		/// <remarks>Will raise <see cref="FrameDecoded"/> event when complete.</remarks>
		public bool Decode(byte[] _input, int _size)
		{
			// Copies the first _size bytes so handlers get an array of exactly that length. It
			// always reports job 0 and always returns true, even with no subscriber.
			if(FrameDecoded != null)
			{
				byte[] data = new byte[_size];
				Array.Copy(_input, data, _size);
				
				FrameDecoded(0, data);
			}
			
			return true;
		}
		
		#endregion
	}
}
