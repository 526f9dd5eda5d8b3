/*
 * Writes timestamped text lines to a log file whose path is held in the shared static PathLog.
 * StartLog overwrites the file to begin a new log, and DoLog appends to it afterwards. Both do
 * nothing while PathLog is null or empty, and both swallow every exception so that logging
 * failures never reach callers.
 */
using System;
using System.IO;

namespace Mibelix.Banco.Reminder
{

    // Subs
    public static class Subs
    {

        /// <summary>
        /// The empty default keeps logging off until a caller assigns a path.
        /// </summary>
        static public string PathLog = "";

        // ***************************************** 
        // Scrive detene del file di log
        // ***************************************** 

        static public void DoLog(System.String Text)
        {
            try
            {
                if (PathLog != null && PathLog.Length > 0)
                {
                    // Append mode creates the file if it is missing, and the using block closes it
                    // after each line.
                    using (StreamWriter m_Stream = new StreamWriter(PathLog, true))
                    {
                        // The timestamp uses the current culture's default date and time format.
                        m_Stream.WriteLine( System.DateTime.Now.ToString() + ": " + Text);
                    }
                }
            }
            catch { }
        }

        // ***************************************** 
        // Parte il file di log
        // ***************************************** 

        static public void StartLog(string Text)
        {

            try
            {

                // *** Stream ***
                if (PathLog != null && PathLog.Length > 0)
                {
                    // Passing false truncates any existing log before the first line is written.
                    using (StreamWriter m_Stream = new StreamWriter(PathLog, false))
                    {
                        m_Stream.WriteLine( System.DateTime.Now.ToString() + ": " + Text);
                    }
                }

            }
            catch { }



            // *** Fine ****

        }



    }

}
