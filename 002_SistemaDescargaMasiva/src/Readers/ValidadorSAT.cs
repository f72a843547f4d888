using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using SistemaDescargaMasiva.Models;

namespace SistemaDescargaMasiva.Readers
{
    /// <summary>
    /// Consulta al SAT la vigencia de un CFDI mediante su servicio SOAP de consulta.
    /// La "expresion impresa" se arma con RFC de emisor, RFC receptor, total
    /// y folio fiscal; para CFDI posteriores a 3.2 se añaden los últimos
    /// 8 caracteres del sello. Cada consulta se reintenta si falla.
    /// </summary>
    public static class ValidadorSAT
    {
        /// <summary>
        /// Public SOAP endpoint for checking the status of a CFDI.
        /// </summary>
        public static readonly string URL = DataAccessTemplate.Core.Common.EnvLoader.Get("URL_SAT_CONSULTA",
            "https://consultaqr.facturaelectronica.sat.gob.mx/ConsultaCFDIService.svc");
        /// <summary>
        /// Must match the operation named in the envelope body, or the service rejects the call.
        /// </summary>
        private const string SOAP_ACTION =
            "http://tempuri.org/IConsultaCFDIService/Consulta";

        // estados que devuelve el servicio de verificación del SAT
        public const string VIGENTE = "Vigente";
        public const string CANCELADO = "Cancelado";
        public const string NO_ENCONTRADO = "No encontrado";
        /// <summary>
        /// Returned for missing input data or a 601 status code; EsRespuestaSAT excludes it, so it
        /// is never logged as a service answer.
        /// </summary>
        public const string DATOS_INVALIDOS = "Datos inválidos";

        // los aquí listados NO son respuestas del SAT (errores de red/parseo) y
        // nunca se guardan en la bitácora: la próxima validación reintenta.
        public const string SIN_CONEXION = "Sin conexión";
        public const string ERROR = "Error";

        public const string VALIDANDO = "Validando...";

        /// <summary>
        /// Public limit on concurrent queries; it stays below the connection limit of 16 set in
        /// CrearCliente.
        /// </summary>
        public const int CONSULTAS_SIMULTANEAS = 8;
        /// <summary>
        /// Total attempts, not extra retries: 2 means at most one retry.
        /// </summary>
        private const int REINTENTOS = 2;

        /// <summary>
        /// A single shared client, so sockets are reused across all queries.
        /// </summary>
        private static readonly HttpClient _http = CrearCliente();

        private static HttpClient CrearCliente()
        {
            // TLS 1.2 is OR-ed in so protocols that are already enabled stay enabled; .NET
            // Framework 4.7.2 may not offer it by default.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            // se amplía el límite de conexiones simultáneas por host
            if (ServicePointManager.DefaultConnectionLimit < 16)
                ServicePointManager.DefaultConnectionLimit = 16;
            // A timeout surfaces as TaskCanceledException and is reported as SIN_CONEXION.
            return new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        }

        /// <summary>True si la cadena corresponde a una de las respuestas del
        /// servicio del SAT (las únicas que se guardan en la bitácora).</summary>
        public static bool EsRespuestaSAT(string estado)
            => estado == VIGENTE || estado == CANCELADO || estado == NO_ENCONTRADO;

        /// <summary>Devuelve el estado del CFDI en el SAT,
        /// "Datos inválidos" si faltan datos para armar la expresión, o un
        /// error temporal ("Error", "Sin conexión").</summary>
        public static async Task<string> ConsultarAsync(DatosCFDI d)
        {
            // Checked before any network call, because the expression cannot be built without
            // these fields.
            if (d == null || string.IsNullOrWhiteSpace(d.FolioFiscal)
                || string.IsNullOrWhiteSpace(d.RfcEmisor)
                || string.IsNullOrWhiteSpace(d.RfcReceptor))
                return DATOS_INVALIDOS;

            string expresion = ArmarExpresion(d);
            string sobre = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                           "<s:Body><Consulta xmlns=\"http://tempuri.org/\">" +
                           "<expresionImpresa>" + SecurityElement.Escape(expresion) + "</expresionImpresa>" +
                           "</Consulta></s:Body></s:Envelope>";

            string ultimoError = ERROR;
            for (int intento = 1; intento <= REINTENTOS; intento++)
            {
                try
                {
                    using (var req = new HttpRequestMessage(HttpMethod.Post, URL))
                    {
                        req.Content = new StringContent(sobre, Encoding.UTF8, "text/xml");
                        // The SOAPAction header value must be enclosed in quotes.
                        req.Headers.TryAddWithoutValidation("SOAPAction", "\"" + SOAP_ACTION + "\"");
                        using (var resp = await _http.SendAsync(req).ConfigureAwait(false))
                        {
                            string body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                            // Any success code returns straight away, even when the body cannot be
                            // parsed; only non-success codes and exceptions are retried.
                            if (resp.IsSuccessStatusCode)
                                return InterpretarRespuesta(body);
                            ultimoError = ERROR;
                        }
                    }
                }
                catch (HttpRequestException) { ultimoError = SIN_CONEXION; }
                catch (TaskCanceledException) { ultimoError = SIN_CONEXION; }
                catch (Exception) { ultimoError = ERROR; }
                // The 700 ms wait happens only between attempts, never after the last one.
                if (intento < REINTENTOS)
                    await Task.Delay(700).ConfigureAwait(false);
            }
            // Reports the failure from the last attempt only.
            return ultimoError;
        }

