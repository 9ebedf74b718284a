/*
 * Bound from the AppHost configuration section. DefaultApp and DefaultRedirect return the app or
 * redirect whose Route equals DefaultRoute, ignoring case, and return null when none does.
 */
using System.Collections.Generic;
using System.Linq;

namespace zalnera.AppHost.Options
{
    public class AppHostOptions
    {
        public string DefaultRoute { get; set; }
        public string RootPath { get; set; } = "wwwroot";
        public ICollection<HostedApp> Apps { get; set; } = new List<HostedApp>();
        public ICollection<RouteRedirection> Redirects { get; set; } = new List<RouteRedirection>();
        public HostedApp DefaultApp => Apps.FirstOrDefault(x=>x.Route.Equals(DefaultRoute, System.StringComparison.OrdinalIgnoreCase));
        public RouteRedirection DefaultRedirect => Redirects.FirstOrDefault(x=>x.Route.Equals(DefaultRoute, System.StringComparison.OrdinalIgnoreCase));
    }
}
