/*
 * Turns a transaction's rule string into a read-only list. Each '+'-separated entry is split on
 * ':'; field 1 is the rule ID, looked up in table Regeln, and field 3 is the category ID, resolved
 * to a name. The static class frmUmsatzSend only carries the Emuss enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Zeigt die Regeln, die einem Umsatz eine Kategorie gegeben haben (Umsätze.Regeln: "Reg:ID:Kat:KatID+" je Regel).</summary>
    public partial class frmUmsRegeln : MibelixFormBase
    {
        public frmUmsRegeln(string Regeln)
        {
            InitializeComponent();
            // A null string yields an empty list. Empty entries from a trailing or doubled '+' are
            // dropped.
            foreach (string r in (Regeln ?? "").Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = r.Split(':');
                // Entries with fewer than four fields are skipped. For example, "Reg:12:Kat:5+"
                // gives one line, "Regel 12: <rule text>  →  Kategorie <name of 5>".
                if (f.Length < 4) continue;
                string text = "Regel " + f[1];
                using (RecordSet rs = new RecordSet("SELECT * FROM Regeln WHERE ID = @p0", User.Db, MibelixProcs.StringToInt(f[1])))
                    if (!rs.EOF) text += ": " + rs.GetValue("Regel").Replace('\t', ' ');
                lstRegeln.Items.Add(text + "  →  Kategorie " + User.Kategorien.NameByID(MibelixProcs.StringToInt(f[3])));
            }
            tbUnten.Add("Schließen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            Close();
        }
    }

    /// <summary>Typ der wiederkehrenden Zahlungen (Tabelle Zahlungen) beim Übernehmen in Sammelaufträge.</summary>
    public static class frmUmsatzSend
    {
        public enum Emuss
        {
            Einzel = 1,
            Lasten = 2
        }
    }
}
