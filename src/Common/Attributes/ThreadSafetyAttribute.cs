using System;
using Lorvalor.Platform.Common.Attributes.Enums;

namespace Lorvalor.Platform.Common.Attributes
{
    /// <summary>
    /// Documents how a member may be called from several threads.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ThreadSafetyAttribute : Attribute
    {
        public SafetyKind Kind { get; }

        public ThreadSafetyAttribute(SafetyKind kind)
        {
            Kind = kind;
        }
    }
}
