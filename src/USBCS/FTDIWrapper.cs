/*
 * Exposes the native FTD2XX USB driver library through one managed object that holds at most one
 * open device handle at a time. Callers enumerate attached devices with ListDevices, open one by
 * index, serial, description or location, then configure and move data through the same stored
 * handle until Close zeroes it. Every public method takes the same instance lock before touching
 * the handle, so calls from different threads run one at a time. Each native status passes through
 * errorToException, which turns FT_OK into true and any known failure code into a thrown
 * FTDIWrapper.Exception that carries the status.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace USBCS
{
	/// <summary>
	/// Managed C# test wrapper for the FTD2XX.DLL. Note that the methods on FTD2XX.DLL are
	/// wrapped in the managed object with methods of the same name, e.g. FT_Open,
	/// FT_Close, FT_Read, FT_Write.
	/// </summary>
	public class FTDIWrapper
	{
		/// <summary>
		/// Inside FTDIWrapper this nested type hides System.Exception, so code in this class must
		/// write System.Exception in full to mean the base type, as IsOpen does in its catch
		/// clause.
		/// </summary>
		public class Exception : System.Exception
		{
			/// <summary>
			/// The native status that caused the failure, so callers can branch on the code instead
			/// of parsing the message text.
			/// </summary>
			private FT_STATUS status;
			public FT_STATUS Status { get { return status; } set { status = value; } }
			/// <summary>
			/// Built only by errorToException, which passes the status together with its name minus
			/// the FT_ prefix, e.g. FT_IO_ERROR with the message "IO_ERROR".
			/// </summary>
			public Exception(FT_STATUS _status, string _message) : base(_message) { status = _status; }
		}

		#region Constants

		/// <summary>
		/// Baud constants hold the literal bit rate, so SetBaudRate also accepts any other UInt32
		/// and leaves it to the driver to reject an unsupported rate.
		/// </summary>
		public const UInt32 FT_BAUD_300 = 300;
		public const UInt32 FT_BAUD_600 = 600;
		public const UInt32 FT_BAUD_1200 = 1200;
		public const UInt32 FT_BAUD_2400 = 2400;
		public const UInt32 FT_BAUD_4800 = 4800;
		public const UInt32 FT_BAUD_9600 = 9600;
		public const UInt32 FT_BAUD_14400 = 14400;
		public const UInt32 FT_BAUD_19200 = 19200;
		public const UInt32 FT_BAUD_38400 = 38400;
		public const UInt32 FT_BAUD_57600 = 57600;
		public const UInt32 FT_BAUD_115200 = 115200;
		public const UInt32 FT_BAUD_230400 = 230400;
		public const UInt32 FT_BAUD_460800 = 460800;
		public const UInt32 FT_BAUD_921600 = 921600;

		/// <summary>
		/// These flags select the FT_ListDevices mode and are ORed with an FT_OPEN_BY value, e.g.
		/// FT_LIST_BY_INDEX | FT_OPEN_BY_SERIAL_NUMBER = 0x40000001 asks for the serial string of
		/// one indexed device.
		/// </summary>
		public const UInt32 FT_LIST_NUMBER_ONLY = 0x80000000;
		public const UInt32 FT_LIST_BY_INDEX = 0x40000000;
		public const UInt32 FT_LIST_ALL = 0x20000000;

		/// <summary>
		/// Passed as dwFlags to FT_OpenEx to say how its first argument is to be read, and reused
		/// in ListDevices to pick which string is returned.
		/// </summary>
		public const UInt32 FT_OPEN_BY_SERIAL_NUMBER = 1;
		public const UInt32 FT_OPEN_BY_DESCRIPTION = 2;
		public const UInt32 FT_OPEN_BY_LOCATION = 4;

		/// <summary>
		/// Word length constants equal the bit count, unlike the stop-bit codes below.
		/// </summary>
		public const byte FT_BITS_8 = 8;
		public const byte FT_BITS_7 = 7;
		public const byte FT_BITS_6 = 6;
		public const byte FT_BITS_5 = 5;
		
		/// <summary>
		/// Stop-bit values are codes rather than counts: 0 means one stop bit, 1 means one and a
		/// half, 2 means two.
		/// </summary>
		public const byte FT_STOP_BITS_1 = 0;
		public const byte FT_STOP_BITS_1_5 = 1;
		public const byte FT_STOP_BITS_2 = 2;
		
		public const byte FT_PARITY_NONE = 0;
		public const byte FT_PARITY_ODD = 1;
		public const byte FT_PARITY_EVEN = 2;
		public const byte FT_PARITY_MARK = 3;
		public const byte FT_PARITY_SPACE = 4;
		
		/// <summary>
		/// SetFlowControl takes a char, the 16-bit C# type, so these UInt16 values need a cast,
		/// e.g. (char)FT_FLOW_RTS_CTS.
		/// </summary>
		public const UInt16 FT_FLOW_NONE = 0x0000;
		public const UInt16 FT_FLOW_RTS_CTS = 0x0100;
		public const UInt16 FT_FLOW_DTR_DSR = 0x0200;
		public const UInt16 FT_FLOW_XON_XOFF = 0x0400;
		
		/// <summary>
		/// The purge flags are separate bits and can be combined: FT_PURGE_RX | FT_PURGE_TX = 3
		/// clears both queues in one Purge call.
		/// </summary>
		public const byte FT_PURGE_RX = 1;
		public const byte FT_PURGE_TX = 2;

		/// <summary>
		/// Bits for the event mask of SetEventNotification; FT_EVENT_RXCHAR | FT_EVENT_MODEM_STATUS
		/// = 3 asks for both kinds of event.
		/// </summary>
		public const UInt32 FT_EVENT_RXCHAR = 1;
		public const UInt32 FT_EVENT_MODEM_STATUS = 2;
		
		#endregion

		#region Enums

		/// <summary>
		/// The native functions return this enum directly, so members must keep their order and
		/// numbering from 0; inserting or reordering a member would shift every mapped status and
		/// break errorToException.
		/// </summary>
		public enum FT_STATUS
		{
			FT_OK = 0,
			FT_INVALID_HANDLE,
			FT_DEVICE_NOT_FOUND,
			FT_DEVICE_NOT_OPENED,
			FT_IO_ERROR,
			FT_INSUFFICIENT_RESOURCES,
			FT_INVALID_PARAMETER,
			FT_INVALID_BAUD_RATE,
			FT_DEVICE_NOT_OPENED_FOR_ERASE,
			FT_DEVICE_NOT_OPENED_FOR_WRITE,
			FT_FAILED_TO_WRITE_DEVICE,
			FT_EEPROM_READ_FAILED,
			FT_EEPROM_WRITE_FAILED,
			FT_EEPROM_ERASE_FAILED,
			FT_EEPROM_NOT_PRESENT,
			FT_EEPROM_NOT_PROGRAMMED,
			FT_INVALID_ARGS,
			FT_NOT_SUPPORTED,
			FT_OTHER_ERROR
		};

		#endregion

		#region DLL Import
		/// <summary>
		/// Count overload: with FT_LIST_NUMBER_ONLY the driver writes the number of attached
		/// devices into pvArg1.
		/// </summary>
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_ListDevices(ref IntPtr pvArg1, IntPtr pvArg2, UInt32 dwFlags);
		/// <summary>
		/// Lookup overload: pvArg1 carries the device index by value and the driver writes the
		/// requested string into the StringBuilder.
		/// </summary>
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_ListDevices(UInt32 pvArg1, StringBuilder pvArg2, UInt32 dwFlags);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_Open(UInt32 uiPort, ref FT_HANDLE ftHandle);
		/// <summary>
		/// Location overload: the location number travels in the pointer-sized argument itself
		/// rather than pointing at memory.
		/// </summary>
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_OpenEx(IntPtr pvArg1, UInt32 dwFlags, ref FT_HANDLE ftHandle);
		/// <summary>
		/// String overload used for both serial number and description; dwFlags tells the driver
		/// which one the string is.
		/// </summary>
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_OpenEx(string pvArg1, UInt32 dwFlags, ref FT_HANDLE ftHandle);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_Close(FT_HANDLE ftHandle);

		/// <summary>
		/// [Out] makes the marshaller copy the bytes the driver wrote back into the managed array.
		/// </summary>
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_Read(FT_HANDLE ftHandle, [Out] byte[] lpBuffer, UInt32 dwBytesToRead, out UInt32 lpdwBytesReturned);

		/// <summary>
		/// No [Out] here, so the buffer is only marshalled toward the driver.
		/// </summary>
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_Write(FT_HANDLE ftHandle, byte[] lpBuffer, UInt32 dwBytesToRead, out UInt32 lpdwBytesWritten);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_SetBaudRate(FT_HANDLE ftHandle, UInt32 dwBaudRate);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_SetDataCharacteristics(FT_HANDLE ftHandle, byte uWordLength, byte uStopBits, byte uParity);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_SetFlowControl(FT_HANDLE ftHandle, char usFlowControl, byte uXon, byte uXoff);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_SetDtr(FT_HANDLE ftHandle);
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_ClrDtr(FT_HANDLE ftHandle);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_SetRts(FT_HANDLE ftHandle);
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_ClrRts(FT_HANDLE ftHandle);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_GetModemStatus(FT_HANDLE ftHandle, out UInt32 lpdwModemStatus);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_SetChars(FT_HANDLE ftHandle, byte uEventCh, byte uEventChEn, byte uErrorCh, byte uErrorChEn);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_Purge(FT_HANDLE ftHandle, UInt32 dwMask);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_SetTimeouts(FT_HANDLE ftHandle, UInt32 dwReadTimeout, UInt32 dwWriteTimeout);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_GetQueueStatus(FT_HANDLE ftHandle, out UInt32 lpdwAmountInRxQueue);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_SetBreakOn(FT_HANDLE ftHandle);
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_SetBreakOff(FT_HANDLE ftHandle);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_GetStatus(FT_HANDLE ftHandle, out UInt32 lpdwAmountInRxQueue, out UInt32 lpdwAmountInTxQueue, out UInt32 lpdwEventStatus);

		/// <summary>
		/// The driver signals the given wait handle when an event in dwEventMask occurs.
		/// </summary>
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_SetEventNotification(FT_HANDLE ftHandle, UInt32 dwEventMask, SafeWaitHandle pvArg);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_ResetDevice(FT_HANDLE ftHandle);
		
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_SetDivisor(FT_HANDLE ftHandle, char usDivisor);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_GetLatencyTimer(FT_HANDLE ftHandle, out byte pucTimer);
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_SetLatencyTimer(FT_HANDLE ftHandle, byte ucTimer);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_GetBitMode(FT_HANDLE ftHandle, out byte pucMode);
		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_SetBitMode(FT_HANDLE ftHandle, byte ucMask, byte ucEnable);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_SetUSBParameters(FT_HANDLE ftHandle, UInt32 dwInTransferSize, UInt32 dwOutTransferSize);

		[DllImport("FTD2XX.dll")]
		private static extern FT_STATUS FT_ResetPort(FT_HANDLE ftHandle);
		#endregion

		/// <summary>
		/// Holds the native handle as a 32-bit value; 0 is what this class treats as "not open",
		/// which is also the default state of a new instance.
		/// </summary>
		private struct FT_HANDLE
		{
			public UInt32 value;
		}

		/// <summary>
		/// The single handle shared by every method; the open calls overwrite it through ref and
		/// Close resets it to 0.
		/// </summary>
		private FT_HANDLE m_handle;

		// used to protect the handle from multithreaded access
		private object m_sync = new object();

		/// <summary>
		/// Constructor.
		/// </summary>
		public FTDIWrapper()
		{
		}

		#region FTDI API

		/// <summary>
		/// Appends one entry per device whose serial and description both resolve; it returns true
		/// even when the count call fails, in which case the list is left unchanged.
		/// </summary>
		public bool ListDevices(List<DeviceInfo> _deviceList)
		{
			lock (m_sync)
			{
				IntPtr pvArg;
				FT_STATUS ftStatus;

				pvArg = IntPtr.Zero;
				// First call only counts devices; the count comes back through pvArg rather than a
				// buffer.
				ftStatus = FT_ListDevices(ref pvArg, IntPtr.Zero, FT_LIST_NUMBER_ONLY);
				int numDevs = pvArg.ToInt32();

				if (ftStatus == FT_STATUS.FT_OK)
				{
					// One 64-character buffer is reused for every lookup, so each string is copied
					// out with ToString before the next call overwrites it.
					StringBuilder oOutput = new StringBuilder(64);
					for (uint i = 0; i < numDevs; i++)
					{
						DeviceInfo device = new DeviceInfo("", "");
						// A device whose serial lookup fails is skipped entirely, and one whose
						// description lookup fails below is dropped after its serial was read.
						ftStatus = FT_ListDevices(i, oOutput, FT_LIST_BY_INDEX | FT_OPEN_BY_SERIAL_NUMBER);
						if (ftStatus == FT_STATUS.FT_OK)
							device.Serial = oOutput.ToString();
						else
							continue;

						ftStatus = FT_ListDevices(i, oOutput, FT_LIST_BY_INDEX | FT_OPEN_BY_DESCRIPTION);
						if (ftStatus == FT_STATUS.FT_OK)
						{
							device.Description = oOutput.ToString();
							_deviceList.Add(device);
						}
					}
				}

				return true;
			}
		}
		
		/// <summary>
		/// Test if port is open.
		/// </summary>
		public bool IsOpen()
		{
			lock (m_sync)
			{
				// A zero handle means no open call succeeded or Close has run, so the probe below
				// is skipped.
				if (m_handle.value != 0)
				{
					try
					{
						byte mode;
						
						// Probes the handle with a harmless query; GetBitMode takes the same lock
						// again, which is allowed because C# locks are reentrant on one thread.
						if (GetBitMode(out mode))
							return true;
					}
					catch (System.Exception )
					{
					}
				}
				
				// Reached when the handle is zero or the probe threw, since every failing status
				// becomes an exception that is swallowed above.
				return false;
			}
		}
		
		/// <summary>
		/// Open the FTDI usb connection specified by the port index <paramref name="_port"/>.
		/// </summary>
		public bool Open(uint _port)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				// The driver writes the new handle into m_handle; on failure errorToException
				// throws instead of returning.
				ftStatus = FT_Open(_port, ref m_handle);

				return errorToException(ftStatus);
			}
		}

		/// <summary>
		/// Open the FTDI usb connection specified by the unique serial string <paramref name="_serial"/>.
		/// </summary>
		public bool OpenSerial(string _serial)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_OpenEx(_serial, FT_OPEN_BY_SERIAL_NUMBER, ref m_handle);

				return errorToException(ftStatus);
			}
		}

		/// <summary>
		/// Open the FTDI usb connection specified by the description string (e.g. the device name) <paramref name="_description"/>.
		/// </summary>
		public bool OpenDescription(string _description)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_OpenEx(_description, FT_OPEN_BY_DESCRIPTION, ref m_handle);

				return errorToException(ftStatus);
			}
		}

		/// <summary>
		/// Open the FTDI usb connection specified by the location <paramref name="_location"/>.
		/// </summary>
		public bool OpenLocation(int _location)
		{
			lock (m_sync)
			{
				IntPtr pvArg;
				FT_STATUS ftStatus;

				// For example, location 0x1234 becomes an IntPtr holding 0x1234, matching the
				// location overload of FT_OpenEx.
				pvArg = new IntPtr(_location);
				ftStatus = FT_OpenEx(pvArg, FT_OPEN_BY_LOCATION, ref m_handle);

				return errorToException(ftStatus);
			}
		}

		/// <summary>
		/// Close the FTDI usb connection.
		/// </summary>
		public bool Close()
		{
			lock (m_sync)
			{
				// Closing with no handle is a no-op that returns true, so Close may be called
				// repeatedly.
				if (m_handle.value != 0)
				{
					FT_STATUS ftStatus;

					ftStatus = FT_Close(m_handle);
					// The handle is cleared before the status is checked, so even when FT_Close
					// fails and an exception is thrown, later calls see the instance as closed.
					m_handle.value = 0;

					return errorToException(ftStatus);
				}

				return true;
			}
		}

		/// <summary>
		/// Attempts to read <paramref name="_buffer"/>.Length bytes.
		/// After calling this method, the reference <paramref name="_bytesReturned"/> will
		/// contain the number of bytes read.
		/// </summary>
		public bool Read(byte[] _buffer, out UInt32 _bytesReturned)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				// Asks for exactly _buffer.Length bytes; _bytesReturned can be smaller, so callers
				// must use it rather than the array length. A null buffer throws on .Length before
				// the driver is called.
				ftStatus = FT_Read(m_handle, _buffer, (UInt32)_buffer.Length, out _bytesReturned);

				return errorToException(ftStatus);
			}
		}

		/// <summary>
		/// Attempts to write <paramref name="_buffer"/>.Length bytes.
		/// After calling this method, the reference <paramref name="_bytesWritten"/>
		/// will contain the number of bytes written.
		/// </summary>
		public bool Write(byte[] _buffer, out UInt32 _bytesWritten)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;
				// Only _bytesWritten tells how much of the buffer the driver accepted, which may
				// be less than its length.
				ftStatus = FT_Write(m_handle, _buffer, (UInt32)_buffer.Length, out _bytesWritten);

		        return errorToException(ftStatus);
			}
		}

	    /// <summary>
	    /// Like every wrapper below, this passes the stored handle straight to the driver and
	    /// returns true on FT_OK; any known failure status, such as FT_INVALID_BAUD_RATE, is thrown
	    /// as FTDIWrapper.Exception.
	    /// </summary>
	    public bool SetBaudRate(UInt32 _baudRate)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

                ftStatus = FT_SetBaudRate(m_handle, _baudRate);

				return errorToException(ftStatus);
			}
		}

		public bool SetDataCharacteristics(byte _wordLength, byte _stopBits, byte _parity)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_SetDataCharacteristics(m_handle, _wordLength, _stopBits, _parity);

				return errorToException(ftStatus);
			}
		}

		/// <summary>
		/// _flowControl takes one of the FT_FLOW values cast to char; _xon and _xoff are the bytes
		/// passed along with it.
		/// </summary>
		public bool SetFlowControl(char _flowControl, byte _xon, byte _xoff)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_SetFlowControl(m_handle, _flowControl, _xon, _xoff);

				return errorToException(ftStatus);
			}
		}

		public bool SetDtr()
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_SetDtr(m_handle);

				return errorToException(ftStatus);
			}
		}

		public bool ClrDtr()
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_ClrDtr(m_handle);

				return errorToException(ftStatus);
			}
		}
		public bool SetRts()
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_SetRts(m_handle);

				return errorToException(ftStatus);
			}
		}

		public bool ClrRts()
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_ClrRts(m_handle);

				return errorToException(ftStatus);
			}
		}

		/// <summary>
		/// _modemStatus is filled by the driver; its value is meaningful only when the call returns
		/// true.
		/// </summary>
		public bool GetModemStatus(out UInt32 _modemStatus)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_GetModemStatus(m_handle, out _modemStatus);

				return errorToException(ftStatus);
			}
		}

		public bool SetChars(byte _eventCh, byte _eventChEn, byte _errorCh, byte _errorChEn)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_SetChars(m_handle, _eventCh, _eventChEn, _errorCh, _errorChEn);

				return errorToException(ftStatus);
			}
		}

		/// <summary>
		/// _mask is a combination of FT_PURGE_RX and FT_PURGE_TX.
		/// </summary>
		public bool Purge(UInt32 _mask)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_Purge(m_handle, _mask);

				return errorToException(ftStatus);
			}
		}

		/// <summary>
		/// Both timeouts are forwarded unchanged to the driver together with the stored handle.
		/// </summary>
		public bool SetTimeouts(UInt32 _readTimeout, UInt32 _writeTimeout)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_SetTimeouts(m_handle, _readTimeout, _writeTimeout);

				return errorToException(ftStatus);
			}
		}

		/// <summary>
		/// Reports how many received bytes are waiting, which lets a caller size the buffer for
		/// Read to avoid waiting for more.
		/// </summary>
		public bool GetQueueStatus(out UInt32 _amountInRxQueue)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_GetQueueStatus(m_handle, out _amountInRxQueue);

				return errorToException(ftStatus);
			}
		}

		public bool SetBreakOn()
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_SetBreakOn(m_handle);

				return errorToException(ftStatus);
			}
		}
		public bool SetBreakOff()
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_SetBreakOff(m_handle);

				return errorToException(ftStatus);
			}
		}

		/// <summary>
		/// One call returns receive and transmit queue sizes plus the current event bits.
		/// </summary>
		public bool GetStatus(out UInt32 _amountInRxQueue, out UInt32 _amountInTxQueue, out UInt32 _eventStatus)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_GetStatus(m_handle, out _amountInRxQueue, out _amountInTxQueue, out _eventStatus);

				return errorToException(ftStatus);
			}
		}

		/// <summary>
		/// The caller keeps ownership of _eventHandle and must keep it alive while notifications
		/// are wanted.
		/// </summary>
		public bool SetEventNotification(UInt32 _eventMask, SafeWaitHandle _eventHandle)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_SetEventNotification(m_handle, _eventMask, _eventHandle);

				return errorToException(ftStatus);
			}
		}

		public bool ResetDevice()
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_ResetDevice(m_handle);

				return errorToException(ftStatus);
			}
		}

		/// <summary>
		/// The divisor is passed as char, the 16-bit C# type.
		/// </summary>
		public bool SetDivisor(char _divisor)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_SetDivisor(m_handle, _divisor);

				return errorToException(ftStatus);
			}
		}

		public bool GetLatencyTimer(out byte _timer)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_GetLatencyTimer(m_handle, out _timer);

				return errorToException(ftStatus);
			}
		}

		public bool SetLatencyTimer(byte _timer)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_SetLatencyTimer(m_handle, _timer);

				return errorToException(ftStatus);
			}
		}

		/// <summary>
		/// Besides reporting the mode, this is the probe IsOpen uses to check that the handle still
		/// works.
		/// </summary>
		public bool GetBitMode(out byte _mode)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_GetBitMode(m_handle, out _mode);

				return errorToException(ftStatus);
			}
		}

		/// <summary>
		/// _mask and _enable are passed straight to the driver unchanged.
		/// </summary>
		public bool SetBitMode(byte _mask, byte _enable)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_SetBitMode(m_handle, _mask, _enable);

				return errorToException(ftStatus);
			}
		}

		/// <summary>
		/// Both transfer sizes are forwarded unchanged to the driver.
		/// </summary>
		public bool SetUSBParameters(UInt32 _inTransferSize, UInt32 _outTransferSize)
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_SetUSBParameters(m_handle, _inTransferSize, _outTransferSize);

				return errorToException(ftStatus);
			}
		}

		public bool ResetPort()
		{
			lock (m_sync)
			{
				FT_STATUS ftStatus;

				ftStatus = FT_ResetPort(m_handle);

				return errorToException(ftStatus);
			}
		}
		#endregion

		/// <summary>
		/// Maps a native status to the bool every public method returns: true for FT_OK, an
		/// exception carrying the status for each named failure. For example FT_DEVICE_NOT_FOUND
		/// (2) throws with message "DEVICE_NOT_FOUND".
		/// </summary>
		private bool errorToException(FT_STATUS _ftstatus)
		{
			switch (_ftstatus)
			{
				case FT_STATUS.FT_OK:
					return true;
				case FT_STATUS.FT_INVALID_HANDLE:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_INVALID_HANDLE, "INVALID_HANDLE");
				case FT_STATUS.FT_DEVICE_NOT_FOUND:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_DEVICE_NOT_FOUND, "DEVICE_NOT_FOUND");
				case FT_STATUS.FT_DEVICE_NOT_OPENED:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_DEVICE_NOT_OPENED, "DEVICE_NOT_OPENED");
				case FT_STATUS.FT_IO_ERROR:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_IO_ERROR, "IO_ERROR");
				case FT_STATUS.FT_INSUFFICIENT_RESOURCES:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_INSUFFICIENT_RESOURCES, "INSUFFICIENT_RESOURCES");
				case FT_STATUS.FT_INVALID_PARAMETER:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_INVALID_PARAMETER, "INVALID_PARAMETER");
				case FT_STATUS.FT_INVALID_BAUD_RATE:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_INVALID_BAUD_RATE, "INVALID_BAUD_RATE");
				case FT_STATUS.FT_DEVICE_NOT_OPENED_FOR_ERASE:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_DEVICE_NOT_OPENED_FOR_ERASE, "DEVICE_NOT_OPENED_FOR_ERASE");
				case FT_STATUS.FT_DEVICE_NOT_OPENED_FOR_WRITE:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_DEVICE_NOT_OPENED_FOR_WRITE, "DEVICE_NOT_OPENED_FOR_WRITE");
				case FT_STATUS.FT_FAILED_TO_WRITE_DEVICE:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_FAILED_TO_WRITE_DEVICE, "FAILED_TO_WRITE_DEVICE");
				case FT_STATUS.FT_EEPROM_READ_FAILED:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_EEPROM_READ_FAILED, "EEPROM_READ_FAILED");
				case FT_STATUS.FT_EEPROM_WRITE_FAILED:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_EEPROM_WRITE_FAILED, "EEPROM_WRITE_FAILED");
				case FT_STATUS.FT_EEPROM_ERASE_FAILED:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_EEPROM_ERASE_FAILED, "EEPROM_ERASE_FAILED");
				case FT_STATUS.FT_EEPROM_NOT_PRESENT:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_EEPROM_NOT_PRESENT, "EEPROM_NOT_PRESENT");
				case FT_STATUS.FT_EEPROM_NOT_PROGRAMMED:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_EEPROM_NOT_PROGRAMMED, "EEPROM_NOT_PROGRAMMED");
				case FT_STATUS.FT_INVALID_ARGS:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_INVALID_ARGS, "INVALID_ARGS");
				case FT_STATUS.FT_NOT_SUPPORTED:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_NOT_SUPPORTED, "NOT_SUPPORTED");
				case FT_STATUS.FT_OTHER_ERROR:
					throw new FTDIWrapper.Exception(FT_STATUS.FT_OTHER_ERROR, "OTHER_ERROR");
			}
			
			// Reached only for a numeric status with no enum member, such as 99 from the driver,
			// so callers see false rather than an exception.
			return false;
		}
	}
}
