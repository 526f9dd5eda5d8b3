/*
 * Stores a saldo entry in Daten for each depot or currency account whose saldo is set and
 * non-zero, at most once per day. For each such account it reads its DepotSaldo rows, newest ID
 * first. A new row is added only when the saldo text differs from the newest row and that row is
 * not dated today. The new ID is one above clsDb.FindLastID("Daten").
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Tägliche Speicherung von Depot-Salden
    /// </summary>
    class clsDepotSaldo
    {
        public static void SaveSalden()
        {
            // für alle Konten, keine SAMMELDEPOTS!
            foreach(KontoDaten k in User.Konten.Items)
            {
                // HasFlag also admits types that combine Depot with other flags; Currency must
                // match exactly.
                if( k.KontoTyp.HasFlag(mibelixKontoTyp.Depot) || k.KontoTyp == mibelixKontoTyp.Currency )
                {
                    if( k.Saldo != null && MibelixProcs.BetragWert(k.Saldo) != 0)
                    {
                        bool update = true;
                        RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + (int)clsDaten.DatenTyp.DepotSaldo + 
                                                    " AND BankID = " + k.KontoID + " ORDER BY ID DESC", User.Db);
                        if (!rs.EOF)
                        {
                            string oldSaldo = rs.GetValue("Daten");
                            // Example: an unchanged saldo, or any newest row already dated today,
                            // blocks a new entry.
                            if (oldSaldo == k.Saldo || MibelixProcs.TodayHbci() == rs.GetValue("Datum"))
                                update = false;
                        }
                        if (update)
                        {
                            rs.AddNew();
                            rs.SetLong("Typ", (int)clsDaten.DatenTyp.DepotSaldo);
                            rs.SetLong("ID", clsDb.FindLastID("Daten") + 1);
                            rs.SetValue("Daten", k.Saldo);
                            rs.SetLong("BankID", k.KontoID);
                            rs.SetLong("BankID", k.KontoID);
                            rs.SetValue("Datum", MibelixProcs.TodayHbci());
                            rs.Update();
                            rs.Close();
                            rs = null;
                        }
                    }
                }
            }
        }
    }
}
