using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Mibelix.Banco.Option
{
    /// <summary>
    /// Small progress window for a long job on the UI thread: a text, a bar (0 … 100) and, when
    /// asked for, a cancel button. Setting Text or Progress lets the window repaint and take the
    /// cancel click; the job reads Canceled or handles the event Cancel.
    /// </summary>
    public class MibelixProgress : Window
    {
        public delegate void CancelEventHandler();
        public event CancelEventHandler Cancel;

        readonly TextBlock mText = new TextBlock { Margin = new Thickness(10, 10, 10, 6), TextWrapping = TextWrapping.Wrap };
        readonly ProgressBar mBar = new ProgressBar { Height = 18, Margin = new Thickness(10, 0, 10, 10), Minimum = 0, Maximum = 100 };
        readonly Button mCancel = new Button { Content = "Abbrechen", Width = 90, Margin = new Thickness(10, 0, 10, 10), HorizontalAlignment = HorizontalAlignment.Right };

        public bool Canceled { get; private set; }

        public MibelixProgress() : this("", "", false) { }

        public MibelixProgress(string Titel, string Text, bool MitAbbruch = false)
        {
            StackPanel sp = new StackPanel();
            sp.Children.Add(mText);
            sp.Children.Add(mBar);
            sp.Children.Add(mCancel);
            Content = sp;
            SizeToContent = SizeToContent.Height;
            Width = 380;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.ToolWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            mCancel.Click += (s, e) => { Canceled = true; Cancel?.Invoke(); };
            Setze(Titel, Text, MitAbbruch);
        }

        void Setze(string Titel, string Text, bool MitAbbruch)
        {
            Title = Titel;
            mText.Text = Text;
            mCancel.Visibility = MitAbbruch ? Visibility.Visible : Visibility.Collapsed;
            Canceled = false;
        }

        public void Show(string Titel, string Text, bool MitAbbruch)
        {
            Setze(Titel, Text, MitAbbruch);
            mBar.Value = 0;
            Show();
        }

        public new void Show()
        {
            if (Owner == null && Application.Current != null && Application.Current.MainWindow != this
                && Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
                Owner = Application.Current.MainWindow;
            base.Show();
            DoEvents();
        }

        public string Text
        {
            get { return mText.Text; }
            set { mText.Text = value; DoEvents(); }
        }

        public double Progress
        {
            get { return mBar.Value; }
            set { mBar.Value = Math.Max(0, Math.Min(100, value)); DoEvents(); }
        }

        static void DoEvents()
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }
    }
}
