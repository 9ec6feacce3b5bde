/*
 * Checks the SetID screen: an empty id leaves it in place, while the demo id opens the main page
 * listing the app's categories.
 */
using Xunit;

namespace dornedex.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void AppIdOpensMainPageWithTheAppsCategoriesAndEmptyIdDoesNothing()
        {
            // With nothing typed, clicking the button stays on SetID.
            string screen = phone.Do("click button1");
            Assert.StartsWith("=== SetID", screen);

            screen = Open("demo");
            Assert.StartsWith("=== MainPage", screen);
            Assert.Contains("list MainListBox: 13 items", screen);
            Assert.Contains("text: News", screen);
            Assert.Contains("text: Closed", screen);
        }
    }
}
