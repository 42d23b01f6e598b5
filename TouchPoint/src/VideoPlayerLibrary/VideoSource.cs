/*
 * An empty abstract base, so a player's Source accepts any source subclass.
 */
using Xamarin.Forms;

namespace TouchPoint.VideoPlayerLibrary
{
    public abstract class VideoSource : Element
    {
    }
}
