/*
 * Embedded COM enum of send modes. The second block adds aliases that take the value of an
 * existing member instead of new numbers; for example, Konten, mibelixParameter and HbSMParam are
 * all 4.
 */
using System;
using System.Runtime.InteropServices;

#nullable disable
namespace EvviDex;

#nullable enable

[Guid("0DC8DDEA-2E43-417D-B2E5-9C349965E484")]
[TypeIdentifier("f743fff1-320d-48fa-8692-5a21f6cdcf75", "EvviDex.HbSendeModus")]
public enum HbSendeModus
{
  HbSMAuftrag = 0,
  HbSMHoleBankKeys = 1,
  HbSMSendKeys = 2,
  HbSMSync = 3,
  HbSMParam = 4,
  HbSMProtokoll = 5,
  HbSMBlockKeys = 6,
  HbSMChangePIN = 7,
  HbSMUnBlockPIN = 8,
  HbSMBurnTAN = 9,
  HbSMBlockTANList = 10,
  HbSMTANListFrei = 11,
  HbSMTANListGet = 12,
  HbSMBlockPIN = 13,
  HbSMTAB = 14,
  HbSMTSY = 15,
  HbSMTAZ = 16,
  HbSMAnonym = 20,
  HbSMAnonymKeys = 21,
  HbSMChangeKeys = 30,
  HbSMProfilwechsel = 31,
  HbSMLWB = 40,
  HbSMDSB = 41,
  HbSMDKBKU = 50,
  // The names the send code (027 clsHbciAdmin, clsFirstInit) uses for the same modes.
  Konten = HbSMParam,
  /// <summary>
  /// Because several names share one value, ToString and Enum.GetName may return any of them, so
  /// compare values rather than names.
  /// </summary>
  mibelixParameter = HbSMParam,
  mibelixSynchronisierung = HbSMSync,
  Schlues = HbSMSendKeys,
  mibelixNeueBankSchluessel = HbSMChangeKeys,
  mibelixBankSchlAdmin = HbSMHoleBankKeys,
  mibelixBankAdmSchlSichern = HbSMBlockKeys,
  PINAendern = HbSMChangePIN,
  /// <summary>
  /// This has the same value as PINAendern (7), so a switch cannot list both as separate cases.
  /// </summary>
  mibelixAktBankAdm = HbSMChangePIN,
  mibelixBankAdmPINSichAuf = HbSMUnBlockPIN,
  mibelixBankAdmPINSichern = HbSMBlockPIN,
  mibelixTANMediumListe = HbSMTAB,
  mibelixChipTAN2Step = HbSMTSY,
  mibelixVKA = HbSMAnonym,
  mibelixProfilWechsel = HbSMProfilwechsel,
  mibelixDeletedSEPADebits = HbSMDSB,
}
