/*
 * Drives the WinForms forms in code inside Ui.En and checks what they write to the shared
 * database. Each test restarts the local HTTP server through Entorno.Servidor. Clicks go through
 * Entorno.Clic, which calls the private *_Click handlers by reflection, and text is set straight
 * on the named TextBox. Alerts are read from visible frmAlert windows, and a question is answered
 * by a handler registered before the click that opens it. The profile and settings tests put back
 * the rows they changed: the profile is deleted and the Datos row is blanked again.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DataAccessTemplate.WinForms;
using SistemaDescargaMasiva;
using DataAccessTemplate.WinForms.Tests;
using Xunit;

namespace ImportaXML.Tests
{
    public class FormasTests
    {
        public FormasTests()
        {
            Entorno.Preparar();
            // Servidor kills any running server process and starts a fresh one with no extra
            // options.
            Entorno.Servidor();
        }

        private static void Escribir(Form forma, string caja, string texto)
        {
            // Setting Text directly raises TextChanged as typing would, but no keyboard events.
            Entorno.Control<TextBox>(forma, caja).Text = texto;
        }

        /// <summary>Answers the next question with its first button.</summary>
        private static void ResponderSi()
        {
            // The handler must be registered before the click that opens the modal frmQuestion, or
            // the test would block on it. It presses the button whose text is "Sí".
            Ui.AlAbrirse<frmQuestion>(pregunta => pregunta.Controls.OfType<Button>().First(b => b.Text == "Sí").PerformClick());
        }

        [Fact]
        public void Perfiles_alta_edicion_baja_y_campo_obligatorio()
        {
            Ui.En(() =>
            {
                using (var perfiles = new frmPerfiles())
                {
                    perfiles.Show();
                    DataGridView grid = Entorno.Control<DataGridView>(perfiles, "dgvPerfiles");

                    Entorno.Clic(perfiles, "btnNuevo");
                    Escribir(perfiles, "txtNombre", "Perfil de prueba");
                    Escribir(perfiles, "txtRFC", "PER010101AAA");
                    Escribir(perfiles, "txtPFX", "/tmp/per.pfx");
                    Escribir(perfiles, "txtCarpeta", "/tmp/per");
                    Entorno.Clic(perfiles, "btnGuardar");
                    // The first save is attempted without a password to check the required-field
                    // alert.
                    Assert.Contains("Falta capturar: Contraseña", Entorno.Alertas());
                    // GetValor returns an empty string when no row matches. That is how absence is
                    // checked here and below.
                    Assert.Equal("", ConexionBD.GetValor("Select IdPerfil from Perfiles where RFC = 'PER010101AAA'"));

                    Escribir(perfiles, "txtPassword", "secreta");
                    Entorno.Clic(perfiles, "btnGuardar");
                    string id = ConexionBD.GetValor("Select IdPerfil from Perfiles where RFC = 'PER010101AAA'");
                    Assert.NotEqual("", id);
                    Assert.Equal("secreta", ConexionBD.GetValor("Select [Password] from Perfiles where RFC = 'PER010101AAA'"));
                    // Single fails if the grid shows the new profile twice or not at all.
                    DataGridViewRow fila = grid.Rows.Cast<DataGridViewRow>().Single(r => Convert.ToString(r.Cells["IdPerfil"].Value) == id);

                    // Edit: pick the row in the grid, change it, save.
                    Entorno.Clic(perfiles, "btnNuevo");
                    // The private CellClick handler is called with column 1 and the profile's row
                    // index. The password check below shows it loads that row into the edit boxes.
                    perfiles.GetType().GetMethod("dgvPerfiles_CellClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(perfiles, new object[] { grid, new DataGridViewCellEventArgs(1, fila.Index) });
                    Assert.Equal("secreta", Entorno.Control<TextBox>(perfiles, "txtPassword").Text);
                    Escribir(perfiles, "txtNombre", "Perfil editado");
                    Entorno.Clic(perfiles, "btnGuardar");
                    Assert.Equal("Perfil editado", ConexionBD.GetValor("Select Nombre from Perfiles where RFC = 'PER010101AAA'"));
                    // A count of 1 proves the save updated the selected row instead of inserting a
                    // second one.
                    Assert.Equal("1", ConexionBD.GetValor("Select Count(*) from Perfiles where RFC = 'PER010101AAA'"));
                    Assert.Contains(grid.Rows.Cast<DataGridViewRow>(), r => Convert.ToString(r.Cells["Nombre"].Value) == "Perfil editado");

                    // DescargasXML's profile selector reads the same table.
                    Assert.Contains(ConexionBD.AbrirTabla("Select IdPerfil as Id, RFC, Nombre from Perfiles").Rows.Cast<DataRow>(),
                        r => Convert.ToString(r["Nombre"]) == "Perfil editado");

                    // btnEliminar asks for confirmation, so the "Sí" answer is queued first.
                    ResponderSi();
                    Entorno.Clic(perfiles, "btnEliminar");
                    Assert.Equal("", ConexionBD.GetValor("Select IdPerfil from Perfiles where RFC = 'PER010101AAA'"));
                    // The grid is refreshed after the delete, not only the table.
                    Assert.DoesNotContain(grid.Rows.Cast<DataGridViewRow>(), r => Convert.ToString(r.Cells["IdPerfil"].Value) == id);
                }
            });
        }

        [Fact]
        public void Configuracion_de_datos_se_guarda_y_la_activacion_la_lee()
        {
            Ui.En(() =>
            {
                using (var utilerias = new frmUtilerias())
                {
                    utilerias.Show();
                    Escribir(utilerias, "txtNombre", "Cliente Uno");
                    Escribir(utilerias, "txtCorreo", "");
                    Entorno.Clic(utilerias, "btnGuardar");
                    // An empty Correo blocks the save with an alert.
                    Assert.Contains("Falta capturar: Correo", Entorno.Alertas());
                    Escribir(utilerias, "txtCorreo", "uno@example.com");
                    Entorno.Clic(utilerias, "btnGuardar");
                    // An OK DialogResult is how the form reports the save went through.
                    Assert.Equal(DialogResult.OK, utilerias.DialogResult);
                }
                using (var activar = new frmActivarSW())
                {
                    activar.Show();
                    // frmActivarSW shows the name and e-mail that frmUtilerias just saved.
                    Assert.Equal("Cliente Uno", Entorno.Control<TextBox>(activar, "txtNombre").Text);
                    Assert.Equal("uno@example.com", Entorno.Control<TextBox>(activar, "txtEmail").Text);
                }
                // Blanks the Datos row again for later tests.
                ConexionBD.Ejecutar("Update Datos set Nombre = '', Correo = '' where Id = 1");
            });
        }

        [Fact]
        public void Resultados_muestra_las_descargas_del_perfil_y_cambia_de_perfil()
        {
            Ui.En(() =>
            {
                // Each call inserts a profile with its own certificate and its own download
                // folder.
                int uno = Entorno.Perfil("RES010101AAA");
                int dos = Entorno.Perfil("RES020202BBB");
                // One request date for all: the later request comes first.
                for (int estatus = 1; estatus <= 5; estatus++)
                    ConexionBD.EjecutarParametros("INSERT INTO Descargas (IdPerfil, FechaSolicitud, FechaInicio, FechaFin, RFCEmisor, RFCReceptor, IdEstatusDescarga) "
                        + "SELECT IdPerfil, '2024-04-01 10:00:00', '2024-03-01', '2024-03-31', 'RES010101AAA', '', ? FROM Perfiles WHERE RFC = 'RES010101AAA'", estatus.ToString());
                // Only the status-2 row gets a message, so the test can check that Mensaje SAT
                // lines up with the right row.
                ConexionBD.Ejecutar("Update Descargas set Mensaje = 'm2' where IdEstatusDescarga = 2 and RFCEmisor = 'RES010101AAA'");
                // The second profile gets a single status-3 row, which tells the two profiles
                // apart after CambiarPerfil.
                ConexionBD.Ejecutar("INSERT INTO Descargas (IdPerfil, FechaSolicitud, IdEstatusDescarga) SELECT IdPerfil, '2024-05-01 10:00:00', 3 FROM Perfiles WHERE RFC = 'RES020202BBB'");

                using (var resultados = new frmResultados { IdPerfil = uno })
                {
                    resultados.Show();
                    DataGridView grid = Entorno.Control<DataGridView>(resultados, "dgvDescargas");
                    // All five rows share one request time, yet they come out as statuses 5 down
                    // to 1: the later insert comes first on a tie. The form maps the numbers to
                    // names, e.g. 5 to "Descargada" and 1 to "Token obtenido".
                    Assert.Equal(new[] { "Descargada", "Paquetes listos", "Solicitada", "Rechazada", "Token obtenido" },
                        grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Estatus"].Value).ToArray());
                    // Periodo joins FechaInicio and FechaFin, each day/month/year, with " - ".
                    Assert.Equal("01/03/2024 - 31/03/2024", grid.Rows[0].Cells["Periodo"].Value);
                    // In that descending order, row 3 holds status 2, the row given message m2.
                    Assert.Equal("m2", grid.Rows[3].Cells["Mensaje SAT"].Value);

                    // CambiarPerfil reloads the same grid for another profile, which now has one
                    // row.
                    resultados.CambiarPerfil(dos);
                    Assert.Single(grid.Rows.Cast<DataGridViewRow>());
                    Assert.Equal("Solicitada", grid.Rows[0].Cells["Estatus"].Value);

                    // The monitor's finished download shows on the next refresh.
                    ConexionBD.Ejecutar("Update Descargas set IdEstatusDescarga = 5, FechaDescarga = Now() where IdPerfil = (Select IdPerfil from Perfiles where RFC = 'RES020202BBB')");
                    // ActualizarTabla re-reads the database. The status-5 row with FechaDescarga
                    // set shows as Descargada with a filled Descarga cell.
                    resultados.ActualizarTabla();
                    Assert.Equal("Descargada", grid.Rows[0].Cells["Estatus"].Value);
                    Assert.NotEqual("", grid.Rows[0].Cells["Descarga"].Value);
                }
            });
        }
    }
}
