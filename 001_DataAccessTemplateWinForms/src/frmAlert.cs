using System;
using System.Drawing;
using System.Windows.Forms;

namespace DataAccessTemplate.WinForms
{
    public class frmAlert : Form
    {
        private System.Windows.Forms.Timer _timer;

        private const int AltoMinimo = 90;
        private const int AltoMaximo = 320;

        private System.ComponentModel.IContainer components;
        private Panel pnlBarra;
        private Label lblTitulo;
        private Label lblMensaje;
        private Label lblCerrar;
        private Panel panel1;

        public frmAlert()
        {
            InitializeComponent();
            Fuentes.Aplicar(this);
        }

        /// <summary>Configura colores, textos y define tiempo de vida de la alerta</summary>
        public void Configurar(TipoAlerta tipo, string titulo, string mensaje, float duracionSegundos)
        {
            // Any TipoAlerta value without its own case gets the Información style.
            var (colorBarra, colorTitulo, tituloDefecto) = ObtenerEstilo(tipo);

            pnlBarra.BackColor = colorBarra;
            lblTitulo.ForeColor = colorTitulo;
            // A null or empty title takes the type's default caption.
            lblTitulo.Text = string.IsNullOrEmpty(titulo) ? tituloDefecto : titulo;
            lblMensaje.Text = mensaje;

            // La alerta crece en vertical hasta que el mensaje quepa,
            // sin desbordar fuera de la pantalla (AltoMaximo).
            AjustarAltoAlMensaje();

            // Calling Configurar again replaces any running countdown, so only the latest duration
            // applies.
            _timer?.Stop();
            _timer?.Dispose();
            _timer = null;

            // A zero or negative duration leaves the alert open until it is clicked.
            if (duracionSegundos > 0)
            {
                // Seconds become whole milliseconds, truncated, so 2.5 gives 2500.
                _timer = new System.Windows.Forms.Timer { Interval = (int)(duracionSegundos * 1000) };
                _timer.Tick += (s, e) =>
                {
                    // The timer is stopped first so that it cannot tick again while the form
                    // closes.
                    _timer.Stop();
                    Close();
                };
                _timer.Start();
            }
        }

        /// <summary>
        /// Calcula la altura necesaria para mostrar el mensaje completo
        /// (entre AltoMinimo y AltoMaximo) y redimensiona el formulario.
        /// </summary>
        private void AjustarAltoAlMensaje()
        {
            // Altura natural del texto al ancho actual del label (con salto de línea).
            Size medido = TextRenderer.MeasureText(
                lblMensaje.Text ?? "",
                lblMensaje.Font,
                new Size(lblMensaje.Width, int.MaxValue),
                TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak);

            // Holgura entre el texto y el borde inferior del formulario.
            int holgura = ClientSize.Height - lblMensaje.Bottom;

            // holgura stays constant as the form grows because lblMensaje is anchored to the
            // bottom. With the designer layout (client height 90, label top 30, bottom 80) holgura
            // is 10, so a 100-pixel message needs 30 + 100 + 10 = 140.
            int altoNecesario = lblMensaje.Top + medido.Height + holgura;
            // The height is clamped to 90..320, and text taller than that stays clipped.
            altoNecesario = Math.Max(AltoMinimo, Math.Min(AltoMaximo, altoNecesario));

            ClientSize = new Size(ClientSize.Width, altoNecesario);
        }

        /// <summary>
        /// The alert appears without activating, so focus stays in the currently active window.
        /// </summary>
        protected override bool ShowWithoutActivation => true;

        private void CerrarPorClick(object sender, EventArgs e) => Close();

        private void lblCerrar_Click(object sender, EventArgs e) => Close();

