// Stand-in for Nancy 2.0's responses (Nancy.Response, its extensions, the formatter, MimeTypes and
// Nancy.Responses.StreamResponse). Own code, written from PowerShellCmdletsRestServer's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Nancy
{
    /// <summary>
    /// Mimics Nancy's responses: a Response carries a status, content type, headers and a Contents
    /// writer that the host calls with the output stream; this enum defines only four codes, unlike
    /// Nancy's full list.
    /// </summary>
    public enum HttpStatusCode
    {
        OK = 200,
        Unauthorized = 401,
        NotFound = 404,
        InternalServerError = 500
    }

    public class Response
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string ContentType { get; set; } = "text/html; charset=utf-8";
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Action<Stream> Contents { get; set; } = _ => { };

        public static implicit operator Response(string contents)
        {
            return Text(contents, "text/html; charset=utf-8");
        }

        internal static Response Text(string contents, string contentType)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(contents ?? "");
            return new Response { ContentType = contentType, Contents = s => s.Write(bytes, 0, bytes.Length) };
        }

        internal static Response FromFile(string fullPath, string contentType)
        {
            if (!File.Exists(fullPath))
            {
                return new Response { StatusCode = HttpStatusCode.NotFound };
            }
            return new Response { ContentType = contentType, Contents = s => { using (var file = File.OpenRead(fullPath)) file.CopyTo(s); } };
        }
    }

    public static class ResponseExtensions
    {
        /* A Content-Type header replaces the response's content type. */
        public static Response WithHeader(this Response response, string header, string value)
        {
            if (string.Equals(header, "Content-Type", StringComparison.OrdinalIgnoreCase))
            {
                response.ContentType = value;
            }
            else
            {
                response.Headers[header] = value;
            }
            return response;
        }

        public static Response AsAttachment(this Response response, string fileName)
        {
            response.Headers["Content-Disposition"] = "attachment; filename=\"" + fileName + "\"";
            return response;
        }
    }

    /* What a module's Response property offers; file paths are relative to the program's folder. */
    public class ResponseFormatter
    {
        public Response AsText(string contents)
        {
            return Response.Text(contents, "text/plain; charset=utf-8");
        }

        public Response AsFile(string applicationRelativeFilePath, string contentType)
        {
            return Response.FromFile(Path.Combine(AppContext.BaseDirectory, applicationRelativeFilePath), contentType);
        }
    }

    public static class MimeTypes
    {
        /// <summary>
        /// Knows ten extensions; any other extension, or none, falls back to
        /// application/octet-stream, where Nancy's table covers many more types.
        /// </summary>
        private static readonly Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" }, { ".htm", "text/html" }, { ".txt", "text/plain" }, { ".css", "text/css" },
            { ".js", "application/javascript" }, { ".json", "application/json" }, { ".xml", "application/xml" },
            { ".zip", "application/zip" }, { ".png", "image/png" }, { ".ico", "image/x-icon" }
        };

        public static string GetMimeType(string fileName)
        {
            string contentType;
            return types.TryGetValue(Path.GetExtension(fileName ?? ""), out contentType) ? contentType : "application/octet-stream";
        }
    }
}

namespace Nancy.Responses
{
    /* Writes the stream that the source gives, then disposes it. */
    public class StreamResponse : Response
    {
        public StreamResponse(Func<Stream> source, string contentType)
        {
            ContentType = contentType;
            Contents = s => { using (Stream stream = source()) stream.CopyTo(s); };
        }
    }
}
