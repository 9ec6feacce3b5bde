/*
 * Checks that the banner ad loads in its own browser control without asking for the system
 * browser, that it gets height 69 after the timed reload, and that a link followed inside the ad
 * asks for a WebBrowserTask while the ad control keeps its page.
 */
using Microsoft.Phone;
using Xunit;

namespace dornedex.Tests
{
    public class BannerAdTests : PhoneTest
    {
        [Fact]
        public void AdvOnLoadsTheAdAtHeight69AndALinkInItStartsTheBrowser()
        {
            string screen = Open("demo");
            Assert.Contains("browser advBrowser: http://www.mobileplatform.example/ad/getAd/demo", screen);
            Assert.DoesNotContain("WebBrowserTask", screen);
            // The height is set when the ad reloads (every 30 s) with the configuration in.
            PhoneHost.AdvanceTime(30000);
            Assert.Equal(69, phone.Find("advBrowser").Height);

            screen = phone.Do("link advBrowser http://www.example.com/offer");
            Assert.Contains("asked: WebBrowserTask: http://www.example.com/offer", screen);
            Assert.Contains("browser advBrowser: http://www.mobileplatform.example/ad/getAd/demo", screen);
        }
    }
}
