/*
 * Checks that every placeholder asset listed in placeholders.txt loads through a MonoGame
 * ContentManager and behaves as the game uses it. Textures and fonts must load and measure text,
 * and effects must expose their listed techniques and parameters and draw a white texture
 * unchanged. The XACT banks and sound effects must play. One GraphicsFixture, shared through the
 * "Graphics" xUnit collection, creates a single Game and graphics device before the first test and
 * disposes them after the last. Each test reads the manifest through Entries, which keeps only the
 * pipe-separated lines of one kind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace CoOpSpRpG.Tests
{
    /// <summary>A MonoGame graphics device (under Xvfb) shared by the tests that load content.</summary>
    public sealed class GraphicsFixture : IDisposable
    {
        public readonly Game Game;
        public readonly GraphicsDevice Device;
        public readonly ContentManager Content;

        public GraphicsFixture()
        {
            Game = new Game();
            // Constructing the manager registers it in the game's services as the graphics device
            // service that the content manager needs for GPU assets. CreateDevice then makes
            // Game.GraphicsDevice available, so Device is read only after that call.
            var manager = new GraphicsDeviceManager(Game);
            ((IGraphicsDeviceManager)manager).CreateDevice();
            Device = Game.GraphicsDevice;
            // Asset names passed to Load are resolved under the "Content" folder, so
            // "SplashScreen" means Content/SplashScreen.
            Content = new ContentManager(Game.Services, "Content");
        }

        public void Dispose()
        {
            // The content manager is disposed first, so the assets it loaded are released before
            // the game that owns the device goes.
            Content.Dispose();
            Game.Dispose();
        }
    }

    /// <summary>
    /// The name ties GraphicsFixture to every class marked [Collection("Graphics")]. xUnit builds
    /// one fixture for all of them and runs those classes one after another, never in parallel on
    /// the shared device.
    /// </summary>
    [CollectionDefinition("Graphics")]
    public class GraphicsCollection : ICollectionFixture<GraphicsFixture> { }

    /// <summary>
    /// The placeholders that the build writes from CoOpSpRpG/placeholders.txt load through
    /// MonoGame the way the game loads them.
    /// </summary>
    [Collection("Graphics")]
    public class PlaceholderContentTests
    {
        readonly GraphicsFixture gfx;

        public PlaceholderContentTests(GraphicsFixture gfx)
        {
            this.gfx = gfx;
        }

        /// <summary>
        /// Reads placeholders.txt from the test output folder on every call and yields the trimmed
        /// fields of each line whose first field equals kind. For example "kind | name | x" yields
        /// {"kind", "name", "x"}. A blank line gives a single empty field and matches no kind used
        /// here.
        /// </summary>
        static IEnumerable<string[]> Entries(string kind)
        {
            foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "placeholders.txt")))
            {
                string[] f = line.Split('|').Select(s => s.Trim()).ToArray();
                if (f[0] == kind)
                    yield return f;
            }
        }

        [Fact]
        public void EveryTextureAndFontLoads()
        {
            // The splash screen is loaded by name, outside the manifest, and must be exactly 64
            // pixels wide.
            Texture2D splash = gfx.Content.Load<Texture2D>("SplashScreen");
            Assert.Equal(64, splash.Width);
            foreach (string[] f in Entries("texture"))
                Assert.NotNull(gfx.Content.Load<Texture2D>(f[1]));
            // LoaderProc's art tables: Content/<table>/<index>.
            foreach (string[] f in Entries("textures"))
            {
                // A "textures" line gives a range in its third field, such as "0-12". The number
                // after the dash is the last index, and only that one file, here table/12, is
                // loaded.
                int last = int.Parse(f[2].Split('-')[1]);
                Assert.NotNull(gfx.Content.Load<Texture2D>(f[1] + "/" + last));
            }

            foreach (string[] f in Entries("font"))
            {
                SpriteFont font = gfx.Content.Load<SpriteFont>(f[1]);
                // Game1 gives each font '?' for characters it lacks.
                font.DefaultCharacter = '?';
                // The text includes é, so a font lacking it must fall back to '?' rather than
                // throw. A positive width shows the measure succeeded.
                Assert.True(font.MeasureString("Main menu \u00e9").X > 0);
            }
        }

        [Fact]
        public void EveryEffectAcceptsItsParametersAndDrawsTheTextureUnchanged()
        {
            var white = new Texture2D(gfx.Device, 4, 4);
            white.SetData(Enumerable.Repeat(Color.White, 16).ToArray());
            var target = new RenderTarget2D(gfx.Device, 4, 4);
            var batch = new SpriteBatch(gfx.Device);
            var pixels = new Color[16];
            // Counts the loaded effects so the final check fails if the manifest is empty or cut
            // short.
            int effects = 0;
            foreach (string[] f in Entries("effect"))
            {
                Effect effect = gfx.Content.Load<Effect>(f[1]);
                foreach (string technique in f[2].Split(' '))
                    Assert.True(effect.Techniques[technique] != null, f[1] + " lacks technique " + technique);
                // RemoveEmptyEntries lets an effect with no parameters leave its fourth field
                // empty.
                foreach (string p in f[3].Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    string name = p.Split(':')[0], type = p.Split(':')[1];
                    EffectParameter parameter = effect.Parameters[name];
                    Assert.True(parameter != null, f[1] + " lacks parameter " + name);
                    // The value kinds the game's code passes for each declared type.
                    int open = type.IndexOf('[');
                    // For "float3[8]", open is 6 and the count is the text between the brackets,
                    // 8. A type without '[' gets a count of 0.
                    int count = open < 0 ? 0 : int.Parse(type.Substring(open + 1, type.Length - open - 2));
                    // Array types are matched on their prefix up to and including the bracket,
                    // such as "float3[", so one case covers every length.
                    switch (open < 0 ? type : type.Substring(0, open + 1))
                    {
                        // Float parameters must accept both the float and the int overload.
                        case "float": parameter.SetValue(0.5f); parameter.SetValue(3); break;
                        case "bool": parameter.SetValue(true); break;
                        case "float2": parameter.SetValue(Vector2.One); break;
                        case "float3": parameter.SetValue(Vector3.One); break;
                        case "float4": parameter.SetValue(Vector4.One); break;
                        case "matrix": parameter.SetValue(Matrix.Identity); break;
                        case "texture": parameter.SetValue(white); break;
                        case "float[": parameter.SetValue(new float[count]); break;
                        case "float2[": parameter.SetValue(new Vector2[count]); break;
                        case "float3[": parameter.SetValue(new Vector3[count]); break;
                        // A declared type with no case fails the test, naming the effect, rather
                        // than being skipped.
                        default: throw new InvalidDataException(f[1] + ": no test value for " + type);
                    }
                }
                foreach (EffectTechnique technique in effect.Techniques)
                {
                    effect.CurrentTechnique = technique;
                    gfx.Device.SetRenderTarget(target);
                    gfx.Device.Clear(Color.Black);
                    // Immediate mode applies the effect to this draw, and Opaque blending writes
                    // the shader output as is, so any change of colour shows in the target.
                    batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, effect);
                    batch.Draw(white, new Rectangle(0, 0, 4, 4), Color.White);
                    batch.End();
                    // The target is unset before its pixels are read back.
                    gfx.Device.SetRenderTarget(null);
                    target.GetData(pixels);
                    // Index 5 is pixel (1, 1), inside the 4 x 4 target and away from its edges.
                    Assert.Equal(Color.White, pixels[5]);
                }
                effects++;
            }
            Assert.True(effects > 30);
        }

        [Fact]
        public void SoundsAndTheSoundInitFilesGiveItsCategoriesVariableAndCues()
        {
            // The same calls as SOUND.init, then the cues that the ships and screens play.
            var engine = new AudioEngine("Content/WTFAudio.xgs");
            var sounds = new SoundBank(engine, "Content/Sound Bank.xsb");
            var waves = new WaveBank(engine, "Content/Wave Bank.xwb");
            engine.SetGlobalVariable("SpeedOfSound", 50f);
            engine.GetCategory("SFX").SetVolume(0.5f);
            engine.GetCategory("Music");
            engine.GetCategory("Default").SetVolume(0.5f);

            // The looping cue is positioned with default listener and emitter, and engine.Update
            // runs before IsPlaying is read.
            Cue klaxon = sounds.GetCue("klaxon_loop");
            klaxon.Apply3D(new AudioListener(), new AudioEmitter());
            klaxon.Play();
            engine.Update();
            Assert.True(klaxon.IsPlaying);
            klaxon.Stop(AudioStopOptions.AsAuthored);
            // The single "xsb" manifest line carries its cue list in the fifth field after a
            // "cues:" prefix. Every listed cue must play without throwing.
            foreach (string cue in Entries("xsb").Single()[4].Substring("cues:".Length).Split(' ', StringSplitOptions.RemoveEmptyEntries))
                sounds.PlayCue(cue, new AudioListener(), new AudioEmitter());
            engine.Update();
            // An unknown cue name must throw ArgumentException.
            Assert.Throws<ArgumentException>(() => sounds.GetCue("no such cue"));

            foreach (string[] f in Entries("sound"))
                Assert.True(gfx.Content.Load<SoundEffect>(f[1]).Play());

            // Both banks are disposed before the engine they were created from.
            waves.Dispose();
            sounds.Dispose();
            engine.Dispose();
        }
    }
}
