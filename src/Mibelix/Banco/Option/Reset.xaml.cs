/*
 * Options page that resets the current user's settings. After a confirmation that defaults to No,
 * it deletes the settings file, shows a restart notice and raises CloseWizard.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Option;

/// <summary>
/// Interaction logic for Reset.xaml
/// </summary>
public partial class Reset
{
    public delegate void CloseWizardDel();

    public event CloseWizardDel? CloseWizard;

    public Reset()
    {
        InitializeComponent();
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

    /// <summary>
    /// The new modifier hides base members of the same name, so these empty versions run only when
    /// called through a Reset reference.
    /// </summary>
    public new void OnWizardBackClick()
    {
    }

    public new void OnWizardForwardClick()
    {
    }

    //reset
    private void cmdReset_Click(object sender, RoutedEventArgs e)
    {
        if (MessageBox.Show("Möchten Sie wirklich alle Einstellungen des aktuellen Benutzers zurücksetzen?", "Zurücksetzen",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
        {
            try
            {
                var f = MibelixOption.SettingsFile;
                File.Delete(f);
                MibelixOption.SettingsFile = f;
            }
            catch (Exception ex)
            {
                // A failed delete is only reported; the restart notice and CloseWizard still
                // follow.
                MessageBox.Show(ex.Message);
            }

            MessageBox.Show("Die Einstellungen wurden zurückgesetzt. Sie müssen MIBELIX-BanCo neu starten, damit alle Änderungen wirksam werden.",
                "Einstellungen");
            // With no subscriber, CloseWizard is null and the ?. call skips it.
            CloseWizard?.Invoke();
        }
    }

    private void ShowOptions()
    {
        optReset.AddHeader("Einstellungen zurücksetzen");
    }
}
