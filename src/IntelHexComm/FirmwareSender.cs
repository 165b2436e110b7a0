using System;
using System.ComponentModel;
using System.IO;
using AlneZo;
using AlneZo.Transfer;
using Sylelia;
using IntelHexCodec;
using IntelHexComm.Structures;

namespace IntelHexComm
{
    //------------------------------------------------------------------------------
    /// <summary>
    ///   This class performs the download of the firmware.</summary>
    //===========================================================================
    public class FirmwareSender : BaseTransfer
    {
        //==========================================================================
        #region attributes:

        private Stream m_sourceStream;

        /// <summary>
        /// Two codecs are kept because the transfer switches between them: the Intel hex codec for
        /// commands and the line codec for passing raw hex file lines through during the firmware
        /// phase.
        /// </summary>
        private IhexCodec m_ihexCodec = new IhexCodec(new Encoder(), new Decoder());
        private HexLineCodec m_hexLineCodec = new HexLineCodec(new Encoder(), new Decoder());

        #endregion

        //==========================================================================
        #region constructor:

        public FirmwareSender(Stream _sourceStream, ISynchronizeInvoke _eventTarget, Stream _communicationStream) :
            base(null, _eventTarget, _communicationStream)
        {
            // The source stream is owned from here on: DoWork always closes it in its finally
            // block, on success and on every failure path.
            m_sourceStream = _sourceStream;
        }

        #endregion

        //==========================================================================
        // overrides:

        //--------------------------------------------------------------------------
        /// <summary>
        ///   This is the function that the background worker thread executes.</summary>
        /// <param name="e">
        ///   Task information.</param>
        //--------------------------------------------------------------------------
        protected override void DoWork(DoWorkEventArgs e)
        {
            TransferHelper xfer = TransferHelper;

            try
            {
                // open a streamreader at which we read the source file:
                StreamReader reader = new StreamReader(m_sourceStream);

                // Length requires a seekable source stream; the same Length is used later as the
                // divisor for progress, so an empty file must be rejected before that point.
                if (reader.BaseStream.Length <= 0)
                {
                    FireTransferFailed(MainWindow._Text("Die angegebene Datei enthält keine Daten!"));
                    return;
                }

                // select intel hex codec to do the communication:
                xfer.IhexCodec = m_ihexCodec;

                #region enter bootloader:

                FireTransferProgress(0, MainWindow._Text("Setze Gerät in den Bootloader..."));

                bool successful = false;

                // Up to three rounds of SOC, pointer list read, bootloader request and reset. The
                // loop only succeeds once the pointer list read fails, meaning the device stopped
                // answering as the application after a previous reset.
                for (int tries = 0; tries < 3; tries++)
                {
                    // A failed SOC aborts at once instead of using up the remaining tries.
                    if (!xfer.StartupCommunication())
                    {
                        FireTransferFailed(MainWindow._Text("Fehler beim Senden von SOC!"));
                        return;
                    }

                    PointerList ptrList;

                    // failing to read the pointer list means the device no longer answers as the application:
                    if (!xfer.ReadPtrList(out ptrList))
                    {
                        // A failed read that came from a user cancel must not count as being in
                        // the bootloader; the loop still exits and the check below reports the
                        // failure.
                        if (!xfer.IhexCommandLayer.UserCancel)
                            successful = true;

                        break; // ok, exit loop now
                    }

                    if (!xfer.SendSpecialBootloaderCommand())
                    {
                        FireTransferFailed(MainWindow._Text("Das Gerät konnte nicht in den Bootloader versetzt werden!"));
                        return;
                    }

                    // The reset is sent without waiting for an ack, so false here only means the
                    // send itself failed.
                    if (!xfer.SendResetCommand())
                    {
                        FireTransferFailed(MainWindow._Text("Das Gerät konnte nicht in den Bootloader versetzt werden!"));
                        return;
                    }

                    // This gives the device time to reset after the jump; a cancel during the wait
                    // ends the transfer.
                    if (!xfer.WaitOrCancel(3000))
                    {
                        FireTransferFailed(MainWindow._Text("Abbruch durch Nutzer"));
                        return;
                    }
                }

                // Reached both when the loop breaks after a cancel and when all three rounds end
                // with the device still answering as the application.
                if (!successful)
                {
                    FireTransferFailed(MainWindow._Text("Das Gerät konnte nicht in den Bootloader versetzt werden!"));
                    return;
                }

                // after the device was reset by the reset command, wait a little and then restart communicating
                // with the device. this is necessary since after the reset the bootloader has to first initialize.
                xfer.FinishCommunication();

                // The bootloader has to initialise before the next SOC. Dropping this wait makes
                // the SOC below fail.
                if (!xfer.WaitOrCancel(3000))
                {
                    FireTransferFailed(MainWindow._Text("Abbruch durch Nutzer"));
                    return;
                }
                #endregion

                #region load firmware into device:

                FireTransferProgress(0, MainWindow._Text("Starte die Kommunikation"));

                if (!xfer.StartupCommunication())
                {
                    FireTransferFailed(MainWindow._Text("Fehler beim Senden von SOC!"));
                    return;
                }

                // select line codec to exchange single hex file lines with the device:
                xfer.IhexCodec = m_hexLineCodec;

                // send every single firmware file line:
                int bytesTransfered = 0;

                // Each line is sent as read, without parsing. A blank line holds no record and is
                // not sent; a line too short for a record is sent, and the device refuses it.
                while (reader.Peek() >= 0)
                {
                    string line = reader.ReadLine();
                    if (line == null)
                        break;
                    if (line.Trim().Length == 0)
                        continue;

                    // update progress:
                    int progress = (int) (reader.BaseStream.Position*100/reader.BaseStream.Length);
                    // In an Intel hex record, chars 3..6 are the 16-bit load address, e.g.
                    // ":10C00000..." shows "0xC000".
                    FireTransferProgress(progress, string.Format(MainWindow._Text("Schreibe Adresse: ") + "0x{0}", line.PadRight(7).Substring(3, 4)));

                    // A record has 11 fixed chars (':' plus count, address, type and checksum);
                    // the rest is data at two hex chars per byte. For example, a 43-char line
                    // gives (43-11)/2 = 16 bytes. Non-data records are counted too.
                    bytesTransfered += (line.Length - 11)/2; // calculate number of bytes in this record

                    // send this record:
                    if (!xfer.SendHexString(line + "\r"))
                    {
                        FireTransferFailed(MainWindow._Text("Fehler bei der Datenübertragung!"));
                        return;
                    }
                }

                #endregion

                #region switch back to regular codec:

                // switch back to the standard codec since from now on we want to use it:
                xfer.IhexCodec = m_ihexCodec;

                // The codec must be switched back before this point, because the reset command
                // below is a regular command and not a hex line.
                FireTransferProgress(100, MainWindow._Text("Beende die Kommunikation"));

                // send reset command to start the new firmware:
                xfer.SendResetCommand();

                // The reset result is ignored: once it jumps to the new firmware, the device may
                // not answer.
                FireTransferSuccess(bytesTransfered, null);

                #endregion
            }
            finally
            {
                // close the source stream because we're done reading from it:
                m_sourceStream.Close();
            }
        }
    }

