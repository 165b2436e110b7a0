using System;
using System.Collections.Generic;
using System.IO;

namespace USBCS
{
    public class FtdiUsbSerialClient : IDisposable
    {
        #region attributes:

        private string m_description;
        private string m_serial;
        private FTDIWrapper m_ftdi;

        #endregion

        #region constructors:

        public FtdiUsbSerialClient(string _description, string _serial)
        {
            m_description = _description;
            m_serial = _serial;
            m_ftdi = new FTDIWrapper();
        }

        #endregion

        #region properties:

        public List<DeviceInfo> DeviceInformation
        {
            get
            {
                var devInfo = new List<DeviceInfo>();
                if (m_ftdi != null)
                    m_ftdi.ListDevices(devInfo);

                return devInfo;
            }
        }

        public bool IsOpen
        {
            get
            {
                // A disposed client reports closed rather than throwing.
                if (m_ftdi == null)
                    return false;
                return m_ftdi.IsOpen();
            }
        }

        #endregion

        #region constructors:

        public FtdiUsbSerialClient(string _description)
            : this(_description, "")
        {
        }

        public FtdiUsbSerialClient()
            : this("", "")
        {
        }

        #endregion

        #region functions:

        //--------------------------------------------------------------------------
        /// <summary>
        ///   This function opens a connection to the device:</summary>
        /// <param name="_baudrate">
        ///   The baudrate to use.</param>
        /// <param name="_databits">
        ///   The databits to use.</param>
        /// <param name="_stopbits">
        ///   The stopbits to use.</param>
        /// <param name="_parity">
        ///   The parity bit to use.</param>
        /// <returns>
        ///   True if the connection is established, false otherwise.</returns>
        //--------------------------------------------------------------------------
        public bool Open(int _baudrate, byte _databits, byte _stopbits, byte _parity)
        {
            if (m_ftdi == null)
                return false;
            bool isOpen = false;
            // Any exception during setup closes a half-opened device and reports false, so callers
            // never get an open but misconfigured link.
            try
            {
                // attempt to connect by device description:
                if (!isOpen && m_description.Length > 0)
                    isOpen = m_ftdi.OpenDescription(m_description);

                // else attempt to connect by serial number:
                if (!isOpen && m_serial.Length > 0)
                    isOpen = m_ftdi.OpenSerial(m_serial);

                // connection established?:
                if (isOpen)
                {
                    // The device is reset, then the buffers are purged, then it is reset again, so
                    // no stale bytes from before opening are read as replies.
                    m_ftdi.ResetDevice();

                    // purge transmit and receive buffers of the driver
                    m_ftdi.Purge(FTDIWrapper.FT_PURGE_RX | FTDIWrapper.FT_PURGE_TX);

                    m_ftdi.ResetDevice();

                    // timeouts for read and write
                    m_ftdi.SetTimeouts(3000, 3000);

                    // smallest latency timer possible according to manual
                    m_ftdi.SetLatencyTimer(2);

                    // set transfer sizes
                    m_ftdi.SetUSBParameters(16384, 16384);

                    // set up the device characteristics:
                    m_ftdi.SetBaudRate((uint) _baudrate);
                    m_ftdi.SetDataCharacteristics(_databits, _stopbits, _parity);
                    // These calls set the driver's special characters: an event char of 0xff and
                    // an error char of 0xfe, both disabled by the zero flags.
                    m_ftdi.SetChars(0xff, 0, 0xfe, 0);

                    // set RTS for RS485 mode
                    m_ftdi.SetRts();
                }
            }
            catch (Exception)
            {
                if (isOpen)
                    m_ftdi.Close();
                isOpen = false;
            }

            return isOpen;
        }

        //------------------------------------------------------------------------------
        /// <summary>
        ///   This function returns a stream for the active communication. this
        ///   stream can be used with the communication functions of intelhexcomm.</summary>
        /// <returns>
        ///   A stream representing the device on the bus.</returns>
        //------------------------------------------------------------------------------
        public Stream GetStream()
        {
            // return a new stream everytimne this is called because otherwise there'd be
            // problems closing the streams later:
            return m_ftdi == null ? null : new FtdiUsbStream(m_ftdi, false);
        }

        //------------------------------------------------------------------------------
        /// <summary>
        ///   Disposes all objects being referenced to/created by this class.</summary>
        //------------------------------------------------------------------------------
        public void Dispose()
        {
            // close connection if still opened:
            if (m_ftdi != null)
                m_ftdi.Close();
            // Clearing m_ftdi makes later Open and GetStream calls return false or null, and makes
            // a second Dispose do nothing.
            m_ftdi = null;
        }
        #endregion

    }
}
