/*
 * Wraps one non-player ship that exists in one of two forms, chosen by isActor. The first form is
 * a Puppet actor driven by the world. The second is a full Ship with its own MicroCosm or
 * CosmMetaData. Team-level state (goal, focus, destination, aggro settings, threats) is read from
 * and written to the actor's dominantTeam in actor form, or to storedTeam in ship form.
 * receiveActor and receiveShip switch between the forms, and switching to a ship carries the
 * actor's team across so orders survive. Order methods write destination, grid, focus and goal
 * onto that team, and in actor form they also recompute velocity at once. Cargo, loot, crew,
 * damage and trading calls are routed to actor.data, to ship.data when the ship has no cosm, or to
 * the live cosm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using CoOpSpRpG.Ai.Combat;

namespace CoOpSpRpG
{
    /// <summary>
    /// Presents the same members whichever form backs it, so callers never need to check whether
    /// they hold an actor or a ship.
    /// </summary>
    public class NonPlayerShip
    {
        /// <summary>
        /// True while actor backs this wrapper and false while ship does; the constructors and the
        /// two receive methods are the only places that set it.
        /// </summary>
        bool isActor;
        /// <summary>
        /// Team used in ship form. It is filled from the ship's crew by the Ship constructor,
        /// copied from actor.dominantTeam by receiveShip, and cleared by receiveActor. It may stay
        /// null, and then every team-based order in ship form does nothing.
        /// </summary>
        CrewTeam storedTeam;
        /// <summary>
        /// After any constructor or receive call, at most one of actor and ship is set and the
        /// other is null.
        /// </summary>
        Puppet actor;
        Ship ship;
        /// <summary>
        /// Copied from the wrapped object at construction; neither receive method changes it.
        /// </summary>
        public ulong id;

        /// <summary>
        /// The getter returns ConsoleGoalType.none when the current form has no team. The setter
        /// picks its target by actor being non-null rather than by isActor, and with no team the
        /// value is dropped.
        /// </summary>
        public ConsoleGoalType goal
        {
            get
            {
                if (isActor)
                {
                    if (actor.dominantTeam != null)
                    {
                        return actor.dominantTeam.goalType;
                    }
                }
                else
                {
                    if (storedTeam != null)
                    {
                        return storedTeam.goalType;
                    }
                }
                return ConsoleGoalType.none;
            }
            set
            {
                if (actor != null && actor.dominantTeam != null)
                {
                    actor.dominantTeam.goalType = value;
                }
                else if (storedTeam != null)
                {
                    storedTeam.goalType = value;
                }
            }
        }
        /// <summary>
        /// In ship form the speed is topSpeed scaled by tempSpeed; for example 400 × 0.5 gives 200.
        /// A write only has effect in actor form and is ignored for ships.
        /// </summary>
        public float speed
        {
            get
            {
                if (isActor)
                {
                    return actor.speed;
                }
                if (ship != null)
                {
                    return ship.topSpeed * ship.tempSpeed;
                }
                return 0.0f;
            }
            set
            {
                if (isActor)
                {
                    actor.speed = value;
                }
            }
        }
        /// <summary>
        /// Id of the object the team's current goal targets. It is 0 when there is no team, and
        /// killEnemies sets it to 0.
        /// </summary>
        public ulong focus
        {
            get
            {
                if (isActor)
                {
                    if (actor.dominantTeam != null)
                    {
                        return actor.dominantTeam.focus;
                    }
                }
                else
                {
                    if (storedTeam != null)
                    {
                        return storedTeam.focus;
                    }
                }
                return 0;
            }
            set
            {
                if (actor != null && actor.dominantTeam != null)
                {
                    actor.dominantTeam.focus = value;
                }
                else if (storedTeam != null)
                {
                    storedTeam.focus = value;
                }
            }
        }
        /// <summary>
        /// Reads 0 when the current form has no team; writes without a team are dropped.
        /// </summary>
        public float aggroRadius
        {
            get
            {
                if (isActor)
                {
                    if (actor.dominantTeam != null)
                    {
                        return actor.dominantTeam.aggroRadius;
                    }
                }
                else
                {
                    if (storedTeam != null)
                    {
                        return storedTeam.aggroRadius;
                    }
                }
                return 0;
            }
            set
            {
                if (actor != null && actor.dominantTeam != null)
                {
                    actor.dominantTeam.aggroRadius = value;
                }
                else if (storedTeam != null)
                {
                    storedTeam.aggroRadius = value;
                }
            }
        }
        /// <summary>
        /// Reads false when the current form has no team; writes without a team are dropped.
        /// </summary>
        public bool ignoreAggression
        {
            get
            {
                if (isActor)
                {
                    if (actor.dominantTeam != null)
                    {
                        return actor.dominantTeam.ignoreAggression;
                    }
                }
                else
                {
                    if (storedTeam != null)
                    {
                        return storedTeam.ignoreAggression;
                    }
                }
                return false;
            }
            set
            {
                if (actor != null && actor.dominantTeam != null)
                {
                    actor.dominantTeam.ignoreAggression = value;
                }
                else if (storedTeam != null)
                {
                    storedTeam.ignoreAggression = value;
                }
            }
        }

        /// <summary>
        /// In ship form the write goes through ship.toggleDocking instead of setting a field
        /// directly. Unlike most members here, ship is used without a null check.
        /// </summary>
        public bool dockingActive
        {
            get
            {
                if (isActor)
                {
                    return actor.dockingActive;
                }
                else
                {
                    return ship.dockingActive;
                }
            }
            set
            {
                if (isActor)
                {
                    actor.dockingActive = value;
                }
                else
                {
                    ship.toggleDocking(value);
                }
            }
        }

        /// <summary>
        /// May be null in either form, and syncThreats relies on checking that.
        /// </summary>
        public CrewTeam team
        {
            get
            {
                if (isActor)
                {
                    return actor.dominantTeam;
                }
                return storedTeam;
            }
        }
        /// <summary>
        /// Position inside the current grid; the grid is exposed separately, and Zero is returned
        /// only when neither backing object is present.
        /// </summary>
        public Vector2 position
        {
            get
            {
                if (isActor)
                {
                    return actor.position;
                }
                else if (ship != null)
                {
                    return ship.position;
                }
                return Vector2.Zero;
            }
        }
        public Vector2 velocity
        {
            get
            {
                if (isActor)
                {
                    return actor.velocity;
                }
                if (ship != null)
                {
                    return ship.velocity;
                }
                return Vector2.Zero;
            }
        }

        /// <summary>
        /// Grid-local target offset. setVelocity combines it with the team's destinationGrid to get
        /// a system-wide point.
        /// </summary>
        public Vector2 destination
        {
            get
            {
                if (isActor)
                {
                    if (actor.dominantTeam != null)
                    {
                        return actor.dominantTeam.destination;
                    }
                }
                else
                {
                    if (storedTeam != null)
                    {
                        return storedTeam.destination;
                    }
                }
                return Vector2.Zero;
            }
            
        }

        /// <summary>
        /// Falls back to the default Point (0,0) when there is no backing object.
        /// </summary>
        public Point grid
        {
            get
            {
                if (isActor)
                {
                    return actor.grid;
                }
                if (ship != null)
                {
                    return ship.grid;
                }
                return new Point();
            }
        }

        /// <summary>
        /// Both forms need the current grid to equal destinationGrid, but the tolerances differ:
        /// 1000 units for actors and 500 for ships. For example, at 700 units from the target in
        /// the right grid, an actor counts as arrived and a ship does not.
        /// </summary>
        public bool isAtDestination
        {
            get
            {
                if (isActor)
                {
                    if (actor.dominantTeam != null)
                    {
                        return actor.grid == actor.dominantTeam.destinationGrid && Vector2.Distance(actor.position, actor.dominantTeam.destination) < 1000.0f;
                    }
                } else
                {
                    if (storedTeam != null && ship != null)
                    {
                        return ship.grid == storedTeam.destinationGrid && Vector2.Distance(ship.position, storedTeam.destination) < 500.0f;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The actor form only approximates docking, as being within 6000 units of the destination
        /// in the destination grid. The ship form checks the real dockedAt station and needs its id
        /// to match the team's focus, which dockAt sets. The ship form does not check distance.
        /// </summary>
        public bool isDocked
        {
            get
            {
                if (isActor)
                {
                    if (actor.dominantTeam != null)
                    {
                        return actor.grid == actor.dominantTeam.destinationGrid && Vector2.Distance(actor.position, actor.dominantTeam.destination) < 6000.0f;
                    }
                }
                else
                {
                    if (storedTeam != null && ship != null)
                    {
                        return ship.grid == storedTeam.destinationGrid && ship.dockedAt != null && ship.dockedAt.id == storedTeam.focus;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// An actor counts as dead once it has no dominant team. A ship counts as dead when it has
        /// no cosm or has been moved to CONFIG.deadShipFaction.
        /// </summary>
        public bool isDead
        {
            get
            {
                if (isActor)
                {
                    return actor.dominantTeam == null;
                }
                else
                {
                    return ship.cosm == null || ship.faction == CONFIG.deadShipFaction;
                }
            }
        }

        public ulong faction
        {
            get
            {
                if (isActor)
                {
                    return actor.faction;
                }
                else
                {
                    return ship.faction;
                }
            }
        }

        /// <summary>
        /// Ship form only. It builds a MicroCosm from topD and botD when none exists and then calls
        /// init, even on an existing cosm. Because isDead tests cosm for null, this clears that
        /// part of the dead check.
        /// </summary>
        public void reboot()
        {
            if (!isActor)
            {
                if (ship.cosm == null)
                {
                    ship.cosm = new MicroCosm(ship, ship.topD, ship.botD, 0);
                }
                ship.cosm.init();
            }
        }

        /// <summary>
        /// True when the ship is dead or now belongs to a faction other than ownerFaction, for
        /// example after a change of faction.
        /// </summary>
        public bool isLost(ulong ownerFaction)
        {
            return isDead || faction != ownerFaction;
        }
        
        /// <summary>
        /// Returns null in ship form, so callers can use it to tell the two forms apart.
        /// </summary>
        public Puppet getWorldActor()
        {
            if (isActor)
            {
                return actor;
            }
            return null;
        }

        /// <summary>
        /// storedTeam stays null here because the actor form always reads actor.dominantTeam
        /// directly.
        /// </summary>
        public NonPlayerShip(Puppet a)
        {
            actor = a;
            isActor = true;
            id = a.id;
        }

        /// <summary>
        /// With no cosm, storedTeam stays null, so team-based orders and properties do nothing
        /// until receiveShip supplies a team.
        /// </summary>
        public NonPlayerShip(Ship a)
        {
            ship = a;
            isActor = false;
            actor = null;
            id = a.id;
            if (a.cosm != null)
            {
                // Takes the team of the first crew member of the ship's own faction that has one.
                // If several qualify, the dictionary's key order decides which team is chosen.
                foreach (byte r in a.cosm.crew.Keys)
                {
                    Crew c;
                    if (a.cosm.crew.TryGetValue(r, out c) && c.faction == a.faction && c.team != null)
                    {
                        storedTeam = c.team;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Any exception is swallowed in both branches, for example when there is no current world
        /// or no session at the ship's grid, so a call never throws.
        /// </summary>
        public void despawn()
        {
            if (isActor)
            {
                try
                {
                    PLAYER.currentWorld.returnShip(actor);
                }
                catch
                {

                }
            }
            else
            {
                try
                {
                    // Finds the session for the grid the ship is in and asks it to remove the
                    // ship.
                    PLAYER.currentWorld.getSession(ship.grid).despawnShip(ship);
                }
                catch 
                {

                }
            }

        }

        /// <summary>
        /// Switches to actor form and drops ship and storedTeam, since from now on team data comes
        /// from actor.dominantTeam. applySimActivity then gives the actor a velocity if its goal
        /// involves moving.
        /// </summary>
        public void receiveActor(Puppet a)
        {
            actor = a;
            isActor = true;
            ship = null;
            storedTeam = null;
            applySimActivity();
        }

        /// <summary>
        /// storedTeam is copied before actor is cleared, so the team and its orders carry over to
        /// the ship. If there was no actor, the previous storedTeam is kept.
        /// </summary>
        public void receiveShip(Ship s)
        {
            ship = s;
            if (actor != null)
            {
                storedTeam = actor.dominantTeam;
            }
            isActor = false;
            actor = null;
        }

        /// <summary>
        /// Only patrol and reach_destination goals get a velocity. The other goals leave the
        /// actor's velocity as it was, and nothing happens without a dominant team.
        /// </summary>
        private void applySimActivity()
        {
            if (actor != null && actor.dominantTeam != null)
            {
                switch (actor.dominantTeam.goalType)
                {
                    case ConsoleGoalType.patrol:
                        setVelocity();
                        break;
                    case ConsoleGoalType.reach_destination:
                        setVelocity();
                        break;
                    case ConsoleGoalType.kill_enemies_patrol:
                        break;
                    case ConsoleGoalType.escort:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Works in actor form only and expects actor.dominantTeam to be non-null; every caller
        /// checks this first. Velocity is set once per call and is not updated here as the actor
        /// moves.
        /// </summary>
        private void setVelocity()
        {
            if (isActor)
            {
                // Converts grid plus local offset into one system-wide point by scaling each grid
                // index by 200000. For example, grid (1,0) with local (0,0) gives (200000,0).
                Vector2 destination = new Vector2(actor.dominantTeam.destinationGrid.X * 200000, actor.dominantTeam.destinationGrid.Y * 200000);
                destination = destination + actor.dominantTeam.destination;
                Vector2 ourposSystem = actor.position;
                ourposSystem.X += (actor.grid.X * 200000);
                ourposSystem.Y += (actor.grid.Y * 200000);
                // Checking for equality first means a zero-length path is never normalized.
                if (destination == ourposSystem)
                {
                    actor.velocity = Vector2.Zero;
                }
                else
                {
                    // For example, an actor at grid (0,0), local (100000,0), heading to (200000,0)
                    // gets path (100000,0). That normalizes to (1,0) and is scaled by actor.speed.
                    Vector2 path = destination - ourposSystem;
                    path.Normalize();
                    actor.velocity = path * actor.speed;
                }
            }
        }

        /// <summary>
        /// Copies every threat faction of the other ship's team into this one through addThreat, so
        /// no duplicates are added. Existing threats are never removed.
        /// </summary>
        public void syncThreats(NonPlayerShip s)
        {
            if (s.team != null)
            {
                foreach (ulong f in s.team.threats)
                {
                    addThreat(f);
                }
            }
        }

        /// <summary>
        /// Adds the faction only if it is not already listed; the call is dropped when the current
        /// form has no team.
        /// </summary>
        public void addThreat(ulong threatFaction)
        {
            if (isActor)
            {
                if (actor.dominantTeam != null && !actor.dominantTeam.threats.Contains(threatFaction))
                {
                    actor.dominantTeam.threats.Add(threatFaction);
                }
            }
            else
            {
                if (storedTeam != null && !storedTeam.threats.Contains(threatFaction))
                {
                    storedTeam.threats.Add(threatFaction);
                }
            }
        }

        /// <summary>
        /// Loops until the faction is gone, so every copy of it is removed.
        /// </summary>
        public void removeThreat(ulong threatFaction)
        {
            if (isActor)
            {
                if (actor.dominantTeam != null)
                {
                    while (actor.dominantTeam.threats.Contains(threatFaction))
                    {
                        actor.dominantTeam.threats.Remove(threatFaction);
                    }
                }
            }
            else
            {
                if (storedTeam != null)
                {
                    while (storedTeam.threats.Contains(threatFaction))
                    {
                        storedTeam.threats.Remove(threatFaction);
                    }
                }
            }
        }

        /// <summary>
        /// Actor form only. Replaces the team's threats with the given array whenever the two
        /// differ as sets. The first loop looks for a team threat missing from the array, and the
        /// second looks for an array entry missing from the team. For example, team {A,B} with
        /// array {A,C} fails the first loop on B and becomes {A,C}.
        /// </summary>
        public void applyFactionThreat(ulong[] threats)
        {
            if (isActor && actor.dominantTeam != null && actor.dominantTeam.threats != null)
            {
                for (var s = 0; s < actor.dominantTeam.threats.Count; s++)
                {
                    if (!threats.Contains(actor.dominantTeam.threats.ElementAt(s)))
                    {
                        actor.dominantTeam.threats.Clear();
                        foreach (ulong f in threats)
                        {
                            actor.dominantTeam.threats.Add(f);
                        }
                        break;
                    }
                }

                for (var l = 0; l < threats.Length; l++)
                {
                    if (!actor.dominantTeam.threats.Contains(threats[l]))
                    {
                        actor.dominantTeam.threats.Clear();
                        foreach (ulong f in threats)
                        {
                            actor.dominantTeam.threats.Add(f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Actor form only. If crew data exists, each crew member is outfitted now. Otherwise the
        /// quality is stored in crewOutfitQuality for later use. In ship form the call has no
        /// effect.
        /// </summary>
        public void outfit(float quality)
        {
            if (isActor)
            {
                if (actor.data != null && actor.data.crew != null)
                {
                    foreach (Crew c in actor.data.crew)
                    {
                        c.outfit(quality);
                    }
                }
                else
                {
                    actor.crewOutfitQuality = quality;
                }
            }
        }

        /// <summary>
        /// Actor form only.
        /// </summary>
        public void outfit(float gunQuality, float armorQuality)
        {
            if (isActor)
            {
                // Both values are clamped to 10..39.9 before use. For example, gun 5 and armor 50
                // become 10 and 39.9, so the stored average is 24.95.
                gunQuality = MathHelper.Clamp(gunQuality, 10.0f, 39.9f);
                armorQuality = MathHelper.Clamp(armorQuality, 10.0f, 39.9f);
                actor.crewOutfitQuality = (gunQuality + armorQuality) / 2.0f;
                if (actor.data != null)
                {
                    if (actor.data.crew != null)
                    {
                        foreach (Crew c in actor.data.crew)
                        {
                            c.outfit(gunQuality, armorQuality);
                        }
                    }
                    else
                    {
                        // When data exists but has no crew list, the average is replaced by the
                        // lower clamped value, so the example above stores 10. When data is null,
                        // the average is kept.
                        actor.crewOutfitQuality = Math.Min(gunQuality, armorQuality);
                    }
                }
            }
        }

        /// <summary>
        /// Both traits are clamped to 0..1 first. Only an actor with a crew list is changed.
        /// </summary>
        public void setCrewPersonality(float aggressivity, float cleverness)
        {
            aggressivity = MathHelper.Clamp(aggressivity, 0.0f, 1.0f);
            cleverness = MathHelper.Clamp(cleverness, 0.0f, 1.0f);
            if (isActor && actor.data != null && actor.data.crew != null)
            {
                foreach (Crew c in actor.data.crew)
                {
                    c.setPersonality(aggressivity, cleverness);
                }
            }
        }

        /// <summary>
        /// Actor form with a crew list only; otherwise the call has no effect.
        /// </summary>
        public void setCrewAimingPreference(AimingBehaviorType type)
        {
            if (isActor && actor.data != null && actor.data.crew != null)
            {
                foreach (Crew c in actor.data.crew)
                {
                    c.setAimingPreference(type);
                }
            }
        }


        /// <summary>
        /// The actor form expects actor.data to be present. A ship with a live cosm receives loot
        /// through a LootFunnel. Otherwise metadata and its storage are created when needed before
        /// the item is stored.
        /// </summary>
        public void addLoot(InventoryItem item)
        {
            if (isActor)
            {
                actor.data.addLoot(item);
            }
            else
            {
                if (ship.cosm != null)
                {
                    LootFunnel lf = new LootFunnel(ship.cosm);
                    lf.addLoot(item);
                }
                else
                {
                    if (ship.data == null)
                    {
                        ship.data = new CosmMetaData();
                    }

                    if (ship.data.storage == null)
                    {
                        ship.data.buildStorage(ship);
                    }

                    ship.data.addLoot(item);
                }
            }
        }

        /// <summary>
        /// Actor form creates metadata when it is missing. A ship with a live cosm queues the crew
        /// member in crewToAdd instead of adding it directly.
        /// </summary>
        public void addCrew(Crew crew)
        {
            if (isActor)
            {
                if (actor.data == null)
                {
                    actor.data = new CosmMetaData();
                }
                actor.data.addCrew(crew);
            }
            else
            {
                if (ship.cosm != null)
                {
                    ship.cosm.crewToAdd.Enqueue(crew);
                }
                else
                {
                    if (ship.data == null)
                    {
                        ship.data = new CosmMetaData();
                    }
                    ship.data.addCrew(crew);
                }
            }
        }

        /// <summary>
        /// Does nothing when LOOTBAG has no table for the type. Otherwise it fills the same target
        /// that addLoot(item) would, passing quantity through to LOOTBAG.getLoot.
        /// </summary>
        public void addLoot(int quantity, LootTableType type)
        {
            if (LOOTBAG.lootTables.ContainsKey(type))
            {
                if (isActor)
                {
                    LOOTBAG.getLoot(quantity, actor.data, LOOTBAG.lootTables[type]);
                }
                else
                {
                    if (ship.cosm != null)
                    {
                        LootFunnel lf = new LootFunnel(ship.cosm);
                        LOOTBAG.getLoot(quantity, lf, LOOTBAG.lootTables[type]);
                    }
                    else
                    {
                        if (ship.data == null)
                        {
                            ship.data = new CosmMetaData();
                        }

                        if (ship.data.storage == null)
                        {
                            ship.data.buildStorage(ship);
                        }

                        LOOTBAG.getLoot(quantity, ship.data, LOOTBAG.lootTables[type]);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the target id and the kill_target goal together; the call is dropped if the current
        /// form has no team.
        /// </summary>
        public void attack(ulong id)
        {
            if (isActor)
            {
                if (actor.dominantTeam != null)
                {
                    actor.dominantTeam.focus = id;
                    actor.dominantTeam.goalType = ConsoleGoalType.kill_target;
                }
            }
            else
            {
                if (storedTeam != null)
                {
                    storedTeam.focus = id;
                    storedTeam.goalType = ConsoleGoalType.kill_target;
                }
            }
        }

        /// <summary>
        /// Focus is reset to 0 because the kill_enemies goal has no single target.
        /// </summary>
        public void killEnemies()
        {
            if (isActor)
            {
                if (actor.dominantTeam != null)
                {
                    actor.dominantTeam.focus = 0;
                    actor.dominantTeam.goalType = ConsoleGoalType.kill_enemies;
                }
            }
            else
            {
                if (storedTeam != null)
                {
                    storedTeam.focus = 0;
                    storedTeam.goalType = ConsoleGoalType.kill_enemies;
                }
            }
        }

        /// <summary>
        /// Sets the escorted id as focus along with the escort goal.
        /// </summary>
        public void escort(ulong id)
        {
            if (isActor)
            {
                if (actor.dominantTeam != null)
                {
                    actor.dominantTeam.focus = id;
                    actor.dominantTeam.goalType = ConsoleGoalType.escort;
                }
            }
            else
            {
                if (storedTeam != null)
                {
                    storedTeam.focus = id;
                    storedTeam.goalType = ConsoleGoalType.escort;
                }
            }
        }

        /// <summary>
        /// Picks one grid with RANDOM.Next(g.Count) and delegates to the single-grid overload.
        /// </summary>
        public void moveToGridCenter(List<Point> g)
        {
            moveToGridCenter(g[RANDOM.Next(g.Count)]);
        }

        /// <summary>
        /// The destination is a random offset of up to ±4000 on each axis within grid g. In actor
        /// form, destination and grid must be set before setVelocity, which reads them. Ship form
        /// only stores the order.
        /// </summary>
        public void moveToGridCenter(Point g)
        {
            if (isActor)
            {
                if (actor.dominantTeam != null)
                {
                    actor.dominantTeam.destination = new Vector2(((float)(RANDOM.NextDouble() * 8000.0 - 4000.0)), ((float)(RANDOM.NextDouble() * 8000.0 - 4000.0)));
                    actor.dominantTeam.destinationGrid = g;
                    setVelocity();
                    actor.dominantTeam.goalType = ConsoleGoalType.reach_destination;
                }
            }
            else
            {
                if (storedTeam != null)
                {
                    storedTeam.destinationGrid = g;
                    storedTeam.goalType = ConsoleGoalType.reach_destination;
                    storedTeam.destination = new Vector2(((float)(RANDOM.NextDouble() * 8000.0 - 4000.0)), ((float)(RANDOM.NextDouble() * 8000.0 - 4000.0)));
                }
            }
        }

        /// <summary>
        /// Same as moveToGridCenter except that the exact grid-local location is used.
        /// </summary>
        public void moveToLocation(Vector2 location, Point g)
        {
            if (isActor)
            {
                if (actor.dominantTeam != null)
                {
                    actor.dominantTeam.destination = location;
                    actor.dominantTeam.destinationGrid = g;
                    setVelocity();
                    actor.dominantTeam.goalType = ConsoleGoalType.reach_destination;
                }
            }
            else
            {
                if (storedTeam != null)
                {
                    storedTeam.destinationGrid = g;
                    storedTeam.goalType = ConsoleGoalType.reach_destination;
                    storedTeam.destination = location;
                }
            }
        }

        /// <summary>
        /// Stores uid as focus; isDocked in ship form compares dockedAt.id against that focus.
        /// </summary>
        public void dockAt(Vector2 location, ulong uid, Point g)
        {
            if (isActor)
            {
                if (actor.dominantTeam != null)
                {
                    actor.dominantTeam.destination = location;
                    actor.dominantTeam.destinationGrid = g;
                    actor.dominantTeam.focus = uid;
                    setVelocity();
                    actor.dominantTeam.goalType = ConsoleGoalType.dock_with_target;
                }
            }
            else
            {
                if (storedTeam != null)
                {
                    storedTeam.destinationGrid = g;
                    storedTeam.focus = uid;
                    storedTeam.goalType = ConsoleGoalType.dock_with_target;
                    storedTeam.destination = location;
                }
            }
        }

        /// <summary>
        /// Any exception, for example a missing dictionary key, makes the call return false.
        /// </summary>
        public bool tryBuyBudget(EconomyNode node, InventoryItemType type)
        {
            try
            {
                int freeslots = countFreeInventorySlots();
                int stacksize = (int)ITEMBAG.getStackSize(type);
                // Can go negative when fewer than 5 slots are free and the roll exceeds them; a
                // qt of zero or less buys nothing below.
                int qt = ((freeslots - RANDOM.Next(5)) * stacksize);
                // Second cap: the budget for all free slots divided by the unit price. For
                // example, 10 free slots, 2 rolled and a stack size of 50 give 400. With a budget
                // value of 1000 and a price of 20, qt2 is 500, so 400 is bought.
                int qt2 = (int)((freeslots * CONFIG.tradeSlotBudgetValue) / node.salesPrices[type]);
                qt = Math.Min(qt, qt2);
                int capacity = (int)node.storage[type];
                // For snacks, 20% of the node's capacity is held back from sale, and the remainder
                // is floored at 0.
                if (type == InventoryItemType.snacks)
                {
                    capacity = Math.Max(0, capacity - (int)(node.capacity[type] * 0.2));
                }
                if (qt > 0 && capacity >= qt)
                {
                    // Goods are removed from the node before they are added to this ship's cargo.
                    node.storage[type] -= qt;
                    addCargoByType(type, qt);
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Tries to fill every free slot with full stacks. Either the node has enough for all of it
        /// or nothing is bought. Since qt is not checked for being positive, with no free slots qt
        /// is 0 and the call returns true without moving goods.
        /// </summary>
        public bool tryBuyAll(EconomyNode node, InventoryItemType type)
        {
            try
            {
                int freeslots = countFreeInventorySlots();
                int stacksize = (int)ITEMBAG.getStackSize(type);
                int qt = (freeslots * stacksize);
                int capacity = (int)node.storage[type];
                if (type == InventoryItemType.snacks)
                {
                    capacity = Math.Max(0, capacity - (int)(node.capacity[type] * 0.2));
                }
                if (capacity >= qt)
                {
                    node.storage[type] -= qt;
                    addCargoByType(type, qt);
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// All-or-nothing: the whole held quantity is sold only if the node's spare room (capacity
        /// minus storage) can take it. Exceptions return false.
        /// </summary>
        public bool trySellAll(EconomyNode node, InventoryItemType type)
        {
            try
            {
                int capacity = node.capacity[type] - (int)node.storage[type];
                int qt = countInventory(type);

                if (capacity >= qt)
                {
                    deleteCargoByType(type);
                    node.storage[type] += qt;
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Routes to actor metadata, ship metadata when there is no cosm, or every cargo bay of the
        /// live cosm.
        /// </summary>
        public void deleteCargoByType(InventoryItemType type)
        {
            if (isActor)
            {
                if (actor.data != null)
                {
                    actor.data.deleteCargoByType(type);
                }
            }
            else
            {
                if (ship.cosm == null)
                {
                    if (ship.data != null)
                    {
                        ship.data.deleteCargoByType(type);
                    }
                }
                else
                {
                    foreach (CargoBay bay in ship.cosm.cargoBays)
                    {
                        if (bay.storage != null)
                        {
                            bay.storage.deleteAllByType(type);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Without a live cosm, damage is stored as randomDamage in metadata, which is created if
        /// missing. With a cosm it goes to cosm.randDamage.
        /// </summary>
        public void damage(int amount)
        {
            if (isActor)
            {
                if (actor.data == null)
                {
                    actor.data = new CosmMetaData();
                }
                actor.data.randomDamage += amount;
            }
            else
            {
                if (ship.cosm == null)
                {
                    if (ship.data == null)
                    {
                        ship.data = new CosmMetaData();
                    }
                    ship.data.randomDamage += amount;
                }
                else
                {
                    ship.cosm.randDamage += amount;
                }
            }
        }

        /// <summary>
        /// Free slots times stack size; for example, 3 slots with a stack size of 100 add 300
        /// items.
        /// </summary>
        public void fillWithCargo(InventoryItemType type)
        {
            int qt = countFreeInventorySlots() * (int)ITEMBAG.getStackSize(type);
            addCargoByType(type, qt);
        }

        /// <summary>
        /// Adds one InventoryItem per unit of quantity.
        /// </summary>
        public void addCargoByType(InventoryItemType type, int quantity)
        {
            if (isActor)
            {
                // The actor form expects actor.data to exist, and items are added only when it
                // already has storage.
                if (actor.data.storage != null)
                {
                    for (int i = 0; i < quantity; i++)
                    {
                        actor.data.addItem(new InventoryItem(type));
                    }
                }
            }
            else
            {
                if (ship.cosm == null)
                {
                    // Storage is built only when the metadata is newly created here.
                    if (ship.data == null)
                    {
                        ship.data = new CosmMetaData();
                        ship.data.buildStorage(ship);
                    }

                    if (ship.data.storage != null)
                    {
                        for (int i = 0; i < quantity; i++)
                        {
                            ship.data.addItem(new InventoryItem(type));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < quantity; i++)
                    {
                        // With a live cosm, each item is handed to threadDumpCargo instead of to
                        // metadata.
                        ship.cosm.threadDumpCargo(new InventoryItem(type));
                    }
                }
            }
        }

        /// <summary>
        /// Sums matching items over whichever storage the current form uses. It returns 0 when
        /// there is no metadata and no cosm, and it never creates data.
        /// </summary>
        public int countInventory(InventoryItemType type)
        {
            int sum = 0;
            if (isActor)
            {
                if (actor.data == null)
                {
                    return 0;
                }
                if (actor.data.storage != null)
                {
                    foreach (Storage s in actor.data.storage)
                    {
                        sum += s.countItemByType(type);
                    }
                }
            }
            else
            {
                if (ship.cosm == null)
                {
                    if(ship.data == null)
                    {
                        return 0;
                    }
                    if (ship.data.storage != null)
                    {
                        foreach (Storage s in ship.data.storage)
                        {
                            sum += s.countItemByType(type);
                        }
                    }

                }
                else
                {
                    foreach (CargoBay bay in ship.cosm.cargoBays)
                    {
                        if (bay.storage != null)
                        {
                            sum += bay.storage.countItemByType(type);
                        }
                    }
                }
            }
            return sum;
        }

        /// <summary>
        /// Creates metadata for an actor or background ship that has none (with storage for the
        /// ship), so counting can create data as a side effect.
        /// </summary>
        public int countFreeInventorySlots()
        {
            // Sums freeSlots over the same storages that countInventory reads.
            int sum = 0;
            if (isActor)
            {
                if (actor.data == null)
                {
                    // Storage is not built for new actor metadata, so a fresh actor reports 0 free
                    // slots.
                    actor.data = new CosmMetaData();
                }
                if (actor.data.storage != null)
                {
                    foreach (Storage s in actor.data.storage)
                    {
                        sum += s.freeSlots;
                    }
                }
            }
            else
            {
                if (ship.cosm == null)
                {
                    if (ship.data == null)
                    {
                        ship.data = new CosmMetaData();
                        ship.data.buildStorage(ship);
                    }
                    if (ship.data.storage != null)
                    {
                        foreach (Storage s in ship.data.storage)
                        {
                            sum += s.freeSlots;
                        }
                    }

                }
                else
                {
                    // With a live cosm, only cargo bays that have storage are counted.
                    foreach (CargoBay bay in ship.cosm.cargoBays)
                    {
                        if (bay.storage != null)
                        {
                            sum += bay.storage.freeSlots;
                        }
                    }
                }
            }
            return sum;
        }

        /// <summary>
        /// Picks one grid with RANDOM.Next(g.Count) and delegates to the single-grid overload.
        /// </summary>
        public void moveToGridRandom(List<Point> g)
        {
            moveToGridRandom(g[RANDOM.Next(g.Count)]);
        }

        /// <summary>
        /// Like moveToGridCenter, but the offset spans ±80000 on each axis, so the point can fall
        /// anywhere in a wide area of the grid.
        /// </summary>
        public void moveToGridRandom(Point g)
        {
            if (isActor)
            {
                if (actor.dominantTeam != null)
                {
                    actor.dominantTeam.destination = new Vector2(((float)(RANDOM.NextDouble() * 160000.0 - 80000.0)), ((float)(RANDOM.NextDouble() * 160000.0 - 80000.0)));
                    actor.dominantTeam.destinationGrid = g;
                    setVelocity();
                    actor.dominantTeam.goalType = ConsoleGoalType.reach_destination;
                }
            }
            else
            {
                if (storedTeam != null)
                {
                    storedTeam.destinationGrid = g;
                    storedTeam.goalType = ConsoleGoalType.reach_destination;
                    storedTeam.destination = new Vector2(((float)(RANDOM.NextDouble() * 160000.0 - 80000.0)), ((float)(RANDOM.NextDouble() * 160000.0 - 80000.0)));
                }
            }
        }

        /// <summary>
        /// Picks one grid with RANDOM.Next(g.Count) and delegates to the single-grid overload.
        /// </summary>
        public void patrolToGridCenter(List<Point> g)
        {
            patrolToGridCenter(g[RANDOM.Next(g.Count)]);
        }

        /// <summary>
        /// Same random ±4000 offset as moveToGridCenter, but the goal is set to patrol.
        /// </summary>
        public void patrolToGridCenter(Point g)
        {
            if (isActor)
            {
                if (actor.dominantTeam != null)
                {
                    actor.dominantTeam.destination = new Vector2(((float)(RANDOM.NextDouble() * 8000.0 - 4000.0)), ((float)(RANDOM.NextDouble() * 8000.0 - 4000.0)));
                    actor.dominantTeam.destinationGrid = g;
                    setVelocity();
                    actor.dominantTeam.goalType = ConsoleGoalType.patrol;
                }
            }
            else
            {
                if (storedTeam != null)
                {
                    storedTeam.destinationGrid = g;
                    storedTeam.goalType = ConsoleGoalType.patrol;
                    storedTeam.destination = new Vector2(((float)(RANDOM.NextDouble() * 8000.0 - 4000.0)), ((float)(RANDOM.NextDouble() * 8000.0 - 4000.0)));
                }
            }
            
        }

        /// <summary>
        /// sysdes is stored as the grid-local destination inside grid g, with a patrol goal.
        /// </summary>
        public void patrolTo(Point g, Vector2 sysdes)
        {
            if (isActor)
            {
                if (actor.dominantTeam != null)
                {
                    actor.dominantTeam.destination = sysdes;
                    actor.dominantTeam.destinationGrid = g;
                    setVelocity();
                    actor.dominantTeam.goalType = ConsoleGoalType.patrol;
                }
            }
            else
            {
                if (storedTeam != null)
                {
                    storedTeam.destinationGrid = g;
                    storedTeam.goalType = ConsoleGoalType.patrol;
                    storedTeam.destination = sysdes;
                }
            }

        }

        /// <summary>
        /// Picks one grid with RANDOM.Next(g.Count) and delegates to the single-grid overload.
        /// </summary>
        public void patrolToGridRandom(List<Point> g)
        {
            patrolToGridRandom(g[RANDOM.Next(g.Count)]);
        }

        /// <summary>
        /// Same ±80000 random offset as moveToGridRandom, but the goal is set to patrol; in actor
        /// form setVelocity runs before the goal is assigned.
        /// </summary>
        public void patrolToGridRandom(Point g)
        {
            if (isActor)
            {
                if (actor.dominantTeam != null)
                {
                    actor.dominantTeam.destination = new Vector2(((float)(RANDOM.NextDouble() * 160000.0 - 80000.0)), ((float)(RANDOM.NextDouble() * 160000.0 - 80000.0)));
                    actor.dominantTeam.destinationGrid = g;
                    setVelocity();
                    actor.dominantTeam.goalType = ConsoleGoalType.patrol;
                }
            }
            else
            {
                if (storedTeam != null)
                {
                    storedTeam.destinationGrid = g;
                    storedTeam.goalType = ConsoleGoalType.patrol;
                    storedTeam.destination = new Vector2(((float)(RANDOM.NextDouble() * 160000.0 - 80000.0)), ((float)(RANDOM.NextDouble() * 160000.0 - 80000.0)));
                }
            }
        }
    }
}
