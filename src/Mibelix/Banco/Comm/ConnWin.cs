using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Verbindung zum Freischalt-Server: ShowDialog zeigt das Fenster und startet darin die Übertragung
    /// von Comm; AppendText meldet den Verlauf (Fenster, Progress), Comm schließt mit DoClose.
    /// </summary>
    public class ConnWin
    {
        public delegate void DelProgress(string text);
        public event DelProgress Progress;

        public GardaRia Comm = null;
        private string mTitle;
        private string mText;
        private object mWin = null;     // Window und TextBox (object: ohne Fenster lädt die Klasse auch ohne WPF)
        private object mInfo = null;

        public ConnWin(string title, string text)
        {
            mTitle = title;
            mText = text;
        }

        /// <summary>
        /// Blocks until the window closes. StartSend runs from Loaded, so the whole exchange
        /// happens while the dialog is open. mWin is null again afterwards, so later AppendText and
        /// DoClose calls skip the window.
        /// </summary>
        public void ShowDialog()
        {
            TextBox info = new TextBox { IsReadOnly = true, TextWrapping = TextWrapping.Wrap, Text = mText, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            Window win = new Window { Title = mTitle, Width = 420, Height = 260, Content = info, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            if (Comm != null && Comm.Owner != null) win.Owner = Comm.Owner;
            win.Loaded += (s, e) => { if (Comm != null) Comm.StartSend(); };
            mInfo = info;
            mWin = win;
            win.ShowDialog();
            mWin = null;
        }

        /// <summary>
        /// Can be called before, during or after the dialog: text always goes to Log and to
        /// Progress, but reaches the window only while ShowDialog runs.
        /// </summary>
        public void AppendText(string text)
        {
            Log.Add(text);
            if (mWin != null) Zeigen(text);
            if (Progress != null) Progress(text);
        }

        private void Zeigen(string text)
        {
            TextBox info = (TextBox)mInfo;
            // BeginInvoke lets callers on other threads append; the update runs later on the
            // window's dispatcher.
            info.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                info.AppendText("\n" + text);
                info.ScrollToEnd();
            }));
        }

        public void DoClose()
        {
            if (mWin != null) Schliessen();
        }

        private void Schliessen()
        {
            Window win = (Window)mWin;
            // The close is queued, so the IsLoaded test runs at execution time and skips a window
            // that is already closed, e.g. after a second DoClose.
            win.Dispatcher.BeginInvoke(new System.Action(() => { if (win.IsLoaded) win.Close(); }));
        }
    }
}
