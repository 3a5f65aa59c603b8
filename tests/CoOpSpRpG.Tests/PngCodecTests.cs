/*
 * Tests the PNG helpers in TextureBatch and SCREEN_MANAGER. Files written by other encoders, a
 * fixed byte string and StbImageWriteSharp, must read back with their channels in place. A 3 x 2
 * image must round-trip through each compress and decompress pair, and an unsupported channel
 * layout must be refused. Test files are written to the current directory and left there.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using StbImageWriteSharp;
using WaywardExtensions;
using Xunit;

namespace CoOpSpRpG.Tests
{
    public class PngCodecTests
    {
        // 3 x 2, every channel different, so a swapped channel, row or column shows.
        static readonly Color[] image =
        {
            new Color(10, 20, 30, 40), new Color(200, 150, 100, 255), new Color(1, 2, 3, 0),
            new Color(90, 80, 70, 60), new Color(255, 0, 128, 7), new Color(33, 66, 99, 133),
        };

        [Fact]
        public void TextureBatchReadsAnRgbaPngFromAnotherEncoderInItsOwnChannels()
        {
            // 2 x 1 RGBA PNG made by another encoder: (10, 20, 30, 40) and (200, 150, 100, 255).
            string path = Path.Combine(Directory.GetCurrentDirectory(), "pngcodec-rgba.png");
            File.WriteAllBytes(path, Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAYAAAD0In+KAAAAEUlEQVR4nGPgEpHTODEt5T8ACQoDJgqPAuUAAAAASUVORK5CYII="));

            Color[] pixels = TextureBatch.pngRead(path, out int width, out int height);

            Assert.Equal(2, width);
            Assert.Equal(1, height);
            Assert.Equal(new Color(10, 20, 30, 40), pixels[0]);
            Assert.Equal(new Color(200, 150, 100, 255), pixels[1]);
        }

        [Fact]
        public void PngCompressRoundTripsEveryChannel()
        {
            // pngCompress keeps all four channels, so the output equals the input exactly,
            // including the pixel whose alpha is 0.
            Assert.Equal(image, SCREEN_MANAGER.pngDecompress(SCREEN_MANAGER.pngCompress(image, 3, 2)));
        }

        [Fact]
        public void PngCompress3KeepsTheColourAndReadsBackWithAlphaZero()
        {
            // pngCompress3 stores only colour. Every alpha, even 255 or 133, comes back as 0.
            Color[] back = SCREEN_MANAGER.pngDecompress3(SCREEN_MANAGER.pngCompress3(image, 3, 2));

            Assert.Equal(Array.ConvertAll(image, c => new Color(c.R, c.G, c.B, (byte)0)), back);
        }

        [Fact]
        public void PngCompressAlphaOnlyKeepsOneAlphaBytePerPixel()
        {
            // One byte per pixel in pixel order, here 40, 255, 0, 60, 7, 133.
            byte[] back = SCREEN_MANAGER.pngDecompressAlphaOnly(SCREEN_MANAGER.pngCompressAlphaOnly(image, 3, 2));

            Assert.Equal(Array.ConvertAll(image, c => c.A), back);
        }

        /// <summary>
        /// Writes data as a 2 x 1 PNG with the given channel layout under name in the current
        /// directory and returns its full path. data must hold two pixels of that layout.
        /// </summary>
        static string WritePng(string name, byte[] data, ColorComponents components)
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), name);
            using (var stream = File.Create(path))
                new ImageWriter().WritePng(data, 2, 1, components, stream);
            return path;
        }

        [Fact]
        public void PngReadTakes24And32BitFilesFromAnotherEncoderInRgbOrder()
        {
            string rgb = WritePng("pngcodec-rgb24.png", new byte[] { 10, 20, 30, 200, 150, 100 }, ColorComponents.RedGreenBlue);
            string rgba = WritePng("pngcodec-rgba32.png", new byte[] { 10, 20, 30, 40, 200, 150, 100, 255 }, ColorComponents.RedGreenBlueAlpha);

            // A 24-bit file has no alpha, so every pixel reads back with alpha 255.
            Assert.Equal(new[] { new Color(10, 20, 30, 255), new Color(200, 150, 100, 255) }, SCREEN_MANAGER.pngRead(rgb));
            Assert.Equal(new[] { new Color(10, 20, 30, 40), new Color(200, 150, 100, 255) }, SCREEN_MANAGER.pngRead(rgba));
        }

        [Fact]
        public void PngReadRefusesAFormatItDoesNotKnow()
        {
            string grey = WritePng("pngcodec-grey.png", new byte[] { 10, 200 }, ColorComponents.Grey);

            // Assert.Throws matches the exact type, so pngRead must throw System.Exception itself,
            // not a subclass, for a greyscale file.
            Assert.Throws<Exception>(() => SCREEN_MANAGER.pngRead(grey));
        }
    }
}
