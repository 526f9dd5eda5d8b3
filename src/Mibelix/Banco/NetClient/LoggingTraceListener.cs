/*
 * Collects every Trace/Debug write in an in-memory string, each with a timestamp, which GetTrace
 * returns. Write and Fail only buffer and add no line break. WriteLine ends the entry with CRLF
 * and also appends it to mLogFile when that path is non-empty.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Mibelix.Banco.NetClient
{
    /// <summary>
    /// event-Aufruf für Trace/Debug.WriteLine einfügen
    /// </summary>
    public class LoggingTraceListener : TraceListener
    {
        public event WriteLineEventHandler WriteLineEvent;
        private string mLog = "";
        private string mLogFile = "";

        public LoggingTraceListener()
        {
        }
        public string GetTrace()
        {
            return mLog;
        }
        public override void Fail(string message)
        {
            mLog = mLog + DateTime.Now.ToString() + ": " + message;
        }
        public override void Write(string message)
        {
            mLog = mLog + DateTime.Now.ToString() + ": " + message;
        }
        public override void WriteLine(string message)
        {
            // The catch wraps both buffering and the file write, so a locked or unreachable log
            // file does not escape from a trace call.
            try
            {
                mLog = mLog + DateTime.Now.ToString() + ": " + message + "\r\n";
                if(!string.IsNullOrEmpty(mLogFile))
                {
                    using(StreamWriter w = new StreamWriter(mLogFile, true))
                    {
                        w.WriteLine(DateTime.Now.ToString() + ": " + message);
                    }
                }
            }
            catch(Exception)
            {
                // Absturz beim Schreiben vermeiden
            }
        }
    }
}
