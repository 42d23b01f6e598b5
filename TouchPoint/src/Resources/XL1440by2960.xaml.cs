using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TouchPoint.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class XL1440by2960 : ResourceDictionary
    {
        /// <summary>
        /// The one instance that App merges into its resources.
        /// </summary>
        public static XL1440by2960 SharedInstance { get; } = new XL1440by2960();

        public XL1440by2960()
        {
            // Loads the styles from the XAML; without it, the dictionary stays empty.
            InitializeComponent();
        }
    }
}
