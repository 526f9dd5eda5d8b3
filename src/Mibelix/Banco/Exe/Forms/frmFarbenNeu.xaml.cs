/*
 * Dialog for a new named colour. Ok copies the name and colour value from the farbe control into
 * the public fields and sets Result; Cancel sets Result to false. The caller reads the fields
 * after the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmFarbenNeu : MibelixFormBase
    {
        public Boolean Result;
        public String FarbName;
        public Int32 Farbe;

        public frmFarbenNeu()
        {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        private void tbUnten_Click(String key)
        {
            switch (key)
            {
                case "ok":      Ok();break;
                case "cancel":  Result = false; Close(); break;
            }
        }

        private void Ok()
        {
            // Names shorter than two characters are rejected and the dialog stays open; for
            // example "A" shows the message while "Ab" is accepted.
            if (farbe.Name.Length < 2)
            {
                MibelixOption.MsgBox("Bitte geben Sie eine Bezeichnung ein");
                return;
            }
            FarbName = farbe.Name;
            Farbe = farbe.Farbe;
            Result = true;
            Close();
        }
    }
}
