using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using zalnera.AppHost.ClientConfig;

namespace zalnera.AppHost.Controllers
{
    /// <inheritdoc />
    /// <summary>
    /// Sends the Config as JSON
    /// </summary>
    public class ConfigController : Controller
    {
        private readonly ClientConfigurationBuilder _clientConfig;
        private readonly EvaluationService _evaluationService;
        /// <inheritdoc />
        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigController(
            ClientConfigurationBuilder clientConfig,
            EvaluationService evaluationService)
        {
            _clientConfig = clientConfig;
            _evaluationService = evaluationService;
        }
        /// <summary>
        /// path is the older name for app; with neither given, the first configured app is used.
        /// </summary>
        [HttpGet]
        [Produces("application/json")]
        public JsonResult Index([FromQuery]string path, [FromQuery(Name = "app")] string appId, [FromQuery]string culture)
        {
            if(string.IsNullOrEmpty(appId))
                appId = path;
            // Id is tried first, then the app route segment.
            var app = _evaluationService.GetAppById(appId) ?? _evaluationService.GetRequestedApp(appId, appId == null);
            if (app == null)
            {
                return Json(new { Error = "App configuration on appId '" + appId + "' could not be found."});
            }
            var requestedCulture = _evaluationService.GetRequestedCulture(app, culture);

            // The app's Id picks the ClientConfig subsection, so a route-segment request reads the
            // same section; with no app named, the whole ClientConfig section is read.
            var config = _clientConfig.BuildJson(appId == null ? null : app.Id ?? appId, app, requestedCulture);
            return Json(config);
        }
    }
}
