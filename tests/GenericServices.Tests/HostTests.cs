using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using HBAttachServices;
using HBServiceEngine;
using Xunit;

namespace GenericServices.Tests
{
    /// <summary>
    /// Drives the plug-in as HomeBase does: through ServiceCreator and IQBService, with what
    /// QuickBooks is asked to do read from standard output.
    /// </summary>
    public abstract class HostTests : IDisposable
    {
        /// <summary>
        /// Every environment variable a test sets must be listed here, or it leaks into later
        /// tests.
        /// </summary>
        private static readonly string[] Settings = { "QB_ADMIN", "QB_SAMPLE_COMPANY", "QB_OFFLINE", "QB_OAUTH_TOKEN",
            "QBENV_PURCHASE_PAP_GS_RECOMMENDEDAPP", "QBENV_FingerprintServerHost", "FP_QUERY_PARAMS",
            "QBDATA_Platform_ExcludeFingerprints" };
        private readonly TextWriter consoleOut = Console.Out;
        protected readonly StringWriter output = new StringWriter();
        /// <summary>
        /// xunit makes a new instance per test, so each test gets its own service.
        /// </summary>
        protected readonly IQBService service = new ServiceCreator().CreateService();

        public HostTests()
        {
            // QuickBooks commands and messages are read back from this writer.
            Console.SetOut(output);
        }

        public void Dispose()
        {
            // UnInit runs while output is still captured.
            service.UnInit();
            Console.SetOut(consoleOut);
            foreach (string name in Settings)
            {
                Environment.SetEnvironmentVariable(name, null);
            }
            // Static and shared by all tests, so entitlements a test adds must not carry over.
            ProxyToQb.TrueAceExpressions.Clear();
        }

        /// <summary>
        /// Mono's WinForms misses the first timer of every thread but the first to use it,
        /// and xunit moves between threads: all WinForms work runs on this one thread.
        /// </summary>
        private static readonly BlockingCollection<Action> UiWork = StartUiThread();

        private static BlockingCollection<Action> StartUiThread()
        {
            var work = new BlockingCollection<Action>();
            // Background, so the thread never keeps the test process alive.
            new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
            return work;
        }

        protected static void OnUiThread(Action action)
        {
            Exception failure = null;
            var done = new ManualResetEvent(false);
            UiWork.Add(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                done.Set();
            });
            // Blocks until the action has run. Calling OnUiThread from inside an action deadlocks,
            // because the one UI thread is busy waiting.
            done.WaitOne();
            if (failure != null)
            {
                // Rethrows on the caller's thread with the original stack trace, so asserts inside
                // the action fail the test.
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        /// <summary>
        /// Init, then the WinForms loop until the tiles come
        /// </summary>
        protected Dictionary<string, srvMetaData> Start()
        {
            Dictionary<string, srvMetaData> tiles = null;
            OnUiThread(() =>
            {
                // The callback may come later through a WinForms timer. The loop pumps messages so
                // it can fire.
                service.Init(list => tiles = list.ToDictionary(tile => tile.subTypeID));
                var watch = Stopwatch.StartNew();
                while (tiles == null && watch.ElapsedMilliseconds < 10000)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            });
            Assert.NotNull(tiles);
            return tiles;
        }
    }
}
