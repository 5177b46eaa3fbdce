// Stand-in for Java.Interop (part of Mono.Android): the peer members, references and argument values that generated
// binding code uses. Calls are routed by "name.signature" to the C# Java classes of JavaVM instead of a JVM.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Java.Interop
{
    public struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
        public bool IsValid => Handle != IntPtr.Zero;
    }

    /// <summary>One JNI argument slot (a jvalue).</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct JniArgumentValue
    {
        [FieldOffset(0)] bool z;
        [FieldOffset(0)] sbyte b;
        [FieldOffset(0)] char c;
        [FieldOffset(0)] short s;
        [FieldOffset(0)] int i;
        [FieldOffset(0)] long j;
        [FieldOffset(0)] float f;
        [FieldOffset(0)] double d;
        [FieldOffset(0)] IntPtr l;

        public JniArgumentValue(bool value) : this() { z = value; }
        public JniArgumentValue(sbyte value) : this() { b = value; }
        public JniArgumentValue(char value) : this() { c = value; }
        public JniArgumentValue(short value) : this() { s = value; }
        public JniArgumentValue(int value) : this() { i = value; }
        public JniArgumentValue(long value) : this() { j = value; }
        public JniArgumentValue(float value) : this() { f = value; }
        public JniArgumentValue(double value) : this() { d = value; }
        public JniArgumentValue(IntPtr value) : this() { l = value; }

        internal object ToManaged(char kind)
        {
            switch (kind)
            {
                case 'Z': return z;
                case 'B': return b;
                case 'C': return c;
                case 'S': return s;
                case 'I': return i;
                case 'J': return j;
                case 'F': return f;
                case 'D': return d;
                default: return JavaVM.Deref(l);
            }
        }

        /// <summary>The managed values of the arguments that a JNI signature "(...)R" declares.</summary>
        internal static unsafe object[] ToManaged(string signature, JniArgumentValue* args)
        {
            var values = new List<object>();
            int p = signature.IndexOf('(') + 1;
            while (signature[p] != ')')
            {
                char kind = signature[p];
                while (signature[p] == '[')
                    p++;
                if (signature[p] == 'L')
                    p = signature.IndexOf(';', p);
                values.Add(args[values.Count].ToManaged(kind));
                p++;
            }
            return values.ToArray();
        }
    }

    public interface IJavaPeerable
    {
        JniObjectReference PeerReference { get; }
    }

    public class JniType
    {
        internal JniType(JniObjectReference peerReference)
        {
            PeerReference = peerReference;
        }

        public JniObjectReference PeerReference { get; }
    }

    /// <summary>The members of one bound Java class: its constructors, methods and static fields.</summary>
    public class JniPeerMembers
    {
        JavaClass javaClass;
        JniType peerType;

        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            InstanceMethods = new JniInstanceMethods(this);
            StaticMethods = new JniStaticMethods(this);
            StaticFields = new JniStaticFields(this);
        }

        public string JniPeerTypeName { get; }
        public Type ManagedPeerType { get; }
        public JniInstanceMethods InstanceMethods { get; }
        public JniStaticMethods StaticMethods { get; }
        public JniStaticFields StaticFields { get; }

        /// <summary>The Java class (its name when no stand-in defines it).</summary>
        public JniType JniPeerType => peerType ?? (peerType = new JniType(new JniObjectReference(
            JavaVM.NewRef((object)JavaVM.FindClass(JniPeerTypeName, ManagedPeerType.Assembly) ?? JniPeerTypeName))));

        internal JavaClass Class
        {
            get
            {
                if (javaClass == null)
                    javaClass = JavaVM.FindClass(JniPeerTypeName, ManagedPeerType.Assembly)
                        ?? throw new TypeLoadException("No Java class " + JniPeerTypeName + " on the class path of " + ManagedPeerType.Assembly.GetName().Name);
                return javaClass;
            }
        }

        internal static string Signature(string encodedMember) => encodedMember.Substring(encodedMember.IndexOf('.') + 1);
    }

    public sealed class JniInstanceMethods
    {
        readonly JniPeerMembers members;

        internal JniInstanceMethods(JniPeerMembers members)
        {
            this.members = members;
        }

        /// <summary>Creates the Java object (the constructor runs here) and returns a local reference to it.</summary>
        public unsafe JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters)
        {
            object instance = members.Class.NewInstance(constructorSignature, JniArgumentValue.ToManaged(constructorSignature, parameters));
            return new JniObjectReference(JavaVM.NewRef(instance));
        }

        /// <summary>
        /// Empty in this stub, since StartCreateInstance already ran the constructor; in
        /// Java.Interop the constructor is invoked here on the object that StartCreateInstance
        /// allocated.
        /// </summary>
        public unsafe void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters)
        {
        }

        unsafe object Invoke(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
        {
            object target = JavaVM.Deref(self.PeerReference.Handle) ?? throw new NullReferenceException("Java object " + members.JniPeerTypeName + " has no handle");
            JavaClass c = JavaVM.ClassOf(target) ?? members.Class;
            return c.Invoke(encodedMember, target, JniArgumentValue.ToManaged(JniPeerMembers.Signature(encodedMember), parameters));
        }

        public unsafe bool InvokeAbstractBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (bool)Invoke(encodedMember, self, parameters);
        public unsafe int InvokeAbstractInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (int)Invoke(encodedMember, self, parameters);
        public unsafe JniObjectReference InvokeAbstractObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => new JniObjectReference(JavaVM.NewRef(Invoke(encodedMember, self, parameters)));
        public unsafe JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => new JniObjectReference(JavaVM.NewRef(Invoke(encodedMember, self, parameters)));
    }

    public sealed class JniStaticMethods
    {
        readonly JniPeerMembers members;

        internal JniStaticMethods(JniPeerMembers members)
        {
            this.members = members;
        }

        unsafe object Invoke(string encodedMember, JniArgumentValue* parameters) =>
            members.Class.InvokeStatic(encodedMember, JniArgumentValue.ToManaged(JniPeerMembers.Signature(encodedMember), parameters));

        public unsafe JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters) => new JniObjectReference(JavaVM.NewRef(Invoke(encodedMember, parameters)));
        public unsafe bool InvokeBooleanMethod(string encodedMember, JniArgumentValue* parameters) => (bool)Invoke(encodedMember, parameters);
    }

    public sealed class JniStaticFields
    {
        readonly JniPeerMembers members;

        internal JniStaticFields(JniPeerMembers members)
        {
            this.members = members;
        }

        public JniObjectReference GetObjectValue(string encodedMember) => new JniObjectReference(JavaVM.NewRef(members.Class.GetStatic(encodedMember)));
    }

    /// <summary>The Java-to-managed type map that a binding assembly registers.</summary>
    public static class TypeManager
    {
        static readonly List<string> packages = new List<string>();

        /// <summary>
        /// Only the package names are kept and the lookups are ignored, unlike Java.Interop, which
        /// uses them to resolve managed types for those packages.
        /// </summary>
        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
        {
            lock (TypeManager.packages)
                TypeManager.packages.AddRange(packages);
        }

        /// <summary>Mappings are "java/name:Managed.Name, Assembly" entries.</summary>
        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            foreach (string mapping in mappings)
                if (mapping.StartsWith(javaType + ":", StringComparison.Ordinal))
                    return mapping.Substring(javaType.Length + 1);
            return null;
        }
    }
}
