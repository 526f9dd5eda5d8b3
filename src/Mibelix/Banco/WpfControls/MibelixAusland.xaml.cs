/*
 * A docked input panel for foreign-payment details. Country fields take the first two characters
 * of the context-menu entry the user picks, and the payment-type and charges fields take the full
 * entry text. Refresh fills either of the last two fields with its first menu entry when it is
 * empty. The panel raises Close for the owner to handle. popAusland is the popup that hosts the
 * panel, if one is assigned, and it is hidden while the modal instructions dialog runs.
 */
using System;
using System.Windows;

namespace Mibelix.Banco.WpfControls
{
    public partial class MibelixAusland
    {
        public delegate void DelegateClose();
        public event DelegateClose Close;
        public delegate void SkontoEventHandler(string skonto);
        public event SkontoEventHandler SkontoAbzug;

        /// <summary>
        /// Assigned from outside; while it is null, CmdWeisung opens its dialog without hiding or
        /// reopening any popup.
        /// </summary>
        public System.Windows.Controls.Primitives.Popup popAusland = null;

        public MibelixAusland()
        {
            InitializeComponent();
        }

        public void Refresh()
        {
            // The click handlers are called directly, with menu item 0 as sender, so a field that
            // is still empty gets the first entry as both its text and its tooltip. A field that
            // already has text keeps it.
            if (txtAusEntgelt.Text.Length == 0)
            {
                mnuAuslandEntgelt_Click(this.txtAusEntgelt.ContextMenu.Items[0], new RoutedEventArgs());
            }
            if (txtAusZahlungsart.Text.Length == 0)
            {
                mnuAuslandZahlArt_Click(this.txtAusZahlungsart.ContextMenu.Items[0], new RoutedEventArgs());
            }
        }

        private void mnuAusEmpfLand_Click(object sender, RoutedEventArgs e)
        {
            var mnu = sender as System.Windows.Controls.MenuItem;
            // Only the two leading characters of the header are kept, so each menu entry must
            // start with its country code.
            txtAusEmpfLand.Text = mnu.Header.ToString().Substring(0, 2);
        }

        private void mnuAusBankLand_Click(object sender, RoutedEventArgs e)
        {
            var mnu = sender as System.Windows.Controls.MenuItem;
            txtAusBankLand.Text = mnu.Header.ToString().Substring(0, 2);
        }

        private void mnuAuslandZahlArt_Click(object sender, RoutedEventArgs e)
        {
            var mnu = sender as System.Windows.Controls.MenuItem;
            txtAusZahlungsart.Text = mnu.Header.ToString();
            txtAusZahlungsart.ToolTip = mnu.Header.ToString();
        }
        private void mnuAuslandEntgelt_Click(object sender, RoutedEventArgs e)
        {
            var mnu = sender as System.Windows.Controls.MenuItem;
            txtAusEntgelt.Text = mnu.Header.ToString();
            txtAusEntgelt.ToolTip = mnu.Header.ToString();
        }

        private void txtAusEmpfLand_ButtonClick(object sender, EventArgs e)
        {
            ShowContextMenu(sender);
        }

        private void txtAusZahlungsart_ButtonClick(object sender, EventArgs e)
        {
            ShowContextMenu(sender);
        }

        private void txtAusEntgelt_ButtonClick(object sender, EventArgs e)
        {
            ShowContextMenu(sender);
        }
        /// <summary>
        /// Opens the field's own context menu under it; a sender that is not an MibelixText or has
        /// no menu is ignored.
        /// </summary>
        private void ShowContextMenu(object sender)
        {
            try
            {
                var txt = sender as MibelixText;
                var mnu = txt.ContextMenu;
                mnu.PlacementTarget = txt;
                mnu.IsOpen = true;
            }
            catch { }
        }

        private void Header_IconClick(string key)
        {
            Close?.Invoke();
        }

        private void CmdAusPopClose_Click(object sender, RoutedEventArgs e)
        {
            Close?.Invoke();
        }

        private void CmdWeisung_Click(object sender, RoutedEventArgs e)
        {
            if (popAusland != null)
            {
                // ShowDialog blocks until the dialog closes, so the popup is closed first and
                // reopened once the dialog has been dismissed.
                popAusland.IsOpen = false;
            }
            var f = new frmWeisungen();
            f.ShowDialog();
            f = null;
            if (popAusland != null)
            {
                popAusland.IsOpen = true;
            }
        }
        private void CmdClose_Click(object sender, RoutedEventArgs e)
        {
            Close?.Invoke();
        }
    }
}
