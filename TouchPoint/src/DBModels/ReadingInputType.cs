namespace TouchPoint.DBModels
{
    /// <summary>
    /// How a reading was taken. Manual is the default, so a reading nobody marks is a manual one.
    /// </summary>
    public enum ReadingInputType
    {
        Manual = 0,
        Device = 1
    }
}
