/*
 * Checks that the video player page, reached by navigating with a vidurl parameter, plays a direct
 * file link unchanged, while YouTube watch and short links become the embed address carrying only
 * the video id.
 */
using System.Reflection;
using Prism.Navigation;
using TouchPoint.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TouchPoint.Tests
{
    public class VideoPlayerTests : AppTest
    {
        [Theory]
        [InlineData("http://127.0.0.1/clips/walk.mp4", "http://127.0.0.1/clips/walk.mp4")]
        [InlineData("https://www.youtube.com/watch?v=w4lK1ng&t=5", "https://www.youtube.com/embed/w4lK1ng")]
        [InlineData("https://youtu.be/w4lK1ng", "https://www.youtube.com/embed/w4lK1ng")]
        public void ThePlayerPlaysTheLinkItIsGiven(string link, string played)
        {
            SignIn("renritor", "maria", "care1234");
            // As the survey's video link does: the shown page's view model navigates with vidurl.
            Phone.Invoke(() =>
            {
                // Runs on the phone's thread: takes the page shown inside the flyout's navigation
                // page and reads its view model's non-public NavigationService property by
                // reflection.
                var page = ((NavigationPage)((FlyoutPage)Application.Current.MainPage).Detail).CurrentPage;
                var navigation = (INavigationService)typeof(ViewModelBase)
                    .GetProperty("NavigationService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page.BindingContext);
                navigation.NavigateAsync("VideoPlayerPage", new NavigationParameters { { "vidurl", link } });
            });
            Screen.Settle();
            Assert.Contains("[VideoPlayer] Source: UriVideoSource Uri=" + played + "\n", Do("show"));
        }
    }
}
