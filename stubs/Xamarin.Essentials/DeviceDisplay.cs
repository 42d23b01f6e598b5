// Stand-in for Xamarin.Essentials.DeviceDisplay, written for this project: the phone's screen is
// 1440x2960 pixels, the size the app's styles are made for.
namespace Xamarin.Essentials
{
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1440, 2960);
    }
}
