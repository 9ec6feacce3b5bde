/*
 * Checks that opening an app registers the phone's push channel with the server and that a toast
 * reaches the user as a message box.
 */
using System;
using System.Text.RegularExpressions;
using dornedex.Server;
using Microsoft.Phone.Info;
using Microsoft.Phone.Notification;
using Xunit;

namespace dornedex.Tests
{
    public class PushTests : PhoneTest
    {
        [Fact]
        public void ChannelUriIsRegisteredWithTheServerAndAToastShowsItsTexts()
        {
            // A phone on which the app never opened its channel (the phone keeps channels by name).
            HttpNotificationChannel.Find("DorneDexChannel")?.Close();
            string screen = Open("demo");
            // The channel address is read from the opened-channel line of the screen dump, so it
            // can be compared with what the server stored.
            string channel = Regex.Match(screen, "DorneDexChannel opened at (\\S+)").Groups[1].Value;
            // The test waits for this request, since the registration may reach the server after
            // Open returns.
            Assert.NotNull(server.WaitForRequest(r => r.Path.StartsWith("push/registerWindows/")));
            PushRegistration reg = Assert.Single(server.Registrations);
            Assert.Equal("demo", reg.AppId);
            // The device id is sent as the Base64 of the DeviceUniqueId bytes.
            Assert.Equal(Convert.ToBase64String((byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId")), reg.DeviceUid);
            Assert.Equal("dornedex", reg.AppName);
            Assert.Equal(channel, reg.Url);
            Assert.Equal("1.0.0.0", reg.Version);

            // The two toast texts appear in the box on separate lines, which the dump writes as an
            // escaped newline.
            Assert.Contains("asked: MessageBox: Hello\\nWorld", phone.Do("toast Hello World"));
        }
    }
}
