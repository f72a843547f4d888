using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataAccessTemplate.WinForms.Tests
{
    /// <summary>Every window of the run lives on one thread, as in a program's UI thread.</summary>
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

        /// <summary>The timers of the run, held so that the collector leaves them running.</summary>
        private static readonly System.Collections.Generic.List<System.Windows.Forms.Timer> Relojes = new System.Collections.Generic.List<System.Windows.Forms.Timer>();

        /// <summary>Runs accion on the next tick of the message loop, while a modal dialog waits.</summary>
        public static void Luego(Action accion)
        {
            var reloj = new System.Windows.Forms.Timer { Interval = 100 };
            Relojes.Add(reloj);
            reloj.Tick += (s, e) =>
            {
                reloj.Dispose();
                accion();
            };
            reloj.Start();
        }
    }
}
