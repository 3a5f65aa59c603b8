/*
 * Builds and runs one sector of a planet gauntlet: a 100000-unit square split into a 3×3 grid of
 * cells, with the player starting in one corner cell and a boss in the diagonally opposite one. A
 * new sector comes from the first constructor, which picks the corners, generates terrain from the
 * biome colour, loads its art, lays out challenges in the remaining cells and places the player. A
 * saved sector comes from the second constructor, which reads back the length-prefixed block that
 * writeData produces. Each frame, update runs physics in localUpdate and then every challenge, and
 * shutDown releases the art loaded at construction.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using IOPath = System.IO.Path;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class BattleSessionG : BattleSession
    {
        /// <summary>
        /// Side of the square sector in world units; the map spans -50000 to 50000 on each axis,
        /// which is why ships are clamped to sectorHalfWidth.
        /// </summary>
        public static float sectorWidth = 100000;
        public static float sectorHalfWidth = sectorWidth / 2;
        public static float sectorQuarterWidth = sectorWidth / 4;
        /// <summary>
        /// Works out to 25000 / 2 * 0.8 = 10000, which is 40% of the 25000 spacing between
        /// neighbouring cell centres.
        /// </summary>
        public static float challengeMaxRadius = BattleSessionG.sectorQuarterWidth/2 * 0.8f;
        /// <summary>
        /// Centres of the 3×3 cells, row by row from the -Y edge: index 0 is (-25000,-25000), 4 is
        /// the origin and 8 is (25000,25000). Corners are 0, 2, 6 and 8; the start and boss indices
        /// refer into this array.
        /// </summary>
        static Vector2[] sectorCenters = new Vector2[]
        {
            new Vector2(-BattleSessionG.sectorQuarterWidth,-BattleSessionG.sectorQuarterWidth),
            new Vector2(0f,-BattleSessionG.sectorQuarterWidth),
            new Vector2(BattleSessionG.sectorQuarterWidth,-BattleSessionG.sectorQuarterWidth),
            new Vector2(-BattleSessionG.sectorQuarterWidth,0f),
            new Vector2(0f,0f),
            new Vector2(BattleSessionG.sectorQuarterWidth,0f),
            new Vector2(-BattleSessionG.sectorQuarterWidth,BattleSessionG.sectorQuarterWidth),
            new Vector2(0f,BattleSessionG.sectorQuarterWidth),
            new Vector2(BattleSessionG.sectorQuarterWidth,BattleSessionG.sectorQuarterWidth),
            
        };
        /// <summary>
        /// Above 1 this enables artillery challenges, and above 2 the optional shop or repair cell,
        /// during generation.
        /// </summary>
        int difficultyTier;
        /// <summary>
        /// Biome colour from the planet grid; R, G and B are saved, while A is only passed to the
        /// terrain generator at creation and is not written.
        /// </summary>
        Color biome;
        public Vector2 playerStart = Vector2.Zero;
        /// <summary>
        /// Index into sectorCenters of the corner where the player enters; bossIndex is always the
        /// diagonally opposite corner.
        /// </summary>
        int playerStartIndex;

        int bossIndex;
        /// <summary>
        /// Terrain batches (art source, texture index and placed items), generated or loaded, saved
        /// by write and extended by addRandomTerrain.
        /// </summary>
        WaywardExtensions.SectorTerrainList terrainList;
        public List<GauntletChallengeRev2> challenges;
        public PlanetGauntlet gauntlet;
        /// <summary>
        /// Creates a fresh sector. Corners are picked before procedurallyGenerate excludes them
        /// from the free cells, the sector art is loaded before challenge generation runs, and the
        /// ship is placed only once terrain, challenges and clouds are built.
        /// </summary>
        public BattleSessionG(PlanetGauntlet gaunt, int tier, Color gridValue, Point g, Ship player)
        {
            width = sectorWidth;
            icons = new List<WaywardExtensions.POEIcon>();
            gauntlet = gaunt;
            grid = g;
            difficultyTier = tier;
            biome = gridValue;
            PLAYER.currentWorld.applySessionLight(this);
            // Four outcomes, each a diagonal pair; for example 1 gives start 2 at (25000,-25000)
            // and boss 6 at (-25000,25000), so the player always has to cross the grid.
            int rand = RANDOM.Next(4);
            switch (rand)
            {
                case 0:
                    playerStartIndex = 0;
                    bossIndex = 8;
                break;
                case 1:
                  playerStartIndex = 2;
                  bossIndex = 6; 
                break;
                case 2:
                     playerStartIndex = 6;
                  bossIndex = 2; 
                break;
                case 3:
                     playerStartIndex = 8;
                  bossIndex = 0; 
                break;
            }
            // The generator is chosen by biome colour; the alpha channel, a random float and the
            // grid coordinates parameterise the layout, and terrainBatches becomes the number of
            // texture batches.
            WaywardExtensions.TerrainGenerator gen = BACKDROP.getGenerator(gridValue);
            terrainList = gen.generate(gridValue.A, (float)RANDOM.NextDouble(), grid.X, grid.Y);
            terrainBatches = terrainList.textureIndex.Length;

            // Loads art for each distinct source so textures exist before terrain is built;
            // shutDown releases the same set.
            foreach (string s in terrainList.uniqueSources)
            {
                if (s != null && BACKDROP.sectorArt.ContainsKey(s))
                {
                    BACKDROP.sectorArt[s].load();
                }
            }

            procedurallyGenerate();
            buildCloudGeometry();

            placePlayerShip(player);
        }
        /// <summary>
        /// Restores a sector saved by writeData. The block is prefixed with its Int64 length and
        /// exactly that many bytes are copied into a private stream, so the outer reader ends right
        /// after this block whatever the inner parsing reads. No procedural generation runs:
        /// terrain, challenges and icons all come from the saved data, and the ship is added where
        /// it already is rather than moved to a start corner.
        /// </summary>
        public BattleSessionG(PlanetGauntlet gaunt, BinaryReader r1, Ship player)
        {
            width = sectorWidth;
            icons = new List<WaywardExtensions.POEIcon>();
            gauntlet = gaunt;
            long len = r1.ReadInt64();
            MemoryStream s = new MemoryStream();
            BinaryWriter w = new BinaryWriter(s);
            for (long i = 0; i < len; i++)
            {
                w.Write(r1.ReadByte());
            }
            s.Position = 0;
            BinaryReader r = new BinaryReader(s);
            // Fields are read in the exact order write produces them; a change to one side must be
            // mirrored on the other.
            difficultyTier = r.ReadInt32();
            grid = new Point(r.ReadInt32(), r.ReadInt32());
            // Only R, G and B were saved, so the generator's alpha value is not restored here.
            biome = new Color(r.ReadByte(), r.ReadByte(), r.ReadByte());
            terrainList = new WaywardExtensions.SectorTerrainList(r);
            terrainBatches = terrainList.textureIndex.Length;

            foreach (string fileName in terrainList.uniqueSources)
            {
                if (fileName != null && BACKDROP.sectorArt.ContainsKey(fileName))
                {
                    BACKDROP.sectorArt[fileName].load();
                }
            }


            // Rebuilds the rocks batch by batch: the batch's art source and texture index select
            // the diffuse map, the optional normal, specular and emissive maps, the collision
            // mask, radius, diggability and chunks, and every saved item of the batch becomes one
            // SpaceTerrain with its saved position and rotation, tagged with batch index i.
            for (int i = 0; i < terrainList.textureIndex.Length; i++)
            {
                var source = BACKDROP.sectorArt[terrainList.textureSources[i]];
                Texture2D diffuse = null, normal = null, specular = null, emissive = null;
                diffuse = source.assetDifs[terrainList.textureIndex[i]];
                if(source.assetBumps != null)
                    normal = source.assetBumps[terrainList.textureIndex[i]];
                if(source.assetSpecs != null)
                    specular = source.assetSpecs[terrainList.textureIndex[i]];
                if(source.assetEmits != null)
                emissive = source.assetEmits[terrainList.textureIndex[i]];
                bool[] collisionBool = source.assetCollides[terrainList.textureIndex[i]];
                 float collisionRadius = source.assetRadius[terrainList.textureIndex[i]];
                 bool assetCanDig = source.assetDiggable[terrainList.textureIndex[i]];
                 WaywardExtensions.TerrainChunk[] assetChunkList = source.assetChunks[terrainList.textureIndex[i]];

                foreach (WaywardExtensions.TerrainItemTeplate t in terrainList.items[i])
                {
                    terrain.Add(new SpaceTerrain(source.diffNames[terrainList.textureIndex[i]], diffuse, normal, specular,emissive, collisionBool, t.position, t.rotation,
                        collisionRadius, assetCanDig, assetChunkList, i));
                }
            }
            // Each challenge reads its own state from the same stream, in saved order.
            challenges = new List<GauntletChallengeRev2>();
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                challenges.Add(new GauntletChallengeRev2(gauntlet, r, this));
            }
            // Icon visuals come from BACKDROP.interestIcons by flag; an unknown flag falls back to
            // a default icon, and in both cases flag, position and seen are then set from the
            // save.
            int iconCount = r.ReadInt32();
            icons = new List<WaywardExtensions.POEIcon>(iconCount);
            for (int i = 0; i < iconCount; i++)
            {
                WaywardExtensions.POEIcon icon;
                string flag = r.ReadString();
                Vector2 iconPosition = new Vector2(r.ReadSingle(), r.ReadSingle());
                bool seen = r.ReadBoolean();
                if (BACKDROP.interestIcons.ContainsKey(flag))
                {
                    icon = BACKDROP.interestIcons[flag];
                }
                else
                {
                    icon = default(WaywardExtensions.POEIcon);
                }
                icon.flag = flag;
                icon.position = iconPosition;
                icon.seen = seen;
                icons.Add(icon);
            }
            // Lighting and cloud geometry are rebuilt rather than saved.
            PLAYER.currentWorld.applySessionLight(this);
            buildCloudGeometry();
            addLocalShip(player, SessionEntry.flyin);

        }

        /// <summary>
        /// Serialises the sector in the layout the loading constructor reads: tier, grid X and Y,
        /// biome R, G and B, the terrain list, the challenge count then each challenge, and the
        /// icon count then each icon's flag string, X, Y and seen flag.
        /// </summary>
        void write(BinaryWriter w)
        {
            w.Write(difficultyTier);
            w.Write(grid.X);
            w.Write(grid.Y);
            w.Write(biome.R);
            w.Write(biome.G);
            w.Write(biome.B);
            terrainList.writeData(w);
            w.Write(challenges.Count);
            foreach (var c in challenges)
            {
                c.writeData(w);
            }
            w.Write(icons.Count);
            foreach (WaywardExtensions.POEIcon b in icons)
            {
                WaywardExtensions.POEIcon icon = b;
                w.Write(icon.flag); //icon file name
                w.Write(icon.position.X);
                w.Write(icon.position.Y);
                w.Write(icon.seen);
            }
        }

        /// <summary>
        /// Writes the body into a memory stream first so its length is known, then emits that
        /// length as an Int64 followed by the bytes copied one at a time; the loading constructor
        /// relies on this prefix to read exactly one block.
        /// </summary>
        public void writeData(BinaryWriter w0)
        {
            MemoryStream s = new MemoryStream();
            BinaryWriter w = new BinaryWriter(s);

            write(w);

            s.Position = 0;
            w0.Write(s.Length);

            BinaryReader r = new BinaryReader(s);

            for (long i = 0; i < s.Length; i++)
            {
                w0.Write(r.ReadByte());
            }
        }
        /// <summary>
        /// Puts the ship at the start corner facing the origin, with no spin or drift. Example:
        /// start index 0 gives position (-25000,-25000); the negated position (25000,25000) points
        /// at the centre cell, and VectorToAngle turns that into the heading.
        /// </summary>
        public void placePlayerShip(Ship ship)
        {
            ship.position = BattleSessionG.sectorCenters[playerStartIndex];
            ship.rotationAngle = SCREEN_MANAGER.VectorToAngle(-ship.position);
            ship.rotationVelocity = 0;
            ship.velocity = Vector2.Zero;
            addLocalShip(ship, SessionEntry.flyin);
        }

        /// <summary>
        /// Releases the art for each unique source, matching the load calls made when the session
        /// was created or restored, and then runs the base shutdown.
        /// </summary>
        public override void shutDown()
        {
            foreach (string s in terrainList.uniqueSources)
            {
                if (s != null && BACKDROP.sectorArt.ContainsKey(s))
                {
                    BACKDROP.sectorArt[s].release();
                }
            }
            base.shutDown();
        }

        /// <summary>
        /// Lays out the challenges over the cells. The 7 cells other than start and boss are
        /// shuffled, and each optional challenge takes the first remaining one, so no cell holds
        /// two. At most 2 artillery plus 5 combat cells are taken, exactly 7, so First() never runs
        /// on an empty list; a shop or repair cell can only appear if something is left, e.g. with
        /// 0 artillery and 4 combat, 3 cells remain.
        /// </summary>
        void procedurallyGenerate()
        {
            var indexes = new List<int>();
            for (int i = 0; i < 9; i++)
            {
                if (i != playerStartIndex && i != bossIndex)
                {
                    indexes.Add(i);
                }
            }


            RANDOM.shuffle<int>(ref indexes);

            bool sidequestAvailable = false;

            foreach (Crew c in gauntlet.crew)
            {
                if (c.state == CrewState.dead)
                {
                    sidequestAvailable = true;
                    break;
                }
            }

            if (sidequestAvailable && RANDOM.chance(0.6))
            {
                sidequestAvailable = false;
            }

            challenges = new List<GauntletChallengeRev2>();


            // The spawn challenge sits on the player's start cell with no reward and no queued
            // stages.
            GauntletChallengeRev2 spawn = new GauntletChallengeRev2(gauntlet, difficultyTier, sectorCenters[playerStartIndex], ChallengeType.initialSpawn, ChallengeRewardType.none, "spawn");

            challenges.Add(spawn);

            // Boss cell: its queue holds entry, dialogue, the artillery check, the boss spawn and
            // fight, then the reward drop, beacon, a wait and the offer of the next stage; the
            // effects lock the player in and disable boost.
            GauntletChallengeRev2 boss = new GauntletChallengeRev2(gauntlet, difficultyTier, sectorCenters[bossIndex], ChallengeType.boss_battle, ChallengeRewardType.boss_rewards, "sector reward");
            boss.stages.Enqueue(GauntletChallengeStage.awaiting_entry);
            boss.stages.Enqueue(GauntletChallengeStage.boss_dialogue);
            boss.stages.Enqueue(GauntletChallengeStage.check_artillery);
            boss.stages.Enqueue(GauntletChallengeStage.spawn_boss);
            boss.stages.Enqueue(GauntletChallengeStage.boss_battle);
            boss.effects.Add(GauntletZoneEffect.locked_in);
            boss.effects.Add(GauntletZoneEffect.no_boost);
            boss.stages.Enqueue(GauntletChallengeStage.drop_reward);
            boss.stages.Enqueue(GauntletChallengeStage.displaying_reward_beacon);
            boss.stages.Enqueue(GauntletChallengeStage.waiting_4_seconds);
            boss.stages.Enqueue(GauntletChallengeStage.offer_next_stage);
            boss.stages.Enqueue(GauntletChallengeStage.next_stage_dialogue);
            challenges.Add(boss);

            

            if (difficultyTier > 1)
            {

                // Next(3) gives 0, 1 or 2 artillery cells, only above tier 1; their queue begins
                // with spawn_artillery, ahead of awaiting_entry.
                int numArtilleryChallenges = RANDOM.Next(3);
                for (int i = 0; i < numArtilleryChallenges; i++)
                {
                    //place one on a random section
                    int value = indexes.First();
                    indexes.Remove(value);
                    var challenge = new GauntletChallengeRev2(gauntlet, difficultyTier, sectorCenters[value], ChallengeType.artillery_lock, ChallengeRewardType.tuning_kit, "Loot " + value);

                    challenge.stages.Enqueue(GauntletChallengeStage.spawn_artillery);
                    challenge.stages.Enqueue(GauntletChallengeStage.awaiting_entry);
                    challenge.stages.Enqueue(GauntletChallengeStage.spawn_enemies);
                    challenge.stages.Enqueue(GauntletChallengeStage.fighting_enemies);
                    challenge.effects.Add(GauntletZoneEffect.locked_in);
                    challenge.effects.Add(GauntletZoneEffect.no_boost);
                    challenge.stages.Enqueue(GauntletChallengeStage.drop_reward);
                    challenge.stages.Enqueue(GauntletChallengeStage.displaying_reward_beacon);
                    challenge.stages.Enqueue(GauntletChallengeStage.completed_icon);
                    challenges.Add(challenge);
                }
            }

            // 4 or 5 combat cells; no challenge type or reward type is passed to this constructor.
            int numCombatNodes = RANDOM.Next(2) + 4;
            for (int i = 0; i < numCombatNodes; i++)
            {

                int value = indexes.First();
                indexes.Remove(value);
                var challenge = new GauntletChallengeRev2(gauntlet, difficultyTier, sectorCenters[value], "Loot " + value);
                challenge.stages.Enqueue(GauntletChallengeStage.awaiting_entry);
                challenge.stages.Enqueue(GauntletChallengeStage.hazard_dialogue);
                challenge.stages.Enqueue(GauntletChallengeStage.check_artillery);
                challenge.stages.Enqueue(GauntletChallengeStage.spawn_enemies);
                challenge.stages.Enqueue(GauntletChallengeStage.fighting_enemies);
                challenge.effects.Add(GauntletZoneEffect.locked_in);
                challenge.effects.Add(GauntletZoneEffect.no_boost);
                challenge.stages.Enqueue(GauntletChallengeStage.drop_reward);
                challenge.stages.Enqueue(GauntletChallengeStage.displaying_reward_beacon);
                challenge.stages.Enqueue(GauntletChallengeStage.completed_icon);
                challenges.Add(challenge);
            }

            // Above tier 2 and with a cell still free, Next(3) gives 0 for nothing, 1 for a shop
            // and 2 for a repair cell; both set the reward type to none.
            if (indexes.Count > 0 && difficultyTier > 2)
            {

                int extraChallenges = RANDOM.Next(3);
                switch (extraChallenges)
                {
                    case 1:
                        int value = indexes.First();
                        indexes.Remove(value);
                        GauntletChallengeRev2 challenge = new GauntletChallengeRev2(gauntlet, difficultyTier, sectorCenters[value], "Loot " + value);
                        challenge.challengeType = ChallengeType.shop;
                        challenge.rewardType = ChallengeRewardType.none;
                        challenge.stages.Enqueue(GauntletChallengeStage.setup_shop);
                        challenges.Add(challenge);
                        break;
                    case 2:
                        value = indexes.First();
                        indexes.Remove(value);
                        challenge = new GauntletChallengeRev2(gauntlet, difficultyTier, sectorCenters[value], "Loot " + value);
                        challenge.challengeType = ChallengeType.repair;
                        challenge.rewardType = ChallengeRewardType.none;
                        challenge.stages.Enqueue(GauntletChallengeStage.setup_repair);
                        challenge.stages.Enqueue(GauntletChallengeStage.repair_visitors);
                        challenges.Add(challenge);
                        break;
                }
            }
            
            // grey_goo rewards are rerolled with Next(5): 0 gives tuning_kit, 1 consumables and 2
            // junk, while 3 and 4 keep grey_goo. Every challenge then generates its content
            // against this session.
            foreach (GauntletChallengeRev2 g in challenges)
            {
                if (g.rewardType == ChallengeRewardType.grey_goo)
                {
                    int rando = RANDOM.Next(5);
                    switch (rando)
                    {
                        case 0:
                            g.rewardType = ChallengeRewardType.tuning_kit;
                            break;
                        case 1:
                            g.rewardType = ChallengeRewardType.consumables;
                            break;
                        case 2:
                            g.rewardType = ChallengeRewardType.junk;
                            break;
                    }
                }
                g.generate(this);
            }
            // The session's points and values of interest are copied into the terrain list only
            // after all challenges have generated.
            terrainList.interestPoints = pointsOfInterest;
            terrainList.interestValues = valuesOfInterest;
        }

         /// <summary>
         /// Stops session physics in update and pauses PROCESS_REGISTER; challenges keep updating
         /// while paused.
         /// </summary>
         public override void pause()
        {
            paused = true;

            PROCESS_REGISTER.pause();

        }

        public override void unpause()
        {
            paused = false;
            PROCESS_REGISTER.start();
        }

         /// <summary>
         /// Releases art for the sources in terrainInfo when terrain is set, returns the id of
         /// every ship, station and shard to the world's returnedIDs queue, then runs the base
         /// shutdown.
         /// </summary>
         public void shutdown()
        {
            if (terrain != null)
            {
                foreach (string s in terrainInfo.uniqueSources)
                {
                    if (s != null && BACKDROP.sectorArt.ContainsKey(s))
                    {
                        BACKDROP.sectorArt[s].release();
                    }
                }
            }
            foreach (Ship s in allShips.Values)
            {
                PLAYER.currentWorld.returnedIDs.Enqueue(s.id);
            }
            foreach (Station st in stations)
            {
                PLAYER.currentWorld.returnedIDs.Enqueue(st.id);
            }
            foreach (Shard sh in shards)
            {
                PLAYER.currentWorld.returnedIDs.Enqueue(sh.id);
            }
            base.shutDown();
        }

        /// <summary>
        /// While unpaused, runs local physics, collisions, cloud interactions and docking in that
        /// order. Challenges are updated even when paused; outside general debugging, an exception
        /// from one challenge is logged and the loop goes on to the next, while with debugging on
        /// it propagates.
        /// </summary>
        public override void update(float elapsed)
        {
            if (!paused)
            {

                localUpdate(elapsed);
                checkCollisions(elapsed);
                doCloudInteractions();
                checkDocking(elapsed);
            }
            foreach (GauntletChallengeRev2 c in challenges)
            {
                if (CONFIG.generalDebugging)
                {
                    c.update(elapsed, this);
                }
                else
                {
                    try
                    {
                        c.update(elapsed, this);
                    }
                    catch (Exception e)
                    {
                        Game1.logException(e, "error when updating a room in the gauntlet");
                    }
                }
            }
            base.update(elapsed);
        }
        /// <summary>
        /// Per-frame simulation of shards, cargo, stations, corpses, interdiction, ships and
        /// animations. Several lists drop at most one finished item per frame: removing inside a
        /// foreach invalidates its enumerator, so each removal is followed by break and the rest
        /// wait for later frames.
        /// </summary>
        public void localUpdate(float elapsed)
        {
            foreach (Shard s in shards)
            {
                s.update(elapsed);
            }
            foreach (Shard s in shards)
            {
                if (s.fadeOut == 0)
                {
                    shards.Remove(s);
                    break;
                }
            }
            // Above 1000 shards the insignificant ones are removed at once; if more than 500
            // survive, Shard.sigsize is raised by one, and this repeats on later frames while the
            // count stays above 1000.
            if (shards.Count > 1000)//remove insignificant shards forcibly if their numbers are out of control
            {
                shards.RemoveAll(BattleSession.isInsignificant);
                if (shards.Count > 500)
                {
                    Shard.sigsize++;
                }

            }
            // A pod whose update returns true is removed, only one per frame.
            foreach (CargoPod c in cargo)
            {
                if (c.update(elapsed))
                {
                    cargo.Remove(c);
                    break;
                }

            }
            // For each station other than the player's ship and the home base, the first docked
            // ship of the dead-ship faction that is not the team's owned ship is undocked, pushed
            // outward at 100 units along the station-to-ship direction and given a spin in [-1.5,
            // 1.5); nothing is ejected when there is no current team.
            foreach (Station s in stations)
            {
                s.mandatoryUpdate(elapsed, this);
                if (s != PLAYER.currentShip)
                {
                    if (PLAYER.currentGame == null || s.id != PLAYER.currentGame.homeBaseId)
                    {
                        if (s.docked.Count > 0)
                        {
                            foreach (Ship sh in s.docked)
                            {
                                if (sh.faction == CONFIG.deadShipFaction)
                                {
                                    if (PLAYER.currentTeam != null)
                                    {
                                        if (sh.id != PLAYER.currentTeam.ownedShip)
                                        {
                                            sh.performUndock(this);
                                            // Equal positions would make the direction a zero
                                            // vector, and normalising that yields NaN.
                                            if (s.position != sh.position)
                                            {
                                                sh.velocity += Vector2.Normalize(sh.position - s.position) * 100;
                                                sh.rotationVelocity += (float)RANDOM.NextDouble() * 3 - 1.5f;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // New corpses arrive through a queue and are added only if not already tracked, so
            // duplicates are ignored.
            Crew c2;
            while (newcorpses.TryDequeue(out c2))
            {
                if (!corpses.Contains(c2))
                    corpses.Add(c2);
            }
            foreach (Crew c in corpses)
            {
                c.updateExternal(elapsed);
            }
            // The first corpse found dead is removed; a non-player one leaves a biomass cargo pod
            // at its position.
            foreach (Crew c in corpses)
            {
                if (c.state == CrewState.dead)
                {
                    if (!c.isPlayer)
                    {
                        CargoPod cargo1 = new CargoPod(new InventoryItem(InventoryItemType.biomass), c.position);
                        cargo.Add(cargo1);
                    }
                    corpses.Remove(c);
                    break;
                }
            }

            // Interdictors are Vector3 with X and Y as centre and Z as radius. Only one bubble is
            // checked per frame, stepping round-robin: with 3 interdictors the stepper goes 1, 2,
            // 0, 1 and so on, resetting to 0 once it reaches the count.
            interdictStepper++;

            //check for interdicting bubbles
            Vector2 singInterLoc = Vector2.Zero;
            float singInterRad = 0;

            if (interdictStepper >= interdictors.Count)
            {
                interdictStepper = 0;
            }
            if (interdictors.Count > 0)
            {
                singInterLoc = new Vector2(interdictors[interdictStepper].X, interdictors[interdictStepper].Y);
                singInterRad = interdictors[interdictStepper].Z;
                // Every 3 seconds of accumulated time a particle is emitted at every interdictor,
                // sized from its radius.
                interdictTimer += elapsed;
                if (interdictTimer >= 3)
                {
                    interdictTimer = 0;
                    foreach (Vector3 v in interdictors)
                    {
                        PARTICLE.systems[10].addParticle(new Vector3(v.X, v.Y, 0), 0.38f, 0.3f, 0, 4f * v.Z, 1.0f, 4, 4);
                    }
                }
            }

            foreach (Ship sh in allShips.Values)
            {
                 sh.mandatoryUpdate(elapsed, this);
                // Terrain collisions are resolved only for ships below boost stage 3; rocks is a
                // reused buffer filled with the terrain items overlapping the ship's box.
                if (sh.boostStage < 3)
                {
                    terrain.GetItems(sh.bBox, ref rocks);
                    foreach (SpaceTerrain t in rocks)
                    {
                        t.doCollision(sh);
                    }
                }
                // A ship inside the bubble picked this frame has its boost ended.
                if (interdictors.Count > 0)
                {
                    if (Vector2.Distance(singInterLoc, sh.position) < singInterRad)
                    {
                        sh.endBoost();
                    }
                }
                // Ships flagged for removal are collected and despawned after the loop over
                // allShips finishes; the others are clamped into the square from -50000 to 50000
                // on each axis.
                if (sh.removeThis)
                {
                    sessionGarbage.Add(sh);
                }
                else
                {
                    //map confinment
                    if (sh.position.X > sectorHalfWidth)
                    {
                        sh.position.X = sectorHalfWidth;
                    }
                    if (sh.position.Y > sectorHalfWidth)
                    {
                        sh.position.Y = sectorHalfWidth;
                    }
                    if (sh.position.X < -sectorHalfWidth)
                    {
                        sh.position.X = -sectorHalfWidth;
                    }
                    if (sh.position.Y < -sectorHalfWidth)
                    {
                        sh.position.Y = -sectorHalfWidth;
                    }
                }
            }

            foreach (Ship s in sessionGarbage)
            {
                despawnShip(s);
            }
            sessionGarbage.Clear();
            ai.stepAI(elapsed);

            //check for new ships and other spawnables;
            while (shardsCreated.Count > 0)
            {
                // Ships queued in shardsCreated are registered by id, replacing any entry with the
                // same id.
                Ship newShip = shardsCreated.Dequeue();
                allShips[newShip.id] = newShip;
            }

            while (newAnims.Count > 0)
            {
                animations.Add(newAnims.Dequeue());
            }
            // Animations that turn invisible are gathered into particleTrash and removed after the
            // loop, and the trash list is then emptied for the next frame.
            foreach (Animation a in animations)
            {

                a.step(elapsed, this);
                if (!a.visible)
                {
                    particleTrash.Add(a);
                }
            }

            foreach (Animation s in particleTrash)
            {
                animations.Remove(s);
            }
            particleTrash.Clear(); 
        }

        /// <summary>
        /// Adds a rock at the given position with a random rotation, using a randomly chosen
        /// terrain batch; the local named sector is a batch index, not a map cell. The rock is also
        /// recorded in terrainList under that batch with addItem, so write saves it and the loading
        /// constructor rebuilds it. Returns null when no terrain list exists.
        /// </summary>
        public override SpaceTerrain addRandomTerrain(Vector2 position)
        {
            float rotation = RANDOM.randomRotation();
            if (terrainList != null)
            {
       
                    int sector = RANDOM.Next(terrainList.textureIndex.Length);

                    var source = BACKDROP.sectorArt[terrainList.textureSources[sector]];
                    Texture2D diffuse = null, normal = null, specular = null, emissive = null;
                    diffuse = source.assetDifs[terrainList.textureIndex[sector]];
                    if (source.assetBumps != null)
                        normal = source.assetBumps[terrainList.textureIndex[sector]];
                    if (source.assetSpecs != null)
                        specular = source.assetSpecs[terrainList.textureIndex[sector]];
                    if (source.assetEmits != null)
                        emissive = source.assetEmits[terrainList.textureIndex[sector]];
                    bool[] collisionBool = source.assetCollides[terrainList.textureIndex[sector]];
                    float collisionRadius = source.assetRadius[terrainList.textureIndex[sector]];
                    bool assetCanDig = source.assetDiggable[terrainList.textureIndex[sector]];
                    WaywardExtensions.TerrainChunk[] assetChunkList = source.assetChunks[terrainList.textureIndex[sector]];

                    SpaceTerrain toReturn = new SpaceTerrain(terrainList.textureSources[sector], diffuse, normal, specular, emissive, collisionBool, position, rotation,
                        collisionRadius, assetCanDig, assetChunkList, sector);
                    terrain.Add(toReturn);
                    terrainList.addItem(sector, new WaywardExtensions.TerrainItemTeplate(toReturn.position.X, toReturn.position.Y, rotation));
                    return toReturn;
                
            }
            return null;
        }
    }
}
