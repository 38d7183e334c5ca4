/*
 * Hosts one piece of content inside a placeholder: a WinForms form, a control wrapped in a
 * borderless ContainerForm, an external window handle, or a process whose main window is awaited.
 * Each path builds an observer, and RegisterImpl then makes the content window a child of the
 * placeholder window's shared top-level form and registers it for z-order handling. If no
 * placeholder window is given, it falls back to the placeholder's parent window. Content records
 * what was registered and serves as the busy flag: a second Register throws until Unregister
 * clears it. Unregister chooses its teardown by the runtime type of Content.
 */
using Lorvalor.Platform.Common;
using Lorvalor.Platform.Common.Attributes;
using Lorvalor.Platform.Common.Attributes.Enums;
using Lorvalor.Platform.Sandwich.Exceptions;
using Lorvalor.Platform.Sandwich.Forms;
using Lorvalor.Platform.Sandwich.Interfaces;
using Lorvalor.Platform.Sandwich.Utils.TopLevelWindow;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;
using Control = System.Windows.Forms.Control;
using DockStyle = System.Windows.Forms.DockStyle;
using Form = System.Windows.Forms.Form;
using UserControl = System.Windows.Forms.UserControl;


namespace Lorvalor.Platform.Sandwich.Utils.Sandwich
{
	public partial class SandwichRegistrator
	{
		/// <summary>
		/// May be Process | IntPtr | Form | Control
		/// </summary>
		public object Content { get; private set; }

		public bool HasContentRegistered => Content != null;

		/// <summary>
		/// Returned to callers; Unregister and the window Closing handler use it to close and
		/// dispose the content.
		/// </summary>
		private ISandwichObserver _contentObserver;
		private WindowInfo _placeholderWindowInfo;
		/// <summary>
		/// Handle that was made a child of the top-level form; Unregister resets it to zero.
		/// </summary>
		private IntPtr _wrappingFormHandle;


		#region ctor
		/// <summary>
		/// Creates empty placeholder
		/// </summary>
		internal SandwichRegistrator()
		{
		}
		#endregion


		#region public registration methods
		/// <summary>
		/// Register already shown WinForms form within sandwich container
		/// </summary>
		internal ISandwichObserver Register<T>(T placeholder, Form form, WindowInfo placeholderWindow)
			where T : UIElement, ISandwichPlaceholder
		{
			if (HasContentRegistered)
			{
				throw new PlaceholderAlreadyHasContent();
			}

			_contentObserver = new FormObserver(form, placeholder);
			RegisterImpl(placeholder, form, placeholderWindow);
			// Content is set only after RegisterImpl returns, so if reparenting throws, the
			// registrator still reports no content.
			Content = form;
			return _contentObserver;
		}


		/// <summary>
		/// Register WinForms control within sandwich container
		/// </summary>
		internal ISandwichObserver Register<T>(T placeholder, Control control, WindowInfo placeholderWindow)
			where T : FrameworkElement, ISandwichPlaceholder
		{
			if (HasContentRegistered)
			{
				throw new PlaceholderAlreadyHasContent();
			}

			// A control that already has a Dock value keeps it; only an undocked control is
			// stretched to fill the wrapper.
			if (control.Dock == DockStyle.None)
			{
				control.Dock = DockStyle.Fill;
			}

			// The title carries this registrator's hash code, e.g. "Wrap: Button [12345]", which
			// tells wrappers apart.
			var form = new ContainerForm
			{
				Text = "Wrap: " + control.GetType().Name + " [" + GetHashCode() + "]"
			};
			_contentObserver = new FormObserver(form, placeholder);
			RegisterImpl(placeholder, form, placeholderWindow);

			// The control is added after reparenting, and the wrapper is sized from the
			// placeholder's actual size truncated to int, e.g. 300.7 by 200.2 becomes 300 by 200.
			form.Controls.Add(control);
			form.Width  = (int) placeholder.ActualWidth;
			form.Height = (int) placeholder.ActualHeight;
			form.Show();
			Content = control;
			return _contentObserver;
		}


		/// <summary>
		/// Attaches placeholder to the running process main window
		/// once it has been created.
		/// </summary>
		[ThreadSafety(SafetyKind.MultiThread)]
		internal void Register<T>(T placeholder, Process process, WindowInfo placeholderWindow, Action<IntPtr, ISandwichObserver> callback = null)
			where T : UIElement, ISandwichPlaceholder
		{
			if (HasContentRegistered)
			{
				throw new PlaceholderAlreadyHasContent();
			}

			// Captured on the calling thread so that the main-window callback, wherever
			// ProcessHelper runs it, registers back on this thread's dispatcher.
			var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
			if (dispatcher == null)
			{
				throw new NullReferenceException($"{nameof(System.Windows.Threading.Dispatcher)}.{nameof(System.Windows.Threading.Dispatcher.CurrentDispatcher)}");
			}

			var processHelper = new ProcessHelper(process);
			// Returns at once: Content stays null until the main window appears, so
			// HasContentRegistered is false in between.
			processHelper.WhenMainWindowCreated((ptr) =>
			{
				// Invoke blocks the callback's thread until registration has run at Render
				// priority on the captured dispatcher.
				dispatcher.Invoke(() => RegisterProcessWindow(placeholder, process, ptr, placeholderWindow, callback),
				                  System.Windows.Threading.DispatcherPriority.Render);
			});
		}

		/// <summary>
		/// Attach placeholder to already running process
		/// </summary>
		internal ISandwichObserver Register<T>(T placeholder, IntPtr windowHandle, WindowInfo placeholderWindow)
			where T : UIElement, ISandwichPlaceholder
		{
			if (HasContentRegistered)
			{
				throw new PlaceholderAlreadyHasContent();
			}

			_contentObserver = new ExternalHandleObserver(windowHandle, placeholder);
			RegisterImpl(placeholder, windowHandle, placeholderWindow);
			Content = windowHandle;
			return _contentObserver;
		}


