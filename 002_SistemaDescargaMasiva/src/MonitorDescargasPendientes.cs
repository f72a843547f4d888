/*
 * Polls on a timer thread for download requests still pending with the SAT and, for each one that
 * is ready, fetches its packages and records the result in the database. Iniciar starts a
 * System.Threading.Timer that calls EjecutarCiclo after RetardoInicialMs and then every
 * IntervaloMs. A cycle reads up to MaxPorCiclo requests from the last DiasAtras days and hands
 * each row to ProcesarSolicitud. That method loads the profile's PFX and fields into
 * DescargaMasiva's static members, then gets a certificate, a token, the package ids and each
 * package, updating the row's status along the way. Events go through DispararEnUI so subscribers
 * run on the thread of the control given to Iniciar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using System.Web;
using System.Xml;
using DataAccessTemplate.WinForms;

namespace SistemaDescargaMasiva
{
    public class MonitorDescargasPendientes
    {
        private System.Threading.Timer _timer;
        /// <summary>
        /// Set for the length of a cycle so a tick that arrives while one is still running returns
        /// at once; volatile makes the write visible to the thread that runs the next tick.
        /// </summary>
        private volatile bool _procesando = false;
        /// <summary>
        /// Control whose thread receives the events; when it is null, events fire on the timer
        /// thread.
        /// </summary>
        private Control _uiControl;

        /// <summary>
        /// IntervaloMs and RetardoInicialMs are read only in Iniciar, so they must be set before
        /// it; 300000 ms is five minutes and 30000 ms is thirty seconds.
        /// </summary>
        public int IntervaloMs { get; set; } = 300000;
        public int RetardoInicialMs { get; set; } = 30000;
        /// <summary>
        /// MaxPorCiclo and DiasAtras are read on every cycle, so changes take effect at the next
        /// tick.
        /// </summary>
        public int MaxPorCiclo { get; set; } = 5;
        public int DiasAtras { get; set; } = 30;

        /// <summary>
        /// DescargaCompletada carries the IdDescarga; MonitorActivo is raised with true when a
        /// cycle starts and false when it ends, whatever the outcome; MonitorError carries the
        /// message of a cycle-level failure.
        /// </summary>
        public event Action<int> DescargaCompletada;
        public event Action<bool> MonitorActivo;
        public event Action<string> MonitorError;

        public void Iniciar(Control uiControl)
        {
            _uiControl = uiControl;

            // The timer fires every IntervaloMs whether or not the last cycle finished;
            // overlapping ticks are turned away by _procesando.
            _timer = new System.Threading.Timer(_ => EjecutarCiclo(), null, RetardoInicialMs, IntervaloMs);
            Logger.Info($"Monitor de descargas iniciado. " +
                        $"Intervalo={IntervaloMs / 1000}s, " +
                        $"Retardo inicial={RetardoInicialMs / 1000}s");
        }

        public void Detener()
        {
            // Null-checked, so Detener can run before Iniciar or more than once.
            _timer?.Dispose();
            _timer = null;
            Logger.Info("Monitor de descargas detenido.");
        }

        // ── Ciclo ─────────────────────────────────────────────────────────────

        private void EjecutarCiclo()
        {
            if (_procesando)
            {
                Logger.Info("Monitor: ciclo anterior aún en curso, se omite este.");
                return;
            }

            _procesando = true;
            DispararEnUI(MonitorActivo, true);

            try
            {
                ConexionBD.EnsureConexion();

                // Dropping the time of day makes the cutoff midnight: with DiasAtras 30, a request
                // from 30 days ago at any hour is included and one from 31 days ago is not.
                string corte = DateTime.Now.AddDays(-DiasAtras).ToString("yyyy-MM-dd");

                // Orden por fecha de solicitud: la más vieja primero.
                var solicitudes = ConexionBD.consulta(
                    $"SELECT TOP {MaxPorCiclo} " +
                    "  d.IdDescarga, p.PFX, d.IdSolicitud,  " +
                    "  d.FechaInicio, d.FechaFin, p.RFC,  " +
                    "  d.RFCEmisor, d.RFCReceptor, p.Password, " +
                    "  p.Carpeta " +
                    "FROM descargas d " +
                    "INNER JOIN perfiles p ON d.IdPerfil = p.IdPerfil " +
                    "WHERE d.EstadoSolicitud IN (1, 2) " +
                    $"  AND d.FechaSolicitud >= #{corte}# " +
                    "ORDER BY d.FechaSolicitud ASC");

                // Returning inside try still runs the finally, so _procesando is cleared and
                // MonitorActivo(false) is raised.
                if (solicitudes.Count == 0)
                {
                    Logger.Info("Monitor: no hay solicitudes pendientes.");
                    return;
                }

                Logger.Info($"Monitor: encontradas {solicitudes.Count} solicitudes pendientes.");

                // Requests run one after another on this timer thread; ProcesarSolicitud catches
                // its own exceptions, so one bad row does not stop the rest.
                foreach (var fila in solicitudes.Values)
                {
                    ProcesarSolicitud(fila);
                }
            }
            catch (Exception ex)
            {
                // Reached for failures outside a single request, such as the connection check or
                // the query.
                Logger.Error("Monitor: error en ciclo de verificación", ex);
                DispararEnUI(MonitorError, ex.Message);
            }
            finally
            {
                _procesando = false;
                DispararEnUI(MonitorActivo, false);
            }
        }

        // ── Procesamiento de una solicitud ────────────────────────────────────

        private void ProcesarSolicitud(List<string> fila)
        {
            // Declared before try so the catch blocks and the finally can log and stamp it; it
            // stays 0 if fila[0] does not parse.
            int idDescarga = 0;
            // Becomes true only after every field is assigned, so rows that fail earlier, such as
            // an unparsable id or an unreadable PFX, get no UltimaVerificacion stamp.
            bool contactoSat = false;

            try
            {
                // Column positions follow the SELECT order: 0 IdDescarga, 1 PFX path, 2
                // IdSolicitud, 3 and 4 the dates, 5 RFC, 6 and 7 emisor and receptor, 8 password,
                // 9 folder.
                idDescarga = int.Parse(fila[0]);
                string pfxPath = fila[1];
                string idSolicitud = fila[2];

                Logger.Info($"Monitor: procesando IdDescarga={idDescarga}, " +
                            $"IdSolicitud={idSolicitud}");

                // Asignar datos estáticos de la solicitud
                try
                {
                    // DescargaMasiva's members are static, so these assignments carry this row's
                    // data into the calls below and are overwritten by the next row; that holds
                    // because rows are processed one at a time.
                    DescargaMasiva.Pfx = File.ReadAllBytes(pfxPath);
                }
                catch (Exception exPfx)
                {
                    Logger.Error($"Monitor: no se pudo leer PFX '{pfxPath}' " +
                                 $"para descarga {idDescarga}", exPfx);
                    // Returns before contactoSat is set, so the finally writes nothing and the row
                    // is picked up again next cycle.
                    return;
                }

                DescargaMasiva.Password = fila[8];

                DescargaMasiva.RfcSolicitante = fila[5];
                DescargaMasiva.RfcEmisor = fila[6];
                DescargaMasiva.RfcReceptor = fila[7];
                DescargaMasiva.FechaInicial = FormatearFecha(fila[3]);
                DescargaMasiva.FechaFinal = FormatearFecha(fila[4]);

                DescargaMasiva.RutaDestino = fila[9];

                contactoSat = true;

                // Certificado SAT
                X509Certificate2 certificadoSat = DescargaMasiva.ObtenerCertificado();

                // Token SAT
                string token = DescargaMasiva.ObtenerToken(certificadoSat);
                // The decoded token is wrapped as a WRAP access_token value, which Send adds as
                // the Authorization header.
                string authorization = string.Format("WRAP access_token=\"{0}\"",
                                                     HttpUtility.UrlDecode(token));

                // Verificar estado
                string idsPaquetes = DescargaMasiva.ValidarSolicitud(
                    certificadoSat, authorization, idSolicitud, idDescarga);

                // An empty package id list means the SAT has not finished; the request stays
                // pending and is checked again next cycle.
                if (string.IsNullOrEmpty(idsPaquetes))
                {
                    Logger.Info($"Monitor: descarga {idDescarga} aún no lista en el SAT.");
                    return;
                }

                Logger.Info($"Monitor: descarga {idDescarga} lista. Descargando paquetes...");

                // Saves the raw package list and sets status 4 before any download, so a later
                // failure leaves the ids stored without status 5.
                ConexionBD.ejecutaConsultaParametros(
                    $"UPDATE descargas SET idPaquete = ?, IdEstatusDescarga = 4 " +
                    $"WHERE idDescarga = {idDescarga}",
                    idsPaquetes);

                // Descargar paquetes (un IdSolicitud puede tener varios idPaquete)
                List<string> paquetes = ExtraerIdsPaquetes(idsPaquetes);

                // A failure on any package jumps to the catch blocks, so status 5 and
                // FechaDescarga are written only when every package was downloaded and saved.
                foreach (string id in paquetes)
                {
                    string paqueteB64 = DescargaMasiva.DescargarPaquete(
                        certificadoSat, authorization, id);

                    DescargaMasiva.GuardarSolicitud(id, paqueteB64);
                }

                ConexionBD.ejecutaConsulta(
                    $"UPDATE descargas SET IdEstatusDescarga = 5 " +
                    $"WHERE idDescarga = {idDescarga}");

                // Fecha de llegada del paquete. Sólo se escribe si quedó vacía.
                ConexionBD.ejecutaConsulta(
                    $"UPDATE descargas SET FechaDescarga = Now() " +
                    $"WHERE FechaDescarga Is Null AND idDescarga = {idDescarga}");

                Logger.Info($"Monitor: descarga {idDescarga} completada exitosamente.");

                NotificacionesDescarga.Mostrar(
                    idDescarga, fila[5], fila[3], fila[4], paquetes.Count, "Automática");

                DispararEnUI(DescargaCompletada, idDescarga);
            }
            catch (SatComunicacionException exComm)
            {
                // None of these handlers rethrow, so the cycle moves on to the next row.
                Logger.Error($"Monitor: error de red en descarga {idDescarga}", exComm);
            }
            catch (SatRespuestaException exResp)
            {
                Logger.Error($"Monitor: SAT rechazó descarga {idDescarga}: " +
                             exResp.Message, exResp);
            }
            catch (Exception ex)
            {
                Logger.Error($"Monitor: error inesperado en descarga {idDescarga}", ex);
            }
            finally
            {
                // Cada intento (éxito o fallo): sella cuándo se contactó al
                // SAT. Evita que un error de red deje la solicitud sin rastro.
                if (contactoSat && idDescarga > 0)
                {
                    try
                    {
                        ConexionBD.ejecutaConsulta(
                            $"UPDATE descargas SET UltimaVerificacion = Now() " +
                            $"WHERE idDescarga = {idDescarga}");
                    }
                    catch (Exception exSello)
                    {
                        Logger.Error($"Monitor: no se pudo registrar " +
                                     $"UltimaVerificacion de {idDescarga}", exSello);
                    }
                }
            }
        }

        private static string FormatearFecha(string valor)
        {
            // Parses with the current culture and returns yyyy-MM-dd; text that does not parse is
            // passed through unchanged.
            if (!DateTime.TryParse(valor, out DateTime fecha))
                return valor;

            return fecha.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// The value from ValidarSolicitud may hold several sibling elements, so it is wrapped in
        /// &lt;root&gt; to form one document and each child's trimmed text becomes an id. Example:
        /// "&lt;a&gt;X&lt;/a&gt;&lt;a&gt;Y&lt;/a&gt;" yields X and Y, and plain "X" yields X
        /// through its single text node. Text that is not valid XML falls to the catch and becomes
        /// one trimmed id; empty input gives an empty list.
        /// </summary>
        private static List<string> ExtraerIdsPaquetes(string innerXml)
        {
            var ids = new List<string>();
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml("<root>" + innerXml + "</root>");
                foreach (XmlNode nodo in doc.DocumentElement.ChildNodes)
                {
                    string id = nodo.InnerText.Trim();
                    if (!string.IsNullOrEmpty(id))
                        ids.Add(id);
                }
            }
            catch
            {
                if (!string.IsNullOrEmpty(innerXml))
                    ids.Add(innerXml.Trim());
            }
            return ids;
        }

        /// <summary>
        /// Uses Invoke, which waits for the UI thread, only when the control is alive, has a handle
        /// and is on another thread; otherwise the handlers run on the current thread. Handler
        /// exceptions are logged and not rethrown, so they cannot end a cycle.
        /// </summary>
        private void DispararEnUI<T>(Action<T> evento, T argumento)
        {
            if (evento == null)
                return;

            try
            {
                if (_uiControl != null
                    && !_uiControl.IsDisposed
                    && _uiControl.IsHandleCreated
                    && _uiControl.InvokeRequired)
                {
                    _uiControl.Invoke(evento, argumento);
                }
                else
                {
                    evento(argumento);
                }
            }
            catch (Exception exUi)
            {
                Logger.Error("Monitor: error al disparar evento UI", exUi);
            }
        }
    }
}
