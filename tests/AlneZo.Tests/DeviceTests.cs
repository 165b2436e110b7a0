using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AlneZo.Transfer;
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
            public bool InvokeRequired { get { return false; } }
            public IAsyncResult BeginInvoke(Delegate _method, object[] _args) { _method.DynamicInvoke(_args); return null; }
            public object EndInvoke(IAsyncResult _result) { return null; }
            public object Invoke(Delegate _method, object[] _args) { return _method.DynamicInvoke(_args); }
        }

        private static readonly Direct s_direct = new Direct();
        private readonly string m_memory = Path.GetTempFileName();

        public DeviceTests()
        {
            File.Delete(m_memory);
            Environment.SetEnvironmentVariable("GW_MEM", m_memory);
            Environment.SetEnvironmentVariable("GW_KDKB", null);
        }

        public void Dispose()
        {
            File.Delete(m_memory);
        }

        private static FtdiUsbSerialClient open()
        {
            FtdiUsbSerialClient client = new FtdiUsbSerialClient(Assert.Single(new FtdiUsbSerialClient().DeviceInformation).Description);
            Assert.True(client.Open(115200, FTDIWrapper.FT_BITS_8, FTDIWrapper.FT_STOP_BITS_1, FTDIWrapper.FT_PARITY_NONE));
            return client;
        }

        /// <summary>Runs a transfer to its end; returns the failure reason, or null on success.</summary>
        private static string run(BaseTransfer _transfer)
        {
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
            return ":" + BitConverter.ToString(record).Replace("-", "") + ((byte)-record.Sum(b => b)).ToString("X2");
        }

        private static Stream firmware()
        {
            StringBuilder file = new StringBuilder();
            file.AppendLine(hexLine(0, 4, new byte[] { 0x00, 0x08 }));
            for (int address = 0; address < 0x400; address += 16)
                file.AppendLine(hexLine(address + 0x100, 0, Enumerable.Range(address, 16).Select(i => (byte)i).ToArray()));
            byte[] version = new byte[46];
            new byte[] { 2, 7, 0, 13 }.CopyTo(version, 0);
            Encoding.ASCII.GetBytes("Gateway").CopyTo(version, 4);
            Encoding.ASCII.GetBytes("14.12.2026").CopyTo(version, 25);
            file.AppendLine(hexLine(0x28, 0, version));
            file.AppendLine(hexLine(0, 1, new byte[0]));
            return new MemoryStream(Encoding.ASCII.GetBytes(file.ToString()));
        }

        [Fact]
        public void SentCustomerDataIsReceivedAgain()
        {
            byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            using (FtdiUsbSerialClient client = open())
                Assert.Null(run(new KdfSender(data, s_direct, client.GetStream())));

            using (FtdiUsbSerialClient client = open())
            {
                KdfReceiver receiver = new KdfReceiver(s_direct, client.GetStream());
                Assert.Null(run(receiver));
                Assert.Equal(data, receiver.KdfData);
            }
        }

        [Fact]
        public void SendLargerThanTheAreaFailsWithTheSizeMessage()
        {
            Environment.SetEnvironmentVariable("GW_KDKB", "1");
            using (FtdiUsbSerialClient client = open())
                Assert.StartsWith("Kundendaten sind zu groß", run(new KdfSender(new byte[1025], s_direct, client.GetStream())));
        }

        [Fact]
        public void FirmwareLoadReachesTheBootloaderAndTheVersionReadsBack()
        {
            using (FtdiUsbSerialClient client = open())
            {
                Assert.Null(run(new FirmwareSender(firmware(), s_direct, client.GetStream())));

                DeviceVersionHelper version = new DeviceVersionHelper();
                Assert.True(version.ReadDeviceVersion(client.GetStream()));
                Assert.Equal("V2.7.0.13", version.DeviceVersionString);
                Assert.Equal("Gateway", version.DeviceNameString);
                Assert.Equal(new DateTime(2026, 12, 14).ToShortDateString(), version.DeviceVersionDate);
            }
        }

        [Fact]
        public void CancelDuringFirmwareLoadEndsWithTheCancelReason()
        {
            using (FtdiUsbSerialClient client = open())
            {
                FirmwareSender sender = new FirmwareSender(firmware(), s_direct, client.GetStream());
                sender.TransferProgress += (s, e) => sender.CancelTransfer();
                Assert.Equal("Abbruch durch den Nutzer", run(sender));
            }
        }
    }
}
