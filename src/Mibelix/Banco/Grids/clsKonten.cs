/*
 * Holds the display data for one account row, or one cell, in the account grid, together with
 * Konten, an observable list of such rows. Some properties raise PropertyChanged through
 * OnChanged, so a bound view follows changes to them. Others, such as Kontoname, SaldoShow, IBAN
 * and the Visibility and FontWeight values, are plain properties that a view reads only at binding
 * time. Every setter only stores its value; none computes another property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Mibelix.Banco.Procs;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Grids
{
    #region KONTEN-OBJEKT
    //
    // Hold the data for one account or one cell in the account grid
    //
    public class clsKonto : INotifyPropertyChanged
    {
        public int Index { get; set; }
        public mibelixKontoTyp Typ { get; set; }
        public Boolean IsOnlineKonto { get; set; }
        private Boolean _isSumme = false;
        public Boolean isSumme { get { return _isSumme; } set { _isSumme = value; OnChanged("isSumme"); } }
        private Boolean _AutoAbruf = false;
        public Boolean AutoAbruf { get { return _AutoAbruf; } set { _AutoAbruf = value; OnChanged("AutoAbruf"); } }
        public String Kontoname { get; set; }
        private Double _Saldo = 0;
        /// <summary>
        /// Setting Saldo does not update IsSaldoNegative or SaldoShow; the caller must set those
        /// itself.
        /// </summary>
        public Double Saldo { get { return _Saldo; } set { _Saldo = value; OnChanged("Saldo"); } }
        

        private Boolean _IsSaldoNegative = false;
        public Boolean IsSaldoNegative { get { return _IsSaldoNegative; } set { _IsSaldoNegative = value; OnChanged("IsSaldoNegative"); } }
        public String SaldoShow { get; set; }
        public double SaldoWidth { get; set; }
        /// <summary>
        /// Private auto-properties act as backing stores for the notifying width properties.
        /// </summary>
        private Double _GewKontenWidth { get; set; }
        public Double GewKontenWidth { get { return _GewKontenWidth; } set { _GewKontenWidth = value; OnChanged("GewKontenWidth"); } }
        private Double _GewKontenAbrWidth { get; set; }
        public Double GewKontenAbrWidth { get { return _GewKontenAbrWidth; } set { _GewKontenAbrWidth = value; OnChanged("GewKontenAbrWidth"); } }
        private Double _ImageAKTWidth { get; set; }
        public Double ImageAKTWidth { get { return _ImageAKTWidth; } set { _ImageAKTWidth = value; OnChanged("ImageAKTWidth"); } }
        
        
        
        public String Währung {  get; set; }
        public String Icon { get; set; }
        public String Stand { get; set; }
        /// <summary>
        /// This backing property is public, so code that sets _Abruf directly bypasses the
        /// notification raised by Abruf. _Aktion works the same way.
        /// </summary>
        public String _Abruf {  get; set; }
        public String Abruf { get { return _Abruf; } set { _Abruf = value; OnChanged("Abruf"); } }
        public String IBAN { get; set; }
        public String BIC { get; set; }
        public String _Aktion { get; set; }
        public String Aktion { get { return _Aktion; } set { _Aktion = value; OnChanged("Aktion"); } }

        public int Flag { get; set; }
        public int ID { get; set; }
        public int Gruppe { get; set; }
        public int GruppeSort { get; set; }
        public Boolean isZWSumme { get; set; }
        /// <summary>
        /// These Visibility values and Bold are read only when the row is bound, since their
        /// setters raise nothing.
        /// </summary>
        public Visibility Gesamtsumme { get; set; }
        public Visibility ShowCheck {get; set;}
        public Visibility ShowAkt { get; set; }
        public Visibility ShowIcon { get; set; }
        public Visibility ShowAbruf { get; set; }
        public FontWeight Bold { get; set; }

        public int Row { get; set; }
        private String _GewKonten = "";
        public String GewKonten { get { return _GewKonten; } set { _GewKonten = value; OnChanged("GewKonten"); } }
        /// <summary>
        /// Defaults to "Alle Konten" while GewKonten starts empty, so a new row shows that text
        /// until a caller replaces it.
        /// </summary>
        private String _GewKontenAbr = "Alle Konten";
        public String GewKontenAbr { get { return _GewKontenAbr; } set { _GewKontenAbr = value; OnChanged("GewKontenAbr"); } }
        /// <summary>
        /// Default margin indents the account text by 10 on the left only.
        /// </summary>
        private Thickness _MarginKTO = new Thickness(10, 0, 0, 0);
        public Thickness MarginKTO { get { return _MarginKTO; } set { _MarginKTO = value; OnChanged("MarginKTO"); } }
        /// <summary>
        /// Default width of 100 until a caller sets another one.
        /// </summary>
        private Double _WidthABR = 100;
        public Double WidthABR { get { return _WidthABR; } set { _WidthABR = value; OnChanged("WidthABR"); } }
        

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event on every set, even when the value is unchanged; with no subscriber
        /// nothing happens.
        /// </summary>
        private void OnChanged(String prop)
        {
            if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        /// <summary>
        /// The tool-tip texts are per-instance defaults, and their setters do not notify, so a
        /// change made after binding is not shown.
        /// </summary>
        String _KontoToolTip = "Klicken Sie hier, um dieses Konto für die Anzeige der Übersichtsseite auszuwählen.\r\nKlicken Sie doppelt, um zu den Umsätzen dieses Kontos zu wechseln.";
        public String KontoToolTip { get { return _KontoToolTip; } set { _KontoToolTip = value; } }
        String _SaldoToolTip = "Über die Checkbox können Sie wählen, ob der Saldo dieses Kontos zum Gesamtsaldo hinzugerechnet wird";
        public String SaldoToolTip { get { return _SaldoToolTip; } set { _SaldoToolTip = value; } }
        String _AbrufToolTip = "Klicken Sie hier, um dieses Konto zu aktualisieren";
        public String AbrufToolTip { get { return _AbrufToolTip; } set { _AbrufToolTip = value; } }
        String _AbrufCHKToolTip = "Über die Checkbox können Sie wählen, ob dieses Konto aktualisiert wird beim Klick auf 'Gewählte Konten' in der untersten Zeile";
        public String AbrufCHKToolTip { get { return _AbrufCHKToolTip; } set { _AbrufCHKToolTip = value; } }
        String _AlleAbrufToolTip = "Klicken Sie hier, um alle Konten zu aktualisieren";
        public String AlleAbrufToolTip { get { return _AlleAbrufToolTip; } set { _AlleAbrufToolTip = value; } }
        String _AlleGewAbrufToolTip = "Klicken Sie hier, um alle angewählten Konten zu aktualisieren";
        public String AlleGewAbrufToolTip { get { return _AlleGewAbrufToolTip; } set { _AlleGewAbrufToolTip = value; } }
    }
    #endregion

    #region KONTEN-LISTE
 //
 // List of Accounts
 //
    public class Konten : ObservableCollection<clsKonto>
    {
    }
    #endregion



}
