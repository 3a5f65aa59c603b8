/*
 * Loads one sound effect through its own ContentManager and wraps a single looping instance that
 * starts silent, exposing play and stop calls guarded by playback state and a volume scaled by the
 * global music setting. Disposal unloads that manager and drops the references, and the finalizer
 * runs the same path.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using ProjectFrankenstein;
using Microsoft.Xna.Framework.Content;

namespace CoOpSpRpG
{
    /// <summary>
    /// Represents a SoundEffect loaded from file,
    /// with trigger and volume control methods.
    /// </summary>
    public class AudioTrack : IDisposable
    {
        public ContentManager content;
        public SoundEffect trackSource;
        SoundEffectInstance trackInstance;

        float _volume;
        public float volume
        {
            get
            {
                return _volume;
            }
            set
            {
                _volume = value;
                // The stored value stays unscaled, while the instance receives it times
                // CONFIG.musicVolume; for example, 0.5 with a music setting of 0.8 plays at 0.4.
                trackInstance.Volume = value * CONFIG.musicVolume;
            }
        }

        public AudioTrack(String s)
        {
            // A private manager means unloading here releases only this track's assets.
            content = new ContentManager(Game1.instance.Services);
            content.RootDirectory = "Content";
            trackSource = content.Load<SoundEffect>(s);
            trackInstance = trackSource.CreateInstance();
            trackInstance.IsLooped = true;
            // The track starts muted, so callers must set volume to hear it.
            trackInstance.Volume = 0;
        }

        public void play()
        {
            if (trackInstance.State != SoundState.Playing)
            {
                trackInstance.Play();
            }
        }

        public void stop()
        {
            if (trackInstance.State == SoundState.Playing)
            {
                trackInstance.Stop();
            }
        }

        ~AudioTrack()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The disposing flag is not consulted, so the finalizer and Dispose() do identical work.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (content != null)
            {
                content.Unload();
                content.Dispose();
                content = null;
            }

            trackSource = null;

            if (trackInstance != null)
            {
                trackInstance = null;
            }
        }
    }
}
