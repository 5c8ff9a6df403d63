using System;
using System.Security.Claims;
using System.Security.Principal;
using Nancy.Authentication.Basic;
using System.Runtime.InteropServices;

namespace PowerShellCmdletsRestServer
{
    public class UserValidator : IUserValidator
    {
        [DllImport("advapi32.dll")]
        private static extern bool LogonUser(string userName, string domainName, string password, int logonType, int logonProvider, ref IntPtr phToken);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        public ClaimsPrincipal Validate(string username, string password)
        {
            string user = username;
            string domain = "";
            if (username != null)
            {
                string[] userNameTokens = username.Split('\\');
                if (userNameTokens.Length == 2)
                {
                    domain = userNameTokens[0];
                    user = userNameTokens[1];
                }

                if (ValidCredentials(user, password, domain))
                {
                    // The identity keeps the original string, domain prefix included.
                    return new ClaimsPrincipal(new GenericIdentity(username));
                }
            }
            // A null user name or a failed logon yields null, which leaves the request
            // unauthenticated.
            return null;
        }

        private static bool ValidCredentials(string userName, string password, string domain)
        {
            IntPtr ptr = IntPtr.Zero;
            // The logon token is needed only to prove the credentials, so it is closed as soon as
            // the logon succeeds.
            bool success = LogonUser(userName, domain, password, 2, 0, ref ptr);
            if (success)
            {
                CloseHandle(ptr);
            }
            return success;
        }

        /* User belongs to windows admin group. */
        private static bool IsAdminUser(string username)
        {
            // Any failure while building the identity, such as an unknown account, returns false
            // instead of throwing.
            try
            {
                WindowsIdentity identity = new WindowsIdentity(username);
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                bool isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);

                return isAdmin;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
