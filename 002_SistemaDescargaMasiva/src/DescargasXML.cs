/*
 * The main borderless MDI window. The constructor stores the running version in the registry and
 * sends it to a remote endpoint. On Load the form wires tab highlighting, wraps itself in the
 * borderless-window helper, checks the stored email and license, and enables or hides the top-bar
 * buttons before starting the pending-download monitor and the adjustable top bar. Child forms are
 * cached in fields and opened through muestraForma. The active profile is shared through the
 * Perfiles.EnUso column: muestraResultados writes it, and tienePFX, Main_Load and
 * btnRepDescargas_Click read it back.
 */
using System;
using System.Collections.Generic;
using System.Deployment.Application;
using System.Drawing;
using System.Net;
using System.Reflection;
using ClosedXML.Excel;
using System.Data;
using System.IO.Compression;
using System.Net.Http;
using System.Windows.Forms;
using DataAccessTemplate.WinForms;


namespace SistemaDescargaMasiva
{
    public partial class DescargasXML : Form
    {
        /// <summary>
        /// Set in Main_Load to the MdiClient that WinForms adds to Controls because IsMdiContainer
        /// is true. Only its back color is changed here.
        /// </summary>
        private MdiClient mdiClient;
        /// <summary>
        /// Created in Main_Load. cmdMinimizar_Click delegates to it, so it must exist before that
        /// button is used.
        /// </summary>
        private VentanaSinBorde _ventana;
        /// <summary>
        /// Cached child forms. Each handler reuses the cached instance while it is non-null and not
        /// disposed, and creates a new one otherwise.
        /// </summary>
        frmResultados frmRes;
        frmPerfiles frmPerfiles;
        frmActivarSW frmActivarSW;
        frmUtilerias frmUtilerias;
        frmVisorXML frmVisor;
        /// <summary>
        /// At most one clear-indicator timer exists at a time. Both indicator methods stop and
        /// dispose the previous timer before creating another, so a newer message cancels a pending
        /// clear.
        /// </summary>
        private Timer _timerLimpiarIndicador;
        mdlAlreRo mldDM = new mdlAlreRo();
        public bool activo = true;
        /// <summary>
        /// Event handlers are attached and the monitor is started in
        /// IniciarTimerDescargasPendientes. OnFormClosing stops it.
        /// </summary>
        private readonly MonitorDescargasPendientes _monitor = new MonitorDescargasPendientes();
        private BarraAjustable _barraSuperior;
        /// <summary>
        /// An active tab inverts the inactive look: a white background with the normal background
        /// color used as the text color.
        /// </summary>
        private static readonly System.Drawing.Color PestanaFondoNormal = System.Drawing.Color.FromArgb(42, 66, 98);
        private static readonly System.Drawing.Color PestanaTextoNormal = System.Drawing.SystemColors.ButtonFace;
        private static readonly System.Drawing.Color PestanaFondoActiva = System.Drawing.Color.White;
        private static readonly System.Drawing.Color PestanaTextoActiva = System.Drawing.Color.FromArgb(42, 66, 98);

        public DescargasXML()
        {
            InitializeComponent();
            string localVersion;

            // If reading the deployment information throws, the catch falls back to the assembly
            // version, so localVersion is always assigned before it is stored.
            try
            {
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    localVersion = ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
                }
                else
                {
                    localVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
            }
            catch (Exception)
            {
                localVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }

            // The version is written under the "version" value of the registry path given by
            // Actualizacion.RutaRegistro before the remote query is sent.
            mdlAlreRo.SetKey(Actualizacion.RutaRegistro, "version", localVersion);

            Console.WriteLine(localVersion);

            string currentVersionResult;

            // The Try call's return value is not checked. Its result is only written to the
            // console, so a failed request does not stop construction.
            Licencia.TryGetContenidoWeb("licencia_software_prueba.php?getVer=3&versionlocal=" + Licencia.P(localVersion), out currentVersionResult);
            Console.WriteLine(currentVersionResult);
        }

