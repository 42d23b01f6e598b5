// Stand-in for Xamarin.Forms.OpenTok's video views, written for this project: each view shows,
// as text, the video it would show (this phone's camera, or the stream of the session).
using Xamarin.Forms.OpenTok.Service;

namespace Xamarin.Forms.OpenTok
{
    public abstract class OpenTokView : ContentView
    {
        static readonly BindablePropertyKey TextPropertyKey =
            BindableProperty.CreateReadOnly(nameof(Text), typeof(string), typeof(OpenTokView), null);

        public static readonly BindableProperty TextProperty = TextPropertyKey.BindableProperty;

        protected OpenTokView(string text)
        {
            SetValue(TextPropertyKey, text);
            Content = new Label { Text = text };
        }

        public string Text => (string)GetValue(TextProperty);
    }

    public class OpenTokPublisherView : OpenTokView
    {
        public OpenTokPublisherView()
            : base("Video: this phone's camera")
        {
        }
    }

    public class OpenTokSubscriberView : OpenTokView
    {
        public OpenTokSubscriberView()
            : base("Video: the stream of session " + CrossOpenTok.Current.SessionId)
        {
        }
    }
}
