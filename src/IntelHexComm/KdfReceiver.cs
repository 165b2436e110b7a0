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
    ///   This class performs retrieval of kundendaten.</summary>
    //===========================================================================
    public class KdfReceiver : BaseTransfer
    {
        //==========================================================================
        #region attributes:

        private byte[] m_kdfData;

        public byte[] KdfData
        {
            get { return m_kdfData; }
        }

        #endregion

        //==========================================================================
        #region constructor:

        public KdfReceiver(ISynchronizeInvoke _eventTarget, Stream _communicationStream) :
            base(new IhexCodec(new Encoder(), new Decoder()), _eventTarget, _communicationStream)
        {
        }

        #endregion

        //==========================================================================
        // overrides:

        //--------------------------------------------------------------------------
        /// <summary>
        ///   This function is executed by the background worker thread when started by RunWorkerAsync.</summary>
        /// <param name="e">
        ///   Task information.</param>
        //--------------------------------------------------------------------------
        protected override void DoWork(DoWorkEventArgs e)
        {
            TransferHelper xfer = TransferHelper;

            // startup the communication:
            FireTransferProgress(0, MainWindow._Text("Starte die Kommunikation"));

            // SOC must be acknowledged before any other command; without it the device ignores the
            // pointer list read.
            if (!xfer.StartupCommunication())
            {
                FireTransferFailed(MainWindow._Text("Fehler beim Senden von SOC!"));
                return;
            }

            // read out pointer list to obtain the address and length of the kdf area:
            FireTransferProgress(0, MainWindow._Text("Lese Pointerliste..."));

            PointerList ptrList;
            // The pointer list supplies the address, memory selector and length of the customer
            // data area. Nothing can be read without it.
            if (!xfer.ReadPtrList(out ptrList))
            {
                FireTransferFailed(MainWindow._Text("Fehler beim Lesen der Pointerliste!"));
                return;
            }

            // A zero length is reported as "no customer data" rather than attempting an empty
            // read.
            if (ptrList.KDFLen == 0)
            {
                FireTransferFailed(MainWindow._Text("Keine Kundendaten vorhanden!"));
                return;
            }

            // read out the kdf data:
            int bytesReceived = 0;
            // The length of m_kdfData is exactly the size given by the device.
            if (!xfer.ReceiveData(ptrList.KDReadAdr, ptrList.KDFLen, ptrList.KDReadSel, out m_kdfData, out bytesReceived))
            {
                FireTransferFailed(MainWindow._Text("Fehler beim Lesen der Kundendaten!"));
                return;
            }

            // finish communicating: 
            FireTransferProgress(100, MainWindow._Text("Beende die Kommunikation"));

            // EOC is sent only on success. Its ack result is not checked.
            xfer.FinishCommunication();

            FireTransferSuccess(bytesReceived, ptrList);
        }
    }
}
