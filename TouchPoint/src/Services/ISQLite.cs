namespace TouchPoint.Services
{
    /// <summary>
    /// Where the platform keeps the app's SQLite database file; supplied through DependencyService.
    /// </summary>
    public interface ISQLite
    {
        string GetDBPath();
    }
}
