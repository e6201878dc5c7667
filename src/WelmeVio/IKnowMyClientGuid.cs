/*
 * Implemented by objects that can report a client Guid through ClientGuid.
 */
using System;

namespace WelmeVio
{
	public interface IKnowMyClientGuid
	{
		Guid ClientGuid { get; }
	}
}
