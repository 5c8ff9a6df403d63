// Stand-in for Nancy 2.0's NancyModule and, in Nancy.Routing, its route matching. Own code.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Nancy.Routing;

namespace Nancy
{
    /// <summary>
    /// Mimics Nancy modules and routing: each Get or Post registers a Route, and Route.Match pairs
    /// a request with that route by method and by segment count.
    /// </summary>
    public abstract class NancyModule
    {
        internal List<Route> Routes { get; } = new List<Route>();
        internal List<Func<NancyContext, Response>> Before { get; } = new List<Func<NancyContext, Response>>();

        public NancyContext Context { get; set; }
        public ResponseFormatter Response { get; } = new ResponseFormatter();

        public void Get(string path, Func<dynamic, object> action)
        {
            Routes.Add(new Route("GET", path, parameters => Task.FromResult(action(parameters))));
        }

        public void Post(string path, Func<dynamic, object> action)
        {
            Routes.Add(new Route("POST", path, parameters => Task.FromResult(action(parameters))));
        }

        public void Post<T>(string path, Func<dynamic, T> action)
        {
            Routes.Add(new Route("POST", path, parameters => Task.FromResult<object>(action(parameters))));
        }

        public void Post<T>(string path, Func<dynamic, Task<T>> action)
        {
            Routes.Add(new Route("POST", path, async parameters => (object) await action(parameters)));
        }
    }

    /* Route parameters: (string)parameters.name gives the captured segment. */
    public class DynamicDictionary : DynamicObject
    {
        private readonly IDictionary<string, string> values;

        public DynamicDictionary(IDictionary<string, string> values)
        {
            this.values = values;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            string value;
            result = values.TryGetValue(binder.Name, out value) ? value : null;
            return true;
        }
    }
}

namespace Nancy.Routing
{
    public class Route
    {
        private readonly string[] segments;

        public Route(string method, string path, Func<object, Task<object>> action)
        {
            Method = method;
            Path = path;
            Action = action;
            segments = Split(path);
        }

        public string Method { get; }
        public string Path { get; }
        public Func<object, Task<object>> Action { get; }
        public int CaptureCount => segments.Count(IsCapture);

        /* Literal segments match case-insensitively; {name} captures one segment. */
        public IDictionary<string, string> Match(string method, string path)
        {
            string[] requested = Split(path);
            if (!string.Equals(method, Method, StringComparison.OrdinalIgnoreCase) || requested.Length != segments.Length)
            {
                return null;
            }
            var captures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < segments.Length; i++)
            {
                if (IsCapture(segments[i]))
                {
                    // Only plain {name} captures are understood: unlike Nancy, a constraint such
                    // as {id:int} stays part of the key and matches any segment.
                    captures[segments[i].Trim('{', '}')] = Uri.UnescapeDataString(requested[i]);
                }
                else if (!string.Equals(segments[i], requested[i], StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }
            return captures;
        }

        private static bool IsCapture(string segment)
        {
            return segment.StartsWith("{") && segment.EndsWith("}");
        }

        private static string[] Split(string path)
        {
            return (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
