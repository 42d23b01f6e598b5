/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TouchPoint.Views {
    public partial class SettingsPage : ContentPage {
        public SettingsPage() {
            // Loads the XAML-defined controls; their fields stay null until this runs.
            this.InitializeComponent();
        }
    }
}
