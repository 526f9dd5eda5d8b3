/*
 * A WPF window that shows a title and a message, runs the caller's start callback once it has
 * loaded, and displays progress text. AppendText and DoClose queue their work on the window's
 * Dispatcher with BeginInvoke, so worker threads may call them. Both return before the text
 * appears or the window closes.
 */
using System;
using System.Windows;
using Mibelix.Banco;
using Mibelix.Banco.Scraping;

namespace Mibelix.Banco.Scraping
{
    /// <summary>
    /// Interaktionslogik für ConnWin.xaml
    /// </summary>
    public partial class ConnWin : Window
    {
        public delegate void DelProgress(string text);
        public event DelProgress Progress;
        public delegate void CallbackStart();
        public event CallbackStart Start;

        public ConnWin(string titel, string text, CallbackStart start)
        {
            InitializeComponent();
            this.Title = titel;
            this.lblTitel.Text = text;   
            // The callback is stored as the Start handler and only runs from Window_Loaded.
            this.Start = start;
        }

        // update log display
        public void AppendText(string Text)
        {
            this.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                // With a Progress subscriber, the text goes only to that subscriber and the text
                // box stays unchanged.
                if (Progress != null)
                {
                    Progress(Text);
                }
                else
                {
                    this.txtOut.AppendText(Text + "\n");
                    this.txtOut.ScrollToEnd();
                }
            }));
        }

        public void DoClose()
        {
            this.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                this.Close();
            }));
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string message = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();

            MessageBox.Show(message, "Fehler - Convert", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps WPF from rethrowing it after the message box.
            e.Handled = true;
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }

        // run Abfrage
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Start != null)
            {
                // This runs on the UI thread, so a long callback freezes the window until it
                // returns.
                Start();                
            }
        }
    }
}
