using System;
using Xna = Microsoft.Xna.Framework.Audio;

namespace ProjectFrankenstein
{
    /// <summary>
    /// The game's audio layer plays through MonoGame's audio. Initialize opens the output device once,
    /// before any sound is made; on a machine without one the game goes on silent.
    /// </summary>
    public static class AudioDevice
    {
        public static bool IsAvailable { get; private set; }

        public static void Initialize()
        {
            try
            {
                // MonoGame opens its device with the first sound it makes.
                new Xna.SoundEffect(new byte[2], 22050, Xna.AudioChannels.Mono).Dispose();
                IsAvailable = true;
            }
            catch (Xna.NoAudioHardwareException)
            {
                IsAvailable = false;
            }
        }
    }
}
