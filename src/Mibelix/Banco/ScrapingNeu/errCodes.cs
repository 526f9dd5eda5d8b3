/*
 * Critical has the value 0, so an unset errCodes reads as Critical, not NotSet.
 */
namespace Mibelix.Banco.ScrapingNeu
{
    public enum errCodes
    {
        Critical = 0,
        NotSet = 1,
        UserAbort = 2,
        NoConnection = 3,
        ImportantMsg = 4,
    }
}
