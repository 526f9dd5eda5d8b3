/*
 * Shows the category tree and the rules of the selected category, and lets the user create, edit,
 * move and delete categories and rules. Two fields hold the shared state: mSelKat is the category
 * most actions work on, and MoveModus makes the next click in the category grid choose a new
 * parent. Toolbar buttons, popup menus and Ctrl shortcuts all lead into the same private methods,
 * mostly through PopupClick. Those methods change the database through User.Db and then call
 * RefreshKats, which reloads User.Kategorien, rebuilds the grid, reselects a category and lists
 * its rules with zeigeRegeln. During long deletions the progress helpers swap the category grid
 * for a text box that is repainted after each message.
 */
#pragma warning disable CS8618
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmKategorien.xaml
    /// </summary>
    public partial class frmKategorien : MibelixFormBase
    {
        /// <summary>
        /// When true, the next category clicked in grdKat is passed to MoveTo as the new parent
        /// instead of becoming the selection. MoveStart sets it; MoveTo, RefreshKats and Escape
        /// clear it.
        /// </summary>
        bool MoveModus = false;
        /// <summary>
        /// Most actions do nothing while this is null. Grid clicks set it, and RefreshKats replaces
        /// it only when the requested ID is found in the reloaded collection. DeleteAll clears it.
        /// </summary>
        KategorieDaten? mSelKat = null;  // Die aktuell ausgewählte Kategorie

        #region Public Subs


        /// <summary>
        /// The offer to import the standard categories and rules comes before the grid is first
        /// filled from User.Kategorien. That way an import is already in place when the tree is
        /// built.
        /// </summary>
        public frmKategorien()
        {
            InitializeComponent();


            if (User.Kategorien.Count == 0)
            {
                if (MibelixOption.MsgBox("Es sind keine Kategorien vorhanden. Möchten Sie die Standard-Kategorien und Regeln verwenden?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                {
                    clsRegeln.ImportRegelnStd(false);
                }
            }


            grdKat.Init(User.Kategorien, MibelixGridBase.eKategorieModus.Hierarchie, true);


            // Toolbar im unteren bereich
            tbUnten.AddPopup("_Neu", "kat_neu");
            // Plain buttons report their key to tbUnten_Click. The two AddPopup entries
            // ("kat_neu", "zusatz") build their menus in tbUnten_Popup instead.
            tbUnten.Add("_Ändern", "edit");
            tbUnten.Add("_Löschen", "delete");
            tbUnten.AddPopup("_Mehr ...", "zusatz", "Klicken Sie hier für weitere Funktionen...");
            tbUnten.Add("Schließen", "close", "cancel");

        }

        /// <summary>
        /// Handles only the plain toolbar buttons; any other key falls through the switch without
        /// effect.
        /// </summary>
        void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "edit":
                    DoEdit();
                    break;
                case "delete":
                    Loeschen();
                    break;
                case "close":
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// Opens the edit dialog modally on the selected category. The list is reloaded only if the
        /// dialog reports Result true, and the category is then reselected by the ID the dialog's
        /// Kat holds.
        /// </summary>
        private void DoEdit()
        {
            if (mSelKat != null)
            {
                frmKatEdit frm = new frmKatEdit();
                frm.EditModus = true;
                frm.Kat = (KategorieDaten)mSelKat;

                frm.Owner = this;
                frm.ShowDialog();

                if (frm.Result) RefreshKats(frm.Kat.ID);
            }
        }

        /// <summary>
        /// Fill must run before Init, or the grid would be built from the stale collection. If the
        /// ID is not found, for example 0, the current selection and the rules grid are left as
        /// they were. Any pending move is cancelled.
        /// </summary>
        private void RefreshKats(int ID)
        {
            MoveModus = false;

            User.Kategorien.Fill(User.Db);
            grdKat.Init(User.Kategorien, MibelixGridBase.eKategorieModus.Hierarchie, true);

            KategorieDaten? Kat = User.Kategorien.ItemById(ID);

            if (Kat != null)
            {
                grdKat.SelectKategorie(Kat.ID);
                mSelKat = Kat;
                zeigeRegeln();
            }
        }
        #endregion

        #region Private Subs

        /// <summary>
        /// Alle Regeln der aktuellen Kategorie in die Tabelle schreiben
        /// </summary>
        private void zeigeRegeln()
        {
            int i = 0;

            if (mSelKat != null)
            {
                // Tabelle neu aufbauen
                grdRegeln.Clear();

                // The grid starts with one row. Each record then sets Rows to i + 1 before writing
                // row i, so three rules give Rows of 1, 2 and then 3.
                grdRegeln.Init(MibelixGridBase.eModus.Kategorie_Regeln);

                grdRegeln.Rows = 1;

                // Rules of the category are listed in the order of their Nr column. Rows are read
                // only when State() returns 1; otherwise the header and grid keep their previous
                // content.
                RecordSet rs = new RecordSet("SELECT * FROM Regeln WHERE KatID = " + mSelKat.ID + " ORDER BY Nr", User.Db);
                if (rs.State() == 1)
                {
                    rs.MoveFirst();
                    if (rs.EOF)
                    {
                        grpRegeln.Header = "Es gibt für diese Kategorie KEINE Regel";

                        grdRegeln.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        grpRegeln.Header = "Neuen Umsätzen wird diese Kategorie zugewiesen, wenn eine der folgenden Regeln erfüllt ist:";

                        while (!rs.EOF)
                        {
                            grdRegeln.Rows = i + 1;

                            String Regeltext = clsRegeln.RegelText(rs.GetValue("Regel"));

                            // Text und Herkunft der Regel anzeigen
                            if(rs.GetLong("KontoID") == 0)
                            {
                                grdRegeln.SetText(i, 0, "(alle)");
                            }
                            else
                            {
                                KontoDaten? konto = User.Konten.ItemByID(rs.GetLong("KontoID"));

                                if (konto == null)
                                {
                                    grdRegeln.SetText(i, 0, "(Konto inaktiv)");
                                }
                                else
                                {
                                    grdRegeln.SetText(i, 0, konto.KontoName);
                                }
                            }
                            grdRegeln.SetText(i, 1, Regeltext);


                            // A Stand above 0 is labelled "MIBELIX" in the third column, and
                            // anything else "eigene".
                            if (rs.GetLong("Stand") > 0)
                                grdRegeln.SetText(i, 2, "MIBELIX");
                            else
                                grdRegeln.SetText(i, 2, "eigene");

                            // The rule ID stored as row data is what the edit, delete,
                            // double-click and apply handlers read back.
                            grdRegeln.SetRowData(i, rs.GetLong("ID"));

                            i++;
                            rs.MoveNext();
                        }
                        grdRegeln.Visibility = Visibility.Visible;

                        grdRegeln.SetItemSource(false);
                    }
                }
            }
            // Runs even when nothing is selected. The rebuilt grid has no selected rule, so both
            // buttons stay disabled until grdRegeln_GridClicked enables them.
            btnRegelEdit.IsEnabled = false;
            btnRegelDel.IsEnabled = false;
        }

        /// <summary>
        /// The confirmation text depends on whether the category has children, because
        /// DeleteKatWithSub removes the whole subtree.
        /// </summary>
        private void Loeschen()
        {
            if (mSelKat != null)
            {
                string sMsg = "Möchten Sie die Kategorie \"" + mSelKat.Name + "\"";
                if (mSelKat.Childs.Count > 0)
                    sMsg += " mit ALLEN Unterkategorien und zugeordneten Regeln wirklich löschen?";
                else
                    sMsg += " und alle zugeordnete Regeln wirklich löschen?";

                if (MibelixOption.MsgBox(sMsg, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                {

                    StartProgress();

                    DeleteKatWithSub(mSelKat);

                    // try to find a new active catgory
                    Int32 NewID = 0;

                    // The next selection is taken from the grid as it was before the refresh.
                    // Deleting at row 4 selects the ID in row 3. Deleting at row 0 of several rows
                    // selects row 1. With a single row NewID stays 0, and RefreshKats then selects
                    // nothing.
                    if (grdKat.Row > 0)
                    {
                        // the previous category in list
                        NewID = grdKat.GetRowData(grdKat.Row - 1);
                    }
                    else if (grdKat.Rows > 1)
                    {
                        // set first
                        NewID = grdKat.GetRowData(1);
                    }

                    ShowProgress("Kategorien aktualisieren");
                    RefreshKats(NewID);

                    EndProgress();
                }
            }
        }

        /// <summary>
        /// Delete Kat and childs recursive
        /// </summary>
        private void DeleteKatWithSub(KategorieDaten kat)
        {
            // Clears the references in transactions, splits and standing orders first, so no
            // record keeps pointing to the removed ID.
            ResetKatUms(kat);

            // Only rules whose Typ is rtKategorie are deleted for this category; then the category
            // row itself is removed.
            ShowProgress("Regeln für Kategorie löschen " + kat.Name);

            // Delete Regeln
            User.Db.Execute("DELETE FROM Regeln WHERE Typ = " + (int)clsRegeln.eRegelTyp.rtKategorie + " AND KatID = " + kat.ID);
            User.Db.Execute("DELETE FROM Kategorien WHERE ID = " + kat.ID);

            foreach (KategorieDaten child in kat.Childs)
            {
                DeleteKatWithSub(child);
            }
        }

        /// <summary>
        /// A new empty KategorieDaten is handed to the dialog in new mode. After a successful
        /// dialog the ID that object then holds is used for reselection.
        /// </summary>
        private void NeueKat()
        {
            KategorieDaten? kat = new KategorieDaten();

            frmKatEdit frm = new frmKatEdit();
            frm.Kat = kat;

            frm.EditModus = false;

            frm.Owner = this;
            frm.ShowDialog();

            if (frm.Result)
            {
                RefreshKats(kat.ID);
            }
        }

        /// <summary>
        /// The selected category itself is passed to the dialog with EditModus false. The refresh
        /// then selects whatever ID frm.Kat has afterwards.
        /// </summary>
        private void NeueSubKat()
        {
            if (mSelKat == null)
            {
                MibelixOption.MsgBox("Bitte wählen Sie eine Kategorie aus.");
            }
            else
            {
                frmKatEdit frm = new frmKatEdit();
                frm.Kat = (KategorieDaten)mSelKat;

                frm.EditModus = false;

                frm.Owner = this;
                frm.ShowDialog();

                if (frm.Result)
                    RefreshKats(frm.Kat.ID);
            }
        }

        /// <summary>
        /// Shared handler for the toolbar popups and the grid context menu. Its keys match those
        /// added in zeigePopup and tbUnten_Popup.
        /// </summary>
        public void PopupClick(string Key)
        {

            switch (Key)
            {
                case "neu_kat":
                    //Neue Kategorie Über/Oberkategorie/Hauptkategorie
                    NeueKat();
                    break;

                case "neu_sub":
                    // Neue Sub-Categorie (Unterkategorie)
                    NeueSubKat();
                    break;

                case "delete":
                    Loeschen();
                    break;

                case "delAll":
                    DeleteAll();
                    break;

                case "delUnused":
                    break;

                case "edit":
                    DoEdit();
                    break;

                case "export":
                    clsRegeln.ExportRegeln();
                    break;

                // The rules list is rebuilt after ShowRegelWindow returns, since rules may have
                // changed there.
                case "regeln":
                    clsForms.ShowRegelWindow();
                    zeigeRegeln();
                    break;
                case "ToMain":
                    ToMain();
                    break;

                case "up":
                    MoveUp();
                    break;

                case "move":
                    MoveStart();
                    break;
            }
        }

        /// <summary>
        /// Unassigns every record in three tables that uses the category. In Umsätze an income row
        /// (Einnahme 1) gets 0 and any other row gets -1. UmsZusatz and Bestand rows get 0.
        /// </summary>
        private void ResetKatUms(KategorieDaten kat)
        {
            long KatID = (long)kat.ID;

            ShowProgress("Zuordnungen für Kategorie löschen " + kat.Name);

            // Umsätze auf keine Kategorie setzen
            RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE Kategorie = "+KatID, User.Db);
            // EOF and BOF are both true only for an empty result, so the loop and Update are
            // skipped when nothing refers to the category.
            if (!(rs.EOF & rs.BOF))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    if (rs.GetLong("Einnahme") == 1)
                        rs.SetLong("Kategorie", 0);
                    else
                        rs.SetLong("Kategorie", -1);
                    rs.MoveNext();
                }
                // Update is called once, after all rows of the set have been changed.
                rs.Update();
            }
            rs.Close();

            // Bei Umsatz-Zusatzinfos auf keine Kategorie setzen
            rs = new RecordSet("SELECT * FROM UmsZusatz WHERE Kategorie = " + KatID, User.Db);
            if (!(rs.EOF & rs.BOF))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    rs.SetLong("Kategorie", 0);
                    rs.MoveNext();
                }
                rs.Update();
            }
            rs.Close();
            // Terminaufträge auf keine Kategorie setzen
            rs = new RecordSet("SELECT * FROM Bestand WHERE Kategorie = "+KatID, User.Db);
            if (!(rs.EOF & rs.BOF))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    rs.SetLong("Kategorie", 0);
                    rs.MoveNext();
                }
                rs.Update();
            }
            rs.Close();
        }

        /// <summary>
        /// Returns false only when no category is selected. Otherwise it returns true whatever the
        /// dialog did, so callers always rebuild the rules list afterwards.
        /// </summary>
        private bool RegelAssistent(bool NeueRegel, RecordSet? rs)
        {
            if (mSelKat == null)
            {
                MessageBox.Show("Bitte wählen Sie eine Kategorie für die Sie eine Regel anlegen oder bearbeiten möchten.", "Regel");
                 return false;
            }
            else
            {
                int ID = 0;

                // The edit flag is the negation of NeueRegel, and the rule is bound to the
                // selected category's ID.
                frmRegelEdit frm = new frmRegelEdit(ID, rs, !NeueRegel, mSelKat.ID);
                frm.ShowDialog();

                return true;
            }

        }

        /// <summary>
        /// bMehr is true for the toolbar's "Mehr" button. That button leaves out the create, edit
        /// and delete entries, which the toolbar already offers. The grid context menu passes false
        /// and gets them. Moving is offered only with a selection, and the two level changes only
        /// for a subcategory (ParentID not 0).
        /// </summary>
        private void zeigePopup(bool bMehr, MibelixContextMenu menu)
        {
            //Popup-Menu aufbauen
            if (!bMehr)
            {
                menu.AddMenu("Neue Hauptkategorie", "neu_kat");
                menu.AddMenu("Neue Unterkategorie", "neu_sub");
                menu.AddSeparator();
                menu.AddMenu("Kategorie ändern", "edit");
                menu.AddSeparator();

                menu.AddMenu("Kategorie löschen", "delete");
            }

            menu.AddMenu("Alle Kategorien löschen", "delAll");

            if (mSelKat != null)
            {
                if (mSelKat.ParentID != 0)
                {
                    menu.AddSeparator();
                    menu.AddMenu("In Hauptkategorie umwandeln", "ToMain");
                    menu.AddMenu("Eine Ebene höher verschieben", "up");
                }
                menu.AddSeparator();
                menu.AddMenu("Kategorie verschieben", "move");
            }

            menu.AddSeparator();
            menu.AddMenu("Regeln und Kategorien exportieren", "export");
            menu.AddSeparator();
            menu.AddMenu("Regeln verwalten", "regeln");
        }

        /// <summary>
        /// Delete all cat and ALL rules
        /// </summary>
        private void DeleteAll()
        {
            if (MibelixOption.MsgBox("Möchten Sie alle Kategorien und alle zugehörigen Regeln löschen?","Alles löschen",System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes)
            {
                if (MibelixOption.MsgBox("ACHTUNG: Das Löschen von allen Kategorien kann nicht rückgängig gemacht werden! Möchten Sie wirklich alle Kategorien und Kategorie-Regeln löschen?","Alles lösche",MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    RecordSet rs;
                    int i = 0;

                    StartProgress();

                    ShowProgress("Lösche Kategorien");
                    User.Db.Execute("DELETE FROM Kategorien");
                    ShowProgress("Lösche Regeln");
                    // Rules of other types remain.
                    User.Db.Execute("DELETE FROM Regeln WHERE Typ = " + (int)clsRegeln.eRegelTyp.rtKategorie);


                    // Kategorien in Umsätze löschen
                    rs = new RecordSet("SELECT * FROM Umsätze", User.Db);
                    if (rs.State() == 1)
                    {
                        ShowProgress("Kategorien in allen Umsätzen löschen");
                        ShowProgress("Insgesamt " + rs.RecordCount + " Umsätze");

                        rs.MoveFirst();

                        while (!rs.EOF)
                        {
                            // The same income rule as in ResetKatUms: 0 for Einnahme 1, -1
                            // otherwise.
                            if (rs.GetLong("Einnahme") == 1)
                                rs.SetLong("Kategorie", 0);
                            else
                                rs.SetLong("Kategorie", -1);

                            // When EditStatus has the bit with value 2 set, the UmsZusatz rows
                            // with the same BuchungsID receive the value just written to this
                            // transaction.
                            if ((rs.GetLong("EditStatus") & 2) == 2)
                            {
                                // Adding "" turns a null value into an empty string, and doubling
                                // single quotes keeps the ID inside the SQL string literal.
                                RecordSet rs2 = new RecordSet("SELECT * FROM UmsZusatz WHERE BuchungsID = '" + (rs.GetValue("BuchungsID") + "").Replace("'", "''") + "'",User.Db);

                                // Unlike the outer set, this one is updated after each row.
                                rs2.MoveFirst();
                                while (!rs2.EOF)
                                {
                                    rs2.SetLong("Kategorie", rs.GetLong("Kategorie"));
                                    rs2.Update();
                                    rs2.MoveNext();
                                }
                                rs2.Close();
                            }

                            rs.MoveNext();

                            // Progress is reported every 100 rows, so i = 100 shows "100 von N
                            // Umsätzen".
                            i++;
                            if ((i % 100) == 0)
                            {
                                ShowProgress(i.ToString() + " von " + rs.RecordCount.ToString() + " Umsätzen");
                            }
                        }
                        ShowProgress("Änderungen in Datenbank übernehmen - bitte warten...");
                        // The transaction set is written once, after the whole loop.
                        rs.Update();
                        rs.Close();
                    }

                    // Kategorien in Terminaufträge löschen
                    ShowProgress("Kategorien bei Umsatzvorschau und Terminaufträgen entfernen");
                    rs = new RecordSet("SELECT * FROM Bestand", User.Db);
                    if (!(rs.EOF & rs.BOF))
                    {
                        rs.MoveFirst();
                        while (!rs.EOF)
                        {
                            rs.SetLong("Kategorie", 0);
                            rs.MoveNext();
                        }
                        rs.Update();
                    }
                    rs.Close();


                    // Kategorie in Aufträge löschen
                    ShowProgress("Kategorien bei offenen und gesendeten Aufträgen entfernen");
                    // The Aufträge table uses the column name KategorieID rather than Kategorie.
                    rs = new RecordSet("SELECT * FROM Aufträge", User.Db);
                    if (!(rs.EOF & rs.BOF))
                    {
                        rs.MoveFirst();
                        while (!rs.EOF)
                        {
                            rs.SetLong("KategorieID", 0);
                            rs.MoveNext();
                        }
                        rs.Update();
                    }
                    rs.Close();

                    EndProgress();

                    // mSelKat is cleared before RefreshKats(0), which finds no category.
                    // zeigeRegeln therefore sees null and only disables the rule buttons, and the
                    // rules grid stays hidden.
                    mSelKat = null;
                    grdRegeln.Clear();
                    grdRegeln.Visibility = Visibility.Hidden;
                    RefreshKats(0);
                    zeigeRegeln();
                }
            }
        }


        /// <summary>
        /// Regeln editieren
        /// </summary>
        private void EditRegel(int RegelID)
        {
            // IDs of 0 or below are ignored. The rule row is loaded and passed to the assistant in
            // edit mode only if it exists.
            if (RegelID > 0)
            {
                RecordSet rsRegel = new RecordSet("SELECT * FROM Regeln WHERE ID = " + RegelID, User.Db);
                rsRegel.MoveFirst();

                if (!rsRegel.EOF)
                {
                    if (RegelAssistent(false, rsRegel))
                        zeigeRegeln();
                }
            }
        }
        #endregion

        /// <summary>
        /// "kat_neu" gets just the two create entries, and any other popup key gets the reduced
        /// "Mehr" menu. The finished menu is handed back to the toolbar.
        /// </summary>
        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            if (key == "kat_neu")
            {
                //Neue Kategorie Über/Oberkategorie/Hauptkategorie
                menu.AddMenu("Neue Hauptkategorie", "neu_kat");
                menu.AddMenu("Neue Unterkategorie", "neu_sub");

            }
            else
            {
                zeigePopup(true, menu);
            }
            tbUnten.SetContextMenu(menu.GetContextMenu);

        }

        private void tbUnten_PopupClick(string key)
        {
            PopupClick(key);
        }

        /// <summary>
        /// Sets Parent to 0, which makes the category top-level. The row is written only when the
        /// stored Parent is not already 0.
        /// </summary>
        private void ToMain()
        {
            if (mSelKat != null)
            {
                RecordSet rs = OpenKatRs(mSelKat.ID);

                if (rs.GetLong("Parent") != 0)
                {

                    rs.SetLong("Parent", 0);
                    rs.Update();
                    rs.Close();
                    RefreshKats(mSelKat.ID);
                }
            }
        }

        /// <summary>
        /// The new parent is the grandparent. With A(1) &gt; B(2) &gt; C(3) and C selected,
        /// ParentID 2 leads to B, whose ParentID 1 makes C a child of A. If B is top-level, C
        /// becomes top-level.
        /// </summary>
        private void MoveUp()
        {
            if (mSelKat != null)
            {
                Int32 NewPrnID = mSelKat.ParentID;

                if (NewPrnID != 0)
                {
                    KategorieDaten? Prn = User.Kategorien.ItemById(NewPrnID);

                    if (Prn != null)
                    {
                        NewPrnID = Prn.ParentID;

                        RecordSet rs = OpenKatRs(mSelKat.ID);
                        rs.SetLong("Parent", NewPrnID);
                        rs.Update();
                        rs.Close();
                        RefreshKats(mSelKat.ID);
                    }
                }
            }
        }


        /// <summary>
        /// Only shows the instruction and switches on move mode; the move itself happens in MoveTo
        /// on the next category click.
        /// </summary>
        private void MoveStart()
        {
            if (mSelKat != null)
            {
                MessageBox.Show("Klicken Sie als nächstes die neue Über-Kagegorie für die Kategorie '" + mSelKat.Name + "' an." + Environment.NewLine + "Abbrechen mit ESC oder anklicken der gleichen Kategorie.", "Kategorie verschieben");
                MoveModus = true;
            }
        }

        /// <summary>
        /// Clicking the selected category again does nothing except end move mode. The
        /// branch-conflict return skips the reset at the end, so move mode stays on after that
        /// message.
        /// </summary>
        private void MoveTo(KategorieDaten? toKat)
        {
            if (toKat != null)
            {
                if (mSelKat != null)
                {
                    Int32 ID = mSelKat.ID;
                    Int32 ParentID = toKat.ID;

                    if (ID != ParentID)
                    {
                        // Both directions are rejected. Moving A onto its descendant C is refused,
                        // and so is moving C onto its ancestor A.
                        if (IsInPath(ID, toKat.ID))
                        {
                            MessageBox.Show("Sie können die Kategorie nicht innerhalb des gleichen Kategorie-Zweigs verschieben.", "Verschieben");
                            return;
                        }

                        if (MessageBox.Show("Möchsten Sie die markierte Kategorie in die Kategorie '" + toKat.Name + "' verschieben?", "Verschieben", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                        {
                            RecordSet rs = OpenKatRs(ID);
                            rs.SetLong("Parent", ParentID);
                            rs.Update();
                            rs.Close();
                            RefreshKats(ID);
                        }
                    }
                }
            }

            MoveModus = false;
        }

        /// <summary>
        /// prüft ob ID2 im Pfad von ID1 ist oder umgekehrt
        /// </summary>
        private Boolean IsInPath(Int32 ID1, Int32 ID2)
        {
            KategorieDaten? Kat = User.Kategorien.ItemById(ID2);

            if (IsIDInKatPath(ID1, Kat))
                return true;

            Kat = User.Kategorien.ItemById(ID1);

            return IsIDInKatPath(ID2, Kat);

        }

        /// <summary>
        /// Walks up through ParentID, starting with kat itself. With C(3) &gt; B(2) &gt; A(1,
        /// parent 0), looking for ID 1 from C matches on the third step. A null kat, a missing
        /// parent or reaching a ParentID of 0 returns false.
        /// </summary>
        private Boolean IsIDInKatPath(Int32 ID, KategorieDaten? kat)
        {
            while (kat != null)
            {
                if (ID == kat.ID)
                    return true;

                // alle Root-ID sind 0
                if (kat.ParentID == 0)
                    break;

                kat = User.Kategorien.ItemById(kat.ParentID);
            }
            return false;
        }

        /// <summary>
        /// Opens the single category row whose Parent column ToMain, MoveUp and MoveTo read or
        /// write.
        /// </summary>
        private RecordSet OpenKatRs(Int32 KatID)
        {
            return new RecordSet("SELECT * FROM Kategorien WHERE ID = " + KatID, User.Db);
        }


        private void btnRegelNeu_Click(object sender, RoutedEventArgs e)
        {
            if (RegelAssistent(true, null)) zeigeRegeln();
        }

        private void btnRegelEdit_Click(object sender, RoutedEventArgs e)
        {
            // Uses the rule ID stored as row data of the grid's current row.
            int RegelID = grdRegeln.GetRowData(grdRegeln.Row);
            if (RegelID > 0) EditRegel(RegelID);
        }

        /// <summary>
        /// The plural message is used when more than one row is selected. Each SelectedRows entry
        /// above 0 is used as the rule ID in the delete.
        /// </summary>
        private void btnRegelDel_Click(object sender, RoutedEventArgs e)
        {
            string msg = "Möchten Sie die markierte Regel löschen?";
            if(grdRegeln.SelectedRows.Count > 1)
            {
                msg = "Möchten Sie die markierten " + grdRegeln.SelectedRows.Count.ToString() + " Regeln löschen?";
            }

            if (MibelixOption.MsgBox(msg, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
            {
                for(int i = 0; i < grdRegeln.SelectedRows.Count; i++)
                {
                    int RegelID = grdRegeln.SelectedRows[i];
                    if (RegelID > 0)
                    {
                        User.Db.Execute("DELETE FROM Regeln WHERE ID = " + RegelID);
                    }

                }
                zeigeRegeln();
            }
        }

        private void btnRegelAnw_Click(object sender, RoutedEventArgs e)
        {
            if (MibelixOption.MsgBox("Möchten Sie alle Regeln dieser Kategorie auf alle Umsätze ohne Kategorie anwenden?", System.Windows.MessageBoxButton.YesNo,System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
            {
                // Gathers the row data of every row, which is every rule ID listed for the
                // category, and reports how many transactions RegelnAnwenden returned.
                int[] RegelIDs = new int[grdRegeln.Rows];

                for(int i=0; i<grdRegeln.Rows; i++)
                {
                    RegelIDs[i] = grdRegeln.GetRowData(i);
                }

                int count = frmRegeln.RegelnAnwenden(RegelIDs);
                if (count > 0) MibelixOption.MsgBox("Die Kategorie wurde " + count + " Umsätzen zugewiesen");
                else MibelixOption.MsgBox("Die Kategorie wurde keinen Umsätzen zugewiesen");
            }
        }

        /// <summary>
        /// The equality test matches Ctrl alone, so Ctrl+Shift combinations do nothing. Escape
        /// first cancels move mode and closes the window only when no move is pending. Delete goes
        /// through the same confirmation as the toolbar.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case (Key.A):
                        DoEdit();
                        break;

                    case (Key.L):
                        Loeschen();
                        break;

                    case (Key.N):
                        NeueKat();
                        break;

                    case (Key.S):
                        this.Close();
                        break;

                    case (Key.U):
                        NeueSubKat();
                        break;
                }
            }
            else
            if (e.Key == Key.Escape)
            {
                if (MoveModus)
                {
                    MoveModus = false;
                    // Marking the key as handled stops this Escape from going any further once it
                    // has cancelled a move.
                    e.Handled = true;
                }
                else
                {
                    this.Close();
                }
            }
            else
            if (e.Key == Key.Delete)
            {
                Loeschen();
            }
        }

        /// <summary>
        /// The rule to edit comes from the row data of the clicked row.
        /// </summary>
        private void grdRegeln_GridDblClicked(int Row, int ID)
        {
            int RegelID = grdRegeln.GetRowData(Row);
            if (RegelID > 0) EditRegel(RegelID);
        }

        /// <summary>
        /// ID is looked up as a category ID. In move mode the click chooses the move target;
        /// otherwise it becomes the selection and its rules are listed.
        /// </summary>
        private void grdKat_GridClicked(int Row, int ID)
        {
            KategorieDaten? Kat = User.Kategorien.ItemById(ID);
            if (Kat != null)
            {
                if (MoveModus)
                {
                    MoveTo(Kat);
                }
                else
                {
                    mSelKat = Kat;
                    zeigeRegeln();
                }
            }
        }

        /// <summary>
        /// One selected rule enables edit and delete, several enable delete only, and none disables
        /// both.
        /// </summary>
        private void grdRegeln_GridClicked(int Row, int ID)
        {
            if(grdRegeln.SelectedRows.Count == 1)
            {
                btnRegelEdit.IsEnabled = true;
                btnRegelDel.IsEnabled = true;
            }
            else if (grdRegeln.SelectedRows.Count > 1)
            {
                btnRegelEdit.IsEnabled = false;
                btnRegelDel.IsEnabled = true;
            }
            else
            {
                btnRegelEdit.IsEnabled = false;
                btnRegelDel.IsEnabled = false;
            }
        }

        /// <summary>
        /// The grid's context menu is the full version, with the create, edit and delete entries.
        /// </summary>
        private void GrdKat_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            zeigePopup(false, menu);
            grdKat.CtxMenu = menu.GetContextMenu;
        }

        private void GrdKat_PopupClick(string key)
        {
            PopupClick(key);
        }

        #region Progress

        /// <summary>
        /// Hides the category grid and shows an emptied progress text box until EndProgress swaps
        /// them back.
        /// </summary>
        private void StartProgress()
        {
            txtProgress.Text = "";
            grdKat.Visibility = Visibility.Hidden;
            txtProgress.Visibility = Visibility.Visible;

        }

        private void EndProgress()
        {
            grdKat.Visibility = Visibility.Visible;
            txtProgress.Visibility = Visibility.Hidden;
        }

        private void ShowProgress(string text)
        {
            txtProgress.AppendText(text + Environment.NewLine);
            txtProgress.ScrollToEnd();
            // Invoking an empty delegate synchronously at Render priority lets the dispatcher
            // process pending work down to rendering. The new line is therefore painted even
            // though the long operation keeps the UI thread busy.
            txtProgress.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }

        /// <summary>
        /// A shared no-op used only as the target of the Render-priority Invoke.
        /// </summary>
        private static Action EmptyDelegate = delegate () { };


        #endregion
    }
}
