/*
 * Implements the shared data-access contract once on top of the ADO.NET base classes. Subclasses
 * supply the provider factory and the identity-returning insert syntax, and may change the
 * parameter prefix. Each instance owns one lazily created connection and at most one transaction;
 * every query method goes through CreateCommand, which opens the connection, enlists the current
 * transaction and binds the parameters. Insert, Update and Delete build their SQL from
 * dictionaries, and the transaction helpers wrap a delegate between begin and commit or rollback.
 */
namespace DataAccessTemplate.Core.Data.Base
{
    using DataAccessTemplate.Core.Common;
    using DataAccessTemplate.Core.Conversions;
    using DataAccessTemplate.Core.Data.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    /// <summary>
    /// Clase base abstracta que implementa <see cref="IDbAccess"/> usando las clases base de ADO.NET:
    /// <see cref="DbConnection"/>, <see cref="DbTransaction"/>, <see cref="DbCommand"/> y
    /// <see cref="DbDataAdapter"/>, de modo que una sola implementacion cubre SQL Server, MySQL
    /// y PostgreSQL. Las subclases solo necesitan aportar la fabrica del provider y los pequenos
    /// detalles propios de cada motor.
    /// </summary>
    public abstract class DbAccessBase : IDbAccess
    {
        /// <summary>Cadena de conexion usada para abrir la conexion.</summary>
        protected readonly string ConnectionString;

        /// <summary>Logger de la aplicacion.</summary>
        protected readonly IAppLogger Logger;

        /// <summary>
        /// Created on the first Open and reused for the object's lifetime; Close only closes it, so
        /// a later call reopens the same object.
        /// </summary>
        private DbConnection _connection;
        /// <summary>
        /// Non-null exactly while a transaction is active; CreateCommand attaches it to every
        /// command, so all work between begin and commit shares it.
        /// </summary>
        private DbTransaction _transaction;
        private bool _disposed;

        /// <summary>
        /// Fabrica de proveedores ADO.NET del motor correspondiente.
        /// </summary>
        protected abstract DbProviderFactory Factory { get; }

        /// <summary>
        /// Construye la sentencia de insercion que recupera el identificador generado,
        /// segun la sintaxis del motor (SCOPE_IDENTITY, LAST_INSERT_ID o RETURNING).
        /// </summary>
        protected abstract string BuildInsertWithIdentity(string insertSql, string identityColumn);

        /// <summary>
        /// Prefijo de parametro usado por el motor ("@" en SQL Server, PostgreSQL y MySQL
        /// con MySqlConnector).
        /// </summary>
        protected virtual string ParameterPrefix => "@";

        protected DbAccessBase(string connectionString, IAppLogger logger = null)
        {
            Guard.AgainstNullOrEmpty(connectionString, "connectionString");
            ConnectionString = connectionString;
            // Without a logger, a console-only AppLogger is used, since no file path is passed.
            Logger = logger ?? new AppLogger();
        }

        public bool InTransaction => _transaction != null;

        public void Open()
        {
            if (_connection == null)
            {
                _connection = Factory.CreateConnection();
                if (_connection == null)
                {
                    throw new InvalidOperationException("El DbProviderFactory no pudo crear una conexion.");
                }

                _connection.ConnectionString = ConnectionString;
            }

            // Checking the state makes Open idempotent, so the call that CreateCommand makes for
            // every command leaves an open connection alone.
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }
        }

        public void Close()
        {
            // A transaction still pending at Close is rolled back first, so its work is discarded
            // rather than left on the connection.
            if (_transaction != null)
            {
                RollbackTransaction();
            }

            if (_connection != null && _connection.State != ConnectionState.Closed)
            {
                _connection.Close();
            }
        }

        public DataTable Select(string sql, Dictionary<string, object> parameters = null)
        {
            DataTable table = new DataTable();

            using (DbCommand command = CreateCommand(sql, parameters))
            using (DbDataAdapter adapter = Factory.CreateDataAdapter())
            {
                if (adapter == null)
                {
                    throw new InvalidOperationException("El DbProviderFactory no pudo crear un DataAdapter.");
                }

                adapter.SelectCommand = command;
                // Fill leaves the connection open as it found it, because CreateCommand already
                // opened it.
                adapter.Fill(table);
            }

            return table;
        }

        public DataSet SelectMultiple(string sql, Dictionary<string, object> parameters = null)
        {
            DataSet dataset = new DataSet();

            using (DbCommand command = CreateCommand(sql, parameters))
            using (DbDataAdapter adapter = Factory.CreateDataAdapter())
            {
                if (adapter == null)
                {
                    throw new InvalidOperationException("El DbProviderFactory no pudo crear un DataAdapter.");
                }

                adapter.SelectCommand = command;
                // Each result set of a batch becomes its own table in the DataSet, in order.
                adapter.Fill(dataset);
            }

            return dataset;
        }

