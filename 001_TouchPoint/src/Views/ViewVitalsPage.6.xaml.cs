namespace TouchPoint.Views
{
    using Prism.Navigation;
    using TouchPoint.Components.Templates;
    using TouchPoint.Services;
    using TouchPoint.ViewModels;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public partial class ViewVitalsPage : ContentPage
    {
        private const string ReadingLabelStyleKey = "ViewVitalsReadingLabel";

        private ViewCell LoadVitalReadingTemplate()
        {
            var readingCell = new ViewCell { Height = 30d };

            var readingGrid = new Grid();
            // Star weights 40, 25 and 35 add to 100, so each column gets that percentage of the
            // row width.
            readingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
            readingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
            readingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });

            // Only this first column gets a left margin, which indents the row's content from the
            // edge.
            var heartRateLayout = new StackLayout
            {
                Margin = new Thickness(20d, 0d, 0d, 0d),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(heartRateLayout, 0);
            heartRateLayout.Children.Add(new Label { Text = "HR : ", Style = FindReadingLabelStyle() });
            heartRateLayout.Children.Add(CreateBoundReadingLabel("HeartRate"));
            readingGrid.Children.Add(heartRateLayout);

            var oxygenLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(oxygenLayout, 1);
            oxygenLayout.Children.Add(new Label { Text = "O2 : ", Style = FindReadingLabelStyle() });
            oxygenLayout.Children.Add(CreateBoundReadingLabel("OxygenLevel"));
            readingGrid.Children.Add(oxygenLayout);

            var timestampLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(timestampLayout, 2);
            // Date and time sit side by side in the last column with no separator label.
            timestampLayout.Children.Add(CreateBoundReadingLabel("LocalDate"));
            timestampLayout.Children.Add(CreateBoundReadingLabel("LocalTime"));
            readingGrid.Children.Add(timestampLayout);

            readingCell.View = readingGrid;
            return readingCell;
        }

        private Label CreateBoundReadingLabel(string path)
        {
            var label = new Label();
            // The path is relative, so it resolves against each row's item as that row's binding
            // context.
            label.SetBinding(Label.TextProperty, new Binding(path));
            label.Style = FindReadingLabelStyle();
            return label;
        }

        private Style FindReadingLabelStyle()
        {
            // Looked up on every call, so each label gets whichever style the page or app holds
            // when the cell is built.
            if (Resources != null && Resources.TryGetValue(ReadingLabelStyleKey, out var pageStyle))
            {
                // The cast throws if the key holds something other than a Style.
                return (Style)pageStyle;
            }

            // Falls back to the application dictionary when the page has no such key. The indexer
            // throws if the app dictionary lacks it too, so the style must be defined in one of
            // the two places.
            return (Style)Application.Current.Resources[ReadingLabelStyleKey];
        }
    }
}
