/*
 * Checks the Education page's lists against the care service's viewer: selecting an item should
 * open the viewer for that item, and without the viewer's token nothing should open. Opened reads
 * the address the browser was sent to off the screen. It asserts that the address goes to the care
 * service's viewer with a token, then fetches the page served there. Each check therefore compares
 * what the service shows for that address, not the address itself.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace TouchPoint.Tests
{
    public class EducationTests : AppTest
    {
        [Fact]
        public void EachListOpensItsItemAtTheCareServicesViewer()
        {
            SignIn("renritor", "maria", "care1234");
            Do("menu");
            var shown = Do("tap Education");
            Assert.Contains("  * Furosemide 20 mg tablet\n  * Lisinopril 10 mg tablet\n", shown);
            // The medication list gives idtype 1 with a drug id, while the Admin and Cond tabs
            // give idtypes 3 and 4 with a vid.
            Assert.Equal("Education item: idtype=1 drugid=123456789", Opened(Do("select Lisinopril 10 mg tablet")));

            Do("tap Admin");
            Assert.Equal("Education item: idtype=3 vid=301", Opened(Do("select How to use an inhaler")));
            Do("tap Cond");
            Assert.Equal("Education item: idtype=4 vid=401", Opened(Do("select Living with heart failure")));
        }

        // The viewer's token could not be had: a tap opens nothing and the app carries on.
        [Fact]
        public void AnItemTappedWithoutTheViewersTokenOpensNothing()
        {
            SignIn("renritor", "maria", "care1234");
            // The address is changed only after sign-in, so signing in still works and only the
            // later requests go to the unreachable path.
            Environment.SetEnvironmentVariable("TOUCHPOINT_CORE_URL", Care.Url + "/unreachable");
            var errors = new StringWriter();
            var stderr = Console.Error;
            // Error output is captured so that any unhandled exception the app writes can be
            // checked; the finally block restores it even when an assertion throws.
            Console.SetError(errors);
            try
            {
                Do("menu");
                Do("tap Education");
                var shown = Do("select Lisinopril 10 mg tablet");
                Assert.Contains("(EducationPage)", shown);
                Assert.DoesNotContain("Browser opens", shown);
            }
            finally
            {
                Console.SetError(stderr);
            }
            Assert.DoesNotContain("Unhandled exception", errors.ToString());
        }

        // What the care service's viewer shows at the address the browser opened.
        string Opened(string shown)
        {
            // With no match the group's value is empty, so the StartsWith check below fails
            // instead of fetching nothing.
            var url = Regex.Match(shown, ">> Browser opens (\\S+)").Groups[1].Value;
            Assert.StartsWith(Care.Url + "/vuca?token=", url);
            using (var client = new HttpClient())
            {
                return client.GetStringAsync(url).Result;
            }
        }
    }
}
