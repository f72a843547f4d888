namespace DataAccessTemplate.Core.Common
{
    using System;

    /// <summary>
    /// Abstraccion del logger del proyecto. La aplicacion anfitriona puede sustituirla por
    /// su propio sistema de logs de escritorio o web.
    /// </summary>
    public interface IAppLogger
    {
        /// <summary>
        /// The host application can supply its own logger; when none is given, the access classes
        /// fall back to AppLogger.
        /// </summary>
        void Info(string message);

        void Warn(string message);

        void Error(string message, Exception ex = null);
    }
}
