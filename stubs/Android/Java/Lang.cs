// Stand-in for Java.Lang (part of Mono.Android): Java.Lang.Object, the managed peer of a Java object, and the Java
// exception bases. A peer holds a reference (Handle) into Java.Interop.JavaVM's table; an object of a managed class
// derived from Java.Lang.Object (an Android callable wrapper) is its own Java side.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    [Register("java/lang/Object", DoNotGenerateAcw = true)]
    public partial class Object : IJavaObject, IJavaPeerable
    {
        static readonly JniPeerMembers _members = new XAPeerMembers("java/lang/Object", typeof(Object));
        static readonly ConditionalWeakTable<object, Object> peers = new ConditionalWeakTable<object, Object>();

        IntPtr handle;

        public Object()
        {
            // Where Mono.Android creates a new Java instance through JNI, this constructor only
            // adds a weak reference to this object itself to JavaVM's table; the finalizer later
            // removes that entry.
            handle = JavaVM.NewSelfRef(this);
        }

        ~Object()
        {
            JavaVM.DeleteRef(handle);
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            SetHandle(handle, transfer);
        }

        public IntPtr Handle => handle;

        public JniObjectReference PeerReference => new JniObjectReference(handle);

        public virtual JniPeerMembers JniPeerMembers => _members;

        protected virtual IntPtr ThresholdClass => JniPeerMembers.JniPeerType.PeerReference.Handle;

        protected virtual Type ThresholdType => JniPeerMembers.ManagedPeerType;

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            object javaObject = JavaVM.Deref(value);
            handle = JavaVM.NewRef(javaObject);
            if (transfer != JniHandleOwnership.DoNotTransfer)
                JavaVM.DeleteRef(value);
            if (javaObject != null)
                peers.AddOrUpdate(javaObject, this);
        }

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            var peer = (T)PeerFor(JavaVM.Deref(handle), typeof(T));
            if (transfer != JniHandleOwnership.DoNotTransfer)
                JavaVM.DeleteRef(handle);
            return peer;
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            return GetObject<T>(handle, transfer);
        }

        /// <summary>The peer of a Java object as type: the existing one, else a new one made with the type's
        /// (IntPtr, JniHandleOwnership) constructor (for an interface, its Invoker's).</summary>
        internal static IJavaObject PeerFor(object javaObject, Type type)
        {
            if (javaObject == null)
                return null;
            if (type.IsInstanceOfType(javaObject))
                return (IJavaObject)javaObject;
            if (peers.TryGetValue(javaObject, out Object peer) && type.IsInstanceOfType(peer))
                return peer;
            Type concrete = type;
            if (type.IsInterface || type.IsAbstract)
            {
                string invoker = type.GetCustomAttribute<RegisterAttribute>()?.Connector;
                concrete = string.IsNullOrEmpty(invoker) ? null : type.Assembly.GetType(invoker);
                if (concrete == null)
                    throw new NotSupportedException("No invoker class for " + type.FullName);
            }
            return (IJavaObject)Activator.CreateInstance(concrete, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { JavaVM.NewRef(javaObject), JniHandleOwnership.TransferLocalRef }, null);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            JavaVM.DeleteRef(handle);
            handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Unlike Mono.Android's Java.Lang.Throwable, which is a Java peer with a Handle and implements
    /// IJavaObject, this one is only a System.Exception with no Java side and no entry in JavaVM's
    /// table.
    /// </summary>
    [Register("java/lang/Throwable", DoNotGenerateAcw = true)]
    public class Throwable : System.Exception
    {
        public void PrintStackTrace() => System.Console.Error.WriteLine(ToString());

        public Throwable()
        {
        }

        public Throwable(string message)
            : base(message)
        {
        }

        public Throwable(string message, Throwable cause)
            : base(message, cause)
        {
        }
    }

    [Register("java/lang/Exception", DoNotGenerateAcw = true)]
    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message)
            : base(message)
        {
        }

        public Exception(string message, Throwable cause)
            : base(message, cause)
        {
        }
    }
}
