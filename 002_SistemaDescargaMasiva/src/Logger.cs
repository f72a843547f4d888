using System;
using System.IO;
using DataAccessTemplate.Core.Common;

namespace SistemaDescargaMasiva
{
    /// <summary>
    /// Bitácora del programa: entrega cada línea al AppLogger de DataAccessTemplate.Core, que la
    /// escribe en la consola y en ImportaXML.log dentro de RutasApp.CarpetaDatos.
    /// </summary>
    internal static class Logger
    {
        private static AppLogger _logger;
        private static string _archivo;

        public static string Archivo => Path.Combine(RutasApp.CarpetaDatos, "ImportaXML.log");

        private static AppLogger Actual
        {
            get
            {
                // The data folder can change between runs of the tests, so the file is looked up each time.
                string archivo = Archivo;
                if (_logger == null || _archivo != archivo)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(archivo));
                    _archivo = archivo;
                    _logger = new AppLogger(archivo);
                }
                return _logger;
            }
        }

        public static void Info(string mensaje) => Escribir(l => l.Info(mensaje));

        public static void Advertencia(string mensaje) => Escribir(l => l.Warn(mensaje));

        public static void Error(string mensaje, Exception ex = null) => Escribir(l => l.Error(mensaje, ex));

        public static void Soap(string titulo, string xml) => Escribir(l => l.Info("SOAP " + titulo + " " + xml));

        private static void Escribir(Action<AppLogger> accion)
        {
            // A log that cannot be written never stops the program.
            try { accion(Actual); } catch { }
        }
    }
}
