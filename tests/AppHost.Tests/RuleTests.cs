/*
 * Unit tests that call the validator and EvaluationService in process, without starting a host.
 * The service is built over a Snapshot that returns one default AppHostOptions for every name, so
 * path checks use the default root. The tests pin down exact validation messages and their order,
 * the path and extension checks, the culture-independent writing of JSON literals and how
 * ClientConfigValue trees choose between arrays and objects.
 */
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.Options;
using zalnera.AppHost.ClientConfig;
using zalnera.AppHost.Options;
using Xunit;

namespace zalnera.AppHost.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Hand-made options snapshot; Get ignores the name and returns the same instance as Value.
        /// </summary>
        private class Snapshot : IOptionsSnapshot<AppHostOptions>
        {
            public AppHostOptions Value { get; } = new AppHostOptions();
            public AppHostOptions Get(string name) => Value;
        }

        private readonly EvaluationService _evaluationService = new EvaluationService(new Snapshot());

        /// <summary>
        /// Uses the culture name as its Path too, so "{culture}" paths resolve to folders such as
        /// "en-US".
        /// </summary>
        private static HostedAppCulture Culture(string culture, bool isDefault = false) =>
            new HostedAppCulture { Culture = culture, Path = culture, IsDefault = isDefault };

        [Fact]
        public void ValidatorListsEveryProblem()
        {
            // Options with a route but no apps give exactly these two messages.
            Assert.Equal(new[] { "No apps are defined", "No app matches default route" },
                AppHostOptionsValidator.ValidateOptions(new AppHostOptions { DefaultRoute = "/x" }, "."));

            var options = new AppHostOptions { DefaultRoute = "/a" };
            options.Apps.Add(new HostedApp { Route = "a", Path = "a/{culture}/index.html" });
            options.Apps.Add(new HostedApp
            {
                Route = "/b", Path = "/b/{culture}/index.html",
                SupportedCultures = new[] { Culture("en-US", true), Culture("de-DE", true), Culture("not a culture!") }
            });
            options.Apps.Add(new HostedApp { Route = "/c" });
            // Messages come in this order: the default route check first, then each app in order.
            // They name an app by its route or path, since no Id is set. App /c has no Path and
            // adds no message.
            Assert.Equal(new[]
            {
                "No app matches default route",
                "App a starts not with a trailing slash",
                "App a path starts not with a trailing slash",
                "App a uses culture but has no cultures defined",
                "App a has 0 default cultures defined. Only 1 default culture is allowed.",
                "App /b has 2 default cultures defined. Only 1 default culture is allowed.",
                "App /b/{culture}/index.html has unknown culture not a culture! defined"
            }, AppHostOptionsValidator.ValidateOptions(options, "."));
        }

        [Fact]
        public void PathInformationRefusesPathsOutsideTheRootAndUnlistedExtensions()
        {
            // A path escaping the root with ".." and an unlisted extension both give (null, null).
            Assert.Equal((null, null), _evaluationService.GetPathInformation("/../appsettings.json"));
            Assert.Equal((null, null), _evaluationService.GetPathInformation("/app/setup.exe"));
            // Extension matching ignores case: .JPG maps to image/jpeg, and the file resolves
            // under wwwroot.
            var (path, contentType) = _evaluationService.GetPathInformation("/app/PHOTO.JPG");
            Assert.Equal("image/jpeg", contentType);
            Assert.EndsWith("/wwwroot/app/PHOTO.JPG", path);
        }

        [Fact]
        public void ParseValueWritesJsonLiteralsWhateverTheCurrentCulture()
        {
            var currentCulture = CultureInfo.CurrentCulture;
            // German culture writes 1.5 as "1,5". The expected "1.5" checks that numbers are
            // formatted invariantly. The finally block restores the culture for later tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("1.5", _evaluationService.ParseValue("1.5", "en"));
                // 123456789012 is larger than Int32.MaxValue and must stay a number literal.
                Assert.Equal("123456789012", _evaluationService.ParseValue("123456789012", "en"));
            }
            finally
            {
                CultureInfo.CurrentCulture = currentCulture;
            }
            Assert.Equal("false", _evaluationService.ParseValue("False", "en"));
            // NaN parses as a double, but JSON has no NaN, so it stays a quoted string.
            Assert.Equal(@"""NaN""", _evaluationService.ParseValue("NaN", "en"));
            // {culture} is replaced with "de", then the quotes and backslashes are escaped for
            // JSON.
            Assert.Equal(@"""Say \""hi\"" in de: ^\\d+$""", _evaluationService.ParseValue(@"Say ""hi"" in {culture}: ^\d+$", "de"));
        }

        [Fact]
        public void ConfigValuesWithNumericKeysAreArraysAndOthersObjects()
        {
            // Builds a value node for the given culture and attaches children before the tree is
            // serialized.
            ClientConfigValue Node(string key, string value, params ClientConfigValue[] children)
            {
                var node = new ClientConfigValue(_evaluationService, key, value, "en");
                node.AddChildren(children);
                return node;
            }
            // Children "0" and "1" make "list" an array. Children "1" and "b" are mixed, so that
            // node is an object. The string "2" becomes the number 2.
            var list = Node("list", null, Node("0", "a"), Node("1", null, Node("1", "2"), Node("b", "c")));
            Assert.Equal(@"""list"":[""a"",{""1"":2,""b"":""c""}]", list.ToJsonString());
        }
    }
}
