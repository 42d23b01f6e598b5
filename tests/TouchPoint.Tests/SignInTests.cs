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
    }
}
