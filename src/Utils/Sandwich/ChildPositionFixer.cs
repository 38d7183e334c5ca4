/*
 * Keeps a native content window sized and positioned over a WPF placeholder element. It takes the
 * placeholder's visual offset, adds the offset of its host window's client area relative to that
 * window's parent, scales the result to device pixels and applies it with SetWindowPos. A pass
 * runs on construction, on every layout update of the placeholder, and on each rectangle report
 * passed to FixRectangle(Int32Rect). Visibility changes of the placeholder, its host window or the
 * computed rectangle are reported through Shown and Hidden. When no visual offset can be obtained,
 * it raises Hidden and then Destroyed, and every later pass returns at once.
 */
namespace Lorvalor.Platform.Sandwich.Utils.Sandwich
{
    using System;
    using System.Windows;
    using System.Windows.Media;

    using Lorvalor.Platform.Common.Shared.Ui;
    using Lorvalor.Platform.Common.Utils;

    internal class ChildPositionFixer : IDisposable
    {
        /// <summary>
        /// Sentinel for FixRectangle(Int32Rect): any field equal to int.MinValue leaves the stored
        /// coordinate unchanged.
        /// </summary>
        public const int DIMENSION_UNDEFINED = int.MinValue;

        private readonly IntPtr _contentWindowHandle;

        /// <summary>
        /// Guards _isDestroyed, which is read at the start of each pass and set once by
        /// OnDestroyed.
        /// </summary>
        private readonly object _isDestroyedLock = new object();

        private readonly UIElement _placeholder;

        private readonly object _childRectLock = new object();

        /// <summary>
        /// Scale from WPF units to device pixels, captured once in the constructor; it is the
        /// identity if the placeholder had no presentation source at that moment. At 150% scaling a
        /// 100-unit-wide placeholder becomes 150 pixels wide.
        /// </summary>
        private readonly Matrix _toDeviceTransform;

        private bool _isDestroyed;

        /// <summary>
        /// Starts true, so a first pass that finds the placeholder hidden raises Hidden, while a
        /// visible one raises nothing from the transition check.
        /// </summary>
        private bool _prevVisible = true;

        private WindowInfo _placeholderWindowInfo;

        /// <summary>
        /// Last rectangle stored, in device pixels; both FixRectangle overloads touch it only under
        /// _childRectLock.
        /// </summary>
        private Int32Rect _childRect;

        private bool _isDisposed;

        public ChildPositionFixer(IntPtr contentWindowHandle, UIElement placeholder)
        {
            if (contentWindowHandle == IntPtr.Zero)
            {
                throw new ArgumentNullException(nameof(contentWindowHandle));
            }

            if (placeholder == null)
            {
                throw new ArgumentNullException(nameof(placeholder));
            }

            _toDeviceTransform = PresentationSource.FromVisual(placeholder)?.CompositionTarget?.TransformToDevice ?? Matrix.Identity;

            _placeholder = placeholder;

            // The host window is looked up through the placeholder's Dispatcher; its Window
            // supplies visibility and its Handle feeds the parent-offset calculation.
            _placeholder.Dispatcher.CheckedInvoke(() => { _placeholderWindowInfo = placeholder.GetParentWindowInfo(); });

            _contentWindowHandle = contentWindowHandle;

            // Dispose detaches these two handlers.
            _placeholder.LayoutUpdated += Placeholder_LayoutUpdated;
            _placeholder.IsVisibleChanged += Placeholder_IsVisibleChanged;

            // Initial pass, so the content window is aligned before any layout event arrives; no
            // repaint is forced.
            FixRectangle(false);
        }

        public event EventHandler Destroyed;

        public event EventHandler Hidden;

        public event EventHandler Shown;

        /// <summary>
        /// Merges a reported rectangle into the stored one field by field and then runs a full
        /// pass. Because that pass recomputes the bounds from the placeholder, the merged values
        /// only feed its unchanged and was-visible checks. If Width 300 is reported with the other
        /// fields undefined and the placeholder still measures 250, the pass sees a difference and
        /// moves the window back to 250.
        /// </summary>
        public void FixRectangle(Int32Rect childRect)
        {
            lock (_childRectLock)
            {
                if (childRect.Width != DIMENSION_UNDEFINED)
                {
                    _childRect.Width = childRect.Width;
                }

                if (childRect.Height != DIMENSION_UNDEFINED)
                {
                    _childRect.Height = childRect.Height;
                }

                if (childRect.X != DIMENSION_UNDEFINED)
                {
                    _childRect.X = childRect.X;
                }

                if (childRect.Y != DIMENSION_UNDEFINED)
                {
                    _childRect.Y = childRect.Y;
                }
            }

            FixRectangle();
        }

