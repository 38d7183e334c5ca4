/*
 * Checks the shared ZOrderManager.Instance. Registered children stack in the order of
 * registration, and BringToFront or BringToBottom move them. A destroyed child is dropped without
 * disturbing the others, and registering a child twice throws InvalidOperationException. Each test
 * builds its own parent and children because the manager's registrations are shared across tests.
 */
using System;
using Lorvalor.Platform.Sandwich.Utils.ZOrderManager;
using Xunit;

namespace Lorvalor.Platform.Sandwich.Tests
{
    public class ZOrderManagerTests
    {
        [Fact]
        public void StacksRegisteredChildrenAsBringToFrontAndBringToBottomSay()
        {
            var parent = User32.CreateWindow(IntPtr.Zero);
            var first = User32.CreateWindow(parent);
            var second = User32.CreateWindow(parent);

            ZOrderManager.Instance.RegisterChild(first, parent);
            ZOrderManager.Instance.RegisterChild(second, parent);
            // Children lists the windows from top to bottom, so the child registered first ends on
            // top.
            User32.AssertStacked(parent, first, second);

            ZOrderManager.Instance.BringToFront(second);
            // BringToFront lifts second above first.
            User32.AssertStacked(parent, second, first);

            // BringToBottom returns second below first, restoring the order of registration.
            ZOrderManager.Instance.BringToBottom(second);
            User32.AssertStacked(parent, first, second);
        }

        [Fact]
        public void DropsADestroyedChildAndKeepsStackingTheOthers()
        {
            var parent = User32.CreateWindow(IntPtr.Zero);
            var first = User32.CreateWindow(parent);
            var destroyed = User32.CreateWindow(parent);
            var last = User32.CreateWindow(parent);
            ZOrderManager.Instance.RegisterChild(first, parent);
            ZOrderManager.Instance.RegisterChild(destroyed, parent);
            ZOrderManager.Instance.RegisterChild(last, parent);
            // The child is put on top and then destroyed, so the next restack must cope with a
            // handle that no longer names a window.
            ZOrderManager.Instance.BringToFront(destroyed);

            User32.DestroyWindow(destroyed);
            // A window the manager does not know, such as the WPF window that shares the form.
            var unregistered = User32.CreateWindow(parent);
            ZOrderManager.Instance.BringToFront(first);

            // The destroyed handle is gone from the list, the registered children keep their
            // order, and the unregistered window ends below both of them.
            User32.AssertStacked(parent, first, last, unregistered);
        }

        [Fact]
        public void RefusesAChildRegisteredTwice()
        {
            var parent = User32.CreateWindow(IntPtr.Zero);
            var child = User32.CreateWindow(parent);
            ZOrderManager.Instance.RegisterChild(child, parent);

            Assert.Throws<InvalidOperationException>(() => ZOrderManager.Instance.RegisterChild(child, parent));
        }
    }
}
