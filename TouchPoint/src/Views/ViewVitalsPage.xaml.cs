/*
 * Builds a list page of vital-sign readings entirely in code and wires it to a Prism view model
 * through binding paths. InitializeComponent registers five row templates and a
 * DeviceReadingDataTemplateSelector in the page resources, and the ListView uses that selector so
 * each reading item gets the template for its kind. The list binds Readings, RefreshCommand,
 * IsRefreshing and ItemSelectedCommand on the autowired view model, and passes the selected item
 * to the command. Every row template and the header grid share the 40/25/35 column split, so
 * values sit under their headings. Two helpers look up the shared reading label style:
 * FindReadingLabelStyle gives null when it is missing, while GetVitalsReadingLabelStyle throws.
 */
using Prism.Behaviors;
using Prism.Mvvm;
using Prism.Navigation;
using System.Collections.Concurrent;
using TouchPoint.Components.Templates;
using TouchPoint.Resx;
using TouchPoint.Services;
using TouchPoint.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TouchPoint.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewVitalsPage : ContentPage
    {
        /// <summary>
        /// Both style helpers look up this key. The page's own dictionary holds only the templates
        /// and the selector, so in practice the entry must come from the application resources.
        /// </summary>
        private const string ReadingLabelStyleKey = "ViewVitalsReadingLabel";

        /// <summary>
        /// InitializeComponent sets ViewModelLocator.AutowireViewModel, which lets Prism assign the
        /// view model as BindingContext. Every page-level path such as Readings resolves against
        /// that view model, while a row's bindings resolve against its reading item.
        /// </summary>
        public ViewVitalsPage()
        {
            // Builds the page in code (InitializeComponent below); there is no XAML file.
            InitializeComponent();
        }

        /// <summary>
        /// Builds the page in code; resources are registered before the selector and list reference
        /// them.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            var bloodGlucoseTemplate = new DataTemplate(LoadBloodGlucoseTemplate);
            resources.Add("BloodGlucoseTemplate", bloodGlucoseTemplate);
            var bloodPressureTemplate = new DataTemplate(LoadBloodPressureTemplate);
            resources.Add("BloodPressureTemplate", bloodPressureTemplate);
            var pulseOxTemplate = new DataTemplate(LoadPulseOxTemplate);
            resources.Add("PulseOxTemplate", pulseOxTemplate);
            var weightScaleTemplate = new DataTemplate(LoadWeightScaleTemplate);
            resources.Add("WeightScaleTemplate", weightScaleTemplate);
            var temperatureTemplate = new DataTemplate(LoadTemperatureTemplate);
            resources.Add("TemperatureTemplate", temperatureTemplate);

            var deviceReadingTemplate = new DeviceReadingDataTemplateSelector
            {
                BloodGlucoseTemplate = bloodGlucoseTemplate,
                BloodPressureTemplate = bloodPressureTemplate,
                PulseOxTemplate = pulseOxTemplate,
                WeightScaleTemplate = weightScaleTemplate,
                TemperatureTempate = temperatureTemplate
            };
            resources.Add("DeviceReadingTemplate", deviceReadingTemplate);

            SetValue(ViewModelLocator.AutowireViewModelProperty, true);
            BackgroundColor = Color.White;
            Title = AppResources.ViewVitalsPageTitle;

            var itemsLayout = new StackLayout();

            var itemsList = new ListView();
            itemsList.SetBinding(ListView.ItemsSourceProperty, "Readings");
            itemsList.ItemTemplate = deviceReadingTemplate;
            itemsList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            itemsList.IsPullToRefreshEnabled = true;
            itemsList.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing");
            itemsList.Style = (Style)Application.Current.Resources["ViewVitalsListview"];

            var itemSelectedBehavior = new EventToCommandBehavior();
            itemSelectedBehavior.EventName = "ItemSelected";
            itemSelectedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemSelectedCommand");
            itemSelectedBehavior.EventArgsParameterPath = "SelectedItem";
            itemsList.Behaviors.Add(itemSelectedBehavior);

            var headerLayout = new StackLayout { Orientation = StackOrientation.Vertical };

            var labelsGrid = new Grid();
            labelsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
            labelsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
            labelsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });

            var recordingValueLabel = new Label { Text = AppResources.ReadingValue };
            Grid.SetColumn(recordingValueLabel, 0);
            Grid.SetColumnSpan(recordingValueLabel, 2);
            recordingValueLabel.Style = (Style)Application.Current.Resources["ViewVitalsHeaderLabel"];
            labelsGrid.Children.Add(recordingValueLabel);

            var dateTimeLabel = new Label { Text = AppResources.DateTime };
            Grid.SetColumn(dateTimeLabel, 2);
            dateTimeLabel.Style = (Style)Application.Current.Resources["ViewVitalsHeaderLabel"];
            labelsGrid.Children.Add(dateTimeLabel);

            headerLayout.Children.Add(labelsGrid);

            var divider = new BoxView
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 2.0,
                Color = new Color(0.3529411852359772, 0.3529411852359772, 0.3529411852359772, 1.0)
            };
            headerLayout.Children.Add(divider);

            itemsList.Header = headerLayout;
            itemsLayout.Children.Add(itemsList);

            Content = itemsLayout;
        }

        // The row content of each reading type, made by the template builders below;
        // LoadPulseOxTemplate builds its cell itself.
        private object LoadBloodGlucoseTemplate()
        {
            // Each call builds a fresh DataTemplate and runs its factory at once through
            // CreateContent. The resource template registered as BloodGlucoseTemplate therefore
            // yields a new ViewCell every time the list realizes a glucose row.
            return CreateVitalReadingTemplate().CreateContent();
        }

        private object LoadBloodPressureTemplate()
        {
            // Follows the same pattern as the glucose loader; the inner template draws blood
            // pressure and heart rate.
            return CreateVitalsDataTemplate().CreateContent();
        }

        private object LoadWeightScaleTemplate()
        {
            // Follows the same pattern; the inner template shows a weight value.
            return CreateWeightScaleReadingTemplate().CreateContent();
        }

        private object LoadTemperatureTemplate()
        {
            // Follows the same pattern for temperature rows.
            return CreateTemperatureReadingTemplate().CreateContent();
        }

        /// <summary>
        /// Builds the blood glucose row: one bound Reading value spanning two columns, then date
        /// and time.
        /// </summary>
        private DataTemplate CreateVitalReadingTemplate() {
            // The factory runs once per row, so every cell gets its own grid and labels.
            return new DataTemplate(() => {
                // The 40/25/35 columns match the header grid in InitializeComponent, so the value
                // lands under the reading heading and the date and time under theirs.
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

                // The caption is a fixed string, unlike the header text, which comes from
                // AppResources.
                var captionLabel = new Label { Text = "BG : " };
                captionLabel.Style = FindReadingLabelStyle();
                readingStack.Children.Add(captionLabel);

                var readingLabel = new Label();
                // The path is resolved against each row item and must match its property name.
                readingLabel.SetBinding(Label.TextProperty, "Reading");
                // FindReadingLabelStyle runs again for every label. A null result leaves the label
                // with its default look rather than failing.
                readingLabel.Style = FindReadingLabelStyle();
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
                dateLabel.Style = FindReadingLabelStyle();
                dateTimeStack.Children.Add(dateLabel);

                var timeLabel = new Label();
                timeLabel.SetBinding(Label.TextProperty, "LocalTime");
                timeLabel.Style = FindReadingLabelStyle();
                dateTimeStack.Children.Add(timeLabel);

                grid.Children.Add(dateTimeStack);

                // A ListView item template has to produce a Cell, so the grid is wrapped in a
                // ViewCell rather than returned bare.
                return new ViewCell { Height = 30, View = grid };
            });
        }

        /// <summary>
        /// Builds the blood pressure row: systolic over diastolic and heart rate in separate
        /// columns, then date and time.
        /// </summary>
        private DataTemplate CreateVitalsDataTemplate()
        {
            // The factory runs once per realized row, so every cell gets its own grid and labels,
            // and all of them bind to that row's item.
            return new DataTemplate(() => {
                var cell = new ViewCell ();
                cell.Height = 30;
                // The converters parse "40*" into the same 40-star GridLength that the other
                // builders create directly. Below, "20,0,0,0" becomes a 20-unit left margin.
                var grid = new Grid {
                    ColumnDefinitions = {
                        new ColumnDefinition() {Width = (GridLength)(new GridLengthTypeConverter ().ConvertFromInvariantString ("40*"))},
                        new ColumnDefinition() {Width = (GridLength)(new GridLengthTypeConverter ().ConvertFromInvariantString ("25*"))},
                        new ColumnDefinition() {Width = (GridLength)(new GridLengthTypeConverter ().ConvertFromInvariantString ("35*"))}
                    }
                };
                // The three-argument Add places each stack at a column and row. With no span, the
                // blood pressure stays in column 0 and the heart rate gets column 1 to itself.
                grid.Children.Add(new StackLayout {
                    Margin = (Thickness)new ThicknessTypeConverter ().ConvertFromInvariantString ("20,0,0,0"),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children = {
                        new Label {
                            // Styles here come from GetVitalsReadingLabelStyle, which throws when
                            // the style is missing. The glucose, weight and temperature builders
                            // fall back to null instead.
                            Text = "BP : ",
                            Style = GetVitalsReadingLabelStyle()
                        },
                        CreateBoundReadingLabel("SystolicReading"),
                        new Label {
                            Text = "/",
                            Style = GetVitalsReadingLabelStyle()
                        },
                        CreateBoundReadingLabel("DiastolicReading")
                    }
                }, 0, 0);
                // Heart rate binds HeartRateReading here, while the pulse oximeter row binds
                // HeartRate, so each path follows its own item type.
                grid.Children.Add(new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children = {
                        new Label {
                            Text = "HR : ",
                            Style = GetVitalsReadingLabelStyle()
                        },
                        CreateBoundReadingLabel("HeartRateReading")
                    }
                }, 1, 0);
                grid.Children.Add(new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children = {
                        CreateBoundReadingLabel("LocalDate"),
                        CreateBoundReadingLabel("LocalTime")
                    }
                }, 2, 0);
                // The list sets the row item as the cell's BindingContext, and that context flows
                // down through the grid to every label.
                cell.View = grid;
                return cell;
            });
        }

        /// <summary>
        /// The path is relative to the row item's BindingContext. An unknown path only leaves the
        /// label empty; it does not throw.
        /// </summary>
        private Label CreateBoundReadingLabel(string path)
        {
            // The label gets its text only once the cell receives its row item as BindingContext;
            // until then the binding has no source.
            var label = new Label { Style = GetVitalsReadingLabelStyle() };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        /// <summary>
        /// Page resources are checked before application resources, so a page-level
        /// "ViewVitalsReadingLabel" overrides the app-wide one. If neither defines it, the indexer
        /// on Application.Current.Resources throws KeyNotFoundException.
        /// </summary>
        private Style GetVitalsReadingLabelStyle()
        {
            // The (Style) cast throws InvalidCastException when the entry found is not a Style.
            // FindReadingLabelStyle differs here: it uses as and returns null.
            if (Resources != null && Resources.TryGetValue(ReadingLabelStyleKey, out var value))
                return (Style)value;
            return (Style)Application.Current.Resources[ReadingLabelStyleKey];
        }

        /// <summary>
        /// This method is registered directly as the PulseOxTemplate loader, so each realized pulse
        /// oximeter row calls it and gets its own cell.
        /// </summary>
        private ViewCell LoadPulseOxTemplate()
        {
            // 30d is the same 30-unit height that the other builders give their cells.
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
            // Captions take their style from FindReadingLabelStyle, but value labels come from
            // CreateBoundReadingLabel. If the style is missing, the captions stay unstyled and
            // building the value label then throws.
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
            // OxygenLevel sits in column 1 beside the heart rate; with no span, each value gets
            // its own column, as in the blood pressure row.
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

        private DataTemplate CreateWeightScaleReadingTemplate() {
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
                // The bound weight is shown as its text alone; this row adds no unit label.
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

                // The grid is built after its children. Grid.SetColumn and SetColumnSpan are
                // attached properties stored on each child, so they take effect when the child is
                // added.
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
        /// Builds the temperature row with the same layout as the glucose and weight rows: one
        /// value over two columns, with date and time in the third.
        /// </summary>
        private DataTemplate CreateTemperatureReadingTemplate()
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

                // All five labels of this row share the one style resolved at the top of the
                // factory, so a null result leaves every label unstyled together.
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
            // A page entry that is present but not a Style yields null here and does not fall
            // through to the application resources.
            if (Resources != null && Resources.TryGetValue(ReadingLabelStyleKey, out style))
            {
                return style as Style;
            }

            // Because Application.Current is checked for null, the method returns null rather than
            // throwing when no application instance exists.
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(ReadingLabelStyleKey, out style))
            {
                // The same as-cast applies to the application entry, so a non-Style value gives
                // null.
                return style as Style;
            }

            return null;
        }
    }
}
