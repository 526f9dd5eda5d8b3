using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Grids
{
    /// <summary>Liest die Flags einer gespeicherten Spalte (Serialize.GridColumn.Flag).</summary>
    public class ColumnFlags
    {
        /// <summary>
        /// Each constant is one bit, so a stored flag is their sum. For example, 41 is 1 + 8 + 32:
        /// visible, not reorderable and not resortable. The edit and resize bits are clear, so the
        /// column is read-only and resizable.
        /// </summary>
        public const int VISIBLE = 1, EDIT = 2, CANNOT_RESIZE = 4, CANNOT_REORDER = 8, CANNOT_RESORT = 32;
        private readonly int mFlag;
        public ColumnFlags() : this(0) { }
        public ColumnFlags(int flag) { mFlag = flag; }
        /// <summary>
        /// Every property tests its own bit, so any combination can be true at once. A flag of 0
        /// gives a hidden, read-only column that the user may resize and reorder.
        /// </summary>
        public bool Visible { get { return (mFlag & VISIBLE) != 0; } }
        public bool Edit { get { return (mFlag & EDIT) != 0; } }
        public bool CannotResize { get { return (mFlag & CANNOT_RESIZE) != 0; } }
        public bool CannotReorder { get { return (mFlag & CANNOT_REORDER) != 0; } }
        public bool CannotResort { get { return (mFlag & CANNOT_RESORT) != 0; } }
    }

    /// <summary>Liest den Typ einer gespeicherten Spalte (Serialize.GridColumn.Type), ein Bit je Art.</summary>
    public class ColumnTypes
    {
        private readonly int mType;
        public ColumnTypes() : this(0) { }
        public ColumnTypes(int type) { mType = type; }
        /// <summary>
        /// A type of 0 sets no bit, and every property then reads false. Several bits may be set
        /// together. SetColumns checks CHK, Img and ComboBox first, and the first match decides the
        /// column kind.
        /// </summary>
        private bool Bit(int b) { return (mType & b) != 0; }
        public bool CHK { get { return Bit(4); } }
        public bool Betrag { get { return Bit(2); } }
        public bool Date { get { return Bit(1); } }
        public bool ComboBox { get { return Bit(8); } }
        public bool Img { get { return Bit(16); } }
        public bool Kto { get { return Bit(32); } }
        public bool SammelTyp { get { return Bit(64); } }
        public bool Turnus { get { return Bit(128); } }
        public bool Sequenz { get { return Bit(256); } }
        public bool Markierung { get { return Bit(512); } }
        public bool Underline { get { return Bit(1024); } }
    }

    /// <summary>Spaltenkopf einer GridDef-Tabelle.</summary>
    public class ColumnDef
    {
        public string Title { get; set; }
    }

    /// <summary>Eintrag der Auswahlliste einer ComboBox-Spalte.</summary>
    public class CBItem
    {
        public int ID { get; set; }
        public string Text { get; set; }
        public CBItem(int id, string text) { ID = id; Text = text; }
        /// <summary>
        /// A ComboBox that shows CBItem objects without an item template displays this text.
        /// </summary>
        public override string ToString() { return Text; }
    }

    /// <summary>Die Auswahlliste der ComboBox-Spalte einer Zeile.</summary>
    public class CBColumnItems
    {
        /// <summary>
        /// ShowComboBox compares Row with the grid's current row to pick the item list for that
        /// row.
        /// </summary>
        public int Row { get; set; }
        public CBItem[] Items { get; set; }
        public CBColumnItems(int row, CBItem[] items) { Row = row; Items = items; }
    }

    /// <summary>Einer Tabellenzeile (über ihre ID) zugeordnete Daten.</summary>
    public class clsRowData
    {
        public int ID { get; set; }
        public object Data { get; set; }
        public clsRowData(int id, object data) { ID = id; Data = data; }
    }

    /// <summary>Knoten des Kategorienbaums der Kategorie-Auswahl.</summary>
    public class clsTreeView : INotifyPropertyChanged
    {
        private bool mIsSelected;
        public event PropertyChangedEventHandler PropertyChanged;
        public KategorieDaten dKat { get; set; }
        public ObservableCollection<clsTreeView> Children { get; private set; }
        public clsTreeView() { Children = new ObservableCollection<clsTreeView>(); }

        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                mIsSelected = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }

        public override string ToString() { return dKat == null ? "" : dKat.ToString(); }
    }

    /// <summary>Ereignisdaten mit einem Wert.</summary>
    public class ValueEventArgs<T> : EventArgs
    {
        public T Value { get; private set; }
        public ValueEventArgs(T value) { Value = value; }
    }
}
