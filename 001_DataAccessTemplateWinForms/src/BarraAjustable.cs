using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DataAccessTemplate.WinForms
{
    /// <summary>
    /// Hace fluida una barra de herramientas (keybar/toolbar):
    /// los rótulos se adaptan a su texto y, si el ancho de la
    /// ventana no da para todo, los botones NO se deslizan: los rótulos se
    /// acortan con elipsis y, si aun así falta sitio, el rótulo designado
    /// se recorta más hasta que la barra entra completa.
    /// </summary>
    public sealed class BarraAjustable
    {
        /// <summary>
        /// _inicio and _recortable may be null; _barra is checked in Configurar and is never null.
        /// </summary>
        private readonly Control _barra;
        private readonly Control _inicio;
        private readonly Label _recortable;
        private readonly List<Control> _controles;
        private bool _acomodando;

        public int MargenInicial { get; set; } = 10;
        public int Padding { get; set; } = 8;
        public int Separacion { get; set; } = 2;
        public int MinimoRecortable { get; set; } = 80;

        private BarraAjustable(Control barra, Control inicio, Label recortable,
                               Control[] controles)
        {
            _barra = barra;
            _inicio = inicio;
            _recortable = recortable;
            // A null controles array leaves an empty list, so the loops still run but nothing is
            // laid out.
            _controles = new List<Control>(controles ?? new Control[0]);
        }

        /// <summary>
        /// Enlaza la barra y deja todo configurado.
        /// barra: panel de herramientas; inicio: última cabecera fija (p.ej. keybar);
        /// recortable: rótulo que se acorta si falta sitio;
        /// controles: cabeceras y rótulos, de izquierda a derecha.
        /// </summary>
        public static BarraAjustable Configurar(Control barra, Control inicio,
                                                Label recortable,
                                                params Control[] controles)
        {
            if (barra == null) throw new ArgumentNullException(nameof(barra));

            var b = new BarraAjustable(barra, inicio, recortable, controles);

            foreach (Control c in b._controles)
            {
                if (c == null) continue;

                // Rótulo: ancho según su texto + acortar con elipsis si falta.
                if (c is Label lbl)
                {
                    lbl.AutoSize = false;     // el ancho lo fija la barra
                    lbl.AutoEllipsis = true;  // "..." al acortarse
                    // Any text change re-measures the label, because its natural width comes from
                    // its text.
                    lbl.TextChanged += (s, e) => b.Acomodar();
                }
                c.VisibleChanged += (s, e) => b.Acomodar();
            }

            barra.Resize += (s, e) => b.Acomodar();

            // Controles anclados a la derecha (p.ej. cabecera "Filas")
            // también cuentan al repartir el espacio.
            foreach (Control anclado in barra.Controls)
            {
                // Only visibility changes are hooked here, so moving or resizing these
                // right-anchored controls does not re-run the layout.
                if ((anclado.Anchor & AnchorStyles.Right) == AnchorStyles.Right
                    && !b._controles.Contains(anclado))
                    anclado.VisibleChanged += (s, e) => b.Acomodar();
            }

            b.Acomodar();
            return b;
        }

        public void Acomodar()
        {
            // Events raised while laying out can call back into this method, and the flag turns
            // that nested call into a no-op.
            if (_acomodando || _barra.IsDisposed) return;
            _acomodando = true;

            try
            {
                int alto = _barra.ClientSize.Height;
                // Layout starts at the right edge of _inicio plus MargenInicial, or at
                // MargenInicial alone when _inicio is null.
                int x = (_inicio?.Right ?? 0) + MargenInicial;
                int finDisponible = _barra.ClientSize.Width;

                // Lo anclado a la derecha (p.ej. "Filas") reserva el fondo.
                foreach (Control c in _barra.Controls)
                {
                    if (!c.Visible || _controles.Contains(c)) continue;
                    if ((c.Anchor & AnchorStyles.Right) != AnchorStyles.Right) continue;
                    // The usable end is the Left of the leftmost visible right-anchored control
                    // that is not in the list, then less Separacion.
                    if (c.Left < finDisponible) finDisponible = c.Left;
                }
                finDisponible -= Separacion;

                // Ancho natural de cada control visible (un rótulo con texto).
                var anchos = new Dictionary<Control, int>();
                int naturalTotal = 0;
                foreach (Control c in _controles)
                {
                    // Hidden controls and labels with empty text take no slot and no separation.
                    if (c == null || !Visible(c)) continue;
                    int nat = c is Label l ? AnchoTexto(l) : c.Width;
                    anchos[c] = nat;
                    // Every slot counts a trailing Separacion, the last one included.
                    naturalTotal += nat + Separacion;
                }

                // Si no cabe todo, recortar el rótulo marcado (la barra no
                // se desliza ni crece).
                int exceso = (x + naturalTotal) - finDisponible;
                // Only the designated label shrinks. When it is hidden, empty or not in the list,
                // the others keep their natural width and the clamp below clips them.
                if (exceso > 0 && _recortable != null
                    && anchos.ContainsKey(_recortable))
                {
                    anchos[_recortable] = Math.Max(
                        Math.Min(MinimoRecortable, anchos[_recortable]), anchos[_recortable] - exceso);
                }

                _barra.SuspendLayout();
                try
                {
                    foreach (Control c in _controles)
                    {
                        if (c == null || !anchos.TryGetValue(c, out int w))
                            continue;
                        // Each width is clipped to the space left before finDisponible. Once that
                        // space is used up, later controls get width 0 rather than a negative
                        // width.
                        w = Math.Max(0, Math.Min(w, finDisponible - x));
                        c.SetBounds(x, 0, w, alto);
                        x += w + Separacion;
                    }
                }
                finally
                {
                    // The bounds were set explicitly, so no layout pass is forced now.
                    _barra.ResumeLayout(false);
                }
            }
            finally
            {
                _acomodando = false;
            }
        }

        private static bool Visible(Control c)
        {
            if (!c.Visible) return false;
            return !(c is Label l) || !string.IsNullOrEmpty(l.Text);
        }

        private int AnchoTexto(Label lbl)
        {
            Size s = TextRenderer.MeasureText(lbl.Text ?? "", lbl.Font,
                                              Size.Empty,
                                              TextFormatFlags.SingleLine
                                              | TextFormatFlags.NoPadding);
            // NoPadding measures the bare text, and Padding is added on both sides: with the
            // default 8, a 60-pixel text becomes 76.
            return s.Width + Padding * 2;
        }
    }
}
