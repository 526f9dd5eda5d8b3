/*
 * Progress window for a send run that also starts the work. When loaded, it launches a background
 * STA thread that runs one routine chosen by SendModus, and that thread reports back through the
 * public methods. Each of those methods queues its UI change on the window's dispatcher, so
 * callers need not be on the UI thread. SendModus and NurAbruf must be set before the window
 * loads.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Interop;
using Mibelix.Banco.Option;

#nullable disable
namespace Mibelix.Banco.Send;

#nullable enable

/// <summary>
/// Interaktionslogik für ConnWin.xaml
/// </summary>
public partial class ConnWin
{
    /// <summary>
    /// Invoked synchronously at Render priority, this empty delegate makes the caller wait until
    /// the dispatcher has run higher-priority queued work, such as the text update, and reached
    /// rendering, which forces a repaint.
    /// </summary>
    private static Action EmptyDelegate = delegate { };
    /// <summary>
    /// A value of -1 means no position has been saved yet; DoShow only restores a value of 0 or
    /// more.
    /// </summary>
    private double oldLeft = -1;
    private bool mCancelClicked = false;
    /// <summary>
    /// Character offset where the most recent AppendText line begins. SetTextLastRow cuts the text
    /// back to this offset but never moves it, so repeated calls keep replacing the same line.
    /// </summary>
    private int LastRowStartPos = 0;

    public ConnWin()
    {
        InitializeComponent();
        // Hintergrundbild
        BitmapImage bmpImg = new BitmapImage();
        bmpImg.BeginInit();
        // The background image comes from the settings (an image in the library).
        bmpImg.UriSource = new Uri(MibelixOption.GetSetting(MibelixOption.mibelixSettings.mibelixFrmConnect));
        bmpImg.EndInit();
        imgBack.Source = bmpImg;
        imgBack.Stretch = Stretch.Fill;
    }


    # region Methoden die von außen Aufgerufen werden können

    public void AppendText(string Text)
    {
        // geht notfalls aus einem anderen Thread!
        Dispatcher.BeginInvoke(new Action(() =>
        {
            LastRowStartPos = txtOut.Text.Length;
            txtOut.AppendText(Text + "\n");
            txtOut.ScrollToEnd();
            Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }));
    }

    public void SetTextLastRow(string Text)
    {
        // entfernt Zeilenen ab LastRowStartPos löscht dann den Rest und fügt eine neue Zeile ein
        Dispatcher.BeginInvoke(new Action(() =>
        {
            // Offsets of 10 or less are not cut, so a line that began within the first 11
            // characters gets the new text appended below it instead of being replaced. With 30
            // characters of text and an offset of 20, the last 10 characters are dropped first.
            if (LastRowStartPos > 10)
            {
                txtOut.Text = txtOut.Text.Substring(0, LastRowStartPos);
            }
            txtOut.AppendText(Text + "\n");
            txtOut.ScrollToEnd();
        }));
        // This runs on the caller's thread after the update is queued. From a worker thread, it
        // blocks until the queued Normal-priority update has run and rendering is reached.
        txtOut.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
    }

    public void SetAktionText(string Text)
    {
        // geht notfalls aus einem anderen Thread!
        Dispatcher.BeginInvoke(new Action(() =>
        {
            tbAktion.Text = Text;
        }));
    }
    public void SetProgress(int progressAktuell, int progressGesamt)
    {
        // geht notfalls aus einem anderen Thread!
        Dispatcher.BeginInvoke(new Action(() =>
        {
            progress.Value = progressAktuell;
            prgGesamt.Value = progressGesamt;
        }));
    }


    public void SetStatusText(string Text)
    {
        // geht notfalls aus einem anderen Thread!
        Dispatcher.BeginInvoke(new Action(() =>
        {
            tbStatus.Text = Text;
        }));
    }

    public void DoClose()
    {
        Dispatcher.BeginInvoke(new Action(() =>
        {
            Close();
        }));
    }

    #endregion

    /// <summary>
    /// Shows the exception text and marks it handled, so the dispatcher carries on instead of
    /// ending the application.
    /// </summary>
    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        string Caption = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
        MessageBox.Show(Caption, "Send.frmConnection", MessageBoxButton.OK, MessageBoxImage.Error);
        e.Handled = true;
    }

    private void cmdCancel_Click(object sender, RoutedEventArgs e)
    {
        Global.AbortSend = true;
        if (clsFreischalt.CommConnect)
        {
            Global.Comm.CancelSend();
        }
        else
        {
            // This is the hard path: with no Global.Hb, or on a second click after a cancel was
            // already requested, the worker thread is aborted if it is still running and the
            // window closes.
            if ((Global.Hb == null) || mCancelClicked)
            {
                // a Second Time cancel clicked - abort everything
                if (thread.IsAlive)
                {
                    thread.Abort();
                }
                Close();
            }
            else
            {
                AppendText("Sende-Vorgang wird abgebrochen - bitte warten");
                Global.Hb.CancelSend();
                mCancelClicked = true;
            }
        }
    }

    private void Window_Activated(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// At most one option row is shown, chosen in this order: log file path, chip card log, parser
    /// log, then NurAbruf. The worker thread starts in every case.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        mCancelClicked = false;

        // bei Log anzeigen oder Chip-Versand
        if (!string.IsNullOrEmpty(MibelixOption.Setting.PathLogfile)) // Logfile
        {
            rowHinweis.Height = new GridLength(30);
            chkLogfile.IsChecked = true;
            chkLogfile.Visibility = Visibility.Visible;
            tbLogfile.Text = tbLogfile.Text + Environment.NewLine + MibelixOption.Setting.PathLogfile;
        }
        else if (MibelixOption.SettAllUser.Setting.ChipcardLog) // Chip
        {
            rowHinweis.Height = new GridLength(30);
            chkChipLog.IsChecked = true;
            chkChipLog.Visibility = Visibility.Visible;
        }
        else if (MibelixOption.Flag.ParserLog) // ParserLog
        {
            rowHinweis.Height = new GridLength(30);
            chkParserLog.IsChecked = true;
            chkParserLog.Visibility = Visibility.Visible;
        }
        else if (NurAbruf)
        {
            rowHinweis.Height = new GridLength(30);
            chkShowAbruf.IsChecked = true;
            chkShowAbruf.Visibility = Visibility.Visible;
        }

        thread = new Thread(new ThreadStart(ContinueSend));
        // STA is the apartment that WPF objects and apartment-threaded COM components need. As a
        // background thread, it does not keep the process alive.
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
    }

    public void AddSendeMeldungenToLog()
    {
        // geht notfalls aus einem anderen Thread!
        Dispatcher.BeginInvoke(new Action(() =>
        {
            Log.Add(Environment.NewLine + "_________________Sendemeldungen___________________" + Environment.NewLine +
                    Environment.NewLine);
            Log.Add(txtOut.Text);
        }));
    }

    public void Finished()
    {
        Dispatcher.BeginInvoke(new Action(() =>
        {
            progress.Value = 100;
            Global.SetProgress(100);

            // The button keeps its click handler, so clicking Ok runs cmdCancel_Click. That closes
            // the window only when no Comm connection is active and either Global.Hb is null or a
            // cancel was already requested.
            cmdCancel.Content = "Ok";
            Activate();

            if (thread.IsAlive) AppendText("Finished: Thread alive");
        }));
    }

    private Thread thread;

    private void ContinueSend()
    {
        // Runs on the worker thread; a SendModus that matches none of the three branches runs
        // nothing but is still logged as finished.
        if (SendModus == Global.eSendModus.Freischalt)
        {
            clsFreischalt.ContinueSendFreischalt();
        }
        else if (SendModus == Global.eSendModus.FirstInit)
        {
            clsFirstInit.ContinueFirstInit();
        }
        else if (SendModus == Global.eSendModus.HbciAdmin)
        {
            clsHbciAdmin.DoHbciAdmin();
        }

        Log.Add("ContinueSend Finished");
    }

    public void DoHide()
    {
        Dispatcher.BeginInvoke(new Action(() =>
        {
            // Moves the window far off screen instead of hiding it. A negative Left is saved as 0,
            // so a window at -200 comes back at 0.
            if (Left >= 0) oldLeft = Left;
            else oldLeft = 0;
            Left = -10000;
        }));
    }

    public void DoShow()
    {
        Dispatcher.BeginInvoke(new Action(() =>
        {
            Activate();
            if (oldLeft >= 0) Left = oldLeft;
        }));
    }

    private void chkChipLog_Unchecked(object sender, RoutedEventArgs e)
    {
        MibelixOption.SettAllUser.Setting.ChipcardLog = false;
    }

    private void chkLogfile_Unchecked(object sender, RoutedEventArgs e)
    {
        MibelixOption.Setting.PathLogfile = "";
    }

    private void chkShowAbruf_Unchecked(object sender, RoutedEventArgs e)
    {
        MibelixOption.Flag.OnlShowConnWin = false;
    }

    private void ChkParserLog_Unchecked(object sender, RoutedEventArgs e)
    {
        MibelixOption.Flag.ParserLog = false;
    }

    /// <summary>
    /// Read by ContinueSend on the worker thread, so it must be set before the window loads;
    /// NurAbruf is read in Window_Loaded.
    /// </summary>
    internal Global.eSendModus SendModus;
    public bool NurAbruf;
}
