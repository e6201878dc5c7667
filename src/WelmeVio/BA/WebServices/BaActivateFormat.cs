/*
 * Adds a "text/x-baactivate" response format. Register installs the serializer and a request
 * filter that names the download, and SerializeToStream writes the DTO's activation request text
 * as the body.
 */
using System.IO;
using WelmeVio.BA.WebServices.Api;
using ServiceStack.ServiceHost;
using ServiceStack.WebHost.Endpoints;

namespace WelmeVio.BA.WebServices
{
	public partial class BaActivateFormat : IPlugin
	{
		private const string BaActivateContentType = "text/x-baactivate";

		public void Register(IAppHost appHost)
		{
			appHost.ContentTypeFilters.Register(BaActivateContentType, SerializeToStream, DeserializeFromStream);
			appHost.RequestFilters.Add((req, res, dto) =>
				{
					// Other content types get no header. Operation "Foo" gives attachment
					// "BAMMActivationRequest_Foo.xml"; a null operation gives
					// "BAMMActivationRequest_.xml".
					if (req.ResponseContentType == BaActivateContentType)
					{
						// Specify an attachment name for the stream
						var operation = req.OperationName;
						var filename = string.Format("BAMMActivationRequest_{0}.xml", operation ?? "");
						res.AddHeader("Content-Disposition", string.Format("attachment;filename=\"{0}\"", filename));
					}
				});
		}

		public void SerializeToStream(IRequestContext requestContext, object dto, Stream stream)
		{
			if (requestContext.ResponseContentType != BaActivateContentType)
			{
				return;
			}

			var withFile = dto as IHasActivationFile;
			// A DTO that lacks IHasActivationFile, or whose contents are blank, produces an empty
			// body.
			if (withFile == null || string.IsNullOrWhiteSpace(withFile.BaActivationRequestFileContents))
				return;
			using (var writer = new StreamWriter(stream))
			{
				writer.Write(withFile.BaActivationRequestFileContents);
			}
		}
	}
}
