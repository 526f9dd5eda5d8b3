/*
 * A dialog built in code that shows a colour swatch and a name for each non-empty data row of the
 * evaluation table Global.gAusw.cData. For each row the constructor gets the brush from
 * clsAuswColor and takes the database key from its static mTyp and mID fields. A double click
 * opens a Windows Forms colour dialog and marks that entry as changed. OK saves only the changed
 * entries, updating or inserting them in Farben by Typ and Ref, and then closes the dialog with
 * DialogResult true.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Banco.Db;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Colours of the chart series of the current evaluation: one entry per data row, with the colour that
    /// clsAuswColor gives it. A double click picks a new colour, OK writes the changed ones to table Farben
    /// (Typ and Ref as clsAuswColor looks them up); the caller then reads the colours again.
    /// </summary>
    public class Farbe : Window
    {
        /// <summary>
        /// One row of the list. Typ and Ref form the key in Farben, and Neu marks a colour picked
        /// in this dialog.
        /// </summary>
        class Eintrag
        {
            public string Name { get; set; }
            public SolidColorBrush Brush { get; set; }
            public int Typ, Ref;
            public bool Neu;
        }

        readonly List<Eintrag> mListe = new List<Eintrag>();
        readonly ListBox lst = new ListBox();

        /// <summary>
        /// Write-only: takes the wizard's owner as this window's owner, so CenterOwner centres on
        /// it. A null value leaves Owner unset.
        /// </summary>
        public MibelixWizard SetWizard { set { if (value != null) Owner = value.Owner; } }

        public Farbe()
        {
            Title = "Farben der Auswertung";
            Width = 400; Height = 450;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Row 0 is the header, so data rows start at 1. With no evaluation the list stays
            // empty.
            if (Global.gAusw != null)
                for (int iRow = 1; iRow < Global.gAusw.cData.Count; iRow++)
                {
                    if (Global.gAusw.cData.Rows[iRow].RowKey == Global.ROWKEY_EMPTY) continue;
                    SolidColorBrush b = clsAuswColor.GetSeriaColorAsBrush(iRow, 0);
                    // mTyp and mID are read right after GetSeriaColorAsBrush for this row. Any
                    // other clsAuswColor call placed in between could change what these static
                    // fields hold.
                    mListe.Add(new Eintrag { Name = Global.gAusw.Data(iRow, 0).Trim(), Brush = b, Typ = clsAuswColor.mTyp, Ref = clsAuswColor.mID });
                }
            // The item template is a 30×14 rectangle whose fill is bound to Brush, followed by the
            // Name text.
            FrameworkElementFactory sp = new FrameworkElementFactory(typeof(StackPanel));
            sp.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            FrameworkElementFactory r = new FrameworkElementFactory(typeof(System.Windows.Shapes.Rectangle));
            r.SetValue(WidthProperty, 30.0); r.SetValue(HeightProperty, 14.0);
            r.SetBinding(System.Windows.Shapes.Shape.FillProperty, new System.Windows.Data.Binding("Brush"));
            FrameworkElementFactory t = new FrameworkElementFactory(typeof(TextBlock));
            t.SetValue(MarginProperty, new Thickness(8, 0, 0, 0));
            t.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Name"));
            sp.AppendChild(r); sp.AppendChild(t);
            lst.ItemTemplate = new DataTemplate { VisualTree = sp };
            lst.ItemsSource = mListe;
            lst.MouseDoubleClick += (s, e) => Waehlen();
            Button ok = new Button { Content = "OK", Width = 80, Margin = new Thickness(5), IsDefault = true };
            // Speichern runs before DialogResult is set, because setting DialogResult closes the
            // window.
            ok.Click += (s, e) => { Speichern(); DialogResult = true; };
            Button ab = new Button { Content = "Abbrechen", Width = 80, Margin = new Thickness(5), IsCancel = true };
            StackPanel btn = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            btn.Children.Add(ok); btn.Children.Add(ab);
            DockPanel dp = new DockPanel();
            DockPanel.SetDock(btn, Dock.Bottom);
            dp.Children.Add(btn); dp.Children.Add(lst);
            Content = dp;
        }

        void Waehlen()
        {
            Eintrag e = lst.SelectedItem as Eintrag;
            if (e == null) return;
            using (System.Windows.Forms.ColorDialog dlg = new System.Windows.Forms.ColorDialog())
            {
                // The WPF colour is copied channel by channel into the System.Drawing colour the
                // dialog uses, and copied back after OK.
                dlg.Color = System.Drawing.Color.FromArgb(e.Brush.Color.A, e.Brush.Color.R, e.Brush.Color.G, e.Brush.Color.B);
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                e.Brush = new SolidColorBrush(Color.FromArgb(dlg.Color.A, dlg.Color.R, dlg.Color.G, dlg.Color.B));
                e.Neu = true;
                // Refresh is needed because Eintrag raises no change notification when Brush is
                // replaced.
                lst.Items.Refresh();
            }
        }

        void Speichern()
        {
            RecordSet rs = new RecordSet("SELECT * FROM Farben", Global.gDB);
            foreach (Eintrag e in mListe)
            {
                if (!e.Neu) continue;
                // The filter narrows the record set to this Typ and Ref. If no row matches, the
                // filter is cleared and a new record is added with the highest ID plus one.
                rs.Filter("Typ = " + e.Typ + " AND Ref = " + e.Ref);
                if (rs.EOF)
                {
                    rs.Filter("");
                    rs.AddNew();
                    rs.SetLong("ID", rs.GetMax("ID", "Farben", Global.gDB) + 1);
                }
                rs.SetLong("Typ", e.Typ);
                rs.SetLong("Ref", e.Ref);
                rs.SetValue("Name", e.Name);
                // The colour is stored as one 32-bit ARGB integer, with alpha in the top byte.
                rs.SetLong("Farbe", System.Drawing.Color.FromArgb(e.Brush.Color.A, e.Brush.Color.R, e.Brush.Color.G, e.Brush.Color.B).ToArgb());
                rs.Update();
            }
            rs.Close();
        }
    }
}
