/*
 * Defines ship module types and one monster skill. Each module constructor sets its ModuleType,
 * and the overloads taking a ModTile array pass the tiles to the base class. EngineeringRoom turns
 * lists of point offsets into lists of modules, rebuilding them during animate whenever
 * refreshNeeded is set. WarheadConverter runs a breadth-first walk over adjacent missile modules
 * of its size and pushes its missile type into them. WarpCoil spends power each update to raise
 * the host cosm's warp rate, and SpawnSmallMonster spawns monsters on a timer driven by its
 * update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Collections;

namespace CoOpSpRpG
{
    public class Bedroom:Module
    {
        public int beds = 1;
        public float quality = 1;

        public Bedroom(ModTile[] list)
            : base(list)
        {
            type = ModuleType.bedroom;
        }

        public Bedroom()
        {
            type = ModuleType.bedroom;
        }
    }
    public class EnergyUseActivate : TacticalSystem
    {
        public float useCost;
        public float globalCooldown;
        public EnergyUseActivate(ModTile[] list)
            : base(list)
        {
            type = ModuleType.energy_use_activated;
        }

        public EnergyUseActivate()
        {
            type = ModuleType.energy_use_activated;
        }
    }
    
    public class EngineeringRoom:PowerUser, Activateable
    {
        /// <summary>
        /// Grid cell of the first tile; every route offset in pointLists is measured from here.
        /// </summary>
        public Point home;
        public int routeCount;
        /// <summary>
        /// Each route is an array of three point lists; moduleLists holds the same routes with the
        /// offsets resolved to modules by configure.
        /// </summary>
        public List<List<Point>[]> pointLists;
        public List<List<Module>[]> moduleLists;
        /// <summary>
        /// Set this to have configure run at the start of the next animate call.
        /// </summary>
        public bool refreshNeeded;
        public float bonusRate = 3;
        public EngineeringRoom(ModTile[] list)
            : base(list)
        {
            type = ModuleType.engineering_room;
            active = true;
        }

        public EngineeringRoom()
        {
            type = ModuleType.engineering_room;
            active = true;
        }
        
        public void activate(Crew crew, MicroCosm cosm, Vector2 target)
        {
            // Opens the engineering screen only when the player's ship exists and is not exactly a
            // Station.
            if (PLAYER.currentShip != null && PLAYER.currentShip.GetType() != typeof(Station))
            {
                SCREEN_MANAGER.goto_screen("engineering");
            }
        }


        public void trip(ShipActor crew, MicroCosm cosm)
        {

        }

        public string getTip()
        {
            if (PLAYER.currentShip != null && PLAYER.currentShip.GetType() != typeof(Station))
            {
                return "Access engineering";
            }
            else
                return "Does nothing";
        }

        public void configure()
        {
            // Treats tiles[0].X as a linear cell index: with cosm.width 20, index 47 gives home
            // (7, 2).
            home = new Point(tiles[0].X % cosm.width,tiles[0].X/cosm.width);

            // With pointLists null nothing is rebuilt, and moduleLists keeps whatever it held
            // before.
            if (pointLists != null)
            {
                // Routes whose index is beyond pointLists.Count are skipped, so moduleLists can
                // end up shorter than routeCount.
                moduleLists = new List<List<Module>[]>(routeCount);
                for (int i = 0; i < routeCount; i++)
                {
                    if (pointLists.Count > i)
                    {
                        // Always three lanes; a null point list yields an empty lane, and offsets
                        // on empty cells or unowned tiles are dropped, so lane positions need not
                        // match point positions.
                        List<Module>[] route = new List<Module>[3];
                        route[0] = new List<Module>();
                        if (pointLists[i][0] != null)
                        {
                            foreach (Point p in pointLists[i][0])
                            {
                                Module m = modFromOffset(p);
                                if (m != null)
                                {
                                    route[0].Add(m);
                                }
                            }
                        }
                        route[1] = new List<Module>();
                        if (pointLists[i][1] != null)
                        {
                            foreach (Point p in pointLists[i][1])
                            {
                                Module m = modFromOffset(p);
                                if (m != null)
                                {
                                    route[1].Add(m);
                                }
                            }
                        }
                        route[2] = new List<Module>();
                        if (pointLists[i][2] != null)
                        {
                            foreach (Point p in pointLists[i][2])
                            {
                                Module m = modFromOffset(p);
                                if (m != null)
                                {
                                    route[2].Add(m);
                                }
                            }
                        }
                        moduleLists.Add(route);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves an offset from home to the module owning that cell, or null. Home (7, 2) plus
        /// (1, -1) on width 20 gives cell 8 + 1 × 20 = 28; offsets must stay inside the grid, since
        /// the index is used without a range check.
        /// </summary>
        private Module modFromOffset(Point p)
        {
            Point offset = home + p;
            int index = offset.X + offset.Y * cosm.width;
            if (cosm.tiles[index] != null)
            {
                if (cosm.tiles[index].owner != null)
                    return cosm.tiles[index].owner;
            }
            return null;
        }
        /// <summary>
        /// Registers this room as the trigger on every non-blocking tile it occupies.
        /// </summary>
        public void setActiveTiles(MicroCosm cosm)
        {
            foreach (ModTile mod in tiles)
            {
                if (!mod.blocking)
                    mod.setTrigger(this);
            }
        }
        public override void animate(float elapsed)
        {
            // Rebuilds the routes lazily before the base animation runs, then clears the flag so
            // it happens only once per request.
            if (refreshNeeded)
            {
                configure();
                refreshNeeded = false;
            }
            base.animate(elapsed);
        }
    }
    public class InterdictorModule:PowerUser
    {
        public float output;
        public float outputCapacity;
        public float useCost;
        public InterdictorModule(ModTile[] list)
            : base(list)
        {
            type = ModuleType.Interdictor;
        }

        public InterdictorModule()
        {
            type = ModuleType.Interdictor;
            output = 0;
        }

        /// <summary>
        /// All or nothing: with useCost 5 and elapsed 0.1, the module needs 0.5 power to run at
        /// full outputCapacity; with less, output drops to 0 and no power is taken.
        /// </summary>
        public override void update(float elapsed)
        {
            float c = useCost * elapsed;
            if (this.functioning && currentPower >= c)
            {
                currentPower -= c;
                output = outputCapacity;
            }
            else
            {
                output = 0;
            }
        }
    }
    public class QuestTriggerRoom : Module, Activateable
    {
        public string roomName;
        /// <summary>
        /// Time since the last firing; animate adds to it, and trip resets it.
        /// </summary>
        float triggerTimer;
        const float triggerCooldown = 1f;
        public QuestTriggerRoom(ModTile[] list)
            : base(list)
        {
            type = ModuleType.quest_trigger;
            active = true;
        }

        public QuestTriggerRoom()
        {
            type = ModuleType.quest_trigger;
            active = true;
        }


        public void activate(Crew crew, MicroCosm cosm, Vector2 target)
        {
        }


        public string getTip()
        {
            return null;
        }
        /// <summary>
        /// Only the player's avatar fires the event, and at most once per triggerCooldown of
        /// accumulated animate time. The timer starts at 0, so the first firing needs at least 1
        /// unit to pass.
        /// </summary>
        public void trip(ShipActor crew, MicroCosm cosm)
        {
            if (crew == PLAYER.avatar)
            {
                if (triggerTimer >= triggerCooldown)
                {
                    triggerTimer = 0f;
                    EVENTS.enterTriggerRoom(this);
                }
            }
        }

        public override void animate(float elapsed)
        {
            triggerTimer += elapsed;
        }

        public void setActiveTiles(MicroCosm cosm)
        {
            foreach (ModTile mod in tiles)
            {
                if (!mod.blocking)
                    mod.setTrigger(this);
            }
        }

    }
    class SinidalCascade : TacticalSystem
    {
        public Vector2 home;

        public float useCost;

        public SinidalCascade(ModTile[] list)
            : base(list)
        {
            type = ModuleType.sinidal_cascade;
        }

        public SinidalCascade()
        {
            type = ModuleType.sinidal_cascade;
        }

        /// <summary>
        /// Converts the linear location into coordinates relative to the grid centre, then shifts
        /// them. With width 10, height 8 and location 23, cell (3, 2) becomes (-2, -2), giving home
        /// (4.5, 0).
        /// </summary>
        public void configure(int width, int height)
        {
            int x = location % width;
            int y = location / width;
            x -= width / 2;
            y -= height / 2;
            home = new Vector2(x+6.5f, y+2);
        }
    }
    public class WarheadConverter : TacticalSystem
    {
        /// <summary>
        /// Only missile factories, magazines and launchers with this same size join the push.
        /// </summary>
        public int sizeCategory;
        public MissileType missileType;
        private float cooldown;
        public WarheadConverter(ModTile[] list)
            : base(list)
        {
            type = ModuleType.warhead_converter;
            spellID = 36;
        }

        public WarheadConverter()
        {
            type = ModuleType.warhead_converter;
            spellID = 36;
        }

        public void configure()
        {
            // A converter that is not functioning changes nothing.
            if (functioning)
            {
                doWarheadPush();
            }
        }

        /// <summary>
        /// Seeds the walk from modules next to this converter's outside-facing tiles, then spreads
        /// through factories and magazines. Launchers get new missiles but are never expanded, so
        /// the walk stops at them. visited keeps each module from being queued twice.
        /// </summary>
        public void doWarheadPush()
        {
            List<Module> visited = new List<Module>();
            // Despite its name this is a Queue, so modules are handled breadth-first in the order
            // they are found.
            Queue<Module> dfsStack = new Queue<Module>();
            
            for (int i = 0; i < tiles.Length; i++)
            {
                if (tiles[i].preferOutside)
                {
                    // Each tile has eight neighbour slots, and any of them may be null or unowned.
                    for (int j = 0; j < 8; j++)
                    {
                        ModTile mod = tiles[i].neighbors[j];
                        if (mod != null && mod.owner != null && !visited.Contains(mod.owner))
                        {
                            if (mod.owner.type == ModuleType.missile_magazine ||mod.owner.type == ModuleType.missile_factory ||mod.owner.type == ModuleType.launcher)
                            {
                                if (mod.owner.type == ModuleType.missile_factory)
                                {
                                    MissileFactory m = mod.owner as MissileFactory;
                                    if (m.sizeCategory == sizeCategory)
                                    {
                                        visited.Add(mod.owner);
                                        dfsStack.Enqueue(mod.owner);
                                    }
                                }
                                else if (mod.owner.type == ModuleType.missile_magazine)
                                {
                                    MissileMagazine m = mod.owner as MissileMagazine;
                                    if (m.sizeCategory == sizeCategory)
                                    {
                                        visited.Add(mod.owner);
                                        dfsStack.Enqueue(mod.owner);
                                    }
                                }
                                else if (mod.owner.type == ModuleType.launcher)
                                {
                                    Launcher l = mod.owner as Launcher;
                                    if (l.sizeCategory == sizeCategory)
                                    {
                                        visited.Add(mod.owner);
                                        dfsStack.Enqueue(mod.owner);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            while (dfsStack.Count > 0)
            {
                Module m = dfsStack.Dequeue();
                if (m.type == ModuleType.missile_factory)
                {
                    MissileFactory f = m as MissileFactory;
                    // Factories take the new type and spread only through their outside-facing
                    // tiles, as the converter does.
                    f.missileType = missileType;
                    for (int i = 0; i < m.tiles.Length; i++)
                    {
                        if (m.tiles[i].preferOutside)
                        {
                            for (int j = 0; j < 8; j++)
                            {
                                ModTile mod = m.tiles[i].neighbors[j];
                                if (mod != null && mod.owner != null && !visited.Contains(mod.owner))
                                {
                                    if (mod.owner.type == ModuleType.missile_magazine || mod.owner.type == ModuleType.missile_factory || mod.owner.type == ModuleType.launcher)
                                    {
                                        if (mod.owner.type == ModuleType.missile_factory)
                                        {
                                            MissileFactory m2 = mod.owner as MissileFactory;
                                            if (m2.sizeCategory == sizeCategory)
                                            {
                                                visited.Add(mod.owner);
                                                dfsStack.Enqueue(mod.owner);
                                            }
                                        }
                                        else if (mod.owner.type == ModuleType.missile_magazine)
                                        {
                                            MissileMagazine m2 = mod.owner as MissileMagazine;
                                            if (m2.sizeCategory == sizeCategory)
                                            {
                                                visited.Add(mod.owner);
                                                dfsStack.Enqueue(mod.owner);
                                            }
                                        }
                                        else if (mod.owner.type == ModuleType.launcher)
                                        {
                                            Launcher l = mod.owner as Launcher;
                                            if (l.sizeCategory == sizeCategory)
                                            {
                                                visited.Add(mod.owner);
                                                dfsStack.Enqueue(mod.owner);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (m.type == ModuleType.missile_magazine)
                {                    
                    MissileMagazine f = m as MissileMagazine;
                    // Only a magazine that already holds a missile gets a new one; empty magazines
                    // stay empty.
                    if (f.missile != null)
                    {
                        f.missile = MISSILEBAG.createMissile(missileType);
                    }
                    // Unlike factories, magazines spread through the neighbours of every tile, not
                    // just outside-facing ones.
                    for (int i = 0; i < m.tiles.Length; i++)
                    {                        
                        for (int j = 0; j < 8; j++)
                        {
                            ModTile mod = m.tiles[i].neighbors[j];
                            if (mod != null && mod.owner != null && !visited.Contains(mod.owner))
                            {
                                if (mod.owner.type == ModuleType.missile_magazine || mod.owner.type == ModuleType.missile_factory || mod.owner.type == ModuleType.launcher)
                                {
                                    if (mod.owner.type == ModuleType.missile_factory)
                                    {
                                        MissileFactory m2 = mod.owner as MissileFactory;
                                        if (m2.sizeCategory == sizeCategory)
                                        {
                                            visited.Add(mod.owner);
                                            dfsStack.Enqueue(mod.owner);
                                        }
                                    }
                                    else if (mod.owner.type == ModuleType.missile_magazine)
                                    {
                                        MissileMagazine m2 = mod.owner as MissileMagazine;
                                        if (m2.sizeCategory == sizeCategory)
                                        {
                                            visited.Add(mod.owner);
                                            dfsStack.Enqueue(mod.owner);
                                        }
                                    }
                                    else if (mod.owner.type == ModuleType.launcher)
                                    {
                                        Launcher l = mod.owner as Launcher;
                                        if (l.sizeCategory == sizeCategory)
                                        {
                                            visited.Add(mod.owner);
                                            dfsStack.Enqueue(mod.owner);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (m.type == ModuleType.launcher)
                {
                    Launcher l = m as Launcher;
                    Missile x;
                    // Swaps one missile per push: the front missile is removed and a new one joins
                    // the back. A tube of three old missiles becomes two old and one new.
                    if (l.tube != null && l.tube.Count > 0 && l.tube.TryDequeue(out x))
                    {
                        l.tube.Enqueue(MISSILEBAG.createMissile(missileType));
                    }
                }
            }
        }
    }
    public class WarpCoil:PowerUser
    {
        /// <summary>
        /// Power taken per update call, not scaled by elapsed time.
        /// </summary>
        public float maintainCost = 1;
        public float output = 10000f;
        public float boostRatio = 1;
        /// <summary>
        /// Floor for getWarpSpeed, however heavy the ship.
        /// </summary>
        public const float MinWarpSpeed = 9000f;
        public WarpCoil(ModTile[] list):
            base(list)
        {
            type = ModuleType.warp_coil;
            functionalPercent = .96f;
        }

        public WarpCoil()
        {
            type = ModuleType.warp_coil;
            functionalPercent = .96f;
        }

        /// <summary>
        /// Unless the break comes from shard removal, it announces the lost drive and drops all
        /// stored power.
        /// </summary>
        public override void whenBroken(bool shardRemoval)
        {
            if (!shardRemoval && cosm != null)
            {
                cosm.announce("-travel drive", 1);
                currentPower = 0;
            }
        }

        /// <summary>
        /// A boost raises speed and drain by 1.5×, then update decays the ratio by elapsed until it
        /// is back at 1.
        /// </summary>
        public override void onBoosted()
        {
            boostRatio = 1.5f;
        }
        public override void update(float elapsed)
        {
            if (functioning && currentPower >= maintainCost)
            {
                // The drain is scaled by the boost, so a boosted coil takes 1.5 power per update.
                currentPower -= maintainCost * boostRatio;
                // This method sets warpCapable to true but never resets it.
                cosm.warpCapable = true;
                float warpSpeed = getWarpSpeed(this.cosm.mass);
                warpSpeed *= boostRatio;

                // The rate is only ever raised here, so with several coils the fastest one wins.
                if (cosm.warpRate.data < warpSpeed)
                {
                    cosm.warpRate.data = warpSpeed;
                }
            }
            if (boostRatio > 1)
            {
                boostRatio -= elapsed;
                if (boostRatio < 1)
                    boostRatio = 1;
            }
        }
        public float getWarpSpeed(ulong shipMass)
        {
            // Mass is halved with integer division before the float subtraction: output 10000 with
            // mass 1000 gives 9500, and mass 4000 would give 8000, which the floor lifts to 9000.
            return Math.Max(output - (float)(shipMass/2), MinWarpSpeed);
        }

    }
    public class SpawnSmallMonster : MonsterSkill
    {
        
        /// <summary>
        /// Monsters spawned by this skill that are still alive and within 32 of the source; it
        /// limits how many more get spawned.
        /// </summary>
        private List<Monster> atSpawn = new List<Monster>();
        private float shotTimer;
        private const float shotDuration = 30; 
        public override void activate(Monster source, MicroCosm cosm, Vector2 target)
        {
            // Fires only when the timer reaches 30, then restarts it at a random 0 to 5, so later
            // spawns come 25 to 30 units apart. The first spawn needs 30 units of update time.
            if (shotTimer >= shotDuration)
            {
                shotTimer = RANDOM.Next(6);
                // A target more than 600 away makes the spawn freeze.
                bool freeze = Vector2.Distance(source.position, target) > 600;

                // Pruning happens before the count check, so dead or wandering monsters free up
                // room.
                atSpawn.RemoveAll(m => m.dead || Vector2.Distance(m.position,source.position) > 32);

                foreach (Monster m in atSpawn)
                {
                    if (freeze)
                    {
                        // Freezes until the next possible spawn: with shotTimer reset to 4,
                        // monsters stay frozen for 26.
                        m.freezeTimer = shotDuration - shotTimer;
                    }
                    else
                    {
                        // A nearby target releases any monsters frozen by earlier spawns.
                        m.freezeTimer = 0;
                    }
                }

                // The cap is checked before spawning 1 or 2, so 23 tracked monsters can grow to
                // 25.
                if (atSpawn.Count < 24)
                {
                    int spawnCount = RANDOM.Next(2) + 1;
                    for (int i = 0; i < spawnCount; i++)
                    {
                        Monster newMonster = new Monster(6);
                        newMonster.position = source.position;
                        // Each axis is offset by a uniform amount in [-32, 32).
                        newMonster.position.X += (float)RANDOM.NextDouble() * 64f - 32f;
                        newMonster.position.Y += (float)RANDOM.NextDouble() * 64f - 32f;
                        newMonster.spawned = true;
                        atSpawn.Add(newMonster);
                        if (freeze)
                        {
                            newMonster.freezeTimer = shotDuration - shotTimer;
                        }
                        cosm.monsters.Add(newMonster);
                    }
                }
            }
            
        }

        public override void update(float elapsed, Monster monster)
        {
            // The timer stops growing once it reaches shotDuration and waits there for the next
            // activate.
            if (shotTimer < shotDuration)
            {
                shotTimer += elapsed;
            }
        }
    }
}
