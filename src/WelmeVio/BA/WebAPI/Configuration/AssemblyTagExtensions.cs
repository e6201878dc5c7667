using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WelmeVio.Core;

namespace WelmeVio.BA.WebAPI.Configuration
{
    public static class AssemblyTagExtensions
    {
        /// <summary>
        /// The types that the assembly, or a type of it, tags with the tag through TypeTagAttribute.
        /// </summary>
        public static IEnumerable<Type> GetTaggedTypes(this Assembly assembly, string tag)
        {
            if (assembly.IsDynamic)
            {
                return Enumerable.Empty<Type>();
            }
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return assembly.GetCustomAttributes<TypeTagAttribute>()
                .Concat(types.SelectMany(t => t.GetCustomAttributes<TypeTagAttribute>(false)))
                .Where(a => a.Tag == tag)
                .Select(a => a.Type)
                .Distinct()
                .ToList();
        }
    }
}
