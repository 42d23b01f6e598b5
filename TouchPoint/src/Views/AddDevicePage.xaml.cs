/*
 * Xamarin.Forms page whose constructor only loads its layout from the paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TouchPoint.ViewModels;
using TouchPoint.Views;

namespace TouchPoint.Views
{
	public partial class AddDevicePage : ContentPage
	{
       

        public AddDevicePage ()
		{
			// Without this call the page shows none of its XAML-declared controls.
			InitializeComponent ();
            
		}

        
    }
}
