/*
 * Marker attribute that JsonLoggingSerializerSettings uses to leave a field or property out of
 * JSON output.
 */
using System;

namespace WelmeVio.Serialization
{
    [Serializable]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class JsonNotLogged : Attribute 
    {
        public JsonNotLogged() {}
    }
}
