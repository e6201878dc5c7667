/*
 * Turns a GetObjectComplianceRequest into an HTTP GET request for an object's compliance
 * sub-resource. The untyped Marshall casts the base request and forwards it to the typed overload.
 * The typed overload checks bucket and key, builds the /bucket/key path, and adds the compliance
 * sub-resource. It also adds a versionId parameter when one is set. Instance hands out one lazily
 * created marshaller.
 */
using Amazon.Runtime;
using Amazon.Runtime.Internal;
using Amazon.Runtime.Internal.Transform;
using Amazon.Runtime.Internal.Util;
using Amazon.S3.Model;
using System;

namespace WelmeVio.Cloud.Wasabi
{
    /// <summary>
    /// Builds GET /{bucket}/{key}?compliance with an optional versionId query parameter.
    /// </summary>
    internal class GetObjectComplianceRequestMarshaller : Amazon.Runtime.Internal.Transform.IMarshaller<Amazon.Runtime.Internal.IRequest, GetObjectComplianceRequest>, Amazon.Runtime.Internal.Transform.IMarshaller<Amazon.Runtime.Internal.IRequest, Amazon.Runtime.AmazonWebServiceRequest>
    {
        private static GetObjectComplianceRequestMarshaller _instance;

        public Amazon.Runtime.Internal.IRequest Marshall(Amazon.Runtime.AmazonWebServiceRequest input)
        {
            // The cast throws InvalidCastException when any other request type is passed in.
            return this.Marshall((GetObjectComplianceRequest)input);
        }

        public Amazon.Runtime.Internal.IRequest Marshall(GetObjectComplianceRequest publicRequest)
        {
            // DefaultRequest links the outgoing request to the original public request and to the
            // AmazonS3 service name.
            Amazon.Runtime.Internal.IRequest request = new Amazon.Runtime.Internal.DefaultRequest(publicRequest, "AmazonS3");
            request.HttpMethod = "GET";
            // Bucket and key are both required because they form the path; the checks run before
            // the path is built.
            if (!publicRequest.IsSetBucketName())
                throw new ArgumentException("BucketName is a required property and must be set before making this call.", "publicRequest.BucketName");

            if (!publicRequest.IsSetKey())
                throw new ArgumentException("Key is a required property and must be set before making this call.", "publicRequest.Key");

            // Example: bucket "photos" and key "a/b.jpg" give "/photos/a/b.jpg". The bucket name
            // is inserted as it is, while the key first goes through StringUtils.FromString.
            string resourcePath = string.Format("/{0}/{1}", (object)publicRequest.BucketName, (object)StringUtils.FromString(publicRequest.Key));

            // The compliance sub-resource is what selects this operation on the object rather than
            // a plain object GET.
            request.AddSubResource("compliance");

            // versionId is added only when it is set, so requests without a version carry no such
            // parameter.
            if (publicRequest.IsSetVersionId())
            {
                request.Parameters.Add("versionId", StringUtils.FromString(publicRequest.VersionId));
            }
            request.ResourcePath = resourcePath;
            // Sends the parameters in the query string instead of a form body, which a GET request
            // needs.
            request.UseQueryString = true;
            return request;
        }

        public static GetObjectComplianceRequestMarshaller Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Created on first access and reused after that; the marshaller keeps no
                    // per-request state.
                    _instance = new GetObjectComplianceRequestMarshaller();
                }
                return _instance;
            }
        }
    }
}
