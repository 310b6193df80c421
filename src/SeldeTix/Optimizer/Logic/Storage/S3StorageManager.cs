/*
 * Implements the storage interface over an S3-compatible endpoint. The constructor decrypts four
 * app settings and builds one shared client, which is used for directory creation, upload, delete
 * and download. Listing builds a second, short-lived client against a shortened service URL.
 * Directories are keys ending in "/". Most failures are logged and returned as false or null
 * rather than thrown.
 */
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace SeldeTix.Optimizer.Logic.Storage
{
    public class S3StorageManager:IStorageManager
    {
        /// <summary>
        /// Credentials, bucket and endpoint, each read from app settings and passed through
        /// EncapsulatedEncryption.Decrypt in the constructor; every request names _bucketName.
        /// </summary>
        private readonly string _accessKey;
        private readonly string _secretKey;
        private readonly string _bucketName;
        private readonly string _serviceURL;

        private readonly IAmazonS3 _s3Client;

        public S3StorageManager()
        {
            // If reading or decrypting a setting throws, the exception is only logged and
            // construction still completes.
            try
            {
                _accessKey = EncapsulatedEncryption.Decrypt(ConfigurationManager.AppSettings["S3AccessKey"]);
                _secretKey = EncapsulatedEncryption.Decrypt(ConfigurationManager.AppSettings["S3SecretKey"]);
                _bucketName = EncapsulatedEncryption.Decrypt(ConfigurationManager.AppSettings["S3BucketName"]);
                _serviceURL = EncapsulatedEncryption.Decrypt(ConfigurationManager.AppSettings["S3ServiceURL"]);

                

                _s3Client = CreateInstance();
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
            }


        }

        IAmazonS3 CreateInstance(bool fixurl = false)
        {
            try
            {
                var serviceUrl = _serviceURL;


                if(fixurl)
                {
                    var lastIndex = serviceUrl.LastIndexOf("/");
                    serviceUrl = serviceUrl.Substring(0, lastIndex + 1);
                }


                var config = new AmazonS3Config
                {
                    ServiceURL = serviceUrl,
                    ForcePathStyle = true
                };


                return new AmazonS3Client(_accessKey, _secretKey, config);


            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
            }

            return null;
        }
                
        /// <summary>
        /// Writes an empty object whose key is the name plus a trailing slash, the usual S3 folder
        /// marker, so "reports" becomes the key "reports/". Any exception is logged and returns
        /// false.
        /// </summary>
        public bool CreateDirectory(string directoryName)
        {
            try
            {
                _s3Client.PutObject(new PutObjectRequest
                {
                    BucketName = _bucketName,
                    Key = directoryName + "/"
                });

                return true ;

            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
                Console.WriteLine("Error creating directory: " + ee.Message);
                return false;
            }

        }

        /// <summary>
        /// Lists every key under directoryName + "/" and follows continuation tokens until none is
        /// returned, so listings longer than one page are gathered in full. Keys come back whole,
        /// prefix and nested paths included, and the folder marker itself appears if it exists.
        /// Unlike the other operations, this one rethrows after logging.
        /// </summary>
        public List<string> ExploreDirectory(string directoryName)
        {
            try
            {
                // A separate client on the shortened URL, disposed when the method ends; the
                // shared client is not used for listing.
                using var listClient = CreateInstance(true);

                var keys = new List<string>();

                string token = null;
                do
                {
                    var request = new ListObjectsV2Request
                    {
                        BucketName = _bucketName,
                        Prefix = directoryName + "/",
                        ContinuationToken = token,
                        MaxKeys = int.MaxValue
                    };

                    ListObjectsV2Response response = listClient.ListObjectsV2(request);

                    // A null S3Objects counts as no keys on this page.
                    keys.AddRange(response.S3Objects?.Select(obj => obj.Key) ?? new string[0]);

                    token = response.NextContinuationToken;
                } while (!string.IsNullOrEmpty(token));

                Console.WriteLine("Contents of directory '" + directoryName + "':");
                return keys;
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
                Console.WriteLine("Error occurred: " + ee.Message);
                throw;
            }
        }

        /// <summary>
        /// Streams the local file into the object at remoteFilePath. Only AmazonS3Exception becomes
        /// false; other exceptions, such as a missing local file, reach the caller.
        /// </summary>
        public bool UploadFile(string localFilePath, string remoteFilePath)
        {
            try
            {
                using (var fileStream = new FileStream(localFilePath, FileMode.Open, FileAccess.Read))
                {
                    _s3Client.PutObject(new PutObjectRequest
                    {
                        BucketName = _bucketName,
                        Key = remoteFilePath,
                        InputStream = fileStream
                    });

                    Console.WriteLine($"File '{localFilePath}' uploaded successfully to '{remoteFilePath}'.");

                    return true;
                }
            }
            catch (AmazonS3Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);

                Console.WriteLine($"Error uploading file: {ee.Message}");

                return false;
            }
        }

        /// <summary>
        /// Removes the object at remoteFilePath; only an AmazonS3Exception is caught, logged and
        /// returned as false.
        /// </summary>
        public bool DeleteFile(string remoteFilePath)
        {
            try
            {
                _s3Client.DeleteObject(new DeleteObjectRequest
                {
                    BucketName = _bucketName,
                    Key = remoteFilePath
                });

                Console.WriteLine($"File '{remoteFilePath}' deleted successfully.");
                return true;
            }
            catch (AmazonS3Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);

                Console.WriteLine($"Error deleting file: {ee.Message}");
                return false;
            }
        }

        /// <summary>
        /// Copies the whole object into memory and returns its bytes; any exception is logged and
        /// yields null.
        /// </summary>
        public byte[] DownloadFile(string remoteFilePath)
        {
            try
            {
                using (var response = _s3Client.GetObject(new GetObjectRequest
                {
                    BucketName = _bucketName,
                    Key = remoteFilePath
                }))
                using (var responseStream = response.ResponseStream)
                using (var memoryStream = new MemoryStream())
                {
                    responseStream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);

                Console.WriteLine("Error downloading file: " + ee.Message);
                return null;
            }
        }
    }
}
