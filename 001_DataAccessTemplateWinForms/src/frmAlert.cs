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

    /// <summary>Tono visual de la notificación.</summary>
    public enum TipoAlerta
    {
        /// <summary>Operación exitosa.</summary>
        Exito,
        /// <summary>Información general.</summary>
        Informacion,
        /// <summary>Advertencia que requiere atención.</summary>
        Advertencia,
        /// <summary>Falla o error.</summary>
        Error
    }

    /// <summary>
    /// Muestra alertas superpuestas al aplicativo sin detenerlo: aparecen en la esquina inferior derecha, permanecen visibles durante el tiempo
    /// establecido, y varias pueden estar abiertas a la vez apiladas de forma independiente.
    /// </summary>
    public static class Notificaciones
    {
        /// <summary>
        /// Gap in pixels between alerts and between the stack and the edge of the area.
        /// </summary>
        private const int Margen = 12;

        private static Form _anfitrion;

        /// <summary>Junta las notificaciones activas, para poder limpiarlas todas si hace falta.</summary>
        private static readonly System.Collections.Generic.List<frmAlert> _activas
            = new System.Collections.Generic.List<frmAlert>();

        /// <summary>Cuántas notificaciones pueden mostrarse a la vez; 0 no hay límite.</summary>
        public static int MaxVisibles { get; set; } = 6;

        /// <summary>
        /// Formulario sobre el que se colocan las notificaciones. Sin este valor se usa el área de trabajo de la pantalla principal
        /// </summary>
        public static Form Anfitrion
        {
            get => _anfitrion;
            set
            {
                // Reassigning the same form does nothing, so handlers are never attached twice.
                if (ReferenceEquals(_anfitrion, value))
                    return;

                if (_anfitrion != null)
                {
                    // Handlers are detached from the previous host so it no longer repositions
                    // alerts.
                    _anfitrion.Move -= Anfitrion_Cambio;
                    _anfitrion.Resize -= Anfitrion_Cambio;
                }

                _anfitrion = value;

                if (_anfitrion != null)
                {
                    // Alerts follow the host when it moves or is resized.
                    _anfitrion.Move += Anfitrion_Cambio;
                    _anfitrion.Resize += Anfitrion_Cambio;
                }
            }
        }

        /// <summary>
        /// Muestra una notificación; si se ejecutan numerosas notificaciones, cada una se coloca en sus coordenadas de manera independiente
        /// </summary>
        public static void Mostrar(TipoAlerta tipo, string mensaje, float duracionSegundos = 4, string titulo = null)
        {
            // May be called from any thread; forms must be created on the UI thread.
            var control = HiloUI();
            if (control != null && control.InvokeRequired)
            {
                // BeginInvoke posts and returns without waiting for the alert to be created.
                control.BeginInvoke(new Action(() => Crear(tipo, mensaje, duracionSegundos, titulo)));
                return;
            }

            // Runs directly on the UI thread, or when no form with a handle is open at all.
            Crear(tipo, mensaje, duracionSegundos, titulo);
        }

        /// <summary>Alerta de operación exitosa.</summary>
        public static void Exito(string mensaje, float duracionSegundos = 4, string titulo = null)
            => Mostrar(TipoAlerta.Exito, mensaje, duracionSegundos, titulo);

        /// <summary>Alerta de información.</summary>
        public static void Informacion(string mensaje, float duracionSegundos = 4, string titulo = null)
            => Mostrar(TipoAlerta.Informacion, mensaje, duracionSegundos, titulo);

        /// <summary>Alerta de advertencia.</summary>
        public static void Advertencia(string mensaje, float duracionSegundos = 4, string titulo = null)
            => Mostrar(TipoAlerta.Advertencia, mensaje, duracionSegundos, titulo);

        /// <summary>Alerta de error.</summary>
        public static void Error(string mensaje, float duracionSegundos = 4, string titulo = null)
            => Mostrar(TipoAlerta.Error, mensaje, duracionSegundos, titulo);

        /// <summary>Cierra todas las notificaciones visibles.</summary>
        public static void CerrarTodas()
        {
            // A copy is iterated because closing removes each alert from the list through
            // FormClosed.
            foreach (var frm in _activas.ToArray())
            {
                if (!frm.IsDisposed)
                    frm.Close();
            }
        }

        /// <summary>
        /// Runs on the UI thread.
        /// </summary>
        private static void Crear(TipoAlerta tipo, string mensaje, float duracionSegundos, string titulo)
        {
            // Read before closing old alerts.
            var anfitrion = AnfitrionValido();

            // Se descartan primero las más viejas mientras se rebase el máximo.
            while (MaxVisibles > 0 && _activas.Count >= MaxVisibles)
                _activas[0].Close();

            // The form's FormClosed handler removes it from the list, so each Close shrinks the
            // count and ends the loop. Example: with limit 6 and 6 shown, the oldest is closed and
            // the seventh is added.
            var frm = new frmAlert();
            frm.Configurar(tipo, titulo, mensaje, duracionSegundos);

            // Al cerrarse se quita de la lista y se reacomodan las demás
            frm.FormClosed += (s, e) =>
            {
                _activas.Remove(frm);
                Reacomodar();
            };

            // Added last so it is the newest; Reacomodar places the newest at the bottom.
            _activas.Add(frm);

            if (anfitrion != null)
            {
                frm.TopMost = false; // la ventana del padre le gana
                // Showing with an owner keeps the alert above that form only.
                frm.Show(anfitrion);
            }
            else
            {
                frm.Show();
            }

            Reacomodar();
        }

        /// <summary>Coloca cada notificación en la esquina inferior derecha.</summary>
        private static void Reacomodar()
        {
            // The host's client area in screen coordinates, or the primary screen's working area
            // when there is no usable host.
            var anfitrion = AnfitrionValido();
            Rectangle area = anfitrion != null
                ? anfitrion.RectangleToScreen(anfitrion.ClientRectangle)
                : Screen.PrimaryScreen.WorkingArea;

            // El anfitrión minimizado no tiene área visible
            bool minimizado = anfitrion != null && anfitrion.WindowState == FormWindowState.Minimized;
            // Stack grows upward from the bottom edge, Margen pixels in.
            int bottom = area.Bottom - Margen;

            // Walks from newest to oldest so the newest sits lowest. Example: area bottom 800,
            // heights 60: newest at top 728, next at 656.
            for (int i = _activas.Count - 1; i >= 0; i--)
            {
                var frm = _activas[i];
                if (frm.IsDisposed)
                    continue;

                bottom -= frm.Height;
                frm.Location = new Point(area.Right - frm.Width - Margen, bottom);
                // Alerts are hidden while the host is minimized and shown again on the next
                // reposition.
                frm.Visible = !minimizado;
                bottom -= Margen;
            }
        }

        private static void Anfitrion_Cambio(object sender, EventArgs e) => Reacomodar();

        // Null si no se definió anfitrión, o está eliminado.
        private static Form AnfitrionValido()
        {
            var f = _anfitrion;
            // A host without a handle is treated as absent, because it cannot be invoked on or
            // located on screen.
            return f == null || f.IsDisposed || !f.IsHandleCreated ? null : f;
        }

        // El hilo de la UI a tomar para el Invoke cuando la llamada viene de un hilo en segundo plano.
        private static Control HiloUI()
        {
            var f = AnfitrionValido();
            if (f != null)
                return f;

            // Without a host, the first open form with a handle provides the UI thread.
            foreach (Form abierto in Application.OpenForms)
            {
                if (!abierto.IsDisposed && abierto.IsHandleCreated)
                    return abierto;
            }
            return null;
        }
    }
}
