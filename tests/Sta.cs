using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Xunit;

// The program keeps its files in the working folder, which each test changes.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiniaturaMasterDeluxePlus.Tests
{
    internal static class Sta
    {
        /// <summary>
        /// Runs the body on an STA thread with a running Dispatcher, in a new empty working folder.
        /// </summary>
        public static void Run(Func<Task> body)
        {
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("miniatura-").FullName);
            ExceptionDispatchInfo? error = null;
            var thread = new Thread(() =>
            {
                var dispatcher = Dispatcher.CurrentDispatcher;
                dispatcher.InvokeAsync(async () =>
                {
                    try { await body(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { dispatcher.InvokeShutdown(); }
                });
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            error?.Throw();
        }
    }
}
