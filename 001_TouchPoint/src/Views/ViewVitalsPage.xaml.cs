using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TouchPoint.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewVitalsPage : ContentPage
    {
        public ViewVitalsPage()
        {
            // Builds the layout from the page's XAML; named elements stay null until then.
            InitializeComponent();
        }
    }
}
