/*
 * Code-behind for a Xamarin.Forms page whose layout is declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TouchPoint.Views
{
	public partial class ManualVitalsPage : ContentPage
	{
		public ManualVitalsPage()
		{
			// Builds the XAML-declared controls; run this before using them.
			InitializeComponent();
		}
	}
}
