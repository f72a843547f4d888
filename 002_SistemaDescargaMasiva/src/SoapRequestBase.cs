/*
 * Base for SOAP calls: a subclass fills xml, and Send posts it as UTF-8 with the SOAPAction header
 * and an optional Authorization header, parses the reply and hands the XmlDocument to the
 * subclass's GetResult. Failures are mapped to the SatException types: HTTP and network errors,
 * carrying the server's error body when there is one, become SatComunicacionException; unparsable
 * XML becomes SatRespuestaException; anything else not already a SatException becomes
 * SatComunicacionException. CreateDigest and Sign give subclasses Base64 SHA-1 digests and RSA
 * PKCS#1 signatures over UTF-8 text.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace SistemaDescargaMasiva
{
    abstract class SoapRequestBase
    {
        protected string xml;
        private readonly string _url;
        private readonly string _soapAction;
        /// <summary>
        /// 120000 ms is two minutes, used as the request timeout.
        /// </summary>
        private const int TimeoutMs = 120_000;

        public abstract string GetResult(XmlDocument xmlDoc);

        protected SoapRequestBase(string url, string soapAction)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentNullException(nameof(url));
            if (string.IsNullOrWhiteSpace(soapAction))
                throw new ArgumentNullException(nameof(soapAction));

            _url = url;
            _soapAction = soapAction;
        }

        // ── Send ─────────────────────────────────────────────

        public string Send(string authorization = null)
        {
            if (xml == null)
                throw new InvalidOperationException(
                    "Debe llamar a Generate() antes de Send().");

            Logger.Soap("REQUEST →", xml);

            try
            {
                HttpWebRequest req = CrearRequest(_url, _soapAction);

                if (!string.IsNullOrEmpty(authorization))
                    req.Headers.Add(HttpRequestHeader.Authorization, authorization);

                using (Stream stream = req.GetRequestStream())
                using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
                    writer.Write(xml);

                string respuestaRaw;
                using (WebResponse resp = req.GetResponse())
                using (StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    respuestaRaw = sr.ReadToEnd();

                Logger.Soap("RESPONSE ←", respuestaRaw);

                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver keeps LoadXml from fetching external DTDs or entities named in
                // the reply.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(respuestaRaw);

                return GetResult(xmlDoc);
            }
            catch (WebException webEx)
            {
                string detalle = LeerCuerpoErrorHttp(webEx);
                Logger.Error($"Error HTTP al comunicar con SAT [{_url}]: {detalle}", webEx);
                throw new SatComunicacionException($"Error de comunicación con el SAT: {detalle}", webEx);
            }
            catch (XmlException xmlEx)
            {
                Logger.Error("La respuesta del SAT no es XML válido", xmlEx);
                throw new SatRespuestaException("La respuesta del SAT no pudo ser interpretada como XML.", xmlEx);
            }
            catch (Exception ex) when (!(ex is SatException))
            {
                Logger.Error("Error inesperado en Send()", ex);
                throw new SatComunicacionException($"Error inesperado: {ex.Message}", ex);
            }
        }

        // ── Firma ─────────────────────────────────────────────

        protected string CreateDigest(string sourceData)
        {
            byte[] data = Encoding.UTF8.GetBytes(sourceData);
            using (SHA1 sha1 = SHA1.Create())
                return Convert.ToBase64String(sha1.ComputeHash(data));
        }

        /// <summary>
        /// GetRSAPrivateKey returns null when the certificate carries no RSA private key, and the
        /// SignData call on it then throws.
        /// </summary>
        protected string Sign(string sourceData, X509Certificate2 certificate)
        {
            byte[] data = Encoding.UTF8.GetBytes(sourceData);
            using (RSA rsa = certificate.GetRSAPrivateKey())
                return Convert.ToBase64String(
                    rsa.SignData(data, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
        }

        // ── Privados ──────────────────────────────────────────

        private static HttpWebRequest CrearRequest(string url, string soapAction)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Timeout = TimeoutMs;
            req.Method = "POST";
            req.ContentType = "text/xml; charset=utf-8";
            req.Headers.Add("SOAPAction", soapAction);
            // SecurityProtocol is process-wide, so this setting applies to every later connection
            // in the program, not just this request.
            ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            return req;
        }

        /// <summary>
        /// Prefers the server's response body, which for a SOAP fault holds the detail; falls back
        /// to the exception message when there is no response or reading it fails.
        /// </summary>
        private static string LeerCuerpoErrorHttp(WebException wex)
        {
            if (wex.Response == null) return wex.Message;
            try
            {
                using (Stream rs = wex.Response.GetResponseStream())
                using (StreamReader sr = new StreamReader(rs, Encoding.UTF8))
                    return sr.ReadToEnd();
            }
            catch { return wex.Message; }
        }
    }
}
