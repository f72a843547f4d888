using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using DataAccessTemplate.Core.Common;

namespace SistemaDescargaMasiva
{
    /// <summary>
    /// Licencia del software: el serial de este equipo, las llamadas al servidor de licencias
    /// (URL_LICENCIAS) y la cadena de licencia guardada en el registro.
    /// </summary>
    /// <remarks>
    /// Una cadena de licencia es Base64(serial|aaaa-mm-dd) + "." + Base64(firma RSA-SHA256 de esos
    /// bytes), firmada con la llave cuya mitad pública es <see cref="LlavePublica.Xml"/>.
    /// </remarks>
    internal static class Licencia
    {
        private static readonly string UrlLicencias = EnvLoader.Get("URL_LICENCIAS", "https://www.importaxml.example/");
        private const int TimeoutMs = 15000;

        /// <summary>Serial de este equipo: el mismo de una ejecución a otra.</summary>
        public static string getSerialNumber()
        {
            string origen = Environment.MachineName;
            try
            {
                // Where the system keeps a machine id, it makes the serial unique to this install.
                if (File.Exists("/etc/machine-id"))
                    origen += "|" + File.ReadAllText("/etc/machine-id").Trim();
            }
            catch { }
            using (SHA1 sha = SHA1.Create())
            {
                string hex = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(origen))).Replace("-", "");
                return hex.Substring(0, 4) + "-" + hex.Substring(4, 4) + "-" + hex.Substring(8, 4) + "-" + hex.Substring(12, 4);
            }
        }

        public static string getMachineName()
        {
            return Environment.MachineName;
        }

        /// <summary>Valor seguro para una consulta de URL.</summary>
        public static string P(string valor)
        {
            return Uri.EscapeDataString(valor ?? "");
        }

        /// <summary>GET de URL_LICENCIAS + ruta; una WebException llega al llamador.</summary>
        public static string getContenidoWeb(string ruta)
        {
            var req = (HttpWebRequest)WebRequest.Create(UrlLicencias + ruta);
            req.Timeout = TimeoutMs;
            req.ReadWriteTimeout = TimeoutMs;
            using (var resp = (HttpWebResponse)req.GetResponse())
            using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                return sr.ReadToEnd().Trim();
        }

        public static bool TryGetContenidoWeb(string ruta, out string texto)
        {
            try
            {
                texto = getContenidoWeb(ruta);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Advertencia("Servidor de licencias sin respuesta (" + ex.Message + ")");
                texto = "";
                return false;
            }
        }

        /// <summary>
        /// Guarda la cadena solo si es una licencia de ese serial firmada con la llave del programa.
        /// </summary>
        public static bool GuardarCadenaLicencia(string serial, string cadena)
        {
            DateTime vence;
            if (!LeerLicencia(cadena, serial, out vence))
            {
                Logger.Advertencia("Cadena de licencia rechazada: no es válida para este equipo.");
                return false;
            }
            mdlAlreRo.SetKey(Actualizacion.RutaRegistro, "licencia", cadena);
            Logger.Info("Licencia guardada; vence " + vence.ToString("yyyy-MM-dd"));
            return true;
        }

        /// <summary>
        /// True solo si el servidor confirma la licencia y la guardada es de este serial, está
        /// firmada y no ha vencido. La WebException del servidor llega al llamador.
        /// </summary>
        public static bool checarLicenciaSoftware()
        {
            string serial = getSerialNumber();
            string respuesta = getContenidoWeb("licencia_software_prueba.php?validar=1&serial=" + P(serial)
                + "&nombrepc=" + P(getMachineName()));

            DateTime vence;
            return respuesta == "1" && LicenciaGuardada(serial, out vence) && vence >= DateTime.Today;
        }

        /// <summary>{texto, color} para lblInfoLic.</summary>
        public static string[] getTimeLicence()
        {
            DateTime vence;
            if (!LicenciaGuardada(getSerialNumber(), out vence))
                return new[] { "Sin licencia", "Red" };
            if (vence < DateTime.Today)
                return new[] { "Licencia vencida el " + vence.ToString("dd/MM/yyyy"), "Red" };
            return new[] { "Vigente hasta " + vence.ToString("dd/MM/yyyy"), "Green" };
        }

        public static string getOptionDescarga()
        {
            return mdlAlreRo.ACad(mdlAlreRo.GetKey(Actualizacion.RutaRegistro, "opcionDescarga"));
        }

        public static void setOptionDescarga(string opcion)
        {
            mdlAlreRo.SetKey(Actualizacion.RutaRegistro, "opcionDescarga", opcion);
        }

        /// <summary>Avisa al servidor que se hizo una descarga; su respuesta ("1": registrada).</summary>
        public static string guardarDescarga(string tipo)
        {
            string texto;
            TryGetContenidoWeb("licencia_descarga.php?serial=" + P(getSerialNumber()) + "&tipo=" + P(tipo), out texto);
            return texto;
        }

        /// <summary>Fecha de vencimiento que envía el servidor (aaaa-mm-dd o dd/mm/aaaa).</summary>
        public static bool TryParseFecha(string texto, out DateTime fecha)
        {
            return DateTime.TryParseExact((texto ?? "").Trim(), new[] { "yyyy-MM-dd", "dd/MM/yyyy" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out fecha);
        }

        /// <summary>La licencia guardada en el registro, leída como LeerLicencia.</summary>
        private static bool LicenciaGuardada(string serial, out DateTime vence)
        {
            return LeerLicencia(mdlAlreRo.ACad(mdlAlreRo.GetKey(Actualizacion.RutaRegistro, "licencia")), serial, out vence);
        }

        /// <summary>
        /// Verifica la firma de la cadena y que su serial sea el indicado; da su vencimiento.
        /// </summary>
        private static bool LeerLicencia(string cadena, string serial, out DateTime vence)
        {
            vence = DateTime.MinValue;
            try
            {
                string[] partes = (cadena ?? "").Trim().Split('.');
                if (partes.Length != 2)
                    return false;
                byte[] datos = Convert.FromBase64String(partes[0]);
                byte[] firma = Convert.FromBase64String(partes[1]);
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.PersistKeyInCsp = false;
                    rsa.FromXmlString(LlavePublica.Xml);
                    if (!rsa.VerifyData(datos, CryptoConfig.MapNameToOID("SHA256"), firma))
                        return false;
                }
                string[] campos = Encoding.UTF8.GetString(datos).Split('|');
                return campos.Length == 2 && campos[0] == serial && TryParseFecha(campos[1], out vence);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
