// Stand-in for Xamarin.Essentials.TextToSpeech, written for this project: speech shows
// "Speaks: <text>" on the screen instead.
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class TextToSpeech
    {
        public static Task SpeakAsync(string text, CancellationToken cancelToken = default)
        {
            Platform.Show("Speaks: " + text);
            return Task.CompletedTask;
        }
    }
}
