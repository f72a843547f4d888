/*
 * Writes each log line to the console and, when a path was given, appends the same line to a text
 * file; Info, Warn and Error differ only in the level tag they pass to one shared Write step.
 */
namespace DataAccessTemplate.Core.Common
{
    using System;
    using System.IO;

    /// <summary>
    /// Logger por defecto: escribe a la consola y, opcionalmente, a un archivo de texto local.
    /// </summary>
    public class AppLogger : IAppLogger
    {
        /// <summary>
        /// Static, so every logger instance shares one lock and file appends never interleave, even
        /// across instances.
        /// </summary>
        private static readonly object FileLock = new object();
        private readonly string _logFilePath;

        public AppLogger(string logFilePath = null)
        {
            _logFilePath = logFilePath;
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Warn(string message)
        {
            Write("WARN", message);
        }

        public void Error(string message, Exception ex = null)
        {
            // With an exception, the line gains only its type name and message, not the stack
            // trace, e.g. "Save failed | IOException: disk full".
            string detalle = ex == null ? message : message + " | " + ex.GetType().Name + ": " + ex.Message;
            Write("ERROR", detalle);
        }

        private void Write(string level, string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}", DateTime.Now, level, message);

            Console.WriteLine(line);

            if (string.IsNullOrEmpty(_logFilePath))
            {
                return;
            }

            lock (FileLock)
            {
                File.AppendAllText(_logFilePath, line + Environment.NewLine);
            }
        }
    }
}
