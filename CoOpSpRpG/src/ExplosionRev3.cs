/*
 * Runs one configurable explosion effect as an Animation. The constructor reads an ExplosionType
 * and sets the particle systems, light, shockwaves and shards. It scatters a few shard emitters
 * around the blast point and applies a physics impulse through the current session straight away.
 * After that, step advances on elapsed time through numbered stages. Their lengths come from
 * stageDuration and then a queue of two more durations. Stage 1 fires the one-shot core burst and
 * first shockwave and brightens the light, stage 2 fires the second shockwave and dims it, and
 * stage 3 turns it off.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace CoOpSpRpG {
    /// <summary>
    /// Has no drawing of its own. Everything it shows is particles, shockwaves and lightning queued
    /// into shared systems, plus the light published by bid. visible goes false once the stage
    /// queue runs dry.
    /// </summary>
    public class ExplosionRev3:Animation {
        /// <summary>
        /// Resets the per-instance flags first, because each case sets only the fields it needs.
        /// Then the switch fills in the type's settings and builds its shard arrays, and the
        /// impulse is applied last using the chosen radius and impulse. The vel argument is kept as
        /// the carrier velocity that step adds to shard motion.
        /// </summary>
        public ExplosionRev3(ExplosionType t, Vector2 pos, Vector2 vel, Point g) {
            velocity = vel;
            position = pos;
            grid = g;
            visible = true;
            disorted = false;
            emitted = false;
            emitted2 = false;
            hasShockwave1 = false;
            hasShockwave2 = false;
            velocityFactor = 1f;
            // Holds the lengths of the stages after the first. step dequeues one at each stage
            // change and ends the animation when none are left, so two entries here mean three
            // stages in all.
            stageDurations = new Queue<float>();
            shardTimer = 0;
            // Base speed multiplier for shard velocities. Each velocity component is a random
            // offset in the same range as the shard scatter, times this value.
            float shardSpeed = 60;
            // A type with no case keeps the defaults. shards stays null, density stays 0, no
            // shockwave flag is set, and stageDuration stays 0. The first step with positive
            // elapsed then finds an empty queue and marks the animation invisible, while the
            // constructor still calls doImpulse with radius and impulse of 0.
            switch(t) {
                // The largest orange blast: a 45-unit impulse radius, the biggest core (coreScale
                // 2.8, 300 particles) and the most shards. Its light can peak at 0.5 + 4.8 = 5.3
                // in step.
                case ExplosionType.huge_explosion: {
                        coreSystem = PARTICLE.systems[6];
                        shardSystem = PARTICLE.systems[7];
                        intense = 4.8f;
                        lightColor = new Color(255, 90, 14);
                        lightIntensity = new Vector2(0, 400);
                        waveRadius = 8;
                        radius = 45;
                        impulse = 12000;
                        initialTemp = 18000;
                        initialTempShard = 16000;
                        coreScale = 2.8f;
                        density = 300;
                        // The scatter square for shards is wude wide and centred on the blast.
                        // Here waveRadius 8 gives wude 14.4 and pude 7.2, so each offset is
                        // NextDouble*14.4 - 7.2.
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        shardSize = 3;
                        // Shard count is 10 plus RANDOM.Next(5). shardVels is sized from it, so
                        // the two arrays stay parallel and step indexes them together.
                        shards = new Vector3[10 + RANDOM.Next(5)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            // The shard starts at a random X/Y offset from the blast, with Z 0.
                            // With position.X 100 and NextDouble 0.25, X = 100 + 0.25*14.4 - 7.2 =
                            // 96.4.
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            // Velocity uses the same offset formula times shardSpeed, on all three
                            // axes. A NextDouble of 0.9 gives (0.9*14.4 - 7.2)*60 = 345.6 on that
                            // axis.
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        // step runs case 1 (burst and light ramp-up) first. animIndex goes up by
                        // one at each stage change.
                        animIndex = 1;
                        stageTimer = 0;
                        // Stage lengths are 0.8 s, then the queued 0.4 s and 2.6 s. So stage 1
                        // lasts 0.8 s, stage 2 lasts 0.4 s and stage 3 lasts 2.6 s before the
                        // effect goes invisible.
                        stageDuration = 0.8f;
                        stageDurations.Enqueue(0.4f);
                        stageDurations.Enqueue(2.6f);
                    }
                    break;
                // The same orange systems as huge_explosion, but smaller throughout: radius 15,
                // density 60, and 6 plus RANDOM.Next(2) shards. Stage 1 lasts 0.4 s.
                case ExplosionType.standard_reactor: {
                        coreSystem = PARTICLE.systems[6];
                        shardSystem = PARTICLE.systems[7];
                        intense = 1.8f;
                        lightColor = new Color(255, 90, 14);
                        lightIntensity = new Vector2(0, 400);
                        waveRadius = 6;
                        radius = 15;
                        impulse = 12000;
                        initialTemp = 14000;
                        initialTempShard = 10000;
                        coreScale = 1.2f;
                        density = 60;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        shardSize = 2;
                        shards = new Vector3[6 + RANDOM.Next(2)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        stageDuration = 0.4f;
                        stageDurations.Enqueue(0.4f);
                        stageDurations.Enqueue(2.6f);
                    }
                    break;
                // A scaled-down reactor blast. The impulse is 5000 over radius 8, the light Y
                // component is 200, and shardSize is 1. Its stages are 0.3, 0.3 and 2.4 s.
                case ExplosionType.small_reactor: {
                        coreSystem = PARTICLE.systems[6];
                        shardSystem = PARTICLE.systems[7];
                        intense = 0.9f;
                        lightColor = new Color(255, 90, 14);
                        lightIntensity = new Vector2(0, 200);
                        waveRadius = 5;
                        radius = 8;
                        impulse = 5000;
                        initialTemp = 12000;
                        initialTempShard = 8000;
                        coreScale = 1f;
                        density = 30;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        shardSize = 1;
                        shards = new Vector3[4 + RANDOM.Next(2)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        stageDuration = 0.3f;
                        stageDurations.Enqueue(0.3f);
                        stageDurations.Enqueue(2.4f);
                    }
                    break;
                // The smallest reactor case. It has 3 plus RANDOM.Next(2) shards of size 0.8, and
                // wude is 4*1.8 = 7.2, so shards start within 3.6 units of the blast on each axis.
                case ExplosionType.tiny_reactor: {
                        coreSystem = PARTICLE.systems[6];
                        shardSystem = PARTICLE.systems[7];
                        intense = 0.4f;
                        lightColor = new Color(255, 90, 14);
                        lightIntensity = new Vector2(0, 60);
                        waveRadius = 4;
                        radius = 5;
                        impulse = 4000;
                        initialTemp = 12000;
                        initialTempShard = 8000;
                        coreScale = 1f;
                        density = 20;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        shardSize = 0.8f;
                        shards = new Vector3[3 + RANDOM.Next(2)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        stageDuration = 0.3f;
                        stageDurations.Enqueue(0.3f);
                        stageDurations.Enqueue(2.4f);
                    }
                    break;
                // Hotter core and shard temperatures (16000/15000) than the reactor cases, with a
                // short 1.8 s last stage. small_missile below uses exactly the same values.
                case ExplosionType.mini_explode: {
                        coreSystem = PARTICLE.systems[6];
                        shardSystem = PARTICLE.systems[7];
                        intense = 0.55f;
                        lightColor = new Color(255, 90, 14);
                        lightIntensity = new Vector2(0, 40);
                        waveRadius = 3.5f;
                        radius = 5;
                        impulse = 2000;
                        initialTemp = 16000;
                        initialTempShard = 15000;
                        coreScale = 1f;
                        density = 20;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        shardSize = 0.7f;
                        shards = new Vector3[3 + RANDOM.Next(1)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        stageDuration = 0.3f;
                        stageDurations.Enqueue(0.3f);
                        stageDurations.Enqueue(1.8f);
                    }
                    break;
                // Every value matches mini_explode, including systems 6 and 7 and the 0.3/0.3/1.8
                // s stages.
                case ExplosionType.small_missile: {
                        coreSystem = PARTICLE.systems[6];
                        shardSystem = PARTICLE.systems[7];
                        intense = 0.55f;
                        lightColor = new Color(255, 90, 14);
                        lightIntensity = new Vector2(0, 40);
                        waveRadius = 3.5f;
                        radius = 5;
                        impulse = 2000;
                        initialTemp = 16000;
                        initialTempShard = 15000;
                        coreScale = 1f;
                        density = 20;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        shardSize = 0.7f;
                        shards = new Vector3[3 + RANDOM.Next(1)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        stageDuration = 0.3f;
                        stageDurations.Enqueue(0.3f);
                        stageDurations.Enqueue(1.8f);
                    }
                    break;
                // First antimatter case, which turns on both shockwaves. Wave 1 shrinks from 150
                // to 0 over 0.03 and wave 2 grows from 5 to 250 over 0.065. Both are passed to
                // PARTICLE.systems[10] along with their map and normal ids. waveNormalIntensity1/2
                // keep their default of 1.
                case ExplosionType.antimatter_standard: {
                        waveInitial1 = 150;
                        waveFinal1 = 0;
                        waveDuration1 = 0.030f;
                        waveIntensity1 = 1;
                        waveMapID1 = 1;
                        waveNormalID1 = 0;
                        waveInitial2 = 5;
                        waveFinal2 = 250;
                        waveDuration2 = 0.065f;
                        waveIntensity2 = 1;
                        waveMapID2 = 1;
                        waveNormalID2 = 2;
                        hasShockwave1 = true;
                        hasShockwave2 = true;
                        // Core and shards share system 9, so both the burst and the shard trails
                        // go into the same particle pool.
                        coreSystem = PARTICLE.systems[9];
                        shardSystem = PARTICLE.systems[9];
                        intense = 2f;
                        lightColor = new Color(255, 225, 120);
                        lightIntensity = new Vector2(0, 400);
                        waveRadius = 6;
                        radius = 15;
                        impulse = 12000;
                        initialTemp = 14000;
                        initialTempShard = 10000;
                        coreScale = 1.2f;
                        density = 60;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        shardSize = 2;
                        shards = new Vector3[8 + RANDOM.Next(2)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        // Stage 1 is 0.2 s here, and the queue holds 0.3 s and 2.6 s. So the
                        // second shockwave fires 0.2 s in and the light has faded by 0.5 s.
                        stageDuration = 0.2f;
                        stageDurations.Enqueue(0.3f);
                        stageDurations.Enqueue(2.6f);
                    }
                    break;
                // A smaller antimatter blast with much shorter stages: 0.2, 0.2 and 0.4 s, so the
                // whole effect ends after about 0.8 s. Wave 1 shrinks from 50 and wave 2 grows to
                // 80.
                case ExplosionType.antimatter_tiny: {
                        waveInitial1 = 50f;
                        waveFinal1 = 0f;
                        waveDuration1 = 0.030f;
                        waveIntensity1 = 1;
                        waveMapID1 = 1;
                        waveNormalID1 = 0;
                        waveInitial2 = 4;
                        waveFinal2 = 80;
                        waveDuration2 = 0.065f;
                        waveIntensity2 = 1;
                        waveMapID2 = 1;
                        waveNormalID2 = 2;
                        hasShockwave1 = true;
                        hasShockwave2 = true;
                        coreSystem = PARTICLE.systems[9];
                        shardSystem = PARTICLE.systems[9];
                        intense = 1f;
                        lightColor = new Color(255, 225, 120);
                        lightIntensity = new Vector2(0f, 80f);
                        waveRadius = 5;
                        radius = 8;
                        impulse = 2000;
                        initialTemp = 14000;
                        initialTempShard = 10000;
                        coreScale = 1f;
                        density = 25;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        shardSize = 0.8f;
                        shards = new Vector3[2 + RANDOM.Next(1)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        stageDuration = 0.2f;
                        stageDurations.Enqueue(0.2f);
                        stageDurations.Enqueue(0.4f);
                    }
                    break;
                // Between antimatter_tiny and antimatter_standard. Wave 2 reaches 115 over 0.07,
                // the impulse is 4000 over radius 9, and the stages are 0.2, 0.2 and 0.45 s.
                case ExplosionType.antimatter_medium: {
                        waveInitial1 = 75f;
                        waveFinal1 = 0f;
                        waveDuration1 = 0.030f;
                        waveIntensity1 = 1;
                        waveMapID1 = 1;
                        waveNormalID1 = 0;
                        waveInitial2 = 4;
                        waveFinal2 = 115;
                        waveDuration2 = 0.070f;
                        waveIntensity2 = 1;
                        waveMapID2 = 1;
                        waveNormalID2 = 2;
                        hasShockwave1 = true;
                        hasShockwave2 = true;
                        coreSystem = PARTICLE.systems[9];
                        shardSystem = PARTICLE.systems[9];
                        intense = 1.5f;
                        lightColor = new Color(255, 225, 120);
                        lightIntensity = new Vector2(0f, 200f);
                        waveRadius = 6;
                        radius = 9;
                        impulse = 4000;
                        initialTemp = 14000;
                        initialTempShard = 10000;
                        coreScale = 1f;
                        density = 28;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        shardSize = 0.8f;
                        shards = new Vector3[2 + RANDOM.Next(1)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        stageDuration = 0.2f;
                        stageDurations.Enqueue(0.2f);
                        stageDurations.Enqueue(0.45f);
                    }
                    break;
                // Uses system 13 for both core and shards and otherwise copies the mini_explode
                // numbers.
                case ExplosionType.blood_death: {
                        coreSystem = PARTICLE.systems[13];
                        shardSystem = PARTICLE.systems[13];
                        intense = 0.55f;
                        lightColor = new Color(255, 90, 14);
                        lightIntensity = new Vector2(0, 40);
                        waveRadius = 3.5f;
                        radius = 5;
                        impulse = 2000;
                        initialTemp = 16000;
                        initialTempShard = 15000;
                        coreScale = 1f;
                        density = 20;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        shardSize = 0.7f;
                        shards = new Vector3[3 + RANDOM.Next(1)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        stageDuration = 0.3f;
                        stageDurations.Enqueue(0.3f);
                        stageDurations.Enqueue(1.8f);
                        // This break sits inside the case block instead of after it. Control still
                        // leaves the switch at the same point, so the behaviour matches the other
                        // cases.
                        break;
                    }
                // Both waves grow here (20 to 650 and 10 to 780), and each sets its own normal
                // intensity instead of the default 1. The 42500 impulse over radius 40 is the
                // strongest of the types that set one. The very short stages mean the whole
                // timeline is only about 0.02 s.
                case ExplosionType.sinidal_pulse: {
                        waveInitial1 = 20;
                        waveFinal1 = 650;
                        waveDuration1 = 0.25f;
                        waveIntensity1 = 3;
                        waveNormalIntensity1 = 0.2f;
                        waveMapID1 = 3;
                        waveNormalID1 = 0;
                        waveInitial2 = 10;
                        waveFinal2 = 780;
                        waveDuration2 = 0.31f;
                        waveIntensity2 = 0.4f;
                        waveNormalIntensity2 = 0.4f;
                        waveMapID2 = 4;
                        waveNormalID2 = 5;
                        hasShockwave1 = true;
                        hasShockwave2 = true;
                        coreSystem = PARTICLE.systems[11];
                        shardSystem = PARTICLE.systems[11];
                        intense = 2.5f;
                        lightColor = new Color(127, 225, 230);
                        lightIntensity = new Vector2(5, 200);
                        waveRadius = 21;
                        radius = 40;
                        impulse = 42500f;
                        initialTemp = 14000;
                        initialTempShard = 10000;
                        coreScale = 1f;
                        density = 45;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        shardSize = 10.8f;
                        shards = new Vector3[2 + RANDOM.Next(1)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        // Stage lengths are 0.01 s, then 0 s, then 0.01 s. Stage 2's shockwave
                        // fires on the step that enters it, but the next step leaves that stage at
                        // once because any positive elapsed exceeds 0.
                        stageDuration = 0.01f;
                        stageDurations.Enqueue(0f);
                        stageDurations.Enqueue(0.01f);
                    }
                    break;
                // wave1 is filled in but hasShockwave1 is false, so step emits only the second
                // wave (55 to 125). Core and shards use different systems (1 and 14). The light
                // colour and the nonzero X in lightIntensity are specific to this type.
                case ExplosionType.lance_impact:{
                        waveInitial1 = 150;
                        waveFinal1 = 0;
                        waveDuration1 = 0.030f;
                        waveIntensity1 = 1;
                        waveMapID1 = 1;
                        waveNormalID1 = 0;
                        waveNormalIntensity1 = 0.05f;
                        waveInitial2 = 55;
                        waveFinal2 = 125;
                        waveDuration2 = 0.065f;
                        waveIntensity2 = 1;
                        waveMapID2 = 0;
                        waveNormalID2 = 4;
                        waveNormalIntensity2 = 0.3f;
                        hasShockwave1 = false;
                        hasShockwave2 = true;
                        coreSystem = PARTICLE.systems[1];
                        shardSystem = PARTICLE.systems[14];
                        intense = 2f;
                        lightColor = new Color(128, 160, 256);
                        lightIntensity = new Vector2(1.8f, 250);
                        waveRadius = 6;
                        radius = 8;
                        impulse = 12000;
                        initialTemp = 14000;
                        initialTempShard = 10000;
                        coreScale = 1.2f;
                        // With density 0 the core-burst loop in step never runs. This type shows
                        // only shards, the second wave and the light.
                        density = 0;
                        // A tighter scatter than the 1.8 factor used elsewhere: 6*1.2 = 7.2 wide,
                        // so offsets run from -3.6 upward.
                        float wude = waveRadius * 1.2f;
                        float pude = wude / 2;
                        shardSize = 0.7f;
                        shards = new Vector3[6 + RANDOM.Next(2)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            // Shards are also pushed ahead along the impact velocity by a tenth of
                            // it. With vel (200, 0) every shard starts 20 units further along X.
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude) + (vel.X / 10), position.Y + (float)(RANDOM.NextDouble() * wude - pude) + (vel.Y / 10), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        stageDuration = 0.2f;
                        stageDurations.Enqueue(0.2f);
                        stageDurations.Enqueue(0.5f);
                    }
                    break;
                // Like antimatter_standard, but both waves are larger and slower: wave 1 shrinks
                // from 230 over 0.055, and wave 2 grows from 5 to 270 over 0.102.
                case ExplosionType.antimatter_large: {
                        waveInitial1 = 230f;
                        waveFinal1 = 0f;
                        waveDuration1 = 0.055f;
                        waveIntensity1 = 1;
                        waveMapID1 = 1;
                        waveNormalID1 = 0;
                        waveInitial2 = 5;
                        waveFinal2 = 270;
                        waveDuration2 = 0.102f;
                        waveIntensity2 = 1;
                        waveMapID2 = 1;
                        waveNormalID2 = 2;
                        hasShockwave1 = true;
                        hasShockwave2 = true;
                        coreSystem = PARTICLE.systems[9];
                        shardSystem = PARTICLE.systems[9];
                        intense = 2f;
                        lightColor = new Color(255, 225, 120);
                        lightIntensity = new Vector2(0, 400);
                        waveRadius = 6;
                        radius = 15;
                        impulse = 12000;
                        initialTemp = 14000;
                        initialTempShard = 10000;
                        coreScale = 1.2f;
                        density = 60;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        shardSize = 2;
                        shards = new Vector3[8 + RANDOM.Next(2)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        stageDuration = 0.2f;
                        stageDurations.Enqueue(0.3f);
                        stageDurations.Enqueue(2.6f);
                    }
                    break;
                // Blue light on system 11. Wave 1 uses map 0 and normal 3; wave 2 grows to 125
                // with intensity 3 and map 2.
                case ExplosionType.graviton_missile: {
                        waveInitial1 = 110f;
                        waveFinal1 = 0f;
                        waveDuration1 = 0.085f;
                        waveIntensity1 = 1;
                        waveMapID1 = 0;
                        waveNormalID1 = 3;
                        waveInitial2 = 5;
                        waveFinal2 = 125;
                        waveDuration2 = 0.080f;
                        waveIntensity2 = 3;
                        waveMapID2 = 2;
                        waveNormalID2 = 0;
                        hasShockwave1 = true;
                        hasShockwave2 = true;
                        coreSystem = PARTICLE.systems[11];
                        shardSystem = PARTICLE.systems[11];
                        intense = 1.85f;
                        lightColor = new Color(10, 100, 255);
                        lightIntensity = new Vector2(0, 320);
                        waveRadius = 6;
                        radius = 15;
                        impulse = 12000;
                        initialTemp = 14000;
                        initialTempShard = 10000;
                        // A core scale of 4.2 makes each of the 60 burst particles larger than in
                        // any other case here.
                        coreScale = 4.2f;
                        density = 60;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        shardSize = 2;
                        shards = new Vector3[8 + RANDOM.Next(2)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        stageDuration = 0.2f;
                        stageDurations.Enqueue(0.3f);
                        stageDurations.Enqueue(2.6f);
                    }
                    break;
                // An orange blast like mini_explode but with hotter temperatures (20000/18000).
                // Its shards move against the carrier velocity (see velocityFactor below).
                case ExplosionType.ap_missile: {
                        coreSystem = PARTICLE.systems[6];
                        shardSystem = PARTICLE.systems[7];
                        intense = 1.55f;
                        lightColor = new Color(255, 70, 8);
                        lightIntensity = new Vector2(0, 35);
                        waveRadius = 3.5f;
                        radius = 4;
                        impulse = 1500;
                        initialTemp = 20000;
                        initialTempShard = 18000;
                        coreScale = 1f;
                        density = 20;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        shardSize = 0.7f;
                        shards = new Vector3[3 + RANDOM.Next(1)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            // The Y component is multiplied by -shardSpeed. Since the random
                            // offset ranges over both signs, this mirrors each sample without
                            // narrowing the range.
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * -shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        stageDuration = 0.3f;
                        stageDurations.Enqueue(0.3f);
                        stageDurations.Enqueue(1.8f);
                        // step multiplies the carrier velocity by this factor when moving shards.
                        // With -1, shards drift opposite to vel: for vel (0, 300), each tick moves
                        // them by -300*elapsed in Y.
                        velocityFactor = -1f;
                    }
                    break;
                // Same wave, shard and impulse values as antimatter_large, with an orange light.
                case ExplosionType.fission_torpedo: {
                        waveInitial1 = 230f;
                        waveFinal1 = 0f;
                        waveDuration1 = 0.055f;
                        waveIntensity1 = 1;
                        waveMapID1 = 1;
                        waveNormalID1 = 0;
                        waveInitial2 = 5;
                        waveFinal2 = 270;
                        waveDuration2 = 0.102f;
                        waveIntensity2 = 1;
                        waveMapID2 = 1;
                        waveNormalID2 = 2;
                        hasShockwave1 = true;
                        hasShockwave2 = true;
                        coreSystem = PARTICLE.systems[9];
                        shardSystem = PARTICLE.systems[9];
                        intense = 2f;
                        lightColor = new Color(255, 125, 48);
                        lightIntensity = new Vector2(0, 400);
                        waveRadius = 6;
                        radius = 15;
                        impulse = 12000;
                        initialTemp = 14000;
                        initialTempShard = 10000;
                        coreScale = 1.2f;
                        density = 60;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        shardSize = 2;
                        shards = new Vector3[8 + RANDOM.Next(2)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        // Starting at 3 means the first stage runs only the light-off branch. The
                        // next two stage changes raise animIndex to 4 and 5, and no case handles
                        // those. So in step this type never reaches the core burst, the shockwaves
                        // or the shard trails, and only the constructor impulse and the stage
                        // timing apply.
                        animIndex = 3;
                        stageTimer = 0;
                        stageDuration = 0.2f;
                        stageDurations.Enqueue(0.3f);
                        stageDurations.Enqueue(2.6f);
                    }
                    break;
                // Sets only the first shockwave, so hasShockwave2 stays false from the constructor
                // reset. Wave 1 goes from 100 to 50 over 0.215 with low intensity 0.11.
                case ExplosionType.quarkSmall: {
                        waveInitial1 = 100f;
                        waveFinal1 = 50f;
                        waveDuration1 = 0.215f;
                        waveIntensity1 = 0.11f;
                        waveMapID1 = 0;
                        waveNormalIntensity1 = 0.115f;
                        waveNormalID1 = 3;
                        hasShockwave1 = true;
                        coreSystem = PARTICLE.systems[33];
                        shardSystem = PARTICLE.systems[33];
                        intense = 1.8f;
                        lightColor = new Color(255, 0, 5);
                        lightIntensity = new Vector2(0, 400);
                        waveRadius = 4;
                        radius = 11;
                        impulse = 8000;
                        // Both temperatures are 1 for all quark types, unlike the thousands used
                        // elsewhere. They are passed unchanged as the third addParticle argument.
                        initialTemp = 1;
                        initialTempShard = 1;
                        coreScale = 0.6f;
                        density = 50;
                        // The scatter factor here is 1.4: wude = 4*1.4 = 5.6 and pude = 2.8.
                        float wude = waveRadius * 1.4f;
                        float pude = wude / 2;
                        // Sends step's stage-1 shard update down the wobbling branch. Each shard
                        // is pushed sideways by sin((completion - 0.01)*18)*5.5 on every emission
                        // tick.
                        disorted = true;
                        disortFrequency = 18;
                        disortionAmplitude = 5.5f;
                        shardSize = 1.15f;
                        shards = new Vector3[3 + RANDOM.Next(1)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        stageDuration = 0.4f;
                        stageDurations.Enqueue(0.4f);
                        stageDurations.Enqueue(2.6f);
                    }
                    break;
                // A larger single-wave quark blast. Wave 1 goes from 200 to 100 over 0.415, with
                // normal intensity 0.245 and 4 plus RANDOM.Next(2) shards of size 1.85.
                case ExplosionType.quarkMedium: {
                        waveInitial1 = 200f;
                        waveFinal1 = 100f;
                        waveDuration1 = 0.415f;
                        waveIntensity1 = 0.11f;
                        waveMapID1 = 0;
                        waveNormalIntensity1 = 0.245f;
                        waveNormalID1 = 3;
                        hasShockwave1 = true;
                        coreSystem = PARTICLE.systems[33];
                        shardSystem = PARTICLE.systems[33];
                        intense = 1.8f;
                        lightColor = new Color(255, 0, 5);
                        lightIntensity = new Vector2(0, 400);
                        waveRadius = 6;
                        radius = 15;
                        impulse = 12000;
                        initialTemp = 1;
                        initialTempShard = 1;
                        coreScale = 1.2f;
                        density = 60;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        disorted = true;
                        disortFrequency = 18;
                        disortionAmplitude = 5.5f;
                        shardSize = 1.85f;
                        shards = new Vector3[4 + RANDOM.Next(2)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        stageDuration = 0.4f;
                        stageDurations.Enqueue(0.4f);
                        stageDurations.Enqueue(2.6f);
                    }
                    break;
                // Adds the second wave (100 to 380 over 0.315) to the medium quark settings. The
                // wobble is stronger, with amplitude 7.5, and the impulse is 16000 over radius 18.
                case ExplosionType.quarkLarge: {
                        waveInitial1 = 200f;
                        waveFinal1 = 100f;
                        waveDuration1 = 0.415f;
                        waveIntensity1 = 0.11f;
                        waveMapID1 = 0;
                        waveNormalIntensity1 = 0.145f;
                        waveNormalID1 = 3;
                        hasShockwave1 = true;
                        waveInitial2 = 100f;
                        waveFinal2 = 380f;
                        waveDuration2 = 0.315f;
                        waveIntensity2 = 0.11f;
                        waveMapID2 = 0;
                        waveNormalIntensity2 = 0.145f;
                        waveNormalID2 = 1;
                        hasShockwave2 = true;
                        coreSystem = PARTICLE.systems[33];
                        shardSystem = PARTICLE.systems[33];
                        intense = 3.8f;
                        lightColor = new Color(255, 0, 5);
                        lightIntensity = new Vector2(0, 400);
                        waveRadius = 11f;
                        radius = 18;
                        impulse = 16000;
                        initialTemp = 1;
                        initialTempShard = 1;
                        coreScale = 2f;
                        density = 80;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        disorted = true;
                        disortFrequency = 18;
                        disortionAmplitude = 7.5f;
                        shardSize = 2.35f;
                        shards = new Vector3[5 + RANDOM.Next(2)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        stageDuration = 0.4f;
                        stageDurations.Enqueue(0.4f);
                        stageDurations.Enqueue(2.6f);
                    }
                    break;
                // Same as quarkLarge apart from radius 19, 6 plus RANDOM.Next(1) shards, and
                // lightning.
                case ExplosionType.quarkHuge: {
                        waveInitial1 = 200f;
                        waveFinal1 = 100f;
                        waveDuration1 = 0.415f;
                        waveIntensity1 = 0.11f;
                        waveMapID1 = 0;
                        waveNormalIntensity1 = 0.145f;
                        waveNormalID1 = 3;
                        hasShockwave1 = true;
                        waveInitial2 = 100f;
                        waveFinal2 = 380f;
                        waveDuration2 = 0.315f;
                        waveIntensity2 = 0.11f;
                        waveMapID2 = 0;
                        waveNormalIntensity2 = 0.145f;
                        waveNormalID2 = 1;
                        hasShockwave2 = true;
                        coreSystem = PARTICLE.systems[33];
                        shardSystem = PARTICLE.systems[33];
                        intense = 3.8f;
                        lightColor = new Color(255, 0, 5);
                        lightIntensity = new Vector2(0, 400);
                        waveRadius = 11f;
                        radius = 19;
                        impulse = 16000;
                        initialTemp = 1;
                        initialTempShard = 1;
                        coreScale = 2f;
                        density = 80;
                        float wude = waveRadius * 1.8f;
                        float pude = wude / 2;
                        disorted = true;
                        // This is the only type that sets lightning. step then has a 10% chance on
                        // each shard tick, in stages 1 and 2, to draw bolts from the blast centre
                        // toward every shard.
                        lightning = true;
                        lightningColor = new Color(255, 40, 40, 255);
                        disortFrequency = 18;
                        disortionAmplitude = 7.5f;
                        shardSize = 2.35f;
                        shards = new Vector3[6 + RANDOM.Next(1)];
                        shardVels = new Vector3[shards.Length];
                        for(int i = 0; i < shards.Length; i++) {
                            shards[i] = new Vector3(position.X + (float)(RANDOM.NextDouble() * wude - pude), position.Y + (float)(RANDOM.NextDouble() * wude - pude), 0);
                            shardVels[i] = new Vector3((float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed, (float)(RANDOM.NextDouble() * wude - pude) * shardSpeed);
                        }
                        animIndex = 1;
                        stageTimer = 0;
                        stageDuration = 0.4f;
                        stageDurations.Enqueue(0.4f);
                        stageDurations.Enqueue(2.6f);
                    }
                    break;
            }
            // The impulse is applied once here at creation, not over time in step, using the
            // radius and impulse from the chosen case.
            PLAYER.currentSession.doImpulse(radius, impulse, position, grid);
        }
        /// <summary>
        /// Shockwave settings: start and end sizes, duration, intensity, map id and normal id for
        /// each of the two waves. step passes them to PARTICLE.systems[10] only when
        /// hasShockwave1/hasShockwave2 is set.
        /// </summary>
        float waveInitial1;
        float waveFinal1;
        float waveDuration1;
        float waveIntensity1;
        byte waveMapID1;
        byte waveNormalID1;
        float waveInitial2;
        float waveFinal2;
        float waveDuration2;
        float waveIntensity2;
        byte waveMapID2;
        byte waveNormalID2;
        /// <summary>
        /// Used only in the constructor, to size the shard scatter square (wude) and the velocity
        /// range.
        /// </summary>
        float waveRadius;
        /// <summary>
        /// Types that do not set a normal intensity pass this default of 1 to the shockwave.
        /// </summary>
        float waveNormalIntensity1 = 1f;
        float waveNormalIntensity2 = 1f;
        /// <summary>
        /// Serves as both the doImpulse radius and the radius of the hemisphere the core burst
        /// particles start on.
        /// </summary>
        float radius;
        float impulse;
        /// <summary>
        /// position is the fixed blast centre used for the core burst, shockwaves, lightning origin
        /// and light. velocity is the carrier velocity added to shard movement on emission ticks.
        /// </summary>
        Vector2 position;
        Vector2 velocity;
        float shardSize = 1;
        Color lightColor;
        /// <summary>
        /// Seconds spent in the current stage, reset to 0 at each stage change. stageDuration is
        /// that stage's length.
        /// </summary>
        float stageTimer;
        float stageDuration;
        /// <summary>
        /// Peak added to the base light of 0.5. Light X climbs to 0.5 + intense by the end of stage
        /// 1 and then falls back to 0 across stage 2.
        /// </summary>
        float intense;
        float initialTemp;
        float initialTempShard;
        float coreScale;
        /// <summary>
        /// Number of core particles emitted in the one-shot burst. It is compared directly in the
        /// loop, so 0 emits none.
        /// </summary>
        float density;
        /// <summary>
        /// 1 for every type except ap_missile, which sets -1 to make shards trail against the
        /// carrier velocity.
        /// </summary>
        float velocityFactor;
        /// <summary>
        /// Shard emitter positions and their velocities, kept as parallel arrays of equal length.
        /// step updates both in place and drops trail particles at each shard position.
        /// </summary>
        Vector3[] shards;
        Vector3[] shardVels;
        /// <summary>
        /// The current stage number, which picks the case in step. It starts at 1 except for
        /// fission_torpedo and goes up by one at each stage change.
        /// </summary>
        int animIndex;
        /// <summary>
        /// lightIntensity.Y is set once per type and passed unchanged to bid. Only X is animated by
        /// step.
        /// </summary>
        Queue<float> stageDurations; Vector2 lightIntensity;
        /// <summary>
        /// When disorted is true, stage 1 shards wobble sideways on an oscillation set by
        /// disortFrequency (radians per unit of completion) and disortionAmplitude (units per
        /// tick).
        /// </summary>
        bool disorted;
        float disortFrequency, disortionAmplitude;
        bool lightningFired;
        bool lightning;
        Color lightningColor;
        const float svariation = 0.4f; const float sconst = 0.6f;
        /// <summary>
        /// Accumulates elapsed time between shard emission ticks. It is reset to 0 on each tick, so
        /// any overshoot is dropped rather than carried forward.
        /// </summary>
        float shardTimer;
        /// <summary>
        /// emitted and emitted2 make the stage 1 burst/first wave and the stage 2 wave fire once
        /// each. hasShockwave1/2 decide whether those waves exist at all.
        /// </summary>
        bool emitted; bool emitted2; bool hasShockwave1, hasShockwave2;
        /// <summary>
        /// Scale for the random velocity jitter given to shard trail particles and the offset of
        /// lightning bolt targets. With NextDouble 0.25, (0.25 - 1)*16 = -12.
        /// </summary>
        const float spreadX = 16; const float spreadY = 16;
        /// <summary>
        /// Set per type from PARTICLE.systems. A type with no case leaves them null, which step
        /// never touches because shards is null and density is 0.
        /// </summary>
        ParticleSystem coreSystem; ParticleSystem shardSystem;
        /// <summary>
        /// Advances the stage timer, switches stage when it passes the current duration, then runs
        /// the work for the current animIndex. Every timed quantity here (completion, update, shard
        /// moves) is derived from elapsed and the current stageDuration.
        /// </summary>
        public override void step(float elapsed, BattleSession session) {
            stageTimer += elapsed;
            // The comparison is strict, so a timer exactly equal to the duration stays in the
            // stage and completion can reach 1. For standard_reactor with elapsed 0.016, stage 1
            // ends on the 26th step (0.416 > 0.4).
            if(stageTimer > stageDuration) {
                stageTimer = 0;
                animIndex++;
                // Each stage change takes the next queued length. With the usual two entries,
                // stage 3's length is the last one dequeued.
                if(stageDurations.Count > 0)
                    stageDuration = stageDurations.Dequeue();
                else {
                    // The queue is empty, so the final stage is over. The animation hides itself
                    // and skips the rest of this step.
                    visible = false;
                    return;
                }
            }
            // Fraction of the current stage done, from 0 just after a stage change up to 1.
            // completionalt runs the other way, from 1 down to 0.
            float completion = stageTimer / stageDuration;
            float completionalt = 1 - completion;
            // Share of the stage covered by this step, used as the velocity decay factor. With
            // elapsed 0.02 and stageDuration 0.8 it is 0.025, so a tick removes 2.5% of each
            // shard's velocity.
            float update = elapsed / stageDuration;
            switch(animIndex) {
                // Stage 1: shards move and drop trail particles, the core burst and first wave
                // fire once, and the light ramps up.
                case 1:
                    if(shards != null) {
                        // The plain shard path, with no sideways wobble and no lightning.
                        if(!disorted) {
                            shardTimer += elapsed;
                            // Trail particles and carrier drift happen only on ticks at least 0.01
                            // s apart. On other steps only the cheaper integration in the else
                            // branch runs.
                            if(shardTimer >= 0.01f) {
                                shardTimer = 0;
                                for(int i = 0; i < shards.Length; i++) {
                                    shards[i] += shardVels[i] * elapsed;
                                    // Adds the carrier velocity, scaled by velocityFactor, on
                                    // ticks only. Between ticks shards move by their own velocity
                                    // alone.
                                    shards[i].X += velocity.X * elapsed * velocityFactor;
                                    shards[i].Y += velocity.Y * elapsed * velocityFactor;
                                    // Damps the velocity by the stage fraction covered this step,
                                    // so shards slow over the stage.
                                    shardVels[i] -= shardVels[i] * update;
                                    // Drops a trail particle at the shard with a random jitter
                                    // velocity and the shard temperature. Its size runs from 2x
                                    // shardSize at the stage start to 1x at the end, because of
                                    // completionalt + 1.
                                    shardSystem.addParticle(shards[i], new Vector3((float)(RANDOM.NextDouble() - 1) * spreadX, (float)(RANDOM.NextDouble() - 1) * spreadY, (float)(RANDOM.NextDouble() - 1) * spreadX), initialTempShard, shardSize * (completionalt + 1));
                                }
                            } else {
                                // On non-tick steps shards keep moving but lose only half as much
                                // velocity (0.5 * update) and emit nothing.
                                for(int i = 0; i < shards.Length; i++) {
                                    shards[i] += shardVels[i] * elapsed;
                                    shardVels[i] -= shardVels[i] * .5f * update;
                                }
                            }
                        } else {
                            // The wobbling path used by disorted (quark) types. It uses the same
                            // tick throttle, with optional lightning before the shards move.
                            shardTimer += elapsed;
                            if(shardTimer >= 0.01f) {
                                // Lightning is only possible for types that set it. It fires on
                                // about one in ten ticks, sending one bolt per shard from the
                                // blast centre to a jittered point near that shard.
                                if(lightning && RANDOM.chance(0.1f)) {
                                    for(int i = 0; i < shards.Length; i++) {
                                        lightningFired = true;
                                        PARTICLE.ligSystems[1].CreatePropagatedBolt(new Vector3(position.X, position.Y, 0), shards[i] + new Vector3((float)(RANDOM.NextDouble() - 1) * spreadX, (float)(RANDOM.NextDouble() - 1) * spreadY, (float)(RANDOM.NextDouble() - 1) * spreadX), 30, lightningColor);
                                    }
                                }

                                shardTimer = 0;
                                for(int i = 0; i < shards.Length; i++) {
                                    // The wobble direction is derived from the shard's own
                                    // heading, so each shard swerves perpendicular to where it is
                                    // going.
                                    Vector3 normalizedVelocity = Vector3.Normalize(shardVels[i]);
                                    // The oscillation runs on stage completion rather than elapsed
                                    // time. With frequency 18 at completion 0.5, sin(0.49*18) ≈
                                    // 0.57, and with amplitude 5.5 the push is about 3.1 units.
                                    float offsetPhase = (float)Math.Sin((completion - 0.01f) * disortFrequency);
                                    // (y, -x, 0) is the heading rotated a quarter turn in the XY
                                    // plane, so the push is sideways and ignores Z.
                                    Vector3 offsetVelocity = new Vector3(normalizedVelocity.Y, -normalizedVelocity.X, 0) * offsetPhase * disortionAmplitude;
                                    // The sideways push is added as a fixed displacement per tick,
                                    // not scaled by elapsed. So the wobble distance depends on how
                                    // often ticks occur.
                                    shards[i] += shardVels[i] * elapsed + offsetVelocity;
                                    shards[i].X += velocity.X * elapsed * velocityFactor;
                                    shards[i].Y += velocity.Y * elapsed * velocityFactor;
                                    shardVels[i] -= shardVels[i] * update;
                                    shardSystem.addParticle(shards[i], new Vector3((float)(RANDOM.NextDouble() - 1) * spreadX, (float)(RANDOM.NextDouble() - 1) * spreadY, (float)(RANDOM.NextDouble() - 1) * spreadX), initialTempShard, shardSize * (completionalt + 1));
                                }
                            } else {
                                for(int i = 0; i < shards.Length; i++) {
                                    shards[i] += shardVels[i] * elapsed;
                                    shardVels[i] -= shardVels[i] * .5f * update;
                                }
                            }
                        }
                    }
                    // The core burst and first shockwave fire on the first step that reaches stage
                    // 1. emitted keeps them from repeating on later steps.
                    if(!emitted) {
                        for(int i = 0; i < density; i++) {
                            // Each core particle starts on a hemisphere of the blast radius around
                            // the centre, on the +Z side.
                            Vector3 pos = getHalfSphereSurfacePoint(radius);
                            // Velocity is twice the offset in X and Y and 2.8 times it in Z. For
                            // the offset (7.5, 0, 13) that is (15, 0, 36.4), so particles fly
                            // outward and rise faster.
                            coreSystem.addParticle(new Vector3(position, 0) + pos, new Vector3(pos.X * 2, pos.Y * 2, pos.Z * 2.8f), initialTemp, coreScale);
                        }
                        // Sends the first wave to the shared shockwave system (index 10), with the
                        // normal intensity, intensity, start and end size, duration, map id and
                        // normal id set by the constructor.
                        if(hasShockwave1) {
                            PARTICLE.systems[10].addParticle(new Vector3(position, 0), waveNormalIntensity1, waveIntensity1, waveInitial1, waveFinal1, waveDuration1, waveMapID1, waveNormalID1);
                        }
                        emitted = true;
                    }
                    // The light climbs linearly through the stage. For huge_explosion it is 0.5 +
                    // 4.8*0.5 = 2.9 at mid-stage and 5.3 at the end.
                    lightIntensity.X = 0.5f + (intense * completion);
                    break;
                // Stage 2: the second wave fires once, shards keep trailing at a slower tick rate,
                // and the light fades.
                case 2:
                    // emitted2 is set only when a second wave exists. Types without one simply
                    // skip this check on every stage 2 step.
                    if(!emitted2 && hasShockwave2) {
                        PARTICLE.systems[10].addParticle(new Vector3(position, 0), waveNormalIntensity2, waveIntensity2, waveInitial2, waveFinal2, waveDuration2, waveMapID2, waveNormalID2);
                        emitted2 = true;
                    }
                    if(shards != null) {
                        shardTimer += elapsed;
                        // Stage 2 shard ticks are at least 0.02 s apart, half the stage 1 rate, so
                        // fewer trail particles are emitted.
                        if(shardTimer >= 0.02f) {
                            // The same lightning roll as in stage 1. Here it applies to lightning
                            // types whether or not they wobble, and the shards move without a
                            // sideways push.
                            if(lightning && RANDOM.chance(0.1f)) {
                                for(int i = 0; i < shards.Length; i++) {
                                    lightningFired = true;
                                    PARTICLE.ligSystems[1].CreatePropagatedBolt(new Vector3(position.X, position.Y, 0), shards[i] + new Vector3((float)(RANDOM.NextDouble() - 1) * spreadX, (float)(RANDOM.NextDouble() - 1) * spreadY, (float)(RANDOM.NextDouble() - 1) * spreadX), 30, lightningColor);
                                }
                            }
                            shardTimer = 0;
                            for(int i = 0; i < shards.Length; i++) {
                                shards[i] += shardVels[i] * elapsed;
                                shards[i].X += velocity.X * elapsed * velocityFactor;
                                shards[i].Y += velocity.Y * elapsed * velocityFactor;
                                shardVels[i] -= shardVels[i] * update;
                                // Trail size now runs from shardSize down to 0 over the stage, so
                                // the shard trails shrink away as the stage ends.
                                shardSystem.addParticle(shards[i], new Vector3((float)(RANDOM.NextDouble() - 1) * spreadX, (float)(RANDOM.NextDouble() - 1) * spreadY, (float)(RANDOM.NextDouble() - 1) * spreadX), initialTempShard, shardSize * completionalt);
                            }
                        } else {
                            // Between ticks, shards move on their own velocity with half-rate
                            // damping, the same as in stage 1.
                            for(int i = 0; i < shards.Length; i++) {
                                shards[i] += shardVels[i] * elapsed;
                                shardVels[i] -= shardVels[i] * .5f * update;
                            }
                        }
                    }
                    // Starts at intense + 0.5, the value stage 1 ended on, so the light does not
                    // jump. It then falls linearly to 0 by the end of the stage; for
                    // huge_explosion it is 2.65 at mid-stage.
                    lightIntensity.X = (intense + 0.5f) * completionalt;
                    break;
                // Stage 3 only keeps the animation alive until its queued duration runs out, with
                // the light held at 0 and no further emission.
                case 3:
                    lightIntensity.X = 0f;
                    break;
            }
        }
        //necessary overriden methods
        public override void draw(SpriteBatch batch) {
            //empty
        }
        /// <summary>
        /// Publishes the light at the blast centre, passing the colour and both lightIntensity
        /// components.
        /// </summary>
        public override void bid() {
            // Skips faint light. Stage 3 (X is 0) and the tail of stage 2's fade, once X drops to
            // 0.1 or below, add no light.
            if(lightIntensity.X > 0.1f) {
                LIGHTBAG.bid(position, lightColor, lightIntensity);
            }
        }
        /// <summary>
        /// Both drawing overrides are empty because all visuals go through the particle, shockwave
        /// and lightning systems and the light bid.
        /// </summary>
        public override void drawAdd(SpriteBatch batch) {
            //empty
        }
        /// <summary>
        /// Returns a point at distance r from the origin on the half of the sphere facing +Z. The
        /// core burst uses it for both start offset and direction.
        /// </summary>
        static public Vector3 getHalfSphereSurfacePoint(float r) {
            // theta is drawn from -π/2 to π/2, so cos(theta) is never negative. A negative theta
            // with angle phi reaches the same point as the positive theta with phi + π, so the
            // whole hemisphere is covered.
            double theta = getRandomNumber(-Math.PI / 2, +Math.PI / 2);
            double phi = getRandomNumber(0, Math.PI * 2);
            float x, y, z;
            x = (float)(r * Math.Sin(theta) * Math.Cos(phi));
            y = (float)(r * Math.Sin(theta) * Math.Sin(phi));
            // With r 15, theta π/6 and phi 0, this gives x = 7.5, y = 0 and z ≈ 13.
            z = (float)(r * Math.Cos(theta));
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Linearly maps RANDOM.NextDouble onto the given span. With minimum 0, maximum 2π and a
        /// draw of 0.5, it returns π.
        /// </summary>
        public static double getRandomNumber(double minimum, double maximum) {
            return RANDOM.NextDouble() * (maximum - minimum) + minimum;
        }
    }


}
