/*
 * Holds one sector of the game world: ships keyed by id, stations, shards, two bullet lists
 * (locally fired and network), missiles, corpses, animations, a rectangle-tree index of terrain
 * and an optional one of cloud colliders. Points of interest arrive as parallel position and
 * string arrays, and their "cloud..." and "deposit..." entries feed buildCloudGeometry and
 * generateOreSpawners. checkCollisions runs bullets and missiles against ships, terrain, stations,
 * other missiles and corpses. It collects consumed objects in remove lists and flushes them
 * between phases, so no collection changes while it is enumerated. The report methods forward to
 * EVENTS, several other virtual methods do nothing here and can be overridden, and the eight
 * neighbor slots let ship lookups reach adjacent sectors.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using WaywardExtensions;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using CoOpSpRpG.Structs;
using CoOpSpRpG.Gameplay_Management;
using CoOpSpRpG.Static;

namespace CoOpSpRpG
{
    /// <summary>
    /// the active game
    /// session containing all 
    /// critical game object 
    /// info and collision data
    /// </summary>
    public class BattleSession : UpdateRoot
    {
        /// <summary>
        /// size is 200000
        /// </summary>
        static public float sessionSize = 200000;
        /// <summary>
        /// rectangle in absolute coordinates
        /// </summary>
        static public Rectangle sessionArea = new Rectangle((int)(-sessionSize * 0.5f),(int)(-sessionSize * 0.5f), (int)sessionSize,(int)sessionSize);

        /// <summary>
        /// Sector coordinate of this session. It is stamped onto ships as they are added, passed to
        /// new deposits, used as the oreTracker key and given to CHARACTER_DATA.gateLookup.
        /// </summary>
        public Point grid;
        /// <summary>
        /// Stays null until buildCloudGeometry finds at least one cloud entry; doCloudInteractions
        /// does nothing while it is null.
        /// </summary>
        public RectangleTree<CloudCollider> cloudyColliders;
        public float width = 200000f;

        public SectorTerrainList terrainInfo;

        /// <summary>
        /// Spatial index of terrain keyed by each item's bBox over sessionArea. The tracing,
        /// obstacle, clearing and bullet tests all query it, and reboot replaces it with an empty
        /// tree.
        /// </summary>
        public RectangleTree<SpaceTerrain> terrain;
        /// <summary>
        /// neighbors will be deleted by the session
        /// </summary>
        public BattleSession[] neighbors;
        /// <summary>
        /// if one of these is null then they are experiencing net lag and should not be updated
        /// order is as thus:
        ///        |
        ///        |
        ///        |
        ///        |
        ///        |
        /// 0,1,2  |
        /// 3,4,5  |
        /// 6,7,8  |
        /// 
        /// array consistent with Levels Neighbors
        /// </summary>
        public static Rectangle[] neighborCollides = 
        {
                    new Rectangle(-300000, -300000, 200000, 200000), 
                    new Rectangle(-100000, -300000, 200000, 200000),
                    new Rectangle(100000, -300000, 200000, 200000), 
                    new Rectangle(-300000, -100000, 200000, 200000),
                    
                    new Rectangle(100000, -100000, 200000, 200000), 
                    new Rectangle(-300000, 100000, 200000, 200000),
                    new Rectangle(-100000, 100000, 200000, 200000), 
                    new Rectangle(100000, 100000, 200000, 200000),
                
                
        };
        /// <summary>
        /// Offsets for the eight surrounding sectors, each one sessionSize apart. Like
        /// neighborCollides, the centre cell of the 3x3 layout is left out, so index 3 is the west
        /// cell (-200000, 0) and index 4 is the east cell (200000, 0).
        /// </summary>
        public static Vector2[] neighborOffsets =
        {
                    new Vector2(-200000, -200000), 
                    new Vector2(0, -200000),
                    new Vector2(200000, -200000), 
                    new Vector2(-200000, 0),
                    
                    new Vector2(200000, 0), 
                    new Vector2(-200000, 200000),
                    new Vector2(0, 200000), 
                    new Vector2(200000, 200000),
                
            
        };

        /// <summary>
        /// Every ship in the sector, keyed by its id. addLocalShip writes through the indexer, so a
        /// repeated id replaces the earlier ship unless CONFIG.debugID makes it throw.
        /// </summary>
        public Dictionary<ulong, Ship> allShips;
        public Dictionary<ulong, Bullet> allBullets;
        public List<Shard> shards;

        /// <summary>
        /// Bullets fired in this session. Hits and expiries are first collected in myRemove and
        /// taken out only after the enumeration, because a List cannot change while foreach walks
        /// it.
        /// </summary>
        public List<Bullet> myBullets;
        public List<Bullet> myRemove;
        /// <summary>
        /// The second bullet list, handled in its own phase of checkCollisions with the same
        /// deferred removal through netRemove.
        /// </summary>
        public List<Bullet> netBullets;
        public List<Bullet> netRemove;

        /// <summary>
        /// Reusable scratch list that terrain.GetItems fills in checkCollisions and addLocalShip;
        /// its contents belong to whichever query filled it last.
        /// </summary>
        public List<SpaceTerrain> rocks = new List<SpaceTerrain>();
        public List<Station> stations;
        public List<CargoPod> cargo;
        public List<Crew> corpses;
        /// <summary>
        /// Thread-safe queue for new corpses, kept apart from the corpses list that bullets are
        /// tested against.
        /// </summary>
        public ConcurrentQueue<Crew> newcorpses;

        public List<OreRock> ore = new List<OreRock>();
        public float oreCheckTimer = 60;

        public List<POEIcon> icons;
        public List<Vector3> interdictors;

        public List<Missile> allMissiles;
        /// <summary>
        /// Missiles finished during a phase; checkCollisions finalizes them and drops them from
        /// allMissiles before the next phase.
        /// </summary>
        public List<Missile> missileRemove;

        public struct Cloud
        {
            public Vector3 position;
            public float rotation;
            public float size;
            public Color color;

            public Cloud(Vector3 pos, float rot, float s, Color c)
            {
                position = pos;
                rotation = rot;
                size = s;
                color = c;
            }
        }

        /// <summary>
        /// A circular cloud area stored in cloudyColliders. bBox is the square enclosing the circle
        /// so the tree can find it, and type holds the one-letter kind ("e" or "p") taken from the
        /// point-of-interest string.
        /// </summary>
        public struct CloudCollider
        {
            public Vector2 position;
            public float radius;
            public Rectangle bBox;
            public string type;

            public Vector3 position3D;
            public float rotation;
            public float scale;
            public Color color;
            public CloudType cloudType;
        }

        /// <summary>
        /// One shared effect object. doCloudInteractions removes and re-adds this same reference on
        /// every ship's status, so all ships under cover hold the same instance.
        /// </summary>
        private ConcealmentEffect cloudCoverEffectInstance = new ConcealmentEffect(.2f);

        /// <summary>
        /// Both start empty; buildCloudGeometry reallocates them to the number of cloud entries it
        /// counts.
        /// </summary>
        public Cloud[] clouds = new Cloud[0];
        public CloudType[] cloudTypes = new CloudType[0];

        public int terrainBatches;

        /// <summary>
        /// Live animations; doImpulse pushes the SmokeParticle and SimplePointAnim entries in this
        /// list.
        /// </summary>
        public List<Animation> animations;
        public List<Animation> particleTrash;
        public Queue<Animation> newAnims;

        #region LIGHTING
        public Color lightColor = Color.Green;
        public Color ambLightColor = Color.Green;
        public Color fogColor = new Color(0, 0, 0, 0);
        public float lightIntensity = 1;
        #endregion

        public bool paused;

        /// <summary>
        /// Counter for missile ids handed out by localFireShot(Missile); the first missile gets 0.
        /// </summary>
        protected ulong bulletId;
        public Queue<Ship> shardsCreated;

        /// <summary>
        /// Created in initLists with a back-reference to this session.
        /// </summary>
        public ShipAIManager ai;
        /// <summary>
        /// Instance generator used only by the unhide entry path; every other random placement here
        /// uses the shared RANDOM.
        /// </summary>
        Random rand;

        //the environment closes the space 
        //of the session in by repeating
        //it every n amount of units 
        //(n = 200000).  in this way the relative 
        //positions of things in this session
        //can have the same relative position
        //if they were in the adjacent grid
        //to the east, for example.

        public int bloomSettings = 0;
        #region Starfield Reletive Position Vars
        /// <summary>
        /// holds x position of the player in the last xth update
        /// </summary>
        public int nearStarX = 0;
        /// <summary>
        /// holds the y position of the player in the last xth update
        /// </summary>
        public int nearStarY = 0;
        /// <summary>
        /// counts the current place of range in micro-stepping process
        /// </summary>
        public int interdictStepper;
        
        #endregion

        protected float interdictTimer;

        protected List<Ship> sessionGarbage;

        /// <summary>
        /// Not assigned in this class. It has to be set before generateOreSpawners finds any
        /// deposit, since that method writes into its spawners map and queues.
        /// </summary>
        public OreTracker oreTracker;

        /// <summary>
        /// Parallel arrays: valuesOfInterest[i] describes the point at pointsOfInterest[i], for
        /// example "cloud_e_650" or "deposit_thrullium". Both readers index the strings by the
        /// points array's length.
        /// </summary>
        public Vector2[] pointsOfInterest;
        public string[] valuesOfInterest;

        public List<DepositeBasic> deposits = new List<DepositeBasic>();

        public string gateName;
        public Vector2 gateSpot;

        /// <summary>
        /// Only meaningful while dbGateExists is true; findDBGate leaves the previous value in
        /// place when the lookup fails.
        /// </summary>
        public Vector2 dbGateSpot;
        public bool dbGateExists = false;
        /// <summary>
        /// When set, setShipPosition and changeShipPosition repeat every move on this object as
        /// well.
        /// </summary>
        public UpdateRoot rootRef;

        protected NavigationManager navManager;
        public NavigationManager NavManager
        {
            get { return navManager; }
        }
        /// <summary>
        /// The navigation manager is built and initialised before initLists runs, with a
        /// back-reference to this half-built session. Any collection its Init touches is therefore
        /// still null, except those with field initialisers.
        /// </summary>
        public BattleSession()
        {
            navManager = new NavigationManager(this);
            navManager.Init();
            initLists();
                
        }

        /// <summary>
        /// Releases the navigation manager when the session is collected. After deleteNavManager
        /// the field is null and this does nothing.
        /// </summary>
        ~BattleSession()
        {
            if (navManager != null)
                navManager.CleanUp();
            navManager = null;
        }

        /// <summary>
        /// Allocates every per-session collection. terrain covers sessionArea, and the eight
        /// neighbor slots start null, which the ship lookups treat as absent.
        /// </summary>
        protected void initLists()
        {
            neighbors = new BattleSession[8];
            myBullets = new List<Bullet>();
            netBullets = new List<Bullet>();
            myRemove = new List<Bullet>();
            netRemove = new List<Bullet>();
            animations = new List<Animation>();
            particleTrash = new List<Animation>();
            shardsCreated = new Queue<Ship>();
            shards = new List<Shard>();
            newAnims = new Queue<Animation>();
            allBullets = new Dictionary<ulong, Bullet>();
            allShips = new Dictionary<ulong, Ship>();
            cargo = new List<CargoPod>();
            sessionGarbage = new List<Ship>();
            interdictors = new List<Vector3>();
            ai = new ShipAIManager();
            ai.session = this;
            rand = new Random();

            allMissiles = new List<Missile>();
            missileRemove = new List<Missile>();

            stations = new List<Station>();
            terrain = new RectangleTree<SpaceTerrain>((x) => x.bBox, sessionArea);
            corpses = new List<Crew>();
            newcorpses = new ConcurrentQueue<Crew>();
        }

        /// <summary>
        /// Checks this session, then each non-null direct neighbor, and returns on the first hit;
        /// neighbors of neighbors are not visited.
        /// </summary>
        public bool recurseIterateShipExists(ulong id)
        {
            if (allShips.ContainsKey(id))
                return true;
            for (int i = 0; i < 8; i++)
            {
                if (neighbors[i] != null)
                {
                    if (neighbors[i].allShips.ContainsKey(id))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// iterates through contents of all neighbors
        /// and session
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Ship> recurseIterateAllShips()
        {
            // Lazily yields this session's ships, then each non-null neighbor's. A ship present in
            // two dictionaries is yielded twice, and changing any of the dictionaries
            // mid-enumeration makes the Dictionary enumerator throw.
            foreach (var item in allShips.Values)
                yield return item;
            for (int i = 0; i < 8; i++)
            {
                if (neighbors[i] != null)
                {
                    foreach (var item in neighbors[i].allShips.Values)
                        yield return item;
                }
            }
        }

        /// <summary>
        /// Both role checks return false in this class; derived sessions can override them.
        /// </summary>
        public virtual Boolean isRemoteClient()
        {
            return false;
        }

        public virtual Boolean isServer()
        {
            return false;
        }

        public virtual void pause()
        {
            paused = true;
        }

        public virtual void unpause()
        {
            paused = false;
        }

        /// <summary>
        /// Empty and not virtual, unlike the other report methods, so a derived session cannot
        /// change it.
        /// </summary>
        public void reportItemUse(Crew source, MicroCosm cosm, Vector2 target, byte[] payload)
        {
        }

        public virtual void reportSpellMessage(byte[] data, Ship ship, SystemSpell spell)
        {
        }

        /// <summary>
        /// The report methods only forward to EVENTS; an override that does not call the base skips
        /// that forwarding.
        /// </summary>
        public virtual void reportDock(Boolean docked, Ship parent, Ship child)
        {
            EVENTS.reportDock(docked, parent, child);
        }

        public virtual void reportTurretFired(Ship ship, Turret turret, Bullet bullet, Vector2 aim, bool isBeam)
        {
            EVENTS.reportTurretFired(ship, turret, bullet, aim, isBeam);
        }

        public virtual void reportBulletCreated(Bullet bullet)
        {
            EVENTS.reportBulletCreated(bullet);
        }

        public virtual void reportMissile(Ship ship, Missile m)
        {
            EVENTS.reportMissile(ship, m);
        }

        public virtual void reportMissileHit(Actor hit, Missile m)
        {
            EVENTS.reportMissileHit(hit, m);
        }

        public virtual void reportBeamActive(byte direction, byte emitterIndex, Vector2 end, Ship origin, Ship hit, BeamParticleRev3 particle)
        {
            EVENTS.reportBeamActive(direction, emitterIndex, end, origin, hit, particle);
        }

        /// <summary>
        /// corpseDetection and cargoDetection do nothing in this class.
        /// </summary>
        public virtual void corpseDetection(Crew c)
        {
        }

        public virtual void cargoDetection(Vector2 position, bool added)
        {
        }

        #region DATA INTERFACE
        /// <summary>
        /// The data interface methods from here to discovery are empty in this class and are not
        /// virtual.
        /// </summary>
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

        public void discovery(byte type)
        {
        }

        /// <summary>
        /// Adds a debug deposit at the fixed local spot (300, -100) for the current grid. It only
        /// reaches oreTracker if generateOreSpawners later registers the deposits list.
        /// </summary>
        public void debugDepositeCreate()
        {
            deposits.Add(new DepositeBasic(WaywardExtensions.DepositeType.debug, new Vector2(300, -100), grid));
        }

        /// <summary>
        /// Builds cloud points from noise on a 400 by 400 grid and replaces pointsOfInterest and
        /// valuesOfInterest with them. Integer division gives a cell spacing of 500, so maxDepth is
        /// 650 and midDepth is 250. Each value string carries 650, 500 or 250 as its last field,
        /// and buildCloudGeometry later reads that field as the cloud radius.
        /// </summary>
        public void debugCloudCreate()
        {
            float threshold = .25f;
            float dif = threshold / 8f;
            float cloudThreshold = 1.5f;
            int gridsize = 400;
            float distance = (200000 / gridsize);
            float maxDepth = distance * 1.3f;
            float midDepth = distance / 2f;
            List<Vector3> noisyPoints = new List<Vector3>();
            for (int i = 0; i < gridsize; i++)
            {
                for (int j = 0; j < gridsize; j++)
                {
                    // Two noise layers are summed: a fine one stepping 0.25 per cell and a coarse
                    // one stepping 0.25 / 8 = 0.03125 per cell.
                    float noise = NOISE.GetNoise(j * threshold, i * threshold, 10);
                    noise += NOISE.GetNoise(j * dif, i * dif, 200);
                    // A sum above 1.5 always places a 650 cloud. Between 1.4 and 1.5, a roll of 2
                    // from Next(3) (one chance in three) places a 500 cloud; if that roll fails,
                    // the next branch rolls again and may place a 250 cloud. Between 1.3 and 1.4,
                    // only that second one-in-three roll applies.
                    if (noise > cloudThreshold)
                    {
                        // Column j maps to x = j * 500 - 100000, plus up to 100 units of jitter
                        // either way. The 400 columns therefore span -100000 to 99500, matching
                        // sessionArea, and rows map to y the same way.
                        Vector3 pos = new Vector3(j * distance + (float)RANDOM.getRandomNumberUniform(-100, 100) - 100000, i * distance + (float)RANDOM.getRandomNumberUniform(-100, 100) - 100000, maxDepth);
                        noisyPoints.Add(pos);
                    }
                    else if (noise > cloudThreshold - .1 && RANDOM.Next(3) > 1)
                    {
                        Vector3 pos = new Vector3(j * distance + (float)RANDOM.getRandomNumberUniform(-100, 100) - 100000, i * distance + (float)RANDOM.getRandomNumberUniform(-100, 100) - 100000, distance);
                        noisyPoints.Add(pos);
                    }
                    else if (noise > cloudThreshold - .2 && RANDOM.Next(3) > 1)
                    {
                        Vector3 pos = new Vector3(j * distance + (float)RANDOM.getRandomNumberUniform(-100, 100) - 100000, i * distance + (float)RANDOM.getRandomNumberUniform(-100, 100) - 100000, midDepth);
                        noisyPoints.Add(pos);
                    }
                }
            }
            pointsOfInterest = new Vector2[noisyPoints.Count];
            valuesOfInterest = new string[noisyPoints.Count];
            for (int i = 0; i < noisyPoints.Count; i++)
            {
                pointsOfInterest[i] = new Vector2(noisyPoints[i].X, noisyPoints[i].Y);
                // The depth becomes the radius field, so a point at depth 650 gets "cloud_e_650".
                valuesOfInterest[i] = "cloud_e_" + (int)noisyPoints[i].Z;
            }
        }

        /// <summary>
        /// Rebuilds cloud colliders from the points of interest in two passes. The first pass
        /// counts values starting with "cloud" in any letter case, and the second parses them.
        /// valuesOfInterest must be at least as long as pointsOfInterest.
        /// </summary>
        public void buildCloudGeometry()
        {
            int halfWidth = SCREEN_MANAGER.GameArt[49].Width / 2;

            if (valuesOfInterest != null)
            {
                int cloudCount = 0;
                for (int i = 0; i < pointsOfInterest.Length; i++)
                {
                    if (valuesOfInterest[i].ToLower().StartsWith("cloud"))
                    {
                        cloudCount++;
                    }
                }
                // With no cloud entries, the existing collider tree (if any) and the cloud arrays
                // are kept as they were.
                if (cloudCount > 0)
                {
                    cloudyColliders = new RectangleTree<CloudCollider>((x) => x.bBox, sessionArea);

                    clouds = new Cloud[cloudCount];
                    cloudTypes = new CloudType[cloudCount];
                    int possibleCloudCount = 0;
                    for (int i = 0; i < pointsOfInterest.Length; i++)
                    {
                        if (valuesOfInterest[i].ToLower().StartsWith("cloud"))
                        {
                            // Only strings that split into exactly three parts with an integer
                            // last part are used. "cloud_e_650" gives kind "e" and radius 650,
                            // while "cloud_e" or "cloud_e_big" is skipped.
                            string[] vals = valuesOfInterest[i].Split('_');
                            if (vals.Length == 3)
                            {
                                int size;
                                if (Int32.TryParse(vals[2], out size))
                                {
                                    String cloudType = vals[1];
                                    CloudCollider newCol;
                                    // Kind matching is case-sensitive even though the prefix test
                                    // is not; kinds other than "e" and "p" add no collider.
                                    switch (cloudType)
                                    {
                                        case "e":
                                            newCol = new CloudCollider();
                                            newCol.position = new Vector2(pointsOfInterest[i].X, pointsOfInterest[i].Y);
                                            // Both kinds get a random height between -25 and 300,
                                            // a random rotation over a full turn, and a black
                                            // colour whose alpha comes from getRandomNumber with
                                            // bounds 0.55 and 0.75. The two kinds differ only in
                                            // cloudType.
                                            newCol.position3D = new Vector3(pointsOfInterest[i].X, pointsOfInterest[i].Y, (float)RANDOM.getRandomNumberUniform(-25, 300));
                                            newCol.rotation = (float)RANDOM.getRandomNumberUniform(0, Math.PI * 2);
                                            newCol.radius = size;
                                            newCol.color = new Color(0, 0, 0, (float)RANDOM.getRandomNumber(.55f, .75));
                                            newCol.type = vals[1];
                                            // Square box around the circle: a radius of 650
                                            // centred at (1000, 2000) gives the rectangle (350,
                                            // 1350, 1300, 1300).
                                            newCol.bBox = new Rectangle((int)(newCol.position.X - size), (int)(newCol.position.Y - size), size * 2, size * 2);
                                            newCol.cloudType = CloudType.environment;
                                            cloudyColliders.Add(newCol);
                                            break;
                                        case "p":
                                            newCol = new CloudCollider();
                                            newCol.position = new Vector2(pointsOfInterest[i].X, pointsOfInterest[i].Y);
                                            newCol.position3D = new Vector3(pointsOfInterest[i].X, pointsOfInterest[i].Y, (float)RANDOM.getRandomNumberUniform(-25, 300));
                                            newCol.rotation = (float)RANDOM.getRandomNumberUniform(0, Math.PI * 2);
                                            newCol.radius = size;
                                            newCol.color = new Color(0, 0, 0, (float)RANDOM.getRandomNumber(.55f, .75));
                                            newCol.cloudType = CloudType.plasma;
                                            newCol.type = vals[1];
                                            newCol.bBox = new Rectangle((int)(newCol.position.X - size), (int)(newCol.position.Y - size), size * 2, size * 2);
                                            cloudyColliders.Add(newCol);
                                            break;
                                        default:
                                            break;
                                    }


                                    possibleCloudCount++;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Refreshes each ship's cloud cover: the effect is removed first and added back only if
        /// the ship's centre is inside an "e" cloud, so leaving a cloud clears it on the next call.
        /// Colliders are fetched by the ship's position as a point, and the first one whose circle
        /// contains the ship decides the outcome. If that one is a "p" cloud, the loop stops
        /// without cover even when an "e" cloud also overlaps.
        /// </summary>
        public void doCloudInteractions()
        {
            if (cloudyColliders != null)
            {
                foreach (var ship in allShips.Values)
                {
                    ship.status.Remove(cloudCoverEffectInstance);
                    Point shipGrid = new Point((int)ship.position.X, (int)ship.position.Y);
                    foreach (CloudCollider col in cloudyColliders.GetItems(shipGrid))
                    {
                        if (Vector2.Distance(ship.position, col.position) <= col.radius)
                        {
                            if (col.type == "e")
                            {
                                ship.status.Add(cloudCoverEffectInstance);
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the absolute state, then repeats the call on rootRef; the forward happens even when
        /// ship is null.
        /// </summary>
        public void setShipPosition(Ship ship, Vector2 position, Vector2 velocity, float rotation, float rotationVelocity)
        {
            if (ship != null)
            {
                ship.position = position;
                ship.velocity = velocity;
                ship.rotationAngle = rotation;
                ship.rotationVelocity = rotationVelocity;
            }
            if (rootRef != null)
                rootRef.setShipPosition(ship, position, velocity, rotation, rotationVelocity);
        }

        /// <summary>
        /// Works like setShipPosition, but adds each value as a delta instead of assigning it.
        /// </summary>
        public void changeShipPosition(Ship ship, Vector2 positionChange, Vector2 velocityChange, float rotationChange, float rotationVelocityChange)
        {
            if (ship != null)
            {
                ship.position += positionChange;
                ship.velocity += velocityChange;
                ship.rotationAngle += rotationChange;
                ship.rotationVelocity += rotationVelocityChange;
            }
            if (rootRef != null)
                rootRef.changeShipPosition(ship, positionChange, velocityChange, rotationChange, rotationVelocityChange);
        }

        /// <summary>
        /// The parent argument is ignored; this simply runs update.
        /// </summary>
        public void updateViaRoot(float elapsed, UpdateRoot parent)
        {
            update(elapsed);
        }

        /// <summary>
        /// The flag is cleared first so a failed lookup reports no gate, while dbGateSpot keeps its
        /// old value.
        /// </summary>
        public void findDBGate(int type)
        {
            dbGateExists = false;
            Vector2 spot;
            if (CHARACTER_DATA.gateLookup(grid, out spot,type))
            {
                dbGateExists = true;
                dbGateSpot = spot;
            }
        }

        /// <summary>
        /// The base update only advances the navigation manager; collisions, docking and cloud
        /// checks are not run here.
        /// </summary>
        public virtual void update(float elapsed)
        {
            if (navManager != null)
                navManager.Update(elapsed);
        }

        /// <summary>
        /// executed on e-scape momments for proc-gen of ore
        /// </summary>

        public void generateOreSpawners()
        {
            // Turns "deposit..." points of interest into deposits by parsing the text after the
            // first underscore as a DepositeType name, so "deposit_thrullium" yields thrullium.
            // Enum.Parse is case-sensitive and throws for a name that is not in the enum. A value
            // with no underscore makes IndexOf return -1, so the whole string is parsed.
            if (this.pointsOfInterest != null)
            {
                
                for (int i = 0; i < this.pointsOfInterest.Length; i++)
                {
                    if (this.valuesOfInterest[i].ToLower().StartsWith("deposit"))
                    {
                        String depositType = this.valuesOfInterest[i].Substring(this.valuesOfInterest[i].IndexOf('_') + 1);
                        if (depositType != "")
                        {
                            WaywardExtensions.DepositeType newDepType = WaywardExtensions.DepositeType.thrullium;
                            newDepType = (WaywardExtensions.DepositeType)Enum.Parse(typeof(WaywardExtensions.DepositeType), depositType);
                            deposits.Add(new DepositeBasic(newDepType, this.pointsOfInterest[i], this.grid));
                        }
                    }
                }

                // The deposits list itself becomes the spawner list for this grid, including
                // anything added earlier such as the debug deposit, and the grid is queued on both
                // spawnerGenerations and oreSpawnEvent. Each call appends the matching points to
                // the same list again.
                if (deposits.Count > 0)
                {
                    oreTracker.spawners[this.grid] = deposits;
                    oreTracker.spawnerGenerations.Enqueue(this.grid);
                    oreTracker.oreSpawnEvent.Enqueue(this.grid);
                }
            }
        }

        /// <summary>
        /// Drops the manager without calling CleanUp. Afterwards update and removeTerrain skip it,
        /// and the finalizer has nothing to release.
        /// </summary>
        public void deleteNavManager()
        {
            navManager = null;
        }

        public void dataPassUpdate(DatabaseHandler database)
        {
        }

        /// <summary>
        /// For every ship that has docking enabled and dock spots, clears its dockAvailable pair.
        /// It then compares the ship's spots against those of every other docking ship it is not
        /// already attached to, and then against stations. A pair counts as available when the
        /// spots face each other within 0.4 radians and are less than 24 units apart; later matches
        /// overwrite earlier ones. For the player's ship it also tracks the nearest spot pair
        /// regardless of alignment, and that pair drives the dock assist afterwards.
        /// </summary>
        protected virtual void checkDocking(float elapsed)
        {
            DockSpot ship1closest = null;
            DockSpot ship2closest = null;
            Ship ship2 = null;
            // Player pairs farther than 10000 units are never recorded. If no player pair is
            // found, pDist stays at 10000, which keeps the assist below from running.
            float pDist = 10000;
            foreach (var ship1 in allShips.Values)
            {
                ship1.dockAvailable[0] = null;
                ship1.dockAvailable[1] = null;
                if (ship1.dockingActive && ship1.docking.Count > 0)
                {
                    foreach (var ship in allShips.Values)
                    {
                        if (ship != ship1 && ship1.dockedAt != ship && !ship1.docked.Contains(ship) && ship.dockingActive)
                        {
                            foreach (DockSpot dock in ship1.docking)
                            {
                                if (dock.visible && dock.docked == null)
                                {
                                    foreach (DockSpot d2 in ship.docking)
                                    {
                                        if (d2.visible && d2.docked == null)
                                        {
                                            // Each heading is wrapped once into the range -π to π;
                                            // a sum more than one turn outside that range stays
                                            // outside it.
                                            float rotOff1 = ship1.rotationAngle + dock.rotationOffset;
                                            if (rotOff1 > MathHelper.Pi)
                                                rotOff1 -= MathHelper.TwoPi;
                                            if (rotOff1 < -MathHelper.Pi)
                                                rotOff1 += MathHelper.TwoPi;

                                            float rotOff2 = ship.rotationAngle + d2.rotationOffset;
                                            if (rotOff2 > MathHelper.Pi)
                                                rotOff2 -= MathHelper.TwoPi;
                                            if (rotOff2 < -MathHelper.Pi)
                                                rotOff2 += MathHelper.TwoPi;

                                            // diff is zero when the spot headings are exactly
                                            // opposite. For example, rotOff1 = 1.0 and rotOff2 =
                                            // -2.0 give |3.0|, so diff is π - 3.0 ≈ 0.14, within
                                            // the 0.4 limit.
                                            float diff = MathHelper.Pi - Math.Abs(rotOff1 - rotOff2);

                                            float dist = Vector2.Distance(dock.position, d2.position);
                                            if (Math.Abs(diff) < .4f && dist < 24)
                                            {
                                                ship1.dockAvailable[0] = dock;
                                                ship1.dockAvailable[1] = d2;
                                            }
                                            if (ship1 == PLAYER.currentShip && dist < pDist)
                                            {
                                                ship1closest = dock;
                                                ship2closest = d2;
                                                pDist = dist;
                                                ship2 = ship;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    foreach (var ship in stations)
                    {
                         // In the station loop only visibility is checked on both spots, not
                         // whether either is already occupied.
                         if (ship != ship1 && ship1.dockedAt != ship && !ship1.docked.Contains(ship) && ship.dockingActive)
                        {
                            foreach (DockSpot dock in ship1.docking)
                            {
                                if (dock.visible)
                                {
                                    foreach (DockSpot d2 in ship.docking)
                                    {
                                        if (d2.visible)
                                        {
                                            float rotOff1 = ship1.rotationAngle + dock.rotationOffset;
                                            if (rotOff1 > MathHelper.Pi)
                                                rotOff1 -= MathHelper.TwoPi;
                                            if (rotOff1 < -MathHelper.Pi)
                                                rotOff1 += MathHelper.TwoPi;

                                            float rotOff2 = ship.rotationAngle + d2.rotationOffset;
                                            if (rotOff2 > MathHelper.Pi)
                                                rotOff2 -= MathHelper.TwoPi;
                                            if (rotOff2 < -MathHelper.Pi)
                                                rotOff2 += MathHelper.TwoPi;

                                            float diff = MathHelper.Pi - Math.Abs(rotOff1 - rotOff2);

                                            float dist = Vector2.Distance(dock.position, d2.position);
                                            if (Math.Abs(diff) < .4f && dist < 24)
                                            {
                                                ship1.dockAvailable[0] = dock;
                                                ship1.dockAvailable[1] = d2;
                                            }
                                            if (ship1 == PLAYER.currentShip && dist < pDist)
                                            {
                                                ship1closest = dock;
                                                ship2closest = d2;
                                                pDist = dist;
                                                ship2 = ship;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The assist runs only when the player's nearest pair is under 60 units and the ship
            // can strafe. pDist below 60 implies the player branch above ran, so ship2 and both
            // spots are set.
            if (PLAYER.dockAssist && pDist < 60 && PLAYER.currentShip.straffAccel > 0)
            {
                Vector2 off = ship2closest.position - ship1closest.position;

                // First nudge: toward the target spot, capped at 30% of straffAccel and at the gap
                // itself, then scaled by pDist / 60 so it fades as the spots close. For example,
                // pDist 30 gives percent 0.5, so half of the capped push is applied per second.
                float amt = Math.Min(PLAYER.currentShip.straffAccel * .3f, off.Length());
                if (off != Vector2.Zero)
                    off = Vector2.Normalize(off) * amt;

                float percent = pDist / 60f;
                off = off * percent;


                PLAYER.currentShip.velocity += off * elapsed;


                // Second nudge: matches the other ship's velocity, weighted by 1 - percent, so
                // velocity matching dominates near the spot. At pDist 30 both nudges get weight
                // 0.5.
                Vector2 offset = ship2.velocity - PLAYER.currentShip.velocity;

                amt = Math.Min(PLAYER.currentShip.straffAccel * .3f, offset.Length());
                if (offset != Vector2.Zero)
                    offset = Vector2.Normalize(offset) * amt;
                percent = 1 - percent;
                offset = offset * percent;
                PLAYER.currentShip.velocity += offset * elapsed;

                float rotOff1 = PLAYER.currentShip.rotationAngle + ship1closest.rotationOffset;
                if (rotOff1 > MathHelper.Pi)
                    rotOff1 -= MathHelper.TwoPi;
                if (rotOff1 < -MathHelper.Pi)
                    rotOff1 += MathHelper.TwoPi;

                float rotOff2 = ship2.rotationAngle + ship2closest.rotationOffset;
                if (rotOff2 > MathHelper.Pi)
                    rotOff2 -= MathHelper.TwoPi;
                if (rotOff2 < -MathHelper.Pi)
                    rotOff2 += MathHelper.TwoPi;

                float diff = MathHelper.Pi - Math.Abs(rotOff1 - rotOff2);
                diff = Math.Abs(diff);

                float rate = PLAYER.currentShip.turnRate * .4f;
                // Within 1 radian, the spin is pushed toward zero by turnRate * 0.4 * (1 - diff) *
                // percent, where percent is now the closeness weight. For example, diff 0.25 and
                // closeness 0.5 give 0.15 * turnRate per second, subtracted when spinning positive
                // and added otherwise.
                if (diff < 1)
                {
                    float radAmt = diff / (1);
                    radAmt = 1 - radAmt;
                    rate *= radAmt;
                    rate *= percent;
                    if (PLAYER.currentShip.rotationVelocity > 0)
                        PLAYER.currentShip.rotationVelocity -= rate * elapsed;
                    else
                        PLAYER.currentShip.rotationVelocity += rate * elapsed;
                }
            }

            // dockAssist is reloaded from CONFIG after each use, so a changed setting takes effect
            // from the next call.
            PLAYER.dockAssist = CONFIG.dockAssist;
        }

        /// <summary>
        /// Predicate in the shape needed by calls such as List.RemoveAll over shards.
        /// </summary>
        public static bool isInsignificant(Shard s)
        {
            return s.insignificant;
        }

        /// <summary>
        /// Runs one collision step in fixed phases. First local bullets are tested against ships,
        /// terrain and stations; then missiles update; then local bullets are tested against
        /// missiles and corpses. Missiles without a controller are then tested against their
        /// targets or any hostile ship, and finally the network bullets against ships. Each phase's
        /// consumed objects are flushed before the next phase, so later phases do not see a bullet
        /// or missile that was already consumed.
        /// </summary>
        public void checkCollisions(float elapsed)
        {
            #region PLAYER BULLETS x * SHIPS, x * ROCKS
            
            foreach (var item in myBullets)
            {
                // update returning true means the bullet expired without a hit; it is queued for
                // removal and clearAnim is called with false.
                if (item.update(elapsed, this))
                {
                    myRemove.Add(item);
                    item.clearAnim(false);
                }
                else
                {
                    Boolean removed = false;
                    Vector2 loc;
                    float bDist = Vector2.DistanceSquared(item.position, item.lastPos);

                    // Bullets moving fast are sampled along their path so they cannot skip over a
                    // ship. For example, a move of 35 units gives bDist 1225, checkPointCount 3
                    // and steps of about 11.7, so the 1x1 probe is placed at roughly 11.7, 23.3
                    // and 35 units from lastPos.
                    if (bDist > 100.0f) //bullets moving more than 10 meters per frame have continuous collisions
                    {
                        int checkPointCount = (int)(Math.Sqrt(bDist) / 10.0);
                        Vector2 deltaPos = (item.position - item.lastPos) / (float)checkPointCount;
                        Rectangle checkPoint = new Rectangle(0, 0, 1, 1);
                        Vector2 tracerPos = item.lastPos;
                        bool cedeControl = true;
                        for (int i = 0; cedeControl && i < checkPointCount; ++i)
                        {
                            tracerPos += deltaPos;
                            checkPoint.X = (int)tracerPos.X;
                            checkPoint.Y = (int)tracerPos.Y;
                            foreach (var ship in allShips.Values)
                            {
                                if (ship.faction != item.sourceFaction & ship.bBox.Intersects(checkPoint))
                                {
                                    // Stepping stops at the first sample that lands in a hostile
                                    // ship's box, whether or not doCollision reports a hit. If it
                                    // reports no hit, the bullet is passed on to the terrain and
                                    // station tests.
                                    cedeControl = false;
                                    if (ship.doCollision(item, out loc, this))
                                    {
                                        myRemove.Add(item);
                                        item.clearAnim(loc, true);
                                        removed = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var ship in allShips.Values)
                        {
                            if (ship.faction != item.sourceFaction & ship.bBox.Intersects(item.bBox))
                            {
                                if (ship.doCollision(item, out loc, this))
                                {
                                    myRemove.Add(item);
                                    item.clearAnim(loc, true);
                                    removed = true;
                                    break;
                                }
                            }
                        }
                    }


                    if (!removed)
                    {
                        // Terrain is tested only against the bullet's current box, not its swept
                        // path.
                        terrain.GetItems(item.bBox, ref rocks);
                        foreach (var rock in rocks)
                        {
                            if (rock.testCollision(item, this))
                            {
                                myRemove.Add(item);
                                item.clearAnim(true);
                                removed = true;
                                break;
                            }
                        }
                    }
                    if (!removed)
                    {
                        foreach (var ship in stations)
                        {
                            // This is the last test in the chain, so it does not need to set
                            // removed.
                            if (ship.faction != item.sourceFaction && ship.testCollision(item, this))
                            {
                                myRemove.Add(item);
                                item.clearAnim(true);
                                break;
                            }
                        }
                    }
                }
            }

            #region MISSILES
            //MISSILE STUFF
            foreach (var item in allMissiles)
            {
                // A missile whose update returns true is finished: it is finalized, dropped, and
                // passed to reportMissileHit with a null target.
                if (item.update(elapsed, this))
                {
                    missileRemove.Add(item);
                }
            }

            foreach (var item in missileRemove)
            {
                item.finalize();
                allMissiles.Remove(item);
                reportMissileHit(null, item);
            }

            missileRemove.Clear();

            #endregion

            // Consumed bullets go back to BULLETBAG for reuse, so a reference kept past this point
            // would see the bullet reused.
            foreach (var item in myRemove)
            {
                myBullets.Remove(item);
                BULLETBAG.storage.Enqueue(item);
            }
            myRemove.Clear();

            // A bullet that hits a missile is consumed along with that missile. A bullet within 4
            // units of a corpse kills it but is not consumed.
            foreach (var item in myBullets)
            {
                //bullet / missile collision
                foreach (var missile in allMissiles)
                {
                    if (missile.doCollision(item))
                    {
                        myRemove.Add(item);
                        item.clearAnim(true);
                        missileRemove.Add(missile);
                        break;
                    }
                }
                //bullet / corpse collisions
                foreach (var item2 in corpses)
                {
                    if (Vector2.Distance(item.position, item2.position) < 4)
                    {
                        item2.kill();
                    }
                }
            }

            foreach (var item in myRemove)
            {
                myBullets.Remove(item);
                BULLETBAG.storage.Enqueue(item);
            }
            myRemove.Clear();

            foreach (var item in missileRemove)
            {
                item.finalize();
                allMissiles.Remove(item);
                reportMissileHit(null, item);
            }

            missileRemove.Clear();

            // Missiles without a controller that have a target only test that target. The exact
            // type check means subclasses of Ship or SpaceTerrain are not matched. Those without a
            // target hit the first hostile ship whose missileCollision accepts them.
            foreach (var item in allMissiles)
            {
                if (item.controller == null)
                {
                    //omni directional seeker
                    if (item.target != null)
                    {
                        if (item.bBox.Intersects(item.target.bBox))
                        {
                            if (item.target.GetType() == typeof(Ship))
                            {
                                Ship coll = (item.target as Ship);
                                if (coll.missileCollision(item, this))
                                {
                                    missileRemove.Add(item);
                                    reportMissileHit(coll, item);
                                }
                            }
                            else if (item.target.GetType() == typeof(SpaceTerrain))
                            {
                                SpaceTerrain col = (item.target as SpaceTerrain);
                                if (col.testCollision(item, this))
                                {
                                    missileRemove.Add(item);
                                    reportMissileHit(col, item);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var entry in allShips.Values)
                        {
                            if (item.bBox.Intersects(entry.bBox))
                            {
                                if (item.sourceFaction != entry.faction)
                                {
                                    if (entry.missileCollision(item, this))
                                    {
                                        missileRemove.Add(item);
                                        reportMissileHit(entry, item);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // These hits were already reported when they were queued, so this flush does not
            // report them again.
            foreach (var item in missileRemove)
            {
                item.finalize();
                allMissiles.Remove(item);
            }
            missileRemove.Clear();

            // Network bullets get no swept sampling and no terrain or station tests. A hit uses
            // testCollision and makes the struck ship aggro on the firing faction.
            foreach (var item in netBullets)
            {
                if (item.update(elapsed, this))
                {
                    netRemove.Add(item);
                    item.clearAnim(false);
                }
                else
                {
                    foreach (var entry in allShips.Values)
                    {
                        if (entry.faction != item.sourceFaction & entry.bBox.Intersects(item.bBox))
                        {
                            if (entry.testCollision(item, this))
                            {
                                entry.aggro(item.sourceFaction, this);
                                netRemove.Add(item);
                                item.clearAnim(true);
                                break;
                            }
                        }
                    }
                }
            }

            foreach (var item in netRemove)
            {
                netBullets.Remove(item);
                BULLETBAG.storage.Enqueue(item);
            }
            netRemove.Clear();
            #endregion
        }
        /// <summary>
        /// A shot spawned at a point already inside a hostile ship has damageMod set to 0.1 before
        /// it joins myBullets; the loop stops at the first such ship.
        /// </summary>
        public void localFireShot(Bullet shot)
        {
            foreach (var item in allShips.Values)
            {
                if (item.faction != shot.sourceFaction && item.testCollision(shot.position, this))
                {
                    shot.damageMod = 0.1f;
                    break;
                }
            }
            myBullets.Add(shot);
        }

        /// <summary>
        /// Each missile takes the next bulletId and is added to allMissiles before fire runs.
        /// </summary>
        public void localFireShot(Missile shot)
        {
            shot.id = bulletId;
            bulletId++;
            allMissiles.Add(shot);
            shot.fire(this);
        }

        /// <summary>
        /// Gets a fresh id, builds the ship, registers it as preexisting, then sets its faction and
        /// initialises its cosm. notifyAddedToSession therefore runs before the faction is set.
        /// </summary>
        public Ship netAiSpawn(int type, ulong faction)
        {
            ulong id = IDBAG.getUID();
            Ship temp = SHIPBAG.makeEnemy(type);
            temp.setID(id);
            addLocalShip(temp, SessionEntry.preexisting);
            temp.setFaction(faction);
            temp.cosm.init();
            return temp;
        }

        /// <summary>
        /// Pushes smoke, point particles, shards and ships in sector g away from pos. For particles
        /// the push is dist / radius * intensity / 50, so it grows toward the edge of the radius.
        /// For example, intensity 1000, radius 200 and a particle 100 away add 10 to its velocity.
        /// </summary>
        public void doImpulse(float radius, float intensity, Vector2 pos, Point g)
        {
            float partAmt = intensity / 50f;
            float shipAmt = intensity / 16000f;
            foreach (var item in animations)
            {
                //push the smoke around
                if (item.GetType() == typeof(SmokeParticle) && item.grid == g)
                {
                    SmokeParticle a = (item as SmokeParticle);
                    float dist = Vector2.Distance(a.position, pos);
                    if (dist < radius)
                    {
                        float percent = dist / radius;
                        percent *= partAmt;
                        a.velocity += Vector2.Normalize(a.position - pos) * percent;
                    }
                }
                else if (item.GetType() == typeof(SimplePointAnim) && item.grid == g)
                {
                    SimplePointAnim a = (item as SimplePointAnim);
                    float dist = Vector2.Distance(a.position, pos);
                    if (dist < radius)
                    {
                        float percent = dist / radius;
                        percent *= partAmt;
                        a.velocity += Vector2.Normalize(a.position - pos) * percent;
                    }
                }
            }
            // Shard mass is raised to at least 32 and stays raised. The push is intensity * (dist
            // / radius) / mass: intensity 1000, radius 200, dist 100 and mass 50 give 10. Spin
            // changes by up to 300 / mass either way.
            foreach (var item in shards)
            {
                //shove the shards
                if (item.grid == g)
                {
                    float dist = Vector2.Distance(item.position, pos);
                    if (dist < radius && dist != 0)
                    {
                        float percent = dist / radius;
                        if (item.mass < 32)
                            item.mass = 32;
                        percent = percent / item.mass;
                        percent = intensity * percent;
                        item.velocity += Vector2.Normalize(item.position - pos) * percent;
                        item.rotationVelocity += (float)((RANDOM.NextDouble() * 600 - 300) / item.mass);
                    }
                }
            }
            // Ships use checkMassFast with a floor of 200 that is not stored on the ship; the same
            // push and spin formulas then apply.
            foreach (var item in allShips.Values)
            {
                if (item.grid == g)
                {
                    float dist = Vector2.Distance(item.position, pos);
                    if (dist < radius && dist != 0)
                    {
                        float percent = dist / radius;
                        float percentMass = item.checkMassFast();
                        if (percentMass <= 200)
                            percentMass = 200;
                        percent /= percentMass;
                        percent = intensity * percent;
                        item.velocity += Vector2.Normalize(item.position - pos) * percent;
                        item.rotationVelocity += (float)((RANDOM.NextDouble() * 600 - 300) / percentMass);
                    }
                }
            }
        }

        /// <summary>
        /// Registers the ship according to entryType, then calls notifyAddedToSession.
        /// </summary>
        public void addLocalShip(Ship ship, SessionEntry entryType)
        {
            if (CONFIG.debugID && allShips.ContainsKey(ship.id))
                throw new Exception("duplicate id");
            switch (entryType)
            {
                // Fly-in: the ship's box is grown by 1000 on each side to fetch nearby rocks. The
                // ship is then moved 100 units at a time opposite to its facing (sin, -cos) until
                // it no longer overlaps each rock in turn.
                case SessionEntry.flyin:
                    allShips[ship.id] = ship;
                    ship.grid = grid;
                    ship.findHitbox();
                    Rectangle shipa = ship.bBox;
                    shipa.X -= 1000;
                    shipa.Y -= 1000;
                    shipa.Height += 2000;
                    shipa.Width += 2000;
                    terrain.GetItems(shipa, ref rocks);
                    Vector2 dir = 100 * (-Vector2.Normalize(new Vector2((float)Math.Sin(ship.rotationAngle), (float)-Math.Cos(ship.rotationAngle))));
                    foreach (var item in rocks)
                    {
                        while (ship.bBox.Intersects(item.bBox))
                        {
                            ship.position += dir;
                            ship.findHitbox();
                        }
                    }
                    break;
                case SessionEntry.flyin_randomize:
                    allShips[ship.id] = ship;
                    // X is shifted by -15 to 15, and Y by 0 to 30.
                    ship.position.X += (float)(RANDOM.NextDouble() * 30 - 15);
                    ship.position.Y += (float)(RANDOM.NextDouble() * 30);
                    ship.grid = grid;
                    break;
                case SessionEntry.preexisting:
                    allShips[ship.id] = ship;
                    ship.grid = grid;
                    break;
                case SessionEntry.hidden:
                    allShips[ship.id] = ship;
                    // Parking at float.MaxValue keeps the ship in allShips while placing it beyond
                    // every other coordinate.
                    ship.position.X = float.MaxValue;
                    ship.position.Y = float.MaxValue;
                    ship.grid = grid;
                    break;
                case SessionEntry.unhide:
                    // Only a ship already registered is moved, to a random spot within 0 to 300 on
                    // each axis. An unknown ship is not inserted, though notifyAddedToSession
                    // still runs.
                    if (allShips.ContainsKey(ship.id))
                    {
                        ship.position.X = (float)(rand.NextDouble() * 300);
                        ship.position.Y = (float)(rand.NextDouble() * 300);
                        ship.grid = grid;
                    }
                    break;
                default:
                    break;
            }
            if (ship != null)
                ship.notifyAddedToSession();
        }

        /// <summary>
        /// Only removes the dictionary entry, without calling despawn, unlike despawnShip.
        /// </summary>
        public void removeShip(Ship ship)
        {
            allShips.Remove(ship.id);
        }

        /// <summary>
        /// Runs the ship's own despawn first, then drops it; exact OreRock instances are also
        /// removed from ore.
        /// </summary>
        public void despawnShip(Ship ship)
        {
            ship.despawn(this);
            allShips.Remove(ship.id);
            if (ship.GetType() == typeof(OreRock))
            {
                ore.Remove(ship as OreRock);
            }
        }

        /// <summary>
        /// Picks a random terrain template from terrainInfo and builds a SpaceTerrain with its
        /// textures and collision data. It then slides the terrain by one fixed random nudge until
        /// no indexed item's box overlaps it. The template and final placement are recorded in
        /// terrainInfo before insertion into the tree; without terrainInfo nothing is created and
        /// null is returned.
        /// </summary>
        public virtual SpaceTerrain addRandomTerrain(Vector2 position)
        {
            float rot = RANDOM.randomRotation();

            if (terrainInfo != null)
            {
                // textureIndex and textureSources are parallel, so one index selects both the art
                // batch and the asset within it.
                int terrainIndex = RANDOM.Next(terrainInfo.textureIndex.Length);
                TextureBatch art = BACKDROP.sectorArt[terrainInfo.textureSources[terrainIndex]];

                Texture2D dif = null;
                Texture2D bump = null;
                Texture2D spec = null;
                Texture2D emit = null;

                dif = art.assetDifs[terrainInfo.textureIndex[terrainIndex]];
                // Bump, specular and emissive maps are optional and stay null when the batch lacks
                // them.
                if (art.assetBumps != null)
                    bump = art.assetBumps[terrainInfo.textureIndex[terrainIndex]];
                if (art.assetSpecs != null)
                    spec = art.assetSpecs[terrainInfo.textureIndex[terrainIndex]];
                if (art.assetEmits != null)
                    emit = art.assetEmits[terrainInfo.textureIndex[terrainIndex]];

                bool[] collides = art.assetCollides[terrainInfo.textureIndex[terrainIndex]];
                float rad = art.assetRadius[terrainInfo.textureIndex[terrainIndex]];
                bool diggable = art.assetDiggable[terrainInfo.textureIndex[terrainIndex]];
                TerrainChunk[] chunks = art.assetChunks[terrainInfo.textureIndex[terrainIndex]];

                SpaceTerrain newTerr = new SpaceTerrain(terrainInfo.textureSources[terrainIndex], dif, bump, spec, emit, collides, position, rot, rad, diggable, chunks, terrainIndex);
                SpaceTerrain[] items = terrain.GetItems(newTerr.bBox);
                // The nudge is drawn once, with the diffuse texture's height passed to
                // getCirclePoint2, and reused at every step.
                Vector2 nudge = RANDOM.getCirclePoint2(dif.Height);

                while (items != null && items.Length != 0)
                {
                    bool appropriate = false;
                    foreach (var item in items)
                    {
                        // Returned items are rechecked against the new box, and the loop ends as
                        // soon as none of them intersects.
                        if (item.bBox.Intersects(newTerr.bBox))
                        {
                            appropriate = true;
                            break;
                        }
                    }
                    if (!appropriate)
                        break;
                    newTerr.position += nudge;
                    newTerr.calculateBBox();
                    items = terrain.GetItems(newTerr.bBox);
                }
                terrainInfo.addItem(terrainIndex, new TerrainItemTeplate(newTerr.position.X, newTerr.position.Y, rot));
                terrain.Add(newTerr);
                return newTerr;
            }
            return null;
        }

        /// <summary>
        /// The tree and navigation manager removals share one try block, so if the tree throws, the
        /// manager is not updated. The terrainInfo record is removed by position and rotation
        /// either way.
        /// </summary>
        public void removeTerrain(SpaceTerrain t)
        {
            if (terrain != null)
            {
                try
                {
                    terrain.Remove(t);
                    if (navManager != null)
                        navManager.RemoveTerrain(t);
                }
                catch
                {
                    //do nothing because the item doesn't exist
                }
            }

            if (terrainInfo != null)
            {
                terrainInfo.removeItemAt(t.position, t.rotationAngle);
            }
        }

        /// <summary>
        /// Fetches candidates by the square around the circle, then removes only those whose centre
        /// lies within radius. For example, with spot (0, 0) and radius 100, a rock centred at (80,
        /// 80) is in the square but about 113 away, so it stays.
        /// </summary>
        public void clearTerrain(Vector2 spot, float radius)
        {

            Rectangle area = new Rectangle((int)(spot.X - radius), (int)(spot.Y - radius), (int)(2 * radius), (int)(2 * radius));
            SpaceTerrain[] items = terrain.GetItems(area);
            for (int i = 0; i < items.Length; i++)
            {
                if (Vector2.Distance(items[i].position, spot) <= radius)
                {
                    removeTerrain(items[i]);
                }
            }
        }

        /// <summary>
        /// grabs a list of all the obstacle points in a chunk of space
        /// </summary>
        /// <param name="area"></param>
        /// <param name="obstacles"></param>
        public void getObstacles(ref Rectangle area, ref List<ObstaclePoint> obstacles)
        {
            // Collects world-space obstacle points inside area, replacing the list's contents.
            // Items for which ObstacleDataGenerationRequest.MakeNew returns true are skipped on
            // this call.
            obstacles.Clear();
            SpaceTerrain[] items = terrain.GetItems(area);
            for (int i = 0; i < items.Length; i++)
            {
                if (!ObstacleDataGenerationRequest.MakeNew(items[i]))
                {
                    foreach (var item in SpaceTerrain.ObstaclesData[items[i].name])
                    {
                        Matrix mat = Matrix.CreateRotationZ(items[i].rotationAngle) * Matrix.CreateTranslation(new Vector3(items[i].position, 0));
                        // Each stored point is rotated by the item's angle, then translated to its
                        // position. For example, a point (10, 0) on an item at angle π/2 and
                        // position (100, 100) maps to (100, 110).
                        Vector2 res = Vector2.Transform(item.Position, mat);
                        if (area.Contains(res))
                        {
                            obstacles.Add(new ObstaclePoint(res, item.Radius));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retires a station: its cosm is marked dead, animations and consoles are released, and it
        /// is flagged spaceJunk. The cosm reference stays, unlike in shutDown. A station without a
        /// cosm is only removed from the list.
        /// </summary>
        public void removeShip(Station ship)
        {
            if (ship.cosm != null)
            {
                ship.cosm.alive = false;
                ship.clearAnims();
                ship.disconnectConsoles();
                ship.spaceJunk = true;
            }
            stations.Remove(ship);
        }

        /// <summary>
        /// The base version only drops shards; oldSector is not used here.
        /// </summary>
        public virtual void refreshObjects(Point oldSector)
        {
            shards.Clear();
        }

        /// <summary>
        /// Empty in this class; shutDown calls it first.
        /// </summary>
        public virtual void closeOre()
        {
        }

        /// <summary>
        /// gets called at the end of a battle session connected to a server
        /// </summary>
        public virtual void shutDown()
        {
            // Ore is closed first. Then each station and ship that has a cosm gets it marked dead
            // and detached, with animations and consoles released, and both collections are
            // cleared. Terrain, bullets, missiles and neighbors are left as they are.
            closeOre();
            foreach (var item in stations)
                if (item.cosm != null)
                {
                    item.cosm.alive = false;
                    item.cosm = null;
                    item.clearAnims();
                    item.disconnectConsoles();
                }
            stations.Clear();
            foreach (var item in allShips.Values)
                if (item.cosm != null)
                {
                    item.cosm.alive = false;
                    item.cosm = null;
                    item.clearAnims();
                    item.disconnectConsoles();
                }
            allShips.Clear();
        }

        /// <summary>
        /// clears all objects and resets the terrain
        /// </summary>
        public void reboot()
        {
            // Unlike shutDown, this clears stations, ships and shards without touching their cosms
            // and starts a new empty terrain tree; the navigation manager is not told.
            stations.Clear();
            allShips.Clear();
            shards.Clear();
            terrain = new RectangleTree<SpaceTerrain>((x) => x.bBox, sessionArea);
        }

#region ENVIRONMENT QUERY

        /// <summary>
        /// runs a line trace accross object items and returns true if there is a collision between the start and endpoints.  
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public bool LineTrace(Vector2 start, Vector2 end)
        {
            // Only terrain is traced, not ships. The search box is the union of the boxes
            // MakeRectangle builds with size 2 at each end, and UTILITIES.LineTrace does the exact
            // test on the candidates.
            List<SpaceTerrain> caught = new List<SpaceTerrain>();
            Rectangle search = Rectangle.Union(UTILITIES.MakeRectangle(start.ToPoint(),2), UTILITIES.MakeRectangle(end.ToPoint(),2));
            terrain.GetItems(search, ref caught);
            if (UTILITIES.LineTrace(start, end, caught))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// does the line trace and returns the location the hit took place
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="closestHit"></param>
        /// <returns></returns>
        public bool LineHitTrace(Vector2 start, Vector2 end, out Vector2 closestHit)
        {
            // Uses the same candidate search as LineTrace; closestHit comes from
            // UTILITIES.LineHitTrace.
            List<SpaceTerrain> caught = new List<SpaceTerrain>();
            Rectangle search = Rectangle.Union(UTILITIES.MakeRectangle(start.ToPoint(),2), UTILITIES.MakeRectangle(end.ToPoint(),2));
            terrain.GetItems(search, ref caught);
            if (UTILITIES.LineHitTrace(start, end, caught, out closestHit))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// determines collision between the course of a circle and object entries in the terrain list
        /// </summary>
        /// <param name="start">spawn spot of circle</param>
        /// <param name="end">endpoint of circle if nothing in the way</param>
        /// <param name="traceRadius">radius of the interaction zone for collision</param>
        /// <returns>returns true if the circular course is stopped by a collision. false otherwise</returns>
        public bool SphereTrace(Vector2 start, Vector2 end, float traceRadius)
        {
            // Works like LineTrace, but the boxes at each end use traceRadius * 2 so terrain
            // within reach of the circle is included.
            List<SpaceTerrain> caught = new List<SpaceTerrain>();
            Rectangle search = Rectangle.Union(UTILITIES.MakeRectangle(start.ToPoint(), (traceRadius * 2)), UTILITIES.MakeRectangle(end.ToPoint(), (traceRadius * 2)));
            terrain.GetItems(search, ref caught);
            if (UTILITIES.SphereTrace(start, end, traceRadius, caught))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region OPERATIONS

        /// <summary>
        /// Does nothing in this class; derived sessions can override it.
        /// </summary>
        public virtual void sendChat(ChatMessage message)
        {
        }

        #endregion
    }
}
