/*
 * Turns one weapon effect event into hit visuals, sounds and, for some types, gameplay changes at
 * the projectile's impact point. `apply` picks a branch on the effect type and reads the `source`
 * actor's position, velocity and grid. Most branches are visual only: they return unless
 * `CONFIG.rendering` is on and `session` is the one in `PLAYER.currentSession`. They then queue
 * animations on the session, add particles to the global `PARTICLE` systems and play a positional
 * sound when `CONFIG.sound` is set. Impact forces, spawned flak pellets and graviton slows are
 * also held to the player's current session. Drilling, interdiction, monster spawners and interior
 * penetration animations are not; they only require that the session is not a `BattleSessionSC`.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    /// <summary>
    /// Holds no state of its own. Every branch works on global state it reaches through other
    /// classes: the `PooledHitAnim` recycle queue, `PARTICLE` systems, `ANIMBAG`, sound banks and
    /// `CONFIG` flags.
    /// </summary>
    public static class WEAPON_EFFECT
    {
        /// <summary>
        /// `source` is the hitting actor and supplies position, velocity and grid. `target` is the
        /// actor that was hit and is used only by branches with gameplay effects. `pix` is read
        /// only by the drill bore branch. `session` receives new animations and fired shots. With
        /// no default case, any effect type not listed here does nothing.
        /// </summary>
        public static void apply(WeaponEffectType type, Actor source, Actor target, int pix, BattleSession session)
        {
            // This is an exact runtime type test, so a class derived from `BattleSessionSC` would
            // not count as battlescape. Only the gameplay branches consult the flag; the visual
            // branches ignore it.
            bool battlescape = (session.GetType() == typeof(BattleSessionSC));

            switch (type)
            {
                // Most hit branches follow this shape: bail out without rendering or outside the
                // player's session, take a hit animation from the pool or build one, configure it,
                // then queue it on the session.
                case WeaponEffectType.ballistic_hit_micro:
                    {
                        // With rendering off, the branch exits before any animation is pulled from
                        // the pool. A headless session therefore never drains or grows the pool.
                        if (!CONFIG.rendering) { break; }
                        // Effects in any other simulated session are skipped, so only the session
                        // the local player is in spends work on visuals.
                        if (session != PLAYER.currentSession) { break; }

                        PooledHitAnim hitAnim;
                        // Reuses a recycled instance when the static queue has one, and allocates
                        // only when the queue is empty.
                        if (PooledHitAnim.buffer.Count > 0)
                        {
                            hitAnim = PooledHitAnim.buffer.Dequeue();
                            // A recycled instance still carries its last hit's settings, so it is
                            // reset before `set` configures it again.
                            hitAnim.reset();
                        }
                        else
                        {
                            hitAnim = new PooledHitAnim();
                            // A fresh instance skips `reset`, so its `visible` flag is set here
                            // directly.
                            hitAnim.visible = true;
                        }
                        // This `set` overload takes a named preset where the other branches pass
                        // two raw floats. The 0.30 scale is the smallest of the ballistic ladder.
                        hitAnim.set(source.position, source.velocity, 0.30f, WeaponHitPreset.machineShell);
                        // New animations go to the session's `newAnims` queue, not straight into
                        // its animation list.
                        session.newAnims.Enqueue(hitAnim);
                        break;
                    }
                // Same as micro, but with explicit numbers: 0.35 and 0.8. It also adds a cannon
                // sound.
                case WeaponEffectType.ballistic_hit_tiny:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        PooledHitAnim hitAnim;
                        if (PooledHitAnim.buffer.Count > 0)
                        {
                            hitAnim = PooledHitAnim.buffer.Dequeue();
                            hitAnim.reset();
                        }
                        else
                        {
                            hitAnim = new PooledHitAnim();
                            hitAnim.visible = true;
                        }
                        hitAnim.set(source.position, source.velocity, 0.35f, 0.8f);
                        session.newAnims.Enqueue(hitAnim);

                        // Sound is checked after the rendering and session gates, so a headless or
                        // off-screen hit plays nothing even when sound is enabled.
                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.CANNON_FIRE].playAt(source.position); }
                        break;
                    }
                // The ballistic sizes step up in both numbers: tiny 0.35/0.8, small 0.45/1, medium
                // 0.5/1.8, large 0.5/2.4.
                case WeaponEffectType.ballistic_hit_small:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        PooledHitAnim hitAnim;
                        if (PooledHitAnim.buffer.Count > 0)
                        {
                            hitAnim = PooledHitAnim.buffer.Dequeue();
                            hitAnim.reset();
                        }
                        else
                        {
                            hitAnim = new PooledHitAnim();
                            hitAnim.visible = true;
                        }
                        hitAnim.set(source.position, source.velocity, 0.45f, 1f);
                        session.newAnims.Enqueue(hitAnim);

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.CANNON_FIRE].playAt(source.position); }
                        break;
                    }
                case WeaponEffectType.ballistic_hit_medium:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        PooledHitAnim hitAnim;
                        if (PooledHitAnim.buffer.Count > 0)
                        {
                            hitAnim = PooledHitAnim.buffer.Dequeue();
                            hitAnim.reset();
                        }
                        else
                        {
                            hitAnim = new PooledHitAnim();
                            hitAnim.visible = true;
                        }
                        hitAnim.set(source.position, source.velocity, 0.5f, 1.8f);
                        session.newAnims.Enqueue(hitAnim);

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.CANNON_FIRE].playAt(source.position); }
                        break;
                    }
                // Only this size of ballistic hit turns on the distortion wave.
                case WeaponEffectType.ballistic_hit_large:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        PooledHitAnim hitAnim;
                        if (PooledHitAnim.buffer.Count > 0)
                        {
                            hitAnim = PooledHitAnim.buffer.Dequeue();
                            hitAnim.reset();
                        }
                        else
                        {
                            hitAnim = new PooledHitAnim();
                            hitAnim.visible = true;
                        }
                        hitAnim.set(source.position, source.velocity, 0.5f, 2.4f);
                        // The flag is set after `set`, so whatever `set` does to the instance does
                        // not overwrite it.
                        hitAnim.distortWave = true;
                        session.newAnims.Enqueue(hitAnim);

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.CANNON_FIRE].playAt(source.position); }
                        break;
                    }
                // Uses a procedural hit in place of a pooled one, tinted with a 0–255 colour
                // vector. It plays the warp sound before the animation is queued.
                case WeaponEffectType.chaosWave_impact_h:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.WARPZONE].playAt(source.position); }
                        ProceduralHit hit = new ProceduralHit(source.position, source.velocity, 0.5f, new Vector3(255, 80, 80), 3.5f, false);
                        session.newAnims.Enqueue(hit);

                        break;
                    }
                // Combines a burst in particle system 10 with a small-missile explosion.
                case WeaponEffectType.quick_mine:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 0.175f, 1.65f, 20f, 200f, 0.12f, 0, 4);
                        // `ExplosionRev3` objects are added directly to `session.animations`,
                        // unlike the pooled and simple animations queued on `newAnims`. The
                        // explosion is given zero velocity, so it stays where the mine went off.
                        ExplosionRev3 exp = new ExplosionRev3(ExplosionType.small_missile, source.position, Vector2.Zero, source.grid);
                        session.animations.Add(exp);
                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }
                        break;
                    }
                // The flare is a shared simple animation, number 33 from `ANIMBAG`. It is pinned
                // in place with zero velocity, then a shockwave particle is added at the same
                // point.
                case WeaponEffectType.fission_torpedo_x:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.WARPZONE].playAt(source.position); }

                        SimplePointAnim ufoFlare = ANIMBAG.getSimpleAnim(33);
                        ufoFlare.position = source.position;
                        ufoFlare.velocity = Vector2.Zero;
                        session.newAnims.Enqueue(ufoFlare);

                        // The positional argument is rebuilt from X and Y with Z set to 0. The
                        // particle therefore lies in the same plane as the other hit effects.
                        PARTICLE.shockSystems[0].AddParticle(new Vector3(source.position.X, source.position.Y, 0), new Color(255,0,0,0), new Color(150, 85, 25, 25),
                            new Vector4(1f, 0.55f, 0.9f, 1.3f),//mass
                            new Vector4(0.85f, 0.75f, 0.92f, 1.05f),//radius z/w is randomization
                            new Color(255,166,75),new Color(255,120,32), new Color(3, 4, 0, 0),
                            new Vector4(1.6f, 0.015f, 0.3f, 0.012f),
                            new Vector2(1.85f, 0), 0.45f, 0.2f,
                            new Vector2(-0.05f,-0.075f),
                            new Vector2(0f, 65f));
                        break;
                    }
                // The three charged railgun tiers share the large charged rail preset and differ
                // only in scale: L 1.7, H 2.25, SH 2.9.
                case WeaponEffectType.railgun_charged_L:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        PooledHitAnim hitAnim;
                        if (PooledHitAnim.buffer.Count > 0)
                        {
                            hitAnim = PooledHitAnim.buffer.Dequeue();
                            hitAnim.reset();
                        }
                        else
                        {
                            hitAnim = new PooledHitAnim();
                            hitAnim.visible = true;
                        }
                        hitAnim.set(source.position, source.velocity, 1.7f, WeaponHitPreset.largeChargedRail);
                        session.newAnims.Enqueue(hitAnim);

                        break;
                    }
                case WeaponEffectType.railgun_charged_H:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        PooledHitAnim hitAnim;
                        if (PooledHitAnim.buffer.Count > 0)
                        {
                            hitAnim = PooledHitAnim.buffer.Dequeue();
                            hitAnim.reset();
                        }
                        else
                        {
                            hitAnim = new PooledHitAnim();
                            hitAnim.visible = true;
                        }
                        hitAnim.set(source.position, source.velocity, 2.25f, WeaponHitPreset.largeChargedRail);
                        session.newAnims.Enqueue(hitAnim);

                        break;
                    }
                case WeaponEffectType.railgun_charged_SH:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        PooledHitAnim hitAnim;
                        if (PooledHitAnim.buffer.Count > 0)
                        {
                            hitAnim = PooledHitAnim.buffer.Dequeue();
                            hitAnim.reset();
                        }
                        else
                        {
                            hitAnim = new PooledHitAnim();
                            hitAnim.visible = true;
                        }
                        hitAnim.set(source.position, source.velocity, 2.9f, WeaponHitPreset.largeChargedRail);
                        session.newAnims.Enqueue(hitAnim);

                        break;
                    }

                // A gameplay branch with no rendering or player-session check. Terrain is
                // converted in every non-battlescape session, even with rendering off.
                case WeaponEffectType.drill_bore:
                    {
                        if (battlescape) { break; }
                        // The exact type check means subclasses of `SpaceTerrain` are not drilled.
                        if (target.GetType() == typeof(SpaceTerrain))
                        {
                            SpaceTerrain terrain = target as SpaceTerrain;
                            if (terrain.diggable)
                            {
                                // `pix` is passed on so the conversion starts at the struck pixel.
                                // The process object is not stored here; `init` is called on it
                                // immediately.
                                new TerrainConversionProc(terrain, pix, source.position, source.grid).init();
                            }
                        }
                        break;
                    }

                // Visual feedback for each drill contact, separate from the bore branch that
                // changes terrain.
                case WeaponEffectType.drill_progress:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        PooledHitAnim hitAnim;
                        if (PooledHitAnim.buffer.Count > 0)
                        {
                            hitAnim = PooledHitAnim.buffer.Dequeue();
                            hitAnim.reset();
                        }
                        else
                        {
                            hitAnim = new PooledHitAnim();
                            hitAnim.visible = true;
                        }
                        hitAnim.set(source.position, source.velocity, 0.55f, WeaponHitPreset.drill);
                        session.newAnims.Enqueue(hitAnim);
                        break;
                    }
                // The impulse is applied before the rendering gate. A session with rendering off
                // still pushes the target, as long as it is the player's current session.
                case WeaponEffectType.amp_hit_artillery:
                    {
                        if(session == PLAYER.currentSession)
                        {
                            // The direction is the unit vector of the projectile's velocity. The
                            // last argument sets the strength: 200000 here, 50000 for a large amp
                            // hit, up to 1000000 for a quark hit.
                            target.ApplyBulletImpact(Vector2.Normalize(source.velocity), source.position, 200000f);
                        }

                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        PooledHitAnim hitAnim;
                        if (PooledHitAnim.buffer.Count > 0)
                        {
                            hitAnim = PooledHitAnim.buffer.Dequeue();
                            hitAnim.reset();
                        }
                        else
                        {
                            hitAnim = new PooledHitAnim();
                            hitAnim.visible = true;
                        }
                        // The visual matches the large ballistic hit exactly: scale 0.5, 2.4 and
                        // distortion on.
                        hitAnim.set(source.position, source.velocity, 0.5f, 2.4f);
                        hitAnim.distortWave = true;
                        session.newAnims.Enqueue(hitAnim);

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.CANNON_FIRE].playAt(source.position); }
                        break;
                    }
                case WeaponEffectType.amp_hit_medium:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        PooledHitAnim hitAnim;
                        if (PooledHitAnim.buffer.Count > 0)
                        {
                            hitAnim = PooledHitAnim.buffer.Dequeue();
                            hitAnim.reset();
                        }
                        else
                        {
                            hitAnim = new PooledHitAnim();
                            hitAnim.visible = true;
                        }
                        hitAnim.set(source.position, source.velocity, 0.4f, 1.7f);
                        // `distortWave` is written false here, where most branches leave it
                        // untouched after reset or construction.
                        hitAnim.distortWave = false;
                        session.newAnims.Enqueue(hitAnim);

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.CANNON_FIRE].playAt(source.position); }
                        break;
                    }
                // Same order as the artillery hit: impulse first, then visuals. The push is
                // weaker, 50000, and the animation slightly smaller, 2.1.
                case WeaponEffectType.amp_hit_large:
                    {
                        if(session == PLAYER.currentSession)
                        {
                            target.ApplyBulletImpact(Vector2.Normalize(source.velocity), source.position, 50000f);
                        }

                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        PooledHitAnim hitAnim;
                        if (PooledHitAnim.buffer.Count > 0)
                        {
                            hitAnim = PooledHitAnim.buffer.Dequeue();
                            hitAnim.reset();
                        }
                        else
                        {
                            hitAnim = new PooledHitAnim();
                            hitAnim.visible = true;
                        }
                        hitAnim.set(source.position, source.velocity, 0.5f, 2.1f);
                        hitAnim.distortWave = true;
                        session.newAnims.Enqueue(hitAnim);

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.CANNON_FIRE].playAt(source.position); }
                        break;
                    }
                // The smallest amp hit, at 0.35/0.75. No impulse is applied.
                case WeaponEffectType.amp_hit_carabine:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        PooledHitAnim hitAnim;
                        if (PooledHitAnim.buffer.Count > 0)
                        {
                            hitAnim = PooledHitAnim.buffer.Dequeue();
                            hitAnim.reset();
                        }
                        else
                        {
                            hitAnim = new PooledHitAnim();
                            hitAnim.visible = true;
                        }
                        hitAnim.set(source.position, source.velocity, 0.35f, 0.75f);
                        session.newAnims.Enqueue(hitAnim);

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.CANNON_FIRE].playAt(source.position); }
                        break;
                    }
                // All three seismic sizes use the tiny reactor explosion and the mega explosion
                // sound. Medium and large add a shockwave particle, and large adds a burst in
                // system 10.
                case WeaponEffectType.seismic_hit_s:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        ExplosionRev3 explode = new ExplosionRev3(ExplosionType.tiny_reactor, source.position, Vector2.Zero, source.grid);
                        session.animations.Add(explode);
                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.MEGA_EXPLOSION].playAt(source.position); }
                        break;
                    }
                case WeaponEffectType.seismic_hit_m:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        ExplosionRev3 explode = new ExplosionRev3(ExplosionType.tiny_reactor, source.position, Vector2.Zero, source.grid);
                        // The explosion is built before this particle but added to the session
                        // after it. Building it does not yet place it anywhere.
                        PARTICLE.shockSystems[0].AddParticle(new Vector3(source.position.X, source.position.Y, 0), new Color(255, 0, 0, 0), new Color(150, 85, 25, 25),
                            new Vector4(1f, 0.55f, 0.9f, 1.3f),//mass
                            new Vector4(0.85f, 0.75f, 0.92f, 1.05f),//radius z/w is randomization
                            new Color(255, 106, 75), new Color(255, 100, 32), new Color(3, 4, 0, 0),
                            new Vector4(1.6f, 0.015f, 0.3f, 0.012f),
                            new Vector2(1.85f, 0), 0.45f, 0.16f,
                            new Vector2(-0.05f, -0.075f),
                            new Vector2(0f, 25f));
                        session.animations.Add(explode);
                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.MEGA_EXPLOSION].playAt(source.position); }
                        break;
                    }
                case WeaponEffectType.seismic_hit_l:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        ExplosionRev3 explode = new ExplosionRev3(ExplosionType.tiny_reactor, source.position, Vector2.Zero, source.grid);
                        // This burst exists only for the large size. It is the only particle call
                        // in the seismic branches that is not a shockwave.
                        PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 0.275f, 1.65f, 0f, 180f, 0.2f, 0, 4);
                        PARTICLE.shockSystems[0].AddParticle(new Vector3(source.position.X, source.position.Y, 0), new Color(255, 0, 0, 0), new Color(150, 85, 25, 25),
                            new Vector4(1f, 0.55f, 0.9f, 1.3f),//mass
                            new Vector4(0.85f, 0.75f, 0.92f, 1.05f),//radius z/w is randomization
                            new Color(255, 106, 75), new Color(255, 100, 32), new Color(3, 4, 0, 0),
                            new Vector4(1.6f, 0.015f, 0.3f, 0.012f),
                            new Vector2(1.85f, 0), 0.45f, 0.16f,
                            new Vector2(-0.05f, -0.075f),
                            new Vector2(0f, 25f));
                        session.animations.Add(explode);

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.MEGA_EXPLOSION].playAt(source.position); }
                        break;
                    }

                // This case has no braces, so its locals share one scope with the other brace-less
                // cases. All of its work is inside the player-session check.
                case WeaponEffectType.shock_flak_detonation:
                    if (session == PLAYER.currentSession)
                    {
                        // The sound is gated only by `CONFIG.sound`. It plays even when rendering
                        // is off, unlike most branches.
                        if(CONFIG.sound){ SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }


                        // Pellets spawn only when the detonating actor is exactly a `Ship`. Its
                        // position, faction and grid seed each pellet. Any other source gets only
                        // the particles below.
                        if (source.GetType() == typeof(Ship))
                        {
                            Ship s = source as Ship;
                            // If `RANDOM.Next(3)` yields 0, 1 or 2, the volley holds 4 to 6
                            // pellets.
                            int numFired = 4 +RANDOM.Next(3);
                            for (int i = 0; i < numFired; i++)
                            {
                                Bullet bull = BULLETBAG.makeBullet(TurretType.t_b_flakPellet);
                                bull.position = s.position;
                                // The heading is uniform over a full turn.
                                bull.rotationAngle = (float)(Math.PI * 2 * RANDOM.NextDouble());
                                bull.velocity = new Vector2();
                                // X = sin(a)·speed and Y = cos(a+π)·speed = −cos(a)·speed. Angle 0
                                // gives (0, −speed), and π/2 gives (speed, 0), so angle 0 points
                                // toward negative Y.
                                bull.velocity.X = (float)Math.Sin(bull.rotationAngle) * bull.speed;
                                bull.velocity.Y = (float)Math.Cos(bull.rotationAngle + Math.PI) * bull.speed;
                                // The lifespan lies between 0.05 and 0.15, so the pellets fade
                                // almost at once.
                                bull.lifespan = 0.05f + (float)(RANDOM.NextDouble() * 0.1);
                                // The pellets inherit the shell's faction and grid, so they count
                                // as fired by the same side in the same grid cell.
                                bull.sourceFaction = s.faction;
                                bull.grid = s.grid;
                                // Each pellet goes through the session's local fire path, once per
                                // loop pass.
                                session.localFireShot(bull);
                            }

                            // This `break` is outside the loop, so it leaves the whole switch.
                            // Pellets are still fired without rendering, but no flash or particles
                            // follow.
                            if (!CONFIG.rendering) { break; }
                            // The light flash happens only for the largest volley of six, roughly
                            // one detonation in three under the range above.
                            if (numFired > 5)
                            {
                                PointLightFlash.flash(.1f, new Vector2(.75f, 90f), Color.White, source.position);
                            }
                        }

                        // This is reached for non-Ship sources too, so the flash particles still
                        // appear when no pellets were fired.
                        if (!CONFIG.rendering) { break; }
                        PARTICLE.systems[(int)ParticleEffects.BALLISTIC_FLASH].addParticle(new Vector3(source.position, 0), Vector3.Zero);
                        PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 0.275f, 1.65f, 0f, 105f, 0.2f, 0, 4);
                        // The colours run warmer and lighter than in the torpedo and seismic
                        // shockwaves, and the 0.06 value is the smallest of the file's shockwave
                        // calls.
                        PARTICLE.shockSystems[0].AddParticle(new Vector3(source.position.X, source.position.Y, 0), new Color(255,80,20,0), new Color(150, 85, 25, 25),
                                new Vector4(1f, 0.65f, 0.9f, 1.3f),//mass
                                new Vector4(0.85f, 0.75f, 0.92f, 1.05f),//radius z/w is randomization
                                new Color(255,190,75),new Color(255,190,32), new Color(3, 4, 0, 0),
                                new Vector4(1.6f, 0.015f, 0.3f, 0.012f),
                                new Vector2(1.85f, 0), 0.45f, 0.06f,
                                new Vector2(-0.05f,-0.075f),
                                new Vector2(0f, 25f));
                    }
                    break;

                // Pellets are spawned exactly as in the shock flak branch. The finish is a single
                // orange ballistic flash with no shockwave or system 10 burst.
                case WeaponEffectType.cluster_detonation_1:
                    if (session == PLAYER.currentSession)
                    {
                        if(CONFIG.sound){ SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }

                        if (source.GetType() == typeof(Ship))
                        {
                            Ship s = source as Ship;
                            int numFired = 4 +RANDOM.Next(3);
                            for (int i = 0; i < numFired; i++)
                            {
                                Bullet bull = BULLETBAG.makeBullet(TurretType.t_b_flakPellet);
                                bull.position = s.position;
                                bull.rotationAngle = (float)(Math.PI * 2 * RANDOM.NextDouble());
                                bull.velocity = new Vector2();
                                bull.velocity.X = (float)Math.Sin(bull.rotationAngle) * bull.speed;
                                bull.velocity.Y = (float)Math.Cos(bull.rotationAngle + Math.PI) * bull.speed;
                                bull.lifespan = 0.05f + (float)(RANDOM.NextDouble() * 0.1);
                                bull.sourceFaction = s.faction;
                                bull.grid = s.grid;
                                session.localFireShot(bull);
                            }

                            if (!CONFIG.rendering) { break; }
                            if (numFired > 5)
                            {
                                PointLightFlash.flash(.1f, new Vector2(.75f, 90f), Color.White, source.position);
                            }
                        }

                        if (!CONFIG.rendering) { break; }
                        // Uses the orange variant of the ballistic flash particle, where the other
                        // flak branches use the plain one.
                        PARTICLE.systems[(int)ParticleEffects.BALLISTIC_FLASH_ORANGE].addParticle(new Vector3(source.position, 0), Vector3.Zero);
                    }
                    break;

                // Simple animation 28 is shared with the lance explosions. Here it stays at the
                // impact point with zero velocity.
                case WeaponEffectType.vortex_eplosion_L:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim vfPoint = ANIMBAG.getSimpleAnim(28);
                        vfPoint.position = source.position;
                        vfPoint.velocity = Vector2.Zero;
                        ShockWaveAnim shock = new ShockWaveAnim(0.1f, source.position, source.grid);
                        session.newAnims.Enqueue(vfPoint);
                        // The last two integer arguments differ between branches, here 3 and 2.
                        // The lance SH branch uses 5 and 0.
                        PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 0.15f, 1.65f, 5f, 150f, 0.11f, 3, 2);
                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }
                        break;
                    }
                // Unlike the vortex branch, the point animation keeps moving with the projectile.
                case WeaponEffectType.lance_eplosion_L:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim graPoint = ANIMBAG.getSimpleAnim(28);
                        // The whole velocity vector is added, not scaled by a time step. A
                        // velocity of (300, 0) places the flash 300 units ahead of the impact.
                        graPoint.position = source.position + source.velocity;
                        graPoint.velocity = source.velocity;
                        ShockWaveAnim shock = new ShockWaveAnim(0.1f, source.position, source.grid);
                        session.newAnims.Enqueue(graPoint);
                        PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 0.15f, 1.65f, 5f, 150f, 0.11f, 3, 2);
                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }
                        break;
                    }
                // The impulse comes first, at 200000, so it applies without rendering in the
                // player's session.
                case WeaponEffectType.lance_eplosion_H:
                    {
                        if (session == PLAYER.currentSession)
                        {                            
                            target.ApplyBulletImpact(Vector2.Normalize(source.velocity), source.position, 200000f);
                        }

                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        // The explosion sits 20 units further along the travel direction and moves
                        // back toward the shooter at 200. For velocity (0, −500) the unit vector
                        // is (0, −1), the offset is (0, −20) and the explosion velocity is (0,
                        // 200).
                        ExplosionRev3 explode = new ExplosionRev3(ExplosionType.lance_impact, source.position + Vector2.Normalize(source.velocity) * 20, Vector2.Normalize(source.velocity) * (-200), source.grid);
                        session.animations.Add(explode);

                        // The burst uses the same 20-unit forward offset as the explosion, so the
                        // two overlap.
                        PARTICLE.systems[10].addParticle(new Vector3(source.position + Vector2.Normalize(source.velocity) * 20, 0), 0.300f, 8.65f, 15f, 75f, 0.11f, 5, 5);
                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }
                        break;
                    }
                // A weaker impulse than the H tier, 80000. The visuals match the L tier apart from
                // the final two particle arguments.
                case WeaponEffectType.lance_eplosion_SH:
                    {
                        if (session == PLAYER.currentSession)
                        {
                            target.ApplyBulletImpact(Vector2.Normalize(source.velocity), source.position, 80000f);
                        }

                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim graPoint = ANIMBAG.getSimpleAnim(28);
                        graPoint.position = source.position + source.velocity;
                        graPoint.velocity = source.velocity;
                        ShockWaveAnim shock = new ShockWaveAnim(0.1f, source.position, source.grid);
                        session.newAnims.Enqueue(graPoint);
                        PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 0.15f, 1.65f, 5f, 150f, 0.11f, 5, 0);
                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }
                        break;
                    }
                // Interdiction is gameplay. It runs in any non-battlescape session whatever the
                // rendering setting, and only when the target is exactly a `Ship`.
                case WeaponEffectType.interdict_missile:
                    {
                        if (!battlescape && target.GetType() == typeof(Ship))
                        {
                            Ship s = target as Ship;
                            bool createEffect = true;
                            // Any interdict already present has its timer set back to 0 rather
                            // than being stacked. With two such effects, both are reset and still
                            // no new one is added.
                            foreach (StatusEffect effect in s.status)
                            {
                                if (effect.GetType() == typeof(InterdictEffect))
                                {
                                    (effect as InterdictEffect).timer = 0;
                                    createEffect = false;
                                }
                            }
                            // A new 20-unit interdict is added only when the scan found none.
                            if (createEffect)
                            {
                                s.status.Add(new InterdictEffect(20f));
                            }
                        }

                        // Only the particle burst depends on rendering. The status change above
                        // has already happened.
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 0.15f, 1.65f, 5f, 650f, 0.11f, 6, 2);

                        break;
                    }
                // The light hellbore combines animation 31, a system 10 burst and ten inward
                // particles.
                case WeaponEffectType.hellbore_impact_L:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim vfPoint = ANIMBAG.getSimpleAnim(31);
                        vfPoint.position = source.position;
                        vfPoint.velocity = Vector2.Zero;
                        PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 0.5f, 6f, 5f, 75f, 0.09f, 6, 3);
                        session.newAnims.Enqueue(vfPoint);

                        for (int i = 0; i < 10; i++)
                        {
                            // Each spark starts at a random offset from `getCirclePoint3` at
                            // radius 7. Its velocity is −8 times that offset, so the sparks move
                            // back toward the impact point. An offset of (7, 0, 0) gives a
                            // velocity of (−56, 0, 0).
                            Vector3 circlePoint = RANDOM.getCirclePoint3(7f);
                            PARTICLE.systems[23].addParticle(new Vector3(source.position, 0) + circlePoint, circlePoint * -8, 1f, 1f);
                        }
                        break;
                    }
                // The heavy tier raises the burst values from 6/75 to 7/120, the spark count from
                // 10 to 15 and the radius from 7 to 10.
                case WeaponEffectType.hellbore_impact_H:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim vfPoint = ANIMBAG.getSimpleAnim(31);
                        vfPoint.position = source.position;
                        vfPoint.velocity = Vector2.Zero;
                        PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 0.5f, 7f, 5f, 120f, 0.09f, 6, 3);
                        session.newAnims.Enqueue(vfPoint);

                        for (int i = 0; i < 15; i++)
                        {
                            Vector3 circlePoint = RANDOM.getCirclePoint3(10f);
                            PARTICLE.systems[23].addParticle(new Vector3(source.position, 0) + circlePoint, circlePoint * -8, 1f, 1f);
                        }
                        break;
                    }

                // One central particle pointing along +Z, followed by a ring of sparks. The three
                // sizes raise the spark count (10, 14, 22) and the random radius range.
                case WeaponEffectType.pulseCyan_impact_S:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim vfPoint = ANIMBAG.getSimpleAnim(32);
                        vfPoint.position = source.position;
                        vfPoint.velocity = Vector2.Zero;
                        PARTICLE.systems[25].addParticle(new Vector3(source.position, 0), Vector3.UnitZ, BULLETBAG.cyanPulseVecCol, 2.0f, 1f);
                        session.newAnims.Enqueue(vfPoint);

                        for (int i = 0; i < 10; i++)
                        {
                            // The radius is drawn first, here between 3 and 6, and then an offset
                            // of that radius is chosen.
                            Vector3 circlePoint = RANDOM.getCirclePoint3((float)RANDOM.getRandomNumber(3f, 6f));

                            // Each spark starts at minus twice its offset and moves at eight times
                            // that offset, so it passes through the impact point to the far side.
                            // An offset of (4, 0, 0) starts the spark at −8 on X with X velocity
                            // 32.
                            PARTICLE.systems[25].addParticle(new Vector3(source.position, 0) - (circlePoint*2), circlePoint * 8, BULLETBAG.cyanPulseVecCol, 1.25f, 0.85f);
                        }
                        break;
                    }
                case WeaponEffectType.pulseCyan_impact_M:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim vfPoint = ANIMBAG.getSimpleAnim(32);
                        vfPoint.position = source.position;
                        vfPoint.velocity = Vector2.Zero;
                        // The last argument grows 1, 2, 3 across the S, M and L tiers. Spark
                        // counts and radius ranges grow with it.
                        PARTICLE.systems[25].addParticle(new Vector3(source.position, 0), Vector3.UnitZ, BULLETBAG.cyanPulseVecCol, 2.0f, 2);
                        session.newAnims.Enqueue(vfPoint);

                        for (int i = 0; i < 14; i++)
                        {
                            Vector3 circlePoint = RANDOM.getCirclePoint3((float)RANDOM.getRandomNumber(5f, 8f));

                            PARTICLE.systems[25].addParticle(new Vector3(source.position, 0) - (circlePoint * 2), circlePoint * 8, BULLETBAG.cyanPulseVecCol, 1.35f, 1f);
                        }
                        break;
                    }
                case WeaponEffectType.pulseCyan_impact_L:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim vfPoint = ANIMBAG.getSimpleAnim(32);
                        vfPoint.position = source.position;
                        vfPoint.velocity = Vector2.Zero;
                        PARTICLE.systems[25].addParticle(new Vector3(source.position, 0), Vector3.UnitZ, BULLETBAG.cyanPulseVecCol, 2.0f, 3);
                        session.newAnims.Enqueue(vfPoint);

                        for (int i = 0; i < 22; i++)
                        {
                            Vector3 circlePoint = RANDOM.getCirclePoint3((float)RANDOM.getRandomNumber(7f, 12f));

                            PARTICLE.systems[25].addParticle(new Vector3(source.position, 0) - (circlePoint * 2), circlePoint * 8, BULLETBAG.cyanPulseVecCol, 1.95f, 1.25f);
                        }
                        break;
                    }
                // The effect takes its colour from the beam projectile itself rather than a fixed
                // palette.
                case WeaponEffectType.beam_shard_impact:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        // A direct cast, so this branch assumes the source actor is a `Bullet`.
                        Bullet firingBullet = (Bullet)source;
                        // The colour bytes become a Vector3 in the 0–255 range, the same scale as
                        // the literal colour vectors used elsewhere in this method.
                        Vector3 color3 = new Vector3(firingBullet.color.R, firingBullet.color.G, firingBullet.color.B);
                        PARTICLE.systems[26].addParticle(new Vector3(source.position, 0), color3, 1f, 4f, 0,50f, 0.25f);
                        for (int i = 0; i < 15; i++)
                        {
                            Vector3 circlePoint = RANDOM.getCirclePoint3(10f);
                            // Sparks start half an offset behind the centre and move at one offset
                            // per unit, a much slower spray than the pulse and hellbore sparks.
                            PARTICLE.systems[25].addParticle(new Vector3(source.position, 0) - (circlePoint / 2), circlePoint, color3, 0.5f, 5f);
                        }
                        break;
                    }

                // Gameplay branch with no braces and no rendering or session check. It handles a
                // `Ship` and a `Station` target the same way.
                case WeaponEffectType.add_monster_spawner:
                    if (battlescape == false)
                    {
                        if (target.GetType() == typeof(Ship))
                        {
                            Ship s = target as Ship;
                            // When the target's cosm exists and is alive, the monster is queued on
                            // its `newMonsters`. Otherwise it is added straight to the saved
                            // `data` if there is any; with neither, nothing is spawned.
                            if (s.cosm != null && s.cosm.alive)
                            {
                                s.cosm.newMonsters.Enqueue(new Monster(5));
                            }
                            else if (s.data != null)
                            {
                                s.data.addMonster(new Monster(5));
                            }
                        }

                        // A separate `if` rather than `else if`. An actor of exact type `Ship` can
                        // never also pass this exact `Station` test.
                        if (target.GetType() == typeof(Station))
                        {
                            Station s = target as Station;
                            if (s.cosm != null && s.cosm.alive)
                            {
                                s.cosm.newMonsters.Enqueue(new Monster(5));
                            }
                            else if (s.data != null)
                            {
                                s.data.addMonster(new Monster(5));
                            }
                        }
                    }
                    break;

                // The largest burst in the file, followed by 60 particles with random velocities
                // at radius 300 in a blue 0–255 tint.
                case WeaponEffectType.warpOrb_impact_X:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 0.800f, 2.65f, 50f, 600f, 0.22f, 4, 2);
                        for (int i = 0; i < 60; i++)
                        {
                            PARTICLE.systems[29].addParticle(new Vector3(source.position, 0), RANDOM.getCirclePoint3(300f), new Vector3(35, 130f, 255f), 1.55f, 3f);
                        }
                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.WARPZONE].playAt(source.position); }
                        // The ring is placed at the impact with `source` set to 0 and queued like
                        // the other animations.
                        ExpandingHurtRing eh = new ExpandingHurtRing(200f, 150,70);
                        eh.position = source.position;
                        eh.source = 0;
                        session.newAnims.Enqueue(eh);
                        break;
                    }
                // The strongest lance impulse, 480000, applied before rendering is checked.
                case WeaponEffectType.wrapLance_impact_X:
                    {
                        if (session == PLAYER.currentSession)
                        {
                            target.ApplyBulletImpact(Vector2.Normalize(source.velocity), source.position, 480000f);
                        }


                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.WARPZONE].playAt(source.position); }

                        // The procedural hit is drawn 40 units ahead along the travel direction
                        // and keeps the projectile's velocity.
                        ProceduralHit hit = new ProceduralHit(source.position + Vector2.Normalize(source.velocity)*40, source.velocity, 2f, new Vector3(35, 130f, 255f));
                        session.newAnims.Enqueue(hit);
                        break;
                    }



                // The five projectile explosions differ only in their `ANIMBAG` animation (9, 10,
                // 11, 12, 20) and their sound. The first plays none.
                case WeaponEffectType.projectile_eplosion_1:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim anim = ANIMBAG.getSimpleAnim(9);
                        anim.position = source.position;
                        anim.velocity = Vector2.Zero;
                        session.newAnims.Enqueue(anim);
                        break;
                    }
                case WeaponEffectType.projectile_eplosion_2:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim anim = ANIMBAG.getSimpleAnim(10);
                        anim.position = source.position;
                        anim.velocity = Vector2.Zero;
                        session.newAnims.Enqueue(anim);

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.CANNON_FIRE].playAt(source.position); }
                        break;
                    }
                case WeaponEffectType.projectile_eplosion_3:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim anim = ANIMBAG.getSimpleAnim(11);
                        anim.position = source.position;
                        anim.velocity = Vector2.Zero;
                        session.newAnims.Enqueue(anim);

                        // Number 3 is the only projectile explosion that uses the lightning cut
                        // sound.
                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.LIGHTNING_CUT].playAt(source.position); }
                        break;
                    }
                case WeaponEffectType.projectile_eplosion_4:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim anim = ANIMBAG.getSimpleAnim(12);
                        anim.position = source.position;
                        anim.velocity = Vector2.Zero;
                        session.newAnims.Enqueue(anim);

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }
                        break;
                    }
                case WeaponEffectType.projectile_eplosion_5:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim anim = ANIMBAG.getSimpleAnim(20);
                        anim.position = source.position;
                        anim.velocity = Vector2.Zero;
                        session.newAnims.Enqueue(anim);

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }
                        break;
                    }

                // Railgun explosions share animation 24, except SH, which uses 25. The tiers grow
                // in spark count (10, 12, 16, 18) and spread (120, 160, 200, 240).
                case WeaponEffectType.railgun_eplosion_S:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim anim = ANIMBAG.getSimpleAnim(24);
                        anim.position = source.position;
                        anim.velocity = Vector2.Zero;

                        for (int i = 0; i < 10; i++)
                        {
                            // Each spark's XY velocity is a random value in ±60 minus 12% of the
                            // projectile velocity, so debris sprays back against the direction of
                            // travel. For velocity (1000, 0), X falls between −180 and −60. Z is a
                            // random value from 0 to 10.
                            PARTICLE.systems[1].addParticle(new Vector3(source.position, 0), new Vector3(((float)RANDOM.NextDouble() - 0.5f) * 120 - (source.velocity.X * 0.12f), ((float)RANDOM.NextDouble() - 0.5f) * 120 - (source.velocity.Y * 0.12f), (float)RANDOM.NextDouble() * 10));
                        }

                        session.newAnims.Enqueue(anim);

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }
                        break;
                    }

                // Same as S with 12 sparks and a ±80 spread.
                case WeaponEffectType.railgun_eplosion_M:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim anim = ANIMBAG.getSimpleAnim(24);
                        anim.position = source.position;
                        anim.velocity = Vector2.Zero;

                        for (int i = 0; i < 12; i++)
                        {
                            PARTICLE.systems[1].addParticle(new Vector3(source.position, 0), new Vector3(((float)RANDOM.NextDouble() - 0.5f) * 160 - (source.velocity.X * 0.12f), ((float)RANDOM.NextDouble() - 0.5f) * 160 - (source.velocity.Y * 0.12f), (float)RANDOM.NextDouble() * 10));
                        }

                        session.newAnims.Enqueue(anim);

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }
                        break;
                    }

                // From this tier on, the Z range doubles to 0–20.
                case WeaponEffectType.railgun_eplosion_L:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim anim = ANIMBAG.getSimpleAnim(24);
                        anim.position = source.position;
                        anim.velocity = Vector2.Zero;

                        for (int i = 0; i < 16; i++)
                        {
                            PARTICLE.systems[1].addParticle(new Vector3(source.position, 0), new Vector3(((float)RANDOM.NextDouble() - 0.5f) * 200 - (source.velocity.X * 0.12f), ((float)RANDOM.NextDouble() - 0.5f) * 200 - (source.velocity.Y * 0.12f), (float)RANDOM.NextDouble() * 20));
                        }

                        session.newAnims.Enqueue(anim);

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }
                        break;
                    }

                // The only railgun tier that also queues a shockwave animation, after the point
                // animation.
                case WeaponEffectType.railgun_eplosion_SH:
                    {
                        if (!CONFIG.rendering) { break; }
                        if (session != PLAYER.currentSession) { break; }
                        SimplePointAnim anim = ANIMBAG.getSimpleAnim(25);
                        anim.position = source.position;
                        anim.velocity = Vector2.Zero;

                        ShockWaveAnim sha = new ShockWaveAnim(0.1f, source.position, source.grid);

                        for (int i = 0; i < 18; i++)
                        {
                            PARTICLE.systems[1].addParticle(new Vector3(source.position, 0), new Vector3(((float)RANDOM.NextDouble() - 0.5f) * 240 - (source.velocity.X * 0.12f), ((float)RANDOM.NextDouble() - 0.5f) * 240 - (source.velocity.Y * 0.12f), (float)RANDOM.NextDouble() * 20));
                        }

                        session.newAnims.Enqueue(anim);
                        session.newAnims.Enqueue(sha);

                        if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }
                        break;
                    }

                // Gameplay branch for any non-battlescape session. It inserts a penetration
                // animation into the target ship's interior.
                case WeaponEffectType.penetration_particle_test:
                    if (!battlescape && target.GetType() == typeof(Ship))
                    {
                        Ship s = target as Ship;

                        // Speed is the projectile's speed times 16. The heading is the angle of
                        // the velocity relative to the target, turned into the interior frame. The
                        // start point is the impact position mapped to interior coordinates.
                        PenetrationBullet ph = new PenetrationBullet(4092,
                            source.velocity.Length() * 16,
                            s.getInteriorRotFromExteriorRot(SCREEN_MANAGER.VectorToAngle(source.velocity - target.velocity)),
                            s.getInteriorPosFromExteriorPos(source.position)
                            );
                        s.insertInteriorAnim(ph);
                    }

                    break;


                // Same placement as the penetration test, but with a fixed 0.15 second argument in
                // place of a speed-based one.
                case WeaponEffectType.wdr_hit:
                    if (!battlescape && target.GetType() == typeof(Ship))
                    {
                        Ship s = target as Ship;

                        WDRPenetrationAnim ph = new WDRPenetrationAnim(4092,
                            0.15f,
                            s.getInteriorRotFromExteriorRot(SCREEN_MANAGER.VectorToAngle(source.velocity - target.velocity)),
                            s.getInteriorPosFromExteriorPos(source.position)
                            );
                        s.insertInteriorAnim(ph);
                    }
                    break;

                // The brace-less cases share one scope, so each explosion local has its own name
                // (`explodeA`, `explodeQ`, `explode2`…). A duplicate name in any of them would not
                // compile.
                case WeaponEffectType.artillary_eplosion_4:
                    if (!CONFIG.rendering) { break; }
                    if (session != PLAYER.currentSession) { break; }
                    ExplosionRev3 explodeA = new ExplosionRev3(ExplosionType.tiny_reactor, source.position, Vector2.Zero, source.grid);
                    session.animations.Add(explodeA);
                    if(CONFIG.sound){ SCREEN_MANAGER.GameSounds[(int)SFX.MEGA_EXPLOSION].playAt(source.position); }
                    break;

                // The largest impulse in the file, 1000000, applied first, then the large quark
                // explosion.
                case WeaponEffectType.quarkArtilleryHit:
                    if (session == PLAYER.currentSession)
                    {
                        target.ApplyBulletImpact(Vector2.Normalize(source.velocity), source.position, 1000000f);
                    }


                    if (!CONFIG.rendering) { break; }
                    if (session != PLAYER.currentSession) { break; }
                    ExplosionRev3 explodeQ = new ExplosionRev3(ExplosionType.quarkLarge, source.position, Vector2.Zero, source.grid);
                    session.animations.Add(explodeQ);
                    if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.MEGA_EXPLOSION].playAt(source.position); }
                    break;

                // The sillynuke, rocket and antimatter cases below differ only in their explosion
                // type and sound.
                case WeaponEffectType.sillynuke_eplosion_4:
                    if (!CONFIG.rendering) { break; }
                    if (session != PLAYER.currentSession) { break; }
                    ExplosionRev3 explode2 = new ExplosionRev3(ExplosionType.huge_explosion, source.position, Vector2.Zero, source.grid);
                    session.animations.Add(explode2);
                    if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.MEGA_EXPLOSION].playAt(source.position); }
                    break;

                case WeaponEffectType.rocket_eplosion_1:
                    if (!CONFIG.rendering) { break; }
                    if (session != PLAYER.currentSession) { break; }
                    ExplosionRev3 explode3 = new ExplosionRev3(ExplosionType.small_missile, source.position, Vector2.Zero, source.grid);
                    session.animations.Add(explode3);
                    if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }
                    break;

                case WeaponEffectType.rocket_eplosion_antimatter_1:
                    if (!CONFIG.rendering) { break; }
                    if (session != PLAYER.currentSession) { break; }
                    ExplosionRev3 explode4 = new ExplosionRev3(ExplosionType.antimatter_standard, source.position, Vector2.Zero, source.grid);
                    session.animations.Add(explode4);
                    if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }
                    break;

                // The antimatter variants range from tiny through standard to medium. All of them
                // use the rocket explosion sound.
                case WeaponEffectType.rocket_eplosion_antimatter_tiny:
                    if (!CONFIG.rendering) { break; }
                    if (session != PLAYER.currentSession) { break; }
                    ExplosionRev3 explodeTA = new ExplosionRev3(ExplosionType.antimatter_tiny, source.position, Vector2.Zero, source.grid);
                    session.animations.Add(explodeTA);
                    if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }
                    break;


                case WeaponEffectType.rocket_eplosion_antimatter_medium:
                    if (!CONFIG.rendering) { break; }
                    if (session != PLAYER.currentSession) { break; }
                    ExplosionRev3 explodeMA = new ExplosionRev3(ExplosionType.antimatter_medium, source.position, Vector2.Zero, source.grid);
                    session.animations.Add(explodeMA);
                    if (CONFIG.sound) { SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }
                    break;

                // The session check comes first, so the slow effect is applied only in the
                // player's current session. Unlike the interdict, the new effect is queued on
                // `newEffects` instead of being added to `status`.
                case WeaponEffectType.graviton_eplosion_1:
                    if (session != PLAYER.currentSession) { break; }
                    if (battlescape == false && target.GetType() == typeof(Ship))
                    {
                        (target as Ship).newEffects.Enqueue(new GravitonSlowEffect(2500, 5));
                    }

                    if (!CONFIG.rendering) { break; }
                    
                    // Animation 27 serves all three graviton sizes and stays at the impact point.
                    SimplePointAnim vpPoint = ANIMBAG.getSimpleAnim(27);
                    vpPoint.position = source.position;
                    vpPoint.velocity = Vector2.Zero;
                    // Two system 10 bursts are layered on top of each other. The second is larger
                    // in its first two values and shorter in its fifth.
                    PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 0.22f, 1f, 5f, 80f, 0.06f, 0, 3);
                    PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 1.0f, 1.75f, 5f, 100f, 0.03f, 2, 0);
                    session.newAnims.Enqueue(vpPoint);
                    for (int i = 0; i < 15; i++)
                    {
                        // Same inward pull as the hellbore sparks, but at radius 28 in system 11.
                        // An offset of (28, 0, 0) gives a velocity of (−224, 0, 0).
                        Vector3 circlePoint = RANDOM.getCirclePoint3(28f);
                        PARTICLE.systems[11].addParticle(new Vector3(source.position, 0) + circlePoint, circlePoint * -8, 1f, 1f);
                    }
                    break;
                // The medium graviton uses slow values of 3800 and 5, with larger bursts and 35
                // sparks at radius 45.
                case WeaponEffectType.graviton_eplosion_2:
                    if (session != PLAYER.currentSession) { break; }
                    if (battlescape == false && target.GetType() == typeof(Ship))
                    {
                        (target as Ship).newEffects.Enqueue(new GravitonSlowEffect(3800, 5));
                    }

                    if (!CONFIG.rendering) { break; }

                    SimplePointAnim vpPoint2 = ANIMBAG.getSimpleAnim(27);
                    vpPoint2.position = source.position;
                    vpPoint2.velocity = Vector2.Zero;
                    PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 0.4f, 1f, 5f, 150f, 0.08f, 0, 3);
                    PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 1.0f, 1.8f, 5f, 170f, 0.04f, 2, 0);
                    session.newAnims.Enqueue(vpPoint2);
                    for (int i = 0; i < 35; i++)
                    {
                        Vector3 circlePoint = RANDOM.getCirclePoint3(45f);
                        PARTICLE.systems[11].addParticle(new Vector3(source.position, 0) + circlePoint, circlePoint * -8, 1f, 1f);
                    }
                    break;
                // The large graviton uses 5000 and 5. It adds a third burst with a larger 85/270
                // pair.
                case WeaponEffectType.graviton_eplosion_3:
                    if (session != PLAYER.currentSession) { break; }
                    if (battlescape == false && target.GetType() == typeof(Ship))
                    {
                        (target as Ship).newEffects.Enqueue(new GravitonSlowEffect(5000, 5));
                    }

                    if (!CONFIG.rendering) { break; }

                    SimplePointAnim vpPoint3 = ANIMBAG.getSimpleAnim(27);
                    vpPoint3.position = source.position;
                    vpPoint3.velocity = Vector2.Zero;
                    PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 0.5f, 1f, 5f, 210f, 0.09f, 0, 3);
                    PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 1.0f, 2f, 5f, 190f, 0.04f, 2, 0);
                    PARTICLE.systems[10].addParticle(new Vector3(source.position, 0), 1.0f, 1.2f, 85f, 270f, 0.03f, 2, 0);
                    session.newAnims.Enqueue(vpPoint3);
                    for (int i = 0; i < 35; i++)
                    {
                        Vector3 circlePoint = RANDOM.getCirclePoint3(45f);
                        PARTICLE.systems[11].addParticle(new Vector3(source.position, 0) + circlePoint, circlePoint * -8, 1f, 1f);
                    }
                    break;
                // Gameplay only, with no visuals or sound. Its slow uses 5000 and 7.
                case WeaponEffectType.graviton_eplosion_missile:
                    if (session != PLAYER.currentSession) { break; }
                    if (battlescape == false && target.GetType() == typeof(Ship))
                    {
                        (target as Ship).newEffects.Enqueue(new GravitonSlowEffect(5000, 7));
                    }

                    break;
                // The session check wraps the whole branch, sound included. Pellets are spawned as
                // in the other flak branches, and only the plain ballistic flash follows.
                case WeaponEffectType.flak_detonation_1:
                    if (session != PLAYER.currentSession) { break; }
                    if(CONFIG.sound){ SCREEN_MANAGER.GameSounds[(int)SFX.EXPLOSION_ROCKET].playAt(source.position); }

                    if(source.GetType() == typeof(Ship))
                    {
                        Ship s = source as Ship;                        
                        int numFired = 4 + RANDOM.Next(3);
                        for (int i = 0; i < numFired; i++)
                        {
                            Bullet bull = BULLETBAG.makeBullet(TurretType.t_b_flakPellet);                            
                            bull.position = s.position;
                            bull.rotationAngle = (float)(Math.PI * 2 * RANDOM.NextDouble());
                            bull.velocity = new Vector2();
                            bull.velocity.X = (float)Math.Sin(bull.rotationAngle) * bull.speed;
                            bull.velocity.Y = (float)Math.Cos(bull.rotationAngle + Math.PI) * bull.speed;
                            bull.lifespan = 0.05f + (float)(RANDOM.NextDouble() * 0.1);
                            bull.sourceFaction = s.faction;
                            bull.grid = s.grid;
                            session.localFireShot(bull);
                        }

                        // As in the shock flak branch, this `break` leaves the switch, so no flash
                        // particle is added with rendering off.
                        if (!CONFIG.rendering) { break; }
                        if (numFired > 5)
                        {
                            PointLightFlash.flash(.1f, new Vector2(.75f, 90f), Color.White, source.position);
                        }

                    }

                    // Also reached when the source was not a `Ship`. The flash particle then marks
                    // a detonation that fired no pellets.
                    if (!CONFIG.rendering) { break; }
                    PARTICLE.systems[(int)ParticleEffects.BALLISTIC_FLASH].addParticle(new Vector3(source.position, 0), Vector3.Zero);
                    break;

            }
        }
    }
}
