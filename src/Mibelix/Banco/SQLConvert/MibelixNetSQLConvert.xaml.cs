/*
 * Hosts a two-page wizard, Start then Vorschau, and shares state through the static Global class.
 * The constructor that takes a Connection stores the database and SQL password there. Init resets
 * the result fields, and Vorschau sets gResult to 1 after a successful conversion. Callers read
 * that value back through Result. The Finish and Close buttons both just close the window, and the
 * forward handler does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.SQLConvert
{
    /// <summary>
    /// Process-wide state used by the window and its pages; values stay set between wizard runs
    /// until Init resets gResult and gsResult.
    /// </summary>
    public static class Global
    {
        public static string pwdSql;
        public static MibelixNetSQLConvert gfrm;
        public static Connection gDB = null;
        public static int gResult = 0;
        public static string gsResult = "";
    }

    /// <summary>
    /// Interaktionslogik für MibelixNetSQLConvert.xaml
    /// </summary>
    public partial class MibelixNetSQLConvert : Window
    {
        public Vorschau v = new Vorschau();
        public Start s = new Start();
        public MibelixNetSQLConvert()
        {
            InitializeComponent();
            Init();
        }
        public MibelixNetSQLConvert(string sDBFile)
        {
            InitializeComponent();
            Init();
        }
        /// <summary>
        /// Stores the connection and password in Global, where Vorschau.Plausi reads them when the
        /// conversion runs.
        /// </summary>
        public MibelixNetSQLConvert(Connection db, string pwdSql)
        {
            InitializeComponent();
            Global.gDB = db;
            Global.pwdSql = pwdSql;
            Init();
            
        }
        public int Result
        {
            get { return Global.gResult; }
        }
        public string ResultString
        {
            get { return Global.gsResult; }
        }
        private void OnWizardCloseClick(object sender, EventArgs e)
        {
            this.Close();
        }
        private void OnWizardForwardClick(object sender, EventArgs e)
        {

        }

        private void OnWizardFinishClick(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The page objects are created by this window's field initializers, so they are closed
        /// together with it.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            v.Close();
            s.Close();
        }
        /// <summary>
        /// Resets the results, wires the wizard buttons and the exception handler, then registers
        /// the two pages in display order with their button captions.
        /// </summary>
        private void Init()
        {
            Global.gResult = 0;
            Global.gsResult = "";
            this.Owner = wiz.Owner;
            wiz.BtnCloseClicked += new EventHandler(OnWizardCloseClick);
            wiz.BtnForwardClicked += new EventHandler(OnWizardForwardClick);
            wiz.BtnFinishClicked += new EventHandler(OnWizardFinishClick);
            this.Dispatcher.UnhandledException += this.OnDispatcherUnhandledException;
            GetPaths();
            wiz.AddPage("Start", s, "");
            wiz.AddPage("Vorschau", v, "_Konvertieren");
            Global.gfrm = this;
        }
        /// <summary>
        /// Shows any unhandled UI-thread exception in a message box and marks it handled, so the
        /// wizard stays open instead of the application terminating.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string txt = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(txt, "SQL Server Konvertierungs-Assistent", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }
        private void GetPaths()
        {
        }

        private delegate void UpdateProgressBarDelegate(
            System.Windows.DependencyProperty dp, Object value);
    }


        
}
