// Stand-in for the servers ImportaXML talks to, which cannot be had here: the SAT's bulk-download
// services (authentication, request, verification, download), the SAT's CFDI status service
// (ConsultaCFDIService), the licence server and the update server. One HttpListener on 127.0.0.1.
//
//   mono Servidores.exe PUERTO CARPETA_CFDI [--paquete N] [--en-proceso N] [--cancelados ARCHIVO]
//                       [--actualizaciones CARPETA] [--padre PID]
//
// The SAT services do the real work on the folder of CFDI XML files: every envelope's digest and
// RSA-SHA1 signature are checked against the certificate it carries, a token is issued for that
// certificate's RFC (x500UniqueIdentifier) and required afterwards, each request's RFCs and dates
// are recorded, a verification reports the request's state and package ids (after N answers "in
// process" when --en-proceso N), and a download returns the Base64 zip of the matching files, at
// most --paquete files a package. The status service answers Vigente when an XML with that UUID,
// RFCs and total is in the folder, Cancelado for the UUIDs listed (one a line) in --cancelados,
// No Encontrado otherwise. The licence server refuses every call ("0"). The update server
// publishes the manifest of the ImportaXML_x.y.z.w.zip placed in --actualizaciones (its sha256,
// or the one in a .sha256 file beside it, and the Base64 signature in a .firma file beside it); it
// holds no private key.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace Servidores
{
    internal static class Programa
    {
        private const string Dsig = "http://www.w3.org/2000/09/xmldsig#";
        private const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const string Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

        private static string _carpeta;
        private static int _porPaquete = 1000;
        private static int _enProceso;
        private static string _cancelados;
        private static string _actualizaciones;

        /// <summary>
        /// Tokens live as long as the process and are never expired, whereas the SAT's
        /// bulk-download tokens lapse shortly after they are issued.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> Tokens = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, Peticion> Peticiones = new ConcurrentDictionary<string, Peticion>();

        private sealed class Peticion
        {
            public string RfcSolicitante, RfcEmisor, RfcReceptor;
            public DateTime Inicio, Fin;
            public bool Emitidos;
            public int Verificaciones;
            public List<List<string>> Paquetes;
        }

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("uso: Servidores.exe PUERTO CARPETA_CFDI [--paquete N] [--en-proceso N] [--cancelados ARCHIVO] [--actualizaciones CARPETA] [--padre PID]");
                return 2;
            }
            _carpeta = args[1];
            for (int i = 2; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--paquete": _porPaquete = int.Parse(args[i + 1]); break;
                    case "--en-proceso": _enProceso = int.Parse(args[i + 1]); break;
                    case "--cancelados": _cancelados = args[i + 1]; break;
                    case "--actualizaciones": _actualizaciones = args[i + 1]; break;
                    case "--padre":
                        // Ends with the process that started it (the tests).
                        int padre = int.Parse(args[i + 1]);
                        new System.Threading.Thread(() =>
                        {
                            // Mono cannot wait on a process it did not start, so it looks for it every second.
                            while (true)
                            {
                                try { System.Diagnostics.Process.GetProcessById(padre).Dispose(); }
                                catch (ArgumentException) { Environment.Exit(0); }
                                System.Threading.Thread.Sleep(1000);
                            }
                        }) { IsBackground = true }.Start();
                        break;
                }
            }

            var escucha = new HttpListener();
            escucha.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            escucha.Start();
            Console.WriteLine("Servidores escuchando en http://127.0.0.1:" + args[0] + "/");
            while (true)
            {
                HttpListenerContext contexto = escucha.GetContext();
                System.Threading.ThreadPool.QueueUserWorkItem(_ => Atender(contexto));
            }
        }

        private static void Atender(HttpListenerContext contexto)
        {
            string ruta = contexto.Request.Url.AbsolutePath;
            int estado = 200;
            byte[] cuerpo;
            string tipo = "text/xml; charset=utf-8";
            try
            {
                if (ruta.EndsWith(".php") && !ruta.EndsWith("/api/version.php"))
                {
                    // Licence server: no licence is registered for anyone.
                    cuerpo = Encoding.UTF8.GetBytes("0");
                    tipo = "text/plain";
                }
                else if (ruta.EndsWith("/api/version.php"))
                {
                    cuerpo = Encoding.UTF8.GetBytes(Manifiesto());
                    tipo = "text/plain";
                }
                else if (ruta.Contains("/actualizaciones/"))
                {
                    string archivo = Path.Combine(_actualizaciones ?? "", Path.GetFileName(ruta));
                    if (_actualizaciones == null || !File.Exists(archivo))
                        throw new FileNotFoundException(ruta);
                    cuerpo = File.ReadAllBytes(archivo);
                    tipo = "application/zip";
                }
                else
                {
                    string entrada;
                    using (var lector = new StreamReader(contexto.Request.InputStream, Encoding.UTF8))
                        entrada = lector.ReadToEnd();
                    var sobre = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
                    sobre.LoadXml(entrada);
                    string autorizacion = contexto.Request.Headers["Authorization"];
                    string respuesta;
                    if (ruta.EndsWith("Autenticacion.svc")) respuesta = Autenticar(sobre);
                    else if (ruta.EndsWith("SolicitaDescargaService.svc")) respuesta = Solicitar(sobre, autorizacion);
                    else if (ruta.EndsWith("VerificaSolicitudDescargaService.svc")) respuesta = Verificar(sobre, autorizacion);
                    else if (ruta.EndsWith("DescargaMasivaService.svc")) respuesta = Descargar(sobre, autorizacion);
                    else if (ruta.EndsWith("ConsultaCFDIService.svc")) respuesta = Consultar(sobre);
                    else throw new FileNotFoundException(ruta);
                    cuerpo = Encoding.UTF8.GetBytes(Sobre(respuesta));
                }
            }
            catch (FileNotFoundException)
            {
                estado = 404;
                cuerpo = Encoding.UTF8.GetBytes("No encontrado");
                tipo = "text/plain";
            }
            catch (Exception ex)
            {
                // A refused message is a SOAP fault, as the SAT answers it.
                estado = 500;
                cuerpo = Encoding.UTF8.GetBytes(Sobre("<s:Fault><faultcode>s:Client</faultcode><faultstring>"
                    + SecurityElementEscape(ex.Message) + "</faultstring></s:Fault>"));
            }
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + contexto.Request.HttpMethod + " " + ruta + " " + estado);
            contexto.Response.StatusCode = estado;
            contexto.Response.ContentType = tipo;
            contexto.Response.ContentLength64 = cuerpo.Length;
            contexto.Response.OutputStream.Write(cuerpo, 0, cuerpo.Length);
            contexto.Response.Close();
        }

        private static string Sobre(string cuerpo)
        {
            return "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" + cuerpo + "</s:Body></s:Envelope>";
        }

        private static string SecurityElementEscape(string texto) => System.Security.SecurityElement.Escape(texto ?? "");

        // ── Firma ─────────────────────────────────────────────

        /// <summary>
        /// The element as the client digests it: its text as sent, without its Signature, and with
        /// its own prefix declared first.
        /// </summary>
        private static string Fragmento(XmlElement elemento)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            var copia = (XmlElement)doc.ImportNode(elemento, true);
            doc.AppendChild(copia);
            foreach (XmlElement firma in copia.GetElementsByTagName("Signature", Dsig).Cast<XmlElement>().ToList())
                firma.ParentNode.RemoveChild(firma);
            string texto = copia.OuterXml;
            string declaracion = "xmlns:" + copia.Prefix + "=\"" + copia.NamespaceURI + "\"";
            int fin = texto.IndexOf('>');
            string inicio = texto.Substring(0, fin).Replace(" " + declaracion, "");
            inicio = inicio.Insert(copia.Name.Length + 1, " " + declaracion);
            return inicio + texto.Substring(fin);
        }

        /// <summary>
        /// Checks the digest of the element the signature references and the signature of its
        /// SignedInfo; returns the certificate that signed.
        /// </summary>
        private static X509Certificate2 VerificarFirma(XmlDocument sobre, XmlElement firmado, X509Certificate2 certificado)
        {
            var ns = new XmlNamespaceManager(sobre.NameTable);
            ns.AddNamespace("ds", Dsig);
            var firma = (XmlElement)sobre.SelectSingleNode("//ds:Signature", ns);
            if (firma == null)
                throw new InvalidOperationException("El mensaje no está firmado.");
            var signedInfo = (XmlElement)firma.SelectSingleNode("ds:SignedInfo", ns);
            // Unlike an XML-Signature verifier, this reads neither the Reference's URI nor its
            // Transforms nor its DigestMethod. It always hashes, with SHA-1, the element the
            // caller passes in, serialized by Fragmento rather than canonicalized.
            string digest = signedInfo.SelectSingleNode("ds:Reference/ds:DigestValue", ns).InnerText;
            using (SHA1 sha1 = SHA1.Create())
            {
                string calculado = Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(Fragmento(firmado))));
                if (calculado != digest)
                    throw new InvalidOperationException("El digest no corresponde al contenido firmado.");
            }

            // The certificate gets no chain or validity check, so any certificate whose key
            // verifies the signature is accepted, whereas the SAT accepts only certificates it
            // issued.
            if (certificado == null)
                certificado = new X509Certificate2(Convert.FromBase64String(
                    firma.SelectSingleNode("ds:KeyInfo/ds:X509Data/ds:X509Certificate", ns).InnerText));

            // SignedInfo's CanonicalizationMethod and SignatureMethod are not read either;
            // exclusive C14N and RSA with SHA-1 are always used.
            var c14n = new XmlDsigExcC14NTransform();
            var copia = new XmlDocument { PreserveWhitespace = true };
            copia.AppendChild(copia.ImportNode(signedInfo, true));
            c14n.LoadInput(copia);
            byte[] canonico;
            using (var flujo = (Stream)c14n.GetOutput(typeof(Stream)))
            using (var mem = new MemoryStream())
            {
                flujo.CopyTo(mem);
                canonico = mem.ToArray();
            }
            byte[] valor = Convert.FromBase64String(firma.SelectSingleNode("ds:SignatureValue", ns).InnerText);
            using (RSA rsa = certificado.GetRSAPublicKey())
            {
                if (!rsa.VerifyData(canonico, valor, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
                    throw new InvalidOperationException("La firma no corresponde al certificado.");
            }
            return certificado;
        }

        private static string RfcDe(X509Certificate2 certificado)
        {
            Match rfc = Regex.Match(certificado.Subject, @"(?:OID\.2\.5\.4\.45|x500UniqueIdentifier)=""?([A-ZÑ&0-9]{12,13})");
            if (!rfc.Success)
                throw new InvalidOperationException("El certificado no trae RFC.");
            return rfc.Groups[1].Value;
        }

        private static XmlElement Operacion(XmlDocument sobre)
        {
            XmlNode cuerpo = sobre.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0];
            return cuerpo.ChildNodes.OfType<XmlElement>().First();
        }

        /// <summary>The RFC of the token in the WRAP header; a missing or unknown token is refused.</summary>
        private static string RfcDelToken(string autorizacion, X509Certificate2 certificado)
        {
            Match token = Regex.Match(autorizacion ?? "", "^WRAP access_token=\"(.+)\"$");
            string rfc;
            if (!token.Success || !Tokens.TryGetValue(token.Groups[1].Value, out rfc))
                throw new InvalidOperationException("Token inválido o ausente.");
            if (rfc != RfcDe(certificado))
                throw new InvalidOperationException("El token no es del certificado que firma.");
            return rfc;
        }

        // ── Servicios de descarga masiva ──────────────────────

        private static string Autenticar(XmlDocument sobre)
        {
            var ns = new XmlNamespaceManager(sobre.NameTable);
            ns.AddNamespace("o", Wsse);
            ns.AddNamespace("u", Wsu);
            var timestamp = (XmlElement)sobre.SelectSingleNode("//o:Security/u:Timestamp", ns);
            var token = sobre.SelectSingleNode("//o:Security/o:BinarySecurityToken", ns);
            if (timestamp == null || token == null)
                throw new InvalidOperationException("Falta el Timestamp o el BinarySecurityToken.");
            DateTime expira = DateTime.Parse(timestamp.SelectSingleNode("u:Expires", ns).InnerText,
                CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            if (expira < DateTime.UtcNow)
                throw new InvalidOperationException("El mensaje ha expirado.");
            X509Certificate2 certificado = VerificarFirma(sobre, timestamp, new X509Certificate2(Convert.FromBase64String(token.InnerText)));
            string rfc = RfcDe(certificado);
            string valor = Convert.ToBase64String(Guid.NewGuid().ToByteArray()) + Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            Tokens[valor] = rfc;
            Console.WriteLine("Token emitido para " + rfc);
            return "<AutenticaResponse xmlns=\"http://DescargaMasivaTerceros.gob.mx\"><AutenticaResult>"
                + HttpUtility.UrlEncode(valor) + "</AutenticaResult></AutenticaResponse>";
        }

        private static string Solicitar(XmlDocument sobre, string autorizacion)
        {
            XmlElement operacion = Operacion(sobre);
            X509Certificate2 certificado = VerificarFirma(sobre, operacion, null);
            string rfc = RfcDelToken(autorizacion, certificado);
            var solicitud = (XmlElement)operacion.GetElementsByTagName("solicitud", operacion.NamespaceURI)[0];
            string nombre = operacion.LocalName + "Result";
            Func<string, string, string> respuesta = (cod, msg) => "<" + operacion.LocalName + "Response xmlns=\"http://DescargaMasivaTerceros.sat.gob.mx\"><"
                + nombre + " CodEstatus=\"" + cod + "\" Mensaje=\"" + msg + "\"" + "{0}/></" + operacion.LocalName + "Response>";

            var peticion = new Peticion
            {
                RfcSolicitante = solicitud.GetAttribute("RfcSolicitante"),
                RfcEmisor = solicitud.GetAttribute("RfcEmisor"),
                RfcReceptor = solicitud.GetAttribute("RfcReceptor"),
                Emitidos = operacion.LocalName == "SolicitaDescargaEmitidos",
                Inicio = DateTime.Parse(solicitud.GetAttribute("FechaInicial"), CultureInfo.InvariantCulture),
                Fin = DateTime.Parse(solicitud.GetAttribute("FechaFinal"), CultureInfo.InvariantCulture)
            };
            var receptores = operacion.GetElementsByTagName("RfcReceptor", operacion.NamespaceURI);
            if (peticion.Emitidos && receptores.Count > 0)
                peticion.RfcReceptor = receptores[0].InnerText;

            if (peticion.RfcSolicitante != rfc)
                return string.Format(respuesta("300", "Usuario No Válido"), "");
            if (peticion.Fin < peticion.Inicio)
                return string.Format(respuesta("301", "XML Mal Formado: la fecha final es anterior a la inicial"), "");
            if ((peticion.Emitidos ? peticion.RfcEmisor : peticion.RfcReceptor) != rfc)
                return string.Format(respuesta("300", "Usuario No Válido: el RFC de la solicitud no es el del solicitante"), "");

            string id = Guid.NewGuid().ToString().ToUpper();
            Peticiones[id] = peticion;
            Console.WriteLine("Solicitud " + id + ": " + (peticion.Emitidos ? "emitidos" : "recibidos") + " emisor=" + peticion.RfcEmisor
                + " receptor=" + peticion.RfcReceptor + " " + peticion.Inicio.ToString("s") + " - " + peticion.Fin.ToString("s"));
            return string.Format(respuesta("5000", "Solicitud Aceptada"), " IdSolicitud=\"" + id + "\"");
        }

        private static string Verificar(XmlDocument sobre, string autorizacion)
        {
            XmlElement operacion = Operacion(sobre);
            X509Certificate2 certificado = VerificarFirma(sobre, operacion, null);
            string rfc = RfcDelToken(autorizacion, certificado);
            var solicitud = (XmlElement)operacion.GetElementsByTagName("solicitud", operacion.NamespaceURI)[0];
            string id = solicitud.GetAttribute("IdSolicitud");

            Peticion peticion;
            string atributos;
            string paquetes = "";
            if (!Peticiones.TryGetValue(id, out peticion) || peticion.RfcSolicitante != rfc)
                atributos = "CodEstatus=\"5000\" EstadoSolicitud=\"5\" CodigoEstadoSolicitud=\"5004\" NumeroCFDIs=\"0\" Mensaje=\"No se encontró la solicitud\"";
            else if (++peticion.Verificaciones <= _enProceso)
                atributos = "CodEstatus=\"5000\" EstadoSolicitud=\"2\" CodigoEstadoSolicitud=\"5000\" NumeroCFDIs=\"0\" Mensaje=\"Solicitud Aceptada\"";
            else
            {
                if (peticion.Paquetes == null)
                {
                    List<string> archivos = Coincidentes(peticion);
                    peticion.Paquetes = new List<List<string>>();
                    for (int i = 0; i < archivos.Count; i += _porPaquete)
                        peticion.Paquetes.Add(archivos.Skip(i).Take(_porPaquete).ToList());
                }
                int total = peticion.Paquetes.Sum(p => p.Count);
                if (total == 0)
                    atributos = "CodEstatus=\"5000\" EstadoSolicitud=\"5\" CodigoEstadoSolicitud=\"5004\" NumeroCFDIs=\"0\" Mensaje=\"No se encontró la información\"";
                else
                {
                    atributos = "CodEstatus=\"5000\" EstadoSolicitud=\"3\" CodigoEstadoSolicitud=\"5000\" NumeroCFDIs=\"" + total + "\" Mensaje=\"Solicitud Aceptada\"";
                    for (int i = 0; i < peticion.Paquetes.Count; i++)
                        paquetes += "<IdsPaquetes>" + id + "_" + (i + 1).ToString("00") + "</IdsPaquetes>";
                }
            }
            return "<VerificaSolicitudDescargaResponse xmlns=\"http://DescargaMasivaTerceros.sat.gob.mx\"><VerificaSolicitudDescargaResult "
                + atributos + ">" + paquetes + "</VerificaSolicitudDescargaResult></VerificaSolicitudDescargaResponse>";
        }

        private static string Descargar(XmlDocument sobre, string autorizacion)
        {
            XmlElement operacion = Operacion(sobre);
            X509Certificate2 certificado = VerificarFirma(sobre, operacion, null);
            string rfc = RfcDelToken(autorizacion, certificado);
            var peticionDescarga = (XmlElement)operacion.GetElementsByTagName("peticionDescarga", operacion.NamespaceURI)[0];
            string idPaquete = peticionDescarga.GetAttribute("IdPaquete");

            int separador = idPaquete.LastIndexOf('_');
            Peticion peticion;
            int numero;
            if (separador < 0 || !Peticiones.TryGetValue(idPaquete.Substring(0, separador), out peticion) || peticion.RfcSolicitante != rfc
                || peticion.Paquetes == null || !int.TryParse(idPaquete.Substring(separador + 1), out numero)
                || numero < 1 || numero > peticion.Paquetes.Count)
                return "<RespuestaDescargaMasivaTercerosSalida xmlns=\"http://DescargaMasivaTerceros.sat.gob.mx\" CodEstatus=\"5004\" Mensaje=\"No se encontró la información\"/>";

            byte[] zip;
            using (var mem = new MemoryStream())
            {
                using (var archivo = new ZipArchive(mem, ZipArchiveMode.Create, true))
                    foreach (string ruta in peticion.Paquetes[numero - 1])
                        archivo.CreateEntryFromFile(ruta, Path.GetFileName(ruta));
                zip = mem.ToArray();
            }
            return "<RespuestaDescargaMasivaTercerosSalida xmlns=\"http://DescargaMasivaTerceros.sat.gob.mx\" CodEstatus=\"5000\" Mensaje=\"Solicitud Aceptada\"/>"
                + "<RespuestaDescargaMasivaTercerosEntrada xmlns=\"http://DescargaMasivaTerceros.sat.gob.mx\"><Paquete>"
                + Convert.ToBase64String(zip) + "</Paquete></RespuestaDescargaMasivaTercerosEntrada>";
        }

        /// <summary>The CFDI of the folder whose RFCs and date fall in the request, cancelled ones left out.</summary>
        private static List<string> Coincidentes(Peticion peticion)
        {
            HashSet<string> cancelados = Cancelados();
            var lista = new List<string>();
            foreach (string ruta in Directory.GetFiles(_carpeta, "*.xml").OrderBy(r => r))
            {
                Cfdi cfdi = Cfdi.Leer(ruta);
                if (cfdi == null || cancelados.Contains(cfdi.Uuid))
                    continue;
                bool rfcs = peticion.Emitidos
                    ? cfdi.Emisor == peticion.RfcEmisor && (string.IsNullOrEmpty(peticion.RfcReceptor) || cfdi.Receptor == peticion.RfcReceptor)
                    : cfdi.Receptor == peticion.RfcReceptor && (string.IsNullOrEmpty(peticion.RfcEmisor) || cfdi.Emisor == peticion.RfcEmisor);
                if (rfcs && cfdi.Fecha >= peticion.Inicio && cfdi.Fecha <= peticion.Fin)
                    lista.Add(ruta);
            }
            return lista;
        }

        private static HashSet<string> Cancelados()
        {
            if (_cancelados == null || !File.Exists(_cancelados))
                return new HashSet<string>();
            return new HashSet<string>(File.ReadAllLines(_cancelados).Select(l => l.Trim().ToUpper()).Where(l => l != ""));
        }

        private sealed class Cfdi
        {
            public string Uuid, Emisor, Receptor;
            public decimal Total;
            public DateTime Fecha;

            public static Cfdi Leer(string ruta)
            {
                try
                {
                    XElement raiz = XDocument.Load(ruta).Root;
                    XElement timbre = raiz.Descendants().FirstOrDefault(e => e.Name.LocalName == "TimbreFiscalDigital");
                    return new Cfdi
                    {
                        Uuid = ((string)timbre?.Attribute("UUID") ?? "").ToUpper(),
                        Emisor = (string)raiz.Elements().FirstOrDefault(e => e.Name.LocalName == "Emisor")?.Attribute("Rfc"),
                        Receptor = (string)raiz.Elements().FirstOrDefault(e => e.Name.LocalName == "Receptor")?.Attribute("Rfc"),
                        Total = decimal.Parse((string)raiz.Attribute("Total") ?? "0", CultureInfo.InvariantCulture),
                        Fecha = DateTime.Parse((string)raiz.Attribute("Fecha"), CultureInfo.InvariantCulture)
                    };
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        // ── Consulta de estado de CFDI ────────────────────────

        private static string Consultar(XmlDocument sobre)
        {
            string expresion = sobre.GetElementsByTagName("expresionImpresa", "http://tempuri.org/")[0].InnerText;
            var valores = HttpUtility.ParseQueryString(expresion.TrimStart('?'));
            string uuid = (valores["id"] ?? "").ToUpper();
            decimal total;
            decimal.TryParse(valores["tt"], NumberStyles.Any, CultureInfo.InvariantCulture, out total);

            string estado = "No Encontrado";
            string codigo = "N - 602: Comprobante no encontrado.";
            if (Cancelados().Contains(uuid))
            {
                estado = "Cancelado";
                codigo = "S - Comprobante obtenido satisfactoriamente.";
            }
            else if (Directory.GetFiles(_carpeta, "*.xml").Select(Cfdi.Leer).Any(c => c != null && c.Uuid == uuid
                && c.Emisor == valores["re"] && c.Receptor == valores["rr"] && c.Total == total))
            {
                estado = "Vigente";
                codigo = "S - Comprobante obtenido satisfactoriamente.";
            }
            // EsCancelable is fixed at "No cancelable" and no EstatusCancelacion is sent, whereas
            // the SAT's status service fills these from the CFDI's actual cancellation status.
            return "<ConsultaResponse xmlns=\"http://tempuri.org/\"><ConsultaResult xmlns:a=\"http://schemas.datacontract.org/2004/07/Sat.Cfdi.Negocio.ConsultaCfdi.Servicio\">"
                + "<a:CodigoEstatus>" + codigo + "</a:CodigoEstatus><a:EsCancelable>No cancelable</a:EsCancelable>"
                + "<a:Estado>" + estado + "</a:Estado></ConsultaResult></ConsultaResponse>";
        }

        // ── Actualizaciones ──────────────────────────────────

        private static string Manifiesto()
        {
            string paquete = _actualizaciones == null ? null : Directory.GetFiles(_actualizaciones, "ImportaXML_*.zip").OrderBy(a => a).LastOrDefault();
            if (paquete == null)
                throw new FileNotFoundException("sin paquete");
            string nombre = Path.GetFileName(paquete);
            string sha256;
            if (File.Exists(paquete + ".sha256"))
                sha256 = File.ReadAllText(paquete + ".sha256").Trim();
            else
                using (SHA256 sha = SHA256.Create())
                    sha256 = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(paquete))).Replace("-", "").ToLowerInvariant();
            string firma = File.Exists(paquete + ".firma") ? File.ReadAllText(paquete + ".firma").Trim() : "";
            return "version=" + nombre.Substring("ImportaXML_".Length, nombre.Length - "ImportaXML_".Length - 4) + "\n"
                + "archivo=" + nombre + "\nsha256=" + sha256 + "\nfirma=" + firma + "\n";
        }
    }
}
