/*
 * Defines the contract shared by the importers: display text, extension and hint, an import call
 * that returns the parsed elements, a per-element progress event and Abort. The event arguments
 * carry the new element and a byte count.
 */
using System;
using System.Collections.Generic;
using AlneZo.DataClasses;


namespace AlneZo.TextImport
{
	public class ElementTextImportedEventArgs : EventArgs
	{
		long m_bytesProcessed;
		/// <summary>
		/// In the three importers shown this is the number of bytes since the previous event, not a
		/// running total.
		/// </summary>
		public long BytesProcessed
		{
			get { return m_bytesProcessed; }
			set { m_bytesProcessed = value; }
		}
		ElementText m_elementText = null;
		public ElementText ElementText
		{
			get { return m_elementText; }
			set { m_elementText = value; }
		}
		int m_textCount;
		public int TextCount
		{
			get { return m_textCount; }
			set { m_textCount = value; }
		}
	}
	
	public interface ITextImport
	{
		string ImportFileDescriptionText
		{
			get;
		}
		string ImportFileExtension
		{
			get;
		}

		string ImportHint
		{
			get;
		} 
		
		List<ElementText> ImportTextElements(string _filename, ImportOptions _options);
		
		 event EventHandler<ElementTextImportedEventArgs> ElementTextImported;
		
		/// <summary>
		/// Each shown implementation sets a flag that stops its running import at the next check
		/// and clears it when a new import starts.
		/// </summary>
		void Abort();
	}
}
