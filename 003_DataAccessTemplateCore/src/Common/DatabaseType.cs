namespace DataAccessTemplate.Core.Common
{
    /// <summary>
    /// Motores de base de datos soportados por la plantilla.
    /// </summary>
    public enum DatabaseType
    {
        /// <summary>
        /// DB_ENGINE is parsed by name against these members, ignoring case.
        /// </summary>
        SqlServer,
        MySql,
        PostgreSql
    }
}
