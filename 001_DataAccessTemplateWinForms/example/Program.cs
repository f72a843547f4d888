/*
 * Seeds a small client table through the engine that DbAccessFactory picks from the environment.
 * It then builds a borderless window with a title bar, a read-only grid and a row of buttons that
 * show an alert, ask a question and pick a client. The database work runs before any control
 * exists. Window setup, bar layout, grid filling, column sizing and the font pass wait for the
 * form's Load event. The shared DbContext.Actual is disposed once Application.Run returns after
 * the window closes.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DataAccessTemplate.Core.Data;
using DataAccessTemplate.WinForms;

namespace Ejemplo.WinForms
{
    /// <summary>
    /// Una ventana sin borde con su barra (BarraAjustable), un grid que UiHelper llena desde
    /// DbContext.Actual y GridColumnas dimensiona, y botones de alerta, pregunta y selección.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            // DbContext.Actual is a static slot that every later step reads, including the button
            // handlers and the Load handler, so it must be set before the first query.
            DbContext.Actual = DbAccessFactory.CreateFromEnv();
            // Dropping first makes each run start from the same three rows; otherwise the plain
            // CREATE TABLE below would fail on a second run.
            DbContext.Actual.ExecuteNonQuery("DROP TABLE IF EXISTS ejemplo_clientes");
            DbContext.Actual.ExecuteNonQuery("CREATE TABLE ejemplo_clientes (id INT PRIMARY KEY, rfc VARCHAR(13), nombre VARCHAR(60))");
            DbContext.Actual.ExecuteNonQuery("INSERT INTO ejemplo_clientes VALUES (1, 'AAA010101AAA', 'Comercial del Norte'), " +
                "(2, 'BBB020202BBB', 'Servicios Integrales del Centro'), (3, 'CCC030303CCC', 'Distribuidora del Sur')");

            var forma = new Form { FormBorderStyle = FormBorderStyle.None, Size = new Size(900, 560), BackColor = Color.FromArgb(232, 237, 246), Text = "Ejemplo" };
            var barra = new Panel { Dock = DockStyle.Top, Size = new Size(900, 32), BackColor = Color.FromArgb(39, 57, 83) };
            var titulo = new Label { Text = "Clientes registrados en la base de datos del ejemplo", ForeColor = Color.White, Font = new Font("Roboto Condensed", 11f, FontStyle.Bold) };
            // Shows the runtime type name of the engine object, so the bar tells which engine the
            // environment selected.
            var motor = new Label { Text = DbContext.Actual.GetType().Name, ForeColor = Color.LightGray, Font = new Font("Roboto Condensed", 10f) };
            var cerrar = new Button { Text = "r", Font = new Font("Webdings", 12f), ForeColor = Color.White, BackColor = Color.Maroon, FlatStyle = FlatStyle.Flat, Bounds = new Rectangle(870, 0, 30, 32), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            // A borderless form has no system close box, so this button closes the window instead.
            cerrar.Click += (s, e) => forma.Close();
            barra.Controls.AddRange(new Control[] { titulo, motor, cerrar });

            var grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, Font = new Font("Roboto Condensed", 10f) };
            var acciones = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, Padding = new Padding(8) };
            // WinForms docks the last-added control first, so barra takes the top edge, acciones
            // the bottom, and grid fills what is left.
            forma.Controls.AddRange(new Control[] { grid, acciones, barra });

            // Closes over acciones, so every button it makes lands in the bottom flow panel in
            // call order, each 150 by 28 px.
            Button Boton(string texto, EventHandler clic)
            {
                var boton = new Button { Text = texto, Width = 150, Height = 28, Font = new Font("Roboto Condensed", 10f) };
                boton.Click += clic;
                acciones.Controls.Add(boton);
                return boton;
            }
            Boton("Alerta", (s, e) => Notificaciones.Exito("Operación realizada."));
            Boton("Pregunta", (s, e) =>
                Notificaciones.Informacion("Respuesta: " + frmQuestion.Preguntar("Pregunta", "¿Desea continuar?", "Sí", "No")));
            Boton("Seleccionar cliente", (s, e) =>
            {
                // Single choice with nothing pre-checked; the dialog reads an "Id" column, which
                // DataTable's case-insensitive lookup matches to the query's "id".
                var elegidos = frmSelectItems.Seleccionar("Seleccione un cliente", DbContext.Actual.Select("SELECT id, rfc, nombre FROM ejemplo_clientes"),
                    new[] { "rfc", "nombre" }, false, false);
                // An empty list means the dialog was cancelled; otherwise only the first element,
                // the single pick, is shown.
                Notificaciones.Informacion(elegidos.Count > 0 ? "Id elegido: " + elegidos[0] : "Sin selección");
            });

            forma.Load += (s, e) =>
            {
                // Set on Load so alerts have a host window to place themselves against.
                Notificaciones.Anfitrion = forma;
                var ventana = new VentanaSinBorde(forma, barra, titulo) { TamanoMinimo = new Size(600, 400) };
                ventana.Iniciar(false);
                ventana.AgregarBotonMaximizar(barra, cerrar);
                BarraAjustable.Configurar(barra, null, titulo, titulo, motor);

                // Filled here, after the controls exist, and before the sizing calls that look up
                // the columns "id", "rfc" and "nombre" by name.
                UiHelper.LlenarGrid(grid, DbContext.Actual.Select("SELECT id, rfc, nombre FROM ejemplo_clientes ORDER BY id"));
                grid.ColumnaFija("id", 50);
                // Weights 1 and 3 split the free width about one to three; for example, 800 px
                // gives rfc about 200 and nombre about 600, never below 120 and 200.
                grid.ColumnasEnPorcentaje(("rfc", 1, 120), ("nombre", 3, 200));
                // Runs last so it reaches every control and column created above.
                Fuentes.Aplicar(forma);
            };
            Application.Run(forma);
            // Disposed only after Run returns, so the engine outlives every handler that uses it.
            DbContext.Actual.Dispose();
        }
    }
}
