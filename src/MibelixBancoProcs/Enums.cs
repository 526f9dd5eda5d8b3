using System;

namespace Mibelix.Banco.Procs
{
    public static class MibelixConst
    {
        /// <summary>The lowest 24 bits set: every account type (mibelixKontoTyp.Alle).</summary>
        public const int All24Bit = 0xFFFFFF;
    }

    /// <summary>Values of Aufträge.Typ: an order still to send, and one that was sent.</summary>
    public static class Auftr
    {
        public const int ciAuftrag = 0;
        public const int ciAltAuftrag = 1;
    }

    /// <summary>
    /// Account type as stored in Konten.KontoTyp. The types are bit flags, so a filter of several
    /// types is tested with a bitwise AND; the first ten values are those of the NetApi (008).
    /// The parts name the same type in several ways: every name of a line has the value of the
    /// first one.
    /// </summary>
    [Flags]
    public enum mibelixKontoTyp
    {
        None = 0, Unbekannt = 0,
        // online giro account
        Normal = 1, KTO_ONLINE = 1, Online = 1, Giro = 1, Girokonto = 1, kteGirokonto = 1, mibelixGiro = 1,
        atGiro = 1, pkGiro = 1, eGiro = 1, Zahl = 1, mibelixVerb = 1, arActive = 1, Einzug = 1, ktLast = 1,
        // account without online access, kept by hand
        Offline = 2, KTO_OFFLINE = 2, OfflineKonto = 2, ktyp_offline = 2, offLine = 2, mibelixKontoOffline = 2,
        Manuell = 2, Kasse = 2, BankCash = 2,
        // online securities account; with the giro bit an online account with depot
        Depot = 4, KTO_DEPOT = 4, Wertpapier = 4, Wertpapierdepot = 4, kteDepot = 4, hbciDepot = 4, mibelixDepot = 4,
        K_Depot = 4, ktyp_wertpapier = 4, wertpapier = 4, Brokage = 4, mibelixKonto_Depot = 4,
        KTO_ONLINE_DEPOT = 5, GiroWP = 5,
        // offline securities account
        DepotOffline = 8, KTO_OFFDEPOT = 8, OfflineDepot = 8, OfflineWP = 8, mibelixSledo = 8, offlineBPD = 8,
        // cash/debit card
        Geldkarte = 16, Zahlkarte = 16, DC = 16, DravilinCard = 16, AbbuchungsCard = 16,
        // invoice account
        Rechnung = 32, mari = 32, Factoring = 32, Brief = 32,
        PayPal = 64, KTO_PAYPAL = 64, Paypal = 64, paypal = 64, PayPalAccount = 64, mibelixKontoPayPal = 64,
        Bauspar = 128, Bausparvertrag = 128, alfsSpar = 128,
        // credit card
        KTO_KREDITKARTE = 256, Kreditkarte = 256, CreditCard = 256, eCredit = 256, eGiroCredit = 256, eVis = 256,
        mibelixVisa = 256,
        // Sammelaufträge.Typ of the batch orders the bank holds (027 clsDb.WriteSammelBestandToDb writes them, 036 FrmSammelBestand lists them)
        atMaster = 10,
        // account in a foreign currency / at a foreign institute
        KTO_FOREIGN = 512, Fremd = 512, Currency = 512,
        // other online accounts: savings, call money, fixed term, loans
        KTO_ONLINE_SONST = 1024, Spar = 1024, SparKonto = 1024, SparBrief = 1024, Tagesgeld = 1024, Kredit = 1024,
        mibelixSparen = 1024, ktyp_Termin = 1024, ktyp_Framo = 1024, ktyp_Dauerauftrag = 1024,
        // EBICS access
        eBicsKey = 2048,
        // the collective entry "all accounts" of the lists
        SammelAlle = 4096, mibelixSammel = 4096,
        OnlineKonten = Normal | Depot | PayPal | Bauspar | KTO_ONLINE_SONST | eBicsKey,
        Alle = MibelixConst.All24Bit, mibelixKontoTypen = Alle
    }