		private void RegisterProcessWindow<T>(T placeholder, Process process, IntPtr windowHandle, WindowInfo placeholderWindow, Action<IntPtr, ISandwichObserver> callback)
			where T : UIElement, ISandwichPlaceholder
		{
			// A zero handle means no main window; the exception surfaces through dispatcher.Invoke
			// in the ProcessHelper callback.
			if (windowHandle == IntPtr.Zero)
			{
				throw new ArgumentNullException(nameof(process.MainWindowHandle));
			}

			_contentObserver = new ExternalHandleObserver(windowHandle, process, placeholder);
			RegisterImpl(placeholder, windowHandle, placeholderWindow);
			Content = process;

			// The callback runs only after registration succeeds, and receives the handle and the
			// new observer.
			callback?.Invoke(windowHandle, _contentObserver);
		}


		internal void Unregister()
		{
			switch (Content)
			{
				case null:
				{
					break;
				}
				// Form has to be matched before Control, because Form derives from Control; in the
				// other order a form would take the control path.
				case Form form:
				{
					Unregister(form);
					break;
				}
				case Control control:
				{
					Unregister(control);
					break;
				}
				case Process process:
				{
					Unregister(process);
					break;
				}
				case IntPtr intPtr:
				{
					Unregister(intPtr);
					break;
				}
				default:
				{
					// An unknown content type throws before Content is cleared, so the registrator
					// stays occupied.
					throw new ArgumentOutOfRangeException();
				}
			}

			Content = null;
			_wrappingFormHandle = IntPtr.Zero;
		}
		#endregion


		#region registration utils
		private void RegisterImpl<T>(T placeholder, Form form, WindowInfo placeholderWindow)
			where T : UIElement, ISandwichPlaceholder
		{
			RegisterImpl(placeholder, form.Handle, placeholderWindow);
		}


		private void RegisterImpl<T>(T placeholder, IntPtr wrappingFormHandle, WindowInfo placeholderWindow)
			where T : UIElement, ISandwichPlaceholder
		{
			// A zero handle throws before any field is written.
			if (wrappingFormHandle == IntPtr.Zero)
			{
				throw new ArgumentNullException(nameof(wrappingFormHandle));
			}

			// If neither the given window nor the placeholder's parent window is available, this
			// returns without reparenting. Callers still set Content, so the content counts as
			// registered.
			if (placeholderWindow.IsNull())
			{
				placeholderWindow = placeholder.GetParentWindowInfo();
				if (placeholderWindow.IsNull())
				{
					return;
				}
			}

			RegisterImplImpl(wrappingFormHandle, placeholderWindow);
		}


		/// <summary>
		/// Makes the content window a visible child of the placeholder window's top-level form,
		/// stacked above the WPF window that shares the form.
		/// </summary>
		private void RegisterImplImpl(IntPtr wrappingFormHandle, WindowInfo placeholderWindow)
		{
			_placeholderWindowInfo = placeholderWindow;
			_wrappingFormHandle    = wrappingFormHandle;

			// The form is fetched after Prepare, so it exists even when an earlier registration
			// prepared the same window.
			var topLevelForm = RegisterTopLevelWindow(placeholderWindow);
			SandwichCreator.MakeChild(wrappingFormHandle, topLevelForm.Handle, true);
			ZOrderManager.ZOrderManager.Instance.RegisterChild(wrappingFormHandle, topLevelForm.Handle);
		}


        private Form RegisterTopLevelWindow(WindowInfo placeholderWindowInfo)
		{
			try
			{
				// When Prepare throws WindowAlreadyRegisteredException the shared form is reused,
				// and this registrator adds no Closing handler of its own.
				TopLevelWindowRegistrator.Instance.Prepare(placeholderWindowInfo);
				placeholderWindowInfo.Window.Closing += (s, e) =>
				{
					// On window closing, only content registered by handle is closed through the
					// observer and forgotten; other kinds are left as they are.
					if (Content is IntPtr)
					{
						_contentObserver.Close();
						Content = null;
					}
				};
			}
			catch (WindowAlreadyRegisteredException)
			{
			}

			return TopLevelWindowRegistrator.Instance.GetSandwichTopLevelForm(placeholderWindowInfo);
		}
		#endregion


		#region specific unregistration methods
		private void Unregister(Control control)
		{
			// A disposed or detached control no longer leads to its wrapping form, so the observer,
			// which holds that form, closes it.
			var form = control.IsDisposed ? null : control.FindForm();
			if (form == null)
			{
				_contentObserver.Close();
				DisposeObserver(IntPtr.Zero);
				return;
			}

			// The controls are removed first, so closing the wrapper form does not dispose the
			// caller's control along with it.
			form.Controls.Clear();
			Unregister(form);
			form.Close();
		}


		private void Unregister(Form form)
		{
			// A disposed form is skipped: no WM_CLOSE is sent and the observer is not disposed.
			if (!form.IsDisposed)
			{
				Unregister(form.Handle);
			}
		}


		private void Unregister(Process process)
		{
			Unregister(process.MainWindowHandle);
		}


		private void Unregister(IntPtr windowHandle)
		{
			// SendMessage waits until the window has handled WM_CLOSE, so the observer is disposed
			// only after the close request is processed.
			NativeMethods.SendMessage(windowHandle, NativeMethods.WM_CLOSE, 0, 0);
			DisposeObserver(windowHandle);
		}


		private void DisposeObserver(IntPtr windowHandle)
		{
			_contentObserver?.Dispose();
		}
		#endregion
	}
}
