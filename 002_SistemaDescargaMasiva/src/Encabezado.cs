using System;
using System.Drawing;
using System.Windows.Forms;

namespace SistemaDescargaMasiva
{
    /// <summary>
    /// Partes comunes de las ventanas hechas en código (frmPerfiles, frmUtilerias, frmResultados,
    /// frmVisorXML), con los colores de frmNuevaDescarga: la barra de título con su botón de cierre
    /// y los botones planos.
    /// </summary>
    internal static class Encabezado
    {
        /// <summary>Barra superior de la ventana, con el título a la izquierda y el botón que la cierra.</summary>
        public static Panel Crear(Form forma, string titulo, int anchoTitulo, int ancho, out Label lblTitle)
        {
            lblTitle = new Label
            {
                BackColor = Color.FromArgb(23, 34, 59),
                Font = new Font("Tahoma", 12F, FontStyle.Bold),
                ForeColor = Color.White,
                Location = new Point(0, 0),
                Name = "lblTitle",
                Padding = new Padding(8, 0, 0, 0),
                Size = new Size(anchoTitulo, 30),
                Text = titulo,
                TextAlign = ContentAlignment.MiddleLeft
            };
            var cmdCerrar = new Button
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                BackColor = Color.Maroon,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Webdings", 18F),
                ForeColor = Color.White,
                Location = new Point(ancho - 30, 0),
                Margin = new Padding(0),
                Name = "cmdCerrar",
                Size = new Size(30, 30),
                TabStop = false,
                Text = "r",
                UseVisualStyleBackColor = false
            };
            cmdCerrar.FlatAppearance.BorderSize = 0;
            cmdCerrar.Click += (s, e) => forma.Close();
            var pnlHeader = new Panel { BackColor = Color.FromArgb(39, 57, 83), Dock = DockStyle.Top, Name = "pnlHeader", Size = new Size(ancho, 30) };
            pnlHeader.Controls.Add(lblTitle);
            pnlHeader.Controls.Add(cmdCerrar);
            return pnlHeader;
        }

        /// <summary>Botón plano con el texto en Tahoma negrita, como btnDescargar.</summary>
        public static Button Boton(string texto, string nombre, Rectangle limites, Color fondo, EventHandler clic)
        {
            var boton = new Button
            {
                BackColor = fondo,
                Bounds = limites,
                Cursor = Cursors.Hand,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Tahoma", 9F, FontStyle.Bold),
                ForeColor = SystemColors.ButtonFace,
                Name = nombre,
                Text = texto,
                UseVisualStyleBackColor = false
            };
            boton.FlatAppearance.BorderSize = 0;
            boton.Click += clic;
            return boton;
        }
    }
}
