/*
 * Builds the main window's ribbon from the fixed Karten table. Each row becomes a tab: its first
 * entry is the caption and the rest are button keys. A Favoriten tab, filled at run time, comes
 * last. Every button reports its key through Click. The constructor leaves the TabControl empty,
 * so Init must run before anything shows. AddAuto offers visited functions as favourites once per
 * session, and LoadSettings resets both the favourites and that record.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Menüband des Hauptfensters: Registerkarten mit den Funktionen (Click meldet den Schlüssel,
    /// den MainWindow.ribbon_Click auswertet) und eine Karte Favoriten, in die besuchte Seiten
    /// nach Rückfrage (frmRibbonAuto) aufgenommen werden. Doppelklick auf eine Karte klappt ein.
    /// </summary>
    public class MibelixRibbon : UserControl
    {
        public delegate void ClickEvent(string Key);
        public event ClickEvent Click;
        public delegate void MinimizeChangedEvent();
        public event MinimizeChangedEvent MinimizeChanged;

        /// <summary>
        /// Element 0 of each row is the tab caption. The remaining entries are button keys, which
        /// are also used in lower case to look up the button images. AddAuto accepts only these
        /// keys.
        /// </summary>
        private static readonly string[][] Karten =
        {
            new[] { "Start", "Übersicht", "Umsätze", "Kontoauszüge", "Umsatzvorschau", "Konten abrufen", "Suche", "Drucken", "Zurück" },
            new[] { "Zahlungsverkehr", "Überweisung", "Umbuchung", "Dauerauftrag", "Terminüberweisung", "Lastschrift", "Auslandsüberweisung", "Sammelüberweisung", "Sammellastschrift", "Sammelaufträge", "Aufträge", "Offene Aufträge", "Geplante Zahlungen", "Wiederkehrende Zahlungen", "Bekannte Lastschriften", "Empfänger", "Rechnungen", "Sendeprotokolle", "Handy laden" },
            new[] { "Auswertung", "Auswertung", "Budgetplanung", "Chart", "Kategorien", "Regeln", "Kostenstellen", "Export", "Sofort-Export", "Import" },
            new[] { "Anlagen", "Depot", "Kauf und Verkauf", "Orderbuch", "Festgeld", "Tagesgeld", "Baufi", "Freistellungsaufträge" },
            new[] { "Verwaltung", "KontoNeu", "Konten verwalten", "Zugänge/Medien", "Kartenleser", "Chipkarten", "Benutzer wechseln", "BenutzerNeu", "BenutzerEdit", "BenutzerLoeschen", "Rechte", "Optionen", "Layout" },
            new[] { "Extras", "Daten sichern", "Daten wiederherstellen", "Archivierung", "Umzug", "Demo-Daten", "Update", "Freischaltung", "Support", "Fernwartung", "Handbuch", "Internet", "Produktinfo", "SQLServer", "Beenden" }
        };

        private readonly TabControl tabs = new TabControl();
        private readonly WrapPanel wpFavoriten = new WrapPanel();
        /// <summary>
        /// Holds keys already offered this session, whether accepted or not, so the dialog appears
        /// at most once per key.
        /// </summary>
        private readonly HashSet<string> mGefragt = new HashSet<string>();
        /// <summary>
        /// Starts with the shared skin images, which Init may replace.
        /// </summary>
        private MibelixImages mImages = Global.Images;
        private bool mMinimized;

        public MibelixRibbon()
        {
            Content = tabs;
            // Only a double-click on a tab's header text toggles minimizing; double-clicks inside
            // the content do not.
            tabs.MouseDoubleClick += (s, e) => { if (e.OriginalSource is TextBlock && ((TextBlock)e.OriginalSource).Parent is TabItem) IsMinimized = !IsMinimized; };
        }

        public void Init(MibelixImages images)
        {
            // A null argument keeps the current images.
            mImages = images ?? mImages;
            tabs.Items.Clear();
            foreach (string[] karte in Karten)
            {
                var wp = new WrapPanel();
                foreach (string key in karte.Skip(1)) wp.Children.Add(NewButton(key));
                tabs.Items.Add(new TabItem { Header = new TextBlock { Text = karte[0] }, Content = wp });
            }
            // Favoriten is always added last, which LoadSettings relies on when selecting it by
            // index.
            tabs.Items.Add(new TabItem { Header = new TextBlock { Text = "Favoriten" }, Content = wpFavoriten });
            tabs.SelectedIndex = 0;
        }

        private Button NewButton(string key)
        {
            var sp = new StackPanel();
            sp.Children.Add(new Image { Source = mImages.ToolbarByName(key.ToLower()).Image, Width = 32, Height = 32 });
            sp.Children.Add(new TextBlock { Text = key, TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap, MaxWidth = 80 });
            var b = new Button { Content = sp, Tag = key, Margin = new Thickness(2), Padding = new Thickness(4, 2, 4, 2), MinWidth = 64, Background = System.Windows.Media.Brushes.Transparent };
            // The key is read from the sender's Tag, so a favourite copy reports the same key as
            // the original button.
            b.Click += (s, e) => { if (Click != null) Click((string)((Button)s).Tag); };
            return b;
        }

        /// <summary>Bietet eine besuchte Funktion einmal je Sitzung als Favorit an.</summary>
        public void AddAuto(string key)
        {
            // The key is recorded before the other checks, so a key that is not a button or is
            // already a favourite is not checked again this session.
            if (string.IsNullOrEmpty(key) || mGefragt.Contains(key)) return;
            mGefragt.Add(key);
            // Skip(1) excludes captions; "Auswertung" still passes because it is also listed as a
            // button key.
            if (!Karten.Any(k => k.Skip(1).Contains(key))) return;
            if (wpFavoriten.Children.OfType<Button>().Any(b => (string)b.Tag == key)) return;
            // `as` passes null to the dialog when the image is not a BitmapImage. ShowDialog
            // blocks until the user answers.
            var f = new frmRibbonAuto(mImages.ToolbarByName(key.ToLower()).Image as BitmapImage, key);
            f.Owner = Window.GetWindow(this);
            f.ShowDialog();
            if (f.Result) wpFavoriten.Children.Add(NewButton(key));
        }

        /// <summary>Einstellungen des (neuen) Benutzers: Favoriten neu, Farben.</summary>
        public void LoadSettings()
        {
            // Favourites are only cleared here, not reloaded, so a new user starts with an empty
            // Favoriten tab and fresh prompts.
            wpFavoriten.Children.Clear();
            mGefragt.Clear();
            SetColors();
            // With the start flag set, the last tab, Favoriten, is selected.
            if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.C_LFLAG_PRGSTART_FAV)) tabs.SelectedIndex = tabs.Items.Count - 1;
        }

        public void SetColors()
        {
            Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.BanCo);
        }

        public bool IsMinimized
        {
            get { return mMinimized; }
            set
            {
                mMinimized = value;
                // Only the tab contents collapse, and the headers stay visible so a double-click
                // can restore them. MinimizeChanged fires on every assignment, even when the value
                // did not change.
                foreach (TabItem ti in tabs.Items) ((FrameworkElement)ti.Content).Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                if (MinimizeChanged != null) MinimizeChanged();
            }
        }
    }
}
