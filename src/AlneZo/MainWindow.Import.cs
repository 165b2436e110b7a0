/*
 * Imports element texts from a panel export file. importDialog lets the user pick one of the
 * current protocol's importers through the file filter. ImportTexts runs that importer on a
 * background thread while the status bar shows progress and a cancel link. importFinished is
 * posted back to the UI thread, where it appends the results and redraws. m_runningImport marks
 * that an import is running, so only one runs at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AlneZo.DataClasses;
using AlneZo.TextImport;

namespace AlneZo
{
    /// <summary>
    /// "Texte importieren…": element texts from a panel export, read by one of the current
    /// protocol's importers.
    /// </summary>
    public partial class MainWindow
    {
        ToolStripProgressBar m_importProgress;
        ToolStripStatusLabel m_importCancel;
        ITextImport m_runningImport;

        void initImport()
        {
            // The item goes in ahead of the menu's last two items. An item inserted later in the
            // same way lands after it.
            m_fileMenu.DropDownItems.Insert(m_fileMenu.DropDownItems.Count - 2,
                new ToolStripMenuItem(_Text("Texte importieren…"), null, (s, e) => importDialog()));
            m_importProgress = new ToolStripProgressBar() { Visible = false };
            m_importCancel = new ToolStripStatusLabel(_Text("Abbrechen")) { IsLink = true, Visible = false };
            m_importCancel.Click += (s, e) => CancelImport();
            m_statusStrip.Items.AddRange(new ToolStripItem[] { m_importProgress, m_importCancel });
        }

        void importDialog()
        {
            if (ImportRunning)
                return;
            List<ITextImport> importers = m_protocolProvider.GetAvaliableTextImporter();
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                // There is one filter per importer, in list order. The 1-based FilterIndex minus
                // one therefore picks the importer: FilterIndex 2 selects importers[1].
                dialog.Filter = string.Join("|", importers.Select(i => string.Format("{0} (*{1})|*{1}", i.ImportFileDescriptionText, i.ImportFileExtension)));
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                bool skipEmpty = MessageBox.Show(this, _Text("Elemente ohne Text überspringen?"), Text, MessageBoxButtons.YesNo) == DialogResult.Yes;
                ImportTexts(importers[dialog.FilterIndex - 1], dialog.FileName, skipEmpty ? ImportOptions.NoEmptyTextElements : ImportOptions.NoOptions);
            }
        }

        /// <summary>
        /// True while an import started by ImportTexts runs.
        /// </summary>
        public bool ImportRunning
        {
            get { return m_runningImport != null; }
        }

        /// <summary>
        /// Imports _fileName with _importer on another thread, showing the progress in the status
        /// bar; when it ends, the texts found are added to the element texts.
        /// </summary>
        public void ImportTexts(ITextImport _importer, string _fileName, ImportOptions _options)
        {
            m_runningImport = _importer;
            // Math.Max keeps the divisor at least 1, so an empty file cannot divide by zero. For
            // example, 500 bytes done of 2000 gives 25 percent.
            long size = Math.Max(1, new FileInfo(_fileName).Length), done = 0;
            m_importProgress.Value = 0;
            m_importProgress.Visible = m_importCancel.Visible = true;
            // The handler runs on whichever thread raises the event. It therefore posts only the
            // bar update to the UI thread with BeginInvoke, and it caps the percent at 100.
            EventHandler<ElementTextImportedEventArgs> progress = (s, e) =>
            {
                done += e.BytesProcessed;
                int percent = (int)Math.Min(100, done * 100 / size);
                BeginInvoke((Action)(() => m_importProgress.Value = percent));
            };
            _importer.ElementTextImported += progress;
            new Thread(() =>
            {
                List<ElementText> texts;
                // Any exception from the importer ends the import with an empty list. Otherwise
                // the exception would be unhandled on this thread and would end the process.
                try
                {
                    texts = _importer.ImportTextElements(_fileName, _options);
                }
                catch (Exception)
                {
                    texts = new List<ElementText>();
                }
                // The handler is removed so that a reused importer adds no progress to a later
                // import.
                _importer.ElementTextImported -= progress;
                // importFinished touches controls and the configuration lists, so it must run on
                // the UI thread.
                BeginInvoke((Action)(() => importFinished(texts)));
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Asks the running import to stop; the texts found so far are kept.
        /// </summary>
        public void CancelImport()
        {
            if (m_runningImport != null)
                m_runningImport.Abort();
        }

        void importFinished(List<ElementText> _texts)
        {
            // Clearing this first lets importDialog start a new import.
            m_runningImport = null;
            m_importProgress.Visible = m_importCancel.Visible = false;
            // Texts are appended, so importing the same file twice adds its texts twice.
            m_elementTextList.AddRange(_texts);
            ShowConfiguration();
            // A failed import also arrives here as an empty list, so it gets this message too.
            m_infoLabel.Text = _texts.Count == 0 ? _Text("Keine Texte importiert: die Datei enthält keine lesbaren Texte oder nicht die nötigen Überschriften.")
                : string.Format(_Text("{0} Texte importiert."), _texts.Count);
        }
    }
}
