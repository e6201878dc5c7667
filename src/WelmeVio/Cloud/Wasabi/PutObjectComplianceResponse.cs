using Amazon.Runtime;

namespace WelmeVio.Cloud.Wasabi
{
    /// <summary>
    /// PutObjectCompliance Response
    /// </summary>
    internal class PutObjectComplianceResponse : AmazonWebServiceResponse
    {
    }
}