        private void Main_Load(object sender, EventArgs e)
        {
            Notificaciones.Anfitrion = this;

            // Every MDI child activation repaints the two tab buttons. The direct call that
            // follows sets their initial state while no child is open.
            MdiChildActivate += (s, ev) =>
            {
                ActualizarPestanas();
            };

            ActualizarPestanas();

            // The MdiClient is painted with the form's back color so the empty MDI area matches
            // the rest of the window.
            foreach (Control ctrl in Controls)
            {
                if (ctrl is MdiClient mc)
                {
                    mdiClient = mc;
                    mc.BackColor = this.BackColor;
                }
            }
            // The helper is built over the top panel and its labels, with a 1024×540 minimum size,
            // a restore factor of 0.8 and MDI child centering. Iniciar runs once, after these
            // properties are set.
            _ventana = new VentanaSinBorde(this, new Control[] { pnlMenu, pbIcono, lblPerfilSeleccionado , lblRFC , lblInfoLic , lblVigencia , lblMonitor })
            {
                TamanoMinimo = new Size(1024, 540),
                FactorRestaurar = 0.8,
                CentrarHijosMdi = true
            };
            _ventana.Iniciar(true);

            try
            {
                ConexionBD.Ini();

                string nombreCliente;
                nombreCliente = ConexionBD.GetValue("Select Correo from Datos where Id = 1");

                // Only a stored email that validarcorreo accepts as a whole string leads to
                // activarLicencia and the license check. Any other value disables the buttons,
                // opens the activation form as an MDI child and returns early.
                if (validarcorreo(nombreCliente))
                {
                    activarLicencia();

                    string[] Vigencias;
                    // Element 0 is shown as text. Element 1 is passed to Color.FromName as a color
                    // name.
                    Vigencias = Licencia.getTimeLicence();

                    lblInfoLic.Text = Vigencias[0];
                    lblInfoLic.ForeColor = Color.FromName(Vigencias[1]);

                    // When the check fails, the buttons are hidden rather than disabled, and the
                    // early return skips the tooltips, the monitor and the top-bar setup at the
                    // end of Load. The same applies to the invalid-email branch.
                    if (Licencia.checarLicenciaSoftware())
                    {
                        btnPerfiles.Enabled = true;
                        btnRepDescargas.Enabled = true;
                        btnConfiguracion.Enabled = true;
                        // tienePFX runs after btnRepDescargas is enabled, so whether a certificate
                        // exists decides that button's final state.
                        tienePFX();
                    }
                    else
                    {
                        btnPerfiles.Visible = false;
                        btnRepDescargas.Visible = false;
                        btnConfiguracion.Visible = false;

                        if (frmActivarSW == null || frmActivarSW.IsDisposed)
                            frmActivarSW = new frmActivarSW();
                        muestraForma(frmActivarSW);
                        mldDM.Message(3, "Solicite la activación de su software presionando el botón: Solicitar activación", 10);
                        mldDM.Message(3, "La licencia de este software no se ha registrado o ha caducado, favor de (re)activar la licencia", 10);
                        return;
                    }
                }
                else
                {
                    btnPerfiles.Enabled = false;
                    btnRepDescargas.Enabled = false;
                    btnConfiguracion.Enabled = false;

                    if (frmActivarSW == null || frmActivarSW.IsDisposed)
                        frmActivarSW = new frmActivarSW();
                    muestraForma(frmActivarSW);
                    mldDM.Message(3, "Solicite la activación de su software presionando el botón: Solicitar activación", 10);
                    mldDM.Message(3, "La licencia de este software no se ha registrado o ha caducado, favor de (re)activar la licencia", 10);
                    return;
                }

                // With a profile flagged EnUso and the stored download option equal to "1", the
                // results form opens at startup. Without such a profile, only profiles can be
                // used. A non-numeric id makes int.Parse throw, and the general catch handles it.
                string idPerfil = ConexionBD.GetValue("Select IdPerfil from [Perfiles] where EnUso = true");
                tienePFX();

                if (!string.IsNullOrEmpty(idPerfil))
                {
                    string opcionActual = Licencia.getOptionDescarga();
                    Console.WriteLine("Option Init: " + opcionActual);

                    if (opcionActual == "1")
                        muestraResultados(int.Parse(idPerfil));
                }
                else
                {
                    btnPerfiles.Enabled = true;
                    btnRepDescargas.Enabled = false;
                }
            }
            catch (WebException webEx)
            {
                Logger.Error("No se pudo verificar la licencia al iniciar", webEx);
                BloquearSinLicencia();
                lblInfoLic.Text = "Sin verificar";
                lblInfoLic.ForeColor = Color.Orange;
                mldDM.Message(3, "No se pudo verificar la licencia. Revise su conexión a Internet y vuelva a abrir el programa.", 10);
            }
            catch (Exception ex)
            {
                Logger.Error("Error al iniciar / verificar licencia", ex);
                BloquearSinLicencia();
                // Opening the activation form is wrapped separately, so a failure there is only
                // logged and the error message below is still shown.
                try
                {
                    if (frmActivarSW == null || frmActivarSW.IsDisposed)
                    {
                        frmActivarSW = new frmActivarSW();
                    }
                    muestraForma(frmActivarSW);
                }
                catch (Exception ex2)
                {
                    Logger.Error("No se pudo abrir la ventana de activación", ex2);
                }
                mldDM.Message(3, "Error: " + ex.Message, 10);
            }

            // A new ToolTip is created here; the designer's toolTip field is not used for these
            // buttons.
            ToolTip fnp = new ToolTip();
            fnp.SetToolTip(this.btnActivarSW, "Activar software");
            fnp.SetToolTip(this.btnRepDescargas, "Reporte de descargas");
            fnp.SetToolTip(this.btnPerfiles, "Registro de perfiles");
            fnp.SetToolTip(this.btnConfiguracion, "Configuración de datos");

            IniciarTimerDescargasPendientes();
            ConfigurarBarraSuperior();
        }

