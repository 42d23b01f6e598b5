namespace TouchPoint.BLEReadServices
{
    // Belongs to the Nonin pulse oximeter.
    public class NoninReadService
    {
    }
}
