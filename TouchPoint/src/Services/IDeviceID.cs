namespace TouchPoint.Services
{
    /// <summary>
    /// The phone's hardware identifier, supplied by the platform project through DependencyService.
    /// </summary>
    public interface IDeviceID
    {
        string GetDeviceID();
    }
}
