/*
 * Edits a group name. The constructor preloads the given name, and OK accepts only a non-empty
 * trimmed name, which the caller reads through Name after DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Name einer Gruppe anlegen oder ändern (frmGruppen).</summary>
    public partial class frmGruppeEdit : MibelixFormBase
    {
        public frmGruppeEdit(string name)
        {
            InitializeComponent();
            txtName.Text = name;
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
            txtName.Focus();
        }

        /// <summary>
        /// Hides the inherited element Name with the trimmed text box content. It is reached only
        /// through a reference typed as frmGruppeEdit.
        /// </summary>
        public new string Name { get { return txtName.Text.Trim(); } }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                if (Name == "")
                {
                    MibelixOption.MsgBox("Bitte geben Sie einen Namen ein.");
                    return;
                }
                DialogResult = true;
            }
            else DialogResult = false;
            Close();
        }
    }
}
