/*
 * Walks the non-emergency request form, which has Phone call preselected. Choosing Message and a
 * reason, typing a description and submitting replaces the form with a summary. The care service
 * logs each choice as its text followed by its numeric code.
 */
using Xunit;

namespace TouchPoint.Tests
{
    public class RequestHelpTests : AppTest
    {
        [Fact]
        public void AChosenRequestReachesTheCareServiceAndIsConfirmed()
        {
            SignIn("renritor", "maria", "care1234");
            Do("menu");
            var shown = Do("tap Non-Emergency Contact Request");
            Assert.Contains("[Radio] (x) Phone call\n[Radio] ( ) Video call\n[Radio] ( ) Message\n", shown);
            Do("tap Message");
            Do("tap Problem with equipment");
            Do("type #1=The scale shows no numbers");
            shown = Do("tap Submit Request");

            Assert.Contains("Request Type : Message\nReason for request : Problem with equipment\nDescription : The scale shows no numbers\n", shown);
            // After submitting, the form's Submit Request button is gone and only the summary
            // remains.
            Assert.DoesNotContain("[Button] Submit Request", shown);
            Assert.True(Logged("STORED contact-request patient=3101 Request_Type=\"Message (3)\" Reason_for_request=\"Problem with equipment (13)\" Description=\"The scale shows no numbers\""));
        }
    }
}
