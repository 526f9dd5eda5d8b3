/*
 * Lists the entries of a shared clsInfos collection in a window. Opening an entry starts its file
 * from the Infos folder under the licence path and marks it read. Deleting removes it by its file
 * number. After a change that affects the display, the list is rebuilt from the collection through
 * Fuellen.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Zeigt die Infos des Freischalt-Servers (Dateien in LicPfad\Infos\): öffnen markiert als gelesen.
    /// </summary>
    public class frmInfo : Window
    {
        private clsInfos mInfos;
        private GardaRia mComm;
        private ListBox lstInfos = new ListBox();

        public frmInfo(clsInfos infos, GardaRia comm)
        {
            mInfos = infos;
            mComm = comm;
            Title = "Infos";
            Width = 480;
            Height = 320;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The button row is docked to the bottom and added before the list, so the list, as
            // the last child, fills the remaining space.
            DockPanel dp = new DockPanel();
            StackPanel sp = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            DockPanel.SetDock(sp, Dock.Bottom);
            sp.Children.Add(Knopf("Öffnen", (s, e) => Oeffnen()));
            sp.Children.Add(Knopf("Löschen", (s, e) => Loeschen()));
            sp.Children.Add(Knopf("Schließen", (s, e) => Close()));
            dp.Children.Add(sp);
            dp.Children.Add(lstInfos);
            // A double-click does the same as the Öffnen button.
            lstInfos.MouseDoubleClick += (s, e) => Oeffnen();
            Content = dp;
            Fuellen();
        }

        private Button Knopf(string text, RoutedEventHandler click)
        {
            Button b = new Button { Content = text, Margin = new Thickness(4), MinWidth = 80 };
            b.Click += click;
            return b;
        }

        private void Fuellen()
        {
            // Fuellen runs again after every open or delete, so the old items must be cleared
            // first or every entry would appear twice.
            lstInfos.Items.Clear();
            foreach (clsFileInfo fi in mInfos.Infos)
            {
                // Unread entries get the "NEU  " prefix and bold text. Tag keeps the clsFileInfo
                // so Auswahl can get it back from the selected item.
                lstInfos.Items.Add(new ListBoxItem
                {
                    Content = (fi.IsRead ? "" : "NEU  ") + fi.Titel,
                    FontWeight = fi.IsRead ? FontWeights.Normal : FontWeights.Bold,
                    Tag = fi
                });
            }
        }

        private clsFileInfo Auswahl
        {
            // Null when nothing is selected, in which case Oeffnen and Loeschen return at once.
            get { return lstInfos.SelectedItem == null ? null : (clsFileInfo)((ListBoxItem)lstInfos.SelectedItem).Tag; }
        }

        private void Oeffnen()
        {
            clsFileInfo fi = Auswahl;
            if (fi == null) return;
            // The path is built by plain concatenation, so the LicPfad setting must end with a
            // separator. For example, a setting ending in "\Lic\" with file a.pdf gives
            // "…\Lic\Infos\a.pdf".
            string file = MibelixOption.GetSetting(MibelixOption.mibelixSettings.LicPfad) + "Infos\\" + fi.DateiName;
            // The shell opens the file in the program registered for its type. A missing file is
            // skipped without a message, but the entry is still marked read below.
            if (File.Exists(file)) Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
            // The counter is lowered only on the first opening, so opening the same entry twice
            // counts once.
            if (!fi.IsRead)
            {
                fi.MarkAsRead();
                mInfos.CountUnread--;
                Fuellen();
            }
        }

        private void Loeschen()
        {
            clsFileInfo fi = Auswahl;
            if (fi == null) return;
            mInfos.Delete(fi.DateiNummer);
            Fuellen();
        }
    }
}
