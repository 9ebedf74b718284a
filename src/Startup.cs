/*
 * Builds the configuration, registers the options and services, and validates the AppHost options
 * at startup. If validation passes, it wires the MVC routes; if it fails, every request is
 * answered with an HTML page listing the problems.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using zalnera.AppHost.ClientConfig;
using zalnera.AppHost.Options;

namespace zalnera.AppHost
{
    public class Startup
    {
        public Startup(IHostingEnvironment env)
        {
            Configuration = env.CreateConfiguration<Startup>();
            Environment = env;
        }

        public IConfiguration Configuration { get; }

        public IHostingEnvironment Environment { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            var section = Configuration.GetSection("AppHost");
            // Options are bound from AppHost, or from AzureClientConfig when AppHost has no
            // children. With neither present, startup stops with an exception.
            if (section.GetChildren().Count() == 0)
            {
                section = Configuration.GetSection("AzureClientConfig");
                if (section.GetChildren().Count() == 0)
                {
                    throw new Exception("AppHost section is not configured in host configuration");
                }
            }
            services.AddSingleton<IConfiguration>(Configuration);
            services.AddOptions().Configure<AppHostOptions>(section);
            services.AddLocalization();
            services.AddScoped<ClientConfigurationBuilder>();
            services.AddScoped<EvaluationService>();
            // Endpoint routing is turned off because Configure sets up routes through the UseMvc
            // route table.
            services.AddMvc(options => options.EnableEndpointRouting = false).AddNewtonsoftJson();
        }

        public void Configure(IApplicationBuilder app, IOptions<AppHostOptions> options, EvaluationService evaluationService)
        {
            if (Environment.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            var messages = AppHostOptionsValidator.ValidateOptions(options.Value, evaluationService.GetRootFilePath());
            if (messages.Any())
            {
                // This terminal handler replaces routing entirely, so no controller runs until the
                // configuration is valid.
                app.Run(context => context.Response.WriteAsync(
                    "<html><body><h1>AppHost Configuration Failure</h1><ul>" +
                    string.Join("", messages.Select(m => "<li>" + m + "</li>")) +
                    "</ul></body></html>"));
            }
            else
            {
                app.UseMvc(routes =>
                {
                    routes.MapRoute("config", "config", new { controller = "Config", action = "Index" });
                    // The config route is registered first so that /config reaches
                    // ConfigController. Every other path falls through to RedirectController via
                    // the catch-all.
                    routes.MapRoute("file", "{*url}", new { controller = "Redirect", action = "Index" });
                });
            }
        }
    }
}
