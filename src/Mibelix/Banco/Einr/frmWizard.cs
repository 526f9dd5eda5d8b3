/*
 * Window that leads through setting up a bank access in six wizard pages: method, bank, medium,
 * security method, user and finish. Each page's OnLoad fills its fields from Hbci.Einr.Global, and
 * its Plausi checks the input and writes it back. This shared static state is how the pages pass
 * values to one another. For example, the method chosen on the first page sets Modus, which
 * decides the default port on the bank page, and HoleBPD on the bank page supplies the labels used
 * by the user page. The last page runs HbciFirstInit and stores its outcome in Global.Result for
 * the caller to read after the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Hbci.Einr;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;
using EinrGlobal = Mibelix.Banco.Hbci.Einr.Global;

namespace Mibelix.Banco.Einr
{
    /// <summary>
    /// Wizard for a bank access (MibelixHbciEinr): method, bank, medium, security method, user, then the first
    /// initialisation. All values go into Hbci.Einr.Global; Global.Result tells the caller whether it worked.
    /// </summary>
    public class frmWizard : Window
    {
        readonly MibelixWizard wiz = new MibelixWizard();

        public frmWizard()
        {
            Title = "Bankzugang einrichten";
            Width = 800; Height = 560;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = wiz;
            wiz.BtnCloseClicked += (s, e) => Close();
            wiz.BtnFinishClicked += (s, e) => Close();
            // The page titles given here are the names that pageVerfahren passes to wiz.Visible,
            // so the titles "Medium" and "Sicherheit" must stay the same in both places.
            wiz.AddPage("Willkommen", new pageVerfahren(wiz), "");
            wiz.AddPage("Bank", new pageBank(), "");
            wiz.AddPage("Medium", new Medium(wiz), "");
            wiz.AddPage("Sicherheit", new pageSicherheit(), "");
            wiz.AddPage("Benutzer", new pageBenutzer(), "");
            wiz.AddPage("Fertig", new pageFertig(), "Fertig stellen");
            wiz.ShowPage(0);
        }

        /// <summary>A page made of label/field rows.</summary>
        abstract class Seite : MibelixWizardPage
        {
            protected readonly StackPanel Zeilen = new StackPanel { Margin = new Thickness(20) };
            protected Seite(string text) { Content = Zeilen; Zeilen.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) }); }
            /// <summary>
            /// Adds one row with a 200-wide label and the field set to 300 wide. It returns the
            /// same field so that the caller can keep it in a readonly field.
            /// </summary>
            protected T Zeile<T>(string label, T feld) where T : FrameworkElement
            {
                var sp = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 4) };
                sp.Children.Add(new TextBlock { Text = label, Width = 200 });
                feld.Width = 300;
                sp.Children.Add(feld);
                Zeilen.Children.Add(sp);
                return feld;
            }
        }

        class pageVerfahren : Seite
        {
            readonly RadioButton[] rb = new RadioButton[4];
            readonly MibelixWizard wiz;
            public pageVerfahren(MibelixWizard w) : base("Bitte wählen Sie das Sicherheitsverfahren Ihres Bankzugangs.")
            {
                wiz = w;
                string[] t = { "PIN/TAN", "Chipkarte", "Neue Schlüsseldatei", "Vorhandene Schlüsseldatei" };
                // The index of each radio button is the numeric value of EinrGlobal.einrTyp:
                // OnLoad indexes rb with the enum, and Plausi casts the index back. The order of
                // the texts must therefore match the enum.
                for (int i = 0; i < 4; i++) { rb[i] = new RadioButton { Content = t[i], GroupName = "v", Margin = new Thickness(0, 4, 0, 4) }; Zeilen.Children.Add(rb[i]); }
            }
            public override bool OnLoad() { rb[(int)EinrGlobal.Verfahren].IsChecked = true; return true; }
            public override bool Plausi()
            {
                // If no button is checked, Verfahren keeps its earlier value.
                for (int i = 0; i < 4; i++) if (rb[i].IsChecked == true) EinrGlobal.Verfahren = (EinrGlobal.einrTyp)i;
                switch (EinrGlobal.Verfahren)
                {
                    // Only PIN/TAN fixes Modus here. For the other methods, Modus is left for the
                    // Sicherheit page to set.
                    case EinrGlobal.einrTyp.PinTan: EinrGlobal.Medium = HbMedium.PinTan; EinrGlobal.Modus = HbSecModus.PinTan; break;
                    case EinrGlobal.einrTyp.Chipkarte: EinrGlobal.Medium = HbMedium.Chipkarte; break;
                    // Both key-file choices, new and existing, use the same key-file medium.
                    default: EinrGlobal.Medium = HbMedium.htmKeyFile; break;
                }
                // PIN/TAN needs no medium and no security profile
                Visibility v = EinrGlobal.Verfahren == EinrGlobal.einrTyp.PinTan ? Visibility.Collapsed : Visibility.Visible;
                // Hiding the two pages by title also reverses itself: if the user comes back and
                // switches away from PIN/TAN, the pages are shown again.
                wiz.Visible("Medium", v);
                wiz.Visible("Sicherheit", v);
                return true;
            }
        }

        class pageBank : Seite
        {
            readonly TextBox blz, name, url, port;
            readonly ComboBox version = new ComboBox();
            public pageBank() : base("Bitte geben Sie die Daten Ihrer Bank an (siehe die Zugangsdaten Ihrer Bank).")
            {
                blz = Zeile("Bankleitzahl:", new TextBox());
                name = Zeile("Bankname:", new TextBox());
                url = Zeile("Internet-Adresse (URL):", new TextBox());
                port = Zeile("Port:", new TextBox());
                foreach (int v in new[] { 300, 220, 210 }) version.Items.Add(v);
                Zeile("HBCI-Version:", version);
            }
            public override bool OnLoad()
            {
                blz.Text = EinrGlobal.BLZ; name.Text = EinrGlobal.BankName; url.Text = EinrGlobal.URL;
                // A stored port greater than 0 wins. Otherwise the default depends on Modus as set
                // on the first page: 443 for PIN/TAN and 3000 for the other methods.
                port.Text = EinrGlobal.Port > 0 ? EinrGlobal.Port.ToString() : (EinrGlobal.Modus == HbSecModus.PinTan ? "443" : "3000");
                // The combo box holds boxed ints, so a stored version outside 300, 220 and 210
                // selects nothing, and 300 is then used.
                version.SelectedItem = EinrGlobal.HbciVersion > 0 ? EinrGlobal.HbciVersion : 300;
                return true;
            }
            public override bool Plausi()
            {
                // Only the length of the trimmed bank code is checked: any 8 characters pass. The
                // URL just has to be non-empty.
                if (blz.Text.Trim().Length != 8 || url.Text.Trim() == "") { MibelixOption.MsgBox("Bitte geben Sie Bankleitzahl und Internet-Adresse an."); return false; }
                EinrGlobal.BLZ = blz.Text.Trim(); EinrGlobal.BankName = name.Text.Trim(); EinrGlobal.URL = url.Text.Trim();
                // The cast works because every item is a boxed int. When nothing is selected, 300
                // is used.
                EinrGlobal.Port = MibelixProcs.StringToInt(port.Text); EinrGlobal.HbciVersion = (int)(version.SelectedItem ?? 300);
                // the bank's parameters decide the methods and labels of the next pages
                if (!EinrGlobal.HoleBPD()) { MibelixOption.MsgBox("Die Bankparameter konnten nicht geholt werden."); return false; }
                return true;
            }
        }

        class pageSicherheit : Seite
        {
            readonly MibelixComboBox cbo = new MibelixComboBox();
            public pageSicherheit() : base("Sicherheitsverfahren des Zugangs:") { Zeile("Verfahren:", cbo); }
            public override bool OnLoad() { EinrGlobal.zeigeComboBoxSicherheit(cbo); return true; }
            public override bool Plausi()
            {
                // With no SicherheitsModus selected, Modus is left unchanged and the page still
                // passes.
                if (cbo.SelectedItem is SicherheitsModus s) EinrGlobal.Modus = s.Modus;
                return true;
            }
        }

        class pageBenutzer : Seite
        {
            readonly TextBox ben, kid;
            readonly TextBlock lBen, lKid;
            public pageBenutzer() : base("Bitte geben Sie Ihre Zugangsdaten ein.")
            {
                ben = Zeile("Benutzerkennung:", new TextBox());
                kid = Zeile("Kunden-ID:", new TextBox());
                // Children[0] of Zeilen is the intro text from the Seite constructor, and each
                // Zeile call adds one row whose first child is the label. So indexes 1 and 2 are
                // the label TextBlocks of the two rows added just above, and they break if rows
                // are added before them.
                lBen = (TextBlock)((StackPanel)Zeilen.Children[1]).Children[0];
                lKid = (TextBlock)((StackPanel)Zeilen.Children[2]).Children[0];
            }
            public override bool OnLoad()
            {
                // A label from EinrGlobal replaces the default text only when it is non-empty.
                if (EinrGlobal.LabelBenKennung != "") lBen.Text = EinrGlobal.LabelBenKennung;
                if (EinrGlobal.LabelKundenId != "") lKid.Text = EinrGlobal.LabelKundenId;
                ben.Text = EinrGlobal.Benutzer; kid.Text = EinrGlobal.KundenId;
                return true;
            }
            public override bool Plausi()
            {
                // Only the user ID is required; the customer ID may stay empty.
                if (ben.Text.Trim() == "") { MibelixOption.MsgBox("Bitte geben Sie Ihre Benutzerkennung ein."); return false; }
                EinrGlobal.Benutzer = ben.Text.Trim(); EinrGlobal.KundenId = kid.Text.Trim();
                return true;
            }
        }

        class pageFertig : Seite
        {
            public pageFertig() : base("Mit \"Fertig stellen\" wird der Zugang angelegt und mit Ihrer Bank synchronisiert; dabei werden Ihre Konten übernommen.") { }
            public override bool OnLoad() => true;
            public override bool Plausi()
            {
                HbElementTyp falsch = HbElementTyp.Unbekannt;
                // The element type returned through falsch is not used here. Only the true or
                // false result is kept, so the caller can read it after the window closes.
                EinrGlobal.Result = EinrGlobal.HbciFirstInit(ref falsch);
                return EinrGlobal.Result;
            }
        }
    }
}
