namespace Lorvalor.Platform.Configuration.Settings
{
    /// <summary>
    /// Process-wide settings of the platform.
    /// </summary>
    public class GlobalSettings
    {
        public static GlobalSettings Instance { get; } = new GlobalSettings();

        /// <summary>
        /// When set, failures are also written to a minidump. Off by default.
        /// </summary>
        public bool LogDebugMessages { get; set; }
    }
}
