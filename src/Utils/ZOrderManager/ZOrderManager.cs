/*
 * Keeps native child windows stacked in a chosen order. Registered handles form a tree of nodes
 * kept in one shared list, guarded by locking the list itself. BringToFront and BringToBottom
 * renumber sibling ZIndex values. ApplyZOrder drops destroyed windows and pushes the order to the
 * windows with SetWindowPos, after each change and every 500 milliseconds from a timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Lorvalor.Platform.Sandwich.Utils.ZOrderManager
{
    public class ZOrderManager
    {
        private static readonly object INSTANCE_LOCK = new object();

        private const int ENSURE_PERIOD = 500;

        private static ZOrderManager _instance;

        public static ZOrderManager Instance
        {
            get
            {
                lock (INSTANCE_LOCK)
                {
                    // The lock stops two threads from each creating an instance and starting its
                    // own timer.
                    return _instance ?? (_instance = new ZOrderManager());
                }
            }
        }

        private readonly ZOrderElementSet _elements = new ZOrderElementSet();

        private ZOrderManager()
        {
            var timer = new Timer(ENSURE_PERIOD)
            {
                AutoReset = true,
                Enabled = true
            };

            // Elapsed fires on thread-pool threads, so ApplyZOrder also runs away from the UI
            // thread.
            timer.Elapsed += (s, e) =>
            {
                ApplyZOrder();
            };
        }

        public void RegisterChild(IntPtr childHandle, IntPtr parentHandle)
        {
            lock (_elements)
            {
                // Each child handle may be registered only once. A parent handle seen for the
                // first time becomes a root node, while a parent that is already registered keeps
                // its place in the tree.
                if (_elements.Contains(childHandle))
                    throw new InvalidOperationException("Child is already registered.");

                if (!_elements.Contains(parentHandle))
                {
                    _elements.Add(new ZOrderElement(parentHandle));
                }

                var child = new ZOrderElement(childHandle, _elements.Get(parentHandle));
                _elements.Add(child);
            }
            ApplyZOrder();
        }

        public void BringToBottom(IntPtr handle)
        {
            var element = GetElement(handle);
            var siblings = GetSiblings(element);
            // Unknown handles are ignored.
            if (siblings == null) return;

            var zCounter = 0;
            // The element takes 0 and its siblings follow in their old order: with A=0, B=1, C=2,
            // sending C down gives C=0, A=1, B=2.
            element.ZIndex = zCounter++;
            foreach (var sibling in siblings.OrderBy(e => e.ZIndex))
                sibling.ZIndex = zCounter++;

            ApplyZOrder();
        }

        public void BringToFront(IntPtr handle)
        {
            var element = GetElement(handle);
            var siblings = GetSiblings(element);
            if (siblings == null) return;

            var zCounter = 0;
            foreach (var sibling in siblings.OrderBy(e => e.ZIndex))
                sibling.ZIndex = zCounter++;
            // Siblings are packed into 0..n-1 and the element takes n: with A=0, B=1, C=2, raising
            // A gives B=0, C=1, A=2.
            element.ZIndex = zCounter;

            ApplyZOrder();
        }

        private ZOrderElement[] GetSiblings(ZOrderElement element)
        {
            if (element == null) return null;
            lock (_elements)
                return _elements.Where(e => e.Parent == element.Parent && e != element).ToArray();
        }

        private ZOrderElement GetElement(IntPtr handle)
        {
            lock (_elements)
                return _elements.Get(handle);
        }

        private ZOrderElement[] GetTopLevelElements()
        {
            lock (_elements)
                return _elements.Where(e => e.IsTopLevel).ToArray();
        }

        private ZOrderElement[] GetChildren(ZOrderElement parent)
        {
            lock (_elements)
                return _elements.Where(e => e.Parent == parent).ToArray();
        }

        private void ApplyZOrder()
        {
            RemoveInvalidWindows();

            var toplevels = GetTopLevelElements();

            foreach (var top in toplevels)
            {
                var res = new List<ZOrderElement>();
                CalculateZOrder(top, ref res);
                // Each window is inserted directly behind the previous one, and the first goes to
                // the top, so the list order becomes the front-to-back order; root windows
                // themselves are never moved.
                var previousHandle = NativeMethods.HWND_TOP;
                foreach (var item in res)
                {
                    NativeMethods.SetWindowPos(item.Handle, previousHandle, 0, 0, 0, 0,
                        NativeMethods.SetWindowPosFlags.DoNotActivate
                        | NativeMethods.SetWindowPosFlags.IgnoreMove
                        | NativeMethods.SetWindowPosFlags.IgnoreResize);
                    previousHandle = item.Handle;
                }
            }
        }

        private void RemoveInvalidWindows()
        {
            lock (_elements)
            {
                // Iterates over a copy, because removing items from the list while enumerating it
                // would throw.
                foreach (var element in _elements.ToArray())
                {
                    if (!NativeMethods.IsWindow(element.Handle))
                        _elements.Remove(element);
                }
            }
        }

        /// <summary>
        /// Builds the front-to-back list: children in descending ZIndex, each preceded by its own
        /// descendants. For children A=0 and B=1 the list is B's descendants, B, A's descendants,
        /// A.
        /// </summary>
        private void CalculateZOrder(ZOrderElement parent, ref List<ZOrderElement> result)
        {
            lock (_elements)
            {
                var children = GetChildren(parent);
                foreach (var item in children.OrderByDescending(e => e.ZIndex))
                {
                    CalculateZOrder(item, ref result);
                    result.Add(item);
                }
            }
        }
    }
}
