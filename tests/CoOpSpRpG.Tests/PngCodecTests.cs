using System;
using System.IO;
using Microsoft.Xna.Framework;
using WaywardExtensions;
using Xunit;

namespace CoOpSpRpG.Tests
{
    public class PngCodecTests
    {
        [Fact]
        public void TextureBatchReadsAnRgbaPngFromAnotherEncoderInItsOwnChannels()
        {
            // 2 x 1 RGBA PNG made by another encoder: (10, 20, 30, 40) and (200, 150, 100, 255).
            string path = Path.Combine(Path.GetTempPath(), "pngcodec-rgba.png");
            File.WriteAllBytes(path, Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAYAAAD0In+KAAAAEUlEQVR4nGPgEpHTODEt5T8ACQoDJgqPAuUAAAAASUVORK5CYII="));

            Color[] pixels = TextureBatch.pngRead(path, out int width, out int height);

            Assert.Equal(2, width);
            Assert.Equal(1, height);
            Assert.Equal(new Color(10, 20, 30, 40), pixels[0]);
            Assert.Equal(new Color(200, 150, 100, 255), pixels[1]);
        }
    }
}
