/*
 * Informational dialog shown once after the database has been converted. It tells the user the
 * folder where statements are now stored, read from the PdfPath setting when the window is built,
 * and closes on OK.
 */
using System;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Meldet nach der Umstellung der Datenbank, wohin die Kontoauszüge jetzt gespeichert werden (Einstellung PdfPath).</summary>
    public partial class frmAuszugConvert : MibelixFormBase
    {
        public frmAuszugConvert()
        {
            InitializeComponent();
            lblText.Text = "Die Kontoauszüge werden ab jetzt in diesem Ordner gespeichert:\n\n" + MibelixOption.GetSetting(MibelixOption.mibelixSettings.PdfPath)
                + "\n\nDen Ordner können Sie auf der Seite Kontoauszüge unter \"Pfad\" ändern.";
            tbUnten.Add("OK", "ok");
        }

        private void tbUnten_Click(string key)
        {
            // Any key closes the window, and nothing is returned to the caller.
            Close();
        }
    }
}
