/*
 * Turns the ClientConfig configuration section, or a subsection named by a root path, into a tree
 * of ClientConfigValue nodes and then into one JSON object. Build reads the direct children of
 * that section, and BuildItem recurses through them. A section with a null value is treated as a
 * parent whose children become nested nodes, while a section with a value becomes a leaf.
 * BuildJson renders each top-level node with ToJsonString and joins them inside braces. It then
 * appends a cultures array for the app's supported cultures and parses the text with Json.NET, so
 * the controller can return it as an object.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using zalnera.AppHost.Options;

namespace zalnera.AppHost.ClientConfig
{
    public class ClientConfigurationBuilder
    {
        private readonly EvaluationService _evaluationService;
        private readonly IConfiguration _configuration;

        public ClientConfigurationBuilder(
            EvaluationService evaluationService,
            IConfiguration configuration)
        {
            _evaluationService = evaluationService;
            _configuration = configuration;
        }

        private ClientConfigValue BuildItem(IConfigurationSection section, string culture)
        {
            var configVal = new ClientConfigValue(_evaluationService, section.Key, section.Value, culture);
            if (section.Value == null)
            {
                configVal.AddChildren(section.GetChildren().Select(s=>BuildItem(s, culture)));
            }
            return configVal;
        }
        public IEnumerable<ClientConfigValue> Build(string rootPath, string culture)
        {
            // Configuration keys use ':' as the separator, so rootPath "shop" reads
            // ClientConfig:shop, and a null or empty rootPath reads ClientConfig itself.
            var path = "ClientConfig";
            if (!string.IsNullOrEmpty(rootPath))
            {
                path += ":" + rootPath;
            }
            return _configuration.GetSection(path).GetChildren().Select(s=>BuildItem(s, culture));
        }
        public object BuildJson(string rootPath, HostedApp app, HostedAppCulture culture)
        {
            // The JSON is assembled as text and parsed back into an object, so unescaped quotes in
            // culture names make the parse fail.
            var config = Build(rootPath, culture?.Path).Select(s => s.ToJsonString(false));
            var sb = new StringBuilder();
            sb.Append("{");
            sb.Append(string.Join(",", config));
            var cultures = app.SupportedCultures.Select(c =>
            {
                // This might only work if UICulture can be loaded
                var name = !string.IsNullOrEmpty(c.CultureName) ? c.CultureName : new CultureInfo(c.Culture).NativeName;
                return "{\"id\":\"" + c.Culture + "\", \"name\": \"" + name + "\"}";
            });
            if (cultures.Any())
            {
                sb.Append(",\"cultures\":[");
                sb.Append(string.Join(",", cultures));
                sb.Append("]");
            }
            sb.Append("}");
            return JsonConvert.DeserializeObject(sb.ToString());
        }
    }
}
