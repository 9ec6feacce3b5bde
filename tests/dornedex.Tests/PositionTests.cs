/*
 * Checks that a feed request carries the last GPS fix the phone reported before the category was
 * opened.
 */
using System.Linq;
using dornedex.Server;
using Xunit;

namespace dornedex.Tests
{
    public class PositionTests : PhoneTest
    {
        [Fact]
        public void FeedRequestCarriesTheLastFix()
        {
            Open("demo");
            phone.Do("gps 45.4642 9.19");
            phone.Do("select MainListBox 0");
            ServerRequest feed = server.Requests.Last(r => r.Path == "feedconverter/get");
            // Coordinates are sent with ten decimals, so 9.19 becomes 9.1900000000.
            Assert.Equal("45.4642000000", feed.FormValue("latitude"));
            Assert.Equal("9.1900000000", feed.FormValue("longitude"));
        }
    }
}
