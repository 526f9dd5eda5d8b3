/*
 * Shows a progress dialog for one scraping run. The constructor stores the caption, the label text
 * and a start callback, and the Loaded handler runs that callback, so the work starts only once
 * the dialog is on screen. AppendText and DoClose queue their work on the window's dispatcher, so
 * worker code can call them from other threads. AppendText passes text to a Progress subscriber
 * when one is attached, and otherwise writes it to the text box.
 */
using Mibelix.WebScraping.Web;
using System;
using System.Windows;

namespace Mibelix.Banco.ScrapingNeu
{
    /// <summary>
    /// Interaktionslogik für ConnectionWindow.xaml
    /// </summary>
    public partial class ConnWin : Window
    {
        /// <summary>
        /// Assigning start to the event field makes it the only handler until others subscribe.
        /// Window_Loaded invokes it.
        /// </summary>
        public ConnWin(string titel, string text, CallbackStart start)
        {
            InitializeComponent();
            Title = titel;
            lblTitel.Text = text;
            Start = start;
        }
        public delegate void CallbackStart();
        public event CallbackStart Start;

        public delegate void DelProgress(string text);
        public event DelProgress Progress;
        

        /// <summary>
        /// The update is queued with BeginInvoke and runs later on the UI thread, so the caller
        /// never waits for it. When a Progress handler is attached, the text box stays untouched.
        /// </summary>
        public void AppendText(string Text)
        {
            // aus einem separaten Thread auf die UI zugreifen
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (this.Progress != null)
                {
                    this.Progress(Text);
                }
                else
                {
                    this.txtOut.AppendText(Text + "\n");
                    this.txtOut.ScrollToEnd();
                }
            }));
        }
        /// <summary>
        /// The close is queued the same way as AppendText, so text queued earlier at the same
        /// priority is shown before the window closes.
        /// </summary>
        public void DoClose()
        {
            // aus einem separaten Thread auf die UI zugreifen
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.Close();
            }));
        }

        /// <summary>
        /// Shows the full exception text in an error box and sets Handled, so the dispatcher does
        /// not pass the exception on.
        /// </summary>
        void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string text = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(text, "Fehler - Convert", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        private void Window_Activated(object sender, EventArgs e)
        {

        }
        
        /// <summary>
        /// Runs the start callback synchronously on the UI thread once the window has loaded. With
        /// no callback, the dialog only waits for Cancel.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Start != null)
            {
                Start();
            }
        }
    }

}
