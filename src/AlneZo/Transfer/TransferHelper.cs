using System;
using System.IO;
using System.Threading;
using Sylelia;
using IntelHexCodec;
using IntelHexComm;
using IntelHexComm.Structures;

namespace AlneZo.Transfer
{
    //================================================================================
    /// <summary>
    ///   This class contains all functions to communicate with the device via the
    ///   command layer.</summary>
    //================================================================================
    public class TransferHelper
    {
        //==========================================================================
        // attributes:

        private IhexCommandLayer m_ihexCommandLayer;
        private IhexCommandFactory m_commandFactory;
        private IhexCodec m_ihexCodec;
        private Stream m_commStream;

        #region properties:

        public IhexCommandLayer IhexCommandLayer
        {
            get
            {
                return m_ihexCommandLayer;
            }
            set
            {
                m_ihexCommandLayer = value;
            }
        }

        public IhexCommandFactory CommandFactory
        {
            get
            {
                return m_commandFactory;
            }
            set
            {
                m_commandFactory = value;
            }
        }

        public IhexCodec IhexCodec
        {
            get
            {
                return m_ihexCodec;
            }
            set
            {
                m_ihexCodec = value;

                // Assigning a codec also switches the command layer at once, so the next command
                // sent uses it. The command layer must exist, which the constructor ensures.
                m_ihexCommandLayer.Codec = m_ihexCodec;
            }
        }

        public Stream CommStream
        {
            get
            {
                return m_commStream;
            }
            set
            {
                m_commStream = value;
            }
        }

        #endregion

        #region event delegates:

        public event EventHandler<TransferProgressEventArgs> TransferProgress;
        public event EventHandler<TransferFailedEventArgs> TransferFailed;
        public event EventHandler<TransferSuccessEventArgs> TransferSuccess;

        private delegate void OnDataReceiveStatus(object sender, DataReceiveStatusEventArgs e);

        #endregion

        //==========================================================================
        #region constructors:

        //--------------------------------------------------------------------------
        /// <summary>
        ///   Overload constructor. It takes the communication stream as parameter
        ///   and uses a intelhexcodec as the default codec to communicate with the
        ///   device.</summary>
        /// <param name="_communicationStream">
        ///   The stream to use in further communication.</param>
        //--------------------------------------------------------------------------
        public TransferHelper(Stream _communicationStream) : this(new IhexCodec(new Encoder(), new Decoder()), _communicationStream)
        {
        }

        //--------------------------------------------------------------------------
        /// <summary>
        ///   Overloaded constructor. Gets intelhex codec and communication stream as parameters.</summary>
        /// <param name="_ihexCodec">
        ///   The ihex codec to use.</param>
        /// <param name="_communicationStream">
        ///   The communication stream to use.</param>
        //--------------------------------------------------------------------------
        public TransferHelper(IhexCodec _ihexCodec, Stream _communicationStream)
        {
            m_commStream = _communicationStream;
            m_ihexCodec = _ihexCodec;

            // set up command layer and command factory:
            m_commandFactory = new IhexCommandFactory();
            // The command layer receives the same codec and stream, so later codec swaps through
            // the IhexCodec property stay in step.
            m_ihexCommandLayer = new IhexCommandLayer(_ihexCodec, _communicationStream);
        }

        #endregion

        #region event functions:

        //--------------------------------------------------------------------------
        /// <summary>
        ///   This function handles the sending of events regarding the progress
        ///   of a transfer and is solely used internally.</summary>
        /// <param name="_progress">
        ///   The progress in %.</param>
        /// <param name="_description">
        ///   A description of the current operation.</param>
        //--------------------------------------------------------------------------
        protected virtual void OnTransferProgress(int _progress, string _description)
        {
            if (TransferProgress != null)
            {
                TransferProgress(this, new TransferProgressEventArgs(_progress, _description));
            }
        }

        protected virtual void OnTransferFailed(string _reason)
        {
            if (TransferFailed != null)
            {
                TransferFailed(this, new TransferFailedEventArgs(_reason));
            }
        }

        protected virtual void OnTransferSuccess(int _bytesTransfered, PointerList? _ptrList)
        {
            if (TransferSuccess != null)
            {
                TransferSuccess(this, new TransferSuccessEventArgs(_bytesTransfered, _ptrList));
            }
        }

