/*
 * Builds an ObjectComplianceConfiguration from an XML response by walking the reader forward. It
 * reads RetentionTime with the SDK's date-time unmarshaller when that element appears one level
 * below the starting depth. It stops once an end element closes above that depth. Other elements
 * are passed over, and if RetentionTime never appears, IsSetRetentionTime stays false. A single
 * shared instance is created on first use of Instance.
 */
using Amazon.Runtime;
using Amazon.Runtime.Internal.Transform;

namespace WelmeVio.Cloud.Wasabi
{
    internal class ObjectComplianceConfigurationUnmarshaller : Amazon.Runtime.Internal.Transform.IUnmarshaller<ObjectComplianceConfiguration, Amazon.Runtime.Internal.Transform.XmlUnmarshallerContext>, Amazon.Runtime.Internal.Transform.IUnmarshaller<ObjectComplianceConfiguration, Amazon.Runtime.Internal.Transform.JsonUnmarshallerContext>
    {
        public ObjectComplianceConfiguration Unmarshall(Amazon.Runtime.Internal.Transform.XmlUnmarshallerContext context)
        {
            ObjectComplianceConfiguration instance = new ObjectComplianceConfiguration();
            int originalDepth = context.CurrentDepth;
            int targetDepth = originalDepth + 1;

            // At the start of the document, the fields are looked for two levels deeper; with
            // originalDepth 0, the target becomes 3.
            if (context.IsStartOfDocument)
                targetDepth += 2;

            while (context.Read())
            {
                if (context.IsStartElement || context.IsAttribute)
                {
                    if (context.TestExpression("RetentionTime", targetDepth))
                    {
                        Amazon.Runtime.Internal.Transform.DateTimeUnmarshaller unmarshaller = Amazon.Runtime.Internal.Transform.DateTimeUnmarshaller.Instance;
                        // Assigning through the property sets the nullable backing field, so
                        // IsSetRetentionTime reports true from here on.
                        instance.RetentionTime = unmarshaller.Unmarshall(context);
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

            return instance;
        }

        public ObjectComplianceConfiguration Unmarshall(Amazon.Runtime.Internal.Transform.JsonUnmarshallerContext context)
        {
            return null;
        }

        public static ObjectComplianceConfigurationUnmarshaller Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ObjectComplianceConfigurationUnmarshaller();
                }
                return _instance;
            }
        }

        private static ObjectComplianceConfigurationUnmarshaller _instance;
    }
}
