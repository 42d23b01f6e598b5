/*
 * A body temperature, spoken as "degrees" with no scale named.
 */
namespace TouchPoint.DBModels
{
    public class TemperatureReading : DeviceReading
    {
        public double Temperature { get; set; }

        public override string PhonicOutput => "Your temperature is " + Temperature + " degrees";
    }
}
