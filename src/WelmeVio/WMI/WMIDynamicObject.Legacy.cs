/*
 * Exposes a single WMI instance as a dynamic object. Member names that start with "WMI_" lose that
 * prefix and are routed either to a property read (TryGetMember) or to a method call
 * (TryInvokeMember), and subclasses can call Invoke with a parameter dictionary. The constructors
 * store the scope and class name. The first use of any of these paths fetches and caches the first
 * instance of that class in the scope, and every later call reuses it. Names without the prefix
 * are declined, so the dynamic binder reports them as missing.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Management;
using WelmeVio.IO;
using WelmeVio.Text;

namespace WelmeVio.WMI
{
    /// <summary>
    /// This class represents a dynamic object for accessing WMI Mangement data.
    /// </summary>
    public abstract class WMIDynamicObject  : DynamicObject
    {

        #region Private local variables

	    /// <summary>
	    /// Cached instance, filled lazily by WMIObject; it stays null until the first WMI member
	    /// access or Invoke call.
	    /// </summary>
	    private ManagementObject _wmiObject = null;

	    /// <summary>
	    /// "\\.\root\cimv2"
	    /// </summary>
	    private string _wmiScope = @"\\.\root\cimv2";

	    private string _wmiClassName = String.Empty;

        #endregion


        #region Private static members

	    /// <summary>
	    /// "WMI_"
	    /// </summary>
	    private static string _wmiMethodPrefix = "WMI_";

	    /// <summary>
	    /// "ReturnValue"
	    /// </summary>
	    private static string _returnValueParameterName = "ReturnValue";

        #endregion


        #region Constructors

	    /// <summary>
	    /// Default constructor
	    /// </summary>
	    /// <param name="WMIClassName">WMI Class name &lt;i&gt;e.g. "Win32_Process" or "Win32_BaseBoard&lt;/i&gt;</param>
	    protected WMIDynamicObject(string WMIClassName)
        {
            if (StringHelper.IsNullOrWhiteSpace(WMIClassName))
            {
                throw new ArgumentException("Cannot be null, empty or white space", "WMIClassName");
            }
            _wmiClassName = WMIClassName;
        }
	
	    /// <summary>
	    /// Default constructor
	    /// </summary>
	    /// <param name="WMIScope">WMI WMI Scope &lt;i&gt;e.g. "\\.\root\cimv2"&lt;/i&gt;</param>
	    /// <param name="WMIClassName">WMI Class name &lt;i&gt;e.g. "Win32_Process" or "Win32_BaseBoard&lt;/i&gt;</param>
	    protected WMIDynamicObject(string WMIScope,string WMIClassName) : this(WMIClassName)
        {
            // This check runs after the chained constructor, so an invalid class name is reported
            // before an invalid scope.
            if (StringHelper.IsNullOrWhiteSpace(WMIScope))
            {
                throw new ArgumentException("Cannot be null, empty or white space", "WMIScope");
            }
            _wmiScope = WMIScope;
        }

        #endregion

        #region Properties

        private ManagementObject WMIObject
        {
            get
            {
                // The lookup happens once per object, and later accesses return the same
                // ManagementObject.
                if (_wmiObject == null)
                {
                    _wmiObject = GetWMIObject();
                }
                return _wmiObject;
            }
        }

        #endregion


        #region Private helper routines


	    private ManagementObject GetWMIObject()
        {
            ManagementObject _wmiObject = null;
            using (ManagementObjectCollection _objects = WMIHelper.GetWMIClassInstances(_wmiScope, _wmiClassName))
            {
                // Only the first instance is kept, so for classes with several instances the
                // choice depends on the order the collection yields. An empty collection makes
                // First throw InvalidOperationException.
                _wmiObject = _objects.Cast<ManagementObject>().First();
            }
            return _wmiObject;
        }

	    private void LogManagementException(Exception e)
        {
            while (e != null)
            {
                if (e is ManagementException)
                {
                    ManagementException _m = (ManagementException)e;
                    if (_m.Data != null)
                    {
                        foreach (object key in _m.Data.Keys)
                        {
                        }
                    }
                }
                e = e.InnerException;
            }
        }

        #endregion

        #region Protected helper routines

	    /// <summary>
	    /// Invokes a WMI method on the object and returns its return value.
	    /// </summary>
	    /// <param name="methodName">WMI method name.</param>
	    /// <param name="inParams">Input parameters by name.</param>
	    /// <returns>The method's "ReturnValue" output.</returns>
	    protected object Invoke(string methodName,IDictionary<string,object> inParams)
        {
            object _result = null;
            // Starts from the method's parameter object, so each dictionary key is set as a named
            // input property on it.
            ManagementBaseObject _inParams = WMIObject.GetMethodParameters(methodName);
            foreach (KeyValuePair<string,object> _kv in inParams)
            {
                _inParams[_kv.Key] = _kv.Value;
            }
            ManagementBaseObject _outParams = WMIObject.InvokeMethod(methodName, _inParams, null);
            // Only the "ReturnValue" output is returned, and any other output parameters are
            // dropped.
            _result = _outParams[_returnValueParameterName];
            return _result;
        }


        #endregion

        #region DynamicObject Overrrides

	    public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {

            bool _success = true;
            result = null;

            String _methodName = binder.Name;
            // For example, "WMI_Terminate" becomes the WMI method "Terminate". Any other name
            // returns false, so the binder treats the member as not found.
            if (_methodName.StartsWith(_wmiMethodPrefix))
            {
                _methodName = _methodName.Substring(_wmiMethodPrefix.Length);
            }
            else
            {
                _success = false;
            }

            if (_success)
            {
                ManagementBaseObject _inParams = WMIObject.GetMethodParameters(_methodName);
                if (_inParams != null)
                {
                    foreach (PropertyData _p in _inParams.Properties)
                    {
                        string _name = _p.Name;
                        // ArgumentNames lists only the trailing named arguments, so a position in
                        // that list is shifted by the count of positional arguments ahead of them.
                        // For example, a call with three arguments whose last one is named
                        // "Reason" gives ArgumentNames ["Reason"], so index 0 + (3 - 1) = 2, which
                        // selects args[2].
                        int index = binder.CallInfo.ArgumentNames.IndexOf(_name);
                        if (index >= 0) index += binder.CallInfo.ArgumentCount - binder.CallInfo.ArgumentNames.Count;
                        // Only named arguments whose names match a parameter are copied.
                        // Positional arguments and unmatched parameters leave the values
                        // GetMethodParameters supplied.
                        if (index >= 0 && index < binder.CallInfo.ArgumentCount)
                        {
                            _inParams[_name] = args[index];
                        }
                    }

                }
                // When GetMethodParameters gave null, null is passed as the inputs.
                ManagementBaseObject _outParams = WMIObject.InvokeMethod(_methodName, _inParams, null);
                result = _outParams[_returnValueParameterName];
            }

            return _success;
        }

	    public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            bool _success = true;
            result = null;

            String _methodName = binder.Name;
            if (_methodName.StartsWith(_wmiMethodPrefix))
            {
                _methodName = _methodName.Substring(_wmiMethodPrefix.Length);
            }
            else
            {
                _success = false;
            }

            if (_success)
            {
                // For example, "WMI_Name" reads the instance property "Name" through the indexer.
                result = WMIObject[_methodName];
            }

            return _success;
        }

        #endregion

    }
}
