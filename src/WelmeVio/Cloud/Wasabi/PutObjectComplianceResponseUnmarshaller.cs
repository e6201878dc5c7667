/*
 * Produces the result for the PutObjectCompliance call. It reads nothing from the response context
 * and returns a new, empty response object, and a single unmarshaller is created lazily and
 * reused.
 */
using Amazon.S3.Model.Internal.MarshallTransformations;
using Amazon.Runtime;
using Amazon.Runtime.Internal.Transform;

using Amazon.Runtime.Internal.Util;

namespace WelmeVio.Cloud.Wasabi
{
    /// <summary>
    /// Response Unmarshaller for PutObjectCompliance operation
    /// </summary>  
    internal class PutObjectComplianceResponseUnmarshaller : S3ReponseUnmarshaller
    {
        private static PutObjectComplianceResponseUnmarshaller _instance;

        /// <summary>
        /// The context is ignored, so no field from the response body is set here.
        /// </summary>
        public override AmazonWebServiceResponse Unmarshall(XmlUnmarshallerContext context)
        {
            PutObjectComplianceResponse response = new PutObjectComplianceResponse();

            return response;
        }

        public static PutObjectComplianceResponseUnmarshaller Instance
        {
            get
            {
                // The unmarshaller is created on first access and reused after that.
                if (_instance == null)
                {
                    _instance = new PutObjectComplianceResponseUnmarshaller();
                }
                return _instance;
            }
        }
    }
}
