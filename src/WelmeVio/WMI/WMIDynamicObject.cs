using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Dynamic;
using Microsoft.CSharp.RuntimeBinder;
using WelmeVio.Diagnostics;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Text;

namespace WelmeVio.WMI
{
    /// <summary>
    /// Applied to a derived type T to choose the WMI namespace its static constructor uses instead
    /// of the default.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class WmiScopeAttribute : System.Attribute
    {
        public WmiScopeAttribute(string scope)
        {
            _scope = scope;
        }

        private string _scope;
        public string Scope
        {
            get
            {
                return _scope;
            }
        }
    }

    /// <summary>
    /// The WMIDynamicObject[T] exposes the properties of a WMI object through DynamicObject, which makes 
    /// instances of derived types available as Dynamic Objects.  Individual properties of specific WMI class instances 
    /// can be accessed through the "Dynamic" property.
    /// </summary>
    /// <typeparam name="T">The type of class derived from WMIDynamicObject (also known as the "T" for "This" type).</typeparam>
    /// <remarks>
    /// WMIDynamicObjects are single instances of a WMI class.  The Instances property enumerates all of the instances in 
    /// the WMI class associated with the T type.  The Instance property retrieves the first instance available in the 
    /// WMI class.  A concise way to retrieve specific instances is to use the FromWMIPath method or the FromEmbeddedInstance
    /// method.
    /// 
    /// The way to interact with instances of WMIDynamicObject is through their Dynamic property.
    /// </remarks>
    public abstract class WMIDynamicObject<T> : DynamicObject, IDisposable where T : WMIDynamicObject<T>, new()
    {
        #region Prefined constant variables
        /// <summary>
        /// Dynamic member names must start with this prefix to be routed to WMI; for example
        /// "WMI_Terminate" calls the WMI method "Terminate". Names without it are left to the
        /// normal binder.
        /// </summary>
        private static string _wmiMethodPrefix = "WMI_";
        /// <summary>
        /// The out-parameter that WMI uses for a method's return value. It becomes the dynamic
        /// call's result, not an out argument.
        /// </summary>
        private static string _returnValueParameterName = "ReturnValue";
        #endregion

        #region Private instance variables
        private ManagementObject _wmiObject;
        #endregion

        #region Private static variables
        /// <summary>
        /// Every static field here exists once per closed type T. Each derived class therefore has
        /// its own singleton, scope and property-name cache.
        /// </summary>
        private static T _instance;
        private static object _singletonLock = new object();

        /// <summary>
        /// Filled once from the first WMI object assigned to any instance of T. GetPropertyValue
        /// only accepts names in this list.
        /// </summary>
        private static List<string> _propertyNames = new List<string>();
        private static object _propertyNamesLock = new object();
        private static string ClassNamePropertyName = "ClassName";
        #endregion

        protected static string _wmiScope;

        /// <summary>
        /// Runs once per T. The scope comes from T's WmiScope attribute if present, otherwise the
        /// local root\cimv2 namespace.
        /// </summary>
        static WMIDynamicObject()
        {
            _wmiScope = @"\\.\root\cimv2";
            object[] wmiScopeAttributes = typeof(T).GetCustomAttributes(typeof(WmiScopeAttribute), false);
            if (wmiScopeAttributes != null && wmiScopeAttributes.Length > 0)
            {
                var wmiScopeAttribute = wmiScopeAttributes[0] as WmiScopeAttribute;
                if (wmiScopeAttribute != null)
                {
                    _wmiScope = wmiScopeAttribute.Scope;
                }
            }
        }

        // Use C# destructor syntax for finalization code.
        ~WMIDynamicObject()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }

        #region Construction Protocol
        private string _wmiClassName = string.Empty;
        /// <summary>
        /// Initializes an instance of WMIDynamicObject, with an addition instance property provided in the derived type.
        /// </summary>
        /// <param name="WMIClassName">The name of the class (type) of the WMI object</param>
        protected WMIDynamicObject(string WMIClassName)
        {
            if (StringHelper.IsNullOrWhiteSpace(WMIClassName))
            {
                throw new ArgumentException("Cannot be null, empty or white space", WMIClassName);
            }

            _wmiClassName = WMIClassName;

            _this = this;
        }

        /// <summary>
        /// Initializes an instance of WMIDynamicObject, with an addition instance property provided in the derived type.
        /// </summary>
        /// <param name="WMIClassName">The name of the class (type) of the WMI object</param>
        protected WMIDynamicObject(string WMIScope, string WMIClassName)
            : this(WMIClassName)
        {
            if (StringHelper.IsNullOrWhiteSpace(WMIScope))
            {
                throw new ArgumentException("Cannot be null, empty or white space", WMIClassName);
            }

            WMIDynamicObject<T>._wmiScope = WMIScope;
        }

