/*
 * Dialog shown after new orders are created, telling how many there are and offering three
 * buttons. The pressed key is turned into the two public flags SendNow and GotoAuftraege, and the
 * window closes. The caller reads the flags afterwards.
 */
using System;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Fragt nach dem Erstellen neuer Aufträge, ob sie gleich gesendet werden (SendNow) und ob danach die Auftragsliste
    /// angezeigt wird (GotoAuftraege).
    /// </summary>
    public partial class frmAuftragNeu : MibelixFormBase
    {
        public bool SendNow;
        public bool GotoAuftraege;

        public frmAuftragNeu()
        {
            InitializeComponent();
            Owner = Global.MainWin;
            // Setting 0 here puts the generic text in place until the caller sets the real number.
            Anzahl = 0;
            tbUnten.Add("Jetzt _senden", "send", "senden", "Die neuen Aufträge jetzt an die Bank senden");
            tbUnten.Add("_Später senden", "later", null, "Die Aufträge bleiben in der Auftragsliste");
            tbUnten.Add("_Aufträge anzeigen", "show", null, "Die Auftragsliste öffnen");
        }

        public int Anzahl
        {
            set
            {
                // 1 gives the singular form and more than 1 gives the number. 0 or a negative
                // value gives a sentence without a number.
                lblText.Text = (value == 1 ? "Es wurde ein neuer Auftrag" : value > 1 ? "Es wurden " + value + " neue Aufträge" : "Es wurden neue Aufträge")
                    + " erstellt. Möchten Sie jetzt senden?";
            }
        }

        private void tbUnten_Click(string key)
        {
            // "later" leaves both flags false, so both false is what the caller sees for "send
            // later". The window is closed without setting DialogResult.
            SendNow = key == "send";
            GotoAuftraege = key == "show";
            Close();
        }
    }
}
