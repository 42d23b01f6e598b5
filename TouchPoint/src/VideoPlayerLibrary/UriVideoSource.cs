/*
 * A video source whose address is a bindable string, so XAML can set or bind it.
 */
using Xamarin.Forms;

namespace TouchPoint.VideoPlayerLibrary
{
    /// <summary>
    /// A video addressed by its URL.
    /// </summary>
    public class UriVideoSource : VideoSource
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(UriVideoSource), null);

        public string Uri
        {
            // Reads the bindable store, so a value set through a binding is returned; null until
            // set.
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}
