using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DataAccessTemplate.Core.Data;


namespace DataAccessTemplate.WinForms
{
    /// <summary>
    /// 
    /// Métodos auxiliares para manejo de  el formulario
    /// 
    /// </summary>
    public static class UiHelper
    {
        #region Manejo de imagenes en los PictureBox
        // picture = El PictureBox
        // rutaArchivo: el archivo en disco, el usuario le indica a que archivo quiere acceder

        /// <summary>
        /// Cargar un archivo de imagen (.jpg, .png,.bmp,.gif) en un PictureBox
        /// </summary>
        public static void CargarImagen(PictureBox picture, string rutaArchivo)
        {
            // A missing or empty path clears the image instead of throwing.
            if (string.IsNullOrEmpty(rutaArchivo) || !File.Exists(rutaArchivo))
            {
                CambiarImagen(picture, null);
                return;
            }

            // FileAccess.Read: Se abre para lectura únicamente.
            using (var flujo = new FileStream(rutaArchivo, FileMode.Open, FileAccess.Read))
            {
                // The image reads its stream for as long as it lives, so it gets a copy in memory
                // and the file is closed.
                var memoria = new MemoryStream();
                flujo.CopyTo(memoria);
                // Image.FromStream: objeto que lee la imagen del flujo
                CambiarImagen(picture, Image.FromStream(memoria));
            }
        }

        /// <summary>Carga la imagen a partir de un arreglo de bytes de la imagen en una memoria</summary>
        public static void CargarImagen(PictureBox picture, byte[] datos)
        {
            // Null or empty data clears the picture.
            if (datos == null || datos.Length == 0)
            {
                CambiarImagen(picture, null);
                return;
            }

            // Not disposed: the image reads from this stream for as long as it lives.
            var memoria = new MemoryStream(datos);
            CambiarImagen(picture, Image.FromStream(memoria));
        }

        /// <summary>Estandar de asignar una imagen al PB. Con limpieza de la imagen previa</summary>
        public static void CambiarImagen(PictureBox picture, Image nuevaImagen)
        {
            // The old image is disposed only after the new one is assigned, so the PictureBox
            // never holds a disposed image.
            var anterior = picture.Image;
            picture.Image = nuevaImagen;

            if (anterior != null)
                anterior.Dispose();
        }

        // ---------------- Guardar ----------------

        /// <summary>
        /// Extrae la imagen a un arreglo de bytes listo para guardarse en la base de datos. Por default es PNG</summary>
        public static byte[] ImagenABytes(PictureBox picture, ImageFormat formato = null)
        {
            // Returns null, not an empty array, when there is no image.
            if (picture.Image == null)
                return null;

            using (var memoria = new MemoryStream())
            {
                picture.Image.Save(memoria, formato ?? ImageFormat.Png);
                return memoria.ToArray();
            }
        }

        /// <summary>
        /// Abre el diálogo del sistema para elegir una imagen y la carga en el ya  declarado PictureBox. Regresa la ruta elegida  o null</summary>
        public static string SeleccionarYCargarImagen(PictureBox picture)
        {
            // The filter lists image extensions only; the file content is not checked before
            // loading.
            using (var dlg = new OpenFileDialog { Filter = "Imagenes|*.jpg;*.jpeg;*.png;*.bmp;*.gif" })
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                    return null;

                // A file that is not a valid image throws from CargarImagen after the dialog
                // closes.
                CargarImagen(picture, dlg.FileName);
                return dlg.FileName;
            }
        }

        #endregion

        #region ComboBox
        /// <summary>
        /// Llena un ComboBox a partir de un DataTable. Se envia el nombre de la columna que lleva el valor y el de la que se muestra al usuario.
        /// </summary>
        public static void LlenarCombo(ComboBox combo, DataTable datos, string columnaValor, string columnaTexto)
        {
            // DataSource is set before ValueMember and DisplayMember.
            combo.DataSource = datos;
            combo.ValueMember = columnaValor;
            combo.DisplayMember = columnaTexto;
        }

