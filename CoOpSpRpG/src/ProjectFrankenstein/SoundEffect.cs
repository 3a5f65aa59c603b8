using System;
using Xna = Microsoft.Xna.Framework.Audio;

namespace ProjectFrankenstein
{
    public enum SoundState { Playing, Paused, Stopped }

    public enum AudioChannels { Mono = 1, Stereo = 2 }

    /// <summary>
    /// A loaded sound of the game's audio layer, played through MonoGame.
    /// </summary>
    public sealed class SoundEffect
    {
        internal readonly Xna.SoundEffect effect;

        public SoundEffect(Xna.SoundEffect effect)
        {
            this.effect = effect;
        }

        /// <summary>The volume every sound is scaled by, 0 to 1.</summary>
        public static float MasterVolume
        {
            get { return Xna.SoundEffect.MasterVolume; }
            set { Xna.SoundEffect.MasterVolume = value; }
        }

        public SoundEffectInstance CreateInstance()
        {
            return new SoundEffectInstance(effect.CreateInstance());
        }

        public bool Play(float volume, float pitch, float pan)
        {
            return effect.Play(volume, pitch, pan);
        }
    }

    public class SoundEffectInstance : IDisposable
    {
        internal readonly Xna.SoundEffectInstance instance;

        internal SoundEffectInstance(Xna.SoundEffectInstance instance)
        {
            this.instance = instance;
        }

        public float Volume { get { return instance.Volume; } set { instance.Volume = value; } }
        public float Pitch { get { return instance.Pitch; } set { instance.Pitch = value; } }
        public bool IsLooped { get { return instance.IsLooped; } set { instance.IsLooped = value; } }
        public bool IsDisposed { get { return instance.IsDisposed; } }
        public SoundState State { get { return (SoundState)instance.State; } }

        public void Play() { instance.Play(); }
        public void Pause() { instance.Pause(); }
        public void Resume() { instance.Resume(); }
        public void Stop() { instance.Stop(); }
        public void Dispose() { instance.Dispose(); }
    }

    /// <summary>
    /// A sound fed with sample buffers by its owner while it plays (streamed music).
    /// </summary>
    public sealed class DynamicSoundEffectInstance : SoundEffectInstance
    {
        private readonly Xna.DynamicSoundEffectInstance stream;

        public DynamicSoundEffectInstance(int sampleRate, AudioChannels channels)
            : this(new Xna.DynamicSoundEffectInstance(sampleRate, (Xna.AudioChannels)channels)) { }

        private DynamicSoundEffectInstance(Xna.DynamicSoundEffectInstance stream) : base(stream)
        {
            this.stream = stream;
        }

        /// <summary>Raised when fewer than two buffers are left to play.</summary>
        public event EventHandler<EventArgs> BufferNeeded
        {
            add { stream.BufferNeeded += value; }
            remove { stream.BufferNeeded -= value; }
        }

        public int PendingBufferCount { get { return stream.PendingBufferCount; } }

        public int GetSampleSizeInBytes(TimeSpan duration) { return stream.GetSampleSizeInBytes(duration); }

        public void SubmitBuffer(byte[] buffer, int offset, int count) { stream.SubmitBuffer(buffer, offset, count); }

        /// <summary>A stream plays what its owner submits; it loops only if the owner submits again.</summary>
        public void Play(bool isLooped) { stream.Play(); }

        /// <summary>MonoGame asks for buffers from its own frame update, so the streaming thread has nothing to pump.</summary>
        public void Update() { }
    }
}
