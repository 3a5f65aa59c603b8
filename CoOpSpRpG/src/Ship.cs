#region file

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoOpSpRpG.Actors.Misc;
using CoOpSpRpG.Static;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProjectFrankenstein;
using WaywardExtensions;

#endregion

namespace CoOpSpRpG {
    public class Ship : Actor, IDisposable {
        /// <summary>
        /// Bottom-layer colour that kineticCollision treats as the first armour tier; the other
        /// damage paths compare the same RGB as literals to pick DamageImpactedMaterialType.armor1.
        /// </summary>
        public static Color armorT1Color = new Color(51, 51, 51);
        /// <summary>
        /// Second armour tier colour, one step off the first in each channel; kinetic rounds that
        /// reach it spend eight energy per alpha point instead of four.
        /// </summary>
        public static Color armorT2Color = new Color(52, 52, 52);

        public static Vector3 armorT1Stats = new Vector3(2f, 40f, 8f);
        public static Vector3 armorT2Stats = new Vector3(3f, 65f, 4f);

        /// <summary>
        /// Count of tuning bytes: mandatoryUpdate reads tuning[0] through tuning[32], so a tuning
        /// array needs at least this many entries.
        /// </summary>
        public static int tuningLength = 33;

        private const float impulseLimit = 0.5f;

        /// <summary>
        /// Decays toward zero at half a unit per second in mandatoryUpdate, so a value of 1 lasts
        /// two seconds.
        /// </summary>
        public float opticalCloak;
        public bool interruptCloak;

        /// <summary>
        /// Per-frame latch: resetTempValues clears it each frame, and zeroes visualEffectTimer when
        /// it was not set; status effects run after that reset and can set it again, so
        /// visualEffectTimer keeps growing only over frames in which some effect keeps it on.
        /// </summary>
        public bool visualEffectActive;
        public float visualEffectTimer;
        public ulong aggroTarget;

        /// <summary>
        /// Art size in pixels; every layer array holds Width * Height colours, and pixel (x, y)
        /// lives at x + y * Width.
        /// </summary>
        public int Width;
        public int Height;
        /// <summary>
        /// Rewritten by findHitbox as half the art width using integer division, so a 33-pixel-wide
        /// ship gets 16.
        /// </summary>
        public float navRadius;
        public bool canDropTurrets;

        public Texture2D top;
        public Texture2D bot;
        public Texture2D bump;
        public Texture2D spec;
        public Texture2D emit;
        public Texture2D boardingMask;
        public ShipConstructionAnimation constructionAnim;

        /// <summary>
        /// Float bounding box written by calculateBoundingRectangle next to the integer bBox in
        /// findHitbox.
        /// </summary>
        public fRectangle fBbox;

        /// <summary>
        /// Counts down by elapsed each frame; while it is above zero, checkCosm adds
        /// CONFIG.minViewDist to signitureRadius, which canDetect on other ships reads.
        /// </summary>
        public float firedRecently;

        /// <summary>
        /// Docks to restore, by partner id and tile. mandatoryUpdate applies at most one per frame
        /// once the partner is found, and sets the list to null when it is empty.
        /// </summary>
        public List<DockStatus> docksToPerform;
        /// <summary>
        /// Blend from 0 to 1 that animateVisibility moves by one unit per second toward
        /// seenByPlayer.
        /// </summary>
        public float visibleAnimBlend;
        public bool seenByPlayer;
        public const int maxChatBubbles = 5;
        /// <summary>
        /// Bubble being shown; UpdateBubble pulls the next message from chatMessages only while
        /// this is null.
        /// </summary>
        public ChatBubble chatBubble;

        /// <summary>
        /// Half the art size by integer division; unlike artOrigin, parseUpdates does not move it
        /// when weight shifts.
        /// </summary>
        public Vector2 artCenter;

        /// <summary>
        /// Network pose target written by netSetPosition; interpolate moves toward it by interpStep
        /// and rotStep per second.
        /// </summary>
        public Vector2 targetPos;
        public Vector2 interpStep;
        public float targetRot;
        public float rotStep;
        /// <summary>
        /// Strafe request for this frame; updateMovement clears it after strafe runs, so callers
        /// must set it every frame.
        /// </summary>
        public Vector2 desiredStrafingDir;
        /// <summary>
        /// Interior simulation. While it is present, checkCosm copies its stats here each frame and
        /// the turn, thrust and strafe actions run; while it is null and the player can't see the
        /// ship, mandatoryUpdate drains publisher queues and heads toward cleanup or fade-out.
        /// </summary>
        public MicroCosm cosm;
        public Turret[] turrets;
        /// <summary>
        /// Consoles by seat byte; key 0 is the seat that mandatoryUpdate checks for crew before
        /// allowing strafing, fast travel and obstacle gathering.
        /// </summary>
        public Dictionary<byte, Console> consoles;

        /// <summary>
        /// Top layer colours; alpha is the pixel's remaining strength, which damage lowers and
        /// repairs raise, capped at 255 in parseUpdates.
        /// </summary>
        public Color[] topD;
        /// <summary>
        /// Bottom layer colours; the RGB decides material (shield, armour tiers, modules through
        /// getModule) and the alpha feeds mass and collision.
        /// </summary>
        public Color[] botD;
        public Color[] emitD;
        public Color[] specD;
        public Color[] bumpD;
        /// <summary>
        /// Queues carrying pixel updates, fires, explosions, fragments and weight shifts between
        /// this ship and its interior; parseUpdates drains the client-side queues each frame.
        /// </summary>
        public ShipSemaphore publisher;
        /// <summary>
        /// Set only by the constructor that takes noArt. Such ships have no textures and are not
        /// queued on the art thread, and parseBreakUpdates builds their large fragments through the
        /// same constructor.
        /// </summary>
        public bool artDisabled;

        /// <summary>
        /// Set by turnLeft or turnRight when they apply thrust; doDrag skips rotational drag while
        /// it is true and then clears it, so it lasts one frame.
        /// </summary>
        public bool turning;
        public bool aimed;
        /// <summary>
        /// Together with aimed, makes chooseTurnActions request tryGo once the heading error is
        /// under 0.4 radians.
        /// </summary>
        public bool flyTowards;
        /// <summary>
        /// One-frame requests; chooseAccelActions acts on them and then clears them.
        /// </summary>
        public bool tryGo;
        public bool tryStop;
        /// <summary>
        /// Set by flyInDirection when the wanted direction differs from the current velocity; stage
        /// 0 of chooseAccelActions then brakes by four times topSpeed per second and clears it.
        /// </summary>
        public bool magicSlow;
        /// <summary>
        /// When true, mandatoryUpdate turns docking on, clears animations, sets the dead faction,
        /// disconnects consoles and clears effects. It is set after one second without an interior
        /// while the faction is still alive.
        /// </summary>
        public bool cleanThisUp;
        public bool dockingActive;
        public bool spaceJunk;
        public bool removeThis;

        public int failCounter;
        public float desiredHeading;
        /// <summary>
        /// Reset to -1 by docking, by any pixel change parsed from publisher and by every hit;
        /// dontAbstract does nothing else.
        /// </summary>
        public int spawnIndex = -1;
        public int unlockIndex = -1;

        /// <summary>
        /// Sum of module costs over the bottom layer plus turret prices, recomputed by checkCost.
        /// </summary>
        public ulong value;

        public List<EngineBurn> engineAnims;
        public List<ThrusterJet> rotLeft;
        public List<ThrusterJet> rotRight;
        public List<ThrusterJet> strafeLeft;
        public List<ThrusterJet> strafeRight;
        public List<ThrusterJet> allJets;
        public List<ThrusterJet> reverse;
        public ExternalSmoke smoke;
        public List<DockSpot> docking;
        /// <summary>
        /// Metric record refreshed by ShipMetric.UpdateHP, UpdateMovement and UpdateShip, each only
        /// for ships whose mass is above 32.
        /// </summary>
        public readonly ShipMetric shipMetric = new ShipMetric();

