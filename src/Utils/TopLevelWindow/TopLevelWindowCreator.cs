/*
 * Builds a WinForms top-level form that mirrors a WPF window's title, state, border, resize
 * behaviour and topmost flag, pairs it with a TopLevelWindowFixer, and later moves the WPF window
 * inside that form. CreateTopLevelForm has to run first. ShowTopLevelForm then sizes the form
 * around the child, makes the child a native child of the form, shows the form and queues a
 * remeasure of the WPF window. The converters throw ArgumentOutOfRangeException for enum values
 * they do not handle.
 */
namespace Lorvalor.Platform.Sandwich.Utils.TopLevelWindow
{
    using System;
    using System.Windows;
    using System.Windows.Forms;

    using Lorvalor.Platform.Common.Attributes;
    using Lorvalor.Platform.Common.Attributes.Enums;
    using Lorvalor.Platform.Sandwich.Exceptions;
    using Lorvalor.Platform.Sandwich.Forms;
    using Lorvalor.Platform.Sandwich.Utils.Sandwich;

    internal static class TopLevelWindowCreator
    {
        [ThreadSafety(SafetyKind.NotImplementedSafety)]
        internal static Tuple<Form, TopLevelWindowFixer> CreateTopLevelForm(WindowInfo windowInfo)
        {
            var child = windowInfo.Window;
            // The WPF window must already have a native handle; otherwise no form is created.
            if (windowInfo.Handle == IntPtr.Zero)
            {
                throw new TopLevelFormCreationFailedException("Window handle not found");
            }

            // MaximizeBox is enabled only for the two resizable modes, and MinimizeBox for every
            // mode except NoResize.
            var topLevelForm = new SandwichTopLevelForm
                                   {
                                       Text = child.Title,
                                       WindowState = WindowStateConvert(child.WindowState),
                                       FormBorderStyle = WindowStyleConvert(child.WindowStyle, child.ResizeMode),
                                       SizeGripStyle = WindowResizeModeConvert(child.ResizeMode),
                                       MaximizeBox = child.ResizeMode == ResizeMode.CanResize || child.ResizeMode == ResizeMode.CanResizeWithGrip,
                                       MinimizeBox = child.ResizeMode != ResizeMode.NoResize,
                                       TopMost = child.Topmost
                                   };

            // Reading Handle forces WinForms to create the native window, so this check catches a
            // creation that produced no handle.
            if (topLevelForm.Handle == IntPtr.Zero)
            {
                throw new TopLevelFormCreationFailedException("Form handle not found");
            }

            var topLevelWindowFixer = new TopLevelWindowFixer(child, topLevelForm);

            return new Tuple<Form, TopLevelWindowFixer>(topLevelForm, topLevelWindowFixer);
        }

        [ThreadSafety(SafetyKind.UiThreadOnly)]
        [ThreadSafety(SafetyKind.NotThreadSafe)]
        internal static void ShowTopLevelForm(TopLevelWindowFixer fixer, Window childWindow)
        {
            // The form is first fitted around the child's current bounds, which also switches on
            // the fixer's syncing; only then is the child attached to it.
            fixer.SetParentToChild();

            SandwichCreator.MakeChild(fixer.ChildHandle, fixer.ParentHandle, true);

            NativeMethods.ShowWindow(fixer.ParentHandle, 1);

            // The remeasure is posted asynchronously, and only while the child's dispatcher exists
            // and has not begun shutting down.
            if (childWindow?.Dispatcher != null && !childWindow.Dispatcher.HasShutdownStarted)
            {
                childWindow.Dispatcher.BeginInvoke(new Action(childWindow.InvalidateMeasure));
            }
        }

        private static SizeGripStyle WindowResizeModeConvert(ResizeMode windowResizeMode)
        {
            // Only CanResizeWithGrip shows the grip; every other mode leaves it on Auto.
            switch (windowResizeMode)
            {
                case ResizeMode.CanResizeWithGrip:
                    return SizeGripStyle.Show;
                default:
                    return SizeGripStyle.Auto;
            }
        }

        /// <summary>
        /// Combines style and resize mode: SingleBorderWindow with CanResize gives Sizable, and
        /// ToolWindow with NoResize gives FixedToolWindow. CanMinimize counts as fixed in both
        /// branches.
        /// </summary>
        private static FormBorderStyle WindowStyleConvert(WindowStyle windowWindowStyle, ResizeMode windowResizeMode)
        {
            switch (windowWindowStyle)
            {
                case WindowStyle.None:
                    return FormBorderStyle.None;
                case WindowStyle.SingleBorderWindow:
                case WindowStyle.ThreeDBorderWindow:
                    switch (windowResizeMode)
                    {
                        case ResizeMode.CanMinimize:
                        case ResizeMode.NoResize:
                            return FormBorderStyle.FixedSingle;
                        default:
                            return FormBorderStyle.Sizable;
                    }

                case WindowStyle.ToolWindow:
                    switch (windowResizeMode)
                    {
                        case ResizeMode.CanMinimize:
                        case ResizeMode.NoResize:
                            return FormBorderStyle.FixedToolWindow;
                        default:
                            return FormBorderStyle.SizableToolWindow;
                    }

                default:
                    throw new ArgumentOutOfRangeException(nameof(windowWindowStyle), windowWindowStyle, null);
            }
        }

        private static FormWindowState WindowStateConvert(WindowState windowWindowState)
        {
            // One-to-one mapping between the WPF and WinForms window states.
            switch (windowWindowState)
            {
                case WindowState.Normal:
                    return FormWindowState.Normal;
                case WindowState.Minimized:
                    return FormWindowState.Minimized;
                case WindowState.Maximized:
                    return FormWindowState.Maximized;
                default:
                    throw new ArgumentOutOfRangeException(nameof(windowWindowState), windowWindowState, null);
            }
        }
    }
}
