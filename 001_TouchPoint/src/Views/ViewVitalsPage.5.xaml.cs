using Xamarin.Forms;
using System.Collections.Concurrent;

using TouchPoint.ViewModels;

namespace TouchPoint.Views
{
	public partial class ViewVitalsPage : ContentPage
	{
 
	}
}
