/*
 * Shows a borderless dialog that saves the user's name and email and asks a licensing web service
 * to request, activate or pay for a license. The license is either for the whole installation or,
 * when IdPerfil is above zero, for one profile's RFC. Load fills the fields from the Datos table.
 * The request button saves the fields and sends a request, and the activate button stores the
 * returned license string, through Licencia for the software or encrypted in Perfiles.Cadena for
 * an RFC. The payment button sends a random token and then opens a page carrying it, and the
 * server's short text reply decides which message each handler shows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using DataAccessTemplate.WinForms;

namespace SistemaDescargaMasiva
{
    public class frmActivarSW : Form
    {
        /// <summary>
        /// Zero selects the installation-wide license; any other value is a key into Perfiles whose
        /// RFC is requested or activated instead. Load reads it to set the title, and both button
        /// handlers read it to choose the server script and the query parameters.
        /// </summary>
        public int IdPerfil;
        public bool DescargaRealizada;
        public int IdDescarga;
        /// <summary>
        /// Created in Load from the title strip, the panel and the title label, with a fixed size
        /// and maximizing turned off.
        /// </summary>
        private VentanaSinBorde _ventana;

        private System.ComponentModel.IContainer components;
        private Button cmdCerrar;
        private Label label2;
        private Button btnSolicitar;
        private Button btnActivar;
        private Label lblTitulo;
        private Panel panel1;
        private TextBox txtNombre;
        private Label label3;
        private Label label1;
        private TextBox txtEmail;
        private Label label5;
        private Label lblAlerta;
        private Timer timer1;
        private Button btnPago;

        [System.Runtime.InteropServices.DllImport("user32.DLL", EntryPoint = "ReleaseCapture")]
        private static extern void ReleaseCapture();

        [System.Runtime.InteropServices.DllImport("user32.DLL", EntryPoint = "SendMessage")]
        private static extern void SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Shows every status message on this form; as used here, a first argument of 1 follows
        /// success, 2 marks license-state notices and 3 marks errors.
        /// </summary>
        mdlAlreRo mldDM = new mdlAlreRo();

        public string RFC = "";

        public frmActivarSW()
        {
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Outlines the borderless form with a solid line in the same color as the title strip,
            // since the form has no system frame.
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.FromArgb(39, 57, 83), ButtonBorderStyle.Solid);
        }

        /// <summary>
        /// Returns true only when the whole input is covered by matches of the pattern; an input
        /// with no match at all fails at the first test.
        /// </summary>
        private bool validarcorreo(string email)
        {
            bool bln = false;
            string pattern = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
            if (System.Text.RegularExpressions.Regex.IsMatch(email, pattern))
            {
                if (System.Text.RegularExpressions.Regex.Replace(email, pattern, String.Empty).Length == 0)
                {
                    bln = true;
                }
                else
                {
                    bln = false;
                }
            }
            else
            {
                bln = false;
            }
            return bln;
        }

        private void frmActivarSW_Load(object sender, EventArgs e)
        {
            _ventana = new VentanaSinBorde(this, label2, panel1, lblTitulo)
            {
                ConservarTamano = true,
                PermitirRedimensionar = false,
                PermitirMaximizar = false
            };
            // Starts the window helper before the database read, so the custom title strip works
            // even if the query below fails.
            _ventana.Iniciar(abrirMaximizada: false);
            try
            {
                timer1.Start();
                // Reads the row stored under key 0. A name other than the placeholder 'Nuevo'
                // switches the form to renewal: the request button hides and the payment button
                // takes its position.
                Dictionary<long, List<string>> dicrEmail = ConexionBD.consulta("Select Nombre, Correo From Datos");
                if (dicrEmail.Count > 0)
                {
                    txtNombre.Text = dicrEmail[0][0];
                    txtEmail.Text = dicrEmail[0][1];
                    if (dicrEmail[0][0] != "Nuevo")
                    {
                        lblTitulo.Text = "Renovar Licencia";
                        btnPago.Visible = true;
                        btnSolicitar.Visible = false;
                        btnPago.Location = btnSolicitar.Location;
                    }
                }
            }
            catch { }
            // Any query error above is swallowed and leaves the fields empty. A profile title set
            // here replaces the renewal title.
            if (IdPerfil > 0)
            {
                lblTitulo.Text = "Activar RFC";
            }
            try
            {
                // Enables the request button only when both fields have text; nothing in this form
                // ever sets Enabled back to false.
                if (txtEmail.Text.Length > 0 && txtNombre.Text.Length > 0)
                {
                    btnSolicitar.Enabled = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Asks the server to activate this machine's serial and acts on the short reply; a reply
        /// of '0' triggers a registration request followed by a single retry. Called from
        /// btnSolicitar_Click after the name and email are saved, so it reads the new values from
        /// Datos.
        /// </summary>
        public void activarLicencia()
        {
            string meSerial = Licencia.getSerialNumber();
            string strContenido = "licencia_software_prueba.php?activar=1&serial=" + Licencia.P(meSerial) +
                            "&nombrepc=" + Licencia.P(Licencia.getMachineName());
            try
            {
                string responseFromServer = Licencia.getContenidoWeb(strContenido);
                // A reply of '1' ends here with nothing stored or shown. Replies longer than ten
                // characters are saved as license strings under the serial, and other short
                // replies apart from '0' are ignored.
                if (responseFromServer != "1")
                {
                    if (responseFromServer.Length > 10)
                    {
                        Licencia.GuardarCadenaLicencia(meSerial, responseFromServer);
                    }
                    else if (responseFromServer == "0")
                    {
                        // With '0', the stored name and email are sent as a new request and
                        // activation is retried once. An invalid stored email ends the method here
                        // without any message.
                        string cliente = ConexionBD.GetValue("Select Nombre from Datos where Id = 1");
                        string correo = ConexionBD.GetValue("Select Correo from Datos where Id = 1");
                        if (!validarcorreo(correo)) { return; }
                        try
                        {
                            string strNuevoRnC = "licencia_software_prueba.php?solicitar=1&serial=" + Licencia.P(meSerial) +
                               "&cliente=" + Licencia.P(cliente) + "&correo=" + Licencia.P(correo) + "&nombrepc=" +
                               Licencia.P(Licencia.getMachineName());
                            Licencia.getContenidoWeb(strNuevoRnC);
                        }
                        catch { }
                        strContenido = "licencia_software_prueba.php?activar=1&serial=" + Licencia.P(meSerial) +
                                       "&nombrepc=" + Licencia.P(Licencia.getMachineName());
                        try
                        {
                            responseFromServer = Licencia.getContenidoWeb(strContenido);
                            // On the retry only '2' produces a notice; '3' and '0' stay silent,
                            // and a long reply that GuardarCadenaLicencia rejects reports an
                            // error.
                            switch (responseFromServer)
                            {
                                case "2":
                                    mldDM.Message(2, "Su licencia para este Software ha vencido", 20);
                                    break;
                                case "3":
                                    break;
                                case "0":
                                    break;
                                default:
                                    if (responseFromServer.Length > 10 && !Licencia.GuardarCadenaLicencia(meSerial, responseFromServer))
                                    {
                                        mldDM.Message(3, "Error al consultar licencia del software", 10);
                                    }
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            mldDM.Message(3, "Error: " + ex.Message, 10);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                mldDM.Message(3, "Error: " + ex.Message, 10);
            }
        }

        /// <summary>
        /// Saves the fields, runs activarLicencia, then sends a request either for the installation
        /// (IdPerfil 0) or for the profile's RFC. An invalid email returns before anything is saved
        /// or sent.
        /// </summary>
        private void btnSolicitar_Click(object sender, EventArgs e)
        {
            try
            {
                if (!validarcorreo(mdlAlreRo.ACad(txtEmail.Text)))
                {
                    mldDM.Message(3, "Error: Correo no valido.", 10);
                    return;
                }
                if (txtNombre.Text.Length > 0 && txtEmail.Text.Length > 0)
                {
                    // The update has no WHERE clause, so every row of Datos receives the new name
                    // and email. Errors here are swallowed and the flow still continues to
                    // activation.
                    ConexionBD.ejecutaConsulta("Update Datos Set Nombre='"+
                        mdlAlreRo.Sql(txtNombre.Text) +"', Correo='"+
                        mdlAlreRo.Sql(txtEmail.Text) +"'");
                }
            }
            catch { }
            activarLicencia();
            string meSerial = Licencia.getSerialNumber();
            ConexionBD.Ini();
            if (IdPerfil == 0)
            {
                string cliente = ConexionBD.GetValue("Select Nombre from Datos where Id = 1");
                string correo = ConexionBD.GetValue("Select Correo from Datos where Id = 1");

                // Placeholder names and blank values mean no user is registered, so no request is
                // sent.
                if (cliente == "Nuevo"|| cliente == "NuevoSistemaSinNombre" || cliente == "" || correo == "")
                {
                    mldDM.Message(3, "Error: Debes registrar un correo para poder activar el software. Da clic en el botón con un engranaje.", 10);
                    return;
                }

                try
                {
                    string strNuevoRnC = "licencia_software_prueba.php?solicitar=1&serial=" + Licencia.P(meSerial) +
                        "&cliente=" + Licencia.P(cliente) + "&correo=" + Licencia.P(correo) + "&nombrepc=" +
                        Licencia.P(Licencia.getMachineName());
                    Licencia.getContenidoWeb(strNuevoRnC);
                    // Closes this dialog first, then exits the whole application once the message
                    // is acknowledged.
                    Close();
                    if (MessageBox.Show("El sistema se cerrará para completar su registro, cunado esto pase. Podra abrirlo nuevamente" +
                        " y disfrutar de ImportaXML", "Mensaje", MessageBoxButtons.OK) == DialogResult.OK)
                    {
                        Application.Exit();
                    }
                }
                catch (Exception ex)
                {
                    mldDM.Message(3, "Error: " + ex.Message, 10);
                }
            }
            else
            {
                // The RFC path reads the profile's RFC and sends a request; any server reply
                // counts as accepted, and only an exception shows an error.
                string rfc = ConexionBD.GetValue("Select RFC from Perfiles where IdPerfil = " + IdPerfil);
                string strContenido = "licencia_rfc.php?solicitar=1&serial=" + Licencia.P(meSerial) +
                    "&rfc=" + Licencia.P(rfc) +
                    "&id_perfil=" + IdPerfil;
                try
                {
                    Licencia.getContenidoWeb(strContenido);
                    mldDM.Message(1, "Se ha solicitado la activación del RFC " + rfc, 10);
                }
                catch (Exception ex)
                {
                    mldDM.Message(3, "Error: " + ex.Message, 10);
                }
            }
        }

        private void cmdCerrar_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Asks the server to activate either the installation or the profile's RFC. Only a
        /// recognized success sets DialogResult.OK and closes the form; every other outcome leaves
        /// the dialog open with a message.
        /// </summary>
        private void btnActivar_Click(object sender, EventArgs e)
        {
            string meSerial = Licencia.getSerialNumber();
            ConexionBD.Ini();
            if (IdPerfil == 0)
            {
                string strContenido = "licencia_software_prueba.php?activar=1&serial=" + Licencia.P(meSerial) +
                        "&nombrepc=" + Licencia.P(Licencia.getMachineName());
                try
                {
                    string responseFromServer = Licencia.getContenidoWeb(strContenido);
                    switch (responseFromServer)
                    {
                        case "2":
                            mldDM.Message(2, "Su licencia para este Software ha vencido", 20);
                            break;
                        case "3":
                            mldDM.Message(2, "No se encuentra activa la licencia para este Software", 20);
                            break;
                        case "0":
                            mldDM.Message(2, "No se ha registrado ninguna licencia para este Software", 20);
                            break;
                        default:
                            // '1' counts as success without saving anything, because the || skips
                            // the call. Any other reply goes to GuardarCadenaLicencia and succeeds
                            // only if that returns true.
                            if (responseFromServer == "1" || Licencia.GuardarCadenaLicencia(meSerial, responseFromServer))
                            {
                                mldDM.Message(1, "Se ha activado correctamente la licencia para este Software", 10);
                                this.DialogResult = DialogResult.OK;
                                Close();
                            }
                            else
                            {
                                mldDM.Message(3, "Error al consultar licencia del software", 10);
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    mldDM.Message(3, "Error: " + ex.Message, 10);
                }
            }
            else
            {
                string rfc = ConexionBD.GetValue("Select RFC from Perfiles where IdPerfil = " + IdPerfil);
                string strContenido = "licencia_rfc.php?activar=1&serial=" + Licencia.P(meSerial) +
                        "&rfc=" + Licencia.P(rfc) +
                        "&id_perfil=" + IdPerfil;
                try
                {
                    string responseFromServer = Licencia.getContenidoWeb(strContenido);
                    switch (responseFromServer)
                    {
                        case "2":
                            mldDM.Message(2, "Su licencia para  el RFC " + rfc + " ha vencido", 20);
                            break;
                        case "3":
                            mldDM.Message(2, "No se encuentra activa la licencia para el RFC " + rfc + " ", 20);
                            break;
                        case "0":
                            mldDM.Message(2, "No se ha registrado ninguna licencia para el RFC " + rfc + " ", 20);
                            break;
                        // '-1' is handled only on this RFC path, not on the installation path.
                        case "-1":
                            mldDM.Message(2, "No se ha registrado ninguna licencia para este software", 20);
                            break;
                        default:
                            try
                            {
                                string strFVen = "";
                                // 'Gratis' is stored as is. Any other reply must parse as a date
                                // through Licencia.TryParseFecha; otherwise the FormatException
                                // lands in the catch below and only the generic RFC error appears.
                                if (responseFromServer == "Gratis")
                                {
                                    strFVen = "Gratis";
                                }
                                else
                                {
                                    DateTime fVen;
                                    if (!Licencia.TryParseFecha(responseFromServer, out fVen))
                                        throw new FormatException("Respuesta no reconocida: " + responseFromServer);
                                    // ToShortDateString follows the current culture, so the stored
                                    // date text depends on the machine's regional settings.
                                    strFVen = fVen.ToShortDateString();
                                }
                                // Example: serial S1, profile 3, reply 'Gratis' and RFC R1 give
                                // 'S1:3:Gratis:R1' before Encriptar. The result overwrites Cadena
                                // for that profile only.
                                strFVen = mdlAlreRo.Encriptar(meSerial + ":" + IdPerfil + ":" + strFVen + ":" + rfc);
                                ConexionBD.ejecutaConsulta("update Perfiles set Cadena = '" + strFVen +
                                    "'  where IdPerfil = " + IdPerfil);
                                mldDM.Message(1, "Se ha activado correctamente la licencia para el RFC " + rfc, 10);
                                this.DialogResult = DialogResult.OK;
                                Close();
                            }
                            catch (Exception)
                            {
                                mldDM.Message(3, "Error al consultar licencia del RFC", 10);
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    mldDM.Message(3, "Error: " + ex.Message, 10);
                }
            }
        }

        /// <summary>
        /// Applies the same enabling rule as Load and txtNombre_TextChanged, re-checked on each
        /// keystroke.
        /// </summary>
        private void txtEmail_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (txtEmail.Text.Length > 0 && txtNombre.Text.Length > 0)
                {
                    btnSolicitar.Enabled = true;
                }
            }
            catch { }
        }

        private void txtNombre_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (txtEmail.Text.Length > 0 && txtNombre.Text.Length > 0)
                {
                    btnSolicitar.Enabled = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs every 1000 ms once Load starts the timer, flipping the alert label between red and
        /// white so that it blinks.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                if (lblAlerta.ForeColor == Color.Red) 
                {
                    lblAlerta.ForeColor = Color.White;
                }
                else
                {
                    lblAlerta.ForeColor = Color.Red;
                }
            }
            catch { }
        }

        /// <summary>
        /// Stops the timer so that no tick runs while the form is being closed.
        /// </summary>
        private void frmActivarSW_FormClosing(object sender, FormClosingEventArgs e)
        {
            timer1.Stop();
        }

        /// <summary>
        /// Sends the serial, the name, the email and a fresh random token to the payment script. On
        /// a reply of '1' it hands an address containing the token to the shell.
        /// </summary>
        private void btnPago_Click(object sender, EventArgs e)
        {
            try
            {
                string url = "https://www.importaxml.example/";
                // Indexing key 0 throws when Datos has no rows; the catch below logs that and
                // shows a connection message.
                Dictionary<long, List<string>> dicrEmail = ConexionBD.consulta("Select Nombre, Correo From Datos");
                string cliente = dicrEmail[0][0];
                string correo = dicrEmail[0][1];
                string meSerial = Licencia.getSerialNumber();
                // The same 50-character token goes to the server and, after a '1' reply, into the
                // opened address.
                string cadena_pago = getCadenaRandom(50);
                string strContenido = "dxml_pagos.php?serial=" + Licencia.P(meSerial) +
                    "&nombre=" + Licencia.P(cliente) + "&correo=" + Licencia.P(correo) + 
                    "&cadena_pago=" + cadena_pago;
                string responseFromServer = Licencia.getContenidoWeb(strContenido);
                if (responseFromServer.Equals("1"))
                {
                    System.Diagnostics.Process.Start(url + "val.php?" + cadena_pago + "=");
                }
                else
                {
                    mldDM.Message(2, "Error al generar Enlace", 20);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("btnPago", ex);
                mldDM.Message(3, "No se pudo generar el enlace de pago. Revise su conexión a Internet.", 10);
            }

        }
        /// <summary>
        /// Builds a string of exactly 'ancho' characters from the 62 letters and digits, using one
        /// cryptographic random byte per attempt.
        /// </summary>
        private static string getCadenaRandom(int ancho)
        {
            StringBuilder res = new StringBuilder();
            const string valid = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            using (RandomNumberGenerator rnd = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[1];
                while (res.Length < ancho)
                {
                    rnd.GetBytes(buffer);
                    // 248 is 4 × 62, the largest multiple of the alphabet size that fits in a
                    // byte. Dropping bytes 248 to 255 gives each character exactly four byte
                    // values. Example: byte 70 gives 70 % 62 = 8, which is the character '8',
                    // while byte 250 is drawn again.
                    if (buffer[0] >= 248) continue;
                    res.Append(valid[buffer[0] % valid.Length]);
                }
            }
            return res.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            // timer1 was created with components, so it is disposed here together with the
            // container.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the borderless 300 × 300 layout and wires the handlers. btnActivar and btnPago
        /// start hidden, and Load is the only place here that shows btnPago.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            cmdCerrar = new Button();
            label2 = new Label();
            btnSolicitar = new Button();
            btnActivar = new Button();
            lblTitulo = new Label();
            panel1 = new Panel();
            txtNombre = new TextBox();
            label3 = new Label();
            label1 = new Label();
            txtEmail = new TextBox();
            label5 = new Label();
            lblAlerta = new Label();
            timer1 = new Timer(components);
            btnPago = new Button();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // cmdCerrar
            // 
            cmdCerrar.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            cmdCerrar.BackColor = Color.Maroon;
            cmdCerrar.FlatAppearance.BorderSize = 0;
            cmdCerrar.FlatStyle = FlatStyle.Flat;
            cmdCerrar.Font = new Font("Webdings", 18F);
            cmdCerrar.ForeColor = Color.White;
            cmdCerrar.Location = new Point(260, 0);
            cmdCerrar.Margin = new Padding(0);
            cmdCerrar.Name = "cmdCerrar";
            cmdCerrar.Size = new Size(40, 40);
            cmdCerrar.TabIndex = 41;
            cmdCerrar.Text = "r";
            cmdCerrar.UseVisualStyleBackColor = false;
            cmdCerrar.Click += new EventHandler(cmdCerrar_Click);
            // 
            // label2
            // 
            label2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            label2.BackColor = Color.FromArgb(39, 57, 83);
            label2.Font = new Font("Times New Roman", 15.75F, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Point, 0);
            label2.ForeColor = Color.White;
            label2.Location = new Point(0, 0);
            label2.Margin = new Padding(0);
            label2.Name = "label2";
            label2.Size = new Size(300, 40);
            label2.TabIndex = 40;
            // 
            // btnSolicitar
            // 
            btnSolicitar.BackColor = Color.FromArgb(47, 77, 117);
            btnSolicitar.FlatAppearance.BorderSize = 0;
            btnSolicitar.FlatStyle = FlatStyle.Flat;
            btnSolicitar.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            btnSolicitar.ForeColor = SystemColors.ButtonFace;
            btnSolicitar.Location = new Point(50, 225);
            btnSolicitar.Name = "btnSolicitar";
            btnSolicitar.Size = new Size(200, 50);
            btnSolicitar.TabIndex = 48;
            btnSolicitar.Text = "Solicitar activación";
            btnSolicitar.UseVisualStyleBackColor = false;
            btnSolicitar.Click += new EventHandler(btnSolicitar_Click);
            // 
            // btnActivar
            // 
            btnActivar.BackColor = Color.FromArgb(38, 56, 89);
            btnActivar.FlatAppearance.BorderSize = 0;
            btnActivar.FlatStyle = FlatStyle.Flat;
            btnActivar.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            btnActivar.ForeColor = SystemColors.ButtonFace;
            btnActivar.Location = new Point(260, 215);
            btnActivar.Name = "btnActivar";
            btnActivar.Size = new Size(207, 60);
            btnActivar.TabIndex = 49;
            btnActivar.Text = "Activar";
            btnActivar.UseVisualStyleBackColor = false;
            btnActivar.Visible = false;
            btnActivar.Click += new EventHandler(btnActivar_Click);
            // 
            // lblTitulo
            // 
            lblTitulo.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblTitulo.ForeColor = SystemColors.ButtonFace;
            lblTitulo.Location = new Point(0, 0);
            lblTitulo.Name = "lblTitulo";
            lblTitulo.Size = new Size(175, 40);
            lblTitulo.TabIndex = 42;
            lblTitulo.Text = "Activar Software";
            lblTitulo.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            panel1.BackColor = Color.FromArgb(26, 37, 55);
            panel1.Controls.Add(lblTitulo);
            panel1.Location = new Point(0, 0);
            panel1.Margin = new Padding(0);
            panel1.Name = "panel1";
            panel1.Size = new Size(175, 40);
            panel1.TabIndex = 405;
            // 
            // txtNombre
            // 
            txtNombre.BackColor = Color.FromArgb(205, 218, 234);
            txtNombre.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtNombre.Location = new Point(20, 70);
            txtNombre.Multiline = true;
            txtNombre.Name = "txtNombre";
            txtNombre.Size = new Size(250, 30);
            txtNombre.TabIndex = 410;
            txtNombre.TextChanged += new EventHandler(txtNombre_TextChanged);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.BackColor = Color.Transparent;
            label3.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label3.ForeColor = Color.Black;
            label3.Location = new Point(20, 50);
            label3.Name = "label3";
            label3.Size = new Size(56, 16);
            label3.TabIndex = 409;
            label3.Text = "Nombre";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label1.ForeColor = Color.Black;
            label1.Location = new Point(75, 110);
            label1.Name = "label1";
            label1.Size = new Size(219, 13);
            label1.TabIndex = 408;
            label1.Text = "* Nota: los correos deben ir separados por ,";
            // 
            // txtEmail
            // 
            txtEmail.BackColor = Color.FromArgb(205, 218, 234);
            txtEmail.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtEmail.Location = new Point(20, 130);
            txtEmail.Margin = new Padding(0);
            txtEmail.Multiline = true;
            txtEmail.Name = "txtEmail";
            txtEmail.Size = new Size(250, 30);
            txtEmail.TabIndex = 407;
            txtEmail.TextChanged += new EventHandler(txtEmail_TextChanged);
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.BackColor = Color.Transparent;
            label5.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label5.ForeColor = Color.Black;
            label5.Location = new Point(20, 110);
            label5.Name = "label5";
            label5.Size = new Size(51, 16);
            label5.TabIndex = 406;
            label5.Text = "Correo";
            // 
            // lblAlerta
            // 
            lblAlerta.AutoSize = true;
            lblAlerta.Font = new Font("Tahoma", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblAlerta.ForeColor = Color.Red;
            lblAlerta.Location = new Point(20, 180);
            lblAlerta.Name = "lblAlerta";
            lblAlerta.Size = new Size(238, 28);
            lblAlerta.TabIndex = 411;
            lblAlerta.Text = "* Nota: Los campos Nombre y Correo \r\nson obligatorios.";
            // 
            // timer1
            // 
            timer1.Interval = 1000;
            timer1.Tick += new EventHandler(timer1_Tick);
            // 
            // btnPago
            // 
            btnPago.BackColor = Color.FromArgb(47, 77, 117);
            btnPago.FlatAppearance.BorderSize = 0;
            btnPago.FlatStyle = FlatStyle.Flat;
            btnPago.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            btnPago.ForeColor = SystemColors.ButtonFace;
            btnPago.Location = new Point(50, 281);
            btnPago.Name = "btnPago";
            btnPago.Size = new Size(200, 50);
            btnPago.TabIndex = 412;
            btnPago.Text = "Renovar Licencia";
            btnPago.UseVisualStyleBackColor = false;
            btnPago.Visible = false;
            btnPago.Click += new EventHandler(btnPago_Click);
            // 
            // frmActivarSW
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(232, 237, 246);
            ClientSize = new Size(300, 300);
            Controls.Add(btnPago);
            Controls.Add(lblAlerta);
            Controls.Add(txtNombre);
            Controls.Add(label3);
            Controls.Add(label1);
            Controls.Add(txtEmail);
            Controls.Add(label5);
            Controls.Add(panel1);
            Controls.Add(btnActivar);
            Controls.Add(btnSolicitar);
            Controls.Add(cmdCerrar);
            Controls.Add(label2);
            FormBorderStyle = FormBorderStyle.None;
            Name = "frmActivarSW";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "frmAgregarFormula";
            FormClosing += new FormClosingEventHandler(frmActivarSW_FormClosing);
            Load += new EventHandler(frmActivarSW_Load);
            panel1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
