/*
 * Checks the borderless-window helper, the title-bar layout, grid column sizing and the font pass
 * on the shared UI thread. DobleClic fakes a double-click by calling the protected OnMouseDown
 * with a click count of 2. Expected sizes come from the current screen's work area and from
 * TextRenderer measurements rather than fixed numbers. This keeps the assertions independent of
 * the display they run on.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DataAccessTemplate.WinForms.Tests
{
    public class VentanasTests
    {
        /// <summary>
        /// Reflection raises MouseDown with Clicks = 2 at (5,5), as a real double-click would,
        /// without sending any input.
        /// </summary>
        private static void DobleClic(Control barra)
        {
            barra.GetType().GetMethod("OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(barra, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0) });
        }

        [Fact]
        public void Ventana_sin_borde_maximiza_restaura_y_respeta_el_area_de_trabajo()
        {
            Ui.En(() =>
            {
                var forma = new Form { FormBorderStyle = FormBorderStyle.None, Size = new Size(600, 400) };
                var barra = new Panel { Dock = DockStyle.Top, Height = 30 };
                forma.Controls.Add(barra);
                // A 5000 px minimum width is wider than any work area, which exercises the clamp.
                // FactorRestaurar 0.5 sets the restored size.
                var ventana = new VentanaSinBorde(forma, barra) { TamanoMinimo = new Size(5000, 300), FactorRestaurar = 0.5 };
                forma.Show();
                // Iniciar(true) starts maximized, and bounds are expected to equal the work area,
                // not the whole screen.
                ventana.Iniciar(true);
                Rectangle area = Screen.FromControl(forma).WorkingArea;
                Assert.True(ventana.EstaMaximizada);
                Assert.Equal(area, forma.Bounds);
                // A minimum larger than the work area is cut down to it.
                Assert.Equal(area.Width, forma.MinimumSize.Width);

                // The button's text changes with the window state, so the text assertions track
                // maximize and restore.
                Button maximizar = ventana.AgregarBotonMaximizar(barra);
                Assert.Equal("2", maximizar.Text);
                maximizar.PerformClick();
                Assert.False(ventana.EstaMaximizada);
                Assert.Equal("1", maximizar.Text);
                Assert.True(area.Contains(forma.Bounds));
                Assert.Equal(area.Width, forma.Width);
                // Restoring with factor 0.5 halves the height. The width stays at the area width
                // because the clamped minimum equals it. For example, a 1920 by 1040 area gives
                // 1920 by 520.
                Assert.Equal(area.Height / 2, forma.Height);

                DobleClic(barra);
                Assert.True(ventana.EstaMaximizada);
                forma.Close();
            });
        }

        [Fact]
        public void Ventana_sin_borde_centra_hijos_MDI_y_exige_el_estilo_sin_borde()
        {
            Ui.En(() =>
            {
                var padre = new Form { IsMdiContainer = true, FormBorderStyle = FormBorderStyle.None, Size = new Size(1000, 700) };
                // The parent centres its MDI children on maximize, while ConservarTamano keeps the
                // child at 300 by 200.
                var principal = new VentanaSinBorde(padre) { CentrarHijosMdi = true, TamanoMinimo = new Size(400, 300) };
                padre.Show();
                principal.Iniciar(false);
                var hijo = new Form { FormBorderStyle = FormBorderStyle.None, Size = new Size(300, 200), MdiParent = padre };
                new VentanaSinBorde(hijo) { ConservarTamano = true, TamanoMinimo = new Size(100, 100) }.Iniciar(false);
                hijo.Show();
                principal.Maximizar();
                Size cliente = padre.Controls.OfType<MdiClient>().Single().ClientSize;
                Assert.Equal(new Size(300, 200), hijo.Size);
                // Centred in the MdiClient's client area; for example, a 1000 by 670 client area
                // would give (350, 235).
                Assert.Equal(new Point((cliente.Width - 300) / 2, (cliente.Height - 200) / 2), hijo.Location);
                padre.Close();

                // A new Form keeps its default border, so Iniciar is expected to throw.
                Assert.Throws<InvalidOperationException>(() => new VentanaSinBorde(new Form()).Iniciar());
            });
        }

        [Fact]
        public void Barra_ajustable_da_a_cada_etiqueta_su_ancho_y_recorta_la_designada()
        {
            Ui.En(() =>
            {
                var barra = new Panel { Size = new Size(800, 30) };
                var icono = new PictureBox { Bounds = new Rectangle(0, 0, 30, 30) };
                var perfil = new Label { Text = new string('X', 200) };
                var rfc = new Label { Text = "AAA010101AAA" };
                var derecho = new Button { Bounds = new Rectangle(700, 0, 100, 30), Anchor = AnchorStyles.Top | AnchorStyles.Right };
                barra.Controls.AddRange(new Control[] { icono, perfil, rfc, derecho });
                var ajuste = BarraAjustable.Configurar(barra, icono, perfil, perfil, rfc);

                // The expected width is the single-line text width with no padding, plus 16 px.
                int anchoRfc = TextRenderer.MeasureText(rfc.Text, rfc.Font, Size.Empty, TextFormatFlags.SingleLine | TextFormatFlags.NoPadding).Width + 16;
                Assert.Equal(anchoRfc, rfc.Width);
                // 40 puts perfil 10 px past the icon's right edge at 30.
                Assert.Equal(40, perfil.Left);
                Assert.True(perfil.AutoEllipsis);
                // Labels must end at or before x = 700, where the right-anchored button begins.
                Assert.True(rfc.Right <= 700);

                // The designated label never goes below its minimum.
                barra.Width = 300;
                Assert.Equal(ajuste.MinimoRecortable, perfil.Width);

                // With short text at full width, the label is expected to shrink to its text
                // instead of taking the spare space.
                perfil.Text = "Corto";
                barra.Width = 800;
                Assert.True(perfil.Width < 100);
            });
        }

        [Fact]
        public void Columnas_por_peso_con_minimo_y_fijas()
        {
            Ui.En(() =>
            {
                var grid = new DataGridView { Width = 500 };
                grid.Columns.Add("a", "A");
                grid.Columns.Add("b", "B");
                grid.Columns.Add("c", "C");
                // Weight 0.2 is expected to become 1 and minimum 1 to become 2. The unknown column
                // "no" must not make the call throw.
                grid.ColumnasEnPorcentaje(("a", 3, 50), ("b", 0.2f, 1), ("no", 1, 1));
                Assert.Equal(DataGridViewAutoSizeColumnsMode.Fill, grid.AutoSizeColumnsMode);
                Assert.Equal(3f, grid.Columns["a"].FillWeight);
                Assert.Equal(1f, grid.Columns["b"].FillWeight);
                Assert.Equal(50, grid.Columns["a"].MinimumWidth);
                Assert.Equal(2, grid.Columns["b"].MinimumWidth);

                // 20 is below the minimum of 50 set earlier, yet the column is expected to end at
                // exactly 20 and not be resizable.
                grid.ColumnaFija("a", 20);
                Assert.Equal(DataGridViewAutoSizeColumnMode.None, grid.Columns["a"].AutoSizeMode);
                Assert.Equal(20, grid.Columns["a"].Width);
                Assert.Equal(DataGridViewTriState.False, grid.Columns["a"].Resizable);
            });
        }

        [Fact]
        public void Fuentes_carga_Roboto_Condensed_y_solo_la_pone_donde_se_declara()
        {
            Ui.En(() =>
            {
                Assert.NotNull(Fuentes.FamiliaRobotoCondensed);
                Assert.Equal("Roboto Condensed", Fuentes.FamiliaRobotoCondensed.Name);
                Assert.True(Fuentes.RobotoCondensed(12, FontStyle.Bold).Bold);

                var forma = new Form();
                var declarada = new Label { Font = new Font("Roboto Condensed", 11f) };
                var otra = new Label { Font = new Font("DejaVu Sans", 11f) };
                var grid = new DataGridView();
                grid.DefaultCellStyle.Font = new Font("Roboto Condensed", 9f);
                var herramientas = new ToolStrip();
                var item = new ToolStripButton("x") { Font = new Font("Roboto Condensed", 9f) };
                herramientas.Items.Add(item);
                forma.Controls.AddRange(new Control[] { declarada, otra, grid, herramientas });
                // Keeping the reference lets Assert.Same prove that the DejaVu Sans label's Font
                // object was left untouched.
                Font original = otra.Font;

                // Only fonts declared as Roboto Condensed, on the label, the grid cell style and
                // the tool strip item, are expected to change, keeping their 11 pt size.
                Fuentes.Aplicar(forma);
                Assert.Equal("Roboto Condensed", declarada.Font.Name);
                Assert.True(declarada.Font.Height > 0);
                Assert.Equal(11f, declarada.Font.Size);
                Assert.Same(original, otra.Font);
                Assert.Equal("Roboto Condensed", grid.DefaultCellStyle.Font.Name);
                Assert.Equal("Roboto Condensed", item.Font.Name);
                forma.Dispose();
            });
        }
    }
}
