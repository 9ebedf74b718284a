/*
 * One culture an app supports: its code, display name, default flag and path segment.
 */
namespace zalnera.AppHost.Options
{
    public class HostedAppCulture
    {
        public string Culture { get; set; }
        public string CultureName { get ; set; }
        public bool IsDefault { get; set; }
        public string Path { get; set; }
    }
}
