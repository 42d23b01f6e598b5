/*
 * Covers signing in: entering account, user name and password, the terms shown for the account,
 * and accepting them to reach the touch points. It also checks that a later start skips the login
 * page. Other cases are a wrong password and its closable message, an account name in another
 * case, an empty form, and a care service with no education items.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CareServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TouchPoint.Tests
{
    public class SignInTests : AppTest
    {
        [Fact]
        public void APatientSignsInAndTheNextStartOpensTheShell()
        {
            Start();
            Do("type Account Name=renritor");
            Do("type Username=maria");
            Do("type Password=care1234");
            var shown = Do("tap Login");
            Assert.Contains("Maplewood Agency", shown);

            shown = Do("tap Accept");
            Assert.Contains("(TouchPointsPage)", shown);
            Assert.Contains("Hi, Maria Lopez!", shown);
            Assert.True(Logged("LOGIN ok account=renritor user=maria"));

            // A second start with nothing typed opens the touch points directly, since the sign-in
            // keys are stored.
            shown = Start();
            Assert.Contains("(TouchPointsPage)", shown);
        }

        [Fact]
        public void AWrongPasswordShowsTheInvalidLoginMessage()
        {
            var shown = SignIn("northside", "john", "wrong");
            Assert.Contains("(LoginPage)", shown);
            Assert.Contains("Username or password is invalid", shown);

            shown = Do("tap Close");
            Assert.DoesNotContain("Username or password is invalid", shown);
            Do("type Password=care4321");
            Do("tap Login");
            shown = Do("tap Accept");
            Assert.Contains("(TouchPointsPage)", shown);
        }

        [Fact]
        public void TheTermsFollowTheAccountInAnyCaseAndNoAccountIsRefused()
        {
            Start();
            // The account name is typed capitalised and still gives that account's terms.
            Do("type Account Name=Renritor");
            Assert.Contains("Maplewood Agency - North", Do("tap Login"));

            Start();
            // A fresh start leaves the form empty; the terms are still shown, and only accepting
            // them brings the invalid login message.
            Do("tap Login");
            var shown = Do("tap Accept");
            Assert.Contains("(LoginPage)", shown);
            Assert.Contains("Username or password is invalid", shown);
        }

        // A care service that sends no education items: the patient's keys are stored all the same.
        [Fact]
        public async Task ASignInWhoseEducationItemsFailKeepsThePatient()
        {
            var data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "caredata.json")));
            // Nulling this entry makes the service send no education items while the rest of the
            // care data stays as it is.
            data["Vuca"] = null;
            var file = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "caredata.json");
            File.WriteAllText(file, data.ToString());
            // A second service on its own loopback port serves the changed file, so the shared
            // service keeps its data; it is disposed when the block ends.
            await using (var care = CareService.Start(0, file))
            {
                // Each test's constructor resets this address, so the change does not reach later
                // tests.
                Environment.SetEnvironmentVariable("TOUCHPOINT_CORE_URL", care.Url);
                var shown = SignIn("renritor", "maria", "care1234");
                Assert.Contains("Hi, Maria Lopez!", shown);
                Assert.Contains("Daily check-in", shown);
            }
        }
    }
}
