#nullable disable
namespace Mibelix.Banco.Send;

#nullable enable

/// <summary>
/// Names of the EBICS admin actions. The order gives each name its number, so inserting a member
/// moves the ones after it.
/// </summary>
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
    SigFile,
    ModifyAuth,
    // Names the main program (036 clsEbics, clsHbSubs) uses for the actions above.
    GetProtokoll = Protokoll,
    InitEbics = Einrichtung
}
