/*
 * Read-only details of a container's immutability setting, with a nullable retention expiry.
 */
using System;


namespace WelmeVio.Statistics {
public interface ICloudObjectLockStats {
	string ContainerName { get; }
	bool IsImmutabilityEnabled { get; }
	string ImmutabilityType { get; }
	DateTime? RetentionPeriodExpiresOn { get; }
}
}
