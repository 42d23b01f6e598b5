using Xamarin.Forms;

namespace TouchPoint.Views
{
    public partial class ViewVitalsPage : ContentPage
    {
        private const string ReadingLabelStyleKey = "ViewVitalsReadingLabel";

        private DataTemplate CreateVitalsReadingTemplate()
        {
            return new DataTemplate(() =>
            {
                // Resolved inside the factory, so each realized cell looks the style up when it is
                // built rather than once when the template is created.
                var readingStyle = FindReadingLabelStyle();

                var grid = new Grid();
                // Star weights 40/25/35 split the row width proportionally; for example, on 300
                // units the columns are 120, 75 and 105.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });

                var temperatureLayout = new StackLayout
                {
                    Margin = new Thickness(20, 0, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(temperatureLayout, 0);
                // Spanning columns 0 and 1 gives the temperature 65% of the width, so the middle
                // column holds nothing of its own.
                Grid.SetColumnSpan(temperatureLayout, 2);

                temperatureLayout.Children.Add(new Label { Text = "T : ", Style = readingStyle });

                var temperatureLabel = new Label { Style = readingStyle };
                temperatureLabel.SetBinding(Label.TextProperty, "Temperature");
                temperatureLayout.Children.Add(temperatureLabel);

                grid.Children.Add(temperatureLayout);

                var timestampLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(timestampLayout, 2);

                var dateLabel = new Label { Style = readingStyle };
                dateLabel.SetBinding(Label.TextProperty, "LocalDate");
                timestampLayout.Children.Add(dateLabel);

                var timeLabel = new Label { Style = readingStyle };
                timeLabel.SetBinding(Label.TextProperty, "LocalTime");
                timestampLayout.Children.Add(timeLabel);

                grid.Children.Add(timestampLayout);

                // A fixed Height only takes effect where the list allows uneven row heights;
                // otherwise the list's RowHeight decides.
                return new ViewCell
                {
                    Height = 30,
                    View = grid
                };
            });
        }

        /// <summary>
        /// Page resources are checked before application resources, so a page-level style with the
        /// same key wins. Returns null when neither defines it or the entry is not a Style, leaving
        /// labels unstyled.
        /// </summary>
        private Style FindReadingLabelStyle()
        {
            object style;
            if (Resources != null && Resources.TryGetValue(ReadingLabelStyleKey, out style))
            {
                return style as Style;
            }

            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(ReadingLabelStyleKey, out style))
            {
                return style as Style;
            }

            return null;
        }
    }
}
