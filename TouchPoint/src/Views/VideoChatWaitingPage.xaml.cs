/*
 * XAML code-behind compiled at build time; the constructor only builds the elements defined in
 * markup.
 */
using Xamarin.Forms.Xaml;

namespace TouchPoint.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoChatWaitingPage
    {
        public VideoChatWaitingPage()
        {

            InitializeComponent();
        }
    }
}