        private static string ArmarExpresion(DatosCFDI d)
        {
            string re = (d.RfcEmisor ?? "").Trim();
            string rr = (d.RfcReceptor ?? "").Trim();
            string id = (d.FolioFiscal ?? "").Trim();
            // el CFDI 3.2 usa el formato viejo: el total va a 10 posiciones
            // enteras con 6 decimales, sin sello.
            bool v32 = (d.Version ?? "").StartsWith("3.2");
            if (v32)
                return "?re=" + re + "&rr=" + rr + "&tt=" + TotalCfdi32(d.Total) + "&id=" + id;
            // últimos 8 caracteres del sello
            string sello = (d.SelloCFD ?? "").Trim();
            // A seal shorter than 8 characters is sent whole, and an empty seal sends an empty fe.
            string fe = sello.Length >= 8 ? sello.Substring(sello.Length - 8) : sello;
            return "?re=" + re + "&rr=" + rr + "&tt=" + TotalCfdi33(d.Total) + "&id=" + id + "&fe=" + fe;
        }

        /// <summary>Total para 3.3 y 4.0: se recortan los ceros finales de los
        /// decimales pero se deja al menos uno tras el punto (ej: 15.0).
        /// Si no es un número, se devuelve tal cual.</summary>
        private static string TotalCfdi33(string total)
        {
            decimal t;
            // Invariant culture, so "1,234.50" parses the same on any machine locale.
            if (!decimal.TryParse(total, NumberStyles.Any, CultureInfo.InvariantCulture, out t))
                return (total ?? "").Trim();
            // Example: 15 becomes "15.000000", then "15.", then "15.0"; 337276.81 becomes
            // "337276.81".
            string s = t.ToString("0.000000", CultureInfo.InvariantCulture).TrimEnd('0');
            if (s.EndsWith(".")) s += "0";
            return s;
        }

        /// <summary>Total en v3.2: 10 posiciones enteras + punto + 6 decimales,
        /// ej: 0000337276.810000</summary>
        private static string TotalCfdi32(string total)
        {
            decimal t;
            // If parsing fails, t stays 0 and the total goes out as 0000000000.000000.
            decimal.TryParse(total, NumberStyles.Any, CultureInfo.InvariantCulture, out t);
            return t.ToString("0000000000.000000", CultureInfo.InvariantCulture);
        }

        private static string InterpretarRespuesta(string xml)
        {
            // Se buscan los elementos Estado y CodigoEstatus de la respuesta,
            // sin importar su namespace.
            try
            {
                var doc = System.Xml.Linq.XDocument.Parse(xml);
                string estado = Valor(doc, "Estado");
                string codigo = Valor(doc, "CodigoEstatus");

                if (estado.Equals(VIGENTE, StringComparison.OrdinalIgnoreCase)) return VIGENTE;
                // StartsWith also covers variants of the cancelled status that carry extra text
                // after the word.
                if (estado.StartsWith(CANCELADO, StringComparison.OrdinalIgnoreCase)) return CANCELADO;
                if (estado.IndexOf("No Encontrado", StringComparison.OrdinalIgnoreCase) >= 0
                        || codigo.IndexOf("602", StringComparison.Ordinal) >= 0)
                    return NO_ENCONTRADO;
                if (codigo.IndexOf("601", StringComparison.Ordinal) >= 0)
                    return DATOS_INVALIDOS;
                // Any other non-empty Estado is passed through as is, so callers can receive
                // strings that are none of the constants.
                return string.IsNullOrEmpty(estado) ? ERROR : estado;
            }
            catch
            {
                // A body that is not valid XML is reported as a temporary error.
                return ERROR;
            }
        }

        private static string Valor(System.Xml.Linq.XDocument doc, string nombreLocal)
        {
            // Takes the first element in document order with that local name, in any namespace.
            var elem = System.Linq.Enumerable.FirstOrDefault(doc.Descendants(),
                x => x.Name.LocalName == nombreLocal);
            return elem != null ? (elem.Value ?? "").Trim() : "";
        }
    }
}
