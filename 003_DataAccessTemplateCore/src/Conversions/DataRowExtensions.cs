/*
 * Reads typed values from a DataRow by column name. When the table has no such column, it returns
 * the caller's default instead of letting the indexer throw. Otherwise it hands the cell to the
 * matching ConvertHelper method, which supplies the same default for null, DBNull, empty or
 * unparseable cells. This lets one mapping routine read result sets that may lack some columns.
 */
namespace DataAccessTemplate.Core.Conversions
{
    using System;
    using System.Data;

    /// <summary>
    /// Metodos de extension para leer valores de un <see cref="DataRow"/> de forma segura.
    /// </summary>
    public static class DataRowExtensions
    {
        public static int GetInt(this DataRow row, string column, int defaultValue = 0)
        {
            // Example: a row without an "Age" column gives defaultValue, and a cell holding DBNull
            // also gives defaultValue through ToInt.
            return !row.Table.Columns.Contains(column) ? defaultValue : ConvertHelper.ToInt(row[column], defaultValue);
        }

        public static long GetLong(this DataRow row, string column, long defaultValue = 0)
        {
            return !row.Table.Columns.Contains(column) ? defaultValue : ConvertHelper.ToLong(row[column], defaultValue);
        }

        public static decimal GetDecimal(this DataRow row, string column, decimal defaultValue = 0)
        {
            return !row.Table.Columns.Contains(column) ? defaultValue : ConvertHelper.ToDecimal(row[column], defaultValue);
        }

        public static double GetDouble(this DataRow row, string column, double defaultValue = 0)
        {
            return !row.Table.Columns.Contains(column) ? defaultValue : ConvertHelper.ToDouble(row[column], defaultValue);
        }

        public static string GetString(this DataRow row, string column, string defaultValue = "")
        {
            return !row.Table.Columns.Contains(column) ? defaultValue : ConvertHelper.ToStringSafe(row[column], defaultValue);
        }

        public static DateTime GetDateTime(this DataRow row, string column, DateTime? defaultValue = null)
        {
            // Mirrors the fallback in ToDateTime, so a missing column and an empty cell both give
            // defaultValue, or DateTime.MinValue when none is passed.
            return !row.Table.Columns.Contains(column)
                ? (defaultValue ?? DateTime.MinValue)
                : ConvertHelper.ToDateTime(row[column], defaultValue);
        }

        public static DateTime? GetNullableDateTime(this DataRow row, string column)
        {
            // Null covers a missing column, an empty cell and text that parses as no date.
            return !row.Table.Columns.Contains(column) ? null : ConvertHelper.ToNullableDateTime(row[column]);
        }

        public static bool GetBool(this DataRow row, string column, bool defaultValue = false)
        {
            return !row.Table.Columns.Contains(column) ? defaultValue : ConvertHelper.ToBool(row[column], defaultValue);
        }

        public static Guid GetGuid(this DataRow row, string column, Guid? defaultValue = null)
        {
            return !row.Table.Columns.Contains(column)
                ? (defaultValue ?? Guid.Empty)
                : ConvertHelper.ToGuid(row[column], defaultValue);
        }
    }
}
