/*
 * Turns the XML body returned for a bucket compliance query into a GetBucketComplianceResponse.
 * Unmarshall creates an empty response and passes it to UnmarshallResult. UnmarshallResult reads
 * forward from the reader's current depth and hands the BucketComplianceConfiguration element to
 * BucketComplianceConfigurationUnmarshaller.Instance. Instance shares one lazily created
 * unmarshaller.
 */
using Amazon.Runtime;
using Amazon.Runtime.Internal.Transform;
using Amazon.S3.Model.Internal.MarshallTransformations;
using Amazon.S3.Model;
using Amazon.Runtime.Internal.Util;
using Amazon.Runtime.SharedInterfaces;

namespace WelmeVio.Cloud.Wasabi
{
    /// <summary>
    /// Parses the XML body of GET ?compliance into a GetBucketComplianceResponse.
    /// </summary>
    internal class GetBucketComplianceResponseUnmarshaller : S3ReponseUnmarshaller
    {
        public override AmazonWebServiceResponse Unmarshall(XmlUnmarshallerContext context)
        {
            GetBucketComplianceResponse response = new GetBucketComplianceResponse();
            // The response is filled in place, so if the body has no matching element, Compliance
            // keeps its default value.
            UnmarshallResult(context, response);
            return response;
        }

        private static void UnmarshallResult(XmlUnmarshallerContext context, GetBucketComplianceResponse response)
        {
            // Records the starting depth so the loop can tell when the reader has moved out of
            // this element.
            int originalDepth = context.CurrentDepth;
            // Only a BucketComplianceConfiguration element one level below the starting depth is
            // matched; other elements are skipped.
            int targetDepth = originalDepth + 1;

            while (context.Read())
            {
                if (context.IsStartElement || context.IsAttribute)
                {
                    if (context.TestExpression("BucketComplianceConfiguration", targetDepth))
                    {
                        BucketComplianceConfigurationUnmarshaller complianceUnmarshaller = BucketComplianceConfigurationUnmarshaller.Instance;
                        // The nested unmarshaller reads the configuration element and its
                        // children; its result becomes the response's Compliance.
                        response.Compliance = complianceUnmarshaller.Unmarshall(context);
                        continue;
                    }
                }
                else if (context.IsEndElement && context.CurrentDepth < originalDepth)
                {
                    // Ends the loop once an end element closes above the start. For example, if
                    // parsing starts at depth 2, an end element at depth 1 stops it; running out
                    // of input also ends the loop.
                    break;
                }
            }
        }

        public static GetBucketComplianceResponseUnmarshaller Instance
        {
            get
            {
                // Created on first access and reused after that; the class keeps no instance
                // fields between calls.
                if (_instance == null)
                {
                    _instance = new GetBucketComplianceResponseUnmarshaller();
                }
                return _instance;
            }
        }

        private static GetBucketComplianceResponseUnmarshaller _instance;
    }
}
