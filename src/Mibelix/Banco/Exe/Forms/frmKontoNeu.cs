/*
 * Runs the new-account wizard window. The constructor creates one instance of each tab page and
 * stores them in static fields, so every instance of the form shares them and each new form
 * replaces them. It adds only the Start page to the wizard wizard. Both wizard buttons lead to
 * CloseAll, which closes and releases every tab and then closes the window.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Tabs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.ScrapingNeu;
using Mibelix.Banco.Wizard;
using System;
using System.Windows;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmKontoNeu.xaml
    /// </summary>
    public partial class frmKontoNeu : MibelixFormBase
    {

        /// <summary>
        /// Static, so these are shared by every instance of the form; the constructor overwrites
        /// them and CloseAll sets them back to null.
        /// </summary>
        public static Tabs.KontoNeuOffline tabOffline;
        public static Tabs.KontoNeuOfflineTyp tabOfflineTyp;
        public static Tabs.KontoNeuOnlineTyp tabOnline;
        public static Tabs.KontoNeuPayPal tabPayPal;
        public static Tabs.KontoNeuRechnung tabRechnung;
        public static Tabs.KontoNeuSsc tabSsc;
        public static eResult Result;
        public static Mibelix.Banco.ScrapingNeu.clsSscKonto sscKonto = null;
        private KontoNeuStart tabStart;

        public enum eResult
        {
            Cancel,
            HbciEinr,
            KontoOnline,
            Offline,
            PayPal,
            Ssc,
            Ebics
        }

        public mibelixKontoTyp KontoTyp = mibelixKontoTyp.Unbekannt;
        public int BankId = 0;

        public frmKontoNeu()
        {
            InitializeComponent();
            tabStart = new KontoNeuStart(wiz);
            tabOffline = new KontoNeuOffline();
            tabOfflineTyp = new KontoNeuOfflineTyp(wiz);
            tabOnline = new KontoNeuOnlineTyp(wiz);
            tabPayPal = new KontoNeuPayPal();
            tabRechnung = new KontoNeuRechnung();
            tabSsc = new KontoNeuSsc();
            wiz.AddPage("Start", tabStart,"");
        }

        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            CloseAll();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // When CloseAll led here, Close ran after the pages and tabs were released; the
            // cleanup runs again only if the wizard still holds pages.
            if (wiz.Count() > 0)
                CloseAll();
        }

        private void wiz_BtnFinishClicked(object sender, EventArgs e)
        {
            CloseAll();
        }

        /// <summary>
        /// Null checks let this run more than once without closing a tab twice.
        /// </summary>
        private void CloseAll()
        {
            // The wizard pages are closed before the tab objects are closed and nulled.
            wiz.CloseAllPages();
            if (tabStart != null)
            {
                tabStart.Close();
                tabStart = null;
            }
            if (tabOffline != null)
            {
                tabOffline.Close();
                tabOffline = null;
            }
            if (tabOfflineTyp != null)
            {
                // These two tabs received the wizard in the constructor, so that link is cleared
                // before they are closed.
                tabOfflineTyp.Wizard = null;
                tabOfflineTyp.Close();
                tabOfflineTyp = null;
            }
            if (tabOnline != null)
            {
                tabOnline.Wizard = null;
                tabOnline.Close();
                tabOnline = null;
            }
            if (tabPayPal != null)
            {
                tabPayPal.Close();
                tabPayPal = null;
            }
            if (tabRechnung != null)
            {
                tabRechnung.Close();
                tabRechnung = null;
            }
            if (tabSsc != null)
            {
                tabSsc.Close();
                tabSsc = null;
            }

            Close();
        }

    }
}
