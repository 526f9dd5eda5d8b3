/*
 * Eight actions with implicit values 0 to 7, followed by aliases that take the value of their
 * target; for example, ebInis equals Einrichtung (2). A switch with cases for two aliases of the
 * same value would not compile.
 */
#nullable disable
namespace Mibelix.Banco.Send;

#nullable enable

public enum EbicsAdm
{
    BankKeys,
    ChangePIN,
    Einrichtung,
    GetKeyAndSync,
    Protokoll,
    Sync,
    PrintIni,
    UpgradeKeys,
    // The names the main program (036) uses for the actions above.
    InitEbics = Einrichtung,
    einFirstInit = Einrichtung,
    ebInis = Einrichtung,
    Keys = BankKeys,
    Query_Bankkeys = BankKeys,
    KeyResync = GetKeyAndSync,
    Query_Bankkeys_Sync = GetKeyAndSync,
    Query_Bankkeys_Sync4 = GetKeyAndSync,
    GetProtokoll = Protokoll,
    GetProtokol = Protokoll,
    DLProt = Protokoll,
    SigFile = PrintIni,
    ModifyAuth = UpgradeKeys
}
