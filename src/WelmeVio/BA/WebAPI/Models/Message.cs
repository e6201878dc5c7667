/*
 * Generic envelope holding a message type, a typed payload and a source.
 */
using System;

namespace WelmeVio.BA.WebAPI.Models
{
	public class Message<T>
	{
		public String MessageType { get; set; }
		public T Payload { get; set; }
		public String Source { get; set; }
	}
}
