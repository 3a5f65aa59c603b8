/*
 * Plays a sound in one of two modes. After setXACT it plays a named cue from a sound bank with a
 * positioned emitter. Otherwise it picks one of its SoundEffect variations at random each time.
 * Variation playback in playAt is quieter with distance and panned by horizontal offset. Nothing
 * plays when CONFIG.sound is off.
 */
using Microsoft.Xna.Framework;
using ProjectFrankenstein;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    public class RandomEffect
    {
        public List<SoundEffect> variations = new List<SoundEffect>();

        private bool isXACT;
        private string cue;
        public int bankID;
        private AudioEmitter emitter;

        public float volume = .5f;

        /// <summary>
        /// Switches to cue mode and drops the variation list; the play methods check isXACT before
        /// touching variations.
        /// </summary>
        public void setXACT(string cueName)
        {
            isXACT = true;
            cue = cueName;
            emitter = new AudioEmitter();
            variations = null;
        }
        /// <summary>
        /// Returns null when there are no variations, and otherwise an instance at volume. With
        /// pitchRand, the pitch is a random value in [0, 1), so it is only ever raised, up to just
        /// under an octave.
        /// </summary>
        public SoundEffectInstance getInstance(bool pitchRand)
        {
            SoundEffectInstance ins = null;
            if (pitchRand)
            {
                if (variations.Count > 1)
                {
                    // Dividing a value in [0, 1) by 1 / count is scaling by count: with 3
                    // variations, 0.7 / 0.333 gives index 2.
                    double limit = 1f / variations.Count;
                    int ind = (int)(SOUND.random.NextDouble() / limit);
                    ins = variations[ind].CreateInstance();
                    ins.Pitch = (float)SOUND.random.NextDouble();
                }
                else if (variations.Count == 1)
                {
                    ins = variations.First().CreateInstance();
                    ins.Pitch = (float)SOUND.random.NextDouble();
                }
            }
            else
            {
                if (variations.Count > 1)
                {
                    double limit = 1f / variations.Count;
                    int ind = (int)(SOUND.random.NextDouble() / limit);

                    ins = variations[ind].CreateInstance();
                }
                else if (variations.Count == 1)
                {
                    ins = variations.First().CreateInstance();
                }
            }
            if (ins != null)
            {
                ins.Volume = volume;
            }
            return ins;

        }
        public void playInsideAt(Vector2 emitSpot)
        {
            if (CONFIG.sound && isXACT)
            {
                // Cue mode only, since variation mode plays nothing here. The position is scaled
                // by 32 and heard by SOUND.ear2, while playAt uses the unscaled position with
                // SOUND.ear.
                emitter.Position = new Vector3(emitSpot * 32f, 0);
                try
                {
                    SOUND.soundBanks[bankID].PlayCue(cue, SOUND.ear2, emitter);
                }
                catch (System.Exception e)
                {
                    SCREEN_MANAGER.debug1 = "Error playing audio queue: " + e.Message;
                }
            }
        }
        public void playAt(Vector2 where)
        {
            if (CONFIG.sound)
            {
                Vector3 epos = new Vector3(where, 0);
                if (isXACT)
                {
                    emitter.Position = epos;
                    try
                    {
                        SOUND.soundBanks[bankID].PlayCue(cue, SOUND.ear, emitter);
                    }
                    catch (System.Exception e)
                    {
                        SCREEN_MANAGER.debug1 = e.Message;
                    }
                }
                else
                {
                    Vector3 ear = SOUND.ear.Position;
                    if (variations.Count > 1)
                    {
                        double limit = 1f / variations.Count;
                        int ind = (int)(SOUND.random.NextDouble() / limit);
                        float dist = Vector3.Distance(ear, epos);
                        // Within 128 units the sound plays at full volume and centred. Beyond
                        // that, volume is divided by distance / 128, and at 4096 or more nothing
                        // plays. For example, distance 512 gives .5 / 4 = .125.
                        float logVol = dist / 128f;

                        if (logVol <= 1)
                        {
                            variations[ind].Play(volume, 0, 0);
                        }
                        else if (dist < 4096f)
                        {
                            // Because the distance is below 4096, the horizontal offset is too, so
                            // the pan stays inside (-1, 1): an offset of 1024 gives .25.
                            float pan = (epos.X - ear.X) / 4096f;
                            variations[ind].Play(volume / logVol, 0, pan);
                        }
                    }
                    else if (variations.Count == 1)
                    {
                        float dist = Vector3.Distance(ear, epos);
                        float logVol = dist / 128f;
                        if (logVol <= 1)
                        {
                            variations.First().Play(volume, 0, 0);
                        }
                        else if (dist < 4096f)
                        {
                            float pan = (epos.X - ear.X) / 4096f;
                            variations.First().Play(volume / logVol, 0, pan);
                        }
                    }
                }
            }
        }

        public void play()
        {
            if (CONFIG.sound)
            {
                if (isXACT)
                {
                    try
                    {
                        SOUND.soundBanks[bankID].PlayCue(cue);
                    }
                    catch (System.Exception e)
                    {
                        SCREEN_MANAGER.debug1 = e.Message;
                    }
                }
                else
                {
                    if (variations.Count > 1)
                    {
                        double limit = 1f / variations.Count;
                        int ind = (int)(SOUND.random.NextDouble() / limit);

                        variations[ind].Play(volume, 0, 0);
                    }
                    else if (variations.Count == 1)
                    {
                        variations.First().Play(volume, 0, 0);
                    }
                }
            }
        }

        public void addEffect(SoundEffect effect)
        {
            variations.Add(effect);
        }
    }
}
