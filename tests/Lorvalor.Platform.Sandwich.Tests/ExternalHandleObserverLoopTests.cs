/*
 * Checks that ExternalHandleObserverLoop reports a watched window's size when it is added and
 * again after a resize, and that it reports the window's destruction once and not on later polls.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows;
using Lorvalor.Platform.Sandwich.Utils.Sandwich;
using Xunit;

namespace Lorvalor.Platform.Sandwich.Tests
{
    public class ExternalHandleObserverLoopTests
    {
        /// <summary>
        /// Milliseconds that each wait may take, so a missing event fails the test instead of
        /// hanging it.
        /// </summary>
        private const int TIMEOUT = 5000;

        [Fact]
        public void ReportsTheWindowsSizeAgainAfterAResizeAndItsClosingOnce()
        {
            var window = User32.CreateWindow(IntPtr.Zero, 300, 200);
            // Lets the test thread wait, with a timeout, for Resize events that a handler may
            // raise on another thread.
            var sizes = new BlockingCollection<Int32Rect>();
            var closedCount = 0;

            using (var loop = new ExternalHandleObserverLoop())
            {
                // Both handlers check the handle, so only reports about this test's window are
                // counted.
                loop.Resize += (s, e) => { if (e.Handle == window) sizes.Add(e.Rect); };
                loop.Closed += (s, e) => { if (e.Handle == window) Interlocked.Increment(ref closedCount); };
                loop.Add(window);

                Assert.True(sizes.TryTake(out var rect, TIMEOUT));
                Assert.Equal(new Int32Rect(0, 0, 300, 200), rect);

                // Only the size changes here, so the next Resize report must be at the origin with
                // the new size, 640 by 480.
                NativeMethods.SetWindowPos(window, IntPtr.Zero, 0, 0, 640, 480,
                    NativeMethods.SetWindowPosFlags.IgnoreMove | NativeMethods.SetWindowPosFlags.IgnoreZOrder);
                Assert.True(sizes.TryTake(out rect, TIMEOUT));
                Assert.Equal(new Int32Rect(0, 0, 640, 480), rect);

                User32.DestroyWindow(window);
                // Interlocked in the handler and polling here let the test read a count that
                // another thread writes.
                Assert.True(SpinWait.SpinUntil(() => closedCount > 0, TIMEOUT));
                // Two more polls, which must not report the window again.
                Thread.Sleep(1200);
                Assert.Equal(1, closedCount);
            }
        }
    }
}
