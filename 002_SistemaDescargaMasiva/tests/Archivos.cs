/*
 * Writes test input to disk: minimal stamped CFDI XML files of a chosen version and kind, and
 * self-signed PKCS#12 certificates made with the openssl command-line tool. Cfdi builds the
 * document by string concatenation and returns its path. Pfx caches one certificate per RFC under
 * Entorno.Raiz and calls Openssl twice, once to make the key and certificate and once to pack
 * them. Openssl needs the openssl executable on the path and throws on a non-zero exit code.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ImportaXML.Tests
{
    /// <summary>Small CFDI files and SAT-like certificates, made by the tests.</summary>
    internal static class Archivos
    {
        /// <summary>A stamped CFDI 3.3 or 4.0 of the kind tipo (I, T, P, or N with its nómina complement).</summary>
        public static string Cfdi(string carpeta, string nombre, string version, string tipo, string emisor, string receptor,
            string fecha, string total, string uuid)
        {
            // Any version other than "4.0" gets the 3.3 namespace.
            string ns = version == "4.0" ? "http://www.sat.gob.mx/cfd/4" : "http://www.sat.gob.mx/cfd/3";
            // Only kind "N" gets the complement. FechaPago takes the first 10 characters of fecha,
            // which must be at least that long, e.g. "2024-03-10T12:00:00" gives "2024-03-10". The
            // deductions 150.00 + 50.00 add up to TotalDeducciones 200.00.
            string nomina = tipo != "N" ? "" :
                "<nomina12:Nomina xmlns:nomina12=\"http://www.sat.gob.mx/nomina12\" Version=\"1.2\" FechaPago=\"" + fecha.Substring(0, 10)
                + "\" FechaInicialPago=\"2024-03-01\" FechaFinalPago=\"2024-03-15\" TotalPercepciones=\"" + total + "\" TotalDeducciones=\"200.00\">"
                + "<nomina12:Emisor RegistroPatronal=\"Y1234567890\"/>"
                + "<nomina12:Receptor Curp=\"XEXX010101HNEXXXA4\" NumEmpleado=\"7\" TipoJornada=\"01\" Puesto=\"Analista\"/>"
                + "<nomina12:Percepciones TotalSueldos=\"" + total + "\"><nomina12:Percepcion TipoPercepcion=\"001\" Clave=\"001\" Concepto=\"Sueldo\" ImporteGravado=\"" + total + "\" ImporteExento=\"0\"/></nomina12:Percepciones>"
                + "<nomina12:Deducciones TotalOtrasDeducciones=\"150.00\" TotalImpuestosRetenidos=\"50.00\">"
                + "<nomina12:Deduccion TipoDeduccion=\"001\" Clave=\"001\" Concepto=\"IMSS\" Importe=\"150.00\"/>"
                + "<nomina12:Deduccion TipoDeduccion=\"002\" Clave=\"002\" Concepto=\"ISR\" Importe=\"50.00\"/></nomina12:Deducciones>"
                + "</nomina12:Nomina>";
            // Folio is nombre, SubTotal and Total are both total, and fecha is also FechaTimbrado.
            // Values are inserted without escaping, so they must not contain quotes or markup.
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<cfdi:Comprobante xmlns:cfdi=\"" + ns + "\" Version=\"" + version + "\" Serie=\"A\" Folio=\"" + nombre + "\" Fecha=\"" + fecha
                + "\" FormaPago=\"03\" SubTotal=\"" + total + "\" Moneda=\"MXN\" Total=\"" + total + "\" TipoDeComprobante=\"" + tipo
                + "\" MetodoPago=\"PUE\" LugarExpedicion=\"01000\" NoCertificado=\"00001000000500000000\">"
                + "<cfdi:Emisor Rfc=\"" + emisor + "\" Nombre=\"EMISOR " + emisor + "\" RegimenFiscal=\"601\"/>"
                + "<cfdi:Receptor Rfc=\"" + receptor + "\" Nombre=\"RECEPTOR " + receptor + "\" UsoCFDI=\"G03\"/>"
                + "<cfdi:Conceptos><cfdi:Concepto ClaveProdServ=\"01010101\" Cantidad=\"1\" ClaveUnidad=\"E48\" Descripcion=\"Servicio\" ValorUnitario=\""
                + total + "\" Importe=\"" + total + "\"/></cfdi:Conceptos>"
                + "<cfdi:Complemento>" + nomina
                + "<tfd:TimbreFiscalDigital xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\" Version=\"1.1\" UUID=\"" + uuid
                + "\" FechaTimbrado=\"" + fecha + "\" RfcProvCertif=\"SAT970701NN3\" SelloCFD=\"abcdefgh12345678\" NoCertificadoSAT=\"00001000000500000001\"/>"
                + "</cfdi:Complemento></cfdi:Comprobante>";
            string ruta = Path.Combine(carpeta, nombre + ".xml");
            // Creates the folder when needed; an existing file with the same name is overwritten.
            Directory.CreateDirectory(carpeta);
            File.WriteAllText(ruta, xml);
            return ruta;
        }

        /// <summary>
        /// A legacy-encrypted PKCS#12 (Mono reads only those) whose subject carries the RFC in
        /// x500UniqueIdentifier, as SAT certificates do.
        /// </summary>
        public static string Pfx(string rfc, string password)
        {
            // Cached per RFC: a later call returns the existing file without rebuilding it, even
            // with a different password.
            string carpeta = Path.Combine(Entorno.Raiz, "cert-" + rfc);
            string pfx = Path.Combine(carpeta, rfc + ".pfx");
            if (File.Exists(pfx))
                return pfx;
            Directory.CreateDirectory(carpeta);
            // -nodes leaves the PEM key unencrypted; the certificate is valid for 30 days from
            // creation.
            Openssl(carpeta, "req -x509 -newkey rsa:2048 -nodes -keyout llave.pem -out cert.pem -days 30 -subj \"/CN=PRUEBA " + rfc
                + "/x500UniqueIdentifier=" + rfc + "\"");
            // The cert, key and MAC options pick the legacy algorithms the summary refers to;
            // pass: puts the password in the arguments.
            Openssl(carpeta, "pkcs12 -export -in cert.pem -inkey llave.pem -out " + rfc + ".pfx -passout pass:" + password
                + " -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            return pfx;
        }

        public static void Openssl(string carpeta, string argumentos)
        {
            using (var proceso = Process.Start(new ProcessStartInfo("openssl", argumentos)
            { WorkingDirectory = carpeta, UseShellExecute = false, RedirectStandardError = true }))
            {
                // Reading standard error to the end before WaitForExit keeps the child from
                // blocking on a full pipe; standard output is not redirected.
                proceso.StandardError.ReadToEnd();
                proceso.WaitForExit();
                // The thrown message carries the arguments, so the failing command can be
                // identified.
                if (proceso.ExitCode != 0)
                    throw new InvalidOperationException("openssl " + argumentos);
            }
        }
    }
}
