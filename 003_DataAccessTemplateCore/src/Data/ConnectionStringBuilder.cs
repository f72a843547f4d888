namespace DataAccessTemplate.Core.Data
{
    using DataAccessTemplate.Core.Common;
    using System;

    /// <summary>
    /// Construye la cadena de conexion a partir de las llaves separadas del .env, segun el
    /// motor de base de datos seleccionado (<see cref="DatabaseType"/>).
    /// </summary>
    internal static class ConnectionStringBuilder
    {
        /// <summary>
        /// DB_HOST, DB_NAME and DB_USER are required; the password may be missing and becomes
        /// empty.
        /// </summary>
        public static string Build(DatabaseType engine)
        {
            string host = EnvLoader.GetRequired("DB_HOST");
            string database = EnvLoader.GetRequired("DB_NAME");
            string user = EnvLoader.GetRequired("DB_USER");
            string password = EnvLoader.Get("DB_PASSWORD", string.Empty);

            switch (engine)
            {
                case DatabaseType.SqlServer:
                {
                    // Si el host trae "\" se asume una instancia con nombre; en ese caso no se pasa el puerto.
                    if (host.Contains("\\"))
                    {
                        // A named instance is found through the instance name, so a port here
                        // would override it.
                        return "Server=" + host + ";Database=" + database + ";User Id=" + user
                            + ";Password=" + password + ";";
                    }

                    int port = EnvLoader.GetInt("DB_PORT", 1433);
                    // SQL Server puts the port after a comma, as "host,1433", not in a separate
                    // key.
                    return "Server=" + host + "," + port + ";Database=" + database + ";User Id=" + user
                        + ";Password=" + password + ";";
                }

                case DatabaseType.MySql:
                {
                    int port = EnvLoader.GetInt("DB_PORT", 3306);
                    // Values are joined in as they are; a ";" inside the password would break the
                    // connection string.
                    return "Server=" + host + ";Port=" + port + ";Database=" + database + ";Uid=" + user
                        + ";Pwd=" + password + ";";
                }

                case DatabaseType.PostgreSql:
                {
                    int port = EnvLoader.GetInt("DB_PORT", 5432);
                    return "Host=" + host + ";Port=" + port + ";Database=" + database + ";Username=" + user
                        + ";Password=" + password + ";";
                }

                default:
                    throw new NotSupportedException("Motor no soportado: " + engine);
            }
        }
    }
}
