/*
 * Code-behind that only builds the page from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TouchPoint.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoChatPage : ContentPage
    {
        public VideoChatPage()
        {
            InitializeComponent();
        }
    }
}
