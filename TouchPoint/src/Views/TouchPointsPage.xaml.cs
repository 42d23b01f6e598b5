/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace TouchPoint.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TouchPointsPage : ContentPage
    {
        public TouchPointsPage()
        {
            InitializeComponent();
        }
    }
}
