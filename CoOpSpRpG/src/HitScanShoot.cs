/*
 * Hit-scan firing skill for a crew member holding a Gun. activate fires locally: it traces each
 * pellet with cosm.lineDamage, draws tracers and particles, reports the use, and updates the gun's
 * spread, timer and energy. netActivate does the same work but also records each pellet's angle
 * into a payload that it hands to the battle session. replay reads that payload back and applies
 * the same line damage without effects. animate only plays the visuals for a shot toward a given
 * point.
 */
using System;
using Microsoft.Xna.Framework;
using System.IO;

namespace CoOpSpRpG
{
    public class HitScanShoot : Skill
    {
        public override void animate(Crew source, MicroCosm cosm, Vector2 target, Byte[] payload)
        {
            // The shot starts at a fixed offset of (0, -22) from the crew position, rotated by the
            // crew's facing.
            Matrix tr = Matrix.CreateRotationZ(source.rotation);

            Vector2 tip = source.position + Vector2.Transform(new Vector2(0, -22), tr);
            Vector2 final = target;

            Vector3 firstPoint = new Vector3(tip, 0f);
            Vector3 finalPoint = new Vector3(final, 0f);
            SCREEN_MANAGER.GameSounds[(int)SoundCue.matter_shock].play();
            
            // Unit vector from the tip to the hit point; the impact particles use it to kick back
            // toward the shooter.
            Vector2 rn = Vector2.Normalize(final - tip);

            // Every effect that needs the gun is inside this block and any exception is discarded,
            // so a held item that is not a Gun just ends the effects after the matter_shock sound.
            try
            {
                Gun g = source.heldItem as Gun;

                PARTICLE.tracSystems[0].newTrail(firstPoint, finalPoint, SCREEN_MANAGER.VectorToAngle(rn), 1, g.endDelay);
                SCREEN_MANAGER.GameSounds[g.shotSound].play();


                if (g.fireAnimationIndex == 0)
                {
                    if (g.tracerSystem != null)
                        g.tracerSystem.newTrail(firstPoint, finalPoint, source.rotation, 1, g.endDelay);

                    for (int n = 0; n < 3; n++)
                    {
                        // Velocity is a random value in [-10, 10] on each axis minus 40 times the
                        // shot direction; for rn = (1, 0) the spark gets X in [-50, -30] and Y in
                        // [-10, 10], so it sprays back toward the shooter.
                        g.impactParticle.addParticle(finalPoint, new Vector3((((float)RANDOM.NextDouble() - 0.5f) * 20)  - rn.X * 40, (((float)RANDOM.NextDouble() - 0.5f) * 20)  - rn.Y * 40 , 0), 0.4f,1f);
                    }

                    g.muzzleParticle.addParticle(firstPoint, new Vector2(g.flashWidth, g.flashLength), source.rotation, g.muzzleID);
                    PARTICLE.systems[(int)ParticleSystemType.muzzle_flash].addParticle(firstPoint, g.effectColor, 0.105f, g.flashLength / 15);
                    PARTICLE.systems[(int)ParticleSystemType.muzzle_flash].addParticle(finalPoint, g.effectColor, 0.15f, 2);
                }
            }
            catch
            {
            }
        }

        public override void activate(Crew source, MicroCosm cosm, Vector2 target)
        {
            // This is an exact type comparison, so subclasses of Gun do not pass. The crew must
            // also be pointing its body before anything fires.
            if (source.heldItem.GetType() == typeof(Gun))
                if (source.bodyPointing)
                {
                    Gun g = source.heldItem as Gun;

                    // Fires only once the timer has reached the fire rate and enough energy is
                    // stored. Both are charged once per trigger pull, not per pellet.
                    if (g.shotTimer >= g.fireRate && g.energy >= g.cost)
                    {
                        if (cosm == PROCESS_REGISTER.currentCosm)
                            SCREEN_MANAGER.GameSounds[g.shotSound].play();

                        for (int n = 0; n < g.pellets; n++)
                        {
                            // Each pellet gets a uniform random offset in [-currentAngle/2,
                            // +currentAngle/2]. For example, a currentAngle of 0.2 gives a
                            // rotation within ±0.1 of the crew's facing.
                            float spread = -(g.currentAngle / 2) + (float)(RANDOM.NextDouble() * g.currentAngle);
                            float rot = source.rotation + spread;

                            // The barrel tip is rotated by the crew's facing, not by the pellet's
                            // spread, so every pellet starts from the same point.
                            Matrix tr = Matrix.CreateRotationZ(source.rotation);
                            Vector2 tip = source.position + Vector2.Transform(g.barrel, tr);
                            // lineDamage applies the damage along the ray and returns the end
                            // point, which is used as the tracer and impact position.
                            Vector2 final = cosm.lineDamage(tip, rot, g.damage, g.penetration, g.range, source.faction);

                            Vector3 firstPoint = new Vector3(tip, 0f);
                            Vector3 finalPoint = new Vector3(final, 0f);

                            // Sounds and particles play only when this cosm is the one currently
                            // shown.
                            if (cosm == PROCESS_REGISTER.currentCosm)
                                if (g.fireAnimationIndex == 0)
                                {
                                    if (g.tracerSystem != null)
                                        g.tracerSystem.newTrail(firstPoint, finalPoint, rot, 1, g.endDelay);
                                    Vector2 rn = Vector2.Normalize(final - tip);

                                    for (int j = 0; j < 3; j++)
                                    {
                                        g.impactParticle.addParticle(finalPoint, new Vector3((((float)RANDOM.NextDouble() - 0.5f) * 20) - rn.X * 40, (((float)RANDOM.NextDouble() - 0.5f) * 20) - rn.Y * 40,0), 0.4f, 1f);
                                    }

                                    // The muzzle flash is drawn once per trigger pull, on the
                                    // first pellet only.
                                    if (n == 0)
                                    {
                                        g.muzzleParticle.addParticle(firstPoint, new Vector2(g.flashWidth, g.flashLength), source.rotation, g.muzzleID);
                                        PARTICLE.systems[(int)ParticleSystemType.muzzle_flash].addParticle(firstPoint, g.effectColor, 0.105f, g.flashLength / 15);
                                    }

                                    PARTICLE.systems[(int)ParticleSystemType.muzzle_flash].addParticle(finalPoint, g.effectColor, 0.15f, 2);
                                }

                            cosm.reportItemUse(source, cosm, final, null);

                            // Spread widens after every pellet and is clamped at maxAngle. With
                            // currentAngle 0.1, anglePerShot 0.05, maxAngle 0.3 and three pellets,
                            // it goes 0.15, 0.2, 0.25.
                            g.currentAngle += g.anglePerShot;

                            if (g.currentAngle > g.maxAngle)
                                g.currentAngle = g.maxAngle;
                        }

                        g.shotTimer = 0f;
                        g.energy -= g.cost;
                    }
                }
        }

