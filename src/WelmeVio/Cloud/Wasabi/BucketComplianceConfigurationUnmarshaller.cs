/*
 * Builds a BucketComplianceConfiguration from an XML response by walking the reader forward. It
 * copies the Status and RetentionDays elements found one level below the starting depth. It stops
 * once an end element closes above that depth. Elements it does not recognise are passed over, and
 * fields never seen stay unset. A single shared instance is created on first use of Instance.
 */
using Amazon.Runtime;
using Amazon.Runtime.Internal.Transform;

namespace WelmeVio.Cloud.Wasabi
{
    internal class BucketComplianceConfigurationUnmarshaller : Amazon.Runtime.Internal.Transform.IUnmarshaller<BucketComplianceConfiguration, Amazon.Runtime.Internal.Transform.XmlUnmarshallerContext>, Amazon.Runtime.Internal.Transform.IUnmarshaller<BucketComplianceConfiguration, Amazon.Runtime.Internal.Transform.JsonUnmarshallerContext>
    {
        public BucketComplianceConfiguration Unmarshall(Amazon.Runtime.Internal.Transform.XmlUnmarshallerContext context)
        {
            BucketComplianceConfiguration instance = new BucketComplianceConfiguration();
            int originalDepth = context.CurrentDepth;
            int targetDepth = originalDepth + 1;

            // When parsing begins at the start of the document, the fields are looked for two
            // levels deeper. With originalDepth 0, for example, the target depth is 3 instead of
            // 1.
            if (context.IsStartOfDocument)
                targetDepth += 2;
            while (context.Read())
            {
                if (context.IsStartElement || context.IsAttribute)
                {
                    if (context.TestExpression("Status", targetDepth))
                    {
                        Amazon.Runtime.Internal.Transform.StringUnmarshaller unmarshaller = Amazon.Runtime.Internal.Transform.StringUnmarshaller.Instance;
                        // The explicit cast goes through BucketComplianceStatus's implicit string
                        // conversion, which looks the text up with FindValue.
                        instance.Status = (BucketComplianceStatus)unmarshaller.Unmarshall(context);

                        continue;
                    }

                    if (context.TestExpression("RetentionDays", targetDepth))
                    {
                        IntUnmarshaller unmarshaller = IntUnmarshaller.Instance;
                        instance.RetentionDays = unmarshaller.Unmarshall(context);
                        continue;
                    }
                }
                else if (context.IsEndElement && context.CurrentDepth < originalDepth)
                {
                    // An end element shallower than the starting depth means the enclosing element
                    // has closed, so parsing ends here.
                    return instance;
                }
            }

            // If the reader runs out first, whatever was read so far is returned.
            return instance;
        }

        public BucketComplianceConfiguration Unmarshall(Amazon.Runtime.Internal.Transform.JsonUnmarshallerContext context)
        {
            return null;
        }

        public static BucketComplianceConfigurationUnmarshaller Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BucketComplianceConfigurationUnmarshaller();
                }
                return _instance;
            }
        }

        private static BucketComplianceConfigurationUnmarshaller _instance;
    }
}
