/*
 * Starts the process by creating a file logger, setting the PowerShell execution policy, and
 * reading the container and verbose-logging flags plus the cmdlet and CIM DLL paths. It then picks
 * a mode from the command line. With no arguments it runs as a Windows service, and -console
 * starts the web hosts and waits for Enter. -install and -uninstall drive service setup, and
 * anything else prints usage and exits with code 1. SetUri must run before Start, because Start
 * builds an HTTP or HTTPS Kestrel host only for each URI SetUri filled in. The static fields serve
 * as shared configuration, and logger is used by every other class.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Reflection;
using System.ServiceProcess;
using Microsoft.AspNetCore.Hosting;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO.Compression;

namespace PowerShellCmdletsRestServer
{
    public class EntryPoint
    {
        public const string APP_NAME = "MiviBex PowerShell Cmdlets REST Server";
        /// <summary>
        /// httpUri and httpsUri stay null unless SetUri selects that protocol, and Start treats
        /// null as "do not start this host".
        /// </summary>
        public static string httpUri;
        public static string httpsUri;
        /// <summary>
        /// Copied from the registry by SetUri and used by the explicit HTTPS Listen call in Start.
        /// </summary>
        public static int httpsPort;
        private static string httpsCertThumbprint;

        private static IWebHost httpHost;
        private static IWebHost httpsHost;

        /// <summary>
        /// Main starts with a file logger and swaps in a console logger only to report bad
        /// arguments before exiting.
        /// </summary>
        public static IOutput logger;

        /// <summary>
        /// Sortable date-time pattern used to stamp ConsoleOutput lines.
        /// </summary>
        public const string TIME_FORMAT = "yyyyMMdd_HHmmss";

        public static bool runningInContainer;
        /// <summary>
        /// Decides whether OutputAbstract.write(line, true) emits anything, for example the
        /// transfer scripts logged by FileTransferUtilities.
        /// </summary>
        public static bool allowVerboseLogging;

        /// <summary>
        /// Set by GetCmdletsPath; it is the empty string when no module path entry matches.
        /// </summary>
        public static string CMDLETS_PATH;

        public const string CIM_CMDLETS_DLL_FILENAME = "Microsoft.Management.Infrastructure.CimCmdlets.dll";
        public static string CIM_CMDLETS_DLL_PATH;

        static void Main(string[] args)
        {
            // Created first because GetCmdletsPath and the startup logging below write through it.
            logger = new FileLogOutput();

            SetExecutionPolicy();

            // Must run before GetCmdletsPath, which returns a fixed path when this flag is set.
            runningInContainer = RegistryUtilities.DetermineIfRunningInContainer();
            allowVerboseLogging = RegistryUtilities.DetermineIfAllowVerboseLogging();
            GetCmdletsPath();
            GetCimCmdletsDllPath();
            logger.write("");
            logger.write("");
            logger.write("Num args: " + args.Length);
            logger.write("runningInContainer: " + runningInContainer);
            logger.write("allowVerboseLogging: " + allowVerboseLogging);
            logger.write("CMDLETS_PATH: " + CMDLETS_PATH);
            logger.write("EXE PATH: " + Assembly.GetExecutingAssembly().Location);

            // ServiceBase.Run blocks until the service stops, after which the using block disposes
            // the service.
            if (args.Length == 0)
            {
                SetUri();
                logger.write("Trying to run this as a service ...");
                using (Service service = new Service())
                {
                    ServiceBase.Run(service);
                }
            }
            else
            {
                logger.write("args[0]: " + args[0]);
                // Every mode needs exactly one argument, so "-console -x" falls through to the
                // usage branch.
                if (args.Length == 1 && args[0] == "-console")
                {
                    SetUri();
                    Start(args);
                    logger.write("\nPress enter to exit");
                    Console.ReadLine();
                    Stop();
                }
                else if (args.Length == 1 && args[0] == "-install")
                {
                    ServiceUtils.InstallService();
                    ServiceUtils.StartService();
                }
                else if (args.Length == 1 && args[0] == "-uninstall")
                {
                    ServiceUtils.StopService();
                    ServiceUtils.UninstallService();
                }
                else
                {
                    // The file logger is replaced so the usage text reaches the user's console
                    // before exit code 1.
                    logger = new ConsoleOutput();
                    logger.write("Either supplied argument is unsupported or more than one argument was supplied.  Try -console, -install, -uninstall\n");
                    System.Environment.Exit(1);
                }
            }
        }

        public static void SetUri()
        {
            // Any value other than http, https or both leaves both URIs null, and Start then
            // starts no host.
            string protocol = RegistryUtilities.DetermineProtocol();

            if (protocol == "http" || protocol == "both")
            {
                int httpPort = RegistryUtilities.DetermineHttpPort();
                httpUri = $"http://0.0.0.0:{httpPort}/";
            }

            if (protocol == "https" || protocol == "both")
            {
                // This local shadows the static field, which is why the static field is assigned
                // explicitly on the next lines.
                int httpsPort = RegistryUtilities.DetermineHttpsPort();
                httpsUri = $"https://0.0.0.0:{httpsPort}/";
                EntryPoint.httpsPort = httpsPort;
                httpsCertThumbprint = RegistryUtilities.DetermineHttpsCertThumbprint();
                logger.write("httpsCertThumbprint: " + httpsCertThumbprint);
            }
        }

        public static void Start(string[] args)
        {
            try
            {
                if (httpUri != null)
                {
                    httpHost = new WebHostBuilder()
                    .UseKestrel()
                    .UseContentRoot(Directory.GetCurrentDirectory())
                    .UseUrls(httpUri)
                    .UseStartup<Startup>()
                    .Build();

                    httpHost.Start();
                    logger.write("MiviBex PowerShell Cmdlets REST Server running on " + httpUri);
                    logger.write("Example command: curl " + httpUri.Replace("0.0.0.0", "localhost") + "help");
                }

                if (httpsUri != null)
                {
                    X509Certificate2 certificate = null;

                    // Searches the local machine's personal store. Passing false for validOnly
                    // lets expired or untrusted certificates match too, and the first match is
                    // used.
                    using (X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                    {
                        store.Open(OpenFlags.ReadOnly);
                        X509Certificate2Collection certs = store.Certificates.Find(X509FindType.FindByThumbprint, httpsCertThumbprint, false);
                        if (certs.Count > 0)
                        {
                            certificate = certs[0];
                        }
                    }

                    if (certificate == null)
                    {
                        // Thrown inside the try, so the catch below logs it and replaces it with
                        // the generic startup failure.
                        throw new RuntimeException("Unable to find HTTPS certificate in certificate store with thumbprint " + httpsCertThumbprint);
                    }

                    httpsHost = new WebHostBuilder()
                    .UseKestrel(options =>
                    {
                        options.AddServerHeader = false;
                        // When Listen endpoints are configured, Kestrel uses them instead of the
                        // UseUrls address, so HTTPS binds to all addresses on httpsPort with this
                        // certificate.
                        options.Listen(IPAddress.Any, httpsPort, listenOptions =>
                        {
                            listenOptions.UseHttps(certificate);
                        });
                    })
                    .UseContentRoot(Directory.GetCurrentDirectory())
                    .UseUrls(httpsUri)
                    .UseStartup<Startup>()
                    .Build();

                    httpsHost.Start();
                    logger.write("MiviBex PowerShell Cmdlets REST Server running on " + httpsUri);
                    logger.write("Example command: curl " + httpsUri.Replace("0.0.0.0", "localhost") + "help");
                }
            }
            catch( Exception e )
            {
                logger.write("Exception thrown in Start method!");
                logger.write(e.Message);
                logger.write(e.StackTrace);

                throw new RuntimeException("Failed to start REST server!");
            }
        }
        public static void Stop()
        {
            // The null-conditional calls let Stop run when one or both hosts were never built.
            httpHost?.StopAsync();
            httpHost?.Dispose();

            httpsHost?.StopAsync();
            httpsHost?.Dispose();
        }

        /*
         * This is done so that the 'Enable-SCPFile' and 'Disable-SCPFile' cmdlets
         * can be run in Windows 2016 VM (e.g. used for PSFTF testing).
         */
        public static void SetExecutionPolicy()
        {
            // A throwaway PowerShell instance is used, so the policy change is made through the
            // -Force switch without a prompt.
            using (PowerShell ps = PowerShell.Create())
            {
                ps.AddScript("Set-ExecutionPolicy RemoteSigned -Force").Invoke();
            }
        }

        public static void GetCmdletsPath()
        {
            // Inside a container the cmdlets live at a fixed path, and the registry is not
            // consulted.
            if( runningInContainer )
            {
                CMDLETS_PATH = @"C:\Cmdlets";
                return;
            }

            using (PowerShell ps = PowerShell.Create())
            {
                //Getting the module path
                string psModulePath = "";
                // Reads the machine-wide PSModulePath from the registry rather than this process's
                // environment, so machine settings changed after the process started are still
                // seen.
                Collection<PSObject> psObjects = ps.AddScript("(Get-ItemProperty -Path 'HKLM:\\System\\CurrentControlSet\\Control\\Session Manager\\Environment').PSModulePath").Invoke();
                foreach (PSObject psObject in psObjects)
                {
                    psModulePath += psObject?.ToString();
                }

                logger.write("psModulePath from registry: " + psModulePath);

                string cmdletsPath = "";
                // The entries are semicolon-separated, and the break keeps only the first one
                // containing the marker text. With no match, CMDLETS_PATH ends up as the empty
                // string.
                var psModulesArray = psModulePath.Split(";");
                foreach (string s in psModulesArray)
                {
                    if (s.Contains("CALMERIAProvider"))
                    {
                        cmdletsPath += s;
                        break;
                    }
                }

                logger.write("cmdletsPath with 'CALMERIAProvider': " + cmdletsPath);

                CMDLETS_PATH = cmdletsPath;
            }
        }

        public static void GetCimCmdletsDllPath()
        {
            // The CIM cmdlets DLL is expected next to the executable; the path is only built, not
            // checked for existence.
            string exePath = Assembly.GetExecutingAssembly().Location;
            CIM_CMDLETS_DLL_PATH = Path.Combine(Path.GetDirectoryName(exePath), CIM_CMDLETS_DLL_FILENAME);
        }
    }
}
