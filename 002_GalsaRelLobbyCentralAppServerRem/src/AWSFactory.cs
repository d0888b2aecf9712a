/*
 * Stores and fetches byte arrays as objects in one Amazon S3 bucket, each keyed as
 * companyID/filename. The constructor captures the bucket name and the aws_key and aws_secret app
 * settings. Each transfer method then opens its own AmazonS3Client in the US East 1 region with
 * those values and disposes it before returning. Failures other than the handled S3 cases are
 * rethrown as a new Exception whose message carries the type, method, original message and stack
 * trace, without the original attached as InnerException.
 */
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public class AWSFactory:RBase
    {
        /// <summary>
        /// Bucket and credentials are fixed at construction and only read afterwards by every
        /// transfer method.
        /// </summary>
        private string baseBucket = "";
        private string key = "";
        private string secret = "";
        public AWSFactory(string baseBucket)
        {

            // AppSettings yields null for a missing key, so a missing setting is not detected
            // here.
            try
            {
                this.baseBucket = baseBucket;
                key = ConfigurationManager.AppSettings["aws_key"];
                secret = ConfigurationManager.AppSettings["aws_secret"];
            
            }
            catch (Exception ex)
            {

                // Inside the constructor GetCurrentMethod names .ctor, so the message reads as the
                // full type name followed by ..ctor: and then the original message and stack
                // trace.
                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }

        }

        /// <summary>
        /// Returns the whole object body, or null when S3 reports 404 for the key; for company 42
        /// and file logo.png the key is 42/logo.png.
        /// </summary>
        public byte[] DownloadFile(string companyID, string filename)
        {
            try
            {
                using (var client = new AmazonS3Client(key, secret, RegionEndpoint.USEast1))
                {
                    string bucket = baseBucket;
                    var request = new GetObjectRequest
                    {
                        BucketName = bucket,
                        Key = $"{companyID}/{filename}"
                    };

                    using (GetObjectResponse response = client.GetObject(request))
                    {
                        // Copies the response stream in reads of up to 8192 bytes until Read
                        // returns 0. A 20,000-byte object takes at least three reads, e.g. 8192,
                        // 8192 and 3616, since Read may return fewer bytes than asked.
                        var data = new byte[8192];
                        using (var ms = new MemoryStream())
                        {
                            int got;
                            while ((got = response.ResponseStream.Read(data, 0, data.Length)) > 0)
                            {
                                ms.Write(data, 0, got);
                            }
                            return ms.ToArray();
                        }
                    }
                }

            }
            catch (AmazonS3Exception ex)
            {
                // Only a missing object maps to null. Other S3 errors leave through throw;
                // unwrapped, because the sibling catch clause below does not catch what this one
                // rethrows.
                if (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }
                throw;
            }
            catch (Exception ex)
            {

                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Writes to companyID/filename, replacing any object at that key. It returns true once
        /// TransferUtility.Upload completes, and any failure throws, so false is never returned.
        /// </summary>
        public bool UploadFile(byte[] data, string companyID, string filename)
        {
            try
            {
                bool retVal = false;
                
                using (var client = new AmazonS3Client(key, secret, RegionEndpoint.USEast1))
                {
                    string bucket = baseBucket;
                    // A null data makes the MemoryStream constructor throw, which is then wrapped
                    // by the catch below.
                    using (var ms = new MemoryStream(data))
                    {
                        using (var transfer = new Amazon.S3.Transfer.TransferUtility(client))
                        {
                            transfer.Upload(ms, bucket, $"{companyID}/{filename}");
                        }
                    }
                    retVal = true;
                }

                return retVal;
            }
            catch (Exception ex)
            {

                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns true for status 200, 204 or 404, so deleting an absent key counts as success;
        /// any other status returns false rather than throwing.
        /// </summary>
        public bool DeleteFile(string companyID, string filename)
        {
            try
            {
                bool retVal = false;
                using (var client = new AmazonS3Client(key, secret, RegionEndpoint.USEast1))
                {
                    string bucket = baseBucket;
                    var request = new DeleteObjectRequest {
                        BucketName = bucket,
                        Key = $"{companyID}/{filename}"
                    };

                    DeleteObjectResponse response = client.DeleteObject(request);
                    if (response.HttpStatusCode == HttpStatusCode.OK || response.HttpStatusCode == HttpStatusCode.NoContent || response.HttpStatusCode == HttpStatusCode.NotFound)
                    {
                        retVal = true;
                    }
                }

                return retVal;
            }
            catch (Exception ex)
            {

                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
    }
}
