/*
 * Checks health measurements against upper limits in two forms: a bare value keyed by a vitals
 * type name, and a typed device reading whose concrete class decides which fields are checked.
 * Both methods are static, share no state and start from false, returning true only when the
 * matching limit holds.
 */
using System;
using TouchPoint.DBModels;

namespace TouchPoint.Services
{
    public class ValidationService
    {
        public static bool IsValidResponseRange(string vitalsType, double userResponse)
        {
            bool isValidRange = false;

            // Matching ignores case through ToLower, so "Weight" and "WEIGHT" take the same
            // branch; a null vitalsType throws here before any case is tried.
            switch (vitalsType.ToLower())
            {
                case "weight":
                    if (userResponse < 999)
                    {
                        isValidRange = true;
                    }
                    break;
                case "bgm":
                    if (userResponse < 2500)
                    {
                        isValidRange = true;
                    }
                    break;
                case "diastolic":
                    if (userResponse < 400)
                    {
                        isValidRange = true;
                    }
                    break;
                case "systolic":
                    if (userResponse < 400)
                    {
                        isValidRange = true;
                    }
                    break;
                case "oxysat":
                    // Unlike the other cases this bound is inclusive, so 100 passes while 100.5
                    // fails.
                    if (userResponse <= 100)
                    {
                        isValidRange = true;
                    }
                    break;
                case "temp":
                    if (userResponse < 120)
                    {
                        isValidRange = true;
                    }
                    break;
                case "rr":
                    if (userResponse < 150)
                    {
                        isValidRange = true;
                    }
                    break;
                case "bpm":
                // Both type names fall through to one shared limit of under 500.
                case "bpmpo":
                    if (userResponse < 500)
                    {
                        isValidRange = true;
                    }
                    break;
                case "spirometry":
                    if (userResponse < 100)
                    {
                        isValidRange = true;
                    }
                    break;
                case "literflow":
                    if (userResponse < 100)
                    {
                        isValidRange = true;
                    }
                    break;
                case "a1c":
                    if (userResponse < 100)
                    {
                        isValidRange = true;
                    }
                    break;
                default:
                    // Any unlisted type name is accepted when the value fits the int range, so 3e9
                    // fails because it exceeds int.MaxValue (2147483647), while 12.5 passes.
                    if (userResponse < int.MinValue || userResponse > int.MaxValue)
                    {
                        isValidRange = false;
                    } else
                    {
                        isValidRange = true;
                    }
                    break;
            }
            return isValidRange;
        }
        public static bool IsValidReading(IDeviceReading deviceReading)
        {
            bool isValidRange = false;
            // The type tests run in order and the first match wins; a null reading matches none of
            // them and reaches the final else, returning false.
            if (deviceReading is WeightScaleReading weightScale)
            {
                // The bound is inclusive here, so a weight of exactly 999 passes.
                if (weightScale.Weight <= 999)
                {
                    isValidRange =  true;
                }
            }
            else if (deviceReading is PulseOxReading pulseOxy)
            {
                // Oxygen level and heart rate must both be within their limits, so 98 with 520
                // fails.
                if (pulseOxy.OxygenLevel <= 100 && pulseOxy.HeartRate < 500)
                {
                    isValidRange = true;
                }
            }
            else if (deviceReading is BloodPressureReading bloodPressure)
            {
                // All three values must pass; one reading of 400 or more rejects the whole
                // reading.
                if (bloodPressure.SystolicReading < 400 && bloodPressure.DiastolicReading < 400 && bloodPressure.HeartRateReading < 500)
                {
                    isValidRange = true;
                }
            }
            else if (deviceReading is TemperatureReading temp)
            {
                if (temp.Temperature < 120)
                {
                    isValidRange = true;
                }
            }
            else if (deviceReading is BloodGlucoseReading bloodGlucose)
            {
                // The limit for a glucose device reading is under 1000.
                if (bloodGlucose.Reading < 1000)
                {
                    isValidRange = true;
                }
            }
            else
            {
                // Reading types not listed above are always rejected.
                isValidRange = false;
            }

            return isValidRange;
        }
    }
}
