using System;
using System.IO;
using ServiceStack.Text;

namespace WelmeVio.BA.WebServices
{
	// The file formats (.baremote, activation and deactivation request files) are only answered;
	// a request body sent in one of them is read as the JSON the request DTOs take.

	public partial class BaRemoteFormat
	{
		public object DeserializeFromStream(Type type, Stream fromStream)
		{
			return JsonSerializer.DeserializeFromStream(type, fromStream);
		}
	}

	public partial class BaActivateFormat
	{
		public object DeserializeFromStream(Type type, Stream fromStream)
		{
			return JsonSerializer.DeserializeFromStream(type, fromStream);
		}
	}

	public partial class BaDeactivateFormat
	{
		public object DeserializeFromStream(Type type, Stream fromStream)
		{
			return JsonSerializer.DeserializeFromStream(type, fromStream);
		}
	}
}
