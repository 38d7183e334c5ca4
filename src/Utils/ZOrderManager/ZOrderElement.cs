/*
 * A node in the z-order tree holds a window handle, its parent node and a position among its
 * siblings, where a higher ZIndex means nearer the front; a node without a parent is a root.
 */
using System;

namespace Lorvalor.Platform.Sandwich.Utils.ZOrderManager
{
    internal class ZOrderElement
    {
        public IntPtr Handle { get; }

        public ZOrderElement Parent { get; }

        public int ZIndex { get; set; }

        public bool IsTopLevel => Parent == null;

        public ZOrderElement(IntPtr handle, ZOrderElement parent)
            :this(handle)
        {
            Parent = parent;
        }

        public ZOrderElement(IntPtr handle)
        {
            Handle = handle;
        }

        public override string ToString()
        {
            // For example, a root with handle 1234 at index 0 prints "ROOT[0] = 1234".
            return $"{Parent?.Handle.ToString() ?? "ROOT"}[{ZIndex}] = {Handle}";
        }
    }
}
