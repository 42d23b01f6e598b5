using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TouchPoint.Resx
{
    /// <summary>
    /// {resources:Translate Key} in XAML: the localized string of that AppResources key.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return AppResources.ResourceManager.GetString(Text, AppResources.Culture);
        }
    }
}