        /// <summary>
        /// Initializes an instance of DynamicInstance.  Although this can be used as a constructor, 
        /// it is expected that NewInstance will replace the need for this constructor.
        /// </summary>
        protected WMIDynamicObject()
        {
            _wmiClassName = typeof(T).Name;
            _this = this;
        }

        /// <summary>
        /// Initializes an instance of DynamicInstance from an existing ManagementObject instance.
        /// </summary>
        /// <param name="wmiObject">The wmiObject to set as the object behind this dynamic instance.</param>
        public WMIDynamicObject(ManagementObject wmiObject)
            : this()
        {
            #region Check wmi class name to T
            // The object's WMI class must equal WMIClassName, which here is the name of T.
            if ( (wmiObject.ClassPath.ClassName == WMIClassName) )
            {
                WMIObject = wmiObject;
            }
            else
            {
                throw new ArgumentException("Mismatching WMI class", "wmiObject");
            }
            #endregion 
        }
        #endregion

        #region Instance Construction accessors
        /// <summary>
        /// Creates an unsaved instance from the WMI class definition. Nothing exists on the system
        /// until the object is put.
        /// </summary>
        public static T NewInstance()
        {
            T retVal = new T();
            ManagementClass mc = new ManagementClass(retVal.WMIScope, retVal.WMIClassName, null);
            retVal.WMIObject = mc.CreateInstance();

            return retVal;
        }

        /// <summary>
        /// Obtain a new strongly typed instance of From a ManagementObject, whose type matches T.
        /// </summary>
        /// <param name="wmiObject"></param>
        /// <returns></returns>
        public static T NewInstance(ManagementObject wmiObject)
        {
            T retVal = new T();
            #region Check wmi class name to T
            // On a mismatch the half-built wrapper is disposed before throwing, so no wrapper is
            // left holding a handle.
            if ((wmiObject.ClassPath.ClassName == retVal.WMIClassName))
            {
                retVal.WMIObject = wmiObject;
            }
            else
            {
                retVal.Dispose();
                throw new ArgumentException("Mismatching WMI class", "wmiObject");
            }
            #endregion

            return retVal;
        }

        /// <summary>
        /// Attempts to construct an instance of T using the supplied wmiObject parameter.
        /// </summary>
        /// <param name="wmiObject"></param>
        /// <param name="newInstance"></param>
        /// <returns></returns>
        public static bool TryGetNewInstance(ManagementObject wmiObject, out T newInstance)
        {
            bool retVal = true;
            // Returns false with a null result instead of throwing on a class mismatch. A null
            // wmiObject still throws a NullReferenceException.
            newInstance = new T();
            #region Check wmi class name to T
            if ((wmiObject.ClassPath.ClassName == newInstance.WMIClassName))
            {
                newInstance.WMIObject = wmiObject;
            }
            else
            {
                newInstance.Dispose();
                newInstance = null;
                retVal = false;
            }
            #endregion

            return retVal;
        }

