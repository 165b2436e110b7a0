using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AlneZo.Transfer;
using IntelHexComm;
using USBCS;

namespace AlneZo
{
    /// <summary>
    /// The menu "Gerät": customer data to and from the gateway, firmware load, device version.
    /// </summary>
    public partial class MainWindow
    {
        FtdiUsbSerialClient m_device;   // open while a job with the device runs
        BaseTransfer m_transfer;        // the running transfer, null when none
        ToolStripProgressBar m_progressBar;

        void initDevice()
        {
            m_deviceMenu.DropDownItems.Add(_Text("Kundendaten senden"), null, (s, e) => deviceJob(SendCustomerData()));
            m_deviceMenu.DropDownItems.Add(_Text("Kundendaten empfangen"), null, (s, e) => deviceJob(ReceiveCustomerData()));
            m_deviceMenu.DropDownItems.Add(_Text("Firmware laden…"), null, (s, e) => firmwareDialog());
            m_deviceMenu.DropDownItems.Add(_Text("Geräteversion lesen"), null, (s, e) => deviceJob(ReadDeviceVersion()));
            m_deviceMenu.DropDownItems.Add(new ToolStripSeparator());
            m_deviceMenu.DropDownItems.Add(_Text("Abbrechen"), null, (s, e) => CancelTransfer());
            m_progressBar = new ToolStripProgressBar() { Visible = false };
            m_statusStrip.Items.Add(m_progressBar);
        }

        /// <summary>True while a transfer with the device runs.</summary>
        public bool TransferRunning
        {
            get { return m_transfer != null; }
        }

        /// <summary>Sends the configuration to the device; false if it could not start.</summary>
        public bool SendCustomerData()
        {
            byte[] kdf = WriteKdf();
            if (kdf == null)
            {
                m_infoLabel.Text = _Text("Die Kundendaten konnten nicht erzeugt werden.");
                return false;
            }
            Stream stream = openDevice();
            return stream != null && startTransfer(new KdfSender(kdf, this, stream), e =>
                string.Format(_Text("Kundendaten gesendet ({0} Bytes)."), e.BytesTransfered));
        }

        /// <summary>Receives the device's customer data into the configuration shown.</summary>
        public bool ReceiveCustomerData()
        {
            Stream stream = openDevice();
            if (stream == null)
                return false;
            KdfReceiver receiver = new KdfReceiver(this, stream);
            return startTransfer(receiver, e =>
            {
                if (!ReadKdf(receiver.KdfData))
                    return _Text("Die empfangenen Kundendaten konnten nicht gelesen werden.");
                m_fileName = null;
                ShowConfiguration();
                return string.Format(_Text("Kundendaten empfangen ({0} Bytes)."), e.BytesTransfered);
            });
        }

        /// <summary>Loads the Intel HEX firmware file _path into the device.</summary>
        public bool LoadFirmware(string _path)
        {
            Stream stream = openDevice();
            return stream != null && startTransfer(new FirmwareSender(File.OpenRead(_path), this, stream), e =>
                string.Format(_Text("Firmware geladen ({0} Bytes)."), e.BytesTransfered));
        }

        /// <summary>Reads the device's version, name and date into the status bar.</summary>
        public bool ReadDeviceVersion()
        {
            Stream stream = openDevice();
            if (stream == null)
                return false;
            DeviceVersionHelper version = new DeviceVersionHelper();
            bool read = version.ReadDeviceVersion(stream);
            m_infoLabel.Text = read ? string.Format(_Text("Geräteversion: {0}, {1}, {2}"), version.DeviceVersionString, version.DeviceNameString, version.DeviceVersionDate)
                : _Text("Die Geräteversion konnte nicht gelesen werden.");
            closeDevice();
            return read;
        }

        public void CancelTransfer()
        {
            if (m_transfer != null)
                m_transfer.CancelTransfer();
        }

        /// <summary>
        /// Opens the first device found by its description with the programming link's setting;
        /// null with the reason in the status bar if there is none or a transfer runs.
        /// </summary>
        Stream openDevice()
        {
            if (m_transfer != null)
            {
                m_infoLabel.Text = _Text("Eine Übertragung läuft bereits.");
                return null;
            }
            List<DeviceInfo> devices = new FtdiUsbSerialClient().DeviceInformation;
            m_infoLabel.Text = _Text("Kein Gerät gefunden.");
            if (devices.Count == 0)
                return null;
            m_device = new FtdiUsbSerialClient(devices[0].Description);
            if (!m_device.Open(115200, FTDIWrapper.FT_BITS_8, FTDIWrapper.FT_STOP_BITS_1, FTDIWrapper.FT_PARITY_NONE))
            {
                m_infoLabel.Text = string.Format(_Text("Das Gerät {0} konnte nicht geöffnet werden."), devices[0].Description);
                closeDevice();
                return null;
            }
            m_infoLabel.Text = "";
            return m_device.GetStream();
        }

        void closeDevice()
        {
            m_device.Dispose();
            m_device = null;
        }

        /// <summary>Runs _transfer, showing its progress; _success gives the text shown at its end.</summary>
        bool startTransfer(BaseTransfer _transfer, Func<TransferSuccessEventArgs, string> _success)
        {
            m_transfer = _transfer;
            m_progressBar.Visible = true;
            _transfer.TransferProgress += (s, e) =>
            {
                m_progressBar.Value = Math.Max(0, Math.Min(100, e.Progress));
                m_infoLabel.Text = e.Description;
            };
            _transfer.TransferFailed += (s, e) => endTransfer(_Text("Fehler: ") + e.Reason);
            _transfer.TransferSuccess += (s, e) => endTransfer(_success(e));
            _transfer.Transfer();
            return true;
        }

        void endTransfer(string _text)
        {
            closeDevice();
            m_transfer = null;
            m_progressBar.Visible = false;
            m_infoLabel.Text = _text;
        }

        /// <summary>Says in a message why a job with the device did not start.</summary>
        void deviceJob(bool _started)
        {
            if (!_started)
                MessageBox.Show(this, m_infoLabel.Text, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        void firmwareDialog()
        {
            using (OpenFileDialog dialog = new OpenFileDialog() { Filter = _Text("Intel-HEX-Dateien (*.hex)|*.hex|Alle Dateien (*.*)|*.*") })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    deviceJob(LoadFirmware(dialog.FileName));
            }
        }
    }
}
