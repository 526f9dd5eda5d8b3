/*
 * Last wizard page, which downloads the installer and launches it. OnLoad creates a MibelixSocket,
 * wires its events to the progress bar and text log, and starts downloading DownloadUrl into
 * UpdatePath plus FileName. On completion the file's signature is checked; only a passing file
 * sets the wizard's UpgradeStarted flag and is started, and the wizard closes either way. Init
 * must supply the wizard and the upgrade before OnLoad.
 */
using Mibelix.Banco.Sockets;
using Mibelix.Banco.Wizard;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace Mibelix.Banco.Update
{

    /// <summary>
    /// Interaction logic for UpgradeDownload.xaml
    /// </summary>
    public partial class UpgradeDownload : MibelixWizardPage
    {
        private MibelixUpgrade mUpgrade;
        private MibelixSocket mSock;
        private UpgradeWizard mWiz;

        public UpgradeDownload()
        {
            InitializeComponent();
        }

        #region Init

        public void Init(UpgradeWizard wiz, MibelixUpgrade upd)
        {
            mUpgrade = upd;
            mWiz = wiz;
        }

        private void mSock_OnInformation(string description)
        {
            AddText(description);
        }

        private void mSock_OnError(string description, string source)
        {
            AddText(description);
            // Errors go to the text log and are also shown in a message box.
            MessageBox.Show("Fehler:\n" + description);
        }

        private void mSock_Progress(int percent)
        {
            prgBar.Value = percent;
            lblPercent.Content = percent.ToString() + " %";
        }

        private void mSock_Complete()
        {
            // Closing the page clears mUpgrade and cancels the download, so a completion arriving
            // afterwards is ignored here.
            if (mUpgrade == null)
            {
                return;
            }

            AddText("Download erfolgreich beendet");
            prgBar.Value = 100;
            lblPercent.Content = "100 %";

            if (clsCheckSignature.Check(mUpgrade.UpdatePath + mUpgrade.FileName))
            {
                mWiz.UpgradeStarted = true;
                Process.Start(new ProcessStartInfo(mUpgrade.UpdatePath + mUpgrade.FileName));
            }

            // Closing the wizard ends the modal dialog in StartWizard, which then returns
            // UpgradeStarted.
            mWiz.Close();

        }

        #endregion


        public System.Windows.Controls.Grid GetGrid()
        {
            return this.grd;
        }

        public override bool OnLoad()
        {
            // A new socket is created on each load, and its handlers are attached before Download
            // is called.
            mSock = new MibelixSocket();
            mSock.Complete += this.mSock_Complete;
            mSock.Progress += this.mSock_Progress;
            mSock.OnError += this.mSock_OnError;
            mSock.OnInformation += this.mSock_OnInformation;
            AddText("Download starten");
            AddText(mUpgrade.DownloadUrl);
            mSock.Download(mUpgrade.DownloadUrl, mUpgrade.UpdatePath + mUpgrade.FileName);
            AddText("Download gestartet");
            return true;
        }

        public override bool Plausi()
        {
            return true;
        }

        private void MibelixWizardPage_Closing(object sender, CancelEventArgs e)
        {
            mUpgrade = null;
            if (mSock != null) mSock.CancelDownload();
        }

        private void AddText(string Text)
        {
            txtProgress.AppendText(Text + "\n");
        }

    }
}
