// Stand-in for Xamarin.Forms.OpenTok (the video session service), written for this project: a
// session starts when its key, token and id are set; no video is sent or received here.
namespace Xamarin.Forms.OpenTok.Service
{
    public static class CrossOpenTok
    {
        public static OpenTokService Current { get; } = new OpenTokService();
    }

    public class OpenTokService
    {
        public string ApiKey { get; set; }

        public string UserToken { get; set; }

        public string SessionId { get; set; }

        public bool IsSessionStarted { get; private set; }

        public bool TryStartSession()
        {
            if (string.IsNullOrEmpty(ApiKey) || string.IsNullOrEmpty(UserToken) || string.IsNullOrEmpty(SessionId))
            {
                return false;
            }
            IsSessionStarted = true;
            return true;
        }

        public void EndSession()
        {
            IsSessionStarted = false;
        }
    }
}
