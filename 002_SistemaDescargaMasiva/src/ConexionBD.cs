/*
 * Holds one shared OleDb connection to an Access database file and wraps the query calls the rest
 * of the program makes through it. Ini first makes sure the user's database file exists, copying
 * it from an earlier installation's folder or from beside the executable. It then opens the
 * connection and adds missing columns once per run. Every query helper calls EnsureConexion first,
 * which reopens the connection under the same lock when it is null, closed or broken. Failures
 * surface differently per helper: the Ejecutar family returns the error text, AbrirTabla returns
 * an empty table, AbrirReader returns null, and GetValor and Consulta let exceptions through.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

namespace SistemaDescargaMasiva
{
    public static class ConexionBD
    {
        /// <summary>
        /// The single connection every helper uses; it is assigned only inside Ini, which always
        /// runs under _lockConexion.
        /// </summary>
        private static OleDbConnection _conexion;
        public static string FormatoFechaSql { get; set; }

        /// <summary>
        /// The lock keeps a first open and a reconnect from interleaving; C# locks are reentrant
        /// for the same thread, which is why EnsureConexion can call Ini while already holding it.
        /// If Open throws, _conexion is left as an unopened object in state Closed, so the next
        /// EnsureConexion tries again.
        /// </summary>
        public static void Ini()
        {
            lock (_lockConexion)
            {
                // Must come first because the connection string points at RutasApp.BaseDatos,
                // which has to exist before Open.
                PrepararBaseDatos();

                _conexion = new OleDbConnection
                {
                    ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" +
                        "Data source=" + RutasApp.BaseDatos + ";" +
                        "Jet OLEDB:Database Password=DB_PASSWORD;"
                };
                _conexion.Open();
                Logger.Info("Conexión a BD abierta.");
                // Runs after Open because the column checks query through _conexion; on reconnects
                // it returns at once since _esquemaVerificado is already set.
                ActualizarEsquema();
            }
        }

        /// <summary>
        /// Deja lista la base de datos del usuario.
        /// </summary>
        /// <remarks>
        /// Si todavía no existe, se copia la base de una instalación anterior
        /// o, si no hay, la que viene junto al ejecutable.
        /// </remarks>
        private static void PrepararBaseDatos()
        {
            // An existing file is never overwritten, so copying happens only when the target is
            // missing.
            if (File.Exists(RutasApp.BaseDatos))
                return;

            // A database from an earlier installation takes priority over the one shipped next to
            // the executable.
            string origen = BuscarBaseAnterior()
                ?? Path.Combine(Application.StartupPath, "Datos.mdb");

            // This exception is not caught in Ini, so the caller of Ini or EnsureConexion receives
            // it.
            if (!File.Exists(origen))
                throw new FileNotFoundException(
                    "No se encontró la base de datos de la instalación.", origen);

            // CreateDirectory does nothing when the folder already exists, and File.Copy needs the
            // folder to be there.
            Directory.CreateDirectory(RutasApp.CarpetaDatos);
            File.Copy(origen, RutasApp.BaseDatos);
            // Resets attributes carried over by the copy, read-only included, so the database can
            // be written.
            File.SetAttributes(RutasApp.BaseDatos, FileAttributes.Normal);

            Logger.Info("Base de datos copiada a " + RutasApp.BaseDatos);
        }

        /// <summary>
        /// Busca un Datos.mdb de una instalación anterior. Elige la más
        /// reciente por fecha de escritura.
        /// </summary>
        private static string BuscarBaseAnterior()
        {
            // ProgramW6432 names the 64-bit Program Files folder even from a 32-bit process; when
            // it is not set, the SpecialFolder value is used instead.
            string pf64 = Environment.GetEnvironmentVariable("ProgramW6432")
                          ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            string pf86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

            string[] carpetas = new[]
            {
                Path.Combine(pf64, @"AlreRo\ImportaXML"),
                Path.Combine(pf86, @"AlreRo\ImportaXML"),
                Path.Combine(pf64, "ImportaXML"),
                Path.Combine(pf86, "ImportaXML")
            };

            string elegida = null;
            DateTime masReciente = DateTime.MinValue;

            foreach (string carpeta in carpetas)
            {
                try
                {
                    // Skips the folder the program runs from, compared as full paths without a
                    // trailing backslash and ignoring case, so the shipped Datos.mdb beside the
                    // executable is not taken for an earlier installation's.
                    if (string.IsNullOrEmpty(carpeta)
                        || string.Equals(
                            Path.GetFullPath(carpeta).TrimEnd('\\'),
                            Path.GetFullPath(Application.StartupPath).TrimEnd('\\'),
                            StringComparison.OrdinalIgnoreCase))
                        continue;

                    string mdb = Path.Combine(carpeta, "Datos.mdb");
                    if (!File.Exists(mdb))
                        continue;

                    DateTime fecha = File.GetLastWriteTime(mdb);
                    // Strict greater-than keeps the first folder on a tie; if no file is found,
                    // elegida stays null and the caller falls back to the shipped copy.
                    if (fecha > masReciente)
                    {
                        elegida = mdb;
                        masReciente = fecha;
                    }
                }
                catch { }
            }

            if (elegida != null)
                Logger.Info("Se encontró una base de datos de una instalación anterior: " + elegida);

            return elegida;
        }

        /// <summary>
        /// Agrega al Access las columnas que esta versión de la app necesita
        /// y que todavía no existen. Corre una vez por ejecución.
        /// </summary>
        private static void ActualizarEsquema()
        {
            if (_esquemaVerificado)
                return;
            // Set before the columns are added, so a failing ALTER is not retried in the same run.
            _esquemaVerificado = true;

            AgregarColumnaSiNoExiste("Descargas", "UltimaVerificacion", "DATETIME");
            AgregarColumnaSiNoExiste("Descargas", "FechaDescarga", "DATETIME");
        }

        /// <summary>
        /// Probes for the column and adds it only when the probe raises OleDbException; an ALTER
        /// failure is only logged, so Ini continues even when a column could not be added.
        /// Exceptions other than OleDbException from the probe leave Ini. The shown callers pass
        /// literal names, which go into the SQL text as given.
        /// </summary>
        private static void AgregarColumnaSiNoExiste(string tabla, string columna, string tipo)
        {
            // Se prueba con un SELECT: si la columna ya está no da error,
            // si no, da error de OleDb.
            try
            {
                // On an empty table this still succeeds when the column exists, since TOP 1
                // returns no row rather than an error.
                using (var cmd = new OleDbCommand(
                    $"SELECT TOP 1 [{columna}] FROM [{tabla}]", _conexion))
                    cmd.ExecuteScalar();
                return;   // ya existe
            }
            catch (OleDbException) { /* no existe: hay que agregarla */ }

            try
            {
                using (var cmd = new OleDbCommand(
                    $"ALTER TABLE [{tabla}] ADD COLUMN [{columna}] {tipo}", _conexion))
                    cmd.ExecuteNonQuery();
                Logger.Info($"Esquema: columna {tabla}.{columna} agregada.");
            }
            catch (Exception ex)
            {
                Logger.Error($"Esquema: no se pudo agregar {tabla}.{columna}", ex);
            }
        }

        /// <summary>Reabre la conexión si se cayó.</summary>
        public static void EnsureConexion()
        {
            lock (_lockConexion)
            {
                // Closed also covers a connection left unopened when Open threw in an earlier Ini.
                if (_conexion == null
                    || _conexion.State == ConnectionState.Closed
                    || _conexion.State == ConnectionState.Broken)
                {
                    Logger.Advertencia("Conexión a BD caída o nula — reconectando.");
                    // Disposes the old object before Ini replaces it; if Ini throws, the caller
                    // gets that exception.
                    _conexion?.Dispose();
                    Ini();
                }
            }
        }

        /// <summary>
        /// Devuelve la conexión única, reabriéndola si se cayó.
        /// </summary>
        public static OleDbConnection Conexion
        {
            get
            {
                // The lock covers only this reconnect check; the returned connection is then used
                // without it.
                EnsureConexion();
                return _conexion;
            }
        }

        /// <summary>
        /// Success is told apart from failure only by the exact string "Correcto"; any other return
        /// value is the provider's error text. Only OleDbException is caught, so other exceptions
        /// propagate.
        /// </summary>
        public static string Ejecutar(string query)
        {
            EnsureConexion();
            using (var cmd = new OleDbCommand(query, _conexion))
            {
                try
                {
                    cmd.ExecuteNonQuery();
                    return "Correcto";
                }
                catch (OleDbException ex)
                {
                    Logger.Error("Error BD Ejecutar: " + query, ex);
                    return ex.Message;
                }
            }
        }

        public static string EjecutarParametros(string query, string parametro)
        {
            EnsureConexion();
            using (var cmd = new OleDbCommand(query, _conexion))
            {
                // OleDb binds parameters by position, so the value fills the first ? placeholder
                // and the name @param1 is not matched against the query.
                cmd.Parameters.AddWithValue("@param1", parametro);
                try
                {
                    cmd.ExecuteNonQuery();
                    return "Correcto";
                }
                catch (OleDbException ex)
                {
                    Logger.Error("Error BD EjecutarParametros: " + query + " | param=" + parametro, ex);
                    return ex.Message;
                }
            }
        }

        /// <summary>
        /// Binds the byte array as the one positional parameter; unlike the other helpers, the
        /// query text is left out of the error log.
        /// </summary>
        public static string EjecutarBlob(string query, byte[] datos)
        {
            EnsureConexion();
            using (var cmd = new OleDbCommand(query, _conexion))
            {
                cmd.Parameters.AddWithValue("@Archivo", datos);
                try
                {
                    cmd.ExecuteNonQuery();
                    return "Correcto";
                }
                catch (OleDbException ex)
                {
                    Logger.Error("Error BD EjecutarBlob", ex);
                    return ex.Message;
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row as text, or an empty string when there are no
        /// rows; DBNull also yields an empty string through its ToString. Query errors are not
        /// caught.
        /// </summary>
        public static string GetValor(string query)
        {
            EnsureConexion();
            using (var cmd = new OleDbCommand(query, _conexion))
            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                if (reader.HasRows && reader.Read())
                    return Cad(reader[0]);
                return string.Empty;
            }
        }

        public static int GetUltimoId()
        {
            EnsureConexion();
            using (var cmd = new OleDbCommand("SELECT @@IDENTITY", _conexion))
            {
                object valor = cmd.ExecuteScalar();
                return valor == null || valor == DBNull.Value ? 0 : Convert.ToInt32(valor);
            }
        }

        /// <summary>
        /// Keys are row numbers from 0 in read order, and every value becomes text through Cad with
        /// newlines and tabs replaced by &lt;br&gt; and &lt;tab&gt; markers. Example: a value
        /// "a\nb" is stored as "a&lt;br&gt;b". No rows give an empty dictionary; query errors are
        /// not caught.
        /// </summary>
        public static Dictionary<long, List<string>> Consulta(string query)
        {
            EnsureConexion();
            var resultado = new Dictionary<long, List<string>>();
            using (var cmd = new OleDbCommand(query, _conexion))
            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                long fila = 0;
                while (reader.Read())
                {
                    var valores = new List<string>();
                    for (int i = 0; i < reader.FieldCount; i++)
                        valores.Add(Cad(reader.GetValue(i)).Replace("\n", "<br>").Replace("\t", "<tab>"));
                    resultado[fila++] = valores;
                }
            }
            return resultado;
        }

        public static DataTable AbrirTabla(string query)
        {
            EnsureConexion();
            DataTable tabla = new DataTable();
            try
            {
                using (var cmd = new OleDbCommand(query, _conexion))
                using (var adaptador = new OleDbDataAdapter(cmd))
                {
                    DataSet ds = new DataSet();
                    adaptador.Fill(ds);
                    if (ds.Tables.Count > 0)
                        tabla = ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                // After a logged error the caller gets an empty DataTable with no columns, the
                // same as a query that returns no result set.
                Logger.Error("Error AbrirTabla: " + query, ex);
            }
            return tabla;
        }

        /// <summary>
        /// The caller owns the returned reader and must close it; the command is not disposed here.
        /// Errors are logged and give null.
        /// </summary>
        public static OleDbDataReader AbrirReader(string query)
        {
            EnsureConexion();
            try
            {
                var cmd = new OleDbCommand(query, _conexion);
                return cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                Logger.Error("Error AbrirReader: " + query, ex);
                return null;
            }
        }

        // ─────────────────────────────────────────────────────────────
        //  ALIAS de compatibilidad para archivos con nombres en inglés
        // ─────────────────────────────────────────────────────────────
        internal static string ejecutaConsultaParametros(string query, string parametro)
            => EjecutarParametros(query, parametro);

        internal static string ejecutaConsulta(string query)
            => Ejecutar(query);

        internal static Dictionary<long, List<string>> consulta(string query)
            => Consulta(query);

        internal static string GetValue(string query)
            => GetValor(query);

        internal static int GetLastInsertedId()
            => GetUltimoId();

        internal static void FormAcom(Form forma)
            => AjustarFormulario(forma);

        internal static OleDbDataReader OpenRec(string SQL)
            => AbrirReader(SQL);

        internal static OleDbConnection conexion => Conexion;

        public static int Equivalencia(int total, int porcentaje)
        {
            // The multiplication happens before the division and uses integer arithmetic, so the
            // result truncates: total 7 at 50 percent gives 350 / 100 = 3.
            return total * porcentaje / 100;
        }

        // ─────────────────────────────────────────────────────────────
        //  Helpers públicos
        // ─────────────────────────────────────────────────────────────
        public static string Cad(object obj)
        {
            return obj != null ? obj.ToString() : string.Empty;
        }

        public static decimal Num(object obj)
        {
            decimal resultado;
            // Parses with the current culture; null or text that does not parse gives 0, because
            // TryParse sets the out value to 0 on failure.
            decimal.TryParse(Cad(obj), out resultado);
            return resultado;
        }

        public static string FormatoFecha(DateTime fecha)
        {
            // Month and day are padded to two digits and the year is written as is, regardless of
            // culture.
            return string.Format("{0}-{1:D2}-{2:D2}", fecha.Year, fecha.Month, fecha.Day);
        }

        public static void AjustarFormulario(Form formulario)
        {
            try
            {
                // Casting a non-DescargasXML parent throws InvalidCastException, and the ?? throw
                // turns a null parent into the same exception. Only a form inside a DescargasXML
                // parent is sized to the primary screen's working area; any other form lands in
                // the catch.
                DescargasXML main = (DescargasXML)formulario.MdiParent ?? throw new InvalidCastException();
                formulario.Size = Screen.PrimaryScreen.WorkingArea.Size;
            }
            catch
            {
                formulario.MaximizeBox = true;
                formulario.Location = new System.Drawing.Point(0, 0);
            }
        }

        /// <summary>
        /// Static field initializers run before the fields are first used, so the lock object
        /// exists even though it is declared last.
        /// </summary>
        private static readonly object _lockConexion = new object();
        /// <summary>
        /// Set once by ActualizarEsquema and never cleared, so reconnects skip the schema check.
        /// </summary>
        private static bool _esquemaVerificado = false;
    }
}
