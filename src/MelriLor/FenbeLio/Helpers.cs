/*
 * Shared helpers: turning Unix seconds into a UTC DateTime, and reading typed values from parsed
 * JSON dictionaries, which give numbers as long or double. TryGetTypedValue returns a value that
 * already is a T as it is and converts between number types otherwise. For a missing, null,
 * non-numeric or out-of-range value it returns false and the default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MelriLor.FenbeLio
{
    public static class Helpers
    {
        public static readonly DateTime EpochTimeStamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime EpochTimeToUTCTime(long epochSeconds)
        {
            // For example, 90 gives the epoch plus one and a half minutes, with Kind Utc. Negative
            // seconds count back before the epoch.
            return EpochTimeStamp.AddSeconds(epochSeconds);
        }

        public static bool TryGetTypedValue<T>(this IDictionary<string, object> data, string key, out T value)
        {
            return TryGetTypedValue(data, key, default(T), out value);
        }

        // Numbers convert between the integer and floating types (JSON gives long or double); otherwise the value must be a T.
        public static bool TryGetTypedValue<T>(this IDictionary<string, object> data, string key, T defaultValue, out T value)
        {
            object raw;
            value = defaultValue;
            if (data == null || !data.TryGetValue(key, out raw) || raw == null)
                return false;

            if (raw is T)
            {
                value = (T)raw;
                return true;
            }

            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // Both sides must be numeric type codes, so a string such as "5" or a bool is never
            // converted. A Nullable<T> target converts to its underlying type.
            if (IsNumber(Type.GetTypeCode(target)) && IsNumber(Convert.GetTypeCode(raw)))
            {
                try
                {
                    // Double to an integer type rounds to nearest even through Convert, e.g. 2.5
                    // gives 2 and 3.5 gives 4. A value beyond the target's range throws
                    // OverflowException, which is caught below.
                    value = (T)Convert.ChangeType(raw, target, CultureInfo.InvariantCulture);
                    return true;
                }
                catch (OverflowException)
                {
                }
            }
            return false;
        }

        private static bool IsNumber(TypeCode code)
        {
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }
    }
}
