/*
 * Options page for the two settings folders and the folder for new account statements. The
 * constructor loads the three current paths into text boxes. The browse buttons replace a path
 * only when a non-blank folder that passes PathIsNotProgramFiles is chosen, and they mark settings
 * paths as changed. SaveOptions writes the settings paths only if one was changed this way and
 * then tells the user a restart is needed. The statement path is written on every save. On the USB
 * version the settings paths cannot be edited.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Mibelix.Banco.Option;

/// <summary>
/// Interaction logic for Pfade.xaml
/// </summary>
public partial class Pfade
{
    public Pfade()
    {
        InitializeComponent();
        ShowOptions();
    }

    public Grid GetGrid()
    {
        return grd;
    }

    /// <summary>
    /// OnLoad and Plausi accept every time, so this page never holds the wizard back.
    /// </summary>
    public override bool OnLoad()
    {
        return true;
    }

    public override bool Plausi()
    {
        return true;
    }

    /// <summary>
    /// Only the browse handlers set these flags, and SaveOptions reads them to decide whether the
    /// settings paths are rewritten.
    /// </summary>
    private bool mAllUserChanged = false;
    private bool mCurUserChanged = false;

    public void SaveOptions()
    {
        if (mAllUserChanged || mCurUserChanged)
        {
            // Both paths are passed together even if only one changed, so the unchanged one is
            // written again with its loaded value.
            MibelixOption.SetSettingPathsWithMove(txtAllUser.Text, txtCurUser.Text);
            MessageBox.Show(
                "Die geänderten Einstellungs-Pfade werden erst nach einem Neustart wirksam." + "\nBitte kopieren Sie vorher bei Bedarf die alten Einstellungen in das neue Verzeichnis. Diese werden nicht automatisch verschoben.",
                "Pfade", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        MibelixOption.SetSetting(MibelixOption.mibelixSettings.PdfPath, txtAuszug.Text);
    }

    private void ShowOptions()
    {
        optPfade.AddHeader("Pfad-Einstellungen");
        // grdPfade is taken out of grd first because a WPF element can have only one parent, and
        // adding it to the option table while it is still in grd would throw.
        grd.Children.Remove(grdPfade);
        optPfade.AddContainer(grdPfade);

        txtAllUser.Text = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAllUser);
        txtCurUser.Text = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAppData);

        txtAuszug.Text = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PdfPath);
    }

    private void cmdAllEdit_Click(object sender, RoutedEventArgs e)
    {
        if (MibelixOption.IsUSBVersion)
        {
            MessageBox.Show(
                "Bei der USB-Version kann der Einstellungs-Pfad nicht geändert werden. Die Einstellungen müssen immer auf dem USB-Stick liegen");
        }
        else
        {
            var s = MibelixOption.BrowseFolder("Bitte wählen Sie den gewünschten Pfad für die allgemeinen Einstellungen",
                txtAllUser.Text);
            // A blank result leaves both the path and its change flag untouched.
            if (!string.IsNullOrWhiteSpace(s))
                if (MibelixOption.PathIsNotProgramFiles(s))
                {
                    txtAllUser.Text = s;
                    mAllUserChanged = true;
                }
        }
    }

    private void cmdAuszugEdit_Click(object sender, RoutedEventArgs e)
    {
        var s = MibelixOption.BrowseFolder("Bitte wählen Sie den gewünschten Pfad für neue Kontoauszüge", txtAuszug.Text);
        if (!string.IsNullOrWhiteSpace(s))
            if (MibelixOption.PathIsNotProgramFiles(s))
                txtAuszug.Text = s;
    }

    private void cmdAuszugOpen_Click(object sender, RoutedEventArgs e)
    {
        MibelixOption.OpenExplorer(txtAuszug.Text);
    }

    private void cmdUserEdit_Click(object sender, RoutedEventArgs e)
    {
        if (MibelixOption.IsUSBVersion)
        {
            MessageBox.Show(
                "Bei der USB-Version kann der Einstellungs-Pfad nicht geändert werden. Die Einstellungen müssen immer auf dem USB-Stick liegen");
        }
        else
        {
            var s = MibelixOption.BrowseFolder("Bitte wählen Sie den gewünschten Pfad für die Benutzer-Einstellungen",
                txtCurUser.Text);
            if (!string.IsNullOrWhiteSpace(s))
                if (MibelixOption.PathIsNotProgramFiles(s))
                {
                    txtCurUser.Text = s;
                    mCurUserChanged = true;
                }
        }
    }

    private void cmdAllOpen_Click(object sender, RoutedEventArgs e)
    {
        MibelixOption.OpenExplorer(txtAllUser.Text);
    }

    private void cmdUserOpen_Click(object sender, RoutedEventArgs e)
    {
        MibelixOption.OpenExplorer(txtCurUser.Text);
    }
}
