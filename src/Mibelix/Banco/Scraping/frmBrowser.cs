/*
 * Hosts a WinForms WebBrowser that loads a start URL once after the form loads, then hands each
 * finished page to a subscriber through DoScrape, so the subscriber drives the site step by step.
 * The form can sit off-screen. It returns for TAN input, which subscribers signal by setting the
 * ref IsTanDialog flag in DocumentComplete or Navigated, and hides again once that flag drops. A
 * debug panel fires single steps, repeats or steps back, and a page whose URL contains "logout"
 * closes the form unless single-step debugging is on.
 */
using System;
using System.Windows.Forms;







namespace Mibelix.Banco.Scraping
{
    public partial class frmBrowser : Form
    {
        /// <summary>
        /// cmdNext passes neither flag, cmdLast passes last and cmdBack passes back.
        /// </summary>
        public delegate void DoScrapeDelegate(bool last = false, bool back = false);
        public event DoScrapeDelegate DoScrape;

        /// <summary>
        /// The ref flag lets a subscriber mark the current page as a TAN dialog; the value is kept
        /// in IsTanDialog across events.
        /// </summary>
        public delegate void DocumentCompleteDelegate(string url, ref bool IsTanDialog);
        public event DocumentCompleteDelegate DocumentComplete;

        public delegate void NavigatedDelegate(string url, ref bool IsTanDialog);
        public event NavigatedDelegate Navigated;

        private string mUrl;
        public WebBrowser Browser
        {
            get { return web; }
        }

        private bool mSingleStepDebug = false;
        private bool mShowBrowser = false;
        private bool mExtendedLog = false;
        private bool active = false;
        private bool IsTanDialog = false;
        /// <summary>
        /// Remembered at load so that hiding the form with Left = -10000 can be undone.
        /// </summary>
        int startUpLeft = 0;
        public bool CancelTanDialog = false;
        public frmBrowser(string url, bool showBrowser, bool singleStepDebug, bool extendedLog)
        {
            InitializeComponent();
            mUrl = url;
            mSingleStepDebug = singleStepDebug;
            mShowBrowser = showBrowser;
            mExtendedLog = extendedLog;
        }

        public string Schritt { set { lblSchritt.Text = value; } }

        public bool SingleStepDebug
        {
            get { return mSingleStepDebug; }
            set
            {
                mSingleStepDebug = value;
                panDebug.Visible = mSingleStepDebug;
                // Turning single-step debugging on or off also brings the form back to its start
                // position.
                this.Left = startUpLeft;
            }
        }

        private void frmBrowser_Load(object sender, EventArgs e)
        {
            IsTanDialog = false;
            web.ScriptErrorsSuppressed = true;
            panDebug.Visible = mSingleStepDebug;
            timerStart.Enabled = true;
            startUpLeft = this.Left;
            Log.Write("StartUpLeft = " + startUpLeft);
            if (!mShowBrowser)
            {
                Log.Write("Hide Browser");
                this.Left = -10000; //hide Browserform unsichtbar außerhalb des sichtbaren Bereichs
            }
        }

        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Taken before the subscribers run, so a change from true to false can be detected
            // below.
            bool lastWasTanDialog = IsTanDialog;

            Log.Write("DocumentCompleted: " + e.Url);
            if (mExtendedLog)
            {
                Log.Write("\n HTML: \n");
                Log.Write(web.Document.Body.OuterHtml);
                Log.Write("\n HTML Ende \n");
            }

            Log.Write("DocumentCompleted: wasTanDialog = " + IsTanDialog.ToString());
            if (DocumentComplete != null)
            {
                DocumentComplete(e.Url.ToString(), ref IsTanDialog);
                Log.Write("DocumentCompleted: IsTanDialogNow = " + IsTanDialog.ToString());
            }

            if (lastWasTanDialog && !IsTanDialog) //Tan Dialog is gone
            {
                Log.Write("DocumentCompleted: TanDialog over");
                if (!mShowBrowser)
                {
                    Log.Write("Hide Browser");
                    this.Left = -10000; //hide Browserform unsichtbar außerhalb des sichtbaren Bereichs
                }
            }

            // Steps only on the completion whose URL matches the browser's current URL, which
            // leaves out frames, and never while a TAN dialog is open.
            if (!IsTanDialog && e.Url == web.Url)
                if (this.DoScrape != null) DoScrape(false);

            if (e.Url.ToString().ToLower().Contains("logout"))
            {
                if (!mSingleStepDebug)
                {
                    Log.Write("logout - Close Browser");
                    this.Close();
                }
            }
            Log.Write("DocumentCompleted: end");
        }

        private void webBrowser1_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            Log.Write("Navigated: " + e.Url);
            if (Navigated != null)
            {
                Navigated(e.Url.ToString(), ref IsTanDialog);
                Log.Write("Navigated: IsTanDialogNow = " + IsTanDialog.ToString());
            }
        }



        private void cmdNext_Click(object sender, EventArgs e)
        {
            if (this.DoScrape != null) DoScrape(false);
        }

        private void cmdLast_Click(object sender, EventArgs e)
        {
            if (this.DoScrape != null) DoScrape(last: true);
        }

        /// <summary>
        /// Navigation waits for the first timer tick after load; active and disabling the timer
        /// make it happen only once.
        /// </summary>
        private void timerStart_Tick(object sender, EventArgs e)
        {
            if (!active)
            {
                active = true;
                timerStart.Enabled = false;
                web.Navigate(mUrl);
            }
        }

        public void StartTANInput()
        {
            // The form stays visible until a later DocumentCompleted sees a subscriber clear the
            // flag.
            IsTanDialog = true;
            this.Left = startUpLeft; //show Browserform sichtbar im orig. Bereich
        }

        private void cmdBack_Click(object sender, EventArgs e)
        {
            if (this.DoScrape != null) DoScrape(back: true);
        }
    }
}
