/*
 * Builds the signed verification call for one download request and turns the reply into package
 * ids, an empty string or an exception. Generate digests the des:VerificaSolicitudDescarga element
 * and signs the SignedInfo from Solicitud.BuildSignedInfo. It then embeds the block from
 * Solicitud.BuildFirmaXml inside des:solicitud. When IdDescarga is above zero, GetResult writes
 * the request state and any rejection into the descargas row through Actualizar, which uses the
 * shared ConexionBD.conexion.
 */
using System.Data.OleDb;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace SistemaDescargaMasiva
{
    /// <summary>
    /// Builds and signs the verification of one request, and reads its state and package ids.
    /// </summary>
    internal sealed class VerificaSolicitud : SoapRequestBase
    {
        /// <summary>
        /// Row id in the descargas table; above zero, the SAT's state of the request is written to it.
        /// </summary>
        public int IdDescarga { get; set; }

        public VerificaSolicitud(string url, string soapAction)
            : base(url, soapAction) { }

        public void Generate(X509Certificate2 certificate, string rfcSolicitante, string idSolicitud)
        {
            // The digested fragment and the body carry the same attributes in the same order.
            string elemento = "<des:VerificaSolicitudDescarga xmlns:des=\"http://DescargaMasivaTerceros.sat.gob.mx\">"
                + "<des:solicitud IdSolicitud=\"" + idSolicitud + "\" RfcSolicitante=\"" + rfcSolicitante + "\">"
                + "</des:solicitud>"
                + "</des:VerificaSolicitudDescarga>";

            string digestValue = CreateDigest(elemento);
            string firmaValue = Sign(Solicitud.BuildSignedInfo(digestValue), certificate);

            // Here des is declared on the Envelope, while the digested fragment declares it on its
            // own element. The signature block sits inside des:solicitud, which was empty when
            // digested.
            this.xml = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\""
                + " xmlns:des=\"http://DescargaMasivaTerceros.sat.gob.mx\""
                + " xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\">"
                + "<s:Header/>"
                + "<s:Body>"
                + "<des:VerificaSolicitudDescarga>"
                + "<des:solicitud IdSolicitud=\"" + idSolicitud + "\" RfcSolicitante=\"" + rfcSolicitante + "\">"
                + Solicitud.BuildFirmaXml(digestValue, firmaValue, certificate)
                + "</des:solicitud>"
                + "</des:VerificaSolicitudDescarga>"
                + "</s:Body></s:Envelope>";

            Logger.Info("Verificación generada: solicitud=" + idSolicitud + ", solicitante=" + rfcSolicitante);
        }

        /// <summary>
        /// Returns the IdsPaquetes elements as XML when the request is finished (EstadoSolicitud 3),
        /// and an empty string while it is accepted or in process (1, 2).
        /// </summary>
        public override string GetResult(XmlDocument xmlDoc)
        {
            var nodos = xmlDoc.GetElementsByTagName("VerificaSolicitudDescargaResult");
            // A reply without the result element cannot be read at all, so it is logged whole and
            // rejected before any attribute is touched.
            if (nodos.Count == 0 || nodos[0].Attributes == null)
            {
                Logger.Error("No se encontró nodo resultado en respuesta de verificación.\n" + xmlDoc.OuterXml);
                throw new SatRespuestaException("No se encontró nodo resultado en la respuesta del SAT.");
            }

            XmlNode resultado = nodos[0];
            // A missing attribute becomes an empty string, so a reply without CodEstatus fails the
            // 5000 test below.
            string codEstatus = resultado.Attributes["CodEstatus"]?.Value ?? "";
            string estado = resultado.Attributes["EstadoSolicitud"]?.Value ?? "";
            string codigoEstado = resultado.Attributes["CodigoEstadoSolicitud"]?.Value ?? "";
            string numeroCfdis = resultado.Attributes["NumeroCFDIs"]?.Value ?? "";
            string mensaje = resultado.Attributes["Mensaje"]?.Value ?? "";

            Logger.Info("Respuesta verificación SAT: CodEstatus=" + codEstatus + ", EstadoSolicitud=" + estado
                + ", CodigoEstadoSolicitud=" + codigoEstado + ", NumeroCFDIs=" + numeroCfdis + ", Mensaje=" + mensaje);

            // The state is stored before the rejection check, so a rejected request still has its
            // numeric EstadoSolicitud saved; an empty or non-numeric state is not written.
            if (IdDescarga > 0 && int.TryParse(estado, out _))
                Actualizar("Update descargas set EstadoSolicitud = ? where idDescarga = ?", estado);

            // Traced: CodEstatus 5000 with state 2 passes and returns empty at the next check, and
            // 5000 with 3 returns the packages. 5000 with 5, or any other CodEstatus, marks the
            // row with IdEstatusDescarga 2 and throws, passing CodEstatus to the exception.
            if (codEstatus != "5000" || estado == "4" || estado == "5" || estado == "6")
            {
                if (IdDescarga > 0)
                    Actualizar("Update descargas set IdEstatusDescarga = 2, Mensaje = ? where idDescarga = ?", mensaje);
                throw new SatRespuestaException("El SAT rechazó la verificación [" + codEstatus + "/" + estado + "/"
                    + codigoEstado + "]: " + mensaje, codEstatus);
            }

            // Any state other than 3 that got past the check, such as 1, 2 or an empty one, yields
            // an empty result.
            if (estado != "3")
                return string.Empty;

            var paquetes = new StringBuilder();
            // Every IdsPaquetes element in the reply is rewrapped on its own. With none present,
            // the result is empty, just as for a request still in process.
            foreach (XmlNode nodo in xmlDoc.GetElementsByTagName("IdsPaquetes"))
                paquetes.Append("<IdsPaquetes>").Append(nodo.InnerText.Trim()).Append("</IdsPaquetes>");
            Logger.Info("Paquetes listos: " + paquetes);
            return paquetes.ToString();
        }

        private void Actualizar(string query, string valor)
        {
            // OleDb binds by position: the values follow the order of the ? placeholders.
            using (var cmd = new OleDbCommand(query, ConexionBD.conexion))
            {
                // Both queries have two placeholders, the value first and the row id second.
                cmd.Parameters.AddWithValue("@Valor", valor);
                cmd.Parameters.AddWithValue("@IdDescarga", IdDescarga);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (OleDbException ex)
                {
                    // A database error is logged and not rethrown, so the verification result or
                    // exception still reaches the caller.
                    Logger.Error("Error BD VerificaSolicitud: " + query + " | param=" + valor, ex);
                }
            }
        }
    }
}
