/*
 * Modal progress window that runs one EBICS job on a BackgroundWorker and reports what it does.
 * Each Do method sets the job kind in mModus (send, sync, bankkeys, keysync or protokoll), the
 * bank ID and a clsBanken, starts the worker with a MibelixNet and then mostly blocks in
 * ShowDialog. The worker calls MibelixNet.SendAsync and stores its result in clsBanken.Success.
 * The Show methods may be called from any thread: they re-post themselves to the UI thread, raise
 * the matching event for outside listeners and then update the form. On completion the form sets
 * the process exit code, closes and raises SendFinished.
 */
namespace Mibelix.Banco.NetClient {
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Mibelix.Banco.Option;
    using Subsembly.EBICS;

    /// <summary>
    /// clsBanken Banken enthaelt die Banken und ihre Auftraege, die gesendet werden
    /// Diese werden entsprechend der Bankindizes in MibelixNet an die EBICS-Klasse weitergegeben
    /// </summary>
    public partial class frmConnection : Form {
        /// <summary>
        /// Progress and ProgressLastRow listeners receive the text together with the current bank
        /// collection.
        /// </summary>
        public delegate void DelProgress(String text, clsBanken banken);
        public delegate void DelProgressLastRow(String text, clsBanken banken);

        public delegate void DelAktion(String text);
        public delegate void DelStatus(String text);
        public event DelProgress Progress;
        public event DelProgress ProgressLastRow;
        public event DelAktion Aktion;
        public event DelStatus Status;
        public event SendFinishedEventHandler SendFinished;

        private string mBackPicture = "";
        private int mStatus = 0;
        private clsBanken mBanken = null;
        private string mModus = "";
        private MibelixNet mEbic = null;
        private bool mSendStarted = false;
        private int mBankID;

