/*
 * Holds one element's text in Value and gives typed views of that same string: IntValue reads and
 * writes it as a number, BinaryValue adds or strips an @length@ frame, and SetBinary fills it from
 * a BinaryElement. Each view goes through Value, so setting one changes what the others return.
 */
using System;

namespace Mibelix.Banco.Hbci
{
    public abstract class ElementBase
    {
        public int Position { get; set; }

        public string Value { get; set; }
        
        public byte[] ValueBytes { get; set; }

        /// <summary>
        /// The parameter Position hides the property of the same name, so the property keeps its
        /// value. Only Value changes, to the BinString of a BinaryElement built from msg and that
        /// argument.
        /// </summary>
        public void SetBinary(string msg, int Position)
        {
            var elem = new BinaryElement(msg, Position);
            this.Value = elem.BinString;
        }
        
        public int IntValue
        {
            get
            {
                try
                {
                    // Any parse failure gives 0, whether Value is null, empty, not numeric or out
                    // of range. A stored "0" therefore reads the same as an unreadable value.
                    return Int32.Parse(this.Value);
                }
                catch
                {
                    return 0;
                }
            }

            set
            {
                try
                {
                    this.Value = value.ToString();
                }
                catch
                {
                    this.Value = "";
                }
            }
        }

        public string BinaryValue
        {
            get
            {
                try
                {
                    if (Value.StartsWith("@"))
                    {
                        // Binary codierter Inhalt: Wert wird angegeben als @(Länge)@(Daten)
                        int p = Value.Substring(1).IndexOf('@');
                        // p counts from the character after the first '@', so p is the number of
                        // length digits. Example: "@5@Hallo" gives p = 1, len 5, and 8 - 1 - 2 = 5;
                        // "@10@0123456789" gives p = 2, len
                        // 10, and 14 - 2 - 2 = 10, so the frame is stripped.
                        if (p > 0 && p < 12)
                        {
                            // A null Value has already thrown at StartsWith. Non-digits between
                            // the two '@' make Parse throw here. In both cases the catch returns
                            // an empty string.
                            int len = Int32.Parse(Value.Substring(1, p));
                            // A declared length that does not match the remaining characters
                            // returns the framed text unchanged. For example, "@6@Hallo" gives 6
                            // against 5.
                            if (len == Value.Length - p - 2)
                            {
                                return Value.Substring(p + 2, len);
                            }
                            else
                            {
                                return Value;
                            }
                        }
                        else
                        {
                            return Value;
                        }
                    }
                    else
                    {
                        return Value;
                    }
                }
                catch
                {
                    return "";
                }
            }

            set
            {
                try
                {
                    // Length counts UTF-16 characters, not bytes. "Hallo" becomes "@5@Hallo", and
                    // the getter turns that back into "Hallo".
                    Value = "@" + value.Length.ToString() + "@" + value;
                }
	            catch 
	            {
                    Value = "";
	            }
            }
        }
    }
}
