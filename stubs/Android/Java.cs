// Stand-in for Mono.Android's Java.Lang / Java.IO bindings and Android.Runtime (plain .NET objects, no JNI).
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { }
        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
        public static implicit operator Object(bool value) => new Boolean(value);
        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator int(Object value) => Convert.ToInt32(value);
    }

    public sealed class String : Object
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
        public override bool Equals(object obj) => obj is String s && s.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    // Boxed Java numbers convert back like .NET values (Convert.ToInt16(view.Tag)).
    public abstract class Number : Object, IConvertible
    {
        protected abstract object Value { get; }
        public override string ToString() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is Number n && Equals(n.Value, Value);
        public override int GetHashCode() => Value.GetHashCode();
        IConvertible C => (IConvertible)Value;
        public TypeCode GetTypeCode() => C.GetTypeCode();
        public bool ToBoolean(IFormatProvider p) => C.ToBoolean(p);
        public byte ToByte(IFormatProvider p) => C.ToByte(p);
        public char ToChar(IFormatProvider p) => C.ToChar(p);
        public DateTime ToDateTime(IFormatProvider p) => C.ToDateTime(p);
        public decimal ToDecimal(IFormatProvider p) => C.ToDecimal(p);
        public double ToDouble(IFormatProvider p) => C.ToDouble(p);
        public short ToInt16(IFormatProvider p) => C.ToInt16(p);
        public int ToInt32(IFormatProvider p) => C.ToInt32(p);
        public long ToInt64(IFormatProvider p) => C.ToInt64(p);
        public sbyte ToSByte(IFormatProvider p) => C.ToSByte(p);
        public float ToSingle(IFormatProvider p) => C.ToSingle(p);
        public string ToString(IFormatProvider p) => C.ToString(p);
        public object ToType(Type t, IFormatProvider p) => C.ToType(t, p);
        public ushort ToUInt16(IFormatProvider p) => C.ToUInt16(p);
        public uint ToUInt32(IFormatProvider p) => C.ToUInt32(p);
        public ulong ToUInt64(IFormatProvider p) => C.ToUInt64(p);
    }

    public sealed class Integer : Number
    {
        readonly int value;
        public Integer(int value) { this.value = value; }
        protected override object Value => value;
        public int IntValue() => value;
        public static Integer ValueOf(int value) => new Integer(value);
        public static explicit operator int(Integer value) => value.value;
    }

    public sealed class Long : Number
    {
        readonly long value;
        public Long(long value) { this.value = value; }
        protected override object Value => value;
    }

    public sealed class Boolean : Number
    {
        readonly bool value;
        public Boolean(bool value) { this.value = value; }
        protected override object Value => value;
        public bool BooleanValue() => value;
        public static readonly Boolean True = new Boolean(true), False = new Boolean(false);
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(File parent, string child) { Path = System.IO.Path.Combine(parent.Path, child); }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        public override string ToString() => Path;
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) { Name = name; }
        public string Name { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class => (T)(object)instance;
    }
}
