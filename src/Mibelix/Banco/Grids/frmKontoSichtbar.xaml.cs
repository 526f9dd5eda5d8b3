/*
 * Dialog where the user ticks accounts in a grid and saves the result as bit 0x01 of each
 * account's flags. The constructor stores the caller's list and connection before Init styles the
 * grid and Fill builds one clsKto row per account. A row is ticked when the bit is clear. On OK,
 * every row whose tick disagrees with its bit updates the in-memory flags and writes them to the
 * Konten table. Cancel or an exception closes without DialogResult true.
 */
namespace Mibelix.Banco.Grids
{
   using Mibelix.Banco.Db;
   using Mibelix.Banco.Procs;
   using Mibelix.Banco.Option;
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Input;

   /// <summary>
   /// Interaction logic for frmKontoSichtbar.xaml
   /// </summary>
   public partial class frmKontoSichtbar : Window
   {
      /// <summary>
      /// Caller's list, changed in place by the OK handler, so the caller sees the new KontoFlags
      /// after the dialog closes.
      /// </summary>
      List<KontoDaten> mKontoliste;
      /// <summary>
      /// Used only by the OK handler to write changed flags back.
      /// </summary>
      Connection mDb = null;

      public frmKontoSichtbar(List<KontoDaten>Kontoliste, Connection Db)
      {
         InitializeComponent();
         mKontoliste = Kontoliste;
         mDb = Db;
         Init();
      }

      void Init()
      {
         Owner = Global.Owner;

         tbUnten.Add("OK", "ok");
         tbUnten.Add("Abbrechen", "cancel");

         // Minimum and actual height both come from SetRowHeight, so every row gets the same fixed
         // height.
         grdKonten.MinRowHeight = SetRowHeight();
         grdKonten.RowHeight = grdKonten.MinRowHeight;
         grdKonten.DataContext = Global.grdCustom;
         grdKonten.ColumnHeaderStyle = MibelixStyles.GridHeaderStyle(grdKonten);
         // Both the active and the inactive selection brushes are replaced, so a selected row
         // keeps the configured colour after the grid loses focus.
         Resources[SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
         Resources[SystemColors.InactiveSelectionHighlightBrushKey] = Global.grdCustom.ZeileMarkiert;

         Fill();
      }

      void Fill()
      {
         // Clearing first keeps rows from doubling if Fill runs again.
         grdKonten.Items.Clear();
         foreach (KontoDaten rDat in mKontoliste)
         {
            // Example: KontoFlags 5 (binary 101) has bit 0x01 set, so the box starts unticked; 4
            // gives a ticked box.
            clsKto KD = new clsKto()
            {
               isChecked = !((rDat.KontoFlags & 0x01) == 0x01),
               Kontonummer = rDat.KontoNummer,
               Kontoname = rDat.KontoName,
               KontoID = rDat.KontoID
            };
            grdKonten.Items.Add(KD);
         }
      }

      private void tbUnten_Click(string key)
      {
         switch (key)
         {
            case "ok":
               try
               {
                  // Each row is matched to its account by KontoID. An account with no matching row
                  // keeps its flags.
                  foreach (clsKto KD in grdKonten.Items)
                  {
                     foreach (KontoDaten dat in mKontoliste)
                     {
                        if (dat.KontoID == KD.KontoID)
                        {
                           // Ticked means the bit must be clear. Subtracting 1 clears it only
                           // because the check just before proves it is set, e.g. 5 becomes 4.
                           if (KD.isChecked)
                           {
                              // Bit already clear: nothing changed, so the inner loop ends without
                              // a database write.
                              if ((dat.KontoFlags & 0x01) == 0x00)
                                 break;
                              dat.KontoFlags -= 0x01;
                              // Writes the whole flags value, not just the bit, to the Konten row
                              // with this ID.
                              mDb.Execute("Update Konten set Flags = " + dat.KontoFlags.ToString() + " where ID = " + dat.KontoID.ToString());
                           }
                           else
                           {
                              // Unticked means the bit must be set. Adding 1 sets it only because
                              // it was just found clear, e.g. 4 becomes 5; if it is already set,
                              // nothing is written.
                              if ((dat.KontoFlags & 0x01) == 0x01)
                                 break;
                              dat.KontoFlags += 0x01;
                              mDb.Execute("Update Konten set Flags = " + dat.KontoFlags.ToString() + " where ID = " + dat.KontoID.ToString());
                           }
                           // Only the first account with this KontoID is handled.
                           break;
                        }
                     }
                  }
                  // Reached only when every write succeeded. Updates made before an exception are
                  // not undone here.
                  DialogResult = true;
               }
               catch (Exception e)
               {
                  MessageBox.Show( "Ein Fehler ist aufgetreten!\r" + e.Message, "Kontengruppe speichern");
               }
               break;
            case "cancel":
               break;
         }
         // Runs for every key, so the dialog closes after OK, Cancel or a failed save.
         Close();
      }

      /// <summary>
      /// Feste Zeilenhöhe setzen
      /// </summary>
      public double SetRowHeight()
      {
         // 25 is the fallback when no options exist, when both settings are 0, or when reading
         // them throws before f is set.
         double f = 25;
         try
         {
            var set = MibelixOption.Serializer;
            if (set == null)
               return f;
            // Preference order is RowMinHeight, then RowMinHeightAuto, then 25. For example, 0 and
            // 30 gives 30.
            f = set.CurUser.Option.Setting.RowMinHeight;
            if (f == 0)
               f = set.CurUser.Option.Setting.RowMinHeightAuto;
            if (f == 0)
               f = 25;
         }
         catch
         {

         }
         return f;
      }

      private void grdKonten_PreviewMouseUp(object sender, MouseButtonEventArgs e)
      {
         // A mouse-up on a grid row flips the selected row's box; SelectedIndex is -1 when no row
         // is selected.
         DependencyObject src = e.OriginalSource as DependencyObject;
         // Clicks on the header or on empty grid space find no containing row, so nothing flips.
         DataGridRow row = src == null ? null : ItemsControl.ContainerFromElement(this.grdKonten, src) as DataGridRow;
         if (row != null && this.grdKonten.SelectedIndex > -1)
         {
            clsKto KD = (clsKto)this.grdKonten.Items[this.grdKonten.SelectedIndex];
            KD.isChecked = !KD.isChecked;
         }
      }
   }
   #region MibelixKontenSichbar

   /// <summary>
   /// Klasse
   /// </summary>
   public class clsKto : INotifyPropertyChanged
   {
      /// <summary>
      /// CheckBox 
      /// </summary>
      bool _isChecked = false;
      /// <summary>
      /// Raises PropertyChanged on every set, even when the value does not change.
      /// </summary>
      public bool isChecked
      {
         get { return _isChecked; }
         set { _isChecked = value; OnChanged("isChecked"); }
      }
      /// <summary>
      /// Kontonummer
      /// </summary>
      public string Kontonummer { get; set; }
      /// <summary>
      /// Kontoname
      /// </summary>
      public string Kontoname { get; set; }
      /// <summary>
      /// KontoID
      /// </summary>
      public int KontoID { get; set; }
      /// <summary>
      /// Änderungslogging
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;
      private void OnChanged(string prop)
      {
         if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(prop));
      }
   }
   #endregion
      
}
