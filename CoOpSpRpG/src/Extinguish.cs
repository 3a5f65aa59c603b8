/*
 * Puts out burning tiles in a cosm and shows spray particles flying from a point on the crew
 * toward them. The local activate and replay aim at the clicked point, pulled back to the
 * extinguisher's range. Each spray round samples two random tiles around that point and clears a
 * burning one with probability removalChance. netActivate resets the timer, hands the target to
 * the battle session and only plays particles. animate only plays particles. The int overload
 * clears one given tile outright. Every clear is announced through
 * cosm.publisher.igniteRemovedCosm, and particles are made only when CONFIG.rendering is set.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class Extinguish : Skill
    {
        /// <summary>
        /// Per-tile probability given to RANDOM.chance when a sampled tile is burning in activate
        /// and replay; activate(int) does not roll it and always clears.
        /// </summary>
        float removalChance = .45f;
        /// <summary>
        /// Divisor that turns a particle's displacement into its velocity in sendParticle, so
        /// raising it makes the spray slower and its flight longer.
        /// </summary>
        const float partDur = 1.5f;
        #region SkillFunctions

        public override void activate(Crew source, MicroCosm cosm, Vector2 target)
        {
            if (source.heldItem.GetType() == typeof(Extinguisher))
            {
                source.animationOverride = Crew.CrewAnimType.useTool;
                Extinguisher extinguisher = source.heldItem as Extinguisher;
                // Fires at most once per timePerPoint of the extinguisher's timer; the reset to 0
                // below starts the next wait.
                if (extinguisher.timer >= extinguisher.timePerPoint)
                {
                    Vector2 targ = target;
                    // Clamp example: range 100 and a target 250 units straight right gives targ =
                    // position + (100, 0), so the spray lands at the edge of reach.
                    if (Vector2.Distance(source.position, target) > extinguisher.range)
                    {
                        //set it off at the max range
                        targ = source.position + (Vector2.Normalize(target - source.position) * extinguisher.range);
                    }
                    extinguisher.timer = 0;
                    // Number of spray rounds this activation; each round samples two tiles and
                    // sends two particle bursts.
                    int numParts = 1 + RANDOM.Next(3);
                    while (numParts > 0)
                    {
                        numParts--;
                        Matrix rToGlobal = Matrix.CreateRotationZ(source.rotation);
                        // Rotates the local offset (8, -22) by the crew's rotation so the nozzle
                        // point turns with the body; at rotation 0 the spawn point is position +
                        // (8, -22).
                        Vector2 spawnPoint = source.position + Vector2.Transform(new Vector2(8, -22), rToGlobal);
                        //two chances to remove, just two random locations                        
                        float xOffset = (float)(RANDOM.NextDouble() * 60) - 30;//account for local problems believing a collision with tile left or right
                        float yOffset = (float)(RANDOM.NextDouble() * 60) - 30;
                        // The cast to int happens before the division by 16, e.g. targ.X + xOffset
                        // = 103.7 becomes 103 and then column 6.
                        int col = (int)(targ.X + xOffset) / 16;
                        int row = (int)(targ.Y + yOffset) / 16;
                        // Row-major tile index: with cosm.width 40, column 6 and row 3 give 6 + 3
                        // * 40 = 126.
                        int index = col + (row) * cosm.width;
                        sendParticle(index, cosm, spawnPoint);
                        // The bounds and null checks come first so the tile read cannot leave the
                        // array; the chance is rolled only for a tile that is burning.
                        if (index > 0 && index < cosm.tiles.Length && cosm.tiles[index] != null
                            && cosm.tiles[index].burning > 0 && RANDOM.chance(removalChance))
                        {
                            cosm.tiles[index].burning = 0;
                            // Publishing the index lets the cosm's publisher spread the cleared
                            // fire to others.
                            cosm.publisher.igniteRemovedCosm((uint)index);
                        }
                        // The second sample uses a tighter ±15 spread, so tiles near the aim point
                        // get a second chance to be cleared.
                        xOffset = (float)(RANDOM.NextDouble() * 30) - 15;//account for local problems believing a collision with tile left or right
                        yOffset = (float)(RANDOM.NextDouble() * 30) - 15;
                        col = (int)(targ.X + xOffset) / 16;
                        row = (int)(targ.Y + yOffset) / 16;
                        index = col + (row) * cosm.width;
                        sendParticle(index, cosm, spawnPoint);
                        if (index > 0 && index < cosm.tiles.Length && cosm.tiles[index] != null
                            && cosm.tiles[index].burning > 0 && RANDOM.chance(removalChance))
                        {
                            cosm.tiles[index].burning = 0;
                            cosm.publisher.igniteRemovedCosm((uint)index);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same sampling and clearing as activate, but with no timer gate and no animation
        /// override.
        /// </summary>
        public override void replay(Crew source, MicroCosm cosm, Vector2 target, byte[] payload)
        {
            if (source.heldItem.GetType() == typeof(Extinguisher))
            {
                Extinguisher extinguisher = source.heldItem as Extinguisher;
                Vector2 targ = target;
                if (Vector2.Distance(source.position, target) > extinguisher.range)
                {
                    //set it off at the max range
                    targ = source.position + (Vector2.Normalize(target - source.position) * extinguisher.range);
                }
                int numParts = 1 + RANDOM.Next(3);
                while (numParts > 0)
                {
                    numParts--;
                    Matrix rToGlobal = Matrix.CreateRotationZ(source.rotation);
                    Vector2 spawnPoint = source.position + Vector2.Transform(new Vector2(8, -22), rToGlobal);
                    //two chances to remove, just two random locations
                    float xOffset = (float)(RANDOM.NextDouble() * 60) - 30;//account for local problems believing a collision with tile left or right
                    float yOffset = (float)(RANDOM.NextDouble() * 60) - 30;
                    int col = (int)(targ.X + xOffset) / 16;
                    int row = (int)(targ.Y + yOffset) / 16;
                    int index = col + (row) * cosm.width;
                    sendParticle(index, cosm, spawnPoint);
                    if (index > 0 && index < cosm.tiles.Length && cosm.tiles[index] != null
                        && cosm.tiles[index].burning > 0 && RANDOM.chance(removalChance))
                    {
                        cosm.tiles[index].burning = 0;
                        cosm.publisher.igniteRemovedCosm((uint)index);
                    }
                    xOffset = (float)(RANDOM.NextDouble() * 30) - 15;//account for local problems believing a collision with tile left or right
                    yOffset = (float)(RANDOM.NextDouble() * 30) - 15;
                    col = (int)(targ.X + xOffset) / 16;
                    row = (int)(targ.Y + yOffset) / 16;
                    index = col + (row) * cosm.width;
                    sendParticle(index, cosm, spawnPoint);
                    if (index > 0 && index < cosm.tiles.Length && cosm.tiles[index] != null
                        && cosm.tiles[index].burning > 0 && RANDOM.chance(removalChance))
                    {
                        cosm.tiles[index].burning = 0;
                        cosm.publisher.igniteRemovedCosm((uint)index);
                    }
                }
            }
        }


        /// <summary>
        /// Network path: the timer is reset and the clamped target goes to session.itemActivation,
        /// and here only one particle burst is shown at the target's tile; no burning state is
        /// changed.
        /// </summary>
        public override void netActivate(Crew source, MicroCosm cosm, Vector2 target, BattleSessionSC session)
        {
            if (source.heldItem.GetType() == typeof(Extinguisher))
            {
                //have to synch here since we don't track states anymore
                Extinguisher extinguisher = source.heldItem as Extinguisher;
                if (extinguisher.timer >= extinguisher.timePerPoint)
                {
                    extinguisher.timer = 0;
                    Vector2 targ = target;
                    if (Vector2.Distance(source.position, target) > extinguisher.range)
                    {
                        //set it off at the max range
                        targ = source.position + (Vector2.Normalize(target - source.position) * extinguisher.range);
                    }
                    session.itemActivation(targ,null);
                    //do the spawn just here
                    int col = (int)targ.X / 16;
                    int row = (int)targ.Y / 16;
                    int index = col + (row) * cosm.width;
                    Matrix rToGlobal = Matrix.CreateRotationZ(source.rotation);
                    Vector2 spawnPoint = source.position + Vector2.Transform(new Vector2(8, -22), rToGlobal);
                    sendParticle(index, cosm, spawnPoint);
                }
            }
        }

        /// <summary>
        /// Visual only: shows a particle burst toward the target's tile when that tile exists, with
        /// no change to fire.
        /// </summary>
        public override void animate(Crew source, MicroCosm cosm, Vector2 target, byte[] payload)
        {
            int col = (int)target.X / 16;
            int row = (int)target.Y / 16;
            int index = col + row * cosm.width;
            if (index >= 0 && index < cosm.tiles.Length && cosm.tiles[index] != null)
            {
                Matrix rToGlobal = Matrix.CreateRotationZ(source.rotation);
                Vector2 spawnPoint = source.position + Vector2.Transform(new Vector2(8, -22), rToGlobal);
                sendParticle(index, cosm, spawnPoint);
            }
        }
        /// <summary>
        /// Takes a tile index instead of a point, so there is no sampling and no chance roll; a
        /// burning tile at that index is cleared whenever the timer allows.
        /// </summary>
        public void activate(Crew source, MicroCosm cosm, int target)
        {
            if (source.heldItem.GetType() == typeof(Extinguisher))
            {
                Extinguisher extinguisher = source.heldItem as Extinguisher;
                if (extinguisher.timer >= extinguisher.timePerPoint)
                {
                    extinguisher.timer = 0;
                    int index = target;
                    if (index > 0 && index < cosm.tiles.Length && cosm.tiles[index] != null
                        && cosm.tiles[index].burning > 0)
                    {
                        // Particles are shown only when this cosm is PROCESS_REGISTER.currentCosm;
                        // the fire is cleared and published either way.
                        if (cosm == PROCESS_REGISTER.currentCosm)
                        {
                            //animate a particle upon server side unsynched call
                            Matrix rToGlobal = Matrix.CreateRotationZ(source.rotation);
                            Vector2 spawnPoint = source.position + Vector2.Transform(new Vector2(8, -22), rToGlobal);
                            sendParticle(index, cosm, spawnPoint);
                        }
                        cosm.tiles[index].burning = 0;
                        cosm.publisher.igniteRemovedCosm((uint)index);
                    }
                }
            }
        }

        /// <summary>
        /// Sends several particles from spawnPoint to random pixels inside the destination tile; it
        /// does nothing when CONFIG.rendering is off.
        /// </summary>
        private void sendParticle(int destination, MicroCosm cosm, Vector2 spawnPoint)
        {
            if (CONFIG.rendering)
            {
                Vector3 origin = new Vector3(spawnPoint.X, spawnPoint.Y, 0);
                // Turns the index back into the tile's top-left pixel: index 126 with width 40
                // gives x = 6 * 16 = 96 and y = 3 * 16 = 48.
                float offsetX = (destination % cosm.width) * 16;
                float offsetY = (destination / cosm.width) * 16;
                // Particle count per burst is 5 plus RANDOM.Next(4).
                int numExtinguish = RANDOM.Next(4) + 5;
                for (int i = 0; i < numExtinguish; i++)
                {
                    //distance in a random direction from a fixed point
                    Vector3 randomDispofIgned = new Vector3(offsetX + RANDOM.Next(16), offsetY + RANDOM.Next(16), 0) - origin;
                    randomDispofIgned /= partDur;//speed so it takes 1.5 seconds to travel the distance
                    randomDispofIgned /= 1f;
                    PARTICLE.systems[(int)ParticleType.extinguisher].addParticle(origin, randomDispofIgned, 0.2f, 2f);
                }
            }
        }
        #endregion
    }
}
