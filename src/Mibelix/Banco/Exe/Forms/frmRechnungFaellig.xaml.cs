/*
 * Code-behind of a dialog that lists how many invoices are due or overdue and how many have a due
 * or overdue discount date, taken from a clsFaelligeRechung. Both constructors build the controls
 * and then call Init, which colours the window, adds the two bottom buttons and fills the list
 * only when a data object was passed in. Clicking "Zu Rechnungen" closes the dialog with
 * DialogResult set to true, so the caller can tell it apart from "Schließen", which closes without
 * setting it.
 */
namespace Mibelix.Banco.Exe.Forms
{
    using Mibelix.Banco.DockControls;
    using System.Windows.Controls;

    public partial class frmRechnungFaellig
    {
        #region "Membervariablen"
        /*****************************************************************************/

        clsFaelligeRechung clsF = new clsFaelligeRechung();
        /// <summary>
        /// Set to true only by the constructor that receives data; when it stays false the list is
        /// left empty.
        /// </summary>
        bool mbDaten = false;

        /*****************************************************************************/
        #endregion "Membervariablen"

        #region "Konstruktoren" 

        /*****************************************************************************/

        public frmRechnungFaellig()
        {
            InitializeComponent();
            Init();
        }
        /// <summary>
        /// clsF and mbDaten must be set before Init runs, because Init reads mbDaten and
        /// ZeigeFaelligkeit reads clsF.
        /// </summary>
        public frmRechnungFaellig(clsFaelligeRechung cls)
        {
            InitializeComponent();
            clsF = cls;
            mbDaten = true;
            Init();
        }

        /*****************************************************************************/

        #endregion "Konstruktoren"

        #region "WPF-Controls"
        /*****************************************************************************/

        private void Init()
        {
            // The bottom toolbar gets the same background so it blends into the window.
            Background = Option.MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.menubackground);

            tbUnten.Background = Background;
            // The second argument of each Add is the key that tbUnten_Click switches on, so these
            // strings must match the case labels there.
            tbUnten.Add("Zu Rechnungen", "rechnung", "ok");
            tbUnten.Add("Schließen", "cancel");

            if (mbDaten)
                ZeigeFaelligkeit();
        }

        /// <summary>
        /// Each of the four counters adds one line only if it is above zero, using a singular text
        /// for exactly one and the number for more; for example Rechnung_UF = 3 adds "- 3
        /// überfällige Rechnungen".
        /// </summary>
        private void ZeigeFaelligkeit()
        {
            if(clsF.Rechnung_UF > 0)
            {
                if(clsF.Rechnung_UF > 1)
                    lstRechnung.Items.Add("- " + clsF.Rechnung_UF + " überfällige Rechnungen");
                else
                    lstRechnung.Items.Add("- eine überfällige Rechnung");
            }

            if(clsF.Rechnung_F > 0)
            {
                if(clsF.Rechnung_F > 1)
                    lstRechnung.Items.Add("- " + clsF.Rechnung_F + " fällige Rechnungen");
                else
                    lstRechnung.Items.Add("- eine fällige Rechnung");
            }

            if(clsF.SKonto_UF > 0)
            {
                if(clsF.SKonto_UF > 1)
                    lstRechnung.Items.Add("- " +clsF.SKonto_UF+ " Rechnungen mit überfälligem Skonto Datum");
                else
                    lstRechnung.Items.Add("- eine Rechnung mit überfälligem Skonto Datum");
            }

            if (clsF.SKonto_F > 0)
            {
                if (clsF.SKonto_F > 1)
                    lstRechnung.Items.Add("- " + clsF.SKonto_F + " Rechnungen mit fälligem Skonto Datum");
                else
                    lstRechnung.Items.Add("- eine Rechnung mit fälligem Skonto Datum");
            }
        }


        /*****************************************************************************/

        #endregion "WPF-Controls"

        #region "Public-Methoden"

        /*****************************************************************************/


        private void tbUnten_Click(string key)
        {
            // A key other than the two added in Init falls through the switch and does nothing.
            switch(key)
            {
                case "rechnung":
                    DialogResult = true;//User hat zu Rechnungen gewechselt
                    Close();
                    break;
                // Closes without setting DialogResult, so the caller does not see true here.
                case "cancel":
                    Close();
                    break;
            }
        }
        /*****************************************************************************/

        #endregion "Public-Methoden"
    }
}