        public frmConnection(SendFinishedEventHandler sendFinished, MibelixNet ebic, clsBanken Banken, int Status) {
            this.SendFinished = sendFinished;
            // The software path setting is loaded as the side picture in frmConnection_Load when
            // it is not empty.
            this.mBackPicture = MibelixOption.GetSetting(MibelixOption.mibelixSettings.sw_SoftwarePath);
            InitializeComponent();
            mSendStarted = false;
            mStatus = Status;
            mBanken = Banken;
            mEbic = ebic;
        }
        /// <summary>
        /// Fortschritt anzeigen
        /// </summary>
        public void ShowProgress(string Text) {
            // Calls from the worker thread are queued with BeginInvoke and rerun on the UI thread,
            // so the caller does not wait for the list to update.
            if (InvokeRequired) {
                BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
                    ShowProgress(Text);
                }));
            } else {
                try {

                    // Callback von EBICS
                    if (this.Progress != null) {
                        this.Progress(Text, mBanken);
                    }
                    lstOut.Items.Add(Text);
                    // Scrolls so the newest entry stays visible.
                    lstOut.TopIndex = lstOut.Items.Count - 1;
                    lstOut.Refresh();
                } catch (Exception ex) {
                    MessageBox.Show("Exception bei frmConn.ShowProgress:" + ex.ToString());
                }
            }
        }
        /// <summary>
        /// Fortschritt anzeigen letze Zeile
        /// </summary>
        public void ShowProgressLastRow(string Text) {
            if (InvokeRequired) {
                BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
                    ShowProgressLastRow(Text);
                }));
            } else {
                try {

                    // Callback von EBICS
                    if (this.ProgressLastRow != null) {
                        this.ProgressLastRow(Text, mBanken);
                    }                   
                    // Overwrites the last entry instead of adding one, for repeated updates of the
                    // same step. On an empty list the index -1 throws, and the catch shows the
                    // exception.
                    lstOut.Items[lstOut.Items.Count - 1] = Text;
                    lstOut.Refresh();
                } catch (Exception ex) {
                    MessageBox.Show("Exception bei frmConn.ShowProgress:" + ex.ToString());
                }
            }
        }

        public void ShowProgress(int progress) {
            if (InvokeRequired) {
                BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
                    ShowProgress(progress);
                }));
            } else {
                // The value is clamped to the bar's range of 0 to 100: for example, 130 shows as
                // 100 and -5 as 0.
                if (progress < 0) progress = 0;
                if (progress > 100) progress = 100;
                progressBar.Value = progress;
                progressBar.Refresh();
            }
        }
        /// <summary>
        /// Status anzeigen
        /// </summary>
        public void ShowStatus(string Text) {
            if (InvokeRequired) {
                BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
                    ShowStatus(Text);
                }));
            } else {
                if (this.Status != null) {
                    this.Status(Text);
                }
                lblStatus.Text = Text;
            }
        }

        public void ShowAktion(string Text) {
            if (InvokeRequired) {
                BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
                    ShowAktion(Text);
                }));
            } else {
                if (this.Aktion != null) {
                    this.Aktion(Text);
                }
                this.Text = Text;
            }
        }

        private void cmdClose_Click(object sender, EventArgs e) {
            // Abbruchroutine
            try {
                // While a run is active, cancelling only raises CancelSend and leaves the window
                // open; the window closes when the worker completes. Any exception here closes the
                // form directly.
                if (mBanken.SendActive) {
                    ShowProgress("Sendevorgang wird abgebrochen - bitte warten Sie");
                    mBanken.CancelSend = true;
                } else
                    Close();
            } catch {
                Close();
            }
        }

        private void frmConnection_Load(object sender, EventArgs e) {
            if (mBackPicture.Length != 0)
                picBack.Load(mBackPicture);

            // When an outside listener receives progress, the form is moved far off screen,
            // leaving the display to that listener while the form still runs the job.
            if (this.Progress != null) {
                this.Left = -100000;
            }
        }

        private void backWorker_DoWork(object sender, DoWorkEventArgs e) {
            MibelixNet ebic = (MibelixNet)e.Argument;
            // mModus, mStatus and mBankID are read on the worker thread, so they must be set
            // before RunWorkerAsync is called, as every Do method does.
            mBanken.Success = ebic.SendAsync(mModus, mBanken, mStatus, mBankID);            
        }

        public void DoSend() {
            cmdClose.Text = "Abbrechen";
            mModus = "send";
            backWorker.RunWorkerAsync(mEbic);
            // Uses the data passed to the constructor and blocks until the form closes.
            ShowDialog();
        }

        /// <summary>
        /// Unlike the parameterless DoSend, this overload does not call ShowDialog, so it returns
        /// while the worker is still running.
        /// </summary>
        public void DoSend(MibelixNet ebic, clsBanken Banken, int Status) {
            mStatus = Status;
            mBanken = Banken;
            cmdClose.Text = "Abbrechen";
            mModus = "send";
            backWorker.RunWorkerAsync(ebic);
        }

        public void DoSend(MibelixNet ebic, clsBanken Banken, int Status, bool bSendHbci) {
            mStatus = Status;
            mBanken = Banken;
            cmdClose.Text = "Abbrechen";
            mModus = "send";
            backWorker.RunWorkerAsync(ebic);
        }

        public void DoSync(MibelixNet ebic, int BankID) {
            mBankID = BankID;
            // Sync, key and protocol jobs start with an empty bank collection, which still carries
            // the Success flag back.
            mBanken = new clsBanken();
            cmdClose.Text = "Abbrechen";
            mModus = "sync";
            ShowAktion("Zugang aktualisieren");

            backWorker.RunWorkerAsync(ebic);
            ShowDialog();
        }
        /// <summary>
        /// synchronisiert nur die Bankschlüssel
        /// macht Nutzervorgaben nach dem Download der Bankschlüsseltabelle
        /// </summary>
        public void DoSyncBankKeys(MibelixNet ebic, int BankID, bool bExitEXE) {
            try {
                mBankID = BankID;
                mBanken = new clsBanken();
                cmdClose.Text = "Abbrechen";
                ShowAktion("Bankschlüssel aktualisieren");
                mModus = "bankkeys";
                // Any exception, such as RunWorkerAsync throwing because the worker is still busy,
                // is swallowed, and the method returns without showing the form.
                backWorker.RunWorkerAsync(ebic);
                ShowDialog();
            } catch { }
        }
        /// <summary>
        /// synchronisiert erst die Bankschlüssel und die Nutzeraktionen
        /// anschliessend die Synchronisation
        /// </summary>
        public void DoBankKeysAndSync(MibelixNet ebic, int BankID) {
            mBankID = BankID;
            mBanken = new clsBanken();
            cmdClose.Text = "Abbrechen";
            mModus = "keysync";
            backWorker.RunWorkerAsync(ebic);
            ShowDialog();
        }
        /// <summary>
        /// Protokoll holen
        /// </summary>
        public void DoProtokoll(MibelixNet ebic, int BankID) {
            mBankID = BankID;
            mBanken = new clsBanken();
            cmdClose.Text = "Abbrechen";
            mModus = "protokoll";
            ShowAktion("EBICS-Protokoll abrufen");
            backWorker.RunWorkerAsync(ebic);
            ShowDialog();
        }

        private void backWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (InvokeRequired) {
                BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
                    ShowAktion(this.Text);
                }));
            } else {
                // Clearing SendActive first makes a later Abbrechen click close the form instead
                // of setting CancelSend.
                if (mBanken != null) {
                    mBanken.SendActive = false;
                }
                
                // A missing collection counts as failure; the exit code becomes 0 on success and 1
                // otherwise.
                bool success = mBanken != null && mBanken.Success;
                if (success)
                    System.Environment.ExitCode = 0;
                else
                    System.Environment.ExitCode = 1;
                Close();
                // SendFinished is raised after Close with the same success value used for the exit
                // code; mBanken is then dropped.
                if (this.SendFinished != null) {
                    this.SendFinished(success);
                }
                mBanken = null;
            }
        }
        /// <summary>
        /// Callback von EBICS-Klasse
        /// </summary>
        public void Callback(int Typ, String Text) {
            // EBICS status callbacks are routed through ShowStatus to the status label and the
            // Status event, so they may arrive from any thread.
            ShowStatus(Text);
        }
    }
}
