using SeldeTix.Platforms.MultiServer;
using SeldeTix.Platforms.MultiServer.Helpers;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;

namespace SeldeTix.Optimizer.Logic.Storage
{
    /// <summary>
    /// Posts one local file as the multipart part "file", with a new web client for each call.
    /// Throws a WebException when no reply came or the reply is not OK.
    /// </summary>
    public class FileUploader
    {
        public MultiPartFormUpload.UploadResponse UploadFile(string url, string localFilePath)
        {
            using (var client = new WebClientWithTimeout())
            {
                var files = new List<byte[]> { File.ReadAllBytes(localFilePath) };
                var response = new MultiPartFormUpload().Upload(url, new NameValueCollection(), new NameValueCollection(), files, client, "file");
                if (response == null || response.HttpStatusCode != HttpStatusCode.OK)
                {
                    throw new WebException($"Upload to {url} failed: {response?.HttpStatusCode} {response?.ResponseBody}");
                }
                return response;
            }
        }
    }
}
