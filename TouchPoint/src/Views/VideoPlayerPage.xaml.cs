/*
 * XAML code-behind compiled at build time; constructing it just loads its markup-defined elements.
 */
using Xamarin.Forms.Xaml;

namespace TouchPoint.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoPlayerPage
    {
        public VideoPlayerPage()
        {
            InitializeComponent();
        }
    }
}
