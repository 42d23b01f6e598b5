// Stand-in for Android.Runtime.ResourceIdManager of Xamarin.Android (Mono.Android), written for this
// project. On the phone it renumbers the resource ids of library assemblies; here every resource id is
// the constant compiled into the app's Resource class, so there is nothing to renumber.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
