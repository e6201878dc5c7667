/*
 * Extends the SDK's object-metadata response unmarshaller. After the base class builds the
 * response, the retention-time header is copied from the raw HTTP response into response.Headers.
 * Callers can then read it under WASABI_RETENTION_TIME.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.Runtime.Internal.Transform;
using Amazon.S3.Model;
using Amazon.S3.Model.Internal.MarshallTransformations;

namespace WelmeVio.Cloud.Wasabi
{
    internal class GetObjectMetadataExResponseUnmarshaller : GetObjectMetadataResponseUnmarshaller
    {
        public const string WASABI_RETENTION_TIME = "x-wasabi-retention-time";

        public override AmazonWebServiceResponse Unmarshall(XmlUnmarshallerContext context)
        {
            // The cast assumes the base unmarshaller returns a GetObjectMetadataResponse.
            GetObjectMetadataResponse response = (GetObjectMetadataResponse)base.Unmarshall(context);
            Amazon.Runtime.Internal.Transform.IWebResponseData httpResponse = context.ResponseData;

            // Copy the retention time header into the response headers
            if (httpResponse.IsHeaderPresent(WASABI_RETENTION_TIME))
            {
                // The header is copied only when present; otherwise Headers is left as the base
                // class built it.
                response.Headers[WASABI_RETENTION_TIME] = httpResponse.GetHeaderValue(WASABI_RETENTION_TIME);
            }

            return response;
        }

        public static GetObjectMetadataExResponseUnmarshaller Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GetObjectMetadataExResponseUnmarshaller();
                }
                return _instance;
            }
        }

        private static GetObjectMetadataExResponseUnmarshaller _instance;
    }
}
