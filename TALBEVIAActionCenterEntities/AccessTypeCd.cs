/*
 * Defines the two-letter codes for the portfolio, property and user access types.
 */
namespace TALBEVIA.ActionCenter.Entities
{
    public class AccessTypeCd
    {
        public const string PortfolioId = "PO";
        public const string PropertyId = "PR";
        public const string UserId = "UI";
    }
}
