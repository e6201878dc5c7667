/*
 * Turns a GetBucketComplianceRequest into an SDK request: a GET on the resource path "/" plus the
 * bucket name, with the compliance subresource added. For a bucket named photos, the path is
 * /photos. A request without a bucket name is rejected with ArgumentException before any path is
 * built. A single shared instance is created on first use of Instance.
 */
using Amazon.Runtime;
using Amazon.Runtime.Internal;
using Amazon.Runtime.Internal.Transform;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Model.Internal.MarshallTransformations;
using System;

namespace WelmeVio.Cloud.Wasabi
{
    internal class GetBucketComplianceRequestMarshaller : Amazon.Runtime.Internal.Transform.IMarshaller<Amazon.Runtime.Internal.IRequest, GetBucketComplianceRequest>, Amazon.Runtime.Internal.Transform.IMarshaller<Amazon.Runtime.Internal.IRequest, Amazon.Runtime.AmazonWebServiceRequest>
    {
        private static GetBucketComplianceRequestMarshaller _instance;

        public Amazon.Runtime.Internal.IRequest Marshall(Amazon.Runtime.AmazonWebServiceRequest input)
        {
            // The general overload casts its input, so any other request type fails here with
            // InvalidCastException.
            return this.Marshall((GetBucketComplianceRequest)input);
        }

        public Amazon.Runtime.Internal.IRequest Marshall(GetBucketComplianceRequest publicRequest)
        {
            Amazon.Runtime.Internal.IRequest request = new Amazon.Runtime.Internal.DefaultRequest(publicRequest, "AmazonS3")
            {
                HttpMethod = "GET"
            };
            if (!publicRequest.IsSetBucketName())
                throw new System.ArgumentException("BucketName is a required property and must be set before making this call.", "publicRequest.BucketName");

            string resourcePath = string.Format("/{0}", (object)publicRequest.BucketName);
            // The subresource is added alongside the path rather than written into it, so the path
            // holds only the bucket name.
            request.AddSubResource("compliance");
            request.ResourcePath = resourcePath;
            return request;
        }

        public static GetBucketComplianceRequestMarshaller Instance
        {
            get
            {
                if (GetBucketComplianceRequestMarshaller._instance == null)
                    GetBucketComplianceRequestMarshaller._instance = new GetBucketComplianceRequestMarshaller();
                return GetBucketComplianceRequestMarshaller._instance;
            }
        }
    }
}
