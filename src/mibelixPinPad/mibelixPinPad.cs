/*
 * An on-screen key pad as a Windows Forms UserControl. Its 26 buttons sit in a flow panel, and
 * each click raises mibelixKeyPressEvent with that button's current caption. Two toggle buttons
 * switch shift and digit mode, then relabel the keys through Beschriften. The starting modes come
 * from option flags read in the constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Mibelix.Banco.Option;

namespace mibelixPinPad
{
    /// <summary>
    /// Bildschirm-Tastatur für die PIN-Eingabe (Windows Forms): jede Taste meldet ihr Zeichen über mibelixKeyPressEvent.
    /// Tastenbelegung wie das WPF-PinPad (039): Buchstaben, mit "Zahlen" die Ziffern, mit "Shift" groß.
    /// </summary>
    public class mibelixPinPad : UserControl
    {
        public class mibelixKeyPressEventArgs : EventArgs
        {
            public mibelixKeyPressEventArgs(string Key) { this.Key = Key; }
            public string Key { get; }
        }

        public delegate void mibelixKeyPress(object sender, mibelixKeyPressEventArgs e);

        public event mibelixKeyPress mibelixKeyPressEvent;

        private bool mbShift;
        private bool mbZiffern;
        private readonly Button[] mTasten = new Button[26];
        private readonly FlowLayoutPanel mPanel = new FlowLayoutPanel { Dock = DockStyle.Fill };

        public mibelixPinPad()
        {
            mbShift = MibelixOption.Flag.OnlPinPadShift;
            mbZiffern = MibelixOption.Flag.OnlPinPadNumbers;
            for (int i = 0; i < mTasten.Length; i++)
            {
                mTasten[i] = new Button { Size = new Size(24, 24), Margin = new Padding(1) };
                // The key sent is the caption at click time, so it follows the latest Beschriften
                // labelling. Without a subscriber the click does nothing.
                mTasten[i].Click += (s, e) => mibelixKeyPressEvent?.Invoke(this, new mibelixKeyPressEventArgs(((Button)s).Text));
                mPanel.Controls.Add(mTasten[i]);
            }
            Button shift = new Button { Text = "Shift", Size = new Size(48, 24), Margin = new Padding(1) };
            shift.Click += (s, e) => { mbShift = !mbShift; Beschriften(); };
            Button ziffern = new Button { Text = "123", Size = new Size(48, 24), Margin = new Padding(1) };
            ziffern.Click += (s, e) => { mbZiffern = !mbZiffern; Beschriften(); };
            mPanel.Controls.Add(shift);
            mPanel.Controls.Add(ziffern);
            Controls.Add(mPanel);
            // Labels the keys once before display; without this call the buttons would start with
            // no text.
            Beschriften();
        }

        private void Beschriften()
        {
            for (int i = 0; i < mTasten.Length; i++)
            {
                // In digit mode only the first ten keys stay visible.
                mTasten[i].Visible = !mbZiffern || i < 10;
                // In digit mode, i = 0..8 gives "1".."9" and i = 9 gives 10 % 10 = "0". In letter
                // mode, i = 25 gives 'a' + 25 = "z", or "Z" with shift on. Shift has no effect
                // while digits are shown.
                mTasten[i].Text = mbZiffern ? ((i + 1) % 10).ToString() : ((char)((mbShift ? 'A' : 'a') + i)).ToString();
            }
        }
    }
}
