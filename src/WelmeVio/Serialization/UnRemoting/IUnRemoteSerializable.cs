/*
 * State is copied out as parallel arrays of member names and values and set back from member infos
 * paired with values.
 */
using System;
using System.Reflection;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Threading;
using WelmeVio.MSPProxy;
using WelmeVio.Runtime.Remoting.Lifetime;


namespace WelmeVio.Serialization.UnRemoting {
/// <summary>
/// Anything that must be unremoted from a MarshalByRefObject to just straightforward data on the current app domain must
/// implement this interface.
/// </summary>
/// <remarks>This was originally defined in the remoting namespace (and still resides in that dll) mainly for backward compatibility</remarks>
public interface IUnRemoteSerializable {
	void GetObjectData(out string[] members, out object[] data);
	/// <summary>
	/// GetObjectData yields names as strings while this takes MemberInfo objects, so a caller must
	/// resolve each name to a member in between.
	/// </summary>
	void SetObjectData(System.Reflection.MemberInfo[] members, object[] data);
}
}
