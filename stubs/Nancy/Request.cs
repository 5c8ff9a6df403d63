// Stand-in for Nancy 2.0's request side (NancyContext, Request, Url, HttpFile) and, in Nancy.Extensions,
// the request helpers that read its body and its multipart files. Own code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace Nancy
{
    /// <summary>
    /// Mimics Nancy's request types, and reads multipart/form-data bodies into in-memory HttpFile
    /// streams, rewinding the body afterwards.
    /// </summary>
    public class Url
    {
        private readonly string url;

        public Url(string url)
        {
            this.url = url;
        }

        public override string ToString()
        {
            return url;
        }
    }

    public class HttpFile
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public Stream Value { get; set; }
    }

    public class Request
    {
        public string Method { get; set; }
        public string Path { get; set; }
        public Url Url { get; set; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Stream Body { get; set; } = new MemoryStream();
        public IEnumerable<HttpFile> Files { get; set; } = new List<HttpFile>();
    }

    public class NancyContext
    {
        public Request Request { get; set; }
        public Response Response { get; set; }
        public ClaimsPrincipal CurrentUser { get; set; }
        internal ModelBinding.IModelBinder[] ModelBinders { get; set; } = new ModelBinding.IModelBinder[0];
    }
}

namespace Nancy.Extensions
{
    public static class RequestExtensions
    {
        public static string BodyAsString(this Request request)
        {
            request.Body.Position = 0;
            return new StreamReader(request.Body).ReadToEnd();
        }

        /* The file parts of a multipart/form-data body: Key is the form field, Name the file name. */
        public static async Task<List<HttpFile>> ReadMultipartFilesAsync(Stream body, string contentType)
        {
            var files = new List<HttpFile>();
            MediaTypeHeaderValue mediaType;
            if (!MediaTypeHeaderValue.TryParse(contentType, out mediaType) ||
                !mediaType.MediaType.Equals("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                return files;
            }
            var reader = new MultipartReader(HeaderUtilities.RemoveQuotes(mediaType.Boundary).Value, body);
            MultipartSection section;
            while ((section = await reader.ReadNextSectionAsync()) != null)
            {
                ContentDispositionHeaderValue disposition;
                if (!ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out disposition) || !disposition.IsFileDisposition())
                {
                    continue;
                }
                var value = new MemoryStream();
                await section.Body.CopyToAsync(value);
                value.Position = 0;
                files.Add(new HttpFile
                {
                    Key = HeaderUtilities.RemoveQuotes(disposition.Name).Value,
                    Name = HeaderUtilities.RemoveQuotes(disposition.FileName).Value,
                    Value = value
                });
            }
            body.Position = 0;
            return files;
        }
    }
}
