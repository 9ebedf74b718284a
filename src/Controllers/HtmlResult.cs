/*
 * Content result that sends a given string with the text/html content type.
 */
using Microsoft.AspNetCore.Mvc;

namespace zalnera.AppHost.Controllers
{
    /// <summary>
    /// Send as ContentType text/html
    /// </summary>
    public class HtmlResult : ContentResult
    {
        public HtmlResult(string content)
        {
            Content = content;
            ContentType = "text/html";
        }
    }
}
