using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Lorvalor.Platform.Common.Utils
{
    /// <summary>
    /// Writes a minidump of this process into the temp folder, and logs failures.
    /// </summary>
    public static class DumpCreator
    {
        private const int MINIDUMP_NORMAL = 0;

        /// <summary>
        /// May be null, in which case nothing is logged.
        /// </summary>
        public static Logger Logger { get; set; } = new Logger();

        /// <summary>
        /// Returns false, and never throws, where the dump cannot be written.
        /// </summary>
        public static bool TryCreate()
        {
            try
            {
                using (var process = Process.GetCurrentProcess())
                {
                    var path = Path.Combine(Path.GetTempPath(), $"{process.ProcessName}_{process.Id}_{DateTime.Now:yyyyMMdd_HHmmss}.dmp");
                    using (var file = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        return MiniDumpWriteDump(process.Handle, process.Id, file.SafeFileHandle, MINIDUMP_NORMAL, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                    }
                }
            }
            catch (Exception e)
            {
                Logger?.Error(typeof(DumpCreator), e, nameof(TryCreate));
                return false;
            }
        }

        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, int processId, SafeFileHandle hFile, int dumpType,
            IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);
    }

    /// <summary>
    /// Writes errors through System.Diagnostics.Trace.
    /// </summary>
    public class Logger
    {
        public void Error(object source, Exception exception, string message)
        {
            Trace.TraceError($"{source}: {message}: {exception}");
        }
    }
}
