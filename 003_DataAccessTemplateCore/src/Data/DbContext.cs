namespace DataAccessTemplate.Core.Data
{
    using DataAccessTemplate.Core.Data.Interfaces;

    /// <summary>
    /// Punto de acceso compartido (estatico) a la instancia actual de <see cref="IDbAccess"/>.
    /// Mientras no se asigne, cualquier capa del sistema puede crear su propia instancia con
    /// <see cref="DbAccessFactory"/>; esta clase es la referencia comun una vez configurada la
    /// aplicacion.
    /// </summary>
    public static class DbContext
    {
        /// <summary>
        /// Instancia actual de base de datos. Se asigna al arrancar la aplicacion.
        /// </summary>
        public static IDbAccess Actual
        {
            // Starts as null; reading it before startup assigns it gives null. All callers share
            // the single connection it holds.
            get;
            set;
        }
    }
}
