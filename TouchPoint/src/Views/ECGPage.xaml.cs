/*
 * Code-behind for a Xamarin.Forms content page whose XAML is compiled at build time.
 */
using Prism.Mvvm;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TouchPoint.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ECGPage : ContentPage
    {
        public ECGPage()
        {
            // Builds the controls declared in the paired XAML before anything uses them.
            InitializeComponent();
        }
    }
}
