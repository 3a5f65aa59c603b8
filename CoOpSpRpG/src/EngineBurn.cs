/*
 * Draws and sounds one engine exhaust attached to a ship, driven each frame by the ship's
 * publisher state for this engine's console index. The constructor picks a preset by size code
 * that sets sprite sheets, sound names, scale and glow tuning. Callers raise one-frame flags
 * through maintain, boostMaintain and chargeBoost. step then reads those flags with the publisher
 * state to ramp the flame length, queue on and off sounds, advance the sprite frame, fade the
 * boost tint, move charge glow points and recompute world position. drawAdd then renders glow,
 * charge points and flame in that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class EngineBurn : Animation
    {
        /// <summary>
        /// Set by maintain or boostMaintain and consumed by step only when the console is also
        /// working; a spooled frame grows the flame, any other frame shrinks it.
        /// </summary>
        private bool spool;
        /// <summary>
        /// Set by chargeBoost and reset at the end of every step, so charging must be requested
        /// each frame or the glow points are cleared.
        /// </summary>
        private bool chargeSpool;
        public bool working;
        public bool charging;
        /// <summary>
        /// Seconds the engine has been spooled, counting up to about warmUpPeriod and reset to zero
        /// on any frame without spool; it selects the on sound, the loop flag and whether an off
        /// sound is due.
        /// </summary>
        public float spooled;
        float warmUpPeriod; //how long until the engine ref value hits 1
        /// <summary>
        /// Current flame length, from about 0 up to animCap; thrustScaler.Y is animLength /
        /// animCap, so it sets how far the flame sprite is stretched.
        /// </summary>
        float animLength;
        float animCap;
        float rotationOffset;
        string start;
        string end;
        public bool loopSounding;
        bool endSoundPlaying;

        /// <summary>
        /// Key into parent.publisher.animStates; an absent key counts as not working.
        /// </summary>
        int source; //which console fires this event
        Ship parent;
        public Vector2 offset; //from ship origin!
        public Vector2 position;
        Texture2D thrustArt;
        Texture2D glowArt;
        Texture2D chargeArt;
        Vector2 thrustOffset;
        /// <summary>
        /// X stays 1 so the flame width is fixed; Y is rewritten every step from animLength.
        /// </summary>
        Vector2 thrustScaler;
        Vector2 glowOffset;
        float thrustScale;
        Color thrustColor;
        /// <summary>
        /// Frame rectangle within a horizontal sprite strip; step moves its X by whole frame
        /// widths.
        /// </summary>
        Rectangle artSource;
        int index;
        int maxStep;
        float stepDuration;
        float stepTimer;

        //shooting related - glow!
        List<Vector2> glowPoints;
        /// <summary>
        /// Scratch list of points to drop, since removing inside the index loop would shift later
        /// points past it.
        /// </summary>
        List<Vector2> garbage;
        Color glowColor;
        Vector2 glowOrigin;

        /// <summary>
        /// Tint strength from 0 to 1 written into the red channel of thrustColor; boostMaintain
        /// raises it and step fades it.
        /// </summary>
        float boostGlowValue;
        const float glowfadeRate = 0.5f;
        const float glowfadeRate2 = 1.0f;
        /// <summary>
        /// Level boostMaintain holds the tint at while boosting, and the threshold where step
        /// switches from the fast fade to the slow fade.
        /// </summary>
        const float glowBoostMaintain = 0.25f;

        int soundSize;
        int playIndex;

        /// <summary>
        /// Glow tuning defaults; most are overwritten by the size preset, while glowRadius,
        /// glowDuration and glowIntensity are recomputed by chargeBoost.
        /// </summary>
        float baseRadius = 15;
        float glowRadius = 60;
        float baseDuration = 1.2f;
        float glowDuration = 1.0f;
        float glowSpawnFreq = 2.2f;
        float glowSpawnTimer = 1.0f; //lets us start with a burst! :D
        float glowScale = 0.5f;
        float glowIntensity = 1.0f;
        float glowIntensityMultiplier = 100;


        /**Size parameter:
         * 0 - drive small
         * 1 - force engine
         * 2 - thruster small
         * 3 - thruster medium
         * 4 - thruster large
         * 5 - ignition
         * 6 - both torches
         * 7 - exhaust port
         * 8 - center drive
         * 9 - taillights parent
         * 10 - engine, top
         * 11 - engine, bottom*/
        public EngineBurn(int c, int size, Ship where, Vector2 whereDraw)
        {
            soundSize = size;
            glowColor = new Color(0, 255, 255, 255);
            thrustColor = new Color(0, 255, 255, 255);
            glowOrigin = new Vector2(0.5f, 0.5f);
            glowPoints = new List<Vector2>();
            garbage = new List<Vector2>();
            parent = where;
            offset = whereDraw;
            source = c;
            // Each case sets a full preset, loading textures and their offsets only when
            // CONFIG.rendering is on; an unlisted size goes to default and keeps the field
            // initializers with no art or sound names.
            switch (size)
            {
                case 0:
                    baseRadius = 6;
                    baseDuration = 1.0f;
                    glowSpawnFreq = 2.2f;
                    glowSpawnTimer = 1.0f; //lets us start with a burst! :D
                    glowScale = 0.035f;
                    glowIntensity = 1.0f;
                    glowIntensityMultiplier = 150;
                    start = "engine_small-On";
                    end = "engine_small-Off";
                    // The loop sound name is added to the ship's shared list once, however many
                    // engines of this kind the ship carries.
                    if(!where.engineLoops.Contains("engine_small-Loop"))
                    {
                        where.engineLoops.Add("engine_small-Loop");
                    }
                    warmUpPeriod = 1.0f;
                    animCap = 1.0f;
                    if (CONFIG.rendering)
                    {
                        thrustArt = SCREEN_MANAGER.GameArt[26];
                        glowArt = SCREEN_MANAGER.GameArt[11];
                        chargeArt = SCREEN_MANAGER.GameArt[35];
                        // Charge points are drawn around the center of chargeArt; integer division
                        // rounds down, so a 31-pixel-wide texture gives 15.
                        glowOrigin = new Vector2(chargeArt.Width / 2, chargeArt.Height / 2);
                        // Origin X of 25 is half the 50-pixel frame width, so the flame is
                        // centered across the nozzle; artSource below takes one 50-wide frame of
                        // the strip.
                        thrustOffset = new Vector2(25, 2);
                        glowOffset = new Vector2(glowArt.Width / 2, 20);
                        artSource = new Rectangle(0, 0, 50, thrustArt.Height);
                    }
                    thrustScale = 0.066f;
                    thrustScaler = new Vector2(1, 0);
                    stepDuration = 1.0f / 30.0f;
                    // Nineteen frames, indices 0 to 18; the random start index means engines built
                    // together don't show the same frame.
                    maxStep = 19;
                    index = RANDOM.Next(maxStep);
                    break;
                case 1:
                    baseRadius = 10;
                    baseDuration = 1.4f;
                    glowSpawnFreq = 1.8f;
                    glowSpawnTimer = 1.0f; //lets us start with a burst! :D
                    glowScale = 0.065f;
                    glowIntensity = 1.0f;
                    glowIntensityMultiplier = 300;
                    start = "engine_large-On";
                    end = "engine_large-Off";
                    if (!where.engineLoops.Contains("engine_large-Loop"))
                    {
                        where.engineLoops.Add("engine_large-Loop");
                    }
                    warmUpPeriod = 1.0f;
                    animCap = 1.0f;
                    if (CONFIG.rendering)
                    {
                        thrustArt = SCREEN_MANAGER.GameArt[26];
                        glowArt = SCREEN_MANAGER.GameArt[11];
                        chargeArt = SCREEN_MANAGER.GameArt[35];
                        glowOrigin = new Vector2(chargeArt.Width / 2, chargeArt.Height / 2);
                        thrustOffset = new Vector2(25, 2);
                        glowOffset = new Vector2(glowArt.Width / 2, 20);
                        artSource = new Rectangle(0, 0, 50, thrustArt.Height);
                    }
                    thrustScale = 0.25f;
                    thrustScaler = new Vector2(1, 0);
                    stepDuration = 1.0f / 30.0f;
                    maxStep = 19;
                    index = RANDOM.Next(maxStep);
                    break;
                case 2:
                    baseRadius = 6;
                    baseDuration = 1.0f;
                    glowSpawnFreq = 2.2f;
                    glowSpawnTimer = 1.0f; //lets us start with a burst! :D
                    glowScale = 0.032f;
                    glowIntensity = 1.0f;
                    glowIntensityMultiplier = 150;
                    start = "engine_small-On";
                    end = "engine_small-Off";
                    if (!where.engineLoops.Contains("engine_small-Loop"))
                    {
                        where.engineLoops.Add("engine_small-Loop");
                    }
                    warmUpPeriod = 1.0f;
                    animCap = 1.0f;
                    if (CONFIG.rendering)
                    {
                        // Thruster sizes 2 to 4 share this strip of 18 frames and differ only in
                        // glow and flame scale.
                        thrustArt = SCREEN_MANAGER.AnimSheets[16];
                        glowArt = SCREEN_MANAGER.GameArt[33];
                        chargeArt = SCREEN_MANAGER.GameArt[34];
                        glowOrigin = new Vector2(chargeArt.Width / 2, chargeArt.Height / 2);
                        thrustOffset = new Vector2(25, 2);
                        glowOffset = new Vector2(glowArt.Width / 2, 20);
                        artSource = new Rectangle(0, 0, 50, thrustArt.Height);
                    }
                    thrustScale = 0.095f;
                    thrustScaler = new Vector2(1, 0);
                    maxStep = 18;
                    stepDuration = 1.0f / 30.0f;
                    index = RANDOM.Next(maxStep);
                    break;
                case 3:
                    baseRadius = 8;
                    baseDuration = 1.2f;
                    glowSpawnFreq = 2f;
                    glowSpawnTimer = 1.0f; //lets us start with a burst! :D
                    glowScale = 0.055f;
                    glowIntensity = 1.0f;
                    glowIntensityMultiplier = 225;
                    start = "engine_small-On";
                    end = "engine_small-Off";
                    if (!where.engineLoops.Contains("engine_small-Loop"))
                    {
                        where.engineLoops.Add("engine_small-Loop");
                    }
                    warmUpPeriod = 1.0f;
                    animCap = 1.0f;
                    if (CONFIG.rendering)
                    {
                        thrustArt = SCREEN_MANAGER.AnimSheets[16];
                        glowArt = SCREEN_MANAGER.GameArt[33];
                        chargeArt = SCREEN_MANAGER.GameArt[34];
                        glowOrigin = new Vector2(chargeArt.Width / 2, chargeArt.Height / 2);
                        thrustOffset = new Vector2(25, 2);
                        glowOffset = new Vector2(glowArt.Width / 2, 20);
                        artSource = new Rectangle(0, 0, 50, thrustArt.Height);
                    }
                    thrustScale = 0.15f;
                    thrustScaler = new Vector2(1, 0);
                    maxStep = 18;
                    stepDuration = 1.0f / 30.0f;
                    index = RANDOM.Next(maxStep);
                    break;
                case 4:
                    baseRadius = 10;
                    baseDuration = 1.4f;
                    glowSpawnFreq = 1.8f;
                    glowSpawnTimer = 1.0f; //lets us start with a burst! :D
                    glowScale = 0.07f;
                    glowIntensity = 1.0f;
                    glowIntensityMultiplier = 300;
                    start = "engine_small-On";
                    end = "engine_small-Off";
                    if (!where.engineLoops.Contains("engine_small-Loop"))
                    {
                        where.engineLoops.Add("engine_small-Loop");
                    }
                    warmUpPeriod = 1.0f;
                    animCap = 1.0f;
                    if (CONFIG.rendering)
                    {
                        thrustArt = SCREEN_MANAGER.AnimSheets[16];
                        glowArt = SCREEN_MANAGER.GameArt[33];
                        chargeArt = SCREEN_MANAGER.GameArt[34];
                        glowOrigin = new Vector2(chargeArt.Width / 2, chargeArt.Height / 2);
                        thrustOffset = new Vector2(25, 2);
                        glowOffset = new Vector2(glowArt.Width / 2, 20);
                        artSource = new Rectangle(0, 0, 50, thrustArt.Height);
                    }
                    thrustScale = 0.22f;
                    thrustScaler = new Vector2(1, 0);
                    maxStep = 18;
                    stepDuration = 1.0f / 30.0f;
                    index = RANDOM.Next(maxStep);
                    break;
                case 5:
                    //load art from 26.  Thrust art is 50 x NxN, glow art is 30x30
                    baseRadius = 10;
                    baseDuration = 1.4f;
                    glowSpawnFreq = 1.8f;
                    glowSpawnTimer = 1.0f; //lets us start with a burst! :D
                    glowScale = 0.065f;
                    glowIntensity = 1.0f;
                    glowIntensityMultiplier = 300;
                    start = "engine_large-On";
                    end = "engine_large-Off";
                    if (!where.engineLoops.Contains("engine_large-Loop"))
                    {
                        where.engineLoops.Add("engine_large-Loop");
                    }
                    warmUpPeriod = 1.0f;
                    animCap = 1.0f;
                    if (CONFIG.rendering)
                    {
                        thrustArt = SCREEN_MANAGER.GameArt[26];
                        glowArt = SCREEN_MANAGER.GameArt[11];
                        chargeArt = SCREEN_MANAGER.GameArt[35];
                        glowOrigin = new Vector2(chargeArt.Width / 2, chargeArt.Height / 2);
                        thrustOffset = new Vector2(25, 2);
                        glowOffset = new Vector2(glowArt.Width / 2, 20);
                        artSource = new Rectangle(0, 0, 50, thrustArt.Height);
                    }
                    thrustScale = 0.33f;
                    thrustScaler = new Vector2(1, 0);
                    stepDuration = 1.0f / 30.0f;
                    maxStep = 19;
                    index = RANDOM.Next(maxStep);
                    break;
                case 6:
                    baseRadius = 10;
                    baseDuration = 1.4f;
                    glowSpawnFreq = 1.8f;
                    glowSpawnTimer = 1.0f; //lets us start with a burst! :D
                    glowScale = 0.065f;
                    glowIntensity = 1.0f;
                    glowIntensityMultiplier = 300;
                    start = "engine_large-On";
                    end = "engine_large-Off";
                    if (!where.engineLoops.Contains("engine_large-Loop"))
                    {
                        where.engineLoops.Add("engine_large-Loop");
                    }
                    warmUpPeriod = 1.0f;
                    animCap = 1.0f;

                    if (CONFIG.rendering)
                    {
                        thrustArt = SCREEN_MANAGER.GameArt[26];
                        glowArt = SCREEN_MANAGER.GameArt[11];
                        chargeArt = SCREEN_MANAGER.GameArt[35];
                        glowOrigin = new Vector2(chargeArt.Width / 2, chargeArt.Height / 2);
                        thrustOffset = new Vector2(25, 2);
                        glowOffset = new Vector2(glowArt.Width / 2, 20);
                        artSource = new Rectangle(0, 0, 50, thrustArt.Height);
                    }
                    thrustScale = 0.21f;
                    thrustScaler = new Vector2(1, 0);
                    stepDuration = 1.0f / 30.0f;
                    maxStep = 19;
                    index = RANDOM.Next(maxStep);
                    break;
                case 7:
                    baseRadius = 10;
                    baseDuration = 1.4f;
                    glowSpawnFreq = 1.8f;
                    glowSpawnTimer = 1.0f; //lets us start with a burst! :D
                    glowScale = 0.065f;
                    glowIntensity = 1.0f;
                    glowIntensityMultiplier = 300;
                    start = "engine_large-On";
                    end = "engine_large-Off";
                    if (!where.engineLoops.Contains("engine_large-Loop"))
                    {
                        where.engineLoops.Add("engine_large-Loop");
                    }
                    warmUpPeriod = 1.0f;
                    animCap = 1.0f;
                    if (CONFIG.rendering)
                    {
                        thrustArt = SCREEN_MANAGER.GameArt[26];
                        glowArt = SCREEN_MANAGER.GameArt[11];
                        chargeArt = SCREEN_MANAGER.GameArt[35];
                        glowOrigin = new Vector2(chargeArt.Width / 2, chargeArt.Height / 2);
                        thrustOffset = new Vector2(25, 2);
                        glowOffset = new Vector2(glowArt.Width / 2, 20);
                        artSource = new Rectangle(0, 0, 50, thrustArt.Height);
                    }
                    thrustScale = 0.16f;
                    thrustScaler = new Vector2(1, 0);
                    stepDuration = 1.0f / 30.0f;
                    maxStep = 19;
                    index = RANDOM.Next(maxStep);
                    break;
                case 8:
                    baseRadius = 10;
                    baseDuration = 1.4f;
                    glowSpawnFreq = 1.8f;
                    glowSpawnTimer = 1.0f; //lets us start with a burst! :D
                    glowScale = 0.065f;
                    glowIntensity = 1.0f;
                    glowIntensityMultiplier = 300;
                    start = "engine_large-On";
                    end = "engine_large-Off";
                    if (!where.engineLoops.Contains("engine_large-Loop"))
                    {
                        where.engineLoops.Add("engine_large-Loop");
                    }
                    warmUpPeriod = 1.0f;
                    animCap = 1.0f;
                    if (CONFIG.rendering)
                    {
                        // Sizes 8 to 11 use a strip of 17 frames that are 140 pixels wide, hence
                        // an origin X of 70.
                        thrustArt = SCREEN_MANAGER.AnimSheets[39];
                        glowArt = SCREEN_MANAGER.GameArt[186];
                        chargeArt = SCREEN_MANAGER.GameArt[35];
                        glowOrigin = new Vector2(chargeArt.Width / 2, chargeArt.Height / 2);
                        //rectangle 140 x 26
                        thrustOffset = new Vector2(70, 12);
                        glowOffset = new Vector2(glowArt.Width / 2, 20);
                        artSource = new Rectangle(0, 0, 140, thrustArt.Height);
                    }
                    thrustScale = 0.11f;
                    thrustScaler = new Vector2(1, 0);
                    stepDuration = 1.0f / 30.0f;
                    maxStep = 17;
                    index = RANDOM.Next(maxStep);
                    break;
                case 9:
                    baseRadius = 10;
                    baseDuration = 1.4f;
                    glowSpawnFreq = 1.8f;
                    glowSpawnTimer = 1.0f; //lets us start with a burst! :D
                    glowScale = 0.065f;
                    glowIntensity = 1.0f;
                    glowIntensityMultiplier = 300;
                    start = "engine_large-On";
                    end = "engine_large-Off";
                    if (!where.engineLoops.Contains("engine_large-Loop"))
                    {
                        where.engineLoops.Add("engine_large-Loop");
                    }
                    warmUpPeriod = 1.0f;
                    animCap = 1.0f;
                    if (CONFIG.rendering)
                    {
                        thrustArt = SCREEN_MANAGER.AnimSheets[39];
                        glowArt = SCREEN_MANAGER.GameArt[186];
                        chargeArt = SCREEN_MANAGER.GameArt[35];
                        glowOrigin = new Vector2(chargeArt.Width / 2, chargeArt.Height / 2);
                        //rectangle 140 x 26
                        thrustOffset = new Vector2(70, -4);
                        glowOffset = new Vector2(glowArt.Width / 2, -2);
                        artSource = new Rectangle(0, 0, 140, thrustArt.Height);
                    }
                    thrustScale = 0.16f;
                    thrustScaler = new Vector2(1, 0);
                    stepDuration = 1.0f / 30.0f;
                    maxStep = 17;
                    index = RANDOM.Next(maxStep);
                    break;
                case 10:
                    baseRadius = 10;
                    baseDuration = 1.4f;
                    glowSpawnFreq = 1.8f;
                    glowSpawnTimer = 1.0f; //lets us start with a burst! :D
                    glowScale = 0.065f;
                    glowIntensity = 1.0f;
                    glowIntensityMultiplier = 300;
                    start = "engine_large-On";
                    end = "engine_large-Off";
                    if (!where.engineLoops.Contains("engine_large-Loop"))
                    {
                        where.engineLoops.Add("engine_large-Loop");
                    }
                    warmUpPeriod = 1.0f;
                    animCap = 1.0f;
                    if (CONFIG.rendering)
                    {
                        thrustArt = SCREEN_MANAGER.AnimSheets[39];
                        glowArt = SCREEN_MANAGER.GameArt[186];
                        chargeArt = SCREEN_MANAGER.GameArt[35];
                        glowOrigin = new Vector2(chargeArt.Width / 2, chargeArt.Height / 2);
                        //rectangle 140 x 26
                        thrustOffset = new Vector2(70, 19);
                        glowOffset = new Vector2(glowArt.Width / 2, 20);
                        // Sizes 10 and 11 tilt the sprites by plus or minus 0.38 radians; this is
                        // set only when rendering, and otherwise rotationOffset stays 0.
                        rotationOffset = 0.38f;

                        artSource = new Rectangle(0, 0, 140, thrustArt.Height);
                    }
                    thrustScale = 0.16f;
                    thrustScaler = new Vector2(1, 0);
                    stepDuration = 1.0f / 30.0f;
                    maxStep = 17;
                    index = RANDOM.Next(maxStep);
                    break;
                case 11:
                    baseRadius = 10;
                    baseDuration = 1.4f;
                    glowSpawnFreq = 1.8f;
                    glowSpawnTimer = 1.0f; //lets us start with a burst! :D
                    glowScale = 0.065f;
                    glowIntensity = 1.0f;
                    glowIntensityMultiplier = 300;
                    start = "engine_large-On";
                    end = "engine_large-Off";
                    if (!where.engineLoops.Contains("engine_large-Loop"))
                    {
                        where.engineLoops.Add("engine_large-Loop");
                    }
                    warmUpPeriod = 1.0f;
                    animCap = 1.0f;
                    if (CONFIG.rendering)
                    {
                        thrustArt = SCREEN_MANAGER.AnimSheets[39];
                        glowArt = SCREEN_MANAGER.GameArt[186];
                        chargeArt = SCREEN_MANAGER.GameArt[35];
                        glowOrigin = new Vector2(chargeArt.Width / 2, chargeArt.Height / 2);
                        thrustOffset = new Vector2(70, 19);
                        glowOffset = new Vector2(glowArt.Width / 2, 2);
                        rotationOffset = -0.38f;
                        artSource = new Rectangle(0, 0, 140, thrustArt.Height);
                    }
                    thrustScale = 0.16f;
                    thrustScaler = new Vector2(1, 0);
                    stepDuration = 1.0f / 30.0f;
                    maxStep = 17;
                    index = RANDOM.Next(maxStep);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Requests one more frame of burn; it has effect only while the publisher reports this
        /// console true, and must be called before step each frame for the flame to stay lit.
        /// </summary>
        public void maintain()
        {
            if (parent.publisher.animStates.ContainsKey(source))
            {
                if (parent.publisher.animStates[source])
                {
                    spool = true; //the other end of our local connection, specific animations maintain state!  How it should be!
                }
            }
        }

        /// <summary>
        /// Like maintain, but also snaps the flame to full length at once and starts the boost
        /// tint: a tint at 0 jumps to 1.0, a faded one is lifted to 0.25, and one above 0.25 keeps
        /// fading.
        /// </summary>
        public void boostMaintain()
        {
            if (parent.publisher.animStates.ContainsKey(source))
            {
                if (parent.publisher.animStates[source])
                {
                    animLength = animCap;
                    spool = true; //the other end of our local connection, specific animations maintain state!  How it should be!
                    if (boostGlowValue == 0)
                    {
                        boostGlowValue = 1.0f;
                    }
                    else if (boostGlowValue < glowBoostMaintain)
                    {
                        boostGlowValue = glowBoostMaintain;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the charge glow shape from charge, flags charging for this frame and zeroes the
        /// boost tint. With preset 1 (baseRadius 10, baseDuration 1.4, multiplier 300) and charge
        /// 0.5: radius 15, duration 0.2 + 1.4 - 0.7 = 0.9, intensity 1 + 150 / 0.9 ≈ 167.7; at
        /// charge 0 the values are 10, 1.6 and 1.
        /// </summary>
        public void chargeBoost(float charge)
        {
            boostGlowValue = 0;
            glowRadius = baseRadius + baseRadius * charge;
            glowDuration = 0.2f + baseDuration - baseDuration * charge;
            glowIntensity = 1.0f + (charge * glowIntensityMultiplier) / glowDuration;
            if (parent.publisher.animStates.ContainsKey(source))
            {
                if (parent.publisher.animStates[source])
                {
                    chargeSpool = true;
                }
            }
        }

        public override void step(float elapsed, BattleSession session)
        {
            // Recomputed every frame; the ContainsKey guard makes a missing console read as not
            // working.
            working = parent.publisher.animStates.ContainsKey(source) && parent.publisher.animStates[source];

            // Both must hold to count as spooled; a maintain call while the console is off falls
            // through to the shrink branch.
            if (spool && working)
            {
                if (animLength < animCap)
                {
                    // At 60 frames a second this adds about 0.033 per frame, so from 0 the flame
                    // reaches an animCap of 1 in about half a second; there is no clamp, so it can
                    // end up to one increment above animCap.
                    animLength += elapsed * 2; //ignition animations aren't slowly, they're pretty quick.
                }
                endSoundPlaying = false;
                // The on sound is queued only on the first spooled frame; spooled grows right
                // after, so later frames take the loop branch.
                if (spooled == 0)
                {
                    //Start and immediately start looping! :D
                    parent.playSounds.Enqueue(start);
                }
                else if (spooled > 0)
                {
                    loopSounding = true;
                }
                    // Runs after either sound branch, stopping spooled near warmUpPeriod.
                    if (spooled < warmUpPeriod)
                    {
                        spooled += elapsed;
                    }
                
                spool = false;
            }
            else
            {
                // Shrinking runs twice as fast as growing, about a quarter second from full, and
                // may land slightly below zero; drawAdd draws the flame only above zero. This
                // increment plus the one below makes the sprite advance about twice as fast while
                // the flame dies down.
                if (animLength > 0)
                {
                    animLength -= elapsed * 4;
                    stepTimer += elapsed;
                }
                loopSounding = false;

                // The off sound plays only if the engine ran past 60% of warm-up, e.g. over 0.6 s
                // with warmUpPeriod 1, so a shorter burst stops silently. spooled is zeroed just
                // after, so later idle frames can't queue it again, and endSoundPlaying is cleared
                // when spooling resumes.
                if (spooled > warmUpPeriod * 0.6 && !endSoundPlaying)
                {
                    parent.playSounds.Enqueue(end);
                    endSoundPlaying = true;
                }
                spooled = 0;
            }

            thrustScaler.Y = animLength / animCap;

            if (animLength > 0)
            {
                stepTimer += elapsed;
                // At 60 frames a second the timer passes 1/30 every second frame, giving about 30
                // sprite frames a second; the timer is zeroed rather than reduced, so leftover
                // time is dropped.
                if (stepTimer >= stepDuration)
                {
                    stepTimer = 0;
                    index++;
                    // Wraps the strip: with maxStep 19 the index runs 0 to 18, and frame 5 of a
                    // 50-wide strip starts at X = 250.
                    if (index == maxStep)
                    {
                        index = 0;
                    }
                    artSource.X = index * artSource.Width; 
                }
            }

            // Two-speed fade: above 0.25 the tint falls at 1 per second, then at 0.5 per second
            // down to 0, so a full boost takes 0.75 s to reach 0.25 and another 0.5 s to vanish.
            if (boostGlowValue > glowBoostMaintain)
            {
                boostGlowValue -= glowfadeRate2 * elapsed;
            }
            else
            {
                float interval = glowfadeRate * elapsed;
                // Snaps to 0 on the last step instead of going negative.
                if (boostGlowValue >= interval)
                {
                    boostGlowValue -= interval;
                }
                else
                {
                    boostGlowValue = 0;
                }
            }

            boostGlowValue = MathHelper.Clamp(boostGlowValue, 0, 1);
            // Only red changes: cyan (0, 255, 255) at tint 0 becomes white at 1, and a tint of
            // 0.25 gives R = 63.
            thrustColor.R = (byte)(boostGlowValue * 255);
            Matrix rotation = Matrix.CreateRotationZ(parent.rotationAngle);
            // World position of the nozzle: the offset is taken relative to the ship's art origin,
            // rotated by the ship's angle, then moved to the ship's position; at angle π/2 a
            // relative offset of (10, 0) becomes (0, 10).
            position = Vector2.Transform(offset - parent.artOrigin, rotation) + parent.position;

            if (chargeSpool)
            {
                // Speed that carries a point from the outer radius to the center in glowDuration
                // seconds.
                float moveBy = (glowRadius / glowDuration) * elapsed;
                for (int i = 0; i < glowPoints.Count; i++)
                {
                    Vector2 n = Vector2.Normalize(-glowPoints[i]) * moveBy;
                    glowPoints[i] += n;
                    // Points within 1 unit of the center are collected here and removed after the
                    // loop.
                    if (glowPoints[i].Length() < 1)
                    {
                        garbage.Add(glowPoints[i]);
                    }
                }
                foreach (Vector2 v in garbage)
                {
                    glowPoints.Remove(v);
                }
                garbage.Clear();
                // glowIntensity scales the spawn rate: at intensity 1 and a frequency of 1.8 a
                // point appears about every 1.8 s, while at about 167.7 the timer gains about 2.8
                // per 60th of a second, spawning one or two points per frame.
                glowSpawnTimer += elapsed * glowIntensity;
                while (glowSpawnTimer >= glowSpawnFreq)
                {
                    glowSpawnTimer -= glowSpawnFreq;
                    //What if?  We could spawn a glow iteration(?) at a random direction & distance.  Then slide it at the right speed.  lets try it . . .
                    float randomDirection = (float)(RANDOM.NextDouble() * MathHelper.TwoPi);
                    // Spawn distance lies between half and all of glowRadius, so a new point
                    // starts outside the 1-unit removal zone whenever glowRadius is at least 2.
                    float distance = glowRadius / 2 + (float)RANDOM.NextDouble() * (glowRadius / 2);

                    Vector2 addition;
                    // (sin θ, -cos θ) is already a unit vector; θ = 0 points along -Y, which is up
                    // on screen.
                    addition.X = (float)Math.Sin(randomDirection); //up down side side?
                    addition.Y = -(float)Math.Cos(randomDirection);
                    addition = Vector2.Normalize(addition) * distance;
                    glowPoints.Add(addition);
                }
                charging = true;
            }
            else
            {
                charging = false;
                // Leaving the charge state discards all points at once; glowSpawnTimer keeps its
                // remainder for the next charge.
                glowPoints.Clear();
            }

            chargeSpool = false;
        }

        public override void drawAdd(SpriteBatch batch)
        {
            //the glow serves as a cool transparent LAYER BEFORE the burn.
            Vector2 pos = position;
            // glowArt stays null when rendering is off or the size had no preset, and the glow is
            // skipped then.
            if (glowArt != null)
            {
                if (working || charging)
                {
                    // The glow shares the flame's tint and rotation and is drawn at 80% of the
                    // flame scale, before the points and flame so it sits beneath them.
                    batch.Draw(glowArt, pos, null, thrustColor, parent.rotationAngle + rotationOffset, glowOffset, thrustScale * 0.8f, SpriteEffects.None, 0);
                }
            }
            if (charging)
            {
                for (int i = 0; i < glowPoints.Count; i++)
                {
                    // Distance from the center as a fraction of glowRadius, capped at 1, sets size
                    // and opacity: a point at half radius is drawn at 1.5 times glowScale with
                    // alpha 220 - 210 * 0.5 = 115, and one at the rim at 1 times with alpha 10.
                    float modificationFactor = glowPoints[i].Length() / glowRadius;
                    modificationFactor = Math.Min(modificationFactor, 1);
                    float scaling = Math.Max(2 - modificationFactor, 1);
                    glowColor.A = (byte)(220 - (220 - 10) * modificationFactor);

                    batch.Draw(chargeArt, pos + glowPoints[i], null, glowColor, 1, glowOrigin, glowScale * scaling, SpriteEffects.None, 0);
                }
            }
            if (animLength > 0)
            {
                // The vector scale keeps the flame width at thrustScale and stretches it along the
                // sprite's Y axis by animLength / animCap, so a half-spooled flame is drawn half
                // as long.
                batch.Draw(thrustArt, pos, artSource, thrustColor, parent.rotationAngle + rotationOffset, thrustOffset, thrustScale * thrustScaler, SpriteEffects.None, 0);
            }
        }
    }
}
