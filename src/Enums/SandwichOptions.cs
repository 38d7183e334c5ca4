namespace Lorvalor.Platform.Sandwich.Enums
{
    /// <summary>
    /// Options for registering content in a placeholder.
    /// </summary>
    public enum SandwichOptions
    {
        None = 0
    }
}
