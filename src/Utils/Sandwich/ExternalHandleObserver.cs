/*
 * Binds a foreign native window that is embedded over a WPF placeholder to its surroundings. A
 * ChildPositionFixer keeps the window aligned, and the fixer's Shown and Hidden events enable and
 * show, or hide and disable, the window. One ExternalHandleObserverLoop, created lazily and shared
 * by all instances, reports close, move and resize events for the handles it watches; each
 * instance ignores events for other handles. Loss of the placeholder, closure of the window or
 * exit of the owning process raises ContentGone and then disposes the observer.
 */
namespace Lorvalor.Platform.Sandwich.Utils.Sandwich
{
    using System;
    using System.Diagnostics;
    using System.Windows;

    using Lorvalor.Platform.Common;
    using Lorvalor.Platform.Sandwich.Interfaces;

    internal class ExternalHandleObserver : ISandwichObserver, IDisposable
    {
        /// <summary>
        /// Guards lazy creation of the shared loop; instances only add and remove their handles,
        /// and the loop itself is never released here.
        /// </summary>
        private static readonly object HANDLE_CHECKER_CREATION_LOCK = new object();

        private static ExternalHandleObserverLoop _handleObserverLoopInstance;

        private readonly ChildPositionFixer _fixer;

        private readonly IntPtr _handle;

        private readonly Process _process;

        public ExternalHandleObserver(IntPtr handle, UIElement placeholder)
        {
            _fixer = new ChildPositionFixer(handle, placeholder);
            _fixer.Destroyed += Fixer_Destroyed;
            _fixer.Hidden += Fixer_Hidden;
            _fixer.Shown += Fixer_Shown;

            _handle = handle;

            lock (HANDLE_CHECKER_CREATION_LOCK)
            {
                if (_handleObserverLoopInstance == null)
                {
                    _handleObserverLoopInstance = new ExternalHandleObserverLoop();
                }
            }

            // Every instance receives the loop's events for all handles, so each handler below
            // compares the handle first.
            _handleObserverLoopInstance.Add(_handle);
            _handleObserverLoopInstance.Closed += HandleObserverLoopInstance_Closed;
            _handleObserverLoopInstance.LocationChanged += HandleObserverLoopInstance_LocationChanged;
            _handleObserverLoopInstance.Resize += HandleObserverLoopInstance_Resize;
        }

        /// <summary>
        /// Also ends the content when the process exits; EnableRaisingEvents must be true for
        /// Process.Exited to fire.
        /// </summary>
        public ExternalHandleObserver(IntPtr handle, Process process, UIElement placeholder)
            : this(handle, placeholder)
        {
            _process = process;
            _process.EnableRaisingEvents = true;
            _process.Exited += Process_Exited;
        }

        public event EventHandler ContentGone;

        /// <summary>
        /// Detaches from the fixer, the shared loop and the process, and removes this handle from
        /// the loop; the loop itself stays alive for other instances.
        /// </summary>
        public void Dispose()
        {
            _fixer.Destroyed -= Fixer_Destroyed;
            _fixer.Hidden -= Fixer_Hidden;
            _fixer.Shown -= Fixer_Shown;
            _fixer.Dispose();

            if (_handleObserverLoopInstance != null)
            {
                _handleObserverLoopInstance.Closed -= HandleObserverLoopInstance_Closed;
                _handleObserverLoopInstance.LocationChanged -= HandleObserverLoopInstance_LocationChanged;
                _handleObserverLoopInstance.Resize -= HandleObserverLoopInstance_Resize;
                _handleObserverLoopInstance.Remove(_handle);
            }

            if (_process != null)
            {
                _process.Exited -= Process_Exited;
            }
        }

        private void Fixer_Shown(object sender, EventArgs e)
        {
            NativeMethods.EnableWindow(_handle, enabled: true);
            NativeMethods.ShowWindow(_handle, NativeMethods.WindowShowStyle.Show);
        }

        private void Fixer_Hidden(object sender, EventArgs eventArgs)
        {
            NativeMethods.ShowWindow(_handle, NativeMethods.WindowShowStyle.Hide);
            NativeMethods.EnableWindow(_handle, enabled: false);
        }

        private void Fixer_Destroyed(object sender, EventArgs e)
        {
            OnContentGone();
        }

        private void HandleObserverLoopInstance_Closed(object sender, ExternalHandleObserverLoop.WindowHandleEventArgs e)
        {
            if (e.Handle != _handle)
            {
                return;
            }

            OnContentGone();
        }

        private void HandleObserverLoopInstance_Resize(object sender, ExternalHandleObserverLoop.WindowRectEventArgs e)
        {
            if (e.Handle != _handle)
            {
                return;
            }

            // Fields of the reported rectangle that equal DIMENSION_UNDEFINED keep their stored
            // values in the fixer.
            _fixer?.FixRectangle(e.Rect);
        }

        private void HandleObserverLoopInstance_LocationChanged(object sender, ExternalHandleObserverLoop.WindowRectEventArgs e)
        {
            if (e.Handle != _handle)
            {
                return;
            }

            _fixer?.FixRectangle(e.Rect);
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            OnContentGone();
        }

        /// <summary>
        /// Subscribers run while the observer is still wired; after Dispose, no further fixer, loop
        /// or process events reach this instance.
        /// </summary>
        protected virtual void OnContentGone()
        {
            ContentGone?.Invoke(this, EventArgs.Empty);
            Dispose();
        }

        public void EnableWindow()
        {
            new WindowHelper(_handle).Enable();
        }

        public void Close()
        {
            // SendMessage waits for the window to process WM_CLOSE; whether the window then closes
            // is up to that window.
            NativeMethods.SendMessage(_handle, NativeMethods.WM_CLOSE, 0, 0);
        }
    }
}
