using System.Globalization;

namespace Garvolix {
    /// <summary>
    /// The device's country and language as ISO codes ("DE", "de"), from the current culture.
    /// The configuration's DeviceLocale (a culture name such as "de-DE") replaces the device
    /// culture when it is set, to try other locales. A culture with no country (the invariant
    /// culture or a bare language) gives a null country code.
    /// </summary>
    public static class DeviceLocale {
        /// <summary>
        /// Two-letter country code, upper case, or null when unknown.
        /// </summary>
        public static string CountryCode {
            get {
                CultureInfo culture = Culture;
                if (culture.IsNeutralCulture || string.IsNullOrEmpty(culture.Name)) {
                    return null;
                }
                return new RegionInfo(culture.Name).TwoLetterISORegionName.ToUpperInvariant();
            }
        }

        /// <summary>
        /// Two-letter language code, lower case, or null for the invariant culture.
        /// </summary>
        public static string LanguageCode {
            get {
                CultureInfo culture = Culture;
                if (string.IsNullOrEmpty(culture.Name)) {
                    return null;
                }
                return culture.TwoLetterISOLanguageName.ToLowerInvariant();
            }
        }

        /// <summary>
        /// The country of the store account the game was installed from. There is no store here,
        /// so it is the device country.
        /// </summary>
        public static string StoreCountryCode {
            get { return CountryCode; }
        }

        private static CultureInfo Culture {
            get {
                if (GameController.Instance != null && GameController.Instance.Config != null
                    && !string.IsNullOrEmpty(GameController.Instance.Config.DeviceLocale)) {
                    return CultureInfo.GetCultureInfo(GameController.Instance.Config.DeviceLocale);
                }
                return CultureInfo.CurrentCulture;
            }
        }
    }
}
