namespace DataAccessTemplate.Core.Data.Providers
{
    using DataAccessTemplate.Core.Common;
    using DataAccessTemplate.Core.Data.Base;
    using Npgsql;
    using System.Data.Common;

    /// <summary>
    /// Implementacion de acceso a datos para PostgreSQL usando el provider
    /// <see href="https://www.npgsql.org/"/>.
    /// </summary>
    public class PostgreSqlDbAccess : DbAccessBase
    {
        public PostgreSqlDbAccess(string connectionString, IAppLogger logger = null)
            : base(connectionString, logger)
        {
        }

        /// <summary>
        /// All connections, commands and adapters for PostgreSQL come from this factory through the
        /// shared base class.
        /// </summary>
        protected override DbProviderFactory Factory => NpgsqlFactory.Instance;

        /// <summary>
        /// The identity column name is concatenated into the SQL as it is, so it must be a valid
        /// column name for the target table.
        /// </summary>
        protected override string BuildInsertWithIdentity(string insertSql, string identityColumn)
        {
            // PostgreSQL usa RETURNING para recuperar el id insertado.
            return insertSql + " RETURNING " + identityColumn + ";";
        }
    }
}
