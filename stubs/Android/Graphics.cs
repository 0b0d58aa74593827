// Stand-in for Mono.Android's Android.Graphics bitmaps: decoding, scaling and encoding are handed on to SkiaSharp.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        SKBitmap pixels;

        internal Bitmap(SKBitmap pixels)
        {
            this.pixels = pixels;
        }

        internal int Width => pixels.Width;

        internal int Height => pixels.Height;

        public enum CompressFormat
        {
            Jpeg,
            Png
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(src.pixels.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? new SKSamplingOptions(SKCubicResampler.Mitchell) : SKSamplingOptions.Default));

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = SKImage.FromBitmap(pixels))
            using (var data = image.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality))
            {
                data.SaveTo(stream);
            }
            // Always true, unlike Android's success flag.
            return true;
        }

        public void Recycle()
        {
            pixels?.Dispose();
            pixels = null;
        }

        public override void Dispose() => Recycle();
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public bool InPurgeable { get; set; }
        }

        /// <summary>
        /// Ignores the options: Android returns null and only reads the size when
        /// InJustDecodeBounds is set, but this stub always decodes the whole picture.
        /// </summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            var pixels = SKBitmap.Decode(pathName);
            return pixels == null ? null : new Bitmap(pixels);
        }
    }

    public struct AndroidBitmapInfo
    {
        public uint Width { get; set; }

        public uint Height { get; set; }
    }

    public static class AndroidBitmap
    {
        public static AndroidBitmapInfo GetBitmapInfo(this Bitmap bitmap) => new AndroidBitmapInfo { Width = (uint)bitmap.Width, Height = (uint)bitmap.Height };
    }
}
