using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Option
{
    public static partial class MibelixOption
    {
        #region Optionen
        static bool mIsSqlServer;

        public static bool ShowOptions(bool IsSqlServer)
        {
            // The value stays set, so later calls of ShowOptions(string) build the Backup page
            // with the last value given here.
            mIsSqlServer = IsSqlServer;
            return ShowOptions("");
        }

        /// <summary>
        /// Zeigt die Optionen-Seiten (012) in einem Fenster; mit Page wird die Seite dieses Titels gewählt.
        /// Gibt true zurück, wenn die Optionen gespeichert wurden.
        /// </summary>
        public static bool ShowOptions(string Page = "")
        {
            bool expert = Flag.AnzOptExpert;
            var backup = new Backup(expert, mIsSqlServer);
            var online = new Online(expert);
            var zahlung = new Zahlung(expert);
            var drucken = new Drucken(expert);
            var umsatz = new Umsatz(expert);
            var pfade = new Pfade();
            var reset = new Reset();
            // Each entry holds the tab title, the page, its grid and the save action. Reset has no
            // save action, so it is skipped when saving.
            var seiten = new List<Tuple<string, MibelixWizardPage, Grid, Action>>
            {
                Tuple.Create("Datensicherung", (MibelixWizardPage)backup, backup.GetGrid(), (Action)backup.SaveOptions),
                Tuple.Create("Online", (MibelixWizardPage)online, online.GetGrid(), (Action)online.SaveOptions),
                Tuple.Create("Zahlung", (MibelixWizardPage)zahlung, zahlung.GetGrid(), (Action)zahlung.SaveOptions),
                Tuple.Create("Drucken", (MibelixWizardPage)drucken, drucken.GetGrid(), (Action)drucken.SaveOptions),
                Tuple.Create("Umsätze", (MibelixWizardPage)umsatz, umsatz.GetGrid(), (Action)umsatz.SaveOptions),
                Tuple.Create("Pfade", (MibelixWizardPage)pfade, pfade.GetGrid(), (Action)pfade.SaveOptions),
                Tuple.Create("Zurücksetzen", (MibelixWizardPage)reset, reset.GetGrid(), (Action)null),
            };

            var win = new Window { Title = "Optionen", Width = 760, Height = 560, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            // The owner is set only when it is loaded, because WPF rejects an owner window that
            // has not been shown.
            if (Owner != null && Owner.IsLoaded) win.Owner = Owner;
            var tabs = new TabControl();
            foreach (var s in seiten)
            {
                // The grid is taken off the page so it can go into the tab, since a WPF element
                // can have only one parent.
                s.Item2.Content = null;
                var tab = new TabItem { Header = s.Item1, Content = new ScrollViewer { Content = s.Item3, VerticalScrollBarVisibility = ScrollBarVisibility.Auto } };
                tabs.Items.Add(tab);
                // The title must match Page exactly. If nothing matches, no tab is chosen here and
                // the control's default applies.
                if (s.Item1 == Page) tabs.SelectedItem = tab;
            }
            // Reset closes the dialog as cancelled, so ok stays false and no page is saved.
            reset.CloseWizard += () => win.DialogResult = false;

            bool ok = false;
            var ok_ = new Button { Content = "OK", Width = 90, Margin = new Thickness(4), IsDefault = true };
            var cancel = new Button { Content = "Abbrechen", Width = 90, Margin = new Thickness(4), IsCancel = true };
            // ok is set only here. Abbrechen, Escape and the close box all leave it false.
            ok_.Click += (o, e) => { ok = true; win.DialogResult = true; };
            var knoepfe = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            knoepfe.Children.Add(ok_);
            knoepfe.Children.Add(cancel);
            var dock = new DockPanel();
            DockPanel.SetDock(knoepfe, Dock.Bottom);
            dock.Children.Add(knoepfe);
            dock.Children.Add(tabs);
            win.Content = dock;
            win.ShowDialog();

            if (ok)
            {
                // Pages save in list order, and all of them are then written with a single
                // Serializer.Write.
                foreach (var s in seiten)
                    if (s.Item4 != null) s.Item4();
                Serializer.Write();
            }
            // Pages are closed whether or not the dialog was confirmed.
            foreach (var s in seiten) s.Item2.Close();
            return ok;
        }
        #endregion
    }
}
