using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.CSharp.RuntimeBinder;

namespace WelmeVio.WMI
{
    // we need to get at the flags (notably, NamedArg) of the CSharpArgumentInfo typein order to be able to easily 
    // write WMI wrappers and invoke them, but those props don't have accessors, and we can't query it.
    public static class CSharpArgumentInfoAccessor
    {
        /// <summary>
        /// Reflection target; the properties read here are not public on CSharpArgumentInfo, so
        /// they are looked up by name once for the whole class.
        /// </summary>
        private static System.Type csaiType;

        private static Dictionary<string, PropertyInfo> _propertyInfos;

        /// <summary>
        /// Find all the properites we're interested in and store them
        /// </summary>
        static CSharpArgumentInfoAccessor()
        {
            csaiType = typeof(CSharpArgumentInfo);
            _propertyInfos = new Dictionary<string, PropertyInfo>();
            _propertyInfos["Flags"] = null; // fun binary mask thing
            _propertyInfos["Name"] = null; // argument name for named .. we can actually query this so can be not needed.

            // Keys are copied to a list first because assigning into the dictionary while
            // enumerating its own Keys would throw.
            List<string> keys = new List<string>(_propertyInfos.Keys);

            foreach (string key in keys )
            {
                // NonPublic is needed since these properties have no public accessor; a name that
                // is not found stores null, and later calls then throw.
                _propertyInfos[key] = csaiType.GetProperty(key, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy );
            }
        }

        // flags
        public static CSharpArgumentInfoFlags Flags(this CSharpArgumentInfo argumentInfo)
        {
            // Every flag test below goes through this one reflected read, so each check costs a
            // reflection call.
            return ((CSharpArgumentInfoFlags) _propertyInfos["Flags"].GetValue(argumentInfo, null));
        }

        // ref modifier
        public static bool IsByRef(this CSharpArgumentInfo argumentInfo)
        {
            // Masking keeps only the one bit, so other flags set on the same argument do not
            // affect the result.
            return (CSharpArgumentInfoFlags.IsRef == (Flags(argumentInfo) & CSharpArgumentInfoFlags.IsRef));
        }
        // out modifier
        public static bool IsOut(this CSharpArgumentInfo argumentInfo)
        {
            return (CSharpArgumentInfoFlags.IsOut == (Flags(argumentInfo) & CSharpArgumentInfoFlags.IsOut));
        }

        // does it have or need a receiver ?
        public static bool IsStaticType(this CSharpArgumentInfo argumentInfo)
        {
            return (CSharpArgumentInfoFlags.IsStaticType == (Flags(argumentInfo) & CSharpArgumentInfoFlags.IsStaticType));
        }
        // literal constant expression
        public static bool LiteralConstant(this CSharpArgumentInfo argumentInfo)
        {
            return (CSharpArgumentInfoFlags.Constant == (Flags(argumentInfo) & CSharpArgumentInfoFlags.Constant));
        }
        // named arguments
        public static string Name(this CSharpArgumentInfo argumentInfo)
        {
            // Null when the argument was given without a name.
            return (string) _propertyInfos["Name"].GetValue(argumentInfo, null);
        }
        public static bool NamedArgument(this CSharpArgumentInfo argumentInfo)
        {
            return (CSharpArgumentInfoFlags.NamedArgument == (Flags(argumentInfo) & CSharpArgumentInfoFlags.NamedArgument));
        }

        public static bool UseCompileTimeType(this CSharpArgumentInfo argumentInfo)
        {
            return (CSharpArgumentInfoFlags.UseCompileTimeType == (Flags(argumentInfo) & CSharpArgumentInfoFlags.UseCompileTimeType));
        }
    }
}
