using System.Globalization;
using System.Threading;

namespace Selrira.Globalization.Mvc
{
    /// <summary>
    /// Shorthands for the current thread's culture and the app-domain default cultures.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Gets or sets a CultureInfo object that represents the culture for the current thread.
        /// Alias of Thread.CurrentThread.CurrentCulture.
        /// </summary>
        public static CultureInfo CurrentCulture { get { return Thread.CurrentThread.CurrentCulture; } set { Thread.CurrentThread.CurrentCulture = value; } }

        /// <summary>
        /// Gets or sets a CultureInfo object representing the current culture used by the
        /// resource manager to look up culture-specific resources at run time.
        /// Alias of Thread.CurrentThread.CurrentUICulture.
        /// </summary>
        public static CultureInfo CurrentUICulture { get { return Thread.CurrentThread.CurrentUICulture; } set { Thread.CurrentThread.CurrentUICulture = value; } }

        /// <summary>
        /// Gets or sets the default culture for threads in the current application domain.
        /// Alias of CultureInfo.DefaultThreadCurrentCulture.
        /// </summary>
        public static CultureInfo DefaultThreadCurrentCulture { get { return CultureInfo.DefaultThreadCurrentCulture; } set { CultureInfo.DefaultThreadCurrentCulture = value; } }

        /// <summary>
        /// Gets or sets the default UI culture for threads in the current application domain.
        /// Alias of CultureInfo.DefaultThreadCurrentUICulture.
        /// </summary>
        public static CultureInfo DefaultThreadCurrentUICulture { get { return CultureInfo.DefaultThreadCurrentUICulture; } set { CultureInfo.DefaultThreadCurrentUICulture = value; } }
    }
}
