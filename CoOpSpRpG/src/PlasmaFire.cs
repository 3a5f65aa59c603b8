/*
 * Plays one plasma impact. The constructor scatters shards around the impact point with velocities
 * pushed against the incoming velocity, and picks a damage map from linearIntensity. On its first
 * step it emits a burst and a spark, plays a sound when enabled, and stamps the damage map onto
 * the hit ship at a random rotation. On each step where enough time has built up, it emits a trail
 * particle at every shard and moves the shard, and it hides itself once its timer passes duration.
 */
namespace CoOpSpRpG
{
    public class PlasmaFire : Animation
    {
        public PlasmaFire(Microsoft.Xna.Framework.Vector2 startSpot, Microsoft.Xna.Framework.Vector2 startVel, float intensity, Microsoft.Xna.Framework.Vector3 colorVec, float linearIntensity, Ship hit)
        {
            position = startSpot;
            velocity = startVel;

            visible = true;

            this.hit = hit;

            spawntimer = 0.2f + (float)(RANDOM.NextDouble() * 0.5);

            shardSize = 1.5f * intensity;

            this.colorVec = colorVec * 255;

            this.intensity = intensity;

            position3 = new Microsoft.Xna.Framework.Vector3(position.X, position.Y, 0);

            //Label labeled in increasing intensity
            if (linearIntensity == 1f)
            {
                damageMapID = 45;
            }
            else if (linearIntensity == 2f)
            {
                damageMapID = 46;
            }
            else if (linearIntensity == 3f)
            {
                damageMapID = 47;
            }
            else if (linearIntensity == 4f)
            {
                damageMapID = 48;
            }
            else if (linearIntensity == 5f)
            {
                damageMapID = 49;
            }
            else
            {
                damageMapID = 45;
            }

            //Set SHARDS
            shards = new Microsoft.Xna.Framework.Vector3[(int)((4 + RANDOM.Next(1)) * intensity)];

            shardVels = new Microsoft.Xna.Framework.Vector3[shards.Length];

            float x3 = intensity * 120;

            float dist = 5 * intensity;
            float hdist = dist / 2;

            for (int i = 0; i < shards.Length; i++)
            {
                // Each shard starts inside a square of side 5 × intensity centred on the impact,
                // e.g. within ±2.5 on each axis at intensity 1.
                shards[i] = new Microsoft.Xna.Framework.Vector3(position.X + (float)(RANDOM.NextDouble() * dist - hdist), position.Y + (float)(RANDOM.NextDouble() * dist - hdist), 0);

                // Random spread of ±100 per axis minus 120 × intensity × startVel, so shards fly
                // back against the incoming direction; at intensity 1 and startVel (1, 0) the X
                // component is shifted by −120.
                shardVels[i] = new Microsoft.Xna.Framework.Vector3((float)((RANDOM.NextDouble() - 0.5) * 200) - x3 * startVel.X, (float)((RANDOM.NextDouble() - 0.5) * 200) - x3 * startVel.Y, 0);
            }
        }

        public override void step(float elapsed, BattleSession session)
        {
            timer += elapsed;

            // The one-time effects run here rather than in the constructor because applyDamageMap
            // needs the session, which only step receives.
            if (!initialPulse)
            {
                initialPulse = true;

                PARTICLE.systems[(int)PARTICLES.SPLODE2].addParticle(position3, colorVec, 20f, 50f, 10f, 65f * intensity, 0.175f);
                PARTICLE.systems[(int)PARTICLES.SPARK].addParticle(new Microsoft.Xna.Framework.Vector3(position, 0), 0.2f, 8.65f, 8f, 85f * intensity, 0.2f, 0, 3);

                if(CONFIG.sound)
                { 
                    SCREEN_MANAGER.GameSounds[(int)GameSoundSlot.PlasmaFire_vary1].playAt(position);
                }

                float rotate = RANDOM.randomRotation();

                if (hit != null)
                {
                    hit.applyDamageMap(BULLETBAG.damageMaps[damageMapID], position, rotate, 1, 0, session);
                }
            }

            if (shards != null)
            {
                shardStepTimer += elapsed;

                // Progress through the 0.5 lifetime; colFlip rises from 0.5 toward about 1.17 and
                // colFlip05 falls from 1.08 toward 0.08. At timer 0.25 they are 0.83 and 0.58,
                // giving trail arguments of about 1.46 and 1.10.
                float subSeg1 = timer / duration;
                float subSeg2 = 1f - subSeg1;

                float colFlip05 = (subSeg2) + 0.08f;
                float colFlip = (subSeg1 + 0.75f) / 1.5f;

                if (shardStepTimer >= shardStepDuration)
                {
                    for (int i = 0; i < shards.Length; i++)
                    {

                        PARTICLE.systems[(int)PARTICLES.SECONDARY].addParticle(shards[i], new Microsoft.Xna.Framework.Vector3((float)(RANDOM.NextDouble() - 1) * 2, (float)(RANDOM.NextDouble() - 1) * 2, (float)(RANDOM.NextDouble() - 1) * 2), colorVec, 1.75f * colFlip, 1.9f * colFlip05);
                        // The particle is emitted at the old position, then the shard moves by the
                        // whole accumulated time, so displacement keeps pace with elapsed time
                        // even when a frame is longer than shardStepDuration; each step emits at
                        // most one trail particle per shard.
                        shards[i] += shardVels[i] * shardStepTimer;
                    }

                    shardStepTimer = 0;
                }
            }

            if (duration < timer)
            {
                visible = false;
            }
        }

        #region Data

        private float duration = 0.5f;
        private float shardStepDuration = 0.01f;
        private float intensity = 1f;

        private Microsoft.Xna.Framework.Vector2 position;
        private Microsoft.Xna.Framework.Vector2 velocity;

        private float spawntimer;

        private Microsoft.Xna.Framework.Vector3[] shards;
        private Microsoft.Xna.Framework.Vector3[] shardVels;

        private float timer;

        private Microsoft.Xna.Framework.Vector3 colorVec;

        private Microsoft.Xna.Framework.Vector3 position3;

        private float shardSize;
        private float shardStepTimer;

        private bool initialPulse;

        int damageMapID;
        Ship hit;

        #endregion

    }
}
