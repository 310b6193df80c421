/*
 * Tests the helper library used by the client and storage code. It covers JSON conversion and
 * payload headers, the shape check on JSON text, the ActionResponse envelope, the security key,
 * model definitions built from attributes, URL and query helpers, typed config reading and the
 * tagged file logger. Several asserts depend on the test settings named in the comments, such as
 * Timeout, AppSubRoute, errShowStackTrace and the log format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Welrilio.Helpers;
using WelriLio.WebTools.API;
using WelriLio.WebTools.Client;
using WelriLio.WebTools.Contracts;
using Xunit;

namespace WelriLioSeldeTix.Tests
{
    public class WelriLioTests
    {
        public class Sample
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// Each property exercises one rule of Definitions: an AllowNull attribute, an Alias, a
        /// PayLoad type, a byte array, and a plain class type that is left out.
        /// </summary>
        public class Model
        {
            [AllowNull(true)]
            public string Name { get; set; }
            [Alias("n")]
            public int Count { get; set; }
            public PayLoad<Sample> Load { get; set; }
            public byte[] Data { get; set; }
            public Sample Ignored { get; set; }
        }

        [Fact]
        public void JsonRoundTripsLeavesNullsOutAndAddsPayload()
        {
            var json = new Sample { Count = 2 }.ToJson();
            // Name is null and is left out of the JSON, while Count is written.
            Assert.Equal("{\"Count\":2}", json);
            Assert.Equal(2, json.FromJson<Sample>().Count);
            // Blank text gives null instead of an exception, and a null object gives null JSON.
            Assert.Null(" ".FromJson<Sample>());
            Assert.Null(((object)null).ToJson());
            // A bad member is skipped, the rest is kept.
            Assert.Equal("a", "{\"Name\":\"a\",\"Count\":\"many\"}".FromJson<Sample>().Name);

            var headers = new Dictionary<string, object> { { "obj", "old" } };
            headers.AddPayload(new Sample { Name = "b" });
            // AddPayload replaces the existing "obj" entry with the object's JSON, holding both
            // members.
            Assert.Equal("{\"Name\":\"b\",\"Count\":0}", headers["obj"]);
        }

        [Fact]
        public void IsValidJsonChecksOnlyTheShape()
        {
            Assert.True(JsonTools.IsValidJson(" [1] "));
            // Only the outer brackets are checked: "{bad}" passes though it would not parse, while
            // "{x", with no closing brace, fails.
            Assert.True(JsonTools.IsValidJson("{bad}"));
            Assert.False(JsonTools.IsValidJson("{x"));
            Assert.False(JsonTools.IsValidJson(null));
        }

        [Fact]
        public void EnvelopeMarksSuccessAndErrorsWithInnerMessageAndStackTrace()
        {
            var ok = ActionResponse<int>.MarkSuccess(5);
            Assert.Equal("OK", ok.Results);
            Assert.Equal(5, ok.ToJson().ParseActionResponse<int>().Data);

            Exception thrown;
            try
            {
                throw new InvalidOperationException("outer", new Exception("inner"));
            }
            catch (Exception ex)
            {
                thrown = ex;
            }
            var error = ActionResponse<string>.MarkError(thrown, "data");
            Assert.Equal("error", error.Results);
            Assert.Equal("data", error.Data);
            // Error begins with the outer message and also carries the inner one.
            Assert.StartsWith("outer", error.Error);
            Assert.Contains("inner", error.Error);
            // errShowStackTrace is true in the tests' settings.
            Assert.Contains(nameof(EnvelopeMarksSuccessAndErrorsWithInnerMessageAndStackTrace), error.Error);
        }

        [Fact]
        public void ReplyWithWrongDataShapeKeepsItsStatus()
        {
            // "many" can't become an int, so Data falls back to 0 while Results and Error are
            // still read.
            var response = "{\"Results\":\"error\",\"Error\":\"bad\",\"Data\":\"many\"}".ParseActionResponse<int>();
            Assert.Equal("error", response.Results);
            Assert.Equal("bad", response.Error);
            Assert.Equal(0, response.Data);
        }

        [Fact]
        public void SecurityAddsTheKeyAndVerifiesIt()
        {
            // Secure adds the key under the name "srqK", which VerifySecure then accepts.
            var headers = new Dictionary<string, object>().Secure();
            Security.VerifySecure(headers);
            Assert.Equal("srqK", Security.SecurityParam);

            headers["srqK"] = "wrong";
            // A wrong key and a missing key both throw AccessViolationException.
            Assert.Throws<AccessViolationException>(() => Security.VerifySecure(headers));
            Assert.Throws<AccessViolationException>(() => Security.VerifySecure(new Dictionary<string, object>()));

            // A key already there is kept.
            Security.SecureRequest(headers);
            Assert.Equal("wrong", headers["srqK"]);

            // The page carries a value that is the Base64 of the UTF-8 bytes of "srqK", the
            // encoding EncapsulatedEncryption.Decrypt reverses.
            Assert.Contains("value=\"" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("srqK")) + "\"", Security.SecurePage());
        }

        [Fact]
        public void DefinitionsFollowTheModelAttributes()
        {
            // Count is nullable by argument and Name by its AllowNull attribute, so AcceptsNull
            // holds both. The secure variant also adds "srqK" as a string entry.
            var definitions = Definitions.FromModelSecure(typeof(Model), new[] { "Count" });
            Assert.Equal("string", definitions["Name"]);
            Assert.Equal("int", definitions["Count"]);
            Assert.Equal("payload", definitions["Load"]);
            Assert.Equal("Byte[]", definitions["Data"]);
            Assert.False(definitions.ContainsKey("Ignored"));
            Assert.Equal(new[] { "Name", "Count" }, definitions.AcceptsNull);
            Assert.Equal("n", definitions.AliasDictonary["Count"]);
            Assert.True(definitions.IsSecureRequest);
            Assert.Equal("string", definitions["srqK"]);

            // Types given directly are named by the library's own rules, so DateTime becomes
            // "datetime", while the string form keeps the text as given.
            var fromTypes = Definitions.FromDictonary(new Dictionary<string, Type> { { "when", typeof(DateTime) } }, new[] { "when" });
            Assert.Equal("datetime", fromTypes["when"]);
            Assert.Contains("when", fromTypes.AcceptsNull);
            Assert.Equal("payload", Definitions.FromPayLoad(typeof(Sample))["obj"]);
            Assert.Equal("custom", Definitions.FromDictonary(new Dictionary<string, string> { { "a", "custom" } })["a"]);
            Assert.Equal(3, PayLoad<int>.CreateInstance(3).Model);
        }

        [Fact]
        public void UrlHelpersJoinRoutesAndParameters()
        {
            // Slashes at the joins are collapsed so the parts are separated by exactly one '/'.
            Assert.Equal("http://h/a/b", URLHelpers.UrlCombine("http://h/", "/a", "b"));
            // AppSubRoute is "/app/" in the tests' settings.
            Assert.Equal("/users", "/app/users".ParseRequestRoute());
            Assert.Equal("/other", "/other".ParseRequestRoute());
            Assert.Equal("http://h", "http://h/".VerifyUrlNotEndingWithSlash());
            Assert.Equal("a", "/a".VerifyUrlNotStaringWithSlash());
            Assert.Equal("/a", "a".VerifyStartingRouteWithSlash());

            // A byte array is written as Base64 text and a null value stays null; converting back
            // keeps the Base64 string.
            var values = new Dictionary<string, object> { { "b", new byte[] { 1, 2 } }, { "n", null } }.ToNameValueCollection();
            Assert.Equal("AQI=", values["b"]);
            Assert.Null(values["n"]);
            Assert.Equal("AQI=", values.ToParametersDictonary()["b"]);

            var parameters = new { Name = "a b", Price = 1.5m, Skipped = new int[0] }.ToParams();
            Assert.Equal(1.5, parameters["Price"]);
            Assert.False(parameters.ContainsKey("Skipped"));
            parameters["Empty"] = null;
            // Members keep their order, the space becomes '+', and a null value gives nothing
            // after '='.
            Assert.Equal("Name=a+b&Price=1.5&Empty=", parameters.ToQueryString());
            Assert.Equal(string.Empty, ModernAPIClient.NoParams.ToQueryString());
        }

        [Fact]
        public void ConfigReadsTypedValuesWithDefaults()
        {
            // Values are converted to the type of the default. "/app/" can't become an int, so 7
            // comes back, and "timeout" does not match "Timeout", so its default is given too.
            Assert.Equal(3000, Config.Instance.GetValueFromConfig("Timeout", 60000));
            Assert.Equal(7, Config.Instance.GetValueFromConfig("AppSubRoute", 7));
            Assert.True(Config.Instance.GetValueFromConfig("errShowStackTrace", false));
            Assert.True(Config.Instance.GetValueFromConfig("Missing", true));
            Assert.Equal("/app/", Config.Instance.GetValueFromConfig("AppSubRoute", "/"));
            Assert.Equal("none", Config.Instance.GetValueFromConfig("timeout", "none"));
        }

        [Fact]
        public void LoggerWritesEachTagToItsFile()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "logger_test.log");
            // The file is removed first so the text read back starts with this test's entries.
            File.Delete(path);
            // The tag "logger/test" selects logs/logger_test.log and is written as "logger_test",
            // with '/' turned into '_'.
            Logger.Instance.Info("one", "logger/test");
            Logger.Instance.Warn("two", "logger/test");
            Logger.Instance.Verbose("three", "logger/test");
            Logger.Instance.Error(new Exception("four", new Exception("five")), "logger/test");
            var text = File.ReadAllText(path);
            // MrLogFormattedString is "@@Tag|@@Type|@@Msg\n" in the tests' settings.
            Assert.StartsWith("logger_test|info|one\nlogger_test|warning|two\nlogger_test|verbose|three\nlogger_test|Error|four", text);
            // The inner exception's message is written too.
            Assert.Contains("five", text);
        }
    }
}