    //================================================================================
    /// <summary>
    ///   This class provides event data specific for the transfer progress events of this class
    ///   such as denoting the percentage of progress</summary>
    //===========================
    public class TransferProgressEventArgs : EventArgs
    {
        private int m_progress;
        private string m_description;

        public int Progress
        {
            get { return m_progress; }
            set { m_progress = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public TransferProgressEventArgs(int _progress, string _description)
        {
            m_progress = _progress;
            m_description = _description;
        }
    }

    //================================================================================
    /// <summary>
    ///   This class provides event data specific for transfer failed events of the
    ///   transfer engine(s)</summary>
    //===========================
    public class TransferFailedEventArgs : EventArgs
    {
        private string m_reason;

        public string Reason
        {
            get { return m_reason; }
            set { m_reason = value; }
        }

        public TransferFailedEventArgs(string _reason)
        {
            m_reason = _reason;
        }
    }

    //================================================================================
    /// <summary>
    ///   This class provides event data specific for transfer success events of the
    ///   transfer engine(s).</summary>
    //===========================
    public class TransferSuccessEventArgs : EventArgs
    {
        private int m_bytesTransfered; // defines the number of bytes transfered until the end of the transfer process
        /// <summary>
        /// Null when the transfer (for example the firmware download) does not read a pointer list.
        /// </summary>
        private PointerList? m_ptrList; // holds the pointerlist (if any)

        public int BytesTransfered
        {
            get { return m_bytesTransfered; }
            set { m_bytesTransfered = value; }
        }

        public PointerList? PtrList
        {
            get { return m_ptrList; }
            set { m_ptrList = value; }
        }

        public TransferSuccessEventArgs(int _bytesTransfered, PointerList? _ptrList)
        {
            m_bytesTransfered = _bytesTransfered;
            m_ptrList = _ptrList;
        }
    }
}
