/*
 * Kinds of service request, currently only a liveness check.
 */
using System;

namespace WelmeVio.PrineRex.Services
{
	[Serializable]
	public enum PrineRexServiceRequestType
	{
		CheckIsAlive
	}
}
