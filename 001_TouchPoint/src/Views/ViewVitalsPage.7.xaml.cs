using Xamarin.Forms;

namespace TouchPoint.Views {
    
    
    public partial class ViewVitalsPage : global::Xamarin.Forms.ContentPage {
        
        private DataTemplate CreateVitalsReadingTemplate() {
            // The factory runs once per row, so the style lookup repeats for every label of every
            // row.
            return new DataTemplate(() => {
                var weightCaption = new Label {
                    Text = "WT : ",
                    Style = FindReadingLabelStyle()
                };

                var weightValue = new Label {
                    Style = FindReadingLabelStyle()
                };
                weightValue.SetBinding(Label.TextProperty, "Weight");

                var weightLayout = new StackLayout {
                    Margin = new Thickness(20, 0, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(weightLayout, 0);
                // Spanning columns 0 and 1 gives the weight 65 of the 100 star units, so column 1
                // holds no child of its own.
                Grid.SetColumnSpan(weightLayout, 2);
                weightLayout.Children.Add(weightCaption);
                weightLayout.Children.Add(weightValue);

                var dateLabel = new Label {
                    Style = FindReadingLabelStyle()
                };
                dateLabel.SetBinding(Label.TextProperty, "LocalDate");

                var timeLabel = new Label {
                    Style = FindReadingLabelStyle()
                };
                timeLabel.SetBinding(Label.TextProperty, "LocalTime");

                var timestampLayout = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(timestampLayout, 2);
                timestampLayout.Children.Add(dateLabel);
                timestampLayout.Children.Add(timeLabel);

                var grid = new Grid();
                // The star weights sum to 100 and act as percentages: on a 400-unit-wide row the
                // columns get 160, 100 and 140.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });
                grid.Children.Add(weightLayout);
                grid.Children.Add(timestampLayout);

                return new ViewCell {
                    Height = 30,
                    View = grid
                };
            });
        }

        /// <summary>
        /// Page resources win over application resources. Null leaves the label with its default
        /// look, and a non-Style value under the key throws on the cast.
        /// </summary>
        private Style FindReadingLabelStyle() {
            object style;
            if (Resources != null && Resources.TryGetValue("ViewVitalsReadingLabel", out style)) {
                return (Style)style;
            }
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue("ViewVitalsReadingLabel", out style)) {
                return (Style)style;
            }
            return null;
        }
    }
}
