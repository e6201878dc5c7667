/*
 * Turns a PutObjectComplianceRequest into an HTTP PUT on the object's compliance subresource for
 * the AWS SDK pipeline. It checks that bucket and key are set and builds the path from them. It
 * adds versionId as a query parameter when one is given, and writes an XML body with a fixed
 * ConditionalHold of false and an optional retention time. A single instance is created lazily and
 * reused.
 */
using Amazon.Runtime;
using Amazon.Runtime.Internal;
using Amazon.Runtime.Internal.Transform;
using Amazon.Runtime.Internal.Util;
using Amazon.S3.Model;
using Amazon.S3.Model.Internal.MarshallTransformations;
using Amazon.S3.Util;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace WelmeVio.Cloud.Wasabi
{
    /// <summary>
    /// PutObjectCompliance Request Marshaller
    /// </summary>
    internal class PutObjectComplianceRequestMarshaller : IMarshaller<IRequest, PutObjectComplianceRequest>, IMarshaller<IRequest, AmazonWebServiceRequest>
    {
        /// <summary>
        /// Created on first access through Instance.
        /// </summary>
        private static PutObjectComplianceRequestMarshaller _instance;

        /// <summary>
        /// Entry point for the SDK's non-generic interface. It casts the request, so any other
        /// request type throws InvalidCastException.
        /// </summary>
        public IRequest Marshall(AmazonWebServiceRequest input)
        {
            return this.Marshall((PutObjectComplianceRequest)input);
        }

        /// <summary>
        /// Marshaller the request object to the HTTP request.
        /// </summary>
        /// <param name="publicRequest"></param>
        /// <returns></returns>
        public IRequest Marshall(PutObjectComplianceRequest publicRequest)
        {
            IRequest request = new DefaultRequest(publicRequest, "AmazonS3");
            request.HttpMethod = "PUT";

            // Bucket and key are checked before anything else is built, so a missing value throws
            // ArgumentException without building the request.
            if (!publicRequest.IsSetBucketName())
                throw new System.ArgumentException("BucketName is a required property and must be set before making this call.", "publicRequest.BucketName");
            if (!publicRequest.IsSetKey())
                throw new System.ArgumentException("Key is a required property and must be set before making this call.", "publicRequest.Key");
            // For example, bucket "logs" and key "a/b.txt" give the path "/logs/a/b.txt".
            string resourcePath = String.Format("/{0}/{1}", publicRequest.BucketName,
                                                StringUtils.FromString(publicRequest.Key));

            // Marks the request as targeting the "compliance" subresource of the object.
            request.AddSubResource("compliance");
            if (publicRequest.IsSetVersionId())
                request.Parameters.Add("versionId", StringUtils.FromString(publicRequest.VersionId));
            request.ResourcePath = resourcePath;

            // Uses invariant culture so the XML text does not depend on the machine's locale.
            var stringWriter = new XMLEncodedStringWriter(CultureInfo.InvariantCulture);
            using (var xmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings() { Encoding = Encoding.UTF8, OmitXmlDeclaration = true, NewLineHandling = NewLineHandling.Entitize }))
            {
                // With no Compliance set, nothing is written and the body sent is an empty byte
                // array.
                if (publicRequest.IsSetCompliance())
                {
                    xmlWriter.WriteStartElement("ObjectComplianceConfiguration", "");
                    // ConditionalHold is always written as false whenever a compliance block is
                    // sent.
                    xmlWriter.WriteElementString("ConditionalHold", "false");
                    if (publicRequest.Compliance.IsSetRetentionTime())
                    {
                        // RetentionTime is written in ISO 8601 form and only when it is set;
                        // otherwise the element holds only ConditionalHold.
                        xmlWriter.WriteElementString("RetentionTime", StringUtils.FromDateTimeToISO8601(publicRequest.Compliance.RetentionTime));
                    }
                    xmlWriter.WriteEndElement();
                }
            }
            // A UTF-8 encoding failure is turned into an AmazonServiceException with the original
            // exception as its cause.
            try
            {
                string content = stringWriter.ToString();
                request.Content = System.Text.Encoding.UTF8.GetBytes(content);
                request.Headers["Content-Type"] = "application/xml";
            }
            catch (EncoderFallbackException e)
            {
                throw new AmazonServiceException("Unable to marshall request to XML", e);
            }

            // Tells the SDK to keep parameters such as versionId in the query string.
            request.UseQueryString = true;
            return request;
        }

        public static PutObjectComplianceRequestMarshaller Instance
        {
            get
            {
                // The instance is created on first access and the same one is returned after that.
                if (_instance == null) _instance = new PutObjectComplianceRequestMarshaller();
                return _instance;
            }
        }
    }
}
