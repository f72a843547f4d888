/*
 * Edits the name and e-mail kept in row 1 of the Datos table. Load copies that row into the two
 * text boxes; the save button checks that both are filled, writes the trimmed values back with a
 * parameterized UPDATE and closes the form with DialogResult.OK.
 */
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
            // When row 1 is not found both boxes stay empty and the user fills them from scratch.
            if (datos.Count > 0)
            {
                txtNombre.Text = datos[0][0];
                txtCorreo.Text = datos[0][1];
            }
        }

        private void btnGuardar_Click(object sender, EventArgs e)
        {
            string campoVacio;
            // campoVacio names an empty required control; any name other than txtNombre is
            // reported to the user as "Correo".
            if (!UiHelper.ValidarCamposObligatorios(this, out campoVacio))
            {
                mldDM.Message(3, "Falta capturar: " + (campoVacio == txtNombre.Name ? "Nombre" : "Correo"), 10);
                return;
            }

            try
            {
                // The two ? placeholders are filled in the order the parameters are added: Nombre,
                // then Correo.
                using (var cmd = new OleDbCommand("UPDATE Datos SET Nombre = ?, Correo = ? WHERE Id = 1", ConexionBD.conexion))
                {
                    cmd.Parameters.AddWithValue("@Nombre", txtNombre.Text.Trim());
                    cmd.Parameters.AddWithValue("@Correo", txtCorreo.Text.Trim());
                    cmd.ExecuteNonQuery();
                }
                Logger.Info("Configuración de datos guardada.");
                mldDM.Message(1, "Datos guardados.", 3);
                // A caller that opened the form with ShowDialog sees OK only after a successful
                // write.
                this.DialogResult = DialogResult.OK;
                Close();
            }
            catch (OleDbException ex)
            {
                // On a database error the form stays open with the typed values, so the user can
                // try again.
                Logger.Error("Error al guardar la configuración de datos", ex);
                mldDM.Message(3, "Error: " + ex.Message, 10);
            }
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
        /// AcceptButton makes Enter in either text box run btnGuardar_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            this.pnlHeader = Encabezado.Crear(this, "Configuración de datos", 250, 460, out this.lblTitle);
            // 
            // campos
            // 
            this.lblNombre = new Label { Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold), Location = new Point(20, 50), Size = new Size(80, 22), Text = "Nombre", TextAlign = ContentAlignment.MiddleLeft };
            this.txtNombre = new TextBox { BackColor = Color.FromArgb(205, 218, 234), BorderStyle = BorderStyle.FixedSingle, Font = new Font("Microsoft Sans Serif", 9.75F), Location = new Point(105, 50), Name = "txtNombre", Size = new Size(335, 22) };
            this.lblCorreo = new Label { Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold), Location = new Point(20, 85), Size = new Size(80, 22), Text = "Correo", TextAlign = ContentAlignment.MiddleLeft };
            this.txtCorreo = new TextBox { BackColor = Color.FromArgb(205, 218, 234), BorderStyle = BorderStyle.FixedSingle, Font = new Font("Microsoft Sans Serif", 9.75F), Location = new Point(105, 85), Name = "txtCorreo", Size = new Size(335, 22) };
            this.btnGuardar = Encabezado.Boton("GUARDAR", "btnGuardar", new Rectangle(320, 125, 120, 32), Color.FromArgb(42, 66, 98), this.btnGuardar_Click);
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
