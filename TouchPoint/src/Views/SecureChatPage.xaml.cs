/*
 * Xamarin.Forms page whose constructor only builds the layout declared in its XAML.
 */
using Xamarin.Forms;

namespace TouchPoint.Views
{
    public partial class SecureChatPage : ContentPage
    {
        public SecureChatPage()
        {
            // Must run before any named XAML element is used.
            InitializeComponent();
        }
    }
}
