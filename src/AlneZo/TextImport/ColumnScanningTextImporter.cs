/*
 * Shared base for table-shaped importers. A subclass loads a file into rows and cells through
 * Load, GetTotalRows, GetTotalCols and GetCellContent. This class first looks for a header row
 * whose cells match localized "#Import..." headings, and then maps every later row into an
 * ElementText using the column positions it found. ImportTextElements calls Reset, which also
 * calls ResetData, before Load, then walks the rows in order. Progress is estimated from the file
 * size divided by the row count, and Abort is checked per row and per cell.
 */
using System;
using System.Collections.Generic;
using AlneZo.DataClasses;

namespace AlneZo.TextImport
{
	public abstract class ColumnScanningTextImporter : ITextImport
	{
		/// <summary>
		/// Each value indexes m_columns; ANZAHL_SPALTEN is the count of kinds (7) and sizes that
		/// array.
		/// </summary>
		public enum Spalte : int
		{
			Code = 0,
			Typ,
			Zentrale,
			Gruppe,
			Melder,
			Text,
			Text2,
			ANZAHL_SPALTEN
		}

		/// <summary>
		/// Text holds the lowercased heading; IsRequired decides whether finding this column counts
		/// toward the header-row threshold.
		/// </summary>
		struct ScanData
		{
			public string Text;
			public Spalte Spalte;
			public bool IsRequired;
			public ScanData(string _text, Spalte _spalte, bool _isRequired)
			{
				Text = _text;
				Spalte = _spalte;
				IsRequired = _isRequired;
			}
		}

		/// <summary>
		/// Keys are lowercased localized headings; several headings map to the same column kind, so
		/// any one of them identifies it.
		/// </summary>
		Dictionary<string, ScanData> m_headlineMap = new Dictionary<string,ScanData>();
		/// <summary>
		/// Cell index per column kind, -1 when that heading was not found in the header row.
		/// </summary>
		int[] m_columns = new int[(int)Spalte.ANZAHL_SPALTEN];
		/// <summary>
		/// Number of distinct required kinds (Gruppe, Melder, Text, Text2) found in the current
		/// candidate header row; ReadRow treats rows as data once this reaches 3.
		/// </summary>
		int m_columnsFound = 0;
		
		public ColumnScanningTextImporter()
		{
			SetHeadline("#ImportCode", Spalte.Code, false);
			SetHeadline("#ImportEreigniscode", Spalte.Code, false);
			SetHeadline("#ImportType", Spalte.Typ, false);
			SetHeadline("#ImportElementtyp", Spalte.Typ, false);
			
			SetHeadline("#ImportBMZ", Spalte.Zentrale, false);
			SetHeadline("#ImportZentrale", Spalte.Zentrale, false);

			SetHeadline("#ImportGruppe", Spalte.Gruppe, true);
			SetHeadline("#ImportGrp", Spalte.Gruppe, true);
			SetHeadline("#ImportMeldergruppe", Spalte.Gruppe, true);
			SetHeadline("#ImportMeldergrp", Spalte.Gruppe, true);

			SetHeadline("#ImportMelder", Spalte.Melder, true);
			SetHeadline("#ImportMld", Spalte.Melder, true);
			
			SetHeadline("#ImportText", Spalte.Text, true);
			SetHeadline("#ImportText1", Spalte.Text, true);
			SetHeadline("#ImportText 1", Spalte.Text, true);
			SetHeadline("#ImportText Zeile 1", Spalte.Text, true);
			SetHeadline("#ImportElementtext", Spalte.Text, true);
			SetHeadline("#ImportText2", Spalte.Text2, true);
			SetHeadline("#ImportText 2", Spalte.Text2, true);
			SetHeadline("#ImportText Zeile 2", Spalte.Text2, true);
		}
		
		private void SetHeadline(string _text, Spalte _spalte, bool _required)
		{
			// Both the key and the looked-up cell are lowercased, so matching ignores case; a
			// heading that localizes to an empty string is not registered, and a repeated key
			// overwrites the earlier entry.
			string text = (string)(multiLanguage._Text)_text; // here we get the localized text
			string key = text.ToLower();
			if(!string.IsNullOrEmpty(key))
			{
				m_headlineMap[key] = new ScanData(key, _spalte, _required);
			}
		}
		
