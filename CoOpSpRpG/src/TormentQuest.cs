/*
 * Runs a quest that first scatters actors crewed by a single "Omen" crew member over grid points
 * read from a data file. When any crew named "Omen" dies, it spawns a hostile ship near the
 * player, and while that ship lives it cancels boost for ships near the player's position at that
 * moment. When the ship turns up dead, it drops loot pods around the wreck. test drives the
 * per-call work, crewDied starts the encounter, and both share the spawn flags, the ship reference
 * and its saved ID. The reader constructor must read fields in the same order writeData writes
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using WaywardExtensions;

namespace CoOpSpRpG
{
    public class TormentQuest : TriggerEvent
    {
        /// <summary>
        /// Set once the Omen actors are scattered, so test does that only once per save where this
        /// is still false.
        /// </summary>
        private bool omenSpawned;
        /// <summary>
        /// True from the spawn in crewDied until checkTorment sees the ship dead; while true,
        /// further Omen deaths spawn nothing.
        /// </summary>
        private bool tormentSpawned;
        /// <summary>
        /// Saved ID of the spawned ship, used to find it again in the session's ship table; 0 means
        /// no ship to look for.
        /// </summary>
        private ulong tormentID;
        /// <summary>
        /// Live reference, dropped to null when the ship leaves the player's grid or dies, and
        /// rebuilt from tormentID.
        /// </summary>
        private Ship torment;
        /// <summary>
        /// Seconds toward the next interdiction pulse; it is not saved, so after loading it starts
        /// again from zero.
        /// </summary>
        private float emitTimer;
        private bool interdicting;
        private Vector2 interdictionSpot;
        private int crewDeaths;

        public TormentQuest()
        {
            name = "torment";

            // Hooks crewDied to every crew death; clearEventSubscriptions removes the same
            // handler.
            EVENTS.crewDied += new CrewDied(crewDied);
        }

        public TormentQuest(BinaryReader r)
        {
            name = "torment";
            omenSpawned = r.ReadBoolean();
            tormentSpawned = r.ReadBoolean();
            tormentID = r.ReadUInt64();
            interdicting = r.ReadBoolean();
            interdictionSpot = new Vector2(r.ReadSingle(), r.ReadSingle());
            // Reads and discards the last boolean so the reader stays aligned with the final false
            // that writeData writes.
            r.ReadBoolean();

            EVENTS.crewDied += new CrewDied(crewDied);
        }

        /// <summary>
        /// Writes two booleans, the 64-bit ship ID, a boolean, two floats and a trailing false. The
        /// ship reference and emitTimer are not written, and the ship is found again from
        /// tormentID.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            w.Write(omenSpawned);
            w.Write(tormentSpawned);
            w.Write(tormentID);
            w.Write(interdicting);
            w.Write(interdictionSpot.X);
            w.Write(interdictionSpot.Y);
            w.Write(false);
        }

        public override void clearEventSubscriptions()
        {
            // Without this, crewDied would keep being called after the quest is cleared.
            EVENTS.crewDied -= crewDied;
        }

        public void crewDied(Crew c)
        {
            // Only an Omen death starts the encounter, only when no ship is active, and only when
            // the player has a ship to spawn near.
            if (c.name == "Omen" && !tormentSpawned && PLAYER.currentShip != null)
            {
                // Picks a random offset from RANDOM.getCirclePoint2(10000). If either coordinate
                // lands beyond 100000 in absolute value, it retries with 6000 until both fit. For
                // example, a player at (95000, 0) with offset (10000, 0) gives X = 105000, so it
                // retries.
                Vector2 spot = PLAYER.currentShip.position + RANDOM.getCirclePoint2(10000);
                while (Math.Abs(spot.X)>100000 || Math.Abs(spot.Y)>100000)
                {
                    spot = PLAYER.currentShip.position + RANDOM.getCirclePoint2(6000);
                }

                tormentSpawned = true;
                interdicting = true;
                // The interdiction centre is fixed at the player's position now; it does not
                // follow the player afterwards.
                interdictionSpot = PLAYER.currentShip.position;
                crewDeaths = 0;

                CosmMetaData meta = new CosmMetaData();
                // All six crew share this team, which targets the player's ship with a kill goal;
                // ownedShip is filled in once the ship has its ID.
                CrewTeam team = new CrewTeam();
                team.threats.Add(2ul);
                team.focus = PLAYER.currentShip.id;
                team.goalType = ConsoleGoalType.kill_target;

                // The six crew are built the same way except for the gun: the first three get
                // Gun(19, force_special) and the last three get Gun(21, force_shotgun).
                Crew cr = new Crew();
                cr.team = team;
                cr.faction = 13;
                cr.heldArmor = new CrewArmor(25, ArmorSpawnFlags.no_oxygen | ArmorSpawnFlags.force_heavy);
                cr.heldItem = new Gun(19,GunSpawnFlags.force_special);
                cr.heldUtility = new NanoAura(0,12);
                cr.setPersonality(1, 1);
                meta.addCrew(cr);

                cr = new Crew();
                cr.team = team;
                cr.faction = 13;
                cr.heldArmor = new CrewArmor(25, ArmorSpawnFlags.no_oxygen | ArmorSpawnFlags.force_heavy);
                cr.heldItem = new Gun(19, GunSpawnFlags.force_special);
                cr.heldUtility = new NanoAura(0, 12);
                cr.setPersonality(1, 1);
                meta.addCrew(cr);

                cr = new Crew();
                cr.team = team;
                cr.faction = 13;
                cr.heldArmor = new CrewArmor(25, ArmorSpawnFlags.no_oxygen | ArmorSpawnFlags.force_heavy);
                cr.heldItem = new Gun(19, GunSpawnFlags.force_special);
                cr.heldUtility = new NanoAura(0, 12);
                cr.setPersonality(1, 1);
                meta.addCrew(cr);

                cr = new Crew();
                cr.team = team;
                cr.faction = 13;
                cr.heldArmor = new CrewArmor(25, ArmorSpawnFlags.no_oxygen | ArmorSpawnFlags.force_heavy);
                cr.heldItem = new Gun(21, GunSpawnFlags.force_shotgun);
                cr.heldUtility = new NanoAura(0, 12);
                cr.setPersonality(1, 1);
                meta.addCrew(cr);

                cr = new Crew();
                cr.team = team;
                cr.faction = 13;
                cr.heldArmor = new CrewArmor(25, ArmorSpawnFlags.no_oxygen | ArmorSpawnFlags.force_heavy);
                cr.heldItem = new Gun(21, GunSpawnFlags.force_shotgun);
                cr.heldUtility = new NanoAura(0, 12);
                cr.setPersonality(1, 1);
                meta.addCrew(cr);

                cr = new Crew();
                cr.team = team;
                cr.faction = 13;
                cr.heldArmor = new CrewArmor(25, ArmorSpawnFlags.no_oxygen | ArmorSpawnFlags.force_heavy);
                cr.heldItem = new Gun(21, GunSpawnFlags.force_shotgun);
                cr.heldUtility = new NanoAura(0, 12);
                cr.setPersonality(1, 1);
                meta.addCrew(cr);

                torment = SHIPBAG.makeEnemy(101, meta);
                torment.position = spot;
                torment.grid = PLAYER.currentSession.grid;
                // The ID comes from the world's UID source and is copied to tormentID and the team
                // before the ship joins the session.
                torment.setID(PLAYER.currentWorld.getUID());
                tormentID = torment.id;
                team.ownedShip = torment.id;
                torment.setFaction(13);
                torment.hackingAvailable = 0;
                PLAYER.currentSession.addLocalShip(torment, SessionEntry.flyin);

                // Turns the ship to face the player and sends it that way at speed 200.
                torment.rotationAngle = SCREEN_MANAGER.VectorToAngle(PLAYER.currentShip.position-torment.position);
                torment.velocity = SCREEN_MANAGER.AngleToVector(torment.rotationAngle)*200;
                torment.cosm.init();
            }
        }

        /// <summary>
        /// Adds elapsed time and, once it reaches 3, resets to 0 and fires a pulse. Any overshoot
        /// is dropped, so 2.9 + 0.5 resets to 0, not 0.4. A pulse happens only while interdicting:
        /// it ends boost on every session ship within 10000 of interdictionSpot, the player's ship
        /// included, and emits a particle there.
        /// </summary>
        private void doInterdict(float elapsed)
        {
            emitTimer += elapsed;
            if (emitTimer>=3)
            {
                emitTimer = 0;
                if (interdicting)
                {
                    foreach (Ship sh in PLAYER.currentSession.allShips.Values)
                    {
                        if (Vector2.Distance(interdictionSpot, sh.position)<10000f)
                        {
                            sh.endBoost();
                        }
                    }
                    PARTICLE.systems[10].addParticle(new Vector3(interdictionSpot.X, interdictionSpot.Y, 0),
                            0.38f,
                            0.3f,
                            0, 40000f, 1,
                            128 / 32, 128 / 32);
                }
            }
        }

        /// <summary>
        /// Keeps the ship reference current and settles the encounter once the ship is found dead.
        /// </summary>
        private void checkTorment()
        {
            if (tormentSpawned)
            {
                if (torment != null)
                {
                    // Only the reference is dropped, not tormentID, so the else branch can find
                    // the ship again when it reappears in the session.
                    if (torment.grid != PLAYER.currentSession.grid)
                    {
                        torment = null;
                        return;
                    }
                    // A ship counts as destroyed when its faction becomes CONFIG.deadShipFaction.
                    // Clearing both flags stops interdiction and lets a later Omen death spawn a
                    // new ship.
                    if (torment.faction == CONFIG.deadShipFaction)
                    {
                        interdicting = false;
                        tormentSpawned = false;

                        // Each pod lands at a random offset from RANDOM.squareVector(20) around
                        // the wreck. The drop is three research items, one core node, three
                        // biomass stacks of 5 (15 in all) and five exotic matter stacks of 30 plus
                        // RANDOM.Next(50) each.
                        ResearchLoot data = new ResearchLoot(100047);
                        PLAYER.currentSession.cargo.Add(new CargoPod(data, torment.position + RANDOM.squareVector(20)));
                        data = new ResearchLoot(100048);
                        PLAYER.currentSession.cargo.Add(new CargoPod(data, torment.position + RANDOM.squareVector(20)));
                        data = new ResearchLoot(100049);
                        PLAYER.currentSession.cargo.Add(new CargoPod(data, torment.position + RANDOM.squareVector(20)));

                        InventoryItem it = new InventoryItem(InventoryItemType.core_node);
                        it.stackSize = 1;
                        PLAYER.currentSession.cargo.Add(new CargoPod(it, torment.position + RANDOM.squareVector(20)));
                        it = new InventoryItem(InventoryItemType.biomass);
                        it.stackSize = 5;
                        PLAYER.currentSession.cargo.Add(new CargoPod(it, torment.position + RANDOM.squareVector(20)));
                        it = new InventoryItem(InventoryItemType.biomass);
                        it.stackSize = 5;
                        PLAYER.currentSession.cargo.Add(new CargoPod(it, torment.position + RANDOM.squareVector(20)));
                        it = new InventoryItem(InventoryItemType.biomass);
                        it.stackSize = 5;
                        PLAYER.currentSession.cargo.Add(new CargoPod(it, torment.position + RANDOM.squareVector(20)));
                        it = new InventoryItem(InventoryItemType.exotic_matter);
                        it.stackSize = (uint)(30 + RANDOM.Next(50));
                        PLAYER.currentSession.cargo.Add(new CargoPod(it, torment.position + RANDOM.squareVector(20)));
                        it = new InventoryItem(InventoryItemType.exotic_matter);
                        it.stackSize = (uint)(30 + RANDOM.Next(50));
                        PLAYER.currentSession.cargo.Add(new CargoPod(it, torment.position + RANDOM.squareVector(20)));
                        it = new InventoryItem(InventoryItemType.exotic_matter);
                        it.stackSize = (uint)(30 + RANDOM.Next(50));
                        PLAYER.currentSession.cargo.Add(new CargoPod(it, torment.position + RANDOM.squareVector(20)));
                        it = new InventoryItem(InventoryItemType.exotic_matter);
                        it.stackSize = (uint)(30 + RANDOM.Next(50));
                        PLAYER.currentSession.cargo.Add(new CargoPod(it, torment.position + RANDOM.squareVector(20)));
                        it = new InventoryItem(InventoryItemType.exotic_matter);
                        it.stackSize = (uint)(30 + RANDOM.Next(50));
                        PLAYER.currentSession.cargo.Add(new CargoPod(it, torment.position + RANDOM.squareVector(20)));

                        torment = null;
                        // Clearing the ID as well keeps the else branch from rebinding to the
                        // wreck.
                        tormentID = 0;
                    }
                }
                else
                {
                    // Rebinds the reference after a load or when the ship returns, once its ID
                    // shows up in allShips.
                    if (tormentID != 0)
                    {
                        if (PLAYER.currentSession.allShips.ContainsKey(tormentID))
                        {
                            torment = PLAYER.currentSession.allShips[tormentID];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On its first call this scatters the Omen actors; on every call it then updates ship
        /// tracking and interdiction, and it always returns false.
        /// </summary>
        public override bool test(float elapsed)
        {
            if (!omenSpawned)
            {
                // Points come from redzone2.dat, based at (280, -200). Each point gets an actor
                // with a chance of 0.4, placed at RANDOM.squareVector(60000) within that point's
                // grid.
                List<Point> spots = BACKDROP.getPointList(new Point(0 + 280, 0 - 200), Path.Combine(Directory.GetCurrentDirectory(), "Data", "redzone2.dat"));
                foreach (Point pt in spots)
                {
                    if (RANDOM.chance(0.4))
                    {
                        WorldActor actor = new WorldActor(102, 13, RANDOM.squareVector(60000), 0);
                        actor.grid = pt;
                        ulong id = PLAYER.currentWorld.getUID();
                        actor.id = id;
                        actor.data = new CosmMetaData();
                        Crew cr = new Crew();
                        // This name is what crewDied checks for to start the encounter.
                        cr.name = "Omen";
                        cr.faction = 13;
                        cr.factionless = false;
                        actor.data.addCrew(cr);
                        PLAYER.currentWorld.spawnActor(actor);
                    }
                }
                // Set after the loop even if no point passed its chance, so the scatter is never
                // retried.
                omenSpawned = true;
            }

            checkTorment();
            doInterdict(elapsed);
            return false;
        }
    }
}
