/*
 * Nancy model binder for upload requests. It fills a FileUploadRequest_Model, reusing the instance
 * Nancy passes in when there is one, with the multipart file whose form key is "file". CanBind
 * restricts the binder to that model type.
 */
using System;
using System.Dynamic;
using System.Linq;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Extensions;

namespace PowerShellCmdletsRestServer
{
    public class FileUploadRequestBinder : IModelBinder
    {
        public object Bind(NancyContext context, Type modelType, object instance, BindingConfig configuration, params string[] blackList)
        {
            var returnObject = instance as FileUploadRequest_Model ?? new FileUploadRequest_Model();
            returnObject.File = GetFileByKey(context, "file");

            return returnObject;
        }

        private HttpFile GetFileByKey(NancyContext context, string key)
        {
            var files = context.Request.Files;

            // Returns null when Files is null or no part has that key. The match is
            // case-sensitive, and the first matching part wins.
            return files?.FirstOrDefault(x => x.Key == key);
        }

        public bool CanBind(Type modelType)
        {
            return modelType == typeof(FileUploadRequest_Model);
        }
    }
}
