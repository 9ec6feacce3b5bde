/*
 * Checks that a tombstoned app returns to its page with view models rebuilt from saved state. It
 * also checks that the restarted app, back on the main page, opens a new push channel and
 * registers it with the device's unique id in Base64.
 */
using System;
using System.Text.RegularExpressions;
using dornedex.Server;
using Microsoft.Phone.Info;
using Microsoft.Phone.Notification;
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
            // Tombstoned: the app starts over with its statics new; Activated must restore them.
            string screen = phone.Do("activate tombstoned");
            Assert.StartsWith("=== ImagesGalleryPage", screen);
            Assert.Contains("list MainListBox: 4 items", screen);

            screen = phone.Do("select MainListBox 1");
            Assert.Contains("text PageTitle: The river", screen);
            Assert.Contains("pivot pivotGallery: item 1 of 4", screen);
            Assert.Contains("image itemImage: http://www.mobileplatform.example/images/gallery/2.png", screen);
            // The new app knows the device again: a channel opened anew is registered with its id.
            HttpNotificationChannel.Find("DorneDexChannel")?.Close();
            phone.Do("back");
            screen = phone.Do("back");
            Assert.StartsWith("=== MainPage", screen);
            Assert.Contains("text: Photos", screen);
            string channel = Regex.Match(screen, "DorneDexChannel opened at (\\S+)").Groups[1].Value;
            ServerRequest registration = server.WaitForRequest(r => r.Path.StartsWith("push/registerWindows/") && r.FormValue("url") == channel);
            Assert.Equal(Convert.ToBase64String((byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId")), registration.FormValue("deviceuid"));
        }
    }
}
