/*
 * Gathers the app's shared fixed values: identity-client settings, platform name strings,
 * push-registration settings, request header names and the pre-bill rejection reasons. All of them
 * are const strings except the reasons list, which is a static field created once and shared by
 * every caller.
 */
using System.Collections.Generic;

namespace TALBEVIA.ActionCenter.Entities
{
    public static class Constants
    {
        /// <summary>
        /// Const values are copied into each calling assembly when it compiles, so changing any of
        /// them means rebuilding those callers too.
        /// </summary>
        public const string ClientId = "<client-id>";
        public const string ClientSecret = "<client-secret>";
        public const string TalbeviaSmartSecret = "<smart-secret>";
        public const string UserIdClaim = "http://nwpsc.claims/userid";

        public const string SmartAppIdentityClientId = "<app-client-id>";
        public const string SmartAppIdentityScopes = "actioncenter";
        public const string SmartAppIdentityRedirectUri = "https://actioncenterapp/callback/";
        public const string SmartAppIdentityRedirectUri_WinPhone = "ms-app://<package-sid>/";

        public const string AndroidString = "Android";
        public const string iOSString = "iOS";
        public const string WinPhoneString = "WinPhone";

        public const string GoogleSenderID = "<GoogleProjectNumber>";
        public const string GoogleDemoRegistrationId = "";

        public const string TalbeviaPortfolioHeader = "talbevia-portfolio";
        public const string TalbeviaPropertyHeader = "talbevia-property";
        public const string TalbeviaUserHeader = "talbevia-user";

        /// <summary>
        /// Entries keep the order listed here, with Other last.
        /// </summary>
        public static List<string> PrebillRejectionReasons = new List<string> { "Billing methodology incorrect", "Billing period incorrect", "Bills too high", "Incorrect utility bills used", "Resident data incorrect", "Other" };
    }
}
