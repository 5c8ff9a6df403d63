// Stand-in for Nancy 2.0's model binding (Nancy.ModelBinding) and, in Nancy.Json, the JSON body
// binding it falls back on. Own code.
using System;
using System.Dynamic;
using System.Linq;
using Nancy.Extensions;
using Nancy.Json;
using Newtonsoft.Json;

namespace Nancy.ModelBinding
{
    public class BindingConfig
    {
        public static readonly BindingConfig Default = new BindingConfig();
    }

    public interface IModelBinder
    {
        object Bind(NancyContext context, Type modelType, object instance, BindingConfig configuration, params string[] blackList);
        bool CanBind(Type modelType);
    }

    public static class ModuleExtensions
    {
        public static T Bind<T>(this NancyModule module)
        {
            return (T) Bind(module, typeof(T));
        }

        /* Binds when converted to the declared model type. */
        public static dynamic Bind(this NancyModule module)
        {
            return new DynamicModelBinderAdapter(module);
        }

        /* A registered binder that can bind the type does; otherwise the JSON body populates a new model. */
        internal static object Bind(NancyModule module, Type modelType)
        {
            IModelBinder binder = module.Context.ModelBinders.FirstOrDefault(b => b.CanBind(modelType));
            if (binder != null)
            {
                return binder.Bind(module.Context, modelType, null, BindingConfig.Default);
            }
            return JsonBodyDeserializer.Deserialize(module.Context.Request.BodyAsString(), modelType);
        }

        private class DynamicModelBinderAdapter : DynamicObject
        {
            private readonly NancyModule module;

            public DynamicModelBinderAdapter(NancyModule module)
            {
                this.module = module;
            }

            public override bool TryConvert(ConvertBinder binder, out object result)
            {
                result = Bind(module, binder.Type);
                return true;
            }
        }
    }
}

namespace Nancy.Json
{
    public static class JsonBodyDeserializer
    {
        /* An empty body gives a new model; nested objects keep the defaults of their constructors. */
        public static object Deserialize(string body, Type modelType)
        {
            object model = Activator.CreateInstance(modelType);
            if (!string.IsNullOrWhiteSpace(body))
            {
                JsonConvert.PopulateObject(body, model);
            }
            return model;
        }
    }
}
