/*
 * A blood glucose value with its own table, spoken without a unit.
 */
namespace TouchPoint.DBModels
{
    public class BloodGlucoseReading : DeviceReading
    {
        public double Reading { get; set; }

        public override string PhonicOutput => "Your blood glucose is " + Reading;
    }
}
