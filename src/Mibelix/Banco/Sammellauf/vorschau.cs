/*
 * Shows preview rows of type clsVorschau in grdSammel, each with a count, an amount, a selectable
 * account and the resulting balance. clsVorschau keeps account display names and account IDs in
 * two parallel lists, and the position of the chosen name in Konten selects the ID that GetID
 * returns. When an account is chosen, the page recomputes Stand from that account's balance and
 * the row's amount. Plausi saves the run through Berechnung.SaveSamel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;
using System.Windows;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Sammellauf
{
    public class clsVorschau : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// -1 means no account is resolved yet, and GetID then returns 0.
        /// </summary>
        int _Index = -1;
        /// <summary>
        /// The two lists are parallel: lKonten[i] is the display text for the account ID iIDs[i].
        /// </summary>
        List<string> lKonten = new List<string>();
        List<int> iIDs = new List<int>();

        string _stand;
        string lKonto;

        public string Sequenz { get; set; }
        public int Anzahl { get; set; }
        public string Betrag { get; set; }
        public string Stand
        {
            get
            {
                return _stand;
            }
            set
            {
                _stand = value;
                NotifyPropertyChanged("Stand");
            }
        }
        public int Index
        {
            get
            {
                return _Index;
            }
            // Raising the Konto notification re-derives _Index from Konto, so the value set here
            // is replaced. For example, with Konten ["A","B"] and Konto "B", setting Index to 0
            // leaves 1.
            set
            {
                _Index = value;
                NotifyPropertyChanged("Konto");
            }
        }
        public string Konto
        {
            // With no explicit choice, the first entry of Konten becomes the selection on the
            // first read. With an empty list it stays null.
            get
            {
                if (lKonto != null) return (lKonto);
                else
                {
                    if(lKonten.Count >0) lKonto = lKonten[0];
                    return (lKonto);
                }
            }

            set
            {
                if (lKonto != value)
                {
                    lKonto = value;
                    NotifyPropertyChanged("Konto");
                }

            }
        }

        public List<string> Konten
        {
            get { return lKonten; }
            set
            {
                if (lKonten != value)
                {
                    lKonten = value;
                }
            }
        }

        public List<int> iID
        {
            get { return iIDs; }
            set
            {
                if (iIDs != value)
                {
                    iIDs = value;
                }
            }
        }

        /// <summary>
        /// Example: with Konten ["A","B"], iIDs [7,9] and Konto "B", a raised change makes _Index 1
        /// and GetID 9. Before any change is raised, GetID returns 0.
        /// </summary>
        public int GetID
        {
            get { return (_Index < 0 ? 0 : iIDs[_Index]); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }

            // Every notification re-derives _Index from the current Konto, and a name missing from
            // Konten gives -1.
            _Index = Konten.IndexOf(Konto);
        }
    }

    public partial class Vorschau : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        public Vorschau()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool Plausi()
        {
            // Passes the state of chkAsSent to Berechnung.SaveSamel and returns its result.
            return(Berechnung.SaveSamel(chkAsSent.IsChecked.Value));
        }

        public override bool OnLoad()
        {
            return true;
        }

        public void SetOptions(bool Online)
        {
            // modSammel hides the three options but keeps their space. Online collapses
            // chkBegleit, chkAsSent and chkOverwrite, and export shows them.
            if(Global.gModus == Global.eModus.modSammel)
            {
                chkSAV.Visibility = Visibility.Hidden;
                chkBegleit.Visibility = Visibility.Hidden;
                chkAsSent.Visibility = Visibility.Hidden;
            }
            else
            {
                if (Online)
                {
                    chkBegleit.Visibility = Visibility.Collapsed;
                    chkAsSent.Visibility = Visibility.Collapsed;
                    chkOverwrite.Visibility = Visibility.Collapsed;
                }
                else
                {
                    chkBegleit.Visibility = Visibility.Visible;
                    chkAsSent.Visibility = Visibility.Visible;
                    chkOverwrite.Visibility = Visibility.Visible;
                }
            }

        }

        /// <summary>
        /// Returns the account ID of the row at iRow through GetID, or 0 when no account is
        /// resolved.
        /// </summary>
        public int KontoID(int iRow)
        {
            clsVorschau v = (clsVorschau) grdSammel.Items[iRow];
            return (v.GetID);
        }

        /// <summary>
        /// Recomputes Stand for the selected row from the chosen account's Saldo. For gGutLas 0 the
        /// row amount is subtracted, otherwise it is added. For example, a balance of 1000 and an
        /// amount of 250 give 750 or 1250.
        /// </summary>
        private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = grdSammel.SelectedIndex;

            clsVorschau v = (clsVorschau)grdSammel.SelectedItem;
            if (v != null)
            {
                int iID = v.GetID;
                double d = MibelixProcs.BetragWert(Global.gKonten.ItemByID(iID).Saldo);
                if (Global.gGutLas == 0) v.Stand = MibelixProcs.FormatBetragOut(d - MibelixProcs.BetragWert(v.Betrag));
                else v.Stand = MibelixProcs.FormatBetragOut(d + MibelixProcs.BetragWert(v.Betrag));

                grdSammel.Items[grdSammel.SelectedIndex] = v;
            }
        }
    }
}
