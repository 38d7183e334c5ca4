/*
 * Keeps a WPF window that has been moved inside a WinForms form filling that form's client area.
 * SetParentToChild fits the form once around the child and switches syncing on; before that call,
 * every sync request is ignored. After it, resizes of the form stretch the child to the client
 * area whenever the client size has really changed. Any size or location change of the child
 * forces it back to (0,0) at the client size.
 */
namespace Lorvalor.Platform.Sandwich.Utils.TopLevelWindow
{
    using System;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Interop;

    using Lorvalor.Platform.Common.Attributes;
    using Lorvalor.Platform.Common.Attributes.Enums;

    internal class TopLevelWindowFixer : IDisposable
    {
        private readonly object _parentSizeFixedLock = new object();

        private readonly Window _child;

        private readonly Form _parent;

        /// <summary>
        /// Set once by SetParentToChild and never cleared; it is read under _parentSizeFixedLock.
        /// </summary>
        private bool _parentSizeFixed;

        /// <summary>
        /// Client size last applied to the child; it starts all zero, and only its width and height
        /// are compared.
        /// </summary>
        private NativeMethods.RECT _prevParentRect;

        [ThreadSafety(SafetyKind.NotImplementedSafety)]
        public TopLevelWindowFixer(Window child, Form parent)
        {
            _parent = parent;
            _child = child;
            // Read once at construction; a window that has no handle yet yields IntPtr.Zero.
            ChildHandle = new WindowInteropHelper(child).Handle;
            _parent.SizeChanged += Parent_SizeChanged;
            child.SizeChanged += Child_SizeChanged;
            child.LocationChanged += Child_LocationChanged;
        }

        internal IntPtr ChildHandle { get; }

        internal IntPtr ParentHandle => _parent?.Handle ?? IntPtr.Zero;

        public void Dispose()
        {
            _parent.SizeChanged -= Parent_SizeChanged;
            _child.SizeChanged -= Child_SizeChanged;
            _child.LocationChanged -= Child_LocationChanged;
        }

        /// <summary>
        /// Grows the form by its frame thickness (window size minus client size) and offsets it by
        /// half of that. A child of 800x600 at (100,100) with a form frame of 816x639 around an
        /// 800x600 client gives a difference of 16x39, so the form becomes 816x639 at (92,81),
        /// using integer halves.
        /// </summary>
        internal void SetParentToChild()
        {
            var rect1 = GetWindowRect(ChildHandle);
            var rect2 = GetWindowRect(ParentHandle);
            var clientRect = GetWindowClientRect(ParentHandle);
            var diffW = rect2.Width - clientRect.Width;
            var diffH = rect2.Height - clientRect.Height;
            var width = rect1.Width + diffW;
            var height = rect1.Height + diffH;
            var x = rect1.Left - diffW / 2;
            var y = rect1.Top - diffH / 2;
            NativeMethods.SetWindowPos(ParentHandle, IntPtr.Zero, x, y, width, height, NativeMethods.SetWindowPosFlags.None);

            // Places the child at (0,0) at its own size, then UpdateWindow repaints it at once
            // after the invalidation.
            NativeMethods.SetWindowPos(ChildHandle, IntPtr.Zero, 0, 0, rect1.Width, rect1.Height, NativeMethods.SetWindowPosFlags.IgnoreZOrder);
            NativeMethods.InvalidateRect(ChildHandle, IntPtr.Zero, true);
            NativeMethods.UpdateWindow(ChildHandle);

            lock (_parentSizeFixedLock)
            {
                _parentSizeFixed = true;
            }
        }

        private static NativeMethods.RECT GetWindowClientRect(IntPtr windowHandle)
        {
            if (!NativeMethods.GetClientRect(windowHandle, out var rect))
            {
                throw new System.Exception($"{nameof(GetWindowRect)} of {nameof(windowHandle)} failed.");
            }

            return rect;
        }

        private static NativeMethods.RECT GetWindowRect(IntPtr windowHandle)
        {
            if (!NativeMethods.GetWindowRect(windowHandle, out var rect))
            {
                throw new System.Exception($"{nameof(GetWindowRect)} of {nameof(windowHandle)} failed.");
            }

            return rect;
        }

        /// <summary>
        /// Stretches the child to the parent's client area at (0,0). Without force, the call is
        /// skipped when the client width and height equal those last applied, so a form that only
        /// moves causes no work.
        /// </summary>
        private void SetChildToParent(IntPtr childHandle, IntPtr parentHandle, bool force = false)
        {
            lock (_parentSizeFixedLock)
            {
                if (!_parentSizeFixed)
                {
                    return;
                }
            }

            var rect = GetWindowClientRect(parentHandle);

            if (!force && _prevParentRect.Width == rect.Width && _prevParentRect.Height == rect.Height)
            {
                return;
            }

            _prevParentRect = rect;

            NativeMethods.SetWindowPos(childHandle, IntPtr.Zero, 0, 0, rect.Width, rect.Height, NativeMethods.SetWindowPosFlags.IgnoreZOrder);
        }

        private void Parent_SizeChanged(object sender, EventArgs e)
        {
            SetChildToParent(ChildHandle, _parent.Handle);
        }

        private void Child_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Forced so that any resize of the child is undone and it fills the client area again.
            SetChildToParent(ChildHandle, _parent.Handle, true);
        }

        private void Child_LocationChanged(object sender, EventArgs e)
        {
            // Forced so that any move of the child puts it back at the client origin.
            SetChildToParent(ChildHandle, _parent.Handle, true);
        }
    }
}
