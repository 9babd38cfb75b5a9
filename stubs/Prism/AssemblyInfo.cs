// Stands in for Prism (Prism.Wpf): the XAML namespace http://prismlibrary.com/ (prism:ViewModelLocator,
// prism:RegionManager) and the namespaces that this code's files name without calling into them.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
