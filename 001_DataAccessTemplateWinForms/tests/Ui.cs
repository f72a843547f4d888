using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataAccessTemplate.WinForms.Tests
{
    /// <summary>
    /// Every window of the run lives on one thread, as in a program's UI thread; the alerts of
    /// earlier tests belong to it too. The tests of 002 compile this file as well.
    /// </summary>
    internal static class Ui
    {
        private static readonly BlockingCollection<Action> Cola = new BlockingCollection<Action>();
        private static Thread _hilo;

        public static void En(Action accion)
        {
            if (_hilo == null)
            {
                _hilo = new Thread(() => { foreach (Action tarea in Cola.GetConsumingEnumerable()) tarea(); }) { IsBackground = true };
                _hilo.SetApartmentState(ApartmentState.STA);
                _hilo.Start();
            }
            Exception error = null;
            using (var fin = new ManualResetEventSlim())
            {
                Cola.Add(() =>
                {
                    try { accion(); }
                    catch (Exception ex) { error = ex; }
                    finally { fin.Set(); }
                });
                fin.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static bool Esperar(Func<bool> condicion, int milisegundos = 10000)
        {
            DateTime limite = DateTime.Now.AddMilliseconds(milisegundos);
            while (!condicion())
            {
                if (DateTime.Now > limite)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// When a window of type T opens (a modal dialog, whose own loop then runs), runs accion
        /// on it through that loop.
        /// </summary>
        public static void AlAbrirse<T>(Action<T> accion) where T : Form
        {
            new Thread(() =>
            {
                for (int i = 0; i < 600; i++)
                {
                    Thread.Sleep(50);
                    T forma = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.IsHandleCreated);
                    if (forma == null)
                        continue;
                    forma.BeginInvoke(new Action(() => accion(forma)));
                    return;
                }
            }) { IsBackground = true }.Start();
        }
    }
}
