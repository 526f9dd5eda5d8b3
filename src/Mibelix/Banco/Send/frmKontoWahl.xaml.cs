/*
 * Lets the user pick one or two online accounts from checkboxes in single-account or two-account
 * mode. `zeige` lists every account flagged as online when the window loads. OK copies the first
 * ticked account ID into `Result` and the last other ticked one into `Result2`, and closes only if
 * `Result` ends up non-zero, so the caller reads both fields after `ShowDialog`.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Send;

public partial class frmKontoWahl : Window
{
	public int Result = 0;
	public int Result2 = 0;

	public frmKontoWahl()
	{
		InitializeComponent();
		Owner = Global.Owner;
	}

	private void cmdCancel_Click(object sender, RoutedEventArgs e)
	{
		Close();
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		zeige();
	}

	private void cmdOk_Click(object sender, RoutedEventArgs e)
	{
		int akt = 0;
		Result = 0;
		Result2 = 0;

		// With three or more ticks, `Result` holds the first and `Result2` the last.
		for (int ix = 0; ix < lstKonten.Items.Count; ix++)
		{
			basisKonto pos = lstKonten.Items[ix] as basisKonto;
			if (!(pos is null))
			{
				if (pos.IsChecked.Value)
				{
					akt++;
					if (akt == 1)
						Result = pos.KontoId;
					else
						Result2 = pos.KontoId;
				}
			}
		}

		// A zero `AktivKontoId2` means single-account mode. Extra ticks are then ignored: `Result`
		// keeps the first and `Result2` is cleared.
		if (Global.AktivKontoId2 == 0)
		{
			// nur einkontoversion: kein zweites Konto wählbar
			if (Result == 0)
			{
				MibelixOption.MsgBox("Bitte wählen Sie ein Konto.", "Konto-Auswahl");
			}

			Result2 = 0;
		}
		else
		{
			// Zweikontoversion: bei nur zwei Konten genügt ein Häkchen, Result2 wird von aussen gesetzt
			if ((Global.Konten.Count > 2 && akt != 2)
				|| akt == 0)
			{
				// zu wenige Häkchen
				Result = 0;
				MibelixOption.MsgBox("Bitte wählen Sie zwei Konten.", "Konto-Auswahl");
			}
		}

		// Because the window closes only here or through Cancel, `Result` is 0 whenever the user
		// cancels.
		if (Result != 0 )
		{
			// d.h. es konnte "ohne Abbruch" geschlossen werden..
			Close();
		}


	}

	private void zeige()
	{
		bool hatWahl = false;

		tbTitel.Text = "Sie nutzen die Basis-Version von " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.ProgName);

		if (Global.AktivKontoId2 == 0)
			tbTitel.Text += "\nIn der Basis-Version können Sie nur mit einem Konto online arbeiten.";

		for (int i = 0; i < Global.Konten.Count; i++)
		{
			var k = Global.Konten.Items[i];
			// This is a bit test on `KontoTyp`, so accounts with further type flags still appear.
			if ((k.KontoTyp & KontoDaten.eTyp.OnlineKonto) == KontoDaten.eTyp.OnlineKonto)
			{
				hatWahl = true;
				basisKonto onlineKonto = new basisKonto();

				onlineKonto.KontoName = k.KontoName + " bei " + k.BankName;
				onlineKonto.KontoId = k.KontoID;
				onlineKonto.Content = onlineKonto.KontoName;

				lstKonten.Items.Add(onlineKonto);
			}

		}

		if (hatWahl)
			tbWahl.Text = "Bitte wählen Sie, welches Konto Sie online nutzen möchten:";
		else
			tbWahl.Text = "Sie haben kein Konto vom Typ 'Online-Konto'. Bitte prüfen "
							+ "Sie den Konto-Typ über die Kontenverwaltung.";


	}
	/// <summary>
	/// A checkbox that carries the account ID, so `cmdOk_Click` can read the choice straight from
	/// the list items.
	/// </summary>
	private class basisKonto : CheckBox
	{
		public string KontoName;
		public int KontoId;
		public override string ToString()
		{
			return KontoName;
		}
	}
}
