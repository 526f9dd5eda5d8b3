/*
 * Builds an on-screen keyboard of 26 buttons in three grid rows and raises Click with the text of
 * whichever button is pressed. cmdModus switches between letters and symbols, and cmdShift
 * switches the letter case. Each toggle relabels the same buttons through DoRefresh and stores the
 * new state in MibelixOption.Flag, so the next instance starts in that mode.
 */
using Mibelix.Banco.Option;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaktionslogik für mibelixPinPad.xaml
    /// </summary>
    public partial class MibelixPinPad : System.Windows.Controls.UserControl
    {
        public class mibelixKeyPressEventArgs : System.EventArgs
        {
            private string mKey;
            public mibelixKeyPressEventArgs(string Key)
            {
                mKey = Key;
            }
            public string Key
            {
                get { return mKey; }
            }

        }

        public delegate void mibelixKeyPress(object sender, mibelixKeyPressEventArgs e);

        public event mibelixKeyPress Click;

        private bool mbShift = false;
        private bool mbZiffern = false;

        private Button[] mTasten;
        public MibelixPinPad()
        {
            InitializeComponent();
            mbShift = MibelixOption.Flag.OnlPinPadShift;

            mbZiffern = MibelixOption.Flag.OnlPinPadNumbers;

            // Only indexes 0-25 are filled. Keys 0-9 fill row 1 in columns 0-9, keys 10-18 fill
            // row 2 in columns 0-8, and keys 19-25 fill row 3 in columns 1-7.
            mTasten = new Button[27];
            for (int i = 0; i < 26; i++)
            {
                mTasten[i] = new Button();
                mTasten[i].Height = 24;
                mTasten[i].Width = 24;
                mTasten[i].Name = "Taste" + i.ToString();
                mTasten[i].Background = cmdShift.Background;
                mTasten[i].Margin = new Thickness(3);
                mTasten[i].HorizontalAlignment = HorizontalAlignment.Left;
                mTasten[i].VerticalAlignment = VerticalAlignment.Top;
                mTasten[i].Click += MibelixPinPad_Click;
                if (i < 10)
                {
                    grdRow1.Children.Add(mTasten[i]);
                    Grid.SetColumn(mTasten[i], i);
                }
                else if (i < 19)
                {
                    grdRow2.Children.Add(mTasten[i]);
                    Grid.SetColumn(mTasten[i], i - 10);
                }
                else
                {
                    grdRow3.Children.Add(mTasten[i]);
                    Grid.SetColumn(mTasten[i], i - 18);
                }
            }
            // Must follow the loop, since DoRefresh writes Content into every mTasten entry.
            DoRefresh();
        }

        /// <summary>
        /// The key value sent is the button's current label, so it follows whatever DoRefresh last
        /// assigned.
        /// </summary>
        private void MibelixPinPad_Click(object sender, RoutedEventArgs e)
        {
            Button SendButton = (Button)sender;
            string strKey = SendButton.Content.ToString();
            OnMyEvent(new mibelixKeyPressEventArgs(strKey));
            e.Handled = true;
        }

        protected virtual void OnMyEvent(mibelixKeyPressEventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }

        /// <summary>
        /// Each mode string holds exactly 26 characters, one per button in index order. In letter
        /// mode the QWERTZ layout splits 10/9/7 across the rows. With mbShift set, the letter keys
        /// show lower case.
        /// </summary>
        private void DoRefresh()
        {
            if (mbZiffern)
            {
                string strNumbers = "1234567890!$%&/()=?*+-,.;:";
                for (int i = 0; i < 26; i++)
                {
                    if (strNumbers.Substring(i, 1) == "&")
                        mTasten[i].Content = "&";
                    else
                        mTasten[i].Content = strNumbers.Substring(i, 1);
                }
                cmdModus.Content = "ABC";
                cmdModus.ToolTip = "Auf Buchstaben umschalten";
            }
            else
            {
                string strChars;
                if (mbShift)
                    strChars = "qwertzuiopasdfghjklyxcvbnm";
                else
                    strChars = "QWERTZUIOPASDFGHJKLYXCVBNM";
                for (int i = 0; i < 26; i++)
                {
                    mTasten[i].Content = strChars.Substring(i, 1);
                }
                cmdModus.Content = "123";
                cmdModus.ToolTip = "Auf Ziffern und Sonderzeichen umschalten";
            }
            if (mbShift)
            {
                cmdShift.ToolTip = "Auf Klein-Buchstaben umschalten";
            }
            else
            {
                cmdShift.ToolTip = "Auf Groß-Buchstaben umschalten";
            }
        }

        private void cmdModus_Click(object sender, RoutedEventArgs e)
        {
            mbZiffern = !mbZiffern;
            DoRefresh();
            MibelixOption.Flag.OnlPinPadNumbers = mbZiffern;
        }

        private void cmdShift_Click(object sender, RoutedEventArgs e)
        {
            mbShift = !mbShift;
            DoRefresh();
            MibelixOption.Flag.OnlPinPadShift = mbShift;
        }
    }
}
