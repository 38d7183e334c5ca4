using System;

namespace Lorvalor.Platform.Common
{
    /// <summary>
    /// Operations on a native window given by its handle.
    /// </summary>
    public class WindowHelper
    {
        private readonly IntPtr _handle;

        public WindowHelper(IntPtr handle)
        {
            _handle = handle;
        }

        public void Enable()
        {
            NativeMethods.EnableWindow(_handle, enabled: true);
        }
    }
}