        /// <summary>
        /// Obtain an instance of T from a WMI fully qualified path.
        /// </summary>
        /// <param name="path">The full path to the WMI Managed Object Instance.</param>
        /// <returns>An instance of T that represents the Managed Object Instance indicated by path, or if path is null 
        /// or invalid, then a new transient instance of T.</returns>
        /// <exception cref="ArgumentException">Thrown when the path is detected to be a partial path, and a full path is
        /// not automatically identifiable.</exception>
        public static T FromWMIPath(string path)
        {
            T retVal = null;
            try
            {
                // A null or blank path returns a transient T with no WMI object. Its first
                // WMIObject access then loads the first instance of the class.
                if (!StringHelper.IsNullOrWhiteSpace(path))
                {
                    ManagementPath mp = new ManagementPath(path);
                    ManagementObject mo = new ManagementObject(mp);
                    // Get() binds to the instance now, so a bad path fails here and is wrapped in
                    // an ArgumentException below.
                    mo.Get();
                    retVal = NewInstance(mo);
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Cannot construct WMI object from path " + path, "path", ex);
            }

            if (retVal == null)
            {
                retVal = new T();
            }
            return retVal;
        }

        /// <summary>
        /// Obtain an instance of T from a WMI partial path.
        /// </summary>
        /// <param name="partialPath">The partial path to the WMI Managed Object Instance.</param>
        /// <returns>An instance of T that represents the Managed Object Instance indicated by path, or if path is null 
        /// or invalid, then a new transient instance of T.</returns>
        /// <exception cref="ArgumentException">Thrown when the path is detected to be a partial path, and a full path is
        /// not automatically identifiable.</exception>
        public static T FromWMIPartialPath(string partialPath)
        {
            T retVal = null;

            // The scope is read through reflection on the static WMIClassScope property of T.
            string propertyName = retVal.GetMemberName<T, string>((o) => WMIClassScope);
            string wmiClassScope = (string)typeof(T).InvokeMember(propertyName, System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, null, null, null);

            // Example: with scope \\.\root\cimv2, T for WMI class Foo and partialPath Handle="4", this
            // gives \\.\root\cimv2:Foo.CreationClassName="Foo",Handle="4". The class part uses the
            // WMI class name of T.
            string wmiClassName = new T().WMIClassName;
            string fullPath = string.Format(@"{0}:{1}.CreationClassName=""{1}"",{2}", wmiClassScope, wmiClassName, partialPath);

            retVal = FromWMIPath(fullPath);

            return retVal;
        }

        /// <summary>
        /// Obtain an instance of T from an Embedded instance as produced by the ToString() method.
        /// </summary>
        /// <param name="embeddedInstance"></param>
        /// <returns></returns>
        public static T FromEmbeddedInstance(string embeddedInstance)
        {
            T retVal = null;

            var properties = GetEmbeddedInstanceProperties(embeddedInstance);
            string className = "";
            #region Fetch ClassName from properties
            // The class name goes into the dictionary only as a marker. It is removed so it is not
            // written back as a WMI property.
            if (properties.ContainsKey(ClassNamePropertyName))
            {
                className = properties[ClassNamePropertyName] as string;
                properties.Remove(ClassNamePropertyName);
            }
            #endregion

            #region Check wmi class name to T
            // If parsing failed, className stays "" and this throws the mismatch exception.
            if ((className == new T().WMIClassName)) 
            {
                // The properties are copied onto a new, unsaved instance, so the result is a copy,
                // not a binding to an existing object.
                retVal = NewInstance();
                foreach (string key in properties.Keys)
                {
                    retVal.WMIObject[key] = properties[key];
                }
            }
            else
            {
                throw new ArgumentException("Mismatching WMI class", "embeddedInstance");
            }
            #endregion

            return retVal;
        }
        #endregion

        #region Helper Methods (instance)
        private ManagementObject GetWMIObject()
        {
            ManagementObject retVal = null;
            // Lazy fallback for WMIObject. The collection is disposed, but the chosen object is
            // kept.
            using (ManagementObjectCollection returnPackages =
                   IO.WMIHelper.GetWMIClassInstances(WMIDynamicObject<T>._wmiScope, _wmiClassName))
            {
                try
                {
                    // First() throws when the class has no instances. The failure is logged under
                    // the scope and class, then rethrown.
                    retVal = returnPackages.Cast<ManagementObject>().First();
                }
                catch (Exception ex)
                {
                    Logging.EventLog.AlternateLog(string.Format("WMIDynamicObject-{0}-{1}",
                        WMIDynamicObject<T>._wmiScope, _wmiClassName), ex.ToStringEx());
                    throw;
                }
            }
            return retVal;
        }
        #endregion
        #region Helper Methods (static)
        private static IList<T> GetInstances()
        {
            List<T> retVal = new List<T>(); ;
            T dynObj;
            // This throwaway instance exists only to read the scope and class name for T.
            dynObj = new T();
            using (ManagementObjectCollection returnPackages =
                   IO.WMIHelper.GetWMIClassInstances(dynObj.WMIScope, dynObj.WMIClassName))
            {
                // Each call runs a new query and builds new wrappers. The caller owns them and
                // should dispose them.
                foreach (ManagementObject retPackage in returnPackages)
                {
                    // get next object
                    dynObj = new T();
                    dynObj.WMIObject = retPackage;
                    retVal.Add(dynObj);
                }
            }
            return retVal;
            
        }

        private void LogManagementException(Exception e)
        {
            EventLog.LogError(ErrorLevel.Error,
                StringHelper.FormatWith("WMIDynamicObject<{0}>", ClassName), "", "", e);
            while (e != null)
            {
                if (e is ManagementException)
                {
                    var mex = (ManagementException)e;
                    if (mex.Data != null)
                    {
                        foreach (var key in mex.Data.Keys)
                        {
                            
                        }
                    }
                }
                e = e.InnerException;
            }
        }
        #endregion

        #region Embedded Instance parsing
        /// <summary>
        /// Parses the CIM XML form produced by ToString(). Any parse failure is logged, and
        /// whatever was collected before the failure is returned, possibly an empty dictionary.
        /// </summary>
        private static IDictionary<string, object> GetEmbeddedInstanceProperties(string embeddedInstance)
        {
            Dictionary<string, object> retVal = new Dictionary<string, object>();

            try
            {
                // embedded instances do not maintain a representation of the classname, 
                // which is required for merging embedded instance properties into Win32_ProcessStartup
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(embeddedInstance);
                // Throws when there is no INSTANCE root with a CLASSNAME. The catch below turns
                // that into a logged empty result.
                System.Xml.XmlNode classNameNode = doc.SelectSingleNode(@"INSTANCE/@CLASSNAME");
                retVal[ClassNamePropertyName] = classNameNode.Value;
                // //PROPERTY matches only scalar properties. PROPERTY.ARRAY is a different element
                // name and is handled by the second loop.
                System.Xml.XmlNodeList propertyNodes = doc.SelectNodes(@"//PROPERTY");
                System.Xml.XmlNodeList arrayNodes;
                for (int i = 0; i < propertyNodes.Count; i++)
                {
                    var propertyNode = propertyNodes[i];
                    var propertyName = propertyNode.Attributes["NAME"].Value;
                    var propertyType = propertyNode.Attributes["TYPE"].Value;
                    var value = propertyNode.ChildNodes.Cast<System.Xml.XmlNode>().FirstOrDefault(node => node.Name == "VALUE");
                    // A property with no VALUE child becomes empty text, which converts to null.
                    var valueText = value != null ? value.InnerText : string.Empty;
                    var retValue = GetCIMPropertyValue(propertyType, valueText);
                    retVal[propertyName] = retValue;
                }

                arrayNodes = doc.SelectNodes(@"//PROPERTY.ARRAY");
                for (int i = 0; i < arrayNodes.Count; i++)
                {
                    var propertyNode = arrayNodes[i];
                    var propertyName = propertyNode.Attributes["NAME"].Value;
                    var propertyType = propertyNode.Attributes["TYPE"].Value;
                    var valueNodes = propertyNode.SelectNodes(@".//VALUE");
                    var retValue = GetCIMArrayPropertyValue(propertyType, valueNodes);
                    retVal[propertyName] = retValue;
                }
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.Error, 
                    StringHelper.FormatWith("WMIDynamicObject<{0}>", ClassName), "", 
                    "Failed getting embedded instance properties.",
                    e, embeddedInstance);
            }


            return retVal;
        }
        #region Internal XML Parsing helper methods
        /// <summary>
        /// Converts the text of a CIM property value into the value of its CIM type.
        /// </summary>
        /// <param name="propertyType"></param>
        /// <param name="propertyValue"></param>
        /// <returns></returns>
        private static object GetCIMPropertyValue(string propertyType, string propertyValue)
        {
            object retVal = null;

