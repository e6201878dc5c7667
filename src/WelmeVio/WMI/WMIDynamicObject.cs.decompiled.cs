/*
 * Holds the outcome of a dynamic call: the return value plus name-keyed slots for ref and out
 * arguments. The constructor reads the argument descriptors once and seeds each slot with null.
 * The result can be replaced later from inside the assembly, and the two slot dictionaries are the
 * same instances the properties expose.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using WelmeVio.Text;
using WelmeVio.WMI;
using Microsoft.CSharp.RuntimeBinder;

namespace WelmeVio.WMI
{
    public class WMIDynamicInvocationResult
    {
        private IDictionary<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo, object> _arguments;
        private object _result;
        private Dictionary<string, object> _refArguments;
        private Dictionary<string, object> _outArguments;
        public WMIDynamicInvocationResult(IDictionary<Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo, object> arguments, object result)
        {
            _arguments = arguments;
            _result = result;
            _refArguments = new Dictionary<string, object>();
            _outArguments = new Dictionary<string, object>();

            // A null argument map leaves both dictionaries empty instead of failing.
            if (_arguments != null)
            {
                // An argument flagged both by-ref and out lands in both dictionaries, and a
                // repeated name just reassigns the same null entry.
                foreach (CSharpArgumentInfo arg in _arguments.Keys)
                {
                    // Arguments whose name is null, empty or whitespace are skipped, since there
                    // is no key to store them under.
                    if (CSharpArgumentInfoAccessor.IsByRef(arg) && !StringHelper.IsNullOrWhiteSpace(CSharpArgumentInfoAccessor.Name(arg)))
                    {
                        _refArguments[CSharpArgumentInfoAccessor.Name(arg)] = null;
                    }
                    if (CSharpArgumentInfoAccessor.IsOut(arg) && !StringHelper.IsNullOrWhiteSpace(CSharpArgumentInfoAccessor.Name(arg)))
                    {
                        _outArguments[CSharpArgumentInfoAccessor.Name(arg)] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so values written into it are visible to
        /// every holder of this result.
        /// </summary>
        public IDictionary<string, object> RefArguments
        {
            get
            {
                return _refArguments;
            }
        }

        public IDictionary<string, object> OutArguments
        {
            get
            {
                return _outArguments;
            }
        }

        public object Result
        {
            get
            {
                return _result;
            }
            // Only code in the same assembly can replace the result after construction.
            internal set
            {
                _result = value;
            }
        }
    }
}
