/*
 * Declares the COM automation surface of the banking API as dispatch-only interfaces and the enums
 * they exchange. IMibelixApiHelper is the root: it accepts a license key and permission checks,
 * and it exposes one sub-object each for accounts, online orders, transactions, the user and the
 * last error. The account and transaction helpers share one shape: a Read call, a Count, and
 * GetValue or GetInt looked up by row number and field name. Every interface carries a fixed Guid
 * and fixed DispIds, so late-bound clients see stable identities and member numbers.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Win32;
using Mibelix.Banco.Db;
using Mibelix.Banco.Secure;
using System.Security;

namespace Mibelix.Banco.NetApi
{
    #region Api
    /// <summary>
    /// The Guid is the interface identity that COM registration and clients bind to, so changing it
    /// makes this a different interface.
    /// </summary>
    [Guid("D0EBFF8D-8F74-4DAE-B229-3C06CE008181")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IMibelixApiHelper
    {
        /// <summary>
        /// Dispatch IDs are what IDispatch callers invoke by, so renumbering a member breaks
        /// clients that cached or compiled against the old ID.
        /// </summary>
        [DispId(1610743809)]
        bool SetLicenseKey(string Key);

        [DispId(1610743811)]
        clsKonten Konten { get; }

        [DispId(1610743812)]
        clsOnline Online { get; }

        [DispId(1610743813)]
        clsUmsatz Umsatz { get; }

        [DispId(1610743814)]
        clsUser User { get; }

        [DispId(1610743815)]
        clsError Error { get; }

        [DispId(1610743816)]
        string Version { get; }

        /// <summary>
        /// funct is a free string, so which names are accepted is decided by the implementing
        /// class.
        /// </summary>
        [DispId(1610743817)]
        bool IsAllowed(string funct);
    }

    public enum HbMedium
    {
        CHIP = 0,
        DISK = 1,
        NONE = 2
    }

    /// <summary>
    /// The explicit values leave gaps, for example 3 and 4 and 12 to 19, so COM clients that pass
    /// numbers depend on each member keeping its exact value.
    /// </summary>
    public enum HbSecModus
    {
        RDH = 0,
        DDV = 1,
        HBCI_PIN_TAN = 2,
        RDH_3 = 5,
        RDH_5 = 6,
        RDH_2 = 7,
        RDH_7 = 8,
        RDH_9 = 9,
        OFFLINE = 10,
        RDH_10 = 11,
        RAH_7 = 20,
        RAH_9 = 21,
        RAH_10 = 22,
        EBICS = 30,
        PAYPAL = 40,
        SSC_DKB = 100,
        SSC = 101
    }

    /// <summary>
    /// Each value is a distinct power of two, so permissions combine with bitwise OR; for example
    /// Konten plus OnlineSaldo is 1 + 8 = 9, and None (0) means no function.
    /// </summary>
    internal enum enFunctions
    {
        None = 0,
        Konten = 1,
        UmsDB = 2,
        OnlineUms = 4,
        OnlineSaldo = 8,
        Ueberweisung = 16,
        Ausland = 32,
        BasisLas = 64,
        FirmenLas = 128,
        Cor1Las = 256,
        SammelUeberweisung = 512,
        SammelLastschrift = 1024
    }
    #endregion

    #region Error

    [Guid("1B97E8FC-10BD-4868-B96A-0750AA788BEF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IErrorHelper
    {
        [DispId(1610743808)]
        string Text { get; set; }

        [DispId(1610743809)]
        ErrCodes Code { get; set; }
    }

    /// <summary>
    /// Members without an explicit value count up from NoError, so NotLoggedIn is 1 and
    /// VersionInvalid is 10; Unspecified is pinned at 11, and inserting a member before it would
    /// collide with that value.
    /// </summary>
    public enum ErrCodes
    {
        NoError = 0,
        NotLoggedIn,
        UserAbort,
        AlreadyLoggedIn,
        UserNotFound,
        InvalidPassword,
        OpenDatabase,
        NoRights,
        FunctionInvalid,
        KeyInvalid,
        VersionInvalid,
        Unspecified = 11
    }
    #endregion

    #region Konten
    [Guid("42EC2E95-34F7-4D51-86B4-F21479A70C9C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IKontenHelper
    {
        [DispId(1610743808)]
        int Count { get; }

        [DispId(1610743809)]
        bool Read();

        [DispId(1610743810)]
        string GetValue(int Nr, string value);

        [DispId(1610743811)]
        int GetInt(int Nr, string value);
    }

    /// <summary>
    /// The types are bit flags, so an account filter can combine several of them; Alle is 16777215,
    /// which is 2^24 - 1, and it sets every one of the low 24 bits, including unnamed ones.
    /// </summary>
    public enum mibelixKontoTyp
    {
        None = 0,
        Normal = 1,
        Offline = 2,
        Depot = 4,
        DepotOffline = 8,
        Geldkarte = 16,
        Rechnung = 32,
        PayPal = 64,
        Bauspar = 128,
        eBicsKey = 2048,
        Alle = 16777215
    }
    #endregion

    #region Order
    [Guid("A62CD6A1-E0B4-46EF-A33C-344089E1576B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IAuftragHelper
    {
        [DispId(1610743808)]
        bool SaldoAbruf();

        /// <summary>
        /// Both dates default to an empty string, so late-bound callers may omit them; how an empty
        /// bound is read is up to the implementation.
        /// </summary>
        [DispId(1610743809)]
        bool UmsatzAbruf(string VonDatum = "", string BisDatum = "");

        [DispId(1610743810)]
        bool Zahlung(eZahlTyp Typ);

        [DispId(1610743811)]
        string MT940 { get; set; }
    }

    public enum eErrorElement
    {
        Betrag = 0,
        VWZ = 1,
        EmpfKonto = 2,
        EmpfBLZ = 3,
        TextSchl = 4,
        Waehrung = 5
    }

    public enum eSammelTyp
    {
        Ueberweisung = 0,
        BasisLast = 1,
        FirmenLast = 2,
        Cor1Last = 3
    }

    /// <summary>
    /// Status values are ordered integers, and GetStatus on IOnlineHelper returns a plain int, so
    /// callers compare against these numbers.
    /// </summary>
    public enum eStatus
    {
        Empty = 0,
        Ready = 1,
        Unsent = 2,
        Sent = 3,
        Error = 4,
        Warning = 5,
        Success = 6
    }

    public enum eZahlTyp
    {
        Ueberweisung = 0,
        BasisLastschrift = 1,
        FirmenLastschrift = 2,
        Cor1Lastschrift = 3,
        TerminUeberweisung = 4,
        Auslandsueberweisung = 5
    }
    #endregion

    #region Online
    [Guid("E0C0F6B2-61C1-43AD-B807-E5158DFA6E02")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IOnlineHelper
    {
        [DispId(1610743808)]
        clsAuftrag Add(int KontoID);

        [DispId(1610743809)]
        bool Init();

        /// <summary>
        /// DeleteUnsendRequests is passed as given, and its effect on queued orders is defined by
        /// the implementing class.
        /// </summary>
        [DispId(1610743810)]
        bool Send(bool DeleteUnsendRequests);

        [DispId(1610743811)]
        string MT940(int AuftragsID);

        [DispId(1610743812)]
        int GetStatus(int AuftragsID);
    }
    #endregion

    #region Umsatz   
    [Guid("CD0F3735-AEA5-43AC-85A0-AD9781E61A98")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IUmsatzHelper
    {
        [DispId(1610743808)]
        int Count { get; }

        [DispId(1610743809)]
        bool Read(int KontoID, string VonDatum = "", string BisDatum = "");

        [DispId(1610743810)]
        string GetValue(int Nr, string value);

        [DispId(1610743811)]
        int GetInt(int Nr, string value);
    }
    #endregion

    #region Login
    [Guid("E6A21892-D88F-4A54-B9A4-757E0B1C67F5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IUserHelper
    {
        /// <summary>
        /// UserID and UserName are by-ref so the call can hand values back to a COM caller;
        /// Password defaults to an empty string.
        /// </summary>
        [DispId(1610743808)]
        bool Login(ref int UserID, ref string UserName, string Password = "");

        [DispId(1610743809)]
        void Logout();

        [DispId(1610743810)]
        bool IsLoggedIn { get; }

        [DispId(1610743811)]
        string DbPath { get; }
    }
    #endregion
}
