using System;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;
using DataAccessTemplate.WinForms;

namespace SistemaDescargaMasiva
{
    /// <summary>
    /// Configuración de datos: el nombre y el correo del registro 1 de la tabla Datos, que envían
    /// las llamadas al servidor de licencias.
    /// </summary>
    public class frmUtilerias : Form
    {
        mdlAlreRo mldDM = new mdlAlreRo();
        private VentanaSinBorde _ventana;

        private System.ComponentModel.IContainer components = null;
        private Panel pnlHeader;
        private Label lblTitle;
        private Button cmdCerrar;
        private Label lblNombre;
        private TextBox txtNombre;
        private Label lblCorreo;
        private TextBox txtCorreo;
        private Button btnGuardar;

        public frmUtilerias()
        {
            InitializeComponent();
        }

        private void frmUtilerias_Load(object sender, EventArgs e)
        {
            _ventana = new VentanaSinBorde(this, new Control[] { pnlHeader, lblTitle })
            {
                ConservarTamano = true,
                PermitirRedimensionar = false,
                PermitirMaximizar = false
            };
            _ventana.Iniciar(false);

            var datos = ConexionBD.consulta("Select Nombre, Correo from Datos where Id = 1");
            if (datos.Count > 0)
            {
                txtNombre.Text = datos[0][0];
                txtCorreo.Text = datos[0][1];
            }
        }

        private void btnGuardar_Click(object sender, EventArgs e)
        {
            string campoVacio;
            if (!UiHelper.ValidarCamposObligatorios(this, out campoVacio))
            {
                mldDM.Message(3, "Falta capturar: " + (campoVacio == txtNombre.Name ? "Nombre" : "Correo"), 10);
                return;
            }

            try
            {
                using (var cmd = new OleDbCommand("UPDATE Datos SET Nombre = ?, Correo = ? WHERE Id = 1", ConexionBD.conexion))
                {
                    cmd.Parameters.AddWithValue("@Nombre", txtNombre.Text.Trim());
                    cmd.Parameters.AddWithValue("@Correo", txtCorreo.Text.Trim());
                    cmd.ExecuteNonQuery();
                }
                Logger.Info("Configuración de datos guardada.");
                mldDM.Message(1, "Datos guardados.", 3);
                this.DialogResult = DialogResult.OK;
                Close();
            }
            catch (OleDbException ex)
            {
                Logger.Error("Error al guardar la configuración de datos", ex);
                mldDM.Message(3, "Error: " + ex.Message, 10);
            }
        }

        private void cmdCerrar_Click(object sender, EventArgs e) { this.Close(); }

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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            // 
            // pnlHeader
            // 
            this.lblTitle = new Label
            {
                BackColor = Color.FromArgb(23, 34, 59),
                Font = new Font("Tahoma", 12F, FontStyle.Bold),
                ForeColor = Color.White,
                Location = new Point(0, 0),
                Name = "lblTitle",
                Padding = new Padding(8, 0, 0, 0),
                Size = new Size(250, 30),
                Text = "Configuración de datos",
                TextAlign = ContentAlignment.MiddleLeft
            };
            this.cmdCerrar = new Button
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                BackColor = Color.Maroon,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Webdings", 18F),
                ForeColor = Color.White,
                Location = new Point(430, 0),
                Margin = new Padding(0),
                Name = "cmdCerrar",
                Size = new Size(30, 30),
                TabStop = false,
                Text = "r",
                UseVisualStyleBackColor = false
            };
            this.cmdCerrar.FlatAppearance.BorderSize = 0;
            this.cmdCerrar.Click += new EventHandler(this.cmdCerrar_Click);
            this.pnlHeader = new Panel { BackColor = Color.FromArgb(39, 57, 83), Dock = DockStyle.Top, Name = "pnlHeader", Size = new Size(460, 30) };
            this.pnlHeader.Controls.Add(this.lblTitle);
            this.pnlHeader.Controls.Add(this.cmdCerrar);
            // 
            // campos
            // 
            this.lblNombre = new Label { Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold), Location = new Point(20, 50), Size = new Size(80, 22), Text = "Nombre", TextAlign = ContentAlignment.MiddleLeft };
            this.txtNombre = new TextBox { BackColor = Color.FromArgb(205, 218, 234), BorderStyle = BorderStyle.FixedSingle, Font = new Font("Microsoft Sans Serif", 9.75F), Location = new Point(105, 50), Name = "txtNombre", Size = new Size(335, 22) };
            this.lblCorreo = new Label { Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold), Location = new Point(20, 85), Size = new Size(80, 22), Text = "Correo", TextAlign = ContentAlignment.MiddleLeft };
            this.txtCorreo = new TextBox { BackColor = Color.FromArgb(205, 218, 234), BorderStyle = BorderStyle.FixedSingle, Font = new Font("Microsoft Sans Serif", 9.75F), Location = new Point(105, 85), Name = "txtCorreo", Size = new Size(335, 22) };
            this.btnGuardar = new Button
            {
                BackColor = Color.FromArgb(42, 66, 98),
                Cursor = Cursors.Hand,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Tahoma", 9F, FontStyle.Bold),
                ForeColor = SystemColors.ButtonFace,
                Location = new Point(320, 125),
                Name = "btnGuardar",
                Size = new Size(120, 32),
                Text = "GUARDAR",
                UseVisualStyleBackColor = false
            };
            this.btnGuardar.FlatAppearance.BorderSize = 0;
            this.btnGuardar.Click += new EventHandler(this.btnGuardar_Click);
            // 
            // frmUtilerias
            // 
            this.AcceptButton = this.btnGuardar;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(232, 237, 246);
            this.ClientSize = new Size(460, 175);
            this.Controls.AddRange(new Control[] { this.lblNombre, this.txtNombre, this.lblCorreo, this.txtCorreo, this.btnGuardar, this.pnlHeader });
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "frmUtilerias";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Configuración de datos";
            this.Load += new EventHandler(this.frmUtilerias_Load);
            this.ResumeLayout(false);
        }
    }
}
