/*
 * Content page defined in XAML; constructing it only loads its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TouchPoint.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EducationPage : ContentPage
    {
        public EducationPage()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
