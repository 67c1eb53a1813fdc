using System;

namespace CommonLibStandard
{
    // Global configuration to be used by all classes to access settings
    public class GlobalConfiguration
    {
        // Service provider for dependency injection
        public static IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Static and settable from anywhere, so every reader sees the last value written.
        /// </summary>
        public static bool DatabaseExists { get; set; }
    }
}
