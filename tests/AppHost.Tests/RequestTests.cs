/*
 * Drives a running AppHost over HTTP and checks the routing, static files, config endpoint and
 * startup rules that its answers show. RequestTests share one MainHost through the xUnit class
 * fixture, so every test there reads from one process and one configuration. StartTests build a
 * separate host per test, because each needs its own settings, and dispose it before the next
 * test.
 */
using System;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace zalnera.AppHost.Tests
{
    /// <summary>
    /// Shared host: a shop app with cultures, an admin app with silent renew, no cultures and an Id
    /// other than its route, a docs app without an entry page, a redirect and a ClientConfig section.
    /// </summary>
    public class MainHost : HostProcess
    {
        /// <summary>
        /// Shop URLs carry {culture}, with en-US as the single default culture. Backoffice has Id
        /// "backoffice" but route "/admin". Docs has no Path. ClientConfig values are all strings
        /// or nested sections.
        /// </summary>
        public MainHost() : base("""
            {
              "AppHost": {
                "DefaultRoute": "/shop/{culture}",
                "RootPath": "wwwroot",
                "Apps": [
                  {
                    "Id": "shop", "Route": "/shop/{culture}", "Path": "/shop/{culture}/index.html",
                    "SupportedCultures": [
                      { "Culture": "en-US", "CultureName": "English", "Path": "en", "IsDefault": true },
                      { "Culture": "de-DE", "CultureName": "Deutsch", "Path": "de" }
                    ]
                  },
                  { "Id": "backoffice", "Route": "/admin", "Path": "/admin/index.html", "EnableOidcSilentRenew": true },
                  { "Id": "docs", "Route": "/docs" }
                ],
                "Redirects": [ { "Route": "/old", "RedirectTo": "/admin" } ]
              },
              "ClientConfig": {
                "shop": {
                  "apiUrl": "/api/{culture}", "retries": "3", "debug": "true",
                  "hosts": [ "a", "b" ], "auth": { "client": "web" }
                },
                "backoffice": { "title": "Admin" }
              }
            }
            """,
            ("wwwroot/shop/en/index.html", "English shop"),
            ("wwwroot/shop/de/index.html", "Deutscher Shop"),
            ("wwwroot/shop/en/about.html", "About"),
            ("wwwroot/shop/app.js", "var app;"),
            ("wwwroot/admin/index.html", "Admin"))
        {
        }
    }

    /// <summary>
    /// The fixture is created once before the first test in this class and disposed after the last
    /// one.
    /// </summary>
    public class RequestTests : IClassFixture<MainHost>
    {
        private readonly MainHost _host;

        public RequestTests(MainHost host)
        {
            _host = host;
        }

        [Fact]
        public void ClientConfigAnswersTheAppSectionAsJson()
        {
            // Expected result: {culture} in apiUrl becomes the culture's Path "de", not "de-DE".
            // The strings "3" and "true" come back as a JSON number and a boolean. A cultures list
            // built from SupportedCultures is appended.
            var config = JObject.Parse(_host.GetString("/config?app=shop&culture=de-DE"));
            Assert.True(JToken.DeepEquals(JObject.Parse("""
                {
                  "apiUrl": "/api/de", "retries": 3, "debug": true, "hosts": [ "a", "b" ], "auth": { "client": "web" },
                  "cultures": [ { "id": "en-US", "name": "English" }, { "id": "de-DE", "name": "Deutsch" } ]
                }
                """), config), config.ToString());
        }

        [Fact]
        public void ClientConfigFallsBackToTheFirstAppAndAnswersErrorsAndAppsWithoutCultures()
        {
            // Without an app parameter the response is keyed by app Id, and shop's {culture} takes
            // the default culture's path "en".
            var all = JObject.Parse(_host.GetString("/config"));
            Assert.Equal("/api/en", (string)all["shop"]["apiUrl"]);
            Assert.Equal("Admin", (string)all["backoffice"]["title"]);
            // An unknown app answers a JSON error naming the requested value in quotes.
            Assert.Contains("'nothing'", (string)JObject.Parse(_host.GetString("/config?app=nothing"))["error"]);
            // The test expects "admin", the backoffice route without its slash, to select the
            // backoffice section. No cultures key is expected because that app defines none.
            Assert.Equal("""{"title":"Admin"}""", _host.GetString("/config?app=admin"));
        }

        [Fact]
        public void RedirectsIgnoreCase()
        {
            // The upper-case path still matches the "/old" redirect and answers 302 Found.
            var response = _host.Get("/OLD");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Equal("/admin", response.Headers.Location.ToString());
        }

        [Fact]
        public void StaticFilesAreServedWithTheirContentTypeOrNotFound()
        {
            var response = _host.Get("/shop/app.js");
            Assert.Equal("application/javascript", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("var app;", response.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.NotFound, _host.Get("/shop/missing.css").StatusCode);
        }

        [Fact]
        public void UnknownAppsRedirectToTheDefaultRouteWithTheDefaultCulture()
        {
            // The unknown first segment sends the client to DefaultRoute with {culture} replaced
            // by the default culture path, giving /shop/en.
            var response = _host.Get("/unknown/page");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Equal("/shop/en", response.Headers.Location.ToString());
        }

        [Fact]
        public void AppPagesServeHtmlFilesOrTheEntryPageOfTheUrlCulture()
        {
            // An existing HTML file is served as is. For other paths the URL culture picks the
            // entry page: de-DE gives the de page, and the unsupported fr-FR falls back to the
            // default en page. An app without Path answers 404.
            Assert.Equal("About", _host.GetString("/shop/en/about.html"));
            Assert.Equal("Deutscher Shop", _host.GetString("/shop/de-DE/orders/5"));
            Assert.Equal("English shop", _host.GetString("/shop/fr-FR/orders"));
            Assert.Equal("Admin", _host.GetString("/admin/users"));
            Assert.Equal(HttpStatusCode.NotFound, _host.Get("/docs/guide").StatusCode);
        }

        [Fact]
        public void SilentRenewServesThePageAndTheOidcClientScript()
        {
            // Backoffice enables silent renew, so both endpoints exist under its /admin route
            // without files in wwwroot.
            Assert.Contains("new Oidc.UserManager()", _host.GetString("/admin/silent_renew.html"));
            var script = _host.Get("/admin/silent_renew_script");
            Assert.Equal("application/javascript", script.Content.Headers.ContentType.MediaType);
            Assert.StartsWith("var Oidc=", script.Content.ReadAsStringAsync().Result);
        }
    }

    public class StartTests
    {
        [Fact]
        public void HostStartsFromAzureClientConfigWhenAppHostIsEmpty()
        {
            // Only an AzureClientConfig section is given. "/" is expected to redirect to its
            // DefaultRoute and /app to serve wwwroot/index.html.
            using (var host = new HostProcess("""
                { "AzureClientConfig": { "DefaultRoute": "/app", "Apps": [ { "Id": "app", "Route": "/app", "Path": "/index.html" } ] } }
                """, ("wwwroot/index.html", "Entry")))
            {
                Assert.Equal("/app", host.Get("/").Headers.Location.ToString());
                Assert.Equal("Entry", host.GetString("/app"));
            }
        }

        [Fact]
        public void HostRefusesToStartWithoutAppHostSection()
        {
            // With no usable section the process exits. The constructor then throws
            // InvalidOperationException carrying the host's output, which contains the error text.
            var error = Assert.Throws<InvalidOperationException>(() => new HostProcess("{}"));
            Assert.Contains("AppHost section is not configured in host configuration", error.Message);
        }

        [Fact]
        public void InvalidConfigurationAnswersTheFailurePage()
        {
            // These options are invalid, yet the host still starts and answers a failure page. The
            // page lists each validation message as an li item.
            using (var host = new HostProcess("""
                { "AppHost": { "DefaultRoute": "/none", "Apps": [ { "Id": "a", "Route": "a", "Path": "/a/index.html" } ] } }
                """))
            {
                var page = host.GetString("/a/anything");
                Assert.Contains("AppHost Configuration Failure", page);
                Assert.Contains("<li>No app matches default route</li>", page);
                Assert.Contains("<li>App a starts not with a trailing slash</li>", page);
            }
        }

        [Fact]
        public void EmptyRootPathServesAppPagesFromTheWorkingDirectory()
        {
            // An empty RootPath resolves the entry page against the working directory itself.
            using (var host = new HostProcess("""
                { "AppHost": { "DefaultRoute": "/app", "RootPath": "", "Apps": [ { "Id": "app", "Route": "/app", "Path": "/app.html" } ] } }
                """, ("app.html", "Entry")))
            {
                Assert.Equal("Entry", host.GetString("/app/page"));
            }
        }
    }
}
