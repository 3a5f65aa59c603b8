/*
 * Plays a timed explosion effect: a smoke cloud spreading outward, shards that leave particle
 * trails, a growing shock wave with four glow layers, and a point light. The constructor takes
 * every size, speed and timing from the ExplosionType. It borrows smoke particles from the shared
 * SmokeParticle.storage pool and asks the current session for an impulse once. step runs stages 1
 * to 3, timed by stageTimer and the stageDurations queue. When the queue is empty, step hides the
 * explosion and returns the smoke particles to the pool. draw renders the smoke, drawAdd draws the
 * wave and glows in stages 1 and 2, and bid submits the light while it is bright enough.
 */
namespace CoOpSpRpG
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class ExplosionRev2 : Animation
    {
        /// <summary>
        /// Radius and strength passed once to doImpulse at the end of the constructor; step never
        /// reads them.
        /// </summary>
        private float radius;
        private float impulse;

        /// <summary>
        /// Base trail particle size; step scales it from twice this value at the start of stage 1
        /// down to zero at the end of stage 2.
        /// </summary>
        private float shardSize = 1f;
        /// <summary>
        /// Time since the last shard trail emission; reset to zero each time trail particles are
        /// emitted.
        /// </summary>
        private float shardTimer = 0f;

        /// <summary>
        /// Centre of the explosion; it never changes after construction, so the wave, glows and
        /// light stay where the explosion began.
        /// </summary>
        private Vector2 position;
        /// <summary>
        /// Carrier velocity, added to shards only on frames that emit trail particles; the cloud
        /// and the wave ignore it.
        /// </summary>
        private Vector2 velocity;

        /// <summary>
        /// Random start angles in [0, 2π) for the four glow sprites, never changed later; rotation
        /// also turns the wave sprite.
        /// </summary>
        private float rotation;
        private float rotation2;
        private float rotation3;
        private float rotation4;

        /// <summary>
        /// Per-glow size factors in [0.6, 1.0), equal to sconst plus up to svariation, so the four
        /// glow layers differ in size.
        /// </summary>
        private float gscale;
        private float gscale2;
        private float gscale3;
        private float gscale4;

        /// <summary>
        /// Textures taken from AnimSheets 9 and 8; their widths turn a radius into a draw scale.
        /// </summary>
        private Texture2D glowArt;
        private Texture2D waveArt;

        /// <summary>
        /// Texture centres used as draw origins, so the sprites stay centred on position as they
        /// scale and rotate.
        /// </summary>
        private Vector2 origin;
        private Vector2 origin2;

        /// <summary>
        /// Extra alpha each glow gains by the end of stage 1, from 0 to 199, so 55 plus this amount
        /// never exceeds 254 and fits in a byte.
        /// </summary>
        private int glowAmt;
        private int glowAmt2;
        private int glowAmt3;
        private int glowAmt4;

        /// <summary>
        /// Wave and glow tints start white, and step only changes their alpha.
        /// </summary>
        private Color waveColor;
        private Color glowColor;
        private Color glowColor2;
        private Color glowColor3;
        private Color glowColor4;
        /// <summary>
        /// Colour of the point light submitted in bid.
        /// </summary>
        private Color lightColor;

        /// <summary>
        /// waveRadius grows by waveSpeed per second in stages 1 and 2; waveScale turns it into a
        /// sprite scale so the drawn texture is 2 * waveRadius wide.
        /// </summary>
        private float waveScale;
        private float waveRadius;
        private float waveSpeed;

        /// <summary>
        /// Glow scale factors are sconst plus up to svariation; the small_missile case also reuses
        /// svariation as its shard size.
        /// </summary>
        private const float svariation = 0.4f;
        private const float sconst = 0.6f;

        /// <summary>
        /// Time spent in the current stage and that stage's length. The constructor sets the first
        /// length and the others come from stageDurations.
        /// </summary>
        private float stageTimer;
        private float stageDuration;

        /// <summary>
        /// glowRadius starts at 4 (2 for small_missile) and grows in stages 1 and 2; glowScale is
        /// the base scale that each glow multiplies by its own gscale.
        /// </summary>
        private float glowScale;
        private float glowSpeed;
        private float glowRadius;

        /// <summary>
        /// sVal is the base smoke particle scale; intense is the light strength added above 0.5 at
        /// the end of stage 1.
        /// </summary>
        private float sVal;
        private float intense;

        /// <summary>
        /// Builds up during stage 1 to slow the cloud. It adds glowSpeed * (1 - p) times each
        /// frame's share of the stage, so it ends near glowSpeed / 2, about 50 when glowSpeed is
        /// 100.
        /// </summary>
        private float extraDrag;

        /// <summary>
        /// Smoke particles borrowed from SmokeParticle.storage and held by this explosion until its
        /// last stage ends; null for small_missile, so every use checks for null. dragVals holds
        /// each particle's speed factor.
        /// </summary>
        private SmokeParticle[] cloud;
        private float[] dragVals;

        /// <summary>
        /// Shard positions and velocities; z is carried along because the trail particles take 3D
        /// positions.
        /// </summary>
        private Vector3[] shards;
        private Vector3[] shardVels;

        /// <summary>
        /// animIndex is the current stage and starts at 1. stageDurations holds the lengths of
        /// stages 2 and 3, and when it is empty at the end of a stage the explosion finishes.
        /// </summary>
        private int animIndex;
        private Queue<float> stageDurations;

        /// <summary>
        /// X is the current light strength, animated by step and checked in bid; Y is set per type
        /// in the constructor and passed to LIGHTBAG unchanged.
        /// </summary>
        private Vector2 lightIntensity;

        /// <summary>
        /// Scale of the random velocity given to each trail particle; each component is drawn from
        /// [-16, 0).
        /// </summary>
        private const float spreadX = 16.0f;
        private const float spreadY = 16.0f;

        /// <summary>
        /// g is stored as grid and handed to doImpulse together with the position.
        /// </summary>
        public ExplosionRev2(
            ExplosionType t,
            Vector2 pos,
            Vector2 vel,
            Point g)
        {
            this.velocity = vel;
            this.position = pos;
            this.grid = g;
            this.visible = true;

            this.rotation = (float)(RANDOM.NextDouble() * MathHelper.TwoPi);
            this.rotation2 = (float)(RANDOM.NextDouble() * MathHelper.TwoPi);
            this.rotation3 = (float)(RANDOM.NextDouble() * MathHelper.TwoPi);
            this.rotation4 = (float)(RANDOM.NextDouble() * MathHelper.TwoPi);

            this.gscale = sconst + (float)(RANDOM.NextDouble() * svariation);
            this.gscale2 = sconst + (float)(RANDOM.NextDouble() * svariation);
            this.gscale3 = sconst + (float)(RANDOM.NextDouble() * svariation);
            this.gscale4 = sconst + (float)(RANDOM.NextDouble() * svariation);

            this.glowAmt = RANDOM.Next(200);
            this.glowAmt2 = RANDOM.Next(200);
            this.glowAmt3 = RANDOM.Next(200);
            this.glowAmt4 = RANDOM.Next(200);

            this.glowColor = Color.White;
            this.glowColor2 = Color.White;
            this.glowColor3 = Color.White;
            this.glowColor4 = Color.White;

            // Defaults for every type except small_missile, which sets both to 40; glowSpeed also
            // sets the cloud speed in step.
            this.waveSpeed = 480.0f;
            this.glowSpeed = 100.0f;

            this.lightColor = new Color(255, 190, 0);
            this.stageDurations = new Queue<float>();

            this.shardTimer = 0f;

            // Multiplier for the random shard velocities in the cloud-based cases; with spawnR
            // 10.8 each component falls in [-324, 324).
            float shartsize = 60.0f;

            // Each case sets strength, sizes, art and stage lengths. A type not listed leaves
            // cloud, shards and art null and stageDuration 0, so the first step with positive
            // elapsed ends the animation at once.
            switch (t)
            {
                case ExplosionType.huge_explosion:
                    {
                        // The huge explosion discards the carrier velocity, so its shards never
                        // drift with it.
                        velocity = Vector2.Zero;
                        intense = 2.8f;
                        lightIntensity = new Vector2(0.0f, 1600.0f);

                        radius = 512f;
                        impulse = 480000.0f;

                        waveColor = Color.White;
                        waveRadius = 6.0f;
                        glowRadius = 4.0f;

                        cloud = new SmokeParticle[256];
                        sVal = 0.3f;
                        dragVals = new float[cloud.Length];

                        waveArt = SCREEN_MANAGER.AnimSheets[8];
                        glowArt = SCREEN_MANAGER.AnimSheets[9];

                        origin = new Vector2(waveArt.Width / 2, waveArt.Height / 2);
                        origin2 = new Vector2(glowArt.Width / 2, glowArt.Height / 2);

                        // Particles start inside a square of side spawnR = 10.8 centred on
                        // position, up to 5.4 away on each axis.
                        float spawnR = waveRadius * 1.8f;
                        float offset = spawnR / 2;
                        for (int i = 0; i < cloud.Length; i++)
                        {
                            SmokeParticle sp;
                            // Reuses a pooled particle when one is free; otherwise it creates a
                            // new one.
                            if (SmokeParticle.storage.Count > 0)
                                sp = SmokeParticle.storage.Dequeue();
                            else
                                sp = new SmokeParticle();

                            sp.visible = true;
                            sp.position = position;
                            sp.position.X += (float)(RANDOM.NextDouble() * spawnR - offset);
                            sp.position.Y += (float)(RANDOM.NextDouble() * spawnR - offset);
                            // Unit direction away from the centre; step multiplies it by a stage
                            // speed to push the cloud outward.
                            sp.velocity = Vector2.Normalize(sp.position - position);

                            // The speed factor grows with the start distance. A particle 3 units
                            // out gets 3 / 6 = 0.5, and any particle beyond 5.4 units gets the 0.9
                            // cap, so the outer smoke moves fastest.
                            dragVals[i] = Math.Min(Vector2.Distance(sp.position, position) / waveRadius, 0.9f);

                            sp.drawColor.A = (byte)20;
                            // Particles are reset to a fresh grey when returned to the pool, so
                            // halving gives reused and new particles the same tint.
                            sp.drawColor.R /= 2;
                            sp.drawColor.G /= 2;
                            sp.drawColor.B /= 2;

                            sp.s = sVal;
                            cloud[i] = sp;
                        }

                        shardSize = 4.0f;
                        // 24 to 33 shards. Each shard starts on the position of cloud[i], so the
                        // shard count must never exceed the 256 cloud particles.
                        shards = new Vector3[24 + RANDOM.Next(10)];
                        shardVels = new Vector3[shards.Length];

                        for (int i = 0; i < shards.Length; i++)
                        {
                            shards[i] = new Vector3(cloud[i].position, 0.0f);
                            // Each velocity component is random in [-offset, offset) scaled by
                            // shartsize, so shards fly in any direction, including along z.
                            shardVels[i] = new Vector3(
                                (float)(RANDOM.NextDouble() * spawnR - offset) * shartsize,
                                (float)(RANDOM.NextDouble() * spawnR - offset) * shartsize,
                                (float)(RANDOM.NextDouble() * spawnR - offset) * shartsize
                            );
                        }
                        // *** ANIMATION NOTES ***/
                        // We need this flicker-wave thing first.
                        animIndex = 1;
                        // Stage 1 lasts 3.8 s, stage 2 takes the queued 3.8 s and stage 3 the 4.8
                        // s, 12.4 s in total.
                        stageTimer = 0.0f;
                        stageDuration = 3.8f;

                        stageDurations.Enqueue(3.8f);
                        stageDurations.Enqueue(4.8f);
                    }
                    break;
                case ExplosionType.standard_reactor:
                    {
                        intense = 1.8f;
                        lightIntensity = new Vector2(0.0f, 400.0f);
                        radius = 2.0f * 32.0f;
                        impulse = 12000.0f;

                        waveColor = Color.White;
                        waveRadius = 6.0f;
                        glowRadius = 4.0f;

                        cloud = new SmokeParticle[64];
                        sVal = 0.08f;
                        dragVals = new float[cloud.Length];

                        waveArt = SCREEN_MANAGER.AnimSheets[8];
                        glowArt = SCREEN_MANAGER.AnimSheets[9];

                        origin = new Vector2(waveArt.Width / 2, waveArt.Height / 2);
                        origin2 = new Vector2(glowArt.Width / 2, glowArt.Height / 2);

                        float spawnR = waveRadius * 1.8f;
                        float offset = spawnR / 2;
                        for (int i = 0; i < cloud.Length; i++)
                        {
                            SmokeParticle sp;
                            if (SmokeParticle.storage.Count > 0)
                                sp = SmokeParticle.storage.Dequeue();
                            else
                                sp = new SmokeParticle();

                            sp.visible = true;
                            sp.position = position;
                            sp.position.X += (float)(RANDOM.NextDouble() * spawnR - offset);
                            sp.position.Y += (float)(RANDOM.NextDouble() * spawnR - offset);
                            sp.velocity = Vector2.Normalize(sp.position - position);

                            dragVals[i] = Math.Min(Vector2.Distance(sp.position, position) / waveRadius, 0.9f);

                            sp.drawColor.A = (byte)20;
                            sp.drawColor.R /= 2;
                            sp.drawColor.G /= 2;
                            sp.drawColor.B /= 2;

                            sp.s = sVal;
                            cloud[i] = sp;
                        }

                        shardSize = 2.0f;
                        // 6 to 9 shards, within the 64 cloud particles they start on.
                        shards = new Vector3[6 + RANDOM.Next(4)];
                        shardVels = new Vector3[shards.Length];

                        for (int i = 0; i < shards.Length; i++)
                        {
                            shards[i] = new Vector3(cloud[i].position, 0.0f);
                            shardVels[i] = new Vector3(
                                (float)(RANDOM.NextDouble() * spawnR - offset) * shartsize,
                                (float)(RANDOM.NextDouble() * spawnR - offset) * shartsize,
                                (float)(RANDOM.NextDouble() * spawnR - offset) * shartsize
                            );
                        }
                        // *** ANIMATION NOTES ***/
                        // We need this flicker-wave thing first.
                        animIndex = 1;
                        stageTimer = 0.0f;
                        // Stages last 0.4, 0.4 and 2.6 s.
                        stageDuration = 0.4f;

                        stageDurations.Enqueue(0.4f);
                        stageDurations.Enqueue(2.6f);
                    }
                    break;
                case ExplosionType.small_reactor:
                    {
                        intense = 0.9f;
                        lightIntensity = new Vector2(0.0f, 200.0f);
                        radius = 32.0f;
                        impulse = 6000.0f;

                        waveColor = Color.White;
                        waveRadius = 6.0f;
                        glowRadius = 4.0f;

                        cloud = new SmokeParticle[32];
                        sVal = 0.05f;
                        dragVals = new float[cloud.Length];

                        waveArt = SCREEN_MANAGER.AnimSheets[8];
                        glowArt = SCREEN_MANAGER.AnimSheets[9];

                        origin = new Vector2(waveArt.Width / 2, waveArt.Height / 2);
                        origin2 = new Vector2(glowArt.Width / 2, glowArt.Height / 2);

                        float spawnR = waveRadius * 1.8f;
                        float offset = spawnR / 2;
                        for (int i = 0; i < cloud.Length; i++)
                        {
                            SmokeParticle sp;
                            if (SmokeParticle.storage.Count > 0)
                                sp = SmokeParticle.storage.Dequeue();
                            else
                                sp = new SmokeParticle();

                            sp.visible = true;
                            sp.position = position;
                            sp.position.X += (float)(RANDOM.NextDouble() * spawnR - offset);
                            sp.position.Y += (float)(RANDOM.NextDouble() * spawnR - offset);
                            sp.velocity = Vector2.Normalize(sp.position - position);

                            dragVals[i] = Math.Min(Vector2.Distance(sp.position, position) / waveRadius, 0.9f);

                            sp.drawColor.A = (byte)20;
                            sp.drawColor.R /= 2;
                            sp.drawColor.G /= 2;
                            sp.drawColor.B /= 2;

                            sp.s = sVal;
                            cloud[i] = sp;
                        }

                        shardSize = 1.0f;
                        // 4 to 7 shards, within the 32 cloud particles.
                        shards = new Vector3[4 + RANDOM.Next(4)];
                        shardVels = new Vector3[shards.Length];

                        for (int i = 0; i < shards.Length; i++)
                        {
                            shards[i] = new Vector3(cloud[i].position, 0.0f);
                            shardVels[i] = new Vector3(
                                (float)(RANDOM.NextDouble() * spawnR - offset) * shartsize,
                                (float)(RANDOM.NextDouble() * spawnR - offset) * shartsize,
                                (float)(RANDOM.NextDouble() * spawnR - offset) * shartsize
                            );
                        }
                        // *** ANIMATION NOTES ***/
                        // We need this flicker-wave thing first.
                        animIndex = 1;
                        stageTimer = 0.0f;
                        // Stages last 0.2, 0.2 and 2.0 s.
                        stageDuration = 0.2f;

                        stageDurations.Enqueue(0.2f);
                        stageDurations.Enqueue(2.0f);
                    }
                    break;
                case ExplosionType.tiny_reactor:
                    {
                        intense = 0.45f;
                        
                        lightIntensity = new Vector2(0.0f, 100.0f);

                        radius = 16.0f;
                        impulse = 3000.0f;

                        waveColor = Color.White;
                        waveRadius = 6.0f;
                        glowRadius = 4.0f;

                        cloud = new SmokeParticle[16];
                        sVal = 0.025f;
                        dragVals = new float[cloud.Length];

                        waveArt = SCREEN_MANAGER.AnimSheets[8];
                        glowArt = SCREEN_MANAGER.AnimSheets[9];

                        origin = new Vector2(waveArt.Width / 2, waveArt.Height / 2);
                        origin2 = new Vector2(glowArt.Width / 2, glowArt.Height / 2);

                        float spawnR = waveRadius * 1.8f;
                        float offset = spawnR / 2;
                        for (int i = 0; i < cloud.Length; i++)
                        {
                            SmokeParticle sp;
                            if (SmokeParticle.storage.Count > 0)
                                sp = SmokeParticle.storage.Dequeue();
                            else
                                sp = new SmokeParticle();

                            sp.visible = true;
                            sp.position = position;
                            sp.position.X += (float)(RANDOM.NextDouble() * spawnR - offset);
                            sp.position.Y += (float)(RANDOM.NextDouble() * spawnR - offset);
                            sp.velocity = Vector2.Normalize(sp.position - position);

                            dragVals[i] = Math.Min(Vector2.Distance(sp.position, position) / waveRadius, 0.9f);

                            sp.drawColor.A = (byte)20;
                            sp.drawColor.R /= 2;
                            sp.drawColor.G /= 2;
                            sp.drawColor.B /= 2;

                            sp.s = sVal;
                            cloud[i] = sp;
                        }

                        shardSize = 0.8f;
                        // 0 to 2 shards; with none, the shard loops in step do nothing.
                        shards = new Vector3[RANDOM.Next(3)];
                        shardVels = new Vector3[shards.Length];

                        for (int i = 0; i < shards.Length; i++)
                        {
                            shards[i] = new Vector3(cloud[i].position, 0.0f);
                            shardVels[i] = new Vector3(
                                (float)(RANDOM.NextDouble() * spawnR - offset) * shartsize,
                                (float)(RANDOM.NextDouble() * spawnR - offset) * shartsize,
                                (float)(RANDOM.NextDouble() * spawnR - offset) * shartsize
                            );
                        }

                        // *** ANIMATION NOTES ***/
                        // We need this flicker-wave thing first.
                        animIndex = 1;
                        stageTimer = 0.0f;
                        // Stages last 0.14, 0.14 and 1.4 s.
                        stageDuration = 0.14f;

                        stageDurations.Enqueue(0.14f);
                        stageDurations.Enqueue(1.4f);
                    }
                    break;
                // No smoke cloud is built here, so cloud and dragVals stay null and the shards
                // start around the centre instead of on cloud particles.
                case ExplosionType.small_missile:
                    {
                        intense = 0.25f;
                        lightIntensity = new Vector2(0.0f, 90.0f);
                        radius = 14.0f;
                        impulse = 2000.0f;

                        waveColor = Color.White;
                        waveRadius = 4f;
                        glowRadius = 2f;

                        sVal = 0.025f;

                        waveArt = SCREEN_MANAGER.AnimSheets[8];
                        glowArt = SCREEN_MANAGER.AnimSheets[9];

                        origin = new Vector2(waveArt.Width / 2, waveArt.Height / 2);
                        origin2 = new Vector2(glowArt.Width / 2, glowArt.Height / 2);

                        // A slower wave and glow; glowSpeed also feeds the shard speed below.
                        waveSpeed = 40.0f;
                        glowSpeed = 40.0f;

                        float spawnR = waveRadius * 1.8f;
                        float offset = spawnR / 2;

                        shardSize = svariation;
                        shards = new Vector3[1 + RANDOM.Next(4)];
                        shardVels = new Vector3[shards.Length];

                        Vector3 center = new Vector3(position, 0.0f);

                        for (int i = 0; i < shards.Length; i++)
                        {
                            Vector3 v = center;
                            v.X += (float)(RANDOM.NextDouble() * spawnR - offset);
                            v.Y += (float)(RANDOM.NextDouble() * spawnR - offset);
                            // Each shard starts within ±3.6 of the centre on all three axes, since
                            // spawnR is 7.2.
                            v.Z += (float)(RANDOM.NextDouble() * spawnR - offset);

                            shards[i] = v;

                            // The direction away from the centre is scaled to a speed of 80 plus
                            // up to 120, so 80 to 200.
                            v = Vector3.Normalize(v - center);
                            
                            v *= waveSpeed * 2.0f + (float)(RANDOM.NextDouble() * glowSpeed * 3.0f);

                            shardVels[i] = v;
                        }

                        // *** ANIMATION NOTES ***/
                        // We need this flicker-wave thing first.
                        animIndex = 1;
                        stageTimer = 0.0f;
                        // Stage 1 is 0.09 s, shorter than the queued values, so the stages last
                        // 0.09, 0.48 and 1.0 s.
                        stageDuration = 0.09f;

                        stageDurations.Enqueue(0.48f);
                        stageDurations.Enqueue(1.0f);
                    }
                    break;
                default:
                    break;
            }

            // Applied once, through PLAYER.currentSession rather than the session passed to step,
            // with the per-type radius and strength.
            PLAYER.currentSession.doImpulse(radius, impulse, position, grid);
        }

        /// <summary>
        /// Moves the stage clock forward and switches stage when the current one is over. Then it
        /// animates smoke, shards, wave, glows and light from the stage progress p.
        /// </summary>
        public override void  step(float elapsed, BattleSession session)
        {
            // The stage changes only once its length is exceeded. Leftover time is dropped because
            // the timer restarts at zero, so the new stage starts at p = 0 in this frame.
            stageTimer += elapsed;
            if (stageTimer > stageDuration)
            {
                // Step to next state
                stageTimer = 0.0f;
                animIndex++;
                // The queue holds the lengths of stages 2 and 3; after both are used, the next
                // overrun ends the explosion.
                if (stageDurations.Count > 0)
                    stageDuration = stageDurations.Dequeue();
                else
                {
                    // Hidden from here on. Each cloud particle is reset and queued back to the
                    // shared pool, where later explosions can take it.
                    visible = false;
                    if (cloud != null)
                    {
                        foreach (SmokeParticle s in cloud)
                        {
                            s.reset();
                            SmokeParticle.storage.Enqueue(s);
                        }
                    }
                    return;
                }
            }

            // p runs from 0 to 1 across the stage and invp from 1 to 0. prog is this frame's share
            // of the stage: a 0.016 s frame in a 0.4 s stage gives 0.04.
            float p = stageTimer / stageDuration;
            float invp = 1.0f - p;
            float prog = elapsed / stageDuration;

            /// ***************
            //   *** STATES ***
            // ***************
            switch (animIndex)
            {
                case 0:
                    {
                        // Nada.
                    }
                    break;
                // Stage 1: the cloud bursts out and slows, the shards leave trails, the wave and
                // glows grow and brighten, and the light rises.
                case 1:
                    {

                        extraDrag += prog * glowSpeed * invp;
                        
                        // Speed falls from 2 * glowSpeed to glowSpeed, and subtracting extraDrag
                        // takes the cloud speed from 200 at p = 0 to about 50 at p = 1 when
                        // glowSpeed is 100.
                        float ssa = glowSpeed + (glowSpeed * invp);
                        float dras = ssa - extraDrag;

                        if (cloud != null)
                        {
                            // Smoke scale grows from sVal to 2 * sVal and alpha from 20 to 120
                            // over the stage.
                            float scale = sVal + p * sVal;
                            for (int i = 0; i < cloud.Length; i++)
                            {
                                SmokeParticle s = cloud[i];
                                
                                // Each particle moves outward at the shared speed times its own
                                // distance factor.
                                s.position += s.velocity * dras * dragVals[i] * elapsed;

                                s.s = scale;
                                s.drawColor.A = (byte)(20.0f + p * 100.0f);
                            }
                        }

                        if (shards != null)
                        {
                            // Trail particles are emitted at most once every 0.01 s. Only on those
                            // frames do shards take the carrier velocity and lose the share prog
                            // of their speed.
                            shardTimer += elapsed;
                            if (shardTimer >= 0.01f)
                            {
                                shardTimer = 0f;
                                for (int i = 0; i < shards.Length; i++)
                                {
                                    shards[i] += shardVels[i] * elapsed;
                                    shards[i].X += velocity.X * elapsed;
                                    shards[i].Y += velocity.Y * elapsed;
                                    shardVels[i] -= shardVels[i] * prog;

                                    // Trail size shrinks from 2 * shardSize at the start of the
                                    // stage to shardSize at its end.
                                    PARTICLE.systems[7].addParticle(
                                        shards[i],
                                        new Vector3(
                                            (float)(RANDOM.NextDouble() - 1.0) * spreadX,
                                            (float)(RANDOM.NextDouble() - 1.0) * spreadY,
                                            (float)(RANDOM.NextDouble() - 1.0) * spreadX
                                        ),
                                        15000.0f,
                                        shardSize * (invp + 1.0f)
                                    );
                                }
                            }
                            else
                            {
                                // Between emissions shards keep moving, but they slow at half the
                                // rate and ignore the carrier velocity.
                                for (int i = 0; i < shards.Length; i++)
                                {
                                    shards[i] += shardVels[i] * elapsed;
                                    shardVels[i] -= shardVels[i] * 0.5f * prog;
                                }
                            }
                        }

                        // Linear growth: the huge type at 480 per second reaches 6 + 1824 = 1830
                        // units by the end of its 3.8 s stage 1.
                        waveRadius += waveSpeed * elapsed;
                        waveScale = 2.0f * waveRadius / waveArt.Width;

                        // The glow grows at glowSpeed * (1 + invp), falling from twice glowSpeed
                        // to glowSpeed, which adds about 1.5 * glowSpeed per second of stage
                        // length.
                        glowRadius += (glowSpeed + (glowSpeed * invp)) * elapsed;
                        glowScale = 2.0f * glowRadius / glowArt.Width;

                        // The wave fades from 100 to 50 while each glow rises from 55 to 55 plus
                        // its glowAmt.
                        waveColor.A = (byte)(100.0f - (50.0f * p));
                        glowColor.A = (byte)(55.0f + glowAmt * p);
                        glowColor2.A = (byte)(55.0f + glowAmt2 * p);
                        glowColor3.A = (byte)(55.0f + glowAmt3 * p);
                        glowColor4.A = (byte)(55.0f + glowAmt4 * p);

                        // The light rises from 0.5 to 0.5 + intense; the huge type peaks at 3.3.
                        lightIntensity.X = 0.5f + (intense * p);
                    }
                    break;
                // Stage 2 starts from the values stage 1 ended on and winds them down to zero by p
                // = 1.
                case 2:
                    {

                        // Starts at glowSpeed minus the stage 1 total of extraDrag, which matches
                        // stage 1's final speed, and falls to zero with invp.
                        float drag = glowSpeed - extraDrag;
                        float dras = drag * invp;

                        if (cloud != null)
                        {
                            // Scale goes from 2 * sVal to 4 * sVal and alpha from 120 to 160,
                            // continuing where stage 1 stopped.
                            float scale = 2.0f * sVal + p * (2.0f * sVal);
                            for (int i = 0; i < cloud.Length; i++)
                            {
                                SmokeParticle s = cloud[i];
                                s.position += s.velocity * dras * dragVals[i] * elapsed;

                                s.s = scale;
                                s.drawColor.A = (byte)(120.0f + p * 40.0f);
                            }
                        }

                        if (shards != null)
                        {
                            shardTimer += elapsed;
                            // The emission interval doubles to 0.02 s, and trail size shrinks from
                            // shardSize to zero over the stage.
                            if (shardTimer >= 0.02f)
                            {
                                shardTimer = 0f;
                                for (int i = 0; i < shards.Length; i++)
                                {
                                    shards[i] += shardVels[i] * elapsed;
                                    shards[i].X += velocity.X * elapsed;
                                    shards[i].Y += velocity.Y * elapsed;
                                    shardVels[i] -= shardVels[i] * prog;

                                    PARTICLE.systems[7].addParticle(
                                        shards[i],
                                        new Vector3(
                                            (float)(RANDOM.NextDouble() - 1.0) * spreadX,
                                            (float)(RANDOM.NextDouble() - 1.0) * spreadY,
                                            (float)(RANDOM.NextDouble() - 1.0) * spreadX
                                        ),
                                        15000.0f,
                                        shardSize * invp
                                    );
                                }
                            }
                            else
                            {
                                for (int i = 0; i < shards.Length; i++)
                                {
                                    shards[i] += shardVels[i] * elapsed;
                                    shardVels[i] -= shardVels[i] * 0.5f * prog;
                                }
                            }
                        }

                        waveRadius += waveSpeed * elapsed;
                        waveScale = 2.0f * waveRadius / waveArt.Width;

                        // Glow growth slows to a stop as invp reaches zero.
                        glowRadius += glowSpeed * elapsed * invp;
                        glowScale = 2.0f * glowRadius / glowArt.Width;

                        // Wave alpha goes from 50 to 0 and each glow from 55 + glowAmt to 0.
                        // drawAdd stops drawing them at stage 3, so nothing visibly jumps.
                        waveColor.A = (byte)(50.0f * invp);
                        glowColor.A = (byte)((55 + glowAmt) * invp);
                        glowColor2.A = (byte)((55 + glowAmt2) * invp);
                        glowColor3.A = (byte)((55 + glowAmt3) * invp);
                        glowColor4.A = (byte)((55 + glowAmt4) * invp);

                        // The light falls from 0.5 + intense to 0.
                        lightIntensity.X = (intense + 0.5f) * invp;
                    }
                    break;
                // Stage 3: only the smoke remains, drifting slowly and swelling while it fades
                // out.
                case 3:
                    {
                        if (cloud != null)
                        {
                            // Scale grows from 4 * sVal to 12 * sVal while alpha drops from 160 to
                            // 0.
                            float scale = 4.0f * sVal + p * (8.0f * sVal);
                            for (int i = 0; i < cloud.Length; i++)
                            {
                                SmokeParticle s = cloud[i];
                                // No speed factor here, so a particle moves at most 0.9 units per
                                // second.
                                s.position += s.velocity * dragVals[i] * elapsed;

                                s.s = scale;
                                s.drawColor.A = (byte)(invp * 160.0f);
                            }
                        }

                        // Zero stops bid from submitting a light in the last stage.
                        lightIntensity.X = 0.0f;
                    }
                    break;
                default:
                    {
                        
                    }
                    break;
            }

        }

        /// <summary>
        /// Draws only the smoke cloud, so the small_missile type, which has none, draws nothing
        /// here.
        /// </summary>
        public override void  draw(SpriteBatch batch)
        {
            if (cloud != null)
            {
                foreach (SmokeParticle s in cloud)
                    s.draw(batch);
            }
        }

        /// <summary>
        /// Submits the light only while its strength is above 0.1, which leaves out the tail of
        /// stage 2 and all of stage 3.
        /// </summary>
        public override void  bid()
        {
            if (lightIntensity.X > 0.1f)
            {
                LIGHTBAG.bid(position, lightColor, lightIntensity);
            }
        }

        /// <summary>
        /// Draws the wave and four glow layers at the centre in stages 1 and 2. Each glow has its
        /// own rotation, alpha and size factor on top of glowScale.
        /// </summary>
        public override void  drawAdd(SpriteBatch batch)
        {
            if (animIndex < 3)
            {
                Vector2 pos = position;
                batch.Draw(
                    waveArt, pos, null, waveColor, rotation, origin, waveScale, SpriteEffects.None, 0.1f);

                // The first glow shares its rotation with the wave.
                batch.Draw(
                    glowArt, pos, null, glowColor, rotation, origin2, glowScale * gscale, SpriteEffects.None, 0.1f);
                batch.Draw(
                    glowArt, pos, null, glowColor2, rotation2, origin2, glowScale * gscale2, SpriteEffects.None, 0.1f);
                batch.Draw(
                    glowArt, pos, null, glowColor3, rotation3, origin2, glowScale * gscale3, SpriteEffects.None, 0.1f);
                batch.Draw(
                    glowArt, pos, null, glowColor4, rotation4, origin2, glowScale * gscale4, SpriteEffects.None, 0.1f);
            }
        }
    }
}
