/*
 * Sends real HTTP requests to the one server that the "server" collection shares, so each test
 * sees whatever earlier tests left in the device state file, and the order of tests is not fixed.
 * Each test therefore checks only its own changes, such as a value it set or a server it added.
 * Most calls go through ServerFixture.Post, which already asserts 200, so cmdlet failures show up
 * as Error or Errors fields; authentication and unknown routes are the cases judged by status
 * code.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PowerShellCmdletsRestServer.Tests
{
    [Collection("server")]
    public class ServerTests
    {
        private readonly ServerFixture server;

        /// <summary>
        /// xUnit passes in the shared collection fixture; the test class never starts or stops the
        /// server itself.
        /// </summary>
        public ServerTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task RootServesThePageAndPingAnswersWithoutSignIn()
        {
            // Neither request carries credentials, so the page and /ping must be open to anyone.
            HttpResponseMessage page = await server.Send(HttpMethod.Get, "/");
            Assert.Equal("text/html", page.Content.Headers.ContentType.MediaType);
            Assert.Contains("MiviBex PowerShell Cmdlets REST Server", await page.Content.ReadAsStringAsync());

            Assert.Equal("ping!", (string) (await server.GetJson("/ping"))["value"]);
            // A path that matches no route gets 404 rather than an error body.
            Assert.Equal(HttpStatusCode.NotFound, (await server.Send(HttpMethod.Get, "/no/such/route")).StatusCode);
        }

        [Fact]
        public async Task PingAuthAcceptsOnlyTheAccountWithOrWithoutDomain()
        {
            // The same password works with the domain-qualified name and with the bare name.
            Assert.Equal("ping with auth!", (string) (await server.GetJson("/pingAuth", ServerFixture.Basic(ServerFixture.User, ServerFixture.Password)))["value"]);
            Assert.Equal("ping with auth!", (string) (await server.GetJson("/pingAuth", ServerFixture.Basic("tester", ServerFixture.Password)))["value"]);

            // null sends no header and "wrong" sends a bad password; both must get 401 and the
            // Basic challenge for MainRealm.
            foreach (var auth in new[] { null, ServerFixture.Basic(ServerFixture.User, "wrong") })
            {
                HttpResponseMessage refused = await server.Send(HttpMethod.Get, "/pingAuth", null, auth);
                Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
                Assert.Equal("Basic realm=\"MainRealm\"", refused.Headers.WwwAuthenticate.ToString());
            }

            // Each sign-in closes its logon token (the sign-in stand-in's token is a descriptor on /dev/null).
            int tokensBefore = OpenLogonTokens();
            // Ten sign-ins that each leaked a token would add at least ten descriptors; allowing
            // fewer than ten tolerates other descriptors opened meanwhile.
            for (int i = 0; i < 10; i++)
            {
                await server.GetJson("/pingAuth", ServerFixture.Basic(ServerFixture.User, ServerFixture.Password));
            }
            Assert.True(OpenLogonTokens() < tokensBefore + 10);
        }

        private static int OpenLogonTokens()
        {
            // Reads /proc, so this check only works on Linux; it counts open descriptors whose
            // link points at /dev/null.
            return new DirectoryInfo("/proc/self/fd").GetFileSystemInfos().Count(fd => fd.LinkTarget == "/dev/null");
        }

        /// <summary>
        /// Runs once per path, and each run tries both a missing and a wrong password.
        /// </summary>
        [Theory]
        [InlineData("/CALMERIANic")]
        [InlineData("/upload")]
        [InlineData("/download")]
        public async Task ModuleEndpointsChallengeWithoutValidCredentials(string path)
        {
            foreach (var auth in new[] { null, ServerFixture.Basic(ServerFixture.User, "wrong") })
            {
                // An empty JSON object is enough, since authentication must refuse the request
                // before any binding or cmdlet runs.
                HttpResponseMessage response = await server.Send(HttpMethod.Post, path, ServerFixture.Json(new { }), auth);
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                Assert.Equal("Basic realm=\"MainRealm\"", response.Headers.WwwAuthenticate.ToString());
            }
        }

        [Fact]
        public async Task HelpListsTheEndpointsAndShowsEachCmdletsHelp()
        {
            // The endpoint list pairs each url with its HTTP method.
            JArray endpoints = (JArray) (await server.GetJson("/help"))["value"];
            Assert.Contains(endpoints, e => (string) e["url"] == "/CALMERIANic/StartCALMERIANicDiagnostic" && (string) e["type"] == "POST");

            // For a module path, the first help entry is that of its Get cmdlet.
            JObject get = (JObject) (await server.GetJson("/help/CALMERIANic"))["value"][0];
            Assert.Equal("Get-CALMERIANic", (string) get["Name"]);
            Assert.Contains("-UniqueId <string>", (string) get["Syntax"]);

            // The lower-case module segment shows that help lookup ignores case.
            JObject action = (JObject) (await server.GetJson("/help/calmerianic/StartCALMERIANicDiagnostic"))["value"][0];
            Assert.Equal("Start-CALMERIANicDiagnostic", (string) action["Name"]);
            Assert.Contains("Start-CALMERIANicDiagnostic -UniqueId", (string) action["Examples"][0]);
            // Related links come as one string joined with newlines, and no field may hold a "???"
            // placeholder.
            Assert.Equal("Get-CALMERIANic\nabout_CALMERIAProvider", (string) action["RelatedLinks"]);
            Assert.DoesNotContain("???", action.ToString());

            // An unknown endpoint is answered with an error object naming KeyNotFoundException,
            // not with a status code.
            Assert.Equal("KeyNotFoundException", (string) (await server.GetJson("/help/NoSuchEndpoint"))["Error"]["Type"]);
        }

        [Fact]
        public async Task PowerShellInformationEndpointsAnswer()
        {
            Assert.NotEmpty(await (await server.Send(HttpMethod.Get, "/exepolicy")).Content.ReadAsStringAsync());
            // The reported module path must include the folder the fixture put in PSModulePath.
            Assert.Contains(Path.Combine(ServerFixture.RepoRoot, "stubs", "modules"), await (await server.Send(HttpMethod.Get, "/psmodulepath")).Content.ReadAsStringAsync());
            // The command list is one comma-separated string of cmdlet names.
            Assert.Contains("Get-CALMERIANic, ", await (await server.Send(HttpMethod.Get, "/commands")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task GetEndpointFiltersByHandleAndAppliesEnumTexts()
        {
            // Filtering by UniqueId leaves exactly one port, and its raw LinkStatus and LinkSpeed
            // are replaced by their texts.
            JArray ports = (JArray) (await server.Post("/CALMERIAPhyPort", new { UniqueId = "PORT_0" }))["value"];
            JObject port = (JObject) Assert.Single(ports);
            Assert.Equal("Up", (string) port["LinkStatus"]);
            Assert.Equal("25 Gbps", (string) port["LinkSpeed"]);

            JObject none = await server.Post("/CALMERIAPhyPort", new { UniqueId = "NO_SUCH_PORT" });
            // An unknown handle still answers 200, with the handle named in the first error
            // message.
            Assert.Contains("NO_SUCH_PORT", (string) none["Errors"][0]["Message"]);
        }

        [Fact]
        public async Task SetActionChangesStateThatTheGetShows()
        {
            // The set and the following get both name PORT_1, so the get must show the value the
            // set wrote.
            await server.Post("/CALMERIAPhyPortLLDPConfig/SetCALMERIAPhyPortLLDPConfig", new { PhyPortHandle = "PORT_1", MsgTxInterval = "90", OverwriteSettings = true });

            JObject config = (JObject) (await server.Post("/CALMERIAPhyPortLLDPConfig", new { PhyPortHandle = "PORT_1" }))["value"][0];
            Assert.Equal("90", (string) config["MsgTxInterval"]);
        }

        [Fact]
        public async Task AddedAndRemovedServersShowInTheArrayAnswer()
        {
            // A second add of the same name must answer with Errors, while the list still holds it
            // once.
            await server.Post("/CALMERIAManagedLocalHost/AddQLGCiSNSServer", new { HostHandle = "HOST_0", ISNSServerName = "isns-added" });
            JObject duplicate = await server.Post("/CALMERIAManagedLocalHost/AddQLGCiSNSServer", new { HostHandle = "HOST_0", ISNSServerName = "isns-added" });
            Assert.NotNull(duplicate["Errors"]);
            // The get answers with its server names as a JSON array under ISNSServerName.
            Assert.Contains("isns-added", ((JArray) (await server.Post("/CALMERIAManagedLocalHost/GetQLGCiSNSServers", new { HostHandle = "HOST_0" }))["ISNSServerName"]).Values<string>());

            // After removal the name must be gone from the same array.
            await server.Post("/CALMERIAManagedLocalHost/RemoveQLGCiSNSServer", new { HostHandle = "HOST_0", ISNSServerName = "isns-added" });
            Assert.DoesNotContain("isns-added", ((JArray) (await server.Post("/CALMERIAManagedLocalHost/GetQLGCiSNSServers", new { HostHandle = "HOST_0" }))["ISNSServerName"]).Values<string>());
        }

        [Fact]
        public async Task DiagnosticsCheckTheirInput()
        {
            // An IPv4 address checked as IPv4 passes, and the same address checked as IPv6 is
            // refused with a message.
            JObject passed = await server.Post("/CALMERIANic/StartCALMERIANicDiagnostic", new { UniqueId = "NIC_0", IPAddress = "192.0.2.1", IPType = "IPv4" });
            Assert.Equal("Passed", (string) passed["DiagStatus"]);
            JObject wrongFamily = await server.Post("/CALMERIANic/StartCALMERIANicDiagnostic", new { UniqueId = "NIC_0", IPAddress = "192.0.2.1", IPType = "IPv6" });
            Assert.Contains("not a valid IPv6 address", (string) wrongFamily["Errors"][0]["Message"]);

            // Array parameters reach the cmdlet as several values.
            JObject tests = await server.Post("/CALMERIAFunction/StartCALMERIAFuncDiagnostic", new { UniqueId = "FUNC_0", DiagTests = new[] { "Registers", "LED" } });
            // Each requested test comes back as its name followed by ": Passed", in the order
            // sent.
            Assert.Equal(new[] { "Registers: Passed", "LED: Passed" }, ((JArray) tests["DiagStatus"]).Values<string>());
        }

        [Fact]
        public async Task ConnInfoChoosesHowTheCmdletRuns()
        {
            // MachineType "linux" in lower case is accepted, and PSComputerName in the answer
            // shows the cmdlet ran against the named host.
            var linux = new { MachineType = "linux", MachineName = "linux-host-7", UserName = "root", Password = "pw" };
            JObject remote = (JObject) (await server.Post("/CALMERIANic", new { ConnInfo = linux }))["value"][0];
            Assert.Equal("linux-host-7", (string) remote["PSComputerName"]);

            // A Windows host that cannot be reached yields no value and an Error or Errors field;
            // either shape is accepted here.
            JObject windows = await server.Post("/CALMERIANic", new { ConnInfo = new { MachineType = "windows", MachineName = "win-host-7", UserName = "admin", Password = "pw" } });
            Assert.Null(windows["value"]);
            Assert.NotNull(windows["Error"] ?? windows["Errors"]);

            // An unknown MachineType is refused with a single Error before any cmdlet runs.
            JObject unknown = await server.Post("/CALMERIANic", new { ConnInfo = new { MachineType = "solaris" } });
            Assert.Equal("Unknown MachineType!", (string) unknown["Error"]["Message"]);
        }

        [Fact]
        public async Task UploadedFilesDownloadAndZipsUnpack()
        {
            // The é adds a two-byte UTF-8 character, so any re-encoding along the way would change
            // the bytes compared below.
            byte[] bytes = Encoding.UTF8.GetBytes("firmware image \u00e9");
            string identifier = await server.Upload(bytes, "image.bin");
            HttpResponseMessage download = await server.Download(identifier);
            Assert.Equal(bytes, await download.Content.ReadAsByteArrayAsync());
            Assert.Equal("attachment", download.Content.Headers.ContentDisposition.DispositionType);

            var zip = new MemoryStream();
            // leaveOpen true keeps the MemoryStream usable after the archive is disposed, which
            // writes the zip directory that ToArray must include.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("inner.txt").Open())) writer.Write("inside");
            }
            // The upper-case .ZIP extension is still unpacked, into a folder that GetTargetFile
            // returns for the identifier.
            string zipIdentifier = await server.Upload(zip.ToArray(), "bundle.ZIP");
            Assert.Equal("inside", File.ReadAllText(Path.Combine(FileHandler.GetTargetFile(zipIdentifier), "inner.txt")));

            // An unknown identifier on download gives an error object naming
            // FileNotFoundException.
            Assert.Equal("FileNotFoundException", (string) JObject.Parse(await (await server.Download("no-such-identifier")).Content.ReadAsStringAsync())["Error"]["Type"]);
        }

        [Fact]
        public async Task SavedXmlEditedAndSetBackChangesTheGet()
        {
            // Saves one parameter to XML, changes its single Value element to 9014, uploads the
            // edited file and sets it back; Single fails if the XML holds more than one Value.
            JObject saved = await server.Post("/CALMERIANicParameter/SaveCALMERIANicParametersToXML", new { FunctionHandle = "FUNC_0", Name = "JumboPacket" });
            XDocument xml = XDocument.Parse(await (await server.Download((string) saved["Identifier"])).Content.ReadAsStringAsync());
            xml.Descendants("Value").Single().Value = "9014";
            string identifier = await server.Upload(Encoding.UTF8.GetBytes(xml.ToString()), "nic.xml");

            await server.Post("/CALMERIANicParameter/SetCALMERIANicParametersFromXML", new { FunctionHandle = "FUNC_0", Identifier = identifier });

            JObject parameter = (JObject) (await server.Post("/CALMERIANicParameter", new { FunctionHandle = "FUNC_0", Name = "JumboPacket" }))["value"][0];
            Assert.Equal("9014", (string) parameter["Value"]);
        }

        [Fact]
        public async Task SetFromXmlRefusesMissingAndInvalidFiles()
        {
            // Both a missing upload and a file that is not XML must be refused with their own
            // messages.
            JObject missing = await server.Post("/CALMERIAAdapter/SetQLGCVLANConfigFromXML", new { AdapterHandle = "ADAPTER_0", Identifier = "no-such-identifier" });
            Assert.Contains("Cannot find the XML file", (string) missing["Errors"][0]["Message"]);

            string identifier = await server.Upload(Encoding.UTF8.GetBytes("not xml"), "vlan.xml");
            JObject invalid = await server.Post("/CALMERIAAdapter/SetQLGCVLANConfigFromXML", new { AdapterHandle = "ADAPTER_0", Identifier = identifier });
            Assert.Contains("not a valid XML file", (string) invalid["Errors"][0]["Message"]);
        }

        [Fact]
        public async Task FirmwareUpdateRecordsTheUploadedImage()
        {
            // This text is 18 bytes long, so LastUpdateImageSize must read "18".
            byte[] image = Encoding.UTF8.GetBytes("MFW image 8.60.0.0");
            string identifier = await server.Upload(image, "mfw.bin");

            // Reset false reaches the cmdlet as $false, the form the script builder writes for a
            // false bool.
            await server.Post("/CALMERIAFunction/UpdateCALMERIAFirmware", new { UniqueId = "FUNC_0", FirmwareType = "MFW", Reset = false, Identifier = identifier });

            JObject info = (JObject) (await server.Post("/CALMERIAFirmwareInfo", new { AdapterHandle = "ADAPTER_0" }))["value"][0];
            Assert.Equal(identifier, (string) info["LastUpdateImage"]);
            Assert.Equal(image.Length.ToString(), (string) info["LastUpdateImageSize"]);
        }

        [Fact]
        public async Task CustomDiagnosticDataCanBeDownloaded()
        {
            // The result carries an Identifier for a file in the transfer area, which is
            // downloaded and read as JSON.
            JObject result = await server.Post("/CALMERIAFunction/StartCALMERIAGetCustomDiagnosticData", new { UniqueId = "FUNC_0" });

            JObject data = JObject.Parse(await (await server.Download((string) result["Identifier"])).Content.ReadAsStringAsync());
            Assert.Equal("FUNC_0", (string) data["Function"]["UniqueId"]);
        }
    }
}
