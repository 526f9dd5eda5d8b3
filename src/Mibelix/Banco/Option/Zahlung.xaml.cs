/*
 * Options page for payments: OptionControl rows in optZah, plus the standalone pairs
 * chkZahlVwz/txtZahlVwz and chkZahlBetrag/txtZahlBetrag. The spZahlungErstellen panel is shown
 * only in expert mode. ShowOptions rebuilds the rows and loads the standalone values. SaveOptions
 * stores the rows through optZah.Save, the check boxes as flags and the texts as settings. The
 * amount box filters input to digits with a single comma, and it turns a typed period into a comma
 * at the caret.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.Option;

/// <summary>
/// Interaction logic for Zahlung.xaml
/// </summary>
public partial class Zahlung
{
    private bool mExpert = false;

    public Zahlung(bool Expert)
    {
        InitializeComponent();
        mExpert = Expert;
        ShowOptions();
    }

    public bool Expert
    {
        set
        {
            mExpert = value;
            // As in Umsatz, this rebuilds every row from the stored flags and drops unsaved ticks;
            // it also reloads the standalone boxes and texts.
            ShowOptions();
        }
    }

    public Grid GetGrid()
    {
        return grd;
    }

    public override bool OnLoad()
    {
        return true;
    }

    public override bool Plausi()
    {
        return true;
    }

    public void SaveOptions()
    {
        // The standalone boxes are not OptionControls, so optZah.Save skips them and they are
        // written explicitly below.
        optZah.Save();

        MibelixOption.SetFlag(MibelixOption.mibelixFlags.UmsZahlVWZHinzu, chkZahlVwz.IsChecked.Value);
        MibelixOption.SetFlag(MibelixOption.mibelixFlags.UmsZahlBetragAb, chkZahlBetrag.IsChecked.Value);

        MibelixOption.Setting.UmsZahlVWZHinzu = txtZahlVwz.Text;
        MibelixOption.Setting.UmsZahlBetragAb = txtZahlBetrag.Text;
    }

    private void ShowOptions()
    {
        optZah.Clear();
        optZah.AddHeader("Allgemeine Zahlungs-Optionen");
        AddOption(MibelixOption.mibelixFlags.ZahlUseDefaultKonto, "Bei neuem Einzelauftrag aktives Konto vorschlagen");
        AddOption(MibelixOption.mibelixFlags.ZahlNeuStop, "Neue Zahlung mit Status 'gesperrt' anlegen", true);
        AddOption(MibelixOption.mibelixFlags.ZahlAutoEPay, "E.Pay: Beim Aufruf von 'Einzelaufträge' prüfen, ob Kontodaten in der Zwischenablage");
        AddOption(MibelixOption.mibelixFlags.ZahlSkontoInVwz, "Bei Skonto-Abzug Hinweis in VWZ-Zeile einfügen (ab Profi-Version)", true);

        optZah.AddHeader("Anzeigen");
        AddOption(MibelixOption.mibelixFlags.ZahlShowCtrlWin, "Kontrollfenster zur Bestätigung von Zahlungen anzeigen");
        AddOption(MibelixOption.mibelixFlags.ZahlShowOfflineWin, "Bestätigungsfenster bei Offline-Zahlungen anzeigen", true);
        AddOption(MibelixOption.mibelixFlags.SammelWiederkFaellig, "Hinweis anzeigen, wenn wiederkehrende Zahlungen fällig sind", true);

        optZah.AddHeader("Empfänger / Vorlagen");
        AddOption(MibelixOption.mibelixFlags.ZahlAutoComplete, "Autovervollständigen bei Empfänger-Daten");
        AddOption(MibelixOption.mibelixFlags.ZahlEmpfBetrag, "Bei Auswahl einer Vorlage oder über STRG+Z aus den Umsätzen Betrag verwenden");

        chkZahlVwz.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.UmsZahlVWZHinzu);
        chkZahlBetrag.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.UmsZahlBetragAb);

        txtZahlVwz.Text = MibelixOption.Setting.UmsZahlVWZHinzu;
        txtZahlBetrag.Text = MibelixOption.Setting.UmsZahlBetragAb;

        if (mExpert)
            spZahlungErstellen.Visibility = Visibility.Visible;
        else
            spZahlungErstellen.Visibility = Visibility.Collapsed;
    }

    private void AddOption(MibelixOption.mibelixFlags flag, string Text, bool OnlyExpert)
    {
        if (!OnlyExpert || mExpert)
        {
            var opt = new OptionControl(flag, Text);
            optZah.Add(opt);
        }
    }

    private void AddOption(MibelixOption.mibelixFlags flag, string Text)
    {
        AddOption(flag, Text, false);
    }

    private void TxtZahlBetrag_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Navigation and delete keys pass untouched; the empty branch lets them skip the checks
        // below.
        if (e.Key == Key.Right || e.Key == Key.Left || e.Key == Key.Delete || e.Key == Key.Tab || e.Key == Key.Back)
        {
        }
        else if (e.Key == Key.OemComma || e.Key == Key.Decimal)
        {
            // Blocks a second comma; the first one passes on to PreviewTextInput, where IsNumeric
            // accepts it.
            if (txtZahlBetrag.Text.Contains(",")) e.Handled = true;
        }
        else if (e.Key == Key.OemPeriod)
        {
            // A period never appears as such. If there is no comma yet, one is inserted at the
            // caret, ignoring any selection. For example, "125" with the caret at 1 becomes "1,25"
            // with the caret after the comma.
            if (!txtZahlBetrag.Text.Contains(","))
            {
                var p = txtZahlBetrag.SelectionStart;
                if (p == 0)
                    txtZahlBetrag.Text = "," + txtZahlBetrag.Text;
                else if (p == txtZahlBetrag.Text.Length)
                    txtZahlBetrag.Text = txtZahlBetrag.Text + ",";
                else
                    txtZahlBetrag.Text = txtZahlBetrag.Text.Substring(0, p) + "," + txtZahlBetrag.Text.Substring(p);
                txtZahlBetrag.SelectionStart = p + 1;
            }

            e.Handled = true;
        }
    }

    private void TxtZahlBetrag_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (IsNumeric(e.Text))
        {
            if (txtZahlBetrag.Text.Contains(","))
            {
                var p = txtZahlBetrag.Text.IndexOf(',');
                // A digit is blocked only when two or more characters already follow the comma and
                // the caret sits behind the comma with no selection. For example, "12,50" (comma
                // at 2, length 5) blocks because 2 < 3, while "12,5" still takes a second decimal.
                // Digits before the comma are never limited.
                if (p < txtZahlBetrag.Text.Length - 2)
                    if (txtZahlBetrag.SelectionStart > p && txtZahlBetrag.SelectionLength == 0)
                        //alles nach 2.Stellen nicht mehr
                        e.Handled = true;
            }
        }
        else if (e.Text == ".")
        {
            // Text "." gets the same period-to-comma handling as the OemPeriod key and is always
            // swallowed.
            if (!txtZahlBetrag.Text.Contains(","))
            {
                var p = txtZahlBetrag.SelectionStart;
                if (p == 0)
                    txtZahlBetrag.Text = "," + txtZahlBetrag.Text;
                else if (p == txtZahlBetrag.Text.Length)
                    txtZahlBetrag.Text = txtZahlBetrag.Text + ",";
                else
                    txtZahlBetrag.Text = txtZahlBetrag.Text.Substring(0, p) + "," + txtZahlBetrag.Text.Substring(p);
                txtZahlBetrag.SelectionStart = p + 1;
            }

            e.Handled = true;
        }
        else
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Returns true for a single character from 0 to 9 by string comparison, or for a comma; any
    /// other text makes the caller reject the input.
    /// </summary>
    private bool IsNumeric(string s)
    {
        if (string.Compare(s, "0") >= 0 && string.Compare(s, "9") <= 0)
            return true;
        else if (s == ",")
            return true;
        else
            return false;
    }
}
