using Mibelix.Banco.Hbci;

namespace Mibelix.Banco.Hbci
{
    internal static class clsTAN
    {

        /// <summary>
        /// Erzeugt das HKTAN4-Segment.
        /// </summary>
        /// <param name="bpd">BPD</param>
        /// <param name="SegKennung">Kennung des Segmentes, das vorher gesendet wurde: HKIDN, HKUEB</param>
        public static MibelixSegment MakeHKTAN4(MibelixBPD bpd, string SegKennung, MibelixTANVerfahren TANVerfahren, MibelixZugang zugang)
        {

            // The segment is created before the null check, so callers always get a HKTAN segment
            // back, even when no TAN method is active.
            MibelixSegment S = new MibelixSegment("HKTAN", bpd);

            if (TANVerfahren == null)
            {
                Log.Add("Kein aktives TAN-Verfahren gesetzt");
                return S;
            }

            // Resolves the effective HKTAN version. The result is at least 6, because
            // GetHKTANVersion raises anything lower to 6.
            int hktanversion = GetHKTANVersion(bpd, TANVerfahren);

            // The segment version field carries the resolved version when the v6 fields are filled,
            // otherwise 4.
            S.SetValue(Elements.SegVersion, (hktanversion >= 6 && bpd.NeedSCAHKTAN6orHigher) ? hktanversion : 4);

            if (hktanversion >= 6 && bpd.NeedSCAHKTAN6orHigher)
            {

                // Ab Version 6

                // HKTAN v6 verwendet Segment-Kennungen statt Geschäftsvorfall-Kennungen

                // Relevanz-Regeln für Segmentkennungen
                //  v6
                //  HKIDN, HKTAN (wenn leer, dann HKVVB; nicht zulässig für ProzessVariante 1 - nur für 2Schritt bzw. Problem bei 2Schritt)
                //  v7
                //  HKIDN, HKTAN, HKUEB (wenn leer, dann HKVVB)

                S.SetValue(Elements.TxSegmentKennung, SegKennung);

                // bei personalisierten Aufträgen muss der Leser oder Computer wissen, welches TAN-Medium verwendet werden soll.
                // Er muss das referenzierte Segment HITAN des entsprechenden Auftrages auswerten.
                // Deshalb fordert die Bank bei personalisierten Aufträgen - wenn der TAN-Auftrag alt ist, oder eine alte Prozessvariante implementiert
                // wird - die Erfassung des Kartennummernteils der Medienbezeichnung der chipTAN-Karte.

                if ((TANVerfahren.AnzAktTANMedien > 1) && (TANVerfahren.BezTANMediumErf))
                {
                    // Hier wird die Bezeichnung, die im HITAN-Segment angegeben war, wieder mitgegeben, bzw. das, was im BestätigenPanel eingegeben wurde.
                    S.SetValue(Elements.BezeichnungDesTanMediums, Globals.EntwerteString(zugang.TanMediumBezeichnung));
                }
                else if (TANVerfahren.Prozess == 1)
                {
                    // This fixed placeholder is sent as the order hash value for process variant
                    // 1.
                    S.SetValue(Elements.AuftragsHashwert, "@4@0000");
                    S.SetValue(Elements.TanEingabeErfolgt, "N");
                }
            }

            return S;
        }

        private static int GetHKTANVersion(MibelixBPD bpd, MibelixTANVerfahren verfahren)
        {

            // A value below 1 means the TAN method carries no version of its own, so the highest
            // version from the BPD is used instead.
            int version = verfahren.SegmentVersion;

            if (version < 1)
            {
                version = bpd.MaxTANVersion;
            }

            // Example: a BPD maximum of 5 still yields 6 here, so callers never see a version
            // below 6.
            if (version < 6)
            {
                // Manche Banken melden als höchste HKTAN-Version 5 zurück, in BPD
                // erwarten aber trotzdem HKTAN6 mit ein oder zwei Schritten.
                version = 6;
            }

            return version;
        }
    }
}