        /// <summary>
        /// Disables the three buttons but, unlike the license-failure branches, leaves them
        /// visible.
        /// </summary>
        private void BloquearSinLicencia()
        {
            btnPerfiles.Enabled = false;
            btnRepDescargas.Enabled = false;
            btnConfiguracion.Enabled = false;
        }
        /// <summary>
        /// Repeated calls are harmless. A null or disposed form is ignored, the form is reparented
        /// only when needed, shown only when hidden, and restored from minimized, then focused.
        /// Calling it on a form that is already open just brings that form forward.
        /// </summary>
        internal void muestraForma(Form frm)
        {
            if (frm == null || frm.IsDisposed)
                return;

            if (frm.MdiParent != this)
                frm.MdiParent = this;

            if (!frm.Visible)
                frm.Show();

            if (frm.WindowState == FormWindowState.Minimized)
                frm.WindowState = FormWindowState.Normal;

            frm.Activate();
            frm.BringToFront();
        }

        /// <summary>
        /// Returns the first non-disposed MDI child of type T that passes the filter, in
        /// MdiChildren order, or null when none matches. A null filter accepts any child of that
        /// type.
        /// </summary>
        internal T BuscarHija<T>(Func<T, bool> filtro = null) where T : Form
        {
            foreach (var hijo in this.MdiChildren)
            {
                if (hijo is T t && !t.IsDisposed)
                {
                    if (filtro == null || filtro(t))
                        return t;
                }
            }
            return null;
        }
        private void cmdMinimizar_Click(object sender, EventArgs e)
        {
            _ventana.Minimizar();
        }

        /// <summary>
        /// The about dialog is modal and is disposed by the using block once it closes.
        /// </summary>
        private void cmdAcercade_Click(object sender, EventArgs e)
        {

            using (frmAbout formAbout = new frmAbout())
                formAbout.ShowDialog();
        }

        private void cmdCerrar_Click(object sender, EventArgs e)
        {
            Application.ExitThread();
        }

        private void btnPerfiles_Click(object sender, EventArgs e)
        {

            // An existing profile form refreshes its table instead of being rebuilt, so edits made
            // elsewhere show up when it is reopened.
            if (frmPerfiles == null || frmPerfiles.IsDisposed)
                frmPerfiles = new frmPerfiles();
            else
                frmPerfiles.ActualizarTabla();

            muestraForma(frmPerfiles);
        }

