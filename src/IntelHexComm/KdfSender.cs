using System;
using System.ComponentModel;
using System.IO;
using AlneZo;
using AlneZo.Transfer;
using IntelHexCodec;
using IntelHexComm.Structures;

namespace IntelHexComm
{
    //------------------------------------------------------------------------------
    /// <summary>
    ///   This class performs the download of the kundendaten.</summary>
    //===========================================================================
    public class KdfSender : BaseTransfer
    {
        //==========================================================================
        #region attributes:

        private byte[] m_dataToTransfer;

        public byte[] DataToTransfer
        {
            get { return m_dataToTransfer; }
            set { m_dataToTransfer = value; }
        }

        #endregion

        //==========================================================================
        #region constructor:

        public KdfSender(byte[] _data, ISynchronizeInvoke _eventTarget, Stream _communicationStream) :
            base(new IhexCodec(new Encoder(), new Decoder()), _eventTarget, _communicationStream)
        {
            m_dataToTransfer = _data;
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

            // Checked before any communication, so a missing buffer throws instead of raising
            // TransferFailed.
            if (m_dataToTransfer == null)
                throw new Exception("The data buffer provided is not valid!");

            // startup the communication:
            FireTransferProgress(0, MainWindow._Text("Starte die Kommunikation"));

            if (!xfer.StartupCommunication())
            {
                // This message is not passed through MainWindow._Text, unlike the other messages
                // here.
                FireTransferFailed("Fehler beim Senden von SOC!");
                return;
            }

            // read out pointer list:
            FireTransferProgress(0, MainWindow._Text("Lese Pointerliste..."));

            PointerList ptrList;
            if (!xfer.ReadPtrList(out ptrList))
            {
                FireTransferFailed(MainWindow._Text("Fehler beim Lesen der Pointerliste!"));
                return;
            }

            // The limit comes from the device's pointer list and not from this tool; it is used
            // both for the size check and as the erase length.
            int maxLen = 0;

            // check length of data being transfered:
            if(ptrList.KDMaxLenType == 1)
                maxLen = ptrList.KDMaxLen*1024; // KDF area outside flash has length in KB
            else
                maxLen = ptrList.KDMaxLen;

            // For example, KDMaxLenType 1 with KDMaxLen 64 allows 65536 bytes; a 70000-byte buffer
            // is rejected and shown as "(68.4 / 64 KBytes)".
            if(maxLen < m_dataToTransfer.Length)
            {
                FireTransferFailed(MainWindow._Text("Kundendaten sind zu groß") + string.Format(" ({0:.0} / {1} KBytes)", m_dataToTransfer.Length/1024.0f, maxLen/1024));
                return;
            }

            // delete pointer rdlkd to allow writing to the ram area without reset: (only necessary for the "alte klp"):
            if (!xfer.SendDeleteKdfPointerCommand())
            {
                FireTransferFailed(MainWindow._Text("Fehler beim Löschen des Zugriffs auf die Kundendaten!"));
                return;
            }

            // clear out the flash pages that will be written later:
            if (!xfer.ClearFlashPages(ptrList.KDWriteAdr, maxLen))
            {
                FireTransferFailed(MainWindow._Text("Fehler beim Löschen der Flash-Seiten!"));
                return;
            }

            // write out the kdf data:
            int bytesTransfered = 0;
            // The write must follow the erase; flash pages that are not erased before writing do
            // not accept new data.
            if (!xfer.SendData(ptrList.KDWriteAdr, ptrList.KDWriteSel, m_dataToTransfer, out bytesTransfered))
            {
                FireTransferFailed(MainWindow._Text("Fehler beim Schreiben der Kundendaten!"));
                return;
            }

            // finish communicating:
            FireTransferProgress(100, MainWindow._Text("Beende die Kommunikation"));

            // transfer of the KDF-sections is valid immediately, so no prior reset is necessary:
            xfer.SendKaltstartCommand(); 

            // The result of the cold start command is not checked; success is reported after the
            // data and EOF have been acknowledged.
            FireTransferSuccess(bytesTransfered, ptrList);
        }
    }
}