        public override void replay(Crew source, MicroCosm cosm, Vector2 target, Byte[] payload)
        {
            Gun g = source.heldItem as Gun;

            // The payload layout matches what netActivate writes: a UInt16 pellet count followed
            // by one float rotation per pellet.
            MemoryStream dataStream = new MemoryStream(payload);
            BinaryReader reader = new BinaryReader(dataStream);

            UInt16 count = reader.ReadUInt16();

            for (int n = 0; n < count; n++)
            {
                float rot = reader.ReadSingle();

                // Damage is re-applied from the current crew position and facing, using the
                // recorded per-pellet angles, so the random spread is not rolled again.
                Matrix tr = Matrix.CreateRotationZ(source.rotation);
                Vector2 tip = source.position + Vector2.Transform(g.barrel, tr);
                Vector2 final = cosm.lineDamage(tip, rot, g.damage, g.penetration, g.range, source.faction);

                Vector3 firstPoint = new Vector3(tip, 0f);
                Vector3 finalPoint = new Vector3(final, 0f);
            }
        }

        public override void netActivate(Crew source, MicroCosm cosm, Vector2 target, BattleSessionSC session)
        {
            if (source.heldItem.GetType() == typeof(Gun))
                if (source.bodyPointing)
                {
                    Gun g = source.heldItem as Gun;

                    if (g.shotTimer >= g.fireRate && g.energy >= g.cost)
                    {
                        // Unlike activate, the shot sound plays whatever cosm this is.
                        SCREEN_MANAGER.GameSounds[g.shotSound].play();

                        MemoryStream outStream = new MemoryStream();
                        BinaryWriter writer = new BinaryWriter(outStream);

                        // The pellet count is written first so replay knows how many rotations to
                        // read.
                        writer.Write((UInt16)g.pellets);

                        for (int n = 0; n < g.pellets; n++)
                        {
                            float spread = -(g.currentAngle / 2) + (float)(RANDOM.NextDouble() * g.currentAngle);
                            float rot = source.rotation + spread;
                            // Each angle is written before the pellet is traced, so the payload
                            // holds the exact angles used locally.
                            writer.Write(rot);
                            
                            Matrix tr = Matrix.CreateRotationZ(source.rotation);
                            Vector2 tip = source.position + Vector2.Transform(g.barrel, tr);
                            Vector2 final = cosm.lineDamage(tip, rot, g.damage, g.penetration, g.range, source.faction);

                            Vector3 firstPoint = new Vector3(tip, 0f);
                            Vector3 finalPoint = new Vector3(final, 0f);

                            if (cosm == PROCESS_REGISTER.currentCosm && g.fireAnimationIndex == 0)
                            {
                                if (g.tracerSystem != null)
                                    g.tracerSystem.newTrail(firstPoint, finalPoint, rot, 1, g.endDelay);

                                Vector2 rn = Vector2.Normalize(final - tip);

                                for (int j = 0; j < 3; j++)
                                {
                                    g.impactParticle.addParticle(finalPoint, new Vector3((((float)RANDOM.NextDouble() - 0.5f) * 20) - rn.X * 40, (((float)RANDOM.NextDouble() - 0.5f) * 20) - rn.Y * 40, 0), 0.4f, 1f);
                                }

                                if (n == 0)
                                {
                                    g.muzzleParticle.addParticle(firstPoint, new Vector2(g.flashWidth, g.flashLength), source.rotation, g.muzzleID);
                                    PARTICLE.systems[(int)ParticleSystemType.muzzle_flash].addParticle(firstPoint, g.effectColor, 0.105f, g.flashLength / 15);
                                }

                                PARTICLE.systems[(int)ParticleSystemType.muzzle_flash].addParticle(finalPoint, g.effectColor, 0.15f, 2);
                            }

                            g.currentAngle += g.anglePerShot;

                            if (g.currentAngle > g.maxAngle)
                                g.currentAngle = g.maxAngle;
                        }

                        g.shotTimer = 0f;
                        g.energy -= g.cost;

                        // Sends the recorded angles together with the aim point. Unlike activate,
                        // this path never calls reportItemUse.
                        session.itemActivation(target, outStream.ToArray());
                    }
                }
        }
    }
}
