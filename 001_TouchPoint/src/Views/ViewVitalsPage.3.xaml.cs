using Xamarin.Forms;

namespace TouchPoint.Views {
    public partial class ViewVitalsPage : ContentPage {
        private DataTemplate CreateVitalReadingTemplate() {
            // The factory runs once per row, so every cell gets its own grid and labels.
            return new DataTemplate(() => {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });

                var readingStack = new StackLayout {
                    Margin = new Thickness(20, 0, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(readingStack, 0);
                // Spanning columns 0 and 1 gives the reading 65 of the 100 star shares. On a
                // 400-unit row that is 260 units, leaving 140 for the date and time.
                Grid.SetColumnSpan(readingStack, 2);

                var captionLabel = new Label { Text = "BG : " };
                captionLabel.Style = FindStyle("ViewVitalsReadingLabel");
                readingStack.Children.Add(captionLabel);

                var readingLabel = new Label();
                // The path is resolved against each row item and must match its property name.
                readingLabel.SetBinding(Label.TextProperty, "Reading");
                readingLabel.Style = FindStyle("ViewVitalsReadingLabel");
                readingStack.Children.Add(readingLabel);

                grid.Children.Add(readingStack);

                var dateTimeStack = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(dateTimeStack, 2);

                var dateLabel = new Label();
                dateLabel.SetBinding(Label.TextProperty, "LocalDate");
                dateLabel.Style = FindStyle("ViewVitalsReadingLabel");
                dateTimeStack.Children.Add(dateLabel);

                var timeLabel = new Label();
                timeLabel.SetBinding(Label.TextProperty, "LocalTime");
                timeLabel.Style = FindStyle("ViewVitalsReadingLabel");
                dateTimeStack.Children.Add(timeLabel);

                grid.Children.Add(dateTimeStack);

                return new ViewCell { Height = 30, View = grid };
            });
        }

        private Style FindStyle(string key) {
            object value;
            // Page resources take precedence over application resources with the same key. A
            // missing key or a non-Style value yields null, which leaves the label's default look.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
