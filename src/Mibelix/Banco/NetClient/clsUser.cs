/*
 * Wraps MibelixLogin to log a user in once and keep the returned user ID, name and home path.
 * Login first switches the current directory to the root path given to the constructor. It then
 * creates the login object and, on success, copies its ref results into the properties. Later
 * calls return true at once until Logout clears the flag.
 */
using Mibelix.Banco.Login;
using System;

namespace Mibelix.Banco.NetClient {
    /// <summary>
    /// Holds the identity returned by MibelixLogin after a successful login.
    /// </summary>
    public class clsUser {

        #region Properties

        public String UserName {
            get;
            set;
        }

        public String Pfad {
            get;
            set;
        }

        public int UserID {
            get;
            set;
        }
        #endregion Properties
        MibelixLogin login;
        bool mbLoggedIn = false;
        private String gsPathBanCoRoot = "";

        /// <summary>
        /// Konstruktor
        /// </summary>
        public clsUser(string BanCoPath) { 
            this.gsPathBanCoRoot = BanCoPath; 
        }
        /// <summary>
        /// Einloggen, wenn nicht schon eingeloggt
        /// </summary>
        public bool Login(out string log) {
            // log gathers step markers and any exception message so the caller can see how far the
            // attempt got; it is reset on every call.
            log = "";
            if (mbLoggedIn == true)
                return true;
            else {
                try {
                    bool lb_login = false;
                    // The current UserID is passed in as the starting value of the ref argument.
                    int userID_int = this.UserID;
                    String userName_int = "";
                    String home_int = "";

                    // Sets the process-wide current directory before MibelixLogin is created. This
                    // affects relative paths everywhere in the process.
                    System.IO.Directory.SetCurrentDirectory(gsPathBanCoRoot);
                    log += " Login Start ";
                    this.login = new MibelixLogin();
                    log += " LoginUser";
                    if (login.Login(ref userID_int, ref userName_int, ref home_int)) {
                        this.UserID = userID_int;
                        this.Pfad = home_int;
                        this.UserName = userName_int;
                        lb_login = true;
                        mbLoggedIn = true;
                    }
                    return lb_login;
                } catch (Exception ex) {
                    log += "\n Fehler: " + ex.Message;
                    return false;
                }
            }
        }
        /// <summary>
        /// login is only created inside Login, so Logout must follow a Login call that got past
        /// creating the object.
        /// </summary>
        public void Logout() {
            this.login.Disconnect();
            mbLoggedIn = false;
        }
        
    }
}
