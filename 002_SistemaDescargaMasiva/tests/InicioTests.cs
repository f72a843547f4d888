/*
 * Covers start-up: the main window against a licence server that refuses, the update check, the
 * uninstall entry point, the about box and the amount-to-words converter. The constructor restarts
 * the local HTTP server and blanks the actIntento value under Actualizacion.RutaRegistro, so a
 * failed update from another test does not hold back this one. Publicar places update packages in
 * the folder the server serves. They are signed with a newly generated RSA key, so the program's
 * own check must refuse them. The update and uninstall calls return their result directly; most
 * other checks read the log or the open alerts.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DataAccessTemplate.WinForms;
using SistemaDescargaMasiva;
using DataAccessTemplate.WinForms.Tests;
using Xunit;

namespace ImportaXML.Tests
{
    public class InicioTests
    {
        public InicioTests()
        {
            Entorno.Preparar();
            Entorno.Servidor();
            mdlAlreRo.SetKey(Actualizacion.RutaRegistro, "actIntento", "");
        }

        [Fact]
        public void La_ventana_principal_abre_bloqueada_contra_el_servidor_que_rechaza()
        {
            Ui.En(() =>
            {
                // Without a registered e-mail, and then with one: both end locked.
                foreach (string correo in new[] { "", "cliente@example.com" })
                {
                    ConexionBD.EjecutarParametros("Update Datos set Nombre = 'Cliente', Correo = ? where Id = 1", correo);
                    using (var principal = new DescargasXML())
                    {
                        principal.Show();
                        // The licence check runs after Show. The wait lasts up to 60 seconds and
                        // ends once a visible frmActivarSW child appears.
                        Assert.True(Ui.Esperar(() => principal.MdiChildren.OfType<frmActivarSW>().Any(f => f.Visible), 60000));
                        // When locked, the window fills the primary screen's working area and has
                        // no border.
                        Assert.Equal(Screen.PrimaryScreen.WorkingArea, principal.Bounds);
                        Assert.Equal(FormBorderStyle.None, principal.FormBorderStyle);
                        Button perfiles = Entorno.Control<Button>(principal, "btnPerfiles");
                        // A button counts as usable only if it is both enabled and visible.
                        // Neither button may be usable while locked.
                        Assert.False(perfiles.Enabled && perfiles.Visible);
                        Assert.False(Entorno.Control<Button>(principal, "btnRepDescargas").Enabled && Entorno.Control<Button>(principal, "btnRepDescargas").Visible);
                        Assert.Contains("La licencia de este software no se ha registrado o ha caducado", Entorno.Alertas());

                        // The viewer opens without a licence, as an MDI child, and its tab is painted.
                        Entorno.Clic(principal, "btnView");
                        Assert.True(Ui.Esperar(() => principal.ActiveMdiChild is frmVisorXML, 60000));
                        Assert.Equal(System.Drawing.Color.White, Entorno.Control<Button>(principal, "btnView").BackColor);
                        principal.Close();
                    }
                }
                // Clears the Datos row the loop filled in.
                ConexionBD.Ejecutar("Update Datos set Nombre = '', Correo = '' where Id = 1");
            });
        }

        /// <summary>A package of a newer version in the update folder, signed by a key that is not the program's.</summary>
        private static string Publicar(string version, string sha256 = null)
        {
            // Empties the folder first, so only this version's files are in it.
            foreach (string viejo in Directory.GetFiles(Entorno.CarpetaActualizaciones))
                File.Delete(viejo);
            // The version is in the file name, e.g. ImportaXML_9.0.0.0.zip.
            string zip = Path.Combine(Entorno.CarpetaActualizaciones, "ImportaXML_" + version + ".zip");
            using (var archivo = ZipFile.Open(zip, ZipArchiveMode.Create))
                archivo.CreateEntryFromFile(typeof(Actualizacion).Assembly.Location, "ImportaXML.exe");
            // A new 2048-bit key per call makes .firma a valid SHA-256 RSA signature that the
            // program's own key cannot verify.
            using (var rsa = new RSACryptoServiceProvider(2048))
                File.WriteAllText(zip + ".firma", Convert.ToBase64String(rsa.SignData(File.ReadAllBytes(zip), CryptoConfig.MapNameToOID("SHA256"))));
            // The .sha256 file is written only when a hash is passed.
            if (sha256 != null)
                File.WriteAllText(zip + ".sha256", sha256);
            return zip;
        }

        [Fact]
        public void La_actualizacion_se_rechaza_por_firma_y_por_hash_y_no_se_reintenta()
        {
            Ui.En(() =>
            {
                // The update check deletes a .old file in the start-up folder even when the update
                // is refused.
                string viejo = Path.Combine(Application.StartupPath, "prueba.old");
                File.WriteAllText(viejo, "");
                Publicar("9.0.0.0");
                Assert.False(Actualizacion.Ejecutar(new string[0]));
                Assert.False(File.Exists(viejo));
                Assert.Contains("Actualización: 1.0.0.0 -> 9.0.0.0", Entorno.Log);
                Assert.Contains("no se pudo descargar/verificar el paquete | CryptographicException: Firma del paquete no válida.", Entorno.Log);

                // The same version is not tried again for 6 hours.
                Assert.False(Actualizacion.Ejecutar(new string[0]));
                Assert.Contains("la versión 9.0.0.0 falló hace poco", Entorno.Log);

                // Sixty-four zeros are well-formed hex but cannot be the zip's digest.
                Publicar("9.0.0.1", new string('0', 64));
                Assert.False(Actualizacion.Ejecutar(new string[0]));
                Assert.Contains("CryptographicException: SHA-256 no coincide.", Entorno.Log);

                // --sin-actualizar does not ask.
                Publicar("9.0.0.2");
                Assert.False(Actualizacion.Ejecutar(new[] { "--sin-actualizar" }));
                Assert.DoesNotContain("9.0.0.2", Entorno.Log);

                // A server without a package.
                foreach (string archivo in Directory.GetFiles(Entorno.CarpetaActualizaciones))
                    File.Delete(archivo);
                // With no package, the version query fails; Ejecutar logs this and returns false
                // without throwing.
                Assert.False(Actualizacion.Ejecutar(new string[0]));
                Assert.Contains("no se pudo consultar la versión", Entorno.Log);
            });
        }

        [Fact]
        public void Desinstalar_sin_interfaz_y_sin_carpeta_de_datos()
        {
            // The flag is matched regardless of case.
            Assert.True(Desinstalacion.EsDesinstalacion(new[] { "--DESINSTALAR" }));
            Assert.False(Desinstalacion.EsDesinstalacion(new[] { "--sin-actualizar" }));
            // With the extra argument "2", the uninstall returns 0 and the data folder stays.
            Assert.Equal(0, Desinstalacion.Ejecutar(new[] { "--desinstalar", "2" }));
            Assert.True(Directory.Exists(RutasApp.CarpetaDatos));

            string anterior = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // RutasApp.CarpetaDatos follows XDG_DATA_HOME on each read, so pointing it at a
            // missing folder leaves no data folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Entorno.Raiz, "sin-datos"));
            try
            {
                Assert.False(Directory.Exists(RutasApp.CarpetaDatos));
                // With no data folder it asks nothing: a question would block here.
                Assert.Equal(0, Desinstalacion.Ejecutar(new[] { "--desinstalar" }));
            }
            finally
            {
                // Restored in finally, so later tests use the shared data folder even if an
                // assertion fails.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", anterior);
            }
        }

        [Fact]
        public void Acerca_de_copia_los_datos_de_soporte()
        {
            Ui.En(() =>
            {
                using (var acerca = new frmAbout())
                {
                    acerca.Show();
                    // cmdCopiar puts the support text on the system clipboard: name and version
                    // first, then serial, machine name and build date.
                    Entorno.Clic(acerca, "cmdCopiar");
                    string texto = Clipboard.GetText();
                    Assert.StartsWith("ImportaXML 1.0.0.0", texto);
                    Assert.Contains("Serial: " + Licencia.getSerialNumber(), texto);
                    Assert.Contains("Equipo: " + Environment.MachineName, texto);
                    // The build date is written as two-digit day and month and a four-digit year.
                    Assert.Matches(new Regex(@"Compilada el \d\d/\d\d/\d{4}"), texto);
                }
            });
        }

        [Fact]
        public void EnLetras_de_algunos_importes()
        {
            var conv = new Conv();
            // Cents are written as a fraction over 100 followed by MXN. A whole amount such as
            // "21" has no cents part.
            Assert.Equal("MIL DOSCIENTOS TREINTA Y CUATRO PESOS CON 50/100 MXN", conv.EnLetras("1234.5"));
            Assert.Equal("VEINTIUNO PESOS", conv.EnLetras("21"));
            Assert.Equal("UN MILLÓN QUINIENTOS PESOS CON 1/100 MXN", conv.EnLetras("1000500.01"));
            // Text that is not a number gives an empty string.
            Assert.Equal("", conv.EnLetras("doce"));
            // 12.996 rounds to 13.00, so no cents part appears. A negative amount gets MENOS in
            // front.
            Assert.Equal("TRECE PESOS", conv.EnLetras("12.996"));
            Assert.Equal("MENOS DOCE PESOS CON 50/100 MXN", conv.EnLetras("-12.5"));
        }
    }
}
