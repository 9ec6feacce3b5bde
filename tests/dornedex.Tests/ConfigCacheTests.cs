/*
 * Tests the cached configuration: the first start sends an empty md5, a later start sends the hash
 * of the cached file and gets a not-modified answer, and with the server stopped the cached list
 * and info button still show.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using dornedex.Server;
using Phone;
using Xunit;

namespace dornedex.Tests
{
    public class ConfigCacheTests : PhoneTest
    {
        [Fact]
        public void SecondStartSendsTheCachedMd5AndShowsTheCacheAlsoWithTheServerGone()
        {
            Open("demo");
            Assert.Equal("", LastConfigRequest().FormValue("md5"));

            // Device.Start gives a new phone, but the isolated store still holds the file that the
            // first start wrote, so this counts as a second start.
            phone = Device.Start();
            string screen = Open("demo");
            ServerRequest again = LastConfigRequest();
            Assert.Equal(StandInServer.Md5Hex(Cached(App.jsonFileName)), again.FormValue("md5"));
            Assert.True(again.NotModified);
            Assert.Contains("list MainListBox: 13 items", screen);

            server.Stop();
            phone = Device.Start();
            screen = Open("demo");
            Assert.Contains("list MainListBox: 13 items", screen);
            Assert.Contains("text: Closed", screen);
            Assert.Contains("image InfoButton", screen);
        }

        [Fact]
        public void AConfigurationThatDoesNotParseIsNotCached()
        {
            // The JSON stops after an open array, so it cannot parse; the list shows 0 items and
            // no file is written.
            using (ServerWith(data => File.WriteAllText(Path.Combine(data, "apps/demo/infos.json"), "{\"layout\": \"grid\", \"categories\": [")))
            {
                Assert.Contains("list MainListBox: 0 items", Open("demo"));
                Assert.False(IsolatedStorageFile.GetUserStoreForApplication().FileExists(App.jsonFileName));
            }
        }

        ServerRequest LastConfigRequest()
        {
            // Last picks the most recent configuration call, which after two starts is the second
            // one; it throws if no request matches.
            return server.Requests.Last(r => r.Path == "feedconverter/getJSON" && r.FormValue("url").EndsWith("/demo/infos"));
        }

        static string Cached(string file)
        {
            using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
            using (var reader = new StreamReader(isf.OpenFile(file, FileMode.Open)))
                return reader.ReadToEnd();
        }
    }
}
