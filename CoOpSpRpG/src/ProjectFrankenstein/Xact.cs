/*
 * Thin wrappers over MonoGame's XACT audio classes: each type holds one MonoGame object and
 * forwards calls to it. The AudioEngine must be built first, because WaveBank and SoundBank take
 * it and pass its inner engine on. SoundBank hands out Cue wrappers, and AudioListener and
 * AudioEmitter supply the positions that Cue.Apply3D forwards. Loading wave data and starting
 * playback are skipped while AudioDevice.IsAvailable is false; every other call goes straight
 * through.
 */
using System;
using Microsoft.Xna.Framework;
using Xna = Microsoft.Xna.Framework.Audio;

namespace ProjectFrankenstein
{
    /// <summary>
    /// Stop casts this enum to MonoGame's AudioStopOptions by number, so the members must keep the
    /// same order as the MonoGame enum.
    /// </summary>
    public enum AudioStopOptions { AsAuthored, Immediate }

    /// <summary>
    /// The XACT sound engine of the game's audio layer, reading the project's .xgs settings through MonoGame.
    /// </summary>
    public class AudioEngine
    {
        /// <summary>
        /// Internal so that WaveBank and SoundBank can hand the MonoGame engine to their MonoGame
        /// constructors.
        /// </summary>
        internal readonly Xna.AudioEngine engine;

        public AudioEngine(string settingsFile)
        {
            engine = new Xna.AudioEngine(settingsFile);
        }

        /// <summary>
        /// Each call wraps the looked-up category in a new struct. The struct holds only the
        /// reference, so all copies change the same category's volume.
        /// </summary>
        public AudioCategory GetCategory(string name) { return new AudioCategory(engine.GetCategory(name)); }
        public void SetGlobalVariable(string name, float value) { engine.SetGlobalVariable(name, value); }
        public void Update() { engine.Update(); }
    }

    public struct AudioCategory
    {
        private readonly Xna.AudioCategory category;

        internal AudioCategory(Xna.AudioCategory category)
        {
            this.category = category;
        }

        public void SetVolume(float volume) { category.SetVolume(volume); }
    }

    public class WaveBank
    {
        private readonly Xna.WaveBank bank;

        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
            // Its waves are sounds on the output device, so without one the bank stays empty.
            if (AudioDevice.IsAvailable)
                bank = new Xna.WaveBank(audioEngine.engine, nonStreamingWaveBankFilename);
        }
    }

    public class SoundBank
    {
        private readonly Xna.SoundBank bank;

        public SoundBank(AudioEngine audioEngine, string filename)
        {
            bank = new Xna.SoundBank(audioEngine.engine, filename);
        }

        /// <summary>
        /// Each call wraps whatever bank.GetCue returns in a new Cue. Both PlayCue overloads start
        /// such a cue and keep no reference to it.
        /// </summary>
        public Cue GetCue(string name) { return new Cue(bank.GetCue(name)); }
        public void PlayCue(string name) { GetCue(name).Play(); }

        public void PlayCue(string name, AudioListener listener, AudioEmitter emitter)
        {
            Cue cue = GetCue(name);
            // Position is applied before Play, so the cue starts from the listener and emitter
            // positions.
            cue.Apply3D(listener, emitter);
            cue.Play();
        }
    }

    public class Cue : IDisposable
    {
        private readonly Xna.Cue cue;

        internal Cue(Xna.Cue cue)
        {
            this.cue = cue;
        }

        public string Name { get { return cue.Name; } }
        public bool IsPlaying { get { return cue.IsPlaying; } }
        public bool IsPaused { get { return cue.IsPaused; } }
        public bool IsStopped { get { return cue.IsStopped; } }

        public void Apply3D(AudioListener listener, AudioEmitter emitter) { cue.Apply3D(listener.listener, emitter.emitter); }
        /// <summary>Without an output device the cue stays silent.</summary>
        public void Play()
        {
            if (AudioDevice.IsAvailable)
                cue.Play();
        }
        public void Pause() { cue.Pause(); }
        public void Resume() { cue.Resume(); }
        public void Stop(AudioStopOptions options) { cue.Stop((Xna.AudioStopOptions)options); }
        public void SetVariable(string name, float value) { cue.SetVariable(name, value); }
        public void Dispose() { cue.Dispose(); }
    }

    public class AudioListener
    {
        /// <summary>
        /// Created along with the wrapper and never replaced; internal so that Cue.Apply3D can pass
        /// it to MonoGame.
        /// </summary>
        internal readonly Xna.AudioListener listener = new Xna.AudioListener();

        public Vector3 Position { get { return listener.Position; } set { listener.Position = value; } }
    }

    public class AudioEmitter
    {
        internal readonly Xna.AudioEmitter emitter = new Xna.AudioEmitter();

        public Vector3 Position { get { return emitter.Position; } set { emitter.Position = value; } }
    }
}
