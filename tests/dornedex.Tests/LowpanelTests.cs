using System;
using Xunit;

namespace dornedex.Tests
{
    public class LowpanelTests : PhoneTest
    {
        [Fact]
        public void SevenCategoriesBecomeFourTabsAndMoreAndASelectedTabOpensHighlighted()
        {
            // The first tab opens by itself, inside the app although its site is "outside".
            string screen = Open("lowdemo");
            Assert.StartsWith("=== WebPage", screen);
            Assert.Contains("browser webBrowser: http://www.mobileplatform.example/pages/site.html", screen);
            Assert.DoesNotContain("WebBrowserTask", screen);
            Assert.Contains("list TabBarListBox: 5 items", screen);
            Assert.Matches(@"item 4 \(col 4, row 0\):\s+image: .*\s+text: More", screen);
            phone.Find("TabBarControl.item0bg"); // a collapsed (not highlighted) one throws

            // Back from a tab pops it, so the same tab opens again; its own tab bar leads Home.
            Assert.StartsWith("=== StreamingPage", phone.Do("select TabBarControl.TabBarListBox 3"));
            phone.Do("back");
            Assert.StartsWith("=== StreamingPage", phone.Do("select TabBarControl.TabBarListBox 3"));
            Assert.StartsWith("=== WebPage", phone.Do("select TabBarControl.TabBarListBox 0"));

            // A tab that opens the browser opens no page, so it can be tapped again.
            Assert.Contains("asked: WebBrowserTask: http://www.mobileplatform.example/pages/blog.html", phone.Do("select TabBarControl.TabBarListBox 2"));
            Assert.Contains("asked: WebBrowserTask: http://www.mobileplatform.example/pages/blog.html", phone.Do("select TabBarControl.TabBarListBox 2"));

            screen = phone.Do("select TabBarControl.TabBarListBox 4");
            Assert.StartsWith("=== SubCategoriesPage", screen);
            Assert.Contains("text PageTitle: More", screen);
            Assert.Contains("list MainListBox: 3 items", screen);
            Assert.Contains("text: Contacts", screen);
            Assert.Contains("text: Links", screen);
            phone.Find("TabBarControl.item4bg");
            Assert.Throws<ArgumentException>(() => phone.Find("TabBarControl.item0bg"));

            // So does an entry that opens the browser: back from its list leads to More.
            phone.Do("select MainListBox 2");
            Assert.Contains("asked: WebBrowserTask: http://www.mobileplatform.example/pages/blog.html", phone.Do("select MainListBox 1"));
            Assert.Contains("text PageTitle: More", phone.Do("back"));
        }
    }
}
