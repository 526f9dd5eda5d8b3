/*
 * Holds the free-text notes for one year. Blank entries are dropped, getText joins the kept notes
 * into one block, and CompareTo orders instances by Year.
 */
using System;
using System.Collections.Generic;
using Mibelix.Banco.Charts.Interfaces;

namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// Item für Zusatzinfos
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DataItemYearZusatzinfos : IDataItemYearZusatzinfos, IComparable
    {
        private List<String> _lstText = new List<String>();
        public int Year { get; set; }
        public DataItemYearZusatzinfos() {
        }

        /// <summary>
        /// Only text that still has characters after trimming is kept, but it is stored untrimmed;
        /// text must not be null, since Trim is called on it.
        /// </summary>
        public void addText(String text)
        {
            if (text.Trim().Length > 0)
            {
                _lstText.Add(text);
            }
        }

        public List<String> getList()
        {
            return _lstText;
        }

        /// <summary>
        /// Each note is followed by a newline, so the notes "a" and "b" give "a\nb\n"; with no
        /// notes the result is an empty string.
        /// </summary>
        public String getText()
        {

            String all = "";
            foreach(String s in _lstText) {
                all += s + "\n";
            }
            return all;
        }

        /// <summary>
        /// other must be a DataItemYearZusatzinfos; any other type fails the cast.
        /// </summary>
        public int CompareTo(object other)
        {
            return this.Year.CompareTo(((DataItemYearZusatzinfos)other).Year);
        }

    }
}
