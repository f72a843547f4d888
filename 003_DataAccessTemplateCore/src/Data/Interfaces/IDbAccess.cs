namespace DataAccessTemplate.Core.Data.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Contrato comun para acceder a la base de datos del sistema, sea SQL Server, MySQL o
    /// PostgreSQL. Todas las capas del sistema deben consumirlo en lugar de usar
    /// <c>SqlClientFactory</c> (o equivalente) directamente.
    /// </summary>
    public interface IDbAccess : IDisposable
    {
        /// <summary>
        /// Parameter keys may be given with or without the "@" prefix.
        /// </summary>
        DataTable Select(string sql, Dictionary<string, object> parameters = null);

        DataSet SelectMultiple(string sql, Dictionary<string, object> parameters = null);

        object ExecuteScalar(string sql, Dictionary<string, object> parameters = null);

        T ExecuteScalar<T>(string sql, Dictionary<string, object> parameters = null, T defaultValue = default(T));

        int ExecuteNonQuery(string sql, Dictionary<string, object> parameters = null);

        /// <summary>
        /// Returns the generated id when identityColumn is set; otherwise returns null.
        /// </summary>
        object Insert(string tableName, Dictionary<string, object> columns, string identityColumn = null);

        /// <summary>
        /// whereParameters may be null; keys that clash with SET names get renamed.
        /// </summary>
        int Update(string tableName, Dictionary<string, object> columns, string whereClause,
            Dictionary<string, object> whereParameters);

        int Delete(string tableName, string whereClause, Dictionary<string, object> whereParameters);

        bool InTransaction { get; }

        void BeginTransaction();

        void CommitTransaction();

        void RollbackTransaction();

        /// <summary>
        /// Commits when the action returns and rolls back when it throws; it cannot be nested.
        /// </summary>
        T ExecuteInTransaction<T>(Func<IDbAccess, T> action);

        void ExecuteInTransaction(Action<IDbAccess> action);

        void Open();

        /// <summary>
        /// Rolls back any pending transaction before closing.
        /// </summary>
        void Close();
    }
}
