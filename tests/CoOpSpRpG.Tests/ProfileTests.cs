/*
 * Tests that ship profiles written to disk load back, and that the pilot database keeps its
 * selection and gate records. Each test first sets the static paths and device the game reads, and
 * works in a fresh folder under the working directory, deleting any earlier run's copy. The
 * graphics tests get the shared GraphicsFixture device through the "Graphics" collection.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace CoOpSpRpG.Tests
{
    /// <summary>
    /// The collection supplies the shared GraphicsFixture, which xUnit passes to the constructor.
    /// </summary>
    [Collection("Graphics")]
    public class ProfileTests
    {
        readonly GraphicsFixture gfx;

        public ProfileTests(GraphicsFixture gfx)
        {
            this.gfx = gfx;
        }

        [Fact]
        public void ASavedProfileLandsInItsOwnFolderUnderProfilesAndLoadsBack()
        {
            // The game's static device comes from the fixture before any texture is saved or read
            // back.
            SCREEN_MANAGER.Device = gfx.Device;
            string root = Path.Combine(Directory.GetCurrentDirectory(), "profiletest");
            // Deleting first means the asserts only see files written by this run.
            if (Directory.Exists(root))
                Directory.Delete(root, true);
            // As Game1.loadStuff names it.
            Profile.directory = Path.Combine(root, "profiles");
            // One opaque pixel and one with alpha 128, so the saved top has to keep its alpha.
            Color[] top = { new Color(10, 20, 30, 255), new Color(200, 150, 100, 128) };
            var texture = new Texture2D(gfx.Device, 2, 1);
            texture.SetData(top);

            // The name carries a directory part, yet the files are expected under profiles/Test
            // Ship, so only the last path part names the folder and the files.
            var profile = new Profile(Path.Combine("elsewhere", "Test Ship"));
            profile.setTop(texture);
            profile.makeBot();
            profile.turrets = new[] { TurretType.t_e_blaster, TurretType.none };
            profile.crew = 3;
            profile.save();

            string folder = Path.Combine(root, "profiles", "Test Ship");
            // Profile file layout: turret count byte (2), one ushort per turret, then the crew
            // byte (3).
            using (var reader = new BinaryReader(File.OpenRead(Path.Combine(folder, "Test ShipProfile.tac"))))
            {
                Assert.Equal(2, reader.ReadByte());
                Assert.Equal((ushort)TurretType.t_e_blaster, reader.ReadUInt16());
                Assert.Equal((ushort)TurretType.none, reader.ReadUInt16());
                Assert.Equal(3, reader.ReadByte());
            }
            Texture2D topBack = SCREEN_MANAGER.readTexFromPng(Path.Combine(folder, "Test ShipTop.png"));
            Color[] topPixels = new Color[2];
            topBack.GetData(topPixels);
            // Color compares all four channels, so both pixels must come back exactly, alpha
            // included.
            Assert.Equal(top, topPixels);
            Color[] bot = SCREEN_MANAGER.pngRead(Path.Combine(folder, "Test ShipBot.png"), out int width, out int height);
            // The bottom image has the top's size, 2 by 1.
            Assert.Equal(new Point(2, 1), new Point(width, height));
            // Only the opaque top pixel gets a bottom colour; the half-transparent one comes out
            // transparent.
            Assert.Equal(new[] { new Color(35, 100, 69), Color.Transparent }, bot);
        }

        [Fact]
        public void TheProgressLoaderReadsBackEverySavedProfileAndSkipsAnIncompleteFolder()
        {
            SCREEN_MANAGER.Device = gfx.Device;
            string root = Path.Combine(Directory.GetCurrentDirectory(), "progresstest");
            if (Directory.Exists(root))
                Directory.Delete(root, true);
            // Both static paths point at the same new folder, so the loader reads exactly what
            // save wrote.
            PROGRESS.ProfileDirectory = Profile.directory = Path.Combine(root, "profiles");
            var texture = new Texture2D(gfx.Device, 2, 1);
            texture.SetData(new[] { new Color(10, 20, 30, 255), Color.Transparent });
            var profile = new Profile("Saved Ship");
            profile.setTop(texture);
            profile.makeBot();
            profile.turrets = new[] { TurretType.t_e_blaster };
            profile.crew = 4;
            profile.save();
            // A folder without the profile's files, as a failed save leaves it.
            Directory.CreateDirectory(Path.Combine(root, "profiles", "Broken Ship"));

            PROGRESS.load();

            // Single: the folder without files yields no profile, and the load does not fail on
            // it.
            Profile loaded = Assert.Single(PROGRESS.ShipProfiles);
            Assert.Equal("Saved Ship", loaded.name);
            Assert.Equal(new[] { TurretType.t_e_blaster }, loaded.turrets);
            Assert.Equal(4, loaded.crew);
            Color[] bot = new Color[2];
            loaded.bot.GetData(bot);
            Assert.Equal(new[] { new Color(35, 100, 69), Color.Transparent }, bot);
            // The load also raises the screen manager's profilesLoaded flag.
            Assert.True(SCREEN_MANAGER.profilesLoaded);
        }

        [Fact]
        public void ThePilotStaysSelectedThroughTheFirstUpdatesFixUpPassSoItsUnlocksAreKept()
        {
            // Guards CHARACTER_DATA.fixupMissing, run by the first update after a single-player load: it walked
            // every pilot and left none selected, so the next unlock was written under an empty name and lost.
            CHARACTER_DATA.init();
            // Deleted first so the pilot starts without modules from an earlier run, and the final
            // check can only pass on this run's unlock.
            CHARACTER_DATA.deleteCharacter("Fixup Pilot");
            CHARACTER_DATA.select("Fixup Pilot");
            CHARACTER_DATA.loaded = true; // as the menu sets it once the pilot is loaded
            // One update with loaded set runs the fix-up pass.
            CHARACTER_DATA.update(0.016f);

            Assert.Equal("Fixup Pilot", CHARACTER_DATA.selected);
            var module = new Color(12, 34, 56);
            CHARACTER_DATA.unlockModule(module);
            // Checked after selecting by name again, so the module must belong to the pilot called
            // Fixup Pilot.
            CHARACTER_DATA.select("Fixup Pilot");
            Assert.True(CHARACTER_DATA.hasModule(module));
        }

        [Fact]
        public void AGateFoundInAnotherGameInTheSameCellIsFoundInThatGame()
        {
            CHARACTER_DATA.init();
            CHARACTER_DATA.select("Gate Pilot");
            var cell = new Point(2, 1);
            CHARACTER_DATA.storeGate(cell, Vector2.Zero, 1);

            // The same cell stored again under 2; the list for 2 holds only this position, not the
            // zero position stored under 1, which would give (512,256).
            CHARACTER_DATA.storeGate(cell, new Vector2(100000, 50000), 2);

            // The navigation map's list: the cell's corner (512,256) plus the position scaled 1/781.25.
            Assert.Equal(new[] { new Vector2(640, 320) }, CHARACTER_DATA.unlockedGates(2));
        }
    }
}
