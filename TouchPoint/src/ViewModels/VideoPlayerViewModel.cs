/*
 * Holds the address a video player binds to and turns incoming links into one it can play.
 * Navigation passes a "vidurl" parameter to SetVideoLink, which rewrites YouTube watch or short
 * links into embed links, leaves other links unchanged, and publishes the result through
 * VideoSource. GetYouTubeUrl asks the YouTube Data API about a video and reads a stream address
 * from the reply, returning an empty string on any error.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using Newtonsoft.Json;
using TouchPoint.DBModels;
using TouchPoint.Services;
using TouchPoint.VideoPlayerLibrary;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace TouchPoint.ViewModels
{
    public class VideoPlayerViewModel : ViewModelBase
    {
        private readonly IPageDialogService pageDialogService;
        private readonly LocalDbContext localDbContext;
        private UriVideoSource _videoSource;
        public UriVideoSource VideoSource
        {
            get { return _videoSource; }
            set { this.SetProperty(ref _videoSource, value); }
        }
        public VideoPlayerViewModel(INavigationService navigationService, IPageDialogService pageDialogService, LocalDbContext dbContext) : base(navigationService)
        {
            localDbContext = dbContext;
            this.pageDialogService = pageDialogService;
            // Starts with an empty source so the binding has an object before any link arrives.
            VideoSource = new UriVideoSource();
        }

        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedToAsync(parameters);
            // Without a "vidurl" parameter the empty source from the constructor stays in place.
            if (parameters.ContainsKey("vidurl"))
            {
                string url = parameters.GetValue<string>("vidurl");
                SetVideoLink(url);
            }
        }

        public void SetVideoLink(string rawUrl)
        {
            UriVideoSource source = new UriVideoSource();
            if (rawUrl.Contains("youtube") || rawUrl.Contains("youtu.be"))
            {
                string ytCode = "";
                // Throws if the link is not an absolute URI.
                var uri = new Uri(rawUrl);
                var query = HttpUtility.ParseQueryString(uri.Query);
                if (query.AllKeys.Contains("v"))
                {
                    ytCode = query["v"];
                }
                else
                {
                    ytCode = uri.Segments.Last();
                }

                source.Uri = "https://www.youtube.com/embed/" + ytCode;
            }
            else
            {
                source.Uri = rawUrl;
            }
            // Assigning a new instance goes through the setter, so bindings are notified of the
            // change.
            VideoSource = source;

        }
        #region "Im keeping this for youtube link extraction should we need it in the future"

        public string GetYouTubeUrl(string videoId)
        {
            try
            {
                string myApiKey = "YOUR_API_KEY";
                string myUrlRequest = $"https://www.googleapis.com/youtube/v3/videos?part=id%2C+snippet&id={videoId}&key={myApiKey}";
                using (HttpClient client = new HttpClient())
                {
                    // Result blocks the calling thread until the whole reply has arrived.
                    var response = client.GetStringAsync(myUrlRequest).Result;

                    dynamic json = Newtonsoft.Json.Linq.JObject.Parse(response);
                    var etag = json["items"]["etag"];
                    var decoded = WebUtility.HtmlDecode(HttpUtility.ParseQueryString(response)["player_response"]);
                    dynamic playerResponse = Newtonsoft.Json.Linq.JObject.Parse(decoded);

                    var streams = playerResponse["streamingData"];
                    var url = streams["formats"][0]["url"];

                    return (string)url;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the request or in reading the reply is reported without being
                // awaited and becomes an empty string, so callers must check for "" rather than
                // catch an exception.
                _ = ErrorReportService.SendGeneralErrorAsync(ex, "VideoPlayerViewModel", "GetYouTubeURL");
                return "";
            }
        }
        #endregion

        public async override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }



    }
}
