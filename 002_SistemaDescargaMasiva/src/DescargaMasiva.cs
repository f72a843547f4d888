/*
 * Drives the bulk CFDI download against the SAT web services. It loads the signing certificate
 * from the Pfx bytes, authenticates to get a token, submits a request, checks it, downloads
 * packages and stores their XML files. Each step builds a signed SOAP request object with its
 * endpoint URL and action, then sends it with the token from ObtenerToken. The request parameters
 * and output settings are static properties shared by every method, so the caller sets them before
 * the chain starts and leaves them unchanged while it runs. GuardarSolicitud turns a package's
 * Base64 ZIP into XML files named after their UUID, and DescargarSolicitud builds and reads the
 * package download exchange.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using DataAccessTemplate.Core.Common;

namespace SistemaDescargaMasiva
{
    /// <summary>
    /// Because it is static, its properties hold one download's settings for the whole process, and
    /// a second download with other settings would overwrite them.
    /// </summary>
    public static class DescargaMasiva
    {
        // ── URLs y Actions ──
        private static readonly string UrlAutentica = EnvLoader.Get("URL_SAT_AUTENTICACION", "https://cfdidescargamasivasolicitud.clouda.sat.gob.mx/Autenticacion/Autenticacion.svc");
        /// <summary>
        /// Each endpoint URL is read through EnvLoader.Get with the SAT address as its second
        /// argument, while each SOAP action is a fixed constant.
        /// </summary>
        private const string ActionAutentica = "http://DescargaMasivaTerceros.gob.mx/IAutenticacion/Autentica";
        private static readonly string UrlSolicitud = EnvLoader.Get("URL_SAT_SOLICITUD", "https://cfdidescargamasivasolicitud.clouda.sat.gob.mx/SolicitaDescargaService.svc");
        private const string ActionSolicitudEmitidos = "http://DescargaMasivaTerceros.sat.gob.mx/ISolicitaDescargaService/SolicitaDescargaEmitidos";
        private const string ActionSolicitudRecibidos = "http://DescargaMasivaTerceros.sat.gob.mx/ISolicitaDescargaService/SolicitaDescargaRecibidos";
        private static readonly string UrlVerificar = EnvLoader.Get("URL_SAT_VERIFICACION", "https://cfdidescargamasivasolicitud.clouda.sat.gob.mx/VerificaSolicitudDescargaService.svc");
        private const string ActionVerificar = "http://DescargaMasivaTerceros.sat.gob.mx/IVerificaSolicitudDescargaService/VerificaSolicitudDescarga";
        private static readonly string UrlDescargar = EnvLoader.Get("URL_SAT_DESCARGA", "https://cfdidescargamasiva.clouda.sat.gob.mx/DescargaMasivaService.svc");
        private const string ActionDescargar = "http://DescargaMasivaTerceros.sat.gob.mx/IDescargaMasivaTercerosService/Descargar";

        // ── Propiedades configurables desde el llamador ──
        public static byte[] Pfx { get; set; }
        /// <summary>
        /// Password defaults to empty, and ObtenerCertificado passes it unchanged when loading the
        /// PFX.
        /// </summary>
        public static string Password { get; set; } = string.Empty;
        /// <summary>
        /// RutaDestino has no default; GuardarSolicitud creates it if absent and puts both the
        /// temporary ZIP and the output folder inside it.
        /// </summary>
        public static string RutaDestino { get; set; }
        public static string RfcSolicitante { get; set; } = string.Empty;
        /// <summary>
        /// RfcEmisor picks the request kind in GenerarSolicitud: any non-blank value selects issued
        /// CFDI, and blank selects received.
        /// </summary>
        public static string RfcEmisor { get; set; } = string.Empty;
        public static string RfcReceptor { get; set; } = string.Empty;
        /// <summary>
        /// FechaInicial and FechaFinal go unchanged into the request and also form the output
        /// folder name.
        /// </summary>
        public static string FechaInicial { get; set; } = string.Empty;
        public static string FechaFinal { get; set; } = string.Empty;

        // Auxiliar: carga el certificado desde los bytes asignados en Pfx.
        public static X509Certificate2 ObtenerCertificado()
        {
            // Both a null and a zero-length Pfx are rejected before any certificate is built.
            if (Pfx == null || Pfx.Length == 0)
                throw new InvalidOperationException("No se ha cargado el certificado PFX. Configure DescargaMasiva.Pfx.");
            return new X509Certificate2(Pfx, Password);
        }

        /// <summary>
        /// Sends the signed authentication request and returns what Send yields; the other requests
        /// take that value as their token.
        /// </summary>
        public static string ObtenerToken(X509Certificate2 certificate)
        {
            Logger.Info("Iniciando autenticación con el SAT...");
            var peticion = new Autenticacion(UrlAutentica, ActionAutentica);
            peticion.Generate(certificate);
            var token = peticion.Send();
            Logger.Info("Autenticación exitosa.");
            return token;
        }

        /// <summary>
        /// tipoSolicitud and estadoComprobante default to "CFDI" and "Vigente", idDescarga is
        /// stored on the request object, and the dates and RFCs come from the static properties.
        /// </summary>
        public static string GenerarSolicitud(X509Certificate2 certificate, string token, int idDescarga, string tipoSolicitud = "CFDI", string estadoComprobante = "Vigente")
        {
            // Si RfcEmisor está vacío → Recibidos; si tiene valor → Emitidos
            bool esEmitidos = !string.IsNullOrWhiteSpace(RfcEmisor);
            string action = esEmitidos ? ActionSolicitudEmitidos : ActionSolicitudRecibidos;
            Logger.Info($"Generando solicitud {(esEmitidos ? "emitidos" : "recibidos")}: {FechaInicial} → {FechaFinal}");
            var peticion = new Solicitud(UrlSolicitud, action)
            {
                IdDescarga = idDescarga
            };
            peticion.Generate(
                certificate,
                RfcEmisor,
                RfcReceptor,
                RfcSolicitante,
                FechaInicial,
                FechaFinal,
                esEmitidos,
                tipoSolicitud,
                estadoComprobante
            );
            return peticion.Send(token);
        }

        /// <summary>
        /// Checks a request's state by its id and signs with the requester's RFC.
        /// </summary>
        public static string ValidarSolicitud(X509Certificate2 certificate, string token, string idSolicitud, int idDescarga)
        {
            Logger.Info("Verificando solicitud: " + idSolicitud);
            var peticion = new VerificaSolicitud(UrlVerificar, ActionVerificar)
            {
                IdDescarga = idDescarga
            };
            peticion.Generate(certificate, RfcSolicitante, idSolicitud);
            return peticion.Send(token);
        }

        /// <summary>
        /// Downloads one package by id; unlike the request and verification steps, it sets no
        /// IdDescarga.
        /// </summary>
        public static string DescargarPaquete(X509Certificate2 certificate, string token, string idPaquete)
        {
            Logger.Info("Descargando paquete: " + idPaquete);
            var peticion = new DescargarSolicitud(UrlDescargar, ActionDescargar);
            peticion.Generate(certificate, RfcSolicitante, idPaquete);
            return peticion.Send(token);
        }

        /// <summary>
        /// Writes the package ZIP, extracts it into a folder named after the date range and RFC,
        /// renames each XML after its UUID and deletes files without one. The packages of one request
        /// share that folder, so each one adds its files to those already there.
        /// </summary>
        public static void GuardarSolicitud(string idPaquete, string base64Zip)
        {
            if (string.IsNullOrWhiteSpace(base64Zip))
                throw new ArgumentNullException(nameof(base64Zip), "El SAT devolvió un paquete vacío.");

            // Invalid Base64 throws FormatException here, before anything is written to disk.
            byte[] bytes = Convert.FromBase64String(base64Zip);

            // Nombre de carpeta: rango_de_fechas + _RFC (menos fácil de confundir de un día pa otro)
            Directory.CreateDirectory(RutaDestino);
            // Received requests name the folder after the receiver and issued ones after the
            // issuer; when both are blank, the folder name ends in a bare underscore.
            string sufijo = !string.IsNullOrEmpty(RfcReceptor) ? RfcReceptor : RfcEmisor;
            string carpetaDestino = Path.Combine(RutaDestino, FechaInicial + "_" + FechaFinal + "_" + sufijo);
            // The ZIP sits beside the target folder, not inside it, so the steps below never
            // rename or delete it as one of the package's files.
            string zipPath = Path.Combine(RutaDestino, idPaquete + ".zip");

            Logger.Info("Guardando paquete en: " + carpetaDestino);

            // 1. Guardar ZIP
            File.WriteAllBytes(zipPath, bytes);

            // 2. Descomprimir sobre la carpeta destino: un archivo repetido se reemplaza (evita
            // duplicados) y los de paquetes anteriores de la misma solicitud se conservan.
            Directory.CreateDirectory(carpetaDestino);
            // Only entrada.Name is used, so any folder path inside the ZIP is dropped and entries
            // land flat in the target folder, overwriting files with the same name.
            using (ZipArchive paquete = ZipFile.OpenRead(zipPath))
                foreach (ZipArchiveEntry entrada in paquete.Entries)
                    entrada.ExtractToFile(Path.Combine(carpetaDestino, entrada.Name), true);
            // The ZIP is removed after extraction; if extraction throws, this line is never
            // reached and the ZIP stays in RutaDestino.
            File.Delete(zipPath);

            // 3. Renombrar archivos con UUID del CFDI
            var archivos = Directory.GetFiles(carpetaDestino);
            // Maps each file's full path to its upper-case UUID; files whose UUID can't be read
            // stay out of the map, which marks them for deletion below.
            var mapaRenombrar = new Dictionary<string, string>();

            // The listing also covers files from earlier packages; those already named after their
            // UUID map to their own name and stay in place.
            foreach (var archivo in archivos)
            {
                string uuid = ExtraerUuidDeXml(archivo);
                if (!string.IsNullOrWhiteSpace(uuid))
                    mapaRenombrar[archivo] = uuid.ToUpper();
            }

            int conUuid = 0;
            int sinUuid = 0;

            foreach (var kvp in mapaRenombrar)
            {
                string rutaVieja = kvp.Key;
                string nuevoNombre = kvp.Value + ".xml";
                string rutaNueva = Path.Combine(carpetaDestino, nuevoNombre);

                try
                {
                    // Example: a file "ab12.xml" whose UUID reads "ab12" gets the new name
                    // "AB12.xml". The names match when case is ignored but not exactly, so this
                    // branch moves the file through a unique temporary name in RutaDestino,
                    // because a case-insensitive file system would treat a direct move as a move
                    // onto itself.
                    if (string.Equals(Path.GetFileName(rutaVieja), nuevoNombre, StringComparison.OrdinalIgnoreCase) &&
                        !string.Equals(Path.GetFileName(rutaVieja), nuevoNombre, StringComparison.Ordinal))
                    {
                        // Si el nombre cambia por case (capitalización), usar rename directo
                        // ya que en Windows FileSystem es case-insensitive
                        string tempPath = Path.Combine(RutaDestino, "_tmp_" + Guid.NewGuid().ToString() + ".xml");
                        File.Move(rutaVieja, tempPath);
                        File.Move(tempPath, rutaNueva);
                    }
                    else if (!string.Equals(Path.GetFileName(rutaVieja), nuevoNombre, StringComparison.Ordinal))
                    {
                        // Eliminar destino si ya existe (ej. duplicado por capitalización)
                        if (File.Exists(rutaNueva))
                            File.Delete(rutaNueva);
                        File.Move(rutaVieja, rutaNueva);
                    }
                    // Also counted when the name was already right and nothing moved.
                    conUuid++;
                }
                catch (Exception ex)
                {
                    // A failed rename is logged and not counted; the file keeps its old name and,
                    // because it is in the map, is not deleted.
                    Logger.Error($"No se pudo renombrar {rutaVieja} → {rutaNueva}", ex);
                }
            }

            // Eliminar archivos sin UUID
            foreach (var archivo in archivos)
            {
                // Renamed paths no longer exist and fail File.Exists; any remaining file outside
                // the map, non-XML entries included, is deleted, and a failed delete is ignored
                // and not counted.
                if (File.Exists(archivo) && !mapaRenombrar.ContainsKey(archivo))
                {
                    try { File.Delete(archivo); sinUuid++; } catch { }
                }
            }

            Logger.Info($"Paquete guardado: {conUuid} XML renombrados, " +
                        $"{sinUuid} eliminados sin UUID, en: {carpetaDestino}");
        }

        /// <summary>
        /// Lee el atributo UUID del nodo Timbre Fiscal Digital en un XML CFDI.
        /// </summary>
        private static string ExtraerUuidDeXml(string ruta)
        {
            try
            {
                using (var reader = new XmlTextReader(ruta))
                {
                    // DTDs are skipped and no resolver is set, so no external resource is fetched
                    // while reading.
                    reader.DtdProcessing = DtdProcessing.Ignore;
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Element names are compared in upper case with Contains, so a
                            // prefixed name such as tfd:TimbreFiscalDigital matches.
                            string elem = reader.Name.ToUpper();
                            // El Timbre Fiscal Digital del SAT
                            while (reader.MoveToNextAttribute())
                            {
                                // Every attribute of every element is walked, but only an
                                // attribute named UUID, in any case, on a TimbreFiscalDigital
                                // element ends the search and returns its value.
                                if (elem.Contains("TIMBREFISCALDIGITAL") &&
                                    reader.Name.ToUpper() == "UUID")
                                {
                                    return reader.Value;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An unreadable or malformed file is logged and yields an empty string, the same
                // result as a file with no stamp.
                Logger.Error("Error al extraer UUID de " + ruta, ex);
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Builds and reads the package download exchange, reusing Solicitud's helpers for SignedInfo
    /// and the signature XML.
    /// </summary>
    internal sealed class DescargarSolicitud : SoapRequestBase
    {
        public DescargarSolicitud(string url, string soapAction) : base(url, soapAction) { }

        public void Generate(X509Certificate2 certificate, string rfcSolicitante, string idPaquete)
        {
            var sb = new System.Text.StringBuilder();
            // The digest covers this standalone form of the request element, with its own
            // namespace declaration and no signature, so its attributes and their order have to
            // match the element written into the envelope below.
            sb.Append("<des:PeticionDescargaMasivaTercerosEntrada xmlns:des=\"http://DescargaMasivaTerceros.sat.gob.mx\">");
            sb.Append("<des:peticionDescarga IdPaquete=\"").Append(idPaquete).Append("\" RfcSolicitante=\"").Append(rfcSolicitante).Append("\"></des:peticionDescarga>");
            sb.Append("</des:PeticionDescargaMasivaTercerosEntrada>");

            string digest = CreateDigest(sb.ToString());
            string signedInfo = Solicitud.BuildSignedInfo(digest);
            // The digest goes into SignedInfo, and the certificate signs SignedInfo.
            string signature = Sign(signedInfo, certificate);

            // The finished envelope is stored in the inherited xml field, with an empty header and
            // the signature block placed inside peticionDescarga.
            xml = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" xmlns:des=\"http://DescargaMasivaTerceros.sat.gob.mx\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\">";
            xml += "<s:Header/>";
            xml += "<s:Body>";
            xml += "<des:PeticionDescargaMasivaTercerosEntrada>";
            xml += "<des:peticionDescarga IdPaquete=\"" + idPaquete + "\" RfcSolicitante=\"" + rfcSolicitante + "\">";
            xml += Solicitud.BuildFirmaXml(digest, signature, certificate);
            xml += "</des:peticionDescarga>";
            xml += "</des:PeticionDescargaMasivaTercerosEntrada>";
            xml += "</s:Body>";
            xml += "</s:Envelope>";
            Logger.Info("Descarga generada: paquete=" + idPaquete + ", solicitante=" + rfcSolicitante);
        }

        public override string GetResult(XmlDocument xmlDoc)
        {
            // Finds Paquete elements by tag name and returns the inner XML of the first, which is
            // the Base64 text GuardarSolicitud decodes.
            var nodos = xmlDoc.GetElementsByTagName("Paquete");
            if (nodos.Count == 0)
            {
                // El SAT devuelve Estado y mensaje de error en lugar de Paquete cuando aún no está lista
                var msgNodos = xmlDoc.GetElementsByTagName("RespuestaDescargaMasivaTercerosSalida");
                // The error text is the Mensaje attribute of the response element when present,
                // and otherwise the whole response XML.
                string msg = msgNodos.Count > 0 ? (msgNodos[0].Attributes?["Mensaje"]?.Value ?? xmlDoc.OuterXml) : xmlDoc.OuterXml;
                Logger.Error("Respuesta de descarga no contiene 'Paquete': " + msg);
                throw new SatRespuestaException("El SAT no devolvió el paquete solicitado: " + msg);
            }
            string valor = nodos[0].InnerXml;
            Logger.Info($"Paquete recibido, tamaño Base64: {valor.Length} chars");
            return valor;
        }
    }
}
