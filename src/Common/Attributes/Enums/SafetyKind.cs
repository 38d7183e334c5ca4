namespace Lorvalor.Platform.Common.Attributes.Enums
{
    /// <summary>
    /// How a member may be called from several threads.
    /// </summary>
    public enum SafetyKind
    {
        ThreadSafe,
        WeakThreadSafe,
        NotThreadSafe,
        MultiThread,
        UiThreadOnly,
        NotImplementedSafety
    }
}