        private void btnBuscar_Click(object sender, EventArgs e)
        {
            try
            {
                if (Licencia.checarLicenciaSoftware())
                {
                    DataTable tPerf = ConexionBD.AbrirTabla("Select IdPerfil as Id, RFC, Nombre from Perfiles");
                    // The selection dialog lists the RFC and Nombre columns. The first selected
                    // item's Id is stored in mdlAlreRo.IDs, and an empty string is stored when
                    // nothing was chosen.
                    var resultado = DataAccessTemplate.WinForms.frmSelectItems.Seleccionar(
                                  "Seleccione un Perfil",
                                  tPerf,
                                  new[] { "RFC", "Nombre" },
                                  false,
                                  false);
                    mdlAlreRo.IDs = resultado.Count > 0 ? Convert.ToString(resultado[0]) : "";

                    int idPerfilSeleccionado;
                    // Only a positive integer id switches the profile. Setting the download option
                    // to "1" also makes the next startup open the results form directly, as
                    // Main_Load shows.
                    if (int.TryParse(mdlAlreRo.IDs, out idPerfilSeleccionado) && idPerfilSeleccionado > 0)
                    {
                        Licencia.setOptionDescarga("1");
                        muestraResultados(idPerfilSeleccionado);
                        btnPerfiles.Enabled = true;
                        btnRepDescargas.Enabled = true;
                        btnConfiguracion.Enabled = true;

                        tienePFX();
                    }
                }
                else
                {
                    mldDM.Message(3, "La licencia de este software no se ha registrado o ha caducado, favor de (re)activar la licencia", 10);
                    btnPerfiles.Enabled = false;
                    btnRepDescargas.Enabled = false;
                    btnPerfiles.Visible = false;
                    btnRepDescargas.Visible = false;
                }
            }
            catch (Exception ex)
            {
                mldDM.Message(3, "Error: " + ex.Message, 10);
                btnPerfiles.Enabled = false;
                btnRepDescargas.Enabled = false;
                btnPerfiles.Visible = false;
                btnRepDescargas.Visible = false;
            }
        }

        /// <summary>
        /// Makes idPerfil the single EnUso profile and shows its results. If the cached or found
        /// results form already shows that profile, it is only focused and no database work is
        /// done. For example, asking for profile 3 while the form shows 5 reloads the labels for 3,
        /// sets EnUso only on 3, and calls CambiarPerfil(3).
        /// </summary>
        void muestraResultados(int idPerfil)
        {
            if (frmRes == null || frmRes.IsDisposed)
                frmRes = BuscarHija<frmResultados>();

            if (frmRes != null && !frmRes.IsDisposed && frmRes.IdPerfil == idPerfil)
            {
                muestraForma(frmRes);
                return;
            }

            // The flag is computed before a form is created. A new form receives the id through
            // IdPerfil, and only an existing one is switched with CambiarPerfil.
            bool frmEraNuevo = frmRes == null || frmRes.IsDisposed;
            if (frmEraNuevo)
            {
                frmRes = new frmResultados();
                frmRes.IdPerfil = idPerfil;
            }

            ConexionBD.Ini();

            lblPerfilSeleccionado.Text = ConexionBD.GetValue("Select  Nombre from [Perfiles] where IdPerfil = " + idPerfil.ToString());

            lblRFC.Text = ConexionBD.GetValue("Select  RFC from [Perfiles] where IdPerfil = " + idPerfil.ToString());

            // EnUso is cleared on all rows before being set on the chosen one. Reversing the two
            // updates would leave no profile flagged, and tienePFX reads that flag next.
            ConexionBD.ejecutaConsulta("Update [Perfiles] set EnUSO = false");
            ConexionBD.ejecutaConsulta("Update [Perfiles] set EnUSO = true where IdPerfil = " + idPerfil.ToString());
            tienePFX();


            if (!frmEraNuevo)
                frmRes.CambiarPerfil(idPerfil);

            muestraForma(frmRes);

        }

        private void btnActivarSW_Click(object sender, EventArgs e)
        {
            // Verificar si es la primera ejecución (Se encuentra vacía la tabla de datos)
            Dictionary<long, List<string>> dxD = ConexionBD.consulta("Select Nombre, Correo From Datos");
            if (dxD.Count == 1 && dxD[0][0] == "")
            {
                // Es la primera vez que entra al sistema, muestra forma para forzar registro de usuario y correo,
                //  para el registro de licencia ó solicitud de demo
                if (frmUtilerias == null || frmUtilerias.IsDisposed)
                    frmUtilerias = new frmUtilerias();

                frmUtilerias.ShowDialog();
                // No importa si el usuario continua, sigue con el proceso normal
            }

            // A new activation form replaces the cached one each time and is shown modally. Only
            // an OK result triggers activation and the new license check.
            frmActivarSW = new frmActivarSW();
            if (frmActivarSW.ShowDialog() == DialogResult.OK)
            {
                activarLicencia();

                bool licenciaSW;
                // If the check throws, the error is logged and the method returns, leaving the
                // buttons unchanged.
                try
                {
                    licenciaSW = Licencia.checarLicenciaSoftware();
                }
                catch (Exception ex)
                {
                    Logger.Error("checarLicenciaSoftware (btnActivarSW)", ex);
                    mldDM.Message(3, "No se pudo verificar la licencia. Revise su conexión a Internet.", 10);
                    return;
                }

                // On success only Perfiles and download are enabled. btnConfiguracion is not
                // touched here.
                if (licenciaSW)
                {
                    btnPerfiles.Enabled = true;
                    btnRepDescargas.Enabled = true;
                }
                else
                {
                    btnPerfiles.Visible = false;
                    btnRepDescargas.Visible = false;
                    mldDM.Message(3, "La licencia de este software no se ha registrado o ha caducado, favor de (re)activar la licencia", 10);
                }
            }
        }

