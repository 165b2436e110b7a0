/*
 * Base for transfers that run a subclass's DoWork on a BackgroundWorker and report through three
 * events. The TransferHelper's progress, failure and success events are forwarded to this class's
 * events. Each is raised with BeginInvoke on EventTarget, so handlers run on that target without
 * blocking the worker. Transfer starts the worker and CancelTransfer asks the helper to stop.
 */
using System;
using System.ComponentModel;

// for transfer helper
using IntelHexComm;
using AlneZo.Transfer;
using IntelHexComm.Structures;

namespace IntelHexComm
{
    public abstract class BaseTransfer : ITransfer
    {
        private BackgroundWorker m_worker;
        private TransferHelper m_transferHelper;
        private ISynchronizeInvoke m_eventTarget;

        public TransferHelper TransferHelper
        {
            get { return m_transferHelper; }
        }

        public ISynchronizeInvoke EventTarget
        {
            get { return m_eventTarget; }
            set { m_eventTarget = value; }
        }

        /// <summary>
        /// Attaches the helper's and the worker's handlers once, so each instance owns one helper
        /// on one stream.
        /// </summary>
        public BaseTransfer(IntelHexCodec.IhexCodec _ihexCodec, ISynchronizeInvoke _eventTarget, System.IO.Stream _communicationStream)
        {
            this.m_eventTarget = _eventTarget;
            this.m_transferHelper = new TransferHelper(_ihexCodec, _communicationStream);
            this.m_transferHelper.TransferProgress += new EventHandler<TransferProgressEventArgs>(m_transferHelper_TransferProgress);
            this.m_transferHelper.TransferFailed += new EventHandler<TransferFailedEventArgs>(m_transferHelper_TransferFailed);
            this.m_transferHelper.TransferSuccess += new EventHandler<TransferSuccessEventArgs>(m_transferHelper_TransferSuccess);

            this.m_worker = new BackgroundWorker();
            this.m_worker.DoWork += new DoWorkEventHandler(m_worker_DoWork);
            this.m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_worker_RunWorkerCompleted);
        }

        private void m_transferHelper_TransferSuccess(object sender, TransferSuccessEventArgs e)
        {
            this.FireTransferSuccess(e.BytesTransfered, e.PtrList);
        }

        private void m_transferHelper_TransferFailed(object sender, TransferFailedEventArgs e)
        {
            this.FireTransferFailed(e.Reason);
        }

        private void m_transferHelper_TransferProgress(object sender, TransferProgressEventArgs e)
        {
            this.FireTransferProgress(e.Progress, e.Description);
        }

        /// <summary>
        /// Close always runs after DoWork ends, whether it succeeded, failed or threw; an exception
        /// thrown by DoWork is reported as the failure.
        /// </summary>
        private void m_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                this.FireTransferFailed(e.Error.Message);
            this.Close();
        }
        private void m_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.DoWork(e);
        }

        protected abstract void DoWork(DoWorkEventArgs e);
        #region ITransfer members

        /// <summary>
        /// Returns at once. A second call while the worker is still busy throws
        /// InvalidOperationException from BackgroundWorker.
        /// </summary>
        public void Transfer()
        {
            this.m_worker.RunWorkerAsync();
        }
        /// <summary>
        /// Only signals the helper. If a failure is then reported while UserCancel is set,
        /// FireTransferFailed replaces its reason with the user-cancel text.
        /// </summary>
        public void CancelTransfer()
        {
            this.m_transferHelper.CancelTransfer();
        }
        /// <summary>
        /// Called from RunWorkerCompleted after every run; it does nothing here.
        /// </summary>
        public void Close()
        {
        }

        #region Events
        public event EventHandler<TransferProgressEventArgs> TransferProgress;
        public event EventHandler<TransferFailedEventArgs> TransferFailed;
        public event EventHandler<TransferSuccessEventArgs> TransferSuccess;
        #endregion

        protected void FireTransferProgress(int _progress, string _description)
        {
            this.FireAsync(TransferProgress, this, new TransferProgressEventArgs(_progress, _description));
        }
        /// <summary>
        /// Any reason is replaced when the command layer reports a user cancel, so cancelled runs
        /// always show the same message.
        /// </summary>
        protected void FireTransferFailed(string _reason)
        {
            if (m_transferHelper.IhexCommandLayer.UserCancel)
                _reason = AlneZo.MainWindow._Text("Abbruch durch den Nutzer");
            this.FireAsync(TransferFailed, this, new TransferFailedEventArgs(_reason));
        }
        protected void FireTransferSuccess(int _bytesTransfered, PointerList? _ptrList)
        {
            this.FireAsync(TransferSuccess, this, new TransferSuccessEventArgs(_bytesTransfered, _ptrList));
        }

        /// <summary>
        /// Events are dropped when no EventTarget is set or nobody has subscribed. Passing the
        /// event field hands over its subscriber list as it stands at this call.
        /// </summary>
        protected void FireAsync(Delegate dlg, params object[] pList)
        {
            if (this.m_eventTarget != null && dlg != null)
            {
                m_eventTarget.BeginInvoke(dlg, pList);
            }
        }
        #endregion
    }
}