            if (!StringHelper.IsNullOrWhiteSpace(propertyValue))
            {
                switch (propertyType)
                {
                    case "uint8":
                        {
                            retVal = Convert.ToByte(propertyValue);
                            break;
                        }
                    case "sint8":
                        {
                            retVal = Convert.ToSByte(propertyValue);
                            break;
                        }
                    case "uint16":
                        {
                            retVal = Convert.ToUInt16(propertyValue);
                            break;
                        }
                    case "sint16":
                        {
                            retVal = Convert.ToInt16(propertyValue);
                            break;
                        }
                    case "uint32":
                        {
                            retVal = Convert.ToUInt32(propertyValue);
                            break;
                        }
                    case "sint32":
                        {
                            retVal = Convert.ToInt32(propertyValue);
                            break;
                        }
                    case "uint64":
                        {
                            retVal = Convert.ToUInt64(propertyValue);
                            break;
                        }
                    case "sint64":
                        {
                            retVal = Convert.ToInt64(propertyValue);
                            break;
                        }
                    case "boolean":
                        {
                            // Lowercased before converting.
                            retVal = Convert.ToBoolean(propertyValue.ToLower());
                            break;
                        }
                    case "string":
                        {
                            retVal = propertyValue;
                            break;
                        }
                    case "char16":
                        {
                            retVal = Convert.ToChar(propertyValue);
                            break;
                        }
                    case "datetime":
                        {
                            // Expects the DMTF datetime text that WMI uses, such as
                            // 20240101120000.000000+000.
                            retVal = ManagementDateTimeConverter.ToDateTime(propertyValue);
                            break;
                        }
                    case "real32":
                        {
                            retVal = Convert.ToSingle(propertyValue, System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        }
                    case "real64":
                        {
                            retVal = Convert.ToDouble(propertyValue, System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        }
                    default:
                        {
                            retVal = string.Empty;
                            break;
                        }
                }// end switch
            }// propertyValue was ! null, empty or whitespace

            return retVal;
        }

        #region Array Methods
        /// <summary>
        /// Each element is converted with the same rules as a scalar value. A null node list gives
        /// null.
        /// </summary>
        private static object[] GetCIMArrayPropertyValue(string propertyValueType, System.Xml.XmlNodeList valueNodes)
        {
            object[] retVal = null;
            if (valueNodes == null)
            {
                return null;
            }
            Type arrayElementType = null;
            switch (propertyValueType)
            {
                case "uint8":
                    {
                        arrayElementType = typeof(byte);
                        break;
                    }
                case "sint8":
                    {
                        arrayElementType = typeof(sbyte);
                        break;
                    }
                case "uint16":
                    {
                        arrayElementType = typeof(ushort);
                        break;
                    }
                case "sint16":
                    {
                        arrayElementType = typeof(short);
                        break;
                    }
                case "uint32":
                    {
                        arrayElementType = typeof(uint);
                        break;
                    }
                case "sint32":
                    {
                        arrayElementType = typeof(int);
                        break;
                    }
                case "uint64":
                    {
                        arrayElementType = typeof(ulong);
                        break;
                    }
                case "sint64":
                    {
                        arrayElementType = typeof(long);
                        break;
                    }
                case "boolean":
                    {
                        arrayElementType = typeof(bool);
                        break;
                    }
                case "string":
                    {
                        arrayElementType = typeof(string);
                        break;
                    }
                case "char16":
                    {
                        arrayElementType = typeof(char);
                        break;
                    }
                case "datetime":
                    {
                        arrayElementType = typeof(DateTime);
                        break;
                    }
                case "real32":
                    {
                        arrayElementType = typeof(float);
                        break;
                    }
                case "real64":
                    {
                        arrayElementType = typeof(double);
                        break;
                    }
                default:
                    {
                        arrayElementType = typeof(string);
                        break;
                    }
            }// end switch
            retVal = arrayElementType.IsValueType ? new object[valueNodes.Count] : Array.CreateInstance(arrayElementType, valueNodes.Count) as object[];
            for (var i = 0; i < valueNodes.Count; i++)
            {
                string valueText = valueNodes[i].InnerText;
                var retValue = GetCIMPropertyValue(propertyValueType, valueText);
                retVal[i] = retValue;
            }

            return retVal;
        }
        #endregion
        #endregion
        #endregion

        #region Helper Methods (protected)
        /// <summary>
        /// inParams must not be null. Every key must be an in-parameter of the method, or the
        /// indexer throws. The method's ReturnValue is returned.
        /// </summary>
        protected object Invoke(string methodName, IDictionary<string, object> inParams)
        {
            object retVal = null;


            ManagementBaseObject inManagementBaseObject = null;
            ManagementBaseObject resManagementBaseObject = null;

            try
            {

                inManagementBaseObject = WMIObject.GetMethodParameters(methodName);
                // Add input parameters.

                // For various types, and out parameters
                foreach (var item in inParams)
                {
                    inManagementBaseObject[item.Key] = inParams[item.Key];
                }

                // Execute Method			
                resManagementBaseObject = WMIObject.InvokeMethod(methodName, inManagementBaseObject, null);

                retVal = resManagementBaseObject[WMIDynamicObject<T>._returnValueParameterName];
            }
            finally
            {
                // using blocks with empty bodies dispose both parameter objects even when the
                // invoke throws. Null is allowed.
                using (inManagementBaseObject)
                { }
                using (resManagementBaseObject)
                { }
            }

            return retVal;
        }

        protected V GetPropertyValue<V>(string propertyName)
        {
            #region ensure _wmiObject
            if (_wmiObject == null)
            {
                throw new InvalidOperationException(
                    "The underlying WMI object must be set before its properties can be accessed.");
            }
            #endregion

            #region Fix propertyName
            V retVal = default(V);
            // Accessor-style names such as get_Name are stripped to Name, but only when the full
            // name is not itself a real property.
            if (!WMIDynamicObject<T>._propertyNames.Contains(propertyName))
            {
                if (propertyName.StartsWith("get_", StringComparison.InvariantCultureIgnoreCase) ||
                    propertyName.StartsWith("set_", StringComparison.InvariantCultureIgnoreCase))
                {
                    propertyName = propertyName.Substring(4);
                }
            }
            #endregion

            if (WMIDynamicObject<T>._propertyNames.Contains(propertyName))
            {
                object propertyValue = WMIObject[propertyName];
                if (propertyValue != null)
                {
                    // No conversion is done. The stored value must already be of type V, so a
                    // uint32 property must be read as uint, not int.
                    if (propertyValue is V)
                    {
                        try
                        {
                            retVal = (V)propertyValue;
                        }
                        catch (Exception ex)
                        {
                            throw new MemberAccessException(StringHelper.FormatWith(
                                "Cannot get the value of {0}", propertyName), ex);
                        }
                    }
                    else
                    {
                        throw new MemberAccessException(StringHelper.FormatWith(
                            "WMI object's property type for {0} doesn't match the requested value type.", propertyName));
                    }
                }
                else 
                {
                    // Null is returned only for reference or nullable targets.
                    if (typeof(System.ValueType).IsAssignableFrom(typeof(V)) && Nullable.GetUnderlyingType(typeof(V)) == null)
                    {
                        throw new MemberAccessException(StringHelper.FormatWith(
                            "The value of a value type property {0} is null.", propertyName));
                    }
                }
            }
            else
            {
                throw new ArgumentException("The WMI object ", "propertyName");
            }

            return retVal;
        }

        /// <summary>
        /// Any failure, including an unknown name or a type mismatch, returns defaultValue instead.
        /// </summary>
        protected V GetPropertyValue<V>(string propertyName, V defaultValue)
        {
            V retVal = defaultValue;
            try
            {
                retVal = GetPropertyValue<V>(propertyName);
            }
            catch
            {
            }
            return retVal;
        }

        protected virtual void SetWMIObject(ManagementObject wmiObject)
        {
            _wmiObject = wmiObject;
            if (StringHelper.IsNullOrWhiteSpace(_wmiClassName))
            {
                _wmiClassName = _wmiObject?.ClassPath?.ClassName;
            }

            // Double-checked lock so that only the first assignment for T fills the name cache.
            // Assigning null leaves the cache empty.
            if (WMIDynamicObject<T>._propertyNames.Count == 0 &&
                this._wmiObject != null)
            {
                lock (WMIDynamicObject<T>._propertyNamesLock)
                {
                    if (WMIDynamicObject<T>._propertyNames.Count == 0)
                    {
                        WMIDynamicObject<T>._propertyNames.AddRange(this._wmiObject.Properties.Cast<System.Management.PropertyData>().Select(pd => pd.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Interlocked.Exchange hands the object to exactly one caller, so repeated or concurrent
        /// Dispose calls release it only once. On the finalizer path the reference is only cleared,
        /// because the ManagementObject may already be finalized.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // If you need thread safety, use a lock around these  
            // operations, as well as in your methods that use the resource. 
            if (_wmiObject != null)
            {
                var tmpWmiObject = System.Threading.Interlocked.Exchange(ref _wmiObject, null);

                if (disposing)
                {
                    // Dispose of any managed objects.
                    using (tmpWmiObject)
                    { }
                    // Since we don't have any other managed objects we don't
                    // need the dispose(true).

                    // Suppress finalization.
                    GC.SuppressFinalize(this);
                }
                
            }
            // If the finalizer has a chance to run, it should do nothing.
            return;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// The Type Name of the Current instance of the dynamic object.  This is generally not used, and is 
        /// only present to allow for the configuration of multiple scenarios where it might be used within the 
        /// derived constructor.
        /// </summary>
        public string WMIClassName
        {
            get
            {
                return _wmiClassName;
            }
            protected set
            {
                _wmiClassName = value;
            }
        }

        /// <summary>
        /// This is always the C# name of T, which may differ from WMIClassName when a constructor
        /// passes a different name.
        /// </summary>
        public static string ClassName
        {
            get
            {
                Type t = typeof(T);
                return t.Name;
            }
        }

        /// <summary>
        /// The WMI Scope here is specific to each class that derived from WMIDynamicObject.  If not set in the constructor, the WMI scope is already set to this property.
        /// </summary>
        public string WMIScope
        {
            // This is the static scope for T, shared by all its instances.
            get
            {
                return _wmiScope;
            }
            protected set
            {
                _wmiScope = value;
            }
        }

        /// <summary>The WMIClassScope Assume that WMI Scope is _wmiScope</summary>
        public static string WMIClassScope { get { return WMIDynamicObject<T>._wmiScope; } protected set { _wmiScope = value; } }

        /// <summary>
        /// If no object was assigned, the first read loads the first instance of the class and
        /// caches it. The read can throw when none exist.
        /// </summary>
        public ManagementObject WMIObject
        {
            get
            {
                if (_wmiObject == null)
                {
                    SetWMIObject(GetWMIObject());
                }
                return _wmiObject;
            }
            private set
            {
                SetWMIObject(value);
            }
        }

        #region Dynamic Accessor
        protected dynamic _this;
        /// <summary>
        /// iconvertible to a strongly typed dynamic object
        /// </summary>
        public dynamic Dynamic
        {
            // Returns this object as dynamic, so WMI members can be called on it directly.
            get
            {
                return _this;
            }
        }
        #endregion
        #endregion

        #region Instance
        /// <summary>
        /// Turns the null that Instance returns on failure into a ManagementException.
        /// </summary>
        public static T InstanceThrows
        {
            get
            {
                var retVal = WMIDynamicObject<T>.Instance;
                if (retVal == null)
                {
                    throw new ManagementException($"{typeof(T).Name} is not available");
                }
                return retVal;
            }
        }

        public static T Instance
        {
            get
            {
                // Double-checked lock. When no instance exists the WMI object is set to null. On
                // an error the exception is logged, _instance stays null, and the next call tries
                // again.
                if (WMIDynamicObject<T>._instance == null)
                {
                    lock (WMIDynamicObject<T>._singletonLock)
                    {
                        
                        if (WMIDynamicObject<T>._instance == null)
                        {
                            T instance = null;
                            try
                            {
                                instance = new T();
                                instance.WMIObject = IO.WMIHelper.GetWMIClassInstances(instance.WMIScope, instance.WMIClassName).Cast<ManagementObject>().FirstOrDefault();
                                WMIDynamicObject<T>._instance = instance;
                            }
                            catch (Exception initEx)
                            {
                                try
                                {
                                    if (instance != null)
                                    {
                                        instance.Dispose();
                                        instance = null;
                                    }
                                }
                                catch (Exception disposeEx)
                                {
                                    Logging.EventLog.LogError(ErrorLevel.Error,
                                        StringHelper.FormatWith("WMIDynamicObject<{0}>", ClassName), "", 
                                        "Failed disposing Instance", disposeEx);
                                }
                                finally
                                {
                                    Logging.EventLog.LogError(ErrorLevel.Error,
                                        StringHelper.FormatWith("WMIDynamicObject<{0}>", ClassName), "",
                                        "Failed initializing Instance", initEx);
                                }
                            }
                        }
                    }
                }
                return WMIDynamicObject<T>._instance;
            }
        }
        #endregion

        #region Instances
        public static IList<T> Instances
        {
            get
            {
                return GetInstances();
            }
        }

        /// <summary>
        /// The WMIInstances property gets this WMIDynamicObject's underlying WMI Class's instances' ManagementObject 
        /// objects.
        /// </summary>
        public IEnumerable<ManagementObject> WMIInstances
        {
            get
            {
                // Each enumeration creates fresh wrappers through Instances and yields only their
                // ManagementObjects.
                foreach (var item in Instances)
                {
                    yield return item.WMIObject;
                }
            }
        }
        #endregion

        #region Overriding DynamicObject methods
        #region Members and Methods (Invoke and Access)
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            bool retVal = true;

            result = null;
            WMIDynamicInvocationResult invocationResult = null;
            IList<CSharpArgumentInfo> argumentInfo = null;
            IList<System.Type> typeArguments = null;
            var argList = new Dictionary<CSharpArgumentInfo, object>();
            string methodName;
            ManagementBaseObject inParams, outParams;

            // Get the ArgumentInfo List for output/ref parameter processing
            try
            {
                // The argument info comes from the C# binder's interface through reflection. If
                // that fails it is logged and the call continues with no out or ref tracking.
                var invokeBinder = binder.GetType().
                    GetInterface("Microsoft.CSharp.RuntimeBinder.ICSharpInvokeOrInvokeMemberBinder");
                argumentInfo = invokeBinder.GetProperty("ArgumentInfo").GetValue(binder, null) as IList<CSharpArgumentInfo>;
                typeArguments = invokeBinder.GetProperty("TypeArguments").GetValue(binder, null) as IList<Type>;
                foreach (var argInfo in argumentInfo)
                {
                    argList[argInfo] = null;
                }
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.Error, 
                    StringHelper.FormatWith("WMIDynamicObject<{0}>", ClassName), "",
                    "Failed processing ICSharpInvokeOrInvokeMemberBinder", e);
                // nop
            }

            methodName = binder.Name;

            // Null out these parameters that will be used here because of 'using (System.Management.ManagementBaseObject...)'
            inParams = null;
            outParams = null;

            try
            {
                // Returning false makes the runtime binder report the member as missing.
                if (methodName.StartsWith(_wmiMethodPrefix))
                {
                    methodName = methodName.Substring(_wmiMethodPrefix.Length);
                }
                else
                {
                    retVal = false;
                }

                invocationResult = new WMIDynamicInvocationResult(argList, null);
                if (retVal)
                {
                    // Get the default input parameters collection
                    inParams = WMIObject.GetMethodParameters(methodName);
                    if (inParams != null)
                    {

                        // For various types, and out parameters
                        foreach (var property in inParams.Properties)
                        {
                            string propertyName = property.Name;
                            // Only arguments passed by name reach WMI. ArgumentNames covers the
                            // trailing arguments, so its position is offset into args.
                            var idx = binder.CallInfo.ArgumentNames.IndexOf(propertyName);
                            if (idx >= 0) idx += binder.CallInfo.ArgumentCount - binder.CallInfo.ArgumentNames.Count;
                            if (idx >= 0 && idx < binder.CallInfo.ArgumentCount)
                            {
                                inParams[propertyName] = args[idx];
                                if (invocationResult.RefArguments.ContainsKey(propertyName))
                                {
                                    invocationResult.RefArguments[propertyName] = args[idx];
                                }
                            }
                        }
                    }

                    // Execute Method with collected known input parameters.
                    outParams = WMIObject.InvokeMethod(methodName, inParams, null);
                    // For each property: name-value pair in outParams
                    foreach (var outParam in outParams.Properties)
                    {
                        string paramName = outParam.Name;
                        if (paramName == WMIDynamicObject<T>._returnValueParameterName)
                        {
                            // if the output parameter is the "ReturnValue" 
                            // then as per C# convention save it as the result
                            invocationResult.Result = outParam.Value;
                        }
                        else
                        {
                            if (invocationResult.OutArguments.ContainsKey(paramName))
                            {
                                invocationResult.OutArguments[paramName] = outParam.Value;
                            }
                            if (invocationResult.RefArguments.ContainsKey(paramName))
                            {
                                invocationResult.RefArguments[paramName] = outParam.Value;
                            }
                        }
                    }


                    // Callers receive the whole WMIDynamicInvocationResult when out or ref values
                    // exist, and otherwise only the ReturnValue.
                    if (invocationResult.OutArguments.Any() || invocationResult.RefArguments.Any())
                    {
                        result = invocationResult;

                    }
                    else
                    {
                        result = invocationResult.Result;
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Error,
                    "TryInvokeMember", "", StringHelper.FormatWith("WMIDynamicObject<{0}>.{1}", ClassName, methodName), ex);
                LogManagementException(ex);
                throw;
            }
            finally
            {
                // Disposes both parameter objects whether or not the call succeeded.
                using (inParams)
                { }
                using (outParams)
                { }
            }
            return retVal;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            bool retVal = true;
            result = null;
            string memberName = binder.Name;
            // Reads of names without the WMI_ prefix fail so that the binder reports them as
            // missing. For example, WMI_Name reads the Name property.
            if (memberName.StartsWith(_wmiMethodPrefix))
            {
                memberName = memberName.Substring(_wmiMethodPrefix.Length);
            }
            else
            {
                retVal = false;
            }

            if (retVal)
            {
                result = WMIObject[memberName];
            }

            return retVal;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            bool retVal = false;
            string memberName = binder.Name;
            // Writes change only the local copy. The object must be put for the change to reach
            // WMI.
            if (memberName.StartsWith(_wmiMethodPrefix))
            {
                memberName = memberName.Substring(_wmiMethodPrefix.Length);
                WMIObject[memberName] = value;
                retVal = true;
            }
            return retVal;
        }
        #endregion
        #endregion

        #region Object.ToString() overrides
        /// <summary>
        /// Uses the CIM DTD 2.0 XML form, which FromEmbeddedInstance can read back.
        /// </summary>
        public override string ToString()
        {
            return ToString(TextFormat.CimDtd20);
        }

        public virtual string ToString(TextFormat format)
        {
            // Reading WMIObject may first load the first instance of the class.
            if (WMIObject != null)
            {
                return WMIObject.GetText(format);
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion

        #region IDisposable Methods
        // Implement IDisposable.
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }

}