        #endregion

        //==========================================================================
        // main functions of the classes:

        //--------------------------------------------------------------------------
        /// <summary>
        ///   This function cancels an active transmission and ends the transfer.</summary>
        //--------------------------------------------------------------------------
        public void CancelTransfer()
        {
            // abort the message transmitting functions of the command layer:
            m_ihexCommandLayer.Abort();
        }

        //--------------------------------------------------------------------------
        /// <summary>
        ///   This functions cleans up after a successful or unsuccessful transfer has been
        ///   completed.</summary>
        //--------------------------------------------------------------------------
        public void Close()
        {
        }

        //--------------------------------------------------------------------------
        /// <summary>
        ///   This function sends the start of communication command so the device knows
        ///   that we want to communicate now.</summary>
        /// <returns>
        ///   True if the command has been acknowledged. false otherwise.</returns>
        //--------------------------------------------------------------------------
        public bool StartupCommunication()
        {
            ICommand command = m_commandFactory.CreateSOCCommand();

            // Returns false both on a missing or wrong ack and on a cancel.
            return m_ihexCommandLayer.SendCommandReceiveAck(command);
        }

        public void FinishCommunication()
        {
            ICommand cmd = m_commandFactory.CreateEOCCommand();

            // The ack result is deliberately not returned; callers treat ending the communication
            // as best-effort.
            m_ihexCommandLayer.SendCommandReceiveAck(cmd);
        }

        //--------------------------------------------------------------------------
        /// <summary>
        ///   This function reads out the pointer list from the device.</summary>
        /// <param name="_ptrList">
        ///   Out parameter: Will contain the pointerlist.</param>
        /// <returns>
        ///   True if the command has been successful. false otherwise.</returns>
        //--------------------------------------------------------------------------
        public bool ReadPtrList(out PointerList _ptrList)
        {
            ICommand cmdReadPtr = m_commandFactory.CreateReadPtrListCommand();

            // buffer to hold received data:
            byte[] buffer = new byte[200];

            // receive the pointers:
            int bytesReceived = 0;
            if (!m_ihexCommandLayer.SendCommandReceiveData(cmdReadPtr, buffer, out bytesReceived))
            {
                _ptrList = new PointerList();
                return false;
            }

            // A short answer is treated as failure instead of building the struct from partly
            // stale buffer contents.
            if (bytesReceived < Utils.size_of<PointerList>.Size)
            {
                _ptrList = new PointerList();
                return false;
            }

            // The struct is built from the start of the buffer; any bytes past its size are
            // ignored.
            _ptrList = Utils.buffer_to_struct<PointerList>(buffer);
            return true;
        }

        //--------------------------------------------------------------------------
        /// <summary>
        ///   This function clears the flash pages at the specified address. since every
        ///   command can only handle one flash page, this has to be done for every flash
        ///   page needing change.</summary>
        /// <param name="_kdfAddress">
        ///   The start address of the first flash page.</param>
        /// <param name="_kdfLength">
        ///   The length of the section to delete (in bytes).</param>
        /// <returns>
        ///   True if all commands have been acknowledged. False otherwise.</returns>
        //--------------------------------------------------------------------------
        public bool ClearFlashPages(uint _kdfAddress, int _kdfLength)
        {
            // the special flash clear command takes the page address in bits 23...16.
            // the address 0x110000 e.g. will delete only the page 0x11:
            _kdfAddress = _kdfAddress >> 16;
            // The length is rounded up to whole 64 KB pages, so a length of 0x18000 clears two
            // pages.
            _kdfLength = (_kdfLength + 0xFFFF) >> 16;

            // The loop tests with !=, so maxAddress must never be below the start. That holds
            // while the length is not negative.
            uint maxAddress = (uint) (_kdfAddress + _kdfLength);

            bool successful = true;

            int origTimeout = m_ihexCommandLayer.Timeout;
            // Erasing a page takes far longer than a normal command, so the timeout is raised to
            // 8.5 s and restored afterwards, on failure too.
            m_ihexCommandLayer.Timeout = 8500;
            // clear every single page:
            for (uint address = _kdfAddress; address != maxAddress; address++)
            {
                // The percentage covers the pages erased so far, 0 to below 100. It never reaches
                // 100 because erasing is only one step of the transfer.
                OnTransferProgress((int) ((address - _kdfAddress)*100/(maxAddress - _kdfAddress)), string.Format(MainWindow._Text("Lösche Flash-Seite: {0}"), address)); // at least don't say 99% at the end because actually we aren't at all, only the erase process finished

                // The page number is shifted back into bits 23..16. For example, page 0x11 becomes
                // address 0x110000.
                ICommand eraseCommand = m_commandFactory.CreateClearFlashCommand(DeviceCode.STD, MemSelector.FLASH, address << 16);

                if (!m_ihexCommandLayer.SendCommandReceiveAck(eraseCommand))
                {
                    successful = false;
                    break;
                }
            }
            m_ihexCommandLayer.Timeout = origTimeout;

            return successful;
        }

