/*
 * Turns catalog keys from CFDI invoice attributes into readable Spanish labels, with one lookup
 * method per catalog: payment form, voucher type, and payroll perception, deduction and
 * other-payment types. Every lookup is a switch on the exact key string. An unlisted key falls
 * through to the default branch, which returns the key itself, or an empty string for null. This
 * includes a key with different padding, such as "1" instead of "01". Only the payment-form lookup
 * has a formatting wrapper, and its output depends on a shared mutable static flag, so changing
 * that flag changes every later call in the process.
 */
namespace SistemaDescargaMasiva.Readers
{
    /// <summary>
    /// Holds no instance state; the only shared value is the public flag below.
    /// </summary>
    public static class CatalogosSAT
    {
        // Si es true, muestra "99 - Por definir"; si es false, solo muestra "99"
        public static bool FORMA_PAGO_CON_DESCRIPCION = false;

        /// <summary>
        /// Returns "" for null or empty input and the bare key while the flag is false; otherwise
        /// it returns "key - description". For example, with the flag true, "03" becomes "03 -
        /// Transferencia electrónica de fondos". An unknown "07" comes back from GetFormaPago as
        /// "07", equal to the key, so the plain "07" is returned with no dangling separator.
        /// </summary>
        public static string FormatearFormaPago(string clave)
        {
            if (string.IsNullOrEmpty(clave))
                return "";
            if (!FORMA_PAGO_CON_DESCRIPCION)
                return clave;
            string desc = GetFormaPago(clave);
            // The desc != clave test is how an unknown key is detected, because GetFormaPago
            // echoes unknown keys instead of returning an empty string.
            if (!string.IsNullOrEmpty(desc) && desc != clave)
                return clave + " - " + desc;
            return clave;
        }

        /// <summary>
        /// Keys are two-digit, zero-padded strings, and numbers missing from the list (07, 09 to 11
        /// and so on) come back unchanged through the default branch.
        /// </summary>
        public static string GetFormaPago(string clave)
        {
            switch (clave)
            {
                case "01": return "Efectivo";
                case "02": return "Cheque nominativo";
                case "03": return "Transferencia electrónica de fondos";
                case "04": return "Tarjeta de crédito";
                case "05": return "Monedero electrónico";
                case "06": return "Dinero electrónico";
                case "08": return "Vales de despensa";
                case "12": return "Dación en pago";
                case "13": return "Pago por subrogación";
                case "14": return "Pago por consignación";
                case "15": return "Condonación";
                case "17": return "Compensación";
                case "23": return "Novación";
                case "24": return "Confusión";
                case "25": return "Remisión de deuda";
                case "26": return "Prescripción o caducidad";
                case "27": return "A satisfacción del acreedor";
                case "28": return "Tarjeta de débito";
                case "29": return "Tarjeta de servicios";
                case "30": return "Aplicación de anticipos";
                case "31": return "Intermediario pagos";
                case "99": return "Por definir";
                // A null key lands here because a switch on a null string matches no case label;
                // the null-coalescing turns it into "", so callers never receive null.
                default:   return clave ?? "";
            }
        }

        /// <summary>
        /// Single-letter keys are matched case-sensitively, so a lowercase "i" is returned as-is
        /// rather than translated.
        /// </summary>
        public static string GetTipoComprobante(string clave)
        {
            switch (clave)
            {
                case "I": return "Ingreso";
                case "E": return "Egreso";
                case "T": return "Traslado";
                case "P": return "Pago";
                case "N": return "Nómina";
                default:  return clave ?? "";
            }
        }

