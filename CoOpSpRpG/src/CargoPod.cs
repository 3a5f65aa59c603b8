/*
 * A floating container of inventory items that spawns, slides briefly, spins and eventually
 * expires. update moves it and returns true once its slide timer has run more than 240 past zero.
 * A separate decelerating path applies while the pod is tractored. writeData and the BinaryReader
 * constructor form a pair and must keep the same field order; slide time and linear velocity are
 * not saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace CoOpSpRpG
{
    public class CargoPod
    {
        public static Vector2 origin;
        public Vector2 position;
        public List<InventoryItem> items;
        public byte type = 1;
        public float rotationAngle;
        public bool tractored;

        private float rotationVelocity;
        public Vector2 velocity;
        private float slideTime;
        
        public CargoPod(InventoryItem item, Vector2 spawnPoint)
        {
            position = spawnPoint;
            // Picks an offset of up to 50 units each way and turns it into a velocity that covers
            // that offset over slideTime (4 to 7). It then puts the pod back at the spawn point.
            // Example: offset (30,-20) with slideTime 5 gives velocity (6,-4), so the pod ends its
            // slide at spawnPoint plus (30,-20).
            position.X += (float)(RANDOM.NextDouble() * 100) - 50;
            position.Y += (float)(RANDOM.NextDouble() * 100) - 50;
            velocity = position - spawnPoint;
            slideTime = (float)RANDOM.NextDouble() * 3 + 4;
            velocity /= slideTime;
            position = spawnPoint;
            rotationAngle = (float)(RANDOM.NextDouble() * MathHelper.TwoPi);
            // Derived from the random angle, so the spin rate falls in [-2π, 6π) radians per unit
            // of elapsed time.
            rotationVelocity = rotationAngle * 4 - MathHelper.TwoPi;
            items = new List<InventoryItem>();
            if (item != null)
            {
                items.Add(item);
            }
        }

        public CargoPod()
        {
            // A slide time of 9000 with zero velocity keeps the pod still and delays expiry until
            // 9240 units of elapsed time; the spin rate falls in [-π/2, π/2).
            slideTime = 9000;
            rotationAngle = (float)(RANDOM.NextDouble() * MathHelper.TwoPi);
            rotationVelocity = rotationAngle * 0.5f - MathHelper.PiOver2;
            items = new List<InventoryItem>();
        }

        public CargoPod(Vector2 spawnPoint)
        {
            position = spawnPoint;
            velocity = new Vector2(0, 0);
            rotationAngle = (float)(RANDOM.NextDouble() * MathHelper.TwoPi);
            rotationVelocity = rotationAngle * 4 - MathHelper.TwoPi;
            slideTime = 9000;
            items = new List<InventoryItem>();
        }

        /// <summary>
        /// Reads in writeData's order. slideTime stays 0 and velocity stays zero, so the pod skips
        /// sliding and expires after 240 units of elapsed time.
        /// </summary>
        public CargoPod(BinaryReader r)
        {
            items = new List<InventoryItem>();
            position = new Vector2(r.ReadSingle(), r.ReadSingle());
            rotationAngle = r.ReadSingle();
            rotationVelocity = r.ReadSingle();
            int s = r.ReadInt32();

            for (int a = 0; a < s; a++)
            {
                items.Add(ITEMBAG.readItem(r));
            }
        }
        
        // Returns true if the CargoPod has "expired" and should be removed
        public bool update(float elapsed)
        {
            // Move!
            if (!tractored)
            {
                if (slideTime > 0)
                {
                    position += velocity * elapsed;
                    slideTime -= elapsed;
                }
                else
                {
                    slideTime -= elapsed;
                    // Total lifetime is therefore slideTime plus 240.
                    if (slideTime < -240.0f)
                    {
                        return true;
                    }
                }

                rotationAngle += rotationVelocity * elapsed;
                rotationAngle = MathHelper.WrapAngle(rotationAngle);
                return false;
            }
            else
            {
                if (velocity != Vector2.Zero)
                {
                    position += velocity * elapsed;
                    

                    // Decelerates at 20 per unit of elapsed time against the motion, and snaps to
                    // zero when one more step would overshoot. Example: with elapsed 0.5, speed 30
                    // drops to 20, while speed 8 stops outright.
                    Vector2 accel = Vector2.Normalize(velocity) * -20 * elapsed;
                    if (velocity.Length() < 20 * elapsed)
                    {
                        velocity = Vector2.Zero;
                    }
                    else
                    {
                        velocity += accel;
                    }

                }
                else
                {
                    // Once stopped, the pod leaves tractored mode and takes the normal sliding and
                    // spinning path on the next update.
                    tractored = false;
                }

                slideTime -= elapsed;
                if (slideTime < -240.0f)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Field order must match the BinaryReader constructor.
        /// </summary>
        public void writeData(BinaryWriter w)
        {
            w.Write(position.X); w.Write(position.Y);
            w.Write(rotationAngle);
            w.Write(rotationVelocity);
            w.Write(items.Count);
            foreach (InventoryItem item in items)
            {
                ITEMBAG.writeItem(item, w);
            }
        }
    }
}
