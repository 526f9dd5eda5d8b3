/*
 * Selectors for _clsBPD.GetValue, each passed to the COM object as its integer value. The 53
 * members cover every number from 0 to 52 exactly once, though they are declared out of numeric
 * order. Only the explicit values matter: reordering the lines changes nothing, while changing a
 * number changes which value is requested.
 */
using System;
using System.Runtime.InteropServices;

#nullable disable
namespace DrateNia;

#nullable enable

/// <summary>
/// TypeIdentifier marks this as an embedded interop type matched by the scope GUID and the name
/// given here, so DrateNia.enBPDValues must stay as written for type equivalence.
/// </summary>
[TypeIdentifier("98949734-3ba8-4902-b5b0-c96f976d64f5", "DrateNia.enBPDValues")]
[Guid("181B484D-1393-49CA-AC61-C6F32895599D")]
public enum enBPDValues
{
  mibelixBPDVersion = 0,
  mibelixBPDBankName = 1,
  mibelixBPDHBCIVersionen = 2,
  mibelixBPDSicherheit = 39, // 0x00000027
  mibelixBPDGVs = 3,
  mibelixBPDMaxVWZZeilen = 4,
  mibelixBPDTextSchl = 5,
  mibelixBPDMinVorlaufZeit = 6,
  mibelixBPDMaxVorlaufZeit = 7,
  mibelixBPDTurnusMonat = 8,
  mibelixBPDTageProMonat = 9,
  mibelixBPDTurnusWoche = 10, // 0x0000000A
  mibelixBPDTageProWoche = 11, // 0x0000000B
  /// <summary>
  /// The values 12 to 19 skipped above are declared further down, starting with
  /// mibelixBPDUmsTageGesp.
  /// </summary>
  mibelixBPDDANErstmals = 20, // 0x00000014
  mibelixBPDDANTextschl = 21, // 0x00000015
  mibelixBPDDANTurnus = 22, // 0x00000016
  mibelixBPDDANZeiteinheit = 23, // 0x00000017
  mibelixBPDUmsTageGesp = 12, // 0x0000000C
  mibelixBPDMaxLen = 13, // 0x0000000D
  mibelixBPDQuittung = 33, // 0x00000021
  mibelixBPDAOMIBANSupport = 14, // 0x0000000E
  mibelixBPDLaender = 15, // 0x0000000F
  mibelixBPDPINGVs = 16, // 0x00000010
  mibelixBPDPINMinLen = 17, // 0x00000011
  mibelixBPDPINMaxLen = 18, // 0x00000012
  mibelixBPDTANMaxLen = 19, // 0x00000013
  mibelixBPDTANHashVerf = 24, // 0x00000018
  mibelixBPDEingabeKartennr = 42, // 0x0000002A
  mibelixBPDEingKartenFolge = 43, // 0x0000002B
  mibelixBPDBenutzer = 37, // 0x00000025
  mibelixBPDKundenID = 38, // 0x00000026
  mibelixBPDTANVersion = 31, // 0x0000001F
  mibelixBPDBoersen = 25, // 0x00000019
  mibelixBPDTelefonPflicht = 27, // 0x0000001B
  mibelixBPDLimitArten = 28, // 0x0000001C
  mibelixBPDOrderArten = 29, // 0x0000001D
  mibelixBPDZeitLimits = 30, // 0x0000001E
  mibelixBPDKontoPflicht = 34, // 0x00000022
  mibelixBPDKategorien = 35, // 0x00000023
  mibelixBPDProvider = 36, // 0x00000024
  mibelixBPDDescriptor = 41, // 0x00000029
  mibelixBPDModus = 26, // 0x0000001A
  mibelixBPDFormat = 32, // 0x00000020
  mibelixBPDErlaubt = 40, // 0x00000028
  mibelixBPDNatKtoErlaubt = 44, // 0x0000002C
  mibelixBPDZeitraum = 45, // 0x0000002D
  mibelixBPDMinVorlaufRCUR = 46, // 0x0000002E
  mibelixBPDMaxVorlaufRCUR = 47, // 0x0000002F
  mibelixBPDMinVorlaufFRST = 48, // 0x00000030
  mibelixBPDMaxVorlaufFRST = 49, // 0x00000031
  mibelixBPDMaxAnzahl = 50, // 0x00000032
  mibelixBPDCamt = 51, // 0x00000033
  mibelixBPDDTAZVHandbuch = 52, // 0x00000034
}
