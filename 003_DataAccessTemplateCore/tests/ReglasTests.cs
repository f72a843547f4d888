/*
 * Unit tests that need no database. They set process-wide keys through Motores.Claves, then
 * exercise EnvLoader, the factory, connection strings, conversions, formatting and the logger, and
 * clear the keys afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using DataAccessTemplate.Core.Common;
using DataAccessTemplate.Core.Conversions;
using DataAccessTemplate.Core.Data;
using DataAccessTemplate.Core.Data.Providers;
using Xunit;

namespace DataAccessTemplate.Core.Tests
{
    /// <summary>
    /// The environment and EnvLoader are shared by the whole process, so tests in this collection
    /// run one at a time instead of overwriting each other's keys.
    /// </summary>
    [CollectionDefinition("env", DisableParallelization = true)]
    public class ColeccionEnv { }

    [Collection("env")]
    public class ReglasTests
    {
        [Fact]
        public void EnvLoader_lee_comillas_primer_igual_comentarios_y_vacio_al_entorno()
        {
            string archivo = Path.GetTempFileName();
            // The assertions expect several things from this file: the lower-case last line
            // replaces A, the first equals sign splits B, a "#" after the sign stays in C, and
            // lines with no key or no equals sign are skipped.
            File.WriteAllLines(archivo, new[]
            {
                "# comentario", "A=\"con comillas\"", "B='b=c'", "=sin llave", "sin igual",
                "C= # no es comentario", "VACIA=", "a=ultima"
            });
            // Clears the database keys and resets EnvLoader before the file is loaded.
            Motores.Claves(new Dictionary<string, string>());
            // Set before loading so that the file's empty VACIA= meets an existing value; the
            // assertion below expects that value to survive.
            Environment.SetEnvironmentVariable("VACIA", "del entorno");
            try
            {
                EnvLoader.Load(archivo);
                Assert.Equal("ultima", EnvLoader.Get("A"));
                Assert.Equal("b=c", EnvLoader.Get("B"));
                Assert.Equal("# no es comentario", EnvLoader.Get("C"));
                Assert.Equal("del entorno", EnvLoader.Get("VACIA"));
                Assert.Equal("x", EnvLoader.Get("NO_EXISTE", "x"));
                Assert.Equal(3, EnvLoader.GetInt("NO_EXISTE", 3));
                Assert.Contains("NO_EXISTE", Assert.Throws<InvalidOperationException>(() => EnvLoader.GetRequired("NO_EXISTE")).Message);
            }
            finally
            {
                // VACIA is removed and EnvLoader reset so that no later test reads this file's
                // values.
                Environment.SetEnvironmentVariable("VACIA", null);
                EnvLoader.Reset();
                File.Delete(archivo);
            }
        }

        [Fact]
        public void Fabrica_elige_el_motor_por_nombre_y_falla_con_su_mensaje()
        {
            // Engine names are expected to match without regard to case: "sqlserver" here and
            // "MySql" below both select an engine.
            Motores.Claves(new Dictionary<string, string> { { "DB_ENGINE", "sqlserver" }, { "DB_CONNECTION_STRING", "Server=x;Database=y;" } });
            Assert.IsType<SqlServerDbAccess>(DbAccessFactory.CreateFromEnv());

            Motores.Claves(new Dictionary<string, string> { { "DB_ENGINE", "Oracle" }, { "DB_CONNECTION_STRING", "x" } });
            Assert.Contains("DB_ENGINE invalido", Assert.Throws<NotSupportedException>(() => DbAccessFactory.CreateFromEnv()).Message);

            // With no keys at all, the error names DB_ENGINE. With an engine and a host but no
            // DB_CONNECTION_STRING, it names DB_NAME.
            Motores.Claves(new Dictionary<string, string>());
            Assert.Contains("DB_ENGINE", Assert.Throws<InvalidOperationException>(() => DbAccessFactory.CreateFromEnv()).Message);

            Motores.Claves(new Dictionary<string, string> { { "DB_ENGINE", "MySql" }, { "DB_HOST", "h" } });
            Assert.Contains("DB_NAME", Assert.Throws<InvalidOperationException>(() => DbAccessFactory.CreateFromEnv()).Message);
            Motores.Claves(new Dictionary<string, string>());

            // A blank connection string passed directly gets ArgumentException, not the
            // InvalidOperationException used for missing keys.
            Assert.Throws<ArgumentException>(() => DbAccessFactory.Create(DatabaseType.MySql, " "));
        }

        [Fact]
        public void Cadena_de_conexion_de_cada_motor()
        {
            // With DB_PORT absent, each engine is expected to get its usual port: 1433 for SQL
            // Server, 3306 for MySQL and 5432 for PostgreSQL.
            var claves = new Dictionary<string, string> { { "DB_HOST", "srv" }, { "DB_NAME", "base" }, { "DB_USER", "u" }, { "DB_PASSWORD", "p" } };
            Motores.Claves(claves);
            Assert.Equal("Server=srv,1433;Database=base;User Id=u;Password=p;", ConnectionStringBuilder.Build(DatabaseType.SqlServer));
            Assert.Equal("Server=srv;Port=3306;Database=base;Uid=u;Pwd=p;", ConnectionStringBuilder.Build(DatabaseType.MySql));
            Assert.Equal("Host=srv;Port=5432;Database=base;Username=u;Password=p;", ConnectionStringBuilder.Build(DatabaseType.PostgreSql));

            // A host naming an instance, such as srv\SQLEXPRESS, is expected to leave the port out
            // even though DB_PORT is 1500.
            claves["DB_HOST"] = @"srv\SQLEXPRESS";
            claves["DB_PORT"] = "1500";
            Motores.Claves(claves);
            Assert.Equal(@"Server=srv\SQLEXPRESS;Database=base;User Id=u;Password=p;", ConnectionStringBuilder.Build(DatabaseType.SqlServer));
            Motores.Claves(new Dictionary<string, string>());
        }

        /// <summary>
        /// Subclass that only exposes the protected BuildInsertWithIdentity, so its SQL text can be
        /// compared directly.
        /// </summary>
        private class SqlServerVisible : SqlServerDbAccess
        {
            public SqlServerVisible() : base("Server=x;") { }
            public string Texto(string sql) => BuildInsertWithIdentity(sql, "id");
        }

        [Fact]
        public void SqlServer_recupera_el_id_con_SCOPE_IDENTITY()
        {
            // The insert is expected to be followed, in the same batch, by a SELECT of
            // SCOPE_IDENTITY cast to DECIMAL(38,0).
            Assert.Equal("INSERT INTO t (a) VALUES (@p0); SELECT CAST(SCOPE_IDENTITY() AS DECIMAL(38,0));",
                new SqlServerVisible().Texto("INSERT INTO t (a) VALUES (@p0)"));
        }

        [Fact]
        public void Conversiones_seguras()
        {
            Assert.Equal(5, ConvertHelper.ToInt("x", 5));
            Assert.Equal(1234.5m, ConvertHelper.ToDecimal("1234.5"));
            Assert.True(ConvertHelper.ToBool("1"));
            Assert.False(ConvertHelper.ToBool("no", false));
            Assert.Null(ConvertHelper.ToNullableDateTime(DBNull.Value));
            Assert.Equal(DBNull.Value, ConvertHelper.ToDbValue(null));

            DataTable tabla = new DataTable();
            tabla.Columns.Add("n", typeof(string));
            tabla.Columns.Add("f", typeof(object));
            // Column f holds DBNull, so the row helpers are expected to give the supplied "-" for
            // a string and null for a nullable date.
            tabla.Rows.Add("42", DBNull.Value);
            DataRow fila = tabla.Rows[0];
            Assert.Equal(42, fila.GetInt("n"));
            Assert.Equal("-", fila.GetString("f", "-"));
            Assert.Null(fila.GetNullableDateTime("f"));

            // The comma is read as a thousands separator, so "1,234.50" gives 1234.5, and Moneda
            // writes that value back the same way.
            Assert.Equal(1234.5m, FormatHelper.ParseMoneda("1,234.50"));
            Assert.Equal("1,234.50", FormatHelper.Moneda(1234.5m));
            Assert.Equal("-", FormatHelper.FechaVisible(null));
        }

        [Fact]
        public void FechaSql_y_numeros_no_siguen_a_la_cultura()
        {
            // This culture uses "." as the time separator and "," as the decimal separator, which
            // exposes any formatting that follows the current culture. For example, a "HH:mm:ss"
            // format would print 14.07.09 here instead of 14:07:09.
            CultureInfo anterior = Thread.CurrentThread.CurrentCulture;
            CultureInfo cultura = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            cultura.DateTimeFormat.TimeSeparator = ".";
            cultura.DateTimeFormat.DateSeparator = "/";
            cultura.NumberFormat.NumberDecimalSeparator = ",";
            cultura.NumberFormat.NumberGroupSeparator = ".";
            Thread.CurrentThread.CurrentCulture = cultura;
            try
            {
                DateTime fecha = new DateTime(2024, 3, 5, 14, 7, 9);
                Assert.Equal("2024-03-05 14:07:09", FormatHelper.FechaSql(fecha));
                Assert.Equal("2024-03-05", FormatHelper.FechaSql(fecha, false));
                Assert.Equal(3.5m, ConvertHelper.ToDecimal(3.5m));
                Assert.Equal(3.5, ConvertHelper.ToDouble(3.5));
                Assert.Equal(3.5m, FormatHelper.ParseMoneda(3.5m));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = anterior;
            }
        }

        [Fact]
        public void AppLogger_escribe_en_consola_y_archivo()
        {
            string archivo = Path.GetTempFileName();
            var consola = new StringWriter();
            // Console.Out is captured and put back before any assertion runs.
            TextWriter anterior = Console.Out;
            Console.SetOut(consola);
            try
            {
                var logger = new AppLogger(archivo);
                logger.Info("hola");
                logger.Warn("cuidado");
                logger.Error("fallo", new InvalidOperationException("detalle"));
            }
            finally
            {
                Console.SetOut(anterior);
            }
            string[] lineas = File.ReadAllLines(archivo);
            // One line is expected per call, each ending in its level tag and message; the error
            // line also carries the exception's type name and message.
            Assert.Equal(3, lineas.Length);
            Assert.EndsWith("[INFO] hola", lineas[0]);
            Assert.EndsWith("[WARN] cuidado", lineas[1]);
            Assert.EndsWith("[ERROR] fallo | InvalidOperationException: detalle", lineas[2]);
            Assert.Contains("[WARN] cuidado", consola.ToString());
            File.Delete(archivo);
        }
    }
}
