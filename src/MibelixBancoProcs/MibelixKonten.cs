using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Procs
{
    /// <summary>
    /// Settings and state of one account (a row of Konten with its bank access from BankDaten).
    /// The GVs and EbicsOrders strings list the order types the account allows.
    /// </summary>
    public class KontoDaten
    {
        public KontoDaten() { }

        public KontoDaten(string kontoNummer, string kontoName, int kontoId)
        {
            KontoNummer = kontoNummer;
            KontoName = kontoName;
            KontoID = kontoId;
        }

        /// <summary>The account types under the names 027 uses.</summary>
        public static class eTyp
        {
            public const mibelixKontoTyp OnlineKonto = mibelixKontoTyp.KTO_ONLINE;
        }

        public int KontoID { get; set; }
        public int Nr { get; set; }
        public int BankID { get; set; }
        public int Gruppe { get; set; }
        public string KontoName { get; set; } = "";
        public string KontoNummer { get; set; } = "";
        public string UnterKonto { get; set; } = "";
        public string BLZ_Konto { get; set; } = "";
        public string BLZ_Bank { get; set; } = "";
        public string IBAN { get; set; } = "";
        public string BIC { get; set; } = "";
        public string BankName { get; set; } = "";
        public string Benutzer { get; set; } = "";
        public string KundenID { get; set; } = "";
        public string Inhaber { get; set; } = "";
        public string Strasse { get; set; } = "";
        public string Ort { get; set; } = "";
        public string KontoWährung { get; set; } = "";
        public string Saldo { get; set; } = "";
        public string SaldoStand { get; set; } = "";
        public string SaldoZeit { get; set; } = "";
        public string SaldoAbruf { get; set; } = "";
        public string UmsStand { get; set; } = "";
        public int UmsZeitraum { get; set; }
        public string KontoMin { get; set; } = "";
        public string KontoMax { get; set; } = "";
        public string AnlageGrenze { get; set; } = "";
        public int OnlineModus { get; set; }
        public int BankFlags { get; set; }
        public int KontoFlags { get; set; }
        public string GVs { get; set; } = "";
        public bool NurErlaubteGVs { get; set; }
        public string EbicsOrders { get; set; } = "";
        public int HBCIVersion { get; set; }
        public string Icon { get; set; } = "";
        public mibelixKontoTyp KontoTyp { get; set; }
        public string Medien { get; set; } = "";
        public HbSecModus SecModus { get; set; }
        public string ApiPassword { get; set; } = "";
        public string ApiKey { get; set; } = "";

        /// <summary>A substring test on GVs, so any code contained in the list matches.</summary>
        public bool GVErlaubt(string GV)
        {
            return (GVs ?? "").IndexOf(GV, StringComparison.Ordinal) > -1;
        }

        public bool EbicsOrderErlaubt(string order)
        {
            return (EbicsOrders ?? "").IndexOf(order, StringComparison.Ordinal) > -1;
        }

        public bool IsOnlineKonto
        {
            get
            {
                return KontoTyp != mibelixKontoTyp.SammelAlle && (KontoTyp & (mibelixKontoTyp.OnlineKonten)) != 0;
            }
        }

        /// <summary>
        /// Under EBICS an empty order list allows everything, otherwise CCT or CDD is needed; under
        /// HBCI one of the collective order codes.
        /// </summary>
        public bool IsSammelKonto
        {
            get
            {
                if (SecModus == HbSecModus.EBICS)
                    return string.IsNullOrEmpty(EbicsOrders) || EbicsOrderErlaubt("CCT") || EbicsOrderErlaubt("CDD");
                return GVErlaubt("HKBME") || GVErlaubt("HKCCM") || GVErlaubt("HKCME") || GVErlaubt("HKDMC") || GVErlaubt("HKDME");
            }
        }

        /// <summary>Same rule as IsSammelKonto for single payments (transfer or direct debit).</summary>
        public bool IsZahlKonto
        {
            get
            {
                if (SecModus == HbSecModus.EBICS)
                    return string.IsNullOrEmpty(EbicsOrders) || EbicsOrderErlaubt("AZV") || EbicsOrderErlaubt("CCT") || EbicsOrderErlaubt("CDD");
                return GVErlaubt("HKCCS") || GVErlaubt("HKUMB") || GVErlaubt("HKCUM") || GVErlaubt("HKAOM")
                    || GVErlaubt("HKDSE") || GVErlaubt("HKDME") || GVErlaubt("HKBSE") || GVErlaubt("HKBME");
            }
        }

        /// <summary>Falls back to the account number when no name is set.</summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(KontoName) ? KontoNummer : KontoName;
        }
    }

    /// <summary>
    /// The accounts of the open database (table Konten, rows with Nr above 0, in Nr order).
    /// </summary>
    public class MibelixKonten
    {
        public List<KontoDaten> Items = new List<KontoDaten>();
        public int AktivKontoID { get; set; }

        public MibelixKonten() { }

        public MibelixKonten(Connection conn)
        {
            Fill(conn);
        }

        public MibelixKonten(Connection conn, mibelixKontoTyp typ)
        {
            Fill(conn, typ);
        }

        public int Count { get { return Items.Count; } }

        public KontoDaten ItemByID(int KontoID)
        {
            return Items.Find(k => k.KontoID == KontoID);
        }

        public bool Exists(int KontoID)
        {
            return ItemByID(KontoID) != null;
        }

        /// <summary>
        /// Reloads the list with the accounts whose type has a bit of typ. With a user name only the
        /// accounts the logged-in user may see (right ReadAccount) are loaded.
        /// </summary>
        public void Fill(Connection conn, mibelixKontoTyp typ = mibelixKontoTyp.Alle, string user = "")
        {
            Items.Clear();
            using (RecordSet rs = new RecordSet("SELECT * FROM Konten ORDER BY Nr", conn))
            using (RecordSet rsBank = new RecordSet("SELECT * FROM BankDaten", conn))
            {
                while (!rs.EOF)
                {
                    KontoDaten k = new KontoDaten();
                    k.Nr = rs.GetLong("Nr");
                    k.KontoID = rs.GetLong("ID");
                    k.KontoTyp = (mibelixKontoTyp)rs.GetLong("KontoTyp");
                    // The user's rights name the account by BLZ and number: they learn its ID here.
                    MibelixOption.Rechte.SetKontoID(k.KontoID, rs.GetValue("BLZ_Konto"), rs.GetValue("KontoNummer"), rs.GetValue("UnterKonto"), false);
                    if (k.Nr > 0 && Passt(k, typ)
                        && (string.IsNullOrEmpty(user) || MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ReadAccount, k.KontoID)))
                    {
                        Lese(k, rs, rsBank);
                        Items.Add(k);
                    }
                    rs.MoveNext();
                }
            }
            if (ItemByID(AktivKontoID) == null) AktivKontoID = Count > 0 ? Items[0].KontoID : 0;
        }

        /// <summary>True when the account type has a bit of typ (Alle: every account, also type 0).</summary>
        static bool Passt(KontoDaten k, mibelixKontoTyp typ)
        {
            return typ == mibelixKontoTyp.Alle || (k.KontoTyp & typ) != 0;
        }

        static void Lese(KontoDaten k, RecordSet rs, RecordSet rsBank)
        {
            k.BankID = rs.GetLong("BankID");
            k.Gruppe = rs.GetLong("Gruppe");
            k.KontoNummer = rs.GetValue("KontoNummer");
            k.BLZ_Konto = rs.GetValue("BLZ_Konto");
            k.UnterKonto = rs.GetValue("UnterKonto");
            k.IBAN = rs.GetValue("IBAN");
            k.BIC = rs.GetValue("BIC");
            k.KundenID = rs.GetValue("KundenID");
            k.OnlineModus = rs.GetLong("OnlineKonto");
            k.KontoName = rs.GetValue("KontoName");
            if (string.IsNullOrEmpty(k.KontoName)) k.KontoName = k.KontoNummer;
            k.KontoWährung = rs.GetValue("KontoWährung");
            k.Saldo = rs.GetValue("Saldo");
            k.SaldoStand = rs.GetValue("SaldoDatum");
            k.SaldoZeit = rs.GetValue("SaldoZeit");
            k.SaldoAbruf = rs.GetValue("SaldoAbruf");
            k.UmsStand = rs.GetValue("UmsStand");
            k.UmsZeitraum = rs.GetLong("UmsZeitraum");
            k.KontoMin = rs.GetValue("KontoMin");
            k.KontoMax = rs.GetValue("KontoMax");
            k.AnlageGrenze = rs.GetValue("AnlageGrenze");
            k.KontoFlags = rs.GetLong("Flags");
            k.Inhaber = rs.GetValue("Name");
            k.Icon = rs.GetValue("Icon");
            k.Strasse = rs.GetValue("Strasse");
            k.Ort = rs.GetValue("Ort");
            k.Medien = rs.GetValue("Medien");
            k.GVs = rs.GetValue("GVs");
            k.EbicsOrders = rs.GetValue("EbicsOrders");
            k.NurErlaubteGVs = rs.GetBool("NurErlaubteGVs");
            // PayPal accounts have no bank row: the customer ID serves as the bank name.
            if (k.KontoTyp == mibelixKontoTyp.PayPal)
                k.BankName = k.KundenID;
            else if (k.BankID != 0)
            {
                rsBank.Find("ID", k.BankID.ToString());
                if (!rsBank.EOF)
                {
                    k.BankName = rsBank.GetValue("BankName");
                    k.BLZ_Bank = rsBank.GetValue("Bankleitzahl");
                    k.Benutzer = rsBank.GetValue("Benutzerkennung");
                    k.BankFlags = rsBank.GetLong("Flags");
                    k.HBCIVersion = rsBank.GetLong("HBCIVersion");
                    k.SecModus = (HbSecModus)rsBank.GetLong("SicherheitsModus");
                    // An account limited to its allowed GVs keeps its own list; the bank's is the fallback.
                    if (!k.NurErlaubteGVs || k.GVs == "") k.GVs = rsBank.GetValue("GVs");
                }
            }
        }

        /// <summary>
        /// Fills the combo box with the accounts whose type has a bit of typ and on which the user
        /// has the right (none given: every account), first the entry "Alle Konten" when
        /// AlleKonten is set. The active account is selected when it is in the list.
        /// </summary>
        public void Anzeige(ComboBox cbo, bool AlleKonten = false, mibelixKontoTyp typ = mibelixKontoTyp.Alle,
            MibelixOption.mibelixRights Recht = 0)
        {
            cbo.Items.Clear();
            if (AlleKonten)
                cbo.Items.Add(new KontoDaten("", "Alle Konten", 0) { KontoTyp = mibelixKontoTyp.SammelAlle });
            foreach (KontoDaten k in Items)
            {
                if (!Passt(k, typ)) continue;
                if (Recht != 0 && !MibelixOption.Rechte.HasRight(Recht, k.KontoID)) continue;
                cbo.Items.Add(k);
                if (k.KontoID == AktivKontoID) cbo.SelectedItem = k;
            }
            if (cbo.SelectedIndex < 0 && cbo.Items.Count > 0) cbo.SelectedIndex = 0;
        }
    }
}
