using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvalor.Platform.Common
{
    /// <summary>
    /// Waits for a process's main window without blocking the caller.
    /// </summary>
    public class ProcessHelper
    {
        private const int POLL_PERIOD = 100;

        private readonly Process _process;

        public ProcessHelper(Process process)
        {
            _process = process;
        }

        /// <summary>
        /// Calls back once, on a thread-pool thread, with the main window's handle, or with
        /// IntPtr.Zero when the process exits before it has a main window.
        /// </summary>
        public void WhenMainWindowCreated(Action<IntPtr> callback)
        {
            Task.Run(() =>
            {
                while (true)
                {
                    _process.Refresh();
                    var handle = _process.MainWindowHandle;
                    if (handle != IntPtr.Zero || _process.HasExited)
                    {
                        callback(handle);
                        return;
                    }

                    Thread.Sleep(POLL_PERIOD);
                }
            });
        }
    }
}