        private void btnConfiguracion_Click(object sender, EventArgs e)
        {
            if (frmUtilerias == null || frmUtilerias.IsDisposed)
                frmUtilerias = new frmUtilerias();

            muestraForma(frmUtilerias);
        }

        /// <summary>
        /// Paints btnRepDescargas as active when the active child is a results form, and btnView
        /// when it is the XML viewer. A disposed, disposing or hidden child counts as none, which
        /// paints both as inactive.
        /// </summary>
        private void ActualizarPestanas()
        {
            Form hijo = ActiveMdiChild;
            if (hijo != null && (hijo.IsDisposed || hijo.Disposing || !hijo.Visible))
                hijo = null;

            if (hijo != null)
            {
                // The handler is removed before it is added so that each child keeps a single
                // FormClosed subscription, even though activation fires many times.
                hijo.FormClosed -= HijoMdi_FormClosed;
                hijo.FormClosed += HijoMdi_FormClosed;
            }

            PintarPestana(btnRepDescargas, hijo is frmResultados);
            PintarPestana(btnView, hijo is frmVisorXML);
        }

        /// <summary>
        /// The repaint is deferred through BeginInvoke so it runs after the close finishes. It is
        /// skipped once this form is disposed or has no handle, because BeginInvoke needs one.
        /// </summary>
        private void HijoMdi_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (!IsDisposed && IsHandleCreated)
                BeginInvoke(new Action(ActualizarPestanas));
        }

        private static void PintarPestana(Button btn, bool activa)
        {
            btn.BackColor = activa ? PestanaFondoActiva : PestanaFondoNormal;
            btn.ForeColor = activa ? PestanaTextoActiva : PestanaTextoNormal;
            // Setting the hover and pressed colors to the active background keeps an active tab
            // from changing on mouse-over. Color.Empty returns inactive tabs to the default flat
            // behaviour.
            btn.FlatAppearance.MouseOverBackColor = activa ? PestanaFondoActiva : Color.Empty;
            btn.FlatAppearance.MouseDownBackColor = activa ? PestanaFondoActiva : Color.Empty;
        }



        private void btnView_Click(object sender, EventArgs e)
        {
            // Reuses an open viewer or creates one. The frmVisor field is overwritten on each
            // click.
            frmVisor = BuscarHija<frmVisorXML>() ?? new frmVisorXML();
            muestraForma(frmVisor);
        }

        /// <summary>
        /// Does nothing when no profile is flagged EnUso. Otherwise it sets the download option to
        /// "1" and opens that profile's results.
        /// </summary>
        private void btnRepDescargas_Click(object sender, EventArgs e)
        {
            ConexionBD.Ini();

            string enUsoPerfil = ConexionBD.GetValue("Select  IdPerfil from [Perfiles] where EnUso = true");

            if (!string.IsNullOrEmpty(enUsoPerfil))
            {
                Licencia.setOptionDescarga("1");
                Console.WriteLine("Actual Opc. Select: " + Licencia.getOptionDescarga());
                muestraResultados(int.Parse(enUsoPerfil));
            }
        }

        private bool validarcorreo(string email)
        {
            bool valor = false;
            string expresion;
            expresion = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
            if (System.Text.RegularExpressions.Regex.IsMatch(email, expresion))
            {
                if (System.Text.RegularExpressions.Regex.Replace(email, expresion, String.Empty).Length == 0)
                {
                    valor = true;
                }
                else
                {
                    valor = false;
                }
            }
            else
            {
                valor = false;
            }

            return valor;
        }

