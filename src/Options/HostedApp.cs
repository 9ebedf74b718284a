using System.Collections.Generic;

namespace zalnera.AppHost.Options
{
    /// <summary>
    /// One hosted single-page app: its public route, its HTML file path below the root, and
    /// optional cultures.
    /// </summary>
    public class HostedApp
    {
        public string Id { get; set; }
        public string Route { get; set; }
        public string Path { get; set; }
        public bool EnableOidcSilentRenew { get; set; } = false;
        /// <summary>
        /// Selects the embedded oidc-client script resource by version.
        /// </summary>
        public string OidcSilentRenewVersion { get; set; } = "1.9.1";

        /// <summary>
        /// Read with Any and Select by several callers, so an app without cultures has an empty
        /// list, not null.
        /// </summary>
        public IEnumerable<HostedAppCulture> SupportedCultures { get; set; } = new List<HostedAppCulture>();
    }
}