        private static (Color colorBarra, Color colorTitulo, string tituloPorDefecto) ObtenerEstilo(TipoAlerta tipo)
        {
            switch (tipo)
            {
                case TipoAlerta.Exito:
                    return (Color.FromArgb(46, 160, 67), Color.FromArgb(27, 94, 32), "Éxito");
                case TipoAlerta.Advertencia:
                    return (Color.FromArgb(240, 173, 78), Color.FromArgb(133, 100, 4), "Advertencia");
                case TipoAlerta.Error:
                    return (Color.FromArgb(217, 83, 79), Color.FromArgb(148, 26, 22), "Error");
                default: // Información
                    return (Color.FromArgb(66, 139, 202), Color.FromArgb(31, 73, 125), "Información");
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer is not in components, so it is released here when the form closes.
            _timer?.Stop();
            _timer?.Dispose();
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pnlBarra = new System.Windows.Forms.Panel();
            this.lblTitulo = new System.Windows.Forms.Label();
            this.lblMensaje = new System.Windows.Forms.Label();
            this.lblCerrar = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlBarra
            // 
            this.pnlBarra.Anchor = System.Windows.Forms.AnchorStyles.Top
                | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left;
            this.pnlBarra.Location = new System.Drawing.Point(0, 0);
            this.pnlBarra.Name = "pnlBarra";
            this.pnlBarra.Size = new System.Drawing.Size(6, AltoMinimo);
            this.pnlBarra.TabIndex = 0;
            // 
            // lblTitulo
            // 
            this.lblTitulo.Anchor = System.Windows.Forms.AnchorStyles.Top
                | System.Windows.Forms.AnchorStyles.Left
                | System.Windows.Forms.AnchorStyles.Right;
            this.lblTitulo.Font = new System.Drawing.Font("Roboto Condensed", 10F, System.Drawing.FontStyle.Bold);
            this.lblTitulo.Location = new System.Drawing.Point(0, 0);
            this.lblTitulo.Name = "lblTitulo";
            this.lblTitulo.Size = new System.Drawing.Size(270, 20);
            this.lblTitulo.TabIndex = 1;
            this.lblTitulo.Click += new System.EventHandler(this.CerrarPorClick);
            // 
            // lblMensaje
            // 
            this.lblMensaje.Anchor = System.Windows.Forms.AnchorStyles.Top
                | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left
                | System.Windows.Forms.AnchorStyles.Right;
            this.lblMensaje.Font = new System.Drawing.Font("Roboto Condensed", 9F);
            this.lblMensaje.Location = new System.Drawing.Point(16, 30);
            this.lblMensaje.Name = "lblMensaje";
            this.lblMensaje.Size = new System.Drawing.Size(324, 50);
            this.lblMensaje.TabIndex = 2;
            this.lblMensaje.Click += new System.EventHandler(this.CerrarPorClick);
            // 
            // lblCerrar
            // 
            this.lblCerrar.Anchor = System.Windows.Forms.AnchorStyles.Top
                | System.Windows.Forms.AnchorStyles.Right;
            this.lblCerrar.BackColor = System.Drawing.Color.Transparent;
            this.lblCerrar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblCerrar.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCerrar.ForeColor = System.Drawing.Color.Gray;
            this.lblCerrar.Location = new System.Drawing.Point(324, 0);
            this.lblCerrar.Name = "lblCerrar";
            this.lblCerrar.Size = new System.Drawing.Size(20, 20);
            this.lblCerrar.TabIndex = 3;
            this.lblCerrar.Text = "✕";
            this.lblCerrar.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblCerrar.Click += new System.EventHandler(this.lblCerrar_Click);
            // 
            // panel1
            // 
            this.panel1.Anchor = System.Windows.Forms.AnchorStyles.Top
                | System.Windows.Forms.AnchorStyles.Left
                | System.Windows.Forms.AnchorStyles.Right;
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.Controls.Add(this.lblCerrar);
            this.panel1.Controls.Add(this.lblTitulo);
            this.panel1.Location = new System.Drawing.Point(6, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(344, 20);
            this.panel1.TabIndex = 4;
            // 
            // frmAlert
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(350, AltoMinimo);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lblMensaje);
            this.Controls.Add(this.pnlBarra);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmAlert";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.TopMost = true;
            this.Click += new System.EventHandler(this.CerrarPorClick);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
