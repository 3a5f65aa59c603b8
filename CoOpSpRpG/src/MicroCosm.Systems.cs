using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Interior upkeep that the phase loop and the damage code call: health and integrity,
    /// break-up into shards, life support, air flow and fire. Tiles are 16 pixels square.
    /// </summary>
    public partial class MicroCosm
    {
        /// <summary>
        /// Pixel centre of a tile.
        /// </summary>
        public Vector2 tileLocation(int index)
        {
            return new Vector2((index % width) * 16 + 8, (index / width) * 16 + 8);
        }

        public bool checkRange(Vector2 position, int tile, float range)
        {
            return Vector2.Distance(position, tileLocation(tile)) < range;
        }

        /// <summary>
        /// Within crew repair range of the tile.
        /// </summary>
        public bool checkRange(Vector2 position, int tile)
        {
            return checkRange(position, tile, CONFIG.repairRange);
        }

        /// <summary>
        /// Recounts the structures: integrity is what the intact share of each functioning
        /// structure adds, and the reserve the ship reads is that less the moment. Radiators
        /// and heat vents find their reactors again, since modules may have broken or been
        /// repaired.
        /// </summary>
        public void checkHealthCommit()
        {
            check = false;
            ulong total = 0;
            foreach (Structure s in structures)
            {
                s.checkHealth(false);
                if (s.functioning && s.hitpointsMax > 0)
                {
                    total += (ulong)((double)s.integrityAdded * s.hitpoints / s.hitpointsMax);
                }
            }
            integrity = total;
            integrityReserve.data = total > moment ? (float)(total - moment) : 0f;
            foreach (HeatRemover remover in radiators)
            {
                remover.linkReactors();
            }
        }

        /// <summary>
        /// Asks for a break check on the next update; damage calls this after it lands.
        /// </summary>
        public void tryBreak()
        {
            breakCheckRequested = true;
        }

        /// <summary>
        /// Finds the pieces of hull that no longer touch each other. The largest stays; every
        /// other piece leaves this interior and is published as a shard for the ship to split off.
        /// </summary>
        public void breakThread()
        {
            breakCheckRequested = false;
            if (breakCheckActive || ship == null)
            {
                return;
            }
            breakCheckActive = true;
            int[] piece = new int[length];
            List<List<int>> pieces = new List<List<int>>();
            Queue<int> open = new Queue<int>();
            for (int i = 0; i < length; i++)
            {
                if (piece[i] != 0 || tiles[i].A == 0)
                {
                    continue;
                }
                List<int> found = new List<int>();
                pieces.Add(found);
                piece[i] = pieces.Count;
                open.Enqueue(i);
                while (open.Count > 0)
                {
                    int at = open.Dequeue();
                    found.Add(at);
                    int x = at % width;
                    if (x > 0) joinPiece(at - 1, piece, open, pieces.Count);
                    if (x < width - 1) joinPiece(at + 1, piece, open, pieces.Count);
                    if (at - width >= 0) joinPiece(at - width, piece, open, pieces.Count);
                    if (at + width < length) joinPiece(at + width, piece, open, pieces.Count);
                }
            }
            if (pieces.Count > 1)
            {
                int largest = 0;
                for (int p = 1; p < pieces.Count; p++)
                {
                    if (pieces[p].Count > pieces[largest].Count)
                    {
                        largest = p;
                    }
                }
                for (int p = 0; p < pieces.Count; p++)
                {
                    if (p != largest)
                    {
                        breakOff(pieces[p]);
                    }
                }
                check = true;
                preparePaths();
            }
            breakCheckActive = false;
        }

        void joinPiece(int index, int[] piece, Queue<int> open, int id)
        {
            if (piece[index] == 0 && tiles[index].A > 0)
            {
                piece[index] = id;
                open.Enqueue(index);
            }
        }

        void breakOff(List<int> part)
        {
            int minX = width, minY = height, maxX = 0, maxY = 0;
            HashSet<int> inPart = new HashSet<int>(part);
            foreach (int i in part)
            {
                minX = Math.Min(minX, i % width);
                maxX = Math.Max(maxX, i % width);
                minY = Math.Min(minY, i / width);
                maxY = Math.Max(maxY, i / width);
            }
            ShipBreakUpdate update = new ShipBreakUpdate((ushort)(maxX - minX + 1), (ushort)(maxY - minY + 1));
            update.startIndex = minY * width + minX;
            update.parentId = ship.id;
            update.sid = IDBAG.getUID();
            update.turrets = new TurretType[0];
            Vector2 away = new Vector2((minX + maxX) / 2f, (minY + maxY) / 2f) - centerOfMass / 16f;
            if (away != Vector2.Zero)
            {
                away.Normalize();
            }
            update.addVelocity = away * 10f;
            update.addRotation = (float)RANDOM.getRandomNumber(-0.2, 0.2);
            HashSet<Module> owners = new HashSet<Module>();
            foreach (int i in part)
            {
                update.whichTiles[(i / width - minY) * update.width + (i % width - minX)] = true;
                tiles[i].A = 0;
                tiles[i].burning = 0;
                bot[i].A = 0;
                top[i].A = 0;
                if (tiles[i].owner != null)
                {
                    owners.Add(tiles[i].owner);
                }
            }
            foreach (Module m in owners)
            {
                m.checkHealth(true);
            }
            List<Crew> leaving = new List<Crew>();
            foreach (KeyValuePair<byte, Crew> pair in crew)
            {
                int at = (int)(pair.Value.position.X / 16) + (int)(pair.Value.position.Y / 16) * width;
                if (inPart.Contains(at))
                {
                    leaving.Add(pair.Value);
                    if (!pair.Value.isPlayer)
                    {
                        Crew gone;
                        crew.TryRemove(pair.Key, out gone);
                    }
                }
            }
            update.crew = leaving.ToArray();
            publisher.publishShard(update);
        }

        bool breathable(ModTile t)
        {
            return t.inside && !t.airBlocking && t.A > 0;
        }

        /// <summary>
        /// Refills thin air from the life support modules' stored energy, up to 32 per tile.
        /// </summary>
        void updateLifeSupport(float elapsed)
        {
            int pool = 0;
            foreach (Module m in lifeSupport)
            {
                pool += (m as LifeSupport).available();
            }
            int given = 0;
            for (int i = 0; i < length && given < pool; i++)
            {
                ModTile t = tiles[i];
                if (breathable(t) && t.air < 255)
                {
                    int add = Math.Min(Math.Min(255 - t.air, 32), pool - given);
                    if (t.air < 50 && t.air + add >= 50)
                    {
                        pathsCheck = true;
                    }
                    t.air = (byte)(t.air + add);
                    given += add;
                }
            }
            foreach (Module m in lifeSupport)
            {
                LifeSupport support = m as LifeSupport;
                int use = Math.Min(given, support.available());
                if (use > 0)
                {
                    support.use(use);
                    given -= use;
                }
            }
        }

        /// <summary>
        /// Evens out the air between neighbouring open tiles, one step right and down per tile.
        /// </summary>
        void moveAirAround()
        {
            for (int i = 0; i < length; i++)
            {
                if (!breathable(tiles[i]))
                {
                    continue;
                }
                if (i % width < width - 1)
                {
                    shareAir(tiles[i], tiles[i + 1]);
                }
                if (i + width < length)
                {
                    shareAir(tiles[i], tiles[i + width]);
                }
            }
        }

        void shareAir(ModTile a, ModTile b)
        {
            if (!breathable(b) || a.air == b.air)
            {
                return;
            }
            int sum = a.air + b.air;
            bool thin = a.air < 50 || b.air < 50;
            a.air = (byte)(sum - sum / 2);
            b.air = (byte)(sum / 2);
            if (thin != (a.air < 50 || b.air < 50))
            {
                pathsCheck = true;
            }
        }

        /// <summary>
        /// Burning tiles eat air and hull, grow and spread to open neighbours; a fire goes out
        /// without air or once its tile is gone. Crew are told when a fire spreads.
        /// </summary>
        void updateFire()
        {
            SpriteUpdate update = null;
            bool spread = false;
            for (int i = 0; i < length; i++)
            {
                ModTile t = tiles[i];
                if (t.burning == 0)
                {
                    continue;
                }
                if (t.A == 0 || t.air < 50)
                {
                    t.burning = 0;
                    continue;
                }
                t.air = (byte)Math.Max(0, t.air - 8 * t.burning);
                byte damage = Math.Min(t.A, t.burning);
                t.A -= damage;
                if (update == null)
                {
                    update = new SpriteUpdate();
                }
                update.add(i, false, true, damage);
                t.checkHealth();
                manager.registerTask(i);
                if (t.burning < 3 && RANDOM.Next(10) == 0)
                {
                    t.burning++;
                }
                foreach (int k in new int[] { 1, 3, 4, 6 })
                {
                    ModTile n = t.neighbors[k];
                    if (n != null && n.burning == 0 && breathable(n) && n.air >= 50 && RANDOM.Next(30) == 0)
                    {
                        n.burning = 1;
                        manager.registerTask(n.X);
                        spread = true;
                    }
                }
            }
            if (update != null)
            {
                publisher.publishCosm(update);
            }
            if (spread)
            {
                foreach (Crew c in crew.Values)
                {
                    c.interiorAlerts.Enqueue(CrewInteriorAlert.fire);
                }
            }
        }
    }
}
