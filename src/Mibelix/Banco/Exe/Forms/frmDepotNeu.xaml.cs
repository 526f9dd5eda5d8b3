/*
 * Collects WKN, ISIN or name of a security for comparison. OK requires at least one of them and
 * replaces NewDepot with a temporary entry for the active account. Cancel keeps the empty default
 * NewDepot and returns DialogResult false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Ein Wertpapier (WKN, ISIN oder Name) für den Kursvergleich im Depot-Chart.</summary>
    public partial class frmDepotNeu : MibelixFormBase
    {
        public clsNewDepot NewDepot = new clsNewDepot();

        public frmDepotNeu()
        {
            InitializeComponent();
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                // All three fields empty keeps the dialog open.
                if (txtWKN.Text.Trim() == "" && txtISIN.Text.Trim() == "" && txtName.Text.Trim() == "")
                {
                    MibelixOption.MsgBox("Bitte geben Sie WKN, ISIN oder Bezeichnung ein.");
                    return;
                }
                // WKN and ISIN are trimmed and upper-cased; the name is only trimmed.
                NewDepot = new clsNewDepot { wkn = txtWKN.Text.Trim().ToUpper(), isin = txtISIN.Text.Trim().ToUpper(), name = txtName.Text.Trim(), IsTemp = true, KontoID = User.AktivKontoId };
                DialogResult = true;
            }
            else DialogResult = false;
            Close();
        }
    }
}
