namespace PowerShellCmdletsRestServer
{
    /// <summary>
    /// ErrorOccurred says whether JsonOutput holds cmdlet results or error messages.
    /// </summary>
    public class PowerShellCmdletOutput
    {
        /* If an error occurred with the cmdlet, ensure this
         * boolean is set (to true) so that the corresponding
         * rest method can properly set the HTTP status code
         * or perform additional error handling.
         */
        public bool ErrorOccurred { get; set; }
        /* The output of the cmdlet which has been piped to
         * 'ConvertTo-JSON' and will be sent to the HTTP client.
         * If the cmdlet had an error the error message(s) are
         * put into this output instead.
         */
        public string JsonOutput { get; set; }
    }
}
