/*
 * Checks that a feed category fetches its RSS through the server's feed converter and lists each
 * entry as a sub-category, and that a video entry opens the video page.
 */
using Xunit;

namespace dornedex.Tests
{
    public class FeedsCategoryTests : PhoneTest
    {
        [Fact]
        public void FeedEntriesOpenAsSubCategoriesAndTheVideoEntryPlaysOnVideoPage()
        {
            Open("demo");
            string screen = phone.Do("select MainListBox 5");
            Assert.Contains("text PageTitle: Videos", screen);
            Assert.Contains("list MainListBox: 2 items", screen);
            Assert.Contains("text: Welcome video", screen);
            Assert.Contains("text: Behind the scenes", screen);
            Assert.Contains(server.Requests, r => r.Path == "feedconverter/get" && r.FormValue("url") == "http://www.mobileplatform.example/feeds/videos.xml");

            // Entry 0 is a video, so selecting it opens the video page with its title and starts
            // playing its media at once.
            screen = phone.Do("select MainListBox 0");
            Assert.StartsWith("=== VideoPage", screen);
            Assert.Contains("text PageTitle: Welcome video", screen);
            Assert.Contains("media mediaElement: Playing http://www.mobileplatform.example/media/welcome.mp4", screen);
        }
    }
}
