/*
 * Runs a borderless dialog that requests a bulk CFDI download from the SAT web service for one
 * stored profile. On load it reads the profile's RFC into the receptor box. The download button
 * checks the profile and the software licence, copies certificate, password, RFCs, dates and
 * destination into static DescargaMasiva fields, inserts a Descargas row and starts a
 * BackgroundWorker. The worker authenticates, requests, polls and downloads packages, writing each
 * stage's status to that row. The fields Mensaje, TipoAlert and DescargaRealizada carry the
 * outcome, and the dialog closes with OK only after a completed download.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using DataAccessTemplate.WinForms;

namespace SistemaDescargaMasiva
{
    public class frmNuevaDescarga : Form
    {
        /// <summary>
        /// Read on Load and again on every click; a value of 0 or less makes the download button
        /// show a prompt and start nothing.
        /// </summary>
        public int IdPerfil = 0;
        /// <summary>
        /// Filled on Load from the Perfiles table; the radio handlers copy it into whichever RFC
        /// box belongs to the profile.
        /// </summary>
        public string RFC = "";

        /// <summary>
        /// Set by the worker and public, so both can be read after the dialog has closed.
        /// </summary>
        public string Mensaje = "";
        public bool DescargaRealizada = false;

        /// <summary>
        /// Set to 1 on success, 2 when packages are not ready yet and 3 on any exception; it stays
        /// 0 if the worker never reached one of those branches.
        /// </summary>
        public int TipoAlert = 0;
        /// <summary>
        /// Key of the Descargas row inserted before the worker starts; every later status update in
        /// iniciarProceso filters on it.
        /// </summary>
        public int IdDescarga = 0;
        mdlAlreRo mldDM = new mdlAlreRo();

        private VentanaSinBorde _ventana;

        private System.ComponentModel.IContainer components = null;
        private Panel pnlHeader;
        private Panel pnlTitle;
        private Label lblTitle;
        private Button cmdCerrar;
        private Label lblPeriodo;
        private Label label3;
        private DateTimePicker dtpFechaInicio;
        private Label label1;
        private DateTimePicker dtpFechaFin;
        private Panel sep1;
        private Label lblTipo;
        private RadioButton rdbRecibidas;
        private RadioButton rdbEmitidas;
        private Panel sep2;
        private Label lblRFCs;
        private Label label4;
        private TextBox txtRFCEmisor;
        private Label label5;
        private TextBox txtReceptor;
        private Panel pnlAcciones;
        private ProgressBar progressBar1;
        private Label txtPorcentaje;
        private Button btnDescargar;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;

        public frmNuevaDescarga()
        {
            InitializeComponent();
        }

        private void frmNuevaDescarga_Load(object sender, EventArgs e)
        {
            // ConservarTamano and the two disabled options keep the fixed 460x316 layout built in
            // InitializeComponent.
            _ventana = new VentanaSinBorde(this,
                new Control[] { pnlHeader, pnlTitle, lblTitle })
            {
                ConservarTamano = true,
                PermitirRedimensionar = false,
                PermitirMaximizar = false
            };
            _ventana.Iniciar(false);

            // The connection must be open before GetValue runs.
            ConexionBD.EnsureConexion();
            btnDescargar.Enabled = true;

            string query = "Select RFC from [Perfiles] where IdPerfil = " + IdPerfil.ToString();
            // txtReceptor shows this RFC because rdbRecibidas starts checked, which matches what
            // rdbRecibidas_CheckedChanged would set.
            RFC = ConexionBD.GetValue(query);

            txtReceptor.Text = RFC;
        }

        private void btnDescargar_Click(object sender, EventArgs e)
        {
            cargarDatos();

            // This runs after cargarDatos whatever happened inside it, because cargarDatos returns
            // nothing and only starts the worker on success.
            if (Licencia.guardarDescarga("WS") == "1")
                Logger.Info("Descarga registrada en servidor de licencias.");
            else
                Logger.Advertencia("No se pudo registrar la descarga en servidor de licencias.");
        }
        private void cmdCerrar_Click(object sender, EventArgs e) { this.Close(); }

        private void rdbEmitidas_CheckedChanged(object sender, EventArgs e)
        {
            // Emitidas makes the profile the issuer: its RFC is locked into the emisor box and the
            // receptor box is cleared and opened for typing.
            txtRFCEmisor.Text = RFC;
            txtRFCEmisor.Enabled = false;
            txtReceptor.Enabled = true;
            txtReceptor.Text = "";
        }

        private void rdbRecibidas_CheckedChanged(object sender, EventArgs e)
        {
            // Mirror of the Emitidas case: the profile is the receiver, and the user may type the
            // issuer.
            txtReceptor.Text = RFC;
            txtRFCEmisor.Enabled = true;
            txtReceptor.Enabled = false;
            txtRFCEmisor.Text = "";
        }

        private void txtReceptor_TextChanged(object sender, EventArgs e)
        {
        }

        private void cargarDatos()
        {
            try
            {
                if (IdPerfil <= 0)
                {
                    MessageBox.Show("Seleccione el perfil");
                    return;
                }

                // The finally block restores the default cursor on every exit, including the early
                // returns.
                Cursor.Current = Cursors.WaitCursor;

                // Column order fixes the indexes IniciarDescarga reads: 0 IdPerfil, 1 RFC, 2 PFX
                // path, 3 Password, 4 Carpeta.
                string query = "Select IdPerfil, RFC, PFX, Password, Carpeta from [Perfiles] where IdPerfil = " + IdPerfil.ToString();
                var datos = ConexionBD.consulta(query);

                if (datos.Count == 0)
                {
                    mldDM.Message(3, "No se encontró el perfil seleccionado.", 10);
                    return;
                }

                bool LicenciaEstatus;
                // A WebException from the licence check gets its own connection message; any other
                // exception falls through to the outer catch.
                try
                {
                    LicenciaEstatus = Licencia.checarLicenciaSoftware();
                }
                catch (System.Net.WebException ex)
                {
                    Logger.Error("checarLicenciaSoftware (descarga)", ex);
                    mldDM.Message(3, "No se pudo verificar la licencia. Revise su conexión a Internet.", 10);
                    return;
                }

                if (LicenciaEstatus)
                    IniciarDescarga(datos);
                else
                    mldDM.Message(3, "La licencia de este software no se ha registrado o ha caducado. Reactive la licencia.", 10);

                return;
            }
            catch (Exception ex)
            {
                Logger.Error("Error en cargarDatos()", ex);
                mldDM.Message(3, "Error: " + ex.Message, 10);
                return;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void IniciarDescarga(Dictionary<long, List<string>> datos)
        {
            // Reads the row stored under key 0 of the query result, taking column 2 as the PFX
            // path.
            var rutaPfx = datos[0][2];

            try
            {
                // If the file cannot be read the method returns before any Descargas row is
                // inserted, so no record is left behind.
                DescargaMasiva.Pfx = System.IO.File.ReadAllBytes(rutaPfx);
            }
            catch (Exception ex)
            {
                Logger.Error("No se pudo leer el PFX: " + rutaPfx, ex);
                mldDM.Message(3, "No se pudo encontrar el archivo PFX: " + rutaPfx, 10);
                return;
            }

            DescargaMasiva.Password = datos[0][3];
            DescargaMasiva.RfcSolicitante = datos[0][1];
            DescargaMasiva.RfcEmisor = txtRFCEmisor.Text.Trim();
            DescargaMasiva.RfcReceptor = txtReceptor.Text.Trim();
            // Dates are sent as yyyy-MM-dd text; the insert below and the result folder name use
            // the same format.
            DescargaMasiva.FechaInicial = dtpFechaInicio.Value.ToString("yyyy-MM-dd");
            DescargaMasiva.FechaFinal = dtpFechaFin.Value.ToString("yyyy-MM-dd");
            DescargaMasiva.RutaDestino = datos[0][4];

            Logger.Info("Iniciando descarga: RFC=" + DescargaMasiva.RfcSolicitante
                        + ", emisor=" + DescargaMasiva.RfcEmisor
                        + ", receptor=" + DescargaMasiva.RfcReceptor
                        + ", " + DescargaMasiva.FechaInicial + " → " + DescargaMasiva.FechaFinal
                        + ", destino=" + DescargaMasiva.RutaDestino);

            // Registrar en BD INMEDIATAMENTE y de forma bloqueante (ANTES del worker).
            // IdDescarga debe estar disponible cuando iniciarProceso() lo use.
            using (var cmd = new System.Data.OleDb.OleDbCommand(
                "INSERT INTO Descargas (IdPerfil, FechaSolicitud, FechaInicio, FechaFin, RFCEmisor, RFCReceptor) " +
                "VALUES (?, ?, ?, ?, ?, ?)",
                ConexionBD.conexion))
            {
                // OleDb binds parameters by position, so the names are ignored and the order of
                // these calls must match the column list.
                cmd.Parameters.AddWithValue("@IdPerfil", int.Parse(datos[0][0]));
                cmd.Parameters.AddWithValue("@FechaSolicitud", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                cmd.Parameters.AddWithValue("@FechaInicio", dtpFechaInicio.Value.ToString("yyyy-MM-dd"));
                cmd.Parameters.AddWithValue("@FechaFin", dtpFechaFin.Value.ToString("yyyy-MM-dd"));
                cmd.Parameters.AddWithValue("@RFCEmisor", txtRFCEmisor.Text.Trim());
                cmd.Parameters.AddWithValue("@RFCReceptor", txtReceptor.Text.Trim());
                cmd.ExecuteNonQuery();
            }
            // Read straight after the insert on the same connection, so the worker already has the
            // new key when it starts.
            IdDescarga = ConexionBD.GetLastInsertedId();
            Logger.Info($"Descarga registrada en BD con IdDescarga={IdDescarga}");

            // Disabling the button stops a second click, since RunWorkerAsync throws while the
            // worker is busy.
            btnDescargar.Enabled = false;
            // ReportProgress throws unless this is true, so it is set before the worker starts.
            backgroundWorker1.WorkerReportsProgress = true;
            backgroundWorker1.RunWorkerAsync();
            // ProgressChanged is raised on the UI thread, so no progress update can arrive before
            // this handler finishes resetting the bar.
            progressBar1.Value = 0;
            progressBar1.Visible = true;
            txtPorcentaje.Visible = true;
        }

        // ── Worker ────────────────────────────────────────────────────────────────

        private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread; the result goes back only through the form fields and
            // RunWorkerCompleted.
            iniciarProceso();
        }

        /// <summary>
        /// Ejecuta la descarga en tres fases:
        /// Fase 1: Autenticación → Solicitud al SAT → registrar IdSolicitud
        /// Fase 2: Verificación de la solicitud, hasta 3 intentos con 10 s de espera entre ellos
        /// Fase 3: Descarga paquetes → extrae XMLs → cierra
        /// </summary>
        private void iniciarProceso()
        {
            try
            {
                // The database status is written from this thread, so the connection is checked
                // again here.
                ConexionBD.EnsureConexion();
                var certificado = DescargaMasiva.ObtenerCertificado();
                Logger.Info("Certificado cargado: sujeto=" + certificado.Subject
                            + ", " + $"vigente={certificado.NotBefore:yyyy-MM-dd} → {certificado.NotAfter:yyyy-MM-dd}");

                // ── Fase 1: Autenticación + Solicitud ──────────────────────
                int porcentaje = 5;
                backgroundWorker1.ReportProgress(porcentaje);

                var token = DescargaMasiva.ObtenerToken(certificado);
                // The stored token is the raw value; only the header sent to the service uses the
                // URL-decoded form wrapped as WRAP access_token.
                var tokenCabecera = $"WRAP access_token=\"{System.Web.HttpUtility.UrlDecode(token)}\"";

                // IdEstatusDescarga goes 1 after the token, 3 after the request, 4 after the
                // package ids and 5 when done.
                ConexionBD.ejecutaConsultaParametros(
                    "Update descargas set token = ?, IdEstatusDescarga = 1 where idDescarga = " + IdDescarga.ToString(), token);

                porcentaje = 15;
                backgroundWorker1.ReportProgress(porcentaje);

                var idSolicitud = DescargaMasiva.GenerarSolicitud(certificado, tokenCabecera, IdDescarga, "CFDI", "Vigente");
                Logger.Info("IdSolicitud: " + idSolicitud);

                ConexionBD.ejecutaConsultaParametros(
                    "Update descargas set IdSolicitud = ?, IdEstatusDescarga = 3 where idDescarga = " + IdDescarga.ToString(), idSolicitud);

                porcentaje = 25;
                backgroundWorker1.ReportProgress(porcentaje);

                // ── Fase 2: Verificación de la solicitud ──
                var idsPaquetesRaw = "";
                int intento = 0;
                const int maxIntentos = 3;
                // Each attempt sleeps 10 s before asking, so at most three checks span about 30 s;
                // progress reads 45, 65 and then 85 (25 + 3 × 20, also the cap).
                while (string.IsNullOrEmpty(idsPaquetesRaw) && intento < maxIntentos)
                {
                    intento++;
                    Logger.Info($"Verificando solicitud, intento {intento}/{maxIntentos}...");
                    System.Threading.Thread.Sleep(10000);
                    idsPaquetesRaw = DescargaMasiva.ValidarSolicitud(certificado, tokenCabecera, idSolicitud, IdDescarga);
                    porcentaje = Math.Min(25 + intento * 20, 85);
                    backgroundWorker1.ReportProgress(porcentaje);
                }
                Logger.Info("IdsPaquetes obtenidos: '" + idsPaquetesRaw + "'");

                // Leaves the row at status 3 and DescargaRealizada false, so the dialog closes
                // with Cancel and TipoAlert 2.
                if (string.IsNullOrEmpty(idsPaquetesRaw))
                {
                    porcentaje = 100;
                    backgroundWorker1.ReportProgress(porcentaje);
                    TipoAlert = 2;
                    Mensaje = "La solicitud fue aceptada pero los paquetes aún no están listos. Intente verificar nuevamente en unos minutos.";
                    return;
                }

                var idsPaquetes = ExtraerIdsPaquetes(idsPaquetesRaw);
                Logger.Info($"Paquetes a descargar: {idsPaquetes.Count}");

                // The raw response text is stored, not the parsed list.
                ConexionBD.ejecutaConsultaParametros(
                    "Update descargas set idPaquete = ?, IdEstatusDescarga = 4 where idDescarga = " + IdDescarga.ToString(), idsPaquetesRaw);

                // ── Fase 3: Descargar cada paquete y extraer XMLs ──────────
                int loteActual = 0;
                foreach (var idPaquete in idsPaquetes)
                {
                    loteActual++;
                    Logger.Info($"Descargando paquete {loteActual}/{idsPaquetes.Count}: {idPaquete}");

                    var paqueteB64 = DescargaMasiva.DescargarPaquete(certificado, tokenCabecera, idPaquete);
                    DescargaMasiva.GuardarSolicitud(idPaquete, paqueteB64);

                    // With 4 packages this gives 92, 95, 97 and then 100, which is capped at 99 so
                    // 100 is only reported once the row is closed.
                    porcentaje = 90 + (int)(10.0 * loteActual / idsPaquetes.Count);
                    backgroundWorker1.ReportProgress(Math.Min(porcentaje, 99));
                }

                ConexionBD.ejecutaConsulta("Update descargas set IdEstatusDescarga = 5 where idDescarga = " + IdDescarga.ToString());
                // FechaDescarga is set only if it is still empty, so an existing value is kept.
                ConexionBD.ejecutaConsulta("Update descargas set FechaDescarga = Now() where FechaDescarga Is Null and idDescarga = " + IdDescarga.ToString());
                NotificacionesDescarga.Mostrar(IdDescarga, DescargaMasiva.RfcSolicitante,
                                               DescargaMasiva.FechaInicial, DescargaMasiva.FechaFinal,
                                               idsPaquetes.Count, "Manual");
                backgroundWorker1.ReportProgress(100);
                TipoAlert = 1;
                DescargaRealizada = true;
                Mensaje = idsPaquetes.Count == 1
                    ? "Descarga completada correctamente."
                    : $"Descarga completada. Se procesaron {idsPaquetes.Count} paquetes.";

                // Abrir el explorador en la carpeta de resultados
                var rfcCarpeta = !string.IsNullOrEmpty(DescargaMasiva.RfcReceptor)
                    ? DescargaMasiva.RfcReceptor
                    : DescargaMasiva.RfcEmisor;
                // The folder is RutaDestino\FechaInicial_FechaFinal_RFC, using the receptor RFC
                // when filled and the emisor RFC otherwise.
                string rutaArchivo = System.IO.Path.Combine(DescargaMasiva.RutaDestino,
                    DescargaMasiva.FechaInicial + "_" + DescargaMasiva.FechaFinal + "_" + rfcCarpeta);
                Logger.Info("Ruta final de XMLs: " + rutaArchivo);
                if (System.IO.Directory.Exists(rutaArchivo))
                    Process.Start("explorer.exe", rutaArchivo);
                else
                    Logger.Advertencia("La carpeta destino no existe: " + rutaArchivo);
            }
            catch (SatComunicacionException ex)
            {
                // Each catch jumps the bar to 100, sets TipoAlert 3 and leaves DescargaRealizada
                // false; the row keeps whatever status it last reached.
                backgroundWorker1.ReportProgress(100);
                TipoAlert = 3;
                Mensaje = "Error de conexión con el SAT: " + ex.Message
                          + "\nRevise su conexión a Internet y que el certificado no esté vencido.";
                Logger.Error("SatComunicacionException en iniciarProceso()", ex);
            }
            catch (SatRespuestaException ex)
            {
                backgroundWorker1.ReportProgress(100);
                TipoAlert = 3;
                Mensaje = "El SAT rechazó la operación: " + ex.Message;
                Logger.Error("SatRespuestaException en iniciarProceso()", ex);
            }
            catch (Exception ex)
            {
                backgroundWorker1.ReportProgress(100);
                TipoAlert = 3;
                Mensaje = "Error inesperado: " + ex.Message;
                Logger.Error("Excepción inesperada en iniciarProceso()", ex);
            }
        }

        private void backgroundWorker1_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Runs on the UI thread, so the controls can be updated directly.
            progressBar1.Value = e.ProgressPercentage;
            txtPorcentaje.Text = e.ProgressPercentage .ToString() + " %";
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            progressBar1.Visible = false;
            txtPorcentaje.Visible = false;

            // The dialog closes in every case; OK only if the success path set DescargaRealizada.
            DialogResult = DescargaRealizada ? DialogResult.OK : DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Extrae los IDs de paquete del XML de respuesta del WS del SAT.
        /// El SAT retorna múltiples paquetes como:
        ///   &lt;IdsPaquetes&gt;id1&lt;/IdsPaquetes&gt;&lt;IdsPaquetes&gt;id2&lt;/IdsPaquetes&gt;
        /// Si falla el parse XML, se toma el texto completo como un solo ID.
        /// </summary>
        private List<string> ExtraerIdsPaquetes(string innerXml)
        {
            // Wrapping in a root element lets several sibling tags parse:
            // "<IdsPaquetes>A</IdsPaquetes><IdsPaquetes>B</IdsPaquetes>" gives A and B, plain text
            // "A" becomes one text node giving A, and blank nodes are skipped.
            var lista = new List<string>();
            try
            {
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml("<root>" + innerXml + "</root>");
                foreach (System.Xml.XmlNode nodo in doc.DocumentElement.ChildNodes)
                {
                    var id = nodo.InnerText.Trim();
                    if (!string.IsNullOrEmpty(id)) lista.Add(id);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error al parsear IdsPaquetes: " + innerXml, ex);
                // Fallback: se usa el texto completo como ID de paquete
                if (!string.IsNullOrEmpty(innerXml))
                    lista.Add(innerXml.Trim());
            }
            return lista;
        }

        // ── Diseño personalizado ──────────────────────────────────────────────────

        protected override void OnPaint(PaintEventArgs e)
        {
            // The form has no system border, so a one-pixel line is drawn around the client area
            // on each paint.
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle,
                Color.FromArgb(39, 57, 83), ButtonBorderStyle.Solid);
        }

        /// <summary>
        /// Releases the designer components container before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. Both RFC boxes force upper case and allow 13 characters, and
        /// AcceptButton lets Enter trigger the download. The worker's three events are wired here
        /// and nowhere else.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlHeader = new Panel();
            this.pnlTitle = new Panel();
            this.lblTitle = new Label();
            this.cmdCerrar = new Button();
            this.lblPeriodo = new Label();
            this.label3 = new Label();
            this.dtpFechaInicio = new DateTimePicker();
            this.label1 = new Label();
            this.dtpFechaFin = new DateTimePicker();
            this.sep1 = new Panel();
            this.lblTipo = new Label();
            this.rdbRecibidas = new RadioButton();
            this.rdbEmitidas = new RadioButton();
            this.sep2 = new Panel();
            this.lblRFCs = new Label();
            this.label4 = new Label();
            this.txtRFCEmisor = new TextBox();
            this.label5 = new Label();
            this.txtReceptor = new TextBox();
            this.pnlAcciones = new Panel();
            this.progressBar1 = new ProgressBar();
            this.txtPorcentaje = new Label();
            this.btnDescargar = new Button();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.pnlHeader.SuspendLayout();
            this.pnlTitle.SuspendLayout();
            this.pnlAcciones.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlHeader
            // 
            this.pnlHeader.BackColor = Color.FromArgb(39, 57, 83);
            this.pnlHeader.Controls.Add(this.pnlTitle);
            this.pnlHeader.Controls.Add(this.cmdCerrar);
            this.pnlHeader.Dock = DockStyle.Top;
            this.pnlHeader.Location = new Point(0, 0);
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Size = new Size(460, 30);
            this.pnlHeader.TabIndex = 0;
            // 
            // pnlTitle
            // 
            this.pnlTitle.BackColor = Color.FromArgb(23, 34, 59);
            this.pnlTitle.Controls.Add(this.lblTitle);
            this.pnlTitle.Location = new Point(0, 0);
            this.pnlTitle.Name = "pnlTitle";
            this.pnlTitle.Size = new Size(170, 30);
            this.pnlTitle.TabIndex = 0;
            // 
            // lblTitle
            // 
            this.lblTitle.BackColor = Color.Transparent;
            this.lblTitle.Dock = DockStyle.Fill;
            this.lblTitle.Font = new Font("Tahoma", 12F, FontStyle.Bold);
            this.lblTitle.ForeColor = Color.White;
            this.lblTitle.Location = new Point(0, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Padding = new Padding(8, 0, 0, 0);
            this.lblTitle.Size = new Size(170, 30);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Nueva descarga";
            this.lblTitle.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // cmdCerrar
            // 
            this.cmdCerrar.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cmdCerrar.BackColor = Color.Maroon;
            this.cmdCerrar.FlatAppearance.BorderSize = 0;
            this.cmdCerrar.FlatStyle = FlatStyle.Flat;
            this.cmdCerrar.Font = new Font("Webdings", 18F);
            this.cmdCerrar.ForeColor = Color.White;
            this.cmdCerrar.Location = new Point(430, 0);
            this.cmdCerrar.Margin = new Padding(0);
            this.cmdCerrar.Name = "cmdCerrar";
            this.cmdCerrar.Size = new Size(30, 30);
            this.cmdCerrar.TabIndex = 1;
            this.cmdCerrar.TabStop = false;
            this.cmdCerrar.Text = "r";
            this.cmdCerrar.UseVisualStyleBackColor = false;
            this.cmdCerrar.Click += new EventHandler(this.cmdCerrar_Click);
            // 
            // lblPeriodo
            // 
            this.lblPeriodo.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.lblPeriodo.ForeColor = Color.FromArgb(39, 57, 83);
            this.lblPeriodo.Location = new Point(20, 42);
            this.lblPeriodo.Name = "lblPeriodo";
            this.lblPeriodo.Size = new Size(420, 18);
            this.lblPeriodo.TabIndex = 2;
            this.lblPeriodo.Text = "PERIODO";
            this.lblPeriodo.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            this.label3.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            this.label3.ForeColor = Color.Black;
            this.label3.Location = new Point(20, 64);
            this.label3.Name = "label3";
            this.label3.Size = new Size(85, 22);
            this.label3.TabIndex = 3;
            this.label3.Text = "Fecha inicio";
            this.label3.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // dtpFechaInicio
            // 
            this.dtpFechaInicio.CalendarMonthBackground = Color.FromArgb(205, 218, 234);
            this.dtpFechaInicio.Font = new Font("Microsoft Sans Serif", 9.75F);
            this.dtpFechaInicio.Format = DateTimePickerFormat.Short;
            this.dtpFechaInicio.Location = new Point(110, 64);
            this.dtpFechaInicio.Name = "dtpFechaInicio";
            this.dtpFechaInicio.Size = new Size(115, 22);
            this.dtpFechaInicio.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            this.label1.ForeColor = Color.Black;
            this.label1.Location = new Point(240, 64);
            this.label1.Name = "label1";
            this.label1.Size = new Size(80, 22);
            this.label1.TabIndex = 5;
            this.label1.Text = "Fecha fin";
            this.label1.TextAlign = ContentAlignment.MiddleRight;
            // 
            // dtpFechaFin
            // 
            this.dtpFechaFin.CalendarMonthBackground = Color.FromArgb(205, 218, 234);
            this.dtpFechaFin.Font = new Font("Microsoft Sans Serif", 9.75F);
            this.dtpFechaFin.Format = DateTimePickerFormat.Short;
            this.dtpFechaFin.Location = new Point(325, 64);
            this.dtpFechaFin.Name = "dtpFechaFin";
            this.dtpFechaFin.Size = new Size(115, 22);
            this.dtpFechaFin.TabIndex = 6;
            // 
            // sep1
            // 
            this.sep1.BackColor = Color.FromArgb(200, 210, 225);
            this.sep1.Location = new Point(20, 100);
            this.sep1.Name = "sep1";
            this.sep1.Size = new Size(420, 1);
            this.sep1.TabIndex = 7;
            // 
            // lblTipo
            // 
            this.lblTipo.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.lblTipo.ForeColor = Color.FromArgb(39, 57, 83);
            this.lblTipo.Location = new Point(20, 110);
            this.lblTipo.Name = "lblTipo";
            this.lblTipo.Size = new Size(420, 18);
            this.lblTipo.TabIndex = 8;
            this.lblTipo.Text = "TIPO DE COMPROBANTES";
            this.lblTipo.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // rdbRecibidas
            // 
            this.rdbRecibidas.Checked = true;
            this.rdbRecibidas.Cursor = Cursors.Hand;
            this.rdbRecibidas.Font = new Font("Microsoft Sans Serif", 9.75F);
            this.rdbRecibidas.ForeColor = Color.Black;
            this.rdbRecibidas.Location = new Point(110, 132);
            this.rdbRecibidas.Name = "rdbRecibidas";
            this.rdbRecibidas.Size = new Size(110, 22);
            this.rdbRecibidas.TabIndex = 9;
            this.rdbRecibidas.TabStop = true;
            this.rdbRecibidas.Text = "Recibidas";
            this.rdbRecibidas.UseVisualStyleBackColor = true;
            this.rdbRecibidas.CheckedChanged += new EventHandler(this.rdbRecibidas_CheckedChanged);
            // 
            // rdbEmitidas
            // 
            this.rdbEmitidas.Cursor = Cursors.Hand;
            this.rdbEmitidas.Font = new Font("Microsoft Sans Serif", 9.75F);
            this.rdbEmitidas.ForeColor = Color.Black;
            this.rdbEmitidas.Location = new Point(240, 132);
            this.rdbEmitidas.Name = "rdbEmitidas";
            this.rdbEmitidas.Size = new Size(110, 22);
            this.rdbEmitidas.TabIndex = 10;
            this.rdbEmitidas.Text = "Emitidas";
            this.rdbEmitidas.UseVisualStyleBackColor = true;
            this.rdbEmitidas.CheckedChanged += new EventHandler(this.rdbEmitidas_CheckedChanged);
            // 
            // sep2
            // 
            this.sep2.BackColor = Color.FromArgb(200, 210, 225);
            this.sep2.Location = new Point(20, 166);
            this.sep2.Name = "sep2";
            this.sep2.Size = new Size(420, 1);
            this.sep2.TabIndex = 11;
            // 
            // lblRFCs
            // 
            this.lblRFCs.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.lblRFCs.ForeColor = Color.FromArgb(39, 57, 83);
            this.lblRFCs.Location = new Point(20, 176);
            this.lblRFCs.Name = "lblRFCs";
            this.lblRFCs.Size = new Size(420, 18);
            this.lblRFCs.TabIndex = 12;
            this.lblRFCs.Text = "RFC";
            this.lblRFCs.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // label4
            // 
            this.label4.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            this.label4.ForeColor = Color.Black;
            this.label4.Location = new Point(20, 198);
            this.label4.Name = "label4";
            this.label4.Size = new Size(85, 21);
            this.label4.TabIndex = 13;
            this.label4.Text = "Emisor";
            this.label4.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txtRFCEmisor
            // 
            this.txtRFCEmisor.BackColor = Color.FromArgb(205, 218, 234);
            this.txtRFCEmisor.BorderStyle = BorderStyle.FixedSingle;
            this.txtRFCEmisor.CharacterCasing = CharacterCasing.Upper;
            this.txtRFCEmisor.Font = new Font("Microsoft Sans Serif", 9.75F);
            this.txtRFCEmisor.Location = new Point(110, 198);
            this.txtRFCEmisor.MaxLength = 13;
            this.txtRFCEmisor.Name = "txtRFCEmisor";
            this.txtRFCEmisor.Size = new Size(330, 22);
            this.txtRFCEmisor.TabIndex = 14;
            // 
            // label5
            // 
            this.label5.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            this.label5.ForeColor = Color.Black;
            this.label5.Location = new Point(20, 228);
            this.label5.Name = "label5";
            this.label5.Size = new Size(85, 21);
            this.label5.TabIndex = 15;
            this.label5.Text = "Receptor";
            this.label5.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txtReceptor
            // 
            this.txtReceptor.BackColor = Color.FromArgb(205, 218, 234);
            this.txtReceptor.BorderStyle = BorderStyle.FixedSingle;
            this.txtReceptor.CharacterCasing = CharacterCasing.Upper;
            this.txtReceptor.Enabled = false;
            this.txtReceptor.Font = new Font("Microsoft Sans Serif", 9.75F);
            this.txtReceptor.Location = new Point(110, 228);
            this.txtReceptor.MaxLength = 13;
            this.txtReceptor.Name = "txtReceptor";
            this.txtReceptor.Size = new Size(330, 22);
            this.txtReceptor.TabIndex = 16;
            this.txtReceptor.TextChanged += new EventHandler(this.txtReceptor_TextChanged);
            // 
            // pnlAcciones
            // 
            this.pnlAcciones.BackColor = Color.FromArgb(214, 223, 237);
            this.pnlAcciones.Controls.Add(this.progressBar1);
            this.pnlAcciones.Controls.Add(this.txtPorcentaje);
            this.pnlAcciones.Controls.Add(this.btnDescargar);
            this.pnlAcciones.Dock = DockStyle.Bottom;
            this.pnlAcciones.Location = new Point(0, 266);
            this.pnlAcciones.Name = "pnlAcciones";
            this.pnlAcciones.Size = new Size(460, 50);
            this.pnlAcciones.TabIndex = 17;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(20, 15);
            this.progressBar1.Margin = new Padding(0);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(230, 20);
            this.progressBar1.TabIndex = 0;
            this.progressBar1.Visible = false;
            // 
            // txtPorcentaje
            // 
            this.txtPorcentaje.BackColor = Color.FromArgb(39, 174, 96);
            this.txtPorcentaje.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.txtPorcentaje.ForeColor = Color.White;
            this.txtPorcentaje.Location = new Point(255, 15);
            this.txtPorcentaje.Name = "txtPorcentaje";
            this.txtPorcentaje.Size = new Size(45, 20);
            this.txtPorcentaje.TabIndex = 1;
            this.txtPorcentaje.Text = "0 %";
            this.txtPorcentaje.TextAlign = ContentAlignment.MiddleCenter;
            this.txtPorcentaje.Visible = false;
            // 
            // btnDescargar
            // 
            this.btnDescargar.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnDescargar.BackColor = Color.FromArgb(42, 66, 98);
            this.btnDescargar.Cursor = Cursors.Hand;
            this.btnDescargar.FlatAppearance.BorderSize = 0;
            this.btnDescargar.FlatStyle = FlatStyle.Flat;
            this.btnDescargar.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            this.btnDescargar.ForeColor = SystemColors.ButtonFace;
            this.btnDescargar.Location = new Point(320, 9);
            this.btnDescargar.Name = "btnDescargar";
            this.btnDescargar.Size = new Size(120, 32);
            this.btnDescargar.TabIndex = 2;
            this.btnDescargar.Text = "DESCARGAR";
            this.btnDescargar.UseVisualStyleBackColor = false;
            this.btnDescargar.Click += new EventHandler(this.btnDescargar_Click);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // frmNuevaDescarga
            // 
            this.AcceptButton = this.btnDescargar;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(232, 237, 246);
            this.ClientSize = new Size(460, 316);
            this.Controls.Add(this.txtReceptor);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txtRFCEmisor);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lblRFCs);
            this.Controls.Add(this.sep2);
            this.Controls.Add(this.rdbEmitidas);
            this.Controls.Add(this.rdbRecibidas);
            this.Controls.Add(this.lblTipo);
            this.Controls.Add(this.sep1);
            this.Controls.Add(this.dtpFechaFin);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dtpFechaInicio);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lblPeriodo);
            this.Controls.Add(this.pnlAcciones);
            this.Controls.Add(this.pnlHeader);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "frmNuevaDescarga";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Nueva descarga";
            this.Load += new EventHandler(this.frmNuevaDescarga_Load);
            this.pnlHeader.ResumeLayout(false);
            this.pnlTitle.ResumeLayout(false);
            this.pnlAcciones.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
