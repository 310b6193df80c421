/*
 * Implements the storage calls over FTP. The constructor reads the server URL, user name and
 * password from app settings through EncapsulatedEncryption.Decrypt, and CreateRequest joins each
 * "/"-separated path to that URL and attaches the credentials to every request. Each public method
 * builds one request and runs it inside a try. On any exception it logs and returns a failure
 * value instead of throwing: false for the bool calls, an empty list for listing and null for
 * downloads. UploadFile does not make parent folders, so callers create them with CreateDirectory
 * first.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;

namespace SeldeTix.Optimizer.Logic.Storage
{
    /// <summary>
    /// Storage backend over an FTP server; paths are "/"-separated and relative to the server URL.
    /// </summary>
    public class FtpStorageManager : IStorageManager
    {
        private readonly string _serverURL;
        private readonly string _userName;
        private readonly string _password;

        /// <summary>
        /// Settings are read and decrypted once here, as S3StorageManager reads its own.
        /// </summary>
        public FtpStorageManager()
        {
            // A missing or non-Base64 setting throws here and is only logged. Fields not yet set
            // stay null, so every later call fails inside its own try and returns its failure
            // value.
            try
            {
                _serverURL = EncapsulatedEncryption.Decrypt(ConfigurationManager.AppSettings["FtpServerURL"]);
                _userName = EncapsulatedEncryption.Decrypt(ConfigurationManager.AppSettings["FtpUserName"]);
                _password = EncapsulatedEncryption.Decrypt(ConfigurationManager.AppSettings["FtpPassword"]);
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
            }
        }

        private FtpWebRequest CreateRequest(string remotePath, string method)
        {
            var request = (FtpWebRequest)WebRequest.Create(_serverURL.TrimEnd('/') + "/" + remotePath.TrimStart('/'));
            request.Method = method;
            request.Credentials = new NetworkCredential(_userName, _password);
            return request;
        }

        public bool CreateDirectory(string directoryName)
        {
            try
            {
                // The response is disposed at once; getting it at all means the server accepted
                // the command, while an FTP error reply surfaces as a WebException caught below.
                using (CreateRequest(directoryName, WebRequestMethods.Ftp.MakeDirectory).GetResponse())
                {
                    return true;
                }
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
                return false;
            }
        }

        public bool DeleteFile(string remoteFilePath)
        {
            try
            {
                using (CreateRequest(remoteFilePath, WebRequestMethods.Ftp.DeleteFile).GetResponse())
                {
                    return true;
                }
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
                return false;
            }
        }

        /// <summary>
        /// Gives "directoryName/name" for each entry, and an empty list when the folder isn't there.
        /// </summary>
        public List<string> ExploreDirectory(string directoryName)
        {
            try
            {
                using (var response = CreateRequest(directoryName, WebRequestMethods.Ftp.ListDirectory).GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    // The listing is split on either line ending, and each entry is cut to the
                    // part after its last '/', since a listing may give bare names or paths. An
                    // entry that ends in '/' therefore becomes "directoryName/".
                    return reader.ReadToEnd()
                        .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(p => directoryName + "/" + p.Substring(p.LastIndexOf('/') + 1))
                        .ToList();
                }
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
                return new List<string>();
            }
        }

        public bool UploadFile(string localFilePath, string remoteFilePath)
        {
            try
            {
                var request = CreateRequest(remoteFilePath, WebRequestMethods.Ftp.UploadFile);
                var fileData = File.ReadAllBytes(localFilePath);
                // The whole file is read into memory first, and the request stream has to be
                // closed before GetResponse, which completes the transfer.
                using (var requestStream = request.GetRequestStream())
                {
                    requestStream.Write(fileData, 0, fileData.Length);
                }
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
                return false;
            }
        }

        public byte[] DownloadFile(string remoteFilePath)
        {
            try
            {
                using (var response = CreateRequest(remoteFilePath, WebRequestMethods.Ftp.DownloadFile).GetResponse())
                using (var responseStream = response.GetResponseStream())
                using (var memoryStream = new MemoryStream())
                {
                    responseStream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
                return null;
            }
        }
    }
}
