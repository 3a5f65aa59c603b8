/*
 * Checks that volume settings reach MonoGame's SoundEffect.MasterVolume and clamp at 0 and 1, and
 * that game sound slots play cues without reporting failures. It also checks that music fades at a
 * fixed rate and that an Ogg track's streaming thread restarts on replay and ends on Dispose.
 * Private fields are read by reflection, and each music test copies Data/silence.ogg into Music
 * under a track name of its own.
 */
using System.IO;
using System.Reflection;
using ProjectFrankenstein;
using Xunit;

namespace CoOpSpRpG.Tests
{
    // The audio layer plays through MonoGame's OpenAL output; test.runsettings gives OpenAL its
    // silent output, where the machine has no sound device.
    public class AudioTests
    {
        /// <summary>
        /// Runs once, before the first test of the class, so every test finds the device and SOUND
        /// already initialized.
        /// </summary>
        static AudioTests()
        {
            AudioDevice.Initialize();
            SOUND.init();
        }

        [Fact]
        public void VolumeSetInConfigReachesTheDeviceLayerAndStepsSnapAtTheEnds()
        {
            Assert.True(AudioDevice.IsAvailable);
            // The value must show up both in CONFIG.volume and in MasterVolume, so setVolume
            // writes through to the device layer.
            SOUND.setVolume(0.3f);
            Assert.Equal(0.3f, CONFIG.volume);
            Assert.Equal(0.3f, Microsoft.Xna.Framework.Audio.SoundEffect.MasterVolume);

            SOUND.setVolume(0.985f);
            // One step up from 0.985 would pass 1, so an expected MasterVolume of exactly 1 means
            // the result clamps at the top; 0.015 stepped down lands on 0 the same way.
            SOUND.increaseVolume();
            Assert.Equal(1f, Microsoft.Xna.Framework.Audio.SoundEffect.MasterVolume);
            SOUND.setVolume(0.015f);
            SOUND.decreaseVolume();
            Assert.Equal(0f, Microsoft.Xna.Framework.Audio.SoundEffect.MasterVolume);
        }

        [Fact]
        public void EveryNamedGameSoundSlotPlaysACueOfTheSoundBank()
        {
            CONFIG.sound = true;
            // Cleared first, so only failures from this loop can leave text in it.
            SCREEN_MANAGER.debug1 = "";
            // One slot from each of six naming schemes, each cast to its int index into
            // GameSounds.
            int[] slots = { (int)SFX.WARPZONE, (int)GAME_SOUND.shieldHitMA, (int)SoundCue.display_navigate,
                (int)GameSoundType.missile_launch, (int)GameSoundSlot.PlasmaFire_vary1, soundNames.menu_click };
            foreach (int slot in slots)
            {
                SCREEN_MANAGER.GameSounds[slot].play();
                SCREEN_MANAGER.GameSounds[slot].playAt(new Microsoft.Xna.Framework.Vector2(10, 10));
            }
            // RandomEffect reports a cue that fails to play in debug1.
            Assert.Equal("", SCREEN_MANAGER.debug1);
        }

        [Fact]
        public void MusicFadesInByTheFadeRateAndOutAfterItStops()
        {
            Directory.CreateDirectory("Music");
            File.Copy(Path.Combine("Data", "silence.ogg"), Path.Combine("Music", "silence.ogg"), true);
            CONFIG.sound = true;
            CONFIG.musicVolume = 1f;
            FieldInfo currentlyPlaying = typeof(SOUND).GetField("currentlyPlaying", BindingFlags.NonPublic | BindingFlags.Static);

            SOUND.playTrack(new[] { "silence" });
            // The assertions expect a rate of 0.2 per second: 1 s gives 0.2, another 2.5 s gives
            // 0.7, and another 5 s would give 1.7 but stops at 1.
            SOUND.update(1f);
            var track = (OggAudioTrackRev2)currentlyPlaying.GetValue(null);
            Assert.Equal(0.2f, track.volume, 3);
            SOUND.update(2.5f);
            Assert.Equal(0.7f, track.volume, 3);
            SOUND.update(5f);
            Assert.Equal(1f, track.volume, 3);

            // Stopping clears currentlyPlaying at once, but the track kept in the local goes on
            // fading: 2 s at 0.2 per second takes 1 down to 0.6.
            SOUND.playTrack(null);
            Assert.Null(currentlyPlaying.GetValue(null));
            SOUND.update(2f);
            Assert.Equal(0.6f, track.volume, 3);
            SOUND.stopMusic();
        }

        [Fact]
        public void ATrackPlayedAgainAfterStopStreamsOnANewThread()
        {
            Directory.CreateDirectory("Music");
            File.Copy(Path.Combine("Data", "silence.ogg"), Path.Combine("Music", "replayed.ogg"), true);
            FieldInfo thread = typeof(OggAudioTrackRev2).GetField("thread", BindingFlags.NonPublic | BindingFlags.Instance);
            var track = new OggAudioTrackRev2("replayed");

            track.play();
            track.stop();
            track.play();
            // The private thread field is read after the second play; it must hold a live thread,
            // not the one the stop ended.
            Assert.True(((System.Threading.Thread)thread.GetValue(track)).IsAlive);
            track.Dispose();
        }

        [Fact]
        public void DisposingAPlayingTrackEndsItsStreamingThread()
        {
            Directory.CreateDirectory("Music");
            File.Copy(Path.Combine("Data", "silence.ogg"), Path.Combine("Music", "disposed.ogg"), true);
            FieldInfo thread = typeof(OggAudioTrackRev2).GetField("thread", BindingFlags.NonPublic | BindingFlags.Instance);
            var track = new OggAudioTrackRev2("disposed");

            track.play();
            // Taken before Dispose, so the later assertion checks the very thread that was
            // streaming.
            var streaming = (System.Threading.Thread)thread.GetValue(track);
            Assert.True(streaming.IsAlive);
            track.Dispose();
            // Checked right after Dispose returns, so Dispose must wait for the streaming thread
            // to end.
            Assert.False(streaming.IsAlive);
        }
    }
}
