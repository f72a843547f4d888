/*
 * Turns loosely typed values read from the database into typed results without throwing. Null,
 * DBNull and anything whose text is empty yield the caller's default. Numeric conversions go
 * through invariant-culture text, so the system culture does not change how digits and separators
 * are read. DataRowExtensions and FormatHelper build on these methods.
 */
namespace DataAccessTemplate.Core.Conversions
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Utilidad de conversion segura de <see cref="object"/> para leer valores que vienen
    /// de la base de datos (donde casi siempre pueden ser <see cref="DBNull"/>).
    /// </summary>
    public static class ConvertHelper
    {
        public static int ToInt(object value, int defaultValue = 0)
        {
            if (IsNullOrDbNull(value)) return defaultValue;

            int result;
            // The value becomes invariant text, and NumberStyles.Any allows signs, thousands
            // separators and a decimal point; for an integer the fraction must be zero, so 3.0
            // gives 3 while 12.5 fails and returns the default.
            return int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out result)
                ? result : defaultValue;
        }

        public static long ToLong(object value, long defaultValue = 0)
        {
            if (IsNullOrDbNull(value)) return defaultValue;

            long result;
            return long.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out result)
                ? result : defaultValue;
        }

        public static decimal ToDecimal(object value, decimal defaultValue = 0)
        {
            if (IsNullOrDbNull(value)) return defaultValue;

            decimal result;
            return decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out result)
                ? result : defaultValue;
        }

        public static double ToDouble(object value, double defaultValue = 0)
        {
            if (IsNullOrDbNull(value)) return defaultValue;

            double result;
            return double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out result)
                ? result : defaultValue;
        }

        /// <summary>
        /// Convierte a <see cref="bool"/> aceptando "true"/"false" y las representaciones
        /// tipicas de base de datos "1"/"0".
        /// </summary>
        public static bool ToBool(object value, bool defaultValue = false)
        {
            if (IsNullOrDbNull(value)) return defaultValue;

            // Trimming lets padded text such as " 1 " still match, and bool.TryParse ignores case,
            // so "TRUE" also works.
            string text = value.ToString().Trim();

            bool boolValue;
            if (bool.TryParse(text, out boolValue)) return boolValue;

            if (text == "1") return true;
            if (text == "0") return false;

            return defaultValue;
        }

        public static DateTime ToDateTime(object value, DateTime? defaultValue = null)
        {
            // When no default is passed, a value that cannot be read as a date yields
            // DateTime.MinValue.
            DateTime fallback = defaultValue ?? DateTime.MinValue;
            return ToNullableDateTime(value) ?? fallback;
        }

        public static DateTime? ToNullableDateTime(object value)
        {
            if (IsNullOrDbNull(value)) return null;

            if (value is DateTime) return (DateTime)value;
            // An offset value keeps its clock time and drops the offset.
            if (value is DateTimeOffset) return ((DateTimeOffset)value).DateTime;

            string text = value.ToString();

            DateTime result;
            // Text is tried in the current culture first and then in the invariant culture, so a
            // reading in the local format wins when both could parse it.
            if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out result)) return result;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)) return result;

            return null;
        }

        public static string ToStringSafe(object value, string defaultValue = "")
        {
            return IsNullOrDbNull(value) ? defaultValue : value.ToString();
        }

        public static Guid ToGuid(object value, Guid? defaultValue = null)
        {
            Guid fallback = defaultValue ?? Guid.Empty;

            if (IsNullOrDbNull(value)) return fallback;

            Guid result;
            return Guid.TryParse(value.ToString(), out result) ? result : fallback;
        }

        public static bool IsNullOrDbNull(object value)
        {
            // An empty string also counts as missing, so every To method here returns its default
            // for "".
            return value == null || value == DBNull.Value || string.IsNullOrEmpty(value.ToString());
        }

        /// <summary>
        /// Convierte un valor de .NET al valor esperado por un parametro de ADO.NET
        /// (los <c>null</c> se traducen a <see cref="DBNull.Value"/>).
        /// </summary>
        public static object ToDbValue(object value)
        {
            // Only null is mapped; DBNull and every other value pass through unchanged.
            return value == null ? (object)DBNull.Value : value;
        }
    }
}
