/*
 * Immutable pair of a WPF window and its native handle, compared by value, so two instances are
 * equal when both the window reference and the handle match.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Lorvalor.Platform.Sandwich.Utils
{
    public struct WindowInfo
    {
        public IntPtr Handle { get; }

        public Window Window { get; }

        public WindowInfo(Window window, IntPtr handle)
        {
            Window = window;
            Handle = handle;
        }

        public bool IsNull()
        {
            // True when either part is missing, so both default(WindowInfo) and a window whose
            // handle has not been created yet count as null.
            return Handle == IntPtr.Zero || Window == null;
        }

        public static WindowInfo FromWindow(Window window)
        {
            return new WindowInfo(window, new WindowInteropHelper(window).Handle);
        }

        public static bool operator ==(WindowInfo wi1, WindowInfo wi2)
        {
            // The static object.Equals boxes both values and ends in the Equals(object) override
            // below.
            return Equals(wi1, wi2);
        }

        public static bool operator !=(WindowInfo wi1, WindowInfo wi2)
        {
            return !(wi1 == wi2);
        }

        public override bool Equals(object obj)
        {
            if (Equals(obj, null)) return false;
            if (!(obj is WindowInfo)) return false;

            var wi = (WindowInfo)obj;

            return Equals(wi.Window, Window) && Equals(wi.Handle, Handle);
        }

        public bool Equals(WindowInfo other)
        {
            return Handle.Equals(other.Handle) && Equals(Window, other.Window);
        }

        public override int GetHashCode()
        {
            // Combines both hashes; a null Window adds 0, so default(WindowInfo) still hashes
            // without error.
            return (Handle.GetHashCode() * 397) ^ (Window != null ? Window.GetHashCode() : 0);
        }
    }
}
