/*
 * Turns the XML body returned for an object compliance query into a GetObjectComplianceResponse,
 * following the same pattern as the bucket-level unmarshaller. Unmarshall creates an empty
 * response. UnmarshallResult reads forward and passes the ObjectComplianceConfiguration element to
 * ObjectComplianceConfigurationUnmarshaller.Instance. Instance shares one lazily created
 * unmarshaller.
 */
using Amazon.Runtime;
using Amazon.Runtime.Internal.Transform;
using Amazon.S3.Model;
using Amazon.S3.Model.Internal.MarshallTransformations;

namespace WelmeVio.Cloud.Wasabi
{
    /// <summary>
    /// Parses the XML body of GET ?compliance for an object into a GetObjectComplianceResponse.
    /// </summary>
    internal class GetObjectComplianceResponseUnmarshaller : S3ReponseUnmarshaller
    {
        public override AmazonWebServiceResponse Unmarshall(XmlUnmarshallerContext context)
        {
            GetObjectComplianceResponse response = new GetObjectComplianceResponse();
            // When the body has no ObjectComplianceConfiguration element, the response comes back
            // with Compliance left at its default.
            UnmarshallResult(context, response);
            return response;
        }

        private static void UnmarshallResult(XmlUnmarshallerContext context, GetObjectComplianceResponse response)
        {
            // The starting depth is kept so that end elements of children can be told apart from
            // the end of this element.
            int originalDepth = context.CurrentDepth;
            // Only an ObjectComplianceConfiguration element one level below the starting depth is
            // read; the loop stops once parsing leaves the starting element.
            int targetDepth = originalDepth + 1;

            while (context.Read())
            {
                if (context.IsStartElement || context.IsAttribute)
                {
                    if (context.TestExpression("ObjectComplianceConfiguration", targetDepth))
                    {
                        ObjectComplianceConfigurationUnmarshaller complianceUnmarshaller = ObjectComplianceConfigurationUnmarshaller.Instance;
                        // The nested unmarshaller reads the whole configuration element before
                        // control returns to this loop.
                        response.Compliance = complianceUnmarshaller.Unmarshall(context);
                        continue;
                    }
                }
                else if (context.IsEndElement && context.CurrentDepth < originalDepth)
                {
                    // For example, starting at depth 2, an end element at depth 1 stops parsing;
                    // running out of input also ends the loop.
                    break;
                }
            }
        }

        public static GetObjectComplianceResponseUnmarshaller Instance
        {
            get
            {
                // Built on first use; the class keeps no instance fields, so one shared object
                // serves all calls.
                if (_instance == null)
                {
                    _instance = new GetObjectComplianceResponseUnmarshaller();
                }
                return _instance;
            }
        }

        private static GetObjectComplianceResponseUnmarshaller _instance;
    }
}
