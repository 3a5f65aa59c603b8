/*
 * Loads the audio engine and its wave and sound banks from content files.
 */
using ProjectFrankenstein;
namespace CoOpSpRpG
{
    public static class MUSIC
    {

        public static AudioEngine audioEngine;
        public static WaveBank waves;
        public static SoundBank sounds;

        public static float volume = 1;


        /// <summary>
        /// The engine has to be created first, because both banks are built from it.
        /// </summary>
        public static void init()
        {

            audioEngine = new AudioEngine("Content/testXact.xgs");
            waves = new WaveBank(audioEngine, "Content/Wave Bank.xwb");
            sounds = new SoundBank(audioEngine, "Content/Sound Bank.xsb");

        }
    }
}
