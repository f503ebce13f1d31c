/*
 * One claim about the signed-in user: its type and its value as text.
 */
namespace ActionCenter.Services
{
    public class CustomClaim
    {
        public string ClaimType { get; set; }
        public string ClaimValue { get; set; }
    }
}
