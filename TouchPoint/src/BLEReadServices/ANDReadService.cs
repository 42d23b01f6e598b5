namespace TouchPoint.BLEReadServices
{
    // Belongs to the A&D blood pressure monitor and weight scale.
    public class ANDReadService
    {
    }
}
