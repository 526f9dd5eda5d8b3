/*
 * Holds the last NetApi error as a code and a German message. Across the API, failed checks call
 * SetLastError, which picks the message for the code and appends an optional detail on a new line.
 * When RaiseError is set, it turns the error into an exception.
 */
using Mibelix.Banco.Db;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Mibelix.Banco.NetApi
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("D14CECD1-7718-4515-9E47-2FE5B57EEB4A")]
    public class clsError : IErrorHelper
    {
        public string Text { get; set; }
        public ErrCodes Code { get; set; }
        /// <summary>
        /// When true, every SetLastError throws after recording Code and Text, so COM callers get
        /// an exception instead of a false return.
        /// </summary>
        public bool RaiseError { get; set; }

        /// <summary>
        /// Codes missing from the switch keep the previous Text. NoRights needs Global.User set,
        /// since it reads the user name. Example: KeyInvalid with Param "abc" gives the key
        /// message, a line break and abc.
        /// </summary>
        internal void SetLastError(ErrCodes code, string Param = "")
        {
            Code = code;
            switch (code)
            {
                case ErrCodes.NoError:
                    Text = "kein Fehler";
                    break;
                case ErrCodes.AlreadyLoggedIn:
                    Text = "bereits eingeloggt";
                    break;
                case ErrCodes.NotLoggedIn:
                    Text = "nicht eingeloggt";
                    break;
                case ErrCodes.OpenDatabase:
                    Text = "Fehler beim Öffnen der Datenbank";
                    break;
                case ErrCodes.UserAbort:
                    Text = "Benutzer-Abbruch";
                    break;
                case ErrCodes.UserNotFound:
                    Text = "Benutzer nicht gefunden";
                    break;
                case ErrCodes.InvalidPassword:
                    Text = "Passwort ungültig";
                    break;
                case ErrCodes.NoRights:
                    Text = "Benutzer " + Global.User.UserName + " hat nicht das Recht, diese Funktion zu nutzen";
                    break;
                case ErrCodes.VersionInvalid:
                    Text = "ActiveX-Schnittstelle in dieser Version nicht verfügbar";
                    break;
                case ErrCodes.KeyInvalid:
                    Text = "Lizenz-Schlüssel ungültig";
                    break;
                case ErrCodes.FunctionInvalid:
                    Text = "Aufgerufene Funktion ist für diesen Lizenz-Schlüssel nicht freigeschaltet";
                    break;
                case ErrCodes.Unspecified:
                    Text = "Allgemeiner Fehler";
                    break;
            }

            if (Param != "")
                Text = Text + Environment.NewLine + Param;

            if (RaiseError)
                throw new Exception(Text);
        }
    }
}
