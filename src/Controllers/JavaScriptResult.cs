/*
 * Content result that sends a given script string with the application/javascript content type.
 */
using Microsoft.AspNetCore.Mvc;

namespace zalnera.AppHost.Controllers
{
    /// <summary>
    /// Send as ContentType application/javascript
    /// </summary>
    public class JavaScriptResult : ContentResult
    {
        public JavaScriptResult(string script)
        {
            Content = script;
            ContentType = "application/javascript";
        }
    }
}
