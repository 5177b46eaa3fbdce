// Stand-in for Android.Runtime (part of Mono.Android): the attributes, handle ownership and JNIEnv calls that generated
// binding code makes. JNIEnv works on the reference table of Java.Interop.JavaVM: strings and arrays are copied in and
// out as the JNI does.
using System;
using Java.Interop;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property
        | AttributeTargets.Field | AttributeTargets.Constructor, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector)
            : this(name)
        {
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }
        public string Signature { get; }
        /// <summary>For an interface, the name of its Invoker class.</summary>
        public string Connector { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType)
            : base(jniPeerTypeName, managedPeerType)
        {
        }
    }

    public static class JNINativeWrapper
    {
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    public static class JNIEnv
    {
        public static IntPtr NewString(string text) => JavaVM.NewRef(text);

        public static string GetString(IntPtr value, JniHandleOwnership transfer)
        {
            var text = (string)JavaVM.Deref(value);
            Release(value, transfer);
            return text;
        }

        public static void DeleteLocalRef(IntPtr value) => JavaVM.DeleteRef(value);

        /// <summary>A new Java array holding a copy of the elements (peers become the Java objects behind them).</summary>
        public static IntPtr NewArray<T>(T[] array)
        {
            if (array == null)
                return IntPtr.Zero;
            if (typeof(T).IsPrimitive)
                return JavaVM.NewRef(array.Clone());
            var javaArray = new object[array.Length];
            for (int i = 0; i < array.Length; i++)
                javaArray[i] = ToJava(array[i]);
            return JavaVM.NewRef(javaArray);
        }

        /// <summary>A managed copy of a Java array, its objects wrapped as elementType.</summary>
        public static Array GetArray(IntPtr array_ptr, JniHandleOwnership transfer, Type element_type)
        {
            var javaArray = (Array)JavaVM.Deref(array_ptr);
            Array result = null;
            if (javaArray != null)
            {
                result = Array.CreateInstance(element_type, javaArray.Length);
                for (int i = 0; i < javaArray.Length; i++)
                    result.SetValue(ToManaged(javaArray.GetValue(i), element_type), i);
            }
            Release(array_ptr, transfer);
            return result;
        }

        /// <summary>Copies a Java array's elements back into a managed array.</summary>
        public static void CopyArray<T>(IntPtr src, T[] dest)
        {
            var javaArray = (Array)JavaVM.Deref(src);
            for (int i = 0; i < dest.Length && i < javaArray.Length; i++)
                dest[i] = (T)ToManaged(javaArray.GetValue(i), typeof(T));
        }

        static object ToJava(object value) => value is IJavaObject peer ? JavaVM.Deref(peer.Handle) : value;

        static object ToManaged(object javaValue, Type type)
        {
            if (javaValue == null || type.IsPrimitive || type == typeof(string))
                return javaValue;
            return Java.Lang.Object.PeerFor(javaValue, type);
        }

        static void Release(IntPtr value, JniHandleOwnership transfer)
        {
            if (transfer != JniHandleOwnership.DoNotTransfer)
                JavaVM.DeleteRef(value);
        }
    }
}
