/*
 * Reads a delimited text file, semicolon-separated unless Separator is overridden, fully into
 * memory as one cell array per line. It then serves those cells to the header scan and row parsing
 * of ColumnScanningTextImporter. The hint property builds markup showing the three required
 * headings and a sample table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Reports;

namespace AlneZo.TextImport
{
	public class CsvTextImporter : ColumnScanningTextImporter
	{
		public override string ImportFileDescriptionText
		{
			get
		  	{
		  		return (string)(multiLanguage._Text)"Komma-separierte Werte";	
		  	}
		}
		
		public override string ImportFileExtension
		{
			get
		  	{
		  		return ".csv";	
		  	}
		}
		
		public override string ImportHint
		{
			get
		  	{
		  		XmlStringBuilder sBuilder = new XmlStringBuilder();
				
				// The hint is a paragraph naming the three required headings, followed by a
				// borderless table showing a heading row and two example rows.
				sBuilder.XmlAppendFormat("<p>");
				
		  		sBuilder.XmlAppendFormat((string)(multiLanguage._Text)("Für den Import von CSV-Dateien muss eine Tabelle erstellt werden, " +
					"deren Spalten mit den Überschriften \"{0}\", \"{1}\" und \"{2}\" bezeichnet sind. " +
					"Die Spalten sind mit Semikolon von einander getrennt. Eine Zeile der Tabelle entspricht einer Zeile der Datei. " +
					"Dies entspricht dem Format wie Microsoft Excel CSV-Daten speichert z.B.: "),
					(multiLanguage._Text)"#ImportGruppe",
					(multiLanguage._Text)"#ImportMelder",
					(multiLanguage._Text)"#ImportText");

		  		sBuilder.XmlAppendFormat("</p>");
		  		
				
		  		sBuilder.XmlAppendFormat(@"<t showBorder='false'>");
		  				sBuilder.XmlAppendFormat(@"<r><c>{0};</c><c>{1};</c><c>{2}</c></r>", (multiLanguage._Text)"#ImportGruppe", (multiLanguage._Text)"#ImportMelder", (multiLanguage._Text)"#ImportText");
		  				
		  				sBuilder.XmlAppendFormat(@"<r><c>{0};</c><c>{1};</c><c>{2}</c></r>",  "100", "1", (multiLanguage._Text)"Zusatztext für Gruppe 100 Melder 1");
		  				sBuilder.XmlAppendFormat(@"<r><c>{0};</c><c>{1};</c><c>{2}</c></r>",  "200", "1", (multiLanguage._Text)"Zusatztext für Gruppe 200 Melder 1");
						
				sBuilder.XmlAppendFormat(@"</t>");
		  

		  		return sBuilder.ToString();
		  	}
		}


		/// <summary>
		/// The character between the cells of a line.
		/// </summary>
		protected virtual char Separator
		{
			// Subclasses can override this to read files with a different single-character
			// delimiter.
			get { return ';'; }
		}

		/// <summary>
		/// Filled by Load and cleared by ResetData; m_columnCount is the widest row seen, so
		/// GetTotalCols covers even ragged rows.
		/// </summary>
		bool m_successfullyLoad = false;
		List<string[]> m_rows = new List<string[]>();
		int m_columnCount = 0;
		
		public override void ResetData()
		{
			m_rows.Clear();
			m_columnCount = 0;
			m_successfullyLoad = false;
		}
		
		public override bool Load(string _filename)
		{

			try
			{
				// Any exception while opening or reading is swallowed and Load returns false,
				// keeping whatever rows were read before it; FileShare.Read makes opening fail if
				// another process holds the file open for writing.
				FileStream fs = new FileStream(_filename, FileMode.Open, FileAccess.Read,
					FileShare.Read );

					
				StreamReader sr = new StreamReader(fs, System.Text.Encoding.Default);
				while (sr.EndOfStream == false)
				{
					string line = sr.ReadLine();
					// Split always yields at least one cell, so a blank line is kept as a row
					// holding one empty cell.
					string[] cells = line.Split(Separator);
					if(cells.Length > 0)
					{
						// Example: rows with 3 and 5 cells give a column count of 5.
						m_columnCount = Math.Max(m_columnCount, cells.Length);
						m_rows.Add(cells);
					}
				}

				sr.Close();
				
				m_successfullyLoad = true;
			}
			catch(Exception ){}

			return m_successfullyLoad;
		}
		public override int GetTotalCols()
		{
			return m_columnCount;
		}
		public override int GetTotalRows()
		{
			return m_rows.Count;
		}
		public override string GetCellContent(int _row, int _col)
		{
			// Out-of-range indices return an empty string, so short rows read as empty cells in
			// the wider columns.
			if(_row >=0 && _row < m_rows.Count)
			{
				string[] strings = m_rows[_row];
				if(_col >=0 && _col < strings.Length)
				{
					return strings[_col];
				}
			}
			
			return "";
		}
	}
}
