/*
 * Polls a set of native window handles on a background thread, pausing 500 ms between passes, and
 * raises events when a window's client rectangle changes or the window disappears. Add and Remove
 * edit a dictionary keyed by handle under a lock. Each value holds the last client rectangle seen,
 * and stays null until the first successful poll. Each pass copies the dictionary, queries every
 * copied handle without holding the lock, and writes the new rectangle back only if the handle is
 * still present. Events are raised on the checker thread, not on the thread that added the handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Lorvalor.Platform.Common;

namespace Lorvalor.Platform.Sandwich.Utils.Sandwich
{
	internal class ExternalHandleObserverLoop: IDisposable
	{
		/// <summary>
		/// Milliseconds slept after each pass, so a change can go unreported for about this long
		/// plus the time the pass itself takes.
		/// </summary>
		private const int CHECK_PERIOD = 500;

		public event EventHandler<WindowHandleEventArgs> Closed;

		public event EventHandler<WindowRectEventArgs> LocationChanged;

		public event EventHandler<WindowRectEventArgs> Resize;

		#region private fields
		private readonly Dictionary<IntPtr, NativeMethods.RECT?> _observedHandles = new Dictionary<IntPtr, NativeMethods.RECT?>();
		private readonly object _observedHandlesLock = new object();
		private bool _stopCheckerLoop = false;
		#endregion

		public ExternalHandleObserverLoop()
		{
			// The thread starts during construction, so passes run even before any handle is
			// added; an empty pass just copies nothing and sleeps.
			CreateCheckerThread().Start();
		}


		public void Add(IntPtr handle)
		{
			lock (_observedHandlesLock)
			{
				// Adding a handle that is already watched keeps its stored rectangle, so the
				// first-poll events are not raised again.
				if (_observedHandles.ContainsKey(handle))
				{
					return;
				}

				_observedHandles.Add(handle, null);
			}
		}


		public void Remove(IntPtr handle)
		{
			lock (_observedHandlesLock)
			{
				if (!_observedHandles.ContainsKey(handle))
				{
					return;
				}

				_observedHandles.Remove(handle);
			}
		}


		public void Dispose()
		{
			// Only sets the flag: the thread ends after it finishes its current pass and sleep,
			// and the watched handles stay in the dictionary.
			_stopCheckerLoop = true;
		}


		#region inner classes
		internal class WindowHandleEventArgs: EventArgs
		{
			public IntPtr Handle { get; }

			public WindowHandleEventArgs(IntPtr handle)
			{
				Handle = handle;
			}
		}


		public class WindowRectEventArgs: WindowHandleEventArgs
		{
			public Int32Rect Rect { get; set; }

			public WindowRectEventArgs(IntPtr handle, Int32Rect rect)
				: base(handle)
			{
				Rect = rect;
			}
		}
		#endregion


		#region private helpers
		private Thread CreateCheckerThread()
		{
			// IsBackground lets the process exit without waiting for this thread.
			return new Thread(CheckerLoop)
			{
				Name     = "ExternalHandleObserverLoop Thread",
				IsBackground = true
			};
		}


		private void CheckerLoop()
		{
			while (!_stopCheckerLoop)
			{
				CheckerLoopInner();
				Thread.Sleep(CHECK_PERIOD);
			}
		}


		private void CheckerLoopInner()
		{
			KeyValuePair<IntPtr, NativeMethods.RECT?>[] handlesCopy;
			lock (_observedHandlesLock)
			{
				handlesCopy = _observedHandles.ToArray();
			}

			foreach (var handleData in handlesCopy)
			{
				var hwnd           = handleData.Key;
				var prevDimensions = handleData.Value;

				if (NativeMethods.GetClientRect(hwnd, out var newDimensions))
				{
					// A null previous value marks the first poll, which raises both Resize and
					// LocationChanged. Example: stored 0,0 800x600 and now 0,0 800x500 raises only
					// Resize.
					if (prevDimensions == null ||
					    newDimensions.Height != prevDimensions.Value.Height ||
					    newDimensions.Width  != prevDimensions.Value.Width)
					{
						OnResize(hwnd, new Int32Rect(newDimensions.Left, newDimensions.Top, newDimensions.Width, newDimensions.Height));
					}


					if (prevDimensions == null ||
					    newDimensions.Left != prevDimensions.Value.Left ||
					    newDimensions.Top  != prevDimensions.Value.Top)
					{
						OnLocationChanged(hwnd, new Int32Rect(newDimensions.Left, newDimensions.Top, newDimensions.Width, newDimensions.Height));
					}

					lock (_observedHandlesLock)
					{
						// The handle may have been removed while the lock was released, and this
						// check keeps a removed handle from coming back.
						if (_observedHandles.ContainsKey(hwnd))
						{
							_observedHandles[hwnd] = newDimensions;
						}
					}
				}
				else
				{
					// GetClientRect can fail for a window that still exists; only a handle that is
					// no longer a window counts as closed, and the others are retried next pass.
					if (NativeMethods.IsWindow(hwnd))
					{
						continue;
					}

					// Removing before raising Closed means a later pass won't report the same
					// handle again unless it is added back.
					Remove(hwnd);
					OnWindowClosed(hwnd);
				}
			}
		}


		protected virtual void OnWindowClosed(IntPtr handle)
		{
			Closed?.Invoke(this, new WindowHandleEventArgs(handle));
		}

		protected virtual void OnResize(IntPtr handle, Int32Rect rect)
		{
			Resize?.Invoke(this, new WindowRectEventArgs(handle, rect));
		}

		protected virtual void OnLocationChanged(IntPtr handle, Int32Rect rect)
		{
			LocationChanged?.Invoke(this, new WindowRectEventArgs(handle, rect));
		}
		#endregion
	}
}
