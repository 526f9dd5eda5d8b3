using System;
using System.Collections.Generic;
using System.Text;

namespace Mibelix.Banco.Option
{
    //---------------------------------------------------------------------------
    /// <summary>Rechte eines eingeschränkten Benutzers für ein Konto (KontoID 0: Vorgabe für neue Konten)</summary>
    public class clsRechte
    {
        public int KontoID { get; set; }
        public string KontoName { get; set; }
        public string BLZ { get; set; }
        public string Konto { get; set; }
        public string UKonto { get; set; }
        public bool Sichtbar { get; set; }
        public bool Umsatz { get; set; }
        public bool Saldo { get; set; }
        public bool Buchen { get; set; }
        public bool Senden { get; set; }
        public bool Abrufen { get; set; }

        public bool HasAll { get { return Sichtbar && Umsatz && Saldo && Buchen && Senden && Abrufen; } }
        // wirksame Rechte: nur bei sichtbarem Konto (Rechte-Tabelle)
        public bool IsUmsatz { get { return Sichtbar && Umsatz; } }
        public bool IsSaldo { get { return Sichtbar && Saldo; } }
        public bool IsBuchen { get { return Sichtbar && Buchen; } }
        public bool IsSenden { get { return Sichtbar && Senden; } }
        public bool IsAbrufen { get { return Sichtbar && Abrufen; } }

        public void SetAll(bool Wert)
        {
            for (int i = 0; i < 6; i++) Set(i, Wert);
        }

        public bool Get(int Art)
        {
            switch (Art)
            {
                case 0: return Sichtbar;
                case 1: return Umsatz;
                case 2: return Saldo;
                case 3: return Buchen;
                case 4: return Senden;
                default: return Abrufen;
            }
        }

        public void Set(int Art, bool Wert)
        {
            switch (Art)
            {
                case 0: Sichtbar = Wert; break;
                case 1: Umsatz = Wert; break;
                case 2: Saldo = Wert; break;
                case 3: Buchen = Wert; break;
                case 4: Senden = Wert; break;
                default: Abrufen = Wert; break;
            }
        }
    }

    //---------------------------------------------------------------------------
    /// <summary>
    /// Rechte des angemeldeten (oder bearbeiteten) Benutzers. Ohne eingeschränkten Benutzer (keine Rechte gelesen)
    /// ist der Benutzer Administrator und hat alle Rechte.
    /// Rechte-Text: erste Zeile "Admin;Konten", dann je Konto "KontoID;BLZ;Konto;UKonto;Sichtbar Umsatz Saldo Buchen Senden Abrufen"
    /// (Ziffern 0/1), die erste Kontozeile (KontoID 0) gilt für neue Konten.
    /// </summary>
    public class colRechte
    {
        public List<clsRechte> ItemList = new List<clsRechte>();
        bool mAdmin = true;
        bool mKonten = true;

        public colRechte()
        {
            ItemList.Add(new clsRechte { KontoID = 0, Konto = "Neue Konten", Sichtbar = true, Umsatz = true, Saldo = true, Buchen = true, Senden = true, Abrufen = true });
        }

        public bool IsAdmin { get { return mAdmin; } }

        public void Add(clsRechte Recht)
        {
            ItemList.Add(Recht);
        }

        public clsRechte ItemByKontoID(int KontoID)
        {
            foreach (clsRechte r in ItemList)
                if (r.KontoID == KontoID) return r;
            return null;
        }

        //---------------------------------------------------------------------------
        public bool HasRight(MibelixOption.mibelixRights Recht, int KontoID, bool ShowWarning = false)
        {
            bool ok;
            int art = (int)Recht;
            if (mAdmin) ok = true;
            else if (art == (int)MibelixOption.mibelixRights.Admin) ok = false;
            else if (art == (int)MibelixOption.mibelixRights.Konten) ok = mKonten;
            else
            {
                clsRechte r = KontoID <= 0 ? null : ItemByKontoID(KontoID);
                ok = KontoID <= 0 ? HasRightOne(Recht) : (r == null ? HasRightNeue(Recht) : r.Get(art));
            }
            if (!ok && ShowWarning) Warnung();
            return ok;
        }

        public bool HasRight(MibelixOption.mibelixRights Recht)
        {
            return HasRight(Recht, -1);
        }

        /// <summary>Recht für alle Konten</summary>
        public bool HasRightAll(MibelixOption.mibelixRights Recht, bool ShowWarning = false)
        {
            bool ok = true;
            if (!mAdmin)
                foreach (clsRechte r in ItemList)
                    if (r.KontoID != 0 && !r.Get((int)Recht)) ok = false;
            if (!ok && ShowWarning) Warnung();
            return ok;
        }

