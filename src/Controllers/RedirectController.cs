/*
 * Catch-all handler that decides, for each request path, between a configured redirect, a static
 * file, the OIDC silent-renew page and script, and an app's HTML entry page. Index checks these in
 * that order. It tries redirect entries first, then non-HTML files resolved by
 * EvaluationService.GetPathInformation, then the app owning the first path segment. When no app
 * owns it, the request is redirected to the default route. HTML requests are served directly when
 * the file exists; otherwise GetHtmlPath maps the route to the app's configured Path, with the
 * culture segment substituted, under the root folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using zalnera.AppHost.Options;
using zalnera.AppHost.OidcSilentRenew;

namespace zalnera.AppHost.Controllers
{
    public class RedirectController : Controller
    {
        private readonly IOptions<AppHostOptions> _options;
        private readonly EvaluationService _evaluationService;
        public RedirectController(IOptionsSnapshot<AppHostOptions> options, EvaluationService evaluationService)
        {
            _options = options;
            _evaluationService = evaluationService;
        }

        private string GetHtmlPath(string route)
        {
            var routeSplit = route.Split('/');
            // With a single app every route maps to it. With several, an app is picked by
            // comparing the first segment of its Route with the first segment of the request, so
            // "/shop/de/cart" and Route "/shop/{culture}" match on "shop".
            HostedApp app = _options.Value.Apps.Count() <= 1
                ? _options.Value.Apps.FirstOrDefault()
                : _options.Value.Apps.FirstOrDefault(x => x.Route.Split('/')[1] == routeSplit[1]);
            if (app?.Path == null) return null;
            var path = app.Path;
            if (app.Route.Contains("{culture}") && app.SupportedCultures.Any())
            {
                var appRouteSplit = app.Route.Split('/').ToList();
                // The position of {culture} in the app route gives the request segment that holds
                // the culture. For Route "/shop/{culture}" that is index 2, so "/shop/de" yields
                // "de". An unknown or absent segment falls back to the default culture.
                var cultureIndex = appRouteSplit.IndexOf("{culture}");
                var culture = app.SupportedCultures.FirstOrDefault(x=>routeSplit.Length > cultureIndex && x.Culture == routeSplit[cultureIndex]);
                if (culture == null)
                    culture = app.SupportedCultures.FirstOrDefault(x => x.IsDefault);
                path = path.Replace("{culture}", culture.Path);
            }
            var pathSegments = new List<string> { _evaluationService.GetRootFilePath() };
            // The configured Path is split on '/' and each part is combined with the root, so it
            // works with the platform's directory separator.
            pathSegments.AddRange(path.Split('/'));
            var physicalPath = Path.Combine(pathSegments.ToArray());
            // Returns null for a missing file, so the caller answers 404.
            var fi = new FileInfo(physicalPath);
            if (!fi.Exists) return null;
            return physicalPath;
        }

        [HttpGet]
        [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
        public async Task<IActionResult> Index()
        {
            var route = this.Request.Path.ToString();
            var routeEnd = route.Split('/').Last();
            Response.Headers.Append("Cache-Control", "public,max-age=600");
            var redirectRoute = _options.Value.Redirects.FirstOrDefault(x=>
                !string.IsNullOrWhiteSpace(x.Route) && x.Route.Equals(route, System.StringComparison.OrdinalIgnoreCase));
            if (redirectRoute != null)
            {
                return Redirect(redirectRoute.RedirectTo);
            }
            var (path, contentType) = _evaluationService.GetPathInformation(route);
            // Non-HTML files end the request here, either as the file or as a 404, and never reach
            // the app fallback.
            if (!string.IsNullOrEmpty(path) && contentType != "text/html")
            {
                if (System.IO.File.Exists(path))
                {
                    return new PhysicalFileResult(path, contentType);
                }
                return NotFound();
            }

            var app = _evaluationService.GetRequestedAppForRoute(route);
            if (app == null)
            {
                var defaultRoute = _evaluationService.GetDefaultRoute();
                return Redirect(defaultRoute);
            }
            if (app.EnableOidcSilentRenew)
            {
                // Silent Renew Token Page
                if (routeEnd.StartsWith("silent_renew.html", System.StringComparison.OrdinalIgnoreCase))
                {
                    return new HtmlResult(@"<html><body><script src=""silent_renew_script""></script>
<script>
    const mgr = new Oidc.UserManager();
    mgr.signinSilentCallback().catch(function(error) {
        console.error(error);
    });
</script>Loading Silent Renew Token</body></html>");
                }
                // Silent Renew Token Script
                if (routeEnd.Equals("silent_renew_script", System.StringComparison.OrdinalIgnoreCase))
                {
                    var scriptGenerator = new OidcClientScriptGenerator();
                    return new JavaScriptResult(await scriptGenerator.GetScript(app.OidcSilentRenewVersion));
                }
            }
            // Get physical file
            if (contentType == "text/html")
            {
                if (System.IO.File.Exists(path))
                {
                    return new PhysicalFileResult(path, contentType);
                }
            }
            var htmlPath = GetHtmlPath(route);
            if (string.IsNullOrEmpty(htmlPath)) return NotFound();
            return new PhysicalFileResult(htmlPath, "text/html");
        }
    }
}
