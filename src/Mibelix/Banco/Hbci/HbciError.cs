/*
 * Collects error messages with numeric codes in insertion order. Callers can count them, read one
 * by index, test for an exact message and code pair before adding a duplicate, or fetch the newest
 * entry.
 */
using System.Collections.Generic;

namespace Mibelix.Banco.Hbci {
    public class HbciError
    {
        private List<Error> _errors = new List<Error>();

        public HbciError()
        {

        }

        public void AddError(string errorMessage, int errorCode)
        {
            _errors.Add(new Error { Message = errorMessage, Code = errorCode });
        }

        public int GetCount()
        {
            return _errors.Count;
        }

        public Error GetErrorAt(int index)
        {
            return _errors[index];
        }

        /// <summary>
        /// Both the message and the code must match, so the same text with a different code counts
        /// as absent.
        /// </summary>
        public bool Contains(string errorMessage, int errorCode)
        {
            if (_errors.Exists(e => e.Message == errorMessage && e.Code == errorCode))
            {
                return true;
            }
            return false;

        }
        public Error GetLastError()
        {
            // Returns null instead of throwing when nothing has been recorded yet.
            if (_errors.Count > 0)
            {
                return _errors[_errors.Count -1];
            }
            return null;
        }
        public class Error
        {

            public int Code { get; set; }

            public string Message { get; set; }
        }
    }
}
