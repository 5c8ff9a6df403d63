/*
 * Pairs remote connection details with an Identifier string.
 */
namespace PowerShellCmdletsRestServer
{
    public class MainModel
    {
        public ConnectionModel ConnInfo { get; set; }
        public string Identifier { get; set; }
    }
}
