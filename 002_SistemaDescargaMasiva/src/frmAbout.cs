/*
 * Fills an about dialog at load with the running assembly's version, the executable's last-write
 * time, a license serial and the machine name. It lets the user copy those, plus OS and
 * install-path details, to the clipboard. DatosSoporte reads back the label texts set by
 * frmAbout_Load, so the copied text includes any fallback values. The borderless form draws its
 * own border, closes on Escape or the close button, and is dragged by pressing the mouse on the
 * form or its header.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SistemaDescargaMasiva
{
    public partial class frmAbout : Form
    {
        mdlAlreRo mldDM = new mdlAlreRo();

        public frmAbout() { InitializeComponent(); }

        // Usa el .exe, así que cada publicación muestra su propia versión y
        // "Compilada el".
        private void frmAbout_Load(object sender, EventArgs e)
        {
            lblVersion.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Fecha de la compilación = última escritura del .exe publicado
            try
            {
                // If reading the file time throws, the label is emptied, so the support text then
                // carries a blank line in that position.
                DateTime dtBuild = System.IO.File.GetLastWriteTime(Application.ExecutablePath);
                lblCompilacion.Text = "Compilada el " + dtBuild.ToString("dd/MM/yyyy HH:mm");
            }
            catch { lblCompilacion.Text = ""; }

            // Serial y equipo: se muestran igual para que el cliente pueda informarlos
            try { lblSerial.Text = Licencia.getSerialNumber(); } catch { lblSerial.Text = "-"; }
            lblEquipo.Text = Environment.MachineName;
        }

        // Texto para pegar a soporte (correo o mensaje)
        private string DatosSoporte()
        {
            // Builds six lines joined by Environment.NewLine; the Windows line ends in " (64
            // bits)" or " (32 bits)" according to Environment.Is64BitOperatingSystem.
            return "ImportaXML " + lblVersion.Text + Environment.NewLine +
                   lblCompilacion.Text + Environment.NewLine +
                   "Serial: " + lblSerial.Text + Environment.NewLine +
                   "Equipo: " + lblEquipo.Text + Environment.NewLine +
                   "Windows: " + Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " (64 bits)" : " (32 bits)") + Environment.NewLine +
                   "Instalado en: " + Application.StartupPath;
        }

        private void cmdCopiar_Click(object sender, EventArgs e)
        {
            try
            {
                // A clipboard failure lands in the catch and is reported with the exception
                // message instead of the success notice.
                Clipboard.SetText(DatosSoporte());
                mldDM.Message(1, "Datos copiados. Pégalos en tu correo o mensaje a soporte.", 3);
            }
            catch (Exception ex) { mldDM.Message(3, "No se pudo copiar: " + ex.Message, 10); }
        }

        private void btnOK_Click(object sender, EventArgs e) { this.Close(); }

        private void frmAbout_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set on the form, so Escape reaches this handler even when a child
            // control has focus.
            if (e.KeyCode == Keys.Escape) this.Close();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Needed because FormBorderStyle is None; the one-pixel line is drawn over the client
            // rectangle after the base paint.
            ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, System.Drawing.Color.FromArgb(39, 57, 83), ButtonBorderStyle.Solid);
        }

        [DllImport("user32.DLL", EntryPoint = "ReleaseCapture")]
        private static extern void ReleaseCapture();
        [DllImport("user32.DLL", EntryPoint = "SendMessage")]
        private static extern void SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        private void frmAbout_MouseDown(object sender, MouseEventArgs e)
        {
            // Releasing the mouse capture first lets the WM_SYSCOMMAND move request take over the
            // drag. This handler is wired to the form, the header panel and both header labels.
            ReleaseCapture();
            SendMessage(this.Handle, 0x112, 0xf012, 0);
        }

        private void linkPag_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The link text is handed to the shell as the target, and failures are swallowed so
            // the dialog stays open.
            try { Process.Start(linkPag.Text); } catch { }
        }

        private void linkCorreo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try { Process.Start("mailto:" + linkCorreo.Text); } catch { }
        }
    }
}
