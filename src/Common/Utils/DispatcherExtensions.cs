using System;
using System.Windows.Threading;

namespace Lorvalor.Platform.Common.Utils
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Runs the action at once on the dispatcher's own thread, and through Invoke from any
        /// other thread.
        /// </summary>
        public static void CheckedInvoke(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }
    }
}
