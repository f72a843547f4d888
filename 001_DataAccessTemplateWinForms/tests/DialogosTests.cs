/*
 * Drives the alert, question and selection dialogs on the shared UI thread from Ui. Modal dialogs
 * are answered by a helper thread that clicks once the window appears. The alert test checks
 * corner stacking, closing by time and by click, and creation from another thread. It restores
 * MaxVisibles in finally because the notification settings are static and shared with later tests.
 * The other tests pin the returned values: the pressed button's index or -1, and the chosen Ids or
 * an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DataAccessTemplate.WinForms.Tests
{
    public class DialogosTests
    {
        /// <summary>
        /// Counts only visible alerts; ToList snapshots OpenForms so alerts that close later do not
        /// change a result already taken.
        /// </summary>
        private static IEnumerable<frmAlert> Alertas() => Application.OpenForms.OfType<frmAlert>().Where(f => f.Visible).ToList();

        /// <summary>
        /// Finds the message label by its control name, searching nested children.
        /// </summary>
        private static string Texto(frmAlert alerta) => alerta.Controls.Find("lblMensaje", true)[0].Text;

        [Fact]
        public void Alertas_se_apilan_en_la_esquina_hasta_MaxVisibles()
        {
            Ui.En(() =>
            {
                // Clears alerts left by earlier tests, since every test shares the same UI thread.
                Notificaciones.CerrarTodas();
                var anfitrion = new Form { Bounds = new System.Drawing.Rectangle(50, 50, 900, 700) };
                anfitrion.Show();
                Notificaciones.Anfitrion = anfitrion;
                Notificaciones.MaxVisibles = 3;
                try
                {
                    Notificaciones.Exito("uno");
                    Notificaciones.Informacion("dos");
                    Notificaciones.Advertencia("tres");
                    // Four alerts against a limit of three, so the oldest, "uno", is expected to
                    // be gone.
                    Notificaciones.Error("cuatro", 0.3f);
                    // Lets pending messages and layout run before positions are read.
                    Application.DoEvents();

                    var visibles = Alertas().OrderBy(a => a.Top).ToList();
                    Assert.Equal(new[] { "dos", "tres", "cuatro" }, visibles.Select(Texto).ToArray());
                    var area = anfitrion.RectangleToScreen(anfitrion.ClientRectangle);
                    // The newest alert sits 12 px inside the bottom-right corner of the host's
                    // client area, in screen coordinates.
                    Assert.Equal(area.Bottom - 12, visibles.Last().Bottom);
                    Assert.Equal(area.Right - 12, visibles.Last().Right);
                    // After sorting by Top, the first alert ends above the start of the next, so
                    // they do not overlap.
                    Assert.True(visibles[0].Bottom < visibles[1].Top);

                    // The last one closes after its time; a click closes another.
                    Assert.True(Ui.Esperar(() => Alertas().Count() == 2));
                    // Calls the protected OnClick by reflection to simulate a click on the label
                    // of the topmost alert.
                    visibles[0].Controls.Find("lblMensaje", true)[0].GetType().GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(visibles[0].Controls.Find("lblMensaje", true)[0], new object[] { EventArgs.Empty });
                    Assert.True(Ui.Esperar(() => Alertas().Count() == 1));

                    // From another thread it is created on the host's thread.
                    var otro = new Thread(() => Notificaciones.Informacion("desde otro hilo"));
                    otro.Start();
                    otro.Join();
                    Assert.True(Ui.Esperar(() => Alertas().Any(a => Texto(a) == "desde otro hilo")));

                    Notificaciones.CerrarTodas();
                    Assert.True(Ui.Esperar(() => !Alertas().Any()));
                }
                finally
                {
                    // Reset in finally so a failed assertion does not leave the limit at 3 for
                    // later tests.
                    Notificaciones.MaxVisibles = 6;
                    anfitrion.Close();
                }
            });
        }

        [Fact]
        public void Pregunta_da_el_indice_del_boton_o_menos_uno()
        {
            Ui.En(() =>
            {
                // Armed before Preguntar blocks in its modal loop; "No" is the second of three
                // labels, so the expected index is 1.
                Ui.AlAbrirse<frmQuestion>(f => f.Controls.OfType<Button>().Single(b => b.Text == "No").PerformClick());
                Assert.Equal(1, frmQuestion.Preguntar("Título", "¿Seguro?", "Sí", "No", "Cancelar"));

                // Presses the only button inside the form's panel; closing this way is expected to
                // return -1.
                Ui.AlAbrirse<frmQuestion>(f => f.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single().PerformClick());
                Assert.Equal(-1, frmQuestion.Preguntar("Título", "¿Seguro?", "Sí", "No"));

                // With only a title and a message, the AcceptButton is expected to give index 0.
                Ui.AlAbrirse<frmQuestion>(f => f.AcceptButton.PerformClick());
                Assert.Equal(0, frmQuestion.Preguntar("Título", "Solo aceptar"));

                // Enter pulsa el botón que tiene el foco al abrirse, o si no el AcceptButton.
                Ui.AlAbrirse<frmQuestion>(f => (f.ActiveControl as IButtonControl ?? f.AcceptButton).PerformClick());
                Assert.Equal(0, frmQuestion.Preguntar("Título", "¿Seguro?", "Sí", "No"));
            });
        }

        [Fact]
        public void SelectItems_devuelve_el_Id_elegido_o_nada()
        {
            Ui.En(() =>
            {
                var tabla = new DataTable();
                tabla.Columns.Add("Id", typeof(int));
                tabla.Columns.Add("RFC");
                tabla.Columns.Add("Nombre");
                tabla.Rows.Add(7, "AAA010101AAA", "Uno");
                tabla.Rows.Add(9, "BBB010101BBB", "Dos");
                string texto = null;

                // In single mode, checking row 0 and then row 1 leaves only row 1 checked, so the
                // expected Id is 9.
                Ui.AlAbrirse<frmSelectItems>(forma =>
                {
                    var lista = forma.Controls.OfType<CheckedListBox>().Single();
                    texto = (string)lista.Items[1];
                    lista.SetItemChecked(0, true);
                    lista.SetItemChecked(1, true);
                    forma.AcceptButton.PerformClick();
                });
                Assert.Equal(new List<object> { 9 }, frmSelectItems.Seleccionar("Seleccione un Perfil", tabla, new[] { "RFC", "Nombre" }, false, false));
                Assert.Equal("BBB010101BBB - Dos", texto);

                Ui.AlAbrirse<frmSelectItems>(f => (f.ActiveControl as IButtonControl ?? f.AcceptButton).PerformClick());
                Assert.Equal(new List<object> { 7, 9 }, frmSelectItems.Seleccionar("Todos", tabla, new[] { "RFC" }, true, true));

                // Going through CancelButton is expected to give an empty list.
                Ui.AlAbrirse<frmSelectItems>(f => f.CancelButton.PerformClick());
                Assert.Empty(frmSelectItems.Seleccionar("Cancelar", tabla, new[] { "RFC" }, false, false));
            });
        }
    }
}
