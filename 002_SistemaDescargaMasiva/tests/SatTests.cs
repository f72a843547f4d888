/*
 * Exercises the mass-download flow end to end against the server that Entorno.Servidor starts. It
 * covers the manual download driven through frmNuevaDescarga, the MonitorDescargasPendientes
 * check, the failures that must reach both the Descargas row and the form's message, and the
 * package unpacking in DescargaMasiva.GuardarSolicitud. The constructor writes the CFDI the server
 * is expected to return and starts it with two packages before every test. Descargar starts the
 * form's private download for the newest profile, and Campo then reads the newest Descargas row,
 * so each check looks at the request just made. DescargaMasiva's properties are static, so values
 * one test sets stay visible to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SistemaDescargaMasiva;
using DataAccessTemplate.WinForms.Tests;
using Xunit;

namespace ImportaXML.Tests
{
    public class SatTests
    {
        /// <summary>
        /// Rfc issues the three March CFDI that a download of emitidas must return; Cliente
        /// receives them and also issues the one file that must stay out of the results.
        /// </summary>
        private const string Rfc = "SAT010101AAA";
        private const string Cliente = "CLI010101BBB";

        public SatTests()
        {
            // xUnit builds a new instance for each test, so this preparation, the files and the
            // server start run again before every test, in this order.
            Entorno.Preparar();
            // Three CFDI of March 2024 issued by Rfc, one by someone else, one without a UUID.
            Archivos.Cfdi(Entorno.CarpetaCfdi, "sat1", "4.0", "I", Rfc, Cliente, "2024-03-10T10:00:00", "116.00", "aaaaaaaa-0000-4000-8000-000000000001");
            Archivos.Cfdi(Entorno.CarpetaCfdi, "sat2", "4.0", "I", Rfc, Cliente, "2024-03-11T10:00:00", "232.00", "aaaaaaaa-0000-4000-8000-000000000002");
            Archivos.Cfdi(Entorno.CarpetaCfdi, "sat3", "3.3", "I", Rfc, Cliente, "2024-03-12T10:00:00", "348.00", "aaaaaaaa-0000-4000-8000-000000000003");
            Archivos.Cfdi(Entorno.CarpetaCfdi, "otro", "4.0", "I", Cliente, Rfc, "2024-03-12T10:00:00", "10.00", "aaaaaaaa-0000-4000-8000-000000000004");
            // This file has an issuer and a date inside March but no UUID attribute, so the
            // download tests expect it never to reach the destination folder.
            File.WriteAllText(Path.Combine(Entorno.CarpetaCfdi, "sin-uuid.xml"),
                "<cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/4\" Fecha=\"2024-03-10T09:00:00\" Total=\"1\"><cfdi:Emisor Rfc=\"" + Rfc + "\"/></cfdi:Comprobante>");
            // Started only after the files exist; with "--paquete" "2" the manual download is
            // expected to report two packages and to store two ids in IdPaquete.
            Entorno.Servidor("--paquete", "2");
        }

        /// <summary>A column of the last request.</summary>
        private static string Campo(string columna)
        {
            // Max(IdDescarga) picks the request inserted last, which is the one the calling test
            // has just created or processed.
            return ConexionBD.GetValor("Select " + columna + " from Descargas where IdDescarga = (Select Max(IdDescarga) from Descargas)");
        }

        /// <summary>The form's own process for the last profile, begun behind its licence check.</summary>
        private static frmNuevaDescarga Descargar(string desde, string hasta)
        {
            // Reads the five profile columns that IniciarDescarga is handed, taking the profile
            // with the highest IdPerfil; its IdPerfil is also set on the form.
            var datos = ConexionBD.consulta("Select IdPerfil, RFC, PFX, Password, Carpeta from [Perfiles] where IdPerfil = (Select Max(IdPerfil) from Perfiles)");
            var frm = new frmNuevaDescarga { IdPerfil = int.Parse(datos[0][0]) };
            frm.Show();
            // The form must be shown before its controls are looked up by name and set to emitidas
            // and the two dates.
            Entorno.Control<RadioButton>(frm, "rdbEmitidas").Checked = true;
            Entorno.Control<DateTimePicker>(frm, "dtpFechaInicio").Value = DateTime.Parse(desde);
            Entorno.Control<DateTimePicker>(frm, "dtpFechaFin").Value = DateTime.Parse(hasta);
            // The private method is invoked by reflection with the same rows, so no button handler
            // runs before the download starts.
            typeof(frmNuevaDescarga).GetMethod("IniciarDescarga", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(frm, new object[] { datos });
            // The download counts as ended once the form closes or hides itself, with a 90 second
            // limit. The form is returned even when disposed, so DescargaRealizada, TipoAlert and
            // Mensaje can still be read.
            Assert.True(Ui.Esperar(() => frm.IsDisposed || !frm.Visible, 90000));
            return frm;
        }

        [Fact]
        public void Descarga_a_mano_registra_solicita_verifica_descarga_y_guarda()
        {
            Ui.En(() =>
            {
                Entorno.Perfil(Rfc);
                frmNuevaDescarga frm = Descargar("2024-03-01", "2024-03-31");

                // Mensaje serves as the failure text, so a failed download shows its own reason.
                Assert.True(frm.DescargaRealizada, frm.Mensaje);
                Assert.Equal(1, frm.TipoAlert);
                Assert.Equal("Descarga completada. Se procesaron 2 paquetes.", frm.Mensaje);
                Assert.Equal("5", Campo("IdEstatusDescarga"));
                Assert.Equal("3", Campo("EstadoSolicitud"));
                Assert.NotEqual("", Campo("FechaDescarga"));
                Assert.NotEqual("", Campo("Token"));
                // IdPaquete holds each id inside an IdsPaquetes element. For example,
                // "<IdsPaquetes>A</IdsPaquetes><IdsPaquetes>B</IdsPaquetes>" split on the opening
                // tag, with empty parts removed, yields two pieces.
                Assert.Equal(2, Campo("IdPaquete").Split(new[] { "<IdsPaquetes>" }, StringSplitOptions.RemoveEmptyEntries).Length);

                // The folder name is the start date, the end date and the RFC joined by
                // underscores, here 2024-03-01_2024-03-31_SAT010101AAA, under the profile's
                // Carpeta.
                string carpeta = Path.Combine(ConexionBD.GetValor("Select Carpeta from Perfiles where IdPerfil = (Select Max(IdPerfil) from Perfiles)"), "2024-03-01_2024-03-31_" + Rfc);
                // Names are sorted so the comparison does not depend on the order in which the
                // file system lists them.
                string[] archivos = Directory.GetFiles(carpeta).Select(Path.GetFileName).OrderBy(a => a).ToArray();
                // Both packages' files stand in the folder, under their UUIDs; the one without a UUID is gone.
                Assert.Equal(new[] { "AAAAAAAA-0000-4000-8000-000000000001.xml", "AAAAAAAA-0000-4000-8000-000000000002.xml",
                    "AAAAAAAA-0000-4000-8000-000000000003.xml" }, archivos);
                // Entorno.Log must record the final folder path.
                Assert.Contains("Ruta final de XMLs: " + carpeta, Entorno.Log);
            });
        }

        [Fact]
        public void El_monitor_descarga_una_solicitud_pendiente()
        {
            Ui.En(() =>
            {
                Entorno.Perfil(Rfc);
                // Every request still in state 1 or 2 is moved to 3, so the only pending row the
                // monitor can find is the one inserted next.
                ConexionBD.Ejecutar("UPDATE Descargas SET EstadoSolicitud = 3 WHERE EstadoSolicitud IN (1, 2)");
                // The single ? takes the current time as FechaSolicitud. The new row asks for
                // March 10 to 11, issued by Rfc, with state 1, under the newest profile.
                ConexionBD.EjecutarParametros("INSERT INTO Descargas (IdPerfil, FechaSolicitud, FechaInicio, FechaFin, RFCEmisor, RFCReceptor, EstadoSolicitud) "
                    + "SELECT Max(IdPerfil), ?, '2024-03-10', '2024-03-11', 'SAT010101AAA', '', 1 FROM Perfiles", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                int idDescarga = ConexionBD.GetUltimoId();

                // The request the monitor verifies is made as frmNuevaDescarga makes it.
                DescargaMasiva.Pfx = File.ReadAllBytes(Archivos.Pfx(Rfc, "clave"));
                DescargaMasiva.Password = "clave";
                DescargaMasiva.RfcSolicitante = Rfc;
                DescargaMasiva.RfcEmisor = Rfc;
                DescargaMasiva.RfcReceptor = "";
                DescargaMasiva.FechaInicial = "2024-03-10";
                DescargaMasiva.FechaFinal = "2024-03-11";
                var certificado = DescargaMasiva.ObtenerCertificado();
                // The token is URL-decoded and wrapped as WRAP access_token="…" before
                // GenerarSolicitud uses it. The IdSolicitud it returns is stored on the new row so
                // the monitor has a request to verify.
                string token = "WRAP access_token=\"" + System.Web.HttpUtility.UrlDecode(DescargaMasiva.ObtenerToken(certificado)) + "\"";
                ConexionBD.EjecutarParametros("UPDATE Descargas SET IdSolicitud = ? WHERE IdDescarga = (Select Max(IdDescarga) from Descargas)",
                    DescargaMasiva.GenerarSolicitud(certificado, token, idDescarga));

                var ventana = new Form();
                ventana.Show();
                // With a zero initial delay the first check begins as soon as Iniciar runs; the
                // assertions rely on that first check alone.
                var monitor = new MonitorDescargasPendientes { RetardoInicialMs = 0, IntervaloMs = System.Threading.Timeout.Infinite };
                int completada = 0;
                // The wait below ends once an id has been reported, so it needs the reported id to
                // be nonzero.
                monitor.DescargaCompletada += id => completada = id;
                monitor.Iniciar(ventana);
                Assert.True(Ui.Esperar(() => completada != 0, 60000));
                monitor.Detener();
                ventana.Close();

                Assert.Equal(idDescarga, completada);
                Assert.Equal("5", Campo("IdEstatusDescarga"));
                Assert.Equal("3", Campo("EstadoSolicitud"));
                Assert.NotEqual("", Campo("UltimaVerificacion"));
                string carpeta = Path.Combine(ConexionBD.GetValor("Select Carpeta from Perfiles where IdPerfil = (Select Max(IdPerfil) from Perfiles)"), "2024-03-10_2024-03-11_" + Rfc);
                // The range March 10 to 11 includes sat1 (the 10th) and sat2 (the 11th) but not
                // sat3 (the 12th), so two files are expected and the end day counts as included.
                Assert.Equal(2, Directory.GetFiles(carpeta, "AAAAAAAA-*.xml").Length);
            });
        }

        [Fact]
        public void Los_rechazos_del_SAT_llegan_al_registro_y_al_usuario()
        {
            Ui.En(() =>
            {
                // A request whose final date comes before the initial one.
                Entorno.Perfil(Rfc);
                // Swapped dates must end with an error alert, status 2 and a Mensaje column that
                // names the final date.
                frmNuevaDescarga frm = Descargar("2024-03-31", "2024-03-01");
                Assert.Equal(3, frm.TipoAlert);
                Assert.StartsWith("El SAT rechazó la operación: El SAT rechazó la solicitud [301]", frm.Mensaje);
                Assert.Equal("2", Campo("IdEstatusDescarga"));
                Assert.Contains("fecha final", Campo("Mensaje"));

                // A period without CFDI: the verification answers EstadoSolicitud 5.
                frm = Descargar("2023-01-01", "2023-01-31");
                Assert.StartsWith("El SAT rechazó la operación: El SAT rechazó la verificación [5000/5/5004]", frm.Mensaje);
                Assert.Equal("2", Campo("IdEstatusDescarga"));
                Assert.Equal("5", Campo("EstadoSolicitud"));
                Assert.Equal("No se encontró la información", Campo("Mensaje"));

                // The server down.
                Entorno.Detener();
                frm = Descargar("2024-03-01", "2024-03-31");
                Assert.StartsWith("Error de conexión con el SAT: ", frm.Mensaje);
                // The server is restarted with the same arguments so the last step still reaches
                // it.
                Entorno.Servidor("--paquete", "2");

                // A wrong PFX password.
                Entorno.Perfil(Rfc, "otra");
                frm = Descargar("2024-03-01", "2024-03-31");
                Assert.Equal(3, frm.TipoAlert);
                Assert.StartsWith("Error inesperado: ", frm.Mensaje);
            });
        }

        [Fact]
        public void GuardarSolicitud_renombra_por_UUID_y_quita_los_que_no_lo_tienen()
        {
            Ui.En(() =>
            {
                // Folder names carry a new Guid, so repeated runs never mix their files.
                string origen = Path.Combine(Entorno.Raiz, "zip-" + Guid.NewGuid().ToString("N"));
                // The three names test the renaming: one unrelated to its UUID, one already upper
                // case, one lower case. roto.xml cannot be parsed at all.
                Archivos.Cfdi(origen, "minuscula", "4.0", "I", Rfc, Cliente, "2024-03-10T10:00:00", "1.00", "bbbbbbbb-0000-4000-8000-000000000001");
                Archivos.Cfdi(origen, "BBBBBBBB-0000-4000-8000-000000000002", "4.0", "I", Rfc, Cliente, "2024-03-10T10:00:00", "1.00", "BBBBBBBB-0000-4000-8000-000000000002");
                Archivos.Cfdi(origen, "bbbbbbbb-0000-4000-8000-000000000003", "4.0", "I", Rfc, Cliente, "2024-03-10T10:00:00", "1.00", "bbbbbbbb-0000-4000-8000-000000000003");
                File.WriteAllText(Path.Combine(origen, "roto.xml"), "<no es xml");
                string zip = origen + ".zip";
                ZipFile.CreateFromDirectory(origen, zip);

                // GuardarSolicitud reads its destination, dates and RFCs from DescargaMasiva's
                // static properties, so they are set first.
                DescargaMasiva.RutaDestino = Path.Combine(Entorno.Raiz, "destino-" + Guid.NewGuid().ToString("N"));
                DescargaMasiva.FechaInicial = "2024-03-01";
                DescargaMasiva.FechaFinal = "2024-03-31";
                DescargaMasiva.RfcEmisor = Rfc;
                DescargaMasiva.RfcReceptor = Cliente;
                DescargaMasiva.GuardarSolicitud("P_01", Convert.ToBase64String(File.ReadAllBytes(zip)));

                // Here the folder ends with Cliente, the RfcReceptor set above.
                string carpeta = Path.Combine(DescargaMasiva.RutaDestino, "2024-03-01_2024-03-31_" + Cliente);
                Assert.Equal(new[] { "BBBBBBBB-0000-4000-8000-000000000001.xml", "BBBBBBBB-0000-4000-8000-000000000002.xml", "BBBBBBBB-0000-4000-8000-000000000003.xml" },
                    Directory.GetFiles(carpeta).Select(Path.GetFileName).OrderBy(a => a).ToArray());
                // The package zip itself must not be left in RutaDestino after unpacking.
                Assert.False(File.Exists(Path.Combine(DescargaMasiva.RutaDestino, "P_01.zip")));
                // A blank Base64 string is expected to raise ArgumentNullException rather than
                // produce an empty package.
                Assert.Throws<ArgumentNullException>(() => DescargaMasiva.GuardarSolicitud("P_02", " "));
            });
        }

        [Fact]
        public void ExtraerIdsPaquetes_con_uno_y_con_varios()
        {
            Ui.En(() =>
            {
                // The form's version is an instance method and the monitor's is static, so each is
                // looked up with its own binding flags.
                MethodInfo formulario = typeof(frmNuevaDescarga).GetMethod("ExtraerIdsPaquetes", BindingFlags.NonPublic | BindingFlags.Instance);
                MethodInfo monitor = typeof(MonitorDescargasPendientes).GetMethod("ExtraerIdsPaquetes", BindingFlags.NonPublic | BindingFlags.Static);
                using (var frm = new frmNuevaDescarga())
                {
                    Assert.Equal(new List<string> { "A_01" }, formulario.Invoke(frm, new object[] { "<IdsPaquetes>A_01</IdsPaquetes>" }));
                    // A blank IdsPaquetes entry is dropped, so three elements give two ids.
                    Assert.Equal(new List<string> { "A_01", "A_02" }, formulario.Invoke(frm, new object[] { "<IdsPaquetes>A_01</IdsPaquetes><IdsPaquetes> </IdsPaquetes><IdsPaquetes>A_02</IdsPaquetes>" }));
                    // Text with no IdsPaquetes element comes back whole, as a single id.
                    Assert.Equal(new List<string> { "sin xml" }, formulario.Invoke(frm, new object[] { "sin xml" }));
                }
                Assert.Equal(new List<string> { "A_01", "A_02" }, monitor.Invoke(null, new object[] { "<IdsPaquetes>A_01</IdsPaquetes><IdsPaquetes>A_02</IdsPaquetes>" }));
            });
        }
    }
}
