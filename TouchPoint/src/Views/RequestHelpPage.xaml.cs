/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled ahead of time and built in
 * the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TouchPoint.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestHelpPage : ContentPage
    {

        public RequestHelpPage()
        {
            // Named XAML controls stay null until this call creates them.
            InitializeComponent();
        }

        private void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {

        }
    }
}
