using Prism.Behaviors;
using Prism.Mvvm;
using TouchPoint.Components.Templates;
using TouchPoint.Resx;
using Xamarin.Forms;

namespace TouchPoint.Views
{
  public partial class ViewVitalsPage : ContentPage
  {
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

      SetValue(ViewModelLocator.AutowireViewModelProperty, (bool?)true);
      BackgroundColor = Color.White;
      Title = AppResources.ViewVitalsPageTitle;

      var itemsLayout = new StackLayout();

      var itemsList = new ListView();
      itemsList.SetBinding(ListView.ItemsSourceProperty, "Readings");
      itemsList.ItemTemplate = deviceReadingTemplate;
      itemsList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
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
  }
}
