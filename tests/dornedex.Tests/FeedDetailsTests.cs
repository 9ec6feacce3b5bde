/*
 * Covers the feed detail page. One test wraps the item content with a viewport tag and the
 * category's CSS, and checks that Prev and Next stop at the ends without asking for anything. It
 * also checks that sharing passes the current link to SMS, e-mail or a share page, and that back
 * closes the share panel before leaving the page. The other tests check that a slider category
 * fetches its own feed and that an empty feed shows no footer.
 */
using System.IO;
using Microsoft.Phone.Controls;
using Xunit;

namespace dornedex.Tests
{
    public class FeedDetailsTests : PhoneTest
    {
        [Fact]
        public void ContentWithCssAndHeaderPrevNextStopAtTheEndsAndSharingCarriesTheLink()
        {
            Open("demo");
            // The first selection of entry 0 opens the category and the second opens its first
            // item, whose HTML is then read back from the browser control.
            phone.Do("select MainListBox 0");
            phone.Do("select MainListBox 0");
            Assert.Equal("<meta name=\"viewport\" content=\"width=device-width\"/><style type=\"text/css\">body{font-family:Georgia;color:#212121}h1{font-size:20px}</style><h1>New opening hours</h1><p>From Monday we open at nine, caffè included.</p>",
                phone.Find<WebBrowser>("webBrowser").SaveToString());

            // Prev on the first item keeps the same title and asks for nothing, so the list does
            // not wrap at its start.
            string screen = phone.Do("click PrevButton");
            Assert.Contains("text PageTitle: New opening hours", screen);
            Assert.DoesNotContain("asked:", screen);

            screen = phone.Do("click NextButton");
            Assert.Contains("text PageTitle: Summer festival", screen);
            // The second item carries a page link, so moving to it also asks the browser control
            // to load that page.
            Assert.Contains("asked: WebBrowser: http://www.mobileplatform.example/pages/article2.html", screen);

            phone.Do("click ShareButton");
            Assert.Contains("asked: SmsComposeTask: to= body=http://www.mobileplatform.example/pages/article2.html", phone.Do("click SMSButton"));
            phone.Do("click ShareButton");
            Assert.Contains("asked: EmailComposeTask: to= subject=Share this body=http://www.mobileplatform.example/pages/article2.html", phone.Do("click EmailButton"));
            phone.Do("click ShareButton");
            Assert.Contains("asked: WebBrowserTask: http://api.addthis.com/oexchange/0.8/offer?url=http%3A%2F%2Fwww.mobileplatform.example%2Fpages%2Farticle2.html&title=Summer%20festival", phone.Do("click ShareThisButton"));

            // Next from the second item asks for the system browser with the third item's link.
            // The following Next shows the last item, and a further Next stays on it without
            // asking for anything.
            Assert.Contains("asked: WebBrowserTask: http://news.example.org/story/3", phone.Do("click NextButton"));
            Assert.Contains("text PageTitle: Notice", phone.Do("click NextButton"));
            screen = phone.Do("click NextButton");
            Assert.Contains("text PageTitle: Notice", screen);
            Assert.DoesNotContain("asked:", screen);

            phone.Do("click ShareButton");
            // While the share panel is open, the first back only closes it; the second back leaves
            // the page.
            screen = phone.Do("back");
            Assert.StartsWith("=== XMLFeedsDetailsPage", screen);
            Assert.DoesNotContain("SMSButton", screen);
            Assert.StartsWith("=== ContentPage", phone.Do("back"));
        }

        [Fact]
        public void ASliderCategoryLoadsTheFeedItself()
        {
            Open("demo");
            string screen = phone.Do("select MainListBox 1");
            Assert.StartsWith("=== XMLFeedsDetailsPage", screen);
            Assert.Contains("text PageTitle: First headline", screen);
            Assert.Contains("browser webBrowser: html <style type=\"text/css\">p{margin:4px}h2{color:#0D47A1}</style><h2>First headline</h2>", screen);
            Assert.Contains(server.Requests, r => r.Path == "feedconverter/get" && r.FormValue("url") == "http://www.mobileplatform.example/feeds/headlines.xml");
            Assert.Contains("text PageTitle: Second headline", phone.Do("click NextButton"));
        }

        [Fact]
        public void ASliderWithNoItemsShowsNoFooter()
        {
            // An RSS channel with no item elements.
            using (ServerWith(data => File.WriteAllText(Path.Combine(data, "feeds/headlines.xml"), "<rss version=\"2.0\"><channel><title>Headlines</title></channel></rss>")))
            {
                Open("demo");
                string screen = phone.Do("select MainListBox 1");
                Assert.StartsWith("=== XMLFeedsDetailsPage", screen);
                Assert.DoesNotContain("progress", screen);
                Assert.DoesNotContain("ShareButton", screen);
            }
        }
    }
}
