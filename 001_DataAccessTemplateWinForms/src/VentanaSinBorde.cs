using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DataAccessTemplate.WinForms
{
    /// <summary>
    /// Hace que un formulario con FormBorderStyle.None se comporte como una ventana real:
    /// maximizar / restaurar con doble clic en la barra, arrastre con pantalla completa,
    /// redimensionado con el borde y botón de maximizar / restaurar,
    /// respetando el área de trabajo y sin ocultar la barra de tareas.
    /// </summary>
    public sealed class VentanaSinBorde : IDisposable
    {
        #region Win32

        private const int WM_NCHITTEST   = 0x0084;
        private const int WM_SYSCOMMAND  = 0x0112;
        private const int SC_DRAGMOVE    = 0xF012;

        private const int HTTRANSPARENT = -1;
        private const int HTCLIENT      = 1;
        private const int HTLEFT        = 10;
        private const int HTRIGHT       = 11;
        private const int HTTOP         = 12;
        private const int HTTOPLEFT     = 13;
        private const int HTTOPRIGHT    = 14;
        private const int HTBOTTOM      = 15;
        private const int HTBOTTOMLEFT  = 16;
        private const int HTBOTTOMRIGHT = 17;

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        #endregion

        #region Estado y opciones

        /// <summary>
        /// A static map from form to instance lets an MDI parent check whether each child is
        /// maximized by its own instance.
        /// </summary>
        private static readonly Dictionary<Form, VentanaSinBorde> _registro = new Dictionary<Form, VentanaSinBorde>();

        private readonly Form _form;
        private readonly Control[] _barras;

        private bool _maximizada;
        private bool _iniciada;
        private bool _disposed;
        private bool _arrastrePendiente;
        private Point _puntoArrastre;
        private Size _tamanoDiseno;
        private Rectangle _boundsRestaurado = Rectangle.Empty;
        private MdiClient _mdiClient;
        private GanchoHitTest _ganchoForm;
        private Button _btnMaximizar;
        private ToolTip _tipMaximizar;
        private readonly Dictionary<Control, GanchoHitTest> _ganchosHijos = new Dictionary<Control, GanchoHitTest>();

        /// <summary>Tamaño mínimo exigible (se ajusta al área de trabajo disponible).</summary>
        public Size TamanoMinimo { get; set; } = new Size(800, 500);

        /// <summary>
        /// Mantener los hijos MDI centrados dentro del área cliente (útil con docking).
        /// Los que están maximizados no se tocan.
        /// </summary>
        public bool CentrarHijosMdi { get; set; }

        /// <summary>
        /// Al abrir en modo normal, usa exactamente el tamaño originalmente diseñado
        /// (el del Designer) en vez del factor del área de trabajo. Por defecto false:
        /// respeta siempre el área de trabajo aunque la resolución sea pequeña.
        /// </summary>
        public bool ConservarTamano { get; set; }

        /// <summary>Fracción del área de trabajo para calcular el tamaño restaurado (entre 0 y 1).</summary>
        public double FactorRestaurar { get; set; } = 0.8;

        /// <summary>Grosor del área sensible de redimensionado, en píxeles.</summary>
        public int GrosorBorde { get; set; } = 6;

        /// <summary>Tamaño de las esquinas sensibles, en píxeles.</summary>
        public int TamanoEsquina { get; set; } = 12;

        /// <summary>Permite redimensionar arrastrando el borde cuando no está maximizada.</summary>
        public bool PermitirRedimensionar { get; set; } = true;

        /// <summary>
        /// Si es false, un doble clic en la barra no cambia el estado de la ventana.
        /// </summary>
        public bool PermitirMaximizar { get; set; } = true;

        #endregion

        #region Constructor e inicio

        public VentanaSinBorde(Form form, params Control[] barras)
        {
            if (form == null) throw new ArgumentNullException("form");

            _form = form;
            _barras = barras ?? new Control[0];
        }

        /// <summary>
        /// Activa el comportamiento. Llamar una vez, en el Load del formulario.
        /// Si <paramref name="abrirMaximizada"/> es false, abre del tamaño calculado.
        /// </summary>
        public void Iniciar(bool abrirMaximizada = true)
        {
            // Iniciar is idempotent; a second call would double every event subscription.
            if (_iniciada) return;

            if (_form.FormBorderStyle != FormBorderStyle.None)
                throw new InvalidOperationException(
                    "VentanaSinBorde requiere FormBorderStyle.None en " + _form.Name + ".");

            _iniciada = true;

            // The size is captured before any resize, so it holds the designed size used by
            // ConservarTamano.
            _tamanoDiseno = _form.Size;
            _mdiClient = BuscarMdiClient();

            // Si el formulario ya estaba registrado, se sobreescribe la entrada.
            _registro[_form] = this;

            // Primero el área y el mínimo, después el tamaño restaurado,
            // para que el mínimo siempre sea coherente.
            var wa = AreaTrabajo();
            // The minimum size must be set before CalcularBoundsRestaurado, which clamps to
            // _form.MinimumSize.
            AjustarTamanoMinimo(wa);
            _boundsRestaurado = CalcularBoundsRestaurado(wa);

            // Gancho de WM_NCHITTEST sobre el formulario.
            _form.HandleCreated += Form_HandleCreated;
            if (_form.IsHandleCreated) EngancharForm();

            // Enganche en cascada sobre los controles que ya existen.
            _form.ControlAdded += Contenedor_ControlAdded;
            _form.ControlRemoved += Contenedor_ControlRemoved;
            foreach (Control c in _form.Controls)
                EngancharHijo(c);

            foreach (var barra in _barras)
            {
                if (barra == null) continue;
                barra.MouseDown += Barra_MouseDown;
                barra.MouseMove += Barra_MouseMove;
                barra.MouseUp += Barra_MouseUp;
            }

            _form.Resize += Form_Resize;
            _form.FormClosed += Form_FormClosed;
            if (_mdiClient != null)
                _mdiClient.Resize += MdiClient_Resize;

            // Opening maximized does not save the current bounds, so the centred size computed
            // above stays as the restore size.
            if (abrirMaximizada)
                MaximizarInterno(false);
            else
                _form.Bounds = _boundsRestaurado;
        }

        private MdiClient BuscarMdiClient()
        {
            if (!_form.IsMdiChild || _form.MdiParent == null) return null;

            foreach (Control c in _form.MdiParent.Controls)
                if (c is MdiClient) return (MdiClient)c;

            return null;
        }

        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing leaves the hooks attached, because the handles are being destroyed anyway;
            // only the subscriptions and the registry entry are removed.
            Liberar(false);
        }

        #endregion

        #region API pública: estados

        /// <summary>Cubre el área de trabajo: el MdiClient si existe, si no, el monitor del formulario.</summary>
        public void Maximizar()
        {
            MaximizarInterno(true);
        }

        private void MaximizarInterno(bool recordarTamano)
        {
            // The native Maximized or Minimized state is cleared first, because Bounds only take
            // effect in the Normal state.
            if (_form.WindowState != FormWindowState.Normal)
                _form.WindowState = FormWindowState.Normal;

            var wa = AreaTrabajo();

            // Bounds are saved only when going from normal to maximized. Maximizing twice would
            // otherwise overwrite them with the full area.
            if (recordarTamano && !_maximizada)
                _boundsRestaurado = _form.Bounds;

            AjustarTamanoMinimo(wa);
            _maximizada = true;
            _form.Bounds = wa;
            OnEstadoCambiado();
        }

        public void Restaurar()
        {
            if (_form.WindowState != FormWindowState.Normal)
                _form.WindowState = FormWindowState.Normal;

            var wa = AreaTrabajo();
            AjustarTamanoMinimo(wa);

            var r = _boundsRestaurado;
            // A saved size is dropped when it is empty, lies off the current area, or is larger
            // than it. This can happen after a monitor or MDI area change.
            if (r.IsEmpty || !wa.IntersectsWith(r) || r.Width > wa.Width || r.Height > wa.Height)
                r = CalcularBoundsRestaurado(wa);

            _maximizada = false;
            _form.Bounds = r;
            OnEstadoCambiado();
        }

        public void AlternarMaximizar()
        {
            if (_maximizada) Restaurar();
            else Maximizar();
        }

        public void Minimizar()
        {
            _form.WindowState = FormWindowState.Minimized;
        }

        public bool EstaMaximizada
        {
            get { return _maximizada; }
        }

        /// <summary>Se dispara al cambiar de estado (maximizar / restaurar, desde el botón o arrastrando).</summary>
        public event EventHandler EstadoCambiado;

        /// <summary>
        /// Crea un botón de maximizar / restaurar en la barra superior del formulario.
        /// Aparece a la izquierda del botón de referencia.
        /// </summary>
        /// <param name="contenedor">Control que contendrá el botón (el panel o el propio formulario).</param>
        /// <param name="aLaIzquierdaDe">Botón de referencia (cerrar, minimizar, restaurar); se coloca a su izquierda y a la misma altura. Si es null, se ancla a la derecha del contenedor.</param>
        /// <param name="fondo">Color de fondo; null aplica uno azul que hace juego con el resto de botones de barra.</param>
        /// <param name="texto">Color del símbolo; null aplica blanco.</param>
        public Button AgregarBotonMaximizar(Control contenedor, Control aLaIzquierdaDe = null,
                                            Color? fondo = null, Color? texto = null)
        {
            if (contenedor == null) throw new ArgumentNullException("contenedor");
            // Repeated calls return the existing button, so only one is ever created.
            if (_btnMaximizar != null) return _btnMaximizar; // ya existe

            // Misma altura y anclaje que el de cerrar; se posiciona contando desde el botón de referencia.
            int altura  = aLaIzquierdaDe != null ? aLaIzquierdaDe.Height : contenedor.ClientSize.Height;
            // The button is at least 30 px wide even on thin bars.
            int lado    = Math.Max(30, altura);
            int izquierda = aLaIzquierdaDe != null
                ? aLaIzquierdaDe.Left - lado - 1
                : contenedor.ClientSize.Width - lado;
            int arriba  = aLaIzquierdaDe != null ? aLaIzquierdaDe.Top : 0;

            // Símbolo de la fuente Webdings: "1" = maximizar, "2" = restaurar.
            _btnMaximizar = new Button
            {
                Name = "btnMaximizar",
                BackColor = fondo ?? Color.FromArgb(42, 66, 98),
                ForeColor = texto ?? Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Webdings", Math.Max(9f, altura * 0.4f)),
                Bounds = new Rectangle(izquierda, arriba, lado, altura),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                TabStop = false,
                UseVisualStyleBackColor = false,
                Cursor = Cursors.Hand
            };
            _btnMaximizar.FlatAppearance.BorderSize = 0;
            _btnMaximizar.Click += (s, e) => AlternarMaximizar();

            _tipMaximizar = new ToolTip();
            contenedor.Controls.Add(_btnMaximizar);
            _btnMaximizar.BringToFront(); // delante del resto de controles del contenedor

            // El botón sigue al estado de la ventana (doble clic, arrastre, código).
            EstadoCambiado += (s, e) => ActualizarBotonMaximizar();
            ActualizarBotonMaximizar();

            return _btnMaximizar;
        }

        private void ActualizarBotonMaximizar()
        {
            if (_btnMaximizar == null || _btnMaximizar.IsDisposed) return;

            bool max = _maximizada;
            _btnMaximizar.Text = max ? "2" : "1"; // restaurar : maximizar
            _tipMaximizar.SetToolTip(_btnMaximizar, max ? "Restaurar" : "Pantalla completa");
        }

        #endregion

        #region Área de trabajo y medidas

        /// <summary>Área disponible: el MdiClient si el formulario está en un MDI, si no, el monitor del formulario.</summary>
        private Rectangle AreaTrabajo()
        {
            if (_mdiClient != null) return _mdiClient.ClientRectangle;
            return Screen.FromControl(_form).WorkingArea;
        }

        /// <summary>
        /// Área para una posición del ratón: el MdiClient si el formulario está en un MDI,
        /// si no, el monitor que contiene el punto de pantalla.
        /// </summary>
        private Rectangle AreaEnPunto(Point pantalla)
        {
            if (_mdiClient != null) return _mdiClient.ClientRectangle;
            return Screen.FromPoint(pantalla).WorkingArea;
        }

        /// <summary>Lleva un punto de pantalla al sistema de coordenadas del anfitrión (el MdiClient, si existe).</summary>
        private Point AlContenedor(Point pantalla)
        {
            return _mdiClient != null ? _mdiClient.PointToClient(pantalla) : pantalla;
        }

        /// <summary>El mínimo pedido nunca puede superar el área disponible.</summary>
        private void AjustarTamanoMinimo(Rectangle wa)
        {
            var deseado = TamanoMinimo;

            if (ConservarTamano)
                deseado = new Size(
                    Math.Min(deseado.Width, _tamanoDiseno.Width),
                    Math.Min(deseado.Height, _tamanoDiseno.Height));

            // The minimum is capped to the area, so with the defaults (800x500) a 1024x400 area
            // yields 800x400.
            _form.MinimumSize = new Size(
                Math.Min(deseado.Width, wa.Width),
                Math.Min(deseado.Height, wa.Height));
        }

        /// <summary>
        /// Con ConservarTamano usa el tamaño del Designer; si no, un porcentaje del área.
        /// En ambos casos limita al área de trabajo y centra.
        /// </summary>
        private Rectangle CalcularBoundsRestaurado(Rectangle wa)
        {
            int anchura, altura;

            if (ConservarTamano)
            {
                anchura = _tamanoDiseno.Width;
                altura = _tamanoDiseno.Height;
            }
            else
            {
                // Factors outside (0,1] fall back to 0.8. On a 1920x1040 area that gives 1536x832,
                // centred at (192,104).
                double factor = FactorRestaurar <= 0 || FactorRestaurar > 1 ? 0.8 : FactorRestaurar;
                anchura = (int)(wa.Width * factor);
                altura = (int)(wa.Height * factor);
            }

            // The minimum wins over the factor, but the work area wins over both, so the window
            // never exceeds the area.
            anchura = Math.Min(Math.Max(_form.MinimumSize.Width, anchura), wa.Width);
            altura = Math.Min(Math.Max(_form.MinimumSize.Height, altura), wa.Height);

            return new Rectangle(
                wa.X + (wa.Width - anchura) / 2,
                wa.Y + (wa.Height - altura) / 2,
                anchura,
                altura);
        }

        /// <summary>Sale de maximizado mientras se arrastra, conservando la posición relativa del cursor.</summary>
        private void RestaurarDesdeArrastre(Point cursor)
        {
            var lugar = AlContenedor(cursor);
            // The cursor's horizontal fraction across the maximized window. At 300 px into a 1500
            // px form it is 0.2, so on an 800 px restored window the cursor stays 160 px from the
            // left.
            double relativa = _form.Width > 0 ? (double)(lugar.X - _form.Left) / _form.Width : 0.5;

            // El ratón está en la barra, así que el área se mide en ese sitio, no donde quedó el form.
            var wa = AreaEnPunto(cursor);
            AjustarTamanoMinimo(wa);

            var r = _boundsRestaurado;
            // Unlike Restaurar, this check skips the intersection test, because the window is
            // placed under the cursor instead of at its saved position.
            if (r.IsEmpty || r.Width > wa.Width || r.Height > wa.Height)
                r = CalcularBoundsRestaurado(wa);

            int x = lugar.X - (int)(r.Width * relativa);

            _maximizada = false;
            // The top edge is kept so the title bar stays under the cursor when the system drag
            // starts.
            _form.Bounds = new Rectangle(x, _form.Top, r.Width, r.Height);
            OnEstadoCambiado();
        }

        private void OnEstadoCambiado()
        {
            var eh = EstadoCambiado;
            if (eh != null) eh(this, EventArgs.Empty);
        }

        #endregion

        #region Barra personalizada (WinForms puro)

        private void Barra_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;

            // Clicks >= 2 means a double click. The pending drag is cancelled so the second press
            // does not start a move.
            if (e.Clicks >= 2)
            {
                _arrastrePendiente = false;

                if (PermitirMaximizar)
                    AlternarMaximizar();

                return;
            }

            _arrastrePendiente = true;
            _puntoArrastre = Cursor.Position;
        }

        private void Barra_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_arrastrePendiente || e.Button != MouseButtons.Left) return;

            var actual = Cursor.Position;

            // Movement below the system drag threshold is treated as a click, so a slight jitter
            // does not restore a maximized window.
            if (Math.Abs(actual.X - _puntoArrastre.X) < SystemInformation.DragSize.Width
                && Math.Abs(actual.Y - _puntoArrastre.Y) < SystemInformation.DragSize.Height)
                return;

            _arrastrePendiente = false;

            if (_maximizada)
                RestaurarDesdeArrastre(actual);

            // Mouse capture is released so the system move loop started by SC_DRAGMOVE can take
            // over the mouse.
            ReleaseCapture();
            SendMessage(_form.Handle, WM_SYSCOMMAND, (IntPtr)SC_DRAGMOVE, IntPtr.Zero);
        }

        private void Barra_MouseUp(object sender, MouseEventArgs e)
        {
            _arrastrePendiente = false;
        }

        #endregion

        #region Hijos MDI

        private void Form_Resize(object sender, EventArgs e)
        {
            if (!CentrarHijosMdi || _form.WindowState == FormWindowState.Minimized) return;

            MdiClient mdi = null;

            foreach (Control c in _form.Controls)
                if (c is MdiClient) { mdi = (MdiClient)c; break; }

            var area = mdi != null ? mdi.ClientSize : _form.ClientSize;

            foreach (Form f in _form.MdiChildren)
            {
                if (!f.Visible || f.WindowState != FormWindowState.Normal) continue;

                VentanaSinBorde owner;
                // Children maximized through their own instance already fill the area and are left
                // in place.
                if (_registro.TryGetValue(f, out owner) && owner._maximizada) continue;

                // Children larger than the area are pinned at 0 instead of a negative offset, so
                // their top-left stays visible.
                int x = (area.Width - f.Width) / 2;
                int y = (area.Height - f.Height) / 2;
                f.Location = new Point(x > 0 ? x : 0, y > 0 ? y : 0);
            }
        }

        /// <summary>
        /// El área de trabajo del MDI cambia cuando aparecen barras o docks:
        /// re-aplicar hasta dos veces hasta que sea estable.
        /// </summary>
        private void MdiClient_Resize(object sender, EventArgs e)
        {
            if (!_maximizada || _form.WindowState == FormWindowState.Minimized) return;

            // The loop runs at most twice, because setting Bounds can itself resize the MdiClient
            // (scrollbars appearing) and change the area again.
            for (int i = 0; i < 2; i++)
            {
                var wa = AreaTrabajo();
                if (_form.Bounds == wa) break;

                AjustarTamanoMinimo(wa);
                _form.Bounds = wa;
            }
        }

        #endregion

        #region Bordes y esquinas

        private int CodigoBorde(IntPtr lParam)
        {
            // Returning HTCLIENT disables every resize zone, so a maximized, minimized or
            // not-yet-started window cannot be resized from its edges.
            if (!_iniciada || _disposed || !PermitirRedimensionar
                || _maximizada || _form.WindowState != FormWindowState.Normal)
                return HTCLIENT;

            // ToInt64 then truncating to int avoids an overflow when a 64-bit lParam holds a
            // sign-extended value.
            int lp = (int)lParam.ToInt64();
            // WM_NCHITTEST packs screen coordinates as two signed 16-bit values; the short casts
            // keep negative positions on monitors left of or above the primary one.
            var punto = _form.PointToClient(new Point((short)(lp & 0xFFFF), (short)((lp >> 16) & 0xFFFF)));

            int anchura = _form.ClientSize.Width;
            int altura = _form.ClientSize.Height;

            // A border of zero or less would make no edge reachable, so at least one pixel is
            // kept.
            int grosor = Math.Max(1, GrosorBorde);
            // The corner zone is never thinner than the edge, so every edge point near a corner
            // falls inside a corner test.
            int esquina = Math.Max(grosor, TamanoEsquina);

            bool izquierda = punto.X < grosor;
            bool derecha = punto.X >= anchura - grosor;
            bool superior = punto.Y < grosor;
            bool inferior = punto.Y >= altura - grosor;

            bool izquierdaEsquina = punto.X < esquina;
            bool derechaEsquina = punto.X >= anchura - esquina;
            bool superiorEsquina = punto.Y < esquina;
            bool inferiorEsquina = punto.Y >= altura - esquina;

            // Corners are tested before plain edges so a point within TamanoEsquina of a corner
            // resizes diagonally. With GrosorBorde 6 and TamanoEsquina 12, x=3, y=10 gives
            // HTTOPLEFT, not HTLEFT.
            if (superior && izquierdaEsquina || izquierda && superiorEsquina) return HTTOPLEFT;
            if (superior && derechaEsquina || derecha && superiorEsquina) return HTTOPRIGHT;
            if (inferior && izquierdaEsquina || izquierda && inferiorEsquina) return HTBOTTOMLEFT;
            if (inferior && derechaEsquina || derecha && inferiorEsquina) return HTBOTTOMRIGHT;

            if (izquierda) return HTLEFT;
            if (derecha) return HTRIGHT;
            if (superior) return HTTOP;
            if (inferior) return HTBOTTOM;

            return HTCLIENT;
        }

        private void Form_HandleCreated(object sender, EventArgs e)
        {
            EngancharForm();
        }

        #endregion

        #region Ganchos

        /// <summary>
        /// NativeWindow que consulta al VentanaSinBorde por WM_NCHITTEST.
        /// En el formulario devuelve el HT de borde o HTCLIENT; en los hijos
        /// solo interviene para expulsarlos de las zonas de borde (HTTRANSPARENT).
        /// </summary>
        private sealed class GanchoHitTest : NativeWindow
        {
            private readonly VentanaSinBorde _owner;
            private readonly bool _esForm;

            public GanchoHitTest(VentanaSinBorde owner, bool esForm)
            {
                _owner = owner;
                _esForm = esForm;
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_NCHITTEST)
                {
                    int ht = _owner.CodigoBorde(m.LParam);

                    if (ht != HTCLIENT)
                    {
                        // Child controls answer HTTRANSPARENT over border zones so the hit test
                        // falls through to the form underneath, which then reports the resize
                        // code.
                        m.Result = (IntPtr)(_esForm ? ht : HTTRANSPARENT);
                        return;
                    }
                }

                base.WndProc(ref m);
            }
        }

        private void EngancharForm()
        {
            // A recreated form handle needs a fresh hook; the old one is released first so two
            // hooks are never attached.
            if (_ganchoForm != null) _ganchoForm.ReleaseHandle();

            _ganchoForm = new GanchoHitTest(this, true);
            _ganchoForm.AssignHandle(_form.Handle);
        }

        private void EngancharHijo(Control c)
        {
            // Nested forms are skipped; they handle their own hit testing.
            if (c == null || c is Form || _ganchosHijos.ContainsKey(c)) return;

            // A null entry marks the control as tracked before its handle exists, so
            // Hijo_HandleCreated knows to hook it and repeated adds are ignored.
            _ganchosHijos[c] = null; // marca; lo crea AsignarGancho
            c.HandleCreated += Hijo_HandleCreated;
            c.ControlAdded += Contenedor_ControlAdded;
            c.ControlRemoved += Contenedor_ControlRemoved;

            if (c.IsHandleCreated) AsignarGancho(c);

            foreach (Control child in c.Controls)
                EngancharHijo(child);
        }

        private void DesengancharHijo(Control c)
        {
            if (c == null) return;

            // Primero los descendientes, para que no queden ganchos por soltar.
            foreach (Control child in c.Controls)
                DesengancharHijo(child);

            GanchoHitTest gancho;
            if (!_ganchosHijos.TryGetValue(c, out gancho)) return;

            c.HandleCreated -= Hijo_HandleCreated;
            c.ControlAdded -= Contenedor_ControlAdded;
            c.ControlRemoved -= Contenedor_ControlRemoved;

            if (gancho != null && gancho.Handle != IntPtr.Zero)
                gancho.ReleaseHandle();

            _ganchosHijos.Remove(c);
        }

        private void AsignarGancho(Control c)
        {
            var gancho = new GanchoHitTest(this, false);
            gancho.AssignHandle(c.Handle);
            // Handle recreation replaces the entry, so only the newest hook is tracked.
            _ganchosHijos[c] = gancho; // sustituye la marca
        }

        private void Hijo_HandleCreated(object sender, EventArgs e)
        {
            var c = sender as Control;
            if (c != null && _ganchosHijos.ContainsKey(c)) AsignarGancho(c);
        }

        private void Contenedor_ControlAdded(object sender, ControlEventArgs e)
        {
            EngancharHijo(e.Control);
        }

        private void Contenedor_ControlRemoved(object sender, ControlEventArgs e)
        {
            DesengancharHijo(e.Control);
        }

        #endregion

        #region Liberación

        public void Dispose()
        {
            Liberar(true);
        }

        /// <summary>
        /// Quita las suscripciones a eventos y el registro del formulario.
        /// Con <paramref name="soltarGanchos"/> suelta además los handles de los ganchos.
        /// </summary>
        private void Liberar(bool soltarGanchos)
        {
            if (_disposed) return;
            _disposed = true;

            foreach (var barra in _barras)
            {
                if (barra == null) continue;
                barra.MouseDown -= Barra_MouseDown;
                barra.MouseMove -= Barra_MouseMove;
                barra.MouseUp -= Barra_MouseUp;
            }

            _form.Resize -= Form_Resize;
            _form.FormClosed -= Form_FormClosed;
            _form.HandleCreated -= Form_HandleCreated;
            _form.ControlAdded -= Contenedor_ControlAdded;
            _form.ControlRemoved -= Contenedor_ControlRemoved;

            if (_mdiClient != null)
                _mdiClient.Resize -= MdiClient_Resize;

            _registro.Remove(_form);
            _tipMaximizar?.Dispose();

            // A copy of the dictionary is iterated, so the unsubscribing loop is not affected by
            // changes to the live collection.
            foreach (var par in new List<KeyValuePair<Control, GanchoHitTest>>(_ganchosHijos))
            {
                par.Key.HandleCreated -= Hijo_HandleCreated;
                par.Key.ControlAdded -= Contenedor_ControlAdded;
                par.Key.ControlRemoved -= Contenedor_ControlRemoved;

                if (soltarGanchos && par.Value != null && par.Value.Handle != IntPtr.Zero)
                    par.Value.ReleaseHandle();
            }

            _ganchosHijos.Clear();

            if (soltarGanchos && _ganchoForm != null && _ganchoForm.Handle != IntPtr.Zero)
                _ganchoForm.ReleaseHandle();

            _ganchoForm = null;
        }

        #endregion
    }
}
