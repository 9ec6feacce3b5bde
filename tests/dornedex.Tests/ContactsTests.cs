/*
 * Checks that each contact entry asks for its own task with its own value: a call, an SMS, an
 * e-mail, a web page and a map search whose address is percent-encoded in the query.
 */
using Xunit;

namespace dornedex.Tests
{
    public class ContactsTests : PhoneTest
    {
        [Fact]
        public void EachContactStartsItsTaskWithItsValue()
        {
            Open("demo");
            phone.Do("select MainListBox 9");
            Assert.Contains("asked: PhoneCallTask: +39 02 1234567", phone.Do("select MainListBox 0"));
            Assert.Contains("asked: SmsComposeTask: to=+39 333 1234567", phone.Do("select MainListBox 1"));
            Assert.Contains("asked: EmailComposeTask: to=info@mobileplatform.example", phone.Do("select MainListBox 2"));
            Assert.Contains("asked: WebBrowserTask: http://www.mobileplatform.example/pages/site.html", phone.Do("select MainListBox 3"));
            Assert.Contains("asked: WebBrowserTask: http://maps.google.com/?q=Piazza%20del%20Duomo%2C%20Milano", phone.Do("select MainListBox 4"));
        }
    }
}
