/*
 * Starts one server inside the test process through EntryPoint and gives tests HTTP helpers that
 * add Basic credentials and JSON bodies. The environment variables are set before Start, and
 * EntryPoint.Stop and deleting the state file end the server in Dispose. xUnit creates one
 * instance for the "server" collection, so every test class in it shares the server, the port and
 * the device state.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PowerShellCmdletsRestServer;
using Xunit;

namespace PowerShellCmdletsRestServer.Tests
{
    /* The server, started in this process through EntryPoint on a free loopback port, with the
       stand-ins of the vendor's cmdlets on PSModulePath and a fresh device state. */
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// The account the server accepts in these tests; ServerTests also signs in as the bare
        /// "tester" and expects success.
        /// </summary>
        public const string Password = "tester-password";
        public static readonly string User = @"WORKGROUP\tester";
        public static readonly string RepoRoot = FindRepoRoot();

        /// <summary>
        /// A new file name per fixture instance, deleted again in Dispose.
        /// </summary>
        public readonly string StateFile = Path.Combine(Path.GetTempPath(), "calmeria-state-" + Guid.NewGuid() + ".json");
        public readonly HttpClient Client;

        public ServerFixture()
        {
            // These are process-wide, so every runspace opened later in the test process sees
            // them, not only the server's.
            Environment.SetEnvironmentVariable("PSModulePath", Path.Combine(RepoRoot, "stubs", "modules"));
            Environment.SetEnvironmentVariable("CALMERIA_PROVIDER_STATE", StateFile);

            EntryPoint.logger = new FileLogOutput();
            // Done before Start, because CIM runspaces import the module at
            // EntryPoint.CIM_CMDLETS_DLL_PATH.
            EntryPoint.GetCimCmdletsDllPath();
            EntryPoint.httpUri = $"http://127.0.0.1:{FreePort()}/";
            EntryPoint.Start(new string[0]);

            // BaseAddress lets tests pass relative paths such as "/ping".
            Client = new HttpClient { BaseAddress = new Uri(EntryPoint.httpUri) };
        }

        public void Dispose()
        {
            EntryPoint.Stop();
            File.Delete(StateFile);
        }

        public static AuthenticationHeaderValue Basic(string user, string password)
        {
            // The header carries base64 of the UTF-8 bytes of "user:password"; the server splits
            // at the first colon, so a password may contain colons but a user name may not.
            return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
        }

        public Task<HttpResponseMessage> Send(HttpMethod method, string path, HttpContent content = null, AuthenticationHeaderValue auth = null)
        {
            // A null auth sends no Authorization header at all, which the refusal tests rely on.
            var request = new HttpRequestMessage(method, path) { Content = content };
            request.Headers.Authorization = auth;
            return Client.SendAsync(request);
        }

        /* POSTs the body as JSON with the test account and parses the answer. */
        public async Task<JObject> Post(string path, object body = null)
        {
            HttpResponseMessage response = await Send(HttpMethod.Post, path, Json(body), Basic(User, Password));
            string text = await response.Content.ReadAsStringAsync();
            // Any non-200 answer fails with its body as the message; cmdlet errors therefore reach
            // the tests as Error or Errors fields in a 200 answer.
            Assert.True(response.StatusCode == HttpStatusCode.OK, text);
            return JObject.Parse(text);
        }

        public async Task<JObject> GetJson(string path, AuthenticationHeaderValue auth = null)
        {
            HttpResponseMessage response = await Send(HttpMethod.Get, path, null, auth);
            // No status check here, so the answer must still be JSON, as the help error answer is.
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        public async Task<string> Upload(byte[] bytes, string fileName)
        {
            // The upload travels as multipart form data in a field named "file", and the server's
            // answer gives the Identifier used to download it later.
            var form = new MultipartFormDataContent { { new ByteArrayContent(bytes), "file", fileName } };
            HttpResponseMessage response = await Send(HttpMethod.Post, "/upload", form, Basic(User, Password));
            return (string) JObject.Parse(await response.Content.ReadAsStringAsync())["Identifier"];
        }

        public async Task<HttpResponseMessage> Download(string identifier)
        {
            // Download is a POST whose JSON body names the Identifier, not a GET with a query.
            return await Send(HttpMethod.Post, "/download", Json(new { Identifier = identifier }), Basic(User, Password));
        }

        public static StringContent Json(object body)
        {
            // A null body is sent as an empty string, which the model binder turns into a new
            // model with default values.
            return new StringContent(body == null ? "" : JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped right after reading
            // it so the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRepoRoot()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder to the first folder holding stubs/modules; if
            // no ancestor has one, Parent becomes null at the root and the loop throws.
            while (!Directory.Exists(Path.Combine(directory.FullName, "stubs", "modules")))
            {
                directory = directory.Parent;
            }
            return directory.FullName;
        }
    }

    /// <summary>
    /// xUnit builds ServerFixture once for all classes marked [Collection("server")], disposes it
    /// after the last of them, and runs tests of one collection one at a time.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
