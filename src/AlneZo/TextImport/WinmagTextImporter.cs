using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Reports;

namespace AlneZo.TextImport
{
    /// <summary>
    /// Winmag text export. Nothing in the files tells its format beyond the name, so this is its
    /// plainest working form: a tab-separated table with the same "#Import…" headings as the CSV
    /// import.
    /// </summary>
    public class WinmagTextImporter : ColumnScanningTextImporter
    {
        List<string[]> m_rows = new List<string[]>();

        public override string ImportFileDescriptionText
        {
            get { return (string)(multiLanguage._Text)"Winmag Textexport"; }
        }

        public override string ImportFileExtension
        {
            get { return ".txt"; }
        }

        public override string ImportHint
        {
            get
            {
                XmlStringBuilder sBuilder = new XmlStringBuilder();
                sBuilder.XmlAppendFormat("<p>{0}</p>", (multiLanguage._Text)"Tabulator-getrennte Tabelle mit den Spalten \"#ImportGruppe\", \"#ImportMelder\" und \"#ImportText\".");
                return sBuilder.ToString();
            }
        }

        public override void ResetData()
        {
            m_rows.Clear();
        }

        public override bool Load(string _filename)
        {
            try
            {
                m_rows.AddRange(File.ReadAllLines(_filename, System.Text.Encoding.Default).Select(l => l.Split('\t')));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override int GetTotalCols()
        {
            return m_rows.Count == 0 ? 0 : m_rows.Max(r => r.Length);
        }

        public override int GetTotalRows()
        {
            return m_rows.Count;
        }

        public override string GetCellContent(int _row, int _col)
        {
            return _col < m_rows[_row].Length ? m_rows[_row][_col] : "";
        }
    }
}
