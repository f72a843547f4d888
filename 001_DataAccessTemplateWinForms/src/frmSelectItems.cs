/*
 * Shows the rows of a DataTable as a borderless modal checklist and returns the "Id" values of the
 * accepted rows. Each item's text joins the requested columns with " - ". The constructor builds
 * the bar, list and buttons and wires the single-selection rule. Aceptar maps checked indices back
 * to table rows by position, so item i must keep matching row i. Seleccionar creates, shows and
 * disposes the dialog, and turns any result other than OK into an empty list.
 */
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace DataAccessTemplate.WinForms
{
    /// <summary>
    /// Lista modal de las filas de una tabla, mostrando las columnas indicadas; devuelve el valor
    /// de la columna "Id" de las filas elegidas.
    /// </summary>
    public class frmSelectItems : Form
    {
        /// <summary>
        /// Kept so Aceptar can map a list index back to its row; items are added in row order and
        /// the list is never sorted.
        /// </summary>
        private readonly DataTable _tabla;
        private readonly CheckedListBox _lista;
        /// <summary>
        /// Stored because the ItemCheck and DoubleClick handlers read it after the constructor has
        /// returned.
        /// </summary>
        private readonly bool _multiple;

        /// <summary>Los "Id" elegidos; vacía mientras no se acepte.</summary>
        public List<object> Seleccion { get; } = new List<object>();

        public frmSelectItems(string titulo, DataTable tabla, string[] columnas, bool multiple, bool todosMarcados)
        {
            _tabla = tabla;
            _multiple = multiple;

            FormBorderStyle = FormBorderStyle.None;
            ControlBox = false;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            BackColor = Color.FromArgb(235, 235, 235);
            Width = 420;
            Height = 360;

            // ===== BARRA SUPERIOR =====
            Panel pnlTop = new Panel
            {
                BackColor = Color.FromArgb(102, 106, 111),
                Location = new Point(0, 0),
                Size = new Size(ClientSize.Width, 30),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            // Its width is taken from ClientSize at this moment; the Right anchor then stretches
            // it with the form.
            Controls.Add(pnlTop);

            Label lblTitulo = new Label
            {
                Text = titulo,
                ForeColor = Color.White,
                Font = new Font("Roboto Condensed", 9.75f, FontStyle.Bold),
                Location = new Point(10, 0),
                Size = new Size(pnlTop.Width - 40, 30),
                TextAlign = ContentAlignment.MiddleLeft,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            pnlTop.Controls.Add(lblTitulo);

            // Placed at pnlTop.Width - 30 so its 30 px width ends flush with the right edge of the
            // bar.
            Button btnClose = new Button
            {
                Text = "r",
                Font = new Font("Webdings", 12f),
                ForeColor = Color.White,
                BackColor = Color.Maroon,
                FlatStyle = FlatStyle.Flat,
                Size = new Size(30, 30),
                Location = new Point(pnlTop.Width - 30, 0),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                // Out of the tab order, so Enter reaches the AcceptButton.
                TabStop = false,
                UseVisualStyleBackColor = false
            };
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.Click += (s, e) =>
            {
                DialogResult = DialogResult.Cancel;
                Close();
            };
            pnlTop.Controls.Add(btnClose);
            // Makes Esc press this button, which closes the dialog with Cancel.
            CancelButton = btnClose;

            // ===== LISTA =====
            _lista = new CheckedListBox
            {
                Font = new Font("Roboto Condensed", 10f),
                Left = 20,
                Top = 45,
                Width = ClientSize.Width - 40,
                Height = ClientSize.Height - 110,
                CheckOnClick = true,
                IntegralHeight = false,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            // One item per row, in row order. Convert.ToString turns DBNull into an empty string.
            // For example, columns {"RFC","Nombre"} on the row (9, "BBB010101BBB", "Dos") give
            // "BBB010101BBB - Dos".
            foreach (DataRow fila in tabla.Rows)
            {
                var partes = new List<string>();
                foreach (string columna in columnas)
                    partes.Add(System.Convert.ToString(fila[columna]));
                _lista.Items.Add(string.Join(" - ", partes), multiple && todosMarcados);
            }
            // Without multiple selection, checking one row unchecks the others.
            _lista.ItemCheck += (s, e) =>
            {
                // ItemCheck fires before the new state is stored, so unchecking the rest here
                // leaves only e.Index checked. The nested SetItemChecked(false) calls raise
                // ItemCheck with Unchecked, which returns at this guard, so there is no recursion.
                if (_multiple || e.NewValue != CheckState.Checked) return;
                for (int i = 0; i < _lista.Items.Count; i++)
                    if (i != e.Index) _lista.SetItemChecked(i, false);
            };
            // Only single mode accepts on double-click; in multiple mode a double-click just
            // toggles the item, as CheckOnClick does.
            _lista.DoubleClick += (s, e) => { if (!_multiple) Aceptar(); };
            if (!multiple && todosMarcados && _lista.Items.Count > 0)
                _lista.SetItemChecked(0, true);
            // Highlighting row 0 gives Aceptar a fallback when single mode ends with nothing
            // checked.
            if (_lista.Items.Count > 0)
                _lista.SelectedIndex = 0;
            Controls.Add(_lista);

            // ===== BOTONES =====
            Button btnAceptar = new Button
            {
                Text = "Aceptar",
                Font = new Font("Roboto Condensed", 10f),
                ForeColor = Color.White,
                BackColor = Color.FromArgb(20, 63, 120),
                FlatStyle = FlatStyle.Flat,
                Left = ClientSize.Width - 230,
                Top = ClientSize.Height - 50,
                Width = 100,
                Height = 32,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                UseVisualStyleBackColor = false
            };
            btnAceptar.FlatAppearance.BorderSize = 0;
            btnAceptar.Click += (s, e) => Aceptar();
            Controls.Add(btnAceptar);
            // Enter runs Aceptar through this button.
            AcceptButton = btnAceptar;

            Button btnCancelar = new Button
            {
                Text = "Cancelar",
                Font = new Font("Roboto Condensed", 10f),
                ForeColor = Color.White,
                BackColor = Color.Maroon,
                FlatStyle = FlatStyle.Flat,
                Left = ClientSize.Width - 120,
                Top = ClientSize.Height - 50,
                Width = 100,
                Height = 32,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                UseVisualStyleBackColor = false
            };
            btnCancelar.FlatAppearance.BorderSize = 0;
            // Ends the dialog the same way as the bar's close button, but Esc is routed to that
            // button and not to this one.
            btnCancelar.Click += (s, e) =>
            {
                DialogResult = DialogResult.Cancel;
                Close();
            };
            Controls.Add(btnCancelar);

            // Called after every control has been added, so the pass reaches all of them.
            Fuentes.Aplicar(this);
        }

        /// <summary>
        /// Takes the checked rows; without multiple selection and nothing checked, the highlighted row.
        /// </summary>
        private void Aceptar()
        {
            // Cleared first so that accepting again never duplicates Ids.
            Seleccion.Clear();
            // CheckedIndices come in ascending order, so with rows 7 and 9 both checked the result
            // is {7, 9}.
            foreach (int indice in _lista.CheckedIndices)
                Seleccion.Add(_tabla.Rows[indice]["Id"]);
            // Example: single mode, nothing checked and row 1 highlighted gives that row's Id
            // alone. In multiple mode an empty check set stays empty.
            if (Seleccion.Count == 0 && !_multiple && _lista.SelectedIndex >= 0)
                Seleccion.Add(_tabla.Rows[_lista.SelectedIndex]["Id"]);
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Seleccion is read before the using block disposes the form; the caller gets that same
        /// list instance.
        /// </summary>
        public static List<object> Seleccionar(string titulo, DataTable tabla, string[] columnas, bool multiple, bool todosMarcados)
        {
            using (var f = new frmSelectItems(titulo, tabla, columnas, multiple, todosMarcados))
            {
                // A cancelled dialog gives an empty list.
                return f.ShowDialog() == DialogResult.OK ? f.Seleccion : new List<object>();
            }
        }
    }
}
