/*
 * Keeps the keys for the open data feed, App Center and AdMob together as compile-time string
 * constants.
 */
namespace Tube.Credentials
{
    public static class Credentials
    {
        /// <summary>
        /// Built as a URL query string holding app_id and app_key pairs.
        /// </summary>
        public const string TflOpenDataCredentials = "app_id=YOUR_APP_ID&app_key=YOUR_APP_KEY";
        public const string AppCenterAndroid = "android=YOUR_APPCENTER_ANDROID_SECRET;";
        public const string AppCenteriOS = "ios=YOUR_APPCENTER_IOS_SECRET;";
        public const string AdMobAndroid = "YOUR_ADMOB_ANDROID_APP_ID";
    }
}
