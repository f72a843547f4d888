namespace DataAccessTemplate.Core.Data.Providers
{
    using DataAccessTemplate.Core.Common;
    using DataAccessTemplate.Core.Data.Base;
    using System.Data.Common;
    using System.Data.SqlClient;

    /// <summary>
    /// Implementacion de acceso a datos para Microsoft SQL Server usando el
    /// provider <c>System.Data.SqlClient.SqlClientFactory</c>.
    /// </summary>
    public class SqlServerDbAccess : DbAccessBase
    {
        public SqlServerDbAccess(string connectionString, IAppLogger logger = null)
            : base(connectionString, logger)
        {
        }

        /// <summary>
        /// All connections, commands and adapters for SQL Server come from this factory through the
        /// shared base class.
        /// </summary>
        protected override DbProviderFactory Factory => SqlClientFactory.Instance;

        /// <summary>
        /// SCOPE_IDENTITY() comes back as numeric; the cast fixes its type, so callers get a
        /// decimal, not an int, from Insert.
        /// </summary>
        protected override string BuildInsertWithIdentity(string insertSql, string identityColumn)
        {
            // SQL Server recupera el id insertado con SCOPE_IDENTITY().
            return insertSql + "; SELECT CAST(SCOPE_IDENTITY() AS DECIMAL(38,0));";
        }
    }
}
