/*
 * Builds the signed SOAP request that asks the SAT bulk-download service to start a download of
 * issued or received CFDI for a date range, and interprets the reply. Generate first assembles the
 * request element as a standalone string and digests it. It then wraps the digest in a SignedInfo
 * and signs that with the certificate. Finally it stores in the inherited xml field an envelope
 * that repeats the same request with the signature embedded as its last child. GetResult reads the
 * reply, records a rejection against the download row when IdDescarga is set, and returns the
 * request id on success.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace SistemaDescargaMasiva
{
    internal sealed class Solicitud : SoapRequestBase
    {
        /// <summary>
        /// Key of the local download row to mark when the service rejects the request; a value of 0
        /// or less means no row is touched.
        /// </summary>
        public int IdDescarga { get; set; }

        public Solicitud(string url, string soapAction)
            : base(url, soapAction) { }

        public void Generate(X509Certificate2 certificate,
            string rfcEmisor, string rfcReceptor, string rfcSolicitante,
            string fechaInicial, string fechaFinal,
            bool esEmitida = true,
            string tipoSolicitud = "CFDI",
            string estadoComprobante = "Vigente")
        {
            // Dates are expected as date-only strings, and the fixed times make the range cover
            // the whole first and last day; a date D becomes "DT00:00:00" through "DT23:59:59".
            string fechaHoraInicial = fechaInicial + "T00:00:00";
            string fechaHoraFinal = fechaFinal + "T23:59:59";

            string nombreElemento = esEmitida ? "SolicitaDescargaEmitidos" : "SolicitaDescargaRecibidos";

            // The receptor filter is added only for issued requests with a non-empty receptor; for
            // received requests the receptor RFC goes into the RfcReceptor attribute instead.
            string receptores = esEmitida && !string.IsNullOrEmpty(rfcReceptor)
                ? "<des:RfcReceptores><des:RfcReceptor>" + rfcReceptor + "</des:RfcReceptor></des:RfcReceptores>"
                : string.Empty;

            // Elemento para cálculo de digest (sin escape, texto plano para SHA1)
            string elementoSolicitud = "<des:" + nombreElemento
                + " xmlns:des=\"http://DescargaMasivaTerceros.sat.gob.mx\">"
                + "<des:solicitud"
                + (esEmitida ? " RfcEmisor=\"" + rfcEmisor + "\"" : " RfcReceptor=\"" + rfcReceptor + "\"")
                + " RfcSolicitante=\"" + rfcSolicitante + "\""
                + " FechaInicial=\"" + fechaHoraInicial + "\""
                + " FechaFinal=\"" + fechaHoraFinal + "\""
                + " EstadoComprobante=\"" + estadoComprobante + "\""
                + " TipoSolicitud=\"" + tipoSolicitud + "\">"
                + receptores
                + "</des:solicitud>"
                + "</des:" + nombreElemento + ">";

            // These three steps must run in this order: the digest covers the request element
            // without its Signature, SignedInfo carries that digest, and the signature is computed
            // over SignedInfo. The digest string declares xmlns:des on the element itself, while
            // the envelope declares it on Envelope. Its attributes, their order and the receptores
            // content must stay identical to the envelope's copy below, or the digest no longer
            // describes the element actually sent.
            string digestValue = CreateDigest(elementoSolicitud);
            string signedInfoFirma = BuildSignedInfo(digestValue);
            string firmaValue = Sign(signedInfoFirma, certificate);

            // Envelope SOAP completo con firma embebida
            string atributosSolicitud = esEmitida
                ? " RfcEmisor=\"" + rfcEmisor + "\""
                : " RfcReceptor=\"" + rfcReceptor + "\"";

            // The Signature is appended inside des:solicitud after the receptor filter; the digest
            // above was computed over this same element without it.
            this.xml = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\""
                + " xmlns:des=\"http://DescargaMasivaTerceros.sat.gob.mx\""
                + " xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\">"
                + "<s:Header/>"
                + "<s:Body>"
                + "<des:" + nombreElemento + ">"
                + "<des:solicitud" + atributosSolicitud
                + " RfcSolicitante=\"" + rfcSolicitante + "\""
                + " FechaInicial=\"" + fechaHoraInicial + "\""
                + " FechaFinal=\"" + fechaHoraFinal + "\""
                + " EstadoComprobante=\"" + estadoComprobante + "\""
                + " TipoSolicitud=\"" + tipoSolicitud + "\">"
                + receptores
                + BuildFirmaXml(digestValue, firmaValue, certificate)
                + "</des:solicitud>"
                + "</des:" + nombreElemento + ">"
                + "</s:Body></s:Envelope>";

            Logger.Info("Solicitud generada: emisor=" + rfcEmisor + ", receptor=" + rfcReceptor
                + ", tipo=" + tipoSolicitud + ", estado=" + estadoComprobante
                + ", " + fechaHoraInicial + " → " + fechaHoraFinal);
        }

        // ------------------------------------------------------------------ //

        public override string GetResult(XmlDocument xmlDoc)
        {
            // Tries the issued, received and generic result tag names in that order and uses the
            // first one found. GetElementsByTagName matches the qualified name, so a prefixed tag
            // would not be found.
            var nodeList = xmlDoc.GetElementsByTagName("SolicitaDescargaEmitidosResult");

            if (nodeList.Count == 0)
                nodeList = xmlDoc.GetElementsByTagName("SolicitaDescargaRecibidosResult");

            if (nodeList.Count == 0)
                nodeList = xmlDoc.GetElementsByTagName("SolicitaDescargaResult");

            if (nodeList.Count == 0 || nodeList[0].Attributes == null)
            {
                Logger.Error("No se encontró nodo resultado en respuesta de solicitud.\n" + xmlDoc.OuterXml);
                throw new SatRespuestaException("No se encontró nodo resultado en la respuesta del SAT.");
            }

            XmlNode resultado = nodeList[0];
            string codEstatus = resultado.Attributes["CodEstatus"]?.Value ?? "";
            string mensaje = resultado.Attributes["Mensaje"]?.Value ?? "";

            Logger.Info("Respuesta solicitud SAT: CodEstatus=" + codEstatus + ", Mensaje=" + mensaje);

            // Only "5000" counts as accepted. Any other code, including a missing one read as "",
            // stores status 2 and the service message as a query parameter when IdDescarga is
            // positive, then throws with the code attached.
            if (codEstatus != "5000")
            {
                if (IdDescarga > 0)
                    ConexionBD.ejecutaConsultaParametros(
                        "Update descargas set IdEstatusDescarga = 2, Mensaje = ? where idDescarga = " + IdDescarga, mensaje);
                throw new SatRespuestaException("El SAT rechazó la solicitud [" + codEstatus + "]: " + mensaje, codEstatus);
            }

            // Even with 5000, a blank IdSolicitud is treated as an error, so callers always get
            // either a non-empty id or an exception.
            string idSolicitud = resultado.Attributes["IdSolicitud"]?.Value;
            if (string.IsNullOrWhiteSpace(idSolicitud))
                throw new SatRespuestaException("El SAT respondió OK pero no devolvió IdSolicitud.");

            Logger.Info("IdSolicitud obtenido: " + idSolicitud);
            return idSolicitud;
        }

        // ------------------------------------------------------------------ //
        // Construcción de bloques XML para el envelope

        internal static string BuildSignedInfo(string digestValue)
        {
            // SignedInfo is written with explicit end tags and its own default namespace
            // declaration. Exclusive canonicalization of the SignedInfo inside the Signature
            // expands its self-closing elements into start and end tags and renders the inherited
            // namespace on SignedInfo, so both forms produce the same bytes. Any change here must
            // be mirrored in BuildFirmaXml, and the other way round.
            return "<SignedInfo xmlns=\"http://www.w3.org/2000/09/xmldsig#\">"
                + "<CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"></CanonicalizationMethod>"
                + "<SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"></SignatureMethod>"
                + "<Reference URI=\"\">"
                + "<Transforms><Transform Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"></Transform></Transforms>"
                + "<DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"></DigestMethod>"
                + "<DigestValue>" + digestValue + "</DigestValue>"
                + "</Reference></SignedInfo>";
        }

        internal static string BuildFirmaXml(string digestValue, string firmaValue, X509Certificate2 cert)
        {
            // KeyInfo identifies the certificate by issuer name plus serial number, as
            // X509Certificate2 returns them (the serial as a hex string), and also carries the
            // whole DER certificate in Base64 from RawData.
            return "<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\">"
                + "<SignedInfo>"
                + "<CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>"
                + "<SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/>"
                + "<Reference URI=\"\">"
                + "<Transforms><Transform Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/></Transforms>"
                + "<DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>"
                + "<DigestValue>" + digestValue + "</DigestValue>"
                + "</Reference></SignedInfo>"
                + "<SignatureValue>" + firmaValue + "</SignatureValue>"
                + "<KeyInfo><X509Data>"
                + "<X509IssuerSerial><X509IssuerName>" + cert.Issuer + "</X509IssuerName>"
                + "<X509SerialNumber>" + cert.SerialNumber + "</X509SerialNumber></X509IssuerSerial>"
                + "<X509Certificate>" + Convert.ToBase64String(cert.RawData) + "</X509Certificate>"
                + "</X509Data></KeyInfo>"
                + "</Signature>";
        }
    }
}
