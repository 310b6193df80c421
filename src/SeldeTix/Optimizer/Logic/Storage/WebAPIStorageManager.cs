/*
 * Implements the storage interface by calling a remote HTTP file service. Each operation sends one
 * request to the base URL plus /FileStorage/ and an action name, with the path URL-encoded in the
 * query string. Replies are read as a boolean, a bracketed list of quoted names or raw bytes.
 * Failures are logged and returned as false, an empty list or null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace SeldeTix.Optimizer.Logic.Storage
{
    public class WebAPIStorageManager : IStorageManager
    {
        /// <summary>
        /// A single WebClient serves every call on this instance, and WebClient does not allow
        /// overlapping requests, so calls must not run concurrently.
        /// </summary>
        private readonly WebClient _client;
        private readonly string _baseUrl;

        public WebAPIStorageManager(string baseUrl)
        {
            _baseUrl = baseUrl;
            _client = new WebClient();
            _client.Encoding = Encoding.UTF8;
        }

        public bool CreateDirectory(string directoryName)
        {
            try
            {
                // Posts an empty body and parses the reply text as a boolean; a reply other than
                // true or false raises FormatException and yields false.
                string result = _client.UploadString(_baseUrl + $"/FileStorage/CreateDirectory?directoryName={WebUtility.UrlEncode(directoryName)}", "POST", "");
                return bool.Parse(result);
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
                string result = _client.UploadString(_baseUrl + $"/FileStorage/DeleteFile?filePath={WebUtility.UrlEncode(remoteFilePath)}", "POST", "");
                return bool.Parse(result);
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
                return false;
            }
        }

        public List<string> ExploreDirectory(string directoryName)
        {
            try
            {
                // On failure an empty list is returned, so UploadDirectory then treats every local
                // file as absent remotely and uploads it.
                string result = _client.DownloadString(_baseUrl + $"/FileStorage/ExploreDirectory?directoryName={WebUtility.UrlEncode(directoryName)}");
                return ParseJsonStringArray(result);
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
                return new List<string>();
            }
        }

        /// <summary>
        /// Example: ["a/x.txt","a/y.txt"] loses its brackets, is split on the quote-comma-quote
        /// between items into two pieces, and each piece loses its outer quote, giving a/x.txt and
        /// a/y.txt. "[]" yields an empty list because empty entries are dropped.
        /// </summary>
        private List<string> ParseJsonStringArray(string jsonArray)
        {
            try
            {
                var parsedArray = new List<string>();
                jsonArray = jsonArray.Trim('[', ']'); // Remove square brackets

                // Split the string by commas

                var elements = jsonArray.Split(new[] { "\",\"" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var element in elements)
                {
                    parsedArray.Add(element.Trim('\"')); // Remove quotation marks
                }

                return parsedArray;
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
            }

            return null;
        }
      
        /// <summary>
        /// Hands the transfer to FileUploader with the destination in the query string; true means
        /// only that the call returned without throwing.
        /// </summary>
        public bool UploadFile(string localFilePath, string remoteFilePath)
        {
            try
            {
                var fileUploader = new FileUploader();

                var url = _baseUrl + $"/FileStorage/UploadFile?destPath={WebUtility.UrlEncode(remoteFilePath)}";

                fileUploader.UploadFile(url, localFilePath);

                return true;
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
                return false;
            }
        }

        /// <summary>
        /// Returns the response body as bytes, or null after logging on any error.
        /// </summary>
        public byte[] DownloadFile(string remoteFilePath)
        {
            try
            {
                return _client.DownloadData(_baseUrl + $"/FileStorage/DownloadFile?filePath={WebUtility.UrlEncode(remoteFilePath)}");
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
                return null;
            }
        }
    }
}
