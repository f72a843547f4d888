/*
 * Builds a borderless modal dialog with a gray title bar, a message label and a centered row of
 * buttons. Preguntar shows it and returns the zero-based index of the clicked button, or -1 if the
 * dialog is dismissed through the close button or Escape. Each button's handler writes its index
 * into BotonPresionado before closing, so the caller reads it after ShowDialog returns.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DataAccessTemplate.WinForms
{
    public class frmQuestion : Form
    {
        /// <summary>
        /// Stays -1 unless a numbered button is clicked, so closing by any other route reports -1.
        /// </summary>
        public int BotonPresionado { get; private set; } = -1;

        public frmQuestion(string titulo, string mensaje, string[] botones)
        {
            FormBorderStyle = FormBorderStyle.None;
            ControlBox = false;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            BackColor = Color.FromArgb(235, 235, 235);
            Width = 420;
            // These are set before any child is created because the children read ClientSize,
            // which equals the full size here since the form has no border.
            Height = 210;

            // ===== BARRA SUPERIOR =====
            Panel pnlTop = new Panel
            {
                BackColor = Color.FromArgb(102, 106, 111),
                Location = new Point(0, 0),
                Size = new Size(ClientSize.Width, 30),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            Controls.Add(pnlTop);

            Label lblTitulo = new Label
            {
                Text = titulo,
                ForeColor = Color.White,
                Font = new Font("Roboto Condensed", 9.75f, FontStyle.Bold),
                Location = new Point(10, 0),
                Size = new Size(pnlTop.Width - 40, 30),
                TextAlign = ContentAlignment.MiddleLeft,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            pnlTop.Controls.Add(lblTitulo);

            Button btnClose = new Button
            {
                Text = "r",
                Font = new Font("Webdings", 12f),
                ForeColor = Color.White,
                BackColor = Color.Maroon,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand,
                Size = new Size(30, 30),
                Location = new Point(pnlTop.Width - 30, 0),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                Margin = new Padding(0),
                // Out of the tab order, so the focus starts on the first option and Enter gives 0.
                TabStop = false,
                UseVisualStyleBackColor = false
            };
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.Click += (s, e) =>
            {
                BotonPresionado = -1;
                DialogResult = DialogResult.Cancel;
                Close();
            };
            pnlTop.Controls.Add(btnClose);
            // With CancelButton set, Escape clicks this button and therefore also yields -1.
            CancelButton = btnClose;

            // ===== MENSAJE =====
            Label lblMensaje = new Label
            {
                Text = mensaje,
                Font = new Font("Roboto Condensed", 9f),
                Left = 20,
                Top = 40,
                Width = ClientSize.Width - 40,
                Height = 70,
                AutoSize = false,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            Controls.Add(lblMensaje);

            // ===== BOTONES CENTRADOS =====
            int anchoBoton = 100;
            int espacio = 10;
            // With three buttons: 3*100 + 2*10 = 320 wide, so xInicio = (420 - 320) / 2 = 50 and
            // the buttons start at x 50, 160 and 270.
            int totalAncho = (botones.Length * anchoBoton) + ((botones.Length - 1) * espacio);
            int xInicio = (ClientSize.Width - totalAncho) / 2;
            // 210 - 55 puts the buttons at y 155; at 32 high they end at 187, leaving a bottom
            // margin.
            int yBoton = ClientSize.Height - 55;

            for (int i = 0; i < botones.Length; i++)
            {
                // Copied into a local so each click lambda captures its own index; the for loop
                // variable is shared, and every handler would otherwise see botones.Length.
                int indice = i;

                Color colorFondo;
                // The first button is always dark blue; the last is maroon only when there are at
                // least two, so a single button stays blue.
                if (i == 0)
                    colorFondo = Color.FromArgb(20, 63, 120);          // Azul oscuro
                else if (i == botones.Length - 1 && botones.Length > 1)
                    colorFondo = Color.Maroon;                         // Maroon para Cancelar
                else
                    colorFondo = Color.FromArgb(102, 106, 111);        // Gris medio

                Button btn = new Button
                {
                    Text = botones[i],
                    Font = new Font("Roboto Condensed", 10f),
                    ForeColor = Color.White,
                    BackColor = colorFondo,
                    FlatStyle = FlatStyle.Flat,
                    Left = xInicio + (i * (anchoBoton + espacio)),
                    Top = yBoton,
                    Width = anchoBoton,
                    Height = 32,
                    Anchor = AnchorStyles.Bottom,
                    UseVisualStyleBackColor = false
                };
                btn.FlatAppearance.BorderSize = 0;

                btn.Click += (s, e) =>
                {
                    BotonPresionado = indice;
                    // Setting DialogResult before Close makes ShowDialog return OK for any
                    // numbered button.
                    DialogResult = DialogResult.OK;
                    Close();
                };

                Controls.Add(btn);

                // Botón afirmativo predeterminado: el primero (Aceptar)
                if (i == 0)
                    AcceptButton = btn;
            }

            Fuentes.Aplicar(this);
        }

        public static int Preguntar(string titulo, string mensaje, params string[] botones)
        {
            // A null or empty list falls back to one "Aceptar" button, which also keeps the width
            // calculation from going negative.
            if (botones == null || botones.Length == 0)
                botones = new[] { "Aceptar" };

            // BotonPresionado is read inside the using block, before the form is disposed.
            using (var f = new frmQuestion(titulo, mensaje, botones))
            {
                f.ShowDialog();
                return f.BotonPresionado;
            }
        }
    }
}
