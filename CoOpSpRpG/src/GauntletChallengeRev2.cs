/*
 * Runs one challenge zone of a gauntlet floor from layout to reward. generate() places terrain,
 * safe spawns, clouds and the map icon, and update() is then called each frame to carry out the
 * queued stages: spawning enemies or stations, waiting, fighting, opening dialogues and dropping
 * loot. Most stages finish by setting currentStage back to idle, and idle dequeues the next one.
 * The spawn helpers record ships in enemiesToKill and teams, which the fight stages poll. Dialogue
 * builders set the shared dialogue field, and the pausing stages wait for its removeMe flag.
 * writeData and the reading constructor store the zone as a length-prefixed block whose field
 * order must match on both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// Drives one zone of a gauntlet floor as a state machine: update() runs the current stage, and
    /// the idle stage pulls the next one from the stages queue, so every other stage hands control
    /// back by setting currentStage to idle.
    /// </summary>
    public class GauntletChallengeRev2
    {
        //dynamic info
        PlanetGauntlet gauntlet;
        /// <summary>
        /// Consumed in first-in, first-out order by the idle stage. The hazard handlers rebuild it
        /// to push stages to the front (boarding) or to drop the spawn and fight stages (ambush
        /// skip).
        /// </summary>
        public Queue<GauntletChallengeStage> stages = new Queue<GauntletChallengeStage>();
        /// <summary>
        /// Ships the fight stages wait on. A ship is removed once its faction becomes
        /// CONFIG.deadShipFaction, and the fight ends when the list is empty. The list is saved and
        /// restored with the zone.
        /// </summary>
        List<Ship> enemiesToKill = new List<Ship>();
        /// <summary>
        /// Last patrol point given to each ship. Entries are written only by patrolTowardsPlayer,
        /// and fighting_enemies reads them to tell when a ship has arrived and needs a new point.
        /// </summary>
        Dictionary<Ship, Vector2> patrolSpots = new Dictionary<Ship, Vector2>();
        /// <summary>
        /// Stations this zone spawned. Each is also added to session.stations, and this list is
        /// what lets them be written out and re-registered on load.
        /// </summary>
        public List<Station> stations = new List<Station>();

        /// <summary>
        /// Scales enemy counts, design indices, enemy tuning, shop size and reward amounts. A value
        /// of 6 makes next_stage_dialogue show the win dialogue instead of the exit choice.
        /// </summary>
        public int difficultyTier;
        /// <summary>
        /// Chooses the icon in generate(), and initialSpawn skips terrain and clouds. The hazard
        /// dialogue builders overwrite it after the icon has been made.
        /// </summary>
        public ChallengeType challengeType;
        public ChallengeRewardType rewardType;
        /// <summary>
        /// Key for the green arrow that marks this zone's reward pod. The same string is later
        /// passed to removeGreenArrow, so it must stay unchanged between drop and pickup.
        /// </summary>
        public string uniqueLootstring;
        /// <summary>
        /// Picked at random in setupHazardDialogue and saved with the zone.
        /// </summary>
        public GauntletChallengeThreatType threatType;
        /// <summary>
        /// Stage run by update() this frame. It is saved and restored, so a loaded zone resumes in
        /// the stage it was in.
        /// </summary>
        public GauntletChallengeStage currentStage;
        /// <summary>
        /// Created in generate() for six challenge types. The drop_reward, offer_next_stage and
        /// completed_icon stages change its artSource, so they need it to exist.
        /// </summary>
        public POEIcon icon;
        /// <summary>
        /// Filled by setup_shop with tuning kits and saved only when it is non-null.
        /// </summary>
        public Storage shopStorage;
        /// <summary>
        /// Zone centre. Terrain, spawns, clouds, the arena clamp and the entry checks all measure
        /// from it.
        /// </summary>
        Vector2 position;
        /// <summary>
        /// Open points filled by the terrain generators. Spawn code indexes into it at random, so
        /// it must hold at least one entry before any spawn stage runs.
        /// </summary>
        List<Vector2> safeSpawns = new List<Vector2>();
        List<int> turretSpawnTypes = new List<int>();
        /// <summary>
        /// Two design ids picked by generateBossBattle. Both the initial escorts and the
        /// boss_battle respawns draw from it.
        /// </summary>
        List<int> escortSpawnTypes = new List<int>();
        List<int> destroyerSpawns = new List<int>();
        List<int> cruiserSpawns = new List<int>();
        /// <summary>
        /// Terrain pieces placed while generating, read by cloudPerTerrain to put clouds near
        /// rocks.
        /// </summary>
        List<SpaceTerrain> terrain = new List<SpaceTerrain>();
        /// <summary>
        /// Reward pod marked with the green arrow by unlockReward. displaying_reward_beacon waits
        /// until it leaves session.cargo.
        /// </summary>
        CargoPod greenArrowLoot;
        /// <summary>
        /// Crew team of each spawned ship that has crew. patrolTowardsPlayer can only redirect
        /// ships listed here.
        /// </summary>
        Dictionary<Ship,CrewTeam> teams = new Dictionary<Ship, CrewTeam>();
        List<Vector2> mines = new List<Vector2>();
        /// <summary>
        /// Shared by the timed stages. idle resets it to zero, and next_stage_dialogue reuses it as
        /// a countdown that runs down instead of up.
        /// </summary>
        float stageTimer;
        /// <summary>
        /// Holds the boss-fight escort respawn timer in slot 0.
        /// </summary>
        float[] timers;
        /// <summary>
        /// Dialogue this zone opened and is waiting on. The pausing stages clear it once removeMe
        /// is set, so the next pausing stage opens a fresh one.
        /// </summary>
        DialogueSelectRev2 dialogue;
        float mineDetectRad;
        float mineActiveRad;
        /// <summary>
        /// Zone effects run each frame by doEffects during fights. check_artillery and the shield
        /// dialogue add entries, and the list is saved with the zone.
        /// </summary>
        public List<GauntletZoneEffect> effects = new List<GauntletZoneEffect>();
        /// <summary>
        /// Red border drawn for locked_in. Null means it has not been made yet, and
        /// fighting_enemies removes it from the GUI and clears the reference when the fight ends.
        /// </summary>
        Primitive areaOfDenial;
        /// <summary>
        /// Carries over between frames and resets at each 10 second pulse, so the pulse timing runs
        /// across all fight frames, not per effect.
        /// </summary>
        float effectTimer;
        /// <summary>
        /// Set when this zone spawns artillery ships. check_artillery in other zones reads it to
        /// decide whether their own area comes under barrage.
        /// </summary>
        public bool artilleryTargetingSector;
        /// <summary>
        /// Barrage settings read by doEffects. check_artillery changes artDamage, artDelay,
        /// artRadius and artAccuracy depending on which crew members are aboard.
        /// </summary>
        public float artRadius = 400;
        public float artAccuracy = 600;
        public float artFreq = 8;
        public float artDelay = 3;
        public float artChance = 0.4f;
        public float artDamage = 1;
        /// <summary>
        /// Time since the last barrage roll. It resets at every roll, whether or not a charge was
        /// fired.
        /// </summary>
        float artTimer;
        /// <summary>
        /// Signature radius the player must stay at or under to stop targeting_10 from gaining
        /// progress. It is set to 5000 for the boarding threat and quoted in that warning.
        /// </summary>
        float scanSensitivity;
        /// <summary>
        /// Total seconds of lock gained in targeting_10. Unlike stageTimer, idle does not reset it,
        /// and it is saved with the zone.
        /// </summary>
        float scanDataCollected;

        /// <summary>
        /// Builds a zone with a fixed default challenge and reward type. The terrain, spawns and
        /// icon still come from generate().
        /// </summary>
        public GauntletChallengeRev2(PlanetGauntlet g, int difficulty, Vector2 pos, string s)
        {
            gauntlet = g;
            difficultyTier = difficulty;
            position = pos;
            uniqueLootstring = s;

            //testing vars
            challengeType = ChallengeType.clear_enemies;
            rewardType = ChallengeRewardType.grey_goo;
        }

        /// <summary>
        /// Builds a zone with explicit challenge and reward types. s becomes uniqueLootstring, the
        /// key for this zone's reward arrow.
        /// </summary>
        public GauntletChallengeRev2(PlanetGauntlet g, int difficulty, Vector2 pos, ChallengeType t, ChallengeRewardType r, string s)
        {
            gauntlet = g;
            difficultyTier = difficulty;
            position = pos;
            challengeType = t;
            rewardType = r;
            uniqueLootstring = s;
        }

        /// <summary>
        /// Rebuilds a zone from a block written by writeData and re-registers its saved ships and
        /// stations with the session. If a read inside the try throws, the exception is caught, so
        /// the zone keeps the fields read so far and defaults for the rest.
        /// </summary>
        public GauntletChallengeRev2(PlanetGauntlet g, System.IO.BinaryReader r0, BattleSessionG session)
        {
            gauntlet = g;
            // timers is not saved, so a boss battle loaded from a save restarts its escort timer.
            timers = new float[1];
            // The saved block is length-prefixed, so it is first copied whole into a private
            // stream; a read that stops early inside the try still leaves the outer reader
            // positioned at the next record.
            long size = r0.ReadInt64();
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.IO.BinaryWriter w = new System.IO.BinaryWriter(ms);
            for (long i = 0; i < size; i++)
            {
                // Copies exactly size bytes one at a time. A stream that ends early throws here,
                // outside the try, so it is not caught by the catch below.
                w.Write(r0.ReadByte());
            }
            // Rewinds so the new reader starts at the first byte just copied, not at the end where
            // the writer left it.
            ms.Position = 0;
            System.IO.BinaryReader r = new System.IO.BinaryReader(ms);
            // Fields are read in exactly the order write() emits them; any change to one side must
            // be mirrored in the other or every later field shifts.
            try
            {
                difficultyTier = r.ReadInt32();
                position = new Vector2(r.ReadSingle(), r.ReadSingle());
                challengeType = (ChallengeType)r.ReadInt32();
                rewardType = (ChallengeRewardType)r.ReadInt32();
                threatType = (GauntletChallengeThreatType)r.ReadInt32();
                uniqueLootstring = r.ReadString();
                // Restoring the stage as saved lets an unfinished wait or fight go on. stageTimer
                // is restored a few fields later, so a timed stage resumes from where it stopped.
                currentStage = (GauntletChallengeStage)r.ReadInt32();
                int len = r.ReadInt32();
                for (int i = 0; i < len; i++)
                {
                    stages.Enqueue((GauntletChallengeStage)r.ReadInt32());
                }
                len = r.ReadInt32();
                for (int i = 0; i < len; i++)
                {
                    effects.Add((GauntletZoneEffect)r.ReadInt32());
                }
                mineDetectRad = r.ReadSingle();
                mineActiveRad = r.ReadSingle();
                stageTimer = r.ReadSingle();
                scanSensitivity = r.ReadSingle();
                scanDataCollected = r.ReadSingle();
                // Each optional object is preceded by the presence flag write() emits. A false
                // flag leaves the field null.
                if (r.ReadBoolean())
                {
                    shopStorage = new Storage(r);
                }
                if (r.ReadBoolean())
                {
                    greenArrowLoot = new CargoPod(r);
                }

                len = r.ReadInt32();
                for (int i = 0; i < len; i++)
                {
                    // Restored enemies are re-added to the session and their cosm initialised, but
                    // their crew teams and patrol spots are not rebuilt, so they are absent from
                    // teams and patrolSpots after a load.
                    WorldActor a = new WorldActor(r);
                    Ship s = a.getShip(0);
                    enemiesToKill.Add(s);
                    session.addLocalShip(s, SessionEntry.flyin);
                    s.cosm.init();
                }
                // Stations are added straight to session.stations, as spawnRandomStation does for
                // new ones, so loaded stations take part in the session the same way.
                len = r.ReadInt32();
                for (int i = 0; i < len; i++)
                {
                    WorldActor a = new WorldActor(r);
                    Station s = a.getStation();
                    stations.Add(s);
                    session.stations.Add(s);
                    s.cosm.init();
                }
                // The remaining lists are each a count followed by that many entries, in the same
                // order write() emits them.
                len = r.ReadInt32();
                for (int i = 0; i < len; i++)
                {
                    safeSpawns.Add(new Vector2(r.ReadSingle(), r.ReadSingle()));
                }
                len = r.ReadInt32();
                for (int i = 0; i < len; i++)
                {
                    turretSpawnTypes.Add(r.ReadInt32());
                }
                len = r.ReadInt32();
                for (int i = 0; i < len; i++)
                {
                    escortSpawnTypes.Add(r.ReadInt32());
                }
                len = r.ReadInt32();
                for (int i = 0; i < len; i++)
                {
                    destroyerSpawns.Add(r.ReadInt32());
                }
                len = r.ReadInt32();
                for (int i = 0; i < len; i++)
                {
                    cruiserSpawns.Add(r.ReadInt32());
                }
                len = r.ReadInt32();
                for (int i = 0; i < len; i++)
                {
                    mines.Add(new Vector2(r.ReadSingle(), r.ReadSingle()));
                }
            }
            catch { }
        }

        /// <summary>
        /// Called every frame. Does nothing while the player has no ship, so timers do not advance
        /// and no stage progresses during that time.
        /// </summary>
        public void update(float elapsed, BattleSessionG session)
        {
            if (PLAYER.currentShip == null) return;
            switch (currentStage)
            {
                case GauntletChallengeStage.setup_repair:
                    // Picks a random safe spawn, so safeSpawns must already hold at least one
                    // entry, which generateTerrain normally guarantees.
                    stations.Add(spawnRandomStation(safeSpawns[RANDOM.Next(safeSpawns.Count)], session));
                    currentStage = GauntletChallengeStage.idle;
                    break;

                // Nothing in this case sets idle, so while it is current it keeps launching
                // drones, and later queued stages are not reached.
                case GauntletChallengeStage.repair_visitors:
                    if (PLAYER.currentShip != null)
                    {
                        stageTimer += elapsed;
                        // Repair drones launch at most once every 15 seconds, and only from
                        // stations within 1200 units of the player.
                        if (stageTimer >= 15)
                        {
                            stageTimer = 0;
                            foreach (Station s in stations)
                            {
                                if (Vector2.Distance(s.position, PLAYER.currentShip.position) < 1200)
                                {
                                    // Each drone starts at a random valid pixel on its station, in
                                    // the station's grid, targets the player's ship and carries
                                    // the player's faction as its source.
                                    Missile m = MISSILEBAG.createMissile(MissileType.repair_drone_t1);
                                    m.position = s.randomValidPixelSpot();
                                    m.grid = s.grid;
                                    m.target = PLAYER.currentShip;
                                    m.sourceFaction = PLAYER.currentShip.faction;
                                    session.localFireShot(m);
                                    // The controller is cast to DroneControlAnim only when one
                                    // exists, and its home is set to the launching station.
                                    if (m.controller != null)
                                    {
                                        (m.controller as DroneControlAnim).home = s;
                                    }
                                }
                            }
                        }
                    }
                    break;

                case GauntletChallengeStage.setup_shop:
                    stations.Add(spawnRandomStation(safeSpawns[RANDOM.Next(safeSpawns.Count)], session));
                    // The shop is built from scratch each time this stage runs, replacing any
                    // earlier storage.
                    shopStorage = new Storage(9, 3, 3);
                    // Shop size grows with tier but is capped at 9 items, the storage's capacity.
                    // Each kit is 0.5 stronger than the last, e.g. tier 2 gives 5 kits at 2, 2.5,
                    // 3, 3.5 and 4.
                    int cap = Math.Min(9, 3 + difficultyTier);
                    float goo = (float)difficultyTier;
                    for (int i = 0; i < cap; i++)
                    {
                        shopStorage.addLoot(new GauntletTuningKit(goo));
                        goo += 0.5f;
                    }
                    currentStage = GauntletChallengeStage.idle;
                    break;

                case GauntletChallengeStage.idle:
                    // Resetting here means every timed stage starts from zero whichever stage came
                    // before it.
                    stageTimer = 0;
                    // With an empty queue the zone stays idle and checks again every frame.
                    if (stages.Count > 0)
                    {
                        currentStage = stages.Dequeue();
                    }
                    break;

                case GauntletChallengeStage.awaiting_entry:
                    // The zone counts as entered at 80% of the challenge radius, so the player
                    // must be well inside before stages begin.
                    if (Vector2.Distance(PLAYER.currentShip.position, position) < BattleSessionG.challengeMaxRadius * 0.8f)
                    {
                        currentStage = GauntletChallengeStage.idle;
                    }
                    break;

                case GauntletChallengeStage.drop_reward:
                    // The icon is removed and re-added so the session picks up the changed art;
                    // only the artSource rectangle changes.
                    session.icons.Remove(icon);
                    icon.artSource = new Rectangle(1088, 0, 64, 64);
                    session.icons.Add(icon);
                    // unlockReward sets greenArrowLoot, which a following displaying_reward_beacon
                    // stage needs; without it that stage never leaves.
                    unlockReward(session);
                    currentStage = GauntletChallengeStage.idle;
                    break;

                case GauntletChallengeStage.displaying_reward_beacon:
                    if (greenArrowLoot != null)
                    {
                        // The stage stays here until the marked pod leaves session.cargo, which
                        // happens when it is picked up. If there is no marked pod this stage never
                        // ends.
                        if (!session.cargo.Contains(greenArrowLoot))
                        {
                            PLAYER.removeGreenArrow(uniqueLootstring);
                            greenArrowLoot = null;
                            currentStage = GauntletChallengeStage.idle;
                        }
                    }
                    break;

                // The three wait stages differ only in length. Each resets its own timer before
                // going idle, and idle resets it again, so the next timed stage starts from zero.
                case GauntletChallengeStage.waiting_4_seconds:
                    stageTimer += elapsed;
                    if (stageTimer >= 4)
                    {
                        stageTimer = 0;
                        currentStage = GauntletChallengeStage.idle;
                    }
                    break;

                case GauntletChallengeStage.waiting_5_seconds:
                    stageTimer += elapsed;
                    if (stageTimer >= 5)
                    {
                        stageTimer = 0;
                        currentStage = GauntletChallengeStage.idle;
                    }
                    break;

                case GauntletChallengeStage.waiting_10_seconds:
                    stageTimer += elapsed;
                    if (stageTimer >= 10)
                    {
                        stageTimer = 0;
                        currentStage = GauntletChallengeStage.idle;
                    }
                    break;

                case GauntletChallengeStage.targeting_10:
                    // Progress on the lock only accumulates while the player is inside the zone
                    // and louder than scanSensitivity; dropping below it pauses the timer without
                    // resetting it.
                    if (Vector2.Distance(PLAYER.currentShip.position, position) < BattleSessionG.challengeMaxRadius * 0.8f && PLAYER.currentShip.signitureRadius > scanSensitivity)
                    {
                        // While the player is too loud, the timer here advances and the lock
                        // completes after 10 seconds of total exposure, not necessarily in a row.
                        // For example, 4 seconds loud, a quiet spell, then 6 more seconds loud
                        // finishes it.
                        stageTimer += elapsed;
                        scanDataCollected += elapsed;
                        if (stageTimer >= 10)
                        {
                            stageTimer = 0;
                            currentStage = GauntletChallengeStage.idle;
                        }
                    }
                    break;

                case GauntletChallengeStage.boarding_beam_activation:
                    // With that crew member aboard, a 50% roll shows the interception talk;
                    // otherwise intruders are added through intrudersDialogue. The stage only
                    // opens the dialogue and moves on without waiting for it to close.
                    if (PLAYER.currentGame.team.hasCrew("Vaal") && RANDOM.chance(0.5))
                    {
                        vaalInterceptConvo();
                    }
                    else
                    {
                        intrudersDialogue();
                    }
                    currentStage = GauntletChallengeStage.idle;
                    break;

                case GauntletChallengeStage.fighting_enemies:
                    // Effects run before the kill checks, so locked_in still clamps the player on
                    // the frame the last enemy dies.
                    doEffects(elapsed, session);
                    // Only one dead ship is removed per frame. The loop breaks right after Remove
                    // because changing the list during foreach would otherwise throw.
                    foreach (Ship s in enemiesToKill)
                    {
                        if (s.faction == CONFIG.deadShipFaction)
                        {
                            enemiesToKill.Remove(s);
                            teams.Remove(s);
                            patrolSpots.Remove(s);
                            break;
                        }
                        Vector2 spot;
                        // Once a ship arrives within 150 units of its last patrol point, it gets a
                        // new point near the player.
                        if (patrolSpots.TryGetValue(s, out spot) && Vector2.Distance(s.position, spot) < 150 * 1)
                        {
                            patrolTowardsPlayer(s);
                        }
                    }
                    // The fight ends only when the list is empty. The border and its reference are
                    // cleared together, so a later locked_in fight builds a new one.
                    if (enemiesToKill.Count == 0)
                    {
                        VNavigationRev3.staticComplexWorldGui.Remove(areaOfDenial);
                        areaOfDenial = null;
                        currentStage = GauntletChallengeStage.idle;
                    }
                    break;

                case GauntletChallengeStage.boss_battle:
                    doEffects(elapsed, session);
                    // Same one-removal-per-frame rule as fighting_enemies. Boss-fight ships keep
                    // their patrolSpots entries.
                    foreach (Ship s in enemiesToKill)
                    {
                        if (s.faction == CONFIG.deadShipFaction)
                        {
                            enemiesToKill.Remove(s);
                            teams.Remove(s);
                            break;
                        }
                    }
                    // While fewer than two enemies remain, two escorts are respawned every 240
                    // seconds. timers is created in generateBossBattle or by the loading
                    // constructor, so this stage must follow spawn_boss or a load.
                    if (enemiesToKill.Count < 2)
                    {
                        timers[0] += elapsed;
                        if (timers[0] > 240)
                        {
                            timers[0] = 0;
                            for (int i = 0; i < 2; i++)
                            {
                                // Respawned escorts use the escortSpawnTypes designs, placed near
                                // a random safe spawn with a RANDOM.squareVector(300) offset.
                                enemiesToKill.Add(spawn(escortSpawnTypes, safeSpawns, session));
                            }
                        }
                    }
                    // Because two escorts return once fewer than two have been left alive for 240
                    // seconds, the player must finish off the last ones within that window to end
                    // the fight.
                    if (enemiesToKill.Count == 0)
                    {
                        currentStage = GauntletChallengeStage.idle;
                    }
                    break;

                // The spawn stages finish in one frame. The fight stages queued after them do the
                // waiting on enemiesToKill.
                case GauntletChallengeStage.spawn_enemies:
                    generateRandomEnemiesToClear(session);
                    currentStage = GauntletChallengeStage.idle;
                    break;

                // Setting the flag here is what lets check_artillery in other zones send a barrage
                // at the player.
                case GauntletChallengeStage.spawn_artillery:
                    generateArtillery(session);
                    artilleryTargetingSector = true;
                    currentStage = GauntletChallengeStage.idle;
                    break;

                case GauntletChallengeStage.spawn_boss:
                    generateBossBattle(session);
                    currentStage = GauntletChallengeStage.idle;
                    break;

                case GauntletChallengeStage.hazard_dialogue:
                    // The first frame pauses the session and opens the dialogue; later frames wait
                    // until it is dismissed, then clear it and resume.
                    if (dialogue == null)
                    {
                        session.pause();
                        setupHazardDialogue();
                    }
                    else if (dialogue.removeMe)
                    {
                        dialogue = null;
                        currentStage = GauntletChallengeStage.idle;
                        session.unpause();
                    }
                    break;

                case GauntletChallengeStage.check_artillery:
                    if (!artilleryTargetingSector)
                    {
                        // A zone that is not firing artillery itself has a 20% chance per
                        // artillery sector of coming under barrage. The break stops after the
                        // first hit, so the effect is added at most once per check.
                        foreach (GauntletChallengeRev2 gc in session.challenges)
                        {
                            // With two artillery zones on the floor, the chance of a barrage is 1
                            // − 0.8 × 0.8 = 36% per check.
                            if (gc.artilleryTargetingSector && RANDOM.chance(0.2))
                            {
                                effects.Add(GauntletZoneEffect.artillery_barrage);
                                // Crew members soften the barrage: lower damage, a longer delay, a
                                // smaller radius, or a wider miss spread around the player.
                                if (PLAYER.currentGame.team.hasCrew("Liam")) artDamage = 0.6f;
                                if (PLAYER.currentGame.team.hasCrew("Bard")) artDelay += 3;
                                if (PLAYER.currentGame.team.hasCrew("Marv")) artRadius -= 75;
                                if (PLAYER.currentGame.team.hasCrew("Kali")) artAccuracy += 200;
                                SCREEN_MANAGER.alerts.Enqueue("Warning: Incoming artillery barrage!");
                                break;
                            }
                        }
                    }
                    currentStage = GauntletChallengeStage.idle;
                    break;

                // Same pause, open and wait pattern as hazard_dialogue, using the boss briefing,
                // which also sets challengeType to clear_enemies.
                case GauntletChallengeStage.boss_dialogue:
                    if (dialogue == null)
                    {
                        session.pause();
                        bossDialogue();
                    }
                    else if (dialogue.removeMe)
                    {
                        dialogue = null;
                        currentStage = GauntletChallengeStage.idle;
                        session.unpause();
                    }
                    break;

                // Swaps in the completed icon art and points a green arrow at the zone centre
                // under gauntlet.nextFloorString rather than this zone's loot key.
                case GauntletChallengeStage.offer_next_stage:
                    session.icons.Remove(icon);
                    icon.artSource = new Rectangle(1472, 0, 64, 64);
                    session.icons.Add(icon);
                    PLAYER.addGreenArrow(gauntlet.nextFloorString, session.grid, position, null);
                    SCREEN_MANAGER.alerts.Enqueue("Floor completed. Activate travel drive to leave");
                    currentStage = GauntletChallengeStage.idle;
                    break;

                case GauntletChallengeStage.next_stage_dialogue:
                    // The exit dialogue needs the player inside the zone, boosting (boostStage 2)
                    // and with no cooldown running.
                    if (Vector2.Distance(PLAYER.currentShip.position, position) < BattleSessionG.challengeMaxRadius * 0.8f && stageTimer <= 0 && PLAYER.currentShip != null && PLAYER.currentShip.boostStage == 2)
                    {
                        if (dialogue == null)
                        {
                            session.pause();
                            // Tier 6 is the final floor, so the win dialogue replaces the exit
                            // choice.
                            if (difficultyTier == 6)
                            {
                                doWinDialogue();
                                // doWinDialogue stores its dialogue on gauntlet.dialogue, not on
                                // this zone's field, so this stage does not wait for it to close
                                // and goes straight to idle.
                                currentStage = GauntletChallengeStage.idle;
                            }
                            else
                            {
                                setupExitDialogue();
                            }
                        }
                        else if (dialogue.removeMe)
                        {
                            // Opcode 0 comes from the "not yet" path. It starts a 10 second
                            // cooldown, after which boosting in range offers the choice again.
                            if (dialogue.opcode == 0)
                            {
                                stageTimer = 10;
                            }
                            else
                            {
                                // Any other opcode, such as 3 from the ready option, ends the
                                // stage.
                                currentStage = GauntletChallengeStage.idle;
                            }
                            dialogue = null;
                            session.unpause();
                        }
                    }
                    else if (stageTimer > 0)
                    {
                        stageTimer -= elapsed;
                    }
                    break;

                // Same icon swap as offer_next_stage, without the arrow or the alert.
                case GauntletChallengeStage.completed_icon:
                    session.icons.Remove(icon);
                    icon.artSource = new Rectangle(1472, 0, 64, 64);
                    session.icons.Add(icon);
                    currentStage = GauntletChallengeStage.idle;
                    break;
            }
        }

        /// <summary>
        /// Applies each zone effect in turn. Effects that should fire only periodically use the
        /// shared 10 second pulse.
        /// </summary>
        void doEffects(float elapsed, BattleSessionG session)
        {
            // activate is true on only one frame per 10 seconds, and any effect that checks it
            // fires on that frame.
            bool activate = false;
            effectTimer += elapsed;
            if (effectTimer >= 10)
            {
                effectTimer = 0;
                activate = true;
            }

            // effects is walked with foreach, so nothing called from inside this loop may add to
            // or remove from the list.
            foreach (GauntletZoneEffect effect in effects)
            {
                switch (effect)
                {
                    case GauntletZoneEffect.locked_in:
                        if (areaOfDenial == null)
                        {
                            // The red border marks the square arena. It is positioned with an
                            // offset of challengeMaxRadius on Y, the square's anchor, and removed
                            // when the fight is cleared.
                            areaOfDenial = Primitive.CreateSquare(1);
                            areaOfDenial.technique = areaOfDenial.effect.Techniques["BorderTechnique"];
                            float size = BattleSessionG.challengeMaxRadius * 2;
                            areaOfDenial.SetPosition(new Microsoft.Xna.Framework.Vector3(position.X, position.Y + BattleSessionG.challengeMaxRadius, 0), new Microsoft.Xna.Framework.Vector3(0, 0, 0), size, 0);
                            areaOfDenial.color = new Vector4(0.8f, 0, 0, 0.7f);
                            areaOfDenial.ParameteraA = size;
                            VNavigationRev3.staticComplexWorldGui.Add(areaOfDenial);
                        }
                        //lock the player in the arena
                        if (PLAYER.currentShip.position.X > position.X + BattleSessionG.challengeMaxRadius)
                        {
                            PLAYER.currentShip.position.X = position.X + BattleSessionG.challengeMaxRadius;
                        }
                        if (PLAYER.currentShip.position.X < position.X - BattleSessionG.challengeMaxRadius)
                        {
                            PLAYER.currentShip.position.X = position.X - BattleSessionG.challengeMaxRadius;
                        }
                        if (PLAYER.currentShip.position.Y > position.Y + BattleSessionG.challengeMaxRadius)
                        {
                            PLAYER.currentShip.position.Y = position.Y + BattleSessionG.challengeMaxRadius;
                        }
                        if (PLAYER.currentShip.position.Y < position.Y - BattleSessionG.challengeMaxRadius)
                        {
                            PLAYER.currentShip.position.Y = position.Y - BattleSessionG.challengeMaxRadius;
                        }
                        break;

                    // endBoost is called on every fight frame, so any boost is cancelled as soon
                    // as it starts for as long as the effect is listed.
                    case GauntletZoneEffect.no_boost:
                        PLAYER.currentShip.endBoost();
                        break;

                    case GauntletZoneEffect.shields_disabled:
                        if (activate)
                        {

                            // Each pulse re-applies a 10 second shield lockout, matching the 10
                            // second pulse so the shields stay down without a gap.
                            gauntlet.playerShip.newEffects.Enqueue(new ShieldsDisabledStatus(10));
                        }
                        break;

                    case GauntletZoneEffect.artillery_barrage:
                        artTimer += elapsed;
                        // Every artFreq seconds there is an artChance roll for a charge landing
                        // artAccuracy units from the player, which detonates after artDelay.
                        if (artTimer >= artFreq)
                        {
                            artTimer = 0;
                            if (RANDOM.chance(artChance))
                            {
                                ArtilleryCharge ac = new ArtilleryCharge(RANDOM.getCircleSurfacePoint2(artAccuracy) + PLAYER.currentShip.position, session, artDelay);
                                session.newAnims.Enqueue(ac);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Sends a ship to a random point 1000 units from the player, clamped to the arena square,
        /// and records that point so the next arrival can be detected. Ships without a crew team
        /// are left alone.
        /// </summary>
        void patrolTowardsPlayer(Ship s)
        {
            CrewTeam team;
            if (teams.TryGetValue(s, out team))
            {
                // The target is clamped per axis to the arena square. For example, with the player
                // 500 units inside the east edge, a point 1000 units east of them lands on the
                // edge.
                Vector2 move = PLAYER.currentShip.position + RANDOM.getCircleSurfacePoint2(1000);
                if (move.X > position.X + BattleSessionG.challengeMaxRadius)
                {
                    move.X = position.X + BattleSessionG.challengeMaxRadius;
                }
                if (move.X < position.X - BattleSessionG.challengeMaxRadius)
                {
                    move.X = position.X - BattleSessionG.challengeMaxRadius;
                }
                if (move.Y > position.Y + BattleSessionG.challengeMaxRadius)
                {
                    move.Y = position.Y + BattleSessionG.challengeMaxRadius;
                }
                if (move.Y < position.Y - BattleSessionG.challengeMaxRadius)
                {
                    move.Y = position.Y - BattleSessionG.challengeMaxRadius;
                }
                team.destination = move;
                // Storing the point is what lets fighting_enemies detect arrival within 150 units
                // and call this again.
                patrolSpots[s] = move;
            }
        }

        /// <summary>
        /// Builds the ready or not-yet choice. It is stored on both the gauntlet and this zone, so
        /// next_stage_dialogue can read the chosen opcode once the dialogue closes.
        /// </summary>
        void setupExitDialogue()
        {
            DialogueTree primary = new DialogueTree();
            DialogueTree no = new DialogueTree();
            DialogueTree okay = new DialogueTree();
            // Opcode 0 on the "not yet" path makes update() start the re-offer cooldown; yes uses
            // opcode 3.
            okay.opcode = 0;
            DialogueTree yes = new DialogueTree();
            yes.opcode = 3;
            primary.text = "Are you ready to move to the next sector?";
            primary.addOption("Okay I'm ready", yes);
            primary.addOption("There is still loot to collect here!", no);
            no.text = "When you are ready to move to the next sector, return here via travel drive to access this dialogue again";
            no.addOption("Okay", okay);
            gauntlet.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), primary);
            dialogue = gauntlet.dialogue;
            SCREEN_MANAGER.dialogue = gauntlet.dialogue;
        }

        /// <summary>
        /// A battle is 10 times as likely as each other threat: 10 of 14 entries. Missile barrage,
        /// drone swarm and turrets are never put in the list.
        /// </summary>
        void setupHazardDialogue()
        {
            List<GauntletChallengeThreatType> list = new List<GauntletChallengeThreatType>();
            for (int i = 0; i < 10; i++)
            {
                list.Add(GauntletChallengeThreatType.battle);
            }
            list.Add(GauntletChallengeThreatType.boarding_pod);
            list.Add(GauntletChallengeThreatType.fire_start);
            list.Add(GauntletChallengeThreatType.mine_field);
            list.Add(GauntletChallengeThreatType.shield_disable);
            // With 14 entries, the odds are battle 10/14 ≈ 71% and each other threat 1/14 ≈ 7%.
            threatType = list[RANDOM.Next(list.Count)];

            switch (threatType)
            {
                case GauntletChallengeThreatType.boarding_pod:
                    // The scan and beam stages are pushed in front of whatever was already queued,
                    // keeping the remaining order behind them.
                    Queue<GauntletChallengeStage> otherStages = new Queue<GauntletChallengeStage>();
                    while (stages.Count > 0)
                    {
                        otherStages.Enqueue(stages.Dequeue());
                    }
                    // Set before intruderBeamWarning builds its text, so the warning quotes the
                    // 5000 limit.
                    scanSensitivity = 5000;
                    stages.Enqueue(GauntletChallengeStage.targeting_10);
                    stages.Enqueue(GauntletChallengeStage.boarding_beam_activation);
                    while (otherStages.Count > 0)
                    {
                        stages.Enqueue(otherStages.Dequeue());
                    }
                    // This branch sets free_loot. Most other branches set clear_enemies inside the
                    // dialogue builders they call.
                    challengeType = ChallengeType.free_loot;
                    intruderBeamWarning();
                    break;

                // The crew check only decides between visible and invisible mines and which
                // dialogue runs; no mines are placed in this method.
                case GauntletChallengeThreatType.mine_field:
                    if (PLAYER.currentGame.team.hasCrew("Bard"))
                    {
                        challengeType = ChallengeType.visible_mines;
                        minesSpotted();

                    }
                    else
                    {
                        challengeType = ChallengeType.invisible_mines;
                        spookyDialogue();
                    }
                    break;

                case GauntletChallengeThreatType.battle:
                    // The ambush skip needs both the crew member and a 10% roll, so with that crew
                    // member aboard it comes up on about 10/14 × 0.1 ≈ 7% of hazard rolls.
                    if (PLAYER.currentGame.team.hasCrew("Kali") && RANDOM.chance(0.1))
                    {
                        ambushAverted();
                    }
                    else
                    {
                        fightDialogue();
                    }
                    break;

                // Either of two crew members averts the fire, and the first one checked wins. Only
                // fireDialogue attaches the ignition action.
                case GauntletChallengeThreatType.fire_start:
                    if (PLAYER.currentGame.team.hasCrew("Zoey"))
                    {
                        zoeyFireAverted();
                    }
                    else if (PLAYER.currentGame.team.hasCrew("Wade"))
                    {
                        wadeFireAverted();
                    }
                    else
                    {
                        fireDialogue();
                    }
                    break;

                // Averting changes only the dialogue. The shields_disabled effect is added solely
                // by the final option of shieldDisabledDialogue.
                case GauntletChallengeThreatType.shield_disable:
                    if (PLAYER.currentGame.team.hasCrew("Emma"))
                    {
                        emmaShieldAverted();
                    }
                    else
                    {
                        shieldDisabledDialogue();
                    }
                    break;

                case GauntletChallengeThreatType.missile_barrage:
                    break;

                case GauntletChallengeThreatType.drone_swarm:
                    break;

                case GauntletChallengeThreatType.turrets:
                    break;
            }
        }

        /// <summary>
        /// Spawns 3 + tier + 0..3 enemies. When the roll lands on the minimum, half the time one
        /// enemy is dropped (only above tier 1) and the rest become one tier harder, e.g. tier 2
        /// can become 4 ships of tier 3.
        /// </summary>
        void generateRandomEnemiesToClear(BattleSessionG session)
        {
            // At tier 2 this gives 5 to 8 ships.
            int numOfEnemies = 3 + difficultyTier + RANDOM.Next(4);
            int diff = difficultyTier;
            // Only the lowest count, a 1 in 4 roll, can lead to the upgrade, so about 1 fight in 8
            // gets one tier harder ships.
            if (numOfEnemies == 3 + difficultyTier && RANDOM.chance(0.5))
            {
                if (difficultyTier > 1) numOfEnemies--;
                diff++;
            }

            //safespawns gives us spots to work with, build a queue of spots to use
            List<Vector2> shuffledSafeSpawns = new List<Vector2>(safeSpawns.Count);
            foreach (Vector2 spot in safeSpawns)
            {
                shuffledSafeSpawns.Add(spot);
            }
            RANDOM.shuffle(ref shuffledSafeSpawns);
            // Spots are recycled from the back of the queue, so more enemies than spots simply
            // reuse positions. An empty safeSpawns list would make Dequeue throw.
            Queue<Vector2> spawnSpots = new Queue<Vector2>();
            foreach (Vector2 shuffled in shuffledSafeSpawns)
            {
                spawnSpots.Enqueue(shuffled);
            }            

            for (int i = 0; i < numOfEnemies; i++)
            {
                Vector2 spot = spawnSpots.Dequeue();
                // Each ship spawns on its queued spot but patrols toward a randomly picked safe
                // spawn, which may be its own spot.
                Ship s = pureRandomSpawn(spot, shuffledSafeSpawns[RANDOM.Next(shuffledSafeSpawns.Count)], session, diff);
                enemiesToKill.Add(s);
                spawnSpots.Enqueue(spot);
            }
        }

        void generateArtillery(BattleSessionG session)
        {
            // From 1 to tier artillery ships, never more than there are safe spawns.
            // RANDOM.Next(0) at tier 0 gives one ship.
            int numOfEnemies = Math.Min(1 + RANDOM.Next(difficultyTier), safeSpawns.Count);

            //safespawns gives us spots to work with, build a queue of spots to use
            List<Vector2> shuffledSafeSpawns = new List<Vector2>(safeSpawns.Count);
            foreach (Vector2 spot in safeSpawns)
            {
                shuffledSafeSpawns.Add(spot);
            }
            RANDOM.shuffle(ref shuffledSafeSpawns);
            Queue<Vector2> spawnSpots = new Queue<Vector2>();
            foreach (Vector2 shuffled in shuffledSafeSpawns)
            {
                spawnSpots.Enqueue(shuffled);
            }

            for (int i = 0; i < numOfEnemies; i++)
            {
                Vector2 spot = spawnSpots.Dequeue();
                // Because the count never exceeds the number of safe spawns, each artillery ship
                // gets its own spot.
                Ship s = artillerySpawn(spot,session,difficultyTier);
                enemiesToKill.Add(s);
                spawnSpots.Enqueue(spot);
            }
        }

        /// <summary>
        /// Sets up the boss fight: two escort designs, a wave of escorts and one boss, all in
        /// enemiesToKill. It also creates the timers array that boss_battle reads.
        /// </summary>
        void generateBossBattle(BattleSessionG session)
        {
            timers = new float[1];
            int escort = 1;
            if (difficultyTier > 1)
            {
                // The second escort design index grows again from the first, e.g. tier 3 gives 1 +
                // 3..5, then that plus another 3..5. The indices must stay inside
                // allSpawnableDesigns.
                escort += RANDOM.Next(difficultyTier) + difficultyTier;
            }
            // At tier 1 and below the index stays at 1, so both escorts use the same design.
            escortSpawnTypes.Add(SHIPBAG.allSpawnableDesigns[escort]);
            if (difficultyTier > 1)
            {
                escort += RANDOM.Next(difficultyTier) + difficultyTier;
            }
            escortSpawnTypes.Add(SHIPBAG.allSpawnableDesigns[escort]);

            // 3 + tier + 0..2 escorts, for example 7 to 9 at tier 4. Each is a random pick of the
            // two escort designs.
            int numOfEnemies = 3 + difficultyTier + RANDOM.Next(3);
            for(int i = 0; i < numOfEnemies; i++)
            {
                enemiesToKill.Add(spawn(escortSpawnTypes, safeSpawns, session));
            }

            // The default design comes from index 20 + 2 × tier. The tier cases below replace it
            // with fixed design ids, so the default only applies to tiers outside 1 to 6.
            int design = SHIPBAG.allSpawnableDesigns[20 + difficultyTier*2];
            switch (difficultyTier)
            {
                // Each tier has a fixed set of design ids, and RANDOM.Next(n) picks one of the n
                // with equal odds.
                case 1:
                    switch(RANDOM.Next(2))
                    {
                        case 0:
                            design = 88;
                            break;
                        case 1:
                            design = 109;
                            break;
                    }
                break;
                case 2:
                    switch (RANDOM.Next(4))
                    {
                        case 0:
                            design = 68;
                            break;
                        case 1:
                            design = 108;
                            break;
                        case 2:
                            design = 114;
                            break;
                        case 3:
                            design = 94;
                            break;
                    }
                break;
                case 3:
                    switch (RANDOM.Next(2))
                    {
                        case 0:
                            design = 64;
                            break;
                        case 1:
                            design = 111;
                            break;
                    }
                break;
                case 4:
                    switch (RANDOM.Next(3))
                    {
                        case 0:
                            design = 91;
                            break;
                        case 1:
                            design = 106;
                            break;
                        case 2:
                            design = 107;
                            break;
                    }
                break;
                case 5:
                    switch (RANDOM.Next(2))
                    {
                        case 0:
                            design = 105;
                            break;
                        case 1:
                            design = 119;
                            break;
                    }
                break;
                case 6:
                    design = 121;
                break;
            }

            // The boss spawns exactly on a safe spawn, without the 300-unit offset the escorts
            // get.
            Vector2 spawnPos = safeSpawns[RANDOM.Next(safeSpawns.Count)];
            Ship s = spawn(design, spawnPos, session);
            // The boss gets a fresh all-zero tuning array with only two fixed slots raised.
            s.tuning = new byte[Ship.tuningLength];
            for (int i = 0; i < s.tuning.Length;i++)
            {
                s.tuning[i] = 0;
            }
            s.tuning[11] = 40;
            s.tuning[21] = 100;
            // The boss is just one more entry in enemiesToKill, so killing it alone does not end
            // the fight.
            enemiesToKill.Add(s);
        }

        /// <summary>
        /// Falls back to the zone centre when there are no safe spawns or none are closer than
        /// 300000 units.
        /// </summary>
        Vector2 nearestSpawn()
        {
            // Starts from the zone centre, so the fallback needs no separate check.
            Vector2 spot = position;
            float dist = 300000;
            foreach (Vector2 v in safeSpawns)
            {
                float d = Vector2.Distance(v, PLAYER.currentShip.position);
                if (d < dist)
                {
                    dist = d;
                    spot = v;
                }
            }
            return spot;
        }

        /// <summary>
        /// Every reward type gets one base tuning kit. The switch adds the typed reward, and its
        /// main pod becomes greenArrowLoot, which the displaying_reward_beacon stage waits on.
        /// </summary>
        public void unlockReward(BattleSessionG session)
        {
            // The base kit is worth tier × 2, for example 6 at tier 3, and is dropped at the safe
            // spawn nearest the player.
            GauntletTuningKit tuningKit = new GauntletTuningKit(difficultyTier * 2);
            Vector2 myPos = nearestSpawn();
            CargoPod tuningPod = new CargoPod(tuningKit, myPos);
            // In this method the pod type follows the contents: 3 for tuning kits, 2 for
            // consumables, 1 for inventory stacks.
            tuningPod.type = 3;
            session.cargo.Add(tuningPod);
            session.cargoDetection(tuningPod.position, true);
            switch (rewardType)
            {
                // Boss rewards add a second kit, which becomes the marked pod, then a patch and a
                // large goo stack. For example, 160 to 209 goo at tier 2.
                case ChallengeRewardType.boss_rewards:
                    GauntletTuningKit tuningKit2 = new GauntletTuningKit(difficultyTier * 2);
                    myPos = nearestSpawn();
                    tuningPod = new CargoPod(tuningKit2, myPos);
                    tuningPod.type = 3;
                    session.cargo.Add(tuningPod);
                    session.cargoDetection(tuningPod.position, true);
                    greenArrowLoot = tuningPod;
                    PLAYER.addGreenArrow(uniqueLootstring, session.grid, tuningPod.position, null);


                    Consumable c1 = new Consumable(ConsumableType.patch);
                    myPos = nearestSpawn();
                    CargoPod consumablePod = new CargoPod(c1, myPos);
                    consumablePod.type = 2;
                    session.cargo.Add(consumablePod);
                    session.cargoDetection(consumablePod.position, true);

                    myPos = nearestSpawn();
                    consumablePod = new CargoPod(new InventoryItem(InventoryItemType.grey_goo)
                    {
                        stackSize = (uint)(60 + 50 * difficultyTier + RANDOM.Next(50))
                    }, myPos);
                    consumablePod.type = 1;
                    session.cargo.Add(consumablePod);
                    session.cargoDetection(consumablePod.position, true);
                    break;

                case ChallengeRewardType.tuning_kit:
                    GauntletTuningKit tuningKit3 = new GauntletTuningKit(difficultyTier * 2);
                    myPos = nearestSpawn();
                    tuningPod = new CargoPod(tuningKit3, myPos);
                    tuningPod.type = 3;
                    session.cargo.Add(tuningPod);
                    session.cargoDetection(tuningPod.position, true);
                    greenArrowLoot = tuningPod;
                    PLAYER.addGreenArrow(uniqueLootstring, session.grid, tuningPod.position, null);

                    // Next(20) returns 0 to 19, so about one time in 20 no bonus goo is dropped;
                    // otherwise the stack is 3 to 21.
                    uint amountPicked = (uint)RANDOM.Next(20);
                    if (amountPicked > 0)
                    {
                        consumablePod = new CargoPod(new InventoryItem(InventoryItemType.grey_goo)
                        {
                            stackSize = amountPicked + 2
                        }, myPos);
                        consumablePod.type = 1;
                        session.cargo.Add(consumablePod);
                        session.cargoDetection(consumablePod.position, true);
                    }
                    break;

                // Same bonus goo roll as tuning_kit, but the marked pod is the patch consumable.
                case ChallengeRewardType.consumables:
                    Consumable c2 = new Consumable(ConsumableType.patch);
                    myPos = nearestSpawn();
                    consumablePod = new CargoPod(c2, myPos);
                    consumablePod.type = 2;
                    session.cargo.Add(consumablePod);
                    session.cargoDetection(consumablePod.position, true);
                    greenArrowLoot = consumablePod;
                    PLAYER.addGreenArrow(uniqueLootstring, session.grid, consumablePod.position, null);

                    uint amountPicked2 = (uint)RANDOM.Next(20);
                    if (amountPicked2 > 0)
                    {
                        consumablePod = new CargoPod(new InventoryItem(InventoryItemType.grey_goo)
                        {
                            stackSize = amountPicked2 + 2
                        }, myPos);
                        consumablePod.type = 1;
                        session.cargo.Add(consumablePod);
                        session.cargoDetection(consumablePod.position, true);
                    }
                    break;

                // The scrap stack is 15 + 5 × tier + 0..9, for example 25 to 34 at tier 2. Bonus
                // goo is 1 to 49 and is skipped when the roll is 0, one time in 50.
                case ChallengeRewardType.junk:
                    myPos = nearestSpawn();
                    consumablePod = new CargoPod(new InventoryItem(InventoryItemType.gauntlet_scrap)
                    {
                        stackSize = (uint)(15 + 5 * difficultyTier + RANDOM.Next(10))
                    }, myPos);
                    consumablePod.type = 1;
                    session.cargo.Add(consumablePod);
                    session.cargoDetection(consumablePod.position, true);
                    greenArrowLoot = consumablePod;
                    PLAYER.addGreenArrow(uniqueLootstring, session.grid, consumablePod.position, null);
                    uint amountPicked3 = (uint)RANDOM.Next(50);
                    if (amountPicked3 > 0)
                    {
                        consumablePod = new CargoPod(new InventoryItem(InventoryItemType.grey_goo)
                        {
                            stackSize = amountPicked3
                        }, myPos);
                        consumablePod.type = 1;
                        session.cargo.Add(consumablePod);
                        session.cargoDetection(consumablePod.position, true);
                    }
                    break;

                // The goo stack uses the same formula as boss rewards. Bonus scrap is 1 to 4 and
                // is skipped one time in 5.
                case ChallengeRewardType.grey_goo:
                    myPos = nearestSpawn();
                    consumablePod = new CargoPod(new InventoryItem(InventoryItemType.grey_goo)
                    {
                        stackSize = (uint)(60 + 50 * difficultyTier + RANDOM.Next(50))
                    }, myPos);
                    consumablePod.type = 1;
                    session.cargo.Add(consumablePod);
                    session.cargoDetection(consumablePod.position, true);
                    greenArrowLoot = consumablePod;
                    PLAYER.addGreenArrow(uniqueLootstring, session.grid, consumablePod.position, null);
                    uint amountPicked4 = (uint)RANDOM.Next(5);
                    if (amountPicked4 > 0)
                    {
                        consumablePod = new CargoPod(new InventoryItem(InventoryItemType.gauntlet_scrap)
                        {
                            stackSize = amountPicked4
                        }, myPos);
                        consumablePod.type = 1;
                        session.cargo.Add(consumablePod);
                        session.cargoDetection(consumablePod.position, true);
                    }
                    break;
            }

            // Separately from the reward type, this crew member gives a 40% chance of 8 to 37
            // extra goo, which is announced.
            if (PLAYER.currentGame.team.hasCrew("Tony") && RANDOM.chance(0.4))
            {
                myPos = nearestSpawn();
                InventoryItem i = new InventoryItem(InventoryItemType.grey_goo)
                {
                    stackSize = (uint)(8 + RANDOM.Next(30))
                };
                CargoPod consumablePod = new CargoPod(i, myPos);
                    consumablePod.type = 1;
                    session.cargo.Add(consumablePod);
                    session.cargoDetection(consumablePod.position, true);
                    SCREEN_MANAGER.alerts.Enqueue("Tony found " + i.stackSize + " bonus goo!");
            }
            // alerts is a queue, so this message follows the bonus goo alert when both are added.
            SCREEN_MANAGER.alerts.Enqueue("Challenge completed");
        }

        /// <summary>
        /// Picks a random design from options and a random position from positions, offset by
        /// RANDOM.squareVector(300).
        /// </summary>
        Ship spawn(List<int> options, List<Vector2> positions, BattleSessionG session)
        {
            Vector2 pos = positions[RANDOM.Next(positions.Count)] + RANDOM.squareVector(300);
            return spawn(options[RANDOM.Next(options.Count)], pos, session);
        }

        /// <summary>
        /// Fixed design at a random position, with the same offset as the overload above.
        /// </summary>
        Ship spawn(int index, List<Vector2> positions, BattleSessionG session)
        {
            Vector2 pos = positions[RANDOM.Next(positions.Count)] + RANDOM.squareVector(300);
            return spawn(index, pos, session);
        }

        /// <summary>
        /// Random design at an exact position, with no offset.
        /// </summary>
        Ship spawn(List<int> options, Vector2 pos, BattleSessionG session)
        {
            return spawn(options[RANDOM.Next(options.Count)], pos, session);
        }

        /// <summary>
        /// Shared spawn path. It builds the ship from a design index, gives it a new id, faction 3,
        /// a random rotation and, if it has crew, a patrol team whose destination is the spawn
        /// point. It then adds the ship to the session.
        /// </summary>
        Ship spawn(int index, Vector2 pos, BattleSessionG session)
        {
            Ship s = SHIPBAG.makeEnemy(index);
            s.id = IDBAG.getUID();
            // Faction 3 is set on the ship and on each crew member, and the team lists the player
            // avatar's faction as its threat, so the ship treats the player as hostile.
            s.setFaction(3);
            s.position = pos;
            s.rotationAngle = RANDOM.randomRotation();
            if (s.cosm != null && s.cosm.crew.Count > 0)
            {
                CrewTeam team = new CrewTeam();
                team.threats.Add(PLAYER.avatar.faction);
                team.ownedShip = s.id;
                team.goalType = ConsoleGoalType.patrol;
                team.destination = pos;
                team.destinationGrid = session.grid;
                foreach (Crew c in s.cosm.crew.Values)
                {
                    c.team = team;
                    c.factionless = false;
                    c.faction = 3;
                }
                // Only ships with crew are registered in teams, so crewless ships never get patrol
                // updates.
                teams[s] = team;
            }
            session.addLocalShip(s, SessionEntry.flyin);
            s.cosm.init();
            return s;
        }

        Ship pureRandomSpawn(Vector2 pos, Vector2 dest, BattleSessionG session, int dungeonTier)
        {
            // Design index grows by two per tier. Past the end of the table it falls back to one
            // of the last three designs, e.g. a table of 40 gives index 37 to 39.
            int index = 3 + dungeonTier + dungeonTier + RANDOM.Next(4);
            if (SHIPBAG.allSpawnableDesigns.Length <= index)
            {
                index = SHIPBAG.allSpawnableDesigns.Length - (1 + RANDOM.Next(3));
            }
            index = SHIPBAG.allSpawnableDesigns[index];
            Ship s = SHIPBAG.makeEnemy(index);
            s.id = IDBAG.getUID();
            s.setFaction(3);
            s.position = pos;
            s.rotationAngle = RANDOM.randomRotation();
            if (s.cosm != null && s.cosm.crew.Count > 0)
            {
                CrewTeam team = new CrewTeam();
                team.threats.Add(PLAYER.avatar.faction);
                team.ownedShip = s.id;
                team.goalType = ConsoleGoalType.patrol;
                // Unlike spawn(), the team's destination is dest rather than the spawn point.
                team.destination = dest;
                team.destinationGrid = session.grid;
                foreach (Crew c in s.cosm.crew.Values)
                {
                    c.team = team;
                    c.factionless = false;
                    c.faction = 3;
                }
                teams[s] = team;
            }
            session.addLocalShip(s, SessionEntry.flyin);
            // Tuning scales linearly with tier, so at tier 5 slot 21 is 25 and the other set slots
            // are 10.
            s.tuning = new byte[Ship.tuningLength];
            for (int i = 0; i < s.tuning.Length; i++)
            {
                s.tuning[i] = 0;
            }
            s.tuning[11] = (byte)(2 * dungeonTier);
            s.tuning[21] = (byte)(5 * dungeonTier);
            s.tuning[3] = (byte)(2 * dungeonTier);
            s.tuning[12] = (byte)(2 * dungeonTier);
            s.tuning[4] = (byte)(2 * dungeonTier);
            s.cosm.init();
            return s;
        }

        /// <summary>
        /// Spawns the fixed artillery design with a kill_enemies team focused on the player's
        /// current ship instead of a patrol team.
        /// </summary>
        Ship artillerySpawn(Vector2 pos, BattleSessionG session, int dungeonTier)
        {
            Ship s = SHIPBAG.makeEnemy(122);//artillery ship design id
            s.id = IDBAG.getUID();
            s.setFaction(3);
            s.position = pos;
            s.rotationAngle = RANDOM.randomRotation();
            if (s.cosm != null && s.cosm.crew.Count > 0)
            {
                CrewTeam team = new CrewTeam();
                team.threats.Add(PLAYER.avatar.faction);
                team.ownedShip = s.id;
                team.goalType = ConsoleGoalType.kill_enemies;
                // Needs PLAYER.currentShip to be non-null; update() returns early when it is null,
                // so that holds on this path.
                team.focus = PLAYER.currentShip.id;
                team.destination = pos;
                team.destinationGrid = session.grid;
                foreach (Crew c in s.cosm.crew.Values)
                {
                    c.team = team;
                    c.factionless = false;
                    c.faction = 3;
                }
                teams[s] = team;
            }
            session.addLocalShip(s, SessionEntry.flyin);
            s.cosm.init();
            return s;
        }

        /// <summary>
        /// Builds a station actor from one of three equally likely texture sets. It copies each
        /// layer's pixels into buffers from COLOR_ARRAY, then turns docking off and adds the
        /// station to the session.
        /// </summary>
        Station spawnRandomStation(Vector2 pos, BattleSessionG session)
        {
            WorldActor a = new WorldActor();
            a.type = ActorType.station;
            a.position = pos;
            a.rotation = RANDOM.randomRotation();
            a.id = IDBAG.getUID();
            // Each station is given its own id as faction, so it belongs to no existing side.
            a.faction = a.id;
            a.grid = session.grid;
            Texture2D t = null;
            Texture2D b = null;
            Texture2D bu = null;
            Texture2D e = null;
            Texture2D s = null;
            int which = RANDOM.Next(3);
            switch (which)
            {
                case 0:
                    t = SCREEN_MANAGER.BackdropArt[0][5];
                    b = SCREEN_MANAGER.ShipBots[58];
                    bu = SCREEN_MANAGER.BackdropBump[0][5];
                    e = SCREEN_MANAGER.BackdropEmit[0][5];
                    s = SCREEN_MANAGER.BackdropSpec[0][5];
                    break;
                case 1:
                    t = SCREEN_MANAGER.BackdropArt[0][7];
                    b = SCREEN_MANAGER.ShipBots[60];
                    bu = SCREEN_MANAGER.BackdropBump[0][7];
                    e = SCREEN_MANAGER.BackdropEmit[0][7];
                    s = SCREEN_MANAGER.BackdropSpec[0][7];
                    break;
                case 2:
                    t = SCREEN_MANAGER.BackdropArt[0][8];
                    b = SCREEN_MANAGER.ShipBots[61];
                    bu = SCREEN_MANAGER.BackdropBump[0][8];
                    e = SCREEN_MANAGER.BackdropEmit[0][8];
                    s = SCREEN_MANAGER.BackdropSpec[0][8];
                    break;
            }
            // All five layers are assumed to share the top texture's size, since each buffer is
            // sized from it.
            a.width = t.Width;
            a.height = t.Height;
            int size = a.width * a.height;
            // Every layer buffer has width × height entries, for example 262144 for a 512 × 512
            // top texture.
            a.top = COLOR_ARRAY.getArray(size);
            t.GetData(a.top);
            a.bot = COLOR_ARRAY.getArray(size);
            b.GetData(a.bot);
            a.bump = COLOR_ARRAY.getArray(size);
            bu.GetData(a.bump);
            a.emit = COLOR_ARRAY.getArray(size);
            e.GetData(a.emit);
            a.spec = COLOR_ARRAY.getArray(size);
            s.GetData(a.spec);
            a.collision = new bool[size];
            Station station = a.getStation();
            station.toggleDocking(false);
            session.stations.Add(station);
            return station;
        }

        /// <summary>
        /// Same build as spawnRandomStation, using one fixed texture set instead of a random one.
        /// </summary>
        Station spawnGateStation(Vector2 pos, BattleSessionG session)
        {
            WorldActor a = new WorldActor();
            a.type = ActorType.station;
            a.position = pos;
            a.rotation = RANDOM.randomRotation();
            a.id = IDBAG.getUID();
            a.faction = a.id;
            a.grid = session.grid;
            Texture2D t = null;
            Texture2D b = null;
            Texture2D bu = null;
            Texture2D e = null;
            Texture2D s = null;
            t = SCREEN_MANAGER.BackdropArt[0][15];
            e = null;
            b = SCREEN_MANAGER.ShipBots[70];
            bu = SCREEN_MANAGER.BackdropBump[0][15];
            s = SCREEN_MANAGER.BackdropSpec[0][15];
            a.width = t.Width;
            a.height = t.Height;
            int size = a.width * a.height;
            a.top = COLOR_ARRAY.getArray(size);
            t.GetData(a.top);
            a.bot = COLOR_ARRAY.getArray(size);
            b.GetData(a.bot);
            a.bump = COLOR_ARRAY.getArray(size);
            bu.GetData(a.bump);
            a.emit = COLOR_ARRAY.getArray(size);
            e.GetData(a.emit);
            a.spec = COLOR_ARRAY.getArray(size);
            s.GetData(a.spec);
            a.collision = new bool[size];
            Station station = a.getStation();
            station.toggleDocking(false);
            session.stations.Add(station);
            return station;
        }

        /// <summary>
        /// The field order here is the format the loading constructor reads.
        /// </summary>
        void write(System.IO.BinaryWriter w)
        {
            // Any field added here must be read back at the same point in the loading constructor,
            // or every later field is misread.
            w.Write(difficultyTier);


            w.Write(position.X);
            w.Write(position.Y);
            w.Write((int)challengeType);

            w.Write((int)rewardType);
            w.Write((int)threatType);

            // BinaryWriter.Write(string) writes a length prefix, which is what lets ReadString
            // stop at the right byte.
            w.Write(uniqueLootstring);
            w.Write((int)currentStage);
            // A foreach over the queue reads it without dequeuing, so saving does not change the
            // running zone.
            w.Write(stages.Count);
            foreach (GauntletChallengeStage s in stages)
            {
                w.Write((int)s);
            }
            w.Write(effects.Count);
            foreach (GauntletZoneEffect effect in effects)
            {
                w.Write((int)effect);
            }
            w.Write(mineDetectRad);
            w.Write(mineActiveRad);
            w.Write(stageTimer);

            w.Write(scanSensitivity);
            w.Write(scanDataCollected);

            if (shopStorage != null)
            {
                w.Write(true);
                shopStorage.writeData(w);
            }
            else
            {
                w.Write(false);
            }
            if (greenArrowLoot != null)
            {
                w.Write(true);
                greenArrowLoot.writeData(w);
            }
            else
            {
                w.Write(false);
            }

            // Ships and stations are written as actor records that the loader reads back through
            // new WorldActor(r).
            w.Write(enemiesToKill.Count);
            foreach (Ship s in enemiesToKill)
            {
                WorldActor.nondestructWriteShip(s, w);
            }
            w.Write(stations.Count);
            foreach (Station s in stations)
            {
                WorldActor.nondestructWriteStation(s, w);
            }
            w.Write(safeSpawns.Count);
            foreach (Vector2 v in safeSpawns)
            {
                w.Write(v.X);
                w.Write(v.Y);
            }
            w.Write(turretSpawnTypes.Count);
            foreach (int i in turretSpawnTypes)
            {
                w.Write(i);
            }
            w.Write(escortSpawnTypes.Count);
            foreach (int i in escortSpawnTypes)
            {
                w.Write(i);
            }
            w.Write(destroyerSpawns.Count);
            foreach (int i in destroyerSpawns)
            {
                w.Write(i);
            }
            w.Write(cruiserSpawns.Count);
            foreach (int i in cruiserSpawns)
            {
                w.Write(i);
            }
            w.Write(mines.Count);
            foreach (Vector2 v in mines)
            {
                w.Write(v.X);
                w.Write(v.Y);
            }
        }

        /// <summary>
        /// Writes the block length first, then the bytes, so a reader can isolate this record even
        /// if it cannot parse all of it.
        /// </summary>
        public void writeData(System.IO.BinaryWriter w0)
        {
            // write() fills a private stream first, so the total length is known before any byte
            // reaches w0.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.IO.BinaryWriter w = new System.IO.BinaryWriter(ms);
            write(w);
            ms.Position = 0;
            // ms.Length is a long, which matches the ReadInt64 in the loading constructor.
            w0.Write(ms.Length);
            System.IO.BinaryReader r = new System.IO.BinaryReader(ms);
            for (long i = 0; i < ms.Length; i++)
            {
                w0.Write(r.ReadByte());
            }
        }

        /// <summary>
        /// Terrain comes before the icons and the list is cleared at the end, so clouds placed per
        /// terrain piece must be generated in between.
        /// </summary>
        public void generate(BattleSessionG session)
        {
            generateTerrain(session);
            generateClouds(session);
            // Each case places a 64 × 64 cell of the same sheet, chosen by its X offset. Challenge
            // types not listed leave icon unset.
            switch (challengeType)
            {
                case ChallengeType.initialSpawn:
                    icon = new POEIcon()
                    {
                        seen = true,
                        sensorVisible = true,
                        globallyVisible = true,
                        position = position,
                        flag = "Event",
                        artSource = new Rectangle(1408, 0, 64, 64)
                    };
                    session.icons.Add(icon);
                    break;

                case ChallengeType.boss_battle:
                    icon = new POEIcon()
                    {
                        seen = true,
                        sensorVisible = true,
                        globallyVisible = true,
                        position = position,
                        flag = "Event",
                        artSource = new Rectangle(1152, 0, 64, 64)
                    };
                    session.icons.Add(icon);
                    break;

                case ChallengeType.shop:
                    icon = new POEIcon()
                    {
                        seen = true,
                        sensorVisible = true,
                        globallyVisible = true,
                        position = position,
                        flag = "Event",
                        artSource = new Rectangle(1344, 0, 64, 64)
                    };
                    session.icons.Add(icon);
                    break;

                case ChallengeType.repair:
                    icon = new POEIcon()
                    {
                        seen = true,
                        sensorVisible = true,
                        globallyVisible = true,
                        position = position,
                        flag = "Event",
                        artSource = new Rectangle(1536, 0, 64, 64)
                    };
                    session.icons.Add(icon);
                    break;

                case ChallengeType.clear_enemies:
                    icon = new POEIcon()
                    {
                        seen = true,
                        sensorVisible = true,
                        globallyVisible = true,
                        position = position,
                        flag = "Event",
                        artSource = new Rectangle(1280, 0, 64, 64)
                    };
                    session.icons.Add(icon);
                    break;

                case ChallengeType.artillery_lock:
                    icon = new POEIcon()
                    {
                        seen = true,
                        sensorVisible = true,
                        globallyVisible = true,
                        position = position,
                        flag = "Event",
                        artSource = new Rectangle(1216, 0, 64, 64)
                    };
                    session.icons.Add(icon);
                    break;
            }
            // Terrain pieces already live in the session; this list is only needed to place
            // clouds.
            terrain.Clear();
        }

        public void generateClouds(BattleSessionG session)
        {
            // The initial spawn zone has no clouds, just as it has no terrain.
            if (challengeType == ChallengeType.initialSpawn)
            {
                return;
            }
            // Six equally likely layouts: no clouds 1/6, per-terrain clouds in 3/6, medium clouds
            // in 2/6 and a huge cloud in 2/6. Some layouts combine two of these.
            switch (RANDOM.Next(6))
            {
                case 0:
                    //no clouds!
                    break;

                case 1:
                    cloudPerTerrain(session);
                    break;

                case 2:
                    someMediumClouds(session);
                    break;

                case 3:
                    aHugeCloud(session);
                    break;

                case 4:
                    aHugeCloud(session);
                    cloudPerTerrain(session);
                    break;

                case 5:
                    someMediumClouds(session);
                    cloudPerTerrain(session);
                    break;
            }
        }

        /// <summary>
        /// Appends clouds to the session's existing points of interest, copying the old arrays
        /// first because arrays cannot grow.
        /// </summary>
        void convertToPOI(List<Vector3> clouds, BattleSessionG session)
        {
            // The two arrays stay parallel: entry k of pointsOfInterest is named by entry k of
            // valuesOfInterest, so both are rebuilt together.
            int total = clouds.Count;
            if (session.valuesOfInterest != null)
                total += session.valuesOfInterest.Length;
            string[] strings = new string[total];
            Vector2[] spots = new Vector2[total];
            int i = 0;
            if (session.valuesOfInterest != null)
            {
                for (int j = 0; j < session.pointsOfInterest.Length; j++)
                {
                    strings[j] = session.valuesOfInterest[j];
                    spots[j] = session.pointsOfInterest[j];
                    i++;
                }
            }
            foreach (Vector3 cloud in clouds)
            {
                spots[i] = new Vector2(cloud.X, cloud.Y);
                // The size in Z is cast to int, so a size of 2150.7 is named "cloud_e_2150".
                strings[i] = "cloud_e_" + ((int)cloud.Z);
                i++;
            }
            session.pointsOfInterest = spots;
            session.valuesOfInterest = strings;
        }

        void cloudPerTerrain(BattleSessionG session)
        {
            List<Vector3> clouds = new List<Vector3>();
            foreach (SpaceTerrain t in terrain)
            {
                Vector2 spot = t.position + RANDOM.getCircleSurfacePoint2(500);
                // The cloud's size is stored in Z and becomes part of the "cloud_e_" name, e.g.
                // size 520 becomes "cloud_e_520".
                clouds.Add(new Vector3(spot, 300 + RANDOM.Next(500)));
            }
            convertToPOI(clouds, session);
        }

        void someMediumClouds(BattleSessionG session)
        {
            List<Vector3> clouds = new List<Vector3>();
            // Gives 2 to 4 clouds, each 800 to 1299 in size.
            int number = 2 + RANDOM.Next(3);
            for (int i = 0; i < number; i++)
            {
                float size = 800 + RANDOM.Next(500);
                // The placement radius is shrunk by the cloud size so the cloud stays within the
                // challenge radius.
                Vector2 spot = position + RANDOM.getCircleSurfacePoint2(BattleSessionG.challengeMaxRadius - size);
                clouds.Add(new Vector3(spot, size));
            }
            convertToPOI(clouds, session);
        }

        void aHugeCloud(BattleSessionG session)
        {
            List<Vector3> clouds = new List<Vector3>();
            // Size is 2000 to 2399. As with the medium clouds, the radius passed for placement is
            // challengeMaxRadius minus that size.
            float size = 2000 + RANDOM.Next(400);
            Vector2 spot = position + RANDOM.getCircleSurfacePoint2(BattleSessionG.challengeMaxRadius - size);
            clouds.Add(new Vector3(spot, size));
            convertToPOI(clouds, session);
        }

        public void generateTerrain(BattleSessionG session)
        {
            // The initial spawn zone gets no terrain and so adds nothing to safeSpawns here.
            if (challengeType == ChallengeType.initialSpawn)
            {
                return;
            }
            // Twelve outcomes with duplicated cases, which weights clumpy terrain, random rocks,
            // the grid and clumps of 5 to 9 double. Every branch adds at least one safe spawn.
            switch (RANDOM.Next(12))
            {
                case 0:
                    //nothing to do
                    safeSpawns.Add(position);
                    break;

                case 1:
                    terrainOnAGrid(session);
                    break;

                case 2:
                    smallCircleTerrain(session);
                    addCircleSpawns();
                    break;

                case 3:
                    bigCircleTerrain(session);
                    addCircleSpawns();
                    break;

                case 4:
                    clumpyTerrain(session);
                    break;

                case 5:
                    clumpyTerrain(session);
                    break;

                case 6:
                    bigCircleTerrain(session);
                    smallCircleTerrain(session);
                    addCircleSpawns();
                    break;

                case 7:
                    aFewRandomRocks(session);
                    break;

                case 8:
                    aFewRandomRocks(session);
                    break;

                case 9:
                    clumpyTerrain(session, 5 + RANDOM.Next(5));
                    break;

                case 10:
                    clumpyTerrain(session, 5 + RANDOM.Next(5));
                    break;

                case 11:
                    terrainOnAGrid(session);
                    break;
            }
        }

        void smallCircleTerrain(BattleSessionG session)
        {
            bool full = RANDOM.chance(0.8);
            double chance = 0.8;
            if (full)
            {
                chance -= RANDOM.NextDouble() * 0.30;
            }
            int rockCount = 15 + RANDOM.Next(10);
            // Dividing by rockCount + 1 leaves one gap in the ring, e.g. 20 rocks spaced 2π/21 apart.
            float distanceBetween = (float)(Math.PI * 2) / (rockCount + 1);
            float radians = 0;
            // The ring radius ends up between challengeMaxRadius/6 and challengeMaxRadius/4,
            // because up to a twelfth is subtracted from a quarter.
            float dist = BattleSessionG.challengeMaxRadius / 4;
            dist -= (float)((BattleSessionG.challengeMaxRadius / 12) * RANDOM.NextDouble());
            // One jitter size, up to 500, is shared by every rock in this ring.
            float rando = (float)(RANDOM.NextDouble() * 500);
            for (int i = 0; i < rockCount; i++)
            {
                float xDif = (float)(dist * Math.Sin(radians));
                // Sin for X and −Cos for Y put angle 0 straight along negative Y, and each step
                // moves around the ring from there.
                float yDif = (float)(dist * -Math.Cos(radians));
                Vector2 spot = position;
                // A full ring still skips each rock with probability 1 − chance (20% to 50%); a
                // sparse ring places all of them.
                if ((!full) || RANDOM.chance(chance))
                {
                    spot.X += xDif;
                    spot.Y += yDif;
                    spot += RANDOM.squareVector(rando);
                    terrain.Add(session.addRandomTerrain(spot));
                }
                radians += distanceBetween;
            }
        }

        /// <summary>
        /// Same ring scheme as smallCircleTerrain, with 40 to 59 rocks at a radius of R/2 to R/2 +
        /// R/12 and jitter up to 1000.
        /// </summary>
        void bigCircleTerrain(BattleSessionG session)
        {
            bool full = RANDOM.chance(0.8);
            double chance = 0.8;
            if (full)
            {
                chance -= RANDOM.NextDouble() * 0.30;
            }
            int rockCount = 40 + RANDOM.Next(20);
            float distanceBetween = (float)(Math.PI * 2) / (rockCount + 1);
            float radians = 0;
            float dist = BattleSessionG.challengeMaxRadius / 2;
            dist += (float)((BattleSessionG.challengeMaxRadius / 12) * RANDOM.NextDouble());
            float rando = (float)(RANDOM.NextDouble() * 1000);
            for (int i = 0; i < rockCount; i++)
            {
                float xDif = (float)(dist * Math.Sin(radians));
                float yDif = (float)(dist * -Math.Cos(radians));
                Vector2 spot = position;
                if ((!full) || RANDOM.chance(chance))
                {
                    spot.X += xDif;
                    spot.Y += yDif;
                    spot += RANDOM.squareVector(rando);
                    terrain.Add(session.addRandomTerrain(spot));
                }
                radians += distanceBetween;
            }
        }

        void addCircleSpawns()
        {
            safeSpawns.Add(position);
            int spotCount = 5;
            // Five spots 800 units from the centre, spaced like the rock rings with one gap, plus
            // the centre itself.
            float distanceBetween = (float)(Math.PI * 2) / (spotCount + 1);
            float radians = 0;
            for (int i = 0; i < spotCount; i++)
            {
                // The angles step by 60°, so the spots sit at 0°, 60°, 120°, 180° and 240°, and
                // 300° stays empty.
                float xDif = (float)(800 * Math.Sin(radians));
                float yDif = (float)(800 * -Math.Cos(radians));
                Vector2 spot = position;
                spot.X += xDif;
                spot.Y += yDif;
                safeSpawns.Add(spot);
                radians += distanceBetween;
            }
        }

        void terrainOnAGrid(BattleSessionG session)
        {
            int rows = 6 + RANDOM.Next(8);
            // The chance of a cell becoming a safe spot falls in [0.05, 0.8). Higher values both
            // free more cells and add rows.
            double chance = RANDOM.NextDouble() * 0.75 + 0.05;
            // Dense safe-spot chances add rows, e.g. a chance of 0.7 turns 6 rows into 10 and a
            // 12-cell spacing.
            if (chance > 0.3) rows += 2;
            if (chance > 0.6) rows += 2;
            int length = rows + 2;
            // For example, 10 rows give length 12, so cells are challengeMaxRadius/6 apart. Only
            // indices 1 to 10 are used, which leaves a one-cell margin on each side.
            float distBetween = BattleSessionG.challengeMaxRadius * 2 / length;
            float rando = distBetween / 4;
            int top = length - 1;
            // middle is length/2, for example 6 when length is 12. Since length is at least 8, it
            // always falls inside the 1 to top − 1 range the loops cover.
            int middle = length / 2;
            for (int y = 1; y < top; y++)
            {
                float yPos = position.Y - BattleSessionG.challengeMaxRadius + distBetween * y;
                for (int x = 1; x < top; x++)
                {
                    float xPos = position.X - BattleSessionG.challengeMaxRadius + distBetween * x;
                    // The middle cell is always kept open as a safe spawn, so the grid always has
                    // at least one.
                    if (x == middle && y == middle)
                    {
                        safeSpawns.Add(new Vector2(xPos, yPos));
                    }
                    else if (RANDOM.chance(chance))
                    {
                        safeSpawns.Add(new Vector2(xPos, yPos));
                    }
                    else
                    {
                        Vector2 spot = new Vector2(xPos, yPos);
                        spot += RANDOM.squareVector(rando);
                        terrain.Add(session.addRandomTerrain(spot));
                    }
                }
            }
        }

        void aFewRandomRocks(BattleSessionG session)
        {
            // The safe spot is offset from the centre by RANDOM.squareVector(4000). Rocks must
            // keep 1000 units from it and 350 units from each other.
            Vector2 safe = RANDOM.squareVector(4000) + position;
            safeSpawns.Add(safe);

            List<Vector2> poses = new List<Vector2>();
            int rockCount = 3 + RANDOM.Next(8);
            int tries = 0;
            // Stops after 100 rejected tries, so fewer rocks than asked for may be placed.
            while (poses.Count < rockCount && tries < 100)
            {
                Vector2 spot = RANDOM.squareVector(BattleSessionG.challengeMaxRadius) + position;
                bool acceptable = true;
                if (Vector2.Distance(safe, spot) < 1000)
                {
                    acceptable = false;
                }
                else
                {
                    foreach (Vector2 v in poses)
                    {
                        if (Vector2.Distance(spot, v) < 350)
                        {
                            acceptable = false;
                            break;
                        }
                    }
                }
                if (acceptable)
                {
                    poses.Add(spot);
                }
                else
                {
                    tries++;
                }
            }
            foreach (Vector2 v in poses)
            {
                terrain.Add(session.addRandomTerrain(v));
            }
        }

        void clumpyTerrain(BattleSessionG session)
        {
            // Gives 3 to 5 clumps.
            int clumps = 3 + RANDOM.Next(3);
            clumpyTerrain(session, clumps);
        }

        void clumpyTerrain(BattleSessionG session, int clumps)
        {
            //pick our clump spots
            float clumpDist = BattleSessionG.challengeMaxRadius / (clumps + 2);
            List<Vector2> clumpSpots = new List<Vector2>();
            float range = BattleSessionG.challengeMaxRadius - clumpDist;
            // There is no try limit here. Too many clumps for the range could loop forever.
            while (clumpSpots.Count < clumps)
            {
                Vector2 potential = RANDOM.getCircleSurfacePoint2(range);
                bool acceptable = true;
                foreach (Vector2 spot in clumpSpots)
                {
                    if (Vector2.Distance(spot, potential) < clumpDist)
                    {
                        acceptable = false;
                        break;
                    }
                }
                if (acceptable)
                {
                    clumpSpots.Add(potential);
                }
            }
            foreach (Vector2 spot in clumpSpots)
            {
                // Clump offsets are relative to the zone; each clump gets a safe spawn on its rim
                // with a random clear radius around it.
                float safeRange = clumpDist / 2 * (float)RANDOM.NextDouble();
                Vector2 safeSpot = RANDOM.getCircleSurfacePoint2(clumpDist);
                safeSpawns.Add(position + spot + safeSpot);
                int locations = 6 + RANDOM.Next(6);
                List<Vector2> clumpLocations = new List<Vector2>();
                // The spacing between rocks shrinks as the rock count grows and is capped at 800.
                float minDist = Math.Min(800, clumpDist / locations);
                while (clumpLocations.Count < locations)
                {
                    Vector2 potentialLocation = RANDOM.getCircleSurfacePoint2(clumpDist);
                    bool acceptable = true;
                    // Rocks keep safeRange + minDist from the clump's safe spot, so the spawn on
                    // the rim stays clear.
                    if (Vector2.Distance(potentialLocation, safeSpot) < safeRange + minDist)
                    {
                        acceptable = false;
                    }
                    else
                    {
                        foreach (Vector2 loc in clumpLocations)
                        {
                            if (Vector2.Distance(loc, potentialLocation) < minDist)
                            {
                                acceptable = false;
                                break;
                            }
                        }
                    }
                    if (acceptable)
                    {
                        clumpLocations.Add(potentialLocation);
                    }
                }
                foreach (Vector2 loc in clumpLocations)
                {
                    Vector2 exactLocation = position + spot + loc;
                    terrain.Add(session.addRandomTerrain(exactLocation));
                }
            }
        }

        /// <summary>
        /// Sets challengeType to clear_enemies and shows a one-option briefing. The fight itself
        /// comes from the queued stages.
        /// </summary>
        void fightDialogue()
        {
            challengeType = ChallengeType.clear_enemies;
            DialogueTree primary = new DialogueTree();
            DialogueTree okay = new DialogueTree();
            primary.text = "The local inertial field has gone into containment mode, we will have to defeat these guards before we can continue.";
            primary.addOption("Fight", okay);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), primary);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Shows information only; the paid revival options are built by ressurectCrewFollowup.
        /// </summary>
        void ressurectCrewCost()
        {
            DialogueTree primary = new DialogueTree();
            DialogueTree okay = new DialogueTree();
            primary.text = "We're in luck! The station here has a functional cloning vat. Dock at the station if you want to spend some grey goo on bringing back a lost crew member.";
            primary.addOption("Noted", okay);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), primary);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Counts goo on the avatar and in every cargo bay. If the total reaches the cost, it
        /// offers one option for each gauntlet crew member who is dead or not aboard the player
        /// ship.
        /// </summary>
        void ressurectCrewFollowup()
        {
            DialogueTree primary = new DialogueTree();
            DialogueTree okay = new DialogueTree();
            // The check uses the combined total; for example, 400 in bays and 700 on the avatar
            // passes.
            int cost = 1000;
            int goo = PLAYER.avatar.countItemOfType(InventoryItemType.grey_goo);
            foreach (CargoBay cargoBay in gauntlet.playerShip.cosm.cargoBays)
            {
                if (cargoBay.storage != null)
                {
                    goo += cargoBay.storage.countItemByType(InventoryItemType.grey_goo);
                }
            }
            if (goo < cost)
            {
                primary.text = "You need to have " + cost + " grey goo in order to bring back a crew member.";
                primary.addOption("Darn", okay);
            }
            else
            {
                primary.text = "Which crew would you like to bring back for " + cost + " grey goo?";
                foreach (Crew c in gauntlet.crew)
                {
                    // A crew member counts if dead or missing from the ship's crew, so living crew
                    // who are not aboard are offered as well.
                    if (c.state == CrewState.dead || !gauntlet.playerShip.cosm.crew.Values.Contains(c))
                    {
                        DialogueTree revive = new DialogueTree();
                        primary.addOption(c.name, revive);
                        revive.text = c.name + " has entered your ship";
                        revive.action = delegate
                        {
                            // Goo is taken from cargo bays first, in order, and any shortfall
                            // comes from the avatar. The check above counted both sources.
                            int remainingCost = cost;
                            foreach (CargoBay cargoBay in gauntlet.playerShip.cosm.cargoBays)
                            {
                                if (cargoBay.storage != null && remainingCost > 0)
                                {
                                    int gooHere = cargoBay.storage.countItemByType(InventoryItemType.grey_goo);
                                    // For example, with bays holding 300 and 900, the cost of 1000
                                    // takes 300 from the first and 700 from the second, and none
                                    // from the avatar.
                                    if (gooHere >= remainingCost)
                                    {
                                        cargoBay.storage.consumeItemByType(InventoryItemType.grey_goo, remainingCost);
                                        remainingCost = 0;
                                    }
                                    else if (gooHere > 0)
                                    {
                                        remainingCost -= gooHere;
                                        cargoBay.storage.consumeItemByType(InventoryItemType.grey_goo, gooHere);
                                    }
                                }
                            }
                            if (remainingCost > 0)
                            {
                                PLAYER.avatar.consumeItemByType(InventoryItemType.grey_goo, remainingCost);
                            }
                            // The crew member returns at health 255, idle, on the player's team
                            // and faction, at the avatar's position.
                            c.state = CrewState.idle;
                            c.health = 255;
                            c.team = PLAYER.currentTeam;
                            c.faction = PLAYER.avatar.faction;
                            c.factionless = false;
                            c.position = PLAYER.avatar.position;
                            // The crew member is added to the current cosm only if not already
                            // there, so one who was aboard is not added twice.
                            if (!PROCESS_REGISTER.currentCosm.crew.Values.Contains(c))
                            {
                                c.pendingPosition = PLAYER.avatar.position;
                                PROCESS_REGISTER.currentCosm.addCrew(c);
                            }
                            PLAYER.currentGame.team.reportStatus(c);
                        };
                        revive.addOption("Done", okay);
                    }
                }
                primary.addOption("Done", okay);
            }
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), primary);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Sets clear_enemies and shows a one-option boss briefing. boss_dialogue waits for it to
        /// close.
        /// </summary>
        void bossDialogue()
        {
            challengeType = ChallengeType.clear_enemies;
            DialogueTree primary = new DialogueTree();
            DialogueTree okay = new DialogueTree();
            primary.text = "Defeat the boss in order to unlock travel to the next sector.";
            primary.addOption("Okay I'm ready", okay);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), primary);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Closing the talk queues 1 to 3 corpses on the player's ship.
        /// </summary>
        void vaalInterceptConvo()
        {
            DialogueTree primary = new DialogueTree();
            DialogueTree secondPhase = new DialogueTree();
            DialogueTree thirdPhase = new DialogueTree();
            primary.text = "I caught some intruders sneaking onto the ship and dispatched them.";
            primary.addOption("I didn't even hear them fighting...", secondPhase);
            secondPhase.text = "There wasn't much fight in them sadly.";
            secondPhase.addOption("Oh...", thirdPhase);
            thirdPhase.action = delegate
            {
                if (PLAYER.currentShip != null)
                {
                    int n = RANDOM.Next(3) + 1;
                    for (int i = 0; i < n; i++)
                    {
                        PLAYER.currentShip.newCorpses.Enqueue(new Crew());
                    }
                }
            };
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Vaal"), primary);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Both first options lead to thirdPhase, which quotes scanSensitivity, and the final
        /// option queues 1 to 3 corpses on the player's ship.
        /// </summary>
        void intruderBeamWarning()
        {
            DialogueTree primary = new DialogueTree();
            primary.text = "I'm detecting a long range mass transmission beam attempting to lock onto us from somewhere nearby.";
            DialogueTree secondPhase = new DialogueTree();
            primary.addOption("What does that mean?", secondPhase);
            DialogueTree thirdPhase = new DialogueTree();
            primary.addOption("Understood.", thirdPhase);
            secondPhase.text = "It means they intend to beam enemy combatants onto our ship. We should try to avoid it.";
            secondPhase.addOption("Oh...well thanks.", thirdPhase);
            thirdPhase.text = "If you can keep your signature radius under " + scanSensitivity + " until we escape the zone they won't be able to lock on to us. I'd say we've got about 10 seconds at maximum luminosity.";
            DialogueTree fourthPhase = new DialogueTree();
            thirdPhase.addOption("I'll try to fly quietly.", fourthPhase);
            fourthPhase.action = delegate
            {
                if (PLAYER.currentShip != null)
                {
                    int corpseCount = RANDOM.Next(3) + 1;
                    for (int i = 0; i < corpseCount; i++)
                    {
                        PLAYER.currentShip.newCorpses.Enqueue(new Crew());
                    }
                }
            };
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), primary);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// The reply text is one of three chosen at random, and all three lead to the same boarding
        /// action.
        /// </summary>
        void intrudersDialogue()
        {
            DialogueTree primary = new DialogueTree();
            primary.text = "Intruder alert. We've been boarded!";
            DialogueTree dodge = new DialogueTree();
            switch (RANDOM.Next(3))
            {
                case 0:
                    primary.addOption("That's bad!", dodge);
                    break;

                case 1:
                    primary.addOption("Oh how nice I wonder what they want.", dodge);
                    break;

                case 2:
                    primary.addOption("Rude.", dodge);
                    break;
            }
            // Adds 1 to 3 hostile crew, each with outfit 0 and faction 3. They share one team
            // whose threat is the avatar's faction.
            dodge.action = delegate
            {
                if (gauntlet.playerShip != null && gauntlet.playerShip.cosm != null)
                {
                    int numOfCrew = RANDOM.Next(3) + 1;
                    CrewTeam itsEmma = new CrewTeam();
                    itsEmma.threats.Add(PLAYER.avatar.faction);
                    for (int i = 0; i < numOfCrew; i++)
                    {
                        Crew c = new Crew();
                        c.outfit(0);
                        c.faction = 3;
                        c.team = itsEmma;
                        List<Vector2> spots = new List<Vector2>();
                        // Each boarder is placed at whichever of six random crew locations is
                        // farthest from the avatar. If all six are at distance 0, the avatar's own
                        // position is used.
                        for (int j = 0; j < 6; j++)
                        {
                            spots.Add(gauntlet.playerShip.cosm.randomCrewLocation());
                        }
                        Vector2 furthestFromUs = PLAYER.avatar.position;
                        float dist = 0;
                        foreach (Vector2 pos in spots)
                        {
                            float d = Vector2.Distance(pos, PLAYER.avatar.position);
                            if (d > dist)
                            {
                                furthestFromUs = pos;
                                dist = d;
                            }
                        }
                        c.pendingPosition = furthestFromUs;
                        gauntlet.playerShip.cosm.addCrew(c);
                    }
                }
            };
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), primary);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        void minesSpotted()
        {
            DialogueTree primary = new DialogueTree();
            DialogueTree dodge = new DialogueTree();
            primary.text = "Hey I've seen this before, this area is full of mines. Hold on, I will manually calibrate the sensors for detecting them.";
            primary.addOption("Thanks", dodge);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Bard"), primary);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        void ambushAverted()
        {
            // Both branches currently show the same dialogue.
            if (RANDOM.chance(0.5))
            {
                ambushAverted1();
            }
            else
            {
                ambushAverted1();
            }
            // A successful ambush skip drops every spawn and fight stage and keeps all other
            // stages in order.
            Queue<GauntletChallengeStage> newStages = new Queue<GauntletChallengeStage>();
            foreach (GauntletChallengeStage stage in stages)
            {
                if (stage != GauntletChallengeStage.spawn_enemies && stage != GauntletChallengeStage.fighting_enemies)
                {
                    newStages.Enqueue(stage);
                }
            }
            // This replaces the queue object. update() reads the field, so the filtered queue is
            // used from the next idle on.
            stages = newStages;
        }

        void ambushAverted1()
        {
            DialogueTree primary = new DialogueTree();
            DialogueTree okay = new DialogueTree();
            DialogueTree ok = new DialogueTree();
            DialogueTree yeah = new DialogueTree();
            DialogueTree end = new DialogueTree();
            primary.text = "Hold up...";
            primary.addOption("What is it?", okay);
            okay.text = "I smell an ambush.";
            okay.addOption("Oh?", ok);
            okay.addOption("So what do we do?", ok);
            ok.text = "Hold on...Hnnnnggggghhh....";
            ok.addOption("...", yeah);
            yeah.text = "Tada! Simply by existing I have prevented us from being ambushed! Isn't that neat? Sneaky sneaky...We can just go straight to the loot now, they won't even notice us.";
            yeah.addOption("Yay!", end);
            yeah.addOption("Your methods are mysterious as always.", end);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Kali"), primary);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// A second ambush-skip dialogue, voiced by the same crew member as ambushAverted1.
        /// </summary>
        void ambushAverted2()
        {
            DialogueTree primary = new DialogueTree();
            DialogueTree okay = new DialogueTree();
            DialogueTree ok = new DialogueTree();
            DialogueTree yeah = new DialogueTree();
            DialogueTree prod = new DialogueTree();
            primary.text = "I'M DOING SNEAKY THINGS NOW LOOK AT ME";
            primary.addOption("Why are you yelling?", okay);
            okay.text = "There's bad guys here. Wanna avoid them?";
            okay.addOption("Maybe.", ok);
            ok.text = "Sneak in, get the loot, no trouble. Cmon, just say the word and I'mma hook you up.";
            ok.addOption("alright lets do it.", yeah);
            yeah.text = "Yay, reconfiguring the tranceiver for pizza delivery mode. Nobody will stop us now!";
            yeah.addOption("This seems like a pretty obvious security oversight.", prod);
            yeah.addOption("I'm glad we have you here.", prod);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Kali"), primary);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Used for invisible mines; it only shows a warning and changes no state.
        /// </summary>
        void spookyDialogue()
        {
            DialogueTree primary = new DialogueTree();
            DialogueTree dodge = new DialogueTree();
            primary.text = "This area seem very quiet. It could be a trap of some kind. Better stay alert.";
            primary.addOption("Okay", dodge);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), primary);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Sets clear_enemies like fightDialogue, with wording about a trap.
        /// </summary>
        void aFightAwaitsDialogue()
        {
            challengeType = ChallengeType.clear_enemies;
            DialogueTree primary = new DialogueTree();
            DialogueTree dodge = new DialogueTree();
            primary.text = "Unfortunately it looks like a trap, we're going to have to fight our way to the loot.";
            primary.addOption("Fight", dodge);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), primary);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// No ignition action is attached, so showing this instead of fireDialogue is what averts
        /// the fire. It still sets clear_enemies.
        /// </summary>
        void zoeyFireAverted()
        {
            challengeType = ChallengeType.clear_enemies;
            DialogueTree primary = new DialogueTree();
            DialogueTree okay = new DialogueTree();
            DialogueTree ok = new DialogueTree();
            DialogueTree thanks = new DialogueTree();
            DialogueTree meh = new DialogueTree();

            primary.text = "Looks like someone was messing with our reactor settings remotely captain.";
            primary.addOption("To what end?", okay);

            okay.text = "Sabotage I suspect. Could have started a real bad fire.";
            okay.addOption("Sabotage from who?", ok);

            ok.text = "Oh, probably those nice folk what're coming to shoot at us right now.";
            ok.addOption("Can you fix it?", thanks);

            thanks.text = "Already did, not going to be any random fires under my watch.";
            thanks.addOption("Thank you", meh);
            thanks.addOption("This is why you're my favorite", meh);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Zoey"), primary);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Like zoeyFireAverted, this sets clear_enemies and starts no fire.
        /// </summary>
        void wadeFireAverted()
        {
            challengeType = ChallengeType.clear_enemies;
            DialogueTree primary = new DialogueTree();
            DialogueTree okay = new DialogueTree();
            DialogueTree ok = new DialogueTree();
            DialogueTree thanks = new DialogueTree();
            DialogueTree meh = new DialogueTree();

            primary.text = "Hi, if you don't mind could you ask the ships in this area to stop broadcasting reactor configuration changes to us unless they are willing to pass them to me for approval first?";
            primary.addOption("What did they do?", okay);

            okay.text = "The changes they sent were very poorly configured and could have caused a serious fire. I have corrected the oversight, but in the future it would be best to catch this problem before the settings are applied.";
            okay.addOption("So enemy ships hacked our reactor?", ok);

            ok.text = "Enemy ships? Oh interesting. I suppose this could be perceived as a malicious attack. How clever.";
            ok.addOption("They are trying to kill us with fire wade!", thanks);
            thanks.text = "Okay, well tell me if I am needed.";
            thanks.addOption("Sure...", meh);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Wade"), primary);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        void fireDialogue()
        {
            challengeType = ChallengeType.clear_enemies;
            DialogueTree primary = new DialogueTree();
            DialogueTree okay = new DialogueTree();
            DialogueTree ok = new DialogueTree();
            // The speaker is the first matching crew member in the order checked. In every branch,
            // ok is the node that carries the ignition action.
            if (PLAYER.currentGame.team.hasCrew("Marv"))
            {
                primary.text = "Fire! Agh the ship is on fire and nobody knows why!";
                primary.addOption("Oh no!", okay);

                okay.text = "Also there's ships coming, we're going to have to fight them and the fire. I bet they did it, they're the ones who started this fire.";
                okay.addOption("I'm on it", ok);

                dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Marv"), primary);
            }
            else if (PLAYER.currentGame.team.hasCrew("Kali"))
            {
                primary.text = "YAAY We're on fire, the ship gonna burn!";
                primary.addOption("Yay? no that's bad.", okay);

                okay.text = "Boring, don't care. Also ships coming to kill us.";
                okay.addOption("Ugh", ok);

                dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Kali"), primary);
            }
            else
            {
                primary.text = "Hmm, your ship seems to have randomly burst into flames when entering this area. May have been some sort of trap here? I think you will want to put that out.";
                primary.addOption("Okay", okay);
                primary.addOption("Isn't it your job to know these things?", okay);

                okay.text = "Maybe you could ask the owners of the ships here, they could know something. Oh wait, they are coming to shoot at you. Well i'm sure you will figure it out.";
                okay.addOption("Of course", ok);
                okay.addOption("Great, thanks", ok);
                dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), primary);
            }
            // Ignites one random conduit pixel of the player's ship, counting only near-opaque
            // pixels (alpha at least 240) as placed.
            ok.action = delegate
            {
                if (gauntlet.playerShip != null)
                {
                    List<uint> pixels = new List<uint>();
                    // A pixel with alpha 239 or lower is skipped even if its colour maps to a
                    // conduit module.
                    for (uint i = 0; i < gauntlet.playerShip.botD.Length; i++)
                    {
                        Color c = gauntlet.playerShip.botD[i];
                        if (c.A >= 240)
                        {
                            Module m = TILEBAG.getModule(c);
                            if (m != null && m.type == ModuleType.conduit)
                            {
                                pixels.Add(i);
                            }
                        }
                    }
                    if (pixels.Count > 0)
                    {
                        gauntlet.playerShip.publisher.igniteServer(pixels[RANDOM.Next(pixels.Count)]);
                    }
                }
            };
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Sets clear_enemies without adding shields_disabled.
        /// </summary>
        void emmaShieldAverted()
        {
            challengeType = ChallengeType.clear_enemies;
            DialogueTree primary = new DialogueTree();
            DialogueTree okay = new DialogueTree();
            DialogueTree ok = new DialogueTree();
            DialogueTree thanks = new DialogueTree();
            primary.text = "Heya! You know the field thingy that holds all of our shield plasma around the ship and makes bullets go away?";
            primary.addOption("I'm aware that it exists", okay);

            okay.text = "Well don't be mad but...it kinda doesn't work good here!";
            okay.addOption("That's bad, can you fix it?", ok);

            ok.text = "Uhhh...oh I mean yeah, I actually can! I'm so stupid. I'm so sorry. I'll fix it right away!";
            ok.addOption("Thank you", thanks);
            ok.addOption("Hey, that's great, no need to apologize", thanks);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Emma"), primary);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        void shieldDisabledDialogue()
        {
            challengeType = ChallengeType.clear_enemies;
            DialogueTree primary = new DialogueTree();
            DialogueTree okay = new DialogueTree();
            DialogueTree ok = new DialogueTree();
            DialogueTree thanks = new DialogueTree();
            // The first matching crew member speaks. In the second and third branches, primary
            // links straight to thanks and skips okay and ok.
            if (PLAYER.currentGame.team.hasCrew("Bard"))
            {
                primary.text = "Hey uhh, like you know how usually our shields would prevent us from being shot and stuff?";
                primary.addOption("I'm aware", okay);

                okay.text = "So I guess they kinda...aren't doing that right now? There's like some field or something here. I don't know.";
                okay.addOption("Great, extremely helpful", ok);

                ok.text = "Also there are badguys coming to blow us up.";
                ok.addOption("Noted", thanks);
                ok.addOption("We're the bad guys Bard...", thanks);
                dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Bard"), primary);
            }
            else if (PLAYER.currentGame.team.hasCrew("Scot"))
            {
                primary.text = "Looks like something's gone wrong with the shields and we have bogeys inbound. I guess we're doing this one on hard mode.";
                primary.addOption("fun.", thanks);
                dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Scot"), primary);
            }
            else if (PLAYER.currentGame.team.hasCrew("Liam"))
            {
                primary.text = "Liam reporting. Shields have stopped regenerating and we have incoming hostiles. I'll try to keep her hull in one piece.";
                primary.addOption("Rgr.", thanks);
                dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Liam"), primary);
            }
            else
            {
                primary.text = "I've working on your performance review for this quarter and it seems that there are ships coming to kill you and your shields have been disabled. Tell me, do you know why your shields have been disabled?";
                primary.addOption("No?", okay);
                primary.addOption("Because I forgot to bring a crew member with expertise in running a shield generator!", okay);
                primary.addOption("I'm not sure my ship even has shield to begin with", okay);
                okay.text = "Hmmm. This isn't going to help your score at all.";
                okay.addOption("Worthless robot!", thanks);
                dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), primary);
            }
            // Adds the shields_disabled effect only once, even if this node is reached more than
            // once.
            thanks.action = delegate
            {
                if (!effects.Contains(GauntletZoneEffect.shields_disabled))
                {
                    effects.Add(GauntletZoneEffect.shields_disabled);
                }
            };
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Sets opcode 4 on the closing node and stores the dialogue on gauntlet.dialogue rather
        /// than this zone's field.
        /// </summary>
        void doWinDialogue()
        {
            DialogueTree primary = new DialogueTree();
            DialogueTree okay = new DialogueTree();
            okay.opcode = 4;
            primary.text = "Hey thanks for helping us test this dungeon. Normally you would see the end of the game right here and then something really neat would happen, but we're really lazy so instead we just put this placeholder here while we fix 8 trillion bugs in other parts of the game.";
            primary.addOption("okay.", okay);
            gauntlet.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), primary);
            SCREEN_MANAGER.dialogue = gauntlet.dialogue;
        }
    }
}
