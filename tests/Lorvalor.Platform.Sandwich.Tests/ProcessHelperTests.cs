/*
 * Checks that WhenMainWindowCreated calls back once with IntPtr.Zero when the process exits before
 * it ever has a main window.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Lorvalor.Platform.Common;
using Xunit;

namespace Lorvalor.Platform.Sandwich.Tests
{
    public class ProcessHelperTests
    {
        [Fact]
        public void CallsBackWithNoWindowWhenTheProcessExitsFirst()
        {
            var process = Process.Start(new ProcessStartInfo("sh", "-c true") { UseShellExecute = false });
            var handles = new BlockingCollection<IntPtr>();

            new ProcessHelper(process).WhenMainWindowCreated(handles.Add);

            Assert.True(handles.TryTake(out var handle, 5000));
            Assert.Equal(IntPtr.Zero, handle);
            // Three of ProcessHelper's 100 ms poll periods, giving a second callback time to
            // arrive if the loop kept polling.
            Thread.Sleep(300);
            Assert.Empty(handles);
        }
    }
}
