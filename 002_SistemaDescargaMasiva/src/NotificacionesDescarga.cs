/*
 * Shows a success notification for a finished download and logs that it was shown; any failure is
 * caught and logged so the caller continues. The message lists id, origin, RFC and period, adds
 * the package count only when there is more than one, and stamps the current date and time.
 */
using System;
using DataAccessTemplate.WinForms;

namespace SistemaDescargaMasiva
{
    /// <summary>
    /// Notificación emergente cuando una descarga termina bien.
    /// </summary>
    public static class NotificacionesDescarga
    {
        public static void Mostrar(int idDescarga, string rfc,
            string fechaInicio, string fechaFin, int paquetes, string origen)
        {
            DateTime cuando = DateTime.Now;

            try
            {
                Notificaciones.Exito(
                    $"Descarga #{idDescarga}  ·  {origen}\n" +
                    $"RFC: {rfc}\n" +
                    $"Periodo: {Fecha(fechaInicio)} al {Fecha(fechaFin)}" +
                    (paquetes > 1 ? $"  ·  {paquetes} paquetes" : "") + "\n" +
                    $"Realizada el {cuando:dd/MM/yyyy} a las {cuando:HH:mm:ss}",
                    0,
                    "✓ Descarga exitosa");

                Logger.Info($"Notificación mostrada: descarga #{idDescarga} " +
                            $"({origen}) a las {cuando:HH:mm:ss}");
            }
            catch (Exception ex)
            {
                Logger.Error("No se pudo mostrar la notificación de descarga " +
                             idDescarga, ex);
            }
        }

        private static string Fecha(string valor)
        {
            // Reformats a parsable date as dd/MM/yyyy; any other text is returned as is.
            if (!DateTime.TryParse(valor, out DateTime d))
                return valor;

            return d.ToString("dd/MM/yyyy");
        }
    }
}
