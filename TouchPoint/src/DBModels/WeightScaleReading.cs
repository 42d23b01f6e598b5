/*
 * A scale reading whose spoken text gives the weight in pounds.
 */
namespace TouchPoint.DBModels
{
    public class WeightScaleReading : DeviceReading
    {
        public double Weight { get; set; }

        public override string PhonicOutput => "Your weight is " + Weight + " pounds";
    }
}
