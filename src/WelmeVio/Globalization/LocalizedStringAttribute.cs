using System;

namespace WelmeVio.Globalization
{
    /// <summary>
    /// Names the localized string of an enum value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class LocalizedStringAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
