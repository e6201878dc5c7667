/*
 * Reads configuration values by section and property name. GetProperty returns the raw string,
 * while the bool, int, ulong and enum getters return typed values. Most getters come in pairs, one
 * with and one without a defaultValue argument. HasProperty checks whether a property is present,
 * and GetSection returns a whole section as an IDictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using NameValueCollection = System.Collections.Specialized.NameValueCollection;

namespace WelmeVio.Config
{
    public interface IConfigHelper
    {
        string GetProperty(string section, string property);
        string GetProperty(string section, string property, string defaultValue);

        bool GetPropertyAsBool(string section, string property);
        bool GetPropertyAsBool(string section, string property, bool defaultValue);

        int GetPropertyAsInt(string section, string property);
        int GetPropertyAsInt(string section, string property, int defaultValue);

        /// <summary>
        /// Only the ulong getter has no overload without a default value.
        /// </summary>
        ulong GetPropertyAsULong(string section, string property, ulong defaultValue);

        /// <summary>
        /// The where T : struct constraint admits any value type, so the compiler does not restrict
        /// T to enums.
        /// </summary>
        T GetPropertyAsEnum<T>(string section, string property) where T : struct;
        /// <summary>
        /// The Nullable&lt;T&gt; return gives callers a null result to test for, unlike the plain
        /// enum overload.
        /// </summary>
        Nullable<T> GetPropertyAsEnumOrNull<T>(string section, string property) where T : struct;
        T GetPropertyAsEnum<T>(string section, string property, T defaultValue) where T : struct;

        IDictionary GetSection(string section);

        bool HasProperty(string section, string property);

        bool IsDebug { get; }

    }
}