        /// <summary>Recht für mindestens ein Konto</summary>
        public bool HasRightOne(MibelixOption.mibelixRights Recht, bool ShowWarning = false)
        {
            bool ok = mAdmin;
            foreach (clsRechte r in ItemList)
                if (r.KontoID != 0 && r.Get((int)Recht)) ok = true;
            if (!ok && ShowWarning) Warnung();
            return ok;
        }

        /// <summary>Recht, Konten zu verwalten</summary>
        public bool HasRightKonten(bool ShowWarning = false)
        {
            bool ok = mAdmin || mKonten;
            if (!ok && ShowWarning) Warnung();
            return ok;
        }

        public bool HasRightAdmin()
        {
            return mAdmin;
        }

        /// <summary>Vorgabe für neue Konten</summary>
        public bool HasRightNeue(MibelixOption.mibelixRights Recht)
        {
            clsRechte r = ItemByKontoID(0);
            return r == null || r.Get((int)Recht);
        }

        public void SetRight(MibelixOption.mibelixRights Recht, bool Wert)
        {
            if (Recht == MibelixOption.mibelixRights.Admin) mAdmin = Wert;
            else if (Recht == MibelixOption.mibelixRights.Konten) mKonten = Wert;
            else foreach (clsRechte r in ItemList) r.Set((int)Recht, Wert);
        }

        /// <summary>Ordnet einem Eintrag mit dieser Bankleitzahl, Konto- und Unterkontonummer die KontoID der Datenbank zu.</summary>
        public void SetKontoID(int KontoID, string BLZ, string Konto, string UKonto, bool Neu)
        {
            foreach (clsRechte r in ItemList)
                if (r.KontoID != 0 && r.BLZ == BLZ && r.Konto == Konto && (r.UKonto ?? "") == (UKonto ?? ""))
                {
                    r.KontoID = KontoID;
                    return;
                }
            if (Neu)
            {
                clsRechte n = new clsRechte { KontoID = KontoID, BLZ = BLZ, Konto = Konto, UKonto = UKonto };
                clsRechte v = ItemByKontoID(0);
                for (int i = 0; i < 6; i++) n.Set(i, v == null || v.Get(i));
                ItemList.Add(n);
            }
        }

        //---------------------------------------------------------------------------
        public string MakeRightString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append((mAdmin ? "1" : "0") + ";" + (mKonten ? "1" : "0"));
            foreach (clsRechte r in ItemList)
            {
                sb.Append("\n" + r.KontoID + ";" + r.BLZ + ";" + r.Konto + ";" + r.UKonto + ";");
                for (int i = 0; i < 6; i++) sb.Append(r.Get(i) ? "1" : "0");
            }
            return sb.ToString();
        }

        /// <summary>Liest einen Rechte-Text (MakeRightString); false und keine Rechte, wenn er keiner ist. Ein leerer Text gibt alle Rechte.</summary>
        public bool ParseRights(string Rechte)
        {
            mAdmin = true;
            mKonten = true;
            ItemList.Clear();
            if (string.IsNullOrEmpty(Rechte))
            {
                ItemList.Add(new colRechte().ItemList[0]);
                return true;
            }
            string[] zeilen = Rechte.Replace("\r", "").Split('\n');
            string[] k = zeilen[0].Split(';');
            if (k.Length != 2) return KeineRechte();
            mAdmin = k[0] == "1";
            mKonten = k[1] == "1";
            for (int z = 1; z < zeilen.Length; z++)
            {
                string[] f = zeilen[z].Split(';');
                int id;
                if (f.Length != 5 || f[4].Length != 6 || !Int32.TryParse(f[0], out id)) return KeineRechte();
                clsRechte r = new clsRechte { KontoID = id, BLZ = f[1], Konto = f[2], UKonto = f[3] };
                for (int i = 0; i < 6; i++) r.Set(i, f[4][i] == '1');
                ItemList.Add(r);
            }
            if (ItemByKontoID(0) == null) ItemList.Insert(0, new colRechte().ItemList[0]);
            return true;
        }

        /// <summary>Keine Rechte, auch nicht für neue Konten (Rechte-Text fehlt oder ist kaputt); gibt false zurück.</summary>
        public bool KeineRechte()
        {
            mAdmin = false;
            mKonten = false;
            ItemList.Clear();
            ItemList.Add(new clsRechte { KontoID = 0, Konto = "Neue Konten" });
            return false;
        }

        void Warnung()
        {
            MibelixOption.MsgBox("Für diese Funktion haben Sie keine Berechtigung.", "Rechte", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
    }
}
