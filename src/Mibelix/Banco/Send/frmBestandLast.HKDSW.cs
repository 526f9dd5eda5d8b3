/*
 * Builds one new order row in Aufträge from a single answer segment of the last fetch. MakeHKDSW
 * reads Global.Hb.Request[1], so it relies on that request still holding the answers of the HKDSB
 * fetch. The counter account, name, amount, purpose, order ID, booking date and Primanota are
 * copied from the segment into the row. The row is stored as a new, open order of the active
 * account.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Send
{
    public partial class frmBestandLast
    {
        /// <summary>
        /// Queues the revocation (HKDSW) of the direct debit in answer AntwortNr of the last HKDSB fetch for the
        /// active account; it goes out with the next send.
        /// </summary>
        private bool MakeHKDSW(int AntwortNr)
        {
            // AntwortNr counts from 1, as get_Antwort does: with 3 answers only 1 to 3 pass, while
            // 0 or 4 return false before the database is touched.
            if (AntwortNr < 1 || AntwortNr > Global.Hb.Request[1].AntwortCount) return false;
            DrateNia.clsSegment seg = Global.Hb.Request[1].get_Antwort(AntwortNr);
            // The query is used only as the target for AddNew.
            RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", Global.Db);
            rs.AddNew();
            // The new ID is the highest one plus one, so a last ID of 41 gives 42.
            rs.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
            // Typ 0 is SendTyp.HbType, an order still to be sent online.
            rs.SetLong("Typ", 0);
            rs.SetLong("Status", (int)MibelixOption.mibelixStatus.NewOpen);
            rs.SetLong("KontoID", Global.Konten.AktivKontoID);
            rs.SetValue("Kennung", "HKDSW");
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            // The IBAN goes into EmpfKonto and the BIC into EmpfBLZ.
            rs.SetValue("EmpfKonto", seg.get_Value(Elements.EL_KontoverbKunde, Elements.SE_IBAN));
            rs.SetValue("EmpfBLZ", seg.get_Value(Elements.EL_KontoverbKunde, Elements.SE_BIC));
            rs.SetValue("Name", seg.get_Value(Elements.EL_NameAuftraggeberEins, null));
            rs.SetValue("Betrag", seg.get_Value(Elements.EL_Betrag, Elements.SE_Wert));
            rs.SetValue("Währung", seg.get_Value(Elements.EL_Betrag, Elements.SE_Waehrung));
            rs.SetValue("VWZ", seg.get_Value(Elements.EL_Verwendungszweck, Elements.SE_Zeile));
            rs.SetValue("AuftragsID", seg.get_Value(Elements.EL_Auftragsid, null));
            rs.SetValue("AusfDatum", seg.get_Value(Elements.EL_Buchungszeitpunkt, Elements.SE_Datum));
            rs.SetValue("Memo", seg.get_Value(Elements.EL_Primanota, null));
            rs.Update();
            rs.Close();
            return true;
        }
    }
}
