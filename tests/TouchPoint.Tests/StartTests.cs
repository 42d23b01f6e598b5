/*
 * Starts the app on the login page, enters an account name and taps Login, then checks that an
 * Accept button appears and that tapping Decline removes it.
 */
using Xunit;

namespace TouchPoint.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void TheLauncherOpensTheLoginPage()
        {
            var shown = Start();

            Assert.Contains("(LoginPage)", shown);
            Assert.Contains("[Entry \"Account Name\"]", shown);
            Assert.Contains("[Tap] Login", shown);
            shown = Do("type Account Name=northside");
            shown = Do("tap Login");
            Assert.Contains("[Button] Accept", shown);
            shown = Do("tap Decline");
            Assert.DoesNotContain("[Button] Accept", shown);
        }
    }
}
