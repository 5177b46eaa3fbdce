// Stand-in for Java.Security (part of Mono.Android): the interfaces that bound classes implement.
using Android.Runtime;

namespace Java.Security
{
    [Register("java/security/Principal", "", "")]
    public interface IPrincipal : IJavaObject
    {
    }
}