        public void FixRectangle(bool invalidateContent = false)
        {
            lock (_isDestroyedLock)
            {
                if (_isDestroyed)
                {
                    return;
                }
            }

            // A visible placeholder inside a hidden host window counts as hidden.
            var placeholderIsVisible = _placeholder.IsVisible && _placeholderWindowInfo.Window.IsVisible;

            // Only a change from the previous pass raises an event, so repeated layout passes
            // while hidden do not raise Hidden again.
            if (_prevVisible != placeholderIsVisible)
            {
                if (placeholderIsVisible)
                {
                    OnShown();
                }
                else
                {
                    OnHidden();
                }
            }

            _prevVisible = placeholderIsVisible;

            // While hidden, the stored rectangle is left untouched.
            if (!placeholderIsVisible)
            {
                return;
            }

            Vector? offsetN = null;

            // A null offset from this block ends the fixer below.
            _placeholder.Dispatcher.CheckedInvoke(
                () =>
                    {
                        offsetN = _placeholder.GetVisualOffset();
                        if (offsetN.HasValue)
                        {
                            // Expresses the position relative to the parent of the host window; a
                            // null result (a failed Win32 call or no parent) leaves the offset as
                            // it is.
                            var relativeOffsetToParent = RelativeOffsetToParent(_placeholderWindowInfo.Handle);

                            if (relativeOffsetToParent != null)
                            {
                                offsetN = Vector.Add(offsetN.Value, relativeOffsetToParent.Value);
                            }
                        }
                    });

            // OnDestroyed sets _isDestroyed, so later passes return at the top.
            if (!offsetN.HasValue)
            {
                OnHidden();
                OnDestroyed();

                return;
            }

            var offset = offsetN.Value;
            var size = _placeholder.RenderSize;

            // Position and size are both scaled; the int casts below truncate, so 10.7 device
            // pixels becomes 10.
            offset = Vector.Multiply(offset, _toDeviceTransform);
            size = SizeMultiply(size, _toDeviceTransform);

            var childRect = new Int32Rect { X = (int)offset.X, Y = (int)offset.Y, Width = (int)size.Width, Height = (int)size.Height };

            lock (_childRectLock)
            {
                // The all-zero initial rectangle is never treated as unchanged, so the first
                // result always goes through.
                if (!_childRect.IsEmpty && childRect.Equals(_childRect))
                {
                    return;
                }

                // Raises Shown when the bounds grow from a zero width or height to a positive
                // size; this is separate from the placeholder visibility check above.
                if (IsVisible(childRect) && !IsVisible(_childRect))
                {
                    OnShown();
                }

                _childRect = childRect;
            }

            // A zero or negative dimension hides the content instead of moving it; the new
            // rectangle has already been stored.
            if (!IsVisible(childRect))
            {
                OnHidden();

                return;
            }

            // Only position and size change: the z-order is kept and the window is not activated.
            NativeMethods.SetWindowPos(
                _contentWindowHandle,
                IntPtr.Zero,
                childRect.X,
                childRect.Y,
                childRect.Width,
                childRect.Height,
                NativeMethods.SetWindowPosFlags.DoNotActivate | NativeMethods.SetWindowPosFlags.IgnoreZOrder);

            // Layout-driven passes set this so the content repaints after being moved.
            if (invalidateContent)
            {
                NativeMethods.InvalidateRect(_contentWindowHandle, IntPtr.Zero, true);
            }
        }

        /// <summary>
        /// Runs once because of _isDisposed. It only removes the placeholder handlers; the content
        /// window and subscribers to this object are left alone. An InvalidCastException raised
        /// while detaching is logged, and a dump is also created when debug logging is enabled.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            try
            {
                _placeholder.LayoutUpdated -= Placeholder_LayoutUpdated;
                _placeholder.IsVisibleChanged -= Placeholder_IsVisibleChanged;
            }
            catch (InvalidCastException e)
            {
                DumpCreator.Logger?.Error(this, e, "Dispose");

                if (Configuration.Settings.GlobalSettings.Instance.LogDebugMessages)
                {
                    DumpCreator.TryCreate();
                }
            }
        }

        /// <summary>
        /// Uses a vector transform, which ignores the matrix's translation, so only scaling
        /// applies.
        /// </summary>
        private static Size SizeMultiply(Size size, Matrix toDeviceTransform)
        {
            var vector = Vector.Multiply(new Vector(size.Width, size.Height), toDeviceTransform);

            return new Size(vector.X, vector.Y);
        }

        private static bool IsVisible(Int32Rect rect)
        {
            return rect.Width > 0 && rect.Height > 0;
        }

        private static string Stringify(Int32Rect rect)
        {
            // Formats as "WxH [X;Y]", for example "300x200 [10;20]".
            return $"{rect.Width}x{rect.Height} [{rect.X};{rect.Y}]";
        }

        /// <summary>
        /// Subtracts the parent's client origin from the window's client origin in screen
        /// coordinates. A window client at (110,220) under a parent client at (100,200) gives
        /// (10,20).
        /// </summary>
        private static Vector? RelativeOffsetToParent(IntPtr window)
        {
            if (NativeMethods.ClientToScreen(window, out var localPoint) == false)
            {
                return null;
            }

            var parentWindow = NativeMethods.GetParent(window);
            if (parentWindow == IntPtr.Zero)
            {
                return null;
            }

            if (NativeMethods.ClientToScreen(parentWindow, out var globalPoint) == false)
            {
                return null;
            }

            return new Vector(localPoint.X - globalPoint.X, localPoint.Y - globalPoint.Y);
        }

        private void OnShown()
        {
            Shown?.Invoke(this, EventArgs.Empty);
        }

        private void OnHidden()
        {
            Hidden?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The check and set happen under the lock, so Destroyed is raised at most once.
        /// </summary>
        private void OnDestroyed()
        {
            lock (_isDestroyedLock)
            {
                if (_isDestroyed)
                {
                    return;
                }

                _isDestroyed = true;
            }

            Destroyed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each layout update runs a pass with repaint; unchanged bounds make it return early.
        /// </summary>
        private void Placeholder_LayoutUpdated(object sender, EventArgs eventArgs)
        {
            FixRectangle(invalidateContent: true);
        }

        /// <summary>
        /// Forwards the change directly, without updating _prevVisible, so the next pass's
        /// transition check can raise the same event again.
        /// </summary>
        private void Placeholder_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(true))
            {
                OnShown();
            }
            else
            {
                OnHidden();
            }
        }
    }
}
