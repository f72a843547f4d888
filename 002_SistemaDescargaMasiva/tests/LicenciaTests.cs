/*
 * Checks the licence code against a licence server that rejects it and against licence strings
 * signed with a key that is not the program's. The constructor restarts the local server, closes
 * any open notifications and blanks the stored licence value, so each test starts unlicensed. A
 * licence string is two Base64 parts joined by a dot: "serial|expiry" and an RSA SHA-256 signature
 * over it. Falsificada builds one that parses but cannot verify. The last test stops the server,
 * and the next test's constructor starts it again.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using DataAccessTemplate.WinForms;
using SistemaDescargaMasiva;
using DataAccessTemplate.WinForms.Tests;
using Xunit;

namespace ImportaXML.Tests
{
    public class LicenciaTests
    {
        public LicenciaTests()
        {
            Entorno.Preparar();
            Entorno.Servidor();
            Ui.En(Notificaciones.CerrarTodas);
            mdlAlreRo.SetKey(Actualizacion.RutaRegistro, "licencia", "");
        }

        /// <summary>A licence in the program's format, signed by a key that is not the program's.</summary>
        private static string Falsificada(string serial)
        {
            // The expiry lies far in the future, so only the signature can reject the licence.
            byte[] datos = Encoding.UTF8.GetBytes(serial + "|2099-12-31");
            using (var rsa = new RSACryptoServiceProvider(2048))
                return Convert.ToBase64String(datos) + "." + Convert.ToBase64String(rsa.SignData(datos, CryptoConfig.MapNameToOID("SHA256")));
        }

        [Fact]
        public void El_servidor_de_licencias_rechaza_y_cada_ventana_lo_dice()
        {
            Ui.En(() =>
            {
                // While the server refuses, the check returns false and getTimeLicence returns
                // "Sin licencia" and "Red".
                Assert.False(Licencia.checarLicenciaSoftware());
                Assert.Equal(new[] { "Sin licencia", "Red" }, Licencia.getTimeLicence());

                // frmActivarSW for the software: "Activar" and the renewal's payment link.
                ConexionBD.Ejecutar("Update Datos set Nombre = 'Cliente', Correo = 'cliente@example.com' where Id = 1");
                using (var frm = new frmActivarSW())
                {
                    frm.Show();
                    // Each button shows its own alert, and Alertas collects the text of every
                    // visible one.
                    Entorno.Clic(frm, "btnActivar");
                    Assert.Contains("No se ha registrado ninguna licencia para este Software", Entorno.Alertas());
                    Entorno.Clic(frm, "btnPago");
                    Assert.Contains("Error al generar Enlace", Entorno.Alertas());
                }

                // frmActivarSW for a profile's RFC: "Solicitar activación" and "Activar".
                int idPerfil = Entorno.Perfil("LIC010101AAA");
                // Setting IdPerfil switches the form to that profile's RFC, as the title shows.
                using (var frm = new frmActivarSW { IdPerfil = idPerfil })
                {
                    frm.Show();
                    Assert.Equal("Activar RFC", Entorno.Control<Label>(frm, "lblTitulo").Text);
                    Entorno.Clic(frm, "btnSolicitar");
                    Assert.Contains("Se ha solicitado la activación del RFC LIC010101AAA", Entorno.Alertas());
                    Entorno.Clic(frm, "btnActivar");
                    Assert.Contains("No se ha registrado ninguna licencia para el RFC LIC010101AAA", Entorno.Alertas());
                }

                // A download's report to the server, and the download stopped by the licence check.
                using (var frm = new frmNuevaDescarga { IdPerfil = idPerfil })
                {
                    frm.Show();
                    Assert.Equal("LIC010101AAA", Entorno.Control<TextBox>(frm, "txtReceptor").Text);
                    // The report to the server fails and is logged, and the licence check stops
                    // the download before an IdDescarga is given, so it stays 0.
                    Entorno.Clic(frm, "btnDescargar");
                    Assert.Contains("La licencia de este software no se ha registrado o ha caducado. Reactive la licencia.", Entorno.Alertas());
                    Assert.Contains("No se pudo registrar la descarga en servidor de licencias.", Entorno.Log);
                    Assert.Equal(0, frm.IdDescarga);
                }
                ConexionBD.Ejecutar("Update Datos set Nombre = '', Correo = '' where Id = 1");
            });
        }

        [Fact]
        public void Una_licencia_falsificada_o_alterada_no_pasa()
        {
            Ui.En(() =>
            {
                string serial = Licencia.getSerialNumber();
                string falsa = Falsificada(serial);
                // Three refusals: the wrong key, one character changed at index 10, and text with
                // no licence format. Base64 of serial plus the 11-byte "|expiry" suffix is at
                // least 16 characters long, so index 10 falls inside the data part.
                Assert.False(Licencia.GuardarCadenaLicencia(serial, falsa));
                Assert.False(Licencia.GuardarCadenaLicencia(serial, falsa.Substring(0, 10) + "A" + falsa.Substring(11)));
                Assert.False(Licencia.GuardarCadenaLicencia(serial, "no es una licencia"));
                // The stored value is still empty after ACad, so none of the three calls kept
                // anything.
                Assert.Equal("", mdlAlreRo.ACad(mdlAlreRo.GetKey(Actualizacion.RutaRegistro, "licencia")));

                // Kept by hand, it is still refused.
                mdlAlreRo.SetKey(Actualizacion.RutaRegistro, "licencia", falsa);
                Assert.False(Licencia.checarLicenciaSoftware());
                Assert.Equal("Sin licencia", Licencia.getTimeLicence()[0]);
                mdlAlreRo.SetKey(Actualizacion.RutaRegistro, "licencia", "");

                DateTime fecha;
                // TryParseFecha accepts a dashed year-first form and a slashed day-first form;
                // both give the same day here.
                Assert.True(Licencia.TryParseFecha("2025-02-28", out fecha));
                Assert.True(Licencia.TryParseFecha("28/02/2025", out fecha));
                Assert.Equal(new DateTime(2025, 2, 28), fecha);
                // Non-date text fails.
                Assert.False(Licencia.TryParseFecha("Gratis", out fecha));
            });
        }

        [Fact]
        public void Sin_servidor_la_verificacion_lanza_WebException()
        {
            Ui.En(() =>
            {
                Entorno.Detener();
                // With no server, checarLicenciaSoftware throws WebException instead of returning
                // false. TryGetContenidoWeb instead returns false and an empty text.
                Assert.Throws<WebException>(() => Licencia.checarLicenciaSoftware());
                string texto;
                Assert.False(Licencia.TryGetContenidoWeb("licencia_software_prueba.php", out texto));
                Assert.Equal("", texto);
                using (var frm = new frmActivarSW())
                {
                    frm.Show();
                    Entorno.Clic(frm, "btnActivar");
                    // frmActivarSW catches the failure and shows it in an alert starting "Error:
                    // ".
                    Assert.Contains("Error: ", Entorno.Alertas());
                }
            });
        }
    }
}
