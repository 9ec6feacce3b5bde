/*
 * Checks through the screen text that selecting a stream plays its address, that the first app-bar
 * button toggles between paused and playing while swapping its icon, and that the second button
 * stops playback.
 */
using Xunit;

namespace dornedex.Tests
{
    public class AudioTests : PhoneTest
    {
        [Fact]
        public void SelectingAStreamPlaysItsAddressPlayPauseTogglesTheIconStopStops()
        {
            Open("demo");
            // Entry 4 of the main list opens the list in which entry 1 is then picked; only the
            // screen returned by that second selection is checked.
            phone.Do("select MainListBox 4");
            string screen = phone.Do("select MainListBox 1");
            Assert.Contains("media mediaElement1: Playing http://www.mobileplatform.example/media/podcast1.mp3", screen);
            Assert.Contains("appbar 0: play [/Images/pause.png]", screen);

            // Button 0 is pressed twice, and each press flips both the player state and the icon.
            screen = phone.Do("appbar 0");
            Assert.Contains("media mediaElement1: Paused", screen);
            Assert.Contains("appbar 0: play [/Images/play.png]", screen);

            screen = phone.Do("appbar 0");
            Assert.Contains("media mediaElement1: Playing", screen);
            Assert.Contains("appbar 0: play [/Images/pause.png]", screen);

            Assert.Contains("media mediaElement1: Stopped", phone.Do("appbar 1"));
        }
    }
}
