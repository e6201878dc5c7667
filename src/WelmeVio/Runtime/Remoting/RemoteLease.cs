/*
 * Declares the types the remoting layer passes around: handlers for identity, lease, sponsorship
 * and TCP authorization events, calls taking an object array and returning an object, a
 * bool-returning recovery check, and a server health diagnosis.
 */
using System;
using System.Runtime.Remoting.Lifetime;


namespace WelmeVio.Runtime.Remoting {
public delegate void IdentityEventHandler(object sender, IdentityEventArgs args);
public delegate object RemotingCall(object[] inputData);
public delegate object RemotingCallWithOutput(object[] inputData, out object[] outputData);
public delegate bool RemotingRecoveryMethodEventHandler(bool checkIsAlive);
[WelmeVio.Globalization.LocalizedSetting]
public enum RemotingServerDiagnosis { 
	/// <summary>
	/// StartingUpOrCorrupt is 0, so an unset diagnosis reads as that state rather than OK, which is
	/// 3.
	/// </summary>
	StartingUpOrCorrupt, ShuttingDown, ShutdownOrCommsProblem, OK
}
public delegate void TcpRemotingAuthorizerEventHandler(object sender, TcpRemotingAuthorizerEventArgs args);
}


namespace WelmeVio.Runtime.Remoting.Lifetime {
public interface IRequestSponsorship {
	event SponsorshipRequestEventHandler SponsorshipRequest;
	MarshalByRefObject[] GetSponseesToUnregister();
}
public delegate void LeaseEventHandler(object sender, LeaseEventArgs args);
public delegate void SponsorshipRequestEventHandler(object sender, SponsorshipRequestEventArgs args);
}
