/*
 * Sets up the Nancy web framework for each hosted server. It turns on diagnostics, guarded by the
 * DIAGNOSTICS_PASSWORD environment variable, and turns on tracing. It adds Basic authentication to
 * the request pipeline using the container's IUserValidator, logs each incoming URL, and serves
 * the Static directory at the site root. Nancy calls these overrides at startup and for each
 * request, and each one still runs the base bootstrapper.
 */
using Nancy;
using Nancy.Bootstrapper;
using Nancy.Authentication.Basic;
using Nancy.Configuration;
using Nancy.Conventions;
using Nancy.Diagnostics;
using Nancy.TinyIoc;
using System.IO.Compression;

namespace PowerShellCmdletsRestServer
{
    public class AuthenticationBootstrapper : DefaultNancyBootstrapper
    {
        public override void Configure(INancyEnvironment environment)
        {
            environment.Diagnostics(true, System.Environment.GetEnvironmentVariable("DIAGNOSTICS_PASSWORD"));
            environment.Tracing(true, true);

            base.Configure(environment);
        }

        protected override void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
        {
            base.ApplicationStartup(container, pipelines);

            pipelines.EnableBasicAuthentication(new BasicAuthenticationConfiguration(
                container.Resolve<IUserValidator>(),
                "MainRealm"));
        }

        protected override void RequestStartup(TinyIoCContainer requestContainer, IPipelines pipelines, NancyContext context)
        {
            // The null-conditional chain lets a request without a context, request or URL go
            // through unlogged instead of throwing.
            object urlObj = context?.Request?.Url;
            if (urlObj != null)
            {
                EntryPoint.logger.write($"Received request for URL: {context.Request.Url}");
            }

            base.RequestStartup(requestContainer, pipelines, context);
        }

        protected override void ConfigureConventions(NancyConventions nancyConventions)
        {
            nancyConventions.StaticContentsConventions.Add(StaticContentConventionBuilder.AddDirectory("/", @"Static"));

            base.ConfigureConventions(nancyConventions);
        }
    }
}