        public object ExecuteScalar(string sql, Dictionary<string, object> parameters = null)
        {
            using (DbCommand command = CreateCommand(sql, parameters))
            {
                // Returns the first column of the first row, or null when there are no rows.
                return command.ExecuteScalar();
            }
        }

        public T ExecuteScalar<T>(string sql, Dictionary<string, object> parameters = null, T defaultValue = default(T))
        {
            object result = ExecuteScalar(sql, parameters);

            // A null, DBNull or empty-text result yields defaultValue without attempting a
            // conversion.
            if (ConvertHelper.IsNullOrDbNull(result))
            {
                return defaultValue;
            }

            try
            {
                // Convert.ChangeType cannot target Nullable<T>, so a nullable T converts to its
                // underlying type.
                return (T)Convert.ChangeType(result, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
            catch
            {
                // Any conversion failure, such as non-numeric text when T is int, also yields
                // defaultValue rather than an exception.
                return defaultValue;
            }
        }

        public int ExecuteNonQuery(string sql, Dictionary<string, object> parameters = null)
        {
            using (DbCommand command = CreateCommand(sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        public virtual object Insert(string tableName, Dictionary<string, object> columns, string identityColumn = null)
        {
            Guard.AgainstNullOrEmpty(tableName, "tableName");
            Guard.AgainstNull(columns, "columns");

            if (columns.Count == 0)
            {
                throw new ArgumentException("Debe especificar al menos una columna para insertar.", "columns");
            }

            List<string> columnNames = new List<string>();
            List<string> paramNames = new List<string>();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            int index = 0;

            foreach (KeyValuePair<string, object> column in columns)
            {
                // Placeholders are positional, not taken from column names: {Name:"A", Age:3}
                // gives INSERT INTO t (Name, Age) VALUES (@p0, @p1) with p0="A" and p1=3.
                string paramName = "p" + (index++);
                columnNames.Add(column.Key);
                paramNames.Add(ParameterPrefix + paramName);
                parameters[paramName] = column.Value;
            }

            string insertSql = "INSERT INTO " + tableName + " (" + string.Join(", ", columnNames) + ") VALUES ("
                + string.Join(", ", paramNames) + ")";

            // Without an identity column, the statement runs as a non-query and the method returns
            // null. With one, the subclass wraps the statement so that ExecuteScalar returns the
            // generated id, whose type depends on the engine.
            if (string.IsNullOrEmpty(identityColumn))
            {
                using (DbCommand command = CreateCommand(insertSql + ";", parameters))
                {
                    command.ExecuteNonQuery();
                    return null;
                }
            }

            string returningSql = BuildInsertWithIdentity(insertSql, identityColumn);
            using (DbCommand command = CreateCommand(returningSql, parameters))
            {
                return command.ExecuteScalar();
            }
        }

        public virtual int Update(string tableName, Dictionary<string, object> columns, string whereClause,
            Dictionary<string, object> whereParameters)
        {
            Guard.AgainstNullOrEmpty(tableName, "tableName");
            Guard.AgainstNull(columns, "columns");
            Guard.AgainstNullOrEmpty(whereClause, "whereClause");

            if (columns.Count == 0)
            {
                throw new ArgumentException("Debe especificar al menos una columna para actualizar.", "columns");
            }

            List<string> assignments = new List<string>();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            int index = 0;

            foreach (KeyValuePair<string, object> column in columns)
            {
                // SET placeholders use an "s" prefix with a running index, so two updated columns
                // bind as @s0 and @s1.
                string paramName = "s" + (index++);
                assignments.Add(column.Key + " = " + ParameterPrefix + paramName);
                parameters[paramName] = column.Value;
            }

            // The where parameters are added to the same dictionary after the SET ones; a clashing
            // name is renamed inside the where clause.
            whereClause = MergeWhereParameters(parameters, whereParameters, whereClause);

            string sql = "UPDATE " + tableName + " SET " + string.Join(", ", assignments)
                + " WHERE " + whereClause;

            using (DbCommand command = CreateCommand(sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        public virtual int Delete(string tableName, string whereClause, Dictionary<string, object> whereParameters)
        {
            Guard.AgainstNullOrEmpty(tableName, "tableName");
            Guard.AgainstNullOrEmpty(whereClause, "whereClause");

            string sql = "DELETE FROM " + tableName + " WHERE " + whereClause;

            // The caller's where parameters are bound unchanged; a null dictionary binds none.
            using (DbCommand command = CreateCommand(sql, whereParameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        public void BeginTransaction()
        {
            Open();

            // Only one transaction is allowed per instance, so a nested begin throws instead of
            // stacking.
            if (_transaction != null)
            {
                throw new InvalidOperationException("Ya existe una transaccion activa en esta conexion.");
            }

            _transaction = _connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            if (_transaction == null)
            {
                throw new InvalidOperationException("No hay una transaccion activa para confirmar.");
            }

            // The transaction is disposed and cleared after commit, so InTransaction turns false
            // and later commands run outside it.
            _transaction.Commit();
            _transaction.Dispose();
            _transaction = null;
        }

        public void RollbackTransaction()
        {
            // Rolling back with no active transaction does nothing, which lets Close and Dispose
            // call this unconditionally.
            if (_transaction == null)
            {
                return;
            }

            try
            {
                _transaction.Rollback();
            }
            finally
            {
                // Runs in finally, so the field is cleared even if the rollback itself throws.
                _transaction.Dispose();
                _transaction = null;
            }
        }

        public T ExecuteInTransaction<T>(Func<IDbAccess, T> action)
        {
            Guard.AgainstNull(action, "action");

            // BeginTransaction throws when a transaction is already active, so this helper cannot
            // be nested on the same instance.
            BeginTransaction();

            try
            {
                T result = action(this);
                CommitTransaction();
                return result;
            }
            catch (Exception ex)
            {
                // Failures from the delegate or from the commit are logged, rolled back and
                // rethrown with throw;, so the caller sees the original exception and stack.
                Logger.Error("Error ejecutando la transaccion, se revierte (rollback).", ex);
                RollbackTransaction();
                throw;
            }
        }

        public void ExecuteInTransaction(Action<IDbAccess> action)
        {
            Guard.AgainstNull(action, "action");

            // The void overload reuses the generic one with a dummy null result, so both share the
            // same commit and rollback path.
            ExecuteInTransaction<object>(delegate(IDbAccess db)
            {
                action(db);
                return null;
            });
        }

        // Infraestructura interna

        private DbCommand CreateCommand(string sql, Dictionary<string, object> parameters)
        {
            Open();

            DbCommand command = _connection.CreateCommand();
            command.CommandText = sql;
            command.CommandType = CommandType.Text;

            if (_transaction != null)
            {
                command.Transaction = _transaction;
            }

            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    DbParameter dbParameter = command.CreateParameter();

                    // Any leading prefix characters are stripped and the prefix is added back, so
                    // the keys "id" and "@id" both bind as @id.
                    string name = parameter.Key.TrimStart(ParameterPrefix.ToCharArray());
                    dbParameter.ParameterName = ParameterPrefix + name;
                    // Null becomes DBNull.Value, which ADO.NET uses to send SQL NULL.
                    dbParameter.Value = ConvertHelper.ToDbValue(parameter.Value);

                    command.Parameters.Add(dbParameter);
                }
            }

            return command;
        }

        private string MergeWhereParameters(Dictionary<string, object> target, Dictionary<string, object> source,
            string whereClause)
        {
            if (source == null)
            {
                return whereClause;
            }

            foreach (KeyValuePair<string, object> parameter in source)
            {
                string key = parameter.Key;

                // Evita colisiones de nombres de parametro entre el SET y el WHERE.
                while (target.ContainsKey(key))
                {
                    // Example: a where key "s0" clashes with the first SET parameter and becomes
                    // "w_s0"; the loop repeats until the name is free.
                    key = "w_" + key;
                }

                if (key != parameter.Key)
                {
                    // The where clause follows the rename, so the placeholder still matches its key.
                    string nombre = parameter.Key.TrimStart(ParameterPrefix.ToCharArray());
                    // Continuing the example, "@s0" in the clause becomes "@w_s0", and the \b
                    // boundary keeps "@s01" from being rewritten.
                    whereClause = System.Text.RegularExpressions.Regex.Replace(whereClause,
                        System.Text.RegularExpressions.Regex.Escape(ParameterPrefix + nombre) + @"\b",
                        ParameterPrefix + key.TrimStart(ParameterPrefix.ToCharArray()));
                }

                target[key] = parameter.Value;
            }

            return whereClause;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // Set before cleanup, so a second Dispose call, even after a failure, returns at once.
            _disposed = true;

            if (disposing)
            {
                try
                {
                    // Pending work is rolled back before the connection goes away, and the finally
                    // disposes the connection even if the rollback throws.
                    RollbackTransaction();
                }
                finally
                {
                    if (_connection != null)
                    {
                        _connection.Dispose();
                    }
                }
            }
        }
    }
}
