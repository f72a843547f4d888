// Stand-in for the Jet OLE DB provider (System.Data.OleDb), which Mono does not implement: the
// classes and members that ConexionBD and frmNuevaDescarga call, running the program's Jet SQL on
// SQLite through Mono.Data.Sqlite. The Jet forms the code uses are translated (SELECT TOP n,
// #yyyy-mm-dd#, Now(), @@IDENTITY); "?" parameters are bound by position; SQLite errors are raised
// as OleDbException. Compiled into ImportaXML.exe when not building on Windows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbException : DbException
    {
        public OleDbException(string message, Exception inner) : base(message, inner) { }
    }

    public sealed class OleDbConnection : IDisposable
    {
        internal SqliteConnection Sqlite;

        public string ConnectionString { get; set; }

        public ConnectionState State => Sqlite == null ? ConnectionState.Closed : Sqlite.State;

        public void Open()
        {
            // Only the data source of the Jet connection string matters to SQLite.
            Match origen = Regex.Match(ConnectionString ?? "", @"Data source=([^;]+)", RegexOptions.IgnoreCase);
            if (!origen.Success)
                throw new OleDbException("La cadena de conexión no indica Data source.", null);
            if (!System.IO.File.Exists(origen.Groups[1].Value))
                throw new OleDbException("No se encontró el archivo '" + origen.Groups[1].Value + "'.", null);
            // Opening an open connection replaces its SQLite connection here, whereas
            // OleDbConnection.Open throws InvalidOperationException when the connection is already
            // open.
            Sqlite?.Dispose();
            Sqlite = new SqliteConnection("Data Source=" + origen.Groups[1].Value + ";Version=3;");
            Sqlite.Open();
        }

        public void Close() => Sqlite?.Close();

        public void Dispose() => Sqlite?.Dispose();
    }

    public sealed class OleDbParameter
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public sealed class OleDbParameterCollection : List<OleDbParameter>
    {
        public OleDbParameter AddWithValue(string parameterName, object value)
        {
            var parametro = new OleDbParameter { ParameterName = parameterName, Value = value };
            Add(parametro);
            return parametro;
        }
    }

    public sealed class OleDbCommand : IDisposable
    {
        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public int ExecuteNonQuery() => Ejecutar(c => c.ExecuteNonQuery());

        public object ExecuteScalar() => Ejecutar(c => c.ExecuteScalar());

        public OleDbDataReader ExecuteReader() => Ejecutar(c => new OleDbDataReader(c.ExecuteReader()));

        internal T Ejecutar<T>(Func<SqliteCommand, T> accion)
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("La conexión no está abierta.");
            var comando = new SqliteCommand(Traducir(CommandText), Connection.Sqlite);
            // Jet binds "?" by position, whatever the parameter is called.
            foreach (OleDbParameter parametro in Parameters)
                comando.Parameters.Add(new SqliteParameter { Value = parametro.Value ?? DBNull.Value });
            try
            {
                return accion(comando);
            }
            catch (SqliteException ex)
            {
                throw new OleDbException(ex.Message, ex);
            }
        }

        /// <summary>Turns the Jet SQL the program uses into SQLite's.</summary>
        internal static string Traducir(string sql)
        {
            string texto = (sql ?? "").Trim().TrimEnd(';');
            texto = Regex.Replace(texto, @"#(\d{4}-\d{1,2}-\d{1,2}(?: \d{1,2}:\d{2}(?::\d{2})?)?)#", "'$1'");
            texto = Regex.Replace(texto, @"\bNow\(\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
            texto = Regex.Replace(texto, @"@@IDENTITY", "last_insert_rowid()", RegexOptions.IgnoreCase);
            // Jet would run the text as written; here, for example, "SELECT TOP 5 a FROM t;"
            // becomes "SELECT a FROM t LIMIT 5".
            Match top = Regex.Match(texto, @"^SELECT\s+TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
            if (top.Success)
                texto = "SELECT " + texto.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
            return texto;
        }

        public void Dispose() { }
    }

    public sealed class OleDbDataReader : IDisposable
    {
        private readonly SqliteDataReader _lector;

        internal OleDbDataReader(SqliteDataReader lector)
        {
            _lector = lector;
        }

        public bool HasRows => _lector.HasRows;
        public int FieldCount => _lector.FieldCount;
        public object this[int i] => _lector.GetValue(i);

        public bool Read() => _lector.Read();
        public object GetValue(int i) => _lector.GetValue(i);
        public void Close() => _lector.Close();
        public void Dispose() => _lector.Dispose();
    }

    public sealed class OleDbDataAdapter : IDisposable
    {
        private readonly OleDbCommand _comando;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            _comando = selectCommand;
        }

        public int Fill(DataSet dataSet)
        {
            return _comando.Ejecutar(c =>
            {
                using (var adaptador = new SqliteDataAdapter(c))
                    return adaptador.Fill(dataSet);
            });
        }

        public void Dispose() { }
    }
}