        public bool goFast;
        public bool wantGoFast;
        /// <summary>
        /// Dirty flags for the top, bottom and extra (emit, spec, bump) layers. Code that edits
        /// topD or botD sets the matching flag, and setData clears it when it uploads.
        /// </summary>
        public bool dataChangedT;
        public bool dataChangedB;
        public bool dataChangedE;
        /// <summary>Held by an upload of the textures (setData) and by their disposal; set once they are gone.</summary>
        readonly object artLock = new object();
        /// <summary>
        /// Set by Dispose while it holds artLock; setData checks it under the same lock and skips
        /// every upload once it is set.
        /// </summary>
        bool artGone;
        /// <summary>MonoGame's test for the game's own thread, the one that runs the GPU work of its queue.</summary>
        static readonly System.Reflection.MethodInfo onGameThread = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
            .GetMethod("IsOnUIThread", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
        /// <summary>
        /// While true, mandatoryUpdate calls performDock(false, ...) each frame, and clears this
        /// flag once redockTimer passes half a second.
        /// </summary>
        public bool wantAutoRedock;
        /// <summary>
        /// Forces checkMassFast to recount pixels on its next call; checkMass and checkCosm clear
        /// it.
        /// </summary>
        public bool massRefresh;

        public float mouseVector;
        public bool mouseGo;
        public bool animateEnginesOverride;

        /// <summary>
        /// Starts far above the 2-second period, so the first mandatoryUpdate sends the position
        /// report at once.
        /// </summary>
        private float metricTimer = 500f;
        protected float deathTimer;
        /// <summary>
        /// Starts at 1, the value checkMass counts from, so checkMassFast recounts on first use.
        /// </summary>
        protected ulong mass = 1uL;

        public LaunchPoint[] launchers;

        public float redockTimer;

        /// <summary>
        /// Eight lists of emit points by slot; mandatoryUpdate reads slots 0 to 7, so a non-null
        /// array needs at least eight entries.
        /// </summary>
        public List<EmitPoint>[] emitters;
        public PixelParticleEmission[] particleEmitters;
        /// <summary>
        /// One timer per entry of particleEmitters, advanced by elapsed in mandatoryUpdate before
        /// ANIMBAG.emitParticles runs.
        /// </summary>
        public float[] particleEmitterTimers;

        /// <summary>
        /// Host this ship is docked onto; while it is set, mandatoryUpdate places this ship on the
        /// host each frame and zeroes its own velocity.
        /// </summary>
        public Ship dockedAt;
        /// <summary>
        /// Position of this ship's artOrigin in the host's art coordinates; dockRot is the angle
        /// added to the host's rotation. Both come from setDockOffset.
        /// </summary>
        public Vector2 dockOffset;
        public float dockRot;

        /// <summary>
        /// Ships docked onto this one. Each has dockedAt pointing back here, and the undock and
        /// airlock-stress paths clear both sides together.
        /// </summary>
        public List<Ship> docked;

        public CosmMetaData data;

        /// <summary>
        /// Lines waiting for a chat bubble; UpdateBubble shows them one at a time.
        /// </summary>
        public Queue<string> chatMessages = new Queue<string>();

        /// <summary>
        /// One faction per owner change; the last entry is the current faction, and every access
        /// locks the list itself.
        /// </summary>
        public List<ulong> ownershipHistory = new List<ulong>();

        /// <summary>
        /// Reads the last owner; an empty history reads as the dead-ship faction.
        /// </summary>
        public ulong faction {
            get {
                lock (ownershipHistory) {
                    if (ownershipHistory.Count == 0)
                        return CONFIG.deadShipFaction;
                    return ownershipHistory.Last();
                }
            }
            // Adds a value only when it differs from the last entry, and a dead-ship last entry is
            // replaced rather than kept. Examples: [5, dead] set to 5 removes dead and, since 5 is
            // now last, adds nothing, leaving [5]; [5, dead] set to 7 gives [5, 7]; [5] set to 7
            // gives [5, 7]. A change to the player or dead-ship faction raises a death report.
            set {
                bool reportDeath = false;
                lock (ownershipHistory) {
                    if (ownershipHistory.Count == 0)
                        ownershipHistory.Add(value);
                    else {
                        if (value != ownershipHistory.Last()) {
                            if (value == CONFIG.playerFaction || value == CONFIG.deadShipFaction)
                                reportDeath = true;
                            if (ownershipHistory.Last() == CONFIG.deadShipFaction) {
                                ownershipHistory.Remove(CONFIG.deadShipFaction);
                                if (ownershipHistory.Count == 0 || value != ownershipHistory.Last())
                                    ownershipHistory.Add(value);
                            }
                            else
                                ownershipHistory.Add(value);
                        }
                    }
                }
                // The report is raised after the lock is released.
                if (reportDeath)
                    EVENTS.reportShipDeath(this);
            }
        }

        /// <summary>
        /// Forward thrust scale. Below 0.2, stage 0 of chooseAccelActions sets velocity straight to
        /// topSpeed * throttle along the heading; strafe uses at least 0.2 of it.
        /// </summary>
        public float throttle = 1f;

        /// <summary>
        /// -10 means no countdown is running. Values above -5 count down in mandatoryUpdate, and
        /// the ship despawns at zero unless the player sees it first.
        /// </summary>
        public float fadeOutTimer = -10;

        /// <summary>
        /// Pair being tried for a dock: slot 0 is this ship's spot, slot 1 the partner's.
        /// performDock and connectShips fill the partner's array the other way round, call
        /// setDockOffset on it, then clear both arrays.
        /// </summary>
        public DockSpot[] dockAvailable = new DockSpot[2];
        /// <summary>
        /// Speed in boost stage 3; checkCosm overwrites it from the interior's warpRate.
        /// </summary>
        public float warpSpeed = 100f;

        /// <summary>
        /// Seconds since the last checkBoarding; once it reaches 6, mandatoryUpdate drops boardable
        /// and its mask.
        /// </summary>
        protected float boardWatchCounter = 6f;

        /// <summary>
        /// Charge needed to leave stage 1, and the base speed of stage 2, to which bonusBoost is
        /// added.
        /// </summary>
        public const float boostVelocity = 350f;
        /// <summary>
        /// Cap on bonusBoost, scaled by mouseVector; at 500 per second it takes 15.3 seconds to
        /// reach.
        /// </summary>
        public const float boostExtra = 7650;
        /// <summary>
        /// Used four ways: bonusBoost gain per second in stage 2, the look-ahead distance of the
        /// stage 2 terrain check, the fixed speed of stage 4, and the divisor in dockStress growth.
        /// </summary>
        private const float boostExtraAccel = 500f;
        /// <summary>
        /// Least forwardAccel that can start or hold a boost; chooseTurnActions also uses it as the
        /// heading error, in radians, inside which flyTowards becomes tryGo.
        /// </summary>
        private const float boostMaintain = 0.4f;
        /// <summary>
        /// Turn-rate multiplier applied by checkCosm during stage 2; the next one applies in stage
        /// 3.
        /// </summary>
        private const float boostRotationBonus = 4f;
        private const float warpRotationBonus = 0.5f;
        /// <summary>
        /// Charge rate multiplier in stage 1; the interior's boostElapsed also grows at this rate
        /// while charging.
        /// </summary>
        public const float boostChargeMult = 2f;

        /// <summary>
        /// Stage 1 charge toward boostVelocity. In stage 2 the same field instead counts the
        /// seconds held at full bonus, toward the 3 seconds that enter stage 3.
        /// </summary>
        public float boostStorage;
        public float bonusBoost;
        /// <summary>
        /// 0 normal flight, 1 charging, 2 boost, 3 and 4 fixed-speed stages; endBoost returns it to
        /// 0.
        /// </summary>
        public byte boostStage;
        /// <summary>
        /// Grows by elapsed / 500 on each stressAirlocks call while the player pilots a docked
        /// ship, and falls at the same rate in frames with no such call; DockSpot.stress decides
        /// when it breaks a spot.
        /// </summary>
        public float dockStress;
        private bool stressedAirlocks;

        /// <summary>
        /// Per-pixel boarding map from buildBoardingList, holding only 0 or 255 once built;
        /// checkBoarding tests it at the hit pixel.
        /// </summary>
        public byte[] boardable;

        private Cue boostChargeSound;
        /// <summary>
        /// Texts to pop up near the ship; any thread may add to it, and updateFloatyText drains it
        /// each frame.
        /// </summary>
        public ConcurrentQueue<string> floatyText = new ConcurrentQueue<string>();

        /// <summary>
        /// Cue names to play; updateAudio skips a cue equal to the one just before it, and discards
        /// the queue when the player is out of range.
        /// </summary>
        public Queue<string> playSounds;
        public AudioEmitter audioEmitter = new AudioEmitter();
        /// <summary>
        /// Cue names that should loop while the engines sound; playingLoops holds the cues actually
        /// started.
        /// </summary>
        public List<string> engineLoops;
        public List<Cue> playingLoops;

        /// <summary>
        /// Threats this ship has already passed on to allies. aggro returns early for any threat in
        /// it, which also stops ships from aggroing each other back and forth without end.
        /// </summary>
        private List<ulong> aggroSkip;
        public List<StatusEffect> status;
        public List<StatusEffect> droppedStatus;
        /// <summary>
        /// Effects handed in from any thread; mandatoryUpdate moves them into status only when
        /// OnEffectAdded accepts them.
        /// </summary>
        public ConcurrentQueue<StatusEffect> newEffects;

        /// <summary>
        /// Crew bodies to eject; floatCrew converts them to world space and hands them to the
        /// session.
        /// </summary>
        public ConcurrentQueue<Crew> newCorpses;

        public Texture2D icon;
        public Rectangle iconSource;
        public Color iconColor = CONFIG.iconGrey;
        /// <summary>
        /// Starts at 1 so the first updateIcon call picks an icon at once.
        /// </summary>
        private float iconRefresh = 1f;
        public Vector2 iconOrigin = new Vector2(23.5f, 41);

        public bool warpCapable;

        /// <summary>
        /// Per-frame modifiers. resetTempValues sets the multipliers to 1 and the additive values
        /// to 0, then status effects and talents change them before checkCosm and the combat code
        /// read them.
        /// </summary>
        public float tempSpeed;
        public float tempScanMinimum;
        public float tempFireRate;
        public float tempScanStrength;
        public float tempTurTraverse;
        public float tempTurReload;
        public float tempBulletDuration;
        public float tempBulletSpeed;
        public float tempBoostCharge;
        public float tempTurn;
        public float tempStraff;
        public float tempDragMult;
        public float tempDoubleShot;
        public float tempDodge;
        public float tempBeamZap;
        public float tempBeamRate;
        public float tempEnergyShotCost;
        public float tempBulletDamageMod;
        public float tempArmorHardness;
        public float tempShieldHardness;
        public float tempHardness;
        public float tempOreYield;
        public float tempOreHandling;
        public float tempView;
        public float tempVis;
        public float tempGunAccuracy;
        public float tempactivationMult;
        public float tempMissileHard;
        public float tempBeamHard;
        public float tempMagazineSize;
        public float tempShotCost;
        /// <summary>
        /// Derived stats: checkCosm copies them from the interior each frame and then applies the
        /// temp modifiers.
        /// </summary>
        public float forwardAccel;
        public float turnRate;
        /// <summary>
        /// Highest turnRate read so far. maxTurnRate is ten times it and only rises; it caps
        /// rotationVelocity in turnLeft and turnRight.
        /// </summary>
        public float maxTurnAccelSeen;
        public float maxTurnRate;
        public float straffAccel;
        public float topSpeed;
        public float scanRange;
        public float cartographRange;
        public float shieldCap;
        public float shieldReserve;
        /// <summary>
        /// Radius other ships add to their range in canDetect; refreshed by checkCosm.
        /// </summary>
        public float signitureRadius;
        public float engineCap;
        public float engineEnergy;
        public float thrusterCap;
        public float thrusterEnergy;
        public float integrity;
        public float integrityCap;
        public bool tempAnchored;
        public int tempDoubleShotCounter;

        public byte crewCount;
        public bool boostBlocked;
        public VisibilityState visibility;
        /// <summary>
        /// Tuning bytes, read every ten seconds by mandatoryUpdate into statStatus.
        /// </summary>
        public byte[] tuning;
        private StatStatus statStatus;
        /// <summary>
        /// Starts at 8, so tuning is first applied two seconds in.
        /// </summary>
        private float tuningTimer = 8f;

        /// <summary>
        /// Seconds between obstacle gathers, counted by ObstacleTimer.
        /// </summary>
        private const float ObstaclesUpdatePeriod = 1f;
        private float ObstacleTimer;

        /// <summary>
        /// 1000 by 1000 area, recentred on the ship before each gather.
        /// </summary>
        private Rectangle ObstacleGatherArea = new Rectangle(0, 0, 1000, 1000);

        public List<CoOpSpRpG.Structs.ObstaclePoint> NearbyObstacles = new List<CoOpSpRpG.Structs.ObstaclePoint>();

        public bool scoopMode;

        /// <summary>
        /// Items dumped from any thread; updateCargo turns each into a cargo pod during the frame
        /// update.
        /// </summary>
        protected ConcurrentQueue<InventoryItem> threadCargo = new ConcurrentQueue<InventoryItem>();

        /// <summary>
        /// Builds a drawable ship from given colour arrays, stored by reference as topD and botD;
        /// the optional bump, emit and spec maps are read into pooled arrays of width * height. The
        /// top and bot textures start empty and are filled by the first setData, which the set
        /// dirty flags make upload every layer.
        /// </summary>
        public Ship(Color[] topArt, Color[] botArt, Texture2D bumpMap, Texture2D specMap, Texture2D emitMap, int width,
            int height) {
            int len = width * height;
            Width = width;
            Height = height;
            topD = topArt;
            botD = botArt;
            // Empty textures of the art size; their pixels arrive later through setData.
            top = new Texture2D(SCREEN_MANAGER.Device, width, height);
            bot = new Texture2D(SCREEN_MANAGER.Device, width, height);
            if (bumpMap != null) {
                bumpD = COLOR_ARRAY.getArray(len);
                bump = new Texture2D(SCREEN_MANAGER.Device, width, height);
                // GetData copies the map's pixels, so the map must hold exactly width * height
                // pixels.
                bumpMap.GetData(bumpD);
            }
            if (emitMap != null) {
                emitD = COLOR_ARRAY.getArray(len);
                emit = new Texture2D(SCREEN_MANAGER.Device, width, height);
                emitMap.GetData(emitD);
            }
            if (specMap != null) {
                specD = COLOR_ARRAY.getArray(len);
                spec = new Texture2D(SCREEN_MANAGER.Device, width, height);
                specMap.GetData(specD);
            }
            // turrets is still null here, so value covers modules only. checkMass reads both topD
            // and botD, so both must be set first.
            checkCost(botD);
            checkMass();
            dataChangedB = true;
            dataChangedT = true;
            dataChangedE = true;
            artCenter = new Vector2(width / 2, height / 2);
            publisher = new ShipSemaphore();
            playSounds = new Queue<string>();
            engineLoops = new List<string>();
            playingLoops = new List<Cue>();
            engineAnims = new List<EngineBurn>();
            rotLeft = new List<ThrusterJet>();
            rotRight = new List<ThrusterJet>();
            strafeLeft = new List<ThrusterJet>();
            strafeRight = new List<ThrusterJet>();
            allJets = new List<ThrusterJet>();
            reverse = new List<ThrusterJet>();
            smoke = new ExternalSmoke();
            smoke.parent = this;
            docking = new List<DockSpot>();
            docked = new List<Ship>();
            status = new List<StatusEffect>();
            newEffects = new ConcurrentQueue<StatusEffect>();
            newCorpses = new ConcurrentQueue<Crew>();
            droppedStatus = new List<StatusEffect>();
            // Queued last, once every array and texture exists.
            ART_THREAD.art.Enqueue(this);
        }

        /// <summary>
        /// Builds a ship by reading the top and bottom layers out of textures. Width comes from the
        /// top texture and height from the bottom one, so both must be the same size.
        /// </summary>
        public Ship(Texture2D topArt, Texture2D botArt, Texture2D bumpMap, Texture2D specMap, Texture2D emitMap) {
            int x = topArt.Width;
            int y = botArt.Height;
            int len = x * y;
            Width = topArt.Width;
            Height = botArt.Height;
            dataChangedB = false;
            dataChangedT = false;
            dataChangedE = false;
            topD = COLOR_ARRAY.getArray(len);
            botD = COLOR_ARRAY.getArray(len);
            if (bumpMap != null) {
                bumpD = COLOR_ARRAY.getArray(len);
                bump = new Texture2D(SCREEN_MANAGER.Device, botArt.Width, botArt.Height);
                bumpMap.GetData(bumpD);
            }
            if (emitMap != null) {
                emitD = COLOR_ARRAY.getArray(len);
                emit = new Texture2D(SCREEN_MANAGER.Device, botArt.Width, botArt.Height);
                emitMap.GetData(emitD);
            }
            if (specMap != null) {
                specD = COLOR_ARRAY.getArray(len);
                spec = new Texture2D(SCREEN_MANAGER.Device, botArt.Width, botArt.Height);
                specMap.GetData(specD);
            }
            top = new Texture2D(SCREEN_MANAGER.Device, topArt.Width, topArt.Height);
            bot = new Texture2D(SCREEN_MANAGER.Device, botArt.Width, botArt.Height);
            // Pixels are read into pooled arrays, which then hold the layer data; the source
            // textures are only read.
            topArt.GetData(topD);
            botArt.GetData(botD);
            checkCost(botD);
            checkMass();
            dataChangedB = true;
            dataChangedT = true;
            dataChangedE = true;
            // Pivot at the centre by integer division: a 33 by 20 art gets (16, 10).
            artOrigin = new Vector2(x / 2, y / 2);
            artCenter = new Vector2(x / 2, y / 2);
            position = new Vector2();
            velocity = new Vector2();
            publisher = new ShipSemaphore();
            playSounds = new Queue<string>();
            engineLoops = new List<string>();
            playingLoops = new List<Cue>();
            engineAnims = new List<EngineBurn>();
            rotLeft = new List<ThrusterJet>();
            rotRight = new List<ThrusterJet>();
            strafeLeft = new List<ThrusterJet>();
            strafeRight = new List<ThrusterJet>();
            reverse = new List<ThrusterJet>();
            allJets = new List<ThrusterJet>();
            smoke = new ExternalSmoke();
            smoke.parent = this;
            docking = new List<DockSpot>();
            docked = new List<Ship>();
            status = new List<StatusEffect>();
            newEffects = new ConcurrentQueue<StatusEffect>();
            newCorpses = new ConcurrentQueue<Crew>();
            droppedStatus = new List<StatusEffect>();
            ART_THREAD.art.Enqueue(this);
        }

        /// <summary>
        /// Builds a ship with no textures at all (artDisabled). The arrays are stored by reference
        /// and nothing is queued for the art thread; the bool only selects this overload, and its
        /// value is not read.
        /// </summary>
        public Ship(Color[] topArt, Color[] botArt, Color[] emitArt, Color[] specArt, Color[] bumpArt, int nwidth,
            int nheight, bool noArt) {
            artDisabled = true;
            Width = nwidth;
            Height = nheight;
            topD = topArt;
            botD = botArt;
            emitD = emitArt;
            specD = specArt;
            bumpD = bumpArt;
            checkCost(botD);
            checkMass();
            artCenter = new Vector2(nwidth / 2, nheight / 2);
            publisher = new ShipSemaphore();
            playSounds = new Queue<string>();
            engineLoops = new List<string>();
            playingLoops = new List<Cue>();
            engineAnims = new List<EngineBurn>();
            rotLeft = new List<ThrusterJet>();
            rotRight = new List<ThrusterJet>();
            strafeLeft = new List<ThrusterJet>();
            strafeRight = new List<ThrusterJet>();
            allJets = new List<ThrusterJet>();
            reverse = new List<ThrusterJet>();
            smoke = new ExternalSmoke();
            smoke.parent = this;
            docking = new List<DockSpot>();
            docked = new List<Ship>();
            status = new List<StatusEffect>();
            newEffects = new ConcurrentQueue<StatusEffect>();
            newCorpses = new ConcurrentQueue<Crew>();
            droppedStatus = new List<StatusEffect>();
        }

        /// <summary>
        /// Builds a drawable ship from five colour arrays, making textures only for the optional
        /// layers that are not null, and queues it for the art thread.
        /// </summary>
        public Ship(Color[] topArt, Color[] botArt, Color[] emitArt, Color[] specArt, Color[] bumpArt, int nwidth,
            int nheight) {
            Width = nwidth;
            Height = nheight;
            topD = topArt;
            botD = botArt;
            emitD = emitArt;
            specD = specArt;
            bumpD = bumpArt;
            top = new Texture2D(SCREEN_MANAGER.Device, nwidth, nheight);
            bot = new Texture2D(SCREEN_MANAGER.Device, nwidth, nheight);
            if (emitArt != null)
                emit = new Texture2D(SCREEN_MANAGER.Device, nwidth, nheight);
            if (specArt != null)
                spec = new Texture2D(SCREEN_MANAGER.Device, nwidth, nheight);
            if (bumpArt != null)
                bump = new Texture2D(SCREEN_MANAGER.Device, nwidth, nheight);
            checkCost(botD);
            checkMass();
            dataChangedB = true;
            dataChangedT = true;
            dataChangedE = true;
            artCenter = new Vector2(nwidth / 2, nheight / 2);
            publisher = new ShipSemaphore();
            playSounds = new Queue<string>();
            engineLoops = new List<string>();
            playingLoops = new List<Cue>();
            engineAnims = new List<EngineBurn>();
            rotLeft = new List<ThrusterJet>();
            rotRight = new List<ThrusterJet>();
            strafeLeft = new List<ThrusterJet>();
            strafeRight = new List<ThrusterJet>();
            allJets = new List<ThrusterJet>();
            reverse = new List<ThrusterJet>();
            smoke = new ExternalSmoke();
            smoke.parent = this;
            docking = new List<DockSpot>();
            docked = new List<Ship>();
            status = new List<StatusEffect>();
            newEffects = new ConcurrentQueue<StatusEffect>();
            newCorpses = new ConcurrentQueue<Crew>();
            droppedStatus = new List<StatusEffect>();
            ART_THREAD.art.Enqueue(this);
        }

        /// <summary>
        /// Writes the bottom texture to Dumps/shipbot.png under the working directory, making the
        /// folder when needed and replacing the file on each call.
        /// </summary>
        public void debugWriteBot() {
            if (!Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "Dumps")))
                Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "Dumps"));
            using (FileStream writeStream = new FileStream(Path.Combine(Directory.GetCurrentDirectory(), "Dumps", "shipbot.png"),
                FileMode.Create))
                bot.SaveAsPng(writeStream, Width, bot.Height);
        }

        /// <summary>
        /// Finalizer path; Dispose(bool) does the same work for either value of its flag.
        /// </summary>
        ~Ship() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Refreshes icon, source rectangle, origin and colour once per second of accumulated time.
        /// Ore rocks and dead ships use one art image. Other ships pick one of nine size cells by
        /// mass, and a colour by relation to the player's ship, checked in this order: own ship,
        /// same faction, battle-session occupant, hostile crew team, PvP trader, else neutral cyan.
        /// </summary>
        public void updateIcon(float elapsed) {
            iconRefresh += elapsed;
            if (iconRefresh >= 1f) {
                iconRefresh = 0f;
                iconColor = CONFIG.icoCyanNeutral;
                // Exact type match, so subclasses of OreRock take the ship path.
                if (GetType() == typeof(OreRock)) {
                    icon = SCREEN_MANAGER.GameArt[96];
                    iconSource = new Rectangle(0, 0, icon.Width, icon.Height);
                    iconColor = CONFIG.iconOre;
                    iconOrigin = new Vector2(icon.Width / 2, icon.Height / 2);
                    return;
                }
                if (faction == CONFIG.deadShipFaction) {
                    icon = SCREEN_MANAGER.GameArt[96];
                    iconSource = new Rectangle(0, 0, icon.Width, icon.Height);
                    iconColor = CONFIG.iconGrey;
                    iconOrigin = new Vector2(icon.Width / 2, icon.Height / 2);
                    return;
                }
                // Each threshold is strictly greater than: mass 700 stays size 0, 5000 gives size
                // 2, 150000 gives size 8.
                int size = 0;
                var shipMass = checkMassFast();
                if (shipMass > 700uL)
                    size = 1;
                if (shipMass > 2400uL)
                    size = 2;
                if (shipMass > 9000uL)
                    size = 3;
                if (shipMass > 20000uL)
                    size = 4;
                if (shipMass > 40000uL)
                    size = 5;
                if (shipMass > 70000uL)
                    size = 6;
                if (shipMass > 100000uL)
                    size = 7;
                if (shipMass > 140000uL)
                    size = 8;
                // All ships share one icon sheet; size only picks the source rectangle on it.
                icon = SCREEN_MANAGER.ShipIcons[0];
                iconOrigin = SCREEN_MANAGER.ShipIconOrigins[0];
                iconSource = SCREEN_MANAGER.ShipIconRec[size];
                // Occupancy colours only apply inside a BattleSessionSC.
                BattleSessionSC session = null;
                if (PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                    session = PLAYER.currentSession as BattleSessionSC;
                if (this == PLAYER.currentShip) 
                    iconColor = CONFIG.iconGold;
                else if (PLAYER.currentShip != null) {
                    if (faction == PLAYER.currentShip.faction) 
                        iconColor = CONFIG.iconFriendlyFaction;
                    else {
                        // Ships listed in the session's occupancy map by id are coloured by
                        // faction: 3 red, 4 blue, any other the multiplayer colour.
                        if (session != null && session.occupancyMap.ContainsKey(id)) {
                            if (faction == 3uL)
                                iconColor = CONFIG.iconRed;
                            else if (faction == 4uL)
                                iconColor = CONFIG.iconBlue;
                            else
                                iconColor = CONFIG.iconMpPlayer;
                        }
                        else {
                            // Red when the crew at the first console key has a team whose threats
                            // contain 2.
                            if (consoles != null && consoles.Count > 0 &&
                                consoles[consoles.Keys.First()].crew != null &&
                                consoles[consoles.Keys.First()].crew.team != null &&
                                consoles[consoles.Keys.First()].crew.team.threats.Contains(2uL))
                                iconColor = CONFIG.iconRed;
                            else {
                                if (faction == CONFIG.pvpTraderFaction) {
                                    iconColor = CONFIG.iconPvP;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pulls the ship toward location with a force that falls off linearly or with the square
        /// of distance, then divides it by the natural log of mass. Example: strength 1000 at
        /// distance 10 with linear fall-off gives 100; at mass 1000 (ln about 6.91) velocity gains
        /// about 14.5 toward location. Fall-off types other than these two add nothing.
        /// </summary>
        public void ApplyPull(Vector2 location, float strength, FallOffType fallOffType) {
            float forca = 0;
            float distancia = Vector2.Distance(location, position);
            switch (fallOffType) {
                case FallOffType.linear:
                    forca = strength / distancia;
                    break;
                case FallOffType.inverseSquare:
                    forca = strength / (distancia * distancia);
                    break;
            }
            velocity += Vector2.Normalize(location - position) * (forca / (float)Math.Log(checkMassFast()));
        }

        /// <summary>
        /// Splits an impact force F into spin and push. DF is the cosine between the hit direction
        /// and the impact point as seen from artOrigin in the ship's frame: a hit aimed straight
        /// through the pivot (|DF| = 1) gives no torque, a glancing one the most.
        /// </summary>
        public override void ApplyBulletImpact(Vector2 velocity, Vector2 impactPos, float F) {
            if (velocity != Vector2.Zero) {
                Vector2 hitVec = Vector2.Normalize(velocity);
                Vector2 localHitVec = hitVec.WorldSpaceToLocal(Matrix.CreateRotationZ(rotationAngle));
                // Impact point relative to the pivot in art pixels; its length RM is the lever
                // arm.
                Vector2 localImpactPos = impactPos.WorldSpaceToLocal(transform) - artOrigin;
                float RM = localImpactPos.Length();
                localImpactPos.Normalize();
                localHitVec.Normalize();
                // Dot product with the perpendicular of the hit direction tells which side of the
                // pivot the hit lands on, and so picks the spin sign.
                float localWorldRotationFactor = Vector2.Dot(new Vector2(localHitVec.Y, -localHitVec.X), localImpactPos);
                float selfMass = checkMassFast();
                float DF = Vector2.Dot(localHitVec, localImpactPos);
                // Lever arms are measured against a sixth of the bounding radius, so a sideways
                // hit with an arm of that size puts the whole force into T.
                float shipSize = bBox.BoundingboxToRadius() / 6f;
                // Worked case: RM 30, shipSize 10, F 5 and DF 0 give T = 15, so tF = max(5 - 15,
                // 0) = 0 and the hit only spins the ship, by omega = 15 / mass / 30.
                float T = RM / shipSize * F * (1f - Math.Abs(DF));
                float omega = T / selfMass / RM;
                // Torque is taken out of the push; a hit that becomes all torque adds no linear
                // velocity.
                float tF = Math.Max(F - T, 0);
                this.velocity += hitVec * ( tF / selfMass );
                this.rotationVelocity += omega * Math.Sign(localWorldRotationFactor);
            }
        }

        public void ApplyPointForce(Vector2 hit, Vector2 direction, float strength) { 
        }

        /// <summary>
        /// Tears the ship down: clears animations, consoles, dock links and effects (a failure
        /// quietly ends that group), stops the boost cue, then takes artLock and disposes every
        /// texture.
        /// </summary>
        public void Dispose(bool disposing) {
            try {
                clearAnims();
                disconnectConsoles();
                sanitizeDocks();
                status.Clear();
            }
            catch {
                //ignored
            }
            if (cosm != null) {
                cosm.alive = false;
                cosm = null;
            }
            // The cue is stopped before its disposal is tried, and any failure from Dispose is
            // swallowed.
            if (boostChargeSound != null) {
                boostChargeSound.Stop(AudioStopOptions.AsAuthored);
                try {
                    boostChargeSound.Dispose();
                }
                catch {
                    //ignored
                }
            }
            // Each texture is disposed in its own try, so one failure does not leave the others
            // undisposed; not while an upload of them is on its way.
            takeArt();
            // takeArt above returns holding artLock, which stays held through the disposals below;
            // the flag is set under it, so a later setData that gets the lock uploads nothing.
            artGone = true;
            try {
            if (top != null)
                try {
                    top.Dispose();
                }
                catch {
                    //ignored
                }
            if (bot != null)
                try {
                    bot.Dispose();
                }
                catch {
                    //ignored
                }
            if (emit != null)
                try {
                    emit.Dispose();
                }
                catch {
                    //ignored
                }
            if (spec != null)
                try {
                    spec.Dispose();
                }
                catch {
                    //ignored
                }
            if (bump != null)
                try {
                    bump.Dispose();
                }
                catch {
                    //ignored
                }
            if (boardingMask != null)
                try {
                    boardingMask.Dispose();
                }
                catch {
                    //ignored
                }
            }
            finally {
                // Releases the lock that takeArt entered.
                System.Threading.Monitor.Exit(artLock);
            }
        }

        /// <summary>
        /// MonoGame runs a texture upload begun on another thread (the art thread's setData) on the
        /// game's own thread, from a queue, up to a frame later; so uploads and the disposal of the
        /// textures take turns, and the game's thread runs that queue while it waits for its turn.
        /// </summary>
        void takeArt() {
            // The game-thread test is made once, before waiting.
            bool gameThread = (bool)onGameThread.Invoke(null, null);
            // Tries the lock for 1 ms at a time; on the game thread each failed try runs
            // Game1.runQueued, so a queued upload that the holder waits on can finish. Returns
            // holding artLock; every caller must release it in a finally.
            while (!System.Threading.Monitor.TryEnter(artLock, 1))
                if (gameThread)
                    Game1.runQueued.Invoke(null, null);
        }

        /// <summary>
        /// Restores a dock from the tile ids of the two spots, for docks queued in docksToPerform;
        /// this ship becomes the host. The ship links are made first, so if either tile has no
        /// DockSpot the method returns with the links in place but no spots paired and no offset
        /// set.
        /// </summary>
        public void connectShips(Ship remote, uint myTile, uint theirTile) {
            docked.Add(remote);
            remote.dockedAt = this;
            DockSpot p = null;
            foreach (DockSpot d in docking) {
                if (d.pivotTile == myTile) {
                    p = d;
                    break;
                }
            }
            if (p == null)
                return;
            DockSpot r = null;
            foreach (DockSpot d in remote.docking) {
                if (d.pivotTile == theirTile) {
                    r = d;
                    break;
                }
            }
            if (r == null)
                return;
            // Each spot records the other. The partner's dockAvailable is then loaded with the
            // host spot in slot 1 and its own spot in slot 0, so setDockOffset on the partner can
            // place it; this needs the partner's dockedAt, set above. All four slots are cleared
            // afterwards.
            p.dockHere(r);
            r.dockHere(p);
            remote.dockAvailable[1] = p;
            remote.dockAvailable[0] = r;
            remote.setDockOffset();
            remote.dockAvailable[1] = null;
            remote.dockAvailable[0] = null;
            dockAvailable[1] = null;
            dockAvailable[0] = null;
        }

        public void dontAbstract() {
            spawnIndex = -1;
        }

        /// <summary>
        /// Docks the pair prepared in dockAvailable when both spots are free and distinct; slot 1's
        /// parent is the other ship. With authority, this ship hosts. Otherwise a Station always
        /// hosts; between ships a partner already docked elsewhere hosts, else the heavier ship
        /// hosts, with the lower id winning ties. Each non-authority dock is reported through
        /// session.reportDock(true, host, guest).
        /// </summary>
        public void performDock(bool authority, BattleSession session) {
            spawnIndex = -1;
            // Slot 0 is read whenever slot 1 is set, so both slots must be filled together.
            if (dockAvailable[1] != null && dockAvailable[1].parent != null && dockAvailable[1].docked == null &&
                dockAvailable[0].docked == null && dockAvailable[0] != dockAvailable[1]) {
                Ship remote = dockAvailable[1].parent;
                if (remote == this)
                    return;
                // A dock that goes ahead stops auto-redocking on both ships.
                wantAutoRedock = false;
                remote.wantAutoRedock = false;
                if (authority) {
                    docked.Add(remote);
                    remote.dockedAt = this;
                    dockAvailable[0].dockHere(dockAvailable[1]);
                    dockAvailable[1].dockHere(dockAvailable[0]);
                    remote.dockAvailable[1] = dockAvailable[0];
                    remote.dockAvailable[0] = dockAvailable[1];
                    remote.setDockOffset();
                    remote.dockAvailable[1] = null;
                    remote.dockAvailable[0] = null;
                    dockAvailable[1] = null;
                    dockAvailable[0] = null;
                    return;
                }
                // Fresh pixel counts, not the cached mass, decide the host.
                ulong theirMass = remote.checkMass();
                ulong mymass = checkMass();
                // A live, non-player partner ship is aggroed at the player faction when a game is
                // running; any error from that is ignored.
                if (remote.GetType() != typeof(Station)) {
                    if (remote.faction != CONFIG.deadShipFaction && PLAYER.currentGame != null &&
                        remote.faction != CONFIG.playerFaction) {
                        try {
                            remote.aggro(CONFIG.playerFaction, PLAYER.currentSession);
                        }
                        catch {
                            //ignored
                        }
                    }
                    // Equal mass and a free partner: the lower id hosts. Example: ids 10 and 12,
                    // both of mass 800, make ship 10 the host whichever ship runs this code.
                    if (remote.dockedAt == null && mymass == theirMass) {
                        if (id < remote.id) {
                            docked.Add(remote);
                            remote.dockedAt = this;
                            dockAvailable[0].dockHere(dockAvailable[1]);
                            dockAvailable[1].dockHere(dockAvailable[0]);
                            remote.dockAvailable[1] = dockAvailable[0];
                            remote.dockAvailable[0] = dockAvailable[1];
                            remote.setDockOffset();
                            remote.dockAvailable[1] = null;
                            remote.dockAvailable[0] = null;
                            dockAvailable[1] = null;
                            dockAvailable[0] = null;
                            session.reportDock(true, this, remote);
                        }
                        else {
                            // This ship becomes the guest. Its own dockAvailable is already in the
                            // right order (own spot in slot 0, host spot in slot 1), so
                            // setDockOffset can run on it directly once dockedAt is set.
                            dockedAt = dockAvailable[1].parent;
                            remote.docked.Add(this);
                            dockAvailable[0].dockHere(dockAvailable[1]);
                            dockAvailable[1].dockHere(dockAvailable[0]);
                            setDockOffset();
                            remote.dockAvailable[1] = null;
                            remote.dockAvailable[0] = null;
                            dockAvailable[1] = null;
                            dockAvailable[0] = null;
                            session.reportDock(true, remote, this);
                        }
                    }
                    else if (remote.dockedAt == null && mymass > theirMass) {
                        // The heavier ship hosts: mass 800 against a free partner of 500 makes
                        // this ship the host.
                        docked.Add(remote);
                        remote.dockedAt = this;
                        dockAvailable[0].dockHere(dockAvailable[1]);
                        dockAvailable[1].dockHere(dockAvailable[0]);
                        remote.dockAvailable[1] = dockAvailable[0];
                        remote.dockAvailable[0] = dockAvailable[1];
                        remote.setDockOffset();
                        remote.dockAvailable[1] = null;
                        remote.dockAvailable[0] = null;
                        dockAvailable[1] = null;
                        dockAvailable[0] = null;
                        session.reportDock(true, this, remote);
                    }
                    else {
                        // The partner is heavier or already docked elsewhere, so this ship docks
                        // onto it.
                        dockedAt = dockAvailable[1].parent;
                        remote.docked.Add(this);
                        dockAvailable[0].dockHere(dockAvailable[1]);
                        dockAvailable[1].dockHere(dockAvailable[0]);
                        setDockOffset();
                        remote.dockAvailable[1] = null;
                        remote.dockAvailable[0] = null;
                        dockAvailable[1] = null;
                        dockAvailable[0] = null;
                        session.reportDock(true, remote, this);
                    }
                }
                else {
                    // Stations always host.
                    dockedAt = dockAvailable[1].parent;
                    remote.docked.Add(this);
                    dockAvailable[0].dockHere(dockAvailable[1]);
                    dockAvailable[1].dockHere(dockAvailable[0]);
                    setDockOffset();
                    remote.dockAvailable[1] = null;
                    remote.dockAvailable[0] = null;
                    dockAvailable[1] = null;
                    dockAvailable[0] = null;
                    session.reportDock(true, remote, this);
                }
            }
        }

        /// <summary>
        /// Undocks this ship from everything. Unless this is the player's ship, it refuses while
        /// the player's ship is its host or one of its guests, except when that ship is a Station.
        /// Clears both sides of every link, undocks every spot and reports the undock.
        /// </summary>
        public void performUndock(BattleSession session) {
            if (this != PLAYER.currentShip) {
                foreach (Ship ship in docked) {
                    if (ship != null && ship == PLAYER.currentShip && ship.GetType() != typeof(Station))
                        return;
                }
                if (dockedAt != null && dockedAt == PLAYER.currentShip &&
                    PLAYER.currentShip.GetType() != typeof(Station))
                    return;
            }
            foreach (Ship ship in docked) {
                ship.dockedAt = null;
            }
            docked.Clear();
            if (dockedAt != null) {
                dockedAt.docked.Remove(this);
                dockedAt = null;
            }
            foreach (DockSpot d in docking)
                d.undock();
            session.reportDock(false, this, null);
        }

        /// <summary>
        /// Same as the one-argument overload, except that authority skips the guard that keeps the
        /// player's ship docked.
        /// </summary>
        public void performUndock(bool authority, BattleSession session) {
            if (this != PLAYER.currentShip && !authority) {
                foreach (Ship ship in docked) {
                    if (ship != null && ship == PLAYER.currentShip && ship.GetType() != typeof(Station))
                        return;
                }
                if (dockedAt != null && dockedAt == PLAYER.currentShip &&
                    PLAYER.currentShip.GetType() != typeof(Station))
                    return;
            }
            foreach (Ship ship in docked) {
                ship.dockedAt = null;
            }
            docked.Clear();
            if (dockedAt != null) {
                dockedAt.docked.Remove(this);
                dockedAt = null;
            }
            foreach (DockSpot d in docking)
                d.undock();
            session.reportDock(false, this, null);
        }

        /// <summary>
        /// Places this ship on dockedAt from the two spots in dockAvailable (own in slot 0, host's
        /// in slot 1). dockRot turns the ship so the spots face each other: own rotationOffset 0
        /// and host π/2 give π - (0 - π/2) = 3π/2. dockOffset is the host spot's offset minus the
        /// own spot's offset from artOrigin turned by dockRot, which puts this ship's pivot in host
        /// art coordinates. Needs dockedAt set; mandatoryUpdate repeats the last two placement
        /// steps each frame.
        /// </summary>
        public void setDockOffset() {
            spawnIndex = -1;
            dockRot = MathHelper.Pi - (dockAvailable[0].rotationOffset - dockAvailable[1].rotationOffset);
            Matrix dockTransform = Matrix.CreateRotationZ(dockRot);
            dockOffset = dockAvailable[1].offset -
                         Vector2.Transform(dockAvailable[0].offset - artOrigin, dockTransform);
            if (CONFIG.sound)
                SCREEN_MANAGER.GameSounds[35].playAt(position);
            // World pose from the host: rotate the offset from the host's pivot by the host's
            // angle, then add the host's position.
            rotationAngle = dockedAt.rotationAngle + dockRot;
            dockTransform = Matrix.CreateRotationZ(dockedAt.rotationAngle);
            position = Vector2.Transform(dockOffset - dockedAt.artOrigin, dockTransform) + dockedAt.position;
        }

        /// <summary>
        /// Builds the DockSpot list once, from every bottom pixel whose module is an airlock; a
        /// list that already has entries is left alone. Also makes an empty consoles dictionary
        /// when there is none.
        /// </summary>
        public void findAirlocks() {
            if (consoles == null)
                consoles = new Dictionary<byte, Console>();
            if (docking == null || docking.Count < 1) {
                if (docking == null)
                    docking = new List<DockSpot>();
                for (int i = 0; i < botD.Length; i++) {
                    var m = botD[i].getModule();
                    if (m != null && m.type == ModuleType.airlock) {
                        DockSpot d = ( m as Airlock ).getSpot(i, Width, this);
                        docking.Add(d);
                    }
                }
            }
        }

        /// <summary>
        /// Sets value to the sum of module costs over every bottom pixel that yields a module, plus
        /// each turret's price; a turret whose price lookup throws adds nothing.
        /// </summary>
        public void checkCost(Color[] bot) {
            value = 0;
            for (int i = 0; i < bot.Length; i++) {
                var m = bot[i].getModule();
                if (m != null)
                    value += (ulong)m.cost;
            }
            if (turrets != null)
                foreach (var t in turrets) {
                    if (t != null)
                        try {
                            value += TURRET_BAG.turPrices[t.type];
                        }
                        catch {
                            //ignored
                        }
                }
        }

        /// <summary>
        /// Resets the 6-second discard timer, rebuilds the map when there is none or a layer is
        /// dirty, and returns true only when spot hits a solid pixel whose boarding value is above
        /// zero; w receives that pixel index, or -1 on a miss.
        /// </summary>
        public bool checkBoarding(Vector2 spot, out int w, BattleSession session) {
            boardWatchCounter = 0;
            if (boardable == null || dataChangedT || dataChangedB)
                buildBoardingList();
            // testCollision runs first and sets w to -1 on a miss, and the && short-circuit keeps
            // boardable from being indexed with -1.
            return testCollision(spot, out w, session) && ( boardable[w] > 0 );
        }

        /// <summary>
        /// Builds boardable in three passes and uploads it as an Alpha8 mask. Pass one marks each
        /// module's non-blocking tiles that sit on solid bottom pixels (alpha 100 or more): 255
        /// when open (airlock, or top alpha under 50), 50 when covered. Pass two clears marks with
        /// fewer than two marked neighbours. Pass three turns a covered mark into 255 when a
        /// neighbour is open and clears it otherwise, so the result holds only 0 and 255.
        /// </summary>
        private void buildBoardingList() {
            int len = botD.Length;
            if (boardable == null || boardable.Length != len)
                boardable = new byte[len];
            for (int i = 0; i < len; i++) {
                var m = botD[i].getModule();
                if (m != null) {
                    // Tile offsets are in 16-unit steps: a tile at (32, 16) marks the pixel two
                    // right and one down from the module pixel.
                    for (int z = 0; z < m.tiles.Count(); z++) {
                        int shiftX = m.tiles[z].X / 16;
                        int shiftY = ( m.tiles[z].Y / 16 ) * Width;
                        int index = shiftX + shiftY + i;
                        if (index > 0 && index < len && i % Width + shiftX < Width && i % Width + shiftX >= 0 &&
                            !m.tiles[z].blocking && botD[index].A >= 100) {
                            if (m.type == ModuleType.airlock || topD[index].A < 50)
                                boardable[index] = 255;
                            else
                                boardable[index] = 50;
                        }
                    }
                }
            }
            // Works in place, so a mark cleared early can lower the neighbour count of later
            // pixels in the same pass.
            for (int i = 0; i < len; i++) {
                if (boardable[i] > 0) {
                    int sides = 0;
                    int index = i - 1;
                    if (index >= 0 && index < len && i % Width < Width && i % Width >= 0 && boardable[index] > 0)
                        sides++;
                    index = i + 1;
                    if (index >= 0 && index < len && i % Width < Width && i % Width >= 0 && boardable[index] > 0)
                        sides++;
                    index = i - Width;
                    if (index >= 0 && index < len && i % Width < Width && i % Width >= 0 && boardable[index] > 0)
                        sides++;
                    index = i + Width;
                    if (index >= 0 && index < len && i % Width < Width && i % Width >= 0 && boardable[index] > 0)
                        sides++;
                    if (sides < 2)
                        boardable[i] = 0;
                }
            }
            // A neighbour counts as open when its bottom alpha is under 100 or its top alpha is
            // under 50.
            for (int i = 0; i < len; i++) {
                if (boardable[i] == 50) {
                    int index = i - 1;
                    if (index >= 0 && index < len && i % Width < Width && i % Width >= 0) {
                        if (botD[index].A < 100 || topD[index].A < 50) {
                            boardable[i] = 255;
                            continue;
                        }
                    }
                    index = i + 1;
                    if (index >= 0 && index < len && i % Width < Width && i % Width >= 0) {
                        if (botD[index].A < 100 || topD[index].A < 50) {
                            boardable[i] = 255;
                            continue;
                        }
                    }
                    index = i - Width;
                    if (index >= 0 && index < len && i % Width < Width && i % Width >= 0) {
                        if (botD[index].A < 100 || topD[index].A < 50) {
                            boardable[i] = 255;
                            continue;
                        }
                    }
                    index = i + Width;
                    if (index >= 0 && index < len && i % Width < Width && i % Width >= 0) {
                        if (botD[index].A < 100 || topD[index].A < 50) {
                            boardable[i] = 255;
                            continue;
                        }
                    }
                    boardable[i] = 0;
                }
            }
            // The old mask is disposed before the new one replaces it.
            if (boardingMask != null)
                boardingMask.Dispose();
            boardingMask = new Texture2D(SCREEN_MANAGER.Device, Width, Height, false, SurfaceFormat.Alpha8);
            boardingMask.SetData(boardable);
        }

        /// <summary>
        /// Clears the obstacle cache and notifies the thoughts of each crewed console that the ship
        /// joined a session; consoles must not be null.
        /// </summary>
        public void notifyAddedToSession() {
            NearbyObstacles.Clear();
            foreach (byte b in consoles.Keys) {
                if (consoles[b].crew != null && consoles[b].crew.conThoughts != null)
                    consoles[b].crew.conThoughts.notifyAddedToSession();
            }
        }

        /// <summary>
        /// Counts mass from 1, adding one for every bottom pixel with alpha that is not a shield
        /// tile and one for every top pixel with alpha. Example: 10 solid bottom pixels of which 2
        /// are shield, plus 5 solid top pixels, give 1 + 8 + 5 = 14. Ships above 32 also refresh
        /// their HP metric. topD must be at least as long as botD.
        /// </summary>
        public ulong checkMass() {
            mass = 1uL;
            for (int i = 0; i < botD.Length; i++) {
                if (botD[i].A > 0 && !TILEBAG.isShieldTileColor(ref botD[i]))
                    mass += 1uL;
                if (topD[i].A > 0)
                    mass += 1uL;
            }
            if (mass > 32uL) {
                ShipMetric.UpdateHP(shipMetric, this);
            }
            massRefresh = false;
            return mass;
        }

        /// <summary>
        /// Cached mass. Recounts when nothing has been counted yet (mass still 1) or massRefresh is
        /// set; checkCosm can overwrite the cache with the interior's mass.
        /// </summary>
        public ulong checkMassFast() {
            if (mass <= 1uL || massRefresh)
                return checkMass();
            return mass;
        }

        /// <summary>
        /// For turrets that use ammo: energy goes to 0, a report of maxEnergy is queued, and the
        /// reload timer is set to its full duration.
        /// </summary>
        public void freeTurretReload() {
            if (turrets != null)
                foreach (Turret t in turrets) {
                    if (t != null && t.useAmmo) {
                        t.energy = 0f;
                        t.energyReports.Enqueue(t.maxEnergy);
                        t.reloadTimer = t.reloadDuration;
                    }
                }
        }

        /// <summary>
        /// Stores a network pose and the per-second steps that close the gap in 0.2 seconds. The
        /// target angle is moved to within π of the current one: current 3.0 and target -3.0 differ
        /// by -6.0, so the target becomes about 3.283 and rotStep about 1.42 rad/s, rather than a
        /// turn the long way round.
        /// </summary>
        public void netSetPosition(float X, float Y, float R) {
            targetPos.X = X;
            targetPos.Y = Y;
            targetRot = R;
            float dif = targetRot - rotationAngle;
            if (Math.Abs(dif) > MathHelper.Pi)
                if (dif > 0) {
                    targetRot -= MathHelper.TwoPi;
                }
                else if (dif < 0) {
                    targetRot += MathHelper.TwoPi;
                }
            dif = targetRot - rotationAngle;
            rotStep = dif * 5f;
            interpStep = 5f * ( targetPos - position );
        }

        /// <summary>
        /// Moves position by interpStep * elapsed while the target is at least one step away; any
        /// closer and it stays put. Rotation advances the same way but snaps to targetRot when the
        /// next step would overshoot.
        /// </summary>
        public void interpolate(float elapsed) {
            if (Vector2.Distance(position, targetPos) >= interpStep.Length() * elapsed)
                position += interpStep * elapsed;
            float dist = Math.Abs(rotationAngle - targetRot);
            float intStep = rotStep * elapsed;
            if (dist >= Math.Abs(intStep))
                rotationAngle += intStep;
            else
                rotationAngle = targetRot;
        }

        /// <summary>
        /// Copies the interior's stats into the ship's fields, then applies modifiers in order: the
        /// player or AI speed rule, scan bonus and floor, tempSpeed, tempStraff and tempTurn,
        /// boost-stage turn factors, then halving in scoop mode. Example: an AI ship with interior
        /// forwardAccel 150 and tempSpeed 1.2 in scoop mode gets min(150, 100) × 1.2 × 0.5 = 60.
        /// </summary>
        public void checkCosm() { 
            // Without an interior only crewCount resets; every other stat keeps its last value.
            if (cosm == null) 
                crewCount = 0; 
            else { 
                forwardAccel = cosm.forwardAccel.data; 
                turnRate = cosm.clockWiseAccel.data; 
                // maxTurnRate only rises, following the largest turnRate ever read.
                if (turnRate > maxTurnAccelSeen) { 
                    maxTurnAccelSeen = turnRate; 
                    maxTurnRate = maxTurnAccelSeen * 10; 
                } 
                warpCapable = cosm.warpCapable; 
                warpSpeed = cosm.warpRate.data; 
                straffAccel = cosm.straffAccel.data; 
                topSpeed = cosm.topSpeed.data; 
                // Takes the interior's mass (the pixel count it took from this ship) and clears
                // massRefresh, so checkMassFast returns this value until something sets massRefresh again.
                mass = cosm.mass; 
                massRefresh = false; 
                crewCount = (byte)cosm.crewCounter.data; 
                signitureRadius = cosm.signitureRadius.data; 
                // Firing widens the signature for as long as firedRecently stays above zero.
                if (firedRecently > 0) 
                    signitureRadius += CONFIG.minViewDist; 
                // The player's ship ignores the interior's top speed (set to 1000 before tempSpeed
                // applies); other ships have forward acceleration capped at 100.
                if (this == PLAYER.currentShip) { 
                    topSpeed = 1000f; 
                    if (PLAYER.talents.bonusMaxSpeed) 
                        forwardAccel *= PLAYER.talents.playerAccelBonusRatio; 
                } 
                else { 
                    forwardAccel = Math.Min(forwardAccel, 100); 
                } 
                scanRange = cosm.scanRange.data; 
                scanRange += tempScanStrength; 
                // tempScanMinimum defaults to -20000 in resetTempValues, so only an effect that
                // raises it can lift a low scan range.
                if (scanRange < tempScanMinimum) 
                    scanRange = tempScanMinimum; 
                forwardAccel *= tempSpeed; 
                topSpeed *= tempSpeed; 
                straffAccel *= tempStraff; 
                turnRate *= tempTurn; 
                // In boost stage 2 the turn rate rises fourfold; in stage 3 it is halved.
                if (boostStage == 2) 
                    turnRate *= boostRotationBonus; 
                else if (boostStage == 3) 
                    turnRate *= warpRotationBonus; 
                if (scoopMode) {
                    forwardAccel *= 0.5f;
                    topSpeed *= 0.5f;
                }
                integrity = cosm.integrityReserve.data; 
                shieldReserve = cosm.shieldReserve.data; 
                engineEnergy = cosm.engineEnergy.data; 
                thrusterEnergy = cosm.thrusterEnergy.data; 
                cartographRange = 3f; 
            } 
        }

        /// <summary>
        /// Resets the per-frame modifiers to their baselines (multipliers 1, chances and additive
        /// values 0, scan floor -20000), then reapplies the player's talents when this is the
        /// player's ship. Must run before status effects each frame, as mandatoryUpdate does.
        /// </summary>
        public void resetTempValues() {
            tempDoubleShotCounter = 0;
            tempDoubleShot = 0f;
            tempDodge = 0f;
            tempSpeed = 1;
            tempDragMult = 1;
            tempStraff = 1;
            tempFireRate = 1;
            tempTurTraverse = 1;
            tempTurReload = 1;
            tempBoostCharge = 1;
            tempBulletDuration = 1;
            tempBulletSpeed = 1;
            tempTurn = 1;
            boostBlocked = false;
            tempBeamRate = 1;
            tempEnergyShotCost = 1;
            tempBulletDamageMod = 1;
            tempArmorHardness = 1;
            tempShieldHardness = 1;
            tempGunAccuracy = 1;
            tempHardness = 1;
            tempScanStrength = 0;
            tempScanMinimum = -20000f;
            tempOreYield = 0f;
            tempOreHandling = 1;
            tempView = 1f;
            tempVis = 1;
            tempactivationMult = 1f;
            tempMissileHard = 1f;
            tempBeamHard = 1f;
            tempMagazineSize = 1f;
            tempShotCost = 1f;
            tempAnchored = false;
            // A timer that ran last frame keeps its value; otherwise it starts again from zero.
            if (!visualEffectActive)
                visualEffectTimer = 0f;
            visualEffectActive = false;
            if (this == PLAYER.currentShip) {
                if (PLAYER.talents.bigMagazines)
                    tempMagazineSize = PLAYER.talents.magazineSize;
                // The player's ship deals double bullet damage whenever a game is running.
                if (PLAYER.currentGame != null)
                    tempBulletDamageMod = 2f;
                if (PLAYER.talents.moreViolence)
                    tempDoubleShot = PLAYER.talents.doubleShotChance;
                if (PLAYER.talents.seatOfPants)
                    tempDodge = PLAYER.talents.dodgeChance;
                if (PLAYER.talents.moreNoise)
                    tempFireRate = PLAYER.talents.turretFireRateMod;
                if (PLAYER.talents.staticCharge)
                    tempBeamZap = PLAYER.talents.beamChargeAdded;
                if (PLAYER.talents.heavyIons)
                    tempBeamRate = PLAYER.talents.beamRateMod;
                // Adds one NanoLatticeEffect when none is in the list; reads
                // PLAYER.currentSession, which must be set.
                if (PLAYER.talents.naniteLattice &&
                    PLAYER.currentSession.GetType() != typeof(BattleSessionSC)) {
                    bool noError = true;
                    foreach (StatusEffect e in status) {
                        if (e.GetType() == typeof(NanoLatticeEffect))
                            noError = false;
                    }
                    if (noError)
                        status.Add(new NanoLatticeEffect());
                }
            }
        }

        public static int GetSyncedValuesCount() {
            return 19;
        }

        /// <summary>
        /// Drains every queued text each frame. A text is shown at a random point within the ship's
        /// width of its position only when the player's ship exists, shares the player session's
        /// grid and is within 5000 units; otherwise it is dropped.
        /// </summary>
        public virtual void updateFloatyText() {
            string s;
            while (floatyText.TryDequeue(out s)) {
                if (PLAYER.currentShip != null && grid == PLAYER.currentSession.grid &&
                    Vector2.Distance(position, PLAYER.currentShip.position) <= 5000f)
                    FloatyText.present(s, position + RANDOM.squareVector(Width));
            }
        }

        public void animateVisibility(float elapsed) {
            if (seenByPlayer) {
                visibleAnimBlend += elapsed;
                visibleAnimBlend = Math.Min(1, visibleAnimBlend);
            }
            else {
                visibleAnimBlend -= elapsed;
                visibleAnimBlend = Math.Max(0, visibleAnimBlend);
            }
        }

        /// <summary>
        /// Per-frame update for a ship in a session. The order matters: queued docks; temp
        /// modifiers reset and then rebuilt by effects before checkCosm reads them; pixel updates;
        /// redock; tuning; obstacles; docked pose or movement; hitbox; sounds; particles; cargo;
        /// turret and emitter placement; cleanup; angle wrap; animations; icon; and last, the
        /// fade-out and despawn countdown.
        /// </summary>
        public virtual void mandatoryUpdate(float elapsed, BattleSession session) {
            if (constructionAnim != null)
                constructionAnim.step(elapsed, session);
            animateVisibility(elapsed);
            if (docksToPerform != null) {
                if (docksToPerform.Count == 0)
                    docksToPerform = null;
                else {
                    // Only one pending dock is handled per frame: each removal breaks out of the
                    // foreach at once, so the list is never enumerated after a change. A partner
                    // found neither in allShips nor in stations stays queued for later frames.
                    foreach (DockStatus d in docksToPerform) {
                        if (session.allShips.ContainsKey(d.partner)) {
                            Ship s = session.allShips[d.partner];
                            // Skipped when the ships are already linked, but the entry is still
                            // removed.
                            if (!docked.Contains(s) && s != dockedAt)
                                connectShips(s, d.myTile, d.theirTile);
                            docksToPerform.Remove(d);
                            break;
                        }
                        bool removed = false;
                        foreach (Station r in session.stations) {
                            if (r.id == d.partner) {
                                if (!docked.Contains(r) && r != dockedAt)
                                    connectShips(r, d.myTile, d.theirTile);
                                docksToPerform.Remove(d);
                                removed = true;
                                break;
                            }
                        }
                        if (removed)
                            break;
                    }
                }
            }
            updateFloatyText();
            resetTempValues();
            // Ore yield is -200 for every ship but the player's; it is set after the reset and
            // before effects run.
            if (this != PLAYER.currentShip)
                tempOreYield = -200f;
            StatusEffect se = null;
            while (newEffects.TryDequeue(out se)) {
                // Effects join status only when OnEffectAdded accepts them.
                if (se.OnEffectAdded(this))
                    status.Add(se);
            }
            if (opticalCloak > 0f) {
                opticalCloak -= elapsed * 0.5f;
                if (opticalCloak < 0f)
                    opticalCloak = 0f;
            }
            if (firedRecently > 0f)
                firedRecently -= elapsed;
            UpdateBubble();
            // Effects don't tick in a BattleSessionSC. Finished effects are collected in
            // droppedStatus and removed after the loop, because status can't change while it is
            // being enumerated.
            if (session.GetType() != typeof(BattleSessionSC)) {
                foreach (StatusEffect e in status) {
                    if (e.update(this, session, elapsed))
                        droppedStatus.Add(e);
                }
            }
            foreach (StatusEffect e in droppedStatus)
                status.Remove(e);
            droppedStatus.Clear();
            // Runs after the effects, so this frame's temp multipliers are in the derived stats.
            checkCosm();
            parseUpdates(session);
            // Retries the dock every frame until about half a second of redockTimer has passed.
            if (wantAutoRedock) {
                redockTimer += elapsed;
                if (redockTimer > 0.5)
                    wantAutoRedock = false;
                performDock(false, session);
            }
            // Every ten seconds the tuning bytes are rebuilt into one reused StatStatus. Most
            // entries add or remove 1% per point, so tuning[0] = 20 gives tempSpeed 1.2; others
            // differ: tuning[6] = 4 gives reload 1.2 at 5% a point, tuning[16] = 10 gives missile
            // hardness 0.7 at 3% a point, and tuning[14] = 50 gives a 5% dodge chance.
            if (tuning != null) {
                tuningTimer += elapsed;
                if (tuningTimer >= 10f) {
                    tuningTimer = 0;
                    if (statStatus == null)
                        statStatus = new StatStatus(20f);
                    statStatus.timer = 0;
                    statStatus.tempSpeed = 1 + tuning[0] * 0.01f;
                    statStatus.tempStraff = 1 + tuning[1] * 0.01f;
                    statStatus.tempTurn = 1 + tuning[2] * 0.01f;
                    statStatus.tempFireRate = 1 + tuning[3] * 0.01f;
                    statStatus.tempScan = 1 + tuning[4] * 0.01f;
                    statStatus.tempTurTraverse = 1 + tuning[5] * 0.01f;
                    statStatus.tempTurReload = 1 + tuning[6] * 0.05f;
                    statStatus.tempBoostCharge = 1 + tuning[7] * 0.05f;
                    statStatus.tempBulletDuration = 1 + tuning[8] * 0.01f;
                    statStatus.tempArmorHardness = 1 - tuning[9] * 0.01f;
                    statStatus.tempShieldHardness = 1 - tuning[10] * 0.01f;
                    statStatus.tempHardness = 1 - tuning[11] * 0.01f;
                    statStatus.tempBulletDamageMod = 1 + tuning[12] * 0.01f;
                    statStatus.tempBeamRate = 1 + tuning[13] * 0.01f;
                    statStatus.tempDodge = tuning[14] * 0.001f;
                    statStatus.tempDoubleShot = tuning[15] * 0.001f;
                    statStatus.tempMissileHard = 1 - tuning[16] * 0.03f;
                    statStatus.tempBeamHard = 1 - tuning[17] * 0.02f;
                    statStatus.tempMagazineSize = 1 + tuning[18] * 0.05f;
                    statStatus.tempShotCost = 1 - tuning[19] * 0.01f;
                    statStatus.turnSlow = 1 - tuning[20] * 0.01f;
                    statStatus.tempShieldStore = 1 + tuning[21] * 0.02f;
                    statStatus.tempShieldGen = 1 - tuning[22] * 0.01f;
                    statStatus.setAMS(tuning[23]);
                    statStatus.setEnrage(tuning[24]);
                    statStatus.shotSlowRate = 1 - tuning[25] * 0.0005f;
                    statStatus.tempMissileTrack = 1 + tuning[26] * 0.01f;
                    statStatus.tempMissileDur = 1 + tuning[27] * 0.01f;
                    statStatus.tempBulletArmorMult = 1 + tuning[28] * 0.01f;
                    statStatus.tempBulletShieldMult = 1 + tuning[29] * 0.01f;
                    statStatus.zapChance = tuning[30] * 0.01f;
                    statStatus.setABS(tuning[31]);
                    statStatus.setHarden(tuning[32]);
                    statStatus.tip = null;
                    // The effect is added to status only once, while the same object is queued on
                    // the interior on every pass.
                    if (!status.Contains(statStatus))
                        status.Add(statStatus);
                    if (cosm != null)
                        cosm.newEffects.Enqueue(statStatus);
                }
            }
            if (visualEffectActive)
                visualEffectTimer += elapsed;
            ObstacleTimer += elapsed;
            // Obstacles are gathered once per second, and only for a ship with crew at console 0
            // and mass above 32; other ships get an empty list.
            if (ObstacleTimer >= ObstaclesUpdatePeriod)
            {
                ObstacleTimer = 0f;
                if (consoles != null && consoles.ContainsKey(0) && consoles[0].crew != null && checkMassFast() > 32uL)
                {
                    UTILITIES.SetRectangleCenter(ref ObstacleGatherArea, position.ToPoint());
                    session.getObstacles(ref ObstacleGatherArea, ref NearbyObstacles);
                }
                else
                {
                    NearbyObstacles.Clear();
                }
            }

            // In a BattleSessionSC a ship with guests is held still.
            if (docked.Count > 0 && session.GetType() == typeof(BattleSessionSC)) {
                velocity = Vector2.Zero;
                rotationVelocity = 0f;
            }
            // A guest passes a quarter of its velocity difference to the host each frame, then is
            // snapped onto the host and zeroed. Example: a host at rest and a guest moving at (40,
            // 0) give the host (10, 0).
            if (dockedAt != null) {
                dockedAt.velocity += ( velocity - dockedAt.velocity ) / 4f;
                dockedAt.rotationVelocity += ( rotationVelocity - dockedAt.rotationVelocity ) / 4f;
                rotationAngle = dockedAt.rotationAngle + dockRot;
                Matrix dockTransform = Matrix.CreateRotationZ(dockedAt.rotationAngle);
                position = Vector2.Transform(dockOffset - dockedAt.artOrigin, dockTransform) + dockedAt.position;
                grid = dockedAt.grid;
                velocity = Vector2.Zero;
                rotationVelocity = 0f;
            }
            else {
                // Free ships: without console 0, fast travel is off and strafing is cancelled;
                // with console 0 empty, strafing is cancelled. Movement and console updates run
                // only when consoles exist.
                if (consoles != null) {
                    if (!consoles.ContainsKey(0)) {
                        wantGoFast = false;
                        goFast = false;
                        desiredStrafingDir = Vector2.Zero;
                    }
                    if (consoles.ContainsKey(0) && consoles[0].crew == null)
                        desiredStrafingDir = Vector2.Zero;
                    updateMovement(elapsed, session);
                    foreach (Console c in consoles.Values) {
                        c.update(elapsed, session);
                    }
                }
            }
            // Hitbox and transforms are refreshed after movement, so collision this frame uses the
            // new pose.
            findHitbox();
            audioEmitter.Position = new Vector3(position, 0f);
            if (boostChargeSound != null)
                boostChargeSound.Apply3D(SOUND.ear, audioEmitter);
            // Particle timers only advance in the player's current session.
            if (particleEmitters != null && session == PLAYER.currentSession) {
                for (int z = 0; z < particleEmitters.Length; z++) {
                    particleEmitterTimers[z] += elapsed;
                }
                ANIMBAG.emitParticles(this);
            }
            // Drops the boarding map and its mask six seconds after the last checkBoarding.
            if (boardable != null) {
                boardWatchCounter += elapsed;
                if (boardWatchCounter >= 6) {
                    boardable = null;
                    try {
                        boardingMask.Dispose();
                        boardingMask = null;
                    }
                    catch {
                        //ignored
                    }
                }
            }
            updateCargo(elapsed, session);
            floatCrew(session);
            updateAudio();
            if (turrets != null)
                foreach (Turret t in turrets)
                    if (t != null)
                        t.findTranslation();
            if (launchers != null)
                foreach (LaunchPoint w in launchers)
                    w.findTranslation();
            if (emitters != null)
                for (int idx = 0; idx < 8; idx++) {
                    if (emitters[idx] != null)
                        foreach (EmitPoint e in emitters[idx])
                            e.parseEnergy();
                }
            // Teardown requested by the death timer; setting faction to the dead faction also
            // raises the death report through the setter.
            if (cleanThisUp) {
                cleanThisUp = false;
                _toggleDocking(true);
                clearAnims();
                faction = CONFIG.deadShipFaction;
                disconnectConsoles();
                sanitizeDocks();
                status.Clear();
                if (cosm != null) {
                    cosm.alive = false;
                    cosm = null;
                }
            }
            // Keeps rotationAngle within [-π, π] with at most one wrap per frame.
            if (rotationAngle > MathHelper.Pi)
                rotationAngle -= MathHelper.TwoPi;
            if (rotationAngle < -MathHelper.Pi)
                rotationAngle += MathHelper.TwoPi;
            stepAnims(elapsed, session);
            if (CONFIG.rendering)
                updateIcon(elapsed);
            // For a ship with no interior that the player can't see, the publisher queues are
            // emptied (sprite updates go back to their pool) so they don't grow.
            if (cosm == null && !seenByPlayer) {
                if (data != null)
                    data.ticks += elapsed;
                if (publisher != null) {
                    SpriteUpdate a;
                    while (publisher.toMicroCosm.TryDequeue(out a))
                        a.recycle();
                    ExplosionMessage em;
                    while (publisher.explosionToMicroCosm.TryDequeue(out em)) {
                    }
                    uint i;
                    while (publisher.fireRemovedToMicroCosm.TryDequeue(out i)) {
                    }
                    while (publisher.fireToMicroCosm.TryDequeue(out i)) {
                    }
                }
                // A live faction with no interior is flagged for cleanup after one second.
                if (faction != CONFIG.deadShipFaction) {
                    deathTimer += elapsed;
                    if (deathTimer >= 1f)
                        cleanThisUp = true;
                }
                else if (!seenByPlayer && fadeOutTimer == -10 && GetType() != typeof(Station)) {
                    // A dead hulk picks its fade-out time once, while the timer is -10: 60 s on a
                    // server or at mass 32 or less; with no visible docks, 600 s if it carries
                    // data, else 300; otherwise a time that grows with log2 of mass. Example: mass
                    // 1024 (log2 10) gives 900 + 1800 = 2700 s when free and without data,
                    // otherwise 1200 + 3600 = 4800 s.
                    if (session.isServer())
                        fadeOutTimer = 60;
                    else if (checkMassFast() <= 32uL)
                        fadeOutTimer = 60;
                    else {
                        int playerFactionDocks = 0;
                        foreach (DockSpot dock in docking) {
                            if (dock.visible)
                                playerFactionDocks++;
                        }
                        if (playerFactionDocks == 0) {
                            if (data != null)
                                fadeOutTimer = 600;
                            else
                                fadeOutTimer = 300;
                        }
                        else {
                            if (data == null && dockedAt == null && docked.Count == 0)
                                fadeOutTimer = (float)( 900d + Math.Log(mass, 2) * 180d );
                            else
                                fadeOutTimer = (float)( 1200d + Math.Log(mass, 2) * 360d );
                        }
                    }
                }
            }
            else {
                // An interior, or being seen, cancels both timers.
                deathTimer = 0;
                fadeOutTimer = -10;
            }
            if (fadeOutTimer < -5 && checkMassFast() > 32uL) {
                ShipMetric.UpdateMovement(shipMetric, this);
            }
            // After each report the timer restarts at a random value from 0 to 1, so the next
            // report comes 1 to 2 seconds later and ships spread their reports over different
            // frames.
            metricTimer += elapsed;
            if (metricTimer >= 2f) {
                if(session.NavManager != null)
                    session.NavManager.NotifyShipPosition(position);
                metricTimer = (float)RANDOM.NextDouble();
                if (fadeOutTimer < -5 && checkMassFast() > 32uL) {
                    ShipMetric.UpdateShip(shipMetric, this);
                }
            }
            // Counts down only while unseen; being seen resets the timer to -10, so a fresh time
            // is picked the next time the ship goes unseen.
            if (!seenByPlayer && fadeOutTimer > -5) {
                fadeOutTimer -= elapsed;
                if (fadeOutTimer <= 0)
                    despawn(session);
            }
            else if (seenByPlayer && fadeOutTimer > 0)
                fadeOutTimer = -10;
        }

        /// <summary>
        /// Steps engine burns, jets, docks and smoke, then checks turret and dock health.
        /// </summary>
        public void stepAnims(float elapsed, BattleSession session) {
            foreach (EngineBurn engBurn in engineAnims)
                engBurn.step(elapsed, session);
            foreach (ThrusterJet jet in allJets)
                jet.step(elapsed, session);
            foreach (DockSpot dock in docking)
                dock.step(elapsed, session);
            smoke.step(elapsed, session);
            checkAnims(session);
        }

        /// <summary>
        /// Undocks, ignoring errors; if there is an interior, kills its crew and strips animations
        /// and consoles; then returns the ship to the world and sets removeThis.
        /// </summary>
        public void despawn(BattleSession session) {
            try {
                performUndock(session);
            }
            catch {
                //ignored
            }
            if (cosm != null) {
                foreach (Crew crew in cosm.crew.Values)
                    crew.kill();
                clearAnims();
                disconnectConsoles();
                spaceJunk = true;
            }
            if (PLAYER.currentWorld != null)
                PLAYER.currentWorld.returnShip(this);
            removeThis = true;
        }

        /// <summary>
        /// Creates and starts the interior on demand, restarts it if it has stopped, then queues
        /// the animation for it.
        /// </summary>
        public void insertInteriorAnim(Animation anim) {
            if (cosm == null) {
                cosm = new MicroCosm(this);
                cosm.init();
            }
            if (!cosm.alive)
                cosm.init();
            cosm.newAnims.Enqueue(anim);
        }

        /// <summary>
        /// World point to interior coordinates: inverseTransform gives art pixels, and the interior
        /// uses 16 units per pixel, the same factor floatCrew divides by.
        /// </summary>
        public Vector2 getInteriorPosFromExteriorPos(Vector2 exteriorPos) {
            return Vector2.Transform(exteriorPos, inverseTransform) * 16;
        }

        public float getInteriorRotFromExteriorRot(float exteriorRot) {
            return exteriorRot - rotationAngle;
        }

        /// <summary>
        /// Picks a random index and walks forward, wrapping to 0, to the first pixel that is solid
        /// on either layer; pixels right after long empty runs are picked more often. The ship must
        /// have at least one solid pixel.
        /// </summary>
        public int randomValidPixel() {
            int position = RANDOM.Next(botD.Length);
            while (botD[position].A == 0 && topD[position].A == 0)
                position = ( position + 1 >= botD.Length ) ? 0 : position + 1;
            return position;
        }

        /// <summary>
        /// Same pick as randomValidPixel, turned into a world point about artOrigin.
        /// </summary>
        public Vector2 randomValidPixelSpot() {
            int position = RANDOM.Next(botD.Length);
            while (botD[position].A == 0 && topD[position].A == 0)
                position = ( position + 1 >= botD.Length ) ? 0 : position + 1;
            Vector2 pixelLoc = new Vector2(position % Width, position / Width);
            Matrix rotFix = Matrix.CreateRotationZ(rotationAngle);
            pixelLoc -= artOrigin;
            pixelLoc = Vector2.Transform(pixelLoc, rotFix);
            return this.position + pixelLoc;
        }

        /// <summary>
        /// Tries up to nine random edges. Each try scans a random column or row, skipping the
        /// one-pixel border, from that side and keeps the last non-black solid pixel it passes. If
        /// no try finds one, returns the ship's position.
        /// </summary>
        public Vector2 randomEdgePixelSpot() {
            Vector2 pixelLoc = Vector2.Zero;
            bool loop = true;
            int giveUpCounter = 0;
            while (loop) {
                int edge = RANDOM.Next(4);
                switch (edge) {
                    case 0:
                        int shotX = 1 + RANDOM.Next(Width - 2);
                        for (int y = 1; y < Height - 1; y++) {
                            int pixelScreenIndex = Width * y + shotX;
                            var c = botD[pixelScreenIndex];
                            if (c.R != 0 || c.G != 0 || c.B != 0) {
                                if (c.A > 0) {
                                    pixelLoc = new Vector2(shotX, y);
                                    loop = false;
                                }
                            }
                        }
                        break;
                    case 1:
                        shotX = 1 + RANDOM.Next(Width - 2);
                        for (int y = Height - 2; y > 0; y--) {
                            int pixelScreenIndex = Width * y + shotX;
                            var c = botD[pixelScreenIndex];
                            if (c.R != 0 || c.G != 0 || c.B != 0) {
                                if (c.A > 0) {
                                    pixelLoc = new Vector2(shotX, y);
                                    loop = false;
                                }
                            }
                        }
                        break;
                    case 2:
                        int shotY = 1 + RANDOM.Next(Height - 2);
                        for (int x = 1; x < Width - 1; x++) {
                            int pixelScreenIndex = Width * shotY + x;
                            var c = botD[pixelScreenIndex];
                            if (c.R != 0 || c.G != 0 || c.B != 0) {
                                if (c.A > 0) {
                                    pixelLoc = new Vector2(x, shotY);
                                    loop = false;
                                }
                            }
                        }
                        break;
                    case 3:
                        shotY = 1 + RANDOM.Next(Height - 2);
                        for (int x = Width - 2; x > 0; x--) {
                            int pixelScreenIndex = Width * shotY + x;
                            var c = botD[pixelScreenIndex];
                            if (c.R != 0 || c.G != 0 || c.B != 0) {
                                if (c.A > 0) {
                                    pixelLoc = new Vector2(x, shotY);
                                    loop = false;
                                }
                            }
                        }
                        break;
                }
                giveUpCounter++;
                if (giveUpCounter > 8)
                    return position;
            }
            Matrix rotFix = Matrix.CreateRotationZ(rotationAngle);
            pixelLoc -= artOrigin;
            pixelLoc = Vector2.Transform(pixelLoc, rotFix);
            return position + pixelLoc;
        }

        /// <summary>
        /// Takes up to damage alpha from a random solid pixel, on the top layer one time in four
        /// and on the bottom layer otherwise, and publishes the amount actually removed. Example:
        /// alpha 30 hit with damage 50 records 30 and leaves 0. With animate, a lightning bolt is
        /// drawn from startPos to the pixel's world position.
        /// </summary>
        public void electrocute(Vector2 startPos, byte damage, bool animate, Color color) {
            int spot = randomValidPixel();
            SpriteUpdate update = SpriteUpdate.newPooled();
            if (RANDOM.Next(4) == 0) {
                if (topD[spot].A > damage) {
                    topD[spot].A -= damage;
                    update.add(spot, true, true, damage);
                }
                else {
                    update.add(spot, true, true, topD[spot].A);
                    topD[spot].A = 0;
                }
                dataChangedT = true;
            }
            else {
                if (botD[spot].A > damage) {
                    botD[spot].A -= damage;
                    update.add(spot, false, true, damage);
                }
                else {
                    update.add(spot, false, true, botD[spot].A);
                    botD[spot].A = 0;
                }
                dataChangedB = true;
            }
            publisher.publishClient(update);
            if (animate) {
                Matrix rotFix = Matrix.CreateRotationZ(rotationAngle);
                Vector2 pixelLoc = new Vector2(spot % Width, spot / Width);
                pixelLoc -= artOrigin;
                pixelLoc = Vector2.Transform(pixelLoc, rotFix);
                pixelLoc += position;
                PARTICLE.ligSystems[0].CreateBolt(new Vector3(startPos, 0f), new Vector3(pixelLoc, 0f), 20, color); 
            }
        }

        /// <summary>
        /// Delegates to the interior when there is one, else to the stored data; when there is
        /// neither, builds that storage from this ship first.
        /// </summary>
        public void provision(ref List<Tuple<InventoryItemType, int>> manifest) {
            if (cosm != null) {
                cosm.provision(ref manifest);
                return;
            }
            if (data != null) {
                data.provision(ref manifest);
                return;
            }
            data = new CosmMetaData();
            data.buildStorage(this);
            data.provision(ref manifest);
        }

        public virtual void threadDumpCargo(InventoryItem cargo) {
            threadCargo.Enqueue(cargo);
        }

        /// <summary>
        /// Ejects queued bodies. Each gets the ship's velocity plus a push of 5 to 10 units along
        /// the ship's angle combined with the body's leg angle, and a world position made from its
        /// interior position divided by 16 and turned about artOrigin.
        /// </summary>
        protected void floatCrew(BattleSession session) {
            Crew c;
            while (newCorpses.TryDequeue(out c)) {
                c.velocity = velocity;
                Matrix mat = Matrix.CreateRotationZ(rotationAngle);
                Matrix matLeg = Matrix.CreateRotationZ(c.legRotation);
                Vector2 push = new Vector2(0, -5f - (5f * (float)RANDOM.NextDouble()));
                c.velocity += Vector2.Transform(push, mat * matLeg);
                Vector2 offset = Vector2.Transform(-artOrigin, mat);
                c.position = position + offset + Vector2.Transform(c.position / 16f, mat);
                session.newcorpses.Enqueue(c);
                session.corpseDetection(c);
            }
        }

        /// <summary>
        /// Turns items from threadCargo into pods scattered within ±50 of the ship; any dequeued
        /// entry ends scoop mode. In scoop mode with a live interior, the first pod within 60 is
        /// collected and the pod loop ends, and pods within 250 are pulled in at (250 - distance)
        /// units per second. Then one item is pulled from the first ship with data within 300
        /// units, and it becomes a pod four times in five.
        /// </summary>
        protected virtual void updateCargo(float elapsed, BattleSession session) {
            while (threadCargo.TryDequeue(out InventoryItem item)) {
                if (item != null) {
                    CargoPod cp = new CargoPod(item, position);
                    cp.position.X += (float)( RANDOM.NextDouble() * 100 - 50 );
                    cp.position.Y += (float)( RANDOM.NextDouble() * 100 - 50 );
                    session.cargo.Add(cp);
                    session.cargoDetection(cp.position, true);
                }
                scoopMode = false;
            }
            if (scoopMode && cosm != null && cosm.alive) {
                foreach (CargoPod pod in session.cargo) {
                    float distanceToPod = Vector2.Distance(pod.position, position);
                    if (distanceToPod < 60) {
                        foreach (InventoryItem item in pod.items) {
                            // On the player's own ship during a game, exotic matter turns into
                            // credits, biomass into 100 experience per unit, and core nodes and
                            // gauntlet scrap into their counters; other items, and any other
                            // ship's pickups, go to the interior.
                            if (this == PLAYER.currentShip && PLAYER.currentGame != null) {
                                if (item.type == InventoryItemType.exotic_matter) {
                                    CHARACTER_DATA.credits += item.refineValue * item.stackSize;
                                    floatyText.Enqueue("+" + ( (ulong)( item.refineValue * item.stackSize ) ).formatCreditString() + " credits");
                                }
                                else if (item.type == InventoryItemType.biomass) {
                                    uint amount = 100 * item.stackSize;
                                    CHARACTER_DATA.exp += amount;
                                    PLAYER.currentGame.team.grantExp(amount);
                                    floatyText.Enqueue("+" + ( (ulong)( 100u * item.stackSize ) ).formatCreditString() + " exp");
                                }
                                else if (item.type == InventoryItemType.core_node) {
                                    CHARACTER_DATA.coreNodes += item.stackSize;
                                    SCREEN_MANAGER.alerts.Enqueue("Core node gained");
                                    SCREEN_MANAGER.widgetChat.AddMessage("You gained a code node. You now have " + CHARACTER_DATA.coreNodes, MessageTarget.personal);
                                }
                                else if (item.type == InventoryItemType.gauntlet_scrap) {
                                    if (PLAYER.currentWorld != null && PLAYER.currentWorld.GetType() == typeof(WorldRev3)) {
                                        WorldRev3 w = PLAYER.currentWorld as WorldRev3;
                                        if (w.gauntlet != null) {
                                            w.gauntlet.scrap += item.stackSize;
                                            floatyText.Enqueue("+" + ( (ulong)item.stackSize ).formatCreditString() + " scrap");
                                        }
                                    }
                                }
                                else {
                                    cosm.threadDumpCargo(item);
                                    floatyText.Enqueue("+" + item.type.ToString());
                                }
                            }
                            else 
                                cosm.threadDumpCargo(item);
                        }
                        // The pod is removed from the list being walked, so the loop must end
                        // right after.
                        session.cargo.Remove(pod);
                        if (session != PLAYER.currentSession)
                            break;
                        SCREEN_MANAGER.GameSounds[42].play();
                        break;
                    }
                    if (distanceToPod < 250) {
                        float speed = 250 - distanceToPod;
                        Vector2 drag = Vector2.Normalize(position - pod.position) * speed * elapsed;
                        pod.position += drag;
                    }
                }
                // Reads PLAYER.currentSession rather than session; the item is lost when
                // RANDOM.Next(5) returns 0.
                foreach (Ship s in PLAYER.currentSession.allShips.Values) {
                    if (s.data != null && Vector2.Distance(s.position, position) < 300) {
                        InventoryItem item = s.data.takeOneItem();
                        if (item != null) {
                            if (RANDOM.Next(5) > 0) {
                                CargoPod pod = new CargoPod(item, s.position);
                                PLAYER.currentSession.cargo.Add(pod);
                            }
                            break;
                        }
                    }
                }
            }
        }

        private void turnOffShields() {
            for (int i = 0; i < botD.Length; i++) {
                if (botD[i].R == 10 && botD[i].G == 116 && botD[i].B == 255)
                    botD[i].A = 0;
            }
        }

        /// <summary>
        /// Unseats every console's crew; consoles must not be null.
        /// </summary>
        public void disconnectConsoles() {
            foreach (Console c in consoles.Values) {
                c.crew = null;
            }
        }

        /// <summary>
        /// Raises dockStress by elapsed / 500 while the player pilots this ship from console 0 and
        /// it is docked, and lets each spot test the stress. Callers scale elapsed: the boost
        /// stages pass 100 times it (about 0.2 per second of boost) and the moment boost starts
        /// passes 2000 times it. A spot that breaks unlinks both ships before it is destroyed.
        /// </summary>
        private void stressAirlocks(float elapsed) {
            if (this == PLAYER.currentShip && consoles.ContainsKey(0) && consoles[0].crew == PLAYER.avatar) {
                // Marks this frame so updateMovement does not decay the stress.
                stressedAirlocks = true;
                try {
                    if (docked.Count > 0 || dockedAt != null) {
                        dockStress += ( elapsed / boostExtraAccel );
                        foreach (DockSpot airLock in docking) {
                            if (airLock.stress(dockStress)) {
                                if (airLock.docked != null && airLock.docked.parent != null) {
                                    if (airLock.docked.parent.dockedAt == this)
                                        airLock.docked.parent.dockedAt = null;
                                    docked.Remove(airLock.docked.parent);
                                    if (airLock.docked.parent == dockedAt) {
                                        dockedAt.docked.Remove(this);
                                        dockedAt = null;
                                    }
                                }
                                airLock.destroy();
                                if (this == PLAYER.currentShip) {
                                    SCREEN_MANAGER.GameSounds[16].play();
                                    if (PLAYER.currentGame != null) {
                                        foreach (TriggerEvent t in PLAYER.currentGame.activeQuests) {
                                            if (t.name == "airlocks_r_hard") {
                                                ( (AirlockTutorial)t ).triggered = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch {
                    //ignored
                }
            }
        }

        /// <summary>
        /// Moves the ship one frame: decide fast travel, choose turning, integrate rotation, choose
        /// thrust and strafing (only with an interior), clear the strafe request, apply drag,
        /// integrate position, then decay dockStress if nothing stressed the airlocks this frame.
        /// </summary>
        public virtual void updateMovement(float elapsed, BattleSession session) {
            if (wantGoFast) {
                goFast = true;
                // Fast travel is cancelled by any other live ship of another faction on the same
                // grid within 1000 units; reads PLAYER.currentSession.
                foreach (Ship s in PLAYER.currentSession.allShips.Values) {
                    if (s != this && s.grid == grid && s.faction != faction && s.faction != CONFIG.deadShipFaction &&
                        Vector2.Distance(s.position, position) < 1000f)
                        goFast = false;
                }
            }
            else
                goFast = false;
            if (cosm != null)
                chooseTurnActions(elapsed);
            // A NaN spin is reset and the ship nudged one unit along X; the same guard follows for
            // velocity.
            if (float.IsNaN(rotationVelocity)) {
                rotationVelocity = 0f;
                position.X += 1f;
            }
            rotationAngle += ( rotationVelocity * elapsed );
            if (cosm != null) {
                chooseAccelActions(elapsed, session);
                strafe(elapsed);
            }
            desiredStrafingDir = Vector2.Zero;
            if (float.IsNaN(velocity.X)) {
                velocity = Vector2.Zero;
                position.X += 1f;
            }
            doDrag(elapsed);
            position += ( velocity * elapsed );
            if (!stressedAirlocks && dockStress > 0)
                dockStress -= ( elapsed / boostExtraAccel );
            stressedAirlocks = false;
        }

        public void pauseSounds() {
            if (boostChargeSound != null)
                boostChargeSound.Pause();
        }

        public void unpauseSounds() {
            if (boostStage == 1 && boostChargeSound != null)
                boostChargeSound.Play();
        }

        /// <summary>
        /// Starts charging only from stage 0, when boost is not blocked and the interior's forward
        /// acceleration exceeds 0.4; needs an interior.
        /// </summary>
        public void startBoost() {
            if (!boostBlocked && boostStage == 0 && cosm.forwardAccel.data > boostMaintain)
                playTravelCharge();
        }

        /// <summary>
        /// Enters stage 1; when sound is on, the spool cue is made once and reused.
        /// </summary>
        public void playTravelCharge() {
            scoopMode = false;
            boostStage = 1;
            if (CONFIG.sound) {
                if (boostChargeSound == null)
                    boostChargeSound = SOUND.soundBanks[0].GetCue("WarpSpool");
                boostChargeSound.Apply3D(SOUND.ear, audioEmitter);
                boostChargeSound.Play();
            }
        }

        /// <summary>
        /// Enters stage 2 with charge and bonus at zero. The effect scales with the square root of
        /// the pixel count over 200, so a 400 by 400 ship scales by 2.
        /// </summary>
        public void playTravelStart() {
            boostStorage = 0;
            boostStage = 2;
            bonusBoost = 0f;
            if (CONFIG.rendering) {
                float scale = (float)( Math.Sqrt(botD.Length) / 200 );
                PARTICLE.systems[10].addParticle(new Vector3(position, 0), 0.35f, 3.15f,
                    180 * scale, 1200 * scale, ( 360f / 6000f ), 0, 4);
                SCREEN_MANAGER.GameSounds[25].playAt(position);
                if (boostChargeSound != null) {
                    boostChargeSound.Stop(AudioStopOptions.AsAuthored);
                    boostChargeSound = null;
                }
            }
        }

        public void playTravelEnd() { }

        /// <summary>
        /// Leaving stage 2 or higher caps speed at 200 and, with sound on, plays the end sound; any
        /// stage ends at 0 with no charge.
        /// </summary>
        public void endBoost() {
            if (boostStage > 1) {
                if (velocity.Length() > 200)
                    velocity = Vector2.Normalize(velocity) * 200;
                if (CONFIG.sound) {
                    SCREEN_MANAGER.GameSounds[26].playAt(position);
                    if (boostChargeSound != null) {
                        boostChargeSound.Stop(AudioStopOptions.AsAuthored);
                        boostChargeSound = null;
                    }
                }
            }
            boostStage = 0;
            boostStorage = 0;
        }

        /// <summary>
        /// Applies thrust for the current boost stage and consumes the one-frame requests. The
        /// heading vector is (sin θ, -cos θ), so angle 0 points along -Y.
        /// </summary>
        public void chooseAccelActions(float elapsed, BattleSession session) {
            switch (boostStage) {
                case 0:
                    boostStage = 0;
                    if (boostChargeSound != null && boostChargeSound.IsPlaying)
                        boostChargeSound.Stop(AudioStopOptions.AsAuthored);
                    // Brakes by four times topSpeed per second, stopping short of reversing.
                    if (magicSlow) {
                        if (topSpeed != 0) {
                            float decel = topSpeed * elapsed * 4;
                            if (velocity.Length() > decel) {
                                velocity -= Vector2.Normalize(velocity) * decel;
                            }
                        }
                        foreach (ThrusterJet j in reverse)
                            j.fire();
                        magicSlow = false;
                    }
                    if (tryStop) {
                        // In fast travel, stopping decays speed by 70% per second and snaps to
                        // zero at 2 or less; otherwise it thrusts backward at 20% of forwardAccel.
                        if (goFast) {
                            if (velocity.Length() <= 2f)
                                velocity = Vector2.Zero;
                            else
                                velocity *= 1 - 0.7f * elapsed;
                            foreach (ThrusterJet j in reverse)
                                j.fire();
                        }
                        else {
                            Vector2 velTransform;
                            velTransform = new Vector2();
                            velTransform.X += (float)Math.Sin(rotationAngle) * forwardAccel * elapsed * 0.2f;
                            velTransform.Y += (float)-Math.Cos(rotationAngle) * forwardAccel * elapsed * 0.2f;
                            if (velTransform != Vector2.Zero) {
                                // Each guest halves the thrust, so two guests leave a quarter.
                                for (int i = 0; i < docked.Count; i++)
                                    velTransform /= 2;
                                velocity -= velTransform;
                                cosm.boostElapsed.data += elapsed;
                                foreach (ThrusterJet j in reverse)
                                    j.fire();
                            }
                        }
                        tryStop = false;
                    }
                    if (tryGo) {
                        Vector2 velTransform;
                        velTransform = new Vector2();
                        velTransform.X += (float)Math.Sin(rotationAngle) * forwardAccel * elapsed * throttle;
                        velTransform.Y += (float)-Math.Cos(rotationAngle) * forwardAccel * elapsed * throttle;
                        for (int i = 0; i < docked.Count; i++)
                            velTransform /= 2;
                        // Fast travel multiplies thrust by 32; a throttle under 0.2 sets velocity
                        // outright to topSpeed × throttle along the heading.
                        if (goFast)
                            velocity += velTransform * 32f;
                        else if (throttle < 0.2)
                            velocity = Vector2.Normalize(velTransform) * topSpeed * throttle;
                        else
                            velocity += velTransform;
                        cosm.boostElapsed.data += elapsed;
                        foreach (EngineBurn a in engineAnims)
                            a.maintain();
                        if (forwardAccel > 0)
                            stressAirlocks(elapsed);
                        tryGo = false;
                    }
                    break;
                // Stage 1 charge: with forwardAccel 50 and tempBoostCharge 1 it grows by 100 per
                // second and reaches 350 after 3.5 s. Charging only happens outside a
                // BattleSessionSC, but the engine and cue feedback run in any session.
                case 1:
                    tryGo = false;
                    if (session.GetType() != typeof(BattleSessionSC)) {
                        boostStorage += forwardAccel * elapsed * boostChargeMult * tempBoostCharge;
                        if (boostStorage >= boostVelocity) {
                            stressAirlocks(elapsed * 2000);
                            playTravelStart();
                        }
                        else
                            cosm.boostElapsed.data += elapsed * boostChargeMult;
                    }
                    float chargePercent = boostStorage / boostVelocity;
                    foreach (EngineBurn a in engineAnims)
                        a.chargeBoost(chargePercent);
                    if (boostChargeSound != null && boostChargeSound.IsPlaying)
                        boostChargeSound.SetVariable("val1", ( -1 + 2 * chargePercent ) * 12);
                    break;
                // Stage 2: speed is set to 350 + bonusBoost along the heading. Going adds 500 per
                // second up to 7650 × mouseVector, stopping takes away 750 per second, and without
                // mouse input mouseVector is 1.
                case 2:
                    stressAirlocks(elapsed * 100f);
                    if (!mouseGo)
                        mouseVector = 1f;
                    if (forwardAccel > boostMaintain) {
                        if (tryGo || mouseGo) {
                            tryStop = false;
                            bonusBoost += boostExtraAccel * elapsed;
                            if (bonusBoost > boostExtra * mouseVector)
                                bonusBoost = boostExtra * mouseVector;
                            tryGo = false;
                            mouseGo = false;
                        }
                        else if (tryStop) {
                            bonusBoost -= boostExtraAccel * elapsed * 1.5f;
                            if (bonusBoost < 0)
                                bonusBoost = 0;
                            tryStop = false;
                        }
                        Vector2 velTransform;
                        velTransform = new Vector2();
                        velTransform.X += (float)Math.Sin(rotationAngle);
                        velTransform.Y += (float)-Math.Cos(rotationAngle);
                        velocity = Vector2.Normalize(velTransform) * ( boostVelocity + bonusBoost );
                        cosm.boostElapsed.data += elapsed * 0.5f;
                        foreach (EngineBurn a in engineAnims)
                            a.boostMaintain();
                        // Looks 500 units ahead: the hitbox is moved there, nearby terrain is
                        // gathered into session.rocks, and any rock in proximity ends the boost;
                        // the pose is then restored.
                        Vector2 temp = position;
                        position += Vector2.Normalize(velocity) * boostExtraAccel;
                        findHitbox();
                        session.terrain.GetItems(bBox, ref session.rocks);
                        foreach (SpaceTerrain s in session.rocks) {
                            if (s.testProximity(position, session)) {
                                endBoost();
                                break;
                            }
                        }
                        position = temp;
                        findHitbox();

                        // Holding full bonus with spin under 0.1 for over three seconds enters
                        // stage 3; otherwise the held time drains.
                        if (warpCapable) {
                            if (bonusBoost >= boostExtra && Math.Abs(rotationVelocity) < 0.1) {
                                boostStorage += elapsed;
                                if (boostStorage > 3f) {
                                    boostStage = 3;
                                    if (CONFIG.rendering) {
                                        float scale = (float)( Math.Sqrt(botD.Length) / 50 );
                                        PARTICLE.systems[10].addParticle(new Vector3(position, 0), 0.35f,
                                            3.15f, 180 * scale, 1200 * scale, ( 360f / 6000f ), 0, 4);
                                        SCREEN_MANAGER.GameSounds[25].playAt(position);
                                    }
                                }
                            }
                            else if (boostStorage > 0)
                                boostStorage -= elapsed;
                        }
                    }
                    else
                        endBoost();
                    break;
                // Stage 3 flies at warpSpeed. A stop request, or mouse input under 0.3, drops back
                // to stage 2, but for the player's ship only when the hitbox one velocity-length
                // ahead hits no terrain.
                case 3:
                    stressAirlocks(elapsed * 100f);
                    if (forwardAccel > boostMaintain) {
                        Vector2 velTransform;
                        velTransform = new Vector2();
                        velTransform.X += (float)Math.Sin(rotationAngle);
                        velTransform.Y += (float)-Math.Cos(rotationAngle);
                        velocity = Vector2.Normalize(velTransform) * warpSpeed;
                        cosm.boostElapsed.data += elapsed;
                        foreach (EngineBurn a in engineAnims)
                            a.boostMaintain();
                        if (( mouseGo && mouseVector < 0.3 ) || tryStop) {
                            bool themClear = true;
                            if (this == PLAYER.currentShip) {
                                Vector2 temp = position;
                                position += velocity;
                                findHitbox();
                                if (PLAYER.currentSession.terrain.highLevelCollideTest(bBox))
                                    themClear = false;
                                position = temp;
                                findHitbox();
                            }
                            if (themClear) {
                                if (CONFIG.sound && grid == PLAYER.currentSession.grid)
                                    SCREEN_MANAGER.GameSounds[26].playAt(position);
                                boostStage = 2;
                                boostStorage = 0;
                                tryStop = false;
                            }
                        }
                        tryGo = false;
                        mouseGo = false;
                    }
                    else
                        endBoost();
                    break;
                // Stage 4 works like stage 3 at a speed of 500.
                case 4:
                    stressAirlocks(elapsed * 100f);
                    if (forwardAccel > boostMaintain) {
                        Vector2 velTransform;
                        velTransform = new Vector2();
                        velTransform.X += (float)Math.Sin(rotationAngle);
                        velTransform.Y += (float)-Math.Cos(rotationAngle);
                        velocity = Vector2.Normalize(velTransform) * boostExtraAccel;
                        cosm.boostElapsed.data += elapsed;
                        foreach (EngineBurn a in engineAnims)
                            a.boostMaintain();
                        if (( mouseGo && mouseVector < 0.3 ) || tryStop) {
                            bool themClear = true;
                            if (this == PLAYER.currentShip) {
                                Vector2 temp = position;
                                position += velocity;
                                findHitbox();
                                if (PLAYER.currentSession.terrain.highLevelCollideTest(bBox))
                                    themClear = false;
                                position = temp;
                                findHitbox();
                            }
                            if (themClear) {
                                if (CONFIG.sound && grid == PLAYER.currentSession.grid)
                                    SCREEN_MANAGER.GameSounds[26].playAt(position);
                                boostStage = 2;
                                boostStorage = 0;
                                tryStop = false;
                            }
                        }
                        tryGo = false;
                        mouseGo = false;
                    }
                    else
                        endBoost();
                    break;
            }
        }

        /// <summary>
        /// Rate for an impulse in direction dir: single only when dir has the same sign as the
        /// current spin, doubled when it opposes the spin or the ship is not spinning. Example: dir
        /// 1 with spin 0.5 gives turnRate; with spin -0.5 or 0 it gives 2 × turnRate.
        /// </summary>
        private float calculateAccelForDirection(int dir) {
            if (( dir < 0 ) == ( rotationVelocity > 0 ) || ( dir > 0 ) == ( rotationVelocity < 0 ))
                return turnRate * 2;
            return turnRate;
        }

        /// <summary>
        /// Turns toward desiredHeading by a stop-distance rule. The short way round is found first,
        /// and within 0.02 rad nothing fires. Spinning the wrong way brakes first. Otherwise
        /// v²/(2a), the angle needed to stop now, and the same after one more frame of acceleration
        /// are compared with the remaining angle: if even the second fits, it keeps accelerating;
        /// if the first needs all of it, it brakes; in between it coasts. aimed and flyTowards are
        /// consumed, so callers must aim every frame.
        /// </summary>
        public void chooseTurnActions(float elapsed) {
            if (aimed) {
                float heading = Math.Abs(desiredHeading - rotationAngle);
                bool rotated = false;
                if (heading > MathHelper.Pi) {
                    rotated = true;
                    heading = MathHelper.TwoPi - heading;
                }
                if (heading > 0.02f) {
                    bool clock = rotationAngle > desiredHeading;
                    if (rotated)
                        clock = !clock;
                    int clockWiser = 1;
                    if (clock)
                        clockWiser = -1;
                    float accel = Math.Abs(calculateAccelForDirection(clockWiser));
                    float rotVel = Math.Abs(rotationVelocity);
                    // Example: a spin of 1 rad/s at 4 rad/s² takes 0.25 s and 0.125 rad to stop.
                    float time = rotVel / accel;
                    float headingClockWise = rotVel / 2 * time;
                    float rotVel2 = rotVel + accel * elapsed;
                    time = rotVel2 / accel;
                    float headingCounterClockWise = rotVel2 / 2 * time;
                    if (clock) {
                        if (rotationVelocity > 0)
                            turnLeft(elapsed);
                        else if (headingCounterClockWise <= heading)
                            turnLeft(elapsed);
                        else if (headingClockWise >= heading)
                            turnRight(elapsed);
                    }
                    else {
                        if (rotationVelocity < 0)
                            turnRight(elapsed);
                        else if (headingCounterClockWise <= heading)
                            turnRight(elapsed);
                        else if (headingClockWise >= heading)
                            turnLeft(elapsed);
                    }
                }
                // Thrust is requested only within 0.4 rad of the heading.
                if (flyTowards && heading < boostMaintain)
                    tryGo = true;
                flyTowards = false;
                aimed = false;
            }
        }

        /// <summary>
        /// Drops each spot's airlock reference.
        /// </summary>
        public void sanitizeDocks() {
            foreach (DockSpot d in docking) {
                d.airlock = null;
            }
        }

        /// <summary>
        /// Stops looping cues at once, clears every jet and burn list, smoke and obstacles, and
        /// drops the interior reference.
        /// </summary>
        public void clearAnims() {
            if (playingLoops != null) {
                foreach (Cue c in playingLoops) {
                    if (c != null)
                        c.Stop(AudioStopOptions.Immediate);
                }
                playingLoops.Clear();
            }
            engineAnims.Clear();
            allJets.Clear();
            rotLeft.Clear();
            rotRight.Clear();
            strafeLeft.Clear();
            strafeRight.Clear();
            reverse.Clear();
            smoke.clear();
            NearbyObstacles.Clear();
            cosm = null;
        }

        /// <summary>
        /// Plays sound only when sound is on and the ship shares the player session's grid. Queued
        /// cues play only within 3000 units of the player's ship (or avatar), skipping any cue
        /// equal to the one just played, and out of range the queue is cleared; cues queued on
        /// other grids wait. Engine loops start when some burn wants sound, and all stop when none
        /// does, when out of range, or when a loop fails to load.
        /// </summary>
        protected void updateAudio() {
            if (!CONFIG.sound)
                return;
            bool hearMe = false;
            if (grid == PLAYER.currentSession.grid) {
                if (PLAYER.currentShip == null)
                    hearMe = Vector2.Distance(position, PLAYER.avatar.position) < 3000f;
                else
                    hearMe = Vector2.Distance(position, PLAYER.currentShip.position) < 3000f;
                if (playSounds.Count > 0) {
                    if (hearMe) {
                        string c = playSounds.Dequeue();
                        SOUND.soundBanks[0].PlayCue(c, SOUND.ear, audioEmitter);
                        while (playSounds.Count > 0) {
                            string p = playSounds.Dequeue();
                            if (p != c) {
                                c = p;
                                SOUND.soundBanks[0].PlayCue(c, SOUND.ear, audioEmitter);
                            }
                        }
                    }
                    else
                        playSounds.Clear();
                }
            }
            bool playEngines = false;
            if (hearMe) {
                foreach (EngineBurn a in engineAnims)
                    if (a.loopSounding)
                        playEngines = true;
            }
            if (playEngines) {
                foreach (Cue c in playingLoops)
                    c.Apply3D(SOUND.ear, audioEmitter);
                foreach (string s in engineLoops) {
                    bool stillPlaying = false;
                    foreach (Cue c in playingLoops) {
                        if (c.Name == s)
                            stillPlaying = true;
                    }
                    if (!stillPlaying) {
                        try {
                            Cue c = SOUND.soundBanks[0].GetCue(s);
                            c.Apply3D(SOUND.ear, audioEmitter);
                            c.Play();
                            playingLoops.Add(c);
                        }
                        catch {
                            playEngines = false;
                        }
                    }
                }
            }
            if (!playEngines) {
                foreach (Cue c in playingLoops)
                    c.Stop(AudioStopOptions.AsAuthored);
                playingLoops.Clear();
            }
            playEngines = false;
        }

        /// <summary>
        /// Adds negative spin, at twice the rate while spinning positive, clamped to -maxTurnRate;
        /// acts only while the spin is above -CONFIG.maxRotation and turnRate is above zero. Fires
        /// the left jets and may stress airlocks.
        /// </summary>
        public void turnLeft(float elapsed) {
            if (rotationVelocity > -CONFIG.maxRotation && turnRate > 0) {
                if (rotationVelocity > 0) {
                    rotationVelocity -= turnRate * 2 * elapsed;
                    if (rotationVelocity < -maxTurnRate)
                        rotationVelocity = -maxTurnRate;
                }
                else {
                    rotationVelocity -= turnRate * elapsed;
                    if (rotationVelocity < -maxTurnRate)
                        rotationVelocity = -maxTurnRate;
                }
                turning = true;
                foreach (ThrusterJet j in rotLeft)
                    j.fire();
            }
            if (turnRate > 0)
                stressAirlocks(elapsed);
        }

        /// <summary>
        /// Mirror of turnLeft for positive spin.
        /// </summary>
        public void turnRight(float elapsed) {
            if (rotationVelocity < CONFIG.maxRotation && turnRate > 0) {
                if (rotationVelocity < 0) {
                    rotationVelocity += turnRate * 2 * elapsed;
                    if (rotationVelocity > maxTurnRate)
                        rotationVelocity = maxTurnRate;
                }
                else {
                    rotationVelocity += turnRate * elapsed;
                    if (rotationVelocity > maxTurnRate)
                        rotationVelocity = maxTurnRate;
                }
                turning = true;
                foreach (ThrusterJet j in rotRight)
                    j.fire();
            }
            if (turnRate > 0)
                stressAirlocks(elapsed);
        }

        /// <summary>
        /// Pushes left, perpendicular to the heading, at 35% of straffAccel; needs an interior.
        /// </summary>
        public void slideLeft(float elapsed) {
            Vector2 velTransform;
            velTransform = new Vector2();
            velTransform.X += (float)Math.Sin(rotationAngle - MathHelper.PiOver2) * straffAccel * elapsed * 0.35f;
            velTransform.Y += (float)-Math.Cos(rotationAngle - MathHelper.PiOver2) * straffAccel * elapsed * 0.35f;
            velocity += velTransform;
            cosm.strafeElapsed.data += elapsed;
            foreach (ThrusterJet j in strafeLeft)
                j.fire();
            if (turnRate > 0)
                stressAirlocks(elapsed);
        }

        /// <summary>
        /// Pushes right at 35% of straffAccel; needs an interior.
        /// </summary>
        public void slideRight(float elapsed) {
            Vector2 velTransform;
            velTransform = new Vector2();
            velTransform.X += (float)Math.Sin(rotationAngle + MathHelper.PiOver2) * straffAccel * elapsed * 0.35f;
            velTransform.Y += (float)-Math.Cos(rotationAngle + MathHelper.PiOver2) * straffAccel * elapsed * 0.35f;
            velocity += velTransform;
            cosm.strafeElapsed.data += elapsed;
            foreach (ThrusterJet j in strafeRight)
                j.fire();
            if (turnRate > 0)
                stressAirlocks(elapsed);
        }

        /// <summary>
        /// Applies the strafe request as a unit direction times straffAccel, scaled by throttle
        /// with a floor of 0.2, and fires every jet that can push that way.
        /// </summary>
        public void strafe(float elapsed) {
            if (desiredStrafingDir.LengthSquared() == 0)
                return;
            desiredStrafingDir = Vector2.Normalize(desiredStrafingDir);
            Vector2 velTransform;
            velTransform = new Vector2();
            float mag = desiredStrafingDir.Length();
            if (mag > 1f)
                desiredStrafingDir /= mag;
            velTransform.X += desiredStrafingDir.X * straffAccel * elapsed;
            velTransform.Y += desiredStrafingDir.Y * straffAccel * elapsed;
            velocity += velTransform * Math.Max(throttle, 0.2f);
            cosm.strafeElapsed.data += elapsed;
            foreach (ThrusterJet j in allJets) {
                if (j.canPush(desiredStrafingDir))
                    j.fire();
            }
            if (turnRate > 0)
                stressAirlocks(elapsed);
        }

        /// <summary>
        /// Sets a heading toward target for this frame.
        /// </summary>
        public void aim(Vector2 target) {
            aimed = true;
            desiredHeading = ( target - position ).VectorToAngle();
        }

        /// <summary>
        /// Like aim, and also thrusts once lined up.
        /// </summary>
        public void aimMove(Vector2 target) {
            aimed = true;
            flyTowards = true;
            desiredHeading = ( target - position ).VectorToAngle();
        }

        /// <summary>
        /// Aims along target. Above an eighth of top speed, a direction more than about 20° from
        /// the current velocity (dot under 0.94) brakes instead of thrusting, and a zero direction
        /// returns without a new heading. At low speed it always thrusts.
        /// </summary>
        public void flyInDirection(Vector2 target) {
            aimed = true;
            if (velocity.Length() > topSpeed / 8) {
                if (target == Vector2.Zero)
                    return;
                if (Vector2.Dot(Vector2.Normalize(target), Vector2.Normalize(velocity)) < 0.94f)
                    magicSlow = true;    
                else
                    flyTowards = true;
            }
            else
                flyTowards = true;
            desiredHeading = target.VectorToAngle();
        }

        /// <summary>
        /// Boosts when the target lies within about 20° of the nose (dot over 0.94), otherwise ends
        /// any boost; either way it aims at the target.
        /// </summary>
        public void warpTowards(Vector2 target) {
            Vector2 heading = SCREEN_MANAGER.AngleToVector(rotationAngle);
            Vector2 combatHeading = target - position;
            if (Vector2.Dot(Vector2.Normalize(combatHeading), Vector2.Normalize(heading)) > 0.94f)
                startBoost();
            else
                endBoost();
            desiredHeading = combatHeading.VectorToAngle();
            aimed = true;
        }

        /// <summary>
        /// Aims straight away from target and thrusts.
        /// </summary>
        public void aimRun(Vector2 target) {
            aimed = true;
            flyTowards = true;
            desiredHeading = ( position - target ).VectorToAngle();
        }

        public void strafeMove(Vector2 worldDir) {
            desiredStrafingDir = worldDir;
        }

        /// <summary>
        /// Sets id, makes the id the faction (adding it to the ownership history) and stamps it as
        /// the source on every turret.
        /// </summary>
        public void setID(ulong sid) {
            id = sid;
            faction = sid;
            if (turrets != null)
                for (int i = 0; i < turrets.Length; i++)
                    if (turrets[i] != null)
                        turrets[i].source = sid;
        }

        /// <summary>
        /// Sets the faction and hands it to factionless crew on board who are not the player.
        /// </summary>
        public void setFaction(ulong fac) {
            faction = fac;
            if (cosm != null)
                foreach (Crew crew in cosm.crew.Values) {
                    if (crew.factionless && crew != PLAYER.avatar && !crew.isPlayer) {
                        crew.faction = fac;
                        crew.factionless = false;
                    }
                }
        }

        public void updateFaction(ulong fac) {
            faction = fac;
        }

        /// <summary>
        /// Rebuilds the art-to-world transform (move artOrigin to 0, rotate, move to position), its
        /// inverse, and the axis-aligned bounding box of the art rectangle; a negative width zeroes
        /// the box.
        /// </summary>
        public void findHitbox() {
            transform = Matrix.CreateTranslation(new Vector3(-artOrigin, 0f)) *
                        Matrix.CreateRotationZ(rotationAngle) *
                        Matrix.CreateTranslation(new Vector3(position, 0f));
            inverseTransform = Matrix.Invert(transform);
            bBox = calculateBoundingRectangle(new Rectangle(0, 0, Width, Height), transform, out fBbox);
            if (bBox.Width < 0) {
                bBox.X = 0;
                bBox.Y = 0;
                bBox.Width = 0;
                bBox.Height = 0;
            }
            navRadius = (float)( Width / 2 );
        }

        /// <summary>
        /// Applies every sprite update queued for the client. With no interior and any dock link,
        /// each update undocks the ship and asks every ship involved to redock. Damage lowers alpha
        /// down to zero and repair raises it up to 255, so alpha 200 repaired by 80 ends at 255.
        /// Whole-colour replacements follow, each update goes back to its pool, and dirty flags and
        /// spawnIndex are set for whichever layer changed.
        /// </summary>
        public void parseUpdates(BattleSession session) {
            bool topDataChanged = false;
            bool botDataChanged = false;
            SpriteUpdate a;
            while (publisher.toClient.TryDequeue(out a)) {
                if (cosm == null && ( dockedAt != null || docked.Count > 0 )) {
                    if (dockedAt != null)
                        dockedAt.wantAutoRedock = true;
                    foreach (Ship d in docked)
                        d.wantAutoRedock = true;
                    wantAutoRedock = true;
                    performUndock(session);
                }
                foreach (PixelUpdate tu in a.updates) {
                    uint pIndex = tu.startIndex;
                    if (tu.isTop) {
                        topDataChanged = true;
                        if (tu.isDamage) {
                            if (topD[(int)pIndex].A >= tu.val)
                                topD[(int)pIndex].A -= tu.val;
                            else
                                topD[(int)pIndex].A = 0;
                        }
                        else if (tu.val + topD[pIndex].A <= 255)
                            topD[pIndex].A += tu.val;
                        else
                            topD[pIndex].A = 255;
                        continue;
                    }
                    botDataChanged = true;
                    if (tu.isDamage) {
                        if (botD[(int)pIndex].A >= tu.val)
                            botD[(int)pIndex].A -= tu.val;
                        else
                            botD[(int)pIndex].A = 0;
                    }
                    else if (tu.val + botD[pIndex].A <= 255)
                        botD[pIndex].A += tu.val;
                    else
                        botD[pIndex].A = 255;
                }
                if (a.botChanges != null) {
                    foreach (uint change in a.botChanges.Keys) {
                        botD[(int)change] = a.botChanges[change];
                    }
                    botDataChanged = true;
                }
                if (a.topChanges != null) {
                    foreach (uint change in a.topChanges.Keys) {
                        topD[(int)change] = a.topChanges[change];
                    }
                    topDataChanged = true;
                }
                a.recycle();
            }
            // A weight shift moves artOrigin, and position moves by the rotated difference so
            // every pixel keeps its place in the world. At angle 0, an origin moving from (50, 50)
            // to (48, 50) shifts position by (-2, 0).
            if (publisher.weightShiftedC) {
                if (artOrigin != publisher.origin) {
                    Matrix reversion = Matrix.CreateRotationZ(rotationAngle);
                    Vector2 offset = artOrigin - publisher.origin;
                    offset = Vector2.Transform(offset, reversion);
                    position -= offset;
                    artOrigin = publisher.origin;
                }
                publisher.weightShiftedC = false;
            }
            uint i;
            // Fire indices become pixel coordinates for smoke spawners: index 205 at width 100 is
            // (5, 2).
            while (publisher.fireToClient.TryDequeue(out i)) {
                int h = (int)i / Width;
                int w = (int)i % Width;
                smoke?.addSpawner(w, h);
            }
            while (publisher.fireRemovedToClient.TryDequeue(out i)) {
                int h = (int)i / Width;
                int w = (int)i % Width;
                smoke?.remSpawner(w, h);
            }
            // Break-ups and explosions change both layers.
            if (parseBreakUpdates(session))
            {
                topDataChanged = true;
                botDataChanged = true;
            }
            while (publisher.explosionToClient.TryDequeue(out ExplosionMessage b)) {
                explode(b);
                topDataChanged = true;
                botDataChanged = true;
            }
            if (topDataChanged) {
                dataChangedT = true;
                spawnIndex = -1;
            }
            if (botDataChanged) {
                dataChangedB = true;
                spawnIndex = -1;
            }
        }

        /// <summary>
        /// Cuts each queued fragment out of this ship, running any pending upload first. A fragment
        /// with crew, or with over 25 tiles and larger than 5 by 5, becomes a new Ship with its own
        /// interior. A smaller one becomes a drawn Shard when art is on; with art disabled, it is
        /// not cut. Returns true when any fragment was handled.
        /// </summary>
        public bool parseBreakUpdates(BattleSession session)
        {
            bool areYouADucksFan = false;

            while (publisher.shardToClient.TryDequeue(out ShipBreakUpdate shardUp))
            {
                setData();
                if (shardUp.whichTiles.Length > 1)
                {
                    // A fragment of more than one tile undocks a docked ship and asks it to
                    // redock.
                    if (dockedAt != null || docked.Count > 0)
                    {
                        wantAutoRedock = true;
                        performUndock(session);
                    }
                }
                areYouADucksFan = true;
                Rectangle bigBounds = new Rectangle(shardUp.startIndex % Width, shardUp.startIndex / Width,
                    (int)shardUp.width, (int)shardUp.height);
                List<Vector2> smokesToMove = smoke.getSpawners(bigBounds);
                if (shardUp.crew.Length != 0 ||
                    (shardUp.whichTiles.Length > 25 && shardUp.width > 5 && shardUp.height > 5))
                {
                    // The copy gets a one-pixel empty border, so a 3 by 2 fragment becomes a 5 by
                    // 4 array.
                    int h = shardUp.height + 2;
                    int w = shardUp.width + 2;
                    int len = h * w;
                    Color[] newTopD = new Color[len];
                    Color[] newBotD = new Color[len];
                    Color[] newEmitD = new Color[len];
                    Color[] newSpecD = new Color[len];
                    Color[] newBumpD = new Color[len];
                    uint boolIndex = 0;
                    int artIndex = shardUp.startIndex;
                    for (int y = 1; y < h - 1; y++)
                    {
                        for (int x = 1; x < w - 1; x++)
                        {
                            int index = y * w + x;
                            if (shardUp.whichTiles[boolIndex])
                            {
                                newTopD[index] = topD[artIndex];
                                // Copied pixels lose only their alpha here; their colour stays.
                                topD[artIndex].A = 0;
                                newBotD[index] = botD[artIndex];
                                botD[artIndex].A = 0;
                                if (emitD != null)
                                    newEmitD[index] = emitD[artIndex];
                                if (specD != null)
                                    newSpecD[index] = specD[artIndex];
                                if (bumpD != null)
                                    newBumpD[index] = bumpD[artIndex];
                            }
                            // whichTiles walks the fragment's rectangle row by row; at each row
                            // end, artIndex jumps back by the fragment width and down one row of
                            // this ship. Example: width 3, ship Width 100 and start 205 cover 205
                            // to 207, then 207 - 3 + 100 + 1 = 305.
                            boolIndex++;
                            if (boolIndex % shardUp.width == 0)
                            {
                                artIndex -= shardUp.width;
                                artIndex += Width;
                                artIndex += 1;
                            }
                            else
                                artIndex++;
                        }
                    }
                    Ship newShip;
                    if (artDisabled)
                    {
                        newShip = new Ship(newTopD, newBotD, newEmitD, newSpecD, newBumpD, w, h,
                            true);
                    }
                    else
                    {
                        newShip = new Ship(newTopD, newBotD, newEmitD, newSpecD, newBumpD, w,
                            h);
                    }
                    newShip.rotationAngle = rotationAngle;
                    newShip.rotationVelocity = rotationVelocity + shardUp.addRotation;
                    newShip.turrets = TURRET_BAG.makeTurrets(shardUp.turrets);
                    if (newShip.turrets != null)
                        foreach (Turret t in newShip.turrets)
                        {
                            if (t != null)
                                t.ship = newShip;
                        }
                    // The new interior's centre of mass becomes the piece's pivot.
                    MicroCosm nshipInts = new MicroCosm(newShip, newTopD, newBotD, 0);
                    newShip.artOrigin = nshipInts.centerOfMass;
                    // Piece position: its top-left corner (less the border) relative to this
                    // ship's pivot, plus its own pivot, turned by this ship's angle and added to
                    // position.
                    Vector2 translatedPos = new Vector2((shardUp.startIndex % Width) - 1,
                        (shardUp.startIndex / Width) - 1);
                    Matrix transform = Matrix.CreateRotationZ(rotationAngle);
                    translatedPos -= artOrigin;
                    translatedPos += newShip.artOrigin;
                    translatedPos = Vector2.Transform(translatedPos, transform);
                    newShip.position = position + translatedPos;
                    newShip.velocity = velocity + shardUp.addVelocity;
                    newShip.grid = grid;
                    newShip.findHitbox();
                    // setID makes the fragment id both its id and its faction; setFaction below
                    // then hands over this ship's faction.
                    newShip.setID(shardUp.sid);
                    newShip.unlockIndex = unlockIndex;
                    if (!artDisabled)
                        newShip.setData();
                    newShip.parseUpdates(session);
                    foreach (Crew crew in shardUp.crew)
                    {
                        if (!crew.isPlayer)
                            nshipInts.addCrew(crew);
                    }
                    newShip.cosm = nshipInts;
                    // Smoke spawners inside the cut rectangle move to the new ship where its
                    // interior has a solid tile, which is marked burning.
                    foreach (Vector2 spot in smokesToMove)
                    {
                        uint index = (uint)spot.X + (uint)(spot.Y * Width);
                        if (index < nshipInts.tiles.Length && nshipInts.tiles[index].A > 0)
                        {
                            nshipInts.tiles[index].burning = 4;
                            newShip.smoke.addSpawner(spot);
                            smoke.remSpawner(spot);
                        }
                    }
                    nshipInts.init();
                    newShip.setFaction(faction);
                    // Only a fragment with mass above 1 is handed to the session.
                    if (newShip.mass > 1uL)
                        session.shardsCreated.Enqueue(newShip);
                    continue;
                }
                if (!artDisabled)
                {
                    int h = shardUp.height + 2;
                    int w = shardUp.width + 2;
                    int len = h * w;
                    Color[] newTopD = new Color[len];
                    Color[] newBotD = new Color[len];
                    uint boolIndex = 0;
                    int artIndex = shardUp.startIndex;
                    for (int y = 1; y < h - 1; y++)
                    {
                        for (int x = 1; x < w - 1; x++)
                        {
                            int index = y * w + x;
                            if (shardUp.whichTiles[boolIndex])
                            {
                                newTopD[index] = topD[artIndex];
                                topD[artIndex].A = 0;
                                newBotD[index] = botD[artIndex];
                                botD[artIndex].A = 0;
                            }
                            boolIndex++;
                            if (boolIndex % shardUp.width == 0)
                            {
                                artIndex -= shardUp.width;
                                artIndex += Width;
                                artIndex += 1;
                            }
                            else
                                artIndex++;
                        }
                    }
                    Shard shard = new Shard(newTopD, newBotD, w, h);
                    shard.grid = grid;
                    Vector2 translatedPos = new Vector2((shardUp.startIndex % Width) - 1,
                        (shardUp.startIndex / Width) - 1);
                    Matrix transform = Matrix.CreateRotationZ(rotationAngle);
                    translatedPos -= artOrigin;
                    translatedPos += shard.artOrigin;
                    translatedPos = Vector2.Transform(translatedPos, transform);
                    shard.position = position + translatedPos;
                    shard.velocity = velocity + shardUp.addVelocity;
                    shard.rotationAngle = rotationAngle;
                    shard.rotationVelocity = rotationVelocity + shardUp.addRotation;
                    session.shards.Add(shard);
                    // Spawners left over empty bottom pixels are removed.
                    foreach (Vector2 spot in smokesToMove)
                    {
                        uint index = (uint)spot.X + (uint)(spot.Y * Width);
                        if (botD[index].A == 0)
                            smoke.remSpawner(spot);
                    }
                }
            }
            return areYouADucksFan;
        }

        /// <summary>
        /// Applies drag. Rotational: when not turning, spin falls to zero by the interior's
        /// clockWiseAccel × elapsed (a flat 5 per frame without an interior), firing the opposing
        /// jets. Linear, only in stages 0 and 1: mass^power × constant + speed^power × constant + a
        /// constant term, times elapsed, against the motion; a drag larger than the speed stops the
        /// ship instead of reversing it.
        /// </summary>
        public void doDrag(float elapsed) {
            if (!turning) {
                float rotDrag = 5;
                if (cosm != null)
                    rotDrag = cosm.clockWiseAccel.data * elapsed; 
                if (rotationVelocity != 0) {
                    if (Math.Abs(rotationVelocity) <= rotDrag)
                        rotationVelocity = 0;
                    else if (rotationVelocity > 0) {
                        rotationVelocity -= rotDrag;
                        foreach (ThrusterJet a in rotLeft)
                            a.fire();
                    }
                    else {
                        rotationVelocity += rotDrag;
                        foreach (ThrusterJet a in rotRight)
                            a.fire();
                    }
                    if (cosm != null)
                        cosm.rotateElapsed.data += elapsed;
                }
            }
            else if (cosm != null)
                cosm.rotateElapsed.data += elapsed;
            // turning lasts one frame.
            turning = false;
            if (boostStage == 0 || boostStage == 1) {
                float traveling = velocity.Length();
                if (traveling > 0) {
                    float mDrag = (float)( Math.Pow(checkMassFast(), CONFIG.globalDragMassPower) *
                                           CONFIG.globalDragMassConstant );
                    float sDrag = (float)Math.Pow(traveling, CONFIG.globalDragSpeedPower) *
                                  CONFIG.globalDragSpeedConstant;
                    Vector2 dirUnit = Vector2.Normalize(velocity);
                    Vector2 speedDrag = ( ( dirUnit * sDrag ) + ( dirUnit * mDrag ) +
                                          ( dirUnit * CONFIG.globalconstantDrag ) ) * elapsed;
                    if (speedDrag.Length() > traveling) {
                        velocity = Vector2.Zero;
                        return;
                    }
                    velocity -= speedDrag;
                }
            }
        }

        /// <summary>
        /// Mass drag factor: (300 + pixelMass^globalDragMassPower) × globalDrag.
        /// </summary>
        public static float calcDragMassFactor(ulong pixelMass) {
            return ( 300 + (float)Math.Pow(pixelMass, CONFIG.globalDragMassPower) ) * CONFIG.globalDrag;
        }

        /// <summary>
        /// Speed drag factor: 20 + speed^globalDragSpeedPower.
        /// </summary>
        public static float calcDragSpeedFactor(float speed) {
            return 20 + (float)Math.Pow(speed, CONFIG.globalDragSpeedPower);
        }

        /// <summary>
        /// Public entry to the overridable _toggleDocking.
        /// </summary>
        public void toggleDocking(bool act) {
            _toggleDocking(act);
        }

        /// <summary>
        /// Sets the ship's flag and every dock spot's active flag.
        /// </summary>
        public virtual void _toggleDocking(bool act) {
            dockingActive = act;
            foreach (DockSpot dock in docking) {
                dock.active = act;
            }
        }

        /// <summary>
        /// Uploads only dirty layers, and only when rendering and while the textures are there;
        /// without rendering the flags stay set. Emit, spec and bump share one flag.
        /// </summary>
        public void setData() {
            // artLock is held through every upload, so Dispose cannot free a texture midway; it is
            // released in the finally, and each flag is cleared before its upload.
            takeArt();
            try {
            if (CONFIG.rendering && !artGone) {
                if (dataChangedT) {
                    dataChangedT = false;
                    top.SetData(topD);
                }
                if (dataChangedB) {
                    dataChangedB = false;
                    bot.SetData(botD);
                }
                if (dataChangedE) {
                    dataChangedE = false;
                    if (emit != null)
                        emit.SetData(emitD);
                    if (spec != null)
                        spec.SetData(specD);
                    if (bump != null)
                        bump.SetData(bumpD);
                }
            }
            }
            finally {
                System.Threading.Monitor.Exit(artLock);
            }
        }

        /// <summary>
        /// Checks turret and dock health. When turrets can drop, a turret that turns invisible in
        /// this check may drop as a cargo pod, by its type's chance, leaving its slot null. With
        /// animateEnginesOverride every engine burn is held lit.
        /// </summary>
        public void checkAnims(BattleSession session) {
            if (turrets != null) {
                if (canDropTurrets) {
                    for (int i = 0; i < turrets.Length; i++) {
                        Turret t = turrets[i];
                        if (t != null) {
                            bool wasVisible = t.visible;
                            t.checkHealth();
                            if (wasVisible && !t.visible && RANDOM.chance(TURRET_BAG.GetDropChance(t.type))) {
                                CargoPod pod = new CargoPod(new TurretDrop(t), position);
                                pod.position.X += (float)( RANDOM.NextDouble() * 100 - 50 );
                                pod.position.Y += (float)( RANDOM.NextDouble() * 100 - 50 );
                                session.cargo.Add(pod);
                                session.cargoDetection(pod.position, true);
                                turrets[i] = null;
                                ShipMetric.UpdateShip(shipMetric, this);
                            }
                        }
                    }
                }
                else {
                    foreach (Turret t in turrets) {
                        if (t != null)
                            t.checkHealth();
                    }
                }
            }
            foreach (DockSpot d in docking) {
                d.checkHealth();
            }
            if (animateEnginesOverride) {
                foreach (EngineBurn b in engineAnims) {
                    b.maintain();
                }
            }
        }

        /// <summary>
        /// Reacts to a threat faction; does nothing for its own faction, the player's ship or a
        /// ship without consoles. Boost charge drops, and docking may be turned on. Then, once per
        /// threat, if any crew of the ship's faction has a team that threatens the threat and
        /// doesn't ignore aggression, every same-faction ship within that team's aggro radius gets
        /// the same call; aggroSkip keeps the chain from looping.
        /// </summary>
        public void aggro(ulong threat, BattleSession session) {
            if (threat == faction || this == PLAYER.currentShip || consoles == null)
                return;
            // Example: charge 300 and forwardAccel 50 leave 200.
            if (boostStorage > 0)
                boostStorage = Math.Max(0, boostStorage - forwardAccel * 2 * 1);
            bool yousee = false;
            foreach (Console a in consoles.Values) {
                if (a != null && a.crew != null) {
                    yousee = true;
                    break;
                }
            }
            if (yousee) {
                bool tooSmalltoClose = true;
                if (checkMassFast() < 3000uL)
                    tooSmalltoClose = true;
                else if (shipMetric != null && (float)checkMassFast() / (float)shipMetric.MaxMass >= 0.8f) {
                    tooSmalltoClose = false;
                }
                if (tooSmalltoClose && !dockingActive && this != PLAYER.currentShip)
                    toggleDocking(true);
            }
            else if (this != PLAYER.currentShip && session.GetType() != typeof(BattleSessionSC)) {
                // Uncrewed ships turn docking on, except outside the player's ship and a
                // BattleSessionSC.
                toggleDocking(true);
            }
            if (aggroSkip == null)
                aggroSkip = new List<ulong>();
            if (aggroSkip.Contains(threat))
                return;
            aggroSkip.Add(threat);
            bool aggroRule = false;
            float aggroRadius = 0f;
            // The radius comes from the last matching console.
            foreach (Console a in consoles.Values) {
                if (a != null && a.crew != null && a.crew.faction == faction && a.crew.team != null &&
                    !a.crew.team.ignoreAggression && a.crew.team.threaten(threat)) {
                    aggroRule = true;
                    aggroRadius = a.crew.team.aggroRadius;
                }
            }
            if (aggroRule) {
                foreach (Ship s in session.allShips.Values) {
                    if (s != this && s.faction == faction && Vector2.Distance(s.position, position) < aggroRadius)
                        s.aggro(threat, session);
                }
            }
        }

        /// <summary>
        /// Anything within 200 is seen. Otherwise the range is scanRange / 900 + 1000, added to the
        /// target's signature and scaled by the target's visibility and this ship's view. Example:
        /// scanRange 9000 gives 1010, so a target with signature 500 is seen up to 1510 when both
        /// factors are 1.
        /// </summary>
        public bool canDetect(Ship s) {
            float dist = Vector2.Distance(position, s.position);
            if (dist < 200)
                return true;
            float range = scanRange / 900;
            range += 1000;
            return dist <= ( s.signitureRadius + range ) * s.tempVis * tempView;
        }

        /// <summary>
        /// Same test with a distance the caller already has.
        /// </summary>
        public bool canDetect(Ship s, float d) {
            float dist = d;
            if (dist < 200)
                return true;
            float range = scanRange / 900;
            range += 1000;
            return dist <= ( s.signitureRadius + range ) * s.tempVis * tempView;
        }

        /// <summary>
        /// Routes a bullet. Network sessions hit through explosiveCollisionNet. Otherwise the dodge
        /// roll happens once per bullet (dodgeable is cleared), dodged bullets and those with z of
        /// 5 miss, kinetic ones hit only the ship they already damaged or, if they have damaged
        /// none, any ship, and the rest go to explosiveCollision.
        /// </summary>
        public virtual bool doCollision(Bullet bullet, out Vector2 collideSpot, BattleSession session) {
            if (session.GetType() == typeof(BattleSessionSC))
                return explosiveCollisionNet(bullet, out collideSpot, (BattleSessionSC)session);
            collideSpot = bullet.lastPos;
            if (bullet.dodgeable && tempDodge > 0) {
                bullet.dodgeable = false;
                if (RANDOM.chance(tempDodge)) {
                    bullet.dodged = true;
                    return false;
                }
            }
            if (bullet.dodged)
                return false;
            if (bullet.z == 5)
                return false;
            if (bullet.kinetic)
                return ( bullet.hit == null || bullet.hit == this ) && kineticCollision(bullet, session);
            return explosiveCollision(bullet, out collideSpot, session);
        }

        /// <summary>
        /// Replays a hit reported in art coordinates (loc) by stamping the bullet's damage map,
        /// turned by the bullet's angle relative to shipRot, into the layers, and publishes it as a
        /// fast SpriteUpdate carrying the hit's parameters and this ship's hardness. A dodge roll
        /// can cancel it first, and outside a BattleSessionSC status effects can absorb it.
        /// Material comes from the impact pixel's colour.
        /// </summary>
        public virtual void explosiveCollisionNetReplay(TurretType type, float damageMod, Vector2 loc, float rotation,
            BattleSession session, float shipRot) {
            if (tempDodge > 0 && RANDOM.chance(tempDodge))
                return;
            bool collided = false;
            int index = 0;
            Matrix transform;
            int width = 0;
            Bullet bullet = BULLETBAG.makeBullet(type);
            bullet.damageMod = damageMod;
            Vector2 impactPos = loc;
            int x = (int)Math.Round(impactPos.X);
            int y = (int)Math.Round(impactPos.Y);
            if (0 <= x && x < Width && 0 <= y && y < Height) {
                index = x + y * Width;
                Color top = topD[index];
                Color bot = botD[index];
                if (top.A > 0 || bot.A > 0) {
                    if (session.GetType() != typeof(BattleSessionSC)) {
                        foreach (StatusEffect e in status) {
                            if (e.onHitByBullet(this, bullet, session))
                                return;
                        }
                        Ship trueFirer;
                        if (bullet.sourceID != 0 && session.allShips.TryGetValue(bullet.sourceID, out trueFirer)) {
                            foreach (StatusEffect e in trueFirer.status) {
                                e.onBulletLanded(trueFirer, this, bullet, session);
                            }
                        }
                    }
                    collided = true;
                    if (bullet.collisionMap != -1) {
                        DamageImpactedMaterialType dMat = DamageImpactedMaterialType.hull;
                        if (bot.R == 10 && bot.G == 116 && bot.B == 255)
                            dMat = DamageImpactedMaterialType.shield;
                        else if (bot.R == 51 && bot.G == 51 && bot.B == 51)
                            dMat = DamageImpactedMaterialType.armor1;
                        else if (bot.R == 52 && bot.G == 52 && bot.B == 52)
                            dMat = DamageImpactedMaterialType.armor2;
                        ProceduralDamageMap map = BULLETBAG.damageMaps[bullet.collisionMap];
                        width = map.width;
                        // Centres the map on the impact, turns it by the bullet's angle and back
                        // by the ship's angle; deltaX and deltaY are then one map step in art
                        // space, and each row starts deltaY further from the impact.
                        transform = Matrix.CreateTranslation(new Vector3(-( width / 2 ), -( width / 2 ), 0)) *
                                    Matrix.CreateRotationZ(rotation) *
                                    Matrix.Invert(Matrix.CreateRotationZ(shipRot));
                        Vector2 deltaX = Vector2.TransformNormal(Vector2.UnitX, transform);
                        Vector2 deltaY = Vector2.TransformNormal(Vector2.UnitY, transform);
                        Vector2 localImpact = Vector2.Transform(Vector2.Zero, transform) + impactPos;
                        SpriteUpdate su = SpriteUpdate.newPooled();
                        su.isFastUpdate = true;
                        su.fastType = type;
                        su.fastDamageMod = damageMod;
                        su.fastLoc = loc;
                        su.fastRotation = rotation;
                        su.tempArmorHardness = tempArmorHardness;
                        su.tempShieldHardness = tempShieldHardness;
                        su.tempHardness = tempHardness;
                        su.shipRot = shipRot;
                        for (int j = 0; j < width; j++) {
                            Vector2 pierceStart = localImpact;
                            for (int i = 0; i < width; i++) {
                                // Damage per cell is the map value times damageMod, truncated;
                                // cells that come to zero are skipped.
                                int dmg = (int)( bullet.damageMod * ( map.getDamage(i, j) ) );
                                if (dmg > 0) {
                                    x = (int)Math.Round(pierceStart.X);
                                    y = (int)Math.Round(pierceStart.Y);
                                    if (0 <= x && x < Width && 0 <= y && y < Height) {
                                        int aIndex = x + y * Width;
                                        top = topD[aIndex];
                                        bot = botD[aIndex];
                                        if (top.A + bot.A > 0)
                                            DAMAGE.compute(ref topD, ref botD, aIndex, dmg, tempArmorHardness,
                                                tempShieldHardness, tempHardness, su, false, false, dMat,
                                                bullet.armorDamageMulti, bullet.shieldDamageMulti, false, 0f);
                                    }
                                }
                                pierceStart += deltaX;
                            }
                            localImpact += deltaY;
                        }
                        dataChangedT = true;
                        dataChangedB = true;
                        publisher.publishClient(su);
                    }
                }
            }
            if (collided) {
                if (session.GetType() != typeof(BattleSessionSC))
                    foreach (StatusEffect e in status)
                        e.onDamageTaken(this);
                aggro(bullet.sourceFaction, session);
                if (bullet.effect != 0uL)
                    WEAPON_EFFECT.apply(bullet.effect, bullet, this, index, session);
                spawnIndex = -1;
            }
        }

        /// <summary>
        /// Client copy of the replay: the same damage stamp, but nothing is published, no status
        /// effect, aggro or weapon effect runs, and there is no dodge roll.
        /// </summary>
        public virtual void explosiveCollisionNetReplayClient(TurretType type, float damageMod, Vector2 loc,
            float rotation, BattleSession session, float shipRot) {
            int index = 0;
            Matrix transform;
            int width = 0;
            Bullet bullet = BULLETBAG.makeBullet(type);
            bullet.damageMod = damageMod;
            Vector2 impactPos = loc;
            int x = (int)Math.Round(impactPos.X);
            int y = (int)Math.Round(impactPos.Y);
            if (0 <= x && x < Width && 0 <= y && y < Height) {
                index = x + y * Width;
                Color top = topD[index];
                Color bot = botD[index];
                if (top.A > 0 || bot.A > 0) {
                    if (bullet.collisionMap != -1) {
                        DamageImpactedMaterialType dMat = DamageImpactedMaterialType.hull;
                        if (bot.R == 10 && bot.G == 116 && bot.B == 255)
                            dMat = DamageImpactedMaterialType.shield;
                        else if (bot.R == 51 && bot.G == 51 && bot.B == 51)
                            dMat = DamageImpactedMaterialType.armor1;
                        else if (bot.R == 52 && bot.G == 52 && bot.B == 52)
                            dMat = DamageImpactedMaterialType.armor2;
                        ProceduralDamageMap map = BULLETBAG.damageMaps[bullet.collisionMap];
                        width = map.width;
                        transform = Matrix.CreateTranslation(new Vector3(-( width / 2 ), -( width / 2 ), 0)) *
                                    Matrix.CreateRotationZ(rotation) *
                                    Matrix.Invert(Matrix.CreateRotationZ(shipRot));
                        Vector2 deltaX = Vector2.TransformNormal(Vector2.UnitX, transform);
                        Vector2 deltaY = Vector2.TransformNormal(Vector2.UnitY, transform);
                        Vector2 localImpact = Vector2.Transform(Vector2.Zero, transform) + impactPos;
                        for (int j = 0; j < width; j++) {
                            Vector2 pierceStart = localImpact;
                            for (int i = 0; i < width; i++) {
                                int dmg = (int)( bullet.damageMod * ( map.getDamage(i, j) ) );
                                if (dmg > 0) {
                                    x = (int)Math.Round(pierceStart.X);
                                    y = (int)Math.Round(pierceStart.Y);
                                    if (0 <= x && x < Width && 0 <= y && y < Height) {
                                        int aIndex = x + y * Width;
                                        top = topD[aIndex];
                                        bot = botD[aIndex];
                                        if (top.A + bot.A > 0)
                                            DAMAGE.compute(ref topD, ref botD, aIndex, dmg, tempArmorHardness,
                                                tempShieldHardness, tempHardness,
                                                false, false, dMat, false, 0f);
                                    }
                                }
                                pierceStart += deltaX;
                            }
                            localImpact += deltaY;
                        }
                        dataChangedT = true;
                        dataChangedB = true;
                    }
                }
            }
        }

        /// <summary>
        /// Network-side sweep: walks from lastPos toward position in one-unit hops and then the
        /// exact end point, and at the first solid pixel reports the hit to the session in art
        /// coordinates instead of damaging locally. Example: a path of 3.7 is sampled at 1, 2 and 3
        /// units and then at the end point.
        /// </summary>
        protected virtual bool explosiveCollisionNet(Bullet bullet, out Vector2 collideSpot, BattleSessionSC session) {
            bool collided = false;
            bool shield = false;
            bool armored = false;
            int index = 0;
            collideSpot = bullet.lastPos;
            Matrix bulletTransform;
            Vector2 local;
            Vector2 direction = bullet.position - bullet.lastPos;
            Vector2 direction1 = Vector2.Normalize(direction);
            Vector2 currentHop = bullet.lastPos;
            int steps = (int)direction.Length();
            int w = 0;
            while (steps >= 0 && !collided) {
                if (steps == 0)
                    currentHop = bullet.position;
                else
                    currentHop += direction1;
                steps--;
                // Combines the bullet's transform at this hop with inverseTransform, so
                // bullet.artOrigin lands in ship art coordinates.
                bulletTransform = bullet.getTransform(currentHop) * inverseTransform;
                local = Vector2.Transform(bullet.artOrigin, bulletTransform);
                int x = (int)Math.Round(local.X);
                int y = (int)Math.Round(local.Y);
                if (0 <= x && x < Width && 0 <= y && y < Height) {
                    index = x + y * Width;
                    Color top = topD[index];
                    Color bot = botD[index];
                    if (top.A > 0 || bot.A > 0) {
                        bullet.position = currentHop;
                        collideSpot = currentHop;
                        if (bullet.collisionMap != -1)
                            w = BULLETBAG.damageMaps[bullet.collisionMap].width;
                        session.bulletHitReport(bullet.type, id, local, bullet.rotationAngle, rotationAngle);
                        collided = true;
                        // Any non-shield pixel counts as armour for the hit sound.
                        if (TILEBAG.isShieldTileColor(ref bot))
                            shield = true;
                        else
                            armored = true;
                    }
                }
            }
            if (collided) {
                aggro(bullet.sourceFaction, session);
                if (bullet.effect != 0uL)
                    WEAPON_EFFECT.apply(bullet.effect, bullet, this, index, session);
                spawnIndex = -1;
                if (CONFIG.sound) {
                    if (shield) {
                        if (PLAYER.currentConsole == null && PLAYER.currentShip == this)
                            SCREEN_MANAGER.GameSounds[5].play();
                        else
                            SCREEN_MANAGER.GameSounds[6].playAt(bullet.position);
                    }
                    if (armored) {
                        if (PLAYER.currentConsole == null && PLAYER.currentShip == this)
                            SCREEN_MANAGER.GameSounds[bullet.hitInSound].play();
                        else
                            SCREEN_MANAGER.GameSounds[bullet.hitSound].playAt(bullet.position);
                    }
                }
                if (PLAYER.currentShip == this)
                    PLAYER.shake += w;
            }
            return collided;
        }

        /// <summary>
        /// Kinetic penetration: at each hop, bullet.z decides which pixels take energy. z 4 passes
        /// everything but shields; z 3 stops at shields and both armour tiers; z 2 hits any solid
        /// pixel; z 1 only bottom pixels. Shield and armour hits lower z, so later pixels face the
        /// next rule. Top alpha costs one energy per point, bottom alpha four (eight on second-tier
        /// armour). When energy runs out, the damage is published and true is returned.
        /// </summary>
        private bool kineticCollision(Bullet bullet, BattleSession session) {
            bool collided = false;
            bool shield = false;
            bool armored = false;
            Matrix bulletTransform;
            Vector2 direction = bullet.position - bullet.lastPos;
            Vector2 direction1 = Vector2.Normalize(direction);
            Vector2 currentHop = bullet.lastPos;
            int steps = (int)direction.Length();
            while (steps >= 0 && bullet.kineticEnergy > 0) {
                if (steps == 0)
                    currentHop = bullet.position;
                else
                    currentHop += direction1;
                steps--;
                // Below z 2 the bullet also loses one energy per hop travelled.
                if (bullet.z < 2)
                    bullet.kineticEnergy -= 1;
                bulletTransform = bullet.getTransform(currentHop) * inverseTransform;
                Vector2 local = Vector2.Transform(bullet.artOrigin, bulletTransform);
                int x = (int)Math.Round(local.X);
                int y = (int)Math.Round(local.Y);
                if (0 <= x && x < Width && 0 <= y && y < Height) {
                    int index = x + y * Width;
                    Color top = topD[index];
                    Color bot = botD[index];
                    if (top.A > 0 || bot.A > 0) {
                        switch (bullet.z) {
                            case 4:
                                if (bot.A > 0 && bot.R == 10 && bot.G == 116 && bot.B == 255) {
                                    collided = true;
                                    shield = true;
                                    bullet.z--;
                                    if (bullet.damageDone == null) {
                                        bullet.damageDone = SpriteUpdate.newPooled();
                                        // The first ship damaged claims the bullet, so doCollision
                                        // lets no other ship take it.
                                        bullet.hit = this;
                                    }
                                    if (bot.A >= bullet.kineticEnergy) {
                                        bot.A -= (byte)bullet.kineticEnergy;
                                        bullet.damageDone.add(x + y * Width, false, true,
                                            (byte)bullet.kineticEnergy);
                                        bullet.kineticEnergy = 0;
                                        botD[x + y * Width] = bot;
                                    }
                                    else if (bullet.kineticEnergy > 0) {
                                        bullet.damageDone.add(x + y * Width, false, true, bot.A);
                                        bullet.kineticEnergy -= bot.A;
                                        bot.A = 0;
                                        botD[x + y * Width] = bot;
                                    }
                                    dataChangedB = true;
                                    if (bullet.effect != 0uL)
                                        WEAPON_EFFECT.apply(bullet.effect, bullet, this, index, session);
                                }
                                break;
                            case 3:
                                if (bot.A > 0 && bot.R == 10 && bot.G == 116 && bot.B == 255) {
                                    collided = true;
                                    shield = true;
                                    bullet.z--;
                                    if (bullet.damageDone == null) {
                                        bullet.damageDone = SpriteUpdate.newPooled();
                                        bullet.hit = this;
                                    }
                                    if (bot.A >= bullet.kineticEnergy) {
                                        bot.A -= (byte)bullet.kineticEnergy;
                                        bullet.damageDone.add(x + y * Width, false, true,
                                            (byte)bullet.kineticEnergy);
                                        bullet.kineticEnergy = 0;
                                        botD[x + y * Width] = bot;
                                    }
                                    else if (bullet.kineticEnergy > 0) {
                                        bullet.damageDone.add(x + y * Width, false, true, bot.A);
                                        bullet.kineticEnergy -= bot.A;
                                        bot.A = 0;
                                        botD[x + y * Width] = bot;
                                    }
                                    dataChangedB = true;
                                    if (bullet.effect != 0uL)
                                        WEAPON_EFFECT.apply(bullet.effect, bullet, this, index, session);
                                }
                                else if (bot.A > 0 && bot.R == armorT1Color.R &&
                                         bot.G == armorT1Color.G && bot.B == armorT1Color.B) {
                                    collided = true;
                                    armored = true;
                                    bullet.z--;
                                    if (bullet.damageDone == null) {
                                        bullet.damageDone = SpriteUpdate.newPooled();
                                        bullet.hit = this;
                                    }
                                    // Example: energy 50 into first-tier armour with top alpha 10:
                                    // the top absorbs 10, leaving 40, and the bottom then loses 40
                                    // / 4 = 10 when it has at least that much.
                                    if (top.A >= bullet.kineticEnergy) {
                                        top.A -= (byte)bullet.kineticEnergy;
                                        bullet.damageDone.add(x + y * Width, true, true,
                                            (byte)bullet.kineticEnergy);
                                        bullet.kineticEnergy = 0;
                                        topD[x + y * Width] = top;
                                        dataChangedT = true;
                                    }
                                    else if (bullet.kineticEnergy > 0) {
                                        if (top.A > 0) {
                                            bullet.damageDone.add(x + y * Width, true, true, top.A);
                                            bullet.kineticEnergy -= top.A;
                                            top.A = 0;
                                            topD[x + y * Width] = top;
                                            dataChangedT = true;
                                        }
                                        if (bot.A * 4 >= bullet.kineticEnergy) {
                                            bot.A -= (byte)( bullet.kineticEnergy / 4 );
                                            bullet.damageDone.add(x + y * Width, false, true,
                                                (byte)( bullet.kineticEnergy / 4 ));
                                            bullet.kineticEnergy = 0;
                                            botD[x + y * Width] = bot;
                                            dataChangedB = true;
                                        }
                                        else if (bullet.kineticEnergy > 0) {
                                            bullet.damageDone.add(x + y * Width, false, true, bot.A);
                                            bullet.kineticEnergy -= (uint)bot.A * 4;
                                            bot.A = 0;
                                            botD[x + y * Width] = bot;
                                            dataChangedB = true;
                                        }
                                    }
                                    if (bullet.effect != 0uL)
                                        WEAPON_EFFECT.apply(bullet.effect, bullet, this, index, session);
                                }
                                else if (bot.A > 0 && bot.R == armorT2Color.R &&
                                         bot.G == armorT2Color.G && bot.B == armorT2Color.B) {
                                    collided = true;
                                    armored = true;
                                    bullet.z--;
                                    if (bullet.damageDone == null) {
                                        bullet.damageDone = SpriteUpdate.newPooled();
                                        bullet.hit = this;
                                    }
                                    if (top.A >= bullet.kineticEnergy) {
                                        top.A -= (byte)bullet.kineticEnergy;
                                        bullet.damageDone.add(x + y * Width, true, true,
                                            (byte)bullet.kineticEnergy);
                                        bullet.kineticEnergy = 0;
                                        topD[x + y * Width] = top;
                                        dataChangedT = true;
                                    }
                                    else if (bullet.kineticEnergy > 0) {
                                        if (top.A > 0) {
                                            bullet.damageDone.add(x + y * Width, true, true, top.A);
                                            bullet.kineticEnergy -= top.A;
                                            top.A = 0;
                                            topD[x + y * Width] = top;
                                            dataChangedT = true;
                                        }
                                        if (bot.A * 8 >= bullet.kineticEnergy) {
                                            bot.A -= (byte)( bullet.kineticEnergy / 8 );
                                            bullet.damageDone.add(x + y * Width, false, true,
                                                (byte)( bullet.kineticEnergy / 8 ));
                                            bullet.kineticEnergy = 0;
                                            botD[x + y * Width] = bot;
                                            dataChangedB = true;
                                        }
                                        else if (bullet.kineticEnergy > 0) {
                                            bullet.damageDone.add(x + y * Width, false, true, bot.A);
                                            bullet.kineticEnergy -= (uint)bot.A * 8;
                                            bot.A = 0;
                                            botD[x + y * Width] = bot;
                                            dataChangedB = true;
                                        }
                                    }
                                    if (bullet.effect != 0uL)
                                        WEAPON_EFFECT.apply(bullet.effect, bullet, this, index, session);
                                }
                                break;
                            case 2:
                                collided = true;
                                if (bullet.damageDone == null) {
                                    bullet.damageDone = SpriteUpdate.newPooled();
                                    bullet.hit = this;
                                }
                                if (bot.R == 10 && bot.G == 116 && bot.B == 255)
                                    shield = true;
                                else
                                    armored = true;
                                if (top.A >= bullet.kineticEnergy) {
                                    top.A -= (byte)bullet.kineticEnergy;
                                    bullet.damageDone.add(x + y * Width, true, true, (byte)bullet.kineticEnergy);
                                    bullet.kineticEnergy = 0;
                                    topD[x + y * Width] = top;
                                    dataChangedT = true;
                                }
                                else if (bullet.kineticEnergy > 0) {
                                    if (top.A > 0) {
                                        bullet.damageDone.add(x + y * Width, true, true, top.A);
                                        bullet.kineticEnergy -= top.A;
                                        top.A = 0;
                                        topD[x + y * Width] = top;
                                        dataChangedT = true;
                                    }
                                    if (bot.A * 4 >= bullet.kineticEnergy) {
                                        bot.A -= (byte)( bullet.kineticEnergy / 4 );
                                        bullet.damageDone.add(x + y * Width, false, true,
                                            (byte)( bullet.kineticEnergy / 4 ));
                                        bullet.kineticEnergy = 0;
                                        botD[x + y * Width] = bot;
                                        dataChangedB = true;
                                        // At this level armour lowers z only after the bottom
                                        // pixel takes damage, and shields do not lower it.
                                        if (armored)
                                            bullet.z--;
                                    }
                                    else if (bullet.kineticEnergy > 0) {
                                        bullet.damageDone.add(x + y * Width, false, true, bot.A);
                                        bullet.kineticEnergy -= (uint)bot.A * 4;
                                        bot.A = 0;
                                        botD[x + y * Width] = bot;
                                        dataChangedB = true;
                                        if (armored)
                                            bullet.z--;
                                    }
                                }
                                if (bullet.effect != 0uL)
                                    WEAPON_EFFECT.apply(bullet.effect, bullet, this, index, session);
                                break;
                            case 1:
                                if (bot.A > 0) {
                                    collided = true;
                                    if (bullet.damageDone == null) {
                                        bullet.damageDone = SpriteUpdate.newPooled();
                                        bullet.hit = this;
                                    }
                                    if (bot.R == 10 && bot.G == 116 && bot.B == 255)
                                        shield = true;
                                    else
                                        armored = true;
                                    if (bot.A * 4 >= bullet.kineticEnergy) {
                                        bot.A -= (byte)( bullet.kineticEnergy / 4 );
                                        bullet.damageDone.add(x + y * Width, false, true,
                                            (byte)( bullet.kineticEnergy / 4 ));
                                        bullet.kineticEnergy = 0;
                                        botD[x + y * Width] = bot;
                                        dataChangedB = true;
                                    }
                                    else if (bullet.kineticEnergy > 0) {
                                        bullet.damageDone.add(x + y * Width, false, true, bot.A);
                                        bullet.kineticEnergy -= (uint)bot.A * 4;
                                        bot.A = 0;
                                        botD[x + y * Width] = bot;
                                        dataChangedB = true;
                                    }
                                    if (bullet.effect != 0uL)
                                        WEAPON_EFFECT.apply(bullet.effect, bullet, this, index, session);
                                }
                                break;
                        }
                    }
                }
            }
            if (collided) {
                if (session.GetType() != typeof(BattleSessionSC))
                    foreach (StatusEffect e in status)
                        e.onDamageTaken(this);
                aggro(bullet.sourceFaction, session);
                spawnIndex = -1;
                if (CONFIG.sound) {
                    if (shield) {
                        if (PLAYER.currentConsole == null && PLAYER.currentShip == this)
                            SCREEN_MANAGER.GameSounds[5].play();
                        else
                            SCREEN_MANAGER.GameSounds[6].playAt(bullet.position);
                    }
                    if (armored) {
                        if (PLAYER.currentConsole == null && PLAYER.currentShip == this)
                            SCREEN_MANAGER.GameSounds[bullet.hitInSound].play();
                        else
                            SCREEN_MANAGER.GameSounds[bullet.hitSound].playAt(bullet.position);
                    }
                }
            }
            if (bullet.kineticEnergy <= 0) {
                if (bullet.damageDone != null) {
                    publisher.publishClient(bullet.damageDone);
                    dataChangedT = true;
                    dataChangedB = true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sweeps a ring-shaped blast. For each radius from rangeClose to rangeFar - 1 it takes
        /// about 2πr samples, interpolates the map's polar table between neighbouring entries, and
        /// turns each value from 0–1 into an offset of ±map.width from the centre in art space.
        /// Example: radius 10 gives 62 samples spaced map.width / 62 apart. Pixels strictly inside
        /// the art take the map's damage at that point. Returns whether anything was damaged.
        /// </summary>
        public bool applyWaveDamage(ProceduralDamageMap map, Vector2 position, BattleSession session, int rangeClose, int rangeFar) {
            Color top, bot;
            bool unistructed = this == PLAYER.currentShip && PLAYER.talents.unibody;
            bool armorStronk = this == PLAYER.currentShip && PLAYER.talents.fortified;
            SpriteUpdate su = null;
            Vector2 local = ToolBox.WorldSpaceToLocal(position, transform);
            // Radius 0 is skipped, and radii stop at the map width.
            rangeClose = Math.Max(rangeClose, 1);
            rangeFar = Math.Min(rangeFar, map.width);
            for (int i = rangeClose; i < rangeFar; i++) {
                int circumfrence = (int)(i * Math.PI * 2);
                float space = (float)map.width / (float)circumfrence;
                for (int j = 0; j < circumfrence; j++) { 
                    float sample = j * space;
                    int floor = (int)Math.Floor(sample);
                    int next = (floor + 1) % map.width;
                    float lerpAmount = sample - floor;
                    Vector2 lerpVal = map.polarMap[i][floor] * (1 - lerpAmount) + map.polarMap[i][next] * lerpAmount;
                    Vector2 locShift = ((lerpVal * 2) - Vector2.One) * map.width;
                    Vector2 actual = local + locShift;
                    int dmg = (int)map.getDamage((int)(lerpVal.X * map.width), (int)(lerpVal.Y * map.width));
                    if (dmg > 0 && actual.X > 0 && actual.X < Width && actual.Y > 0 && actual.Y < Height) {
                        int aactual = (int)(actual.X) + ((int)(actual.Y) * Width);
                        top = topD[aactual];
                        bot = botD[aactual];
                        if (top.A + bot.A > 0) {
                            if (su == null)
                                su = SpriteUpdate.newPooled();
                            DAMAGE.compute(ref topD, ref botD, aactual, dmg, tempArmorHardness, tempShieldHardness, tempHardness, su, unistructed, armorStronk, DamageImpactedMaterialType.hull, 1f, 1f, false, 0f);
                        }
                    }
                }
            }

            // Both layers are marked dirty even when nothing was hit.
            dataChangedT = true;
            dataChangedB = true;
            if (su != null) {
                publisher.publishClient(su);
                if (session.GetType() != typeof(BattleSessionSC)) {
                    foreach (StatusEffect e in status) {
                        e.onDamageTaken(this);
                    }
                }
            }
            return su != null;
        }

        /// <summary>
        /// Bottom-layer colour under a world point, or black outside the art.
        /// </summary>
        public Color botHitColor(Vector2 hitSpot) {
            Vector2 local = Vector2.Transform(hitSpot, inverseTransform);
            int x = (int)Math.Round(local.X);
            int y = (int)Math.Round(local.Y);
            if (0 <= x && x < Width && 0 <= y && y < Height)
                return botD[x + y * Width];
            return Color.Black;
        }

        /// <summary>
        /// Stamps a damage map centred at a world spot and turned by mapRotation into the layers,
        /// with the material picked from the pixel under the spot; yeildMultiplier and handling are
        /// not read here. Publishes and notifies effects only when something was hit, which is also
        /// what it returns.
        /// </summary>
        public virtual bool applyDamageMap(ProceduralDamageMap map, Vector2 spot, float mapRotation,
            float yeildMultiplier, float handling, BattleSession session) {
            int width = map.width;
            Matrix transform = Matrix.CreateTranslation(new Vector3(-( width / 2 ), -( width / 2 ), 0)) *
                               Matrix.CreateRotationZ(mapRotation) *
                               Matrix.CreateTranslation(new Vector3(spot, 0f)) *
                               inverseTransform;
            Vector2 deltaX = Vector2.TransformNormal(Vector2.UnitX, transform);
            Vector2 deltaY = Vector2.TransformNormal(Vector2.UnitY, transform);
            Vector2 impactPos = Vector2.Transform(Vector2.Zero, transform);
            SpriteUpdate su = null;
            int x;
            int y;
            Color top, bot;
            Color intinBot = botHitColor(spot);
            DamageImpactedMaterialType dMat = DamageImpactedMaterialType.hull;
            if (intinBot.R == 10 && intinBot.G == 116 && intinBot.B == 255)
                dMat = DamageImpactedMaterialType.shield;
            else if (intinBot.R == 51 && intinBot.G == 51 && intinBot.B == 51)
                dMat = DamageImpactedMaterialType.armor1;
            else if (intinBot.R == 52 && intinBot.G == 52 && intinBot.B == 52)
                dMat = DamageImpactedMaterialType.armor2;
            bool unistructed = this == PLAYER.currentShip && PLAYER.talents.unibody;
            bool armorStronk = this == PLAYER.currentShip && PLAYER.talents.fortified;
            for (int j = 0; j < width; j++) {
                Vector2 pierceStart = impactPos;
                for (int i = 0; i < width; i++) {
                    int dmg = (int)map.getDamage(i, j);
                    if (dmg > 0) {
                        x = (int)Math.Round(pierceStart.X);
                        y = (int)Math.Round(pierceStart.Y);
                        if (0 <= x && x < Width && 0 <= y && y < Height) {
                            int index = x + y * Width;
                            top = topD[index];
                            bot = botD[index];
                            if (top.A + bot.A > 0) {
                                if (su == null)
                                    su = SpriteUpdate.newPooled();
                                DAMAGE.compute(ref topD, ref botD, index, dmg, tempArmorHardness, tempShieldHardness,
                                    tempHardness, su, unistructed, armorStronk, dMat, 1f, 1f, false, 0f);
                            }
                        }
                    }
                    pierceStart += deltaX;
                }
                impactPos += deltaY;
            }
            dataChangedT = true;
            dataChangedB = true;
            if (su != null) {
                publisher.publishClient(su);
                if (session.GetType() != typeof(BattleSessionSC))
                    foreach (StatusEffect e in status)
                        e.onDamageTaken(this);
            }
            return su != null;
        }

        /// <summary>
        /// Local bullet hit: sweeps the path like explosiveCollisionNet. At the first solid pixel,
        /// status effects may absorb the hit (returning true with no damage), then the firer's
        /// effects are told, then the damage map is stamped along the bullet's angle. Hull damage
        /// summed from DAMAGE.compute goes to the interior's structureDamage queue.
        /// </summary>
        protected virtual bool explosiveCollision(Bullet bullet, out Vector2 collideSpot, BattleSession session) {
            bool collided = false;
            bool shield = false;
            bool armored = false;
            int index = 0;
            collideSpot = bullet.lastPos;
            bool unistructed = this == PLAYER.currentShip && PLAYER.talents.unibody;
            bool armorStronk = this == PLAYER.currentShip && PLAYER.talents.fortified;
            Matrix bulletTransform;
            Vector2 local;
            Vector2 direction = bullet.position - bullet.lastPos;
            Vector2 direction1 = Vector2.Normalize(direction);
            Vector2 currentHop = bullet.lastPos;
            // One-unit hops and then the end point, stopping at the first hit.
            int steps = (int)direction.Length();
            int w = 0;
            while (steps >= 0 && !collided) {
                if (steps == 0)
                    currentHop = bullet.position;
                else
                    currentHop += direction1;
                steps--;
                bulletTransform = bullet.getTransform(currentHop) * inverseTransform;
                local = Vector2.Transform(bullet.artOrigin, bulletTransform);
                int x = (int)Math.Round(local.X);
                int y = (int)Math.Round(local.Y);
                if (0 <= x && x < Width && 0 <= y && y < Height) {
                    index = x + y * Width;
                    Color top = topD[index];
                    Color bot = botD[index];
                    if (top.A > 0 || bot.A > 0) {
                        bullet.position = currentHop;
                        collideSpot = currentHop;
                        if (session.GetType() != typeof(BattleSessionSC)) {
                            foreach (StatusEffect e in status) {
                                if (e.onHitByBullet(this, bullet, session))
                                    return true;
                            }
                            Ship trueFirer;
                            if (bullet.sourceID != 0 && session.allShips.TryGetValue(bullet.sourceID, out trueFirer)) {
                                foreach (StatusEffect e in trueFirer.status) {
                                    e.onBulletLanded(trueFirer, this, bullet, session);
                                }
                            }
                        }
                        collided = true;
                        if (bot.R == 10 && bot.G == 116 && bot.B == 255)
                            shield = true;
                        else
                            armored = true;
                        if (bullet.collisionMap != -1) {
                            DamageImpactedMaterialType dMat = DamageImpactedMaterialType.hull;
                            if (bot.R == 10 && bot.G == 116 && bot.B == 255)
                                dMat = DamageImpactedMaterialType.shield;
                            else if (bot.R == 51 && bot.G == 51 && bot.B == 51)
                                dMat = DamageImpactedMaterialType.armor1;
                            else if (bot.R == 52 && bot.G == 52 && bot.B == 52)
                                dMat = DamageImpactedMaterialType.armor2;
                            ProceduralDamageMap map = BULLETBAG.damageMaps[bullet.collisionMap];
                            w = map.width;
                            bulletTransform =
                                Matrix.CreateTranslation(new Vector3(-( w / 2 ), -( w / 2 ), 0)) *
                                Matrix.CreateRotationZ(bullet.rotationAngle) *
                                Matrix.CreateTranslation(new Vector3(bullet.position, 0)) * inverseTransform;
                            Vector2 deltaX = Vector2.TransformNormal(Vector2.UnitX, bulletTransform);
                            Vector2 deltaY = Vector2.TransformNormal(Vector2.UnitY, bulletTransform);
                            Vector2 impactPos = Vector2.Transform(Vector2.Zero, bulletTransform);
                            SpriteUpdate su = SpriteUpdate.newPooled();
                            int hpDam = 0;
                            for (int j = 0; j < w; j++) {
                                Vector2 pierceStart = impactPos;
                                for (int i = 0; i < w; i++) {
                                    int dmg = (int)( bullet.damageMod * ( map.getDamage(i, j) ) );
                                    if (dmg > 0) {
                                        x = (int)Math.Round(pierceStart.X);
                                        y = (int)Math.Round(pierceStart.Y);
                                        if (0 <= x && x < Width && 0 <= y && y < Height) {
                                            int aIndex = x + y * Width;
                                            top = topD[aIndex];
                                            bot = botD[aIndex];
                                            if (top.A + bot.A > 0)
                                                hpDam += DAMAGE.compute(ref topD, ref botD, aIndex, dmg,
                                                    tempArmorHardness, tempShieldHardness, tempHardness, su,
                                                    unistructed, armorStronk, dMat, bullet.armorDamageMulti,
                                                    bullet.shieldDamageMulti, integrity > 0, bullet.explosivePercent);
                                        }
                                    }
                                    pierceStart += deltaX;
                                }
                                impactPos += deltaY;
                            }
                            dataChangedT = true;
                            dataChangedB = true;
                            if (cosm != null && hpDam > 0)
                                cosm.structureDamage.Enqueue(hpDam);
                            publisher.publishClient(su);
                        }
                    }
                }
            }
            if (collided) {
                if (session.GetType() != typeof(BattleSessionSC))
                    foreach (StatusEffect e in status)
                        e.onDamageTaken(this);
                aggro(bullet.sourceFaction, session);
                if (bullet.effect != 0uL)
                    WEAPON_EFFECT.apply(bullet.effect, bullet, this, index, session);
                spawnIndex = -1;
                if (CONFIG.sound) {
                    if (shield) {
                        if (PLAYER.currentConsole == null && PLAYER.currentShip == this)
                            SCREEN_MANAGER.GameSounds[5].play();
                        else
                            SCREEN_MANAGER.GameSounds[6].playAt(bullet.position);
                    }
                    if (armored) {
                        if (PLAYER.currentConsole == null && PLAYER.currentShip == this)
                            SCREEN_MANAGER.GameSounds[bullet.hitInSound].play();
                        else
                            SCREEN_MANAGER.GameSounds[bullet.hitSound].playAt(bullet.position);
                    }
                }
                if (PLAYER.currentShip == this)
                    PLAYER.shake += w;
            }
            return collided;
        }

        /// <summary>
        /// Missile hit: the same sweep, but damage comes from the missile's collision bytes, 2 ×
        /// byte × tempMissileHard per cell (byte 40 at hardness 0.7 gives 56), read row by row over
        /// a square of collisionWidth; collisionHeight only centres it. Adds an explosion animation
        /// when rendering.
        /// </summary>
        public virtual bool missileCollision(Missile bullet, BattleSession session) {
            bool collided = false;
            int index = 0;
            Matrix bulletTransform;
            Vector2 local;
            Vector2 direction = bullet.position - bullet.lastPos;
            Vector2 direction1 = Vector2.Normalize(direction);
            Vector2 currentHop = bullet.lastPos;
            int steps = (int)direction.Length();
            while (steps >= 0 && !collided) {
                if (steps == 0)
                    currentHop = bullet.position;
                else
                    currentHop += direction1;
                steps--;
                bulletTransform = bullet.getTransform(currentHop) * inverseTransform;
                local = Vector2.Transform(bullet.artOrigin, bulletTransform);
                bool unistructed = this == PLAYER.currentShip && PLAYER.talents.unibody;
                bool armorStronk = this == PLAYER.currentShip && PLAYER.talents.fortified;
                int x = (int)Math.Round(local.X);
                int y = (int)Math.Round(local.Y);
                if (0 <= x && x < Width && 0 <= y && y < Height) {
                    index = x + y * Width;
                    Color top = topD[index];
                    Color bot = botD[index];
                    if (top.A > 0 || bot.A > 0) {
                        bullet.position = currentHop;
                        if (session.GetType() != typeof(BattleSessionSC)) {
                            foreach (StatusEffect e in status) {
                                if (e.onHitByMissile(this, bullet, session))
                                    return true;
                            }
                            Ship trueFirer;
                            if (bullet.sourceID != 0 && session.allShips.TryGetValue(bullet.sourceID, out trueFirer)) {
                                foreach (StatusEffect e in trueFirer.status) {
                                    e.onMissileLanded(trueFirer, this, bullet, session);
                                }
                            }
                        }
                        collided = true;
                        if (bullet.collisionData != null) {
                            DamageImpactedMaterialType dMat = DamageImpactedMaterialType.hull;
                            if (bot.R == 10 && bot.G == 116 && bot.B == 255)
                                dMat = DamageImpactedMaterialType.shield;
                            else if (bot.R == 51 && bot.G == 51 && bot.B == 51)
                                dMat = DamageImpactedMaterialType.armor1;
                            else if (bot.R == 52 && bot.G == 52 && bot.B == 52)
                                dMat = DamageImpactedMaterialType.armor2;
                            byte[] cData = bullet.collisionData;
                            int cWidth = bullet.collisionWidth;
                            bulletTransform =
                                Matrix.CreateTranslation(new Vector3(-( bullet.collisionWidth / 2 ),
                                    -( bullet.collisionHeight / 2 ), 0)) *
                                Matrix.CreateRotationZ(bullet.rotationAngle) *
                                Matrix.CreateTranslation(new Vector3(bullet.position, 0)) * inverseTransform;
                            Vector2 deltaX = Vector2.TransformNormal(Vector2.UnitX, bulletTransform);
                            Vector2 deltaY = Vector2.TransformNormal(Vector2.UnitY, bulletTransform);
                            Vector2 impactPos = Vector2.Transform(Vector2.Zero, bulletTransform);
                            SpriteUpdate su = SpriteUpdate.newPooled();
                            int hpDmg = 0;
                            int pIndex = 0;
                            for (int j = 0; j < cWidth; j++) {
                                Vector2 pierceStart = impactPos;
                                for (int i = 0; i < cWidth; i++) {
                                    int dmg = (int)( 2 * cData[pIndex] * tempMissileHard );
                                    if (dmg > 0) {
                                        x = (int)Math.Round(pierceStart.X);
                                        y = (int)Math.Round(pierceStart.Y);
                                        if (0 <= x && x < Width && 0 <= y && y < Height) {
                                            int aIndex = x + y * Width;
                                            top = topD[aIndex];
                                            bot = botD[aIndex];
                                            if (top.A + bot.A > 0)
                                                hpDmg += DAMAGE.compute(ref topD, ref botD, aIndex, dmg,
                                                    tempArmorHardness, tempShieldHardness, tempHardness, su,
                                                    unistructed, armorStronk, dMat, bullet.armorDamageMulti,
                                                    bullet.shieldDamageMulti, integrity > 0, bullet.explosivePercent);
                                        }
                                    }
                                    pierceStart += deltaX;
                                    pIndex++;
                                }
                                impactPos += deltaY;
                            }
                            dataChangedT = true;
                            dataChangedB = true;
                            publisher.publishClient(su);
                            if (cosm != null && hpDmg > 0)
                                cosm.structureDamage.Enqueue(hpDmg);
                        }
                    }
                }
            }
            if (collided) {
                if (session.GetType() != typeof(BattleSessionSC))
                    foreach (StatusEffect e in status)
                        e.onDamageTaken(this);
                aggro(bullet.sourceFaction, session);
                if (bullet.effect != 0uL)
                    WEAPON_EFFECT.apply(bullet.effect, bullet, this, index, session);
                spawnIndex = -1;
                if (CONFIG.sound) {
                    if (PLAYER.currentConsole == null && PLAYER.currentShip == this)
                        SCREEN_MANAGER.GameSounds[Missile.hitInSound].play();
                    else
                        SCREEN_MANAGER.GameSounds[Missile.hitSound].playAt(bullet.position);
                }
                if (PLAYER.currentShip == this)
                    PLAYER.shake += bullet.collisionWidth;
            }
            if (collided && bullet.explosion != ExplosionType.none && CONFIG.rendering) {
                ExplosionRev3 exp = new ExplosionRev3(bullet.explosion, bullet.position, bullet.velocity / 2f, grid);
                session.animations.Add(exp);
            }
            return collided;
        }

        /// <summary>
        /// Ship-to-ship test that always reports a hit.
        /// </summary>
        public bool doCollision(Ship ship) {
            return true;
        }

        /// <summary>
        /// Sweeps the path like the damaging tests but only plays hit sounds; returns whether a
        /// solid pixel was crossed.
        /// </summary>
        public virtual bool testCollision(Bullet bullet, BattleSession session) {
            bool collided = false;
            bool shield = false;
            bool armored = false;
            Matrix bulletTransform;
            Vector2 direction = bullet.position - bullet.lastPos;
            Vector2 direction1 = Vector2.Normalize(direction);
            Vector2 currentHop = bullet.lastPos;
            int steps = (int)direction.Length();
            while (steps >= 0 && !collided) {
                if (steps == 0)
                    currentHop = bullet.position;
                else
                    currentHop += direction1;
                steps--;
                bulletTransform = bullet.getTransform(currentHop) * inverseTransform;
                Vector2 local = Vector2.Transform(bullet.artOrigin, bulletTransform);
                int x = (int)Math.Round(local.X);
                int y = (int)Math.Round(local.Y);
                if (0 <= x && x < Width && 0 <= y && y < Height) {
                    Color top = topD[x + y * Width];
                    Color bot = botD[x + y * Width];
                    if (top.A > 0 || bot.A > 0) {
                        collided = true;
                        if (bot.R == 10 && bot.G == 116 && bot.B == 255)
                            shield = true;
                        if (bot.R != 10 || bot.G != 116 || bot.B != 255)
                            armored = true;
                    }
                }
            }
            if (collided && CONFIG.sound) {
                if (shield) {
                    if (PLAYER.currentConsole == null && PLAYER.currentShip == this)
                        SCREEN_MANAGER.GameSounds[5].play();
                    else
                        SCREEN_MANAGER.GameSounds[6].playAt(bullet.position);
                }
                if (armored) {
                    if (PLAYER.currentConsole == null && PLAYER.currentShip == this)
                        SCREEN_MANAGER.GameSounds[bullet.hitInSound].play();
                    else
                        SCREEN_MANAGER.GameSounds[bullet.hitSound].playAt(bullet.position);
                }
            }
            return collided;
        }
        #region ChatBubble
        public void AddChatMessage(string message) {
            chatMessages.Enqueue(message);
        }
        /// <summary>
        /// Takes a bubble from CHAT_MANAGER and shows the next line only when no bubble is showing.
        /// </summary>
        protected void UpdateBubble() {
            if (chatMessages.Count > 0 && chatBubble == null) {
                chatBubble = CHAT_MANAGER.GetBubble();
                chatBubble.Set(chatMessages.Dequeue(), this);
            }
        }
        #endregion

        /// <summary>
        /// Stamps an explosion template onto the pixel at msg.location, placed by the template's
        /// origin, taking the template's values from the alpha of both layers down to zero. Cells
        /// off the art are skipped but still advance the template index; negative offsets wrap in
        /// unsigned arithmetic, come back negative when cast to int, and fail the bounds checks.
        /// Sounds, screen shake and an animation in the player's session follow.
        /// </summary>
        public void explode(ExplosionMessage msg) {
            ExplosionTemplate template = BULLETBAG.explosions[msg.type];
            uint i = 0;
            for (uint y = 0; y < template.height; y++) {
                for (uint x = 0; x < template.width; x++) {
                    int exactX = (int)(msg.location % Width + x - template.originX);
                    if (exactX >= 0 && exactX < Width) {
                        int exactY = (int)(msg.location / Width + y - template.originY);
                        if (exactY >= 0 && exactY < Height) {
                            uint position = (uint)(exactY * Width + exactX);
                            if (botD[position].A >= template.map[i])
                                botD[position].A -= template.map[i];
                            else
                                botD[position].A = 0;
                            if (topD[position].A >= template.map[i])
                                topD[position].A -= template.map[i];
                            else
                                topD[position].A = 0;
                        }
                    }
                    i++;
                }
            }
            if (CONFIG.sound) {
                if (PLAYER.currentConsole == null && PLAYER.currentShip != this)
                    SCREEN_MANAGER.GameSounds[8].playAt(position);
                else
                    SCREEN_MANAGER.GameSounds[4].playAt(position);
            }
            if (PLAYER.currentShip == this)
                PLAYER.shake += template.width;
            if (CONFIG.rendering) {
                Matrix transco = Matrix.CreateRotationZ(rotationAngle);
                Vector2 pixelLoc = new Vector2(msg.location % Width, msg.location / Width);
                pixelLoc -= artOrigin;
                pixelLoc = Vector2.Transform(pixelLoc, transco) + position;
                ExplosionRev3 exp = new ExplosionRev3(msg.type, pixelLoc, velocity, grid);
                PLAYER.currentSession.animations.Add(exp);
            }
        }

        /// <summary>
        /// Point test: a 1 by 1 rectangle must meet bBox before the pixel test, and lookHere gets
        /// the art coordinates only when it does.
        /// </summary>
        public bool testCollision(Vector2 where, ref Vector2 lookHere, BattleSession session) {
            Rectangle rec = new Rectangle((int)where.X, (int)where.Y, 1, 1);
            if (rec.Intersects(bBox)) {
                bool collided = false;
                lookHere = Vector2.Transform(where, inverseTransform);
                int x = (int)Math.Round(lookHere.X);
                int y = (int)Math.Round(lookHere.Y);
                if (0 <= x && x < Width && 0 <= y && y < Height) {
                    Color top = topD[x + y * Width];
                    Color bot = botD[x + y * Width];
                    if (top.A > 0 || bot.A > 0)
                        collided = true;
                }
                return collided;
            }
            return false;
        }

        /// <summary>
        /// Same test without the art coordinates.
        /// </summary>
        public bool testCollision(Vector2 where, BattleSession session) {
            Rectangle rec = new Rectangle((int)where.X, (int)where.Y, 1, 1);
            if (rec.Intersects(bBox)) {
                bool collided = false;
                Vector2 lookHere = Vector2.Transform(where, inverseTransform);
                int x = (int)Math.Round(lookHere.X);
                int y = (int)Math.Round(lookHere.Y);
                if (0 <= x && x < Width && 0 <= y && y < Height) {
                    Color top = topD[x + y * Width];
                    Color bot = botD[x + y * Width];
                    if (top.A > 0 || bot.A > 0)
                        collided = true;
                }
                return collided;
            }
            return false;
        }

        /// <summary>
        /// Same test, giving the pixel index, or -1 on a miss.
        /// </summary>
        public bool testCollision(Vector2 where, out int index, BattleSession session) {
            index = -1;
            Rectangle rec = new Rectangle((int)where.X, (int)where.Y, 1, 1);
            if (rec.Intersects(bBox)) {
                Vector2 lookHere = Vector2.Transform(where, inverseTransform);
                int x = (int)Math.Round(lookHere.X);
                int y = (int)Math.Round(lookHere.Y);
                if (0 <= x && x < Width && 0 <= y && y < Height) {
                    int aIndex = x + y * Width;
                    Color top = topD[aIndex];
                    Color bot = botD[aIndex];
                    if (top.A > 0 || bot.A > 0) {
                        index = aIndex;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
