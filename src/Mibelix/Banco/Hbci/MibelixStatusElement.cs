/*
 * Represents one code, text and parameter entry from a bank status segment; setting Code also sets
 * the numeric code and the status class derived from it.
 */
using System;
using Mibelix.Banco.Parser;
using System.Runtime.CompilerServices;

namespace Mibelix.Banco.Hbci
{
    public class MibelixStatusElement
    {

        private string m_Code;
        public string BezugsElement { get; set; }
        public string Text { get; set; }
        public string Params { get; set; }
        public Elements ErrorElement { get; set; }
        public int IntCode { get; set; }
        public MibelixAuftragsStatus Status { get; set; }
        public string Code
        {
            get
            {
                return this.m_Code;
            }
            set
            {
                try
                {
                    this.m_Code = value;
                    this.IntCode = int.Parse(value);
                    // Codes below 1000 are OK, 3938 is Error, other codes below 9000 are Warning,
                    // and 9000 or above is Error; for example "0020" gives 20 and OK, "3060" gives
                    // Warning and "9050" gives Error.
                    if (this.IntCode < 1000)
                    {
                        this.Status = MibelixAuftragsStatus.OK;
                    }
                    else if (this.IntCode == 3938) // kann zur endlosschleife über das ganze Programm führen
                    {
                        this.Status = MibelixAuftragsStatus.Error; ; //über Error Objekt wird beendet
                    }
                    else if (this.IntCode < 9000)
                    {
                        this.Status = MibelixAuftragsStatus.Warning;
                    }
                    else
                    {
                        this.Status = MibelixAuftragsStatus.Error; ;
                    }

                }
                catch (Exception)
                {
                    // A code that does not parse, such as null or plain text, keeps the raw
                    // string, sets IntCode to 0 and is marked Error, so a check on Status still
                    // reports the failure.
                    this.IntCode = 0;
                    this.Status = MibelixAuftragsStatus.Error; ;
                }
            }
        }
    }
}
