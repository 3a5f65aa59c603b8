// Stand-in for WPF's PNG codec (System.Windows.Media.Imaging), which has no Linux build.
// Only the members the game calls; the PNG work is handed to StbImageSharp and StbImageWriteSharp.
// As WPF does with PreservePixelFormat, a decoded frame keeps the file's own format:
// Bgra32 for colour with alpha, Bgr24 for colour, Gray8 for grey; bytes in B,G,R(,A) order.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.Windows.Media
{
    public struct PixelFormat
    {
        internal readonly int channels;
        internal PixelFormat(int channels) { this.channels = channels; }
        public int BitsPerPixel { get { return channels * 8; } }
        public static bool operator ==(PixelFormat a, PixelFormat b) { return a.channels == b.channels; }
        public static bool operator !=(PixelFormat a, PixelFormat b) { return a.channels != b.channels; }
        public override bool Equals(object obj) { return obj is PixelFormat && ((PixelFormat)obj).channels == channels; }
        public override int GetHashCode() { return channels; }
    }

    public static class PixelFormats
    {
        public static PixelFormat Gray8 { get { return new PixelFormat(1); } }
        public static PixelFormat Bgr24 { get { return new PixelFormat(3); } }
        public static PixelFormat Bgra32 { get { return new PixelFormat(4); } }
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None = 0, PreservePixelFormat = 1 }
    public enum BitmapCacheOption { Default = 0, OnDemand = 0, OnLoad = 1, None = 2 }
    public enum PngInterlaceOption { Default = 0, On = 1, Off = 2 }

    public class BitmapPalette { }

    public class BitmapSource
    {
        internal byte[] pixels;
        internal int stride;

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
        public PixelFormat Format { get; private set; }

        internal BitmapSource(int width, int height, PixelFormat format, byte[] pixels, int stride)
        {
            PixelWidth = width;
            PixelHeight = height;
            Format = format;
            this.pixels = pixels;
            this.stride = stride;
        }

        public static BitmapSource Create(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat, BitmapPalette palette, Array pixels, int stride)
        {
            // Unlike WPF, which also takes pixel arrays of other element types, this stub casts to
            // byte[], as CopyPixels does too, and so throws InvalidCastException for any other
            // array. The dpiX, dpiY and palette arguments are ignored.
            byte[] bytes = (byte[])pixels;
            if (stride < pixelWidth * pixelFormat.BitsPerPixel / 8 || bytes.Length < stride * pixelHeight)
                throw new ArgumentException("Buffer size is not sufficient.");
            return new BitmapSource(pixelWidth, pixelHeight, pixelFormat, (byte[])bytes.Clone(), stride);
        }

        public void CopyPixels(Array pixels, int stride, int offset)
        {
            byte[] output = (byte[])pixels;
            int row = PixelWidth * Format.BitsPerPixel / 8;
            if (stride < row || output.Length - offset < stride * (PixelHeight - 1) + row)
                throw new ArgumentException("Buffer size is not sufficient.");
            for (int y = 0; y < PixelHeight; y++)
                Buffer.BlockCopy(this.pixels, y * this.stride, output, offset + y * stride, row);
        }
    }

    public sealed class BitmapFrame : BitmapSource
    {
        private BitmapFrame(BitmapSource source) : base(source.PixelWidth, source.PixelHeight, source.Format, source.pixels, source.stride) { }

        public static BitmapFrame Create(BitmapSource source)
        {
            return source as BitmapFrame ?? new BitmapFrame(source);
        }
    }

    public sealed class PngBitmapDecoder
    {
        private readonly List<BitmapFrame> frames = new List<BitmapFrame>();

        public PngBitmapDecoder(Stream bitmapStream, BitmapCreateOptions createOptions, BitmapCacheOption cacheOption)
        {
            // The createOptions and cacheOption arguments are not read: the whole stream is
            // decoded here whichever cache option is given.
            StbImageSharp.ImageResult image = StbImageSharp.ImageResult.FromStream(bitmapStream, StbImageSharp.ColorComponents.Default);
            int width = image.Width, height = image.Height;
            byte[] data = image.Data;
            PixelFormat format;
            byte[] pixels;
            switch (image.SourceComp)
            {
                case StbImageSharp.ColorComponents.Grey:
                    format = PixelFormats.Gray8;
                    pixels = data;
                    break;
                case StbImageSharp.ColorComponents.RedGreenBlue:
                    format = PixelFormats.Bgr24;
                    pixels = new byte[data.Length];
                    for (int i = 0; i < data.Length; i += 3)
                    {
                        pixels[i] = data[i + 2];
                        pixels[i + 1] = data[i + 1];
                        pixels[i + 2] = data[i];
                    }
                    break;
                case StbImageSharp.ColorComponents.GreyAlpha:
                    format = PixelFormats.Bgra32;
                    pixels = new byte[width * height * 4];
                    for (int i = 0, p = 0; i < data.Length; i += 2, p += 4)
                    {
                        pixels[p] = pixels[p + 1] = pixels[p + 2] = data[i];
                        pixels[p + 3] = data[i + 1];
                    }
                    break;
                default:
                    format = PixelFormats.Bgra32;
                    pixels = new byte[data.Length];
                    for (int i = 0; i < data.Length; i += 4)
                    {
                        pixels[i] = data[i + 2];
                        pixels[i + 1] = data[i + 1];
                        pixels[i + 2] = data[i];
                        pixels[i + 3] = data[i + 3];
                    }
                    break;
            }
            frames.Add(BitmapFrame.Create(new BitmapSource(width, height, format, pixels, width * format.BitsPerPixel / 8)));
        }

        public IList<BitmapFrame> Frames { get { return frames; } }
    }

    public sealed class PngBitmapEncoder
    {
        private readonly List<BitmapFrame> frames = new List<BitmapFrame>();

        /// <summary>
        /// Interlace is kept but never read by Save, which always writes a non-interlaced PNG,
        /// where WPF interlaces the file when this is On.
        /// </summary>
        public PngInterlaceOption Interlace { get; set; }
        public IList<BitmapFrame> Frames { get { return frames; } }

        public void Save(Stream stream)
        {
            BitmapFrame frame = frames[0];
            int width = frame.PixelWidth, height = frame.PixelHeight, channels = frame.Format.BitsPerPixel / 8;
            byte[] data = new byte[width * height * channels];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int s = y * frame.stride + x * channels, d = (y * width + x) * channels;
                    if (channels == 1)
                        data[d] = frame.pixels[s];
                    else
                    {
                        data[d] = frame.pixels[s + 2];
                        data[d + 1] = frame.pixels[s + 1];
                        data[d + 2] = frame.pixels[s];
                        if (channels == 4)
                            data[d + 3] = frame.pixels[s + 3];
                    }
                }
            StbImageWriteSharp.ColorComponents components = channels == 1 ? StbImageWriteSharp.ColorComponents.Grey
                : channels == 3 ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha;
            new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, components, stream);
        }
    }
}
