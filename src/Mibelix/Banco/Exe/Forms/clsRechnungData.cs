/*
 * Holds a snapshot of the recipient, amount, text, dates, category and interval of a
 * MibelixZahlform, together with a discount value, an account id and a discount date passed in
 * separately. The constructor fills the snapshot, Check compares a form plus those three values
 * against it, and Clear resets it to a blank state with a given start date. All fields are
 * private, so the only way to read the snapshot is through Check, which makes it useful for
 * telling whether the form has changed since it was captured or cleared.
 */
namespace Mibelix.Banco.Exe.Forms
{
    using Mibelix.Banco.WpfControls;

    public class clsRechnungData
    {
        /// <summary>
        /// The properties are private on purpose: the stored values are never read outside this
        /// class, only compared in Check.
        /// </summary>
        private string BLZ { get; set; }
        private string Name { get; set; }
        private string Konto { get; set; }
        private string Betrag { get; set; }
        private string VWZ { get; set; }
        private string Notiz { get; set; }        
        private string EndToEndID { get; set; }
        private string TextSchl { get; set; }
        private string Erstmals { get; set; }
        private string Faellig { get; set; }
        private double sKonto { get; set; }
        private string DateSkonto { get; set; }

        private int Kat { get; set; }
        private int Turnus { get; set; }
        private int KontoID { get; set; }



        /// <summary>
        /// Copies each form field one to one into the matching property; Check later compares these
        /// same pairs, so a new field must be added in both places.
        /// </summary>
        public clsRechnungData(MibelixZahlform mibelixZahl, double dSkonto, int iKontoID, string dtSkonto)
        {
            BLZ = mibelixZahl.EmpfBLZ;
            Name = mibelixZahl.EmpfName;
            Konto = mibelixZahl.EmpfKontoNr;
            Betrag = mibelixZahl.Betrag;
            VWZ = mibelixZahl.Vwz;
            Notiz = mibelixZahl.Notiz;
            EndToEndID = mibelixZahl.EndToEndId;
            TextSchl = mibelixZahl.TextSchl;
            Erstmals = mibelixZahl.AusfDatum;
            Faellig = mibelixZahl.EndDatum;
            Kat = mibelixZahl.Kategorie;
            Turnus = mibelixZahl.Turnus;
            sKonto = dSkonto;
            KontoID = iKontoID;
            DateSkonto = dtSkonto;
        }
        
        /// <summary>
        /// Returns false at the first field that differs and true only if all fifteen match;
        /// strings compare by value and case-sensitively, so null and "" count as different, and
        /// the double discount is compared exactly.
        /// </summary>
        public bool Check(MibelixZahlform mibelixZahl, double dSkonto, int iKontoID, string dtSkonto)
        {
            if (BLZ != mibelixZahl.EmpfBLZ) return false;
            else
                if (Name != mibelixZahl.EmpfName) return false;
            else
                if (Konto != mibelixZahl.EmpfKontoNr) return false;
            else
                if (Betrag != mibelixZahl.Betrag) return false;
            else
                if (VWZ != mibelixZahl.Vwz) return false;
            else
                if (Notiz != mibelixZahl.Notiz) return false;
            else
                if (TextSchl != mibelixZahl.TextSchl) return false;
            else
                if (Erstmals != mibelixZahl.AusfDatum) return false;
            else
                if (Faellig != mibelixZahl.EndDatum) return false;
            else
                if (EndToEndID != mibelixZahl.EndToEndId) return false;
            else             
                if (Kat != mibelixZahl.Kategorie) return false;
            else                             
                if (Turnus != mibelixZahl.Turnus) return false;                       
            else
                if (sKonto != dSkonto) return false;
            else
                if (KontoID != iKontoID) return false;
            else
                if (DateSkonto != dtSkonto) return false;
            else return true;
        }
        /// <summary>
        /// Uses "" instead of null, so after Clear, Check matches only a form whose text fields are
        /// empty strings and whose AusfDatum equals datum, with category and interval both zero.
        /// </summary>
        public void Clear(double dSkonto, string datum, int iKontoID, string dtSkonto)
        {
            BLZ = "";
            Name = "";
            Konto = "";
            Betrag = "";
            VWZ = "";
            Notiz = "";
            TextSchl = "";
            Erstmals = datum;
            Faellig = "";
            EndToEndID = "";
            Kat = 0;
            Turnus = 0;
            sKonto = dSkonto;
            KontoID = iKontoID;
            DateSkonto = dtSkonto;
        }       
    }
}
