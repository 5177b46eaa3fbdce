// Stand-in for more of Java.Lang, Java.IO and Java.Util (part of Mono.Android): Class, String, ICharSequence, the runtime
// exceptions, File and the streams, TimeZone and UUID, as AldeLin.Android uses them.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public partial class Object
    {
        /// <summary>A Java object for a managed value (a string becomes a Java.Lang.String, a peer stays itself).</summary>
        public static Object Wrap(object value)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return o;
                case string s: return new String(s);
                default: return new Boxed(value);
            }
        }

        // A managed value used where a Java object is expected (as a view's Tag) is boxed, and unboxed by a cast.
        public static implicit operator Object(int value) => Wrap(value);
        public static implicit operator Object(bool value) => Wrap(value);
        public static implicit operator Object(string value) => Wrap(value);
        /// <summary>
        /// Only a value boxed by the implicit operators above unboxes here. Mono.Android boxes an
        /// int or bool into Java.Lang.Integer or Java.Lang.Boolean, and this stub never makes
        /// those.
        /// </summary>
        public static explicit operator int(Object value) => (int)((Boxed)value).Value;
        public static explicit operator bool(Object value) => (bool)((Boxed)value).Value;
        public static explicit operator string(Object value) => value?.ToString();

        public override string ToString() => JavaVM_ToString();

        string JavaVM_ToString()
        {
            object javaSide = Java.Interop.JavaVM.Deref(Handle);
            return javaSide == null || ReferenceEquals(javaSide, this) ? GetType().FullName + "@" + GetHashCode().ToString("x") : javaSide.ToString();
        }

        public Class Class => Class.FromType(GetType());

        sealed class Boxed : Object
        {
            readonly object value;
            public Boxed(object value) { this.value = value; }
            public object Value => value;
            public override string ToString() => value is byte[] ? "[B@" + value.GetHashCode().ToString("x") : value.ToString();
        }
    }

    public interface ICharSequence : IJavaObject, System.Collections.Generic.IEnumerable<char>
    {
        int Length();
        char CharAt(int index);
        string SubSequence(int start, int end) => ToString().Substring(start, end - start);
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value ?? ""; }
        public int Length() => value.Length;
        public char CharAt(int index) => value[index];
        public override string ToString() => value;
        public System.Collections.Generic.IEnumerator<char> GetEnumerator() => value.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => value.GetEnumerator();
        public static implicit operator String(string s) => s == null ? null : new String(s);
    }

    public sealed class Class : Object
    {
        Class(Type type) { Type = type; }
        public Type Type { get; }
        public string Name => Type.FullName;
        public string SimpleName => Type.Name;
        public static Class FromType(Type type) => new Class(type);
        public Reflect.Field GetDeclaredField(string name) => new Reflect.Field(Type, name);
        public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes) => new Reflect.Method(Type, name, parameterTypes);
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException() { }
        public IllegalStateException(string message) : base(message) { }
    }

    public class NullPointerException : RuntimeException
    {
        public NullPointerException() { }
        public NullPointerException(string message) : base(message) { }
    }

    public class OutOfMemoryError : Throwable
    {
        public OutOfMemoryError() { }
        public OutOfMemoryError(string message) : base(message) { }
    }

    public class Thread : Object
    {
        public static void Sleep(long millis) => System.Threading.Thread.Sleep((int)millis);
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

namespace Java.Lang.Reflect
{
    /// <summary>A field of a managed class, reached by reflection.</summary>
    public class Field : Java.Lang.Object
    {
        readonly System.Reflection.FieldInfo field;

        internal Field(Type type, string name)
        {
            field = type.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                ?? throw new NoSuchFieldException(name);
        }

        /// <summary>
        /// Stored but never read. The reflection below reaches private members whatever this holds,
        /// unlike Java, where a private field needs setAccessible(true).
        /// </summary>
        public bool Accessible { get; set; }
        public Java.Lang.Object Get(Java.Lang.Object obj) => Wrap(field.GetValue(obj));
        public void Set(Java.Lang.Object obj, Java.Lang.Object value) => field.SetValue(obj, value);
        public void SetInt(Java.Lang.Object obj, int value) => field.SetValue(obj, value);
    }

    /// <summary>A method of a managed class, reached by reflection (name matched without regard to case, as
    /// Java's setFoo is C#'s SetFoo).</summary>
    public class Method : Java.Lang.Object
    {
        readonly System.Reflection.MethodInfo method;

        internal Method(Type type, string name, Java.Lang.Class[] parameterTypes)
        {
            // Java matches the parameter types exactly. This stub takes the first method whose
            // name matches and whose parameter count equals the number of types given, and ignores
            // the types themselves.
            method = Array.Find(type.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic),
                m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == parameterTypes.Length)
                ?? throw new NoSuchMethodException(name);
        }

        public bool Accessible { get; set; }
        public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args) => Wrap(method.Invoke(receiver, args));
    }

    public class NoSuchMethodException : Java.Lang.Exception
    {
        public NoSuchMethodException(string message) : base(message) { }
    }

    public class NoSuchFieldException : Java.Lang.Exception
    {
        public NoSuchFieldException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    [Register("java/io/File", DoNotGenerateAcw = true)]
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(File dir, string name) : this(System.IO.Path.Combine(dir.Path, name)) { }
        public File(string dir, string name) : this(System.IO.Path.Combine(dir, name)) { }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        /// <summary>
        /// Taken from the absolute path, so "a.txt" gives the working directory, where Java's
        /// getParent gives null for a name with no parent.
        /// </summary>
        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);
        public File ParentFile => new File(Parent);
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        public bool IsDirectory => System.IO.Directory.Exists(Path);
        public long Length() => System.IO.File.Exists(Path) ? new System.IO.FileInfo(Path).Length : 0;
        /// <summary>Sets the read permission (for everyone, or only the owner).</summary>
        public bool SetReadable(bool readable, bool ownerOnly)
        {
            if (!Exists())
                return false;
            var mode = System.IO.File.GetUnixFileMode(Path);
            var bits = ownerOnly ? System.IO.UnixFileMode.UserRead : System.IO.UnixFileMode.UserRead | System.IO.UnixFileMode.GroupRead | System.IO.UnixFileMode.OtherRead;
            System.IO.File.SetUnixFileMode(Path, readable ? mode | bits : mode & ~bits);
            return true;
        }
        public bool Mkdirs() { if (IsDirectory) return false; System.IO.Directory.CreateDirectory(Path); return true; }
        public bool Delete()
        {
            if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
            // Directory.Delete throws IOException for a directory that is not empty, where Java's
            // delete returns false.
            if (System.IO.Directory.Exists(Path)) { System.IO.Directory.Delete(Path); return true; }
            return false;
        }
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            // Java throws IllegalArgumentException for a prefix shorter than three characters; no
            // such check is made here.
            string path = System.IO.Path.Combine(directory?.Path ?? System.IO.Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N").Substring(0, 8) + (suffix ?? ".tmp"));
            System.IO.File.WriteAllBytes(path, new byte[0]);
            return new File(path);
        }
        public override string ToString() => Path;
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException() { }
        public FileNotFoundException(string message) : base(message) { }
    }

    public class OutputStream : Java.Lang.Object
    {
        protected readonly System.IO.Stream Stream;
        protected OutputStream(System.IO.Stream stream) { Stream = stream; }
        public void Write(byte[] buffer) => Stream.Write(buffer, 0, buffer.Length);
        public void Write(byte[] buffer, int offset, int count) => Stream.Write(buffer, offset, count);
        public void Flush() => Stream.Flush();
        public void Close() => Stream.Dispose();
        protected override void Dispose(bool disposing) { if (disposing) Stream.Dispose(); base.Dispose(disposing); }
        public static implicit operator System.IO.Stream(OutputStream s) => s.Stream;
    }

    public class FileOutputStream : OutputStream
    {
        public FileOutputStream(string path) : base(System.IO.File.Create(path)) { }
        public FileOutputStream(File file) : this(file.Path) { }
    }
}

namespace Java.Util
{
    public class TimeZone : Java.Lang.Object
    {
        readonly TimeZoneInfo zone;
        TimeZone(TimeZoneInfo zone) { this.zone = zone; }
        public static TimeZone Default => new TimeZone(TimeZoneInfo.Local);
        public string ID => zone.Id;
        public string DisplayName => zone.DisplayName;
        public int RawOffset => (int)zone.BaseUtcOffset.TotalMilliseconds;
        /// <summary>
        /// An unknown ID throws TimeZoneNotFoundException here, where Java's getTimeZone falls back
        /// to GMT.
        /// </summary>
        public static TimeZone GetTimeZone(string id) => new TimeZone(TimeZoneInfo.FindSystemTimeZoneById(id));
    }

    public class UUID : Java.Lang.Object
    {
        readonly Guid guid;
        UUID(Guid guid) { this.guid = guid; }
        /// <summary>
        /// A malformed string throws FormatException here, not Java's IllegalArgumentException.
        /// </summary>
        public static UUID FromString(string name) => new UUID(Guid.Parse(name));
        public static UUID RandomUUID() => new UUID(Guid.NewGuid());
        public override string ToString() => guid.ToString();
    }
}
