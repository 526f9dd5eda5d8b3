/*
 * Keeps the single shared database connection for the process: Login opens it once from the path
 * the login dialog returns, and Db then hands it out until Close drops it.
 */
using System.IO;
using System.Windows;
using Mibelix.Banco.Login;
using Mibelix.Banco.Secure;
using Mibelix.Banco.Db;


namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Database-Klasse
    /// </summary>
    static internal class Database
	{
		static private Connection mDb = null;
        static public Connection Db
        {
            get { return mDb; }
        }

        static private void Close()
        {
            mDb.Close();
            mDb = null;
        }
		
		static public bool IsOpen
		{ get{ return mDb != null;}}

        /// <summary>
        /// Login Methode
        /// </summary>
        /// <returns>der Login war erfolgreich:true</returns>
        static public bool Login()
        {
            if (mDb == null)
            {
                MibelixLogin l = new MibelixLogin();
                int ok = 0;
                string pw = "";
                string sMsg = "";
                // sMsg is used as the database file path on success. A missing file, or a
                // connection whose State() is not 1, leaves mDb null, so IsOpen stays false and
                // the next Login shows the dialog again.
                if (l.Login(ref ok, ref pw, ref sMsg) == true)
                {
                    if (File.Exists(sMsg) == true)
                    {
                        mDb = clsSecure.OpenConnection(sMsg);
                        if (mDb.State() == 1) return true;
                        else mDb = null;
                    }
                }
            }
            else return true;
            return false;
        }
	}
}
