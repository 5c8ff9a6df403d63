/*
 * Saves uploaded files in a file_transfer directory beside the executable under a fresh GUID name.
 * It returns that GUID as the identifier other code uses to find the file again. GetTargetFile
 * maps a name to a full path there and creates the directory on first use, so upload and transfer
 * code can call it without setup.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace PowerShellCmdletsRestServer
{
    public class FileHandler
    {
        private const string DIRECTORY = @"file_transfer";

        public async Task<FileUploadResult> HandleUpload(string originalFileName, Stream stream)
        {
            string uuid = GenerateFileName();
            string filename = uuid;

            // Only a .zip extension is kept, compared after lowercasing. For example, "Data.ZIP"
            // is stored as "<guid>.zip" while the returned Identifier is the bare GUID, so callers
            // looking up a zip must add ".zip" themselves.
            if (originalFileName.ToLower().EndsWith(".zip"))
            {
                filename = uuid + ".zip";
            }

            string targetFile = GetTargetFile(filename);

            // File.Create overwrites an existing file, and the GUID name keeps uploads from
            // landing on each other.
            using (var destinationStream = File.Create(targetFile))
            {
                await stream.CopyToAsync(destinationStream);
            }

            return new FileUploadResult() { Identifier = uuid };
        }

        public static string GenerateFileName()
        {
            return Guid.NewGuid().ToString();
        }

        public static string GetTargetFile(string fileName)
        {
            string directory = GetFileTransferDirectory();

            return Path.Combine(directory, fileName);
        }

        public static string GetFileTransferDirectory()
        {
            string exePath = Assembly.GetExecutingAssembly().Location;
            string directory = Path.Combine(Path.GetDirectoryName(exePath), DIRECTORY);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }
    }
}
