/*
 * Hosts a three-page wizard window (Start, Option, Vorschau) whose pages share state through
 * static fields on Global rather than through the window. The constructors copy the caller's
 * arguments into Global before Init runs. Init wires the wizard's close and finish events, styles
 * the preview grid, adds the pages and then fills them from the database, so Global.gDB has to be
 * set first. The public properties only read or write those Global fields, so the caller can read
 * the outcome after the window closes: Result is "OK" after Finish and empty after Close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Sammellauf
{
    public partial class frmSammellauf : System.Windows.Window
    {
        /// <summary>
        /// The pages are created together with the window so that Init and the Option page (through
        /// Global.gfrm) can reach them.
        /// </summary>
        public Start s = new Start();
        public Vorschau v = new Vorschau();
        public Option o = new Option();

        public frmSammellauf()
        {
            InitializeComponent();

            Init();
        }

        public frmSammellauf(Db.Connection db)
        {
            InitializeComponent();

            // Global.gDB must be set before Init, because Init loads the accounts and the pages
            // load their groups from it.
            Global.gDB = db;
            Init();

        }

        /// <summary>
        /// Modus is cast directly to Global.eModus, and ID, sName and KontoID default to 0 or
        /// empty. In modCheckStart the constructor evaluates CheckStart and closes the window, and
        /// the caller reads Result to learn whether a due payment was found.
        /// </summary>
        public frmSammellauf(Db.Connection db, int GutLas, int Modus, int ID = 0, string sName = "", int KontoID = 0)
        {
            InitializeComponent();

            Global.gDB = db;
            Global.gGutLas = GutLas;
            Global.gModus = (Global.eModus)Modus;
            Global.SammelID = ID;
            Global.KontoID = KontoID;
            Global.gSammelName = sName;
            if (Global.gModus == Global.eModus.modCheckStart)
            {
                CheckStart();
                this.Close();
            }
            Init();
        }

        /// <summary>
        /// Thin wrappers over Global that let the caller preset Mandat, SammelVerwaltung, SammelID
        /// and KontoID and read the wizard's choices once it has closed.
        /// </summary>
        public bool Mandat { get { return Global.bMandat; } set { Global.bMandat = value; } }
        public bool SaveXML { get { return Global.bSaveXML; } }
        public string XMLName { get { return Global.gXMLName; } }
        public bool ToAuftrag { get { return Global.bAuftragsliste; } }
        public bool SammelVerwaltung { get { return Global.bSammelVerwaltung; } set { Global.bSammelVerwaltung = value; } }
        public int SammelID { get { return Global.SammelID; } set { Global.SammelID = value; } }
        public int KontoID { get { return Global.KontoID; } set { Global.KontoID = value; } }
        public string Result { get { return Global.gResult; } }

        private void Init()
        {
            this.Owner = wiz.Owner;
            // Global.gfrm is set here so that Option.EnableFields can reach the preview page when
            // the online/export choice changes.
            Global.gfrm = this;

            wiz.BtnCloseClicked += new EventHandler(OnWizardCloseClick);
            wiz.BtnFinishClicked += new EventHandler(OnWizardFinishClick);

            // Replacing both system highlight brushes gives selected grid rows the wizard's
            // marked-row colour, even when the grid has lost focus.
            this.Resources[SystemColors.HighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            this.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = wiz.GridColors.ZeileMarkiert;

            v.grdSammel.DataContext = wiz.GridColors;
            wiz.SetGridColors(v.grdSammel);

            v.grdSammel.RowHeight = wiz.RowHeight();

            // Only the columns at index 1, 2 and 3 get right-aligned header text, and every other
            // column keeps its header style.
            for (int i = 0; i < v.grdSammel.Columns.Count; i++)
            {
                switch(i)
                {
                    case 1:
                    case 2:
                    case 3:
                        v.grdSammel.Columns[i].HeaderStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
                        break;
                    default:
                        break;
                }
            }
 
            // The pages are added in the order Start, Option, Vorschau. In modSammel the Option
            // page is left out, and Start.Plausi then starts the run itself.
            wiz.AddPage("Start", s, "");
            if (Global.gModus != Global.eModus.modSammel) wiz.AddPage("Option", o, "");
            wiz.AddPage("Vorschau", v, "");

            // The accounts are loaded before the pages are filled, because Option.FillKonten and
            // the preview's balance lookup both read Global.gKonten.
            Global.gKonten = new MibelixKonten();
            Global.gKonten.Fill(Global.gDB);

            s.FillGroups();
            s.SetDate();
            s.SetSammelName();

            o.FillKonten();
            o.FillTyp();
            o.SetFilename();

            // The preview's checkbox visibility is set to match the initial online/export choice,
            // and later changes come through Option.EnableFields.
            v.SetOptions(o.rbOnline.IsChecked.Value);

            // When gGutLas is 1, chkPre on the Start page and the sequence column in the preview
            // are hidden.
            if(Global.gGutLas == 1)
            {
                s.chkPre.Visibility = Visibility.Collapsed;
                v.ColSequenz.Visibility = Visibility.Collapsed;
            }    
        }

        private void OnWizardCloseClick(object sender, EventArgs e)
        {
            Global.gResult = "";
            this.Close();
        }

        /// <summary>
        /// For an XML export, the folder of the chosen file is stored as the XML path setting,
        /// which SetFilename reads on the next run. For example, C:\Export\Sammellauf.xml stores
        /// C:\Export.
        /// </summary>
        private void OnWizardFinishClick(object sender, EventArgs e)
        {
            Global.gResult = "OK";
            if (Global.bSaveXML)
            {
                string sFolder = System.IO.Path.GetDirectoryName(o.txtDatei.Text);
                MibelixOption.SetSetting(MibelixOption.mibelixSettings.sXMLPath, sFolder);
            }
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
           s.Close();
            o.Close();
            v.Close();
        }

        /// <summary>
        /// Scans the payments with Flags 0, first those of type 1 and then those of type 2, and
        /// sets Global.gResult to "OK" at the first one whose computed next date passes both date
        /// tests. If none qualifies, gResult keeps its earlier value. Any exception is shown in a
        /// message box and clears gResult.
        /// </summary>
        private void CheckStart()
        {
            try
            {
                DateTime dToday;
                DateTime dNext;
                // The reference date is the first of the current month at midnight. For example,
                // on 17 March it is 1 March, and only a computed date of 1 March is both in March
                // and on or before it.
                dToday = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

                string sql;
                sql = "SELECT * FROM Zahlungen Z INNER JOIN Empfänger E ON E.ID = Z.EmpfID and Z.Typ = 1 and Z.Flags = 0";

                RecordSet rs = new RecordSet(sql, Global.gDB);

                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // When Letztmals is blank, the end date passed on is 1 January 2099; otherwise
                    // the column value is converted with ConvHbci2Date.
                    DateTime dLast = new DateTime(2099, 1, 1);
                    if (!string.IsNullOrWhiteSpace(rs.GetValue("Letztmals")))
                    {
                        dLast = MibelixProcs.ConvHbci2Date(rs.GetValue("Letztmals"));
                    }

                    dNext = Berechnung.GetNextTermin(dToday, MibelixProcs.ConvHbci2Date(rs.GetValue("NextTermin")), dLast, rs.GetLong("Turnus"));
                    if ((dNext.Month == dToday.Month && dNext.Year == dToday.Year))
                    {
                        if(dNext <= dToday && dNext > DateTime.MinValue)
                        {
                            Global.gResult = "OK";

                            return;
                        }
                    }
                    rs.MoveNext();
                }
                rs.Close();

                // The same test runs for type 2 payments, and it is reached only when no type 1
                // payment qualified.
                sql = "SELECT * FROM Zahlungen Z INNER JOIN Empfänger E ON E.ID = Z.EmpfID and Z.Typ = 2 and Z.Flags = 0";

                rs = new RecordSet(sql, Global.gDB);

                rs.MoveFirst();
                while (!rs.EOF)
                {
                    DateTime dLast = new DateTime(2099, 1, 1);
                    if (!string.IsNullOrWhiteSpace(rs.GetValue("Letztmals")))
                    {
                        dLast = MibelixProcs.ConvHbci2Date(rs.GetValue("Letztmals"));
                    }

                    dNext = Berechnung.GetNextTermin(dToday, MibelixProcs.ConvHbci2Date(rs.GetValue("NextTermin")), dLast, rs.GetLong("Turnus"));
                    if ((dNext.Month == dToday.Month && dNext.Year == dToday.Year))
                    {
                        if (dNext <= dToday && dNext > DateTime.MinValue)
                        {
                            Global.gResult = "OK";

                            return;
                        }
                    }
                    rs.MoveNext();
                }
                rs.Close();
            }
            catch(Exception exp1)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + exp1.Message, "Sammelüberweisunglauf erstellen");
                Global.gResult = "";
            }
        }
    }
}
