// Stand-in for Java.Net (part of Mono.Android): the peer of java.net.InetAddress, whose Java side here is a
// System.Net.IPAddress, and UnknownHostException.
using System;
using Android.Runtime;

namespace Java.Net
{
    [Register("java/net/InetAddress", DoNotGenerateAcw = true)]
    public class InetAddress : Java.Lang.Object, Java.IO.ISerializable
    {
        protected InetAddress(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override string ToString() => Java.Interop.JavaVM.Deref(Handle)?.ToString();
    }

    [Register("java/net/UnknownHostException", DoNotGenerateAcw = true)]
    public class UnknownHostException : Java.IO.IOException
    {
        public UnknownHostException(string message)
            : base(message)
        {
        }
    }
}
