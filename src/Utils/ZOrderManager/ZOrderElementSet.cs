/*
 * A list of z-order nodes searched linearly by window handle; Get returns the first matching node
 * or null, and Contains reports whether any node matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorvalor.Platform.Sandwich.Utils.ZOrderManager
{
    internal class ZOrderElementSet : List<ZOrderElement>
    {
        public ZOrderElement Get(IntPtr handle)
        {
            return this.FirstOrDefault(c => c.Handle == handle);
        }

        internal bool Contains(IntPtr handle)
        {
            return this.Any(c => c.Handle == handle);
        }
    }
}