        //--------------------------------------------------------------------------
        /// <summary>
        ///   This function transfers data to the device via a sequence of commands.</summary>
        /// <param name="_address">
        ///   The destination address for storage in the device.</param>
        /// <param name="_memSelector">
        ///   The memory selector.</param>
        /// <param name="_data">
        ///   The actual data to transfer.</param>
        /// <param name="_bytesTransfered">
        ///   Out parameter that will contain the number of bytes transfered during the
        ///   call of this function.</param>
        /// <returns>
        ///   True if commands were acknowledged correctly, false otherwise.</returns>
        //--------------------------------------------------------------------------
        public bool SendData(uint _address, byte _memSelector, byte[] _data, out int _bytesTransfered)
        {
            _bytesTransfered = 0;

            // select memory to use:
            ICommand command = m_commandFactory.CreateMemSelectorCommand(DeviceCode.STD, (MemSelector) _memSelector);

            // The memory selector has to be acknowledged before any base address or write command
            // takes effect.
            if (!m_ihexCommandLayer.SendCommandReceiveAck(command))
                return false;

            int processedData = 0;
            int progress = 0;
            bool firstCommand = true;
            int errors = 0;
            int lc = 0;

            // send split msg in pieces of 64 bytes:
            do
            {
                // An empty _data gives a division by zero here, because the do loop always runs at
                // least once.
                progress = processedData*100/_data.Length;
                // send address command?:
                if (firstCommand)
                {
                    // send base address command:
                    var cmdAdr = (uint)(_address + processedData);
                    // Only the upper 16 bits go into the base address. Write commands carry the
                    // lower 16 bits, so this must be resent whenever a chunk crosses a 64 KB
                    // boundary.
                    command = m_commandFactory.CreateBaseAddressCommand(DeviceCode.STD, Utils.hi_word(cmdAdr));

                    if (!m_ihexCommandLayer.SendCommandReceiveAck(command))
                        return false;

                    firstCommand = false;
                }

                // Chunks hold at most 64 bytes; the last one holds whatever is left.
                int dataLen = Math.Min(_data.Length - processedData, 64);

                // the device wraps around automatically at 64 kbytes if writing to flash. this code detects the wrap around:
                if ((_address + processedData + dataLen) >= ((_address + processedData) | 0xffff) + 1)
                {
                    // The chunk is cut at the next 64 KB boundary. For example, with address
                    // 0xFFE0 and 64 bytes, (0xFFE0|0xFFFF)+1 = 0x10000, so 32 bytes are sent and
                    // the next chunk starts with a new base address.
                    dataLen = (int) (((_address + processedData) | 0xffff) + 1 - (_address + processedData));
                    // now send a new base address command because data is wrapping around next time:
                    firstCommand = true;
                }

                if (dataLen <= 0) break;

                var data = new byte[dataLen];
                Buffer.BlockCopy(_data, processedData, data, 0, dataLen);

                // create write command for the current data set:
                var sendadr = (ushort) (Utils.lo_word(_address) + processedData);
                // The low word is cast to ushort, so sendadr wraps within the current 64 KB
                // window. This matches the base address sent above.
                OnTransferProgress(progress, string.Format(MainWindow._Text("Schreibe Adresse: 0x{0:X4}, Sendefehler: {1}"), sendadr, errors));
                // Each chunk is tried at most twice. After a failed write, the memory selector and
                // base address are sent again, because the device state after the failure is
                // unknown.
                for (lc = 0; lc < 2; lc++)
                {
                    command = m_commandFactory.CreateWriteCommand(sendadr, data);

                    // send it:
                    if (!m_ihexCommandLayer.SendCommandReceiveAck(command))
                    {
                        errors++;
                        // refresh memory selector and base address:
                        command = m_commandFactory.CreateMemSelectorCommand(DeviceCode.STD, (MemSelector) _memSelector);
                        if (!m_ihexCommandLayer.SendCommandReceiveAck(command))
                        {
                            return false;
                        }
                        // send base address command:
                        var cmdAdr = (uint) (_address + processedData);
                        command = m_commandFactory.CreateBaseAddressCommand(DeviceCode.STD, Utils.hi_word(cmdAdr));

                        if (!m_ihexCommandLayer.SendCommandReceiveAck(command))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Resetting lc to 0 marks success; a nonzero lc after the loop means both
                        // tries failed.
                        lc = 0;
                        break;
                    }
                }

                if (lc > 0)
                {
                    return false;
                }

                // increment the progress variable for the callback:
                processedData += dataLen;
                _bytesTransfered += dataLen;
            } while (processedData < _data.Length);

            // send eof command since this command defines the end of the transfer:
            ICommand eofCommand = m_commandFactory.CreateEOFCommand();

            // The transfer only counts as complete once the EOF record is acknowledged, even when
            // all chunks were accepted.
            if (!m_ihexCommandLayer.SendCommandReceiveAck(eofCommand))
                return false;

            return true;
        }

