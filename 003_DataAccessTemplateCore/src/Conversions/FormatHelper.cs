namespace DataAccessTemplate.Core.Conversions
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Utilidades de formato habituales en negocio: montos, fechas y cadenas.
    /// </summary>
    public static class FormatHelper
    {
        /// <summary>
        /// Convierte un valor guardado como texto con formato (por ejemplo "1,234.50") a decimal.
        /// </summary>
        public static decimal ParseMoneda(object valor, decimal defaultValue = 0)
        {
            decimal resultado;
            // Commas are treated as thousands separators and removed, so "1,234.50" reads as
            // 1234.50; a comma used as the decimal mark is lost.
            string texto = Convert.ToString(valor, CultureInfo.InvariantCulture).Replace(",", string.Empty);

            return decimal.TryParse(texto, NumberStyles.Any, CultureInfo.InvariantCulture, out resultado)
                ? resultado : defaultValue;
        }

        /// <summary>
        /// Formatea un monto como "1,234.50" independientemente de la cultura del sistema.
        /// </summary>
        public static string Moneda(object valor, int decimales = 2)
        {
            // decimales sets the number of fixed decimals; example 1234.5 with 2 gives "1,234.50".
            // Text that cannot be parsed gives "0.00".
            return ParseMoneda(valor).ToString("#,##0." + new string('0', decimales), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formatea una fecha en el formato de fecha y hora esperado por SQL Server ("yyyy-MM-dd HH:mm:ss").
        /// </summary>
        public static string FechaSql(DateTime fecha, bool conHora = true)
        {
            // The invariant culture keeps the separators as "-" and ":" whatever the current culture.
            return conHora
                ? fecha.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                : fecha.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formatea una fecha para la UI (ejemplo: "15-Jan-2024"). Devuelve "-" si la fecha es nula.
        /// </summary>
        public static string FechaVisible(object valor, string formato = "dd-MMM-yyyy")
        {
            // Invariant culture keeps month names in English no matter the system settings.
            DateTime? fecha = ConvertHelper.ToNullableDateTime(valor);
            return fecha == null ? "-" : fecha.Value.ToString(formato, CultureInfo.InvariantCulture);
        }

        public static bool EsNumero(object valor)
        {
            decimal resultado;
            // This check uses the current culture, unlike ParseMoneda, so the two can disagree on
            // the same text.
            return decimal.TryParse(ConvertHelper.ToStringSafe(valor), out resultado);
        }

        public static bool EsFecha(object valor)
        {
            DateTime resultado;
            return DateTime.TryParse(ConvertHelper.ToStringSafe(valor), out resultado);
        }

        /// <summary>
        /// Trim + sustituye multiples espacios consecutivos por uno solo.
        /// </summary>
        public static string Recortar(object valor)
        {
            string texto = ConvertHelper.ToStringSafe(valor).Trim();

            // Replacing runs until no double space is left; example "a    b" becomes "a b".
            while (texto.Contains("  "))
            {
                texto = texto.Replace("  ", " ");
            }

            return texto;
        }
    }
}
