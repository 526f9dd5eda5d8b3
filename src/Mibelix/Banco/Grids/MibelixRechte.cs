/*
 * Holds one row of the rights grid. It carries six right flags and five Is flags, and each of
 * their setters raises PropertyChanged with its own name so that bound check boxes refresh. Row,
 * ID, Konto and KontoName are plain properties that raise nothing, so a change to them after
 * binding does not reach the view. MibelixRechteGrid fills these rows from clsRechte, edits them
 * when a check box is clicked, and copies the six right flags back by ID.
 */
using System;
using System.ComponentModel;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// One grid row. MibelixRechteGrid sets Row to the position and ID to -1 for "Alle Konten", 0
    /// for "Neue Konten", or the account ID otherwise.
    /// </summary>
    public class MibelixRechte : INotifyPropertyChanged
    {
        public int Row { get; set; }
        public int ID { get; set; }
        public string KontoName { get; set; }
        public string Konto { get; set; }
        /// <summary>
        /// The six right flags all start false and are each set from the matching clsRechte value
        /// when the grid builds its rows.
        /// </summary>
        private Boolean _Abrufen = false;
        public Boolean Abrufen { get { return _Abrufen; } set { _Abrufen = value; OnChanged("Abrufen"); } }
        private Boolean _Senden = false;
        public Boolean Senden { get { return _Senden; } set { _Senden = value; OnChanged("Senden"); } }
        private Boolean _Buchen = false;
        public Boolean Buchen { get { return _Buchen; } set { _Buchen = value; OnChanged("Buchen"); } }
        private Boolean _Saldo = false;
        public Boolean Saldo { get { return _Saldo; } set { _Saldo = value; OnChanged("Saldo"); } }
        private Boolean _Sichtbar = false;
        public Boolean Sichtbar { get { return _Sichtbar; } set { _Sichtbar = value; OnChanged("Sichtbar"); } }
        private Boolean _Umsatz = false;
        public Boolean Umsatz { get { return _Umsatz; } set { _Umsatz = value; OnChanged("Umsatz"); } }

        /// <summary>
        /// Private auto-properties act as backing stores for the Is flags. There is no Is flag for
        /// Sichtbar, and the grid does not copy the Is flags back into clsRechte.
        /// </summary>
        private bool _IsSenden { get; set; }
        public bool IsSenden { get { return _IsSenden; } set { _IsSenden = value; OnChanged("IsSenden"); } }
        private bool _IsBuchen { get; set; }
        public bool IsBuchen { get { return _IsBuchen; } set { _IsBuchen = value; OnChanged("IsBuchen"); } }
        private bool _IsSaldo { get; set; }
        public bool IsSaldo { get { return _IsSaldo; } set { _IsSaldo = value; OnChanged("IsSaldo"); } }
        private bool _IsUmsatz { get; set; }
        public bool IsUmsatz { get { return _IsUmsatz; } set { _IsUmsatz = value; OnChanged("IsUmsatz"); } }
        private bool _IsAbrufen { get; set; }
        public bool IsAbrufen { get { return _IsAbrufen; } set { _IsAbrufen = value; OnChanged("IsAbrufen"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event on every set, even when the value is unchanged; with no subscriber
        /// nothing happens.
        /// </summary>
        private void OnChanged(String prop)
        {
            if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

}