        //--------------------------------------------------------------------------
        /// <summary>
        ///   This function reads a specified amount of bytes from the devic, starting
        ///   from the specified address and using the specified memory selector.</summary>
        /// <param name="_address">
        ///   The address where to start reading.</param>
        /// <param name="_dataSize">
        ///   The amount of data toread.</param>
        /// <param name="_memSelector">
        ///   The memory selector to use.</param>
        /// <param name="_data">
        ///   Out parameter: Will contain the read data</param>
        /// <param name="_bytesReceived">
        ///   Out parameter: Will contain the number of bytes read</param>
        /// <returns>
        ///   False on usage error, true otherwise.</returns>
        //--------------------------------------------------------------------------
        public bool ReceiveData(uint _address, uint _dataSize, byte _memSelector, out byte[] _data, out int _bytesReceived)
        {
            // fill output variables with default values:
            _data = new byte[_dataSize];
            // _data is allocated at full size up front, so on failure the caller gets a
            // zero-filled buffer of _dataSize bytes.
            _bytesReceived = 0;
            uint currentPage = 0;

            // this function will be called whenever a page has been received (automatically by the codec):
            OnDataReceiveStatus receiveStatusHandler = delegate(object sender, DataReceiveStatusEventArgs e)
                                         {
                                             // calculate progress in percent:
                                             int progress = (int) (((currentPage + e.Address))*100/_dataSize);
                                             // The progress value is clamped, since the page
                                             // offset plus the address the codec reports may
                                             // exceed _dataSize.
                                             progress = Math.Min(progress, 100);

                                             OnTransferProgress(progress, string.Format(MainWindow._Text("Empfange Adresse: 0x{0:X4}"), e.Address));
                                         };
            // This handler must be removed on every exit path, as done below. Otherwise later
            // transfers on the same command layer would keep reporting through it.
            m_ihexCommandLayer.DataReceiveStatus += receiveStatusHandler.Invoke;

            OnTransferProgress(0, MainWindow._Text("Empfange KDF-Daten"));

            // select the choosen memory:
            ICommand memSelectorCommand = m_commandFactory.CreateMemSelectorCommand(DeviceCode.STD, (MemSelector) _memSelector);

            if (!m_ihexCommandLayer.SendCommandReceiveAck(memSelectorCommand))
            {
                m_ihexCommandLayer.DataReceiveStatus -= receiveStatusHandler.Invoke;
                return false;
            }

            // calculate the number of readout operations:
            int currentIndex = 0;
            // This is the number of 64 KB pages, rounded up. For example, 0x18000 bytes gives 2
            // reads: 0x10000 and then 0x8000.
            int numberOfPages = (int) (_dataSize/0x10000 + (_dataSize%0x10000 == 0 ? 0 : 1));

            // readout the record operation one by one, for every flash page:
            var receiveBuffer = new byte[0x10000];

            for (int page = 0; page < numberOfPages; page++)
            {
                currentPage = (uint) (page << 16);

                // Each read starts one 64 KB page further on and moves by the page size,
                // independent of how many bytes the device returned.
                uint readAdr = _address + currentPage; // increment the address by one flash page with every loop
                uint readCount = (uint) Math.Min(_dataSize - page*0x10000, 0x10000);

                // create current read command:
                ICommand readCommand = m_commandFactory.CreateReadCommand(readAdr, readCount);

                var numBytes = 0;

                if (!m_ihexCommandLayer.SendCommandReceiveData(readCommand, receiveBuffer, out numBytes))
                {
                    m_ihexCommandLayer.DataReceiveStatus -= receiveStatusHandler.Invoke;
                    return false;
                }

                // save to result array:
                numBytes = Math.Min(numBytes, _data.Length - currentIndex);
                Buffer.BlockCopy(receiveBuffer, 0, _data, currentIndex, numBytes);

                currentIndex += numBytes;
                _bytesReceived = _bytesReceived + numBytes;
            }

            m_ihexCommandLayer.DataReceiveStatus -= receiveStatusHandler.Invoke;

            return true;
        }

