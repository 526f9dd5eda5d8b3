/*
 * Status values for clsError; zero, the default, is Critical.
 */
namespace Mibelix.Banco.Scraping
{
    public enum errCodes
    {
        Critical = 0,
        NotSet = 1,
        UserAbort = 2,
    }
}
