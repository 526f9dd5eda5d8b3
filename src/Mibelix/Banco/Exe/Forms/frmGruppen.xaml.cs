/*
 * Shows the groups of one type as an indented tree in a grid and lets the user add top-level or
 * child groups, rename them and delete them. Init sets up the grid and the toolbar, then
 * ZeigeGruppen reads the matching rows from the Gruppen table. OrderGruppen puts them into
 * parent-before-children order with nesting levels, and the grid is filled from that list. Toolbar
 * and popup keys go through tbUnten_Click and tbUnten_PopupClick to New, Change or Delete, and
 * each of these writes to the table and then reloads the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Mibelix.Banco.Db;
using Mibelix.Banco.Export;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmGruppen.xaml
    /// </summary>
    public partial class frmGruppen : MibelixFormBase
    {
        /// <summary>
        /// Groups of the shown type; OrderGruppen replaces this list with a new, tree-ordered one
        /// on every reload.
        /// </summary>
        private List<clsGruppe> _gruppen;
        /// <summary>
        /// Type filter used both in the load query and as Typ for new rows; grid-filling code
        /// exists only for the value -1.
        /// </summary>
        private int mTyp = -1;

        public frmGruppen()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Keeps ZeigeGruppen and the selection handler from running until Init has prepared the
        /// grid and toolbar.
        /// </summary>
        private bool mbLoaded = false;
        private void Init()
        {
            this.Background = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.dk_blau);
            tbUnten.Background = this.Background;

            _gruppen = new List<clsGruppe>();
            grdGruppen.Init(MibelixGridBase.eModus.Gruppen);
            grdGruppen.Expanded = true;
            // A popup button; its menu items are built in tbUnten_Popup when it opens.
            tbUnten.AddPopup("_Neue Gruppe","new");
            tbUnten.Add("_Ändern", "edit");
            tbUnten.Add("_Löschen", "delete");
            tbUnten.Add("_Schließen", "cancel");
            mbLoaded = true;
            ZeigeGruppen();
        }

        private void ZeigeGruppen()
        {
            try
            {
                if (!mbLoaded) return;

                _gruppen.Clear();
                grdGruppen.Clear();
                // Ordering by Parent then Name makes siblings keep name order after OrderGruppen
                // regroups them under their parents.
                using (RecordSet rs = new RecordSet("SELECT * FROM Gruppen WHERE Typ = " + mTyp + " order by Parent, Name", User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        _gruppen.Add(new clsGruppe(rs.GetLong("ID"), rs.GetLong("Parent"), rs.GetValue("Name")));
                        rs.MoveNext();
                    }
                }

                OrderGruppen();
                // The grid is grown one row per group, so each SetText targets a row that already
                // exists.
                grdGruppen.Rows = 0;
                for (int i = 0; i < _gruppen.Count; i++)
                {
                    clsGruppe Gruppe = _gruppen[i];
                    switch (mTyp)
                    {
                        case -1:
                            grdGruppen.Rows = i + 1;
                            grdGruppen.SetText(i, 0, Gruppe.Text);
                            // Levels come from AddChildren: a child of a root at level L gets L+1,
                            // and its children get L+2.
                            grdGruppen.SetOutlineLevel(i, Gruppe.Level);
                            // The group ID stored here is what Change reads back from the current
                            // row.
                            grdGruppen.SetRowData(i, Gruppe.ID);
                            break;
                    }
                }

                switch (mTyp)
                {
                    case -1:
                        grdGruppen.Expanded = true;
                        grdGruppen.SetItemSource(false);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "ZeigeBestand");
            }
        }

        /// <summary>
        /// Appends each root (Parent 0) in query order, each followed by all its descendants.
        /// Example: A(ID 1, root), B(ID 2, root), C(ID 3, Parent 1) become A, C, B. A group whose
        /// Parent matches no loaded ID is never reached and is dropped from the display.
        /// </summary>
        private void OrderGruppen()
        {
            List<clsGruppe> Gruppen = new List<clsGruppe>();
            foreach (clsGruppe Gruppe in _gruppen)
            {
                if (Gruppe.Parent == 0)
                {
                    Gruppen.Add(Gruppe);
                    AddChildren(ref Gruppen, Gruppe.ID, Gruppe.Level);
                }
            }

            _gruppen = Gruppen;
        }

        /// <summary>
        /// Scans the full unordered _gruppen on every call, because OrderGruppen assigns the new
        /// list only after the walk, and recurses once per child found.
        /// </summary>
        void AddChildren(ref List<clsGruppe> sorted, int ID, int Level)
        {
            foreach (clsGruppe gruppe in _gruppen)
                if (gruppe.Parent == ID)
                {
                    gruppe.Level = Level + 1;
                    sorted.Add(gruppe);
                    AddChildren(ref sorted, gruppe.ID, gruppe.Level);
                }
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "edit":
                    Change();
                    break;
                case "delete":
                    Delete();
                    break;
                case "cancel":
                    Close();
                    break;
            }
        }

        private void New(bool Hauptgruppe)
        {
            frmGruppeEdit frm = new frmGruppeEdit("");
            frm.ShowDialog();
            if ((bool)frm.DialogResult)
            {
                using (RecordSet rs = new RecordSet("Select * from Gruppen where ID = 0", User.Db))
                {
                    // The next ID is the highest existing ID plus one and is also stored as Nr.
                    int NewID = clsDb.FindLastID("Gruppen") + 1;
                    rs.MoveFirst();
                    rs.AddNew();
                    rs.SetLong("ID", NewID);
                    rs.SetLong("Nr", NewID);
                    rs.SetLong("Typ", mTyp);
                    rs.SetValue("Name", frm.Name);
                    // For a subgroup, the parent is the first value of SelectedRows; the "unter"
                    // menu item is enabled only when a row is selected.
                    if (!Hauptgruppe)
                    {
                        List<int> Rows = grdGruppen.SelectedRows;
                        rs.SetLong("Parent", Rows[0]);
                    }
                    rs.Update();
                }
                ZeigeGruppen();
            }
        }

        private void Change()
        {
            // If no record matches, the dialog opens with an empty name, nothing is saved, and the
            // list still reloads on OK.
            int ID = grdGruppen.GetRowData(grdGruppen.Row);
            using (RecordSet rs = new RecordSet("Select * from Gruppen where ID = " + ID.ToString(), User.Db))
            {
                rs.MoveFirst();
                string name = !rs.EOF ? rs.GetValue("Name") : "";
                frmGruppeEdit frm = new frmGruppeEdit(name);
                frm.ShowDialog();
                if ((bool)frm.DialogResult)
                {
                    if (!rs.EOF)
                    {
                        rs.SetValue("Name", frm.Name);
                        rs.Update();
                    }
                    ZeigeGruppen();
                }
            }
        }

        private void Delete()
        {
            List<int> Rows = grdGruppen.SelectedRows;
            if (Rows.Count > 0)
            {
                if (MessageBox.Show("Möchten Sie die markierten Gruppen löschen?", "Löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Only the selected rows are deleted; their child groups remain in the table
                    // but are no longer reached by OrderGruppen, so they disappear from the grid.
                    foreach (int ID in Rows)
                    {
                        User.Db.Execute("Delete from Gruppen where ID = " + ID.ToString());
                    }
                    ZeigeGruppen();
                }
            }
        }
        private void MibelixFormBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the form, like the "cancel" button.
            if (e.Key == Key.Escape) Close();
        }

        private void cboGruppen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The guard matters because this event can fire before Init has finished.
            if (!mbLoaded) return;
            ZeigeGruppen();
        }

        private void tbUnten_Popup(string key, Procs.MibelixContextMenu.PopupClickEvent clickEvent)
        {
            // The menu is rebuilt on each open, so the subgroup item's enabled state follows the
            // current selection.
            Procs.MibelixContextMenu PopupMenu = new Procs.MibelixContextMenu(clickEvent);
            switch (key)
            {
                case "new":
                    PopupMenu.AddMenu("Neue Haupt-Gruppe", "haupt");
                    PopupMenu.AddMenu("Neue Unter-Gruppe", "unter",grdGruppen.SelectedRows.Count > 0);
                    break;
            }
            tbUnten.SetContextMenu(PopupMenu.GetContextMenu);
        }

        private void tbUnten_PopupClick(string key)
        {
            // "haupt" creates a top-level group and "unter" creates a child of the selected group.
            switch (key)
            {
                case "haupt":
                    New(true);
                    break;
                case "unter":
                    New(false);
                    break;
            }
        }
    }
}