        /// <summary>
        /// Keys are three-digit and zero-padded, so a numeric-looking input such as "1" does not
        /// match "001" and is returned unchanged.
        /// </summary>
        public static string GetTipoPercepcion(string clave)
        {
            switch (clave)
            {
                case "001": return "Sueldos, Salarios Rayas y Jornales";
                case "002": return "Gratificación Anual (Aguinaldo)";
                case "003": return "Participación de los Trabajadores en las Utilidades PTU";
                case "004": return "Reembolso de Gastos Médicos Dentales y Hospitalarios";
                case "005": return "Fondo de Ahorro";
                case "006": return "Caja de ahorro";
                case "009": return "Contribuciones a Cargo del Trabajador Pagadas por el Patrón";
                case "010": return "Premios por puntualidad";
                case "011": return "Prima de Seguro de vida";
                case "012": return "Seguro de Gastos Médicos Mayores";
                case "013": return "Cuotas Sindicales Pagadas por el Patrón";
                case "014": return "Subsidios por incapacidad";
                case "015": return "Becas para trabajadores y/o hijos";
                case "019": return "Horas extra";
                case "020": return "Prima dominical";
                case "021": return "Prima vacacional";
                case "022": return "Prima por antigüedad";
                case "023": return "Pagos por separación";
                case "024": return "Seguro de retiro";
                case "025": return "Indemnizaciones";
                case "026": return "Reembolso por funeral";
                case "027": return "Cuotas de seguridad social pagadas por el patrón";
                case "028": return "Comisiones";
                case "029": return "Vales de despensa";
                case "030": return "Vales de restaurante";
                case "031": return "Vales de gasolina";
                case "032": return "Vales de ropa";
                case "033": return "Ayuda para renta";
                case "034": return "Ayuda para artículos escolares";
                case "035": return "Ayuda para anteojos";
                case "036": return "Ayuda para transporte";
                case "037": return "Ayuda para gastos de funeral";
                case "038": return "Otros ingresos por salarios";
                case "039": return "Jubilaciones, pensiones o haberes de retiro";
                case "044": return "Jubilaciones, pensiones o haberes de retiro en parcialidades";
                case "045": return "Ingresos en acciones o títulos valor";
                case "046": return "Ingresos asimilados a salarios";
                case "047": return "Alimentación";
                case "048": return "Habitación";
                case "049": return "Premios por asistencia";
                case "050": return "Viáticos";
                default:   return clave ?? "";
            }
        }

        /// <summary>
        /// Follows the same pattern as the perception lookup; "101" sits outside the otherwise
        /// consecutive 001 to 023 range and must keep its exact three-character form to match.
        /// </summary>
        public static string GetTipoDeduccion(string clave)
        {
            switch (clave)
            {
                case "001": return "Seguridad social";
                case "002": return "ISR";
                case "003": return "Aportaciones a retiro, cesantía en edad avanzada y vejez";
                case "004": return "Otros";
                case "005": return "Aportaciones a Fondo de vivienda";
                case "006": return "Descuento por incapacidad";
                case "007": return "Pensión alimenticia";
                case "008": return "Renta";
                case "009": return "Préstamos INFONAVIT";
                case "010": return "Pago por crédito de vivienda";
                case "011": return "Pago de abonos INFONACOT";
                case "012": return "Anticipo de salarios";
                case "013": return "Pagos hechos con exceso al trabajador";
                case "014": return "Errores";
                case "015": return "Pérdidas";
                case "016": return "Averías";
                case "017": return "Adquisición de artículos producidos por la empresa";
                case "018": return "Cuotas para sociedades cooperativas y cajas de ahorro";
                case "019": return "Cuotas sindicales";
                case "020": return "Ausencia (Ausentismo)";
                case "021": return "Cuotas obrero patronales";
                case "022": return "Impuestos Locales";
                case "023": return "Aportaciones voluntarias";
                case "101": return "ISR Retenido de ejercicio anterior";
                default:   return clave ?? "";
            }
        }

        /// <summary>
        /// "999" is a listed key with its own label; it is not the same as the default branch,
        /// which only echoes keys that are not listed at all.
        /// </summary>
        public static string GetTipoOtroPago(string clave)
        {
            switch (clave)
            {
                case "001": return "Reintegro de ISR pagado en exceso";
                case "002": return "Subsidio para el empleo";
                case "003": return "Viáticos (entregados al trabajador)";
                case "004": return "Aplicación de saldo a favor por compensación anual";
                case "005": return "Reintegro de ISR retenido en exceso de ejercicio anterior";
                case "006": return "Alimentos en bienes";
                case "007": return "ISR ajustado por subsidio";
                case "008": return "Subsidio efectivamente entregado que no correspondía";
                case "009": return "Reembolso de descuentos para crédito de vivienda";
                case "999": return "Pagos distintos a los listados";
                default:   return clave ?? "";
            }
        }
    }
}
