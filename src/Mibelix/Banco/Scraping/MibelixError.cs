/*
 * Keeps only the latest error text and code, overwriting both on each AddError and copying the
 * message into the shared Log. Clear resets to an empty text and code 0.
 */
namespace Mibelix.Banco.Scraping
{
    public class MibelixError
    {
        public int Code { get; set; }
        public string Text { get; set; }

        public void Clear()
        {
            Text = "";
            Code = 0;
        }

        public void AddError(string errorMessage, int errorCode)
        {
            Text = errorMessage;
            Code = errorCode;
            Log.Error(errorMessage + "Code: " + errorCode);
        }
        public void AddError(string errorMessage, int errorCode, int schritt)
        {
            Text = errorMessage;
            Code = errorCode;
            // The step number gets its own Error banner, so this overload leaves two banners in
            // the log.
            Log.Error("Schritt " + schritt);
            Log.Error(errorMessage + "Code: " + errorCode);
        }

        /// <summary>
        /// Returns the shared static log, not anything held by this instance.
        /// </summary>
        public string GetLog()
        {
            return Log.GetLog();
        }

        public string GetLastError()
        {
            return Text;
        }
        public int GetLastErrorCode()
        {
            return Code;
        }

    }
}
