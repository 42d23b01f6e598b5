/*
 * Drives the daily check-in survey end to end against a care service that each test instance
 * starts and stops, and whose address reaches the app through an environment variable. The UI
 * tests sign in, open the survey, type or tap answers, then check the service's log for stored
 * answers and the local database for vitals readings. The theory bypasses the screens and calls
 * the survey view model directly to check how tapped options build single and multiple choice
 * answers and their highlight colours.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CareServer;
using TouchPoint.DBModels;
using TouchPoint.Models;
using TouchPoint.ViewModels;
using Xunit;

namespace TouchPoint.Tests
{
    public class SurveyTests : AppTest, IDisposable
    {
        // The care service keeps the answers, so each test gets its own with the survey unanswered.
        readonly CareService care = CareService.Start(0);

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each test signs in and
        /// points the app at that test's own service.
        /// </summary>
        public SurveyTests()
        {
            Environment.SetEnvironmentVariable("TOUCHPOINT_CORE_URL", care.Url);
        }

        /// <summary>
        /// Blocking on the asynchronous dispose means the service has stopped before this test
        /// ends.
        /// </summary>
        public void Dispose()
        {
            care.DisposeAsync().AsTask().Wait();
        }

        /// <summary>
        /// The checks end their text with a space or a quote, so that, for example, "value=8 "
        /// cannot match a logged "value=82".
        /// </summary>
        bool Stored(string text) => care.Log.Any(line => line.Contains(text));

        string OpenSurvey()
        {
            SignIn("renritor", "maria", "care1234");
            return Do("select Daily check-in");
        }

        [Fact]
        public void APatientAnswersTheSurveyThroughEveryResponseType()
        {
            var shown = OpenSurvey();
            Assert.Contains(">> Speaks: What is your weight today?", shown);
            Do("type Reading Value=1200");
            // A weight of 1200 is refused with the out-of-range message, and OK dismisses it
            // before a valid weight is typed.
            Assert.Contains("The value you have entered is out of range.", Do("tap Submit"));
            Do("answer OK");
            Do("type Reading Value=182.5");
            Do("tap Submit");
            // Typing 0.72 into the second question's entry shows 8 on a line of its own, and 8 is
            // the value later stored for question 2.
            Assert.Contains("\n8\n", Do("type #1=0.72"));
            Do("tap Submit");
            // This question's video link opens the in-app player with the clip name, and back
            // returns to the survey.
            shown = Do("tap Video Link");
            Assert.Contains("(VideoPlayerPage)", shown);
            Assert.Contains("pillbox0001", shown);
            Do("back");
            // After Yes, the next question is question 8 (temperature), before question 4 is
            // reached.
            Do("tap Yes");
            Do("type Reading Value=99.1");
            Do("tap Submit");
            Do("type #1=A mild headache");
            Do("tap Submit");
            Do("tap Fair");
            Do("tap Poorly");
            Do("tap Submit");
            // A later video link goes to the browser instead, at the care service's /vuca address
            // with a token.
            Assert.Contains(">> Browser opens " + care.Url + "/vuca?token=", Do("tap Video Link"));
            Do("type #1=Tired but better");
            Do("tap Submit");
            Do("tap Swollen ankles");
            Do("tap Dizziness");
            // None of these is tapped twice, and the stored answer for question 7 still holds both
            // symptoms tapped before it.
            Do("tap None of these");
            Do("tap None of these");
            shown = Do("tap Submit");

            // After the last Submit the app returns to the touch points list, and the finished
            // survey is no longer listed.
            Assert.Contains("(TouchPointsPage)", shown);
            Assert.DoesNotContain("Daily check-in", shown);
            Assert.All(new[] { "question=1 value=182.5 ", "question=2 value=8 ", "question=3 value=yes ", "question=8 value=99.1 ",
                "question=4 value=\"A mild headache\"", "question=5 value=Poorly ", "question=6 value=\"Tired but better\"",
                "question=7 value=\"Swollen ankles;Dizziness;\"", "STORED completed schedule=101" },
                answer => Assert.True(Stored(answer), answer));
            // The vitals answers become readings once each, also the one given after the video.
            using (var db = new LocalDbContext())
            {
                Assert.Equal(new[] { 182.5 }, db.WeightScaleReadings.Select(r => r.Weight));
                Assert.Equal(new[] { 99.1 }, db.TemperatureReadings.Select(r => r.Temperature));
            }
        }

        [Fact]
        public void AnAnswerOutsideTheRulesIsRefused()
        {
            OpenSurvey();
            // An empty value, a word and 999 are each refused with the Invalid Answer alert, which
            // OK dismisses.
            foreach (var weight in new[] { "", "heavy", "999" })
            {
                Do("type Reading Value=" + weight);
                Assert.Contains("[Alert] Invalid Answer", Do("tap Submit"));
                Do("answer OK");
            }
            // 998.9 is accepted, so the weight limit lies between 998.9 and 999.
            Do("type Reading Value=998.9");
            // The slider gives no answer until it is moved.
            Assert.DoesNotContain("[Button] Submit", Do("tap Submit"));
            Assert.True(Stored("question=1 value=998.9 "));
            Assert.False(Stored("question=1 value=999 "));
        }

        [Fact]
        public void ASurveyLeftHalfwayStaysDueAndGoesOnWhereItStopped()
        {
            OpenSurvey();
            Do("type Reading Value=182.5");
            Do("tap Submit");
            // Back after one answer returns to the list, where the survey is still due; reopening
            // it resumes at the second question, not the first.
            Assert.Contains("Daily check-in", Do("tap Back"));
            Assert.Contains("how is your energy today?", Do("select Daily check-in"));
            Assert.False(Stored("STORED completed"));
            using (var db = new LocalDbContext())
            {
                Assert.Equal(new[] { 182.5 }, db.WeightScaleReadings.Select(r => r.Weight));
            }
        }

        // Options 1 to 3 are Well, Fair and Poorly; a multiple choice answer lists them in their
        // order, whatever the order of the taps, and a second tap takes one back.
        [Theory]
        [InlineData(9, "3,2,1,2", "Well;Poorly;")]
        [InlineData(9, "2,2", "")]
        [InlineData(6, "1,3", "Poorly")]
        [InlineData(6, "2,2", "Fair")]
        public async Task TappedOptionsMakeTheAnswer(int type, string taps, string answer)
        {
            // The four constructor arguments are null, so only the option selection logic of the
            // view model is exercised.
            var survey = new SurveyPageViewModel(null, null, null, null);
            survey.CurrentQuestion = new JALTETORQuestion() { resp_type_id = type };
            var options = new[] { "Well", "Fair", "Poorly" };
            survey.SetMCSS(new ObservableCollection<MultiChoiceOption>(options.Select(o => new MultiChoiceOption() { text = o })));
            foreach (var tap in taps.Split(','))
            {
                // Worked traces: type 9 with taps 3,2,1,2 marks Poorly, Fair, Well, then unmarks
                // Fair, giving "Well;Poorly;"; type 6 with taps 1,3 keeps only the last, giving
                // "Poorly", and 2,2 stays on "Fair".
                await survey.SelectedMCSS(int.Parse(tap));
            }

            // A type 9 answer is read through GetMSMSAnswer, a type 6 answer through the
            // MCSSAnswer property.
            Assert.Equal(answer, type == 9 ? survey.GetMSMSAnswer() : survey.MCSSAnswer);
            // An option counts as marked when its back colour is anything but white; an empty
            // answer splits to a single empty string, so then no option should be marked.
            var marked = new[] { survey.OptABackColor, survey.OptBBackColor, survey.OptCBackColor }.Select(c => c != "#FFFFFF");
            Assert.Equal(options.Select(o => answer.Split(';').Contains(o)), marked);
        }
    }
}
