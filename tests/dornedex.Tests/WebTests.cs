/*
 * Checks the three ways a category shows web content: decoded text rendered as HTML, a site
 * browsed inside the app with its own back history, and an address handed to the external browser.
 * The second test checks that following a link after stepping back discards the entries ahead.
 */
using Xunit;

namespace dornedex.Tests
{
    public class WebTests : PhoneTest
    {
        [Fact]
        public void TextIsDecodedSiteLoadsInsideBackStepsThroughLinksOutsideStartsTheBrowser()
        {
            Open("demo");
            string screen = phone.Do("select MainListBox 6");
            // Accented characters arrive decoded, while the ampersand stays an HTML entity.
            Assert.Contains("browser webBrowser: html <html><body><h1>About us</h1><p>Demo app of the stand-in platform server. Città, caffè &amp; più.", screen);
            phone.Do("back");

            Assert.Contains("browser webBrowser: http://www.mobileplatform.example/pages/site.html", phone.Do("select MainListBox 7"));
            phone.Do("link webBrowser http://www.mobileplatform.example/pages/article1.html");
            phone.Do("link webBrowser http://www.mobileplatform.example/pages/article2.html");
            // Back first steps through the followed links and leaves to the main page only after
            // the start page.
            Assert.Contains("browser webBrowser: http://www.mobileplatform.example/pages/article1.html", phone.Do("back"));
            Assert.Contains("browser webBrowser: http://www.mobileplatform.example/pages/site.html", phone.Do("back"));
            Assert.StartsWith("=== MainPage", phone.Do("back"));

            // This entry opens outside the app, so only the browser task is asked for.
            Assert.Contains("asked: WebBrowserTask: http://www.mobileplatform.example/pages/blog.html", phone.Do("select MainListBox 8"));
        }

        [Fact]
        public void ALinkFollowedAfterStepsBackDropsTheStepsAhead()
        {
            Open("lowdemo"); // opens on its first tab, the site inside
            phone.Do("link webBrowser http://www.mobileplatform.example/pages/article1.html");
            phone.Do("link webBrowser http://www.mobileplatform.example/pages/article2.html");
            phone.Do("back");
            // A new link after a back replaces article2, the entry that was ahead.
            phone.Do("link webBrowser http://www.mobileplatform.example/pages/video.html");
            phone.Do("select TabBarListBox 1");
            // Shown again, the page reloads the entry it was on: the last link, not the dropped article2.
            Assert.Contains("asked: WebBrowser: http://www.mobileplatform.example/pages/video.html", phone.Do("back"));
            // The history behind the current entry is kept, so the next back goes to article1.
            Assert.Contains("asked: WebBrowser: http://www.mobileplatform.example/pages/article1.html", phone.Do("back"));
        }
    }
}
