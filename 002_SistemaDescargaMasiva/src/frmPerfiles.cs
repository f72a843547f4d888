/*
 * Maintains the Perfiles table from a borderless window: a grid lists the profiles, and clicking a
 * row loads that profile, password included, into the edit panel. _idPerfil holds the loaded row's
 * id. It decides between INSERT and UPDATE on save and whether delete and RFC activation may go
 * ahead. The controls are built in code with the header and buttons from Encabezado, and every
 * database call goes through ConexionBD and its shared connection.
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
    /// Registro de perfiles: el grid de la tabla Perfiles y la captura de uno (nombre, RFC, archivo
    /// .pfx, su contraseña y la carpeta de descarga); nuevo, guardar, eliminar y activar su RFC.
    /// </summary>
    public class frmPerfiles : Form
    {
        /// <summary>0 mientras se captura un perfil nuevo.</summary>
        private int _idPerfil = 0;
        /// <summary>
        /// Used only for its Message and Question dialogs.
        /// </summary>
        mdlAlreRo mldDM = new mdlAlreRo();
        private VentanaSinBorde _ventana;

        private System.ComponentModel.IContainer components = null;
        private Panel pnlHeader;
        private Label lblTitle;
        private DataGridView dgvPerfiles;
        private Panel pnlDatos;
        private TextBox txtNombre;
        private TextBox txtRFC;
        private TextBox txtPFX;
        private Button btnPFX;
        private TextBox txtPassword;
        private TextBox txtCarpeta;
        private Button btnCarpeta;
        private Button btnNuevo;
        private Button btnGuardar;
        private Button btnEliminar;
        private Button btnActivarRFC;

        public frmPerfiles()
        {
            InitializeComponent();
        }

        private void frmPerfiles_Load(object sender, EventArgs e)
        {
            _ventana = new VentanaSinBorde(this, new Control[] { pnlHeader, lblTitle });
            _ventana.Iniciar(false);
            ActualizarTabla();
        }

        public void ActualizarTabla()
        {
            // The grid query leaves out the Password column; the password is read only for the
            // selected row when a cell is clicked.
            dgvPerfiles.DataSource = ConexionBD.AbrirTabla("Select IdPerfil, Nombre, RFC, PFX, Carpeta from [Perfiles] order by Nombre");
            // The id stays in the data source so a click can read it, but it is hidden from view.
            if (dgvPerfiles.Columns.Contains("IdPerfil"))
                dgvPerfiles.Columns["IdPerfil"].Visible = false;
            dgvPerfiles.ClearSelection();
        }

        private void dgvPerfiles_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A click on the column header row arrives with RowIndex -1.
            if (e.RowIndex < 0)
                return;
            int id = Convert.ToInt32(dgvPerfiles.Rows[e.RowIndex].Cells["IdPerfil"].Value);
            using (var cmd = new OleDbCommand("Select Nombre, RFC, PFX, [Password], Carpeta from [Perfiles] where IdPerfil = ?", ConexionBD.conexion))
            {
                cmd.Parameters.AddWithValue("@IdPerfil", id);
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    // If the row is gone since the grid was filled, nothing changes and _idPerfil
                    // keeps its previous value.
                    if (!reader.Read())
                        return;
                    _idPerfil = id;
                    txtNombre.Text = ConexionBD.Cad(reader.GetValue(0));
                    txtRFC.Text = ConexionBD.Cad(reader.GetValue(1));
                    txtPFX.Text = ConexionBD.Cad(reader.GetValue(2));
                    txtPassword.Text = ConexionBD.Cad(reader.GetValue(3));
                    txtCarpeta.Text = ConexionBD.Cad(reader.GetValue(4));
                }
            }
        }

        private void btnNuevo_Click(object sender, EventArgs e)
        {
            // Setting the id to 0 before clearing makes the next save an INSERT.
            _idPerfil = 0;
            UiHelper.LimpiarControles(pnlDatos);
            dgvPerfiles.ClearSelection();
            txtNombre.Focus();
        }

        private void btnPFX_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog { Filter = "Certificado (*.pfx)|*.pfx|Todos los archivos (*.*)|*.*", Title = "Archivo .pfx del perfil" })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    txtPFX.Text = dlg.FileName;
            }
        }

        private void btnCarpeta_Click(object sender, EventArgs e)
        {
            using (var dlg = new FolderBrowserDialog { Description = "Carpeta donde se guardan las descargas" })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    txtCarpeta.Text = dlg.SelectedPath;
            }
        }

        private void btnGuardar_Click(object sender, EventArgs e)
        {
            string campoVacio;
            // campoVacio comes back as a control name. It is looked up in pnlDatos to show that
            // box's AccessibleName, the label text that AgregarCampo set.
            if (!UiHelper.ValidarCamposObligatorios(pnlDatos, out campoVacio))
            {
                mldDM.Message(3, "Falta capturar: " + pnlDatos.Controls[campoVacio].AccessibleName, 10);
                return;
            }

            // A new profile starts with EnUso false; an update leaves EnUso as it is.
            string query = _idPerfil == 0
                ? "INSERT INTO Perfiles (Nombre, RFC, PFX, [Password], Carpeta, EnUso) VALUES (?, ?, ?, ?, ?, false)"
                : "UPDATE Perfiles SET Nombre = ?, RFC = ?, PFX = ?, [Password] = ?, Carpeta = ? WHERE IdPerfil = ?";
            try
            {
                using (var cmd = new OleDbCommand(query, ConexionBD.conexion))
                {
                    // OleDb binds by position: the values follow the order of the ? placeholders.
                    cmd.Parameters.AddWithValue("@Nombre", txtNombre.Text.Trim());
                    // The RFC is stored trimmed and upper-cased, while the password is stored
                    // exactly as typed.
                    cmd.Parameters.AddWithValue("@RFC", txtRFC.Text.Trim().ToUpper());
                    cmd.Parameters.AddWithValue("@PFX", txtPFX.Text.Trim());
                    cmd.Parameters.AddWithValue("@Password", txtPassword.Text);
                    cmd.Parameters.AddWithValue("@Carpeta", txtCarpeta.Text.Trim());
                    // Only the UPDATE has a sixth placeholder, for the id.
                    if (_idPerfil > 0)
                        cmd.Parameters.AddWithValue("@IdPerfil", _idPerfil);
                    cmd.ExecuteNonQuery();
                }
                // After an INSERT the new id is fetched, so a second click on save updates this
                // row instead of inserting a copy.
                if (_idPerfil == 0)
                    _idPerfil = ConexionBD.GetUltimoId();
                Logger.Info("Perfil guardado: IdPerfil=" + _idPerfil + ", RFC=" + txtRFC.Text.Trim().ToUpper());
                mldDM.Message(1, "Perfil guardado.", 3);
                // The refresh clears the grid selection but keeps the loaded fields and _idPerfil.
                ActualizarTabla();
            }
            catch (OleDbException ex)
            {
                Logger.Error("Error al guardar el perfil", ex);
                mldDM.Message(3, "Error: " + ex.Message, 10);
            }
        }

        private void btnEliminar_Click(object sender, EventArgs e)
        {
            if (_idPerfil == 0)
            {
                mldDM.Message(2, "Seleccione el perfil a eliminar.", 10);
                return;
            }
            // Any answer other than 1 cancels.
            if (mldDM.Question("Eliminar perfil", "¿Desea eliminar el perfil " + txtNombre.Text + "?", "Sí|No") != 1)
                return;

            // EjecutarParametros reports success with the text Correcto; any other text is shown
            // as the error.
            string resultado = ConexionBD.EjecutarParametros("DELETE FROM Perfiles WHERE IdPerfil = ?", _idPerfil.ToString());
            if (resultado != "Correcto")
            {
                mldDM.Message(3, "Error: " + resultado, 10);
                return;
            }
            Logger.Info("Perfil eliminado: IdPerfil=" + _idPerfil);
            // Reuses the NUEVO handler to clear the fields and return to insert mode before the
            // grid is reloaded.
            btnNuevo_Click(sender, e);
            ActualizarTabla();
        }

        private void btnActivarRFC_Click(object sender, EventArgs e)
        {
            if (_idPerfil == 0)
            {
                mldDM.Message(2, "Guarde o seleccione el perfil cuyo RFC desea activar.", 10);
                return;
            }
            // Activation needs a saved id, because frmActivarSW receives only IdPerfil.
            using (var frm = new frmActivarSW { IdPerfil = _idPerfil })
                frm.ShowDialog(this);
        }

        /// <summary>
        /// With FormBorderStyle None, this draws the window's only frame, in the header panel's
        /// colour.
        /// </summary>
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

        /// <summary>Etiqueta y caja de un dato del perfil; el AccessibleName de la caja nombra el dato.</summary>
        private TextBox AgregarCampo(string etiqueta, string nombre, int y, int ancho)
        {
            pnlDatos.Controls.Add(new Label
            {
                Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold),
                Location = new Point(20, y),
                Size = new Size(110, 22),
                Text = etiqueta,
                TextAlign = ContentAlignment.MiddleLeft
            });
            // AccessibleName carries the label text, which btnGuardar shows when this box is left
            // empty.
            var caja = new TextBox
            {
                BackColor = Color.FromArgb(205, 218, 234),
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font("Microsoft Sans Serif", 9.75F),
                Location = new Point(135, y),
                Name = nombre,
                Size = new Size(ancho, 22),
                AccessibleName = etiqueta
            };
            pnlDatos.Controls.Add(caja);
            return caja;
        }

        /// <summary>
        /// Lays out a 720 by 460 window. A 30-pixel header sits on top, with the grid below it from
        /// y 42 to 242, anchored on all sides. A 206-pixel data panel runs from y 254, anchored to
        /// the bottom, with five fields 30 pixels apart and a row of buttons at y 168. The RFC box
        /// upper-cases input and takes at most 13 characters, and the password box masks its text.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            this.pnlHeader = Encabezado.Crear(this, "Perfiles", 170, 720, out this.lblTitle);
            // 
            // dgvPerfiles
            // 
            this.dgvPerfiles = new DataGridView
            {
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = Color.FromArgb(232, 237, 246),
                Location = new Point(20, 42),
                MultiSelect = false,
                Name = "dgvPerfiles",
                ReadOnly = true,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                Size = new Size(680, 200)
            };
            this.dgvPerfiles.CellClick += new DataGridViewCellEventHandler(this.dgvPerfiles_CellClick);
            // 
            // pnlDatos
            // 
            this.pnlDatos = new Panel
            {
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                BackColor = Color.FromArgb(214, 223, 237),
                Location = new Point(0, 254),
                Name = "pnlDatos",
                Size = new Size(720, 206)
            };
            this.txtNombre = AgregarCampo("Nombre", "txtNombre", 12, 400);
            this.txtRFC = AgregarCampo("RFC", "txtRFC", 42, 160);
            this.txtRFC.CharacterCasing = CharacterCasing.Upper;
            this.txtRFC.MaxLength = 13;
            this.txtPFX = AgregarCampo("Archivo .pfx", "txtPFX", 72, 400);
            this.txtPassword = AgregarCampo("Contraseña", "txtPassword", 102, 160);
            this.txtPassword.UseSystemPasswordChar = true;
            this.txtCarpeta = AgregarCampo("Carpeta", "txtCarpeta", 132, 400);
            this.btnPFX = Encabezado.Boton("...", "btnPFX", new Rectangle(540, 70, 30, 26), Color.FromArgb(42, 66, 98), this.btnPFX_Click);
            this.btnCarpeta = Encabezado.Boton("...", "btnCarpeta", new Rectangle(540, 130, 30, 26), Color.FromArgb(42, 66, 98), this.btnCarpeta_Click);
            this.btnNuevo = Encabezado.Boton("NUEVO", "btnNuevo", new Rectangle(20, 168, 120, 26), Color.FromArgb(42, 66, 98), this.btnNuevo_Click);
            this.btnGuardar = Encabezado.Boton("GUARDAR", "btnGuardar", new Rectangle(150, 168, 120, 26), Color.FromArgb(39, 174, 96), this.btnGuardar_Click);
            this.btnEliminar = Encabezado.Boton("ELIMINAR", "btnEliminar", new Rectangle(280, 168, 120, 26), Color.Maroon, this.btnEliminar_Click);
            this.btnActivarRFC = Encabezado.Boton("Activar RFC", "btnActivarRFC", new Rectangle(580, 168, 120, 26), Color.FromArgb(42, 66, 98), this.btnActivarRFC_Click);
            this.btnGuardar.Image = Properties.Resources.Editar;
            this.btnGuardar.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnEliminar.Image = Properties.Resources.Eliminar;
            this.btnEliminar.ImageAlign = ContentAlignment.MiddleLeft;
            this.pnlDatos.Controls.AddRange(new Control[] { this.btnPFX, this.btnCarpeta, this.btnNuevo, this.btnGuardar, this.btnEliminar, this.btnActivarRFC });
            // 
            // frmPerfiles
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(232, 237, 246);
            this.ClientSize = new Size(720, 460);
            this.Controls.Add(this.dgvPerfiles);
            this.Controls.Add(this.pnlDatos);
            this.Controls.Add(this.pnlHeader);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "frmPerfiles";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Perfiles";
            this.Load += new EventHandler(this.frmPerfiles_Load);
            this.ResumeLayout(false);
        }
    }
}
