/*
 * Writes timestamped lines to the file named by PathLog: StartLog truncates the file with a first
 * entry and DoLog appends to it. Each call opens and closes the file, and both do nothing while
 * PathLog is null or empty.
 */
using System.IO;

namespace Mibelix.Banco.Update
{
    public static class Subs
    {
        public static string PathLog = "";


        public static void DoLog(string Text)
        {
            if (PathLog != null && PathLog.Length > 0)
            {
                using (StreamWriter sw = new StreamWriter(PathLog, true))
                {
                    sw.WriteLine(System.DateTime.Now.ToString() + ": " + Text);
                }
            }
        }


        public static void StartLog(string Text)
        {
            if (PathLog != null && PathLog.Length > 0)
            {
                using (StreamWriter sw = new StreamWriter(PathLog, false))
                {
                    sw.WriteLine(System.DateTime.Now.ToString() + ": " + Text);
                }
            }
        }
    }
}
