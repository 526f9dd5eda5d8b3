/*
 * Lets the user pick a TAN method from the numbers in Global.Hb.User.TANVerfErlaubt and, where the
 * method needs one, a medium name. Loading builds one radio button per listed number. Clicking a
 * button records the choice and decides whether the name panel and the fetch button appear. OK
 * checks these inputs, copies them into Global.Hb.User for numbers 900 to 999, and sets Result.
 * The fetch button runs an HKTAB order through clsHbciAdmin.DoHKTAB and copies
 * clsHbciAdmin.sTABName into the text box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace Mibelix.Banco.Send
{
    using RenneDor;
	using DrateNia;
    using MessageBox = System.Windows.MessageBox;

	public partial class frmTANVerf : Window
	{
		
		public bool Result = false;
		private string mBez = "";
		/// <summary>
		/// Stays empty until a button numbered 900 or higher is clicked, and OK refuses to close
		/// while it is empty.
		/// </summary>
		private string mSelectedVerfahren = "";
		
		public frmTANVerf()
		{
			InitializeComponent();
		} //frmTANVerf
		
        #region "Fensterereignisse"
		private void cmdOk_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (string.IsNullOrEmpty(mSelectedVerfahren))
				{
					MessageBox.Show("Bitte wählen Sie ein TAN-Verfahren.", "TAN-Verfahren", MessageBoxButton.OK);
					return;
				}
				
				// A name is required only while the panel is shown. The trimmed text is written
				// back, so a name of spaces alone counts as empty.
				if (spBez.Visibility == Visibility.Visible)
				{
					txtBez.Text = txtBez.Text.Trim();
					if (txtBez.Text == "")
					{
						MessageBox.Show("Bitte geben Sie eine gültige " + mBez + " ein.", "TAN-Verfahren", MessageBoxButton.OK);
						return;
					}
				}

				// wurde TAN-Verf gewählt?
				int rbNr = Mibelix.Banco.Procs.MibelixProcs.StringToInt(mSelectedVerfahren);
				// Only numbers 900 to 999 are copied to the user together with the name text, but
				// Result is set to true either way.
				if (rbNr >= 900 && rbNr <= 999)
				{
					Global.Hb.User.TANVerfahren = mSelectedVerfahren;
					Global.Hb.User.TANMediumBez = txtBez.Text;
				} //if

				Result = true;
				Close();
			}
			catch (Exception excl)
			{
				Log.Add("frmTANVerf_cmdOK: " + excl.ToString());
				MessageBox.Show(excl.Message, "TAN-Verfahren wählen - OK");
			}
		} //cmdOk_Click
		
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				if (Global.Hb == null || Global.Hb.User == null || Global.Hb.User.BankName == null)
				{
					tbTitel.Text = "Bitte wählen Sie das TAN-Verfahren";
				}
				else
				{
					tbTitel.Text = "Bitte wählen Sie das TAN-Verfahren für" + Environment.NewLine + Global.Hb.User.BankName;
				} //if

				// gesperrte Verfahren aus den BPD holen
				string[] verfs = Global.Hb.User.TANVerfErlaubt.Split(new char[]{':'});
				
				// Radio-Buttons anlegen
				if (verfs.Length > 0)
				{
					for (int i = 0; i <= verfs.Length - 1; i++)
					{
						verfs[i] = verfs[i].Trim();
						// Empty entries, such as those from a trailing or doubled ':', create no
						// button.
						if (verfs[i] != "")
						{
							if (verfs[i] == "999") continue;
							// RDH-TAN wird nicht angezeigt
							
							string s = verfs[i];
							
							// Name des TAN-Verf ermitteln
							try 
							{
								// If this lookup throws, the label falls back to the bare number.
								s = Global.Hb.Parameter.BPD().TANVerfByNumber(verfs[i]).Name;
							}
							catch (Exception e1)
							{
								Log.Add("frmTANVerf_Loaded: Catch bei Name: " + e1.ToString());
							} //try
							
							var rb = new RadioButton();
							
							rb.Content = verfs[i] + " - " + s;
							// The tag keeps the bare number, which radiobutton_Click reads back.
							rb.Tag = verfs[i];
							rb.Click += new RoutedEventHandler(radiobutton_Click);
							
							rb.Margin = new Thickness(0, 0, 0, 5);
							rb.FontWeight = FontWeights.Bold;
							spTanVerf.Children.Add(rb);
						} //if
					} //for
				} //if
				
				// Bezeichnung unsichtbar setzen
				spBez.Visibility = Visibility.Hidden;
			}
			catch (Exception excl)
			{
				Log.Add("frmTANVerf_Loaded: " + excl.ToString());
				MessageBox.Show(excl.Message, "TAN-Verfahren wählen");
			}
		} //Window_Loaded
		
        #endregion

        private void radiobutton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				RadioButton rb = sender as RadioButton;
				if (rb == null) return;

				// wurde TAN-Verf gewählt?
				string rbTag = rb.Tag.ToString();

				// Every click first hides the name panel and fetch button and clears the choice,
				// so switching to a method below 900 leaves nothing selected.
				spBez.Visibility = Visibility.Hidden;
				cmdAbruf.Visibility = Visibility.Hidden;
				mSelectedVerfahren = "";
				int rbNr = Mibelix.Banco.Procs.MibelixProcs.StringToInt(rbTag);
				if (rbNr >= 900)
				{
					mSelectedVerfahren = rbTag;
					clsTANVerfahren tanVerf = Global.Hb.Parameter.BPD().TANVerfByNumber(rbTag);
					if (tanVerf != null)
					{
						// The name is asked for only when more than one medium can be active and
						// the method requires a medium name.
						if (tanVerf.AnzAktTANMedien > 1 & tanVerf.BezTANMediumErf)
						{
							bool bAbrufen = Global.Hb.Parameter.BPD().GVAllowed("HKTAB");
							if (tanVerf.TechID == "smsTAN") mBez = "Telefonbezeichnung";
							else mBez = "TAN-Medium-Bezeichnung";
							tbBez.Text = "Für dieses TAN-Verfahren ist eine " + mBez + " nötig." +	Environment.NewLine +
								"Bitte geben Sie Ihre " + mBez + " ein. Diese können Sie über die Homepage Ihres Instituts nachsehen.";
								
							// HKTAB unterstützt?
							if (bAbrufen)
							{
								tbBez.Text = tbBez.Text + Environment.NewLine + "Sie können diese auch über 'Abrufen' online vom Institut abrufen.";
								cmdAbruf.Visibility = Visibility.Visible;
							}
							spBez.Visibility = Visibility.Visible;
						} //if
						// The user's method changes as soon as the button is clicked, and closing
						// without OK does not undo it.
						Global.Hb.User.TANVerfahren = tanVerf.Verfahren;
					}
				} //if
			}
			catch (Exception excl)
			{
				Log.Add("frmTANVerf_rbClick: " + excl.ToString());
				MessageBox.Show(excl.Message, "TAN-Verfahren gewählt");
			}
		} //radiobutton_Click

		private void cmdAbruf_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// und nun online Abrufen (HKTAB)
				RenneDor.clsAuftragsDaten auftrag = new clsAuftragsDaten();
				auftrag.Kennung = "HKTAB";
				clsHbciAdmin.bTABName = true;

				// Verbinden-Fenster in den Hintergrund
				double lft_Sav = Left;
				// Setting Left to -10000 moves this window off-screen while the connection window
				// is shown and HKTAB runs. The saved position is restored after DoHKTAB returns.
				Left = -10000;
				Global.frmConn.DoShow();
				
				clsHbciAdmin.DoHKTAB(auftrag, false); // OnlineAbruf ohne Check
				Left = lft_Sav;

				// Bezeichnung zurückschreiben
				txtBez.Text = clsHbciAdmin.sTABName;
				
				// alles ok
				Log.HbciLogAdd();
				clsDb.WriteLogToDb();
				// On success the log is cleared. On failure, answering Yes closes this window with
				// Result still false.
				if (Global.Result)
				{
					Log.Clear();
				}
				else 
				{
                    if (MessageBox.Show("Möchten Sie das Sende-Protokoll anzeigen und den Vorgang " +
                            "abbrechen?", "Fehler aufgetreten", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
					{
						Close();
					}
				} //if
			}
			catch (Exception excl)
			{
				Log.Add("frmTANVerf_cmdAbruf: " + excl.ToString());
				MessageBox.Show(excl.Message, "TAN-Bezeichnung abrufen");
			} //try
		} //cmdAbruf_Click
	}
}
