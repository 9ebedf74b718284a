/*
 * Starts the web host with Startup. It also offers helpers that build configuration from
 * appsettings.json, an optional environment-specific appsettings file and environment variables,
 * with each later source overriding earlier keys.
 */
using System.IO;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace zalnera.AppHost
{
    /// <summary>
    /// Extensions to simplify configuration building
    /// </summary>
    public static class HostingEnvironmentExtensions
    {
        public static IConfiguration CreateConfiguration<TStartup>(
            this IHostingEnvironment env)
            where TStartup : class
        {
            return CreateConfigurationBuilder<TStartup>(env.EnvironmentName).Build();
        }
        public static IConfigurationBuilder CreateConfigurationBuilder<TStartup>(string environmentName = "Development")
            where TStartup : class
        {
            // appsettings.json is required, so startup fails without it, while the environment
            // file is optional. With environment "Production" the second file is
            // appsettings.Production.json.
            return new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json")
                .AddJsonFile("appsettings." + environmentName + ".json", optional: true)
                .AddEnvironmentVariables();
        }
    }

    /// <summary>
    /// Main AspNetCore Program
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            BuildWebHost(args).Run();
        }

        public static IWebHost BuildWebHost(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseStartup<Startup>()
                .Build();
    }
}
