/*
 * Spells a money amount given as text in Spanish uppercase words for pesos, with cents as a
 * fraction. For example "1234.5" gives "MIL DOSCIENTOS TREINTA Y CUATRO PESOS CON 50/100 MXN".
 * EnLetras parses and splits the amount, and NumATexto spells the whole part recursively by range.
 * enletras and toText forward to these.
 */
using System;

namespace SistemaDescargaMasiva
{
    public class Conv
    {

        #region Clase Conversiones

        #region Enteros

        public string enletras(string num)
        {
            return EnLetras(num);
        }

        public string EnLetras(string num)
        {
            double d;
            // Text that does not parse yields an empty string; parsing follows the current
            // culture's decimal separator.
            if (!double.TryParse(num, out d)) return string.Empty;
            // The amount is rounded to cents first, so 12.996 carries into TRECE PESOS instead of
            // giving 100/100; a negative amount says "MENOS" before its absolute value.
            d = Math.Round(d, 2);
            string signo = d < 0 ? "MENOS " : string.Empty;
            d = Math.Abs(d);
            long partEntera = System.Convert.ToInt64(Math.Truncate(d));
            // The cents are the remainder after dropping the whole part, for example 12.34 gives
            // 34.
            int partDecimal = System.Convert.ToInt32(Math.Round((d - partEntera) * 100, 2));
            string res = signo + NumATexto(System.Convert.ToDouble(partEntera)) + " PESOS";
            // Zero cents add nothing, so "5" gives "CINCO PESOS".
            if (partDecimal > 0) res += " CON " + partDecimal + "/100 MXN";
            return res;
        }

        /// <summary>
        /// Checks fixed words first and then ranges, recursing on the leading part and the
        /// remainder. For example 45 gives NumATexto(40) + " Y " + NumATexto(5) = "CUARENTA Y
        /// CINCO".
        /// </summary>
        private string NumATexto(double value)
        {
            value = Math.Truncate(value);
            if (value == 0) return "CERO";
            if (value == 1) return "UNO";
            if (value == 2) return "DOS";
            if (value == 3) return "TRES";
            if (value == 4) return "CUATRO";
            if (value == 5) return "CINCO";
            if (value == 6) return "SEIS";
            if (value == 7) return "SIETE";
            if (value == 8) return "OCHO";
            if (value == 9) return "NUEVE";
            if (value == 10) return "DIEZ";
            if (value == 11) return "ONCE";
            if (value == 12) return "DOCE";
            if (value == 13) return "TRECE";
            if (value == 14) return "CATORCE";
            if (value == 15) return "QUINCE";
            // 16 to 19 are built by prefix, e.g. 17 gives "DIECI" + "SIETE" = "DIECISIETE".
            if (value < 20) return "DIECI" + NumATexto(value - 10);
            if (value == 20) return "VEINTE";
            if (value < 30) return "VEINTI" + NumATexto(value - 20);
            if (value == 30) return "TREINTA";
            if (value == 40) return "CUARENTA";
            if (value == 50) return "CINCUENTA";
            if (value == 60) return "SESENTA";
            if (value == 70) return "SETENTA";
            if (value == 80) return "OCHENTA";
            if (value == 90) return "NOVENTA";
            if (value < 100) return NumATexto(Math.Truncate(value / 10) * 10) + " Y " + NumATexto(value % 10);
            if (value == 100) return "CIEN";
            if (value < 200) return "CIENTO " + NumATexto(value - 100);
            // These hundreds are the digit word plus "CIENTOS", e.g. 300 gives "TRESCIENTOS"; 500,
            // 700 and 900 have their own words.
            if (value == 200 || value == 300 || value == 400 || value == 600 || value == 800) return NumATexto(Math.Truncate(value / 100)) + "CIENTOS";
            if (value == 500) return "QUINIENTOS";
            if (value == 700) return "SETECIENTOS";
            if (value == 900) return "NOVECIENTOS";
            if (value < 1000) return NumATexto(Math.Truncate(value / 100) * 100) + " " + NumATexto((value % 100));
            if (value == 1000) return "MIL";
            if (value < 2000) return "MIL " + NumATexto(value % 1000);
            if (value < 1000000)
            {
                // Thousands, e.g. 25,300 gives "VEINTICINCO MIL" + " " + "TRESCIENTOS".
                string txt = NumATexto(Math.Truncate(value / 1000)) + " MIL";
                if ((value % 1000) > 0) txt = txt + " " + NumATexto(value % 1000);
                return txt;
            }
            if (value == 1000000) return "UN MILLÓN";
            if (value < 2000000) return "UN MILLÓN " + NumATexto(value % 1000000);
            if (value < 1000000000000)
            {
                // Millions below 10^12, e.g. 3,500,000 gives "TRES MILLONES" and the remainder
                // 500,000 adds "QUINIENTOS MIL".
                string txt = NumATexto(Math.Truncate(value / 1000000)) + " MILLONES";
                double aux = value - Math.Truncate((value / 1000000)) * 1000000;
                if (aux > 0) txt = txt + " " + NumATexto(aux);
                return txt;
            }
            if (value == 1000000000000) return "UN BILLÓN";
            if (value < 2000000000000) return "UN BILLÓN " + NumATexto(value - 1000000000000);
            {
                // Every value from 2 × 10^12 up reaches this final block, which has no condition.
                string txt = NumATexto(Math.Truncate(value / 1000000000000)) + " BILLONES";
                double aux = value - Math.Truncate((value / 1000000000000)) * 1000000000000;
                if (aux > 0) txt = txt + " " + NumATexto(aux);
                return txt;
            }
        }

        /// <summary>
        /// Forwards to NumATexto, which drops any fraction first.
        /// </summary>
        private string toText(double d)
        {
            return NumATexto(d);
        }

        #endregion
        #endregion Clase Conversiones
    }
}