        /// <summary>
        /// Sends an activation request carrying the serial number and machine name. A reply of "1"
        /// changes nothing. A reply longer than 10 characters is saved as the license string. A
        /// reply of "0" requests a demo and then asks for activation again. Other short replies are
        /// ignored.
        /// </summary>
        public void activarLicencia()
        {
            string Seriada = Licencia.getSerialNumber();

            string url_post = "licencia_software_prueba.php?activar=1"
                            + "&serial=" + Licencia.P(Seriada)
                            + "&nombrepc=" + Licencia.P(Licencia.getMachineName());

            try
            {
                string Licencias = Licencia.getContenidoWeb(url_post);
                if (Licencias == "1")
                {
                    // Ya se encuentra activada, no se actualiza nada
                }
                else
                {
                    if (Licencias.Length > 10)
                    {
                        Licencia.GuardarCadenaLicencia(Seriada, Licencias);
                    }
                    else
                    {
                        // Se valida correo, se encuentra registrado
                        if (Licencias == "0")
                        {
                            string nombreCliente;
                            nombreCliente = ConexionBD.GetValue("Select Nombre from Datos where Id = 1");

                            string correoElectronico;
                            correoElectronico = ConexionBD.GetValue("Select Correo from Datos where Id = 1");

                            // An invalid stored email ends the method silently, before any demo
                            // request is sent.
                            if (!validarcorreo(correoElectronico))
                                return;


                            // Se solicita el demo por defecto
                            string url_postSolicitaDemo = "licencia_software_prueba.php?solicitar=1"
                            + "&serial=" + Licencia.P(Seriada)
                            + "&cliente=" + Licencia.P(nombreCliente)
                            + "&correo=" + Licencia.P(correoElectronico)
                            + "&nombrepc=" + Licencia.P(Licencia.getMachineName());

                            // Errors from the demo request are swallowed, so the second activation
                            // request is still sent.
                            try
                            {
                                Licencia.getContenidoWeb(url_postSolicitaDemo);
                            }
                            catch { }
                            string url_postSolicitaDemo2 = "licencia_software_prueba.php?activar=1"
                            + "&serial=" + Licencia.P(Seriada)
                            + "&nombrepc=" + Licencia.P(Licencia.getMachineName());
                            try
                            {
                                string demoAnswear = Licencia.getContenidoWeb(url_postSolicitaDemo2);

                                // Replies "2", "3" and "0" are reported as messages. A longer
                                // reply is saved, and a failed save shows an error.
                                switch (demoAnswear)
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
                                        if (demoAnswear.Length > 10)
                                        {
                                            bool response = Licencia.GuardarCadenaLicencia(Seriada, demoAnswear);
                                            if (!response)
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
            }
            catch (Exception ex)
            {
                mldDM.Message(3, "Error: " + ex.Message, 10);
            }
        }

        private void DescargasXML_Shown(object sender, EventArgs e)
        {

        }

        private void lblInfoLic_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Enables btnRepDescargas only when the EnUso profile has a non-empty PFX value. With no
        /// profile in use, pfx is set to "" and the button is disabled. It returns true on every
        /// path, and the callers in this class discard the result.
        /// </summary>
        public bool tienePFX()
        {
            string idPerfil = ConexionBD.GetValue("Select IdPerfil from [Perfiles] where EnUso = true");
            Console.WriteLine(idPerfil);

            string pfx;
            if (!string.IsNullOrEmpty(idPerfil))
            {
                pfx = ConexionBD.GetValue("Select PFX from [Perfiles] where IdPerfil =" + idPerfil);
                Console.WriteLine("Existe: " + pfx);
            }
            else
            {
                pfx = "";
            }

            if (pfx == "")
            {
                btnRepDescargas.Enabled = false;

            }
            else
            {
                btnRepDescargas.Enabled = true;
            }
            return true;
        }



        /// <summary>
        /// The three handlers are attached before Iniciar so that events raised right after the
        /// monitor starts are not lost.
        /// </summary>
        private void IniciarTimerDescargasPendientes()
        {
            _monitor.DescargaCompletada += OnDescargaCompletada;
            _monitor.MonitorActivo      += OnMonitorActivo;
            _monitor.MonitorError       += OnMonitorError;
            _monitor.Iniciar(this);
        }

        /// <summary>
        /// Shows a green message for 30 seconds and refreshes only the first non-disposed results
        /// form found among the MDI children.
        /// </summary>
        private void OnDescargaCompletada(int idDescarga)
        {
            ActualizarIndicadorMonitor($"✓ Descarga #{idDescarga} completada", System.Drawing.Color.FromArgb(39, 174, 96), 30);

            foreach (Form hijo in this.MdiChildren)
            {
                if (hijo is frmResultados tablaRes && !hijo.IsDisposed)
                {
                    tablaRes.ActualizarTabla();
                    break;
                }
            }

            Logger.Info($"UI notificada: descarga #{idDescarga} completada.");
        }

        /// <summary>
        /// The active message is passed 0 seconds, which creates no timer, so it stays until
        /// another message replaces it. When the monitor goes idle, the label is cleared after 5
        /// seconds.
        /// </summary>
        private void OnMonitorActivo(bool activo)
        {
            if (activo)
                ActualizarIndicadorMonitor("⟳ Verificando descargas...", System.Drawing.Color.FromArgb(52, 152, 219), 0);
            else
                LimpiarIndicadorMonitorConRetraso(5);
        }

        /// <summary>
        /// The red message stays for 60 seconds. The log call passes null because only a message
        /// string is available.
        /// </summary>
        private void OnMonitorError(string mensaje)
        {
            ActualizarIndicadorMonitor("⚠ Error en verificación automática", System.Drawing.Color.FromArgb(231, 76, 60), 60);
            Logger.Error("Monitor UI error: " + mensaje, null);
        }

        /// <summary>
        /// Shows the text and stops any pending clear. A positive duration starts a one-shot clear.
        /// For example, 30 gives an Interval of 30000 ms, and the first Tick clears the label, then
        /// stops and disposes its own timer. A value of 0 or less keeps the text until the next
        /// call.
        /// </summary>
        private void ActualizarIndicadorMonitor(string texto, System.Drawing.Color color, int segundos)
        {
            lblMonitor.Text = texto;
            lblMonitor.ForeColor = color;
            lblMonitor.Visible = true;

            _timerLimpiarIndicador?.Stop();
            _timerLimpiarIndicador?.Dispose();
            _timerLimpiarIndicador = null;

            if (segundos > 0)
            {
                _timerLimpiarIndicador = new Timer { Interval = segundos * 1000 };
                _timerLimpiarIndicador.Tick += (s, e) =>
                {
                    LimpiarIndicadorMonitor();
                    _timerLimpiarIndicador?.Stop();
                    _timerLimpiarIndicador?.Dispose();
                    _timerLimpiarIndicador = null;
                };
                _timerLimpiarIndicador.Start();
            }
        }

        private void LimpiarIndicadorMonitor()
        {
            lblMonitor.Text = "";
            lblMonitor.Visible = false;
        }

        /// <summary>
        /// Unlike ActualizarIndicadorMonitor, this keeps the current text and always creates a
        /// timer. For example, 5 seconds gives a 5000 ms interval.
        /// </summary>
        private void LimpiarIndicadorMonitorConRetraso(int segundos)
        {
            _timerLimpiarIndicador?.Stop();
            _timerLimpiarIndicador?.Dispose();
            _timerLimpiarIndicador = new Timer { Interval = segundos * 1000 };
            _timerLimpiarIndicador.Tick += (s, e) =>
            {
                LimpiarIndicadorMonitor();
                _timerLimpiarIndicador?.Stop();
                _timerLimpiarIndicador?.Dispose();
                _timerLimpiarIndicador = null;
            };
            _timerLimpiarIndicador.Start();
        }

        // ── Barra ajustable: DM al izquierdo; info + menú se reacomodan ──
        private void ConfigurarBarraSuperior()
        {
            lblPerfilSeleccionado.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            lblRFC.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            lblVigencia.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lblInfoLic.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            _barraSuperior = BarraAjustable.Configurar(pnlMenu, pbIcono,
                lblPerfilSeleccionado,
                new Control[]
                {
                    lblPerfilSeleccionado,
                    lblRFC,
                    btnBuscar,
                    lblVigencia,
                    lblInfoLic,
                    lblMonitor
                });
        }

        /// <summary>
        /// The monitor and any pending indicator timer are stopped before the base class raises
        /// FormClosing.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            _monitor.Detener();
            _timerLimpiarIndicador?.Stop();
            _timerLimpiarIndicador?.Dispose();
            base.OnFormClosing(e);
        }
    }
}
