// Stand-in for Nancy 2.0's bootstrapping: DefaultNancyBootstrapper, Nancy.Bootstrapper (pipelines),
// Nancy.Configuration and Nancy.Diagnostics (environment settings), Nancy.Conventions (static content)
// and Nancy.TinyIoc (a small container). Nancy's diagnostics dashboard is not rebuilt. Own code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Nancy.Bootstrapper;
using Nancy.Configuration;
using Nancy.Conventions;
using Nancy.TinyIoc;

namespace Nancy
{
    /// <summary>
    /// Mimics Nancy's bootstrapping with bare hooks: the bootstrapper's four virtual methods have
    /// empty bodies, and the container below has no registration step and only builds concrete
    /// classes of the one assembly it is given.
    /// </summary>
    public class DefaultNancyBootstrapper
    {
        public virtual void Configure(INancyEnvironment environment)
        {
        }

        protected internal virtual void ConfigureConventions(NancyConventions nancyConventions)
        {
        }

        protected internal virtual void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
        {
        }

        protected internal virtual void RequestStartup(TinyIoCContainer requestContainer, IPipelines pipelines, NancyContext context)
        {
        }
    }
}

namespace Nancy.Bootstrapper
{
    public interface IPipelines
    {
        /* A hook that returns a response ends the request with it. */
        IList<Func<NancyContext, Response>> BeforeRequest { get; }
        IList<Action<NancyContext>> AfterRequest { get; }
    }

    public class Pipelines : IPipelines
    {
        public Pipelines()
        {
        }

        public Pipelines(IPipelines other)
        {
            BeforeRequest = new List<Func<NancyContext, Response>>(other.BeforeRequest);
            AfterRequest = new List<Action<NancyContext>>(other.AfterRequest);
        }

        public IList<Func<NancyContext, Response>> BeforeRequest { get; } = new List<Func<NancyContext, Response>>();
        public IList<Action<NancyContext>> AfterRequest { get; } = new List<Action<NancyContext>>();
    }
}

namespace Nancy.Configuration
{
    public interface INancyEnvironment : IDictionary<string, object>
    {
    }

    public class NancyEnvironment : Dictionary<string, object>, INancyEnvironment
    {
        public T GetValue<T>(string key, T defaultValue)
        {
            object value;
            return TryGetValue(key, out value) ? (T) value : defaultValue;
        }
    }

    public static class TraceConfigurationExtensions
    {
        public static void Tracing(this INancyEnvironment environment, bool enabled, bool displayErrorTraces)
        {
            environment["Tracing.Enabled"] = enabled;
            environment["Tracing.DisplayErrorTraces"] = displayErrorTraces;
        }
    }
}

namespace Nancy.Diagnostics
{
    public static class DiagnosticsConfigurationExtensions
    {
        public static void Diagnostics(this Configuration.INancyEnvironment environment, bool enabled, string password)
        {
            environment["Diagnostics.Enabled"] = enabled;
            environment["Diagnostics.Password"] = password;
        }
    }
}

namespace Nancy.Conventions
{
    public class NancyConventions
    {
        /* Each convention gets the context and the program's folder, and answers a response or null. */
        public IList<Func<NancyContext, string, Response>> StaticContentsConventions { get; } = new List<Func<NancyContext, string, Response>>();
    }

    public static class StaticContentConventionBuilder
    {
        /* Serves the existing files of contentPath (relative to the program's folder) under requestedPath. */
        public static Func<NancyContext, string, Response> AddDirectory(string requestedPath, string contentPath)
        {
            return (context, rootPath) =>
            {
                string path = context.Request.Path;
                if (context.Request.Method != "GET" || !path.StartsWith(requestedPath, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                string directory = Path.GetFullPath(Path.Combine(rootPath, contentPath)) + Path.DirectorySeparatorChar;
                string file = Path.GetFullPath(Path.Combine(directory, Uri.UnescapeDataString(path.Substring(requestedPath.Length).TrimStart('/'))));
                if (!file.StartsWith(directory) || !File.Exists(file))
                {
                    return null;
                }
                return Response.FromFile(file, MimeTypes.GetMimeType(file));
            };
        }
    }
}

namespace Nancy.TinyIoc
{
    /* Resolves the types of one assembly: an interface or abstract type by its first implementation,
       a class through its widest constructor, resolving the parameters in turn. */
    public class TinyIoCContainer
    {
        private readonly Type[] types;

        public TinyIoCContainer(Assembly assembly)
        {
            types = assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract).ToArray();
        }

        public T Resolve<T>()
        {
            return (T) Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            if (type.IsInterface || type.IsAbstract)
            {
                type = Implementations(type).FirstOrDefault() ??
                       throw new InvalidOperationException("No implementation of " + type.FullName + " was found.");
            }
            // Takes the constructor with the most parameters without checking that each parameter
            // can be resolved, so an unresolvable parameter throws; TinyIoC instead falls back to
            // a narrower constructor it can satisfy.
            ConstructorInfo constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }

        public IEnumerable<Type> Implementations(Type type)
        {
            return types.Where(type.IsAssignableFrom);
        }
    }
}
