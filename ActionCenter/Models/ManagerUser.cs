/*
 * Plain data holder for a user record: UserNm, UserId, RealmNm, identity provider, authorize URL,
 * SsoUserName, plus an error flag and message.
 */
namespace ActionCenter.Models
{
    public class ManagerUser
    {
        public string UserNm { get; set; }

        public int UserId { get; set; }

        public string RealmNm { get; set; }

        public string IdentityProvider { get; set; }

        public string AuthorizeUrl { get; set; }

        public bool IsError { get; set; }

        public string ErrorMessage { get; set; }

        public string SsoUserName { get; set; }
    }
}
