// A stand-in for Prism.Forms (Prism is not served here), written for this project: maps the
// XAML namespace http://prismlibrary.com to the Prism namespaces that the pages use.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Behaviors")]
