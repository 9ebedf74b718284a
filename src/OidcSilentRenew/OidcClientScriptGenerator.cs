using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace zalnera.AppHost.OidcSilentRenew
{
    public class OidcClientScriptGenerator
    {
        /// <summary>
        /// The version's dots become underscores in the resource name, e.g. "1.9.1" gives
        /// "oidc-client-min-1_9_1.js". An unknown version gives a null stream.
        /// </summary>
        public async Task<string> GetScript(string version)
        {
            var assembly = Assembly.GetEntryAssembly();
            var stream = assembly.GetManifestResourceStream($"zalnera.AppHost.OidcSilentRenew.oidc-client-min-{version.Replace('.','_')}.js");
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                // Awaited inside the using, so the reader is disposed only after the read ends.
                return await reader.ReadToEndAsync();
            }
        }
    }
}
