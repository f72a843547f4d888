namespace DataAccessTemplate.Core.Data
{
    using DataAccessTemplate.Core.Common;
    using DataAccessTemplate.Core.Data.Interfaces;
    using DataAccessTemplate.Core.Data.Providers;
    using System;

    /// <summary>
    /// Fabrica que crea la implementacion de <see cref="IDbAccess"/> adecuada para el motor indicado,
    /// y un helper para crearla a partir del archivo <c>.env</c>.
    /// </summary>
    public static class DbAccessFactory
    {
        /// <summary>
        /// Crea una instancia de <see cref="IDbAccess"/> para el motor indicado usando la cadena
        /// de conexion provista y, opcionalmente, un logger propio.
        /// </summary>
        public static IDbAccess Create(DatabaseType type, string connectionString, IAppLogger logger = null)
        {
            // The connection string is checked here as well as in the base constructor, so the
            // error names this call.
            Guard.AgainstNullOrEmpty(connectionString, "connectionString");

            switch (type)
            {
                case DatabaseType.SqlServer:
                    return new SqlServerDbAccess(connectionString, logger);

                case DatabaseType.MySql:
                    return new MySqlDbAccess(connectionString, logger);

                case DatabaseType.PostgreSql:
                    return new PostgreSqlDbAccess(connectionString, logger);

                default:
                    throw new NotSupportedException("Motor de base de datos no soportado: " + type);
            }
        }

        /// <summary>
        /// Crea la instancia de <see cref="IDbAccess"/> a partir de las llaves del archivo <c>.env</c>:
        /// <para>- <c>DB_ENGINE</c> (SqlServer | MySql | PostgreSql) elige el motor.</para>
        /// <para>- Si viene la llave <c>DB_CONNECTION_STRING</c>, se usa tal cual.</para>
        /// <para>- En caso contrario se construye la cadena a partir de <c>DB_HOST</c>, <c>DB_PORT</c>,
        /// <c>DB_NAME</c>, <c>DB_USER</c> y <c>DB_PASSWORD</c>, segun el motor.</para>
        /// </summary>
        public static IDbAccess CreateFromEnv(IAppLogger logger = null)
        {
            // Load runs only once per process; a later change to .env needs EnvLoader.Reset to
            // take effect.
            EnvLoader.Load();

            string engine = EnvLoader.GetRequired("DB_ENGINE");

            DatabaseType type;
            // Matching ignores case, so "mysql" is accepted. Enum.TryParse also accepts numeric
            // text such as "1".
            if (!Enum.TryParse(engine, true, out type))
            {
                throw new NotSupportedException("DB_ENGINE invalido: '" + engine + "'. Valores validos: SqlServer, MySql, PostgreSql.");
            }

            // A full DB_CONNECTION_STRING, when present, wins over the separate keys, which are
            // then never read.
            string connectionString = EnvLoader.Get("DB_CONNECTION_STRING");

            if (string.IsNullOrEmpty(connectionString))
            {
                connectionString = ConnectionStringBuilder.Build(type);
            }

            return Create(type, connectionString, logger);
        }
    }
}
