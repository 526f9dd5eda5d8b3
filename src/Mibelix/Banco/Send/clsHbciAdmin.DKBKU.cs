namespace Mibelix.Banco.Send
{
    static partial class clsHbciAdmin
    {
        /// <summary>DKBKU: institute-specific administrative order, sent like the other admin jobs.</summary>
        private static void DoDKBKU(RenneDor.clsAuftragsDaten Daten)
        {
            Log.Titel = "DKBKU";
            Log.Aktion("DKBKU senden");
            if (Global.Hb.SendAdmin(EvviDex.HbSendeModus.HbSMDKBKU, ref Daten))
                Global.Result = true;
            else Global.Hb.Fehler.Show();
        }
    }
}
