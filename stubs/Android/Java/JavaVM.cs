// Stand-in for the Java VM behind JNI (there is no JVM here): a table of object references (the IntPtr handles that
// JNIEnv and Java.Interop pass around) and the Java classes that stand-in libraries write in C# (JavaClass), found by
// their JNI name on the "class path": the bound peer type's assembly and the assemblies it references.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Java.Interop
{
    public static class JavaVM
    {
        static readonly object sync = new object();
        static readonly Dictionary<long, object> refs = new Dictionary<long, object>();
        static long lastRef;
        static readonly Dictionary<string, JavaClass> classes = new Dictionary<string, JavaClass>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();
        static readonly HashSet<Assembly> scannedReferences = new HashSet<Assembly>();
        static readonly ConditionalWeakTable<object, JavaClass> classOf = new ConditionalWeakTable<object, JavaClass>();

        /// <summary>A new reference to a Java-side object; null gives IntPtr.Zero.</summary>
        public static IntPtr NewRef(object value)
        {
            if (value == null)
                return IntPtr.Zero;
            lock (sync)
            {
                refs[++lastRef] = value;
                return new IntPtr(lastRef);
            }
        }

        /// <summary>
        /// A reference of an object to itself (a managed class derived from Java.Lang.Object is its own Java side). The
        /// table holds it weakly, so the object lives as long as the program holds it; its finalizer deletes the reference.
        /// </summary>
        public static IntPtr NewSelfRef(object value) => NewRef(new WeakReference<object>(value));

        public static object Deref(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                return null;
            lock (sync)
            {
                if (!refs.TryGetValue(handle.ToInt64(), out object value) || (value is WeakReference<object> self && !self.TryGetTarget(out value)))
                    throw new InvalidOperationException("JNI: stale or deleted reference " + handle);
                return value;
            }
        }

        public static void DeleteRef(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                return;
            lock (sync)
                refs.Remove(handle.ToInt64());
        }

        /// <summary>The Java class of an object created through JavaClass constructors, else null.</summary>
        public static JavaClass ClassOf(object javaObject)
        {
            return javaObject != null && classOf.TryGetValue(javaObject, out JavaClass c) ? c : null;
        }

        internal static void SetClass(object javaObject, JavaClass javaClass)
        {
            if (javaObject != null && !(javaObject is string) && !(javaObject is Array))
                classOf.AddOrUpdate(javaObject, javaClass);
        }

        /// <summary>Finds a Java class by its JNI name ("jcifs/netbios/NbtAddress"); null when no stand-in defines it.</summary>
        public static JavaClass FindClass(string name, Assembly classPath)
        {
            lock (sync)
            {
                if (classPath != null)
                    Scan(classPath, true);
                classes.TryGetValue(name, out JavaClass c);
                return c;
            }
        }

        static void Scan(Assembly assembly, bool withReferences)
        {
            if (scanned.Add(assembly))
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types.Where(t => typeof(JavaClass).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
                {
                    var c = (JavaClass)Activator.CreateInstance(t);
                    classes[c.Name] = c;
                }
            }
            if (!withReferences || !scannedReferences.Add(assembly))
                return;
            foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
            {
                Assembly referenced;
                try { referenced = Assembly.Load(reference); }
                catch (Exception) { continue; }
                Scan(referenced, false);
            }
        }
    }

    /// <summary>
    /// A Java class written in C# by a stand-in library: constructors, methods and static fields keyed by their JNI
    /// name and signature ("getByName.(Ljava/lang/String;)Ljcifs/netbios/NbtAddress;"). Arguments arrive as managed
    /// values: Java objects as the objects behind their references (string, byte[], object[] or the class's own
    /// objects), primitives as int, long, short, bool.
    /// </summary>
    public abstract class JavaClass
    {
        readonly Dictionary<string, Func<object[], object>> constructors = new Dictionary<string, Func<object[], object>>();
        readonly Dictionary<string, Func<object, object[], object>> methods = new Dictionary<string, Func<object, object[], object>>();
        readonly Dictionary<string, Func<object[], object>> staticMethods = new Dictionary<string, Func<object[], object>>();
        readonly Dictionary<string, Func<object>> staticFields = new Dictionary<string, Func<object>>();

        protected JavaClass(string name, string superName = null)
        {
            Name = name;
            SuperName = superName;
        }

        public string Name { get; }
        public string SuperName { get; }

        protected void Constructor(string signature, Func<object[], object> create) => constructors[signature] = create;
        protected void Method(string member, Func<object, object[], object> body) => methods[member] = body;
        protected void StaticMethod(string member, Func<object[], object> body) => staticMethods[member] = body;
        protected void StaticField(string member, Func<object> get) => staticFields[member] = get;

        internal object NewInstance(string signature, object[] args)
        {
            if (!constructors.TryGetValue(signature, out var create))
                throw new MissingMethodException(Name, "<init>" + signature);
            object instance = create(args);
            JavaVM.SetClass(instance, this);
            return instance;
        }

        internal object Invoke(string member, object self, object[] args)
        {
            for (JavaClass c = this; c != null; c = c.SuperName == null ? null : JavaVM.FindClass(c.SuperName, null))
                if (c.methods.TryGetValue(member, out var body))
                    return body(self, args);
            throw new MissingMethodException(Name, member);
        }

        internal object InvokeStatic(string member, object[] args)
        {
            if (!staticMethods.TryGetValue(member, out var body))
                throw new MissingMethodException(Name, member);
            return body(args);
        }

        internal object GetStatic(string member)
        {
            if (!staticFields.TryGetValue(member, out var get))
                throw new MissingFieldException(Name, member);
            return get();
        }
    }
}
