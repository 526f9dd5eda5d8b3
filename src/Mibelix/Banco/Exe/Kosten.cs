/*
 * Holds Kostenstellen rows as KostenDaten items (ID and name) in one static list that every
 * MibelixKostenstellen instance shares, so Load on any instance refills what all the others see.
 * Load clears the list and reads the table only when the Kostenstellen function is allowed.
 * ZeigeListBox and ZeigeCboBox then copy the list into WPF controls and add placeholder text when
 * it is empty.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe
{
    public class KostenDaten
    {
        public int ID;
        public string Name;

        /// <summary>
        /// Returns Name so that list and combo boxes, which receive the KostenDaten objects
        /// themselves, display the name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    internal class MibelixKostenstellen
    {
        /// <summary>
        /// Add is static and appends without checking for an existing ID, so duplicates are
        /// possible if rows repeat.
        /// </summary>
        private static List<KostenDaten> mKosten = new List<KostenDaten>();

        public static void Add(int ID, string Name)
        {
            KostenDaten k = new KostenDaten();
            k.ID = ID;
            k.Name = Name;
            mKosten.Add(k);
        }

        public void Clear()
        {
            mKosten.Clear();
        }

        public int Count()
        {
            return mKosten.Count;
        }

        public bool Exists(string name)
        {
            // Exact, case-sensitive comparison on Name; an empty list gives false.
            KostenDaten k = mKosten.Where(p => p.Name == name).FirstOrDefault();
            return k != null;
        }

        /// <summary>
        /// Linear scan that returns the name of the first entry with this ID, or an empty string
        /// when none matches.
        /// </summary>
        public string NameById(int ID)
        {
            for (int i = 0; i < mKosten.Count; i++)
            {
                if (mKosten[i].ID == ID)
                {
                    return mKosten[i].Name;
                }
            }
            return "";
        }

        public void Load()
        {
            // Clearing first means a disabled function or an unreadable table leaves the list
            // empty rather than stale.
            Clear();
            // Wir lassen die Kostenstellen weg wenn die Funktion nicht aktiv ist
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Kostenstellen, false))
            {
                RecordSet rs = new RecordSet("select * from Kostenstellen", User.Db);
                // Rows are read only when State() returns 1; otherwise the list stays empty and
                // the record set is not closed here.
                if (rs.State() == 1)
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        Add(rs.GetLong("ID"), rs.GetValue("Name"));
                        rs.MoveNext();
                    }
                    rs.Close();
                }
            }
        }



        public void ZeigeListBox(ListBox lstBox, bool showAdd)
        {
            lstBox.Items.Clear();
            foreach (KostenDaten k in mKosten)
            {
                lstBox.Items.Add(k);
            }

            // The placeholder is added as a plain string item, so code reading lstBox.Items may
            // find a string instead of KostenDaten.
            if (lstBox.Items.Count == 0)
            {
                lstBox.Items.Add("keine Kostenstellen vorhanden");
            }

            if (showAdd)
            {
                // Hyperlink zum neue Kosttenstellen hinzufügen 
                System.Windows.Documents.Hyperlink link = new System.Windows.Documents.Hyperlink();
                link.Inlines.Add("Kostenstelle hinzufügen");
                link.Click += new System.Windows.RoutedEventHandler(AddKostenstelle);

                System.Windows.Controls.TextBlock tb = new System.Windows.Controls.TextBlock();
                tb.Margin = new System.Windows.Thickness(0, 5, 0, 0);
                tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                tb.Inlines.Add(link);
                lstBox.Items.Add(tb);
            }
        }

        private void AddKostenstelle(object sender, System.Windows.RoutedEventArgs e)
        {
            clsForms.ShowKostenWindow();
        }

        /// <summary>
        /// Index 0 holds "(keine)", so entry i sits at index i + 1, and with duplicate IDs the last
        /// match wins. Example: IDs 4 and 7 with aktID 7 select index 2; aktID 9 matches nothing
        /// and falls back to index 0.
        /// </summary>
        public void ZeigeCboBox(ComboBox cbo, long aktID)
        {
            cbo.Items.Clear();

            // An empty list gets one disabled placeholder item and returns before "(keine)" is
            // added.
            if (mKosten.Count == 0)
            {
                cbo.Items.Add("(keine Kostenstellen vorhanden)");
                cbo.SelectedIndex = 0;
                cbo.IsEnabled = false;
                return;
            }
            cbo.Items.Add("(keine)");
            for (int i = 0; i < mKosten.Count; i++)
            {
                cbo.Items.Add(mKosten[i]);
                if (mKosten[i].ID == aktID)
                    cbo.SelectedIndex = cbo.Items.Count - 1;
            }
            if (cbo.SelectedIndex < 0)
                cbo.SelectedIndex = 0;
            cbo.IsEnabled = true;
        }
    }
}
