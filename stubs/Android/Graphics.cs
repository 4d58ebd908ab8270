// Stand-in for Mono.Android's Android.Graphics and Android.Graphics.Drawables: colors, bitmaps by size, typefaces by name;
// canvas, paint and shader are plain objects that draw nothing (no renderer).
using System.IO;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public static implicit operator int(Color color) => color.argb;
        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xff000000));
        public override string ToString() => $"#{argb:x8}";
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1 }

    public class Typeface : Java.Lang.Object
    {
        /// <summary>
        /// Ignores both arguments and gives a blank typeface, unlike Android, which looks up the
        /// family and style.
        /// </summary>
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface();
    }

    public class Bitmap : Java.Lang.Object
    {
        public sealed class Config : Java.Lang.Object { public static readonly Config Argb8888 = new Config(); }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap { Width = width, Height = height };
        /// <summary>
        /// Ignores src and filter and gives an empty bitmap of the new size instead of scaled
        /// pixels.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => CreateBitmap(dstWidth, dstHeight, Config.Argb8888);
        public void Recycle() { }
    }

    public class Shader : Java.Lang.Object
    {
        public sealed class TileMode : Java.Lang.Object { public static readonly TileMode Clamp = new TileMode(); }
    }

    public class BitmapShader : Shader { public BitmapShader(Bitmap bitmap, TileMode tileX, TileMode tileY) { } }

    public class Paint : Java.Lang.Object
    {
        public bool AntiAlias { get; set; }
        public Shader SetShader(Shader shader) => shader;
    }

    public class RectF : Java.Lang.Object { public RectF(float left, float top, float right, float bottom) { } }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap) { }
        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { }
    }

    public static class BitmapFactory
    {
        // Size from a PNG header; other files count as 1x1.
        public static Bitmap DecodeFile(string pathName)
        {
            if (!File.Exists(pathName)) return null;
            byte[] h = new byte[24];
            using (var f = File.OpenRead(pathName)) f.ReadAtLeast(h, 24, false);
            // Any file that exists, image or not, gives a bitmap here; Android returns null for
            // data it cannot decode.
            bool png = h[1] == 'P' && h[2] == 'N' && h[3] == 'G';
            return Bitmap.CreateBitmap(png ? h[16] << 24 | h[17] << 16 | h[18] << 8 | h[19] : 1, png ? h[20] << 24 | h[21] << 16 | h[22] << 8 | h[23] : 1, Bitmap.Config.Argb8888);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { internal string Name; }
    public class ColorDrawable : Drawable { public ColorDrawable(Color color) { Name = color.ToString(); } }
    public class PaintDrawable : ColorDrawable
    {
        public PaintDrawable(Color color) : base(color) { }
        public void SetCornerRadius(float radius) { }
    }
}
