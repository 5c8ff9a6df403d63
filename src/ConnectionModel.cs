/*
 * Holds the target machine, its type, credentials and transport options. Unless set otherwise, SSL
 * is on over port 443, CA, CN and revocation checks are skipped, and the operation timeout is 900
 * seconds.
 */
namespace PowerShellCmdletsRestServer
{
    public class ConnectionModel
    {
        public string MachineName { get; set; }
        public string MachineType { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Base64 { get; set; }

        public bool SkipCACheck { get; set; } = true;
        public bool SkipCNCheck { get; set; } = true;
        public bool SkipRevocationCheck { get; set; } = true;
        public bool UseSsl { get; set; } = true;
     
        public int Port { get; set; } = 443;
        public int OperationTimeoutSec { get; set; } = 900;
    }
}
