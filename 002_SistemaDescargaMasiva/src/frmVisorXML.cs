/*
 * Shows the CFDI XML files of one folder that match the chosen kind, checks each one's status with
 * the SAT and exports the folder to Excel. CargarCarpeta parses the files into _datos and builds
 * _tabla with one row per item in the same order, adding any status saved earlier in BitacoraSAT.
 * ValidarAsync relies on that pairing: row i is updated with the answer for _datos[i], and answers
 * the SAT gave are written back to BitacoraSAT. _carpeta stays empty until a folder is picked, and
 * both the kind selector and the export button check it first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DataAccessTemplate.WinForms;
using SistemaDescargaMasiva.Models;
using SistemaDescargaMasiva.Readers;

namespace SistemaDescargaMasiva
{
    /// <summary>
    /// Visualizador de una carpeta de CFDI de un tipo (facturas, traslados, nómina o pagos):
    /// su estado en el SAT y su exportación a Excel.
    /// </summary>
    public class frmVisorXML : Form
    {
        /// <summary>Clave de TipoDeComprobante de cada opción de cmbTipo, en su orden.</summary>
        private static readonly string[] Tipos = { "I", "T", "N", "P" };

        /// <summary>
        /// Empty means that no folder has been loaded yet.
        /// </summary>
        private string _carpeta = "";
        /// <summary>
        /// Parallel to _tabla's rows: item i is the file shown in row i.
        /// </summary>
        private readonly List<DatosCFDI> _datos = new List<DatosCFDI>();
        private DataTable _tabla = new DataTable();
        mdlAlreRo mldDM = new mdlAlreRo();
        private VentanaSinBorde _ventana;

        private System.ComponentModel.IContainer components = null;
        private Panel pnlHeader;
        private Label lblTitle;
        private Panel pnlAcciones;
        private Button btnCarpeta;
        private Label lblCarpeta;
        private ComboBox cmbTipo;
        private Button btnValidar;
        private ComboBox cmbFormato;
        private Button btnExportar;
        private DataGridView dgvXML;

        public frmVisorXML()
        {
            InitializeComponent();
        }

        private void frmVisorXML_Load(object sender, EventArgs e)
        {
            _ventana = new VentanaSinBorde(this, new Control[] { pnlHeader, lblTitle });
            _ventana.Iniciar(false);
        }

        /// <summary>
        /// A SelectedIndex of -1 is clamped to 0, so with nothing chosen the kind falls back to
        /// "I".
        /// </summary>
        private string TipoElegido => Tipos[Math.Max(0, cmbTipo.SelectedIndex)];

        private void btnCarpeta_Click(object sender, EventArgs e)
        {
            using (var dlg = new FolderBrowserDialog { Description = "Carpeta con los XML" })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    CargarCarpeta(dlg.SelectedPath);
            }
        }

        private void cmbTipo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Switching the kind rereads the same folder with the new filter; before a folder is
            // picked it does nothing.
            if (_carpeta != "")
                CargarCarpeta(_carpeta);
        }

        /// <summary>
        /// Lee los XML del tipo elegido y muestra el estado guardado en la bitácora para su UUID.
        /// </summary>
        internal void CargarCarpeta(string carpeta)
        {
            _carpeta = carpeta;
            lblCarpeta.Text = carpeta;
            // Nómina files use their own reader and column set; the three other kinds share one.
            bool nomina = TipoElegido == "N";

            _datos.Clear();
            // Only .xml files directly in the folder are read, sorted by path so the rows come in
            // a repeatable order.
            foreach (string archivo in Directory.GetFiles(carpeta, "*.xml").OrderBy(a => a))
            {
                // Each file is loaded once just to read the root's TipoDeComprobante; the string
                // cast gives null when the attribute is missing, so such a file never matches.
                // Matching files are then parsed again by the reader.
                try
                {
                    // The kind is the comprobante's own attribute, the same in every version.
                    if ((string)System.Xml.Linq.XDocument.Load(archivo).Root.Attribute("TipoDeComprobante") == TipoElegido)
                        _datos.Add(nomina ? LectorNomina.LeerNomina(archivo) : LectorCFDI.LeerFactura(archivo));
                }
                catch (Exception ex)
                {
                    // A file that fails is logged and left out of _datos, so the remaining files
                    // still load and rows stay paired with items.
                    Logger.Error("Visor: no se pudo leer " + archivo, ex);
                }
            }

            _tabla = new DataTable();
            // Both sets end with "Estado SAT", which ValidarAsync finds by name; nómina has 14
            // columns and the others 18, each matching its value array below.
            string[] columnas = nomina
                ? new[] { "UUID", "Versión", "RFC emisor", "Emisor", "RFC receptor", "Receptor", "Núm. empleado", "CURP", "Fecha pago", "Periodo", "Total sueldos", "Total deducciones", "Total", "Estado SAT" }
                : new[] { "UUID", "Versión", "Serie", "Folio", "Fecha", "RFC emisor", "Emisor", "RFC receptor", "Receptor", "Forma pago", "Método pago", "Moneda", "Subtotal", "Descuentos", "Traslados", "Retenciones", "Total", "Estado SAT" };
            foreach (string columna in columnas)
                _tabla.Columns.Add(columna);
            foreach (DatosCFDI d in _datos)
            {
                // Values follow the column order above; Periodo joins the start and end payment
                // dates with " - ".
                object[] fila = nomina
                    ? new object[] { d.FolioFiscal, d.Version, d.RfcEmisor, d.Emisor, d.RfcReceptor, d.Receptor, d.NumEmpleado, d.Curp, d.FechaPago, d.FechaInicialPago + " - " + d.FechaFinalPago, d.TotalSueldos, d.TotalDeducciones, d.Total, EstadoGuardado(d.FolioFiscal) }
                    : new object[] { d.FolioFiscal, d.Version, d.Serie, d.Factura, d.FechaEmision, d.RfcEmisor, d.Emisor, d.RfcReceptor, d.Receptor, d.FormaPago, d.MetodoPago, d.Moneda, d.Subtotal, d.Descuentos, d.TotalTraslados, d.TotalRetenciones, d.Total, EstadoGuardado(d.FolioFiscal) };
                _tabla.Rows.Add(fila);
            }
            dgvXML.DataSource = _tabla;
            Logger.Info("Visor: " + _datos.Count + " XML de tipo " + TipoElegido + " en " + carpeta);
        }

        /// <summary>Estado del UUID en la bitácora, o vacío si nunca tuvo respuesta del SAT.</summary>
        private static string EstadoGuardado(string uuid)
        {
            // Runs once per row, on the window's thread, over the shared connection.
            using (var cmd = new OleDbCommand("SELECT Estado FROM BitacoraSAT WHERE UUID = ?", ConexionBD.conexion))
            {
                // UUIDs are stored upper-cased, so a lower-case UUID in the XML still finds its
                // entry; a null UUID is looked up as "".
                cmd.Parameters.AddWithValue("@UUID", (uuid ?? "").ToUpper());
                return ConexionBD.Cad(cmd.ExecuteScalar());
            }
        }

        private static void GuardarEstado(string uuid, string estado)
        {
            // Deleting before inserting replaces an earlier status, leaving one row per UUID from
            // this method.
            ConexionBD.EjecutarParametros("DELETE FROM BitacoraSAT WHERE UUID = ?", uuid.ToUpper());
            using (var cmd = new OleDbCommand("INSERT INTO BitacoraSAT (UUID, Estado, Fecha) VALUES (?, ?, ?)", ConexionBD.conexion))
            {
                cmd.Parameters.AddWithValue("@UUID", uuid.ToUpper());
                cmd.Parameters.AddWithValue("@Estado", estado);
                // Stored as text, year first, e.g. "2024-03-10 14:05:00".
                cmd.Parameters.AddWithValue("@Fecha", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                cmd.ExecuteNonQuery();
            }
        }

        private async void btnValidar_Click(object sender, EventArgs e)
        {
            // The button stays disabled until the run ends, even if it throws, so two validations
            // never overlap on the same rows.
            btnValidar.Enabled = false;
            try
            {
                await ValidarAsync();
            }
            finally
            {
                btnValidar.Enabled = true;
            }
        }

        /// <summary>
        /// Consulta el estado de cada fila en el SAT, a lo más CONSULTAS_SIMULTANEAS a la vez; las
        /// respuestas del SAT se guardan en la bitácora, los errores se vuelven a preguntar la próxima vez.
        /// </summary>
        internal async Task ValidarAsync()
        {
            // Captured once, so the continuations keep writing to this table even if a later
            // CargarCarpeta replaces _tabla.
            DataTable tabla = _tabla;
            int columna = tabla.Columns.IndexOf("Estado SAT");
            // Each task waits on this before calling the SAT, so all tasks are created at once but
            // at most CONSULTAS_SIMULTANEAS queries are in flight.
            var limite = new SemaphoreSlim(ValidadorSAT.CONSULTAS_SIMULTANEAS);
            var tareas = new List<Task>();
            for (int i = 0; i < _datos.Count; i++)
            {
                // Row i and _datos[i] describe the same file because CargarCarpeta adds both in
                // one loop.
                DataRow fila = tabla.Rows[i];
                DatosCFDI d = _datos[i];
                // Every row shows VALIDANDO before the first answer arrives.
                fila[columna] = ValidadorSAT.VALIDANDO;
                // FromCurrentSynchronizationContext needs the caller's synchronization context, so
                // ValidarAsync must be started from the window's thread or it throws
                // InvalidOperationException.
                tareas.Add(Task.Run(async () =>
                {
                    // ConfigureAwait(false) keeps the query off the window's thread; the permit is
                    // released in finally even when the query throws.
                    await limite.WaitAsync().ConfigureAwait(false);
                    try { return await ValidadorSAT.ConsultarAsync(d).ConfigureAwait(false); }
                    finally { limite.Release(); }
                }).ContinueWith(t =>
                {
                    // Back on the window's thread: the grid and the shared connection are touched here only.
                    string estado = t.Status == TaskStatus.RanToCompletion ? t.Result : ValidadorSAT.ERROR;
                    // t.Result is read only for a task that ran to completion; a faulted or
                    // cancelled query shows ValidadorSAT.ERROR instead of throwing.
                    fila[columna] = estado;
                    // A saved status is what EstadoGuardado shows on the next CargarCarpeta.
                    if (ValidadorSAT.EsRespuestaSAT(estado))
                        GuardarEstado(d.FolioFiscal, estado);
                }, TaskScheduler.FromCurrentSynchronizationContext()));
            }
            // WhenAll waits on the continuations, so the log line is written after every row holds
            // its final value.
            await Task.WhenAll(tareas);
            Logger.Info("Visor: validadas " + _datos.Count + " filas.");
        }

        private void btnExportar_Click(object sender, EventArgs e)
        {
            // Exporting reads the loaded folder, so nothing happens until one has been picked.
            if (_carpeta == "")
            {
                mldDM.Message(2, "Seleccione primero la carpeta de XML.", 10);
                return;
            }
            using (var dlg = new FolderBrowserDialog { Description = "Carpeta donde se guarda el Excel" })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    Exportar(dlg.SelectedPath);
            }
        }

        /// <summary>Genera el Excel del tipo elegido en el formato elegido; "ok" o el mensaje devuelto.</summary>
        internal string Exportar(string carpetaDestino)
        {
            // Index 0 ("Mínimo") gives "minimo"; any other index gives "completo".
            string formato = cmbFormato.SelectedIndex == 0 ? "minimo" : "completo";
            Cursor.Current = Cursors.WaitCursor;
            string resultado;
            // "I", and any kind not listed, goes to the invoice exporter.
            switch (TipoElegido)
            {
                case "T": resultado = ExportadorFacturaNomina.GenerarTraslado(_carpeta, carpetaDestino, formato); break;
                case "N": resultado = ExportadorFacturaNomina.GenerarNomina(_carpeta, carpetaDestino, formato); break;
                case "P": resultado = ExportadorFacturaNomina.GenerarPago(_carpeta, carpetaDestino, formato); break;
                default: resultado = ExportadorFacturaNomina.GenerarFactura(_carpeta, carpetaDestino, formato); break;
            }
            Cursor.Current = Cursors.Default;
            // Any result other than exactly "ok" is shown to the user as the message.
            if (resultado == "ok")
                mldDM.Message(1, "Excel generado en " + carpetaDestino, 3);
            else
                mldDM.Message(2, resultado, 10);
            return resultado;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle,
                Color.FromArgb(39, 57, 83), ButtonBorderStyle.Solid);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// cmbTipo's items must keep the order of Tipos, since TipoElegido maps by index; its
        /// SelectedIndex is set before the handler is attached, so no reload runs during
        /// construction.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            this.pnlHeader = Encabezado.Crear(this, "Visualizador XML", 220, 1000, out this.lblTitle);
            // 
            // pnlAcciones
            // 
            this.btnCarpeta = Encabezado.Boton("CARPETA", "btnCarpeta", new Rectangle(20, 9, 110, 28), Color.FromArgb(42, 66, 98), this.btnCarpeta_Click);
            this.btnCarpeta.Image = Properties.Resources.VerArchivos;
            this.btnCarpeta.ImageAlign = ContentAlignment.MiddleLeft;
            this.cmbTipo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Font = new Font("Microsoft Sans Serif", 9.75F), Location = new Point(140, 11), Name = "cmbTipo", Size = new Size(130, 24) };
            this.cmbTipo.Items.AddRange(new object[] { "Facturas (I)", "Traslados (T)", "Nómina (N)", "Pagos (P)" });
            this.cmbTipo.SelectedIndex = 0;
            this.cmbTipo.SelectedIndexChanged += new EventHandler(this.cmbTipo_SelectedIndexChanged);
            this.btnValidar = Encabezado.Boton("VALIDAR", "btnValidar", new Rectangle(285, 9, 110, 28), Color.FromArgb(42, 66, 98), this.btnValidar_Click);
            this.cmbFormato = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Font = new Font("Microsoft Sans Serif", 9.75F), Location = new Point(410, 11), Name = "cmbFormato", Size = new Size(110, 24) };
            this.cmbFormato.Items.AddRange(new object[] { "Mínimo", "Completo" });
            this.cmbFormato.SelectedIndex = 0;
            this.btnExportar = Encabezado.Boton("EXPORTAR", "btnExportar", new Rectangle(530, 9, 110, 28), Color.FromArgb(42, 66, 98), this.btnExportar_Click);
            this.lblCarpeta = new Label { AutoEllipsis = true, Font = new Font("Microsoft Sans Serif", 9F), Location = new Point(655, 9), Name = "lblCarpeta", Size = new Size(325, 28), TextAlign = ContentAlignment.MiddleLeft, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            this.pnlAcciones = new Panel { BackColor = Color.FromArgb(214, 223, 237), Dock = DockStyle.Top, Name = "pnlAcciones", Size = new Size(1000, 46) };
            this.pnlAcciones.Controls.AddRange(new Control[] { this.btnCarpeta, this.cmbTipo, this.btnValidar, this.cmbFormato, this.btnExportar, this.lblCarpeta });
            // 
            // dgvXML
            // 
            this.dgvXML = new DataGridView
            {
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                BackgroundColor = Color.FromArgb(232, 237, 246),
                Dock = DockStyle.Fill,
                Name = "dgvXML",
                ReadOnly = true,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect
            };
            // 
            // frmVisorXML
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(232, 237, 246);
            this.ClientSize = new Size(1000, 520);
            this.Controls.Add(this.dgvXML);
            this.Controls.Add(this.pnlAcciones);
            this.Controls.Add(this.pnlHeader);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "frmVisorXML";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Visualizador XML";
            this.Load += new EventHandler(this.frmVisorXML_Load);
            this.ResumeLayout(false);
        }
    }
}
