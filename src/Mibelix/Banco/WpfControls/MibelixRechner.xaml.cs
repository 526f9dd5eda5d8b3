/*
 * A calculator panel that works on an external MibelixText (txtBox). Every result is written back
 * into that box. Operator buttons and KeyPressed go through AddCalc, which first finishes any
 * pending operation in DoCalc. It then stores the box value as the left operand and clears the box
 * for the right one. The same box can also be reduced by a cash-discount rate or have VAT removed
 * or added. Each new box value pushes the previous text onto mLastTexts, and Undo pops from that
 * list. The discount and VAT rates are saved to the option settings when they are applied.
 */
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Mibelix.Banco.WpfControls
{
    public partial class MibelixRechner
    {
        /// <summary>
        /// Undo stack of earlier box texts. AddChar and SetNext push to it, and Undo pops from it.
        /// </summary>
        private List<string> mLastTexts = new List<string>();
        private string mOperation = "";
        /// <summary>
        /// Left operand of the pending operation. DoCalc treats 0 as "nothing pending", so a left
        /// operand of exactly 0 is never combined.
        /// </summary>
        private double mLastVal = 0;

        public delegate void DelegateClose();
        public event DelegateClose Close;
        public delegate void SkontoEventHandler(string skonto);
        public event SkontoEventHandler SkontoAbzug;

        public MibelixText txtBox { get; set; }
        public frmRechnungen Rechnungen = null;

        public MibelixRechner()
        {
            this.InitializeComponent();
        }

        public void KeyPressed(System.Windows.Input.Key k)
        {
            string sOp = "";
            // Keys not listed leave sOp empty. AddCalc still runs DoCalc for them and then
            // returns, so any key finishes a pending calculation without starting a new one.
            // Return does the same through "=".
            switch (k)
            {
                case Key.Add:
                case Key.OemPlus:
                    sOp = "+";
                    break;
                case Key.Subtract:
                case Key.OemMinus:
                    sOp = "-";
                    break;
                case Key.Multiply:
                    sOp = "*";
                    break;
                case Key.Divide:
                    sOp = "/";
                    break;
                case Key.Return:
                    sOp = "=";
                    break;
            }

            AddCalc(sOp);
        }

        public string Skonto
        {
            get
            {
                return txtSkonto.Text;
            }
            set
            {
                if (!String.IsNullOrWhiteSpace(value))
                {
                    // A value is accepted only if its amount lies strictly between 0.1 and 50.
                    // Otherwise the current text is kept unchanged.
                    if (MibelixProcs.BetragWert(value) < 50 && MibelixProcs.BetragWert(value) > 0.1)
                        txtSkonto.Text = value;
                }
            }
        }

        private void cmdZahl_Click(object sender, RoutedEventArgs e)
        {
            var cmd = sender as Button;
            AddChar(cmd.Content.ToString());
        }

        private void SetNext(string NewText)
        {
            // The current text is pushed before it is replaced, so Undo can bring back the value
            // that was shown before a result.
            SaveLast();
            txtBox.Text = NewText;
            txtBox.SetFocus();
        }

        private void SaveLast()
        {
            mLastTexts.Add(txtBox.Text);
        }

        private void DoClearAll()
        {
            mLastTexts.Clear();
            txtBox.Text = "";
            mOperation = "";
            lblAktuell.Content = "";
            txtBox.SetFocus();
        }

        /// <summary>
        /// Only the box text is restored. The pending operator and left operand stay as they are.
        /// </summary>
        private void Undo()
        {
            if (mLastTexts.Count > 0)
            {
                txtBox.Text = mLastTexts[mLastTexts.Count - 1];
                mLastTexts.RemoveAt(mLastTexts.Count - 1);
                lblAktuell.Content = "";
                txtBox.SetFocus();
            }
        }

        private void cmdClear_Click(object sender, RoutedEventArgs e)
        {
            // This text is not pushed onto the undo stack, so Undo cannot bring back what was
            // cleared here.
            txtBox.Text = "";
            txtBox.SetFocus();
        }

        private void cmdClearAll_Click(object sender, RoutedEventArgs e)
        {
            DoClearAll();
        }

        private void cmdRedo_Click(object sender, RoutedEventArgs e)
        {
            Undo();
        }

        private void cmdCalc_Click(object sender, RoutedEventArgs e)
        {
            var cmd = sender as Button;
            string op = cmd.Content.ToString();
            AddCalc(op);
        }

        /// <summary>
        /// Example: with the box at 12, "+" finds nothing pending (mLastVal is 0), stores 12 with
        /// operation "+" and empties the box. After the user types 3, "=" runs DoCalc, which
        /// combines 12 + 3 and shows 15. "=" then returns in the switch.
        /// </summary>
        private void AddCalc(string op)
        {
            DoCalc();
            switch (op)
            {
                case "+":
                case "-":
                case "*":
                case "/":
                    break;
                default:
                    return;
            }
            // An empty box does not start an operation, so pressing two operators in a row keeps
            // the first one.
            if (!String.IsNullOrEmpty(txtBox.Text))
            {
                mLastVal = MibelixProcs.BetragWert(txtBox.Text);
                lblAktuell.Content = MibelixProcs.FormatBetrag(txtBox.Text) + " " + op;
                SetNext("");
                mOperation = op;
            }
        }

        private void DoCalc()
        {
            if (mLastVal != 0)
            {
                double dblVal;
                dblVal = MibelixProcs.BetragWert(txtBox.Text);
                switch (mOperation)
                {
                    case "+":
                        SetNewVal(mLastVal + dblVal);
                        break;
                    case "-":
                        SetNewVal(mLastVal - dblVal);
                        break;
                    case "*":
                        SetNewVal(mLastVal * dblVal);
                        break;
                    case "/":
                        // Division by zero is skipped, which leaves the operands and the box
                        // untouched.
                        if (dblVal != 0) SetNewVal(mLastVal / dblVal);
                        break;
                }
            }
        }

        private void SetNewVal(double newVal)
        {
            // The label is built before SetNext, because txtBox.Text still holds the right operand
            // at this point. Only after that are the operand and operation reset, so the next
            // DoCalc does nothing.
            lblAktuell.Content = MibelixProcs.FormatBetragOut(mLastVal.ToString()) + " " + mOperation + " " + txtBox.Text + " = " + MibelixProcs.FormatBetragOut(Math.Round(newVal, 4).ToString());
            SetNext(MibelixProcs.Betrag2String(newVal));
            mOperation = "";
            mLastVal = 0;
        }

        private void cmdSkonto_Click(object sender, RoutedEventArgs e)
        {
            double dblSk = 0;

            // The rate is parsed with double.TryParse, not BetragWert, and is applied only when it
            // lies strictly between 0 and 90.
            if (double.TryParse(txtSkonto.Text, out dblSk))
            {
                if (dblSk > 0 && dblSk < 90)
                {
                    var dbl = MibelixProcs.BetragWert(txtBox.Text);
                    // Example: a box of 100 with a 2 % rate gives (1 - 0.02) * 100 = 98.
                    dbl = (1 - dblSk / 100) * dbl;
                    lblAktuell.Content = MibelixProcs.FormatBetrag(txtBox.Text) + " abzgl. " + txtSkonto.Text + " % Skonto = " + MibelixProcs.FormatBetrag(Math.Round(dbl, 4).ToString());
                    SetNext(MibelixProcs.Betrag2String(dbl));
                    // Subscribers receive the rate text, and the same text is saved as the stored
                    // discount setting.
                    if (this.SkontoAbzug != null) this.SkontoAbzug(txtSkonto.Text);
                    MibelixOption.SetSetting(MibelixOption.mibelixSettings.AsSkonto, txtSkonto.Text);
                }
            }

        }

        private void cmdMwstWeg_Click(object sender, RoutedEventArgs e)
        {
            var lMwst = MibelixProcs.StringToInt(txtMwst.Text);

            if (lMwst > 0 && lMwst < 90)
            {
                var dbl = MibelixProcs.BetragWert(txtBox.Text);
                // Dividing by 100.0 keeps the factor fractional for an integer rate. Example: 119
                // at 19 % gives 119 / 1.19 = 100.
                double dblTmp = 1 + lMwst / 100.0;
                dbl = dbl / dblTmp;
                lblAktuell.Content = MibelixProcs.FormatBetrag(txtBox.Text) + " abzgl. " + txtMwst.Text + " % MwSt = " + MibelixProcs.FormatBetrag(Math.Round(dbl, 4).ToString());

                SetNext(MibelixProcs.Betrag2String(dbl));
                MibelixOption.SettAllUser.Setting.MwSt = txtMwst.Text;
            }
        }

        private void cmdMwstDazu_Click(object sender, RoutedEventArgs e)
        {

            var lMwst = MibelixProcs.StringToInt(txtMwst.Text);

            if (lMwst > 0 && lMwst < 90)
            {
                var dbl = MibelixProcs.BetragWert(txtBox.Text);
                // dbl is a double, so the division is not truncated. Example: 100 at 19 % gives
                // 100 * 119 / 100 = 119.
                dbl = dbl * (100 + lMwst) / 100;
                lblAktuell.Content = txtBox.Text + " zuzügl. " + txtMwst.Text + " % MwSt = " + Math.Round(dbl, 4).ToString();
                SetNext(MibelixProcs.Betrag2String(dbl));
                MibelixOption.SettAllUser.Setting.MwSt = txtMwst.Text;
            }
        }

        private void cmdComma_Click(object sender, RoutedEventArgs e)
        {
            // Only one decimal comma is allowed; further presses are ignored.
            if (!txtBox.Text.Contains(','))
            {
                AddChar(",");
            }
        }

        private void AddChar(string chr)
        {
            // The text is pushed before each character, so Undo removes the most recent one.
            SaveLast();
            var i = txtBox.SelectionStart;

            if (txtBox.SelectionLength == 0)
            {
                txtBox.Text = txtBox.Text.Insert(i, chr);
            }
            else
            {
                // A selection is replaced by the character, and the caret is set right after it.
                txtBox.Text = txtBox.Text.Substring(0, i) + chr + txtBox.Text.Substring(txtBox.SelectionStart + txtBox.SelectionLength);
            }
            txtBox.SelectionStart = i + 1;

            txtBox.SetFocus();
        }

        private void linkRechnungen_Click(object sender, RoutedEventArgs e)
        {
            // The panel is closed before the invoice dialog opens.
            Close?.Invoke();

            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AfAdd, false))
            {
                // The dialog instance is reused on later clicks. It gets the target box only while
                // ShowDialog runs and is detached from it afterwards.
                if (Rechnungen == null) Rechnungen = new frmRechnungen();
                Rechnungen.txtBox = this.txtBox;
                Rechnungen.ShowDialog();
                Rechnungen.txtBox = null;
            }
            else
            {
                MessageBox.Show("Diese Funktion ist nur in der Business-Version verfügbar.");
            }
        }

        private void Header_IconClick(string key)
        {
            if (Close != null) Close();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            string sMwst = MibelixOption.SettAllUser.Setting.MwSt;
            int lMwst = MibelixProcs.StringToInt(sMwst);
            // A stored rate outside 2 to 90 is replaced by 19 in the field. The stored setting
            // itself is left unchanged.
            if (lMwst < 2 || lMwst > 90)
            {
                this.txtMwst.Text = "19";
            }
            else
            {
                this.txtMwst.Text = sMwst;
            }
            header.Icon = "close";
        }
    }
}