        /// <summary>
        /// Llena un ComboBox ejecutando directamente un SELECT y toma las
        /// dos primeras columnas: la primera como valor, la segunda como texto.
        /// </summary>
        public static void LlenarComboDesdeConsulta(ComboBox combo, string sql,
            Dictionary<string, object> parametros = null)
        {
            // Runs the query on the shared DbContext.Actual; parameters may be null.
            DataTable datos = DbContext.Actual.Select(sql, parametros);
            // Needs at least two columns: the first is the value, the second the text.
            if (datos.Columns.Count < 2)
                throw new InvalidOperationException(
                    "La consulta debe devolver al menos 2 columnas: valor y texto.");

            LlenarCombo(combo, datos, datos.Columns[0].ColumnName, datos.Columns[1].ColumnName);
        }

        /// <summary>Regresa el valor (PK) del elemento seleccionado</summary>
        public static T ObtenerValor<T>(ComboBox combo, T valorPorDefecto = default(T))
        {
            // Empty selection or a database null gives the default.
            if (combo.SelectedValue == null || combo.SelectedValue == DBNull.Value)
                return valorPorDefecto;

            try
            {
                // Convert.ChangeType handles primitive conversions such as a decimal key to int; a
                // failed conversion gives the default.
                return (T)Convert.ChangeType(combo.SelectedValue, typeof(T));
            }
            catch
            {
                return valorPorDefecto;
            }
        }

        /// <summary>Regresa el texto del elemento seleccionado.</summary>
        public static string ObtenerTexto(ComboBox combo)
        {
            return combo.Text;
        }

        /// <summary>Selecciona un elemento del combo a partir de su valor (PK).</summary>
        public static void SeleccionarPorValor(ComboBox combo, object valor)
        {
            // A null value leaves the current selection unchanged.
            if (valor == null)
                return;
            combo.SelectedValue = valor;
        }
        #endregion

        #region DataGridView (GridView en VB)

        /// <summary>Asigna un DataTable como origen de datos del grid.</summary>
        public static void LlenarGrid(DataGridView grid, DataTable datos)
        {
            grid.DataSource = datos;
        }

        #endregion

        #region Operaciones sobre controles y formularios

        /// <summary>
        /// Limpia todos los TextBox, combos, etc del contenedor, incluidos los contenedores anidados.
        /// Los controles en "excepciones" no se tocan.
        /// </summary>
        public static void LimpiarControles(Control contenedor, Control[] excepciones = null)
        {
            foreach (Control control in contenedor.Controls)
            {
                // Excluded controls are skipped along with their children.
                if (excepciones != null && Array.IndexOf(excepciones, control) >= 0)
                    continue;

                // Tag is also cleared, so any value kept there goes too.
                if (control is TextBox tb) { tb.Clear(); tb.Tag = null; }
                else if (control is ComboBox cb) cb.SelectedIndex = cb.Items.Count > 0 ? 0 : -1;
                else if (control is CheckBox ck) ck.Checked = false;
                else if (control is RadioButton rb) rb.Checked = false;
                else if (control is NumericUpDown nud) nud.Value = nud.Minimum < 0 ? 0 : nud.Minimum;
                else if (control is DateTimePicker dtp) dtp.Value = DateTime.Now;

                // Recursivo para contenedores anidados (GroupBox, Panel, etc.)
                if (control.HasChildren && !(control is DataGridView))
                    LimpiarControles(control, excepciones);
            }
        }

        /// <summary>Habilita o deshabilita todos los controles del contenedor.</summary>
        public static void HabilitarControles(Control contenedor, bool habilitar)
        {
            foreach (Control control in contenedor.Controls)
            {
                control.Enabled = habilitar;
                // Children are set too, even though a disabled parent already disables them.
                if (control.HasChildren)
                    HabilitarControles(control, habilitar);
            }
        }

