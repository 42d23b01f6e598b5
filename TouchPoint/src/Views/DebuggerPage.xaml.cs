/*
 * A Xamarin.Forms page whose layout comes entirely from its build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TouchPoint.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DebuggerPage : ContentPage
    {
        public DebuggerPage()
        {
            // Builds the XAML-declared elements; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
