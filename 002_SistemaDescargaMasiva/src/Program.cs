/*
 * Entry point: after enabling visual styles it runs the uninstall path and exits with its code, or
 * stops when Actualizacion.Ejecutar returns true, or else opens the DescargasXML window.
 */
using System;
using System.Windows.Forms;

namespace SistemaDescargaMasiva
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            args = args ?? new string[0];

            if (Desinstalacion.EsDesinstalacion(args))
            {
                Environment.ExitCode = Desinstalacion.Ejecutar(args);
                return;
            }

            if (Actualizacion.Ejecutar(args))
                return;

            Application.Run(new DescargasXML());
        }
    }
}
