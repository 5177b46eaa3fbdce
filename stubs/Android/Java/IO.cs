// Stand-in for Java.IO (part of Mono.Android): the members the bindings and AldeLin.Android use.
using Android.Runtime;

namespace Java.IO
{
    [Register("java/io/Serializable", "", "")]
    public interface ISerializable : IJavaObject
    {
    }

    [Register("java/io/IOException", DoNotGenerateAcw = true)]
    public class IOException : Java.Lang.Exception
    {
        public IOException()
        {
        }

        public IOException(string message)
            : base(message)
        {
        }

        public IOException(string message, Java.Lang.Throwable cause)
            : base(message, cause)
        {
        }
    }
}
