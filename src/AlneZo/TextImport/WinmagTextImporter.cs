using Reports;

namespace AlneZo.TextImport
{
    /// <summary>
    /// Winmag text export. Nothing in the files tells its format beyond the name, so this is its
    /// plainest working form: the CSV import's table with its "#Import…" headings, separated by
    /// tabs.
    /// </summary>
    public class WinmagTextImporter : CsvTextImporter
    {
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

        protected override char Separator
        {
            get { return '\t'; }
        }
    }
}
