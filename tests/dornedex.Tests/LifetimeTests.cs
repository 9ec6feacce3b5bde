using Xunit;

namespace dornedex.Tests
{
    public class LifetimeTests : PhoneTest
    {
        [Fact]
        public void TombstonedAppGetsPathAndViewModelsBackFromState()
        {
            Open("demo");
            phone.Do("select MainListBox 2");
            phone.Do("deactivate");
            // Tombstoned: the process is gone and App's statics with it; Activated must restore them.
            App.path = null;
            App.tabsPath = null;
            App.configViewModel = null;
            App.xmlFeedViewModel = null;
            phone.Do("activate tombstoned");

            string screen = phone.Do("select MainListBox 1");
            Assert.Contains("text PageTitle: The river", screen);
            Assert.Contains("pivot pivotGallery: item 1 of 4", screen);
            phone.Do("back");
            Assert.StartsWith("=== MainPage", phone.Do("back"));
        }
    }
}
