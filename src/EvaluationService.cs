/*
 * Resolves requests against the AppHost options. It maps URL paths to files under the root folder
 * with a content type, finds the hosted app for a route, an id or a path segment, picks the
 * culture for an app, and renders config values as JSON literals. The options come through a
 * snapshot, so each scope sees the values current when it began. ConfigController and
 * RedirectController call these methods. GetDefaultRoute builds on GetRequestedAppForRoute, which
 * in turn builds on GetRequestedApp.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using zalnera.AppHost.Options;

namespace zalnera.AppHost
{
    public class EvaluationService
    {
        private readonly IOptions<AppHostOptions> _options;

        public EvaluationService(IOptionsSnapshot<AppHostOptions> options)
        {
            _options = options;
        }
        public string GetRootFilePath()
        {
            // The root is relative to the process working directory. A leading '/' is trimmed from
            // RootPath because Path.Combine would otherwise treat it as absolute and drop the
            // working directory.
            var path = Directory.GetCurrentDirectory();
            if (!string.IsNullOrEmpty(_options.Value.RootPath))
            {
                path = Path.Combine(path, _options.Value.RootPath.TrimStart('/'));
            }
            return path;
        }
        public (string path, string contentType) GetPathInformation(string route)
        {
            var urlSplit = route.Split('/').ToList();
            var rootPath = GetRootFilePath();
            urlSplit.Insert(0, rootPath);
            // Empty segments, such as the one before the route's leading '/' and those from
            // doubled slashes, are dropped, so "/css/site.css" under root R becomes
            // R/css/site.css.
            var path = Path.Combine(urlSplit.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray());
            // A route with ".." segments can resolve outside the root. Such paths yield (null,
            // null), which the controller handles like a route without a known extension.
            if (!IsWithinRoot(rootPath, path))
            {
                return (null, null);
            }
            // Extensions are matched against the lower-cased route, so "LOGO.PNG" is an image; the
            // path keeps its case.
            switch (route.ToLowerInvariant())
            {
                case var s when s.EndsWith(".html") ||
                                s.EndsWith(".htm"):
                    return (path, "text/html");
                case var s when s.EndsWith(".css"):
                    return (path, "text/css");
                case var s when s.EndsWith(".js"):
                    return (path, "application/javascript");
                case var s when s.EndsWith(".xml"):
                    return (path, "application/xml");
                case var s when s.EndsWith(".json"):
                    return (path, "application/json");
                case var s when s.EndsWith(".map"):
                    return (path, "application/octet-stream");
                case var s when s.EndsWith(".txt"):
                    return (path, "text/plain");
                case var s when s.EndsWith(".csv"):
                    return (path, "text/csv");
                case var s when s.EndsWith(".png"):
                    return (path, "image/png");
                case var s when s.EndsWith(".jpg") ||
                                s.EndsWith(".jpeg"):
                    return (path, "image/jpeg");
                case var s when s.EndsWith(".gif"):
                    return (path, "image/gif");
                case var s when s.EndsWith(".ico"):
                    return (path, "image/x-icon");
                case var s when s.EndsWith(".svg"):
                    return (path, "image/svg+xml");
                case var s when s.EndsWith(".mp3"):
                    return (path, "audio/mpeg");
                case var s when s.EndsWith(".pdf"):
                    return (path, "application/pdf");
                case var s when s.EndsWith(".webm"):
                    return (path, "video/webm");
                case var s when s.EndsWith(".mpeg"):
                    return (path, "video/mpeg");
                case var s when s.EndsWith(".mp4"):
                    return (path, "video/mp4");
                case var s when s.EndsWith(".ogg"):
                    return (path, "video/ogg");
            }
            return (null, null);
        }
        private static bool IsWithinRoot(string rootPath, string path)
        {
            var fullRoot = Path.GetFullPath(rootPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullRoot, StringComparison.Ordinal);
        }
        public HostedApp GetRequestedAppForRoute(string route)
        {
            var segments = route.Split("/");
            // Only the first path segment decides the app. "/shop/de/cart" splits into "", "shop",
            // "de", "cart" and looks up "shop", while "/" gives "", which matches an app whose
            // Route is "/".
            return GetRequestedApp(segments.Count() > 1 ? segments[1] : null);
        }
        public string GetDefaultRoute()
        {
            var defaultRoute = _options.Value.DefaultRoute;
            var app = GetRequestedAppForRoute(defaultRoute);
            if (app == null)
            {
                throw new ArgumentException($"Configured default route '{defaultRoute}' is not a valid app.");
            }
            var targetRoute = app.Route;
            // A culture-dependent route needs a concrete culture. The default culture is
            // preferred, otherwise the first listed, and its Path replaces the placeholder.
            if (targetRoute.Contains("{culture}"))
            {
                var defaultCulture = app.SupportedCultures.FirstOrDefault(x => x.IsDefault) ??
                                     app.SupportedCultures.FirstOrDefault();
                if (defaultCulture == null)
                {
                    throw new ArgumentException("No culture defined but requested on default route");
                }
                targetRoute = targetRoute.Replace("{culture}", defaultCulture.Path);
            }
            return targetRoute;
        }
        public HostedApp GetAppById(string id)
        {
            return _options.Value.Apps.FirstOrDefault(x => x.Id == id);
        }
        public HostedApp GetRequestedApp(string path, bool returnDefault = false)
        {
            var matchingApp =  _options.Value.Apps.FirstOrDefault(x=>
                x.Route.Equals("/" + path, StringComparison.OrdinalIgnoreCase) ||
                x.Route.StartsWith("/" + path + "/", StringComparison.OrdinalIgnoreCase));
            if (matchingApp != null) return matchingApp;
            // With no match, returnDefault picks the first configured app; otherwise the result is
            // null.
            return returnDefault ? _options.Value.Apps.FirstOrDefault() : null;
        }
        public HostedAppCulture GetRequestedCulture(HostedApp app, string requestedCulture)
        {
            if (app == null) return null;
            // A requested culture is used only if the app lists it. Otherwise, including for null
            // or empty input, the app's default culture is returned, which may be null.
            return !string.IsNullOrEmpty(requestedCulture) && app.SupportedCultures.Any(x =>
                       x.Culture.Equals(requestedCulture, StringComparison.OrdinalIgnoreCase)) ?
                app.SupportedCultures.FirstOrDefault(x => x.Culture.Equals(requestedCulture, StringComparison.OrdinalIgnoreCase)) :
                app.SupportedCultures.FirstOrDefault(x => x.IsDefault);
        }
        /// <summary>
        /// Renders a config value as a JSON literal: numbers and booleans bare, anything else
        /// quoted and escaped with {culture} replaced. Numbers are read and written in the
        /// invariant culture.
        /// </summary>
        public string ParseValue(string content, string culture)
        {
            if (IsNumeric(content, out decimal number))
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }
            if (bool.TryParse(content, out bool boolean))
            {
                // bool.ToString gives "True" or "False", so it is lower-cased to form a valid JSON
                // literal.
                return boolean.ToString().ToLower();
            }
            return JsonConvert.ToString(content.Replace("{culture}", culture, StringComparison.OrdinalIgnoreCase));
        }
        public bool IsNumeric(string s, out decimal number)
        {
            // Float with AllowThousands accepts invariant strings such as "1,000.5" or "1e3", so
            // they become the bare JSON numbers 1000.5 and 1000.
            return decimal.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number);
        }
    }
}
