/*
 * Code-behind for a Xamarin.Forms master-detail page built from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TouchPoint.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TPMasterDetailPage : MasterDetailPage
    {
        public TPMasterDetailPage()
        {
            // Loads the XAML-declared content, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
