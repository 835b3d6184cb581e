// Stand-in for the JsonFx library: JsonReader and JsonWriter hand on to System.Text.Json, with
// public fields and read/write properties, enums by name, members marked [JsonIgnore] left out and
// read-only properties left out, as JsonFx does.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace JsonFx.Json
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JsonIgnoreAttribute : Attribute
    {
    }

    public class JsonReader
    {
        internal static readonly JsonSerializerOptions options = CreateOptions();

        private static JsonSerializerOptions CreateOptions()
        {
            DefaultJsonTypeInfoResolver resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(info =>
            {
                for (int i = info.Properties.Count - 1; i >= 0; i--)
                {
                    ICustomAttributeProvider member = info.Properties[i].AttributeProvider;
                    if (member != null && member.IsDefined(typeof(JsonIgnoreAttribute), true))
                    {
                        info.Properties.RemoveAt(i);
                    }
                }
            });
            JsonSerializerOptions result = new JsonSerializerOptions { IncludeFields = true, IgnoreReadOnlyProperties = true, TypeInfoResolver = resolver };
            result.Converters.Add(new JsonStringEnumConverter());
            return result;
        }

        public static T Deserialize<T>(string value)
        {
            return JsonSerializer.Deserialize<T>(value, options);
        }
    }

    public class JsonWriter
    {
        public static string Serialize(object value)
        {
            return JsonSerializer.Serialize(value, JsonReader.options);
        }
    }
}