		/// <summary>
		/// Run before Load so that header positions and rows from an earlier import never carry
		/// over.
		/// </summary>
		void Reset()
		{
			for(int i=0; i<m_columns.Length; i++)
				m_columns[i] = -1;
			m_columnsFound = 0;
			m_aborted = false;
			ResetData();
		}
		
		public abstract string ImportFileDescriptionText{get;}
		public abstract string ImportFileExtension{get;}
		public abstract string ImportHint{get;}
		
		private bool m_aborted = false;
		
		public event EventHandler<ElementTextImportedEventArgs> ElementTextImported;
		protected void OnElementTextImported(ElementTextImportedEventArgs e)
		{
			if(ElementTextImported != null)
				ElementTextImported(this, e);
		}
		
		public List<ElementText> ImportTextElements(string _filename, ImportOptions _options)
		{
			List<ElementText> bag = new List<ElementText>();
			
			// calc bytecount per row
			
			long nFileSize = 0;
			// The whole file size is divided by the row count below to give an estimated byte
			// count per row for progress.
			try
			{
				// If FileInfo throws an IOException the size stays 0, and every progress event
				// then reports 0 bytes.
				System.IO.FileInfo info = new System.IO.FileInfo(_filename);
				nFileSize = info.Length;
			}
			catch(System.IO.IOException)
			{}
			
			
			Reset();
			
			if(Load(_filename)==true)
			{
				int cols = GetTotalCols();
				int rows = GetTotalRows();
				
				if(rows>0)
				{
					// Example: a 10,000-byte file with 200 rows gives 50 bytes per row; the
					// integer division drops any remainder.
					int nBytesPerRow = (int)(nFileSize / rows);
					
					long nBytesSummerizedTimes = 0;
					
					for(int i=0; i<rows; i++)
					{
						if(m_aborted)
							break;
					
						ElementText elementText;
						bool ret = ReadRow(i, cols, _options, out elementText);
						
						// The estimate accumulates over skipped rows (header candidates, rejected
						// rows) and is reported with the next accepted element, then restarts at
						// 0; for example, a header row followed by an accepted row reports 100 at
						// 50 per row.
						nBytesSummerizedTimes+=nBytesPerRow;
						
						if(ret == true)
						{
							bag.Add(elementText);

							OnElementTextImported(new ElementTextImportedEventArgs(){BytesProcessed=nBytesSummerizedTimes, ElementText=elementText});
							
							nBytesSummerizedTimes=0;
						}
					}
				}
			}
			
			return bag;
		}

		public void Abort()
		{
			m_aborted = true;
		}
		
		private bool ReadRow(int _row, int _maxCols, ImportOptions _options, out ElementText _element)
		{
	
			// Until three required headings have been seen, every row is tried as the header row
			// and yields no element; the row that completes the header also yields nothing, and
			// only the rows after it are parsed as data.
			if(m_columnsFound < 3) // sind die Überschriften der benötigten Spalten bereits gefunden?
			{
				// suche nach gefundenen Spalten, deren Überschrift gleich "#Import<ReservedFieldName>" (z.B. #ImportGruppe, #ImportMelder, #ImportText)
				ScanColumnHeadlines(_row, _maxCols);
				
				_element = null;
				return false;
			}
			else
			{
				return ScanDataRow(_row, _options, out _element);
			}
		}

