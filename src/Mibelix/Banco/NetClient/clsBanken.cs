/*
 * Collects the banks taking part in a send run and carries the flags that the sending code and
 * frmConnection share while it runs. frmConnection raises CancelSend when the user cancels, clears
 * SendActive when the background work completes, and stores the result of MibelixNet.SendAsync in
 * Success. Progress and Requests are plain counters with no checks. The list itself forwards every
 * collection call to an inner List.
 */
using System;
using System.Collections.Generic;
using Mibelix.Banco.Grids;

namespace Mibelix.Banco.NetClient {
    /// <summary>
    /// Menge alle jener Banken, die einen oder mehrere Aufträge gesendet haben
    /// </summary>
    public class clsBanken : IEnumerable<clsBankDaten>, ICollection<clsBankDaten> {
        List<clsBankDaten> mBanken;
        /// <summary>
        /// This is only a flag: setting it stops nothing by itself, and it takes effect only where
        /// the sending code reads it.
        /// </summary>
        private bool mCancelSend = false;
        public bool CancelSend {
            get { return mCancelSend; }
            set { mCancelSend = value; }
        }
        private bool mSendActive = false;
        /// <summary>
        /// true bis zum Ende des Sendevorgangs
        /// </summary>
        public bool SendActive {
            get { return mSendActive; }
            set { mSendActive = value; }
        }
        private int mProgress = 0;
        public int Progress {
            get { return this.mProgress; }
            set { this.mProgress = value; }
        }
        private int mRequests = 0;
        /// <summary>
        /// Anzahl der an den Server zu uebertragenden Datensaetze
        /// </summary>
        public int Requests {
            get { return this.mRequests; }
            set { this.mRequests = value; }
        }
        /// <summary>
        /// Stays false until a run stores its result, so a collection that never ran reads as
        /// failed.
        /// </summary>
        private bool mSuccess = false;
        public bool Success {
            get { return this.mSuccess; }
            set { this.mSuccess = value; }
        }
        /// <summary>
        /// Konstruktor
        /// </summary>
        public clsBanken() {
            this.mBanken = new List<clsBankDaten>();
        }

        #region Hilfsfunktionen
        public IEnumerator<clsBankDaten> GetEnumerator() {
            return this.mBanken.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.mBanken.GetEnumerator();
        }
        #endregion

        #region netter IEnumerator
        public void Add(clsBankDaten item) {
            this.mBanken.Add(item);
        }

        public void Clear() {
            this.mBanken.Clear();
        }

        public bool Contains(clsBankDaten item) {
            return this.mBanken.Contains(item);
        }

        public void CopyTo(clsBankDaten[] array, int arrayIndex) {
            this.mBanken.CopyTo(array, arrayIndex);
        }

        public int Count {
            get { return this.mBanken.Count; }
        }

        public bool IsReadOnly {
            get { return false; }
        }

        public bool Remove(clsBankDaten item) {
            return this.mBanken.Remove(item);
        }

        #endregion
    }
}
