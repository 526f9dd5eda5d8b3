/*
 * Defines the status, request, result and error codes used by the licence communication code, plus
 * a salutation list. Several enums give extra names to existing values, so each alias equals its
 * target and a switch cannot list both. ToString on such a value returns one of its names.
 * gardaRiaState values are numbered so that callers can test for registration with State >=
 * RegBasis.
 */
namespace Mibelix.Banco.Comm
{
	public enum gardaRiaState
	{
		NotStarted = 0,
		TestStarted = 1,
		TestOver = 2,
		Payed = 3,
		Blocked = 4,
		NewInstall = 5,
		/// <summary>
		/// Registered tiers rise 10, 15, 20, 30, 35, and comparisons such as State &gt;= RegBasis
		/// depend on that order; EbicsModul at -1 ranks below every other state.
		/// </summary>
		RegBasis = 10,
		RegEasy = 15,
		RegSpezial = 20,
		RegProfi = 30,
		RegBusiness = 35,
		EbicsModul = -1,
		// Names the callers use for the same states
		NichtRegistriert = NotStarted, Leer = NotStarted, MIBELIX_UNFREI = NotStarted, kein = NotStarted, OFFLINE = NotStarted, Unbekannt = NotStarted,
		GratisTest = TestStarted, ZugangOK = TestStarted,
		Fehler = TestOver, MIBELIX_TESTUNFREI = TestOver, einStatus = TestOver,
		/// <summary>
		/// At 6 and 9 these two stay below RegBasis (10), so a &gt;= RegBasis check counts them as
		/// unregistered.
		/// </summary>
		Testseriennummer = 6,
		KostenlosAlles = 9,
		Basis2067 = RegBasis, NeuBasis = RegBasis, Easy = RegBasis, Basiskundenummer = RegBasis, gardaRiaFreischalt = RegBasis,
		MIBELIX_FREISCHALT = RegBasis, imported = RegBasis, mibelixUplTest = RegBasis,
		FullKonten = RegEasy,
		Profi = RegSpezial, mibelixDlDBUpd = RegSpezial,
		Home = RegProfi,
		HomeU = RegBusiness,
	}

	public enum gardaRiaAnrede
	{
		Herr = 0,
		Frau = 1,
		Firma = 2,
		Institut = 3
	}

	public enum gardaRiaKennungen
	{
		AICHK = 0,
		AIDAT = 1,
		AIDSG = 2,
		AIERR = 3,
		AIGET = 4,
		AINEW = 5,
		AIOLD = 6,
		AIPAY = 7,
		AIPDT = 8,
		AIPIC = 9,
		AIRMG = 10,
		AISTP = 11,
		AIUSR = 12,
		AIWPK = 13,
		AKCHK = 14,
		AKDAT = 15,
		AKPDT = 16,
		AKPIC = 17,
		AKSPT = 18
	}


	public enum gardaRiaModus
	{
		None = 0,
		SendUserData = 1,
		GetNew = 2,
		GetFile = 3,
		GetDate = 4,
		CheckUser = 5,
		Pay = 6,
		CheckNew = 7,
		ChangeUser = 8,
		PayData = 9,
		RegData = 10,
		WPK = 11,
		NewWPK = 12,
		TGA = 13,
		FGA = 14,
		GetAllWPK = 15,
		SendLog = 16,
		PWD = 17,
		Support = 18,
		DSG = 19,
		mibelixCheckComm = CheckNew, mibelixCheckPay = Pay, mibelixSendUserData = SendUserData,
		AlleInfo_1 = GetAllWPK, AlleInfo_2 = NewWPK, AlleInfo_3 = TGA, AlleInfo_4 = FGA, cmmStockQuotes = NewWPK
	}

	public enum gardaRiaResult
	{
		Undefined = 0,
		Success = 1,
		Error = 2,
		/// <summary>
		/// Ok and NewPay both equal Success, so a result compared against any of the three names
		/// matches the same value.
		/// </summary>
		Ok = Success, NewPay = Success
	}

	public enum gardaRiaFehler
	{
		NoError = 0,
		NoConnection = 1,
		Other = 2,
		NoBankLicence = 3,
		NotRegistered = 4,
		KundeNotFound = 5,
		KundeExists = 6,
		NotPayed = 7,
		Disconnect = 8,
		KundeNichtFreigeschaltet = 9041,
		Success = 10,
		KundeOldVersion = 20,
		AktieNichtGefunden = 30,
		Critical = 999
	}

	public enum gardaRiaDSG
	{
		CheckState = 0,
		Zustimmung = 1,
		Widerruf = 2
	}
}
