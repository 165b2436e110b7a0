/*
 * Reads the version block of a connected device over a stream and keeps its version number, name
 * and build date as strings. ReadDeviceVersion opens a TransferHelper on the stream with a longer
 * timeout and more retries, then reads the block into the packed T_Version struct and formats its
 * fields. It then restores the old settings and closes the helper. ReceivedFirmwareVersion tells
 * whether the last read produced values, and Reset clears all four fields.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;

using IntelHexComm;
using IntelHexComm.Structures;

namespace AlneZo.Transfer
{
    /// <summary>
    /// Liest die Geraeteversion aus und fuehrt bei Bedarf Konvertierungen durch
    /// </summary>
    public class DeviceVersionHelper
    {
        private string m_deviceVersionString = "";
        private string m_deviceNameString = "";
        private string m_deviceVersionDate = "";
        private bool m_receivedFirmwareVersion = false;

        public string DeviceVersionString
        {
            get { return m_deviceVersionString; }
            set { m_deviceVersionString = value; }
        }

        public string DeviceNameString
        {
            get { return m_deviceNameString; }
            set { m_deviceNameString = value; }
        }

        public string DeviceVersionDate
        {
            get { return m_deviceVersionDate; }
            set { m_deviceVersionDate = value; }
        }

        public bool ReceivedFirmwareVersion
        {
            get { return m_receivedFirmwareVersion; }
            set { m_receivedFirmwareVersion = value; }
        }


        /// <summary>
        /// Packed layout of the version block: 4 number bytes, then 21 name bytes and 21 date
        /// bytes. Pack = 1 adds no padding, giving 46 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct T_Version
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] nummer;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
            public byte[] name; // 21 Zeichen

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
            public byte[] date; // 21 Zeichen
        };

        /// <summary>
        /// Returns true only when the whole block arrived. Otherwise the string fields keep what
        /// they held before, so callers should check the result or call Reset first.
        /// </summary>
        public bool ReadDeviceVersion(System.IO.Stream stream)
        {
            TransferHelper helper = new TransferHelper(stream);
            // The old timeout and retry count are put back after the exchange, including when
            // startup fails.
            int oldTimeout = helper.IhexCommandLayer.Timeout;
            helper.IhexCommandLayer.Timeout = 3000;
            int oldMaxRetry = helper.IhexCommandLayer.MaxRetry;
            helper.IhexCommandLayer.MaxRetry = 6;

            m_receivedFirmwareVersion = false;

            if (helper.StartupCommunication())
            {
                uint size = (uint)(Sylelia.Utils.size_of<DeviceVersionHelper.T_Version>.Size);
                byte[] rxDataBuffer;
                int numBytesRead;

                if (helper.ReceiveData(0x80028, size, 5, out rxDataBuffer, out numBytesRead))
                {
                    // A reply shorter than the struct leaves the fields unchanged and the result
                    // false.
                    if (numBytesRead >= size)
                    {
                        DeviceVersionHelper.T_Version version = Sylelia.Utils.buffer_to_struct<DeviceVersionHelper.T_Version>(rxDataBuffer);
                        m_deviceVersionString = String.Format("V{0}.{1}.{2}.{3}",
                                    version.nummer[0],
                                    version.nummer[1],
                                    version.nummer[2],
                                    version.nummer[3]);

                        // Trimming removes the NUL padding of the fixed 21-byte field as well as
                        // spaces and tabs.
                        m_deviceNameString = System.Text.Encoding.ASCII.GetString(version.name).Trim(' ', '\t', '\0'); // Formatierung;
                        m_deviceVersionDate = System.Text.Encoding.ASCII.GetString(version.date).Trim(' ', '\t', '\0'); // Formatierung;

                        // The date is reformatted only when it is present and the name does not
                        // end in "_d". It is read with German date rules and written back as the
                        // current culture's short date. A date that cannot be parsed stays as
                        // received.
                        if (m_deviceVersionDate.Length > 0 && m_deviceNameString.EndsWith("_d") == false) // nur bei FW
                        {
                            CultureInfo culture = CultureInfo.CreateSpecificCulture("de");
                            if (culture != null)
                            {
                                IFormatProvider fmt = culture.DateTimeFormat;
                                try
                                {
                                    DateTime date = DateTime.Parse(m_deviceVersionDate, fmt, DateTimeStyles.AssumeLocal);
                                    m_deviceVersionDate = date.ToShortDateString();
                                }
                                catch (FormatException)
                                { 
                                    // Ignore
                                }
                            }
                        }

                        m_receivedFirmwareVersion = true;
                    }
                }

                helper.FinishCommunication();
            }

            helper.IhexCommandLayer.Timeout = oldTimeout;
            helper.IhexCommandLayer.MaxRetry = oldMaxRetry;
            helper.Close();

            return m_receivedFirmwareVersion;
        }

        public void Reset()
        {
            m_deviceVersionString = "";
            m_deviceNameString = "";
            m_deviceVersionDate = "";
            m_receivedFirmwareVersion = false;
        }
    }
}
