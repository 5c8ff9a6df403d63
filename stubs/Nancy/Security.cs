// Stand-in for Nancy 2.0's Nancy.Security and Nancy.Authentication.Basic. Own code.
using System;
using System.Security.Claims;
using System.Text;
using Nancy.Bootstrapper;

namespace Nancy.Security
{
    public static class ModuleSecurity
    {
        /* In a module's constructor: a before-hook answering 401 without an authenticated user.
           Inside a route: checked at once, ending the route with that 401 when there is none. */
        public static void RequiresAuthentication(this NancyModule module)
        {
            if (module.Context == null)
            {
                module.Before.Add(context => IsAuthenticated(context.CurrentUser) ? null : new Response { StatusCode = HttpStatusCode.Unauthorized });
            }
            else if (!IsAuthenticated(module.Context.CurrentUser))
            {
                throw new RouteExecutionEarlyExitException(new Response { StatusCode = HttpStatusCode.Unauthorized });
            }
        }

        private static bool IsAuthenticated(ClaimsPrincipal user)
        {
            return user?.Identity != null && user.Identity.IsAuthenticated;
        }
    }

    /* Ends a route early with the response it carries; the engine answers with that response. */
    public class RouteExecutionEarlyExitException : Exception
    {
        public RouteExecutionEarlyExitException(Response response)
        {
            Response = response;
        }

        public Response Response { get; }
    }
}

namespace Nancy.Authentication.Basic
{
    public interface IUserValidator
    {
        ClaimsPrincipal Validate(string username, string password);
    }

    public class BasicAuthenticationConfiguration
    {
        public BasicAuthenticationConfiguration(IUserValidator userValidator, string realm)
        {
            UserValidator = userValidator;
            Realm = realm;
        }

        public IUserValidator UserValidator { get; }
        public string Realm { get; }
    }

    public static class BasicAuthenticationExtensions
    {
        public static void EnableBasicAuthentication(this IPipelines pipelines, BasicAuthenticationConfiguration configuration)
        {
            pipelines.BeforeRequest.Add(context =>
            {
                string header;
                if (context.Request.Headers.TryGetValue("Authorization", out header) &&
                    header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                {
                    string credentials;
                    try
                    {
                        credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                    }
                    catch (FormatException)
                    {
                        return null;
                    }
                    int colon = credentials.IndexOf(':');
                    if (colon > 0)
                    {
                        context.CurrentUser = configuration.UserValidator.Validate(credentials.Substring(0, colon), credentials.Substring(colon + 1));
                    }
                }
                return null;
            });
            // This stub adds the challenge to every 401, Ajax requests included; Nancy's default
            // prompt behaviour leaves the header off for Ajax requests.
            pipelines.AfterRequest.Add(context =>
            {
                if (context.Response != null && context.Response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    context.Response.Headers["WWW-Authenticate"] = "Basic realm=\"" + configuration.Realm + "\"";
                }
            });
        }
    }
}
