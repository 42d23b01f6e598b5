namespace TouchPoint.BLEDeviceInfo
{
    /// <summary>
    /// What a pairable device measures; the Add Device page lists the devices of one type.
    /// </summary>
    public enum DeviceReadingType
    {
        PulseOx,
        WeightScale,
        BloodPressure,
        BloodGlucose,
        Temperature,
        ECG
    }
}
