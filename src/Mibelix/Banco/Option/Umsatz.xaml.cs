/*
 * Options page for fetching and showing account transactions, built from OptionControl rows in the
 * optUms table. ShowOptions clears and rebuilds the whole list. Options marked expert-only are
 * added only while mExpert is true, so changing Expert rebuilds the page with more or fewer rows.
 * Each row reads its stored flag when created and is written back only when SaveOptions calls
 * optUms.Save.
 */
using System.Windows.Controls;

namespace Mibelix.Banco.Option;

/// <summary>
/// Interaction logic for Umsatz.xaml
/// </summary>
public partial class Umsatz
{
    private bool mExpert = false;

    public Umsatz(bool Expert)
    {
        InitializeComponent();
        mExpert = Expert;
        ShowOptions();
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

    public bool Expert
    {
        set
        {
            mExpert = value;
            // Rebuilding creates fresh rows from the stored flags, so any ticks not yet saved
            // through SaveOptions are lost.
            ShowOptions();
        }
    }

    public void SaveOptions()
    {
        optUms.Save();
    }

    private void ShowOptions()
    {
        optUms.Clear();
        optUms.AddHeader("Umsatz-Abruf");
        AddOption(MibelixOption.mibelixFlags.UmsNeuShow, "Zeige Fenster 'Neue Umsätze' nach Abruf");
        AddOption(MibelixOption.mibelixFlags.SaldoCheck, "Automatische Korrekturbuchung, wenn Online-Buchung fehlt", true);
        AddOption(MibelixOption.mibelixFlags.ShowMsgKorrekturbuchung, "Warnung anzeigen, wenn automatische Korrekturbuchung erzeugt wird", true);
        AddOption(MibelixOption.mibelixFlags.UmsReadManual, "Neue Umsätze müssen manuell als gelesen bestätigt werden", true);
        AddOption(MibelixOption.mibelixFlags.UmsCheckLas, "Unbekannte Lastschriften automatisch farblich markieren", true);

        optUms.AddHeader("Umsatz-Anzeige");
        AddOption(MibelixOption.mibelixFlags.UmsMehrzeilig, "Mehrzeilige Anzeige als Standard beim Öffnen der Umsätze", true);
        AddOption(MibelixOption.mibelixFlags.UmsShowMT942, "Ungebuchte Umsätze anzeigen (ab Profi-Version)", true);
        AddOption(MibelixOption.mibelixFlags.UmsShowOffen, "Umsatzvorschau direkt bei den Umsätzen anzeigen", true, MibelixOption.mibelixFunctions.UmsVorschau);
        AddOption(MibelixOption.mibelixFlags.UmsPayPalShowAll, "PayPal-Umsätze ausführlich anzeigen", true);
        AddOption(MibelixOption.mibelixFlags.UmsRegelAssAuto, "Regel-Assistent automatisch anzeigen, wenn Kategorie zugewiesen wurde");
    }

    private void AddOption(MibelixOption.mibelixFlags flag, string Text, bool OnlyExpert)
    {
        // An option is shown when it is not expert-only or expert mode is on; for example,
        // SaldoCheck, passed with OnlyExpert true, is skipped while mExpert is false.
        if (!OnlyExpert || mExpert)
        {
            var opt = new OptionControl(flag, Text);
            optUms.Add(opt);
        }
    }

    /// <summary>
    /// Shorthand for an option shown in both modes.
    /// </summary>
    private void AddOption(MibelixOption.mibelixFlags flag, string Text)
    {
        AddOption(flag, Text, false);
    }

    private void AddOption(MibelixOption.mibelixFlags flag, string Text, bool OnlyExpert, MibelixOption.mibelixFunctions func)
    {
        if (!OnlyExpert || mExpert)
        {
            if (MibelixOption.IsAllowed(func, false))
            {
                var opt = new OptionControl(flag, Text);
                optUms.Add(opt);
            }
            else
            {
                var opt = new OptionControl(flag, Text);
                optUms.Add(opt);
            }
        }
    }

    /// <summary>
    /// Stores one column setting in section Umsaetze as "1" or "0"; for example, a checked box with
    /// Spalte 3 writes Spalte3=1.
    /// </summary>
    private void SaveAnzSpalte(CheckBox chk, int Spalte)
    {
        string s;
        s = "0";
        // IsChecked must not be null; .Value throws InvalidOperationException for an indeterminate
        // box.
        if (chk.IsChecked.Value) s = "1";
        MibelixOption.WriteIni("Umsaetze", "Spalte" + Spalte.ToString(), s, false);
    }

    /// <summary>
    /// Same as SaveAnzSpalte but under the key prefix DruckSpalte, for example DruckSpalte3.
    /// </summary>
    private void SaveDruckSpalte(CheckBox chk, int Spalte)
    {
        string s;
        s = "0";
        if (chk.IsChecked.Value) s = "1";
        MibelixOption.WriteIni("Umsaetze", "DruckSpalte" + Spalte.ToString(), s, false);
    }
}
