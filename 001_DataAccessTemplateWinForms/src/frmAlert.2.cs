using System;
using System.Drawing;
using System.Windows.Forms;

namespace DataAccessTemplate.WinForms
{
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