    /// <summary>
    /// Security procedure of a bank access, as stored in BankDaten.SicherheitsModus. The numbers are
    /// those of the banking engine (EvviDex.HbSecModus); every name of a line has the value of the first.
    /// </summary>
    public enum HbSecModus
    {
        NotSet = -1,
        RDH = 0, HB_RDH = 0, Rdh1 = 0, RdhRdh1 = 0, HB_MODUS_RDH = 0,
        DDV = 1, Ddv = 1, HBCIChip = 1, HB_MODUS_RBA = 1,
        PinTan = 2, HB_HBCI_PIN_TAN = 2, HttpsPinTan = 2, HBCIPinTan = 2, PINTAN = 2, HB_MODUS_PINTAN = 2,
        mode_PINTAN = 2, mode_PIN = 2, HHD = 2, HKTAN = 2, chipGenTAN = 2,
        HB_FINTS_PIN_TAN = 3,
        HB_BTX_PIN_TAN = 4,
        Rdh3 = 5, HB_RDH_3 = 5, RdhRdh3 = 5,
        Rdh5 = 6, HB_RDH_5 = 6, RdhRdh5 = 6,
        Rdh2 = 7, HB_RDH_2 = 7, RdhRdh2 = 7, HB_MODUS_RDH_2_2 = 7,
        Rdh7 = 8, HB_RDH_7 = 8, RdhRdh7 = 8,
        Rdh9 = 9, HB_RDH_9 = 9, RdhRdh9 = 9,
        SEC_NONE = 10, HB_OFFLINE = 10, mode_300 = 10,
        Rdh10 = 11, HB_RDH_10 = 11, RdhRdh10 = 11, HB_MODUS_RDH_10 = 11, HB_MODUS_RDH_10_2 = 11,
        Rah7 = 20, HB_RAH_7 = 20, RdhRah7 = 20, HB_MODUS_RAH_7 = 20, HB_MODUS_RAH = 20, HB_MODUS_RAH_6 = 20,
        Rah9 = 21, HB_RAH_9 = 21, RdhRah9 = 21,
        Rah10 = 22, HB_RAH_10 = 22, RdhRah10 = 22, HB_MODUS_RAH_10 = 22, HB_MODUS_RAH_10_2 = 22,
        EBICS = 30, Ebics = 30, SEC_EBICS = 30, EbicsModus = 30, EbicsT = 30, mode_EBICS = 30, EBICS_27 = 30,
        EBICS_PPUPC = 30,
        PayPal = 40, SEC_PAYPAL = 40,
        SEC_SSCDKB = 100, SSC_DKB = 100, SCREENSCRAPEINCL_KK = 100, hbSecRdhMedium = 100,
        SEC_SSC = 101, SSC = 101, SSCSec = 101, SCREENSCRAPEPIN_TAN = 101
    }

    /// <summary>
    /// Security medium of a bank access (BankDaten.Sicherheitsmedium), numbered as in the banking
    /// engine (EvviDex.HbMedium): chip card 0, key file 1, none (PIN/TAN, PayPal) 2.
    /// </summary>
    public enum HbMedium
    {
        HB_CHIP = 0, Chip = 0, ChipKarte = 0, Chipcard = 0, Chipkarte = 0, HBCICHIPPKW = 0, EBICSCHIPPKW = 0, htmKeyCard = 0,
        HB_DISK = 1, Datei = 1, DateiRdh = 1, File = 1, DiskFlat = 1, HBCIDATEI = 1, EBICSSIGDATEI = 1, htmKeyFile = 1,
        ntmKeyFileUSB = 1, Cryptkeys = 1, Directory = 1, CharmaxDir = 1,
        HB_NONE = 2, PinTan = 2, HttpsPinTan = 2, DateiPinTan = 2, PinTanFlickercode = 2, mibelixMedPayPal = 2
    }
}
