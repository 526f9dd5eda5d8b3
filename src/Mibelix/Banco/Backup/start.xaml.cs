/*
 * Wizard start page where the user picks whose data and how much to back up or restore. SetTexts
 * adapts labels and hints to Global.gMultiBenutzer and Global.gModus, so those must be set before
 * it runs. Each radio-button handler writes the shared flags in Global (gSaveAllUsers,
 * gSaveAllData and, in move mode, gModus), then calls CheckInfo and Global.gfrmBackup.SetBackup so
 * the host wizard sees the new choice. The help images only show message boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Backup
{
	/// <summary>
	/// Interaktionslogik für start.xaml
	/// </summary>
	public partial class Start : MibelixWizardPage
	 {

		public Start()
		 { InitializeComponent(); }

		#region Public Functions

		/// <summary>
		/// Grid zurückgeben
		/// </summary>
		public Grid GetGrid()
		 { return grd; }

		/// <summary>
		/// Plausibilitätskontrolle
		/// </summary>
		public override bool Plausi()
		 { return true; }

		/// <summary>
		/// onLoad bei Erstellung
		/// </summary>
		public override bool OnLoad()
		 {
      // Returns true without touching any control; the mode-dependent labels are set only by
      // SetTexts.
      return true;
		 }

		/// <summary>
    /// Texte setzen
    /// </summary>
		public void SetTexts()
		  {
        // With several users, the current-user option names the logged-in user; with one user, the
        // whole user-choice panel is hidden instead.
        if (Global.gMultiBenutzer)
          {
            rbSaveCurrentUser.Content = "Daten des Benutzers '" + Global.gUserName + "' sichern";

            txtSaveOne.Visibility = Visibility.Hidden;
          }
        else
          {
            // Hidden rather than Collapsed keeps the panel's layout space, so the controls below
            // do not move.
            spMulti.Visibility    = Visibility.Hidden;

            lblMulti.Content      = "Wessen Daten möchten Sie sichern?";
          }

        // Manuell, Umzug_Restore and any mode without a case leave the labels as they are.
        switch (Global.gModus)
          {
            case eModus.Backup:
              rbSaveOneDB.Content  = "Datenbank sichern";
              txtSaveOne.Text      = "";

              rbSaveAllData.Content= "Alle Daten sichern";
              txtSaveAll.Text      = "Alle Datenbanken und alle Einstellungen inkl. Kontoauszüge sichern.";

              // The extra note is appended only when the database is not SQLite.
              if (!Global.gbIsSQLite) txtSaveAll.Text     += "\r\n\r\nBitte beachten Sie: es wird in diesem Fall keine Datensicherung der SQL-Server-Datenbank erstellt. Nur die Einstellungen werden gesichert";
              break;

            case eModus.Manuell:
              break;

            case eModus.Restore:
              rbSaveOneDB.Content  = "Datenbank wiederherstellen";
              txtSaveOne.Text   = "Einzelne Datenbank eines Benutzers wiederherstellen";

              rbSaveAllData.Content= "Alle Daten wiederherstellen";
              txtSaveAll.Text   = "Alle Datenbanken und Einstellungen des aktuellen Windows-Benutzers wiederherstellen.";
              break;

            // In move mode the two radio buttons change meaning: the first backs up on the old
            // machine, the second restores on the new one.
            case eModus.Umzug_Backup:
              lblMulti.Content = "Welche Seite des „Umzugs auf einen neuen Rechner“ möchten Sie ausführen?";

              img2.Margin= new Thickness(350,-50,0,0);

              rbSaveOneDB.Content  = "Daten auf dem alten Rechner sichern";
              txtSaveOne.Text  = "Der komplette MIBELIX-BanCo 8 Datenbestand wird für den Umzug auf einen neuen Rechner auf dem alten Rechner gesichert. Bitte kopieren Sie diese Datei danach auf den neuen Rechner oder speichern Sie direkt auf einem USB-Stick.";

              rbSaveAllData.Content= "Daten auf dem neuen Rechner wiederherstellen";
              txtSaveAll.Text  = "Der komplette Datenbestand wird auf dem neuen Rechner in MIBELIX-BanCo eingelesen.";
              break;

            case eModus.Umzug_Restore:
              break;
          }
      }

		/// <summary>
		/// Prüfen, ob Hinweis angezeigt werden soll
		/// </summary>
		public void CheckInfo()
		  {
        // The info panel is Visible only when neither all users nor all data is chosen and
        // gPassword is empty. It is Collapsed when a password is set, and Hidden for any all-users
        // or all-data choice.
        if (!Global.gSaveAllUsers && !Global.gSaveAllData) Global.gfrmBackup.d.spInfo.Visibility = Global.gPassword == "" ? Visibility.Visible : Visibility.Collapsed;
        else                                    Global.gfrmBackup.d.spInfo.Visibility = Visibility.Hidden;
      }

		/// <summary>
		/// Click aktueller Benutzer
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void rbSaveCurrentUser_Click(object sender, RoutedEventArgs e)
		  {
        if (Global.gfrmBackup != null)
          {
            // In single-user mode gSaveAllUsers keeps whatever value it had.
            if (Global.gMultiBenutzer) Global.gSaveAllUsers = false;

            // This overwrites the text from SetTexts, so in Restore mode the label also reads
            // "Datenbank sichern" after this click.
            rbSaveOneDB.Content = "Datenbank sichern";

            CheckInfo();

            // The flags are updated before SetBackup so the wizard reads the current choice.
            Global.gfrmBackup.SetBackup();
          }
      }

		/// <summary>
		/// Click alle Benutzer
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void rbSaveAllUsers_Click(object sender, RoutedEventArgs e)
		  {
        rbSaveOneDB.Content = "Alle Datenbanken sichern";

        if (Global.gMultiBenutzer) Global.gSaveAllUsers = true;

        CheckInfo();

        Global.gfrmBackup.SetBackup();
      }

		/// <summary>
    /// Click DB einzeln bzw. Umzug Restore
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void rbSaveOneDB_Click(object sender, RoutedEventArgs e)
      {
        if (Global.gfrmBackup != null)
        {
          // In either move mode this button forces gModus back to Umzug_Backup, undoing the switch
          // made by rbSaveAllData_Click, and always saves all data.
          if (Global.gModus == eModus.Umzug_Restore || Global.gModus == eModus.Umzug_Backup)
            {
              Global.gModus = eModus.Umzug_Backup;
              Global.gSaveAllData = true;
            }
          else
              Global.gSaveAllData = false;

            Global.gfrmBackup.SetBackup();
        }

        // CheckInfo runs even when gfrmBackup is null.
        CheckInfo();
      }

    /// <summary>
    /// Click komplett sichern
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void rbSaveAllData_Click(object sender, RoutedEventArgs e)
		  {
        // Worked case: gModus is Umzug_Backup; clicking here sets Umzug_Restore; clicking
        // rbSaveOneDB then restores Umzug_Backup.
        if (Global.gModus == eModus.Umzug_Backup)
                Global.gModus = eModus.Umzug_Restore;

            // This is set in every mode, so CheckInfo then hides the info panel.
            Global.gSaveAllData = true;

        CheckInfo();

        Global.gfrmBackup.SetBackup();
      }

    /// <summary>
    /// Hilfe alle/akt. Benutzer
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void img_MouseUp(object sender, MouseButtonEventArgs e)
		  {
        MessageBox.Show("Sie sichern wahlweise die Daten des aktuellen Benutzers oder die Daten aller Benutzer.","Daten sichern",MessageBoxButton.OK);
      }

    /// <summary>
    /// Hilfe einzeln / alle
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void img2_MouseUp(object sender, MouseButtonEventArgs e)
		  {
        // After rbSaveAllData_Click has switched gModus to Umzug_Restore, this test fails and the
        // generic backup help is shown instead of the move help.
        if (Global.gModus == eModus.Umzug_Backup)
          {
            string txt = "Diese Funktion erleichtert den Umzug Ihres MIBELIX-BanCo auf einen neuen Rechner." + Environment.NewLine + Environment.NewLine +
                         "Sie sichern auf dem alten Rechner den kompletten MIBELIX-BanCo 8 Datenbestand (Datenbank mit Kontendaten, Zugangsdaten, Umsätzen, Empfängern, Kategorien und alle Einstellungen z. B. Optio-nen, Kartenlesereinrichtung, Kontoauszüge etc.). " + Environment.NewLine + Environment.NewLine +
                         "Wir empfehlen die Sicherung auf einen USB-Stick. Natürlich kann die Sicherungsdatei auch über ein Netzwerk oder ein anderes Medium auf den neuen Rechner kopiert werden." + Environment.NewLine + Environment.NewLine +
                         "Auf dem neuen Rechner wird der komplette MIBELIX-BanCo 8 Datenbestand dann wiederhergestellt.";

            MessageBox.Show(txt,"Rechner Umzug",MessageBoxButton.OK);
          }
        else
            MessageBox.Show("Sie sichern entweder nur die jeweilige Datenbank (mit Kontendaten, Zugangsdaten, Umsätzen, Empfängern, Kategorien etc.) oder alle Daten (die Datenbank und alle Einstellungen, z. B. Optionen, Kartenlesereinrichtung, Kontoauszüge etc.).","Daten sichern",MessageBoxButton.OK);

      }


		#endregion



	 }
}