		bool ScanDataRow(int _row, ImportOptions _options, out ElementText _element)
		{
			uint uintValue;
			int columnsParsed = 0;
			_element = new ElementText();
			// Kinds are visited in enum order, so Text is cut before Text2 is appended.
			for(int colIndex=0; colIndex < m_columns.Length; colIndex++) 
			{	// gehe nach und nach jede gefundene Spalte durch, dessen Überschrift als "ReservedFieldName" bekannt ist
				if(m_aborted)
					return false;

				if(m_columns[colIndex] < 0) 
					continue;

				Spalte spalte = (Spalte)colIndex;
				
				// Numeric and enum cells are parsed from the raw value; only the Text case uses
				// the trimmed copy.
				string originalValue = GetCellContent(_row, m_columns[colIndex]);
				string cell = originalValue;
				cell = cell.TrimEnd(new char[]{'\t', '\n', '\0'});
				
				switch(spalte)
				{
				case Spalte.Code:
				{
					
					if(ParseCode(originalValue, _element)==true)
					{
						// get code
						columnsParsed++;
					}
					
					break;
				}
				case Spalte.Typ:
				{
					
					
					if(ParseType(originalValue, _element)==true)
					{
						// get type
						columnsParsed++;
					}
					break;
				}
				case Spalte.Zentrale:
				{
		
					
					
					if(uint.TryParse(originalValue, out uintValue)==false)
						break;
					_element.Panel= (byte)uintValue;
					columnsParsed++;
					
					break;
				}
				case Spalte.Gruppe:
				{
					
					if(uint.TryParse(originalValue, out uintValue)==false)
						break;
					_element.Zone = uintValue;
					columnsParsed++;
					break;
				}
				case Spalte.Melder:
				{	
					
					
					
					if(uint.TryParse(originalValue, out uintValue)==false)
						break;
					_element.Detectror = (ushort)uintValue;
					columnsParsed++;
					break;
				}
				case Spalte.Text:
				{
					// The first text column is cut to ELEMENT_TXTSIZE (40) characters; the second text
					// column is appended afterwards with a separating space and is not cut.
					_element.Text += cell;
					_element.Text = _element.Text.Substring(0, Math.Min(IntelHexComm.Structures.Kdf.ELEMENT_TXTSIZE,_element.Text.Length));
					
				
					columnsParsed++;
					break;
				}
				case Spalte.Text2:
				{
					// A space is appended even when the second cell is empty, and this column does
					// not add to columnsParsed.
					string text = originalValue.TrimStart(new char[]{' ', '\t', '\n', '\0'});
					_element.Text += " "+text;
					break;
				}
				}
			}
			
			
			// A row is kept when at least one column parsed and either NoEmptyTextElements is off
			// or the text is not empty.
			if(columnsParsed > 0 
				&& ( (_options & ImportOptions.NoEmptyTextElements) == ImportOptions.NoOptions 
				|| _element.Text.Length > 0))
				return true;
			else
				return false;
		}

		bool ParseType(string cell, ElementText _element)
		{
			DeviceType type;
			// Conversion goes through EnumToString; on failure the element keeps its previous
			// DeviceType and the column does not count.
			if (EnumToString<DeviceType>.TryParse(cell, out type))
			{
				_element.DeviceType = type;
				return true;
			}
			else return false;
		}

		bool ParseCode(string cell, ElementText _element)
		{
			EventCodes code;
			if (EnumToString<EventCodes>.TryParse(cell, out code))
			{
				_element.EventCode = code;
				return true;
			}
			else return false;
		}

		void ScanColumnHeadlines(int _row, int _maxCols)
		{
			// The count and the positions restart for each candidate row; within a row only the
			// first column found for each kind is used.
			for(int i=0; i<m_columns.Length; i++)
				m_columns[i] = -1;
			m_columnsFound = 0;
			for(int cellIndex = 0; cellIndex < _maxCols; cellIndex++)
			{
				if(m_aborted)
					return;
				
				ScanData sData;
				
				string cell = GetCellContent(_row, cellIndex);
				// Stripping quotes and decoration lets a heading written as "#ImportGruppe" inside
				// quotes, as spreadsheet exports may produce, still match; '#' is not in the set,
				// so the prefix stays.
				cell = cell.Trim(new char[]{' ', '\t', '\n', '\r', '+', '~', '*', '?', '-', '.', '"', '/', '\\', '´', '\'', '`', '^', '°', '(', ')', '[', ']', '{', '}', '%', '$', '§', '!', '='});
				
				
				if(m_headlineMap.TryGetValue(cell.ToLower(), out sData))
				{
					if(m_columns[(int)sData.Spalte] == -1)
					{
						m_columns[(int)sData.Spalte] = cellIndex;
						// Optional kinds such as Code, Typ or Zentrale are recorded but do not
						// count toward the threshold.
						if(sData.IsRequired)
							m_columnsFound++;
					}
				}
			}
		}
		
		/// <summary>
		/// Called by Reset before each Load; implementations must discard the rows held from a
		/// previous import.
		/// </summary>
		public abstract void ResetData();
		
		public abstract bool Load(string _filename);
		public abstract int GetTotalCols();
		public abstract int GetTotalRows();
		/// <summary>
		/// Called with every column index below GetTotalCols for every row, including rows with
		/// fewer cells, and the result is trimmed, so implementations must return a non-null string
		/// for out-of-range cells.
		/// </summary>
		public abstract string GetCellContent(int _row, int _col);
		
	}
}
