/*
 * Asks which statements to retrieve: new ones, one by number and year, or the marked ones. The
 * marked option can be chosen only when the constructor receives true. OK sets Modus, and in
 * number mode also Auszug and Jahr, then sets Result true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Was pageKontoauszuege abruft: neue Auszüge, einen mit Nummer/Jahr oder die markierten.</summary>
    public partial class frmKontoauszugAbruf : MibelixFormBase
    {
        public enum eMode { Neu, Nummer, Markiert }

        public bool Result;
        public eMode Modus = eMode.Neu;
        public int Auszug;
        public string Jahr = "";

        public frmKontoauszugAbruf(bool bMarkiert)
        {
            InitializeComponent();
            optMarkiert.IsEnabled = bMarkiert;
            txtJahr.Text = DateTime.Today.Year.ToString();
            tbUnten.Add("Abrufen", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                // Number mode takes precedence over the other options. Otherwise the marked option
                // gives Markiert, and anything else gives Neu.
                if (optNummer.IsChecked == true)
                {
                    Auszug = MibelixProcs.StringToInt(txtNummer.Text);
                    Jahr = txtJahr.Text.Trim();
                    // The number must be above 0 and the trimmed year exactly four characters
                    // long. For example, "24" is rejected and the dialog stays open.
                    if (Auszug <= 0 || Jahr.Length != 4)
                    {
                        MibelixOption.MsgBox("Bitte geben Sie Nummer und Jahr (vierstellig) des Auszugs ein.");
                        return;
                    }
                    Modus = eMode.Nummer;
                }
                else Modus = optMarkiert.IsChecked == true ? eMode.Markiert : eMode.Neu;
                Result = true;
            }
            Close();
        }
    }
}
