// Stand-in for Mono.Android's Java.Lang / Java.IO bindings and Android.Runtime (plain .NET objects, no JNI).
using System;

namespace Java.Lang
{
    /// <summary>
    /// Plain .NET imitations of Java's object, string, number, boolean, exception and file types,
    /// plus a few Android runtime helpers. Implicit conversions wrap a string or int as a Java
    /// object. Number passes every IConvertible call to the wrapped value, so Convert.ToInt16 on a
    /// view's Tag gives the number back.
    /// </summary>
    public class Object
    {
        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);
    }

    public sealed class String : Object
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    // Boxed Java numbers convert back like .NET values (Convert.ToInt16(view.Tag)).
    public abstract class Number : Object, IConvertible
    {
        protected abstract IConvertible Value { get; }
        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public TypeCode GetTypeCode() => Value.GetTypeCode();
        public bool ToBoolean(IFormatProvider p) => Value.ToBoolean(p);
        public byte ToByte(IFormatProvider p) => Value.ToByte(p);
        public char ToChar(IFormatProvider p) => Value.ToChar(p);
        public DateTime ToDateTime(IFormatProvider p) => Value.ToDateTime(p);
        public decimal ToDecimal(IFormatProvider p) => Value.ToDecimal(p);
        public double ToDouble(IFormatProvider p) => Value.ToDouble(p);
        public short ToInt16(IFormatProvider p) => Value.ToInt16(p);
        public int ToInt32(IFormatProvider p) => Value.ToInt32(p);
        public long ToInt64(IFormatProvider p) => Value.ToInt64(p);
        public sbyte ToSByte(IFormatProvider p) => Value.ToSByte(p);
        public float ToSingle(IFormatProvider p) => Value.ToSingle(p);
        public string ToString(IFormatProvider p) => Value.ToString(p);
        public object ToType(Type t, IFormatProvider p) => Value.ToType(t, p);
        public ushort ToUInt16(IFormatProvider p) => Value.ToUInt16(p);
        public uint ToUInt32(IFormatProvider p) => Value.ToUInt32(p);
        public ulong ToUInt64(IFormatProvider p) => Value.ToUInt64(p);
    }

    public sealed class Integer : Number
    {
        readonly int value;
        public Integer(int value) { this.value = value; }
        protected override IConvertible Value => value;
        public static Integer ValueOf(int value) => new Integer(value);
        public static explicit operator int(Integer value) => value.value;
    }

    public sealed class Boolean : Object { public static readonly Boolean True = new Boolean(), False = new Boolean(); }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public override string ToString() => Path;
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class => (T)(object)instance;
    }
}
