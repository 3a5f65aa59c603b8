/*
 * Manages one ore deposit: it places ore rocks around a centre point and spawns waves of defending
 * ships while the player stays nearby. A deposit is built either from a template type or from
 * saved binary data, and both paths go through SetTempalte, which copies the template data and
 * builds the slot layout through SetSpawner and GeneratePlacement. Update is called every frame.
 * It spawns the ore and any initial wave once per cycle and prunes ships that are destroyed or
 * gone. It also gathers the player's signature, and that signature gates the weighted-random
 * defensive waves. TryRespawn clears everything once the deposit is old enough and the player is
 * away, so the next Update starts a new cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using WaywardExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class DepositeBasic
    {
        /// <summary>
        /// One place for an ore rock, held in the deposit's unrotated local frame, plus the bonus
        /// chance passed to the weighted ore-type roll; oreRock holds the rock spawned there, if
        /// any.
        /// </summary>
        public class NodeSlot
        {
            public Vector2 position;
            public float bonusChance;
            public OreRock oreRock;

            public NodeSlot(Vector2 pos, float chance)
            {
                position = pos;
                bonusChance = chance;
            }
        }

        /// <summary>
        /// Compared with game time in seconds in TryRespawn, so a spawned deposit lives at least an
        /// hour before it can reset.
        /// </summary>
        private const float RESPAWN_TIME = 3600;

        /// <summary>
        /// World-space centre; slot positions, spawn points and wave spawns are all offsets from
        /// this point.
        /// </summary>
        public Vector2 position;

        public float rotation;
        private float returnTimer = 0;
        /// <summary>
        /// Interval, in the same units as Update's elapsed, between hand-offs of the tracked ships
        /// to their faction through returnMiningShip.
        /// </summary>
        private float returnDuration = 10 * 60;
        private int currentWave = 0;
        private float waveIntervalAverage = 0;
        private float currentWaveInterval = 0;
        /// <summary>
        /// Last wave chosen by GetRandomWave, kept so Draw can list its ship ids.
        /// </summary>
        private Wave toSpawn = null;

        /// <summary>
        /// Cleared every 10 units of signatureTimer and set to the player's signature radius when
        /// the player is in range; waves only advance while it is above zero.
        /// </summary>
        private float accumulatedSignature = 0;

        /// <summary>
        /// False means the next Update will spawn the ore and the initial wave, then stamp
        /// spawnStamp; TryRespawn sets it back to false.
        /// </summary>
        public bool oreSpawned = false;

        public float timeToReset;
        private TimeSpan spawnStamp;
        public Point grid;

        /// <summary>
        /// Filled from the template by SetTempalte; GetRandomWave indexes waves[0] as its fallback,
        /// so the list must not be empty when a wave is rolled.
        /// </summary>
        private List<Wave> waves;
        private Dictionary<OreNodeType, float> oreNodes;
        private Wave initialWave = null;
        private List<Vector2> spawnPoints;
        /// <summary>
        /// Sum of every wave's waveWeight, added up in SetSpawner; it is the upper bound of the
        /// roll in GetRandomWave.
        /// </summary>
        private float wavesWeight = 0;

        private float timer = 0;

        private List<Vector2> asteroidPositions;

        /// <summary>
        /// Rotation about Z by the deposit's rotation, used to turn local slot and spawn-point
        /// offsets into world offsets.
        /// </summary>
        private Matrix rotationMatrix;
        public List<NodeSlot> oreSlots;
        /// <summary>
        /// Ids of ships this deposit spawned; Update and TryRespawn resolve them through
        /// session.allShips, and ids missing there are skipped.
        /// </summary>
        private List<ulong> activeShips;
        private OreSpawnerType depositConfiguration;
        private float waveTimer;
        private float signatureTimer;

        private DepositeType depositeType;
        public DepositeType templateUsed;
        /// <summary>
        /// Faction given to spawned ships and their crew; the template value replaces this default.
        /// </summary>
        private uint defendersFaction = 3;

        public Color iconColor = Color.White;
        public int maxWaves = 3;
        public Rectangle iconSource = new Rectangle(1024, 0, 64, 64);

        /// <summary>
        /// Builds a new deposit with a random rotation. The lists must exist before SetTempalte,
        /// because GeneratePlacement adds to oreSlots, asteroidPositions and spawnPoints.
        /// </summary>
        public DepositeBasic(DepositeType type, Vector2 position, Point grid)
        {
            templateUsed = type;
            DepositeTemplate template = DEPOSITE_BAG.GetTemplate(type);
            rotation = RANDOM.randomRotation();
            this.position = position;
            this.grid = grid;
            spawnPoints = new List<Vector2>();
            oreSlots = new List<NodeSlot>();
            asteroidPositions = new List<Vector2>();
            rotationMatrix = Matrix.CreateRotationZ(rotation);
            SetTempalte(template);
            activeShips = new List<ulong>();
        }

        /// <summary>
        /// Rebuilds a deposit from data written by writeData; readData creates all lists and
        /// reapplies the template itself.
        /// </summary>
        public DepositeBasic(BinaryReader r, Point grid)
        {
            this.grid = grid;
            readData(r);
            rotationMatrix = Matrix.CreateRotationZ(rotation);
        }

        /// <summary>
        /// Copies the template's waves, ore weights, faction and interval, then rolls one layout
        /// from the template's weighted configurations. A template with an initial wave tints the
        /// icon red. SetSpawner runs last because the slot layout depends on the configuration
        /// chosen here.
        /// </summary>
        public void SetTempalte(DepositeTemplate template)
        {
            depositeType = template.type;
            waves = template.shipWaves;
            oreNodes = template.oreNodes;
            defendersFaction = template.defendersFaction;
            waveIntervalAverage = template.averageWaveInterval;
            initialWave = template.initialWave;
            maxWaves = template.maxWaves;
            depositConfiguration = (OreSpawnerType)RANDOM.GetWeightedRandom(template.configurations);

            if (initialWave != null)
            {
                iconColor = new Color(220, 0, 0, 255);
            }

            SetSpawner();
        }

        /// <summary>
        /// Rolls an ore type for the slot from oreNodes, weighted with the slot's bonusChance. The
        /// rock is registered in session.allShips under its id and added to session.ore. It is
        /// placed at the slot offset, rotated by the deposit rotation and moved to the deposit
        /// centre.
        /// </summary>
        public void SpawnOre(NodeSlot slot, BattleSession session)
        {
            OreRock ore = ORE_BAG.GetOreRock((OreNodeType)RANDOM.GetWeightedRandom(oreNodes, slot.bonusChance), !CONFIG.rendering);

            // With debugID on, an id already present in allShips throws instead of overwriting the
            // existing entry.
            if (CONFIG.debugID && session.allShips.ContainsKey(ore.id))
            {
                throw new Exception("duplicate id");
            }
            else
            {
                session.allShips[ore.id] = ore;
            }
            session.ore.Add(ore);

            ore.position = Vector2.Transform(slot.position, rotationMatrix);
            ore.position += position;
            ore.rotationAngle = RANDOM.randomRotation();
            ore.grid = session.grid;

            ore.cosm.init();
            slot.oreRock = ore;

            // Re-rolls the wave interval to the average plus or minus 10 percent; for an average
            // of 300 the result lies between 270 and 330.
            currentWaveInterval = waveIntervalAverage + (float)(RANDOM.getRandomNumber(-waveIntervalAverage * 0.1f, waveIntervalAverage * 0.1f));
        }

        /// <summary>
        /// Adds each wave's weight into wavesWeight and then generates the slot layout for the
        /// chosen configuration.
        /// </summary>
        public void SetSpawner()
        {
            foreach (Wave w in waves)
            {
                wavesWeight += w.waveWeight;
            }

            GeneratePlacement();
        }

        /// <summary>
        /// Resets the deposit only when more than timeToReset game seconds have passed since
        /// spawnStamp. It clears the timers and oreSpawned so the next Update spawns again. It also
        /// despawns the tracked ships still found in the session and every slot's ore rock.
        /// </summary>
        public void TryRespawn(BattleSession session)
        {
            if (SCREEN_MANAGER.GameTimeRef.TotalGameTime.TotalSeconds - spawnStamp.TotalSeconds > timeToReset)
            {
                oreSpawned = false;
                returnTimer = 0;
                signatureTimer = 0;
                timer = 0;

                for (int i = 0; i < activeShips.Count(); i++)
                {
                    Ship target;
                    if (session.allShips.TryGetValue(activeShips[i], out target))
                    {
                        session.despawnShip(target);
                    }
                }

                for (int i = 0; i < oreSlots.Count; i++)
                {
                    if (oreSlots[i].oreRock != null)
                    {
                        oreSlots[i].oreRock.despawn(session);
                    }
                }
            }
        }

        /// <summary>
        /// Per-frame driver. It returns at once unless this session is on the player's current
        /// grid, so timers only run while the player is in the grid.
        /// </summary>
        public void Update(float elapsed, BattleSession session)
        {
            if (session.grid != PLAYER.currentSession.grid)
            {
                return;
            }

            returnTimer += elapsed;

            // Once returnDuration is exceeded, each tracked ship still in the session is handed to
            // its faction controller.
            if (returnTimer > returnDuration)
            {
                returnTimer = 0;

                for (int i = 0; i < activeShips.Count(); i++)
                {
                    Ship target;
                    if (session.allShips.TryGetValue(activeShips[i], out target))
                    {
                        returnMiningShip(target);
                    }
                }
            }

            timer += elapsed;
            // Every 4 units the tracked list is pruned of ships missing from the session or
            // switched to the dead-ship faction.
            if (timer >= 4)
            {
                timer = 0;
                for (int i = 0; i < activeShips.Count(); i++)
                {
                    Ship temp;
                    if (session.allShips.TryGetValue(activeShips[i], out temp))
                    {
                        if (temp.faction == CONFIG.deadShipFaction)
                        {
                            activeShips.Remove(activeShips[i]);
                        }
                    }
                    else
                    {
                        activeShips.Remove(activeShips[i]);
                    }
                }
            }

            signatureTimer += elapsed;

            // Every 10 units the signature is re-sampled: a player ship within 9000 of the centre
            // contributes its signature radius. Otherwise TryRespawn is attempted, so a reset only
            // happens while the player is away or has no ship.
            if (signatureTimer >= 10)
            {
                accumulatedSignature = 0;
                signatureTimer = 0;

                if (PLAYER.currentShip != null && Vector2.Distance(PLAYER.currentShip.position, position) < 9000f)
                {
                    accumulatedSignature += PLAYER.currentShip.signitureRadius;
                }
                else
                {
                    TryRespawn(session);
                }
            }

            // Start of a cycle: fills every slot, spawns the initial wave at the centre and
            // records when this happened for TryRespawn and Draw.
            if (!oreSpawned)
            {
                oreSpawned = true;

                foreach (NodeSlot n in oreSlots)
                {
                    SpawnOre(n, session);
                }

                if (initialWave != null)
                {
                    // An offset of Vector2.Zero puts the initial wave on the deposit centre; false
                    // keeps the extra threat entry that defensive waves get out of its crew teams.
                    SpawnWave(initialWave, session, Vector2.Zero, false);
                }

                timeToReset = RESPAWN_TIME;
                spawnStamp = SCREEN_MANAGER.GameTimeRef.TotalGameTime;
            }

            // A defensive wave needs waves to roll from, at least one spawn point, a player
            // signature this sample, and fewer than maxWaves waves spawned so far.
            if (waves != null && waves.Count > 0 && spawnPoints.Count() > 0 && accumulatedSignature > 0 && currentWave < maxWaves)
            {
                // Without an initial wave, the wave timer only advances while fewer than 2 tracked
                // ships remain; with one it always advances.
                if(activeShips.Count() < 2 || initialWave != null)
                {
                    waveTimer += elapsed;
                    if (waveTimer >= currentWaveInterval)
                    {
                        waveTimer = 0;
                        accumulatedSignature = 0;
                        currentWave += 1;

                        toSpawn = GetRandomWave();
                        // Picks one local spawn point and rotates it. SpawnWave then adds the
                        // deposit centre, so a point at (0, -5400) ends up 5400 from the centre in
                        // a direction set by the deposit's rotation.
                        Vector2 pos = Vector2.Transform(spawnPoints[RANDOM.getRandomNumber(spawnPoints.Count())], rotationMatrix);

                        SpawnWave(toSpawn, session, pos, true);
                        currentWaveInterval = waveIntervalAverage + (float)(RANDOM.getRandomNumber(-waveIntervalAverage * 0.1f, waveIntervalAverage * 0.1f));
                    }
                }
            }
        }

        /// <summary>
        /// Converts spawnPos from an offset to world space and aims every ship along the same
        /// direction, from the wave's first position toward the deposit centre. The first ship sits
        /// on spawnPos and the rest are spread evenly on a circle of radius 200 around it. With 5
        /// ships the step is 2π/4, so ships 1 to 4 sit at angles 0, π/2, π and 3π/2.
        /// </summary>
        private void SpawnWave(Wave wave, BattleSession session, Vector2 spawnPos, bool isDefensiveWave)
        {
            spawnPos += position;
            Vector2 dir = position - spawnPos;
            SpawnShip(wave.shipIds[0], spawnPos, dir, session, wave.goal, ref wave.loot, isDefensiveWave);
            if (wave.shipIds.Count > 1)
            {
                float step = (float)(Math.PI * 2 / (wave.shipIds.Count - 1));
                float radius = 200;
                for (int i = 1; i < wave.shipIds.Count; i++)
                {
                    Vector2 pos = spawnPos + GetShipSpawnOffset(i, radius, step);
                    SpawnShip(wave.shipIds[i], pos, dir, session, wave.goal, ref wave.loot, isDefensiveWave);
                }
            }
        }

        /// <summary>
        /// Creates one enemy from the ship bag with a fresh world UID and the defenders' faction,
        /// and makes it aggro on the player ship when there is one. It faces along the given
        /// direction. The crew team it gets targets position + direction, which is the deposit
        /// centre for the wave's first ship.
        /// </summary>
        private void SpawnShip(int id, Vector2 position, Vector2 direction, BattleSession session, ConsoleGoalType goalType, ref List<Tuple<InventoryItemType, int>> loot, bool isDefensiveWave)
        {
            Ship ship = SHIPBAG.makeEnemy(id);
            ship.id = PLAYER.currentWorld.getUID();
            ship.setFaction(defendersFaction);

            if (PLAYER.currentShip != null)
            {
                ship.aggro(PLAYER.currentShip.id, session);
            }

            ship.position = position;
            ship.rotationAngle = SCREEN_MANAGER.VectorToAngle(direction);

            CrewTeam t = new CrewTeam();
            t.ownedShip = ship.id;
            t.destinationGrid = session.grid;
            t.destination = position + direction;
            t.goalType = goalType;
            // Copies the threats of the first faction controller that matches the ship's faction;
            // a null threat array leaves the team's threats as they are.
            foreach (FactionControllerRev2 fac in PLAYER.currentWorld.factions)
            {
                if (fac.faction == ship.faction)
                {
                    if (fac.threats == null)
                    {
                        break;
                    }

                    for (int i = 0; i < fac.threats.Length; i++)
                    {
                        t.threats.Add(fac.threats[i]);
                    }

                    break;
                }
            }

            // Defensive waves add threat id 2 to the crew team on top of the faction's own
            // threats.
            if (isDefensiveWave)
            {
                t.threats.Add(2ul);
            }

            // Warp-jump goals start the ship boosted and moving at speed 200 along the aim
            // direction; a zero direction here would normalize a zero vector.
            if (goalType == ConsoleGoalType.warp_jump)
            {
                ship.boostStage = 4;
                ship.velocity = Vector2.Normalize(direction) * 200;
            }

            // Each crew member is put on the new team and given the defenders' faction, so the
            // crew matches the ship.
            if (ship.cosm != null && !ship.cosm.crew.IsEmpty)
            {
                foreach (Crew c in ship.cosm.crew.Values)
                {
                    c.team = t;
                    c.faction = defendersFaction;
                }
            }

            session.addLocalShip(ship, SessionEntry.flyin);
            ship.cosm.rearm = true;

            // Loot is passed by ref from the wave, so every ship in a wave is provisioned from the
            // same list; provisioning is skipped when it is null or empty.
            if (loot != null && loot.Count > 0)
            {
                ship.provision(ref loot);
            }
            ship.cosm.init();
            // Tracking the id lets Update, TryRespawn and the wave cap logic see this ship later.
            activeShips.Add(ship.id);
        }

        /// <summary>
        /// Offset for the id-th follower: angle step * (id - 1) at the given radius, so follower 1
        /// always sits at angle 0.
        /// </summary>
        private Vector2 GetShipSpawnOffset(int id, float radius, float step)
        {
            return SCREEN_MANAGER.AngleToVector(step * (id - 1)) * radius;
        }

        /// <summary>
        /// Weighted pick. A roll in [0, wavesWeight) is walked down the list, subtracting each
        /// weight it passes. With weights 2, 3 and 5 and a roll of 4.2, the first wave leaves 2.2,
        /// which is below 3, so the second wave is chosen. If no wave takes the roll, waves[0] is
        /// returned.
        /// </summary>
        public Wave GetRandomWave()
        {
            float r = (float)RANDOM.getRandomNumber(0, wavesWeight);
            Wave wave = waves[0];

            foreach (Wave w in waves)
            {
                float weight = w.waveWeight;

                if (r >= weight)
                {
                    r -= weight;
                    continue;
                }
                else
                {
                    wave = w;
                    break;
                }
            }

            return wave;
        }

        /// <summary>
        /// Fills oreSlots, asteroidPositions and spawnPoints for the chosen configuration, each
        /// slot jittered by a random point from getCirclePoint2(50). All offsets are local and
        /// unrotated. A configuration not listed here leaves all lists empty, and then Update never
        /// spawns defensive waves.
        /// </summary>
        public void GeneratePlacement()
        {
            switch (depositConfiguration)
            {
                default:
                    break;
                #region small
                case OreSpawnerType.small_cluster:

                    oreSlots.Add(new NodeSlot(new Vector2(250, 0) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-250, 0) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(0, 250) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(0, -250) + RANDOM.getCirclePoint2(50), 0));

                    asteroidPositions.Add(new Vector2(-300, -300));
                    asteroidPositions.Add(new Vector2(300, -320));

                    spawnPoints.Add(new Vector2(0, -5400));

                    break;

                case OreSpawnerType.small_line:

                    oreSlots.Add(new NodeSlot(new Vector2(-400, -20) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-200, 40) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(0, -80) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(200, 45) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(400, -60) + RANDOM.getCirclePoint2(50), 0));

                    asteroidPositions.Add(new Vector2(-200, 300));
                    asteroidPositions.Add(new Vector2(-300, -240));

                    spawnPoints.Add(new Vector2(0, -5400));

                    break;
                case OreSpawnerType.small_crescent:
                    oreSlots.Add(new NodeSlot(new Vector2(-300, -200) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-200, -80) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(0, 0) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(200, -85) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(400, -215) + RANDOM.getCirclePoint2(50), 0));

                    asteroidPositions.Add(new Vector2(-300, 20));
                    asteroidPositions.Add(new Vector2(-100, 240));
                    asteroidPositions.Add(new Vector2(100, 250));
                    asteroidPositions.Add(new Vector2(300, 50));

                    spawnPoints.Add(new Vector2(0, -5400));
                    break;
                #endregion
                #region medium
                // Seven slots at fixed angles and radii around the centre rather than at fixed x
                // and y offsets.
                case OreSpawnerType.medium_circle:
                    oreSlots.Add(new NodeSlot(SCREEN_MANAGER.AngleToVector(0f) * 500f + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(SCREEN_MANAGER.AngleToVector(0.8975979f) * 550f + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(SCREEN_MANAGER.AngleToVector(1.8051958f) * 470f + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(SCREEN_MANAGER.AngleToVector(2.6927938f) * 460f + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(SCREEN_MANAGER.AngleToVector(3.6213915f) * 560f + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(SCREEN_MANAGER.AngleToVector(4.4979897f) * 500f + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(SCREEN_MANAGER.AngleToVector(5.3755875f) * 480f + RANDOM.getCirclePoint2(50), 0));

                    spawnPoints.Add(new Vector2(0, -5400));
                    break;
                case OreSpawnerType.medium_cluster:

                    oreSlots.Add(new NodeSlot(new Vector2(500, 400) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(300, 0) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(480, -360) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(640, -80) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-620, 160) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-340, 440) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-120, -50) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-300, -300) + RANDOM.getCirclePoint2(50), 0));
                    spawnPoints.Add(new Vector2(0, -5400));
                    break;

                case OreSpawnerType.medium_line:
                    oreSlots.Add(new NodeSlot(new Vector2(-600, 0) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-400, -40) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-200, 80) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(0, -180) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(200, 90) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(400, -80) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-600, 0) + RANDOM.getCirclePoint2(50), 0));
                    spawnPoints.Add(new Vector2(0, -5400));
                    break;
                #endregion
                #region large
                case OreSpawnerType.large_cluster:
                    oreSlots.Add(new NodeSlot(new Vector2(500, 400) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(300, 0) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(480, -360) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(640, -80) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-620, 160) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-340, 440) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-120, -50) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-300, -300) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-120, -50) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-300, -300) + RANDOM.getCirclePoint2(50), 0));
                    spawnPoints.Add(new Vector2(0, -5400));
                    break;
                case OreSpawnerType.large_crescent:
                    oreSlots.Add(new NodeSlot(new Vector2(-680, -410) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-520, -310) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-330, -200) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(-200, -80) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(0, 0) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(200, -85) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(370, -215) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(500, -325) + RANDOM.getCirclePoint2(50), 0));
                    oreSlots.Add(new NodeSlot(new Vector2(630, -400) + RANDOM.getCirclePoint2(50), 0));
                    spawnPoints.Add(new Vector2(0, -5400));
                    break;
                    #endregion
            }
        }

        /// <summary>
        /// Passes the ship to the first faction controller whose faction matches the ship's;
        /// nothing happens if there is no world, no factions, or no match.
        /// </summary>
        public void returnMiningShip(Ship ship)
        {
            if (PLAYER.currentWorld != null && PLAYER.currentWorld.factions != null && PLAYER.currentWorld.factions.Count > 0)
            {
                foreach (FactionControllerRev2 fac in PLAYER.currentWorld.factions)
                {
                    if (fac.faction == ship.faction)
                    {
                        fac.receiveMiningReturnShip(ship);
                        return;
                    }
                }
            }
        }

        #region serialize

        /// <summary>
        /// Binary layout: template type as uint, position x and y, rotation, the oreSpawned flag,
        /// then three length-prefixed lists of ship ids, spawn points and asteroid positions.
        /// readData must read fields in exactly this order.
        /// </summary>
        public void writeData(BinaryWriter w)
        {
            w.Write((uint)templateUsed);
            w.Write(position.X);
            w.Write(position.Y);
            w.Write(rotation);
            w.Write(oreSpawned);

            w.Write(activeShips.Count);
            foreach (ulong id in activeShips)
            {
                w.Write(id);
            }

            w.Write(spawnPoints.Count);
            foreach (Vector2 v in spawnPoints)
            {
                w.Write(v.X);
                w.Write(v.Y);
            }

            w.Write(asteroidPositions.Count);
            foreach (Vector2 v in asteroidPositions)
            {
                w.Write(v.X);
                w.Write(v.Y);
            }
        }

        /// <summary>
        /// Reapplies the template and so regenerates the ore slots and rolls a new configuration,
        /// since slots and configuration are not stored. The saved spawn points and asteroid
        /// positions then replace the lists that the template step generated.
        /// </summary>
        public void readData(BinaryReader r)
        {
            DepositeType template = (DepositeType)r.ReadUInt32();
            templateUsed = template;
            position = new Vector2(r.ReadSingle(), r.ReadSingle());
            rotation = r.ReadSingle();
            oreSpawned = r.ReadBoolean();
            DepositeTemplate t = DEPOSITE_BAG.GetTemplate(template);
            oreSlots = new List<NodeSlot>();
            spawnPoints = new List<Vector2>();
            asteroidPositions = new List<Vector2>();
            SetTempalte(t);

            // Rebuilt here because SetTempalte does not touch the matrix and the rotation has just
            // been read.
            rotationMatrix = Matrix.CreateRotationZ(rotation);

            int count = r.ReadInt32();
            activeShips = new List<ulong>(count);
            for (int i = 0; i < count; i++)
            {
                activeShips.Add(r.ReadUInt64());
            }

            count = r.ReadInt32();
            spawnPoints = new List<Vector2>(count);
            for (int i = 0; i < count; i++)
            {
                spawnPoints.Add(new Vector2(r.ReadSingle(), r.ReadSingle()));
            }

            count = r.ReadInt32();
            asteroidPositions = new List<Vector2>(count);

            for (int i = 0; i < count; i++)
            {
                asteroidPositions.Add(new Vector2(r.ReadSingle(), r.ReadSingle()));
            }
        }
        #endregion

        /// <summary>
        /// Draws debug text in world space just left of the deposit centre, one line per 25 units:
        /// type, configuration, age since spawnStamp, wave progress, time until the next wave, and
        /// the ids of the last wave, indented 120 with an 18-unit gap between them.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            // Translucent teal; the title line uses this colour multiplied by 1.15.
            Color c = new Color(40, 70, 72,150);
            float xStart = -300;
            float lineGap = 25;
            float yCur = 0;
            spriteBatch.DrawString(SCREEN_MANAGER.FF16, "Deposite type: " + depositeType.ToString(), position + new Vector2(xStart, yCur), c * 1.15f);
            yCur += lineGap;
            spriteBatch.DrawString(SCREEN_MANAGER.FF16, "Configuration: " + depositConfiguration.ToString(), position + new Vector2(xStart, yCur), c);
            yCur += lineGap;
            double time = SCREEN_MANAGER.GameTimeRef.TotalGameTime.TotalSeconds - spawnStamp.TotalSeconds;
            spriteBatch.DrawString(SCREEN_MANAGER.FF16, "Age: " + WaywardExtensions.ToolBox.FormatTime((float)time), position + new Vector2(xStart, yCur), c);
            yCur += lineGap;
            spriteBatch.DrawString(SCREEN_MANAGER.FF16, "Wave " + currentWave.ToString() + "/" + maxWaves.ToString(), position + new Vector2(xStart, yCur), c);
            yCur += lineGap;
            spriteBatch.DrawString(SCREEN_MANAGER.FF16, "Until next wave: " + WaywardExtensions.ToolBox.FormatTime(currentWaveInterval - waveTimer), position + new Vector2(xStart, yCur), c);
            yCur += lineGap;
            spriteBatch.DrawString(SCREEN_MANAGER.FF16, "Last wave:", position + new Vector2(xStart, yCur), c);
            yCur += lineGap;
            if (toSpawn != null)
            {
                for (int i = 0; i < toSpawn.shipIds.Count; i++)
                {
                    spriteBatch.DrawString(SCREEN_MANAGER.FF12, "id: " + toSpawn.shipIds[i].ToString(), position + new Vector2(xStart + 120, yCur), c);
                    yCur += lineGap - 7;
                }
            }
        }
    }
}
