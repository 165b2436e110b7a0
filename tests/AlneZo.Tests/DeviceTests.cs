/*
 * Drives whole device jobs through MainWindow and the transfer classes over the FTDI client. They
 * cover sending and reading back a configuration, loading firmware and reading its version, a
 * damaged firmware line, cancel, no device, and a configuration too large for its area.
 * Environment variables steer the device side; GW_MEM names a temporary file that each test starts
 * without and that Dispose removes. Results come from the window's status bar, read once the
 * message loop has been pumped until the transfer ends, or from the reason a transfer reports.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AlneZo.Protocol;
using IntelHexComm.KdfInterpreter;
using IntelHexComm;
using USBCS;
using Xunit;

namespace AlneZo.Tests
{
    /// <summary>The device jobs over the stand-in of the FTDI library and the gateway (stubs/ftd2xx).</summary>
    public class DeviceTests : IDisposable
    {
        /// <summary>Runs the events of a transfer at once on the worker thread.</summary>
        private class Direct : ISynchronizeInvoke
        {
            /// <summary>
            /// Reports that no marshalling is needed and calls each delegate at once on the
            /// caller's thread; BeginInvoke returns null, so there is nothing for EndInvoke to wait
            /// on.
            /// </summary>
            public bool InvokeRequired { get { return false; } }
            public IAsyncResult BeginInvoke(Delegate _method, object[] _args) { _method.DynamicInvoke(_args); return null; }
            public object EndInvoke(IAsyncResult _result) { return null; }
            public object Invoke(Delegate _method, object[] _args) { return _method.DynamicInvoke(_args); }
        }

        /// <summary>
        /// Calls the C library's setenv directly, so NoDeviceIsSaid needs a platform that provides
        /// libc.
        /// </summary>
        [DllImport("libc")]
        private static extern int setenv(string _name, string _value, int _overwrite);

        private static readonly Direct s_direct = new Direct();
        private readonly string m_memory = Path.GetTempFileName();

        public DeviceTests()
        {
            // GetTempFileName creates the file, so it is deleted to let each test start with no
            // memory file.
            File.Delete(m_memory);
            Environment.SetEnvironmentVariable("GW_MEM", m_memory);
            // The process environment outlives each test, so the values tests set are cleared here
            // for the next one.
            Environment.SetEnvironmentVariable("GW_KDKB", null);
            Environment.SetEnvironmentVariable("GW_DESC", null);
        }

        public void Dispose()
        {
            File.Delete(m_memory);
        }

        private static FtdiUsbSerialClient open()
        {
            // Assert.Single requires exactly one listed device, and its serial selects the device
            // to open.
            FtdiUsbSerialClient client = new FtdiUsbSerialClient("", Assert.Single(new FtdiUsbSerialClient().DeviceInformation).Serial);
            Assert.True(client.Open(115200, FTDIWrapper.FT_BITS_8, FTDIWrapper.FT_STOP_BITS_1, FTDIWrapper.FT_PARITY_NONE));
            return client;
        }

        /// <summary>Runs a transfer to its end; returns the failure reason, or null on success.</summary>
        private static string run(BaseTransfer _transfer)
        {
            // Stays the reason when neither event fires within the 60 s wait, whose result is not
            // checked.
            string reason = "no end";
            ManualResetEvent done = new ManualResetEvent(false);
            _transfer.TransferFailed += (sender, e) => { reason = e.Reason; done.Set(); };
            _transfer.TransferSuccess += (sender, e) => { reason = null; done.Set(); };
            _transfer.Transfer();
            done.WaitOne(60000);
            return reason;
        }

        /// <summary>An Intel HEX line with its checksum.</summary>
        private static string hexLine(int _address, int _type, byte[] _data)
        {
            byte[] record = new byte[] { (byte)_data.Length, (byte)(_address >> 8), (byte)_address, (byte)_type }.Concat(_data).ToArray();
            // The checksum is the two's complement of the byte sum: hexLine(0, 1, empty) sums
            // 0x00+0x00+0x00+0x01 = 1 and appends (byte)-1 = FF, giving :00000001FF. Only the low
            // 16 bits of _address are written.
            return ":" + BitConverter.ToString(record).Replace("-", "") + ((byte)-record.Sum(b => b)).ToString("X2");
        }

        /// <summary>A firmware file of a few hundred lines, one of them the version block at 0x80028, and a blank line.</summary>
        private static string firmware()
        {
            StringBuilder file = new StringBuilder();
            // A type 4 record with 00 08 sets the upper address to 0x0008, so the lines after it
            // land at 0x80100 to 0x810FF and the version block at 0x80028.
            file.AppendLine(hexLine(0, 4, new byte[] { 0x00, 0x08 }));
            for (int address = 0; address < 0x1000; address += 16)
                file.AppendLine(hexLine(address + 0x100, 0, Enumerable.Range(address, 16).Select(i => (byte)i).ToArray()));
            byte[] version = new byte[46];
            new byte[] { 2, 7, 0, 13 }.CopyTo(version, 0);
            Encoding.ASCII.GetBytes("Gateway").CopyTo(version, 4);
            Encoding.ASCII.GetBytes("14.12.2026").CopyTo(version, 25);
            file.AppendLine(hexLine(0x28, 0, version));
            // The load must pass over this blank line before the end-of-file record, since the
            // firmware test expects it to succeed.
            file.AppendLine();
            file.AppendLine(hexLine(0, 1, new byte[0]));
            string path = Path.GetTempFileName();
            File.WriteAllText(path, file.ToString());
            return path;
        }

        /// <summary>Lets the window work until its transfer has ended; returns its status bar.</summary>
        private static string status(MainWindow _window)
        {
            // Runs up to 3000 rounds of 10 ms, about 30 s; DoEvents lets the window handle what
            // the transfer posts to it.
            for (int i = 0; i < 3000 && _window.TransferRunning; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return KdfTests.Status(_window);
        }

        [Fact]
        public void SentConfigurationIsReceivedAgain()
        {
            Environment.SetEnvironmentVariable("GW_KDKB", "32");   // an area under one flash page
            byte[] kdf;
            using (MainWindow window = new MainWindow())
            {
                window.Show();
                window.NewConfiguration(new NscDataProvider(), KdfTextLanguage.French);
                Assert.True(window.SendCustomerData());
                Assert.Contains("Kundendaten gesendet", status(window));
                // A second configuration is sent over the first; a new window, with no state of
                // its own, must read back exactly this one's .kdf bytes.
                window.NewConfiguration(new EsserDataProvider(), KdfTextLanguage.French);
                kdf = window.WriteKdf();
                Assert.True(window.SendCustomerData());
                Assert.Contains("Kundendaten gesendet", status(window));
            }
            using (MainWindow window = new MainWindow())
            {
                window.Show();
                Assert.True(window.ReceiveCustomerData());
                Assert.Contains("Kundendaten empfangen", status(window));
                Assert.Contains("Esser", window.Text);
                Assert.Equal(kdf, window.WriteKdf());
            }
        }

        [Fact]
        public void FirmwareLoadReachesTheBootloaderAndTheVersionReadsBack()
        {
            string path = firmware();
            using (MainWindow window = new MainWindow())
            {
                window.Show();
                Assert.True(window.LoadFirmware(path));
                Assert.Contains("Firmware geladen", status(window));
                Assert.True(window.ReadDeviceVersion());
                Assert.Contains("V2.7.0.13, Gateway, " + new DateTime(2026, 12, 14).ToShortDateString(), status(window));
            }
            File.Delete(path);
        }

        [Fact]
        public void FirmwareLineTooShortForARecordFailsTheLoad()
        {
            string path = firmware();
            // Prepends a line of a colon and one byte, shorter than the four header bytes a record
            // needs; the load still starts, but the transfer fails.
            File.WriteAllText(path, ":00\n" + File.ReadAllText(path));
            using (MainWindow window = new MainWindow())
            {
                window.Show();
                Assert.True(window.LoadFirmware(path));
                Assert.Contains("Fehler: Fehler bei der Datenübertragung!", status(window));
            }
            File.Delete(path);
        }

        [Fact]
        public void CancelDuringFirmwareLoadEndsWithTheCancelReason()
        {
            string path = firmware();
            using (MainWindow window = new MainWindow())
            {
                window.Show();
                Assert.True(window.LoadFirmware(path));
                // Cancels right after the start, while the transfer is still running.
                window.CancelTransfer();
                Assert.Contains("Fehler: Abbruch durch den Nutzer", status(window));
            }
            File.Delete(path);
        }

        [Fact]
        public void NoDeviceIsSaid()
        {
            setenv("GW_DESC", "", 1);   // the stand-in lists no device (.NET would remove the variable)
            using (MainWindow window = new MainWindow())
            {
                // Without a device the call returns false, and the status bar is read at once,
                // with no transfer to wait for.
                Assert.False(window.ReceiveCustomerData());
                Assert.Contains("Kein Gerät gefunden.", KdfTests.Status(window));
            }
        }

        [Fact]
        public void SendLargerThanTheAreaFailsWithTheSizeMessage()
        {
            // The 1025-byte .kdf is one byte over a 1 KB area of 1024 bytes; s_direct runs the
            // sender's events on its own thread, where run waits for them.
            Environment.SetEnvironmentVariable("GW_KDKB", "1");
            using (FtdiUsbSerialClient client = open())
                Assert.StartsWith("Kundendaten sind zu groß", run(new KdfSender(new byte[1025], s_direct, client.GetStream())));
        }
    }
}
