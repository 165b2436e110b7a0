/*
 * Holds one panel configuration as lists of pagers, groups, rules, exclusions and texts, together
 * with CYNETO and port settings, and lets the user create, open and save it as a .kdf image from
 * the File menu. A new configuration takes its defaults from a protocol provider. Reading a file
 * fills local lists first and swaps them into the fields only after KdfReader succeeds and the
 * file's protocol number matches the provider used, so a failed read leaves the shown
 * configuration untouched. Every path that replaces the configuration ends in ShowConfiguration,
 * which refreshes the title, the status bar and the views. The current provider stays in
 * m_protocolProvider and goes to KdfWriter when saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlneZo.DataClasses;
using AlneZo.Protocol;
using IntelHexComm.KdfInterpreter;
using IntelHexComm.Structures;

namespace AlneZo
{
    /// <summary>
    /// The program's main window. It holds the configuration that is shown, and its menus
    /// run the jobs on it.
    /// </summary>
    public partial class MainWindow : Form
    {
        /// <summary>
        /// NewConfiguration and ReadKdf replace these lists, and the three configuration objects
        /// below, as whole objects rather than clearing them, so a reference taken before either
        /// call still points at the old configuration.
        /// </summary>
        List<Pager> m_pagerList;
        List<PagerGroup> m_pagerGroupList;
        List<Rule> m_ruleList;
        List<RuleExclusion> m_exclusionList;
        List<SysText> m_codeTextList;
        List<ElementText> m_elementTextList;
        CynetoConfig m_cynetoConfig;
        /// <summary>
        /// NewConfiguration fills these panel-side port settings from the provider's general block
        /// and serial record; the CYNETO-side settings in the next field start there as a new,
        /// unfilled object.
        /// </summary>
        BMZ_CYNETO_PortConfig m_bmzPortConfig;
        BMZ_CYNETO_PortConfig m_cynetoPortConfig;
        ProtocolSpecificDataProvider m_protocolProvider;
        /// <summary>
        /// Path of the opened or last saved file; it is null for a configuration made by
        /// NewConfiguration, and the title then shows "Neue Konfiguration".
        /// </summary>
        string m_fileName;
        ToolStripMenuItem m_fileMenu, m_deviceMenu;
        ToolStripStatusLabel m_statusLabel, m_infoLabel;
        StatusStrip m_statusStrip;

        /// <summary>
        /// Every text key is the German text itself, and German is the only language the
        /// program holds, so the key is returned as it is.
        /// </summary>
        public static string _Text(string _key)
        {
            return _key;
        }

        /// <summary>
        /// Windows Forms needs the single-threaded apartment for its dialogs, such as the file
        /// dialogs opened from the menu.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainWindow());
        }

        public MainWindow()
        {
            Text = "AlneZo";
            Width = 900;
            Height = 600;
            // initCore must run before NewConfiguration, because NewConfiguration writes to the
            // status labels that initCore creates.
            initCore();
            initImport();
            initViews();
            initPrint();
            initDevice();
            // Starts with the first provider in CreateProviders' order, Bosch, and with French
            // texts.
            NewConfiguration(CreateProviders()[0], KdfTextLanguage.French);
        }

        /// <summary>
        /// A new instance of each of the 12 panel protocols.
        /// </summary>
        public static ProtocolSpecificDataProvider[] CreateProviders()
        {
            return new ProtocolSpecificDataProvider[] { new BoschDataProvider(), new EdpDataProvider(), new EsserDataProvider(),
                new ExpertDataProvider(), new Fs20DataProvider(), new ICP2DataProvider(), new IhdDataProvider(), new IhdObdabexDataProvider(),
                new IntegralDataProvider(), new NotifierDataProvider(), new NscDataProvider(), new SigmasysDataProvider() };
        }

        /// <summary>
        /// The name a provider is shown by, e.g. "Bosch".
        /// </summary>
        public static string ProviderName(ProtocolSpecificDataProvider _provider)
        {
            // Strips the class-name suffix, so EdpDataProvider gives "Edp"; Replace removes every
            // occurrence of the suffix, not only a trailing one.
            return _provider.GetType().Name.Replace("DataProvider", "");
        }

        static byte protocolNo(ProtocolSpecificDataProvider _provider)
        {
            // Builds the provider's default general block and reads its Protocol byte; ReadKdf
            // compares this number with the one found in a file.
            return Sylelia.Utils.buffer_to_struct<Kdf.TKDAllgemein>(_provider.GetTkdAllgemein()).Protocol;
        }

        void initCore()
        {
            MenuStrip menu = new MenuStrip();
            m_fileMenu = new ToolStripMenuItem(_Text("Datei"));
            m_fileMenu.DropDownItems.Add(_Text("Neu…"), null, (s, e) => newConfigurationDialog());
            m_fileMenu.DropDownItems.Add(_Text("Öffnen…"), null, (s, e) => openFileDialog());
            m_fileMenu.DropDownItems.Add(_Text("Speichern unter…"), null, (s, e) => saveFileDialog());
            m_fileMenu.DropDownItems.Add(new ToolStripSeparator());
            m_fileMenu.DropDownItems.Add(_Text("Beenden"), null, (s, e) => Close());
            m_deviceMenu = new ToolStripMenuItem(_Text("Gerät"));
            menu.Items.Add(m_fileMenu);
            menu.Items.Add(m_deviceMenu);
            m_statusStrip = new StatusStrip();
            m_statusLabel = new ToolStripStatusLabel();
            m_infoLabel = new ToolStripStatusLabel();
            m_statusStrip.Items.Add(m_statusLabel);
            m_statusStrip.Items.Add(m_infoLabel);
            Controls.Add(m_statusStrip);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        /// <summary>
        /// Starts an empty configuration with the defaults of _provider, its texts in _language.
        /// </summary>
        public void NewConfiguration(ProtocolSpecificDataProvider _provider, KdfTextLanguage _language)
        {
            // Set first, because the provider picks its system and code text tables by this
            // language when it builds them.
            _provider.Language = _language;
            m_protocolProvider = _provider;
            m_pagerList = new List<Pager>();
            m_pagerGroupList = new List<PagerGroup>();
            m_ruleList = new List<Rule>();
            m_exclusionList = new List<RuleExclusion>();
            m_codeTextList = new List<SysText>();
            m_elementTextList = new List<ElementText>();
            m_cynetoConfig = new CynetoConfig();
            m_cynetoConfig.DefaultTextRule = _provider.DefaultTextRule;
            // Protocols without a text wait time keep the value a new CynetoConfig already has.
            if (_provider.ProtocolNeedsTextWaitTime)
                m_cynetoConfig.TextWaitTime = _provider.DefaultTextWaitTime;
            m_cynetoConfig.CharacterConversions.AddRange(_provider.GetDeviceSpecificCharacterConversions());
            m_bmzPortConfig = new BMZ_CYNETO_PortConfig();
            // The port configuration is filled in two steps: first the general block, then the
            // panel-side serial record, whose baud rate in the base provider comes from that same
            // general block.
            KdfReader.ReadBmzConfig(Sylelia.Utils.buffer_to_struct<Kdf.TKDAllgemein>(_provider.GetTkdAllgemein()), m_bmzPortConfig);
            KdfReader.ReadTkdSio(_provider.GetBMZSio(), m_bmzPortConfig);
            m_cynetoPortConfig = new BMZ_CYNETO_PortConfig();
            // Clearing the name makes the title show this as a new configuration.
            m_fileName = null;
            m_infoLabel.Text = "";
            ShowConfiguration();
        }

        /// <summary>
        /// Reads _kdf into the configuration. The provider that writes the file's protocol number
        /// becomes the current one. On failure the configuration stays as it was.
        /// </summary>
        public bool ReadKdf(byte[] _kdf)
        {
            // Each pass reads into fresh local lists, so a failed or repeated pass never touches
            // the fields.
            ProtocolSpecificDataProvider provider = m_protocolProvider;
            while (true)
            {
                List<Pager> pagers = new List<Pager>();
                List<PagerGroup> groups = new List<PagerGroup>();
                List<Rule> rules = new List<Rule>();
                List<RuleExclusion> exclusions = new List<RuleExclusion>();
                List<SysText> codeTexts = new List<SysText>();
                List<ElementText> elementTexts = new List<ElementText>();
                CynetoConfig cyneto = new CynetoConfig();
                BMZ_CYNETO_PortConfig bmzPort = new BMZ_CYNETO_PortConfig(), cynetoPort = new BMZ_CYNETO_PortConfig();
                KdfReader reader = new KdfReader(rules, exclusions, groups, pagers, codeTexts, elementTexts, cyneto, bmzPort, cynetoPort, provider);
                try
                {
                    // A false result or any exception from the reader ends the read and leaves the
                    // configuration unchanged.
                    if (!reader.ReadKdf(_kdf))
                        return false;
                }
                catch (Exception)
                {
                    return false;
                }
                // If the current instance's protocol number already matches, it is kept along with
                // its language. Otherwise the first fresh provider whose number matches is used,
                // for example a new EsserDataProvider when only that one matches.
                ProtocolSpecificDataProvider fileProvider = protocolNo(provider) == reader.ProtocolNo ? provider
                    : CreateProviders().FirstOrDefault(p => protocolNo(p) == reader.ProtocolNo);
                // A protocol number that no provider writes makes the file unreadable.
                if (fileProvider == null)
                    return false;
                if (fileProvider != provider)
                {
                    // The reader asks the provider about plan numbers and time zones: read again.
                    fileProvider.Language = provider.Language;
                    provider = fileProvider;
                    // The next pass compares against fileProvider itself, so it commits once the
                    // number read with that provider still matches.
                    continue;
                }
                // The fields are swapped together, so the configuration never mixes old and new
                // parts. m_fileName and the views are left to the caller, which OpenFile handles.
                m_protocolProvider = provider;
                m_pagerList = pagers;
                m_pagerGroupList = groups;
                m_ruleList = rules;
                m_exclusionList = exclusions;
                m_codeTextList = codeTexts;
                m_elementTextList = elementTexts;
                m_cynetoConfig = cyneto;
                m_bmzPortConfig = bmzPort;
                m_cynetoPortConfig = cynetoPort;
                return true;
            }
        }

        /// <summary>
        /// The configuration as a .kdf image, null on failure.
        /// </summary>
        public byte[] WriteKdf()
        {
            byte[] kdf;
            KdfWriter writer = new KdfWriter(m_ruleList, m_exclusionList, m_pagerGroupList, m_pagerList, m_codeTextList,
                m_elementTextList, m_cynetoConfig, m_bmzPortConfig, m_cynetoPortConfig, m_protocolProvider);
            // A failed write gives null instead of a partial image.
            return writer.WriteKdf(out kdf) ? kdf : null;
        }

        /// <summary>
        /// Shows protocol and file in the title and the counts in the status bar, then fills the views.
        /// </summary>
        public void ShowConfiguration()
        {
            // For example, after opening C:\data\anlage.kdf with the Edp provider the title reads
            // "AlneZo - Edp - anlage.kdf".
            Text = string.Format("AlneZo - {0} - {1}", ProviderName(m_protocolProvider),
                m_fileName == null ? _Text("Neue Konfiguration") : Path.GetFileName(m_fileName));
            // Code texts are not counted here.
            m_statusLabel.Text = string.Format(_Text("{0} Pager, {1} Gruppen, {2} Regeln, {3} Ausnahmen, {4} Elementtexte"),
                m_pagerList.Count, m_pagerGroupList.Count, m_ruleList.Count, m_exclusionList.Count, m_elementTextList.Count);
            fillViews();
        }

        /// <summary>
        /// Reads the .kdf file _path; on failure the configuration stays and the status says so.
        /// </summary>
        public bool OpenFile(string _path)
        {
            byte[] kdf = null;
            try
            {
                // Any read error, such as a missing file or denied access, leaves kdf null and is
                // reported below in the same way as a file that cannot be interpreted.
                kdf = File.ReadAllBytes(_path);
            }
            catch (Exception)
            {
            }
            if (kdf == null || !ReadKdf(kdf))
            {
                m_infoLabel.Text = string.Format(_Text("Die Datei {0} konnte nicht gelesen werden."), Path.GetFileName(_path));
                return false;
            }
            // The name is stored only on success, so after a failed open the title still names the
            // previous file.
            m_fileName = _path;
            m_infoLabel.Text = "";
            ShowConfiguration();
            return true;
        }

        /// <summary>
        /// Writes the configuration to the .kdf file _path.
        /// </summary>
        public bool SaveFile(string _path)
        {
            // WriteKdf may return null; File.WriteAllBytes then throws ArgumentNullException, and
            // the catch below turns it into the same "could not be written" message as a disk
            // error.
            byte[] kdf = WriteKdf();
            try
            {
                File.WriteAllBytes(_path, kdf);
            }
            catch (Exception)
            {
                m_infoLabel.Text = string.Format(_Text("Die Datei {0} konnte nicht geschrieben werden."), Path.GetFileName(_path));
                return false;
            }
            // The saved path becomes the configuration's file name and appears in the title.
            m_fileName = _path;
            m_infoLabel.Text = "";
            ShowConfiguration();
            return true;
        }

        void newConfigurationDialog()
        {
            using (Form dialog = new Form())
            {
                // These are fresh instances in the same order as the combo box items, so
                // SelectedIndex picks the matching provider.
                ProtocolSpecificDataProvider[] providers = CreateProviders();
                ComboBox protocols = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Left = 10, Top = 10, Width = 200 };
                protocols.Items.AddRange(providers.Select(ProviderName).ToArray());
                protocols.SelectedIndex = 0;
                ComboBox languages = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Left = 10, Top = 40, Width = 200 };
                // The item order must follow KdfTextLanguage, because the selected index is cast
                // to it: index 0 gives French and index 1 gives Dutch.
                languages.Items.AddRange(new object[] { _Text("Französisch"), _Text("Niederländisch") });
                languages.SelectedIndex = 0;
                Button ok = new Button() { Text = _Text("OK"), DialogResult = DialogResult.OK, Left = 10, Top = 75 };
                Button cancel = new Button() { Text = _Text("Abbrechen"), DialogResult = DialogResult.Cancel, Left = 110, Top = 75 };
                dialog.Controls.AddRange(new Control[] { protocols, languages, ok, cancel });
                dialog.Text = _Text("Neue Konfiguration");
                dialog.ClientSize = new System.Drawing.Size(220, 110);
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                // Cancel keeps the current configuration. OK replaces it without asking and clears
                // the file name.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    NewConfiguration(providers[protocols.SelectedIndex], (KdfTextLanguage)languages.SelectedIndex);
            }
        }

        void openFileDialog()
        {
            using (OpenFileDialog dialog = new OpenFileDialog() { Filter = _Text("Kundendaten (*.kdf)|*.kdf") })
            {
                // OpenFile leaves its reason in the info label, and the error box repeats it; a
                // cancelled dialog does nothing.
                if (dialog.ShowDialog(this) == DialogResult.OK && !OpenFile(dialog.FileName))
                    MessageBox.Show(this, m_infoLabel.Text, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        void saveFileDialog()
        {
            using (SaveFileDialog dialog = new SaveFileDialog() { Filter = _Text("Kundendaten (*.kdf)|*.kdf") })
            {
                // Works like opening: the error box shows the message that SaveFile wrote to the
                // info label.
                if (dialog.ShowDialog(this) == DialogResult.OK && !SaveFile(dialog.FileName))
                    MessageBox.Show(this, m_infoLabel.Text, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
