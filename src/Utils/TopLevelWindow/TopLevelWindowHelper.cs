/*
 * Returns the native parent of the given window's handle, as reported by GetParent.
 */
namespace Lorvalor.Platform.Sandwich.Utils.TopLevelWindow
{
    using System;

    public class TopLevelWindowHelper
    {
        public static IntPtr GetSandwichTopLevelForm(WindowInfo windowInfo)
        {
            return NativeMethods.GetParent(windowInfo.Handle);
        }
    }
}
