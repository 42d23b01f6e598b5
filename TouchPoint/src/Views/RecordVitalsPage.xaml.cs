/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in XAML.
 */
using TouchPoint.ViewModels;
using Xamarin.Forms;

namespace TouchPoint.Views
{
    public partial class RecordVitalsPage : ContentPage
    {
        public RecordVitalsPage()
        {
           
            // Builds the XAML layout; named elements stay null until this runs.
            InitializeComponent();

            
        }

        

    }


}
