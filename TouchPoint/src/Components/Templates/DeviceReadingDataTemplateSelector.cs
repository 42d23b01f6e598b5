/*
 * Chooses the list row template for a stored reading by its runtime type, using the four templates
 * set for known types and the temperature one for the rest.
 */
using TouchPoint.DBModels;
using Xamarin.Forms;

namespace TouchPoint.Components.Templates
{
    /// <summary>
    /// Gives each stored reading the row template of its type.
    /// </summary>
    public class DeviceReadingDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BloodGlucoseTemplate { get; set; }
        public DataTemplate BloodPressureTemplate { get; set; }
        public DataTemplate PulseOxTemplate { get; set; }
        public DataTemplate WeightScaleTemplate { get; set; }
        public DataTemplate TemperatureTempate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is BloodGlucoseReading)
            {
                return BloodGlucoseTemplate;
            }
            if (item is BloodPressureReading)
            {
                return BloodPressureTemplate;
            }
            if (item is PulseOxReading)
            {
                return PulseOxTemplate;
            }
            if (item is WeightScaleReading)
            {
                return WeightScaleTemplate;
            }
            // Every other item gets TemperatureTempate, null and ECGReading included. The checks
            // above can run in any order, because none of the four types derives from another.
            return TemperatureTempate;
        }
    }
}
