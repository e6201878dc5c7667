/*
 * Adds two response formats. BaRemoteFormat registers "text/x-baremote" with two filters. One
 * copies the caller's IP address into any IHasRemoteHostIp DTO when the request came through
 * HttpListener; the other names the download from the DTO's machine id. BaDeactivateFormat does
 * the same job as the activation format, but for "text/x-badeactivate" and the deactivation
 * request text. In both, SerializeToStream writes only for its own content type, and only when the
 * DTO carries non-blank file contents.
 */
using System.IO;
using WelmeVio.BA.WebServices.Api;
using ServiceStack.ServiceHost;
using ServiceStack.WebHost.Endpoints;

namespace WelmeVio.BA.WebServices
{
	public partial class BaRemoteFormat : IPlugin
	{
		private const string BaRemoteContentType = "text/x-baremote";

		public void Register(IAppHost appHost)
		{
			appHost.ContentTypeFilters.Register(BaRemoteContentType, SerializeToStream, DeserializeFromStream);
			appHost.RequestFilters.Add((req, res, dto) =>
			{
				var hasHost = dto as IHasRemoteHostIp;
				// When the original request is not an HttpListenerRequest, RemoteHost is left
				// unset.
				if (hasHost != null && req.OriginalRequest is System.Net.HttpListenerRequest)
				{
					var listenerRequest = req.OriginalRequest as System.Net.HttpListenerRequest;
					if (listenerRequest.RemoteEndPoint != null)
					{
						hasHost.RemoteHost = listenerRequest.RemoteEndPoint.Address.ToString();
					}
				}
			});
			appHost.RequestFilters.Add((req, res, dto) =>
			{
				if (req.ResponseContentType == BaRemoteContentType)
				{
					// Specify an attachment name for the stream
					var hasMachineId = dto as IHasMachineId;
					// A DTO without IHasMachineId falls back to the operation name as the value
					// passed to RemoteConsoleInfo.GetFilename.
					var machId = hasMachineId != null ? hasMachineId.MachineId : req.OperationName;
					res.AddHeader("Content-Disposition", string.Format("attachment;filename=\"{0}\"", RemoteConsoleInfo.GetFilename(machId)));
				}
			});
		}

		public void SerializeToStream(IRequestContext requestContext, object dto, Stream stream)
		{
			if (requestContext.ResponseContentType != BaRemoteContentType)
				return;

			var withFile = dto as IHasBaRemoteFile;
			if (withFile == null || string.IsNullOrWhiteSpace(withFile.BaRemoteFileContents))
				return;
			// Disposing the StreamWriter flushes the text into the response stream and, by
			// default, closes that stream as well.
			using (var writer = new StreamWriter(stream))
			{
				writer.Write(withFile.BaRemoteFileContents);
			}
		}
	}

	public partial class BaDeactivateFormat : IPlugin
	{
		private const string BaDeactivateContentType = "text/x-badeactivate";

		public void Register(IAppHost appHost)
		{
			appHost.ContentTypeFilters.Register(BaDeactivateContentType, SerializeToStream, DeserializeFromStream);
			appHost.RequestFilters.Add((req, res, dto) =>
				{
					if (req.ResponseContentType == BaDeactivateContentType)
					{
						// Specify an attachment name for the stream
						var operation = req.OperationName;
						// For operation "Foo" the attachment is "BAMMDeactivationRequest_Foo.xml";
						// a null operation leaves an empty suffix.
						var filename = string.Format("BAMMDeactivationRequest_{0}.xml", operation ?? "");
						res.AddHeader("Content-Disposition", string.Format("attachment;filename=\"{0}\"", filename));
					}
				});
		}

		public void SerializeToStream(IRequestContext requestContext, object dto, Stream stream)
		{
			if (requestContext.ResponseContentType != BaDeactivateContentType)
			{
				return;
			}

			var withFile = dto as IHasDeactivationFile;
			if (withFile == null || string.IsNullOrWhiteSpace(withFile.BaDeactivationRequestFileContents))
				return;
			using (var writer = new StreamWriter(stream))
			{
				writer.Write(withFile.BaDeactivationRequestFileContents);
			}
		}
	}
}
