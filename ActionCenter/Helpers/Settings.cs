/*
 * Persists app preferences through the Xam.Settings plugin's CrossSettings.Current. Every property
 * reads or writes storage on each access, with no caching in this class. A getter returns its
 * default while no value is stored and does not write that default back. The key strings are the
 * names on disk, so renaming a key makes any previously saved value unreachable, while renaming a
 * property does not.
 */
using System;
using Refractored.Xam.Settings;
using Refractored.Xam.Settings.Abstractions;

namespace ActionCenter.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Holds the service token that TokenHelper.RequestManagerTokenAsync writes after a
        /// successful request.
        /// </summary>
        private const string ManagerTokenKey = "ManagerToken";
        private readonly static string ManagerTokenDefault = string.Empty;

        /// <summary>
        /// Stored under "ExternalToken" even though the property is named AccessToken; the key, not
        /// the property name, locates saved data.
        /// </summary>
        private const string AccessTokenKey = "ExternalToken";
        private readonly static string AccessTokenDefault = string.Empty;

        /// <summary>
        /// Token, AccessToken and ManagerToken are three separate slots, so setting one never
        /// touches the others.
        /// </summary>
        private const string TokenKey = "Token";
        private readonly static string TokenDefault = string.Empty;

        private const string NewPushTokenKey = "NewPushToken";
        /// <summary>
        /// Unlike the other strings, this defaults to "None", so callers checking for empty see
        /// "None" until something is stored.
        /// </summary>
        private readonly static string NewPushTokenDefault = "None";

        private const string PushTokenKey = "PushToken";
        private readonly static string PushTokenDefault = string.Empty;

        /// <summary>
        /// Each Talbevia key below pairs with a default of the same type that its accessor passes to
        /// GetValueOrDefault.
        /// </summary>
        private const string TalbeviaPortfolioKey = "TalbeviaPortfolio";
        private readonly static string TalbeviaPortfolioDefault = string.Empty;

        private const string TalbeviaPropertyKey = "TalbeviaProperty";
        private readonly static string TalbeviaPropertyDefault = string.Empty;

        private const string TalbeviaUserKey = "TalbeviaUser";
        private readonly static string TalbeviaUserDefault = string.Empty;

        private const string TalbeviaUserIdKey = "TalbeviaUserId";
        /// <summary>
        /// An unset user id reads as 0, the same as a stored 0.
        /// </summary>
        private readonly static int TalbeviaUserIdDefault = 0;

        private const string TalbeviaAuthorityKey = "TalbeviaAuthority";
        private readonly static string TalbeviaAuthorityDefault = string.Empty;

        private const string IsTalbeviaUserKey = "IsTalbeviaUser";
        private readonly static bool IsTalbeviaUserDefault = false;

        private const string AmNameKey = "AmName";
        private readonly static string AmNameDefault = string.Empty;

        private const string PsrNameKey = "PsrName";
        private readonly static string PsrNameDefault = string.Empty;

        private const string AmPhoneKey = "AmPhone";
        private readonly static string AmPhoneDefault = string.Empty;

        private const string PsrPhoneKey = "PsrPhone";
        private readonly static string PsrPhoneDefault = string.Empty;

        private const string AmEmailKey = "AmEmail";
        private readonly static string AmEmailDefault = string.Empty;

        private const string PsrEmailKey = "PsrEmail";
        private readonly static string PsrEmailDefault = string.Empty;

        private const string ShouldAmBeShownKey = "ShouldAmBeShown";
        private readonly static bool ShouldAmBeShownDefault = false;

        private const string EnvironmentKey = "Environment";
        /// <summary>
        /// Defaults to "PRD", one of the two values TokenHelper compares App.Environment against.
        /// </summary>
        private readonly static string EnvironmentDefault = "PRD";

        private const string LocalUserKey = "LocalUser";
        private readonly static string LocalUserDefault = string.Empty;

        private const string IdpKey = "Idp";
        private readonly static string IdpDefault = string.Empty;

        private const string LoginHintKey = "LoginHint";
        private readonly static string LoginHintDefault = string.Empty;

        private const string GroupedByChoiceKey = "GroupedByChoice";
        /// <summary>
        /// Grouping choice defaults to "Type" until the user picks another.
        /// </summary>
        private readonly static string GroupedByChoiceDefault = "Type";

        private const string BadgeNumberKey = "Badge";
        /// <summary>
        /// The badge count is stored under "Badge". BadgeNotification reads it once when it is
        /// constructed.
        /// </summary>
        private readonly static int BadgeNumberDefault = 0;

        /// <summary>
        /// The key is "NewRun" and the default is false, so a fresh install reads false until
        /// something sets it.
        /// </summary>
        private const string FirstRunKey = "NewRun";
        private readonly static bool FirstRunDefault = false;

        private const string DeviceIdKey = "DeviceId";
        /// <summary>
        /// Static readonly, so it is built once at type initialization. Until a DeviceId is stored,
        /// every install reads this same Guid.Empty text.
        /// </summary>
        private readonly static string DeviceIdDefault = Guid.Empty.ToString("B");

        private const string ShouldRefreshKey = "ShouldRefresh";
        private readonly static bool ShouldRefreshDefault = false;

        /// <summary>
        /// Each read goes to storage, so repeated reads in a loop each hit the platform store.
        /// </summary>
        public static string ManagerToken
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(ManagerTokenKey, ManagerTokenDefault);
            }
            set
            {
                // AddOrUpdateValue overwrites any earlier value under the key.
                AppSettings.AddOrUpdateValue<string>(ManagerTokenKey, value);
            }
        }

        /// <summary>
        /// Access token from external idp
        /// </summary>
        public static string AccessToken
        {
            // The identity-provider token is read from the "ExternalToken" slot.
            get
            {
                return AppSettings.GetValueOrDefault<string>(AccessTokenKey, AccessTokenDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(AccessTokenKey, value);
            }
        }

        public static string Token
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(TokenKey, TokenDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(TokenKey, value);
            }
        }

        public static string NewPushToken
        {
            get
            {
                // Returns "None" until a value is stored.
                return AppSettings.GetValueOrDefault<string>(NewPushTokenKey, NewPushTokenDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(NewPushTokenKey, value);
            }
        }

        public static string PushToken
        {
            get
            {
                // A push token that was never stored and one stored as "" read back the same.
                return AppSettings.GetValueOrDefault<string>(PushTokenKey, PushTokenDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(PushTokenKey, value);
            }
        }

        public static string TalbeviaPortfolio
        {
            get
            {
                // Stored as raw text; no parsing or validation happens here.
                return AppSettings.GetValueOrDefault<string>(TalbeviaPortfolioKey, TalbeviaPortfolioDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(TalbeviaPortfolioKey, value);
            }
        }

        public static string TalbeviaProperty
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(TalbeviaPropertyKey, TalbeviaPropertyDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(TalbeviaPropertyKey, value);
            }
        }

        public static string TalbeviaUser
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(TalbeviaUserKey, TalbeviaUserDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(TalbeviaUserKey, value);
            }
        }

        public static int TalbeviaUserId
        {
            get
            {
                // Stored as an int, so GetValueOrDefault<int> must match the type used when
                // writing.
                return AppSettings.GetValueOrDefault<int>(TalbeviaUserIdKey, TalbeviaUserIdDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<int>(TalbeviaUserIdKey, value);
            }
        }

        public static string TalbeviaAuthority
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(TalbeviaAuthorityKey, TalbeviaAuthorityDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(TalbeviaAuthorityKey, value);
            }
        }

        public static bool IsTalbeviaUser
        {
            get
            {
                // False when never stored, the same as an explicit false.
                return AppSettings.GetValueOrDefault<bool>(IsTalbeviaUserKey, IsTalbeviaUserDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<bool>(IsTalbeviaUserKey, value);
            }
        }

        public static string AmName
        {
            get
            {
                // The Am and Psr name, phone and email values are independent keys, so writing one
                // never clears another.
                return AppSettings.GetValueOrDefault<string>(AmNameKey, AmNameDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(AmNameKey, value);
            }
        }

        public static string PsrName
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(PsrNameKey, PsrNameDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(PsrNameKey, value);
            }
        }

        public static string AmPhone
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(AmPhoneKey, AmPhoneDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(AmPhoneKey, value);
            }
        }

        public static string PsrPhone
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(PsrPhoneKey, PsrPhoneDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(PsrPhoneKey, value);
            }
        }

        public static string AmEmail
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(AmEmailKey, AmEmailDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(AmEmailKey, value);
            }
        }

        public static string PsrEmail
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(PsrEmailKey, PsrEmailDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(PsrEmailKey, value);
            }
        }

        public static bool ShouldAmBeShown
        {
            get
            {
                // Reads false until set.
                return AppSettings.GetValueOrDefault<bool>(ShouldAmBeShownKey, ShouldAmBeShownDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<bool>(ShouldAmBeShownKey, value);
            }
        }

        public static string Environment
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(EnvironmentKey, EnvironmentDefault);
            }
            // The setter persists immediately, so a new environment is still in effect on the next
            // launch.
            set
            {
                AppSettings.AddOrUpdateValue<string>(EnvironmentKey, value);
            }
        }

        public static string LocalUser
        {
            get
            {
                // LocalUser, Idp and LoginHint all read "" until stored, so empty also means
                // unset.
                return AppSettings.GetValueOrDefault<string>(LocalUserKey, LocalUserDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(LocalUserKey, value);
            }
        }

        public static string Idp
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(IdpKey, IdpDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(IdpKey, value);
            }
        }

        public static string LoginHint
        {
            get
            {
                return AppSettings.GetValueOrDefault<string>(LoginHintKey, LoginHintDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(LoginHintKey, value);
            }
        }

        public static string GroupedByChoice
        {
            get
            {
                // Returns "Type" until another grouping is saved.
                return AppSettings.GetValueOrDefault<string>(GroupedByChoiceKey, GroupedByChoiceDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(GroupedByChoiceKey, value);
            }
        }

        public static int BadgeNumber
        {
            get
            {
                return AppSettings.GetValueOrDefault<int>(BadgeNumberKey, BadgeNumberDefault);
            }
            // Any int is accepted, including negatives; BadgeNotification treats zero or below as
            // "cancel".
            set
            {
                AppSettings.AddOrUpdateValue<int>(BadgeNumberKey, value);
            }
        }

        /// <summary>
        /// first run
        /// </summary>
        public static bool FirstRun
        {
            // Reads false on first launch because of its default, until code stores true.
            get
            {
                return AppSettings.GetValueOrDefault<bool>(FirstRunKey, FirstRunDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<bool>(FirstRunKey, value);
            }
        }

        /// <summary>
        /// Gets or sets the device identifier.
        /// </summary>
        /// <value>The device identifier.</value>
        public static string DeviceId
        {
            // Returns the shared default text until a device id is stored.
            get
            {
                return AppSettings.GetValueOrDefault<string>(DeviceIdKey, DeviceIdDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<string>(DeviceIdKey, value);
            }
        }

        /// <summary>
        /// if should refresh data
        /// </summary>
        /// <value><c>true</c> if should refresh; otherwise, <c>false</c>.</value>
        public static bool ShouldRefresh
        {
            // A flag kept in storage, so it survives app restarts until reset.
            get
            {
                return AppSettings.GetValueOrDefault<bool>(ShouldRefreshKey, ShouldRefreshDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue<bool>(ShouldRefreshKey, value);
            }
        }

        /// <summary>
        /// Resolved from CrossSettings.Current on every access; the platform implementation behind
        /// it supplies the actual storage.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }
    }
}
