/*
 * Json.NET settings whose contract resolver leaves out every field or property marked with
 * JsonNotLogged. This keeps those members out of serialized (logged) output.
 */
using System;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;


namespace WelmeVio.Serialization
{
    public class JsonLoggingSerializerSettings : JsonSerializerSettings
    {
        public JsonLoggingSerializerSettings()
        {
            this.ContractResolver = new NotLoggedResolver();
        }

        private class NotLoggedResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                // Setting Ignored removes the member from the contract for reading as well as
                // writing. ShouldSerialize returning false also keeps it out of output.
                if (Attribute.IsDefined(member, typeof(JsonNotLogged)))
                {
                    property.ShouldSerialize = instance => { return false; };
                    property.Ignored = true;
                }
                return property;
            }
        }
    }
}
