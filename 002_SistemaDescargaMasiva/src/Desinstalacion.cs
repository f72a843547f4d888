/*
 * Handles the uninstall command: EsDesinstalacion detects the "--desinstalar" argument, and
 * Ejecutar asks whether to remove the program's data folder, deletes it recursively, then removes
 * the parent folder if it is left empty. When the argument after the flag is 2, Ejecutar does
 * nothing. It returns 0 on every path and swallows any exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SistemaDescargaMasiva
{
    /// <summary>
    /// Comando de desinstalación: ofrece borrar la carpeta de datos del programa.
    /// </summary>
    internal static class Desinstalacion
    {
        // Valor que, tras "--desinstalar", indica una desinstalación sin interfaz.
        private const int SinInterfaz = 2;

        public static bool EsDesinstalacion(string[] args)
        {
            // Matches the flag anywhere in args, ignoring case.
            return args.Any(a => string.Equals(a, "--desinstalar", StringComparison.OrdinalIgnoreCase));
        }

        public static int Ejecutar(string[] args)
        {
            try
            {
                int idx = Array.FindIndex(args, a => string.Equals(a, "--desinstalar", StringComparison.OrdinalIgnoreCase));
                // Example: for args "--desinstalar 2", idx is 0 and tipo is 2, so no dialog
                // appears; a missing, non-numeric or other value goes on to ask the user.
                if (idx >= 0 && idx + 1 < args.Length &&
                    int.TryParse(args[idx + 1], out int tipo) && tipo == SinInterfaz)
                    return 0;

                string carpeta = RutasApp.CarpetaDatos;
                if (!Directory.Exists(carpeta)) return 0;

                // The default button is No, and DefaultDesktopOnly shows the box on the default
                // desktop; any answer but Yes keeps the data.
                if (MessageBox.Show("¿Desea borrar también sus datos de ImportaXML?\n\nSe eliminarán los perfiles, la configuración y el historial de descargas registrado en el programa.\n\nNo se borran los XML ya descargados ni los archivos .pfx (están en las carpetas que usted eligió).\n\nElija \"No\" si va a volver a instalar el programa.",
                        "Desinstalar ImportaXML",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2,
                        MessageBoxOptions.DefaultDesktopOnly) != DialogResult.Yes)
                    return 0;

                try
                {
                    Directory.Delete(carpeta, true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("No se pudieron borrar todos los datos:\n" + ex.Message + "\n\nPuede borrarlos manualmente en:\n" + carpeta,
                        "Desinstalar ImportaXML", MessageBoxButtons.OK, MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    // On a failed delete the user gets the folder path to finish by hand, and the
                    // parent folder is left alone.
                    return 0;
                }

                // La carpeta padre se borra solo si ya no tiene nada más adentro.
                try
                {
                    string padre = Path.GetDirectoryName(carpeta);
                    // Deletes the parent without recursion, and only after checking that it has no
                    // entries.
                    if (Directory.Exists(padre) && !Directory.EnumerateFileSystemEntries(padre).Any())
                        Directory.Delete(padre);
                }
                catch { }
            }
            catch { }

            return 0;
        }
    }
}
