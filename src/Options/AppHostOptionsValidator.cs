/*
 * Checks the bound AppHost options and collects readable error messages instead of throwing, so
 * the caller can show them all at once. It requires at least one app and an app whose Route equals
 * DefaultRoute. Each app's Route and Path are checked for a leading '/'. For apps whose Path
 * contains {culture}, it also requires cultures, exactly one default, and culture names the
 * runtime recognises.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace zalnera.AppHost.Options
{
    public class AppHostOptionsValidator
    {
        public static IEnumerable<string> ValidateOptions(AppHostOptions options, string fileRootPath)
        {
            var messages = new List<string>();
            if (!options.Apps.Any())
            {
                messages.Add("No apps are defined");
            }
            // The match here is exact and case-sensitive, so a DefaultRoute of "/shop" needs an
            // app whose Route is "/shop", not "/shop/{culture}".
            if (!options.Apps.Any(x => x.Route == options.DefaultRoute))
            {
                messages.Add("No app matches default route");
            }
            foreach (var app in options.Apps)
            {
                // A null Path is treated as empty so that the Contains checks below cannot throw.
                var appPath = app.Path ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(app.Route) && !app.Route.StartsWith("/"))
                {
                    messages.Add("App " + app.Route + " starts not with a trailing slash");
                }
                if (!string.IsNullOrWhiteSpace(app.Path) && !app.Path.StartsWith("/"))
                {
                    messages.Add("App " + app.Route + " path starts not with a trailing slash");
                }
                // The culture checks look at Path, not Route.
                if (appPath.Contains("{culture}") && !app.SupportedCultures.Any())
                {
                    messages.Add("App " + app.Route + " uses culture but has no cultures defined");
                }
                if (appPath.Contains("{culture}"))
                {
                    var defaultCultureCount = app.SupportedCultures.Where(x => x.IsDefault).Count();
                    if (defaultCultureCount != 1)
                    {
                        messages.Add($"App {app.Route} has {defaultCultureCount} default cultures defined. Only 1 default culture is allowed.");
                    }
                    foreach (var culture in app.SupportedCultures)
                    {
                        try
                        {
                            var cultureInfo = new CultureInfo(culture.Culture);
                            // Some names the runtime cannot map to a known culture still construct
                            // a CultureInfo, and a ThreeLetterWindowsLanguageName of "ZZZ" marks
                            // those. Names the runtime rejects outright throw and are caught
                            // below.
                            if (cultureInfo.ThreeLetterWindowsLanguageName == "ZZZ")
                            {
                                messages.Add("App " + appPath + " has unknown culture " + culture.Culture + " '" + cultureInfo.EnglishName + "' defined");
                            }
                        }
                        catch
                        {
                            messages.Add("App " + appPath + " has unknown culture " + culture.Culture + " defined");
                        }
                    }
                }
            }
            return messages;
        }

        private static bool FileExists(string root, string path)
        {
            if (path.StartsWith("/"))
            {
                path = path.TrimStart('/');
            }
            var filePath = Path.Combine(root, path);
            return File.Exists(filePath);
        }
    }
}
