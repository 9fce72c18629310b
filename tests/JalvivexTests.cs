/*
 * Tests the Jalvivex helper library on its own. It covers the static log service writing to a
 * temporary file, JSON and XML serialization through the small nested model types, and creation of
 * the per-user and machine-wide application folders. It also covers the HTTP helpers against a
 * one-shot HttpListener on a free local port. Each test works on fresh Guid-based names, so files
 * and folders from one test never clash with another's.
 */
using Jalvivex.Log;
using Jalvivex.Log.Enums;
using Jalvivex.OS;
using Jalvivex.Services.HTTP;
using Jalvivex.Services.Serializer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace UDS.Tests
{
    public class JalvivexTests
    {
        public interface IShape { }
        public class Square : IShape { public int Side { get; set; } }
        public class Holder
        {
            public string Name { get; set; }
            public int Count { get; set; }
            /// <summary>
            /// The converter is typed with Square, so reading JSON into the interface-typed Shape
            /// yields a Square, as the JSON test expects.
            /// </summary>
            [JsonConverter(typeof(JSON.JSONConverter<Square>))]
            public IShape Shape { get; set; }
        }
        /// <summary>
        /// Here the converter sits on the class itself; the JSON test expects Radius to round-trip
        /// through it unchanged.
        /// </summary>
        [JsonConverter(typeof(JSON.JSONConverter<Circle>))]
        public class Circle { public int Radius { get; set; } }

        [Fact]
        public void LogServiceWritesEveryLevelToItsFileDropsBlankMessagesAndStopsWhenDisabled()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            LogService.Init(file);
            // Writes one line per LoggerLevel value. The asserts below show each level's tag in
            // the file; for example, LOGGER_LEVEL_WARNING appears as [Warn].
            foreach (LoggerLevel level in Enum.GetValues(typeof(LoggerLevel)))
            {
                LogService.Write("write " + level, level);
            }
            LogService.Warn("warned");
            // A whitespace-only and an empty message; the six-line count below shows neither is
            // written.
            LogService.Error("  ");
            LogService.Write("");

            var text = UdsFixture.ReadLog(file);
            Assert.Contains("[Debug] write LOGGER_LEVEL_DEBUG", text);
            Assert.Contains("[Info] write LOGGER_LEVEL_INFO", text);
            Assert.Contains("[Warn] write LOGGER_LEVEL_WARNING", text);
            Assert.Contains("[Error] write LOGGER_LEVEL_ERROR", text);
            Assert.Contains("[Fatal] write LOGGER_LEVEL_FATAL_ERROR", text);
            Assert.Contains("[Warn] warned", text);
            // Six lines: the five level lines from the loop plus the Warn call.
            Assert.Equal(6, text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);

            // Once disabled, further writes must not reach the file.
            LogService.DisableLogger();
            LogService.Error("after disable");
            Assert.DoesNotContain("after disable", UdsFixture.ReadLog(file));
        }

        [Fact]
        public void JsonSerializeHonoursItsFlagsAndTheConverterWorksOnAPropertyAndOnAClass()
        {
            var holder = new Holder();
            // With the default flags, the null Name and Shape and the zero Count are all left out,
            // giving {}.
            Assert.Equal("{}", JSON.Serialize(holder));
            // With flags (true, false), nulls are still dropped but the zero Count is written;
            // with (false, false), every property appears.
            Assert.Equal("{\"Count\":0}", JSON.Serialize(holder, true, false));
            Assert.Equal("{\"Name\":null,\"Count\":0,\"Shape\":null}", JSON.Serialize(holder, false, false));

            var read = JSON.Deserialize<Holder>("{\"Name\":\"a\",\"Shape\":{\"Side\":3}}");
            Assert.Equal(3, Assert.IsType<Square>(read.Shape).Side);

            Assert.Equal("{\"Radius\":2}", JSON.Serialize(new Circle { Radius = 2 }));
            Assert.Equal(5, JSON.Deserialize<Circle>("{\"Radius\":5}").Radius);
        }

        [Fact]
        public void XmlRoundTripsAndHonoursDeclarationAndEncoding()
        {
            var xml = XML.Serialize(new Square { Side = 4 });
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);
            Assert.Equal(4, XML.Deserialize<Square>(xml).Side);
            // Passing Encoding.Unicode changes the declared encoding to utf-16. The bool overload
            // with true drops the declaration, so the output starts at the root element.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?>", XML.Serialize(new Square(), Encoding.Unicode));
            Assert.StartsWith("<Square>", XML.Serialize(new Square(), true));
        }

        [Fact]
        public void FileSystemCreatesAndReturnsItsFolders()
        {
            var name = "uds-test-" + Guid.NewGuid();
            // Both folder helpers must create the folder and return a path ending in the given
            // name; each folder is deleted again afterwards.
            foreach (var path in new[] { FileSystem.CreateAppDataPath(name), FileSystem.CreateProgrammDataAppPath(name) })
            {
                Assert.EndsWith(name, path);
                Assert.True(Directory.Exists(path));
                Directory.Delete(path);
            }
        }

        [Fact]
        public async Task HttpServiceSendsQueryHeadersAndBodyAndReturnsAFailedAnswer()
        {
            // The decimal is written with a dot and the space is escaped as %20; the auth header
            // is Basic plus the Base64 of id:token.
            Assert.Equal("a=1.5&b=x%20y", HTTPService.GetUrlQuery(new Dictionary<string, object> { ["a"] = 1.5m, ["b"] = "x y" }));
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("id:token")), HTTPService.GetBasicAuthHeader("id", "token"));

            var url = $"http://127.0.0.1:{UdsFixture.FreePort()}/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // Serves exactly one request, echoing method, query, the X-Test header and the
                // body as text with status 409.
                var answer = Task.Run(async () =>
                {
                    var ctx = await listener.GetContextAsync();
                    var body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    var text = Encoding.UTF8.GetBytes($"{ctx.Request.HttpMethod} {ctx.Request.Url.Query} {ctx.Request.Headers["X-Test"]} {body}");
                    ctx.Response.StatusCode = 409;
                    ctx.Response.OutputStream.Write(text, 0, text.Length);
                    ctx.Response.Close();
                });
                // PostJSON must send the object as compact JSON and hand back the 409 answer with
                // its body instead of throwing.
                var response = await HTTPService.PostJSON(url + "?q=1", new { partialAmount = 2.5m }, new Dictionary<string, string> { ["X-Test"] = "h" });
                await answer;
                Assert.Equal(409, response.StatusCode);
                Assert.Equal("POST ?q=1 h {\"partialAmount\":2.5}", response.Response);
            }
        }
    }
}
