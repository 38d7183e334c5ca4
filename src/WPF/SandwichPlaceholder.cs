/*
 * A WPF element that embeds foreign content (a process, a process start request, a Windows Forms
 * control or a raw window handle) and paints a black box with status text. Setting Content
 * unregisters the old content and records the new one. Registration waits until the element is
 * loaded, then picks a Register overload by the content's runtime type and hands the work to
 * SandwichRegistrator. The returned observer reports when the content disappears, which switches
 * the text and raises Crashed.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Lorvalor.Platform.Common.Attributes;
using Lorvalor.Platform.Common.Attributes.Enums;
using Lorvalor.Platform.Sandwich.Enums;
using Lorvalor.Platform.Sandwich.Interfaces;
using Lorvalor.Platform.Sandwich.Utils;
using Lorvalor.Platform.Sandwich.Utils.Sandwich;
using Lorvalor.Platform.Sandwich.Utils.ZOrderManager;
using Control = System.Windows.Forms.Control;
using Form = System.Windows.Forms.Form;

namespace Lorvalor.Platform.Sandwich.WPF
{
    public class SandwichPlaceholder : FrameworkElement, ISandwichPlaceholder
    {
        private const string EMPTY_PLACEHOLDER_TEXT = "Sandwich placeholder";

        private const string LOADING_TEXT = "Loading...";

        private const string CONTENT_GONE_TEXT = "Oooha!";

        private readonly object _contentLock = new object();

        private readonly SandwichRegistrator _registrator = new SandwichRegistrator();

        private ISandwichObserver _contentObserver;

        private string _text = EMPTY_PLACEHOLDER_TEXT;

        /// <summary>
        /// _contentRegistered is what has been handed to the registrator, and
        /// _contentToBeRegistered is what Content last accepted; RegisterContent acts only while
        /// the two differ.
        /// </summary>
        protected object _contentRegistered;

        protected object _contentToBeRegistered;

        [ThreadSafety(SafetyKind.WeakThreadSafe)]
        public object Content
        {
            get { return _contentToBeRegistered; }
            set
            {
                VerifyAccess();
                lock (_contentLock)
                {
                    // Assigning the same object again does nothing.
                    if (Equals(_contentToBeRegistered, value)) return;

                    Unregister();
                    // Cleared so that the next RegisterContent call sees a difference and
                    // registers again.
                    _contentRegistered = null;

                    // Only kinds that have a Register overload are accepted, and a Form passes
                    // because it is a Control; a null value just removes the content.
                    if (value != null &&
                        !(value is Process) &&
                        !(value is ProcessStartInfo) &&
                        !(value is Control) &&
                        !(value is IntPtr))
                        throw new NotSupportedException(string.Format("Type of {0} is not supported.", value));

                    _contentToBeRegistered = value;
                }

                // Before the element is loaded this call returns early, and the Loaded handler
                // registers the content later.
                if (value != null) RegisterContent();
            }
        }

        [ThreadSafety(SafetyKind.ThreadSafe)]
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                // The repaint is queued on the element's dispatcher, so this setter needs no
                // access to the UI thread.
                Dispatcher.BeginInvoke(new Action(InvalidateVisual), DispatcherPriority.Render);
            }
        }

        public ISandwichObserver ContentObserver
        {
            get { return _contentObserver; }
            private set
            {
                // Moves the ContentGone subscription to the new observer, so only the current
                // observer can change the text.
                if (_contentObserver != null) _contentObserver.ContentGone -= ContentObserverOnContentGone;
                _contentObserver = value;
                if (_contentObserver != null) _contentObserver.ContentGone += ContentObserverOnContentGone;
            }
        }

        public SandwichPlaceholder()
        {
            // Registers content assigned before the element was loaded; if that content is already
            // registered, a later Loaded does nothing.
            Loaded += (s, e) => RegisterContent();
        }

        public event RoutedEventHandler Registered;
        public event RoutedEventHandler Crashed;

        private void RegisterContent()
        {
            VerifyAccess();

            if (!IsLoaded) return;

            lock (_contentLock)
            {
                // This is a reference comparison, and after a registration both fields hold the
                // same object, so repeated calls do nothing.
                if (_contentToBeRegistered == _contentRegistered) return;
                _contentRegistered = _contentToBeRegistered;
            }

            // dynamic chooses the overload at run time: a Form goes to the Form overload, other
            // controls to Control, an IntPtr to the handle overload, and a ProcessStartInfo starts
            // the process first.
            if (_contentRegistered != null)
                Register((dynamic) _contentToBeRegistered);
        }

        [ThreadSafety(SafetyKind.WeakThreadSafe)]
        protected void Register(Control content, SandwichOptions options = SandwichOptions.None, WindowInfo parentWindow = default(WindowInfo))
        {
            ContentObserver = _registrator.Register(this, content, parentWindow);
            OnContentRegistered();
        }

        [ThreadSafety(SafetyKind.WeakThreadSafe)]
        protected void Register(IntPtr contentHandle, SandwichOptions options = SandwichOptions.None, WindowInfo parentWindow = default(WindowInfo))
        {
            ContentObserver = _registrator.Register(this, contentHandle, parentWindow);
            OnContentRegistered();
        }

        [ThreadSafety(SafetyKind.WeakThreadSafe)]
        protected void Register(Form content, SandwichOptions options = SandwichOptions.None, WindowInfo parentWindow = default(WindowInfo))
        {
            ContentObserver = _registrator.Register(this, content, parentWindow);
            OnContentRegistered();
        }

        [ThreadSafety(SafetyKind.WeakThreadSafe)]
        protected void Register(Process content, SandwichOptions options = SandwichOptions.None, WindowInfo parentWindow = default(WindowInfo))
        {
            // Unlike the other overloads, this one gets the observer and raises Registered from
            // the callback the registrator invokes, not from a return value.
            _registrator.Register(this, content, parentWindow, (ptr, observer) =>
            {
                ContentObserver = observer;
                OnContentRegistered();
            });
        }

        [ThreadSafety(SafetyKind.WeakThreadSafe)]
        protected void Register(ProcessStartInfo content, SandwichOptions options = SandwichOptions.None, WindowInfo parentWindow = default(WindowInfo))
        {
            Register(Process.Start(content), options, parentWindow);
        }

        [ThreadSafety(SafetyKind.WeakThreadSafe)]
        protected void Unregister()
        {
            if (ContentObserver != null)
            {
                ContentObserver.ContentGone -= ContentObserverOnContentGone;
                ContentObserver.Dispose();
                ContentObserver = null;
            }
            // The registrator is told to unregister only while it still holds content.
            if (_registrator?.Content == null) return;

            _registrator.Unregister();
        }

        private void ContentObserverOnContentGone(object sender, EventArgs eventArgs)
        {
            // Switches the placeholder text and raises Crashed.
            Text = CONTENT_GONE_TEXT;
            OnCrashed();
        }

        protected virtual void OnContentRegistered()
        {
            Registered?.Invoke(this, new RoutedEventArgs());
        }

        protected virtual void OnCrashed()
        {
            Crashed?.Invoke(this, new RoutedEventArgs());
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A black rectangle with Text centred over it.
            drawingContext.DrawRectangle(Brushes.Black, new Pen(), new Rect(0, 0, RenderSize.Width, RenderSize.Height));
            // The text is size 12, white and scaled by the element's current DPI, and the offsets
            // centre it: in a 200-wide area, 80-wide text starts at x = 60.
            var text = new FormattedText(Text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"),
                                         12, Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            drawingContext.DrawText(text, new Point((RenderSize.Width - text.Width) / 2, (RenderSize.Height - text.Height) / 2));
        }
    }
}
