// Stand-in for the Java.Lang types of Xamarin.Android (Mono.Android), written for this project:
// the base of the Android objects below and the exception that Android raises for a denied permission.
namespace Java.Lang
{
    public class Object
    {
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message)
            : base(message)
        {
        }
    }

    public class SecurityException : Throwable
    {
        public SecurityException(string message)
            : base(message)
        {
        }
    }
}
