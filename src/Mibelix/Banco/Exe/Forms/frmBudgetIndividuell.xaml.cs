/*
 * Edits monthly budget amounts year by year for one clsBudgetData. The constructor parses
 * Data.Individuell into one text block per year and builds twelve month rows and a year list. Each
 * year change first stores the visible amounts into the old year's block, then loads the new
 * year's block. OK stores the current year once more and writes all blocks, sorted by year, back
 * into Data.Individuell.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Beträge je Monat für ein Budget mit individuellem Turnus. Data.Individuell: je Jahr ein Block
    /// "Jan*Feb*…*Dez*Jahr", die Blöcke mit Tab getrennt (so liest clsBudget.GetIndividuell).
    /// </summary>
    public partial class frmBudgetIndividuell : MibelixFormBase
    {
        private static readonly string[] Monate = { clsBudget.EINHEIT_JANUAR, clsBudget.EINHEIT_FEBRUAR, clsBudget.EINHEIT_MAERZ, clsBudget.EINHEIT_APRIL,
            clsBudget.EINHEIT_MAI, clsBudget.EINHEIT_JUNI, clsBudget.EINHEIT_JULI, clsBudget.EINHEIT_AUGUST, clsBudget.EINHEIT_SEPTEMBER,
            clsBudget.EINHEIT_OKTOBER, clsBudget.EINHEIT_NOVEMBER, clsBudget.EINHEIT_DEZEMBER };

        /// <summary>
        /// One text box per month, index 0 for January, created in the constructor.
        /// </summary>
        private readonly System.Windows.Controls.TextBox[] mBetraege = new System.Windows.Controls.TextBox[12];
        /// <summary>
        /// Maps a year to its block string and keeps the edits of every year visited until OK
        /// writes them.
        /// </summary>
        private readonly Dictionary<int, string> mBloecke = new Dictionary<int, string>();
        /// <summary>
        /// Year currently shown; 0 until the first selection, which lets Merken skip saving at
        /// start.
        /// </summary>
        private int mJahr;

        public clsBudgetData Data;

        public frmBudgetIndividuell(clsBudgetData data)
        {
            InitializeComponent();
            Data = data;
            foreach (string b in (Data.Individuell ?? "").Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                List<double> w = clsBudget.GetInduviduelMonths(b);
                // The thirteenth value is the year. Blocks not yielding exactly 13 values are
                // dropped, and a later block for the same year replaces an earlier one.
                if (w != null && w.Count == 13) mBloecke[(int)w[12]] = b;
            }
            for (int i = 0; i < 12; i++)
            {
                var p = new System.Windows.Controls.DockPanel { Margin = new Thickness(0, 1, 0, 1) };
                p.Children.Add(new System.Windows.Controls.TextBlock { Text = Monate[i] + ":", Width = 90 });
                mBetraege[i] = new System.Windows.Controls.TextBox { Width = 100, HorizontalAlignment = HorizontalAlignment.Left };
                p.Children.Add(mBetraege[i]);
                lstMonate.Items.Add(p);
            }
            // A DatErst year of 1900 or earlier counts as unset and falls back to the current
            // year.
            int start = Data.DatErst.Year > 1900 ? Data.DatErst.Year : DateTime.Today.Year;
            // Example: DatErst in 2020 and today in 2024 lists 2020 to 2029; DatErst in 2030 lists
            // 2030 to 2035.
            for (int j = start; j <= Math.Max(start, DateTime.Today.Year) + 5; j++) cboJahr.Items.Add(j);
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
            // Set last, so the SelectionChanged handler finds the text boxes and parsed blocks
            // ready and loads the first year.
            cboJahr.SelectedIndex = 0;
        }

        private void Merken()
        {
            if (mJahr == 0) return;
            var w = new List<string>();
            // Each text is parsed by BetragWert and stored as the text of the resulting number,
            // then the year is appended and all parts are joined with '*'.
            for (int i = 0; i < 12; i++) w.Add(MibelixProcs.BetragWert(mBetraege[i].Text).ToString());
            w.Add(mJahr.ToString());
            mBloecke[mJahr] = string.Join("*", w);
        }

        private void cboJahr_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Merken();
            mJahr = (int)cboJahr.SelectedItem;
            string b;
            List<double> w = mBloecke.TryGetValue(mJahr, out b) ? clsBudget.GetInduviduelMonths(b) : null;
            // A year without a stored block shows empty fields.
            for (int i = 0; i < 12; i++) mBetraege[i].Text = w == null ? "" : MibelixProcs.Betrag2String(w[i]);
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                Merken();
                var l = new List<int>(mBloecke.Keys);
                l.Sort();
                Data.Individuell = string.Join("\t", l.ConvertAll(j => mBloecke[j]));
                DialogResult = true;
            }
            else DialogResult = false;
            Close();
        }
    }
}
