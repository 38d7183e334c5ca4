/*
 * Finds the WPF window that contains a dependency object and pairs it with that window's native
 * handle, for callers that need both the managed window and its HWND.
 */
using System.Windows;
using System.Windows.Interop;
using Lorvalor.Platform.Common.Attributes;
using Lorvalor.Platform.Common.Attributes.Enums;
using Lorvalor.Platform.Common.Shared.Ui;
using Lorvalor.Platform.Sandwich.Utils;

namespace Lorvalor.Platform.Sandwich
{
    public static class ExtensionMethods
    {
        [ThreadSafety(SafetyKind.WeakThreadSafe)]
        public static WindowInfo GetParentWindowInfo(this DependencyObject dependencyObject)
        {
            var parentWindow = dependencyObject.GetParentWindow();
            // When there is no containing window the result is default(WindowInfo), whose IsNull()
            // is true.
            if (parentWindow == null)
                return default(WindowInfo);
            var parentWindowHandle = new WindowInteropHelper(parentWindow).Handle;
            return new WindowInfo(parentWindow, parentWindowHandle);
        }
    }
}
