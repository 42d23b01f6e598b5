namespace TouchPoint.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPinPage : ContentPage
    {
        public LoginPinPage()
        {
            // Loading the XAML here also triggers Prism's view model autowiring.
            this.InitializeComponent();
        }
    }
}
