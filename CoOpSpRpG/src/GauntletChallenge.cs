/*
 * Drives one zone of a planet gauntlet from layout to payout. generate fills the enemy design
 * pools, terrain, safe spawns, clouds and a map icon. update then runs each frame: it waits for
 * the player to come near, chains the zone's dialogues, and then confines the player while it runs
 * the fight, mine field, free loot or cloning station that those dialogues chose. The dialogue
 * methods pass their choice on by rewriting challengeType and rewardType, and generateEnemies
 * reads them only once the last dialogue closes. unlockReward drops cargo pods, marks the zone
 * complete and unlocks the reward stations' doors. writeData and the reading constructor carry the
 * saved state as a length-prefixed block, so their field orders must stay identical.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;
namespace CoOpSpRpG {
        /// <summary>
        /// The state falls into three groups: the layout made by generate (design pools, safe
        /// spawns, mines, stations), the phase flags that update reads, and the dialogue state.
        /// dialogueStage, dialogue, timers, teams, terrain and mineUpdateLooper are not written by
        /// write, so after loading they restart from their defaults or from what the loading
        /// constructor sets.
        /// </summary>
        public class GauntletChallenge {
                /// <summary>
                /// The owning gauntlet. Its playerShip, crew and tier are read here. Its dialogue
                /// slot holds the prompts whose closing must not pass through this challenge's own
                /// dialogue-stage chain.
                /// </summary>
                PlanetGauntlet gauntlet = null;
                /// <summary>
                /// Scales rewards and enemy counts. The tuning kit is built with tier × 2, the goo
                /// reward adds 50 per tier, and pureRandomSpawn widens its design index range by
                /// it. It is the first value in the saved body.
                /// </summary>
                int difficultyTier = 0;
                /// <summary>
                /// The zone centre. Confinement, the trigger distance, terrain, mines and cloud
                /// placement are all measured from here, with BattleSessionG.challengeMaxRadius as
                /// the half-width of the zone's square.
                /// </summary>
                Vector2 position;
                /// <summary>
                /// Chooses both the per-frame handler that update calls and the content that
                /// generateEnemies builds. Dialogue methods overwrite it, so the value that counts
                /// is the one left when the last dialogue closes.
                /// </summary>
                ChallengeType challengeType;
                /// <summary>
                /// Selects the main pod in unlockReward. A value other than tuning_kit, grey_goo or
                /// consumables drops no main pod, but the zone still completes.
                /// </summary>
                ChallengeRewardType rewardType;
                /// <summary>
                /// The main reward pod, which update watches. Once the pod is no longer in
                /// session.cargo, the waypoint arrow keyed by uniqueLootstring is removed and this
                /// field is cleared.
                /// </summary>
                CargoPod greenArrowLoot;

                /// <summary>
                /// Ships that must die before a fight zone pays out. update drops an entry once its
                /// faction becomes CONFIG.deadShipFaction, and the fight handlers call unlockReward
                /// when the list is empty.
                /// </summary>
                List<Ship> enemiesToKill = new List<Ship>();
                /// <summary>
                /// Stations whose docking follows doorsLocked through checkAirlocks. The resurrect
                /// handler polls their docked lists, and a completed boss zone uses the first one
                /// as the point for the next-stage prompt.
                /// </summary>
                List<Station> rewardStations = new List<Station>();
                /// <summary>
                /// Open points kept clear of rocks. Enemy spawns index this list at random, and
                /// reward pods go to the entry nearest the player. Every terrain layout adds at
                /// least one entry, but the starting zone adds none.
                /// </summary>
                List<Vector2> safeSpawns = new List<Vector2>();

                /// <summary>
                /// Design pools for each role, filled by chooseEnemyTypes and saved with the
                /// challenge. Every pick indexes its pool uniformly, so a design listed twice is
                /// drawn twice as often.
                /// </summary>
                List<int> turretSpawnTypes = new List<int>();
                List<int> escortSpawnTypes = new List<int>();
                List<int> destroyerSpawns = new List<int>();
                List<int> cruiserSpawns = new List<int>();

                /// <summary>
                /// Rocks placed by this challenge's own terrain pass. Only cloudPerTerrain reads
                /// it. generate clears it afterwards, and write does not save it.
                /// </summary>
                List<SpaceTerrain> terrain = new List<SpaceTerrain>();
                /// <summary>
                /// The crew team of each spawned ship that carries crew. The start trigger uses
                /// these entries to switch every team to attack. An entry leaves together with its
                /// dead ship. write does not save this map, so it is empty after loading.
                /// </summary>
                Dictionary<Ship, CrewTeam> teams = new Dictionary<Ship, CrewTeam>();

                /// <summary>
                /// Phase flags. untriggered is cleared when the first dialogue opens. started is
                /// set when the fight begins or the cloning station appears. completed is set when
                /// the reward drops or, for resurrect, when the revive menu opens.
                /// </summary>
                public bool started = false;
                public bool completed = false;
                /// <summary>
                /// Key for the waypoint arrow, passed to PLAYER.addGreenArrow and removeGreenArrow.
                /// BinaryWriter.Write(string) throws on null, so this must be set before writeData
                /// runs.
                /// </summary>
                public string uniqueLootstring;
                public bool untriggered = true;
                /// <summary>
                /// Turns on the bonus-kit line at risk_v_reward stage 0, which creates
                /// bonusRewardKit. It also lets unlockReward drop that kit beside the main pod.
                /// </summary>
                public bool bonusReward = false;
                /// <summary>
                /// While true, update clamps the player's ship to the zone's square as long as the
                /// zone is started and not completed. The cloning dialogues turn it off.
                /// </summary>
                public bool confinement = true;
                /// <summary>
                /// Chooses which dialogue script generateDialogue runs, unless the zone is a boss
                /// battle.
                /// </summary>
                public ChallengeDialogueType type;
                /// <summary>
                /// The threat drawn at risk_v_reward stage 1. It is saved with the challenge, but
                /// only the drawing code reads it.
                /// </summary>
                public GauntletChallengeThreatType threatType;
                /// <summary>
                /// Counts dialogue steps. update calls generateDialogue while the count is below 3
                /// and calls generateEnemies once it reaches 3, so a dialogue method that sets it
                /// to 3 ends the chain when its dialogue closes.
                /// </summary>
                public int dialogueStage = 0;
                /// <summary>
                /// Created by tuningKitBonusHere and dropped by unlockReward, which then clears it.
                /// A saved kit is preceded by a presence flag.
                /// </summary>
                public InventoryItem bonusRewardKit;
		/// <summary>
		/// True only between the start of the fight and the reward drop.
		/// </summary>
		public bool inprogress { get { return started && !completed; } }

                /// <summary>
                /// Mirrored onto every reward station's docking by checkAirlocks. unlockReward and
                /// the cloning dialogues clear it.
                /// </summary>
                public bool doorsLocked = true;
                /// <summary>
                /// A single timer slot, shared by the boss refill wave and the post-win prompt.
                /// Only the loading constructor and generateBossBattle create the array.
                /// </summary>
                float[] timers;
                /// <summary>
                /// The dialogue owned by this challenge. While it is set, update only watches it
                /// for removeMe and does no confinement or fight work.
                /// </summary>
                DialogueSelectRev2 dialogue;
                /// <summary>
                /// Positions of mines that have not yet been revealed or fired. mineUpdate removes
                /// a mine once it shows its animation or launches.
                /// </summary>
                List<Vector2> mines = new List<Vector2>();
                /// <summary>
                /// Mine ranges set by generateEnemies. A distance is never below a detect radius of
                /// 0, so invisible mines skip the warning animation and only fire.
                /// </summary>
                float mineDetectRad, mineActiveRad;
                /// <summary>
                /// The round-robin cursor into mines used by mineUpdate. It is not saved, so after
                /// loading it starts again at the first mine.
                /// </summary>
                int mineUpdateLooper = 0;

                /// <summary>
                /// Creates a clear_enemies zone with a grey_goo reward. timers stays null until
                /// generateBossBattle creates it.
                /// </summary>
                public GauntletChallenge(PlanetGauntlet g, int difficulty, Vector2 pos, string s) {
                        gauntlet = g;
                        difficultyTier = difficulty;
                        position = pos;
                        uniqueLootstring = s;
                        challengeType = ChallengeType.clear_enemies;
                        rewardType = ChallengeRewardType.grey_goo;
                }

                /// <summary>
                /// Same as the first constructor, but the caller chooses the challenge and reward
                /// types.
                /// </summary>
                public GauntletChallenge(PlanetGauntlet g, int difficulty, Vector2 pos, ChallengeType t, ChallengeRewardType r, string s) {
                        gauntlet = g;
                        difficultyTier = difficulty;
                        position = pos;
                        challengeType = t;
                        rewardType = r;
                        uniqueLootstring = s;
                }

                /// <summary>
                /// Restores a challenge from the block that writeData produced. The block starts
                /// with a 64-bit byte length, and the fields that follow must be read in exactly
                /// the order write() emits them.
                /// </summary>
                public GauntletChallenge(PlanetGauntlet g, BinaryReader r, BattleSessionG session) {
                        gauntlet = g;
                        timers = new float[1];
                        // The byte count that writeData wrote ahead of the body.
                        long length = r.ReadInt64();
                        // The whole block is copied into its own stream before any parsing. The
                        // outer reader therefore always advances by exactly length bytes, even if
                        // parsing fails partway, and the next record in the outer stream still
                        // starts at the right byte.
                        MemoryStream stream = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(stream);
                        for (long i = 0; i < length; i++) {
                                w.Write(r.ReadByte());
                        }
                        // Rewinds the copy so that reading starts at the first byte of the body.
                        stream.Position = 0;
                        BinaryReader rNew = new BinaryReader(stream);
                        // From here on, r reads only this challenge's bytes. Reading too far
                        // throws into the catch below instead of consuming the next record.
                        r = rNew;
                        // Set once every scalar header field has been read. If reading fails after
                        // this point, the challenge is known well enough to rebuild it.
                        bool entered = false;
                        // Any exception while loading is caught here, so a damaged block never
                        // aborts loading the rest of the gauntlet.
                        try {
                                //read everything before enemies
                                difficultyTier = r.ReadInt32();
                                // X then Y, as write emits them.
                                position = new Vector2(r.ReadSingle(), r.ReadSingle());
                                challengeType = (ChallengeType)r.ReadInt32();
                                rewardType = (ChallengeRewardType)r.ReadInt32();
                                type = (ChallengeDialogueType)r.ReadInt32();
                                threatType = (GauntletChallengeThreatType)r.ReadInt32();
                                // BinaryReader.ReadString reads the length-prefixed form that
                                // BinaryWriter.Write(string) produces.
                                uniqueLootstring = r.ReadString();
                                untriggered = r.ReadBoolean();
                                started = r.ReadBoolean();
                                completed = r.ReadBoolean();
                                confinement = r.ReadBoolean();
                                doorsLocked = r.ReadBoolean();
                                bonusReward = r.ReadBoolean();
                                // A leading bool says whether a kit follows. When it is false, no
                                // item bytes are present.
                                if (r.ReadBoolean()) {
                                        // Reads the kit with the same ITEMBAG routine that write
                                        // uses to store it.
                                        bonusRewardKit = ITEMBAG.readItem(r);
                                }
                                // The mine radii are header fields, so they come before the
                                // entered mark even though the mine list itself is read last.
                                mineDetectRad = r.ReadSingle();
                                mineActiveRad = r.ReadSingle();
                                // Everything after this mark is the variable-length part: the
                                // cargo pod, the ships, the stations and the lists.
                                entered = true;
                                //read greenarrow
                                if (r.ReadBoolean()) {
                                        // Present only when write found a main reward pod still
                                        // waiting to be collected.
                                        greenArrowLoot = new CargoPod(r);
                                }
                                //read enemies to kill
                                int count = r.ReadInt32();
                                for (int i = 0; i < count; i++) {
                                        // Each ship is read as a full WorldActor record and then
                                        // turned into a Ship.
                                        WorldActor a = new WorldActor(r);
                                        Ship s = a.getShip();
                                        enemiesToKill.Add(s);
                                        // Restored enemies are registered with the session as they
                                        // are read, so they exist in the world again and not only
                                        // in this list.
                                        session.addLocalShip(s, SessionEntry.flyin);
                                        // cosm.init runs after addLocalShip, the same order that
                                        // spawn uses for new enemies.
                                        s.cosm.init();
                                }
                                count = r.ReadInt32();
                                //read stations
                                for (int i = 0; i < count; i++) {
                                        WorldActor a = new WorldActor(r);
                                        Station s = a.getStation();
                                        rewardStations.Add(s);
                                        // Restored reward stations are added to the session's
                                        // station list directly, matching what spawnRandomStation
                                        // does at generation time.
                                        session.stations.Add(s);
                                        // Same init order as for the ships.
                                        s.cosm.init();
                                }
                                count = r.ReadInt32();
                                //read safe spawns
                                for (int i = 0; i < count; i++) {
                                        safeSpawns.Add(new Vector2(r.ReadSingle(), r.ReadSingle()));
                                }
                                count = r.ReadInt32();
                                //read turret spawn types
                                for (int i = 0; i < count; i++) {
                                        turretSpawnTypes.Add(r.ReadInt32());
                                }
                                count = r.ReadInt32();
                                //read escort spawn types
                                for (int i = 0; i < count; i++) {
                                        escortSpawnTypes.Add(r.ReadInt32());
                                }
                                count = r.ReadInt32();
                                //read destroyer spawn types
                                for (int i = 0; i < count; i++) {
                                        destroyerSpawns.Add(r.ReadInt32());
                                }
                                count = r.ReadInt32();
                                //read cruiser spawn types
                                for (int i = 0; i < count; i++) {
                                        cruiserSpawns.Add(r.ReadInt32());
                                }
                                count = r.ReadInt32();
                                //read mines
                                for (int i = 0; i < count; i++) {
                                        // Mines are read last, matching the end of write.
                                        mines.Add(new Vector2(r.ReadSingle(), r.ReadSingle()));
                                }
                        } catch {
                                // Only a fresh, untouched challenge is regenerated after a failed
                                // load. A started or completed one keeps whatever was read, so the
                                // player's progress is not replaced by new enemies.
                                if (entered && !started && !completed) {
                                        // Rebuilds only the static layout: pools, terrain, clouds
                                        // and the icon. No enemies are spawned here.
                                        // chooseEnemyTypes appends, so pool entries read before
                                        // the failure stay in the pools beside the new ones.
                                        generate(session);
                                }
                        }
                }

                /// <summary>
                /// Serialises the challenge body. Any field added here must be read at the same
                /// position in the loading constructor, or every later field shifts.
                /// </summary>
                void write(BinaryWriter w) {
                        // The order here is the file format. Each value has a matching read at the
                        // same position in the loading constructor.
                        w.Write(difficultyTier);
                        w.Write(position.X);
                        w.Write(position.Y);
                        w.Write((int)challengeType);
                        w.Write((int)rewardType);
                        w.Write((int)type);
                        w.Write((int)threatType);
                        // Write(string) writes a length prefix and then the characters, and throws
                        // if uniqueLootstring is null.
                        w.Write(uniqueLootstring);
                        w.Write(untriggered);
                        w.Write(started);
                        w.Write(completed);
                        w.Write(confinement);
                        w.Write(doorsLocked);
                        w.Write(bonusReward);
                        // A presence flag comes before the optional kit, so the reader knows
                        // whether item bytes follow.
                        w.Write(bonusRewardKit != null);
                        if (bonusRewardKit != null) {
                                ITEMBAG.writeItem(bonusRewardKit, w);
                        }
                        w.Write(mineDetectRad);
                        w.Write(mineActiveRad);
                        //write greenarrow
                        if (greenArrowLoot != null) {
                                // Either true followed by the pod's own record, or a lone false,
                                // so the reader can tell whether a pod follows.
                                w.Write(true);
                                greenArrowLoot.writeData(w);
                        } else {
                                w.Write(false);
                        }
                        //write enemies to kill
                        w.Write(enemiesToKill.Count);
                        // Each list is written as an int count followed by its items. The reader
                        // uses the count to know how many records to consume.
                        foreach (Ship i in enemiesToKill) {
                                // Ships and stations are written without being taken out of the
                                // session, so saving mid-fight leaves the live objects untouched.
                                WorldActor.nondestructWriteShip(i, w);
                        }
                        //write stations
                        w.Write(rewardStations.Count);
                        foreach (Station i in rewardStations) {
                                WorldActor.nondestructWriteStation(i, w);
                        }
                        //write safe spawns
                        w.Write(safeSpawns.Count);
                        foreach (Vector2 i in safeSpawns) {
                                // Each point takes two floats, X then Y. The reader builds the
                                // Vector2 in the same order.
                                w.Write(i.X);
                                w.Write(i.Y);
                        }
                        // The four pools follow in the order turret, escort, destroyer, cruiser,
                        // each as a count followed by its ints.
                        w.Write(turretSpawnTypes.Count);
                        foreach(int i in turretSpawnTypes) {
                                w.Write(i);
                        }
                        w.Write(escortSpawnTypes.Count);
                        foreach(int i in escortSpawnTypes) {
                                w.Write(i);
                        }
                        w.Write(destroyerSpawns.Count);
                        foreach(int i in destroyerSpawns) {
                                w.Write(i);
                        }
                        w.Write(cruiserSpawns.Count);
                        foreach(int i in cruiserSpawns) {
                                w.Write(i);
                        }
                        // Mines close the body, matching the last loop of the reader.
                        w.Write(mines.Count);
                        foreach (Vector2 i in mines) {
                                w.Write(i.X);
                                w.Write(i.Y);
                        }
                }

                /// <summary>
                /// Writes the body into a memory buffer first, so its total length can be written
                /// ahead of it. A reader can then find where this challenge's data ends.
                /// </summary>
                public void writeData(BinaryWriter w0) {
                        // Buffers the body so its length is known before anything reaches w0.
                        MemoryStream stream = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(stream);
                        write(w);
                        // Rewinds so the copy loop below reads the body from its start.
                        stream.Position = 0;
                        // The length is a long (8 bytes), and the loading constructor reads it
                        // back with ReadInt64.
                        w0.Write(stream.Length);
                        // Copies the buffered body into w0 one byte at a time. w0 therefore
                        // receives exactly stream.Length bytes after the length field, which is
                        // what the reader's copy loop expects.
                        BinaryReader r = new BinaryReader(stream);
                        for (long i = 0; i < stream.Length; i++) {
                                w0.Write(r.ReadByte());
                        }
                }

                /// <summary>
                /// Builds the zone's static content. Enemy type lists come first, then terrain,
                /// then clouds. Clouds must follow terrain because cloudPerTerrain places one cloud
                /// next to each rock.
                /// </summary>
                public void generate(BattleSessionG session) {
                        // The design pools are filled first. chooseEnemyTypes appends, so each
                        // call adds another copy of every design.
                        chooseEnemyTypes();
                        // Terrain also adds the safe spawns that enemies and reward pods use
                        // later.
                        generateTerrain(session);
                        generateClouds(session);
                        // The starting zone gets no map marker. Every other challenge shows an
                        // event icon at its centre.
                        if (challengeType != ChallengeType.initialSpawn) {
                                var icon = new POEIcon();
                                icon.seen = true;
                                icon.sensorVisible = true;
                                icon.globallyVisible = true;
                                icon.position = position;
                                icon.flag = "Event";
                                // A 64 by 64 source rectangle at x 512 in the icon art.
                                icon.artSource = new Rectangle(512, 0, 64, 64);
                                session.icons.Add(icon);
                        }
                        // The terrain list is only needed while clouds are placed beside rocks.
                        // The rocks themselves stay registered in the session.
                        terrain.Clear();
                        // The starting zone counts as already done, so it never triggers dialogue,
                        // confinement or rewards.
                        if (challengeType == ChallengeType.initialSpawn) {
                                untriggered = false;
                                completed = true;
                        }
                }

                /// <summary>
                /// Per-frame driver with three phases: a dialogue is running, the zone has not been
                /// triggered yet, or the zone is live.
                /// </summary>
                public void update(float elapsed, BattleSessionG session) {
                        // While a dialogue exists, only the dialogue chain advances, and nothing
                        // else in update runs.
                        if (dialogue != null) {
                                // removeMe marks that the player has closed the dialogue.
                                if (dialogue.removeMe) {
                                        // Stages 0 to 2 each chain another dialogue when the
                                        // previous one closes. Dialogue methods that set
                                        // dialogueStage to 3 skip straight to spawning.
                                        if (dialogueStage < 3) {
                                                // Trace for risk_v_reward with a bonus. Stage 0
                                                // shows the bonus line. Stage 1 draws the threat.
                                                // Stage 2 has no case, so that call only pauses and
                                                // leaves the closed dialogue in place. On the next
                                                // frame the count is 3 and the enemies spawn.
                                                generateDialogue(session);
                                                dialogueStage++;
                                        } else {
                                                // The option chosen in the last dialogue is passed
                                                // through as its opcode. Enemies appear only after
                                                // the dialogue closes, while the game is still
                                                // paused, and then play resumes.
                                                generateEnemies(dialogue.opcode, session);
                                                // Play resumes after the enemies exist, so they are
                                                // already placed on the first live frame.
                                                session.unpause();
                                                // Clearing dialogue hands control to the live branch
                                                // below from the next frame.
                                                dialogue = null;
                                        }
                                }
                        } else if (untriggered) {
                                // The trigger distance is 80% of the zone radius, so dialogue
                                // starts a little inside the confinement box rather than at its
                                // edge.
                                if (Vector2.Distance(PLAYER.currentShip.position, position) < BattleSessionG.challengeMaxRadius * 0.8) {
                                        // This first call opens stage 0 and clears untriggered, so
                                        // this branch runs only once per zone.
                                        generateDialogue(session);
                                        dialogueStage++;
                                }
                        } else {
                                // Nothing below runs while paused, so confinement and mines stay
                                // inactive during dialogue.
                                if (session.paused)
                                        return;
                                // Runs on every unpaused frame, completed or not, so station
                                // docking follows doorsLocked as soon as it changes.
                                checkAirlocks();
                                //removing green arrow if deactivated
                                if (greenArrowLoot != null && !session.cargo.Contains(greenArrowLoot)) {
                                        // Takes away the arrow keyed by uniqueLootstring once the
                                        // pod is no longer in session.cargo, and clearing the
                                        // field stops this check.
                                        PLAYER.removeGreenArrow(uniqueLootstring);
                                        greenArrowLoot = null;
                                }
                                if (!completed) {
                                        //handling confinement
                                        if (started && confinement) {
                                                // Boost is cancelled on every frame of confinement.
                                                PLAYER.currentShip.endBoost();
                                                // The box is a square, not a circle. Example: with
                                                // the centre at X 1000 and radius R, a ship at 1000
                                                // + R + 50 is put back at 1000 + R. The other three
                                                // sides are checked the same way.
                                                if (PLAYER.currentShip.position.X > position.X + BattleSessionG.challengeMaxRadius) {
                                                        PLAYER.currentShip.position.X = position.X + BattleSessionG.challengeMaxRadius;
                                                }
                                                if (PLAYER.currentShip.position.X < position.X - BattleSessionG.challengeMaxRadius) {
                                                        PLAYER.currentShip.position.X = position.X - BattleSessionG.challengeMaxRadius;
                                                }
                                                if (PLAYER.currentShip.position.Y > position.Y + BattleSessionG.challengeMaxRadius) {
                                                        PLAYER.currentShip.position.Y = position.Y + BattleSessionG.challengeMaxRadius;
                                                }
                                                if (PLAYER.currentShip.position.Y < position.Y - BattleSessionG.challengeMaxRadius) {
                                                        PLAYER.currentShip.position.Y = position.Y - BattleSessionG.challengeMaxRadius;
                                                }
                                        }
                                        //handling enemy destruction
                                        foreach (Ship i in enemiesToKill) {
                                                // Only one dead ship is removed per frame, and the
                                                // break is needed because removing from a List
                                                // inside foreach makes the next step of the loop
                                                // throw. Three ships that die together take three
                                                // frames to leave the list.
                                                if (i.faction == CONFIG.deadShipFaction) {
                                                        enemiesToKill.Remove(i);
                                                        teams.Remove(i);
                                                        break;
                                                }
                                        }
                                        // free_loot needs no per-frame work here; its reward is
                                        // handled at spawn time. resurrect watches for docking.
                                        switch (challengeType) {
                                                case ChallengeType.free_loot:
                                                        break;
                                                case ChallengeType.resurrect:
                                                        ressurectCrewUpdate(elapsed, session);
                                                        break;
                                                case ChallengeType.clear_enemies:
                                                        clearEnemiesChallengeUpdate(session);
                                                        break;
                                                case ChallengeType.boss_battle:
                                                        bossChallengeUpdate(elapsed, session);
                                                        break;
                                                case ChallengeType.visible_mines:
                                                        mineUpdate(elapsed, session);
                                                        break;
                                                case ChallengeType.invisible_mines:
                                                        mineUpdate(elapsed, session);
                                                        break;
                                        }
                                } else {
                                        //completed
                                        if (challengeType == ChallengeType.boss_battle) {
                                       		// After a boss win, the first reward station is used
                                       		// as the point where the player is offered the next
                                       		// stage.
                                       		Station s = rewardStations.First();
                                                // The prompt needs the player to be in the
                                                // gauntlet's ship, to be alive, and to be within 500
                                                // of the first reward station.
                                                if (PLAYER.currentShip == gauntlet.playerShip && PLAYER.avatar.state != CrewState.dead && Vector2.Distance(s.position, gauntlet.playerShip.position) < 500) {
                                                        // Timer 0 must build past 5 seconds while the player
                                                        // is away before the prompt can show again, so
                                                        // closing the prompt does not reopen it on the next
                                                        // frame.
                                                        if (timers[0] > 5) {
                                                                // Pausing before the prompt keeps the fight and
                                                                // confinement logic idle while it is open.
                                                                session.pause();
                                                                nextStageDialogue();
                                                                timers[0] = 0;
                                                        }
                                                } else {
                                                        // The timer counts only while the player is away,
                                                        // dead or in another ship, so the 5 second gap has
                                                        // to pass outside the station's range.
                                                        timers[0] += elapsed;
                                                }
                                        } else if (challengeType == ChallengeType.resurrect) {
                                                // Resurrect zones keep being polled after
                                                // completion, so that their re-arm branch can clear
                                                // completed again.
                                                ressurectCrewUpdate(elapsed, session);
                                        }
                                }
                        }
                }

                /// <summary>
                /// Fills the design pools for each enemy role. The numbers are design indices
                /// passed to SHIPBAG.makeEnemy.
                /// </summary>
                public void chooseEnemyTypes() {
                        // Turrets get two designs, escorts three, destroyers five and cruisers
                        // three. The values are passed to SHIPBAG.makeEnemy unchanged.
                        turretSpawnTypes.Add(56);
                        turretSpawnTypes.Add(57);
                        escortSpawnTypes.Add(33);
                        escortSpawnTypes.Add(34);
                        escortSpawnTypes.Add(35);
                        destroyerSpawns.Add(70);
                        destroyerSpawns.Add(71);
                        destroyerSpawns.Add(38);
                        destroyerSpawns.Add(81);
                        destroyerSpawns.Add(110);
                        cruiserSpawns.Add(109);
                        cruiserSpawns.Add(44);
                        cruiserSpawns.Add(53);
                }

                /// <summary>
                /// Keeps every reward station's docking state in line with doorsLocked.
                /// toggleDocking is only called when the two differ, which avoids redundant
                /// toggles.
                /// </summary>
                void checkAirlocks() {
                        // Example: if doorsLocked is true and a station has dockingActive true,
                        // toggleDocking(false) is called. Once the two values differ, nothing is
                        // called.
                        foreach (Station s in rewardStations) {
                                if (s.dockingActive == doorsLocked) {
                                        s.toggleDocking(!doorsLocked);
                                }
                        }
                }

                /// <summary>
                /// Drops the main reward pod at the safe spawn closest to the player, points a
                /// waypoint arrow at it, rolls the extra drops, and then marks the challenge
                /// complete and unlocks the doors.
                /// </summary>
                public void unlockReward(BattleSessionG session) {
                        // Only the pod made in this switch gets greenArrowLoot and a waypoint
                        // arrow. The bonus and extra goo pods below get neither.
                        switch (rewardType) {
                                case ChallengeRewardType.tuning_kit:
                                        // Example: tier 3 builds the kit with 6.
                                        var kit = new GauntletTuningKit(difficultyTier * 2);
                                        // Each pod is placed at the safe spawn nearest the player
                                        // at the moment of the drop, so several pods can share a
                                        // point.
                                        var pos = nearestSpawn();
                                        var pod = new CargoPod(kit, pos);
                                        // Pod type picks the chest art: 2 is shown as gold and 1
                                        // as silver.
                                        pod.type = 2; //gold chest
                                        session.cargo.Add(pod);
                                        session.cargoDetection(pod.position, true);
                                        // Stored so that update can drop the arrow once the pod
                                        // leaves session.cargo.
                                        greenArrowLoot = pod;
                                        // The arrow is keyed by uniqueLootstring, the same key
                                        // that update passes to removeGreenArrow.
                                        PLAYER.addGreenArrow(uniqueLootstring, session.grid, pod.position, null);
                                        break;
                                case ChallengeRewardType.grey_goo:
                                        var pos2 = nearestSpawn();
                                        var goo = new InventoryItem(InventoryItemType.grey_goo);
                                        // Goo amount is 150 + 50 × tier + 0..99. At tier 3 that
                                        // gives 300 to 399.
                                        goo.stackSize = (uint)(150 + 50 * difficultyTier + RANDOM.Next(100));
                                        var pod2 = new CargoPod(goo, pos2);
                                        pod2.type = 1; //silver chest
                                        session.cargo.Add(pod2);
                                        session.cargoDetection(pod2.position, true);
                                        greenArrowLoot = pod2;
                                        PLAYER.addGreenArrow(uniqueLootstring, session.grid, pod2.position, null);
                                        break;
                                case ChallengeRewardType.consumables:
                                        var pos3 = nearestSpawn();
                                        // A single patch consumable, with no scaling by tier.
                                        var con = new Consumable(ConsumableType.patch);
                                        var pod3 = new CargoPod(con, pos3);
                                        pod3.type = 1; //silver chest
                                        session.cargo.Add(pod3);
                                        session.cargoDetection(pod3.position, true);
                                        greenArrowLoot = pod3;
                                        PLAYER.addGreenArrow(uniqueLootstring, session.grid, pod3.position, null);
                                        break;
                        }
                        // The bonus kit is handed out once and then cleared, so a second unlock
                        // cannot drop it again. This pod gets no waypoint arrow.
                        if (bonusReward && bonusRewardKit != null) {
                                // Goes to the same nearest spawn as the main pod.
                                var pos = nearestSpawn();
                                var pod = new CargoPod(bonusRewardKit, pos);
                                pod.type = 1; //silver chest
                                session.cargo.Add(pod);
                                session.cargoDetection(pod.position, true);
                                bonusRewardKit = null;
                        }
                        // When Tony is aboard there is a 20% chance of a further 100 to 199 goo.
                        if (PLAYER.currentGame.team.hasCrew("Tony") && RANDOM.chance(0.2)) {
                                // The extra pod is placed like the others but gets no arrow.
                                var pos = nearestSpawn();
                                var good = new InventoryItem(InventoryItemType.grey_goo);
                                // 100 + 0..99 gives 100 to 199.
                                good.stackSize = (uint)(100 + RANDOM.Next(100));
                                var pod = new CargoPod(good, pos);
                                pod.type = 1; //silver chest
                                session.cargo.Add(pod);
                                session.cargoDetection(pod.position, true);
                                // The alert shows the rolled amount, for example "Tony found 142
                                // bonus goo!".
                                SCREEN_MANAGER.alerts.Enqueue("Tony found " + good.stackSize + " bonus goo!");
                        }
                        SCREEN_MANAGER.alerts.Enqueue("Challenge completed");
                        // completed is set last, after all pods exist. Callers that test
                        // enemiesToKill every frame will therefore only fire this once, through
                        // the update guard on completed.
                        completed = true;
                        // With the doors unlocked, checkAirlocks enables docking on every reward
                        // station on the next unpaused frame.
                        doorsLocked = false;
                }

                /// <summary>
                /// Returns the safe spawn closest to the player's ship, or the zone centre when
                /// there are none. The 300000 starting distance only acts as a ceiling.
                /// </summary>
                Vector2 nearestSpawn() {
                        var closestPoint = position;
                        // The zone centre is the result when safeSpawns is empty or when no spawn
                        // is nearer than 300000.
                        float closestDist = 300000;
                        foreach (var i in safeSpawns) {
                                // Distances are measured to PLAYER.currentShip, which must not be
                                // null when a reward drops.
                                var dist = Vector2.Distance(i, PLAYER.currentShip.position);
                                if (dist < closestDist) {
                                        closestDist = dist;
                                        closestPoint = i;
                                }
                        }
                        return closestPoint;
                }

                Ship spawn(List<int> options, List<Vector2> positions, BattleSessionG session) {
                        // Picks a random anchor from positions and offsets it by up to 300 on each
                        // axis. positions must not be empty.
                        Vector2 pos = positions[RANDOM.Next(positions.Count)] + RANDOM.squareVector(300);
                        // The design is then drawn uniformly from options, so both picks are
                        // independent.
                        return spawn(options[RANDOM.Next(options.Count)], pos, session);
                }

                /// <summary>
                /// A fixed design at a random anchor from positions, offset in the same way as the
                /// list overload.
                /// </summary>
                Ship spawn(int index, List<Vector2> positions, BattleSessionG session) {
                        Vector2 pos = positions[RANDOM.Next(positions.Count)] + RANDOM.squareVector(300);
                        return spawn(index, pos, session);
                }

                /// <summary>
                /// A random design from options, placed exactly at pos with no offset.
                /// </summary>
                Ship spawn(List<int> options, Vector2 pos, BattleSessionG session) {
                        return spawn(options[RANDOM.Next(options.Count)], pos, session);
                }

                /// <summary>
                /// Creates an enemy of the given design in faction 3. If it carries crew, they get
                /// a shared team that patrols the spawn point and treats the player's faction as a
                /// threat. That team is kept so it can be switched to attack when the fight starts.
                /// </summary>
                Ship spawn(int index, Vector2 pos, BattleSessionG session) {
                        var ship = SHIPBAG.makeEnemy(index);
                        // The id is assigned before the team is built, because team.ownedShip
                        // records it.
                        ship.id = IDBAG.getUID();
                        // Every spawned ship joins faction 3. The crew below and the mines'
                        // missiles use the same faction.
                        ship.setFaction(3UL);
                        ship.position = pos;
                        // Random facing, so ships spawned at the same anchor do not all point the
                        // same way.
                        ship.rotationAngle = RANDOM.randomRotation();
                        // Crewless ships get no team entry, so the start-of-fight retargeting does
                        // not reach them.
                        if (ship.cosm != null && ship.cosm.crew.Count > 0) {
                                var team = new CrewTeam();
                                // The team treats the player's avatar faction as a threat from the
                                // start, even while it only patrols.
                                team.threats.Add(PLAYER.avatar.faction);
                                team.ownedShip = ship.id;
                                team.goalType = ConsoleGoalType.patrol;
                                // The patrol centres on the spawn point in this session's grid.
                                team.destination = pos;
                                team.destinationGrid = session.grid;
                                foreach (var i in ship.cosm.crew.Values) {
                                        i.team = team;
                                        // Each crew member is given faction 3 and marked as having
                                        // a faction, matching the ship.
                                        i.factionless = false;
                                        i.faction = 3UL;
                                }
                                // The indexer replaces any team stored earlier for the same ship.
                                teams[ship] = team;
                        }
                        // The ship joins the session before cosm.init, the same order used when
                        // saved enemies are restored.
                        session.addLocalShip(ship, SessionEntry.flyin);
                        // cosm.init is called without a null check, so every spawned design must
                        // have a cosm.
                        ship.cosm.init();
                        return ship;
                }

                /// <summary>
                /// Picks a spawnable design from an index range that grows with tier. The index is
                /// Next(tier) + Next(5), so tier 4 gives 0 to 7.
                /// </summary>
                Ship pureRandomSpawn(Vector2 pos, BattleSessionG session, int dungeonTier) {
                        int index = RANDOM.Next(dungeonTier) + RANDOM.Next(5);
                        // When the index runs past the table, it is pulled back to one of the last
                        // three entries. The table therefore needs at least three designs.
                        if (SHIPBAG.allSpawnableDesigns.Length <= index) {
                                // Example: with 6 designs and an index of 7, the index becomes 6
                                // minus 1 to 3, so 5, 4 or 3.
                                index = SHIPBAG.allSpawnableDesigns.Length - (1 + RANDOM.Next(3));
                        }
                        // The table maps the chosen position to the design index that
                        // SHIPBAG.makeEnemy takes.
                        index = SHIPBAG.allSpawnableDesigns[index];
                        // From here on, the ship and its team are built exactly as spawn(int,
                        // Vector2, BattleSessionG) builds them.
                        var ship = SHIPBAG.makeEnemy(index);
                        ship.id = IDBAG.getUID();
                        ship.setFaction(3UL);
                        ship.position = pos;
                        ship.rotationAngle = RANDOM.randomRotation();
                        if (ship.cosm != null && ship.cosm.crew.Count > 0) {
                                var team = new CrewTeam();
                                team.threats.Add(PLAYER.avatar.faction);
                                team.ownedShip = ship.id;
                                team.goalType = ConsoleGoalType.patrol;
                                team.destination = pos;
                                team.destinationGrid = session.grid;
                                foreach (var i in ship.cosm.crew.Values) {
                                        i.team = team;
                                        i.factionless = false;
                                        i.faction = 3UL;
                                }
                                teams[ship] = team;
                        }
                        session.addLocalShip(ship, SessionEntry.flyin);
                        ship.cosm.init();
                        return ship;
                }

                /// <summary>
                /// Builds one of three decorative stations from fixed backdrop textures. Every
                /// pixel layer is sized from the art texture, so all layers must share its
                /// dimensions.
                /// </summary>
                Station spawnRandomStation(Vector2 pos, BattleSessionG session) {
                        // The station is built as a WorldActor and then converted with getStation.
                        var w = new WorldActor();
                        w.type = ActorType.station;
                        w.position = pos;
                        w.rotation = RANDOM.randomRotation();
                        // The id comes from the same IDBAG source as the ship ids, and the next
                        // lines reuse it as the faction.
                        w.id = IDBAG.getUID();
                        // Each station gets its own faction equal to its id, so it is neutral to
                        // every other faction.
                        w.faction = w.id;
                        w.grid = session.grid;
                        Texture2D art = null, bot = null, emit = null, spec = null, bump = null;
                        // Three equally likely texture sets. Art, emit, spec and bump come from
                        // the same backdrop entry, and the bottom layer comes from ShipBots.
                        int index = RANDOM.Next(3);
                        switch (index) {
                                case 0:
                                        art = SCREEN_MANAGER.BackdropArt[0][5];
                                        bot = SCREEN_MANAGER.ShipBots[58];
                                        emit = SCREEN_MANAGER.BackdropEmit[0][5];
                                        spec = SCREEN_MANAGER.BackdropSpec[0][5];
                                        bump = SCREEN_MANAGER.BackdropBump[0][5];
                                        break;
                                case 1:
                                        art = SCREEN_MANAGER.BackdropArt[0][7];
                                        bot = SCREEN_MANAGER.ShipBots[60];
                                        emit = SCREEN_MANAGER.BackdropEmit[0][7];
                                        spec = SCREEN_MANAGER.BackdropSpec[0][7];
                                        bump = SCREEN_MANAGER.BackdropBump[0][7];
                                        break;
                                case 2:
                                        art = SCREEN_MANAGER.BackdropArt[0][8];
                                        bot = SCREEN_MANAGER.ShipBots[61];
                                        emit = SCREEN_MANAGER.BackdropEmit[0][8];
                                        spec = SCREEN_MANAGER.BackdropSpec[0][8];
                                        bump = SCREEN_MANAGER.BackdropBump[0][8];
                                        break;
                        }
                        // The station takes the art texture's pixel size, and every layer array
                        // below is sized to match.
                        w.width = art.Width;
                        w.height = art.Height;
                        // One Color per pixel in each layer.
                        int count = w.width * w.height;
                        w.top = COLOR_ARRAY.getArray(count);
                        art.GetData(w.top);
                        w.bot = COLOR_ARRAY.getArray(count);
                        bot.GetData(w.bot);
                        w.bump = COLOR_ARRAY.getArray(count);
                        bump.GetData(w.bump);
                        w.emit = COLOR_ARRAY.getArray(count);
                        emit.GetData(w.emit);
                        w.spec = COLOR_ARRAY.getArray(count);
                        spec.GetData(w.spec);
                        // Collision starts all false, with one flag per pixel.
                        w.collision = new bool[count];
                        var station = w.getStation();
                        // Docking starts disabled. checkAirlocks then drives it from doorsLocked.
                        station.toggleDocking(false);
                        // Added straight to session.stations, not through addLocalShip as ships
                        // are.
                        session.stations.Add(station);
                        return station;
                }

                /// <summary>
                /// Builds a station in the same steps as spawnRandomStation, but from one fixed
                /// backdrop entry and ShipBots layer instead of a random choice of three.
                /// </summary>
                Station spawnGateStation(Vector2 pos, BattleSessionG session) {
                        var w = new WorldActor();
                        w.type = ActorType.station;
                        w.position = pos;
                        w.rotation = RANDOM.randomRotation();
                        w.id = IDBAG.getUID();
                        w.faction = w.id;
                        w.grid = session.grid;
                        Texture2D art = null, emit = null;
                        Texture2D bot = SCREEN_MANAGER.ShipBots[70];
                        art =SCREEN_MANAGER.BackdropArt[0][15];
                        var spec = SCREEN_MANAGER.BackdropSpec[0][15];
                        var bump = SCREEN_MANAGER.BackdropBump[0][15];
                        w.width = art.Width;
                        w.height = art.Height;
                        int count = w.width * w.height;
                        w.top = COLOR_ARRAY.getArray(count);
                        art.GetData(w.top);
                        w.bot = COLOR_ARRAY.getArray(count);
                        bot.GetData(w.bot);
                        w.bump = COLOR_ARRAY.getArray(count);
                        bump.GetData(w.bump);
                        w.emit = COLOR_ARRAY.getArray(count);
                        emit.GetData(w.emit);
                        w.spec = COLOR_ARRAY.getArray(count);
                        spec.GetData(w.spec);
                        w.collision = new bool[count];
                        var station = w.getStation();
                        station.toggleDocking(false);
                        session.stations.Add(station);
                        return station;
                }


                /// <summary>
                /// The fight starts when the player comes within 80% of the radius. At that point
                /// every enemy crew team drops patrol and targets the player's current ship.
                /// </summary>
                void clearEnemiesChallengeUpdate(BattleSessionG session) {
                        // Once started is true, the start check is skipped and only the payout
                        // check below runs.
                        if (!started) {
                                if (PLAYER.currentShip != null) {
                                        if (Vector2.Distance(PLAYER.currentShip.position, position) < BattleSessionG.challengeMaxRadius * 0.8) {
                                                //starting
                                                started = true;
                                                // Every stored team switches from patrolling its
                                                // spawn point to attacking the id of the player's
                                                // ship at that moment.
                                                foreach (var i in teams.Values) {
                                                        i.focus = PLAYER.currentShip.id;
                                                        i.goalType = ConsoleGoalType.kill_target;
                                                }
                                                // The alert is queued once, when started turns true.
                                                SCREEN_MANAGER.alerts.Enqueue("Kill all enemies");
                                        }
                                }
                        }
                        // Runs before or after the start, so a zone whose enemies were all
                        // destroyed early still pays out.
                        if (enemiesToKill.Count == 0) {
                                unlockReward(session);
                        }
                }

                /// <summary>
                /// Once the player's ship is docked at a reward station and no other dialogue is
                /// open, the challenge is marked complete and the revive menu is offered. Moving
                /// more than 2000 away re-arms it.
                /// </summary>
                void ressurectCrewUpdate(float elapsed, BattleSessionG session) {
                        // Before started is set, the else branch runs instead, so docking does
                        // nothing until generateEnemies has built the station.
                        if (started && !completed) {
                                // Any ship docked at any reward station counts. The docked list
                                // must be non-null and non-empty.
                                foreach (var i in rewardStations) {
                                        //station enabled do resurrect dialogue
                                        if (i.docked != null && i.docked.Count > 0) {
                                                //paranoia checks
                                                if (PLAYER.currentShip == gauntlet.playerShip && gauntlet.playerShip.cosm != null && gauntlet.playerShip.cosm.crew != null && dialogue == null && SCREEN_MANAGER.dialogue == null) {
                                                        // The zone is marked complete before the menu opens,
                                                        // so the next frame does not reopen it while the
                                                        // player stays docked.
                                                        completed = true;
                                                        session.pause();
                                                        ressurectCrewFollowup();
                                                }
                                        }
                                }
                        } else {
                                // Re-arming: after completion, moving more than 2000 from any one
                                // reward station clears completed, so docking again reopens the
                                // menu.
                                foreach (var i in rewardStations) {
                                        if (Vector2.Distance(i.position, PLAYER.currentShip.position) > 2000) {
                                                completed = false;
                                        }
                                }
                        }
                }

                /// <summary>
                /// Checks up to 40 mines per frame in round-robin order, so large fields spread
                /// their distance checks over several frames.
                /// </summary>
                void mineUpdate(float elapsed, BattleSessionG session) {
                        // Mines react only once started is true.
                        if (started) {
                                // Example: with 100 mines, each one is checked about every third
                                // frame. With 10 mines, each is checked four times a frame.
                                int checks = 40;
                                for (int i = 0; i < checks; i++) {
                                        // The cursor wraps before each read, so it stays in range
                                        // when the list shrinks below it.
                                        if (mineUpdateLooper >= mines.Count) {
                                                mineUpdateLooper = 0;
                                        }
                                        // The mine's stored position is both the test point and
                                        // the launch point.
                                        var pos = mines[mineUpdateLooper];
                                        var dist = Vector2.Distance(pos, gauntlet.playerShip.position);
                                        // Within the active radius, a mine becomes a live homing
                                        // missile fired at the player and is taken off the grid.
                                        if (dist < mineActiveRad) {
                                                // Inside the active radius the mine launches, so the
                                                // player sees a missile leave the mine's spot.
                                                var ms = MISSILEBAG.createMissile(MissileType.mine);
                                                ms.target = PLAYER.currentShip;
                                                ms.position = pos;
                                                ms.grid = session.grid;
                                                // Points the missile from the mine toward the
                                                // player's ship.
                                                ms.rotationAngle = SCREEN_MANAGER.VectorToAngle(PLAYER.currentShip.position - pos);
                                                // Fired as faction 3, like the zone's enemies.
                                                ms.sourceFaction = 3UL;
                                                session.localFireShot(ms);
                                                mines.RemoveAt(mineUpdateLooper);
                                        } else if (dist < mineDetectRad) {
                                                // Inside the detect range but outside the active
                                                // range, the mine is handed to an InactiveMineAnim,
                                                // which also gets the active radius, and leaves the
                                                // list.
                                                var anim = new InactiveMineAnim(pos, PLAYER.currentShip, mineActiveRad);
                                                session.newAnims.Enqueue(anim);
                                                mines.RemoveAt(mineUpdateLooper);
                                        }
                                        // The cursor still advances after a removal, so the mine
                                        // that slid into this slot is checked on a later pass.
                                        mineUpdateLooper++;
                                }
                        }
                }

                /// <summary>
                /// During a boss fight, two more escorts arrive every 240 seconds while fewer than
                /// two enemies remain.
                /// </summary>
                void bossChallengeUpdate(float elapsed, BattleSessionG session) {
                        // The refill wave runs only after the fight has started.
                        if (started) {
                                // Timer 0 only counts while the enemy count is low, and is reset
                                // after each wave.
                                if (enemiesToKill.Count < 2) {
                                        // Example: with one enemy left, the timer passes 240 after
                                        // four minutes and two escorts spawn. They raise the count
                                        // to three, which holds the timer until the count falls
                                        // below two again.
                                        timers[0] += elapsed;
                                        if (timers[0] > 240) {
                                                timers[0] = 0;
                                                for (int i = 0; i < 2; i++) {
                                                        // Escorts come from the escort pool at a random safe
                                                        // spawn, offset by up to 300, and join
                                                        // enemiesToKill, so the zone cannot pay out until
                                                        // they die.
                                                        enemiesToKill.Add(spawn(escortSpawnTypes, safeSpawns, session));
                                                }
                                        }
                                }
                        } else {
                                // The same start trigger as clearEnemiesChallengeUpdate: the
                                // player within 80% of the radius sets started and retargets every
                                // team.
                                if (PLAYER.currentShip != null) {
                                        if (Vector2.Distance(PLAYER.currentShip.position, position) < BattleSessionG.challengeMaxRadius * 0.8) {
                                                //starting
                                                started = true;
                                                foreach (var i in teams.Values) {
                                                        i.focus = PLAYER.currentShip.id;
                                                        i.goalType = ConsoleGoalType.kill_target;
                                                }
                                                SCREEN_MANAGER.alerts.Enqueue("Kill all enemies");
                                        }
                                }
                        }
                        // Checked every frame. unlockReward sets completed, and update then stops
                        // calling this method.
                        if (enemiesToKill.Count == 0) {
                                unlockReward(session);
                        }
                }

                /// <summary>
                /// Chooses the dialogue for this trigger from the dialogue type, the stage and the
                /// crew aboard. Several dialogue methods also rewrite challengeType, which decides
                /// what generateEnemies later builds.
                /// </summary>
                public void generateDialogue(BattleSessionG session) {
                        // Cleared first, so the trigger branch of update never fires again for
                        // this zone.
                        untriggered = false;
                        // Boss zones always get the boss line and jump to stage 3, so enemies
                        // spawn as soon as it closes.
                        if (challengeType == ChallengeType.boss_battle) {
                                // The boss branch does not pause the session, unlike the branches
                                // below.
                                bossDialogue();
                                dialogueStage = 3;
                                return;
                        }
                        switch (type) {
                                case ChallengeDialogueType.simple_fight:
                                        // Each branch pauses before opening its dialogue, and
                                        // update unpauses after generateEnemies.
                                        session.pause();
                                        fightDialogue();
                                        dialogueStage = 3;
                                        break;
                                case ChallengeDialogueType.risk_v_reward:
                                        session.pause();
                                        // Stage 2 matches no case here, so a call at stage 2 only
                                        // pauses and opens nothing. update then reaches stage 3
                                        // with the closed dialogue still set and spawns on the
                                        // next frame.
                                        switch (dialogueStage) {
                                                // Stage 0 fixes the reward type with equal odds, and
                                                // shows the bonus-kit line first when a bonus is on
                                                // offer.
                                                case 0:
                                                        // The bonus line also creates bonusRewardKit, which
                                                        // unlockReward drops later.
                                                        if (bonusReward) {
                                                                tuningKitBonusHere();
                                                        }
                                                        // The reward is fixed here, before any threat
                                                        // dialogue, and unlockReward reads it when the zone
                                                        // pays out.
                                                        switch (RANDOM.Next(3)) {
                                                                case 0:
                                                                        rewardType = ChallengeRewardType.grey_goo;
                                                                        break;
                                                                case 1:
                                                                        rewardType = ChallengeRewardType.consumables;
                                                                        break;
                                                                case 2:
                                                                        rewardType = ChallengeRewardType.tuning_kit;
                                                                        break;
                                                        }
                                                        // Without a bonus, the threat is drawn in this same
                                                        // call. The inner increment keeps the stages in
                                                        // step: stage 0 becomes 1 here and update adds 1 to
                                                        // make 2, so closing the threat dialogue does not
                                                        // draw a second threat.
                                                        if (!bonusReward) {
                                                                dialogueStage++;
                                                                goto case 1;
                                                        }
                                                        // With a bonus, stage 1 is reached by the next call
                                                        // from update, after the bonus line closes.
                                                        break;
                                                case 1:
                                                        // The threat bag has 14 entries, so battle is drawn
                                                        // 10 times in 14 and each of the other four threats
                                                        // once in 14. The other enum values are never drawn
                                                        // here.
                                                        List<GauntletChallengeThreatType> threatBag = new List<GauntletChallengeThreatType>();
                                                        // Ten battle entries followed by one entry for each
                                                        // of four other threats.
                                                        for (int i = 0; i < 10; i++) {
                                                                threatBag.Add(GauntletChallengeThreatType.battle);
                                                        }
                                                        threatBag.Add(GauntletChallengeThreatType.boarding_pod);
                                                        threatBag.Add(GauntletChallengeThreatType.fire_start);
                                                        threatBag.Add(GauntletChallengeThreatType.mine_field);
                                                        threatBag.Add(GauntletChallengeThreatType.shield_disable);
                                                        // A uniform draw from the weighted bag.
                                                        threatType = threatBag[RANDOM.Next(threatBag.Count)];
                                                        switch (threatType) {
                                                                case GauntletChallengeThreatType.missile_barrage:
                                                                        break;
                                                                case GauntletChallengeThreatType.drone_swarm:
                                                                        break;
                                                                case GauntletChallengeThreatType.turrets:
                                                                        break;
                                                                case GauntletChallengeThreatType.boarding_pod:
                                                                        // With Vaal aboard, boarding is half the time
                                                                        // replaced by a no-fight loot outcome.
                                                                        if (PLAYER.currentGame.team.hasCrew("Vaal") && RANDOM.chance(0.5)) {
                                                                                // vaalInterceptConvo makes the zone free_loot, so no
                                                                                // ships spawn.
                                                                                vaalInterceptConvo();
                                                                        } else {
                                                                                // The boarders appear on the player's ship, and the
                                                                                // zone itself becomes free_loot.
                                                                                intrudersDialogue(); 
                                                                        }
                                                                        break;
                                                                case GauntletChallengeThreatType.mine_field:
                                                                        // Bard makes the mines visible. Without Bard, the
                                                                        // field becomes invisible mines.
                                                                        if (PLAYER.currentGame.team.hasCrew("Bard")) {
                                                                                // minesSpotted sets visible_mines, which gives the
                                                                                // mines a detect radius of 800.
                                                                                minesSpotted();
                                                                        } else {
                                                                                // Set here because spookyDialogue leaves
                                                                                // challengeType as it is.
                                                                                challengeType = ChallengeType.invisible_mines;
                                                                                spookyDialogue();
                                                                        }
                                                                        break;
                                                                case GauntletChallengeThreatType.battle:
                                                                        // With both checks at 20%, the ambush-averted branch
                                                                        // is reached in about 4% of bonus zones with Kali
                                                                        // aboard.
                                                                        if (bonusReward && PLAYER.currentGame.team.hasCrew("Kali") && RANDOM.chance(0.2)) {
                                                                                // Repeats the Kali check and rolls a second 20%. If
                                                                                // that roll fails, aFightAwaitsDialogue keeps the
                                                                                // fight.
                                                                                if (PLAYER.currentGame.team.hasCrew("Kali") && RANDOM.chance(0.2)) {
                                                                                        ambushAverted();
                                                                                } else {
                                                                                        aFightAwaitsDialogue();
                                                                                }
                                                                        } else {
                                                                                // A plain fight for every other battle draw.
                                                                                fightDialogue(); 
                                                                        }
                                                                        break;
                                                                case GauntletChallengeThreatType.fire_start:
                                                                        // Zoey is checked before Wade. Either one prevents
                                                                        // the fire, but a fight still follows.
                                                                        if (PLAYER.currentGame.team.hasCrew("Zoey")) {
                                                                                zoeyFireAverted(); 
                                                                        } else if (PLAYER.currentGame.team.hasCrew("Wade")) {
                                                                                wadeFireAverted(); 
                                                                        } else {
                                                                                // fireDialogue sets a conduit alight when its last
                                                                                // option is chosen.
                                                                                fireDialogue(); 
                                                                        }
                                                                        break;
                                                                case GauntletChallengeThreatType.shield_disable:
                                                                        if (PLAYER.currentGame.team.hasCrew("Emma")) {
                                                                                // emmaShieldAverted attaches no action, so no shield
                                                                                // effect is applied, and the fight still follows.
                                                                                emmaShieldAverted(); 
                                                                        } else {
                                                                                // Applies the shields-disabled effect when its last
                                                                                // option is chosen.
                                                                                shieldDisabledDialogue(); 
                                                                        }
                                                                        break;
                                                        }
                                                        break;
                                        }
                                        break;
                                case ChallengeDialogueType.cloning_vat:
                                        session.pause();
                                        // The stage jumps to 3, so closing this note builds the
                                        // cloning station.
                                        ressurectCrewCost();
                                        dialogueStage = 3;
                                        break;
                        }
                }

                /// <summary>
                /// Builds the live content for the chosen challenge type. Mine and free-loot zones
                /// drop their reward straight away, while fight zones drop it when the last enemy
                /// dies.
                /// </summary>
                public void generateEnemies(int opCode, BattleSessionG session) {
                        // Called once, after the last dialogue closes, with the chosen option's
                        // opcode. The opcode is not read here.
                        switch (challengeType) {
                                case ChallengeType.free_loot:
                                        // No enemies are made: the reward drops at once.
                                        unlockReward(session);
                                        break;
                                case ChallengeType.visible_mines:
                                        // Visible mines show up at 800 and arm at 300. With Marv
                                        // aboard they arm at 200.
                                        mineDetectRad = 800;
                                        // The active radius is the distance at which a mine fires.
                                        mineActiveRad = 300;
					if (PLAYER.currentGame.team.hasCrew("Marv")) {
						// Example: with Marv aboard, visible mines arm at 200 while still showing
						// up at 800.
						mineActiveRad -= 100;
					}
                                        // The mines are laid and the reward drops at once.
                                        // unlockReward also marks the zone complete.
                                        makeMineGrid();
                                        unlockReward(session);
                                        break;
                                case ChallengeType.invisible_mines:
                                        // Invisible mines get no detect radius, so mineUpdate's
                                        // warning branch never runs and a mine is first seen when
                                        // it fires.
                                        mineDetectRad = 0;
                                        mineActiveRad = 300;
					if (PLAYER.currentGame.team.hasCrew("Marv")) {
						mineActiveRad -= 100;
					}
                                        makeMineGrid();
                                        unlockReward(session);
                                        break;
                                case ChallengeType.resurrect:
                                        // One cloning station at a random safe spawn.
                                        generateSoloStation(session);
                                        // started lets ressurectCrewUpdate begin polling for
                                        // docking.
                                        started = true;
                                        break;
                                case ChallengeType.clear_enemies:
                                        // The ships come from pureRandomSpawn, not from the role
                                        // pools.
                                        generateRandomEnemiesToClear(session);
                                        break;
                                case ChallengeType.boss_battle:
                                        // The boss roster draws its escorts from the escort pool.
                                        generateBossBattle(session);
                                        break;
                        }
                }

                //approx 20-28 mines
                void makeMineGrid() {
                        // 20 to 27 cells per side.
                        int gridSize = 20 + RANDOM.Next(8);
			// ran is the chance of skipping a cell, from 25% to 50%.
			double ran = RANDOM.NextDouble() * 0.25 + 0.25;
                        int convertedSize = gridSize + 2;
                        // The grid uses gridSize + 2 intervals, and the outer ring is skipped, so
                        // mines never sit on the zone boundary.
                        float intervalSize = (BattleSessionG.challengeMaxRadius * 2) / convertedSize;
                        float randomAmount = intervalSize / 4;
                        int end = convertedSize - 1;
                        int center = convertedSize / 2;
                        for (int i = 1; i < end; i++) {
                                // Example: with convertedSize 22, row 1 sits at position.Y − R +
                                // 2R/22 and row 20 at position.Y + R − 2R/22, so the used rows
                                // stay inside the zone.
                                float y = position.Y - BattleSessionG.challengeMaxRadius + intervalSize * i;
                                for (int j = 1; j < end; j++) {
                                        float x = position.X - BattleSessionG.challengeMaxRadius + intervalSize * j;
					// Example: gridSize 20 gives 400 cells. With ran 0.25 about 300 of them get a
					// mine, and with ran 0.5 about 200.
					if (!RANDOM.chance(ran)) {
                                                Vector2 pos = new Vector2(x, y);
                                                // The jitter is a quarter interval, so each mine
                                                // stays within its own cell.
                                                pos += RANDOM.squareVector(randomAmount);
                                                mines.Add(pos);
                                        }
                                }
                        }
                }

                /// <summary>
                /// Spawns 2 to 5 random ships. A draw of two sometimes becomes one ship one tier
                /// higher.
                /// </summary>
                void generateRandomEnemiesToClear(BattleSessionG session) {
                        // 2 to 5 ships.
                        int number = 2 + RANDOM.Next(4);
                        int tier = difficultyTier;
                        // Example: at tier 3, a draw of 2 becomes a single ship drawn with tier 4
                        // in 20% of cases.
                        if (number == 2 && RANDOM.chance(0.2)) {
                                number--;
                                tier++;
                        }
                        // A copy is shuffled, so safeSpawns keeps its order.
                        var points = new List<Vector2>(safeSpawns.Count);
                        foreach (var i in safeSpawns) {
                                points.Add(i);
                        }
                        RANDOM.shuffle(ref points);
                        // Spawn points are used in shuffled round-robin order, so ships are spread
                        // out before any point is reused. safeSpawns must not be empty.
                        var queue = new Queue<Vector2>();
                        // The queue holds every safe spawn once, in the shuffled order.
                        foreach (var i in points) {
                                queue.Enqueue(i);
                        }
                        for (int i = 0; i < number; i++) {
                                // Example: with spawns A, B and C after the shuffle and 5 ships,
                                // the points used are A, B, C, A, B.
                                var point = queue.Dequeue();
                                // pureRandomSpawn places the ship exactly on the point, with no
                                // offset.
                                var ship = pureRandomSpawn(point, session, tier);
                                enemiesToKill.Add(ship);
                                queue.Enqueue(point);
                        }
                }

                /// <summary>
                /// Builds a fixed-role roster. There are tier escorts plus 0..1, one destroyer plus
                /// one per 4 tiers, and a cruiser with chance tier/16.
                /// </summary>
                void generateEnemiesToClear(BattleSessionG session) {
                        int escorts = 0;
                        int destroyers = 1;
                        int cruisers = 0;
                        // Example at tier 8: 8 or 9 escorts, 1 + 8/4 = 3 destroyers, and a cruiser
                        // half the time. Above tier 8, one more destroyer is added half the time.
                        escorts += difficultyTier;
                        escorts += RANDOM.Next(2);
                        destroyers += difficultyTier / 4;
                        if (difficultyTier > 8) {
                                destroyers += RANDOM.Next(2);
                        }
                        // At tier 16 or more the chance reaches 1, so a cruiser is certain.
                        if (RANDOM.chance(difficultyTier / 16.0f)) {
                                cruisers++;
                        }
                        // All escorts in one zone share a single design.
                        int type = escortSpawnTypes[RANDOM.Next(escortSpawnTypes.Count)];
                        // The same shuffled round-robin of spawn points as
                        // generateRandomEnemiesToClear.
                        var points = new List<Vector2>(safeSpawns.Count);
                        foreach (var i in safeSpawns) {
                                points.Add(i);
                        }
                        RANDOM.shuffle(ref points);
                        var queue = new Queue<Vector2>();
                        foreach (var i in points) {
                                queue.Enqueue(i);
                        }
                        for (int i = 0; i < escorts; i++) {
                                var point = queue.Dequeue();
                                // Escorts spawn exactly on the queued point.
                                var ship = spawn(type, point, session);
                                enemiesToKill.Add(ship);
                                queue.Enqueue(point);
                        }
                        for (int i = 0; i < destroyers; i++) {
                                var point = queue.Dequeue();
                                enemiesToKill.Add(spawn(destroyerSpawns, safeSpawns, session));
                                queue.Enqueue(point);
                        }
                        for (int i = 0; i < cruisers; i++) {
                                var point = queue.Dequeue();
                                enemiesToKill.Add(spawn(cruiserSpawns, safeSpawns, session));
                                queue.Enqueue(point);
                        }
                }

                /// <summary>
                /// Four escorts and one boss of design 68. Timer 0 is created here, and both the
                /// boss refill and the post-win prompt use it.
                /// </summary>
                void generateBossBattle(BattleSessionG session) {
                        // A fresh timer at 0 for the refill wave.
                        timers = new float[1];
                        for (int i = 0; i < 4; i++) {
                                // Four escorts, each drawn from the pool separately, at random
                                // safe spawns offset by up to 300.
                                enemiesToKill.Add(spawn(escortSpawnTypes, safeSpawns, session));
                        }
                        // The boss is placed exactly on a safe spawn, without the offset the
                        // escorts get.
                        var pos = safeSpawns[RANDOM.Next(safeSpawns.Count)];
                        enemiesToKill.Add(spawn(68, pos, session));
                }

                void generateSoloStation(BattleSessionG session) {
                        // Any safe spawn can hold the station, including the zone centre.
                        Vector2 pos = safeSpawns[RANDOM.Next(safeSpawns.Count)];
                        rewardStations.Add(spawnRandomStation(pos, session));
                }

                /// <summary>
                /// Picks one of six cloud layouts with equal odds. One of the six adds no clouds.
                /// </summary>
                public void generateClouds(BattleSessionG session) {
                        // The starting zone has no terrain, so it gets no clouds either.
                        if (challengeType == ChallengeType.initialSpawn) {
                                return;
                        }
                        switch (RANDOM.Next(6)) {
                                case 0:
                                        break;
                                case 1:
                                        // Relies on terrain still holding this pass's rocks.
                                        // generate clears it only after the clouds are made.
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
                /// Adds the clouds to the session's points of interest. Each cloud is stored as its
                /// position plus a name carrying its radius, for example "cloud_e_850".
                /// </summary>
                void convertToPOI(List<Vector3> clouds, BattleSessionG session) {
                        //handling POIs
                        int size = clouds.Count;
                        // Existing entries are kept, and the new clouds are appended after them.
                        if (session.valuesOfInterest != null) {
                                size += session.valuesOfInterest.Length;
                        }
                        // Both arrays are rebuilt at the new size, so index i in each describes
                        // the same point.
                        var pois = new string[size];
                        var valuesOfInterest = new Vector2[size];
                        //copying 
                        int index = 0;
                        // Copies the old pairs into the first slots. index then points at the
                        // first free slot.
                        if (session.valuesOfInterest != null) {
                                for (int i = 0; i < session.pointsOfInterest.Length; i++) {
                                        pois[i] = session.valuesOfInterest[i];
                                        valuesOfInterest[i] = session.pointsOfInterest[i];
                                        index++;
                                }
                        }
                        //adding new
                        foreach (var i in clouds) {
                                valuesOfInterest[index] = new Vector2(i.X, i.Y);
                                // The radius is truncated to an int, so a radius of 850.9 gives
                                // the name cloud_e_850.
                                pois[index] = "cloud_e_" + (int)i.Z;
                                index++;
                        }
                        // The two arrays are replaced together, so they stay the same length.
                        session.pointsOfInterest = valuesOfInterest;
                        session.valuesOfInterest = pois;
                }

                void cloudPerTerrain(BattleSessionG session) {
                        var clouds = new List<Vector3>();
                        foreach (var i in terrain) {
                                // Each cloud is offset from its rock by
                                // getCircleSurfacePoint2(500) and gets a radius of 300 to 799.
                                var pos = i.position + RANDOM.getCircleSurfacePoint2(500);
                                clouds.Add(new Vector3(pos, 300 + RANDOM.Next(500)));
                        }
                        convertToPOI(clouds, session);
                }

                void someMediumClouds(BattleSessionG session) {
                        var clouds = new List<Vector3>();
                        // 2 to 4 clouds.
                        int n = 2 + RANDOM.Next(3);
                        for (int i = 0; i < n; i++) {
                                // Medium clouds have a radius of 800 to 1299 and are centred so
                                // they fit inside the zone radius.
                                float renderradius = 800 + RANDOM.Next(500);
                                var pos = position + RANDOM.getCircleSurfacePoint2(BattleSessionG.challengeMaxRadius - renderradius);
                                clouds.Add(new Vector3(pos, renderradius));
                        }
                        convertToPOI(clouds, session);
                }

                void aHugeCloud(BattleSessionG session) {
                        var clouds = new List<Vector3>();
                        // One cloud with a radius of 2000 to 2399, placed by the same rule as the
                        // medium clouds.
                        float renderradius = 2000 + RANDOM.Next(400);
                        var pos = position + RANDOM.getCircleSurfacePoint2(BattleSessionG.challengeMaxRadius - renderradius);
                        clouds.Add(new Vector3(pos, renderradius));
                        convertToPOI(clouds, session);
                }

                /// <summary>
                /// Picks one of twelve layouts. Layouts that leave no open centre add their own
                /// safe spawns, because enemy and loot placement needs at least one.
                /// </summary>
                public void generateTerrain(BattleSessionG session) {
                        // The starting zone gets no terrain and no safe spawns.
                        if (challengeType == ChallengeType.initialSpawn) {
                                return;
                        }
                        // Twelve equally likely cases, some repeated. Clumps, custom-size clumps,
                        // grids and random rocks each have 2 in 12. The open centre and the three
                        // circle layouts each have 1 in 12.
                        switch ( RANDOM.Next(12)) {
                                case 0:
                                        //here just to give the player some center space to not be stuck
                                        safeSpawns.Add(position);
                                        break;
                                case 1:
                                        // Grid layouts add their own safe spawns, including the
                                        // centre cell.
                                        terrainOnAGrid(session);
                                        break;
                                case 2:
                                        smallCircleTerrain(session);
                                        // The spawns are added after the rocks, and
                                        // addCircleSpawns does not test for rocks.
                                        addCircleSpawns();
                                        break;
                                case 3:
                                        bigCircleTerrain(session);
                                        addCircleSpawns();
                                        break;
                                case 4:
                                        clumpyTerrain(session);
                                        // Clumpy layouts add one safe spawn per clump.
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
                                        // Adds the clear area as its one safe spawn.
                                        aFewRandomRocks(session);
                                        break;
                                case 8:
                                        aFewRandomRocks(session);
                                        break;
                                case 9:
                                        // 5 to 9 clumps, more than the default 3 to 5.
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

                void smallCircleTerrain(BattleSessionG session) {
                        // approx decides whether the ring gets gaps.
                        bool approx = RANDOM.chance(0.8);
                        double odds = 0.8;
                        if (approx) {
                                // odds falls to between 0.5 and 0.8.
                                odds -= RANDOM.NextDouble() * 0.3;
                        }
                        // 15 to 24 rock positions.
                        var amount = 15 + RANDOM.Next(10);
                        // Rocks are spaced over amount + 1 steps, which leaves one gap in the
                        // ring.
                        var rot = (float)(Math.PI * 2) / (amount + 1);
                        var currentRot = 0.0f;
                        // The ring radius is between challengeMaxRadius/6 and
                        // challengeMaxRadius/4.
                        float radius = BattleSessionG.challengeMaxRadius / 4;
                        radius -= (float)(BattleSessionG.challengeMaxRadius / 12 * RANDOM.NextDouble());
                        // The jitter limit is chosen once for the whole ring, between 0 and 500.
                        float randomness = (float)(RANDOM.NextDouble() * 500);
                        for (int i = 0; i < amount; i++) {
                                // Angle 0 gives (0, −radius), and each step adds rot, so the rocks
                                // walk round the centre from there.
                                float x = (float)(radius * Math.Sin(currentRot));
                                float y = (float)(radius * -Math.Cos(currentRot));
                                var pos = position;
                                // In 80% of rings, each rock is kept with a chance between 50% and
                                // 80%. The other 20% of rings are complete.
                                if (!approx || RANDOM.chance(odds)) {
                                        pos.X += x;
                                        pos.Y += y;
                                        pos += RANDOM.squareVector(randomness);
                                        terrain.Add(session.addRandomTerrain(pos));
                                }
                                // rot advances even for a skipped rock, so the gaps stay where
                                // they fall instead of closing up.
                                currentRot += rot;
                        }
                }

                void bigCircleTerrain(BattleSessionG session) {
                        bool approx = RANDOM.chance(0.8);
                        double odds = 0.8;
                        if (approx) {
                                odds -= RANDOM.NextDouble() * 0.3;
                        }
                        // 40 to 59 rock positions on the big ring.
                        var amount = 40 + RANDOM.Next(20);
                        var rot = (float)(Math.PI * 2) / (amount + 1);
                        var currentRot = 0.0f;
                        float radius = BattleSessionG.challengeMaxRadius / 2;
                        // The radius is between challengeMaxRadius/2 and challengeMaxRadius ×
                        // 7/12.
                        radius += (float)(BattleSessionG.challengeMaxRadius / 12 * RANDOM.NextDouble());
                        // The jitter limit is 0 to 1000, twice that of the small ring.
                        float randomness = (float)(RANDOM.NextDouble() * 1000);
                        for (int i = 0; i < amount; i++) {
                                float x = (float)(radius * Math.Sin(currentRot));
                                float y = (float)(radius * -Math.Cos(currentRot));
                                var pos = position;
                                if (!approx || RANDOM.chance(odds)) {
                                        pos.X += x;
                                        pos.Y += y;
                                        pos += RANDOM.squareVector(randomness);
                                        terrain.Add(session.addRandomTerrain(pos));
                                }
                                currentRot += rot;
                        }
                }

                /// <summary>
                /// Adds the centre plus five points 800 from it, which gives open lanes inside the
                /// circle layouts.
                /// </summary>
                void addCircleSpawns() {
                        safeSpawns.Add(position);
                        var amount = 5;
                        // Five points spaced by 2π/6 sit at 0°, 60°, 120°, 180° and 240°, leaving
                        // the 300° direction empty.
                        var rot = (float)(Math.PI * 2) / (amount + 1);
                        var currentRot = 0.0f;
                        float radius = 800;
                        for (int i = 0; i < amount; i++) {
                                float x = (float)(radius * Math.Sin(currentRot));
                                float y = (float)(radius * -Math.Cos(currentRot));
                                var pos = position;
                                pos.X += x;
                                pos.Y += y;
                                safeSpawns.Add(pos);
                                currentRot += rot;
                        }
                }

                void terrainOnAGrid(BattleSessionG session) {
                        // 6 to 13 cells per side before the density bonus.
                        int gridSize = 6 + RANDOM.Next(8);
			// The open-cell chance is 5% to 80%. Sparser fields get a larger grid, with up to 4
			// more cells per side.
			double ran = RANDOM.NextDouble() * 0.75 + 0.05;
			// Example: ran 0.7 adds 4, so a base of 10 becomes 14 cells per side.
			if (ran > 0.3) {
				gridSize += 2;
			} 
			if (ran > 0.6) {
				gridSize += 2;
			}
                        int convertedSize = gridSize + 2;
                        // The cells span the full zone width in gridSize + 2 intervals, and the
                        // outer ring of cells is skipped.
                        float intervalSize = (BattleSessionG.challengeMaxRadius * 2) / convertedSize;
                        float randomAmount = intervalSize / 4;
                        int end = convertedSize - 1;
                        // Example: gridSize 6 gives convertedSize 8 and center 4, so the centre
                        // cell lands at position − R + 4 × R/4, exactly on position. With an odd
                        // convertedSize such as 9, center 4 lands R/9 short of position on each
                        // axis.
                        int center = convertedSize / 2;
                        for (int i = 1; i < end; i++) {
                                float y = position.Y - BattleSessionG.challengeMaxRadius + intervalSize * i;
                                for (int j = 1; j < end; j++) {
                                        float x = position.X - BattleSessionG.challengeMaxRadius + intervalSize * j;
                                        // The centre cell is always left open as a safe spawn.
                                        if (j == center && i == center) {
                                                safeSpawns.Add(new Vector2(x, y));
					} else if (RANDOM.chance(ran)) {
                                                // Open cells become safe spawns, and every other
                                                // cell gets a jittered rock.
                                                safeSpawns.Add(new Vector2(x, y));
                                        } else {
                                                Vector2 pos = new Vector2(x, y);
                                                pos += RANDOM.squareVector(randomAmount);
                                                terrain.Add(session.addRandomTerrain(pos));
                                        }
                                }
                        }
                }

                void aFewRandomRocks(BattleSessionG session) {
                        // The clear area sits up to 4000 from the centre on each axis. No rock is
                        // placed within 1000 of it.
                        var center = RANDOM.squareVector(4000) + position;
                        // The clear area is the only safe spawn this layout adds.
                        safeSpawns.Add(center);
                        var rocks = new List<Vector2>();
                        // 3 to 10 rocks are planned.
                        int amount = 3 + RANDOM.Next(8);
                        int attempts = 0;
                        // Gives up after 100 rejected positions, so fewer rocks than planned may
                        // be placed.
                        while (rocks.Count < amount && attempts < 100) {
                                // Candidates fall in the square of half-width challengeMaxRadius
                                // around position.
                                Vector2 pos = RANDOM.squareVector(BattleSessionG.challengeMaxRadius) + position;
                                bool fits = true;
                                if (Vector2.Distance(center, pos) < 1000) {
                                        fits = false;
                                } else {
                                        foreach (var i in rocks) {
                                                // Rocks stay at least 350 apart.
                                                if (Vector2.Distance(pos, i) < 350) {
                                                        fits = false;
                                                        break;
                                                }
                                        }
                                }
                                if (fits) {
                                        rocks.Add(pos);
                                } else {
                                        // Only rejected candidates count toward the 100 limit.
                                        attempts++;
                                }
                        }
                        // Rocks are registered only after all positions are chosen.
                        foreach (var i in rocks) {
                                terrain.Add(session.addRandomTerrain(i));
                        }
                }

                void clumpyTerrain(BattleSessionG session) {
                        // 3 to 5 clumps by default.
                        int clumps = 3 + RANDOM.Next(3);
                        clumpyTerrain(session, clumps);
                }

                void clumpyTerrain(BattleSessionG session, int clumps) {
                        // Clump spacing is radius / (clumps + 2). Placement retries with no cap
                        // until every clump fits.
                        var dist = BattleSessionG.challengeMaxRadius / (clumps + 2);
                        // Example: 3 clumps give dist = challengeMaxRadius/5 and clump offsets of
                        // length 4/5 of the radius.
                        var clumpLocations = new List<Vector2>();
                        var chunkyDist = BattleSessionG.challengeMaxRadius - dist;
                        while (clumpLocations.Count < clumps) {
                                // Clump positions are offsets from the zone centre, and position
                                // is added when the rocks are placed.
                                var pos = RANDOM.getCircleSurfacePoint2(chunkyDist);
                                var canBePlaced = true;
                                foreach (var i in clumpLocations) {
                                        if (Vector2.Distance(i, pos) < dist) {
                                                canBePlaced = false;
                                                break;
                                        }
                                }
                                if (canBePlaced) {
                                        clumpLocations.Add(pos);
                                }
                        }
                        foreach (var i in clumpLocations) {
                                // The clear radius around this clump's spawn is 0 to dist/2, plus
                                // spacer.
                                var chunkSize = (float)(dist / 2 * RANDOM.NextDouble());
                                var spawnSpot = RANDOM.getCircleSurfacePoint2(dist);
                                // The clump's safe spawn is the zone centre plus the clump offset
                                // plus spawnSpot.
                                safeSpawns.Add(position + i + spawnSpot);
                                // 6 to 11 rocks per clump.
                                var rockAmount = 6 + RANDOM.Next(6);
                                var pos = new List<Vector2>();
                                // Example: dist 2000 and 8 rocks give a spacer of 250. The 800 cap
                                // matters only for larger clumps.
                                var spacer = Math.Min(800, dist / rockAmount);
                                // Retries with no cap until every rock fits.
                                while (pos.Count < rockAmount) {
                                        var p = RANDOM.getCircleSurfacePoint2(dist);
                                        bool fits = true;
                                        // Rocks keep clear of this clump's safe spawn by chunkSize
                                        // plus spacer.
                                        if (Vector2.Distance(p, spawnSpot) < chunkSize + spacer) {
                                                fits = false;
                                        } else {
                                                foreach (var l in pos) {
                                                        if (Vector2.Distance(l, p) < spacer) {
                                                                fits = false;
                                                                break;
                                                        }
                                                }
                                        }
                                        if (fits) {
                                                pos.Add(p);
                                        }
                                }
                                foreach (var l in pos) {
                                        // Rock offsets are relative to the clump, and the clump is
                                        // relative to the zone centre.
                                        Vector2 spot = position + i + l;
                                        terrain.Add(session.addRandomTerrain(spot));
                                }
                        }
                }

                /// <summary>
                /// Choosing the first option returns opcode 3. The dialogue is stored on the
                /// gauntlet rather than on this challenge.
                /// </summary>
                void nextStageDialogue() {
                        // The type becomes clear_enemies as soon as the prompt opens, whatever
                        // option is chosen.
                        challengeType = ChallengeType.clear_enemies;
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        option1.opcode = 3;
                        DialogueTree option2 = new DialogueTree();
                        tree.text = "Would you like to move to the next stage?";
                        tree.addOption("Yes", option1);
                        tree.addOption("Not yet", option2);
                        // Because this dialogue is not held in dialogue, closing it does not drive
                        // this challenge's stage chain and does not call generateEnemies.
                        gauntlet.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), tree);
                        SCREEN_MANAGER.dialogue = gauntlet.dialogue;
                }

                void fightDialogue() {
                        // Sets clear_enemies, so generateEnemies spawns random ships when this
                        // closes.
                        challengeType = ChallengeType.clear_enemies;
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        tree.text = "The local inertial field has gone into containment mode, we will have to defeat these guards before we can continue.";
                        tree.addOption("Fight", option1);
                        dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), tree);
                        SCREEN_MANAGER.dialogue = dialogue;
                }

                void tuningKitBonusHere() {
                        // The kit is built from the gauntlet's tier, not difficultyTier, and is
                        // kept until unlockReward drops it.
                        bonusRewardKit = new GauntletTuningKit(gauntlet.tier);
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        // The text is the kit's tooltip title followed by its description in
                        // brackets.
                        tree.text = "Lots of debris around here we could salvage. From the wreckage in this zone I think we will be able to assemble a " + bonusRewardKit.toolTip.tip + "(" + bonusRewardKit.toolTip.description + ")";
                        tree.addOption("Continue", option1);
                        dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), tree);
                        SCREEN_MANAGER.dialogue = dialogue;
                }

                /// <summary>
                /// Three choices set both the challenge type and the reward type, each through its
                /// option's action.
                /// </summary>
                void fightOrLoot() {
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        DialogueTree option2 = new DialogueTree();
                        DialogueTree option3 = new DialogueTree();
                        tree.text = "There's some wreckage here we could pick through for supplies. If I run an active scan we will probably find better loot, but we might alert the locals. Should I run a scan?";
                        tree.addOption("Scan for better loot", option1);
                        tree.addOption("lets avoid fighting for now", option2);
                        if (PLAYER.currentGame.team.hasCrew("Bard")) {
                                tree.addOption("[Bard crew option]Can you scan it...carefully?", option3);
                        }
                        // Scanning gives a fight for a tuning kit, avoiding the scan gives free
                        // goo, and the careful scan gives a free tuning kit.
                        option1.action = () => { challengeType = ChallengeType.clear_enemies; rewardType = ChallengeRewardType.tuning_kit; };
                        option2.action = () => { challengeType = ChallengeType.free_loot; rewardType = ChallengeRewardType.grey_goo; };
                        option3.action = () => { challengeType = ChallengeType.free_loot; rewardType = ChallengeRewardType.tuning_kit; };
                        dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), tree);
                        SCREEN_MANAGER.dialogue = dialogue;
                }

                void ressurectCrewCost() {
                        // Confinement and locks are lifted so the player can dock at the cloning
                        // station and also leave freely.
                        challengeType = ChallengeType.resurrect;
                        confinement = false;
                        doorsLocked = false;
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        tree.text = "We're in luck! The station here has a functional cloning vat. Dock at the station if you want to spend some grey goo on bringing back a lost crew member.";
                        tree.addOption("Noted", option1);
                        dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), tree);
                        SCREEN_MANAGER.dialogue = dialogue;
                }

                /// <summary>
                /// A revive costs 1000 goo, counted across the player's inventory and every cargo
                /// bay.
                /// </summary>
                void ressurectCrewFollowup() {
                        challengeType = ChallengeType.resurrect;
                        confinement = false;
                        doorsLocked = false;
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        int cost = 1000;
                        // Goo is counted from the avatar plus every cargo bay that has storage.
                        int goo = PLAYER.avatar.countItemOfType(InventoryItemType.grey_goo);
                        foreach (var i in gauntlet.playerShip.cosm.cargoBays) {
                                if (i.storage != null) {
                                        goo += i.storage.countItemByType(InventoryItemType.grey_goo);
                                }
                        }
                        // Example: 700 goo in total is below 1000, so only the refusal line is
                        // shown.
                        if (goo < cost) {
                                tree.text = "You need to have " + cost + " grey goo in order to bring back a crew member.";
                                tree.addOption("Darn", option1);
                        } else {
                                tree.text = "Which crew would you like to bring back for " + cost + " grey goo?";
                                // Each gauntlet crew member that matches the rule below gets its
                                // own option.
                                foreach (var i in gauntlet.crew) {
                                        // Crew that are dead or not aboard the ship can be chosen.
                                        if (i.state == CrewState.dead || !gauntlet.playerShip.cosm.crew.Values.Contains(i)) {
                                                var op = new DialogueTree();
                                                tree.addOption(i.name, op);
                                                op.text = i.name + " has entered your ship";
                                                // foreach gives each iteration its own i, so each
                                                // option's action revives the crew member it was
                                                // built for.
                                                op.action = () => {
                                                        int taken = cost;
                                                        // Goo is taken from the cargo bays first, and any
                                                        // amount still owed comes from the player's own
                                                        // inventory.
                                                        foreach (var v in gauntlet.playerShip.cosm.cargoBays) {
                                                                if (v.storage != null && taken > 0) {
                                                                        var gooHeld = v.storage.countItemByType(InventoryItemType.grey_goo);
                                                                        // Example: with bays holding 600 and 1000 goo, the
                                                                        // first is emptied and 400 is still owed, and the
                                                                        // second gives that 400. Nothing comes from the
                                                                        // avatar.
                                                                        if (gooHeld >= taken) {
                                                                                v.storage.consumeItemByType(InventoryItemType.grey_goo, taken);
                                                                                taken = 0;
                                                                        } else if (gooHeld > 0) {
                                                                                taken -= gooHeld;
                                                                                v.storage.consumeItemByType(InventoryItemType.grey_goo, gooHeld);
                                                                        }
                                                                }
                                                        }
                                                        // Any remainder is taken from the avatar's own goo.
                                                        if (taken > 0) {
                                                                PLAYER.avatar.consumeItemByType(InventoryItemType.grey_goo, taken);
                                                        }
                                                        i.state = CrewState.idle;
                                                        // A revived crew member comes back at health 255 on
                                                        // the player's team, placed at the avatar.
                                                        i.health = 255;
                                                        i.team = PLAYER.currentTeam;
                                                        i.faction = PLAYER.avatar.faction;
                                                        i.factionless = false;
                                                        i.position = PLAYER.avatar.position;
                                                        // A crew member not in the current cosm is added
                                                        // there, with a pending position at the avatar.
                                                        if (!PROCESS_REGISTER.currentCosm.crew.Values.Contains(i)) {
                                                                i.pendingPosition = PLAYER.avatar.position;
                                                                PROCESS_REGISTER.currentCosm.addCrew(i);
                                                        }
                                                        PLAYER.currentGame.team.reportStatus(i);
                                                };
                                                // Each crew entry leads on to a Done option.
                                                op.addOption("Done", option1);
                                        }
                                }
                                // Choosing Done without picking a crew member closes the menu and
                                // spends no goo.
                                tree.addOption("Done", option1);
                        }
                        // Shown through the gauntlet, like nextStageDialogue, so closing it does
                        // not run generateEnemies again and spawn another station.
                        gauntlet.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), tree);
                        SCREEN_MANAGER.dialogue = gauntlet.dialogue;
                }

                void bossDialogue() {
                        // Sets boss_battle, so generateEnemies builds the boss roster when this
                        // closes.
                        challengeType = ChallengeType.boss_battle;
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        tree.text = "Defeat the boss in order to unlock travel to the next sector.";
                        tree.addOption("Fight", option1);
                        dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), tree);
                        SCREEN_MANAGER.dialogue = dialogue;
                }

                void vaalInterceptConvo() {
                        // free_loot: the reward drops with no enemies when the chain ends.
                        challengeType = ChallengeType.free_loot;
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        DialogueTree option2 = new DialogueTree();
                        tree.text = "Sir, reporting that I caught some intruders sneaking onto the ship and dispatched them.";
                        tree.addOption("I didn't even hear them fighting...", option1);
                        option1.text = "There wasn't much fight in them sadly.";
                        option1.addOption("Oh...well thanks.", option2);
                        // Only the final option's action adds the corpses.
                        option2.action = () => {
                                if (PLAYER.currentShip != null) {
                                        // 1 to 3 corpses are queued on the player's current ship.
                                        int corpseCount = RANDOM.Next(3) + 1;
                                        for (int i = 0; i < corpseCount; i++) {
                                                PLAYER.currentShip.newCorpses.Enqueue(new Crew());
                                        }
                                }
                        };
                        dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Vaal"), tree);
                        SCREEN_MANAGER.dialogue = dialogue;
                }

                void intrudersDialogue() {
                        // The boarding fight takes place aboard the player's ship, and the zone
                        // itself drops free loot.
                        challengeType = ChallengeType.free_loot;
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        tree.text = "Intruder alert. We've been boarded!";
                        tree.addOption("Fight", option1);
                        // The intruders appear when the player picks Fight.
                        option1.action = () => {
                                if (gauntlet.playerShip != null && gauntlet.playerShip.cosm != null) {
                                        // 1 to 3 intruders share one team that treats the player's
                                        // faction as a threat.
                                        int intruderCount = RANDOM.Next(3) + 1;
                                        var team = new CrewTeam();
                                        team.threats.Add(PLAYER.avatar.faction);
                                        for (int i = 0; i < intruderCount; i++) {
                                                var crew = new Crew();
                                                crew.outfit(1);
                                                // Faction 3, the same as the zone's enemy ships.
                                                crew.faction = 3UL;
                                                crew.team = team;
                                                // Each intruder is placed at a random crew location
                                                // on the gauntlet's player ship.
                                                crew.pendingPosition = gauntlet.playerShip.cosm.randomCrewLocation();
                                                gauntlet.playerShip.cosm.addCrew(crew);
                                        }
                                }
                        };
                        dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), tree);
                        SCREEN_MANAGER.dialogue = dialogue;
                }

                void minesSpotted() {
                        // visible_mines makes generateEnemies set an 800 detect radius.
                        challengeType = ChallengeType.visible_mines;
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        tree.text = "Hey I've seen this before, this area is full of mines. Hold on, I will manually calibrate the sensors for detecting them.";
                        tree.addOption("Thanks", option1);
                        dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Bard"), tree);
                        SCREEN_MANAGER.dialogue = dialogue;
                }

                void ambushAverted() {
                        // free_loot: no ships spawn after this dialogue.
                        challengeType = ChallengeType.free_loot;
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        DialogueTree option2 = new DialogueTree();
                        DialogueTree option3 = new DialogueTree();
                        DialogueTree option4 = new DialogueTree();
                        tree.text = "Hold up...";
                        tree.addOption("What is it?", option1);
                        option1.text = "I smell an ambush.";
                        // Both replies lead to the same node.
                        option1.addOption("Oh?", option2);
                        option1.addOption("So what do we do?", option2);
                        option2.text = "Hold on...Hnnnnggggghhh....";
                        option2.addOption("...", option3);
                        option3.text = "Tada! Simply by existing I have prevented us from being ambushed! Isn't that neat? Sneaky sneaky...We can just go straight to the loot now, they won't even notice us.";
                        option3.addOption("Yay!", option4);
                        option3.addOption("Your methods are mysterious as always.", option4);
                        dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Kali"), tree);
                        SCREEN_MANAGER.dialogue = dialogue;
                }

                void spookyDialogue() {
                        // Leaves challengeType unchanged. The caller sets invisible_mines before
                        // calling it.
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        tree.text = "This area seem very quiet. It could be a trap of some kind. Better stay alert.";
                        tree.addOption("Okay", option1);
                        dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), tree);
                        SCREEN_MANAGER.dialogue = dialogue;
                }

                void aFightAwaitsDialogue() {
                        // Keeps the fight, which pays out once every enemy is dead.
                        challengeType = ChallengeType.clear_enemies;
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        tree.text = "Unfortunately it looks like a trap, we're going to have to fight our way to the loot.";
                        tree.addOption("Fight", option1);
                        dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), tree);
                        SCREEN_MANAGER.dialogue = dialogue;
                }

                void zoeyFireAverted() {
                        // No action is attached, so nothing on the ship is set alight, and the
                        // zone is still a fight.
                        challengeType = ChallengeType.clear_enemies;
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        DialogueTree option2 = new DialogueTree();
                        DialogueTree option3 = new DialogueTree();
                        DialogueTree option4 = new DialogueTree();
                        tree.text = "Looks like someone was messing with our reactor settings remotely captain.";
                        tree.addOption("To what end?", option1);
                        option1.text = "Sabotage I suspect. Could have started a real bad fire.";
                        option1.addOption("Sabotage from who?", option2);
                        option2.text = "Oh, probably those nice folk what're coming to shoot at us right now.";
                        option2.addOption("Can you fix it?", option3);
                        option3.text = "Already did, not going to be any random fires under my watch.";
                        option3.addOption("Thank you", option4);
                        option3.addOption("This is why you're my favorite", option4);
                        dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Zoey"), tree);
                        SCREEN_MANAGER.dialogue = dialogue;
                }

                void wadeFireAverted() {
                        // No action is attached here either, so only the fight follows.
                        challengeType = ChallengeType.clear_enemies;
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        DialogueTree option2 = new DialogueTree();
                        DialogueTree option3 = new DialogueTree();
                        DialogueTree option4 = new DialogueTree();
                        tree.text = "Hi, if you don't mind could you ask the ships in this area to stop broadcasting reactor configuration changes to us unless they are willing to pass them to me for approval first?";
                        tree.addOption("What did they do?", option1);
                        option1.text = "The changes they sent were very poorly configured and could have caused a serious fire. I have corrected the oversight, but in the future it would be best to catch this problem before the settings are applied.";
                        option1.addOption("So enemy ships hacked our reactor?", option2);
                        option2.text = "Enemy ships? Oh interesting. I suppose this could be perceived as a malicious attack. How clever.";
                        option2.addOption("They are trying to kill us with fire wade!", option3);
                        option3.text = "Okay, well tell me if I am needed.";
                        option3.addOption("Sure...", option4);
                        dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Wade"), tree);
                        SCREEN_MANAGER.dialogue = dialogue;
                }

                void fireDialogue() {
                        // The fight follows whichever speaker is chosen.
                        challengeType = ChallengeType.clear_enemies;
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        DialogueTree option2 = new DialogueTree();
                        // The speaker is picked in order: Marv, then Kali, then One. Each branch
                        // ends on option2, so the fire action below runs in all three.
                        if (PLAYER.currentGame.team.hasCrew("Marv")) {
                                tree.text = "Fire! Agh the ship is on fire and nobody knows why!";
                                tree.addOption("Oh no!", option1);
                                option1.text = "Also there's ships coming, we're going to have to fight them and the fire. I bet they did it, they're the ones who started this fire.";
                                option1.addOption("I'm on it", option2);
                                dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Marv"), tree);
                        } else if (PLAYER.currentGame.team.hasCrew("Kali")) {
                                tree.text = "YAAY We're on fire, the ship gonna burn!";
                                tree.addOption("Yay? no that's bad.", option1);
                                option1.text = "Boring, don't care. Also ships coming to kill us.";
                                option1.addOption("Ugh", option2);
                                dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Kali"), tree);
                        } else {
                                tree.text = "Hmm, your ship seems to have randomly burst into flames when entering this area. May have been some sort of trap here? I think you will want to put that out.";
                                tree.addOption("Okay", option1);
                                tree.addOption("Isn't it your job to know these things?", option1);
                                option1.text = "Maybe you could ask the owners of the ships here, they could know something. Oh wait, they are coming to shoot at you. Well i'm sure you will figure it out.";
                                option1.addOption("Of course", option2);
                                option1.addOption("Great, thanks", option2);
                                dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), tree);
                        }
                        // The fire starts only when the final reply is chosen.
                        option2.action = () => {
                                if (gauntlet.playerShip != null) {
                                        var violators = new List<uint>();
                                        // Lists the indices of conduit modules on the ship's
                                        // bottom layer, counting only pixels with alpha of at
                                        // least 240. One of them is set on fire.
                                        for (uint j = 0; j < gauntlet.playerShip.botD.Length; j++) {
                                                // Scans every pixel of the bottom layer array botD.
                                                Color color = gauntlet.playerShip.botD[j];
                                                if (color.A >= 240) {
                                                        // Each pixel colour is looked up as a module, and
                                                        // only conduits are kept.
                                                        Module mod = TILEBAG.getModule(color);
                                                        if (mod != null && mod.type == ModuleType.conduit) {
                                                                violators.Add(j);
                                                        }
                                                }
                                        }
                                      // A ship with no conduit pixels is left alone.
                                      if (violators.Count > 0) {
                                        // One conduit index is picked at random and passed to
                                        // igniteServer.
                                        gauntlet.playerShip.publisher.igniteServer(violators[RANDOM.Next(violators.Count)]);
                                      }
                                }
                        };
                        SCREEN_MANAGER.dialogue = dialogue;
                }

                void emmaShieldAverted() {
                        // No action is attached, so the shields stay up and only the fight
                        // follows.
                        challengeType = ChallengeType.clear_enemies;
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        DialogueTree option2 = new DialogueTree();
                        DialogueTree option3 = new DialogueTree();
                        tree.text = "Heya! You know the field thingy that holds all of our shield plasma around the ship and makes bullets go away?";
                        tree.addOption("I'm aware that it exists", option1);
                        option1.text = "Well don't be mad but...it kinda doesn't work good here!";
                        option1.addOption("That's bad, can you fix it?", option2);
                        option2.text = "Uhhh...oh I mean yeah, I actually can! I'm so stupid. I'm so sorry. I'll fix it right away!";
                        option2.addOption("Thank you", option3);
                        option2.addOption("Hey, that's great, no need to apologize", option3);
                        dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Emma"), tree);
                        SCREEN_MANAGER.dialogue = dialogue;
                }

                void shieldDisabledDialogue() {
                        challengeType = ChallengeType.clear_enemies;
                        DialogueTree tree = new DialogueTree();
                        DialogueTree option1 = new DialogueTree();
                        DialogueTree option2 = new DialogueTree();
                        DialogueTree option3 = new DialogueTree();
                        // The speaker order is Bard, Scot, Liam, then One. The Scot and Liam
                        // branches go straight to option3, and every branch ends there, so the
                        // shield action runs in each.
                        if (PLAYER.currentGame.team.hasCrew("Bard")) {
                                tree.text = "Hey uhh, like you know how usually our shields would prevent us from being shot and stuff?";
                                tree.addOption("I'm aware", option1);
                                option1.text = "So I guess they kinda...aren't doing that right now? There's like some field or something here. I don't know.";
                                option1.addOption("Great, extremely helpful", option2);
                                option2.text = "Also there are badguys coming to blow us up.";
                                option2.addOption("Noted", option3);
                                option2.addOption("We're the bad guys Bard...", option3);
                                dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Bard"), tree);
                        } else if (PLAYER.currentGame.team.hasCrew("Scot")) {
                                tree.text = "Looks like something's gone wrong with the shields and we have bogeys inbound. I guess we're doing this one on hard mode.";
                                tree.addOption("fun.", option3);
                                dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Scot"), tree);
                        } else if (PLAYER.currentGame.team.hasCrew("Liam")) {
                                tree.text = "Liam reporting. Shields have stopped regenerating and we have incoming hostiles. I'll try to keep her hull in one piece.";
                                tree.addOption("Rgr.", option3);
                                dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("Liam"), tree);
                        } else {
                                tree.text = "I've working on your performance review for this quarter and it seems that there are ships coming to kill you and your shields have been disabled. Tell me, do you know why your shields have been disabled?";
                                tree.addOption("No?", option1);
                                tree.addOption("Because I forgot to bring a crew member with expertise in running a shield generator!", option1);
                                tree.addOption("I'm not sure my ship even has shield to begin with", option1);
                                option1.text = "Hmmm. This isn't going to help your score at all.";
                                option1.addOption("Worthless robot!", option3);
                                dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), tree);
                        }
                        // Applied when the last reply is chosen, and only if the gauntlet has a
                        // player ship.
                        option3.action = () => {
                                if (gauntlet.playerShip != null) {
                                        // Shields stay disabled for a duration of 300.
                                        gauntlet.playerShip.newEffects.Enqueue(new ShieldsDisabledStatus(300));
                                }
                        };
                        SCREEN_MANAGER.dialogue = dialogue;
                }
        }

}
