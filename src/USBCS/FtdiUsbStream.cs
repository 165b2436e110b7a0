/*
 * Wraps an opened FTDIWrapper as a non-seekable Stream, and DeviceInfo holds a plain description
 * and serial pair. Read polls the device's receive queue each millisecond for at most READ_WAIT
 * ms. It then reads no more than is queued and no more than fits the caller's count. Write copies
 * the caller's slice into an array of its own for the wrapper. Length, Position, Seek and
 * SetLength throw NotSupportedException, and disposing closes the device only when the stream was
 * built to own it.
 */
using System;
using System.IO;
using System.Threading;
using Sylelia;

namespace USBCS
{
    /// <summary>A device found by FTDIWrapper.ListDevices.</summary>
    public class DeviceInfo
    {
        private string m_description;
        private string m_serial;

        public DeviceInfo(string _description, string _serial)
        {
            m_description = _description;
            m_serial = _serial;
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public string Serial
        {
            get { return m_serial; }
            set { m_serial = value; }
        }
    }

    /// <summary>
    /// The stream over an opened FTDIWrapper. Read waits a short while for the first byte and
    /// then returns what has come, 0 if nothing has, so a caller can check for cancel between
    /// reads.
    /// </summary>
    public class FtdiUsbStream : Stream
    {
        /// <summary>
        /// Bounds the wait for the first byte, so a reader such as IhexCommandLayer gets 0 back
        /// within about this time and can check its own timeout and cancel between reads.
        /// </summary>
        private const int READ_WAIT = 50;   // ms

        private FTDIWrapper m_ftdi;
        private bool m_closeDevice;

        /// <param name="_closeDevice">Whether closing the stream closes the device.</param>
        public FtdiUsbStream(FTDIWrapper _ftdi, bool _closeDevice)
        {
            m_ftdi = _ftdi;
            m_closeDevice = _closeDevice;
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override long Seek(long _offset, SeekOrigin _origin) { throw new NotSupportedException(); }
        public override void SetLength(long _value) { throw new NotSupportedException(); }
        public override void Flush() { }

        public override int Read(byte[] _buffer, int _offset, int _count)
        {
            uint available;
            Clock clock = new Clock(true);
            // Stops at the first nonzero queue count, after READ_WAIT ms, or once GetQueueStatus
            // returns false; the last count it gave decides what follows.
            while (m_ftdi.GetQueueStatus(out available) && available == 0 && clock.TotalMilliseconds < READ_WAIT)
                Thread.Sleep(1);
            if (available == 0)
                return 0;

            // Never asks for more than is queued or than the caller has room for: 10 queued bytes
            // with a _count of 1024 read 10.
            byte[] data = new byte[Math.Min(_count, (int)available)];
            uint read;
            m_ftdi.Read(data, out read);
            // Copies just the count the device reports as read, placing it at the caller's offset.
            Buffer.BlockCopy(data, 0, _buffer, _offset, (int)read);
            return (int)read;
        }

        public override void Write(byte[] _buffer, int _offset, int _count)
        {
            byte[] data = new byte[_count];
            Buffer.BlockCopy(_buffer, _offset, data, 0, _count);
            uint written;
            m_ftdi.Write(data, out written);
        }

        protected override void Dispose(bool _disposing)
        {
            if (m_closeDevice)
                m_ftdi.Close();
            base.Dispose(_disposing);
        }
    }
}
