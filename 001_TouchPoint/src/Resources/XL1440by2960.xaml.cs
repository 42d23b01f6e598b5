using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TouchPoint.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class XL1440by2960 : ResourceDictionary
    {        
        public XL1440by2960()
        {
            // Loads the styles from the XAML; without it, the dictionary stays empty.
            InitializeComponent();
        }
    }
}
