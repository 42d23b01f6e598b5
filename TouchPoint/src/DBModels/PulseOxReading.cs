/*
 * One oximeter reading with heart rate and oxygen percentage, stored in its own table.
 */
namespace TouchPoint.DBModels
{
    public class PulseOxReading : DeviceReading
    {
        public double HeartRate { get; set; }
        public double OxygenLevel { get; set; }

        public override string PhonicOutput => "Your heart rate is " + HeartRate + " beats per minute and your oxygen level is " + OxygenLevel + " percent";
    }
}
