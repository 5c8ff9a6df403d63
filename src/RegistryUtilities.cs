/*
 * Reads the server's settings from one fixed key under HKEY_LOCAL_MACHINE: container and
 * verbose-logging flags, the protocol, the HTTP and HTTPS ports, and the HTTPS certificate
 * thumbprint. Each reader opens the 64-bit view, opens the key, reads one named value and casts
 * it. A missing key or value silently leaves the default in place. Any exception, including a
 * value of the wrong registry type, is caught and logged, and the default is returned.
 */
using System;
using Microsoft.Win32;

namespace PowerShellCmdletsRestServer
{
    public static class RegistryUtilities
    {
        /// <summary>
        /// Path relative to the HKLM root; every reader opens this same key.
        /// </summary>
        private const string HKLM_REGISTRY_KEY_PATH =
            "Software\\MiviBex Corporation\\PowerShell Cmdlets REST Server";
        /// <summary>
        /// Returned when the "protocol" value is absent or cannot be read as a string.
        /// </summary>
        private const string DEFAULT_PROTOCOL = "http";
        /// <summary>
        /// Shared fallback for both port readers, so with no registry values the HTTP and HTTPS
        /// ports both resolve to 7777.
        /// </summary>
        private const int DEFAULT_PORT = 7777;
        /// <summary>
        /// Value names passed to DeterminePort by the two public port readers.
        /// </summary>
        private const string HTTP_PORT_KEY = "http_port";
        private const string HTTPS_PORT_KEY = "https_port";

        public static bool DetermineIfRunningInContainer()
        {
            bool runningInContainer = false;
            try
            {
                // Registry64 makes a 32-bit process read the same 64-bit view instead of the
                // redirected WOW6432Node branch.
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(
                                                RegistryHive.LocalMachine,
                                                RegistryView.Registry64))
                {
                    using (RegistryKey key = hklm.OpenSubKey(HKLM_REGISTRY_KEY_PATH))
                    {
                        if (key != null)
                        {
                            object valObj = key.GetValue("container");

                            if (valObj != null)
                            {
                                // The value must be a DWORD and only 1 means true; 0, 2 or any
                                // other number leave the flag false, and a string value throws
                                // InvalidCastException and lands in the catch below.
                                runningInContainer = ((int) valObj == 1);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                //
                // Failed to read registry; assume not container.
                //
                EntryPoint.logger.write("Unable to determine if running inside a container; " +
                    "assuming this is NOT a container");
            }

            return runningInContainer;
        }


        public static bool DetermineIfAllowVerboseLogging()
        {
            bool allowVerboseLogging = false;
            try
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(
                                                RegistryHive.LocalMachine,
                                                RegistryView.Registry64))
                {
                    using (RegistryKey key = hklm.OpenSubKey(HKLM_REGISTRY_KEY_PATH))
                    {
                        if (key != null)
                        {
                            object valObj = key.GetValue("verbose_logging");

                            if (valObj != null)
                            {
                                // Same rule as the container flag: only a DWORD equal to 1 turns
                                // verbose logging on.
                                allowVerboseLogging = ((int) valObj == 1);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                //
                // Failed to read registry; assume not allowing verbose logging
                //
                EntryPoint.logger.write("Unable to determine if verbose logging is allowed; " +
                    "assuming verbose logging is NOT allowed");
            }

            return allowVerboseLogging;
        }

        public static string DetermineProtocol()
        {
            string protocol = DEFAULT_PROTOCOL;
            try
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(
                                                RegistryHive.LocalMachine,
                                                RegistryView.Registry64))
                {
                    using (RegistryKey key = hklm.OpenSubKey(HKLM_REGISTRY_KEY_PATH))
                    {
                        if (key != null)
                        {
                            object valObj = key.GetValue("protocol");

                            if (valObj != null)
                            {
                                // A non-string value throws here and "http" is kept; stored text
                                // is returned as is, with no case folding.
                                protocol = (string) valObj;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                //
                // Failed to read registry; assume default protocol
                //
                EntryPoint.logger.write("Failed to read protocol from registry; using default " +
                    "protocol " + DEFAULT_PROTOCOL + " instead.");
            }

            return protocol;
        }

        public static int DetermineHttpPort()
        {
            // Reads the "http_port" DWORD, falling back to 7777.
            return DeterminePort(HTTP_PORT_KEY);
        }

        public static int DetermineHttpsPort()
        {
            // Reads the "https_port" DWORD, with the same 7777 fallback as HTTP.
            return DeterminePort(HTTPS_PORT_KEY);
        }

        /// <summary>
        /// The named value must be a DWORD; it is unboxed as stored, so a value such as 0 or 70000
        /// comes back unchanged.
        /// </summary>
        private static int DeterminePort(string portKeyName)
        {
            int port = DEFAULT_PORT;
            try
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(
                                                RegistryHive.LocalMachine,
                                                RegistryView.Registry64))
                {
                    using (RegistryKey key = hklm.OpenSubKey(HKLM_REGISTRY_KEY_PATH))
                    {
                        if (key != null)
                        {
                            object valObj = key.GetValue(portKeyName);

                            if (valObj != null)
                            {
                                // port is assigned only after a successful unbox, so a failed cast
                                // leaves 7777 in place for the return.
                                port = (int) valObj;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                //
                // Failed to read registry; assume default port
                //
                EntryPoint.logger.write("Failed to read port from registry; " +
                    "using default port " + DEFAULT_PORT + " instead.");
            }

            return port;
        }

        public static string DetermineHttpsCertThumbprint()
        {
            // No default thumbprint exists, so a missing key, a missing value or a failed read all
            // yield null.
            string thumbprint = null;
            try
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(
                                                RegistryHive.LocalMachine,
                                                RegistryView.Registry64))
                {
                    using (RegistryKey key = hklm.OpenSubKey(HKLM_REGISTRY_KEY_PATH))
                    {
                        if (key != null)
                        {
                            object valObj = key.GetValue("thumbprint");

                            if (valObj != null)
                            {
                                thumbprint = (string) valObj;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                //
                // Failed to read thumbprint; no default
                //
                EntryPoint.logger.write("Failed to read HTTPS certificate thumbprint from registry!");
            }

            return thumbprint;
        }
    }
}
