/*
 * Lists the download requests saved for one profile and opens the new-download dialog.
 * ActualizarTabla reads the Descargas rows for IdPerfil, turns dates and status codes into display
 * text in a fresh DataTable and binds it to the grid. Load, CambiarPerfil and the return from the
 * new-download dialog all call it, so the grid is rebuilt whole each time rather than edited in
 * place. The form has no system border, so OnPaint draws its own edge.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;
using DataAccessTemplate.WinForms;

namespace SistemaDescargaMasiva
{
    /// <summary>
    /// Reporte de descargas del perfil IdPerfil, la más reciente primero; desde aquí se abre la
    /// nueva descarga (frmNuevaDescarga).
    /// </summary>
    public class frmResultados : Form
    {
        /// <summary>Perfil cuyas descargas se muestran; se asigna antes de mostrar la ventana.</summary>
        public int IdPerfil = 0;
        /// <summary>
        /// Every Message call on this form goes through this instance.
        /// </summary>
        mdlAlreRo mldDM = new mdlAlreRo();
        private VentanaSinBorde _ventana;

        private System.ComponentModel.IContainer components = null;
        private Panel pnlHeader;
        private Label lblTitle;
        private DataGridView dgvDescargas;
        private Panel pnlAcciones;
        private Button btnNuevaDescarga;

        public frmResultados()
        {
            InitializeComponent();
        }

        private void frmResultados_Load(object sender, EventArgs e)
        {
            _ventana = new VentanaSinBorde(this, new Control[] { pnlHeader, lblTitle });
            _ventana.Iniciar(false);
            ActualizarTabla();
        }

        /// <summary>Texto de IdEstatusDescarga.</summary>
        internal static string TextoEstatus(object idEstatus)
        {
            // The code is compared only after ConexionBD.Cad turns it into text; any result other
            // than "1" to "5" falls to "Registrada".
            switch (ConexionBD.Cad(idEstatus))
            {
                case "1": return "Token obtenido";
                case "2": return "Rechazada";
                case "3": return "Solicitada";
                case "4": return "Paquetes listos";
                case "5": return "Descargada";
                default: return "Registrada";
            }
        }

        public void CambiarPerfil(int idPerfil)
        {
            // Assign before refreshing, since ActualizarTabla reads IdPerfil for its query
            // parameter.
            IdPerfil = idPerfil;
            ActualizarTabla();
        }

        public void ActualizarTabla()
        {
            var origen = new DataSet();
            try
            {
                // Newest request first; IdDescarga DESC breaks ties between requests that share
                // the same FechaSolicitud.
                using (var cmd = new OleDbCommand(
                    "SELECT IdDescarga, FechaSolicitud, FechaInicio, FechaFin, RFCEmisor, RFCReceptor, IdEstatusDescarga, " +
                    "Mensaje, FechaDescarga, UltimaVerificacion FROM Descargas WHERE IdPerfil = ? ORDER BY FechaSolicitud DESC, IdDescarga DESC",
                    ConexionBD.conexion))
                {
                    // OleDb fills ? placeholders by position, not by the name given here.
                    cmd.Parameters.AddWithValue("@IdPerfil", IdPerfil);
                    using (var adaptador = new OleDbDataAdapter(cmd))
                        adaptador.Fill(origen);
                }
            }
            catch (Exception ex)
            {
                // On failure the method returns before touching the grid, so the rows already
                // shown stay on screen.
                Logger.Error("Error al leer las descargas del perfil " + IdPerfil, ex);
                mldDM.Message(3, "Error: " + ex.Message, 10);
                return;
            }

            var tabla = new DataTable();
            // The column order must match the order of values added per row below; "Id" is kept in
            // the table but hidden after binding.
            foreach (string columna in new[] { "Id", "Solicitud", "Periodo", "RFC emisor", "RFC receptor", "Estatus", "Mensaje SAT", "Descarga", "Última verificación" })
                tabla.Columns.Add(columna);
            foreach (DataRow fila in origen.Tables[0].Rows)
            {
                // Periodo joins two dates, e.g. FechaInicio 1 Mar 2024 and FechaFin 31 Mar 2024
                // give "01/03/2024 - 31/03/2024".
                tabla.Rows.Add(fila["IdDescarga"], Fecha(fila["FechaSolicitud"], "dd/MM/yyyy HH:mm"),
                    Fecha(fila["FechaInicio"], "dd/MM/yyyy") + " - " + Fecha(fila["FechaFin"], "dd/MM/yyyy"),
                    fila["RFCEmisor"], fila["RFCReceptor"], TextoEstatus(fila["IdEstatusDescarga"]), fila["Mensaje"],
                    Fecha(fila["FechaDescarga"], "dd/MM/yyyy HH:mm"), Fecha(fila["UltimaVerificacion"], "dd/MM/yyyy HH:mm"));
            }
            // Binding a new table recreates the grid columns, so "Id" has to be hidden again after
            // every refresh.
            dgvDescargas.DataSource = tabla;
            dgvDescargas.Columns["Id"].Visible = false;
        }

        /// <summary>
        /// Only DateTime values get the format; anything else, such as a database null, is handed
        /// to ConexionBD.Cad.
        /// </summary>
        private static string Fecha(object valor, string formato)
        {
            return valor is DateTime fecha ? fecha.ToString(formato) : ConexionBD.Cad(valor);
        }

        private void btnNuevaDescarga_Click(object sender, EventArgs e)
        {
            // The dialog is modal; its Mensaje and TipoAlert are read after it closes but before
            // the using block disposes it.
            using (var frm = new frmNuevaDescarga { IdPerfil = IdPerfil })
            {
                frm.ShowDialog(this);
                if (!string.IsNullOrEmpty(frm.Mensaje))
                    mldDM.Message(frm.TipoAlert, frm.Mensaje, 10);
            }
            // Refreshes whether or not a download was created, so a new row appears at once.
            ActualizarTabla();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Draws the frame that FormBorderStyle.None leaves out.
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
        /// The grid is added before the two panels, so the header and the bottom action bar claim
        /// their edges first and the Fill grid takes the space left between them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            this.pnlHeader = Encabezado.Crear(this, "Descargas", 400, 900, out this.lblTitle);
            // 
            // dgvDescargas
            // 
            this.dgvDescargas = new DataGridView
            {
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = Color.FromArgb(232, 237, 246),
                Dock = DockStyle.Fill,
                Name = "dgvDescargas",
                ReadOnly = true,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect
            };
            // 
            // pnlAcciones
            // 
            this.btnNuevaDescarga = Encabezado.Boton("Nueva descarga", "btnNuevaDescarga", new Rectangle(730, 9, 150, 32), Color.FromArgb(42, 66, 98), this.btnNuevaDescarga_Click);
            this.btnNuevaDescarga.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnNuevaDescarga.Image = Properties.Resources.Descargar;
            this.btnNuevaDescarga.ImageAlign = ContentAlignment.MiddleLeft;
            this.pnlAcciones = new Panel { BackColor = Color.FromArgb(214, 223, 237), Dock = DockStyle.Bottom, Name = "pnlAcciones", Size = new Size(900, 50) };
            this.pnlAcciones.Controls.Add(this.btnNuevaDescarga);
            // 
            // frmResultados
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(232, 237, 246);
            this.ClientSize = new Size(900, 480);
            this.Controls.Add(this.dgvDescargas);
            this.Controls.Add(this.pnlAcciones);
            this.Controls.Add(this.pnlHeader);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "frmResultados";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Reporte de descargas";
            this.Load += new EventHandler(this.frmResultados_Load);
            this.ResumeLayout(false);
        }
    }
}