        public bool SendSpecialBootloaderCommand()
        {
            // select memory to use:
            ICommand command = m_commandFactory.CreateMemSelectorCommand(DeviceCode.STD, MemSelector.BOOT);

            if (!m_ihexCommandLayer.SendCommandReceiveAck(command))
                return false;

            // The memory selector was set to BOOT just above; this write must follow it so that it
            // goes to that memory.
            command = m_commandFactory.CreateWriteCommand(0x8839, new byte[] {0x55, 0x08, 0x71, 0xEE, 0x6C, 0x00, 0x00, 0x99, 0x00, 0x00, 0x00, 0x00, 0x00, 0x3F});
            if (!m_ihexCommandLayer.SendCommandReceiveAck(command))
                return false;

            return true;
        }

        public bool SendResetCommand()
        {
            // The jump restarts the device, so no ack is expected.
            ICommand resetCommand = m_commandFactory.CreateJumpCommand();

            // it is not necessary to have an ack for this command, therefore use the other send function:
            return m_ihexCommandLayer.SendCommandWithoutAck(resetCommand);
        }

        public bool SendF2Command()
        {
            var cmd = new IhexRecord(0, (CommandCode) 0xF2, null);
            return m_ihexCommandLayer.SendCommandReceiveAck(cmd);
        }

        public bool SendDeleteKdfPointerCommand()
        {
            ICommand cmd = m_commandFactory.CreateDeleteKdPointerCommand();

            return m_ihexCommandLayer.SendCommandReceiveAck(cmd);
        }

        public bool SendKaltstartCommand()
        {
            var cmd = new IhexRecord(0, (CommandCode) 0xF7, null);
            return m_ihexCommandLayer.SendCommandReceiveAck(cmd);
        }

        //--------------------------------------------------------------------------
        /// <summary>
        ///   This function sends a intelhex file line to the device and expects and
        ///   acknowledgement.</summary>
        /// <param name="_recordAsString">
        ///   The ihex hex file line.</param>
        /// <returns>
        ///   True if the command has been correctly acknowledged. False otherwise.</returns>
        //--------------------------------------------------------------------------
        public bool SendHexString(string _recordAsString)
        {
            ICommand hexLineCommand = m_commandFactory.CreateHexLineCommand(_recordAsString);

            return m_ihexCommandLayer.SendCommandReceiveAck(hexLineCommand);
        }

        public bool WaitOrCancel(int _delay)
        {
            // Returns false when the cancel event was set during the wait, and true after the full
            // delay passes.
            return !m_ihexCommandLayer.CancelEvent.WaitOne(_delay, false);
        }
    }
}
