using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using SeldeTix.Optimizer.Logic.Storage;
using SeldeTix.Platforms.MultiServer;
using SeldeTix.Platforms.MultiServer.Helpers;
using WelriLio.WebTools.Client;
using Xunit;

namespace WelriLioSeldeTix.Tests
{
    /// <summary>
    /// Against the web stand-in that stubs/run starts, which echoes what it receives.
    /// </summary>
    public class WebTests
    {
        private const string Host = "http://127.0.0.1:5080/";

        [Fact]
        public void ApiCallsSendTheirParametersAndTheKeyOnlyWhenSecure()
        {
            using (var client = new ModernAPIClient(Host))
            {
                // The space in "a b" survives the trip, so whatever encoding is applied on the way
                // out is undone on arrival.
                var get = client.GetAction<Dictionary<string, string>>("Items", "Find", new Dictionary<string, object> { { "name", "a b" } });
                Assert.Equal(new Dictionary<string, string> { { "name", "a b" } }, get);

                // With the last argument true, the key is added under "srqK"; the integer 2 comes
                // back as the text "2".
                var post = client.PostAction<Dictionary<string, string>>("Items", "Save", new Dictionary<string, object> { { "count", 2 } }, true);
                Assert.Equal("2", post["count"]);
                Assert.Equal("YOUR_SECURITY_KEY", post["srqK"]);

                // Static routes work with or without a leading '/'.
                var secureGet = client.GetStatic<Dictionary<string, string>>("api/Items/Find", new Dictionary<string, object> { { "x", "1" } }, true);
                Assert.Equal("YOUR_SECURITY_KEY", secureGet["srqK"]);
                Assert.Equal("1", client.PostStatic<Dictionary<string, string>>("/api/Items/Save", new Dictionary<string, object> { { "x", "1" } })["x"]);

                // With no parameters the key is still sent, and the shared NoParams is left empty.
                Assert.Equal("YOUR_SECURITY_KEY", client.GetAction<Dictionary<string, string>>("Items", "Find", null, true)["srqK"]);
                Assert.Equal("YOUR_SECURITY_KEY", client.PostAction<Dictionary<string, string>>("Items", "Save", ModernAPIClient.NoParams, true)["srqK"]);
                Assert.Empty(ModernAPIClient.NoParams);
            }
        }

        [Fact]
        public void ErrorEnvelopeGivesItsErrorOrDefaultAndAMissingRouteGivesNull()
        {
            using (var client = new ModernAPIClient(Host))
            {
                var wrongKey = new Dictionary<string, object> { { "srqK", "wrong" } };
                // A wrong key gives an envelope with Results "error" and Error "Access Denied".
                // The calls without "Response" then give the envelope's default data, null here,
                // and a missing route gives a null envelope.
                Assert.Equal("Access Denied", client.GetActionResponse<JObject>("Items", "Find", wrongKey).Error);
                Assert.Equal("error", client.PostActionResponse<JObject>("Items", "Save", wrongKey).Results);
                Assert.Null(client.GetAction<JObject>("Items", "Find", wrongKey));
                Assert.Null(client.PostAction<JObject>("Items", "Save", wrongKey));
                Assert.Null(client.GetStaticResponse<JObject>("/missing", ModernAPIClient.NoParams));
                Assert.Null(client.PostStaticResponse<JObject>("/missing", ModernAPIClient.NoParams));
            }
        }

        [Fact]
        public void FileUploadSendsTheFile()
        {
            var file = Path.Combine(StorageTests.NewTree("web-upload"), "a.txt");
            using (var client = new ModernAPIClient(Host))
            {
                var data = client.PostFileAction<JObject>("Files", "Upload", file, true);
                Assert.Equal(1, (int)data["file"]);
                Assert.Equal("YOUR_SECURITY_KEY", (string)data["srqK"]);
                Assert.Equal(1, (int)client.PostFileActionResponse<JObject>("Files", "Upload", file).Data["file"]);
                Assert.Null(client.PostFileStatic<JObject>("/missing", file));
            }
        }

        [Fact]
        public void MultiPartUploadSendsFieldsAndFiles()
        {
            var fields = new NameValueCollection { { "a", "1" }, { "b", "two" } };
            var files = new List<byte[]> { new byte[3], new byte[5] };
            using (var client = new WebClientWithTimeout())
            {
                // Each name-value field comes back in Data, and the two byte arrays sent under the
                // "files" part come back as their lengths, 3 and 5.
                var response = new MultiPartFormUpload().Upload(Host + "api/Files/Upload", new NameValueCollection(), fields, files, client, "files");
                Assert.Equal(HttpStatusCode.OK, response.HttpStatusCode);
                var data = JObject.Parse(response.ResponseBody)["Data"];
                Assert.Equal("1", (string)data["a"]);
                Assert.Equal("two", (string)data["b"]);
                Assert.Equal(new[] { 3, 5 }, data["files"].ToObject<int[]>());
            }

            using (var client = new WebClientWithTimeout())
            {
                // A missing route is reported as NotFound in the response rather than thrown,
                // which is why FileUploader checks the status itself.
                var missing = new MultiPartFormUpload().Upload(Host + "missing", new NameValueCollection(), fields, files, client);
                Assert.Equal(HttpStatusCode.NotFound, missing.HttpStatusCode);
            }
        }

        [Fact]
        public void WebClientGivesUpAfterItsTimeout()
        {
            // Port 0 lets the system choose a free port. The listener never accepts or answers, so
            // the request connects and then waits for a reply that does not come.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var client = new WebClientWithTimeout())
                {
                    // Timeout is 3000 ms in the tests' settings.
                    Assert.Equal(3000, client.Timeout);
                    var watch = Stopwatch.StartNew();
                    var error = Assert.Throws<WebException>(() => client.DownloadString("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/"));
                    Assert.Equal(WebExceptionStatus.Timeout, error.Status);
                    // The range leaves room below and above 3000 ms for timer and machine slack.
                    Assert.InRange(watch.ElapsedMilliseconds, 2500, 10000);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void WebStorageMakesTheFiveCallsAndTakesATree()
        {
            var storage = StorageManagerFactory.CreateInstance("web");
            StorageTests.FiveCalls(storage, "web-calls");
            StorageTests.MirrorsTree(storage, "web-mirror");

            var file = Path.Combine(StorageTests.NewTree("web-failed"), "a.txt");
            // An upload to a route that is not there and one to port 1 both return false instead
            // of throwing.
            Assert.False(new WebAPIStorageManager(Host + "nothere").UploadFile(file, "x/a.txt"));
            Assert.False(new WebAPIStorageManager("http://127.0.0.1:1/fm").UploadFile(file, "x/a.txt"));

            // Files that fail to upload are left out of the mirror's log.
            var log = new StringBuilder();
            StorageManagerFactory.UploadDirectory(Path.GetDirectoryName(file), "x", new WebAPIStorageManager(Host + "nothere"), log);
            // Only the folder line remains, because both file uploads returned false.
            Assert.Equal(">>:x/sub\n", log.ToString().Replace("\r", ""));
        }
    }
}
