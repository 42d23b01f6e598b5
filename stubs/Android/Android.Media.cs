// Stand-in for Android.Media.MediaPlayer of Xamarin.Android (Mono.Android), written for this project:
// playing a raw resource shows "Plays sound <resource name>" on the screen.
using System;
using System.Linq;
using System.Reflection;
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        string sound;

        public static MediaPlayer Create(Context context, int resid)
        {
            return new MediaPlayer { sound = ResourceName(context, resid) };
        }

        public void Reset()
        {
            sound = null;
        }

        public void Release()
        {
            sound = null;
        }

        public void Start()
        {
            if (sound == null)
            {
                throw new InvalidOperationException("start called in state Idle: the player has no data source");
            }
            // Start passes the resource name to Phone.Show instead of playing audio, which is what
            // the Android MediaPlayer does.
            Phone.Show("Plays sound " + sound);
        }

        // The name of the constant with this id in a nested class of the app's Resource class.
        static string ResourceName(Context context, int resid)
        {
            var assemblies = new[] { context.GetType().Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies());
            foreach (var assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types.Where(t => t.DeclaringType?.Name == "Resource"))
                {
                    foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (field.IsLiteral && field.FieldType == typeof(int) && (int)field.GetRawConstantValue() == resid)
                        {
                            return field.Name;
                        }
                    }
                }
            }
            return "0x" + resid.ToString("x");
        }
    }
}
