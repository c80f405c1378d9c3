/*
 * Describes the app and the device for analytics, support links and language choice, read from the
 * engine's Application and SystemInfo. What neither gives reads as UnknownParamValue.
 */
using System.Globalization;
using UnityEngine;

namespace MelriLor.Core
{
    public static class Parameters
    {
        /// <summary>
        /// Returned for AppVersionCode and Carrier, which are never read from the device, and for
        /// values the engine leaves empty.
        /// </summary>
        public const string UnknownParamValue = "Unknown";

        /// <summary>
        /// Enum names such as Android or IPhonePlayer, as given by RuntimePlatform.ToString.
        /// </summary>
        public static string OS { get { return UnityEngine.Application.platform.ToString(); } }
        public static string OsVersion { get { return SystemInfo.operatingSystem; } }
        public static string AppVersion { get { return Known(UnityEngine.Application.version); } }
        public static string AppVersionCode { get { return UnknownParamValue; } }
        public static string AppShortName { get { return Known(UnityEngine.Application.productName); } }
        public static string Language { get { return UnityEngine.Application.systemLanguage.ToString(); } }
        /// <summary>
        /// CurrentCulture.Name is empty for the invariant culture, which then reads as
        /// UnknownParamValue.
        /// </summary>
        public static string Locale { get { return Known(CultureInfo.CurrentCulture.Name); } }
        public static string DeviceName { get { return SystemInfo.deviceModel; } }
        public static string DeviceType { get { return SystemInfo.deviceType.ToString(); } }
        public static string Carrier { get { return UnknownParamValue; } }
        public static string UDID { get { return SystemInfo.deviceUniqueIdentifier; } }

        /// <summary>
        /// Only AppVersion, AppShortName and Locale pass through this. The other properties return
        /// the engine's string as it is, even when empty.
        /// </summary>
        private static string Known(string value)
        {
            return string.IsNullOrEmpty(value) ? UnknownParamValue : value;
        }
    }
}
