using Xamarin.Forms;

namespace TouchPoint.Views
{
	public partial class ViewVitalsPage : ContentPage
	{
		private DataTemplate CreateVitalsDataTemplate()
		{
			// The factory runs once per realized row, so every cell gets its own grid and labels,
			// and all of them bind to that row's item.
			return new DataTemplate(() => {
				var __cell = new ViewCell ();
				__cell.Height = (double)30;
				var grid = new Grid {
					ColumnDefinitions = {
						new ColumnDefinition() {Width = (GridLength)(new GridLengthTypeConverter ().ConvertFromInvariantString ("40*"))},
						new ColumnDefinition() {Width = (GridLength)(new GridLengthTypeConverter ().ConvertFromInvariantString ("25*"))},
						new ColumnDefinition() {Width = (GridLength)(new GridLengthTypeConverter ().ConvertFromInvariantString ("35*"))}
					}
				};
				grid.Children.Add(new StackLayout {
					Margin = (Thickness)new ThicknessTypeConverter ().ConvertFromInvariantString ("20,0,0,0"),
					Orientation = (StackOrientation)(StackOrientation.Horizontal),
					HorizontalOptions = (LayoutOptions)(LayoutOptions.StartAndExpand),
					VerticalOptions = (LayoutOptions)(LayoutOptions.CenterAndExpand),
					Children = {
						new Label {
							Text = (string)"BP : ",
							Style = GetVitalsReadingLabelStyle()
						},
						CreateBoundReadingLabel("SystolicReading"),
						new Label {
							Text = (string)"/",
							Style = GetVitalsReadingLabelStyle()
						},
						CreateBoundReadingLabel("DiastolicReading")
					}
				}, 0, 0);
				grid.Children.Add(new StackLayout {
					Orientation = (StackOrientation)(StackOrientation.Horizontal),
					HorizontalOptions = (LayoutOptions)(LayoutOptions.StartAndExpand),
					VerticalOptions = (LayoutOptions)(LayoutOptions.CenterAndExpand),
					Children = {
						new Label {
							Text = (string)"HR : ",
							Style = GetVitalsReadingLabelStyle()
						},
						CreateBoundReadingLabel("HeartRateReading")
					}
				}, 1, 0);
				grid.Children.Add(new StackLayout {
					Orientation = (StackOrientation)(StackOrientation.Horizontal),
					HorizontalOptions = (LayoutOptions)(LayoutOptions.CenterAndExpand),
					VerticalOptions = (LayoutOptions)(LayoutOptions.CenterAndExpand),
					Children = {
						CreateBoundReadingLabel("LocalDate"),
						CreateBoundReadingLabel("LocalTime")
					}
				}, 2, 0);
				__cell.View = grid;
				return __cell;
			});
		}

		/// <summary>
		/// The path is relative to the row item's BindingContext. An unknown path only leaves the
		/// label empty; it does not throw.
		/// </summary>
		private Label CreateBoundReadingLabel(string path)
		{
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
			if (Resources != null && Resources.TryGetValue("ViewVitalsReadingLabel", out var value))
				return (Style)value;
			return (Style)Application.Current.Resources["ViewVitalsReadingLabel"];
		}
	}
}
