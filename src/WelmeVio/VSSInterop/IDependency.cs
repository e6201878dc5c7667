/*
 * Read-only contract exposing a writer Guid, logical path and component name.
 */
using System;

namespace WelmeVio.VSSInterop
{
	public interface IDependency
	{
		Guid WriterId { get; }
		string LogicalPath { get; }
		string ComponentName { get; }
	}
}
