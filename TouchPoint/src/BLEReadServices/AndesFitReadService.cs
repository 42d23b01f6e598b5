namespace TouchPoint.BLEReadServices
{
    // Belongs to the AndesFit and Jumper pulse oximeters.
    public class AndesFitReadService
    {
    }
}
