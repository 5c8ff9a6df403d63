// Stand-in for Nancy 2.0's OWIN host (Nancy.Owin) and for Microsoft.AspNetCore.Owin's UseOwin, whose
// served version (2.2.0) fails on ASP.NET Core 10. Own code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Nancy;
using Nancy.Extensions;
using AppFunc = System.Func<System.Collections.Generic.IDictionary<string, object>, System.Threading.Tasks.Task>;

namespace Nancy.Owin
{
    /// <summary>
    /// Mimics Nancy's OWIN host and ASP.NET Core's UseOwin: UseOwin collects the middleware, chains
    /// them around a 404 end, and runs the chain on a dictionary environment built for each
    /// request.
    /// </summary>
    public class NancyOptions
    {
        public DefaultNancyBootstrapper Bootstrapper { get; set; }
    }

    public static class DelegateExtensions
    {
        public static Action<Func<AppFunc, AppFunc>> UseNancy(this Action<Func<AppFunc, AppFunc>> builder, Action<NancyOptions> action)
        {
            var options = new NancyOptions();
            action(options);
            var engine = new NancyEngine(options.Bootstrapper ?? new DefaultNancyBootstrapper());
            builder(next => environment => HandleRequest(engine, environment));
            return builder;
        }

        private static async Task HandleRequest(NancyEngine engine, IDictionary<string, object> environment)
        {
            var headers = (IDictionary<string, string[]>) environment["owin.RequestHeaders"];
            var request = new Request
            {
                Method = (string) environment["owin.RequestMethod"],
                Path = (string) environment["owin.RequestPath"],
                Body = (Stream) environment["owin.RequestBody"]
            };
            foreach (var header in headers)
            {
                // Repeated header values become one comma-joined string, where Nancy keeps them as
                // a list.
                request.Headers[header.Key] = string.Join(",", header.Value);
            }
            string query = (string) environment["owin.RequestQueryString"];
            request.Url = new Url(environment["owin.RequestScheme"] + "://" + request.Headers.GetValueOrDefault("Host") +
                                  environment["owin.RequestPathBase"] + request.Path + (string.IsNullOrEmpty(query) ? "" : "?" + query));
            request.Files = await RequestExtensions.ReadMultipartFilesAsync(request.Body, request.Headers.GetValueOrDefault("Content-Type"));

            Response response = await engine.HandleRequest(new NancyContext { Request = request });

            var responseHeaders = (IDictionary<string, string[]>) environment["owin.ResponseHeaders"];
            environment["owin.ResponseStatusCode"] = (int) response.StatusCode;
            responseHeaders["Content-Type"] = new[] { response.ContentType };
            foreach (var header in response.Headers)
            {
                responseHeaders[header.Key] = new[] { header.Value };
            }
            response.Contents((Stream) environment["owin.ResponseBody"]);
        }
    }
}

namespace Microsoft.AspNetCore.Builder
{
    public static class OwinExtensions
    {
        /* Runs the OWIN pipeline that the action builds. Kestrel forbids synchronous I/O, so the request body
           is read and the response buffered asynchronously around it. */
        public static IApplicationBuilder UseOwin(this IApplicationBuilder app, Action<Action<Func<AppFunc, AppFunc>>> pipeline)
        {
            var middlewares = new List<Func<AppFunc, AppFunc>>();
            pipeline(middlewares.Add);
            AppFunc owinApp = environment => { environment["owin.ResponseStatusCode"] = 404; return Task.CompletedTask; };
            for (int i = middlewares.Count - 1; i >= 0; i--)
            {
                owinApp = middlewares[i](owinApp);
            }

            // Unlike ASP.NET Core's UseOwin, this ends the pipeline with app.Run, so middleware
            // added after it never runs, and whole request and response bodies are held in memory.
            app.Run(async http =>
            {
                var requestBody = new MemoryStream();
                await http.Request.Body.CopyToAsync(requestBody);
                requestBody.Position = 0;
                var responseBody = new MemoryStream();
                var responseHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
                var environment = new Dictionary<string, object>
                {
                    ["owin.RequestMethod"] = http.Request.Method,
                    ["owin.RequestPath"] = http.Request.Path.Value,
                    ["owin.RequestPathBase"] = http.Request.PathBase.Value,
                    ["owin.RequestQueryString"] = http.Request.QueryString.HasValue ? http.Request.QueryString.Value.Substring(1) : "",
                    ["owin.RequestScheme"] = http.Request.Scheme,
                    ["owin.RequestHeaders"] = http.Request.Headers.ToDictionary(h => h.Key, h => h.Value.ToArray(), StringComparer.OrdinalIgnoreCase),
                    ["owin.RequestBody"] = requestBody,
                    ["owin.ResponseBody"] = responseBody,
                    ["owin.ResponseHeaders"] = responseHeaders,
                    ["owin.ResponseStatusCode"] = 200,
                    ["owin.CallCancelled"] = http.RequestAborted
                };

                await owinApp(environment);

                http.Response.StatusCode = (int) environment["owin.ResponseStatusCode"];
                foreach (var header in responseHeaders)
                {
                    http.Response.Headers[header.Key] = header.Value;
                }
                responseBody.Position = 0;
                await responseBody.CopyToAsync(http.Response.Body, http.RequestAborted);
            });
            return app;
        }
    }
}
