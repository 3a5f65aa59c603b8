/*
 * Tests IconBatch's merging and pruning of map icons and TextureBatch's collision maps. The
 * TextureBatch test writes its own PNG into Content with WPF's encoder. It then loads the batch
 * twice and releases it twice, so the data must survive until the second release.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework;
using WaywardExtensions;
using Xunit;

namespace CoOpSpRpG.Tests
{
    public class WaywardExtensionsTests
    {
        [Fact]
        public void IconBatchKeepsTheFirstOfOverlappingIconsAndPrunesOutsideAView()
        {
            var batch = new IconBatch("icons");
            batch.addSimpleDrawTechnique("ore");
            batch.addDrawable(new MapIcon { techniqueName = "ore", region = new Rectangle(0, 0, 10, 10) });
            // This icon overlaps the first and is dropped. The one at (100, 100) overlaps nothing
            // and is kept, giving two.
            batch.addDrawable(new MapIcon { techniqueName = "ore", region = new Rectangle(5, 5, 10, 10) });
            batch.addDrawable(new MapIcon { techniqueName = "ore", region = new Rectangle(100, 100, 10, 10) });
            // A technique added by addSimpleDrawTechnique is listed under draw_centered. With no
            // tiled technique added, getDrawables returns null for that type.
            var ore = batch.getDrawables(TechniqueType.draw_centered)[0];
            Assert.Equal(2, ore.icons.Count);
            Assert.Null(batch.getDrawables(TechniqueType.tiled));

            // Until loaded is set, removeDrawables leaves every icon in place.
            Assert.False(batch.removeDrawables(new Rectangle(90, 90, 50, 50)));
            Assert.Equal(2, ore.icons.Count);

            batch.loaded = true;
            // Once loaded, only the icon inside the view (90, 90, 50, 50) survives. The call still
            // returns false.
            Assert.False(batch.removeDrawables(new Rectangle(90, 90, 50, 50)));
            Assert.Equal(new Rectangle(100, 100, 10, 10), Assert.Single(ore.icons).region);
            // An icon naming a technique never added throws KeyNotFoundException.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => batch.addDrawable(new MapIcon { techniqueName = "none" }));
        }

        [Fact]
        public void TextureBatchBuildsCollideMapsAndDropsThemWhenTheLastUserReleases()
        {
            // 64 x 32: the left 32 x 32 chunk holds one solid pixel at (5, 5), the right one none.
            byte[] bgra = new byte[64 * 32 * 4];
            // (y*64 + x)*4 + 3 is the alpha byte of pixel (5, 5) in BGRA order. Every other pixel
            // stays fully transparent.
            bgra[(5 * 64 + 5) * 4 + 3] = 255;
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(64, 32, 96, 96, PixelFormats.Bgra32, null, bgra, 64 * 4)));
            Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "Content"));
            using (var file = File.Create(Path.Combine(Directory.GetCurrentDirectory(), "Content", "testcollide.png")))
                encoder.Save(file);

            var batch = new TextureBatch { collideNames = new[] { "testcollide" } };
            batch.load();
            batch.load();
            // The collide map covers the whole image, indexed y*64 + x, and only the solid pixel
            // is set.
            Assert.True(batch.assetCollides[0][5 * 64 + 5]);
            Assert.False(batch.assetCollides[0][5 * 64 + 6]);
            // Only the left chunk, which holds the solid pixel, gets an entry.
            Assert.Equal(new Rectangle(0, 0, 32, 32), Assert.Single(batch.assetChunks[0]).bBox);
            // The radius is the distance from the image centre (32, 16) to the solid pixel: √(27²
            // + 11²) ≈ 29.155, checked to three decimals.
            Assert.Equal(Vector2.Distance(new Vector2(5, 5), new Vector2(32, 16)), batch.assetRadius[0], 3);
            Assert.Equal(new Point(64, 32), batch.assetSizes[0]);

            // Because load ran twice, the first release keeps the data and the second drops it.
            batch.release();
            Assert.NotNull(batch.assetCollides);
            batch.release();
            Assert.Null(batch.assetCollides);
        }
    }
}
