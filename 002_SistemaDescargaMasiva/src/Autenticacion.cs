/*
 * Builds a signed WS-Security envelope for the authentication call and pulls the token out of the
 * reply. Generate stamps a five-minute Timestamp, digests it and signs a SignedInfo that points at
 * it. It then stores the finished envelope in the xml field, so it has to run before that envelope
 * is sent. GetResult reads AutenticaResult from the parsed answer, or throws with the fault text
 * when no token is there. The digest and signature come from the inherited CreateDigest and Sign,
 * and the SignedInfo text comes from Solicitud.BuildSignedInfo.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace SistemaDescargaMasiva
{
    /// <summary>
    /// Builds and signs the authentication envelope (WS-Security) and reads the token the service
    /// returns for the certificate.
    /// </summary>
    internal sealed class Autenticacion : SoapRequestBase
    {
        private const string NsUtilidad = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const string TipoX509 = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";

        public Autenticacion(string url, string soapAction)
            : base(url, soapAction) { }

        public void Generate(X509Certificate2 certificate)
        {
            // The token is valid for five minutes from now, in UTC as the service expects.
            DateTime ahora = DateTime.UtcNow;
            // Both stamps come from UtcNow, which makes the literal trailing Z accurate, and they
            // keep millisecond precision. The same two strings go into the digested fragment and
            // into the envelope, so they are formatted once and reused.
            string creado = ahora.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            string expira = ahora.AddMinutes(5).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            // A fresh id on each call ties the BinarySecurityToken to the KeyInfo reference below;
            // both places must carry the same value.
            string idToken = "uuid-" + Guid.NewGuid().ToString() + "-1";

            // The digest covers the Timestamp in its canonical form, with its namespace on itself.
            string timestamp = "<u:Timestamp xmlns:u=\"" + NsUtilidad + "\" u:Id=\"_0\">"
                + "<u:Created>" + creado + "</u:Created>"
                + "<u:Expires>" + expira + "</u:Expires>"
                + "</u:Timestamp>";

            string digestValue = CreateDigest(timestamp);
            // The signature covers the string returned here, while the envelope writes its own
            // SignedInfo pointing at #_0. So wherever this text holds <Reference URI=""> it is
            // pointed at the Timestamp's Id, keeping the signed text and the written text in step.
            string signedInfo = Solicitud.BuildSignedInfo(digestValue).Replace("<Reference URI=\"\">", "<Reference URI=\"#_0\">");
            string firmaValue = Sign(signedInfo, certificate);

            // The embedded Timestamp inherits the u prefix from the Envelope. Exclusive
            // canonicalization writes that namespace onto the Timestamp itself, which is why the
            // digested string above declares it there. Its Created and Expires must be the exact
            // strings that were digested.
            this.xml = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:u=\"" + NsUtilidad + "\">"
                + "<s:Header>"
                + "<o:Security s:mustUnderstand=\"1\" xmlns:o=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">"
                + "<u:Timestamp u:Id=\"_0\">"
                + "<u:Created>" + creado + "</u:Created>"
                + "<u:Expires>" + expira + "</u:Expires>"
                + "</u:Timestamp>"
                + "<o:BinarySecurityToken u:Id=\"" + idToken + "\" ValueType=\"" + TipoX509 + "\""
                + " EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">"
                + Convert.ToBase64String(certificate.RawData)
                + "</o:BinarySecurityToken>"
                + "<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\">"
                + "<SignedInfo>"
                + "<CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>"
                + "<SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/>"
                + "<Reference URI=\"#_0\">"
                + "<Transforms><Transform Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/></Transforms>"
                + "<DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>"
                + "<DigestValue>" + digestValue + "</DigestValue>"
                + "</Reference></SignedInfo>"
                + "<SignatureValue>" + firmaValue + "</SignatureValue>"
                + "<KeyInfo><o:SecurityTokenReference>"
                + "<o:Reference ValueType=\"" + TipoX509 + "\" URI=\"#" + idToken + "\"/>"
                + "</o:SecurityTokenReference></KeyInfo>"
                + "</Signature>"
                + "</o:Security>"
                + "</s:Header>"
                + "<s:Body><Autentica xmlns=\"http://DescargaMasivaTerceros.gob.mx\"/></s:Body>"
                + "</s:Envelope>";

            Logger.Info("Autenticación generada: " + certificate.Subject + ", " + creado + " → " + expira);
        }

        public override string GetResult(XmlDocument xmlDoc)
        {
            // GetElementsByTagName matches the qualified name, so the token is found when
            // AutenticaResult carries no prefix. Only the first match is read, and a
            // whitespace-only value counts as missing.
            var nodos = xmlDoc.GetElementsByTagName("AutenticaResult");
            string token = nodos.Count > 0 ? nodos[0].InnerText.Trim() : "";
            if (string.IsNullOrEmpty(token))
            {
                // A fault carries its reason in faultstring; without it the whole answer is logged.
                var falla = xmlDoc.GetElementsByTagName("faultstring");
                string mensaje = falla.Count > 0 ? falla[0].InnerText : xmlDoc.OuterXml;
                Logger.Error("Respuesta de autenticación sin token: " + mensaje);
                throw new SatRespuestaException("El SAT no devolvió el token de autenticación: " + mensaje);
            }
            return token;
        }
    }
}
