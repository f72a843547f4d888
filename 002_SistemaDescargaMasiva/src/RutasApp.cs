using System;
using System.IO;

namespace SistemaDescargaMasiva
{
    /// <summary>
    /// Carpetas del programa para este usuario: los datos quedan en la carpeta local de
    /// aplicaciones, dentro de una carpeta padre propia (AlreRo) que Desinstalacion borra si queda vacía.
    /// </summary>
    internal static class RutasApp
    {
        public static string CarpetaDatos => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AlreRo", "ImportaXML");

        public static string BaseDatos => Path.Combine(CarpetaDatos, "Datos.mdb");
    }
}
