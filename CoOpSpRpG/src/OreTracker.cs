/*
 * Tracks an age timer for each grid and the ore spawners saved for it. Other code feeds it through
 * the concurrent queues. Each tick, update drains those queues and sets a grid's timer to zero
 * when ore spawns there or when a session asks for a delay; a delay also shields the grid from
 * aging for a while. After each timerCheckFrequency of accumulated time, update puts every timed
 * grid into batches, and each call ages one batch. A grid whose timer reaches gridDeleteAge loses
 * its timer and its ore list. writeData and loadData round-trip the timers and spawners in one
 * versioned binary layout.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Data.SQLite;
using WaywardExtensions;
using System.Collections.Concurrent;

namespace CoOpSpRpG
{
    public class OreTracker : UpdateRoot
    {
        /// <summary>
        /// Interval, in the units of elapsed, between batch snapshots; it is also how much each
        /// processed grid's timer advances, so one snapshot ages every grid by one interval.
        /// </summary>
        public static float timerCheckFrequency = 60f;
        /// <summary>
        /// Timer value at which a grid is dropped: with the default step of 60, a grid at zero that
        /// is never reset is dropped on its 400th aging pass.
        /// </summary>
        public static float gridDeleteAge = 24000f;
        /// <summary>
        /// Most grids aged in one update call, so the work for many grids is spread over several
        /// frames.
        /// </summary>
        private const int timerBatchSize = 1024;

        /// <summary>
        /// Age of each grid; writeData saves exactly these keys, so a grid that has spawners but no
        /// entry here is not saved.
        /// </summary>
        public ConcurrentDictionary<Point, float> oreTime = new ConcurrentDictionary<Point, float>();
        public ConcurrentDictionary<Point, List<OreRock>> ore = new ConcurrentDictionary<Point, List<OreRock>>();
        public ConcurrentDictionary<Point, List<DepositeBasic>> spawners = new ConcurrentDictionary<Point, List<DepositeBasic>>();
        public ConcurrentQueue<Point> spawnerGenerations = new ConcurrentQueue<Point>();
        /// <summary>
        /// Grids where ore just spawned; update sets their timers to zero.
        /// </summary>
        public ConcurrentQueue<Point> oreSpawnEvent = new ConcurrentQueue<Point>();
        /// <summary>
        /// Grids to set to zero and shield from aging for 600 units of elapsed; filled from
        /// elsewhere and drained by update.
        /// </summary>
        public ConcurrentQueue<Point> sessionTimerDelayRequests = new ConcurrentQueue<Point>();
        /// <summary>
        /// Both flags start true, and dataPassUpdate clears both.
        /// </summary>
        public bool dataRequested = true;
        public bool firstLoad = true;
        public bool finalWrite;

        /// <summary>
        /// Batches from makeUpdateBatch; updateOreTimers takes one per call, so an earlier
        /// snapshot's batches finish before later ones.
        /// </summary>
        private Queue<List<Point>> timersToUpdate = new Queue<List<Point>>();
        private float timeAccumulator = 0f;
        /// <summary>
        /// Active shields: while a grid has any entry here, updateOreTimers leaves its timer
        /// unchanged. exclGarbage holds expired entries until they can be removed after the scan.
        /// </summary>
        private List<TimerExclusion> timerExclusions = new List<TimerExclusion>();
        private List<TimerExclusion> exclGarbage = new List<TimerExclusion>();


        private struct TimerExclusion
        {
            public Point grid;
            public float timer;
        }


        private const uint version = 0;


        /// <summary>
        /// Sets timers and spawners for the stored grids without clearing entries already present;
        /// a version other than 0 leaves everything untouched.
        /// </summary>
        public void loadData(byte[] data)
        {
            using (MemoryStream s = new MemoryStream(data))
            {
                using (BinaryReader r = new BinaryReader(s))
                {
                    var dataVersion = r.ReadUInt32();
                    if (dataVersion != 0) { return; }

                    //regular data
                    var oreCount = r.ReadInt32();
                    for (int i = 0; i < oreCount; i++)
                    {
                        // Ore times that were read are put back into oreTime together with the
                        // spawner lists.
                        Point grid = new Point(r.ReadInt32(), r.ReadInt32());
                        var time = r.ReadSingle();
                        oreTime[grid] = time;
                        var hasSpawners = r.ReadBoolean();
                        if (hasSpawners)
                        {
                            List<DepositeBasic> currentDeposites = new List<DepositeBasic>();

                            var spawnerCount = r.ReadInt32();
                            for (int j = 0; j < spawnerCount; j++)
                            {
                                // Each spawner has a length prefix, so one whose constructor
                                // throws is skipped and the outer reader stays aligned on the next
                                // record.
                                var count = r.ReadInt32();
                                byte[] spawnerData = r.ReadBytes(count);
                                BinaryReader reader = new BinaryReader(new MemoryStream(spawnerData));
                                DepositeBasic basic;
                                try { basic = new DepositeBasic(reader, grid); }
                                catch { basic = null; }
                                
                                if (basic != null)
                                {
                                    currentDeposites.Add(basic);
                                }
                            }

                            // The list is stored even if every spawner failed, which gives the
                            // grid an empty entry.
                            spawners[grid] = currentDeposites;
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Layout for each grid: X, Y, timer, a has-spawners flag, then the spawner count and each
        /// spawner as a length and its bytes, matching what loadData reads.
        /// </summary>
        public void writeData(BinaryWriter w)
        {
            w.Write(version);
            //regular data
            {
                // ConcurrentDictionary.Keys returns a snapshot, so the count written equals the
                // number of grids the loop writes.
                var oreGrids = oreTime.Keys;
                w.Write(oreGrids.Count);
                foreach (var p in oreGrids)
                {
                    w.Write(p.X);
                    w.Write(p.Y);
                    w.Write(oreTime[p]);
                    if (spawners.ContainsKey(p))
                    {
                        List<DepositeBasic> lastHostedSpawners = spawners[p];
                        w.Write(true);
                        w.Write(lastHostedSpawners.Count);
                        foreach (DepositeBasic spawn in lastHostedSpawners)
                        {
                            // Writing into a separate buffer first gives the byte length needed
                            // for the prefix.
                            MemoryStream substream = new MemoryStream();
                            BinaryWriter subWriter = new BinaryWriter(substream);
                            spawn.writeData(subWriter);
                            byte[] spawnerData = substream.ToArray();
                            w.Write(spawnerData.Length);
                            w.Write(spawnerData);
                        }
                    }
                    else
                    {
                        w.Write(false);
                    }
                }
            }
        }

        /// <summary>
        /// The parent argument is ignored; only elapsed is passed on.
        /// </summary>
        public void updateViaRoot(float elapsed, UpdateRoot parent)
        {
            update(elapsed);
        }
        /// <summary>
        /// Order matters: expired shields are removed before new ones are added, spawn resets are
        /// applied, and only then may a batch be built and one batch aged.
        /// </summary>
        public void update(float elapsed)
        {
            #region EXCLUSION_TO_TIMER

            for (int i = 0; i < timerExclusions.Count; i++)
            {
                var e = timerExclusions[i];
                e.timer -= elapsed;
                // A List indexer returns a copy of the struct, so the decremented copy is written
                // back; without this the countdown would never advance.
                timerExclusions[i] = e;
                if (e.timer <= 0)
                {
                    exclGarbage.Add(e);
                }
            }
            // Expired entries are removed after the loop so the index walk above is not disturbed.
            foreach (var d in exclGarbage)
            {
                timerExclusions.Remove(d);
            }
            exclGarbage.Clear();


            // Each request adds its own shield, so two requests for one grid keep it shielded
            // until the later one expires.
            while (sessionTimerDelayRequests.TryDequeue(out Point p))
            {
                var nEx = new TimerExclusion();
                nEx.grid = p;
                nEx.timer = 600f; //10 min
                timerExclusions.Add(nEx);
                oreTime[p] = 0f;
            }
            #endregion

            #region ORE_SPAWN_TIME_RESET
            while (oreSpawnEvent.TryDequeue(out Point p))
            {
                oreTime[p] = 0f;
            }
            #endregion

            timeAccumulator += elapsed;
            if (timeAccumulator >= timerCheckFrequency)
            {
                // Subtracting instead of resetting keeps the overshoot: with an interval of 60,
                // reaching 60.25 leaves 0.25 toward the next snapshot.
                timeAccumulator -= timerCheckFrequency;
                makeUpdateBatch();
            }

            updateOreTimers();
        }
        /// <summary>
        /// Splits a snapshot of all timed grids into lists of at most timerBatchSize; for example,
        /// 2500 grids give batches of 1024, 1024 and 452.
        /// </summary>
        private void makeUpdateBatch()
        {
            List<Point> batch = new List<Point>(Math.Min(oreTime.Keys.Count, timerBatchSize));
            foreach (var k in oreTime.Keys)
            {
                if (batch.Count >= timerBatchSize)
                {
                    timersToUpdate.Enqueue(batch);
                    batch = new List<Point>(timerBatchSize);
                }
                batch.Add(k);
            }

            if (batch.Count > 0)
            {
                timersToUpdate.Enqueue(batch);
            }
        }
        private void updateOreTimers()
        {
            if (timersToUpdate.Count > 0)
            {
                var ulist = timersToUpdate.Dequeue();
                List<Point> deleteGarbage = new List<Point>();
                foreach(var p in ulist)
                {
                    bool apply = true;
                    // A linear scan over the shields; any match skips the grid for this pass
                    // without resetting its timer.
                    foreach(var e in timerExclusions)
                    {
                        if (e.grid == p)
                        {
                            apply = false;
                        }
                    }
                    if (apply)
                    {
                        float time = 0;
                        oreTime.TryGetValue(p, out time);
                        time += timerCheckFrequency;
                        // Example with the defaults: a timer at 23950 becomes 24010, so the grid
                        // is marked for deletion instead of being stored.
                        if (time >= gridDeleteAge)
                        {
                            deleteGarbage.Add(p);
                        }
                        else
                        {
                            oreTime[p] = time;
                        }
                    }
                }

                // Deletion removes the timer and the ore list, but the grid's spawners stay in
                // place.
                foreach(var p in deleteGarbage)
                {
                    float cachedRev;
                    oreTime.TryRemove(p, out cachedRev);

                    List<OreRock> oreJunk;
                    ore.TryRemove(p, out oreJunk);
                }
            }
        }

        /// <summary>
        /// Only clears firstLoad and dataRequested; nothing is read from the database here.
        /// </summary>
        public void dataPassUpdate(DatabaseHandler database)
        {
            if (firstLoad)
            {
                firstLoad = false;
            }

            dataRequested = false;
        }


        #region EMPTY_BASE_CLASS_IMPLEMENTATION
        /// <summary>
        /// The report and update hooks below all have empty bodies, so the tracker ignores those
        /// events.
        /// </summary>
        public void reportBulletCreated(Bullet bullet)
        {

        }
        public void reportSpellMessage(byte[] data, Ship ship, SystemSpell spell)
        {

        }
        public void reportItemUse(Crew source, MicroCosm cosm, Vector2 target, byte[] payload)
        {

        }
        public void reportDock(bool docked, Ship parent, Ship child)
        {

        }
        public void reportTurretFired(Ship ship, Turret turret, Bullet bullet, Vector2 aim, bool isBeam)
        {

        }
        public void reportBeamActive(byte direction, byte index, Vector2 end, Ship origin, Ship hit, BeamParticleRev3 particle)
        {

        }
        public void reportMissile(Ship ship, Missile m)
        {

        }
        public void reportMissileHit(Actor hit, Missile m)
        {

        }
        public void corpseDetection(Crew crew)
        {

        }
        public void cargoDetection(Vector2 position, bool added)
        {

        }
        public void spriteUpdate(SpriteUpdate update)
        {

        }
        public void breakUpdate(ShipBreakUpdate update)
        {

        }
        public void explosionUpdate(ExplosionMessage update)
        {

        }
        public void fireStartUpdate(ulong id, uint tile)
        {

        }
        public void fireEndUpdate(ulong id, uint tile)
        {

        }
        public void sendChat(ChatMessage message)
        {

        }
        public void setShipPosition(Ship ship, Vector2 position, Vector2 velocity, float rotation, float rotationVelocity)
        {

        }
        public void changeShipPosition(Ship ship, Vector2 positionChange, Vector2 velocityChange, float rotationChange, float rotationVelocityChange)
        {
            
        }
        public void discovery(byte type)
        {

        }
        #endregion
    }
}
