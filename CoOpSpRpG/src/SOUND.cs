/*
 * Plays the game's audio: an XACT engine with sound and wave banks for effects, and a shuffled
 * music playlist of OggAudioTrackRev2 tracks that cross-fade. init must run before update or the
 * volume methods, since they use the engine and categories it creates. playTrack shuffles a list
 * and queues one track on toPlay; update, called each frame, starts it, fades it in while older
 * tracks fade out, and queues the next song when one ends.
 */
using Microsoft.Xna.Framework;
using ProjectFrankenstein;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    public static class SOUND
    {
        private static List<SoundEffectInstance> localSounds = new List<SoundEffectInstance>();
        /// <summary>
        /// Thread-safe queue; each update call moves every instance in it into localSounds, which
        /// keeps them until they reach the Stopped state.
        /// </summary>
        private static ConcurrentQueue<SoundEffectInstance> playThis = new ConcurrentQueue<SoundEffectInstance>();

        

        public static AudioEngine audioEngine; 
        public static AudioListener ear2 = new AudioListener();
        public static AudioListener ear = new AudioListener();
        public static Random random = new Random();
        public static AudioCategory effects;
        
        public static AudioCategory music;
        public static AudioCategory defaultCategory;

        public static SoundBank[] soundBanks = new SoundBank[1];
        public static WaveBank[] waveBanks = new WaveBank[1];
        
        private static string currentTrack = "none";
        /// <summary>
        /// The unshuffled list last given to playTrack, which isNewSelection compares with later
        /// requests; null means no playlist is active.
        /// </summary>
        private static string[] currentTracks = null;
        private static string[] currentShuffle = null;
        /// <summary>
        /// Next index into currentShuffle. It is not reset when a new shuffle starts, so nextSong
        /// wraps it to 0 only once it passes the end.
        /// </summary>
        private static int shuffleSelection = 0;
        private static List<OggAudioTrackRev2> fadingOut = new List<OggAudioTrackRev2>();
        private static OggAudioTrackRev2 currentlyPlaying = null;
        private static ConcurrentQueue<OggAudioTrackRev2> toPlay = new ConcurrentQueue<OggAudioTrackRev2>();
        /// <summary>
        /// Volume step per second for both fade-in and fade-out, so a full fade between 0 and 1
        /// takes 5 seconds.
        /// </summary>
        private const float fadePerSec = .2f;
        /// <summary>
        /// One past the highest slot of SCREEN_MANAGER.GameSounds that the code plays (GameSoundSlots.cs).
        /// </summary>
        private const int gameSoundSlots = 120;

        public static void init()
        {
            audioEngine = new AudioEngine("Content/WTFAudio.xgs");
            soundBanks[0] = new SoundBank(audioEngine, "Content/Sound Bank.xsb");
            waveBanks[0] = new WaveBank(audioEngine, "Content/Wave Bank.xwb");
            audioEngine.SetGlobalVariable("SpeedOfSound", 50f);
            effects = audioEngine.GetCategory("SFX");
            music = audioEngine.GetCategory("Music");
            defaultCategory = audioEngine.GetCategory("Default");
            // Slot n of the game's sounds plays the sound bank's cue GameSound<n>.
            SCREEN_MANAGER.GameSounds = new RandomEffect[gameSoundSlots];
            for (int i = 0; i < gameSoundSlots; i++)
            {
                SCREEN_MANAGER.GameSounds[i] = new RandomEffect();
                SCREEN_MANAGER.GameSounds[i].setXACT("GameSound" + i);
            }
        }



        /// <summary>
        /// Applies the volume to the SoundEffect master volume and the Default category; an
        /// exception from the category call is ignored, so the master volume still applies. Unlike
        /// increaseVolume and decreaseVolume, the SFX category is left alone.
        /// </summary>
        public static void setVolume(float volume)
        {
            CONFIG.volume = volume;
            SoundEffect.MasterVolume = CONFIG.volume;
            try
            {
                defaultCategory.SetVolume(volume);
            }
            catch
            {
                //nothing
            }
        }

        public static void increaseVolume()
        {
            // 0.98 becomes 0.99; anything above 0.98, such as 0.99, goes straight to 1.
            if(CONFIG.volume <= .98)
            {
                CONFIG.volume += .01f;
            }
            else
            {
                CONFIG.volume = 1;
            }
            SoundEffect.MasterVolume = CONFIG.volume;
            effects.SetVolume(CONFIG.volume);
            defaultCategory.SetVolume(CONFIG.volume);
        }

        public static void decreaseVolume()
        {
            // 0.02 becomes 0.01; anything below 0.02 becomes 0.
            if (CONFIG.volume >= .02)
            {
                CONFIG.volume -= .01f;
            }
            else
            {
                CONFIG.volume = 0;
            }
            SoundEffect.MasterVolume = CONFIG.volume;
            effects.SetVolume(CONFIG.volume);
            defaultCategory.SetVolume(CONFIG.volume);
        }

        /// <summary>
        /// Music stops only when the volume changes to 0 or below. Raising it again starts nothing
        /// by itself, but playTrack then accepts requests again, and because stopMusic cleared
        /// currentTracks the next list counts as new.
        /// </summary>
        public static void setMusicVolume(float volume)
        { 
            if (CONFIG.musicVolume != volume)
            {
                if(volume <= 0)
                {
                    stopMusic();
                }
            }
            CONFIG.musicVolume = volume;
        }

        

        /// <summary>
        /// Stops and disposes the current and fading tracks at once, with no fade, drops queued
        /// tracks by swapping in a new queue, and clears the playlist. If anything throws,
        /// playTrack(null) moves the current track to fadingOut instead, when sound is on and music
        /// volume is above 0.
        /// </summary>
        public static void stopMusic()
        {
            try //when applying changes, it goes ahead and forgets everything!
            {
                if (currentlyPlaying != null)
                {
                    currentlyPlaying.stop();
                    currentlyPlaying.Dispose();
                    currentlyPlaying = null;
                }

                if (fadingOut.Count > 0)
                {
                    foreach (OggAudioTrackRev2 track in fadingOut)
                    {
                        track.stop();
                        track.Dispose();
                    }
                    fadingOut.Clear();
                }

                if (toPlay.Count > 0)
                {
                    toPlay = new ConcurrentQueue<OggAudioTrackRev2>();
                }

                currentTrack = null;
                currentTracks = null;
                currentShuffle = null;
            }
            catch
            {
                playTrack(null);
            }
        }

        /// <summary>
        /// The caller's array is kept in currentTracks and only a copy is shuffled, so the caller's
        /// order is unchanged. An empty array ends in an exception, since nextSong has no entry 0,
        /// and playTrack's catch resets the playlist.
        /// </summary>
        private static void startNewShuffle(string[] tracks)
        {
            currentTracks = tracks;
            string[] shuffle = new string[tracks.Length];
            for (int i = 0; i < tracks.Length; i++)
            {
                shuffle[i] = tracks[i];
            }

            RANDOM.shuffle(ref shuffle);
            currentShuffle = shuffle;

            nextSong();
        }

        /// <summary>
        /// Example: with 3 tracks and shuffleSelection 3, entry 0 is chosen and the index becomes
        /// 1. The same shuffled order repeats on each pass.
        /// </summary>
        private static void nextSong()
        {
            if (shuffleSelection >= currentShuffle.Length)
            {
                shuffleSelection = 0;
            }
            currentTrack = currentShuffle[shuffleSelection];
            
            shuffleSelection ++;

            startCurrentTrack();
        }

        private static void startCurrentTrack()
        {
            OggAudioTrackRev2 track = null;
            track = new OggAudioTrackRev2(currentTrack);
            toPlay.Enqueue(track);
        }

        private static void fadeOutCurrentTrack()
        {
            if (currentlyPlaying != null)
            {
                fadingOut.Add(currentlyPlaying);
                currentlyPlaying = null;
                currentTrack = null;
            }
        }

        /// <summary>
        /// Compares as sets: equal length and every current entry present means no change, so {a,b}
        /// then {b,a} keeps the playlist. Duplicates can hide a change: current {a,a} against {a,b}
        /// reports none.
        /// </summary>
        private static bool isNewSelection(string[] track)
        {
            //check if it's changed
            if (currentTracks == null)
            {
                //changed
                return true;
            }
            
            if(currentTracks.Length != track.Length)
            {
                //changed for sure
                return true;
            }

            //just do a contains, and remember that it's the same size as current, so if it's another item it HAS to be new. 
            foreach(string s in currentTracks)
            {
                if(!track.Contains(s))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null list fades the current track out and clears the playlist. A list that
        /// isNewSelection finds equal leaves the running shuffle alone, so repeated calls with the
        /// same list do not restart the music.
        /// </summary>
        public static void playTrack(string[] track)
        {
            if (CONFIG.sound)
            {
                if (CONFIG.musicVolume > 0)
                {
                    try
                    {
                        #region logic block work regarding what songs are chosen, and when
                        if (track == null) //stop anything that is playing!
                        {
                            currentTracks = null;
                            currentShuffle = null;
                            fadeOutCurrentTrack();
                        }
                        else
                        {
                            //Play-listing behaviors happen on the first boss track and on the first kill after a boss fight, regardless of whether we're in the same world as the last music.
                            if (isNewSelection(track))
                            {
                                startNewShuffle(track);
                            }//else ignore this completely and keep playing the current shuffle
                        }
                        #endregion
                    }
                    catch
                    {
                        //just start everything over
                        currentTracks = null;
                        currentShuffle = null;
                        fadeOutCurrentTrack();
                    }

                }
            }
        }

        public static void update(float elapsed)
        {
            
            audioEngine.Update();

            #region Queued Sounds
            SoundEffectInstance toPlayback;
            while (playThis.TryDequeue(out toPlayback))
            {
                localSounds.Add(toPlayback);
            }
            #endregion

            #region Dispose of completed sounds
            
            // Stopped instances are gathered first and removed afterwards, since a List cannot
            // change while foreach enumerates it.
            if(localSounds.Count > 0)
            {
                List<SoundEffectInstance> removals = new List<SoundEffectInstance>();
                foreach (SoundEffectInstance sound in localSounds)
                {
                    if (sound.State == SoundState.Stopped)
                    {
                        removals.Add(sound);
                    }
                }
                foreach (SoundEffectInstance removal in removals)
                {
                    localSounds.Remove(removal);
                }
            }
            
            #endregion

            #region background music
            //Play currently selected music
            try
            {
                OggAudioTrackRev2 ogg = null;
                // At most one queued track starts per call, and the previous current track moves
                // to fadingOut so the two cross-fade.
                if (toPlay.TryDequeue(out ogg))
                {
                    fadeOutCurrentTrack();
                    currentlyPlaying = ogg;

                    ogg.play();
                }
            }
            catch
            {
                fadeOutCurrentTrack();
            }

            float change = elapsed * fadePerSec;

            //Fade In Music
            if (currentlyPlaying != null)
            {
                // An ended track is disposed, and with a playlist active nextSong queues the next
                // entry, which the dequeue above starts on a later call; until then the ended
                // track stays in currentlyPlaying.
                if (currentlyPlaying.eof) //if we're out of data, shuffle to the next song and delete current
                {
                    fadingOut.Remove(currentlyPlaying);
                    currentlyPlaying.Dispose();
                    if (currentTracks != null)
                    {
                        nextSong();
                    }

                    //don't fade in the new song yet, lets just do one thing at a time
                }
                else
                {
                    if (currentlyPlaying.volume + change <= 1)
                    {
                        currentlyPlaying.volume += change;
                    }
                    else
                    {
                        currentlyPlaying.volume = 1;
                    }
                }
            }

            //Fade Out All Others
            for (int i = 0; i < fadingOut.Count; i++)
            {
                // Once a track's volume is at or below one step it is stopped, disposed and
                // removed, then a full garbage collection is forced; the return ends update, so at
                // most one track is retired per call.
                if (fadingOut[i].volume > change)
                {
                    fadingOut[i].volume -= change;
                }
                else
                {
                    fadingOut[i].stop();
                    fadingOut[i].Dispose();
                    fadingOut.RemoveAt(i);
                    System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
                    return;
                }
            }

            #endregion

        }

        public static void placeEar(Vector3 location)
        {
            ear.Position = location;
        }

        public static void placeInteriorEar(Vector2 location)
        {
            // Scales the 2D location by 32 and sets height 2, so (3, 4) becomes (96, 128, 2).
            ear2.Position = new Vector3(location * 32, 2);
        }

        public static void killSessionAudio()
        {
            //for when the game is exiting
        }
    }
}
