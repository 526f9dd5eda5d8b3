/*
 * Lists the colors of type 1 from the shared color options, lets the user add a new color through
 * a dialog, and deletes the selected colors from the Farben table. Edits to name or color in the
 * list are written back by SaveFarben. SaveFarben runs before the table is changed, on Neu and
 * Loesche, and again when the form unloads. After each change the form calls LeseFarben to reload
 * the shared cache and then zeigeFarben to rebuild the list from it, in that order. zeigeFarben
 * also computes NextNr, the Ref that Neu gives the next new color.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Exe.Forms
{
	/// <summary>
	/// Interaction logic for frmFarben.xaml
	/// </summary>
	public partial class frmFarben : MibelixFormBase
	{
		/// <summary>
		/// Next free Ref for a new color. zeigeFarben sets it to one past the highest Ref listed,
		/// but never below 4. For example, Refs 1, 2 and 5 give 6, while Refs 1 and 2 leave it at
		/// 4.
		/// </summary>
		private int NextNr;
		
        public frmFarben()
        {
			this.InitializeComponent();
			tbUnten.Add("_Neue Farbe", "neu", "add", "Neue Farbe anlegen");
			tbUnten.Add("Farbe _löschen", "delete", "delete", "Markierte Farbe löschen");
			tbUnten.Add("_Schließen", "cancel");
			// Builds the list at once, so NextNr is set before the user can click Neu.
			zeigeFarben();
        }

		private void tbUnten_Click(string key)
		{
			switch (key)
			{
                case "neu":
                    Neu();
                    break;
				case "delete":
					Loesche();
					break;
				case "cancel":
					Close();
					break;
			}
		}
        
        /// <summary>
        /// Reloads the shared color options from User.Db. zeigeFarben reads from that cache, so the
        /// cache must be reloaded before the list is rebuilt.
        /// </summary>
        public static void LeseFarben()
        {
			MibelixOption.Farben.LeseFarben(User.Db);
        }

		private void Loesche()
		{
			int i, m;
			MessageBoxResult s;
			MibelixFarbe f = null;

			m = lstFarben.SelectedItems.Count;
			if (m > 0)
			{
				s = MibelixOption.MsgBox("Möchten Sie die markierten Farben löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
				if (s == MessageBoxResult.Yes)
				{
					// Pending edits are saved first because the list is rebuilt below, and any
					// unsaved Changed entries would be discarded.
					SaveFarben();
					for (i = 0; i < m; i++)
					{
						// The as-cast skips the placeholder string that zeigeFarben adds when no
						// colors exist.
						f = lstFarben.SelectedItems[i] as MibelixFarbe;
						if (f != null)
						{
							// After this message the loop goes on with the remaining selected
							// entries.
							if (f.Ref == 1)
							{
								// Sonderbehandlung Lastschrift-Farbe
								MibelixOption.MsgBox("Die Farbe für Lastschrift-Markierung kann nicht gelöscht werden.");
							}
							else
							{
								LoescheFarbe(f.ID);
							}
						}
					}
					// The cache is reloaded before the list is redrawn, because zeigeFarben reads
					// the cache and not the table.
					LeseFarben();
					zeigeFarben();
				}
			}
			else
			{
				MibelixOption.MsgBox("Bitte markieren Sie eine oder mehrere Farben, um diese zu löschen");
			}
		}

		private void LoescheFarbe(int ID)
		{
			string s;

			s = "DELETE FROM Farben WHERE ID = " + ID;
			User.Db.Execute(s);
		}

		private void Neu()
		{
			frmFarbenNeu f;

			f = new frmFarbenNeu();
			f.ShowDialog();
			if (f.Result)
			{
				// The row gets ID one more than clsDb.FindLastID("Farben"), Ref from NextNr, and
				// type 1, so it shows up in the next zeigeFarben.
				RecordSet r = new RecordSet("SELECT * FROM Farben WHERE Typ = " + 1 + " ORDER BY Ref", User.Db);
				r.AddNew();
				r.SetLong("ID", clsDb.FindLastID("Farben") + 1);
				r.SetLong("Ref", NextNr);
				r.SetLong("Typ", 1);
				r.SetLong("Farbe", f.Farbe);
				r.SetValue("Name", f.FarbName);
				r.Update();
				r.Close();
				// Writes list edits made before the dialog opened, ahead of the rebuild below.
				SaveFarben();
				
				LeseFarben();
				zeigeFarben();
			}
		}

		private void zeigeFarben()
		{
			int i, n;
			MibelixFarbe f;

			// Starting at 4 means Neu never hands out a Ref below 4.
			NextNr = 4;
            lstFarben.Items.Clear();
			Mibelix.Banco.Option.clsFarbTyp t = MibelixOption.Farben.Typ(1);
            // With no colors, only a placeholder string is listed. SaveFarben and Loesche skip it
            // through their as-casts.
            if (t.Count == 0)
                lstFarben.Items.Add("Es sind keine Umsatz-Farben definiert.");
            else
                for (i = 0; i < t.Count; i++)
                {
                    Mibelix.Banco.Option.clsFarbe ff = t.Farbe(i);
                    f = new MibelixFarbe();

                    n = ff.ID;
                    // An ID of 0 means the entry has no row ID. The negated Ref stands in for it
                    // so SucheFarbe can find the row by Typ and Ref. For example, ID 0 with Ref 2
                    // becomes -2.
                    if (n == 0)
                        n = -ff.Ref;

                    f.ID = n;
                    if (NextNr <= ff.Ref)
                    {
                        NextNr = ff.Ref + 1;
                    }

                    f.Ref = ff.Ref;
                    f.Name = ff.Name;
                    f.Farbe  = ff.Color;

                    lstFarben.Items.Add(f);
                }
		}

		/// <summary>
		/// A positive ID looks up the row by ID, and a negative one by Typ 1 and Ref equal to its
		/// absolute value. An ID of 0 returns null, which SaveFarben skips.
		/// </summary>
		private RecordSet SucheFarbe(int ID)
		{
			RecordSet r = null;

			if (ID > 0)
			{
				r = new RecordSet("SELECT * FROM Farben WHERE ID = " + ID, User.Db);
			}
			else if (ID < 0)
			{
				ID = System.Math.Abs(ID);
				r = new RecordSet("SELECT * FROM Farben WHERE Typ = " + 1 + " AND Ref = " + ID, User.Db);
			}
			
			return r;
		}

		/// <summary>
		/// Saves list edits and refreshes the shared cache when the form closes.
		/// </summary>
		private void MibelixFormBase_Unloaded(object sender, RoutedEventArgs e)
		{
            SaveFarben();
			LeseFarben();
		}

		private void SaveFarben()
		{
            int i;
			RecordSet r;
			MibelixFarbe f;

			for (i = 0; i <lstFarben.Items.Count; i++)
			{
				f = lstFarben.Items[i] as MibelixFarbe;
				if (f != null)
				{
					// Only entries flagged Changed are written, and only their Farbe and Name
					// columns. Ref and Typ stay as they are.
					if (f.Changed)
					{
						r = SucheFarbe(f.ID);
						if (r != null)
						{
							r.SetLong("Farbe", f.Farbe);
							r.SetValue("Name", f.Name);
							r.Update();
						}
					}
				}
			}
		}
	}
}
