/*
 * Exercises UiHelper's image, combo, grid, clipboard, export and control-tree helpers, each inside
 * Ui.En so controls are created on the shared STA thread. The combo test also reaches a MySQL
 * server configured through environment variables and DbContext.Actual. It then clears both so
 * later tests do not inherit them. Tabla supplies a two-row table whose second text holds a tab
 * and a newline, which lets the export test check that both are flattened.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataAccessTemplate.Core.Data;
using DataAccessTemplate.Core.Common;
using Xunit;

namespace DataAccessTemplate.WinForms.Tests
{
    public class UiHelperTests
    {
        /// <summary>
        /// Row 2 embeds a tab and a line break. An export must flatten them to keep one grid row
        /// per line and one cell per tab.
        /// </summary>
        private static DataTable Tabla()
        {
            var tabla = new DataTable();
            tabla.Columns.Add("Id", typeof(int));
            tabla.Columns.Add("Texto");
            tabla.Rows.Add(1, "uno");
            tabla.Rows.Add(2, "dos\tcon tab\ny salto");
            return tabla;
        }

        [Fact]
        public void Imagenes_desde_archivo_bytes_y_de_vuelta()
        {
            Ui.En(() =>
            {
                var picture = new PictureBox();
                // Appending .png gives a file name with an image extension for the saved bitmap.
                string archivo = Path.GetTempFileName() + ".png";
                using (var mapa = new Bitmap(4, 3))
                    mapa.Save(archivo, System.Drawing.Imaging.ImageFormat.Png);
                UiHelper.CargarImagen(picture, archivo);
                Assert.Equal(new Size(4, 3), picture.Image.Size);

                byte[] bytes = UiHelper.ImagenABytes(picture);
                // An empty byte array is expected to clear the image, after which ImagenABytes
                // returns null.
                UiHelper.CargarImagen(picture, new byte[0]);
                Assert.Null(picture.Image);
                Assert.Null(UiHelper.ImagenABytes(picture));
                // The bytes captured earlier are expected to rebuild the same 4 by 3 image.
                UiHelper.CargarImagen(picture, bytes);
                Assert.Equal(new Size(4, 3), picture.Image.Size);
                // A missing file is expected to clear the image rather than throw.
                UiHelper.CargarImagen(picture, "/no/existe.png");
                Assert.Null(picture.Image);
                File.Delete(archivo);
            });
        }

        [Fact]
        public void Combo_desde_tabla_y_desde_consulta_por_DbContext()
        {
            Ui.En(() =>
            {
                var forma = new Form();
                var combo = new ComboBox();
                forma.Controls.Add(combo);
                // Showing the form puts the combo inside a live parent, which gives its data
                // binding a context before values are read back.
                forma.Show();
                UiHelper.LlenarCombo(combo, Tabla(), "Id", "Texto");
                UiHelper.SeleccionarPorValor(combo, 1);
                Assert.Equal(1, UiHelper.ObtenerValor<int>(combo));
                Assert.Equal("uno", UiHelper.ObtenerTexto(combo));

                // Clears both variables, including DB_PORT, so values already in the process do
                // not mix with the settings below.
                foreach (string variable in new[] { "DB_CONNECTION_STRING", "DB_PORT" })
                    Environment.SetEnvironmentVariable(variable, null);
                Environment.SetEnvironmentVariable("DB_ENGINE", "MySql");
                Environment.SetEnvironmentVariable("DB_CONNECTION_STRING", "Server=127.0.0.1;Port=13306;Database=prueba;Uid=prueba;Pwd=prueba;");
                // Runs after the variables change and before CreateFromEnv reads the
                // configuration.
                EnvLoader.Reset();
                // The using block disposes the engine while DbContext.Actual still points at it,
                // which is why the slot is set to null afterwards.
                using (DbContext.Actual = DbAccessFactory.CreateFromEnv())
                {
                    DbContext.Actual.ExecuteNonQuery("DROP TABLE IF EXISTS t_combo");
                    DbContext.Actual.ExecuteNonQuery("CREATE TABLE t_combo (id INT, nombre VARCHAR(20))");
                    DbContext.Actual.ExecuteNonQuery("INSERT INTO t_combo VALUES (10, 'diez'), (20, 'veinte')");
                    // The parameter "min" = 5 keeps both rows, 10 and 20, so two items are
                    // expected.
                    UiHelper.LlenarComboDesdeConsulta(combo, "SELECT id, nombre FROM t_combo WHERE id > @min ORDER BY id",
                        new Dictionary<string, object> { { "min", 5 } });
                    Assert.Equal(2, combo.Items.Count);
                    UiHelper.SeleccionarPorValor(combo, 20);
                    Assert.Equal("veinte", UiHelper.ObtenerTexto(combo));
                    // A query returning a single column is expected to throw
                    // InvalidOperationException.
                    Assert.Throws<InvalidOperationException>(() => UiHelper.LlenarComboDesdeConsulta(combo, "SELECT id FROM t_combo"));
                }
                DbContext.Actual = null;
                Environment.SetEnvironmentVariable("DB_ENGINE", null);
                Environment.SetEnvironmentVariable("DB_CONNECTION_STRING", null);
                forma.Close();
            });
        }

        [Fact]
        public void Grid_llenar_columnas_orden_copia_y_exportacion_sin_tabs_ni_saltos()
        {
            Ui.En(() =>
            {
                var forma = new Form();
                var grid = new DataGridView { AllowUserToAddRows = false };
                forma.Controls.Add(grid);
                forma.Show();
                UiHelper.LlenarGrid(grid, Tabla());
                UiHelper.DeshabilitarOrdenGrid(grid);
                UiHelper.HabilitarDobleBufferGrid(grid);
                UiHelper.AgregarColumnaTexto(grid, "Extra", "Columna extra", DataGridViewContentAlignment.MiddleRight, 60);
                // The check also covers "Extra", which was added after DeshabilitarOrdenGrid ran.
                Assert.All(grid.Columns.Cast<DataGridViewColumn>(), c => Assert.Equal(DataGridViewColumnSortMode.NotSortable, c.SortMode));
                Assert.Equal(60, grid.Columns["Extra"].Width);

                UiHelper.CopiarGridAlPortapapeles(grid);
                Assert.Contains("uno", Clipboard.GetText());
                // Copying is expected to leave no cells selected.
                Assert.Equal(0, grid.SelectedCells.Count);

                string archivo = Path.GetTempFileName();
                UiHelper.ExportarGridATexto(grid, archivo);
                string[] lineas = File.ReadAllLines(archivo);
                // A header plus two rows makes 3 lines, which shows that the newline in row 2 did
                // not split the row.
                Assert.Equal(3, lineas.Length);
                Assert.Equal("Id\tTexto\tColumna extra", lineas[0]);
                // The tab and newline in row 2 become spaces, and the empty Extra cell leaves a
                // trailing tab.
                Assert.Equal("2\tdos con tab y salto\t", lineas[2]);
                File.Delete(archivo);
                forma.Close();
            });
        }

        [Fact]
        public void Controles_limpiar_habilitar_validar_y_lista_con_marcas()
        {
            Ui.En(() =>
            {
                var panel = new Panel();
                var interno = new GroupBox();
                var nombre = new TextBox { Name = "txtNombre", Text = "x", Tag = "t" };
                var id = new TextBox { Name = "txtId", Text = "" };
                var marca = new CheckBox { Checked = true };
                interno.Controls.Add(id);
                panel.Controls.AddRange(new Control[] { nombre, marca, interno });

                string vacio;
                // The empty txtId is found even inside the nested GroupBox, and the out parameter
                // names it.
                Assert.False(UiHelper.ValidarCamposObligatorios(panel, out vacio));
                Assert.Equal("txtId", vacio);
                // Listing "txtId" in the third argument makes validation pass.
                Assert.True(UiHelper.ValidarCamposObligatorios(panel, out vacio, new[] { "txtId" }));

                // marca is in the exclusion array, so it stays checked, while nombre loses both
                // its Text and its Tag.
                UiHelper.LimpiarControles(panel, new Control[] { marca });
                Assert.Equal("", nombre.Text);
                Assert.Null(nombre.Tag);
                Assert.True(marca.Checked);

                // Disabling reaches id, which is nested inside the GroupBox.
                UiHelper.HabilitarControles(panel, false);
                Assert.False(id.Enabled);

                var lista = new CheckedListBox();
                UiHelper.LlenarListaCheck(lista, Tabla());
                // Items show the Texto column; marking works by Id (2), and the marked values come
                // back as Ids.
                UiHelper.MarcarListaCheck(lista, new object[] { 2 });
                Assert.Equal(new List<object> { 2 }, UiHelper.ObtenerMarcadosListaCheck(lista));
                Assert.Equal("uno", lista.Items[0].ToString());
            });
        }
    }
}