        /// <summary>
        /// Valida que no queden campos vacíos. Devuelve false y pone
        /// en "campoVacio" el Name del primer control con problema.
        /// "excepciones" son los Name de campos que NO se validan (ej: Id).
        /// </summary>
        public static bool ValidarCamposObligatorios(Control contenedor, out string campoVacio, string[] excepciones = null)
        {
            // Only TextBoxes are checked; combos and other inputs are never reported empty.
            campoVacio = null;

            foreach (Control control in contenedor.Controls)
            {
                // Nested containers are checked first, so a field inside a panel is reported
                // before a later sibling.
                if (control.HasChildren && !(control is DataGridView))
                {
                    if (!ValidarCamposObligatorios(control, out campoVacio, excepciones))
                        return false;
                }

                // Whitespace-only text counts as empty.
                if (control is TextBox tb && string.IsNullOrWhiteSpace(tb.Text))
                {
                    // Exclusions are matched by Name, not by control reference.
                    if (excepciones == null || Array.IndexOf(excepciones, tb.Name) < 0)
                    {
                        campoVacio = tb.Name;
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion

        #region TextBox

        /// <summary>Selecciona todo el texto del control.</summary>
        public static void SeleccionarTexto(TextBox control)
        {
            control.SelectionStart = 0;
            control.SelectionLength = control.Text.Length;
            // Focus goes last, after the selection is set.
            control.Focus();
        }

        /// <summary>
        /// Ubicacion de un control hijo centrado horizontal y vertical contra su padre.
        /// </summary>
        public static void CentrarControl(Control hijo, Control padre)
        {
            // Integer division rounds down; a child larger than its parent gets a negative offset.
            hijo.Location = new Point(
                (padre.Width - hijo.Width) / 2,
                (padre.Height - hijo.Height) / 2);
        }

        /// <summary>Centra un control (PictureBox/Panel) dentro de su padre y lo trae al frente.</summary>
        public static void MostrarSubPanel(Control padre, Control hijo)
        {
            hijo.Location = new Point(
                (padre.Width - hijo.Width) / 2,
                (padre.Height - hijo.Height) / 2);

            hijo.Visible = true;
            hijo.BringToFront();
        }
        #endregion

        #region Asignar tamaños de formulario en ventana MDI

        /// <summary>Espacio libre superior que se reserva dentro del MdiParent.</summary>
        public static int Y { get; set; }


        /// <summary>
        /// Ajusta un formulario hijo MDI al área de trabajo de la pantalla, debajo del espacio Y.
        /// Si no es hijo MDI solo lo coloca en el origen.
        /// </summary>
        public static void FormAcom(Form forma)
        {

            try
            {
                // Size comes from the primary screen, not from the MDI parent's client area.
                var tamano = Screen.PrimaryScreen.WorkingArea.Size;

                if (forma.MdiParent == null)
                {
                    forma.Location = new Point(0, 0);
                    return;
                }

                // Leaves 10 pixels horizontally and Y plus 40 pixels vertically. Example: 1920 by
                // 1040 work area with Y 60 gives 1910 by 940.
                forma.Size = new Size(tamano.Width - 10, tamano.Height - Y - 40);
                forma.Location = new Point(0, Y);
            }
            catch
            {
                forma.MaximizeBox = true;
                forma.Location = new Point(0, 0);
            }
        }
        #endregion

        #region Dibujar controles y paneles en los controles que no contiene "Border" coo El Panel y el datagridView y es necesario
        // arriba, abajo, izquierda, derecha: lados del borde que se dibujan
        public static void Dibuja(object sender, PaintEventArgs e, Color color, float ancho = 1.5F, bool arriba = true, bool abajo = true, bool izquierda = true, bool derecha = true)
        {
            var control = sender as Control;
            if (control == null)
                return;

            // Pen = es la herramienta utilizada para trazar las líneas
            using (var pen = new Pen(color, ancho))
            {
                if (arriba)
                    e.Graphics.DrawLine(pen, 0, 0, control.Width, 0);
                if (izquierda)
                    e.Graphics.DrawLine(pen, 0, 0, 0, control.Height);
                if (abajo)
                    e.Graphics.DrawLine(pen, 0, control.Height - 1, control.Width, control.Height - 1);
                if (derecha)
                    e.Graphics.DrawLine(pen, control.Width - 1, 0, control.Width - 1, control.Height - 1);
            }
        }

        /// <summary>
        /// Impide que el usuario ordene el grid desde los encabezados de las columnas.
        /// </summary>
        public static void DeshabilitarOrdenGrid(DataGridView grid)
        {
            foreach (DataGridViewColumn columna in grid.Columns)
                columna.SortMode = DataGridViewColumnSortMode.NotSortable;
        }

        /// <summary>
        /// Activa el doble búfer del grid. La propiedad DoubleBuffered no es pública, por lo que se asigna por reflexión.
        /// No se activa en sesiones de escritorio remoto.
        /// </summary>
        public static void HabilitarDobleBufferGrid(DataGridView grid)
        {
            // En sesión de escritorio remoto no se activa.
            if (SystemInformation.TerminalServerSession)
                return;

            // DoubleBuffered is protected, so it is set through reflection on the instance.
            typeof(DataGridView).InvokeMember("DoubleBuffered",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetProperty,
                null, grid, new object[] { true });
        }

        /// <summary>
        /// Agrega al grid una columna de texto con el encabezado, ancho y alineación indicados,
        /// sin ordenamiento y sin ajuste automático de ancho.
        /// </summary>
        public static void AgregarColumnaTexto(DataGridView grid, string nombre, string encabezado,
            DataGridViewContentAlignment alineacion, int ancho = 100)
        {
            // AutoSizeMode None keeps the given width even when the grid is in Fill mode.
            var columna = new DataGridViewTextBoxColumn
            {
                Name = nombre,
                HeaderText = encabezado,
                Width = ancho,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
                SortMode = DataGridViewColumnSortMode.NotSortable
            };
            columna.DefaultCellStyle.Alignment = alineacion;
            columna.HeaderCell.Style.Alignment = alineacion;

            grid.Columns.Add(columna);
        }

        /// <summary>
        /// Copiar todos los registros del grid al portapapeles del SO.
        /// </summary>
        public static void CopiarGridAlPortapapeles(DataGridView grid)
        {
            // Se selecciona todo con multiselección temporal y al final se restaura.
            bool multiSeleccion = grid.MultiSelect;
            // Select all only works with multiselect on, so it is forced on and restored
            // afterwards.
            grid.MultiSelect = true;
            grid.SelectAll();

            DataObject contenido = grid.GetClipboardContent();
            // GetClipboardContent returns null when nothing is selected, as in an empty grid; the
            // clipboard is then left alone.
            if (contenido != null)
                Clipboard.SetDataObject(contenido);

            // The selection the user had before the copy is not restored; it is cleared.
            grid.ClearSelection();
            grid.MultiSelect = multiSeleccion;
        }

        /// <summary>
        /// Guarda los registros del grid en un archivo de texto separado por tabuladores que puede abrirse en Excel
        /// </summary>
        public static void ExportarGridATexto(DataGridView grid, string rutaArchivo)
        {
            // Overwrites the file with the writer's default encoding, UTF-8.
            using (var escritor = new StreamWriter(rutaArchivo))
            {
                // Encabezados utilizados en el texto
                string[] encabezados = new string[grid.Columns.Count];
                for (int i = 0; i < grid.Columns.Count; i++)
                    encabezados[i] = grid.Columns[i].HeaderText;
                escritor.WriteLine(string.Join("\t", encabezados));

                // Hidden columns are written too, in collection order, not display order.
                foreach (DataGridViewRow fila in grid.Rows)
                {
                    // The grid's blank new row is not exported.
                    if (fila.IsNewRow) continue;

                    string[] valores = new string[grid.Columns.Count];
                    for (int i = 0; i < grid.Columns.Count; i++)
                        valores[i] = (fila.Cells[i].Value?.ToString() ?? "")
                            .Replace("\t", " ")
                            .Replace("\r\n", " ")
                            .Replace("\n", " ");
                    escritor.WriteLine(string.Join("\t", valores));
                }
            }
        }

        /// <summary>Calcula el ancho que corresponde a un porcentaje del ancho total del grid</summary>
        public static int EquivalenciaTabla(int anchoTotal, int porcentaje)
        {
            // Integer arithmetic truncates: 755 at 33 percent gives 249. Multiplying first keeps
            // precision; very large widths times percent could overflow int.
            return anchoTotal * porcentaje / 100;
        }

        /// <summary>
        /// Dejar visible y configurar una columna existente del grid. Si la columna no está definida, no hace nada.
        /// </summary>
        public static void MostrarColumna(DataGridView grid, string nombre, string encabezado, int ancho,
                                          DataGridViewContentAlignment alineacion = DataGridViewContentAlignment.MiddleLeft)
        {
            if (!grid.Columns.Contains(nombre))
                return;

            var columna = grid.Columns[nombre];
            columna.Visible = true;
            columna.HeaderText = encabezado;
            // The width is a percentage of the grid's current width, not pixels.
            columna.Width = EquivalenciaTabla(grid.Width, ancho);
            columna.ReadOnly = true;
            columna.DefaultCellStyle.Alignment = alineacion;

            // Moves the column to the last visible position, so calls in order define the display
            // order of visible columns.
            int visibles = 0;
            foreach (DataGridViewColumn c in grid.Columns)
                if (c.Visible) visibles++;
            columna.DisplayIndex = visibles - 1;
        }

        #endregion

        #region ListBox con Checkbox

        /// <summary>
        /// LLena un CheckedListBox a partir de un DataTable. Por default las dos primeras 
        /// columnas son:: "Id" (valor) y la segunda columna "Texto" (lo que ve el usuario).
        /// Para columnas con distinto nombre, indica las columnas:
        ///     LlenarListaCheck(lista, datos, "ClaveRol", "Rol");
        /// </summary>
        public static void LlenarListaCheck(CheckedListBox lista, DataTable datos,
            string columnaId = null, string columnaTexto = null)
        {
            // Two columns are only needed when either column name is missing.
            if (datos.Columns.Count < 2 && (columnaId == null || columnaTexto == null))
                throw new InvalidOperationException(
                    "La consulta debe devolver al menos 2 columnas: Id y Texto.");

            string colId = columnaId ?? datos.Columns[0].ColumnName;
            string colTexto = columnaTexto ?? datos.Columns[1].ColumnName;

            lista.Items.Clear();
            foreach (DataRow fila in datos.Rows)
                lista.Items.Add(new ItemListaCheck(fila[colId], fila[colTexto]?.ToString() ?? string.Empty));
        }

        /// <summary>
        /// Regresa la lista de Ids marcados (checked) en el CheckedListBox.
        /// </summary>
        public static List<object> ObtenerMarcadosListaCheck(CheckedListBox lista)
        {
            var ids = new List<object>();
            foreach (object seleccionado in lista.CheckedItems)
            {
                // Items not added through LlenarListaCheck are ignored.
                if (seleccionado is ItemListaCheck item)
                    ids.Add(item.Id);
            }
            return ids;
        }

        /// <summary>
        /// Marca (palomea) en el CheckedListBox los elementos cuyo Id se encuentre
        /// en "idsMarcar"; los demás los desmarca. Útil al editar, para reflejar
        /// lo que el usuario ya tenía seleccionado.
        /// </summary>
        public static void MarcarListaCheck(CheckedListBox lista, IEnumerable<object> idsMarcar)
        {
            // Ids are compared as text, so an int 5 and a long 5 match; a null id matches an empty
            // string.
            var set = new HashSet<string>((idsMarcar ?? Enumerable.Empty<object>())
                .Select(id => id?.ToString() ?? string.Empty));

            for (int i = 0; i < lista.Items.Count; i++)
            {
                if (lista.Items[i] is ItemListaCheck item)
                    lista.SetItemChecked(i, set.Contains(item.Id?.ToString() ?? string.Empty));
            }
        }

        /// <summary>Par (Id, Texto) que se guarda como elemento de la ListBox.</summary>
        private class ItemListaCheck
        {
            public object Id { get; }
            public string Texto { get; }
            public ItemListaCheck(object id, string texto) { Id = id; Texto = texto; }
            // ToString es lo que la lista despliega al usuario.
            public override string ToString() => Texto;
        }
        #endregion
    }
}
