/*
 * Checks at startup whether a newer release is published and, if so, downloads it, verifies it,
 * installs it over the running installation and starts the new executable. Ejecutar drives the
 * whole path. It removes leftover .old files, asks Consultar for the manifest, and skips a version
 * tried in the last six hours, using the registry value that RegistrarIntento writes.
 * DescargarYPreparar runs on a worker task while ConVentana shows progress; it checks size,
 * SHA-256 and RSA signature before extracting to staging. Aplicar then copies staging over the
 * installation, renaming replaced files to .old for the next start to remove.
 */
using System;
using System.Collections.Generic;
using System.Deployment.Application;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SistemaDescargaMasiva
{
    internal static class Actualizacion
    {
        // Dónde se publican versión y paquetes.
        private static readonly string UrlBase = DataAccessTemplate.Core.Common.EnvLoader.Get("URL_ACTUALIZACIONES", "https://actualizaciones.example/");
        /// <summary>
        /// Milliseconds (5 s) for the manifest request, used as both the request timeout and the
        /// stream read timeout in Consultar.
        /// </summary>
        private const int TimeoutConsulta = 5000;
        /// <summary>
        /// Milliseconds (120 s) for the package download, applied to the request and to each read
        /// of the response stream.
        /// </summary>
        private const int TimeoutDescarga = 120000;
        /// <summary>
        /// 200 MiB, i.e. 209,715,200 bytes. It is checked against Content-Length and again as bytes
        /// arrive, because the header can be absent.
        /// </summary>
        private const long MaxBytes = 200L * 1024 * 1024;
        /// <summary>
        /// Registry subkey passed to mdlAlreRo.GetKey and SetKey; its actIntento value records the
        /// last attempted version and time.
        /// </summary>
        internal const string RutaRegistro = @"Software\VB and VBA Program Settings\DM\DXML";
        /// <summary>
        /// The package must contain this executable, its assembly version must match the manifest,
        /// and it is the process started after applying.
        /// </summary>
        private const string NombreExe = "ImportaXML.exe";

        // Llave pública con la que se verifica la firma de los paquetes.
        private const string LlavePublica = "<RSAKeyValue><Modulus>wkWVYLvJzQdKQd6k4TxGhwQtzyazssUMkAvIk+3ao54It7LgSb5jFYn78rOANM6DRbV2Cffd2IJNiJcUGapzqhsh0wrLpOifFNeKyfZ4uZEMB2/zUUI/RzmMf6ztt6QzmtouK1N1yayOi20w8k0AmD++73Z7eC9IxCbVQbnhoxn3WqGbmeVnsOOOYQ7h9wNsvVCGkkRBWdKd4tmjYIu5jnDNw3TfsQvqeWgxfaNWLF++eDCtbPLf1ghEcg0p5Vuz8Qnb92EfPIigpGUjYGPR0DQk80JA2GbetLiJRq3gjCVhI+oLGMwUdB20fQ7pc55Knzb26nYufqJ3eJxbKa8wcMNJomGA0LegNLrVxwtKAazUHXX4Rd572kCmA7mzFnsTRfLPCrupRtBXpRPrfGkRqbV0V4k5ONgCtX2KNVB1BD15Ug+qzxT06QRzKsgosXd6wjlfhZeT30oBHyqbwuwsZa0DfZIqWaE9axTIpwM2SDuVBoJNli12WzPyggODK1ax</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        // Archivos que no se reemplazan en una actualización automática: se quedan con la versión
        // de instalación. El paquete los incluye pero se omiten al aplicar.
        private static readonly string[] Excluir =
        {
            "version.txt",
            "Datos.mdb", "Datos.ldb",
        };

        // ===================================================================
        // Punto de entrada: ¿hay versión nueva?
        // ===================================================================
        public static bool Ejecutar(string[] args)
        {
            // Install folder of the running executable. It is both the target of Aplicar and the
            // folder cleared of .old files, which happens on every start, even when no update
            // follows.
            var destino = Application.StartupPath;
            LimpiarArchivosViejos(destino);

            try
            {
                // Version of this assembly; a published version is taken only when it is strictly
                // greater.
                var local = Assembly.GetExecutingAssembly().GetName().Version;
                // --actualizado is passed by the restart at the end of this method, so the new
                // instance logs the version it reached and then still checks for a newer one.
                if (args.Contains("--actualizado"))
                {
                    Logger.Info("Actualización: ahora en versión " + local);
                }
                // False tells the caller that nothing was installed and no new process was
                // started.
                if (args.Contains("--sin-actualizar")) return false;

                if (String.IsNullOrEmpty(LlavePublica))
                {
                    Logger.Advertencia("Actualización: no hay llave pública configurada; se omite.");
                    return false;
                }
                var info = Consultar(local);
                // Consultar already returns null for versions that are not newer, so this
                // comparison repeats that rule.
                if (info == null || info.Version <= local) return false;

                // Prevents an update loop: a version attempted less than six hours ago, for
                // example one whose apply failed, is not tried again yet.
                if (IntentoReciente(info.Version))
                {
                    Logger.Advertencia("Actualización: la versión " + info.Version + " falló hace poco; se reintentará más tarde.");
                    return false;
                }
                // Checked before downloading, so a read-only install folder ends the attempt
                // without fetching the package.
                if (!PuedeEscribir(destino))
                {
                    Logger.Advertencia("Actualización: sin permiso de escritura en " + destino + " (instalación en Program Files). Reinstale con el instalador actual.");
                    return false;
                }

                // Recorded before the download, so a failure or crash during download or apply
                // still counts toward the six-hour wait.
                RegistrarIntento(info.Version);
                Logger.Info("Actualización: " + local + " -> " + info.Version);
                string staging;
                // False means the worker threw, and ConVentana has already logged it. A null
                // staging path is also treated as failure.
                if (!ConVentana(info.Version, p => DescargarYPreparar(info, p), out staging) || staging == null)
                {
                    return false;
                }

                // Aplicar undoes its own changes when it fails, so returning here leaves the
                // previous files in place.
                if (!Aplicar(staging, destino))
                {
                    return false;
                }
                // Deletes the per-version temp folder that holds both the zip and staging; errors
                // are ignored because it lives under the temp path.
                try { Directory.Delete(Path.GetDirectoryName(staging), true); } catch { }
                // True tells the caller that an updated instance has been started with
                // --actualizado.
                Process.Start(new ProcessStartInfo(Path.Combine(destino, NombreExe), "--actualizado")
                {
                    WorkingDirectory = destino,
                    UseShellExecute = false,
                });
                return true;
            }
            catch (Exception ex)
            {
                // Any unexpected exception is logged and reported as no update, leaving the
                // current version running.
                Logger.Error("Actualización: error inesperado", ex);
                return false;
            }
        }

        /// <summary>
        /// Manifest data for one candidate release: version, zip file name, expected SHA-256 as
        /// lowercase hex, and signature bytes decoded from base64.
        /// </summary>
        private class InfoVersion
        {
            public Version Version;
            public string Archivo;
            public string Sha256;
            public byte[] Firma;
        }

        // ===================================================================
        // Consulta del manifest: version=.., archivo=..
        // ===================================================================
        private static InfoVersion Consultar(Version local)
        {
            try
            {
                // Adds TLS 1.2 to the allowed protocols without removing those already enabled.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                // The query sends the current version and the serial number from Licencia, both
                // URL-escaped.
                var req = (HttpWebRequest)WebRequest.Create(UrlBase + "api/version.php?v=" + Uri.EscapeDataString(local.ToString()) + "&s=" + Uri.EscapeDataString(Licencia.getSerialNumber()));
                req.Timeout = TimeoutConsulta; req.ReadWriteTimeout = TimeoutConsulta;
                string texto;
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    texto = sr.ReadToEnd();
                }
                var campos = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var linea in texto.Split('\n'))
                {
                    var i = linea.IndexOf('=');
                    if (i > 0) campos[linea.Substring(0, i).Trim()] = linea.Substring(i + 1).Trim();
                }
                Version v;
                // Without a parseable version nothing is offered.
                if (!campos.ContainsKey("version") || !Version.TryParse(campos["version"], out v)) return null;
                if (v <= local) return null;
                string archivo = campos.ContainsKey("archivo") ? campos["archivo"] : "";
                // Allows only ImportaXML_, digits and dots, then .zip. The name therefore carries
                // no path separators when it is combined into the download URL and the temp path.
                if (!Regex.IsMatch(archivo, @"^ImportaXML_[0-9.]+\.zip$")) { Logger.Advertencia("Actualización: nombre de archivo no válido: " + archivo); return null; }
                // An invalid base64 signature throws FormatException here, which the catch below
                // turns into no update.
                return new InfoVersion
                {
                    Version = v,
                    Archivo = archivo,
                    Sha256 = campos.ContainsKey("sha256") ? campos["sha256"].ToLowerInvariant() : "",
                    Firma = Convert.FromBase64String(campos.ContainsKey("firma") ? campos["firma"] : ""),
                };
            }
            catch (Exception ex)
            {
                // Network, HTTP and format errors all end here; null means no update is attempted
                // on this run.
                Logger.Advertencia("Actualización: no se pudo consultar la versión (" + ex.Message + ")");
                return null;
            }
        }

        // ===================================================================
        // Descarga, valida y extrae. Devuelve la carpeta staging con los archivos nuevos.
        // ===================================================================
        private static string DescargarYPreparar(InfoVersion info, Action<int> progreso)
        {
            // One folder per version, for example ImportaXML_act_2.1.0.0. A leftover from an
            // earlier attempt is deleted first so its files cannot mix into staging.
            var temp = Path.Combine(Path.GetTempPath(), "ImportaXML_act_" + info.Version);
            try { if (Directory.Exists(temp)) Directory.Delete(temp, true); } catch { }
            Directory.CreateDirectory(temp);
            var zip = Path.Combine(temp, info.Archivo);
            // Staging sits inside temp, so Ejecutar removes both by deleting the parent folder of
            // staging.
            var staging = Path.Combine(temp, "archivos");

            // 1) descarga con progreso
            var req = (HttpWebRequest)WebRequest.Create(UrlBase + "actualizaciones/" + info.Archivo);
            req.Timeout = TimeoutDescarga; req.ReadWriteTimeout = TimeoutDescarga;
            using (var resp = (HttpWebResponse)req.GetResponse())
            {
                // ContentLength is -1 when the server omits it. The early size check and progress
                // reports are then skipped, but the running total below still enforces MaxBytes.
                long total = resp.ContentLength;
                if (total > MaxBytes) throw new InvalidDataException("Paquete demasiado grande.");
                using (var src = resp.GetResponseStream())
                using (var dst = File.Create(zip))
                {
                    var buf = new byte[81920];
                    long acum = 0;
                    int n;
                    while ((n = src.Read(buf, 0, buf.Length)) > 0)
                    {
                        dst.Write(buf, 0, n);
                        acum += n;
                        if (acum > MaxBytes) throw new InvalidDataException("Paquete demasiado grande.");
                        // Percent received, e.g. 40,960,000 of 81,920,000 bytes gives 50. Because
                        // acum is capped at MaxBytes, acum * 100 stays well within long.
                        if (total > 0) progreso((int)(acum * 100 / total));
                    }
                }
            }

            // 2) verifica SHA-256 y firma del paquete descargado.
            var bytes = File.ReadAllBytes(zip);
            using (var sha = SHA256.Create())
            {
                // Lowercase hex without dashes, the same form Consultar stored from the manifest.
                var hash = BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
                if (hash != info.Sha256) throw new CryptographicException("SHA-256 no coincide.");
            }
            // Any thrown exception here propagates to ConVentana, which logs it and reports
            // failure.
            if (!VerificarFirma(bytes, info.Firma)) throw new CryptographicException("Firma del paquete no válida.");

            // 3) extrae en staging; ninguna entrada puede salir de esa carpeta.
            Directory.CreateDirectory(staging);
            // Full path with a trailing separator, so a sibling folder such as "archivos2" cannot
            // pass the prefix test below.
            var raiz = Path.GetFullPath(staging);
            if (!raiz.EndsWith(Path.DirectorySeparatorChar.ToString())) raiz += Path.DirectorySeparatorChar;
            using (var paquete = ZipFile.OpenRead(zip))
            {
                foreach (var entrada in paquete.Entries)
                {
                    // GetFullPath resolves ".." segments, so an entry such as "../x.dll" resolves
                    // outside raiz and aborts the whole extraction.
                    var absoluto = Path.GetFullPath(Path.Combine(staging, entrada.FullName));
                    if (!absoluto.StartsWith(raiz, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException("Ruta no permitida en el paquete: " + entrada.FullName);

                    // An empty Name marks a directory entry, whose full name ends in '/'; only the
                    // folder is created.
                    if (String.IsNullOrEmpty(entrada.Name))
                    {
                        Directory.CreateDirectory(absoluto);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(absoluto));
                    // Overwrite is on, so a later entry with the same path replaces an earlier
                    // one.
                    entrada.ExtractToFile(absoluto, true);
                }
            }

            // The package must contain the main executable.
            if (!File.Exists(Path.Combine(staging, NombreExe))) throw new InvalidDataException("El paquete no contiene ImportaXML.exe");
            var vEnPaquete = AssemblyName.GetAssemblyName(Path.Combine(staging, NombreExe)).Version;
            // A package whose executable version differs from the manifest version is rejected,
            // even though its hash and signature matched.
            if (vEnPaquete != info.Version) throw new InvalidDataException("El paquete dice " + info.Version + " pero el exe es " + vEnPaquete);

            return staging;
        }

        // Verifica la firma RSA-SHA256 de los datos con la llave pública embebida.
        internal static bool VerificarFirma(byte[] datos, byte[] firma)
        {
            // Proveedor 24 (RSA con AES): admite SHA-256.
            var parametros = new CspParameters { ProviderType = 24 };
            using (var rsa = new RSACryptoServiceProvider(parametros))
            {
                // The key is used only for this check and is not kept in a key container.
                rsa.PersistKeyInCsp = false;
                rsa.FromXmlString(LlavePublica);
                // Hashes datos with SHA-256 and checks firma with PKCS#1 v1.5 padding against the
                // public key; a mismatch returns false.
                return rsa.VerifyData(datos, "SHA256", firma);
            }
        }

        // Copia los archivos nuevos sobre la instalación; los reemplazados quedan como .old.
        // Si algo falla, deshace lo copiado y restaura los originales.
        private static bool Aplicar(string staging, string destinoRaiz)
        {
            // Pairs of original path and backup path in rename order, so rollback can undo them in
            // reverse.
            var movidos = new List<KeyValuePair<string, string>>();
            // Files written into the installation, removed first on rollback.
            var copiados = new List<string>();
            try
            {
                foreach (var origen in Directory.GetFiles(staging, "*", SearchOption.AllDirectories))
                {
                    // Path relative to staging, e.g. staging\x86\a.dll gives x86\a.dll. Excluir is
                    // compared with this whole path, so its names match only files at the staging
                    // root.
                    var relativo = origen.Substring(staging.Length).TrimStart(Path.DirectorySeparatorChar);
                    if (Excluir.Contains(relativo, StringComparer.OrdinalIgnoreCase)) continue;

                    var destino = Path.Combine(destinoRaiz, relativo);
                    Directory.CreateDirectory(Path.GetDirectoryName(destino));
                    if (File.Exists(destino))
                    {
                        // An existing file is renamed to .old instead of being overwritten. If an
                        // older .old cannot be deleted, a unique GUID-based .old name is used.
                        var respaldo = destino + ".old";
                        if (File.Exists(respaldo))
                        {
                            try { File.Delete(respaldo); }
                            catch { respaldo = destino + "." + Guid.NewGuid().ToString("N") + ".old"; }
                        }
                        File.Move(destino, respaldo);
                        movidos.Add(new KeyValuePair<string, string>(destino, respaldo));
                    }
                    // Copy without overwrite, since the target was just moved aside; any exception
                    // starts the rollback below.
                    File.Copy(origen, destino);
                    copiados.Add(destino);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Actualización: falló el reemplazo de archivos; se restaura la versión anterior", ex);
                // Copied files are deleted before backups are moved back, because each backup
                // returns to the path a copy now occupies. Each step ignores its own errors so the
                // rest still runs.
                foreach (var copiado in copiados)
                {
                    try { File.Delete(copiado); } catch { }
                }
                for (int i = movidos.Count - 1; i >= 0; i--)
                {
                    try { File.Move(movidos[i].Value, movidos[i].Key); } catch { }
                }
                return false;
            }
        }

        // Quita los archivos .old de actualizaciones anteriores.
        private static void LimpiarArchivosViejos(string carpeta)
        {
            try
            {
                // Searches all subfolders, which also catches GUID-named backups. A file that
                // cannot be deleted stays until a later start.
                foreach (var viejo in Directory.GetFiles(carpeta, "*.old", SearchOption.AllDirectories))
                {
                    try { File.Delete(viejo); } catch { }
                }
            }
            catch { }
        }

        // ¿Se puede escribir en la carpeta de la app? Si no, no se intenta (se avisa en el log).
        private static bool PuedeEscribir(string carpeta)
        {
            try
            {
                // A uniquely named file is written and removed at once; any exception, such as
                // access denied, means not writable.
                var prueba = Path.Combine(carpeta, "~prueba_" + Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(prueba, "");
                File.Delete(prueba);
                return true;
            }
            catch { return false; }
        }

        // ¿Esta misma versión ya se intentó hace menos de 6 horas? Evita reintentar en bucle.
        private static bool IntentoReciente(Version v)
        {
            // The stored value is "version|time" as written by RegistrarIntento.
            var raw = mdlAlreRo.ACad(mdlAlreRo.GetKey(RutaRegistro, "actIntento"));
            var partes = raw.Split('|');
            DateTime fecha;
            // Counts as recent only if the version matches exactly, the time parses, and it is
            // under six hours old. RoundtripKind keeps the UTC kind of the "o" format, so the
            // subtraction from UtcNow compares UTC with UTC.
            return partes.Length == 2 && partes[0] == v.ToString()
                && DateTime.TryParse(partes[1], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out fecha)
                && (DateTime.UtcNow - fecha).TotalHours < 6;
        }

        private static void RegistrarIntento(Version v)
        {
            // Stores the version, "|" and the UTC time in round-trip "o" format. A failed registry
            // write is ignored and only allows an earlier retry.
            try { mdlAlreRo.SetKey(RutaRegistro, "actIntento", v + "|" + DateTime.UtcNow.ToString("o")); } catch { }
        }

        // Corre la descarga con una ventanita de progreso; devuelve false si falló.
        private static bool ConVentana(Version v, Func<Action<int>, string> trabajo, out string resultado)
        {
            // Stays null unless the work completes without an exception.
            resultado = null;
            // ControlBox is false, so the window has no close button while the download runs.
            var ventana = new Form
            {
                FormBorderStyle = FormBorderStyle.FixedSingle, ControlBox = false,
                StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(380, 90),
                Text = "ImportaXML", TopMost = true, ShowInTaskbar = true,
            };
            try
            {
                var lblInfo = new Label { Text = "Actualizando ImportaXML a la versión " + v + "…", AutoSize = false, Location = new Point(15, 15), Size = new Size(350, 20) };
                var barra = new ProgressBar { Location = new Point(15, 45), Size = new Size(350, 20), Maximum = 100 };
                ventana.Controls.Add(lblInfo);
                ventana.Controls.Add(barra);
                ventana.Show();
                int avance = 0;
                // The worker only writes the percent into avance atomically and never touches
                // controls, which stay on this thread.
                var tarea = Task.Run(() => trabajo(p => Interlocked.Exchange(ref avance, p)));
                // Polls every 50 ms. Each pass copies the percent into the bar clamped to 0–100
                // and pumps messages with DoEvents so the window repaints while this thread waits.
                while (!tarea.IsCompleted)
                {
                    barra.Value = Math.Max(0, Math.Min(100, Volatile.Read(ref avance)));
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                ventana.Close();
                if (tarea.IsFaulted)
                {
                    // A faulted task holds an AggregateException; GetBaseException logs the
                    // exception DescargarYPreparar threw.
                    Logger.Error("Actualización: no se pudo descargar/verificar el paquete", tarea.Exception.GetBaseException());
                    return false;
                }
                resultado = tarea.Result;
                return true;
            }
            finally { ventana.Dispose(); }
        }
    }
}
