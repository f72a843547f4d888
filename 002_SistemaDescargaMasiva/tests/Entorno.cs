using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace ImportaXML.Tests
{
    /// <summary>
    /// One data folder, one folder of CFDI and one port for the whole run: the settings point the
    /// program at the servers stand-in (stubs/Servidores) on that port.
    /// </summary>
    internal static class Entorno
    {
        public static readonly string Raiz = Path.Combine(Path.GetTempPath(), "importaxml-pruebas-" + Process.GetCurrentProcess().Id);
        public static readonly string CarpetaCfdi = Path.Combine(Raiz, "cfdi");
        public static readonly string Cancelados = Path.Combine(Raiz, "cancelados.txt");
        public static readonly string CarpetaActualizaciones = Path.Combine(Raiz, "actualizaciones");
        public static readonly int Puerto;
        public static string Url => "http://127.0.0.1:" + Puerto + "/";
        private static Process _servidor;

        static Entorno()
        {
            Directory.CreateDirectory(CarpetaCfdi);
            Directory.CreateDirectory(CarpetaActualizaciones);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Raiz, "datos"));
            // stubs/bin holds the stand-in for explorer.exe, which a finished download opens.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "..", "..", "..", "..", "..", "stubs", "bin")) + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Environment.SetEnvironmentVariable("URL_SAT_AUTENTICACION", Url + "Autenticacion/Autenticacion.svc");
            Environment.SetEnvironmentVariable("URL_SAT_SOLICITUD", Url + "SolicitaDescargaService.svc");
            Environment.SetEnvironmentVariable("URL_SAT_VERIFICACION", Url + "VerificaSolicitudDescargaService.svc");
            Environment.SetEnvironmentVariable("URL_SAT_DESCARGA", Url + "DescargaMasivaService.svc");
            Environment.SetEnvironmentVariable("URL_SAT_CONSULTA", Url + "ConsultaCFDIService.svc");
            Environment.SetEnvironmentVariable("URL_ACTUALIZACIONES", Url);
            Environment.SetEnvironmentVariable("URL_LICENCIAS", Url);
            // Under the test host, Application.StartupPath is the host's folder: the blank database
            // that the build ships beside ImportaXML.exe goes there, as in an install.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Datos.mdb"), Path.Combine(Application.StartupPath, "Datos.mdb"), true);
            SistemaDescargaMasiva.ConexionBD.Ini();
        }

        /// <summary>Runs the static constructor: settings, data folder and the first Ini.</summary>
        public static void Preparar() { }

        /// <summary>Starts the stand-in with these options, or restarts it with them.</summary>
        public static void Servidor(params string[] opciones)
        {
            Detener();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Servidores.exe");
            _servidor = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Puerto + " \"" + CarpetaCfdi + "\" --cancelados \""
                + Cancelados + "\" --actualizaciones \"" + CarpetaActualizaciones + "\" --padre " + Process.GetCurrentProcess().Id + " " + string.Join(" ", opciones))
            { UseShellExecute = false, RedirectStandardOutput = true });
            _servidor.OutputDataReceived += (s, e) => { };
            _servidor.BeginOutputReadLine();
            for (int i = 0; i < 200; i++)
            {
                try
                {
                    using (var cliente = new WebClient())
                        cliente.DownloadString(Url + "ping.php");
                    return;
                }
                catch (WebException) { Thread.Sleep(50); }
            }
            throw new InvalidOperationException("El servidor de pruebas no arrancó.");
        }

        public static void Detener()
        {
            if (_servidor != null && !_servidor.HasExited)
            {
                _servidor.Kill();
                _servidor.WaitForExit();
            }
            _servidor = null;
        }

        public static T Control<T>(Control padre, string nombre) where T : Control
        {
            return (T)padre.Controls.Find(nombre, true)[0];
        }

        /// <summary>A profile row for the certificate of that RFC, downloading into its own folder.</summary>
        public static int Perfil(string rfc, string password = "clave")
        {
            string pfx = Archivos.Pfx(rfc, "clave");
            string carpeta = Path.Combine(Raiz, "descargas-" + rfc + "-" + Guid.NewGuid().ToString("N"));
            SistemaDescargaMasiva.ConexionBD.EjecutarParametros("INSERT INTO Perfiles (Nombre, RFC, EnUso) VALUES ('Perfil', ?, false)", rfc);
            int id = SistemaDescargaMasiva.ConexionBD.GetUltimoId();
            foreach (string[] campo in new[] { new[] { "PFX", pfx }, new[] { "[Password]", password }, new[] { "Carpeta", carpeta } })
                SistemaDescargaMasiva.ConexionBD.EjecutarParametros("Update Perfiles set " + campo[0] + " = ? where IdPerfil = (Select Max(IdPerfil) from Perfiles)", campo[1]);
            return id;
        }

        /// <summary>
        /// Runs a button's Click handler, as a click does; the form's own layout may keep the
        /// button hidden (frmActivarSW's btnActivar).
        /// </summary>
        public static void Clic(Form forma, string boton)
        {
            forma.GetType().GetMethod(boton + "_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(forma, new object[] { Control<Button>(forma, boton), EventArgs.Empty });
        }

        /// <summary>The messages of the alerts open now.</summary>
        public static string Alertas()
        {
            Application.DoEvents();
            var textos = new System.Text.StringBuilder();
            foreach (Form forma in Application.OpenForms)
                if (forma is DataAccessTemplate.WinForms.frmAlert && forma.Visible)
                    textos.AppendLine(Control<Label>(forma, "lblMensaje").Text);
            return textos.ToString();
        }

        public static string Log => File.Exists(SistemaDescargaMasiva.Logger.Archivo) ? File.ReadAllText(SistemaDescargaMasiva.Logger.Archivo) : "";
    }
}
