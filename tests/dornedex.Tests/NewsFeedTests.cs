using System.IO;
using System.Linq;
using Xunit;

namespace dornedex.Tests
{
    public class NewsFeedTests : PhoneTest
    {
        int FeedRequests(string feed)
        {
            // Counts converter requests whose url form field names the given feed under the
            // platform's feeds path; converter calls for other feeds are not counted.
            return server.Requests.Count(r => r.Path == "feedconverter/get" && r.FormValue("url") == "http://www.mobileplatform.example/feeds/" + feed);
        }

        [Fact]
        public void ItemsSearchRefreshAddAndWhatAnItemOpens()
        {
            Open("demo");
            string screen = phone.Do("select MainListBox 0");
            Assert.StartsWith("=== ContentPage", screen);
            Assert.Contains("list MainListBox: 4 items", screen);
            Assert.Contains("text: New opening hours", screen);
            Assert.Contains("text: Notice", screen);

            phone.Do("tap OptionsButton");
            phone.Do("click SearchButton");
            phone.Do("type SearchBox festival");
            // Search keeps only items whose text matches, so the four items drop to the one
            // festival entry.
            screen = phone.Do("click SearchOkButton");
            Assert.Contains("list MainListBox: 1 items", screen);
            Assert.Contains("text: Summer festival", screen);
            Assert.Contains("text PageTitle: Summer festival", phone.Do("select MainListBox 0"));
            phone.Do("back");

            phone.Do("tap OptionsButton");
            screen = phone.Do("click RefreshButton");
            Assert.Contains("list MainListBox: 4 items", screen);
            // Two requests are expected: one from the first load of the category and one from the
            // refresh. A refresh that only redrew from memory would leave the count at one.
            Assert.Equal(2, FeedRequests("news.xml"));

            phone.Do("tap OptionsButton");
            screen = phone.Do("click AddButton");
            Assert.StartsWith("=== SharePage", screen);
            Assert.Contains("browser webBrowser: http://www.mobileplatform.example/pages/add.html", screen);
            phone.Do("back");

            // The items differ in what they open. Index 2 hands its link to the external browser
            // task, index 3 asks nothing, and index 0 opens the details page inside the app.
            screen = phone.Do("select MainListBox 2");
            Assert.StartsWith("=== ContentPage", screen);
            Assert.Contains("asked: WebBrowserTask: http://news.example.org/story/3", screen);
            screen = phone.Do("select MainListBox 3");
            Assert.StartsWith("=== ContentPage", screen);
            Assert.DoesNotContain("asked:", screen);
            screen = phone.Do("select MainListBox 0");
            Assert.StartsWith("=== XMLFeedsDetailsPage", screen);
            Assert.Contains("text PageTitle: New opening hours", screen);
        }

        [Fact]
        public void BackClosesAnOpenPanelFirstThenLeavingDropsTheFeedSoTheNextCategoryLoadsItsOwn()
        {
            Open("demo");
            phone.Do("select MainListBox 0");
            phone.Do("tap OptionsButton");
            // While the options panel is open, the first back only closes it and the page stays.
            string screen = phone.Do("back");
            Assert.StartsWith("=== ContentPage", screen);
            Assert.DoesNotContain("RefreshButton", screen);

            phone.Do("back");
            // Leaving has to drop the loaded feed, so category 1 shows its own headline and not
            // the previous feed's items.
            screen = phone.Do("select MainListBox 1");
            Assert.Contains("text PageTitle: First headline", screen);

            phone.Do("back");
            screen = phone.Do("select MainListBox 0");
            Assert.Contains("text: New opening hours", screen);
        }

        [Fact]
        public void AFeedOpenedAgainSendsTheCachedMd5AndShowsTheCacheAlsoWithTheServerGone()
        {
            Open("demo");
            phone.Do("select MainListBox 0");
            phone.Do("back");
            string screen = phone.Do("select MainListBox 0");
            // The second load of the same feed carries the stored digest, and the server answers
            // not modified, so the four items come from the cache.
            var again = server.Requests.Last(r => r.Path == "feedconverter/get");
            Assert.NotEqual("", again.FormValue("md5"));
            Assert.True(again.NotModified);
            Assert.Contains("list MainListBox: 4 items", screen);

            phone.Do("back");
            // With the server stopped, the cached copy still fills the list.
            server.Stop();
            screen = phone.Do("select MainListBox 0");
            Assert.Contains("list MainListBox: 4 items", screen);
            Assert.Contains("text: Summer festival", screen);
        }

        [Fact]
        public void AFeedThatCannotBeHadEndsTheProgress()
        {
            // The server copy lacks news.xml; disposing the returned server stops it when the
            // block ends.
            using (ServerWith(data => File.Delete(Path.Combine(data, "feeds/news.xml"))))
            {
                Open("demo");
                string screen = phone.Do("select MainListBox 0");
                Assert.Contains("list MainListBox: 0 items", screen);
                // A failed load still has to hide the progress indicator.
                Assert.DoesNotContain("progress", screen);
            }
        }
    }
}
