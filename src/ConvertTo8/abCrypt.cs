using System;
using System.Windows;

/// <summary>
/// All members share this one MibelixConvert instance, created when the class is first used.
/// </summary>
public static class abCrypt
{  
    // Declare first the MibelixConvert8
    private static MibelixConvert8.MibelixConvert ac = new MibelixConvert8.MibelixConvert();
    
    // Standard function for crypting
    public static string Crypt(string Text, bool stdKey)
    {
        // Text is passed by ref, but only this method's copy can be reassigned, so the caller's
        // string never changes. Unlike in DeCrypt, exceptions reach the caller.
        return ac.ConvertEbics(36274, ref Text, stdKey);
    }

    public static string Crypt(string Text)
    {
        return Crypt(Text, false);
    }

    // Standard function for decrypting
    public static string DeCrypt(string Text)
    {
        return DeCrypt(Text, false);
    }

    public static string DeCrypt(string Text, bool stdKey)
    {
        try
        {
            return ac.ConvertEbics(94172, ref Text, stdKey);
        }
        catch (Exception e)
        {
            // On failure the caller gets "", the same result as decrypting an empty text.
            MessageBox.Show(e.ToString(), "Convert.DeCrypt");
            return "";
        }
    }

    private static string DoCrypt(int X, string Text, bool stdKey)
    {
        return ac.ConvertEbics(X, ref Text, stdKey);
    }

    // ExtractAndSetKey
    // ================
    public static bool ExtractAndSetKey(string Text)
    {
        string x = null;

        // The result is discarded, so this returns true whenever the call does not throw.
        x = ac.ConvertEbics(718293, ref Text, false);

        return true;
    }

    // Check if each 3rd place is filled with not empty string to see if pwd is stored
    public static bool PwdExists(string Text)
    {
        // The first 50 chars are reserved for crypting the pwd
        for (int i = 1; i < 51; i++)
        {
            // in the first 50 chars fill each 3rd one
            if (i % 3 == 0)
            {
                // check if place filled
                if (Text.Substring(i - 1, 1).Trim() != "")
                {
                    // yes
                    return true;
                }
            }
        }
        return false;
    }

    public static bool CheckPwdAndSetKey(string Text, string pwd)
    {
        // The key is set only after the stored password matches.
        if (ExtractAndCheckPwd(Text, pwd))
        {
            return ExtractAndSetKey(Text);
        }
        return false;
    }

    // check if the given pwd corresponds to at start stored pwd
    public static bool ExtractAndCheckPwd(string Text, string pwd)
    {
        if (ExtractPwd(Text) == pwd)
        {
            return true;
        }

        return false;
    }

    // Extract the stored pwd from (registry-) text
    public static string ExtractPwd(string Text)
    {
        // Reads the 16 characters at 1-based positions 3, 6, ..., 48. A Text shorter than 48
        // characters throws.
        string retVal = "";
        // The first 50 chars are reserved for crypting the pwd
        for (int i = 1; i < 51; i++)
        {
            // in the first 50 chars fill each 3rd one
            if (i % 3 == 0) retVal += Text.Substring(i - 1, 1);
        }
        // Trimming drops the blank padding, so a password with leading or trailing spaces never
        // matches.
        return retVal.Trim();
    }

    public static string HexToString(string sIn)
    {
        return ac.ConvertEbics(17, ref sIn, false);
    }

    public static bool SaveSaldo(int KontoID, string DbPath, string Saldo, string SaldoDatum)
    {
        return ac.SaveSaldo(KontoID, ref DbPath, ref Saldo, ref SaldoDatum);
    }

    public static bool SetAuftragStatus(int ID, string DbPath, int status, string ErrText)
    {
        return ac.SetAuftragStatus(ID, ref DbPath, status, ref ErrText);
    }

    // function for convert old to new db
    public static bool ConvertOldDb(string OldDb, string HbLeer, string LogFile, string PathFixData, string userName)
    {
        // Get the path from old db
        string OldFilePath = System.IO.Path.GetDirectoryName(OldDb);
        string OldFileName = System.IO.Path.GetFileName(OldDb);
        // Names of 4 characters or fewer return false without converting. Only ".dat" or ".DAT" is
        // replaced: "konto.dat" becomes "konto.alfdb8", but "konto.Dat" becomes
        // "konto.Dat.alfdb8".
        string NewFileName = OldFileName;

        // Convert filename
        if (!string.IsNullOrEmpty(OldFileName) && OldFileName.Length > 4)
        {
            if (OldFileName.EndsWith(".dat") || OldFileName.EndsWith(".DAT"))
            {
                NewFileName = OldFileName.Substring(0, OldFileName.Length - 4);
                NewFileName += ".alfdb8";
            }
            else
            {
                NewFileName = OldFileName + ".alfdb8";
            }

            // For new filename create the full path
            string NewDb = System.IO.Path.Combine(OldFilePath, NewFileName);

            // Convert the db
            return ac.ConvertDb(ref OldDb, ref NewDb, ref HbLeer, ref LogFile, ref PathFixData, ref userName);
        }
        else return false;
    }

    // function for convert old license file to new one
    public static void ConvertLicenseFile(string OldFile, string NewFile)
    {
        // A null or empty path on either side returns without doing anything.
        if (!string.IsNullOrEmpty(OldFile) && !string.IsNullOrEmpty(NewFile))
        {
            // Read old license file
            string oldLic = ac.ConvertEbics(18, ref OldFile, false);

            // An empty read leaves NewFile untouched. The local ac below shadows the static field.
            if (string.IsNullOrEmpty(oldLic))
            {
                // File does not contain any data
                return;
            }
            else
            {
                // Call Base DLL 
                Mibelix.Banco.Comm.GardaRia ac = new Mibelix.Banco.Comm.GardaRia();

                // Convert
                ac.ConvertFile(oldLic, NewFile);
                return;
            }
        }
    }
}
