/*
 * Holds a fixed, process-wide two-level lookup table that other code reads; no lookup is performed
 * here.
 */
using System.Collections.Generic;

namespace PowerShellCmdletsRestServer
{
    /*
     * Texts for the numerically coded properties that the Get cmdlets report,
     * keyed "<DefaultNoun>.<Property>", then by the raw value.
     */
    public static class PowerShellEnumDefinitions
    {
        /// <summary>
        /// Both levels use the default case-sensitive string comparer, so a lookup needs the exact
        /// noun and property casing and the raw value as its decimal text: a LinkSpeed of 3 is
        /// found under "3" and gives "25 Gbps".
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, string>> EnumsDict = new Dictionary<string, Dictionary<string, string>>()
        {
            { "CALMERIAPhyPort.LinkStatus", new Dictionary<string, string>() {
                { "0", "Down" }, { "1", "Up" }, { "2", "Testing" } } },
            { "CALMERIAPhyPort.LinkSpeed", new Dictionary<string, string>() {
                { "0", "Unknown" }, { "1", "1 Gbps" }, { "2", "10 Gbps" }, { "3", "25 Gbps" }, { "4", "50 Gbps" }, { "5", "100 Gbps" } } },
            { "CALMERIAFunction.FunctionType", new Dictionary<string, string>() {
                { "0", "NIC" }, { "1", "iSCSI" }, { "2", "FCoE" } } },
            { "QLGCiSCSISession.SessionState", new Dictionary<string, string>() {
                { "0", "Logged Out" }, { "1", "Logged In" }, { "2", "Failed" } } },
        };
    }
}
