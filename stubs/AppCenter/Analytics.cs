// Stand-in for Microsoft.AppCenter.Analytics, written for this project: the app only names the
// service when it starts App Center.
namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}
