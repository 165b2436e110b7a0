/*
 * Reads a tab-separated text file whose data follows a line containing "##DATEN", and turns each
 * later line with more than ten cells into an ElementText. Cell 0 supplies the group, cell 1 the
 * detector number and cell 10 the text. Lines before the marker are discarded. Each accepted
 * element is added to the returned list and raised through ElementTextImported, together with the
 * stream bytes consumed since the previous event. Abort sets a flag that both read loops test
 * before each line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using AlneZo.DataClasses;
using Reports;

namespace AlneZo.TextImport
{
	public class BoschTextImporter : ITextImport
	{
		/// <summary>
		/// Cleared at the start of each import and set by Abort; once set, the running read loop
		/// ends at its next line.
		/// </summary>
		private bool m_aborted = false;
		const string DATABLOCK_BEGIN = "##DATEN";
		
		public event EventHandler<ElementTextImportedEventArgs> ElementTextImported;
		protected void OnElementTextImported(ElementTextImportedEventArgs e)
		{
			if(ElementTextImported != null)
				ElementTextImported(this, e);
		}

		public List<ElementText> ImportTextElements(string _filename, ImportOptions _options)
		{
			using FileStream fs = new FileStream(_filename, FileMode.Open,
				FileAccess.Read, FileShare.ReadWrite );

			List<ElementText> bag = new List<ElementText>();
			
			StreamReader sr = new StreamReader(fs, System.Text.Encoding.Default);
			string line = "";
			m_aborted = false;
			// Reads at least one line and stops after the marker line, so the data loop starts on
			// the line after it; without a marker the whole file is consumed and the result is
			// empty.
			do
			{
				if(m_aborted)
					break;
					
				line = sr.ReadLine();
				
			} while (sr.EndOfStream == false && line.IndexOf(DATABLOCK_BEGIN) < 0);

			long bytesProcessed = 0;

			while (sr.EndOfStream == false)
			{
				if(m_aborted)
					break;
					
				line = sr.ReadLine();
				// Lines with ten or fewer cells, such as blank or heading lines, are skipped
				// without notice.
				string[] cells = line.Split('\t');
				if(cells.Length > 10)
				{
					uint gruppe;
					// A non-numeric group or detector cell drops the row; uint.TryParse also
					// rejects negative values.
					if(uint.TryParse(cells[0], out gruppe) == false)
						continue;
						
					uint melder;
					if(uint.TryParse(cells[1], out melder) == false)
						continue;
					
					string zusatzText = cells[10];
				
					if(((_options & ImportOptions.NoEmptyTextElements) != ImportOptions.NoOptions) && zusatzText.Length == 0)
						continue; // ignore empty
						
					ElementText elm = new ElementText((EventCodes)254, (DeviceType)199, 0, gruppe, (ushort)melder, zusatzText);
					bag.Add(elm);

					// The reported count is the change in the underlying stream position; because
					// StreamReader reads ahead in blocks, this position moves in block-sized
					// steps, so many events report 0 and some report a whole block.
					OnElementTextImported(new ElementTextImportedEventArgs(){ElementText=elm, BytesProcessed=(sr.BaseStream.Position-bytesProcessed)});
					bytesProcessed=sr.BaseStream.Position;
					
				}
			}
			
			return bag;
		}

		public void Abort()
		{
			m_aborted = true;
		}

		public string ImportFileDescriptionText
		{
			get
		  	{
		  		return (string)(multiLanguage._Text)"Bosch Textdaten";	
		  	}
		}

		public string ImportFileExtension
		{
			get
		  	{
		  		return ".mpp";	
		  	}
		}

		public string ImportHint
		{
			get
		  	{
		  		XmlStringBuilder sBuilder = new XmlStringBuilder();
		  		// Three translated fragments are joined into one paragraph of markup.
		  		sBuilder.XmlAppendFormat("<p>{0}{1}{2}</p>",
		  			(multiLanguage._Text)"Der Export einer MPP-Datei erfolgt z.B. bei der FPA5000 durch Öffnen des MTS-Management-Knotens ",
					(multiLanguage._Text)"im Parametrierprogramm FPS-5000-PRS. Dort wird die \"Adressverwaltung\" geöffnet und darin die ",
					(multiLanguage._Text)"Schaltfläche \"Informationen für BIS erstellen\" betätigt. Daraufhin wird eine MPP-Datei erzeugt.");
		  
		  		return sBuilder.ToString();
		  	}
		} 
		
	}
}
