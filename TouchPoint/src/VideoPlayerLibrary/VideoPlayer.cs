using Xamarin.Forms;

namespace TouchPoint.VideoPlayerLibrary
{
    /// <summary>
    /// A view that plays the video at its Source; the platform's renderer does the playing.
    /// </summary>
    public class VideoPlayer : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer), null);

        public VideoSource Source
        {
            get { return (VideoSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }
}
