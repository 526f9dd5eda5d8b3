/*
 * Shows the accounts newly found for a bank login so the user can name them, and records whether
 * the user wants such account checks. The constructor fills the title and grid from the Konto
 * entries with a non-zero KontoID, and OK writes typed names back by the KontoID kept per row. On
 * closing, the bank record's NoKontoUpdate flag changes only when the checkbox differs from its
 * starting state.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mibelix.Banco.Send
{
	using Db;
	using RenneDor;
	using Option;
	using Procs;
	using Grids;
	
	public partial class frmKontoNeu : Window
	{
		private int mAnz = 0;
		/// <summary>
		/// Starting state of chkUpdCheck: true when the NoKontoUpdate bit is clear.
		/// </summary>
		private bool mUpdCheck = false;
		
		private const int K_NAM = 0;
		private const int K_KTO = 1;
		private const int K_WHR = 2;
		private const int K_BLZ = 3;
		private const int K_INH = 4;
		
		public frmKontoNeu(int bankFlags)
		{
            this.InitializeComponent();	// Fenster initialisieren

			// Hintergrund-Bild
			var OK = new BitmapImage();
			OK.BeginInit();
			OK.UriSource = new Uri(MibelixOption.GetSetting(MibelixOption.mibelixSettings.SndBackImage));
			OK.EndInit();
			imgBack.Source = OK;
			imgBack.Stretch = Stretch.Fill;
			
			zeigeTitel();
			zeigeKonten();
			
			// Example: if bankFlags has the NoKontoUpdate bit set, the AND is non-zero, so
			// mUpdCheck stays false and the box starts unchecked.
			if ((bankFlags & (long) eBankflags.NoKontoUpdate) == 0)
			{
				mUpdCheck = true;
			}
			// This runs after zeigeTitel, so this value replaces the one zeigeTitel set from
			// Global.BankFlags.
			chkUpdCheck.IsChecked = mUpdCheck;
		} //frmKontoNeu

        #region "Fensterereignisse"

        /// <summary>
        /// Runs on every close, including after OK. Unticking the box sets the bit, ticking it
        /// clears the bit, and leaving it unchanged writes nothing.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
		{
			RecordSet rs = new RecordSet();
			if (mUpdCheck)
			{
				if (! (bool) chkUpdCheck.IsChecked)
				{
					if (clsDb.SucheBankByID(Global.BankId, rs)) 
					{
						rs.SetLong("Flags", rs.GetLong("Flags") | (long) eBankflags.NoKontoUpdate);
						rs.Update();
						rs.Close();
					} //if
				} //if
			}
			else 
			{
				if ((bool) chkUpdCheck.IsChecked) 
				{
					if (clsDb.SucheBankByID(Global.BankId, rs))
					{
						// The mask clears only the NoKontoUpdate bit and keeps every other bit of
						// Flags.
						rs.SetLong("Flags", rs.GetLong("Flags") & ~ (long) eBankflags.NoKontoUpdate);
						rs.Update();
						rs.Close();
					} //if
				} //if
			} //if
		} //Window_Closing
		
		private void cmdOk_Click(object sender, RoutedEventArgs e)
		{
			OK();
			Close();
		} //cmdOk_Click

        #endregion

        /// <summary>
        /// Rows with an empty name are skipped, so their stored KontoName stays unchanged.
        /// </summary>
        private void OK()
		{
			for (int r = 0; r < grdKonten.Rows; r++)
			{
				if (!string.IsNullOrEmpty(grdKonten.GetText(r, K_NAM)))
				{
					RecordSet rs = new RecordSet();
					if (clsDb.SucheKontoByID(grdKonten.GetRowData(r), rs))
					{
						rs.SetValue("KontoName", grdKonten.GetText(r, K_NAM));
						rs.Update();
						rs.Close();
					} //if
				} //if
			} //for
		} //OK
		
		private void zeigeTitel()
		{
			string strText;
		
			// neue Konten ermitteln
			mAnz = 0;
			// Konto is indexed from 1. The non-zero KontoID filter matches zeigeKonten, so mAnz
			// equals the number of grid rows.
			for (int i = 1; i <= Global.Hb.Parameter.Konto.Count; i++) 
			{
				if (Global.Hb.Parameter.Konto[i].KontoID != 0) mAnz++;
			}
			
			// Example: mAnz = 3 gives 'Es wurden 3 neue Konten'.
			if (mAnz == 1) strText = "Es wurde ein neues Konto";
			else strText = "Es wurden " + Convert.ToString(mAnz) + " neue Konten";
			
			tbTitel.Text = strText + " für Zugang " + Global.Hb.User.BankName + 
				" gefunden." + Environment.NewLine + Environment.NewLine +
				"Sie können hier den neuen Konten gleich einen Namen geben indem Sie in die Spalte " +
				"'Konto-Name' klicken oder später über die Kontenverwaltung.";
				
			if ((Global.BankFlags & (long) eBankflags.NoKontoUpdate) == 0) chkUpdCheck.IsChecked = true;
		} //zeigeTitel
		
		private void zeigeKonten()
		{
			try
			{
				int n = 0;
				grdKonten.Init(Mibelix.Banco.Grids.MibelixGridBase.eModus.SendKontoNeu); // Grid initialisieren
			
				for (int i = 1; i <= Global.Hb.Parameter.Konto.Count; i++) 
				{
					if (Global.Hb.Parameter.Konto[i].KontoID != 0)
					{
						// n counts only the rows shown, so skipped entries leave no gaps: KontoIDs
						// 0, 5 and 7 fill rows 0 and 1.
						grdKonten.Rows = n + 1;

                        grdKonten.SetText(n, K_NAM, "");
                        grdKonten.SetText(n, K_KTO, Global.Hb.Parameter.Konto[i].Nummer);
                        grdKonten.SetText(n, K_WHR, Global.Hb.Parameter.Konto[i].Währung);
                        grdKonten.SetText(n, K_BLZ, Global.Hb.Parameter.Konto[i].BLZ);
                        grdKonten.SetText(n, K_INH, Global.Hb.Parameter.Konto[i].Name1);
						grdKonten.SetRowData(n, Global.Hb.Parameter.Konto[i].KontoID);
						n++;
					} //if
				} //for
				
				grdKonten.SetItemSource(false); // im Grid selektierbar machen
			}
			catch (Exception excl)
			{
				MessageBox.Show(excl.Message, "Send_frmKontoNeu_zeigeKonten");
			} //try
		} //zeigeKonten
	}
}
