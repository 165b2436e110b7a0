/*
 * Writes one report section per importer: a heading with the importer's description and its file
 * pattern, such as "*.csv", followed by the importer's hint markup. Start and finish add nothing.
 */
using System.Windows.Forms;
using AlneZo.Printing;
using Reports;
using AlneZo.DataClasses;

namespace AlneZo.TextImport
{
	/// <summary>
	/// Beschreibt die verfügbaren Textimporte im Bericht
	/// </summary>
	internal class ImporterReportMaker : IReportMaker
	{
		#region IReportMaker Members

		public void StartReport(XmlStringBuilder _str, string _title, int _elementCount)
		{
		}

		public void ReportElement(XmlStringBuilder _str, object _element)
		{
			
			// Objects that do not implement ITextImport produce no output.
			ITextImport textImport = _element as ITextImport;
			
			if(textImport != null)
			{
			
				_str.XmlAppendFormat("<ph> {0} {1} (*{2}) </ph>", 
					
					(multiLanguage._Text)"Import ",
					textImport.ImportFileDescriptionText,
					textImport.ImportFileExtension);
				
				
				// The hint is already markup from the importer's XmlStringBuilder and is appended
				// with AppendFormat rather than XmlAppendFormat.
				_str.AppendFormat("{0}", textImport.ImportHint);
				_str.XmlAppendFormat("<p/>");
			}
		}

		public void FinishReport(XmlStringBuilder _str)
		{
		}

		#endregion
	}
}
