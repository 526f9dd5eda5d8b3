/*
 * Final wizard page, which downloads the installer and starts it. OnLoad requests UpdateUrl plus
 * FileName and saves the file under UpdatePath, while the socket events write progress to the text
 * box and bar. On completion the file's signature is checked before it is run, and the window then
 * closes whether or not the check passed. Closing the page clears mUpdate and cancels the socket,
 * which also makes a late Complete do nothing.
 */
using Mibelix.Banco.Sockets;
using Mibelix.Banco.Wizard;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Update
{
    /// <summary>
    /// Interaktionslogik für download.xaml
    /// </summary>
    public partial class Download : MibelixWizardPage
    {
        private clsUpdate mUpdate = null;
        private MibelixSocket mSock = null;
        private MainWindow mWiz;

        public Download()
        {
            InitializeComponent();
        }

        public void Init(MainWindow wiz, clsUpdate upd)
        {
            mUpdate = upd;
            mWiz = wiz;
        }

        private void mSock_OnInformation(string description)
        {
            AddText(description);
        }

        /// <summary>
        /// Errors are written to the text box and also shown in a message box, and the page stays
        /// open.
        /// </summary>
        private void mSock_OnError(string description, string source)
        {

            AddText(description);
            MessageBox.Show("Fehler:\n" + description);
        }

        private void mSock_Progress(int percent)
        {
            prgBar.Value = percent;
            lblPercent.Content =  percent.ToString() + " %";
        }

        private void mSock_Complete()
        {
            // mUpdate is null once the page has closed, so a completion that arrives afterwards is
            // ignored.
            if (mUpdate == null)
            {
                return;
            }

            AddText("Download erfolgreich beendet");
            prgBar.Value = 100;
            lblPercent.Content = "100 %";

            // Only a file that clsCheckSignature accepts is started, and UpdateStarted is set
            // first so it is already true when the window closes.
            if (clsCheckSignature.Check(mUpdate.UpdatePath + mUpdate.FileName))
            {
                mWiz.UpdateStarted = true;
                Process.Start(new ProcessStartInfo(mUpdate.UpdatePath + mUpdate.FileName));
            }

            mWiz.Close();

        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            mSock = new MibelixSocket();
            mSock.Complete += mSock_Complete;
            mSock.Progress += mSock_Progress;
            mSock.OnError += mSock_OnError;
            mSock.OnInformation += mSock_OnInformation;
            AddText("Download starten");
            string url = clsUpdate.UpdateUrl + mUpdate.FileName;
            AddText(url);
            mSock.Download(url, mUpdate.UpdatePath + mUpdate.FileName);
            AddText("Download gestartet");
            return true;

        }

        public override bool Plausi()
        {
            return true;
        }

        private void MibelixWizardPage_Closing(object sender, CancelEventArgs e)
        {
            mUpdate = null;
            if (mSock != null) mSock.CancelDownload();
        }

        private void AddText(string Text)
        {
            txtProgress.AppendText(Text + "\n");
        }
    }
}
