/*
 * Wraps one text line as a command. ToBuffer returns its ASCII bytes and appends a carriage return
 * to the stored line when it has none. FromBuffer builds a new record from bytes, dropping
 * trailing zero bytes.
 */
using System;

namespace IntelHexCodec
{
	public class HexLineRecord : ICommand
	{
		private string m_line;
		
		public string Line
		{
			get {return m_line;}
			set {m_line = value;}
		}
		
		public HexLineRecord(string _line)
		{
			m_line = _line;
		}
		
		public HexLineRecord() : this("")
		{
		}
		
		public byte[] ToBuffer()
		{
			if (m_line.IndexOf('\r') == -1)
			{
				m_line += '\r';
			}
			
			return System.Text.Encoding.ASCII.GetBytes(m_line);
		}
		
		public ICommand FromBuffer(byte[] _data)
		{
			string line = System.Text.Encoding.ASCII.GetString(_data);
			line = line.TrimEnd(new char[]{'\0'});
			return new HexLineRecord(line);
		}
	}
}
