/*
 * Turns numeric indices into configured animation objects and spawns particles from a ship's
 * emitters. getModAnim maps an index, and for some indices a rotation, to a freshly built
 * ModuleAnimation whose art comes from SCREEN_MANAGER.AnimSheets; an unlisted index, or a rotation
 * a branch does not handle, gives null. getSimpleAnim gets a SimplePointAnim through
 * takeSimpleAnim, which reuses a queued instance or creates one, and then overwrites its drawing
 * fields for the chosen index. emitParticles runs once per call over a ship's emitter array,
 * places each emitter in world space and, for two emitter types, adds particles to
 * PARTICLE.systems when that emitter's timer has passed a threshold. All three depend on the art
 * and particle arrays holding entries at the fixed indices used here.
 */
using CoOpSpRpG;
namespace CoOpSpRpG
{
    /// <summary>
    /// Static class with no fields of its own; the only shared state it touches is
    /// SimplePointAnim.buffer, the SCREEN_MANAGER art arrays, PARTICLE.systems and the ship passed
    /// to emitParticles.
    /// </summary>
    public static class ANIMBAG
    {
        /// <summary>
        /// Builds a new module animation on every call; nothing is cached or pooled here. index
        /// picks the kind of animation. rotation is passed to most constructors and, for indices 3,
        /// 6 and 7, also picks a hard-coded anchor vector. bBox feeds either the constructor or an
        /// anchor computed from its size, and mod is attached only for indices 15, 22 to 25, 31 and
        /// 32. A caller must handle null, which comes back for any index outside 1 to 32 and for
        /// some rotations.
        /// </summary>
        public static ModuleAnimation getModAnim(uint index, byte rotation, Microsoft.Xna.Framework.Rectangle bBox, CoOpSpRpG.Module mod)
        {
            switch (index)
            {
                // Door animation on sheet 0 with a 64 by 16 source frame; a stepDuration of 0.0333
                // s is about one step every 1/30 s.
                case 1:
                    return new ModDoorAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 16))
                    {
                        art = SCREEN_MANAGER.AnimSheets[0],
                        maxStep = 6,
                        stepDuration = 0.0333f
                    };
                // Airlock door on sheet 1 with a 48 by 64 frame and 10 steps; 1/55 s works out to
                // about 0.018 s per step, faster than case 1.
                case 2:
                    return new ModDoorAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 48, 64))
                    {
                        art = SCREEN_MANAGER.AnimSheets[1],
                        maxStep = 10,
                        stepDuration = (1.0f / 55),
                        isAirlock = true
                    };
                // Only rotations 0 and 1 are handled here. Any other rotation, such as 2 or 3,
                // leaves the inner switch, reaches the break below and ends at the final return
                // null.
                case 3:
                    switch (rotation)
                    {
                        // Rotation 0 anchors the 32 by 32 frame at (32, 16); rotation 1 below uses
                        // (0, 16), so the two differ only in x.
                        case 0:
                                return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 32, 32), bBox, new Microsoft.Xna.Framework.Vector2(32f, 16f), 0f)
                                {
                                    art = SCREEN_MANAGER.AnimSheets[2],
                                    maxStep = 10,
                                    stepDuration = 1.0f / 30,
                                    wayUnder = true
                            };
                        case 1:
                                return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 32, 32), bBox, new Microsoft.Xna.Framework.Vector2(0f, 16f), 0f)
                                {
                                    art = SCREEN_MANAGER.AnimSheets[2],
                                    maxStep = 10,
                                    stepDuration = 1.0f / 30,
                                    wayUnder = true
                                };
                        }
                    // Reached only by rotations other than 0 and 1, so the method returns null for
                    // them.
                    break;
                // Capacitor animations take only the rotation and a sheet; cases 4 and 5 differ
                // only in using sheet 4 or sheet 5, and neither gets bBox.
                case 4:
                    return new CapacitorAnim(rotation, SCREEN_MANAGER.AnimSheets[4]);
                case 5:
                    return new CapacitorAnim(rotation, SCREEN_MANAGER.AnimSheets[5]);
                // Four rotations, each with its own anchor for the same 30 by 11 frame on sheet 7,
                // 6 steps of 1/15 s and under set. A rotation above 3 falls through to the break
                // and the method returns null.
                case 6:
                    switch (rotation)
                    {
                        case 0:
                            return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 30, 11), bBox, new Microsoft.Xna.Framework.Vector2(48f, 12f), 0f)
                            {
                                art = SCREEN_MANAGER.AnimSheets[7],
                                maxStep = 6,
                                stepDuration = 1.0f / 15,
                                under = true
                            };
                        case 1:
                            return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 30, 11), bBox, new Microsoft.Xna.Framework.Vector2(62f, 225f), 0f)
                            {
                                art = SCREEN_MANAGER.AnimSheets[7],
                                maxStep = 6,
                                stepDuration = 1.0f / 15,
                                under = true
                            };
                        case 2:
                            return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 30, 11), bBox, new Microsoft.Xna.Framework.Vector2(113f, 94f), 0f)
                            {
                                art = SCREEN_MANAGER.AnimSheets[7],
                                maxStep = 6,
                                stepDuration = 1.0f / 15,
                                under = true
                            };
                        case 3:
                            return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 30, 11), bBox, new Microsoft.Xna.Framework.Vector2(-9f, 225f), 0f)
                            {
                                art = SCREEN_MANAGER.AnimSheets[7],
                                maxStep = 6,
                                stepDuration = 1.0f / 15,
                                under = true
                            };
                    }
                    // Reached only for rotations outside 0 to 3, giving null.
                    break;
                case 7:
                    // Same art as case 6, but tilted by -π/4 rad, or -45°.
                    // Each rotation again has its own anchor.
                    switch (rotation)
                    {
                        // The anchor vectors here are unrelated to those in case 6 and include
                        // negative coordinates, such as -106 in x for rotation 0, so each one must
                        // be kept with its own rotation.
                        case 0:
                            return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 30, 11), bBox, new Microsoft.Xna.Framework.Vector2(-106f, 54f), -Microsoft.Xna.Framework.MathHelper.PiOver4)
                            {
                                art = SCREEN_MANAGER.AnimSheets[7],
                                maxStep = 6,
                                stepDuration = 1.0f / 15,
                                under = true
                            };
                        case 1:
                            return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 30, 11), bBox, new Microsoft.Xna.Framework.Vector2(245f, 40f), -Microsoft.Xna.Framework.MathHelper.PiOver4)
                            {
                                art = SCREEN_MANAGER.AnimSheets[7],
                                maxStep = 6,
                                stepDuration = 1.0f / 15,
                                under = true
                            };
                        case 2:
                            return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 30, 11), bBox, new Microsoft.Xna.Framework.Vector2(-6f, 245f), -Microsoft.Xna.Framework.MathHelper.PiOver4)
                            {
                                art = SCREEN_MANAGER.AnimSheets[7],
                                maxStep = 6,
                                stepDuration = 1.0f / 15,
                                under = true
                            };
                        case 3:
                            return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 30, 11), bBox, new Microsoft.Xna.Framework.Vector2(48f, 234f), -Microsoft.Xna.Framework.MathHelper.PiOver4)
                            {
                                art = SCREEN_MANAGER.AnimSheets[7],
                                maxStep = 6,
                                stepDuration = 1.0f / 15,
                                under = true
                            };
                    }
                    // As in case 6, a rotation outside 0 to 3 ends here and the method returns
                    // null.
                    break;
                // Cases 8, 9 and 17 build the same MissileTubeAnim type and differ only in the
                // flags passed: false, true, and true with a second true.
                case 8:
                    return new MissileTubeAnim(rotation, false);
                case 9:
                    return new MissileTubeAnim(rotation, true);
                // Takes only the rotation; bBox and mod are not passed.
                case 10:
                    return new MissileMagazineAnim(rotation);
                // Anchors the 224 by 160 frame at the centre of bBox using integer division, so a
                // 101 by 75 box gives (50, 37). maxStep is the sheet height divided by 160 in
                // integer arithmetic: a 1600 px sheet gives 10 and a 1700 px sheet also gives 10,
                // dropping the partial frame. interloopDelay of 3 s is set alongside additive
                // drawing.
                case 11:
                    return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 224, 160), bBox, new Microsoft.Xna.Framework.Vector2(bBox.Width / 2, bBox.Height / 2), 0f)
                    {
                        art = SCREEN_MANAGER.AnimSheets[17],
                        maxStep = SCREEN_MANAGER.AnimSheets[17].Height / 160,
                        stepDuration = 1.0f / 30,
                        under = false,
                        additive = true,
                        interloopDelay = 3f
                    };
                // Uses a 160 by 256 frame anchored 48 px left of the bBox centre: a 200 by 300 box
                // gives (52, 150). The sheet is described as 4 columns of 160 by 256 cells,
                // matching the source rectangle, with a fixed 52 steps rather than one computed
                // from the sheet size as in case 11.
                case 12:
                    return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 160, 256), bBox, new Microsoft.Xna.Framework.Vector2(bBox.Width / 2 - 48, bBox.Height / 2), 0f)
                    {
                        art = SCREEN_MANAGER.AnimSheets[18],
                        maxStep = 52,
                        stepDuration = 1.0f / 30,
                        under = false,
                        additive = true,
                        interloopDelay = 2f,
                        animColumns = 4,
                        animHeight = 256,
                        animWidth = 160
                    };
                case 13:
                    // Same as case 11, but turned by π/2 rad, or 90°.
                    return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 224, 160), bBox, new Microsoft.Xna.Framework.Vector2(bBox.Width / 2, bBox.Height / 2), Microsoft.Xna.Framework.MathHelper.PiOver2)
                    {
                        art = SCREEN_MANAGER.AnimSheets[17],
                        maxStep = SCREEN_MANAGER.AnimSheets[17].Height / 160,
                        stepDuration = 1.0f / 30,
                        under = false,
                        additive = true,
                        interloopDelay = 3f
                    };
                // Same sheet and timing as case 12 but rotated by π/2 and anchored only 16 px left
                // of centre instead of 48, so the 200 by 300 box from case 12 gives (84, 150).
                case 14:
                    return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 160, 256), bBox, new Microsoft.Xna.Framework.Vector2(bBox.Width / 2 - 16, bBox.Height / 2), Microsoft.Xna.Framework.MathHelper.PiOver2)
                    {
                        art = SCREEN_MANAGER.AnimSheets[18],
                        maxStep = 52,
                        stepDuration = 1.0f / 30,
                        under = false,
                        additive = true,
                        interloopDelay = 2f,
                        animColumns = 4,
                        animHeight = 256,
                        animWidth = 160
                    };
                // The constructor gets rotation and bBox; the module is attached through the
                // initializer, which runs right after the constructor, so the constructor itself
                // cannot see mod.
                case 15:
                    return new RosenBridgeModuleAnim(rotation, bBox)
                    {
                        mod = mod
                    };
                // Cases 16, 26, 27 and 28 build from bBox alone and ignore the rotation argument.
                case 16:
                    return new LogisticsRoomAnim(bBox);
                // Same type as cases 8 and 9, with a third true flag.
                case 17:
                    return new MissileTubeAnim(rotation, true, true);
                // Anchors the 320 by 160 frame at one tenth of the box width and half its height:
                // a 200 by 80 box gives (20, 40). The sheet is described as 2 columns of 320 by
                // 160 cells with 36 steps, and interloopDelay of 0 s is set here where cases 11 to
                // 14 use 2 or 3 s.
                case 18:
                    return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 320, 160), bBox, new Microsoft.Xna.Framework.Vector2(bBox.Width / 10, bBox.Height / 2), 0f)
                    {
                        art = SCREEN_MANAGER.AnimSheets[35],
                        maxStep = 36,
                        stepDuration = 1.0f / 30,
                        under = false,
                        additive = true,
                        interloopDelay = 0f,
                        animColumns = 2,
                        animHeight = 160,
                        animWidth = 320
                    };
                // Same as case 18 but rotated by π/2; the anchor is computed the same way.
                case 19:
                    return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 320, 160), bBox, new Microsoft.Xna.Framework.Vector2(bBox.Width / 10, bBox.Height / 2), Microsoft.Xna.Framework.MathHelper.PiOver2)
                    {
                        art = SCREEN_MANAGER.AnimSheets[35],
                        maxStep = 36,
                        stepDuration = 1.0f / 30,
                        under = false,
                        additive = true,
                        interloopDelay = 0f,
                        animColumns = 2,
                        animHeight = 160,
                        animWidth = 320
                    };
                // Square 58 by 58 frames anchored at the bBox centre, with 59 steps laid out over
                // 10 columns, so the sheet is described as at least 6 rows deep for 59 cells.
                case 20:
                    return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 58, 58), bBox, new Microsoft.Xna.Framework.Vector2(bBox.Width / 2, bBox.Height / 2), 0f)
                    {
                        art = SCREEN_MANAGER.AnimSheets[36],
                        maxStep = 59,
                        stepDuration = 1.0f / 30,
                        under = false,
                        additive = true,
                        interloopDelay = 0f,
                        animColumns = 10,
                        animHeight = 58,
                        animWidth = 58
                    };
                // Same as case 20 but rotated by π/2.
                case 21:
                    return new GenericIdleModAnim(rotation, new Microsoft.Xna.Framework.Rectangle(0, 0, 58, 58), bBox, new Microsoft.Xna.Framework.Vector2(bBox.Width / 2, bBox.Height / 2), Microsoft.Xna.Framework.MathHelper.PiOver2)
                    {
                        art = SCREEN_MANAGER.AnimSheets[36],
                        maxStep = 59,
                        stepDuration = 1.0f / 30,
                        under = false,
                        additive = true,
                        interloopDelay = 0f,
                        animColumns = 10,
                        animHeight = 58,
                        animWidth = 58
                    };
                // Cases 22 to 25 follow the case 15 pattern: rotation and bBox go to the
                // constructor and mod is set after it.
                case 22:
                    return new HadronConvertorModuleAnim(rotation, bBox)
                    {
                        mod = mod
                    };
                case 23:
                    return new DistortModuleAnim(rotation, bBox)
                    {
                        mod = mod
                    };
                case 24:
                    return new ArtifactRoomModuleAnim(rotation, bBox)
                    {
                        mod = mod
                    };
                case 25:
                    return new IonBeamControllerAnim(rotation, bBox)
                    {
                        mod = mod
                    };
                // Builds from bBox alone; rotation is not used.
                case 26:
                    return new CloningRoomAnim(bBox);
                case 27:
                    return new AnchorMiningAnim(bBox);
                case 28:
                    return new AnchorSiegeAnim(bBox);
                // Cases 29 and 30 take rotation and bBox but no mod.
                case 29:
                    return new Magrail1Anim(rotation, bBox);
                case 30:
                    return new Magrail2Anim(rotation, bBox);
                // The cast throws InvalidCastException if mod is a module of another type; a null
                // mod casts to null without throwing.
                case 31:
                    return new GoliathHeavyFighterBays(bBox)
                    {
                        mod = (DroneLauncher)mod
                    };
                // Same cast rule as case 31: mod must be a DroneLauncher or null.
                case 32:
                    return new GoliathWebFighterBays(bBox)
                    {
                        mod = (DroneLauncher)mod
                    };
            }
            // Reached by any index without a case and by the unhandled rotations of cases 3, 6 and
            // 7.
            return null;
        }

        /// <summary>
        /// Hands out a SimplePointAnim from the shared SimplePointAnim.buffer queue when it holds
        /// any, oldest first, or else creates one. A reused instance gets reset() and a new one
        /// gets visible set to true; neither path sets any art or timing, which is left to
        /// getSimpleAnim.
        /// </summary>
        private static SimplePointAnim takeSimpleAnim()
        {
            SimplePointAnim anim;
            // An empty queue falls through to creating a new instance, so this never returns null.
            if (SimplePointAnim.buffer.Count > 0)
            {
                anim = SimplePointAnim.buffer.Dequeue();
                anim.reset();
            }
            else
            {
                anim = new SimplePointAnim();
                anim.visible = true;
            }
            return anim;
        }

        /// <summary>
        /// Every listed case takes exactly one instance from takeSimpleAnim and assigns its art,
        /// source frame, origin and look for that index. A field a case does not assign keeps
        /// whatever the instance had after reset() or construction; cases 5 to 8, 14 and 21 never
        /// set glow fields, and case 15 sets no durations. The default branch returns null before
        /// taking an instance, so an unknown index removes nothing from the pool.
        /// </summary>
        public static SimplePointAnim getSimpleAnim(uint index)
        {
            switch (index)
            {
                // Flash on sheet 3 with a 32 by 32 frame and origin (16, 32), the bottom centre of
                // that frame. If RANDOM.Next(6) returns 0 to 5, the source y is 0, 32, 64, 96, 128
                // or 160, picking one of six rows at random. stepDuration and totalDuration are
                // both 0.055 s, and fade -1 is set with fadeAlpha and initAlpha at the full 255.
                case 1:
                    SimplePointAnim SPA = takeSimpleAnim();
                    SPA.art = SCREEN_MANAGER.AnimSheets[3];
                    SPA.origin = new Microsoft.Xna.Framework.Vector2(16, 32);
                    SPA.artSource = new Microsoft.Xna.Framework.Rectangle(0, 32 * RANDOM.Next(6), 32, 32);
                    SPA.maxStep = 0;
                    SPA.stepDuration = 0.055f;
                    SPA.totalDuration = 0.055f;
                    SPA.additive = true;
                    SPA.drawColor = Microsoft.Xna.Framework.Color.White;
                    SPA.size = 0.4f;

                    // Glow settings for case 1: relevance 1, glow vector (1, 80), intensity 1 and
                    // a warm (255, 248, 190) colour shared by several other cases.
                    SPA.glowRelevance = 1;
                    SPA.glow = new Microsoft.Xna.Framework.Vector2(1, 80f);
                    SPA.fade = -1;
                    SPA.fadeAlpha = 255;
                    SPA.initAlpha = 255;
                    SPA.glowIntense = 1f;
                    SPA.glowFade = true;
                    SPA.glowColor = new Microsoft.Xna.Framework.Color(255, 248, 190);

                    return SPA;
                // Same as case 1 apart from size 0.6, glowRelevance 2 and a glow vector of (1,
                // 100).
                case 2:
                    SimplePointAnim SPA2 = takeSimpleAnim();
                    SPA2.art = SCREEN_MANAGER.AnimSheets[3];
                    SPA2.origin = new Microsoft.Xna.Framework.Vector2(16, 32);
                    SPA2.artSource = new Microsoft.Xna.Framework.Rectangle(0, 32 * RANDOM.Next(6), 32, 32);
                    SPA2.maxStep = 0;
                    SPA2.stepDuration = 0.055f;
                    SPA2.totalDuration = 0.055f;
                    SPA2.additive = true;
                    SPA2.drawColor = Microsoft.Xna.Framework.Color.White;
                    SPA2.size = 0.6f;

                    SPA2.glowRelevance = 2;
                    SPA2.glow = new Microsoft.Xna.Framework.Vector2(1, 100f);
                    SPA2.fade = -1;
                    SPA2.fadeAlpha = 255;
                    SPA2.initAlpha = 255;
                    SPA2.glowIntense = 1f;
                    SPA2.glowFade = true;
                    SPA2.glowColor = new Microsoft.Xna.Framework.Color(255, 248, 190);

                    return SPA2;
                // Same recipe as case 1 at size 0.8, with glow vector (1.2, 120) and glowIntense
                // 1.2.
                case 3:
                    SimplePointAnim SPA3 = takeSimpleAnim();
                    SPA3.art = SCREEN_MANAGER.AnimSheets[3];
                    SPA3.origin = new Microsoft.Xna.Framework.Vector2(16, 32);
                    SPA3.artSource = new Microsoft.Xna.Framework.Rectangle(0, 32 * RANDOM.Next(6), 32, 32);
                    SPA3.maxStep = 0;
                    SPA3.stepDuration = 0.055f;
                    SPA3.totalDuration = 0.055f;
                    SPA3.additive = true;
                    SPA3.drawColor = Microsoft.Xna.Framework.Color.White;
                    SPA3.size = 0.8f;

                    SPA3.glowRelevance = 2;
                    SPA3.glow = new Microsoft.Xna.Framework.Vector2(1.2f, 120f);
                    SPA3.fade = -1;
                    SPA3.fadeAlpha = 255;
                    SPA3.initAlpha = 255;
                    SPA3.glowIntense = 1.2f;
                    SPA3.glowFade = true;
                    SPA3.glowColor = new Microsoft.Xna.Framework.Color(255, 248, 190);

                    return SPA3;
                // Smaller form of case 1: size 0.2, glowRelevance 0.5, glow vector (0.8, 50) and
                // glowIntense 0.8.
                case 4:
                    SimplePointAnim SPA4 = takeSimpleAnim();
                    SPA4.art = SCREEN_MANAGER.AnimSheets[3];
                    SPA4.origin = new Microsoft.Xna.Framework.Vector2(16, 32);
                    SPA4.artSource = new Microsoft.Xna.Framework.Rectangle(0, 32 * RANDOM.Next(6), 32, 32);
                    SPA4.maxStep = 0;
                    SPA4.stepDuration = 0.055f;
                    SPA4.totalDuration = 0.055f;
                    SPA4.additive = true;
                    SPA4.drawColor = Microsoft.Xna.Framework.Color.White;
                    SPA4.size = 0.2f;

                    SPA4.glowRelevance = 0.5f;
                    SPA4.glow = new Microsoft.Xna.Framework.Vector2(0.8f, 50f);
                    SPA4.fade = -1;
                    SPA4.fadeAlpha = 255;
                    SPA4.initAlpha = 255;
                    SPA4.glowIntense = 0.8f;
                    SPA4.glowFade = true;
                    SPA4.glowColor = new Microsoft.Xna.Framework.Color(255, 248, 190);

                    return SPA4;
                // Uses GameArt[12] with a 1 by 3 source rectangle and origin (0.5, 1.5), its exact
                // centre, so it turns about its middle. stepDuration is 5 s and no totalDuration
                // or fade is assigned here. Drawing is not additive, unlike the flash cases.
                case 5:
                    SimplePointAnim SPA5 = takeSimpleAnim();
                    SPA5.art = SCREEN_MANAGER.GameArt[12];
                    SPA5.origin = new Microsoft.Xna.Framework.Vector2(0.5f, 1.5f);
                    SPA5.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 1, 3);
                    SPA5.maxStep = 0;
                    SPA5.stepDuration = 5f;
                    SPA5.additive = false;
                    SPA5.drawColor = Microsoft.Xna.Framework.Color.White;
                    SPA5.size = 0.25f;

                    // If NextDouble returns a value in [0, 1), this gives a spin rate in [-6, 6):
                    // 0.25 gives 3 - 6 = -3, and 0.75 gives 9 - 6 = 3.
                    SPA5.rotationVelocity = (float)(RANDOM.NextDouble() * 12d - 6f);

                    return SPA5;
                // Same as case 5 at size 0.45, with its own random spin.
                case 6:
                    SimplePointAnim SPA6 = takeSimpleAnim();
                    SPA6.art = SCREEN_MANAGER.GameArt[12];
                    SPA6.origin = new Microsoft.Xna.Framework.Vector2(0.5f, 1.5f);
                    SPA6.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 1, 3);
                    SPA6.maxStep = 0;
                    SPA6.stepDuration = 5f;
                    SPA6.additive = false;
                    SPA6.drawColor = Microsoft.Xna.Framework.Color.White;
                    SPA6.size = 0.45f;

                    SPA6.rotationVelocity = (float)(RANDOM.NextDouble() * 12d - 6f);

                    return SPA6;
                // Same as case 5 at size 0.6.
                case 7:
                    SimplePointAnim SPA7 = takeSimpleAnim();
                    SPA7.art = SCREEN_MANAGER.GameArt[12];
                    SPA7.origin = new Microsoft.Xna.Framework.Vector2(0.5f, 1.5f);
                    SPA7.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 1, 3);
                    SPA7.maxStep = 0;
                    SPA7.stepDuration = 5f;
                    SPA7.additive = false;
                    SPA7.drawColor = Microsoft.Xna.Framework.Color.White;
                    SPA7.size = 0.6f;

                    SPA7.rotationVelocity = (float)(RANDOM.NextDouble() * 12d - 6f);

                    return SPA7;
                // Same as case 5 at size 0.8.
                case 8:
                    SimplePointAnim SPA8 = takeSimpleAnim();
                    SPA8.art = SCREEN_MANAGER.GameArt[12];
                    SPA8.origin = new Microsoft.Xna.Framework.Vector2(0.5f, 1.5f);
                    SPA8.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 1, 3);
                    SPA8.maxStep = 0;
                    SPA8.stepDuration = 5f;
                    SPA8.additive = false;
                    SPA8.drawColor = Microsoft.Xna.Framework.Color.White;
                    SPA8.size = 0.8f;

                    SPA8.rotationVelocity = (float)(RANDOM.NextDouble() * 12d - 6f);

                    return SPA8;
                // Uses sheet 6 with a 64 by 64 frame centred at (32, 32). The draw colour alpha of
                // 204 matches fadeAlpha and initAlpha, and this case sets no glow fields.
                case 9:
                    SimplePointAnim SPA9 = takeSimpleAnim();
                    SPA9.art = SCREEN_MANAGER.AnimSheets[6];
                    SPA9.origin = new Microsoft.Xna.Framework.Vector2(32, 32);
                    SPA9.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 64);
                    SPA9.maxStep = 0;
                    SPA9.stepDuration = 0.68f;
                    SPA9.totalDuration = 0.68f;
                    SPA9.additive = true;
                    SPA9.drawColor = new Microsoft.Xna.Framework.Color(247, 195, 77, 204);
                    SPA9.size = 0.15f;

                    SPA9.fade = -1;
                    SPA9.fadeAlpha = 204;
                    SPA9.initAlpha = 204;
                    return SPA9;
                // Like case 9 at size 0.3 and alpha 224 in all three places, and it adds a faint
                // glow: intensity 0.2, glow vector (0.2, 260).
                case 10:
                    SimplePointAnim SPA10 = takeSimpleAnim();
                    SPA10.art = SCREEN_MANAGER.AnimSheets[6];
                    SPA10.origin = new Microsoft.Xna.Framework.Vector2(32, 32);
                    SPA10.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 64);
                    SPA10.maxStep = 0;
                    SPA10.stepDuration = 0.68f;
                    SPA10.totalDuration = 0.68f;
                    SPA10.additive = true;
                    SPA10.drawColor = new Microsoft.Xna.Framework.Color(247, 195, 77, 224);
                    SPA10.size = 0.3f;

                    SPA10.fade = -1;
                    SPA10.fadeAlpha = 224;
                    SPA10.initAlpha = 224;

                    SPA10.glowRelevance = 1;
                    SPA10.glow = new Microsoft.Xna.Framework.Vector2(0.2f, 260f);
                    SPA10.glowIntense = 0.2f;
                    SPA10.glowFade = true;
                    SPA10.glowColor = new Microsoft.Xna.Framework.Color(255, 248, 190);
                    return SPA10;
                // Like case 10 at size 0.375, with glow vector (0.3, 280) and intensity 0.3.
                case 11:
                    SimplePointAnim SPA11 = takeSimpleAnim();
                    SPA11.art = SCREEN_MANAGER.AnimSheets[6];
                    SPA11.origin = new Microsoft.Xna.Framework.Vector2(32, 32);
                    SPA11.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 64);
                    SPA11.maxStep = 0;
                    SPA11.stepDuration = 0.68f;
                    SPA11.totalDuration = 0.68f;
                    SPA11.additive = true;
                    SPA11.drawColor = new Microsoft.Xna.Framework.Color(247, 195, 77, 224);
                    SPA11.size = 0.375f;

                    SPA11.fade = -1;
                    SPA11.fadeAlpha = 224;
                    SPA11.initAlpha = 224;

                    SPA11.glowRelevance = 1;
                    SPA11.glow = new Microsoft.Xna.Framework.Vector2(0.3f, 280f);
                    SPA11.glowIntense = 0.3f;
                    SPA11.glowFade = true;
                    SPA11.glowColor = new Microsoft.Xna.Framework.Color(255, 248, 190);
                    return SPA11;
                // Like case 10 at size 0.625 with alpha 244 and glow vector (0.4, 300), intensity
                // 0.4.
                case 12:
                    SimplePointAnim SPA12 = takeSimpleAnim();
                    SPA12.art = SCREEN_MANAGER.AnimSheets[6];
                    SPA12.origin = new Microsoft.Xna.Framework.Vector2(32, 32);
                    SPA12.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 64);
                    SPA12.maxStep = 0;
                    SPA12.stepDuration = 0.68f;
                    SPA12.totalDuration = 0.68f;
                    SPA12.additive = true;
                    SPA12.drawColor = new Microsoft.Xna.Framework.Color(247, 195, 77, 244);
                    SPA12.size = 0.625f;

                    SPA12.fade = -1;
                    SPA12.fadeAlpha = 244;
                    SPA12.initAlpha = 244;

                    SPA12.glowRelevance = 1;
                    SPA12.glow = new Microsoft.Xna.Framework.Vector2(0.4f, 300f);
                    SPA12.glowIntense = 0.4f;
                    SPA12.glowFade = true;
                    SPA12.glowColor = new Microsoft.Xna.Framework.Color(255, 248, 190);
                    return SPA12;
                // Only this case sets a nonzero maxStep with several steps on sheet 11: 13 steps
                // of 0.02 s with a 24 by 52 frame anchored at (12, 52), its bottom centre.
                // totalDuration is 0.29 s. glowRelevance 4 and glowIntense 2.9 are the highest
                // values in this method, and no fade fields are assigned.
                case 13:
                    SimplePointAnim SPA13 = takeSimpleAnim();
                    SPA13.art = SCREEN_MANAGER.AnimSheets[11];
                    SPA13.origin = new Microsoft.Xna.Framework.Vector2(12, 52);
                    SPA13.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 24, 52);
                    SPA13.maxStep = 13;
                    SPA13.stepDuration = 0.02f;
                    SPA13.totalDuration = 0.29f;
                    SPA13.additive = true;
                    SPA13.drawColor = Microsoft.Xna.Framework.Color.White;
                    SPA13.size = 1;

                    SPA13.glowRelevance = 4;
                    SPA13.glow = new Microsoft.Xna.Framework.Vector2(1.9f, 360f);
                    SPA13.glowIntense = 2.9f;
                    SPA13.glowFade = true;
                    SPA13.glowColor = new Microsoft.Xna.Framework.Color(255, 248, 190);
                    return SPA13;
                // Uses GameArt[8] with a 16 by 32 frame centred at (8, 16) and maxStep 1. If
                // NextDouble returns [0, 1), size falls in [0.5, 1.0): 0.4 gives 0.7.
                case 14:
                    SimplePointAnim SPA14 = takeSimpleAnim();
                    SPA14.art = SCREEN_MANAGER.GameArt[8];
                    SPA14.origin = new Microsoft.Xna.Framework.Vector2(8, 16);
                    SPA14.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 16, 32);
                    SPA14.maxStep = 1;
                    SPA14.stepDuration = 0.68f;
                    SPA14.totalDuration = 0.68f;
                    SPA14.additive = true;
                    SPA14.drawColor = new Microsoft.Xna.Framework.Color(255, 220, 120, 204);
                    SPA14.size = (float)RANDOM.NextDouble() * 0.5f + 0.5f;

                    SPA14.fade = -1;
                    SPA14.fadeAlpha = 204;
                    SPA14.initAlpha = 204;

                    // Each velocity component is NextDouble × 60 - 30, so within [-30, 30) under
                    // the same assumption: 0.75 gives 15 and 0.25 gives -15, drawn separately for
                    // x and y.
                    SPA14.velocity = new Microsoft.Xna.Framework.Vector2((float)RANDOM.NextDouble() * 60f - 30f, (float)RANDOM.NextDouble() * 60f - 30f);
                    return SPA14;
                // Takes its frame size from GameArt[70] itself: a 64 by 48 texture gives origin
                // (32, 24), with integer division before the float conversion, so a 65 px width
                // still gives 32. maxStep is -1 and no durations are assigned; the spin is a fixed
                // 3.2 rather than random.
                case 15:
                    SimplePointAnim SPA15 = takeSimpleAnim();
                    SPA15.art = SCREEN_MANAGER.GameArt[70];
                    SPA15.origin = new Microsoft.Xna.Framework.Vector2(SPA15.art.Width / 2, SPA15.art.Height / 2);
                    SPA15.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, SPA15.art.Width, SPA15.art.Height);
                    SPA15.maxStep = -1;
                    SPA15.additive = true;
                    SPA15.drawColor = Microsoft.Xna.Framework.Color.White;
                    SPA15.size = 0.1f;

                    SPA15.rotationVelocity = 3.2f;
                    return SPA15;
                // Green version of the case 1 flash at size 0.8, lasting 0.077 s. glowColor is
                // copied from drawColor; Color is a struct, so later changes to drawColor do not
                // change glowColor.
                case 16:
                    SimplePointAnim SPA16 = takeSimpleAnim();
                    SPA16.art = SCREEN_MANAGER.AnimSheets[3];
                    SPA16.origin = new Microsoft.Xna.Framework.Vector2(16, 32);
                    SPA16.artSource = new Microsoft.Xna.Framework.Rectangle(0, 32 * RANDOM.Next(6), 32, 32);
                    SPA16.maxStep = 0;
                    SPA16.stepDuration = 0.077f;
                    SPA16.totalDuration = 0.077f;
                    SPA16.additive = true;
                    SPA16.drawColor = new Microsoft.Xna.Framework.Color(169, 251, 185);
                    SPA16.size = 0.8f;

                    SPA16.glowRelevance = 2f;
                    SPA16.glow = new Microsoft.Xna.Framework.Vector2(1.3f, 130f);
                    SPA16.fade = -1;
                    SPA16.fadeAlpha = 255;
                    SPA16.initAlpha = 255;
                    SPA16.glowIntense = 1.3f;
                    SPA16.glowFade = true;
                    SPA16.glowColor = SPA16.drawColor;

                    return SPA16;
                // Like case 16 at size 0.9, 0.088 s and glow vector (1.5, 140).
                case 17:
                    SimplePointAnim SPA17 = takeSimpleAnim();
                    SPA17.art = SCREEN_MANAGER.AnimSheets[3];
                    SPA17.origin = new Microsoft.Xna.Framework.Vector2(16, 32);
                    SPA17.artSource = new Microsoft.Xna.Framework.Rectangle(0, 32 * RANDOM.Next(6), 32, 32);
                    SPA17.maxStep = 0;
                    SPA17.stepDuration = 0.088f;
                    SPA17.totalDuration = 0.088f;
                    SPA17.additive = true;
                    SPA17.drawColor = new Microsoft.Xna.Framework.Color(169, 251, 185);
                    SPA17.size = 0.9f;

                    SPA17.glowRelevance = 2f;
                    SPA17.glow = new Microsoft.Xna.Framework.Vector2(1.5f, 140f);
                    SPA17.fade = -1;
                    SPA17.fadeAlpha = 255;
                    SPA17.initAlpha = 255;
                    SPA17.glowIntense = 1.5f;
                    SPA17.glowFade = true;
                    SPA17.glowColor = SPA17.drawColor;

                    return SPA17;
                // Like case 16 at size 1.2, 0.1 s, glowRelevance 3 and glowIntense 1.8.
                case 18:
                    SimplePointAnim SPA18 = takeSimpleAnim();
                    SPA18.art = SCREEN_MANAGER.AnimSheets[3];
                    SPA18.origin = new Microsoft.Xna.Framework.Vector2(16, 32);
                    SPA18.artSource = new Microsoft.Xna.Framework.Rectangle(0, 32 * RANDOM.Next(6), 32, 32);
                    SPA18.maxStep = 0;
                    SPA18.stepDuration = 0.100f;
                    SPA18.totalDuration = 0.100f;
                    SPA18.additive = true;
                    SPA18.drawColor = new Microsoft.Xna.Framework.Color(169, 251, 185);
                    SPA18.size = 1.2f;

                    SPA18.glowRelevance = 3f;
                    SPA18.glow = new Microsoft.Xna.Framework.Vector2(1.5f, 150f);
                    SPA18.fade = -1;
                    SPA18.fadeAlpha = 255;
                    SPA18.initAlpha = 255;
                    SPA18.glowIntense = 1.8f;
                    SPA18.glowFade = true;
                    SPA18.glowColor = SPA18.drawColor;

                    return SPA18;
                // Smallest of the sheet 3 flashes at size 0.16, with glow vector (0.75, 40) and
                // intensity 0.8.
                case 19:
                    SimplePointAnim SPA19 = takeSimpleAnim();
                    SPA19.art = SCREEN_MANAGER.AnimSheets[3];
                    SPA19.origin = new Microsoft.Xna.Framework.Vector2(16, 32);
                    SPA19.artSource = new Microsoft.Xna.Framework.Rectangle(0, 32 * RANDOM.Next(6), 32, 32);
                    SPA19.maxStep = 0;
                    SPA19.stepDuration = 0.055f;
                    SPA19.totalDuration = 0.055f;
                    SPA19.additive = true;
                    SPA19.drawColor = Microsoft.Xna.Framework.Color.White;
                    SPA19.size = 0.16f;

                    SPA19.glowRelevance = 0.5f;
                    SPA19.glow = new Microsoft.Xna.Framework.Vector2(0.75f, 40f);
                    SPA19.fade = -1;
                    SPA19.fadeAlpha = 255;
                    SPA19.initAlpha = 255;
                    SPA19.glowIntense = 0.8f;
                    SPA19.glowFade = true;
                    SPA19.glowColor = new Microsoft.Xna.Framework.Color(255, 248, 190);

                    return SPA19;
                // Like case 12 but lasting 0.78 s instead of 0.68 s, at size 0.825 and glowIntense
                // 0.5.
                case 20:
                    SimplePointAnim SPA20 = takeSimpleAnim();
                    SPA20.art = SCREEN_MANAGER.AnimSheets[6];
                    SPA20.origin = new Microsoft.Xna.Framework.Vector2(32, 32);
                    SPA20.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 64);
                    SPA20.maxStep = 0;
                    SPA20.stepDuration = 0.78f;
                    SPA20.totalDuration = 0.78f;
                    SPA20.additive = true;
                    SPA20.drawColor = new Microsoft.Xna.Framework.Color(247, 195, 77, 244);
                    SPA20.size = 0.825f;

                    SPA20.fade = -1;
                    SPA20.fadeAlpha = 244;
                    SPA20.initAlpha = 244;

                    SPA20.glowRelevance = 1;
                    SPA20.glow = new Microsoft.Xna.Framework.Vector2(0.4f, 300f);
                    SPA20.glowIntense = 0.5f;
                    SPA20.glowFade = true;
                    SPA20.glowColor = new Microsoft.Xna.Framework.Color(255, 248, 190);
                    return SPA20;
                // Same as case 5 at size 1 with a 6 s stepDuration.
                case 21:
                    SimplePointAnim SPA21 = takeSimpleAnim();
                    SPA21.art = SCREEN_MANAGER.GameArt[12];
                    SPA21.origin = new Microsoft.Xna.Framework.Vector2(0.5f, 1.5f);
                    SPA21.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 1, 3);
                    SPA21.maxStep = 0;
                    SPA21.stepDuration = 6f;
                    SPA21.additive = false;
                    SPA21.drawColor = Microsoft.Xna.Framework.Color.White;
                    SPA21.size = 1f;

                    SPA21.rotationVelocity = (float)(RANDOM.NextDouble() * 12d - 6f);
                    return SPA21;
                // White flash like case 1 at size 1.1, 0.059 s, glowRelevance 2 and glow vector
                // (1.5, 130).
                case 22:
                    SimplePointAnim SPA22 = takeSimpleAnim();
                    SPA22.art = SCREEN_MANAGER.AnimSheets[3];
                    SPA22.origin = new Microsoft.Xna.Framework.Vector2(16, 32);
                    SPA22.artSource = new Microsoft.Xna.Framework.Rectangle(0, 32 * RANDOM.Next(6), 32, 32);
                    SPA22.maxStep = 0;
                    SPA22.stepDuration = 0.059f;
                    SPA22.totalDuration = 0.059f;
                    SPA22.additive = true;
                    SPA22.drawColor = Microsoft.Xna.Framework.Color.White;
                    SPA22.size = 1.1f;

                    SPA22.glowRelevance = 2f;
                    SPA22.glow = new Microsoft.Xna.Framework.Vector2(1.5f, 130f);
                    SPA22.fade = -1;
                    SPA22.fadeAlpha = 255;
                    SPA22.initAlpha = 255;
                    SPA22.glowIntense = 1.5f;
                    SPA22.glowFade = true;
                    SPA22.glowColor = new Microsoft.Xna.Framework.Color(255, 248, 190);

                    return SPA22;
                // Case 1 timing and size with a (127, 255, 255) colour that glowColor copies.
                case 23:
                    SimplePointAnim SPA23 = takeSimpleAnim();
                    SPA23.art = SCREEN_MANAGER.AnimSheets[3];
                    SPA23.origin = new Microsoft.Xna.Framework.Vector2(16, 32);
                    SPA23.artSource = new Microsoft.Xna.Framework.Rectangle(0, 32 * RANDOM.Next(6), 32, 32);
                    SPA23.maxStep = 0;
                    SPA23.stepDuration = 0.055f;
                    SPA23.totalDuration = 0.055f;
                    SPA23.additive = true;
                    SPA23.drawColor = new Microsoft.Xna.Framework.Color(127, 255, 255);
                    SPA23.size = 0.4f;

                    SPA23.glowRelevance = 1;
                    SPA23.glow = new Microsoft.Xna.Framework.Vector2(1, 80f);
                    SPA23.fade = -1;
                    SPA23.fadeAlpha = 255;
                    SPA23.initAlpha = 255;
                    SPA23.glowIntense = 1f;
                    SPA23.glowFade = true;
                    SPA23.glowColor = SPA23.drawColor;

                    return SPA23;
                // drawColor alpha is 255 while fadeAlpha and initAlpha are 244; the two are
                // assigned separately. Case 25 sets the same values as this case field for field.
                case 24:
                    SimplePointAnim SPA24 = takeSimpleAnim();
                    SPA24.art = SCREEN_MANAGER.AnimSheets[6];
                    SPA24.origin = new Microsoft.Xna.Framework.Vector2(32, 32);
                    SPA24.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 64);
                    SPA24.maxStep = 0;
                    SPA24.stepDuration = 0.65f;
                    SPA24.totalDuration = 0.65f;
                    SPA24.additive = true;
                    SPA24.drawColor = new Microsoft.Xna.Framework.Color(0, 220, 255, 255);
                    SPA24.size = 0.42f;

                    SPA24.fade = -1;
                    SPA24.fadeAlpha = 244;
                    SPA24.initAlpha = 244;

                    SPA24.glowRelevance = 1;
                    SPA24.glow = new Microsoft.Xna.Framework.Vector2(0.4f, 300f);
                    SPA24.glowIntense = 0.6f;
                    SPA24.glowFade = true;
                    SPA24.glowColor = new Microsoft.Xna.Framework.Color(0, 220, 255);
                    return SPA24;
                // Field for field the same settings as case 24.
                case 25:
                    SimplePointAnim SPA25 = takeSimpleAnim();
                    SPA25.art = SCREEN_MANAGER.AnimSheets[6];
                    SPA25.origin = new Microsoft.Xna.Framework.Vector2(32, 32);
                    SPA25.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 64);
                    SPA25.maxStep = 0;
                    SPA25.stepDuration = 0.65f;
                    SPA25.totalDuration = 0.65f;
                    SPA25.additive = true;
                    SPA25.drawColor = new Microsoft.Xna.Framework.Color(0, 220, 255, 255);
                    SPA25.size = 0.42f;

                    SPA25.fade = -1;
                    SPA25.fadeAlpha = 244;
                    SPA25.initAlpha = 244;

                    SPA25.glowRelevance = 1;
                    SPA25.glow = new Microsoft.Xna.Framework.Vector2(0.4f, 300f);
                    SPA25.glowIntense = 0.6f;
                    SPA25.glowFade = true;
                    SPA25.glowColor = new Microsoft.Xna.Framework.Color(0, 220, 255);
                    return SPA25;
                // Case 1 timing and size with a (255, 100, 100) colour copied into glowColor.
                case 26:
                    SimplePointAnim SPA26 = takeSimpleAnim();
                    SPA26.art = SCREEN_MANAGER.AnimSheets[3];
                    SPA26.origin = new Microsoft.Xna.Framework.Vector2(16, 32);
                    SPA26.artSource = new Microsoft.Xna.Framework.Rectangle(0, 32 * RANDOM.Next(6), 32, 32);
                    SPA26.maxStep = 0;
                    SPA26.stepDuration = 0.055f;
                    SPA26.totalDuration = 0.055f;
                    SPA26.additive = true;
                    SPA26.drawColor = new Microsoft.Xna.Framework.Color(255, 100, 100);
                    SPA26.size = 0.4f;

                    SPA26.glowRelevance = 1;
                    SPA26.glow = new Microsoft.Xna.Framework.Vector2(1, 80f);
                    SPA26.fade = -1;
                    SPA26.fadeAlpha = 255;
                    SPA26.initAlpha = 255;
                    SPA26.glowIntense = 1f;
                    SPA26.glowFade = true;
                    SPA26.glowColor = SPA26.drawColor;

                    return SPA26;
                // drawColor is opaque black while the glow is (0, 200, 255), with a 0.35 s life
                // and glow vector (0.4, 250).
                case 27:
                    SimplePointAnim SPA27 = takeSimpleAnim();
                    SPA27.art = SCREEN_MANAGER.AnimSheets[6];
                    SPA27.origin = new Microsoft.Xna.Framework.Vector2(32, 32);
                    SPA27.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 64);
                    SPA27.maxStep = 0;
                    SPA27.stepDuration = 0.35f;
                    SPA27.totalDuration = 0.35f;
                    SPA27.additive = true;
                    SPA27.drawColor = new Microsoft.Xna.Framework.Color(0, 0, 0, 255);
                    SPA27.size = 0.42f;

                    SPA27.fade = -1;
                    SPA27.fadeAlpha = 244;
                    SPA27.initAlpha = 244;

                    SPA27.glowRelevance = 1;
                    SPA27.glow = new Microsoft.Xna.Framework.Vector2(0.4f, 250f);
                    SPA27.glowIntense = 0.8f;
                    SPA27.glowFade = true;
                    SPA27.glowColor = new Microsoft.Xna.Framework.Color(0, 200, 255);
                    return SPA27;
                // Pale (239, 255, 250) colour for 0.55 s, with a (190, 255, 250) glow at intensity
                // 0.6.
                case 28:
                    SimplePointAnim SPA28 = takeSimpleAnim();
                    SPA28.art = SCREEN_MANAGER.AnimSheets[6];
                    SPA28.origin = new Microsoft.Xna.Framework.Vector2(32, 32);
                    SPA28.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 64);
                    SPA28.maxStep = 0;
                    SPA28.stepDuration = 0.55f;
                    SPA28.totalDuration = 0.55f;
                    SPA28.additive = true;
                    SPA28.drawColor = new Microsoft.Xna.Framework.Color(239, 255, 250, 255);
                    SPA28.size = 0.42f;

                    SPA28.fade = -1;
                    SPA28.fadeAlpha = 244;
                    SPA28.initAlpha = 244;

                    SPA28.glowRelevance = 1;
                    SPA28.glow = new Microsoft.Xna.Framework.Vector2(0.4f, 300f);
                    SPA28.glowIntense = 0.6f;
                    SPA28.glowFade = true;
                    SPA28.glowColor = new Microsoft.Xna.Framework.Color(190, 255, 250);
                    return SPA28;
                // Uses sheet 19 with a 63 by 64 frame; origin x of 31.5 is half of 63, so the
                // anchor sits at the exact bottom centre. Case 30 sets the same values.
                case 29:
                    SimplePointAnim SPA29 = takeSimpleAnim();
                    SPA29.art = SCREEN_MANAGER.AnimSheets[19];
                    SPA29.origin = new Microsoft.Xna.Framework.Vector2(31.5f, 64);
                    SPA29.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 63, 64);
                    SPA29.maxStep = 0;
                    SPA29.stepDuration = 0.6f;
                    SPA29.totalDuration = 0.6f;
                    SPA29.additive = true;
                    SPA29.drawColor = Microsoft.Xna.Framework.Color.White;
                    SPA29.size = 0.4f;

                    SPA29.glowRelevance = 2;
                    SPA29.glow = new Microsoft.Xna.Framework.Vector2(1.5f, 60f);
                    SPA29.fade = -1;
                    SPA29.fadeAlpha = 255;
                    SPA29.initAlpha = 255;
                    SPA29.glowIntense = 0.2f;
                    SPA29.glowFade = true;
                    SPA29.glowColor = new Microsoft.Xna.Framework.Color(144, 255, 240);
                    return SPA29;
                // Field for field the same settings as case 29.
                case 30:
                    SimplePointAnim SPA30 = takeSimpleAnim();
                    SPA30.art = SCREEN_MANAGER.AnimSheets[19];
                    SPA30.origin = new Microsoft.Xna.Framework.Vector2(31.5f, 64);
                    SPA30.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 63, 64);
                    SPA30.maxStep = 0;
                    SPA30.stepDuration = 0.6f;
                    SPA30.totalDuration = 0.6f;
                    SPA30.additive = true;
                    SPA30.drawColor = Microsoft.Xna.Framework.Color.White;
                    SPA30.size = 0.4f;

                    SPA30.glowRelevance = 2;
                    SPA30.glow = new Microsoft.Xna.Framework.Vector2(1.5f, 60f);
                    SPA30.fade = -1;
                    SPA30.fadeAlpha = 255;
                    SPA30.initAlpha = 255;
                    SPA30.glowIntense = 0.2f;
                    SPA30.glowFade = true;
                    SPA30.glowColor = new Microsoft.Xna.Framework.Color(144, 255, 240);
                    return SPA30;
                // One of two cases where totalDuration (0.75 s) is longer than stepDuration (0.65
                // s); case 33 is the other. The colour is orange (255, 138, 10).
                case 31:
                    SimplePointAnim SPA31 = takeSimpleAnim();
                    SPA31.art = SCREEN_MANAGER.AnimSheets[6];
                    SPA31.origin = new Microsoft.Xna.Framework.Vector2(32, 32);
                    SPA31.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 64);
                    SPA31.maxStep = 0;
                    SPA31.stepDuration = 0.65f;
                    SPA31.totalDuration = 0.75f;
                    SPA31.additive = true;
                    SPA31.drawColor = new Microsoft.Xna.Framework.Color(255, 138, 10, 255);
                    SPA31.size = 0.42f;

                    SPA31.fade = -1;
                    SPA31.fadeAlpha = 244;
                    SPA31.initAlpha = 244;

                    SPA31.glowRelevance = 1;
                    SPA31.glow = new Microsoft.Xna.Framework.Vector2(0.5f, 240f);
                    SPA31.glowIntense = 0.75f;
                    SPA31.glowFade = true;
                    SPA31.glowColor = new Microsoft.Xna.Framework.Color(255, 138, 10);
                    return SPA31;
                // Like case 27 with black drawColor and 0.35 s, but the glow vector is (0.4, 40)
                // and its colour (20, 255, 250).
                case 32:
                    SimplePointAnim SPA32 = takeSimpleAnim();
                    SPA32.art = SCREEN_MANAGER.AnimSheets[6];
                    SPA32.origin = new Microsoft.Xna.Framework.Vector2(32, 32);
                    SPA32.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 64);
                    SPA32.maxStep = 0;
                    SPA32.stepDuration = 0.35f;
                    SPA32.totalDuration = 0.35f;
                    SPA32.additive = true;
                    SPA32.drawColor = new Microsoft.Xna.Framework.Color(0, 0, 0, 255);
                    SPA32.size = 0.42f;

                    SPA32.fade = -1;
                    SPA32.fadeAlpha = 244;
                    SPA32.initAlpha = 244;

                    SPA32.glowRelevance = 1;
                    SPA32.glow = new Microsoft.Xna.Framework.Vector2(0.4f, 40f);
                    SPA32.glowIntense = 0.8f;
                    SPA32.glowFade = true;
                    SPA32.glowColor = new Microsoft.Xna.Framework.Color(20, 255, 250);
                    return SPA32;
                // Largest fixed size in this method at 2.02, with the same 0.65 s and 0.75 s
                // durations as case 31 and glow vector (1.05, 160).
                case 33:
                    SimplePointAnim SPA33 = takeSimpleAnim();
                    SPA33.art = SCREEN_MANAGER.AnimSheets[6];
                    SPA33.origin = new Microsoft.Xna.Framework.Vector2(32, 32);
                    SPA33.artSource = new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 64);
                    SPA33.maxStep = 0;
                    SPA33.stepDuration = 0.65f;
                    SPA33.totalDuration = 0.75f;
                    SPA33.additive = true;
                    SPA33.drawColor = new Microsoft.Xna.Framework.Color(255, 158, 90, 255);
                    SPA33.size = 2.02f;

                    SPA33.fade = -1;
                    SPA33.fadeAlpha = 244;
                    SPA33.initAlpha = 244;

                    SPA33.glowRelevance = 1;
                    SPA33.glow = new Microsoft.Xna.Framework.Vector2(1.05f, 160f);
                    SPA33.glowIntense = 0.95f;
                    SPA33.glowFade = true;
                    SPA33.glowColor = new Microsoft.Xna.Framework.Color(255, 138, 10);
                    return SPA33;
                // Returns before takeSimpleAnim, so no pooled instance is consumed for an unknown
                // index.
                default:
                    return null;
            }
        }
        /// <summary>
        /// Spawns particles for one ship, once per call; any timing comes from
        /// ship.particleEmitterTimers. This method only compares and resets those timers and never
        /// increases them. The timer array is indexed in step with particleEmitters, so it needs at
        /// least as many entries for any emitter whose type is handled below.
        /// </summary>
        public static void emitParticles(Ship ship)
        {
            // Built once per call and reused for every emitter, since all of them turn with the
            // same hull angle.
            Microsoft.Xna.Framework.Matrix hullRotation = Microsoft.Xna.Framework.Matrix.CreateRotationZ(ship.rotationAngle);
            // The shift between the art centre and the art origin, applied to every
            // emitter offset before rotating.
            Microsoft.Xna.Framework.Vector2 offset = ship.artCenter - ship.artOrigin;
            // Runs over every emitter; an emitter skipped by the mask or a timer check does not
            // stop the loop.
            for (int index = 0; index < ship.particleEmitters.Length; index++)
            {
                if (ship.particleEmitters[index].hullMasked)
                {
                    // A hull-masked emitter checks its pixel in botD. An index out of range or a
                    // fully transparent pixel skips this emitter. Emitters later in the array
                    // still run.
                    int hmi = ship.particleEmitters[index].hullMaskPixelIndex;
                    // The two range checks come first, and || stops at the first true test, so
                    // botD is only indexed when hmi is inside it.
                    if(hmi < 0 || hmi >= ship.botD.Length || ship.botD[hmi].A == 0)
                    {
                        continue;
                    }
                }
                // Adds the art shift to the emitter offset, rotates the sum by the hull angle and
                // moves it to the ship position. With offset (10, 0), no art shift, angle π/2 and
                // position (100, 100), the rotation gives (0, 10) and the world point is (100,
                // 110).
                Microsoft.Xna.Framework.Vector2 pos = Microsoft.Xna.Framework.Vector2.Transform(ship.particleEmitters[index].offset + offset, hullRotation) + ship.position;
                // Sign of the emitter's x offset: -1, 0 or 1. An emitter with x offset exactly 0
                // gets 0, so case torment_glow_flakes gives it no sideways push.
                float side = System.Math.Sign(ship.particleEmitters[index].offset.X);
                // Only two emission types do anything here; every other type just has its position
                // computed.
                switch (ship.particleEmitters[index].type)
                {
                    case PixelParticleEmissionType.everett_distort:
                        // Fires only when the timer is at least 1, then sets it to 0. continue has
                        // the same effect as break, since nothing follows the switch in the loop
                        // body.
                        if (ship.particleEmitterTimers[index] < 1) continue;
                        PARTICLE.systems[10].addParticle(new Microsoft.Xna.Framework.Vector3(pos, 0), 0.1f, 0.1f, 0, 400f, 0.5f, 0, 4);
                        ship.particleEmitterTimers[index] = 0;
                        break;
                    case PixelParticleEmissionType.torment_glow_flakes:
                        // Threshold is 0.35; below it the emitter is skipped this call and its
                        // timer keeps its value.
                        if (ship.particleEmitterTimers[index] >= 0.35f)
                        {
                            Microsoft.Xna.Framework.Vector2 side2 = SCREEN_MANAGER.AngleToVector(ship.rotationAngle);
                            // (x, y) to (-y, x) turns the heading by 90°, giving a sideways
                            // direction across the hull: heading (1, 0) becomes (0, 1).
                            side2 = new Microsoft.Xna.Framework.Vector2(-side2.Y, side2.X);
                            // Random spread plus a 1.5 unit push along the sideways axis, away
                            // from side: with side2 (0, 1) and side 1 the push is (0, -1.5), with
                            // side -1 it is (0, 1.5). z stays 0.
                            Microsoft.Xna.Framework.Vector3 modifier = new Microsoft.Xna.Framework.Vector3(RANDOM.squareVector(2.5f) + (side2 * 1.5f * -side), 0);
                            // The particle starts at pos plus modifier, and the second argument is
                            // modifier scaled by -8, pointing back toward pos: a modifier of (1,
                            // -1.5, 0) gives (-8, 12, 0).
                            PARTICLE.systems[24].addParticle(new Microsoft.Xna.Framework.Vector3(pos, 0) + modifier, modifier * -8f, 2.2f, 1.8f);
                            // Resets to a random value rather than 0. If getRandomNumber returns
                            // within [-0.15, 0.15], the timer must rise between 0.2 and 0.5 before
                            // the 0.35 threshold is met again, so emitters fire at uneven
                            // intervals.
                            ship.particleEmitterTimers[index] = (float)RANDOM.getRandomNumber(-0.15, 0.15);
                        }
                        break;
                }
            }
        }
    }
}
