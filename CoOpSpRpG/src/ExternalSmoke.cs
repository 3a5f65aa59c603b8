/*
 * Emits smoke particles from a list of cells on a parent ship, turning each cell into a world
 * position with the ship's rotation and position. Each step checks one spawner in turn and removes
 * it once neither topD nor botD has any alpha at its cell. While CONFIG.rendering is on, a timer
 * emits at most one particle per step, cycling through the spawners in order and pausing about 0.1
 * s after each full pass. The addSpawner, remSpawner, getSpawners and clear methods maintain the
 * list; two remSpawner overloads replace it with a new list.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class ExternalSmoke : Animation
    {
        /// <summary>
        /// The ship whose pixel arrays, width, rotation and position the spawners are read against;
        /// it must be set before step runs.
        /// </summary>
        public Ship parent;
        /// <summary>
        /// Spawner cells in the ship's texture coordinates. remSpawner(Rectangle) and
        /// remSpawner(Vector2) assign a new list, so an outside reference to the old list stops
        /// seeing changes.
        /// </summary>
        public List<Vector2> spawners;

        public int owned;

        /// <summary>
        /// A 1x1 rectangle moved onto each spawner, so Intersects tells whether that cell lies
        /// inside a region.
        /// </summary>
        private Rectangle unitRect = new Rectangle(0, 0, 1, 1);

        private float timer;

        const float spreadX = 0.4f;
        const float spreadY = 0.4f;
        /// <summary>
        /// Index of the next spawner to emit from.
        /// </summary>
        private int c;

        /// <summary>
        /// Index of the next spawner to check against the ship's pixels.
        /// </summary>
        private int stepChecker;
        public ExternalSmoke()
            : base()
        {
            spawners = new List<Vector2>();
        }

        public override void step(float elapsed, BattleSession session)
        {
            if (spawners != null && spawners.Count > 0)
            {
                // Wraps to the start because the list may have shrunk since the last step.
                if (stepChecker >= spawners.Count)
                    stepChecker = 0;
                Vector2 checkerPos = spawners[stepChecker];
                // Row-major index into the ship's arrays: a spawner at (3, 2) on a ship 10 wide
                // reads entry 23. Cells outside the ship fall outside the arrays.
                int posInArrays = (int)checkerPos.X + (int)(checkerPos.Y * parent.Width);
                if (parent.topD[posInArrays].A == 0 && parent.botD[posInArrays].A == 0)
                {
                    // There is corpse here, no need to save spawner remove it.
                    spawners.RemoveAt(stepChecker);
                }
                // After a removal, the entry that moved into this slot is checked on the next
                // pass.
                ++stepChecker;
            }
            if (CONFIG.rendering)
            {
                timer += elapsed;
                // Only draw up to X particles per second in a kind of all-or-nothing fashion.
                if (timer > 0.008)
                {
                    // Surplus time carries over, but only one particle is emitted per step.
                    timer -= 0.008f;
                    if (spawners.Count > c)
                    {
                        trySpawn(spawners[c]);
                        c++;
                    }
                    else
                    {
                        // Pushes the timer below zero, so the next pass starts about 0.108 s
                        // later.
                        timer -= 0.100f;
                        c = 0;
                    }
                }
            }
        }

        private void trySpawn(Vector2 where)
        {
            // Rotates the cell's offset from artOrigin by the ship's angle, then adds the ship
            // position to get world coordinates.
            Matrix m = Matrix.CreateRotationZ(parent.rotationAngle);
            Vector2 r = Vector2.Transform(where - parent.artOrigin, m)
                + parent.position;

            // Each velocity component falls in [-0.4, 0).
            PARTICLE.systems[7].addParticle(
                new Vector3(r, 0.0f),
                new Vector3(
                    (float)(RANDOM.NextDouble() - 1.0) * spreadX,
                    (float)(RANDOM.NextDouble() - 1.0) * spreadY,
                    (float)(RANDOM.NextDouble() - 1.0) * spreadX
                ),
                5500.0f,
                1.35f
            );
        }

        public void addSpawner(int x, int y)
        {
            spawners.Add(new Vector2(x, y));
        }

        public void addSpawner(Vector2 toAdd)
        {
            spawners.Add(toAdd);
        }

        /// <summary>
        /// Skips vectors already present, including repeats within toAdd; the other addSpawner
        /// overloads add without checking.
        /// </summary>
        public void addSpawner(List<Vector2> toAdd)
        {
            foreach (Vector2 vec in toAdd)
                if (!spawners.Contains(vec))
                    spawners.Add(vec);
        }
        /// <summary>
        /// Removes only the first entry matching (x, y).
        /// </summary>
        public void remSpawner(int x, int y)
        {
            Vector2 toRem = Vector2.Zero;
            foreach (Vector2 vec in spawners)
            {
                if(vec.X == x && vec.Y == y)
                {
                    toRem = vec;
                    break;
                }
            }
            if (toRem != Vector2.Zero)
                spawners.Remove(toRem);
        }

        /// <summary>
        /// Keeps only the spawners whose cells lie outside region.
        /// </summary>
        public void remSpawner(Rectangle region)
        {
            List<Vector2> newSpawners = new List<Vector2>();
            foreach (Vector2 spawner in spawners)
            {
                unitRect.X = (int)spawner.X;
                unitRect.Y = (int)spawner.Y;
                if (!region.Intersects(unitRect))
                {
                    newSpawners.Add(spawner);
                }
            }
            spawners = newSpawners;
        }

        /// <summary>
        /// Drops every entry equal to spawner, not just the first.
        /// </summary>
        public void remSpawner(Vector2 spawner)
        {
            List<Vector2> newSpawners = new List<Vector2>();
            foreach (Vector2 spawnerInSpawners in spawners)
            {
                if (spawnerInSpawners.X != spawner.X || spawnerInSpawners.Y != spawner.Y)
                {
                    newSpawners.Add(spawnerInSpawners);
                }
            }
            spawners = newSpawners;
        }

        /// <summary>
        /// Returns a new list of the spawners whose cells lie inside region, leaving the stored
        /// list unchanged.
        /// </summary>
        public List<Vector2> getSpawners(Rectangle region)
        {
            List<Vector2> ret = new List<Vector2>();
            foreach (Vector2 spawner in spawners)
            {
                unitRect.X = (int)spawner.X;
                unitRect.Y = (int)spawner.Y;
                if (region.Intersects(unitRect))
                {
                    ret.Add(spawner);
                }
            }
            return ret;
        }

        public void clear()
        {
            spawners.Clear();
        }
    }
}
