/*
 * Describes one bank account through settable properties: its bank, balances, limits and permitted
 * business transactions. From the permitted transactions it works out whether the account counts
 * as online, as usable for collective orders, or as usable for payments. SecModus decides which
 * list is checked: EBICS checks the order types in EbicsOrders through EbicsOrderErlaubt, and
 * every other mode checks the transaction codes in GVs through GVErlaubt. Both are plain substring
 * searches. Global and clsUmsatz read the number, bank code, currency, IBAN, BIC and holder from
 * instances they get through Konten.ItemByKontoID.
 */
using System;
using System.Windows.Forms;
using Mibelix.Banco.Secure;
using Mibelix.Banco.Db;
using Mibelix.Banco.Send;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Login;
using System.Runtime.Remoting.Messaging;

namespace Mibelix.Banco.NetApi
{
  public class MibelixKontoDaten
  {

    public int UmsZeitraum;

    public MibelixKontoDaten() { }

    /// <summary>
    /// Sets only the number, the name and the ID; the other string properties stay null, so
    /// GVErlaubt and EbicsOrderErlaubt need GVs or EbicsOrders to be set before they are called.
    /// </summary>
    public MibelixKontoDaten(string kontoNummer, string kontoName, int kontoId)
    {
      KontoNummer = kontoNummer;
      KontoName = kontoName;
      KontoID = kontoId;
    }

    public string KontoNummer { get; set; }
    public string KontoWährung { get; set; }
    public string BLZ_Konto { get; set; }
    public string BLZ_Bank { get; set; }
    public string UnterKonto { get; set; }
    public string BankName { get; set; }
    public string Benutzer { get; set; }
    public string KontoName { get; set; }
    public string UmsStand { get; set; }
    public string SaldoStand { get; set; }
    public string SaldoAbruf { get; set; }
    public string Saldo { get; set; }
    public string SaldoZeit { get; set; }
    public string KontoMin { get; set; }
    public string KontoMax { get; set; }
    public string AnlageGrenze { get; set; }
    public int OnlineModus { get; set; }
    public int BankFlags { get; set; }
    public int KontoFlags { get; set; }
    public int BankID { get; set; }
    public int KontoID { get; set; }
    public int Gruppe { get; set; }
    public string KundenID { get; set; }
    public string GVs { get; set; }
    public string Inhaber { get; set; }
    public bool NurErlaubteGVs { get; set; }
    public int HBCIVersion { get; set; }
    public string BPD { get; set; }
    public string Icon { get; set; }
    public mibelixKontoTyp KontoTyp { get; set; }
    public string LimitArt { get; set; }
    public string LimitBetrag { get; set; }
    public string Medien { get; set; }
    public string IBAN { get; set; }
    public string BIC { get; set; }
    public string Strasse { get; set; }
    public string Ort { get; set; }
    public string EbicsOrders { get; set; }
    public HbSecModus SecModus { get; set; }

    public string ApiPassword { get; set; }
    public string ApiKey { get; set; }

    /// <summary>
    /// A substring search, so a code also matches when it appears inside a longer entry of GVs; GVs
    /// must not be null.
    /// </summary>
    public bool GVErlaubt(string GV)
    {
      int iRes = GVs.IndexOf(GV);
      if (iRes > -1) return true;
      else return false;
    }

    /// <summary>
    /// The same substring test on EbicsOrders, e.g. "AZVCCT" contains "CCT" and so allows it.
    /// </summary>
    public bool EbicsOrderErlaubt(string order)
    {

      int iRes = EbicsOrders.IndexOf(order);

      if (iRes > -1) return true;
      else return false;

    }

    /// <summary>
    /// True only for the types Normal, Depot, PayPal, Bauspar and eBicsKey; every other KontoTyp
    /// counts as not online.
    /// </summary>
    public bool IsOnlineKonto
    {
      get
      {
        if (KontoTyp == mibelixKontoTyp.Normal || KontoTyp == mibelixKontoTyp.Depot || KontoTyp == mibelixKontoTyp.PayPal
          || KontoTyp == mibelixKontoTyp.Bauspar || KontoTyp == mibelixKontoTyp.eBicsKey)
          return true;
        else return false;
      }
    }

    /// <summary>
    /// Under EBICS, a null or empty order list allows everything; otherwise CCT or CDD is required.
    /// In any other SecModus, one of the five listed codes must appear in GVs.
    /// </summary>
    public bool IsSammelKonto
    {
      get
      {

        if (SecModus == HbSecModus.EBICS)
        {

          if (string.IsNullOrEmpty(EbicsOrders))
          {
            return true;
          }
          else
          {
            if (EbicsOrderErlaubt("CCT") || EbicsOrderErlaubt("CDD"))
            {
              return true;
            } else return false;
          }

        }
        else
        {

          if (
            GVErlaubt("HKBME") == true || GVErlaubt("HKCCM") == true ||
            GVErlaubt("HKCME") == true || GVErlaubt("HKDMC") == true ||
            GVErlaubt("HKDME") == true
          )
          {
            return true;
          } else
          {
            return false;
          }

        }

      }
    }

    /// <summary>
    /// Works like IsSammelKonto, but under EBICS it also accepts AZV. Outside EBICS, any one of the
    /// four transfer codes or the four debit codes is enough, and both groups give true.
    /// </summary>
    public bool IsZahlKonto
    {
      get
      {

        if (SecModus == HbSecModus.EBICS)
        {

          if (string.IsNullOrEmpty(EbicsOrders))
          {
            return true;
          }
          else
          {
            if (EbicsOrderErlaubt("AZV") || EbicsOrderErlaubt("CCT") || EbicsOrderErlaubt("CDD"))
            {
              return true;
            }
            else return false;
          }

        }
        else
        {

          if (
            GVErlaubt("HKCCS") == true || GVErlaubt("HKUMB") == true ||
            GVErlaubt("HKCUM") == true || GVErlaubt("HKAOM") == true
          )
          {
            return true;
          }
          else if (
            GVErlaubt("HKDSE") == true || GVErlaubt("HKDME") == true ||
            GVErlaubt("HKBSE") == true || GVErlaubt("HKBME") == true
          )
          {
            return true;
          }
          else
          {
            return false;
          }

        }

      }

    }

    /// <summary>
    /// Falls back to the account number when KontoName is null or empty.
    /// </summary>
    public override string ToString()
    {

      if (String.IsNullOrEmpty(KontoName)) return KontoNummer;
      else return KontoName;

    }

  }
}
