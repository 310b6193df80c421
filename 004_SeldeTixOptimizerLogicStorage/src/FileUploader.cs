using SeldeTix.Platforms.MultiServer;
using SeldeTix.Platforms.MultiServer.Helpers;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace SeldeTix.Optimizer.Logic.Storage
{
    /// <summary>
    /// Posts one local file as the multipart part "file", with a new web client for each call.
    /// </summary>
    public class FileUploader
    {
        public MultiPartFormUpload.UploadResponse UploadFile(string url, string localFilePath)
        {
            using (var client = new WebClientWithTimeout())
            {
                var files = new List<byte[]> { File.ReadAllBytes(localFilePath) };
                return new MultiPartFormUpload().Upload(url, new NameValueCollection(), new NameValueCollection(), files, client, "file");
            }
        }
    }
}
