// Stand-in for Nancy 2.0's engine: starts the bootstrapper, finds the modules and model binders in its
// assembly and runs each request through the pipelines, static content and routes. Own code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nancy.Bootstrapper;
using Nancy.Configuration;
using Nancy.Conventions;
using Nancy.ModelBinding;
using Nancy.Routing;
using Nancy.TinyIoc;

namespace Nancy
{
    public class NancyEngine
    {
        private readonly DefaultNancyBootstrapper bootstrapper;
        private readonly NancyEnvironment environment = new NancyEnvironment();
        private readonly NancyConventions conventions = new NancyConventions();
        private readonly Pipelines pipelines = new Pipelines();
        private readonly TinyIoCContainer container;
        private readonly IModelBinder[] modelBinders;
        private readonly List<KeyValuePair<Type, Route>> routes;

        public NancyEngine(DefaultNancyBootstrapper bootstrapper)
        {
            this.bootstrapper = bootstrapper;
            bootstrapper.Configure(environment);
            bootstrapper.ConfigureConventions(conventions);
            container = new TinyIoCContainer(bootstrapper.GetType().Assembly);
            bootstrapper.ApplicationStartup(container, pipelines);

            modelBinders = container.Implementations(typeof(IModelBinder)).Select(t => (IModelBinder) container.Resolve(t)).ToArray();
            /* Literal routes win over routes with captures. */
            routes = container.Implementations(typeof(NancyModule))
                              .SelectMany(t => ((NancyModule) container.Resolve(t)).Routes.Select(r => new KeyValuePair<Type, Route>(t, r)))
                              .OrderBy(r => r.Value.CaptureCount)
                              .ToList();
        }

        public async Task<Response> HandleRequest(NancyContext context)
        {
            context.ModelBinders = modelBinders;
            var requestPipelines = new Pipelines(pipelines);
            try
            {
                bootstrapper.RequestStartup(container, requestPipelines, context);
                context.Response = requestPipelines.BeforeRequest.Select(hook => hook(context)).FirstOrDefault(r => r != null)
                                   ?? conventions.StaticContentsConventions.Select(c => c(context, AppContext.BaseDirectory)).FirstOrDefault(r => r != null)
                                   ?? await InvokeRoute(context);
            }
            catch (Nancy.Security.RouteExecutionEarlyExitException e)
            {
                context.Response = e.Response;
            }
            catch (Exception e)
            {
                bool displayErrorTraces = environment.GetValue("Tracing.DisplayErrorTraces", false);
                // An unhandled error becomes a plain-text 500 in this stub; Nancy instead runs the
                // OnError pipeline before its status code handling.
                context.Response = Response.Text(displayErrorTraces ? e.ToString() : "Internal Server Error", "text/plain; charset=utf-8");
                context.Response.StatusCode = HttpStatusCode.InternalServerError;
            }
            foreach (Action<NancyContext> hook in requestPipelines.AfterRequest)
            {
                hook(context);
            }
            return context.Response;
        }

        /* A new module instance serves each request. */
        private async Task<Response> InvokeRoute(NancyContext context)
        {
            foreach (var entry in routes)
            {
                IDictionary<string, string> captures = entry.Value.Match(context.Request.Method, context.Request.Path);
                if (captures == null)
                {
                    continue;
                }
                var module = (NancyModule) container.Resolve(entry.Key);
                module.Context = context;
                Response response = module.Before.Select(hook => hook(context)).FirstOrDefault(r => r != null);
                if (response != null)
                {
                    return response;
                }
                Route route = module.Routes.First(r => r.Method == entry.Value.Method && r.Path == entry.Value.Path);
                object result = await route.Action(new DynamicDictionary(captures));
                return result as Response ?? (Response) (result?.ToString() ?? "");
            }
            // A request that no route matches gets a bare 404 with an empty body in this stub,
            // whereas Nancy's default status code handler renders an error page for it.
            return new Response { StatusCode = HttpStatusCode.NotFound };
        }
    }
}
