/*
 * Simulates one crew member inside a ship interior (`currentCosm`): health, armor shields and
 * oxygen, a bag of item slots plus utility, armor and vanity slots, an AI state machine,
 * pathfinding, saving and loading, and sprite drawing. Each tick, `update` first resolves a
 * pending death, then runs `think` (AI crew only) and `animate`, which carries out the current
 * `state` and walks the `path` through `goTo`. It then updates items, charges shields and
 * refreshes the sprite frames in `updateArt`. Paths come from `plotPath`/`plotTilePath` as
 * destination-first lists of node indices; `goTo` uses them up from the end, with `ETA` counting
 * waypoints, and `goalCompleted` takes the next goal from `plan`. `writeData` always writes the
 * fifth save format, and the reading constructor picks a `readData` method by the leading version
 * number and then runs `setPersonality`.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using CoOpSpRpG.Ai.Combat;


namespace CoOpSpRpG
{
    public class Crew : ShipActor
    {
        /// <summary>
        /// Static and shared by every crew. `HpOffset`, `BarOffset` and the other offset vectors
        /// below read it once, when the type initializes, so later changes to it do not move them.
        /// </summary>
        public static int BarVerticalOff = 19;
        /// <summary>
        /// Full pixel height of the health and oxygen fills. `drawBars` scales each fill against it
        /// and anchors the fill at the bottom.
        /// </summary>
        public static int BarHeight = 36;
        /// <summary>
        /// Source rectangles reused by every draw. `drawBars` rewrites their `Height` and `Y`
        /// before each use, so nothing in them carries over between frames.
        /// </summary>
        private Rectangle crewHpScaler;
        private Rectangle shieldChargeScaler;
        private Rectangle crewOxygenScaler;
        /// <summary>
        /// Static, yet `drawBars` rewrites its `Y` for every crew it draws, so the value is only
        /// meaningful during that draw.
        /// </summary>
        public static Vector2 HpOffset = new Vector2(BarVerticalOff, BarVerticalOff);
        public static Vector2 BarOffset = new Vector2(BarVerticalOff, BarVerticalOff);
        public static Vector2 BarRightOffset = new Vector2(-10, BarVerticalOff);
        public static Vector2 ShieldOffset = new Vector2(20, -14);
        public static Vector2 ShieldChargeOffset = new Vector2(15, 18);
        public static Vector2 oxyChargeOffset = new Vector2(-10, 19);
        /// <summary>
        /// Like `HpOffset`, its `Y` is rewritten during each oxygen bar draw.
        /// </summary>
        public static Vector2 oxyBarOffset = new Vector2(-10, 19);
        /// <summary>
        /// Seconds gathered toward the next shield point. It is saved and loaded, and it also sets
        /// the alpha of the charging shield pip in `drawBars`.
        /// </summary>
        private float shieldTimer = 0;

        /// <summary>
        /// Idle seconds. `chooseIdleTask` starts a wander once this passes 3, and `goalCompleted`
        /// and `goalFailed` reset it to 0.
        /// </summary>
        public float boredom = 0;
        /// <summary>
        /// Only ever grows, in `updateExternalDraw`. It drives the fade-in of the neutral name
        /// label and the fill of the neutral bar.
        /// </summary>
        private float externalTimer = 0;

        /// <summary>
        /// `ConcurrentQueue` allows enqueueing and dequeueing from different threads without extra
        /// locking.
        /// </summary>
        public ConcurrentQueue<CrewInteriorAlert> interiorAlerts = new ConcurrentQueue<CrewInteriorAlert>();

        /// <summary>
        /// Drives the aim lerps in `updateArt` and the gun's speed penalty in `speed`. `animate`
        /// clears it every frame for AI crew and sets it again only while attacking.
        /// </summary>
        public bool bodyPointing = false;

        /// <summary>
        /// Saved and loaded with the crew. The default constructor sets it to true.
        /// </summary>
        public bool factionless = false;

        public CrewAnimType animationOverride = CrewAnimType.none;

        /// <summary>
        /// `id` is the key `attack` looks up in `currentCosm.crew`, and it is the first byte of
        /// every save record after the version number.
        /// </summary>
        public byte id, pendingId;
        /// <summary>
        /// The interior this crew is in. Most AI, range and path methods read it directly, so it
        /// must be set before they run.
        /// </summary>
        public MicroCosm currentCosm;
        public Vector2 pendingPosition;
        /// <summary>
        /// Set by the `name` setter. `drawBars` scales it by `CONFIG.uiScale` and subtracts it from
        /// the position to place the name label.
        /// </summary>
        private Vector2 nameOffset;
        /// <summary>
        /// Only read in the non-avatar branch of `drawBars`, where it adds the name label under the
        /// health bar.
        /// </summary>
        public bool drawPlayerName = false;
        /// <summary>
        /// Setting a name also recomputes the label offset when rendering is on. `_kill` compares
        /// the value against rank strings to scale loot and biomass drops.
        /// </summary>
        public string name
        {
            get
            {
                return _name;
            }
            set
            {
                // The label is centered by halving the measured width. The Y offset is fixed at
                // 36.
                if (CONFIG.rendering && value != null && SCREEN_MANAGER.FF12 != null)
                {
                    nameOffset = SCREEN_MANAGER.FF12.MeasureString(value);
                    nameOffset.X -= nameOffset.X / 2;
                    nameOffset.Y = 36;
                }
                _name = value;
            }
        }
        /// <summary>
        /// Public backing field. Writing it directly skips the label offset update done by the
        /// `name` setter.
        /// </summary>
        public string _name;
        /// <summary>
        /// Health as a byte from 0 to 255, where 255 is full; every bar scales against 255.
        /// `applyDamage` kills instead of subtracting when a hit would reach 0, and
        /// `updateExternal` clamps at 0.
        /// </summary>
        public byte health = 255;

        /// <summary>
        /// Saved as a single byte in the fifth format, and only restored from that format.
        /// </summary>
        public AimingBehaviorType aimingBehaviorPreference = AimingBehaviorType.None;

        /// <summary>
        /// Only used outside the interior. `updateExternal` adds it to the position each tick, and
        /// `drawExternal` prints its length as the speed label.
        /// </summary>
        public Vector2 velocity = Vector2.Zero;

        /// <summary>
        /// -1 means no corpse. Once `state` is dead, `draw` uses this index to pick a corpse
        /// texture, but only if it is within `crewCorpses`.
        /// </summary>
        public int corpseID
        {
            get
            {
                return _corpseID;
            }
            set
            {
                _corpseID = value;
                // The corpse origin is the texture center. It is only set when corpse textures are
                // loaded and the id is in range.
                if (SCREEN_MANAGER.crewCorpses != null && _corpseID > -1 && SCREEN_MANAGER.crewCorpses.Length > _corpseID)
                {
                    corpseOrigin = new Vector2(SCREEN_MANAGER.crewCorpses[value].Width / 2f, SCREEN_MANAGER.crewCorpses[value].Height / 2f);
                }
            }
        }

        private int _corpseID = -1;

        /// <summary>
        /// Target position for network smoothing. `interpolate` moves `position` toward it at
        /// walking speed.
        /// </summary>
        public Vector2 interpPosition;
        public bool positionDirty;
        public float repairRange = 110;
        /// <summary>
        /// Starts at 60, so the first `update` increments it past 60 and tests visibility straight
        /// away instead of waiting 61 ticks.
        /// </summary>
        private uint canBeSeentestCounter = 60;
        /// <summary>
        /// Node indices, destination first, without the start node. `goTo` walks toward
        /// `path.Last()` and removes each node it reaches. Null means there is no route.
        /// </summary>
        public List<int> path;
        /// <summary>
        /// The current waypoint while walking, or the aim point while shooting. It is also passed
        /// to `heldSkill.draw`.
        /// </summary>
        public Vector2 target;
        /// <summary>
        /// `Vector2.Zero` marks that no strafe spot is chosen, so `attack` picks a new one on the
        /// next frame with sight.
        /// </summary>
        private Vector2 strafeSpot = Vector2.Zero;
        /// <summary>
        /// Set when an idle crew has plotted a random walk. In idle state `animate` only walks the
        /// path while this is true, at half speed.
        /// </summary>
        public bool wandering = false;
        /// <summary>
        /// Half-width of the idle repair scan in nodes. 6 gives offsets from -6 to 6, a 13 by 13
        /// window.
        /// </summary>
        private const int randomCheckRange = 6;
        /// <summary>
        /// Scan cursor for `chooseIdleTask`. It keeps its place between idle thinks, so the window
        /// is probed one cell per call.
        /// </summary>
        int nextCheckX, nextCheckY;

        /// <summary>
        /// A target of several runtime types: an int node or tile index while walking, or a
        /// `ModTile`, `ConsoleAccess`, `Airlock`, `Console`, `Crew` or `Monster`. Every consumer
        /// checks `GetType()` before casting.
        /// </summary>
        public object goal;
        /// <summary>
        /// One timer shared by several states: the idle target search interval, extinguishing
        /// progress, and the LOS test interval in `attack`. `setGoal` and `think` zero it when a
        /// state begins using it.
        /// </summary>
        private float floatRegister;
        /// <summary>
        /// Time gathered since `goTo` last moved the crew. `goTo` resets it after each move, and
        /// `setGoal` and the homing branch of `chooseIdleTask` clear it as well.
        /// </summary>
        private float walkTimer;
        /// <summary>
        /// Seconds of grace after being outside. `updateExternal` refills it and `update` counts it
        /// down.
        /// </summary>
        public float evaGrace = 0;
        private Vector2 corpseOrigin;
        /// <summary>
        /// The bag. It is created with 16 slots the first time an item needs a home; null means no
        /// bag at all. Save data may give it another size.
        /// </summary>
        public InventoryItem[] inventory;
        /// <summary>
        /// Default bag size, and also the boundary in the slot numbering: `getItem`, `seeItem`,
        /// `getHalfStack`, `getOneOf` and `equip` treat numbers below 16 as bag slots.
        /// </summary>
        private const int invsize = 16;

        /// <summary>
        /// 18 by 18 collision box, recentered on the position every `update`.
        /// </summary>
        public Rectangle bbox = new Rectangle(0, 0, 18, 18);
        public int size { get { return bbox.Width; } }
        /// <summary>
        /// Pixel size of one tile. Positions are divided by it to get tile cells, and tile cells
        /// are multiplied by it to get pixels.
        /// </summary>
        const int tileSize = 16;

        /// <summary>
        /// Index of the held item inside the bag, or -1 when nothing is held. The held item lives
        /// in the bag, not in a separate field.
        /// </summary>
        public int heldSlot;
        public InventoryItem heldItem
        {
            get
            {
                // Returns null for a negative or out-of-range index. Bag contents, not a separate
                // field, are the held item.
                if (heldSlot > -1 && inventory != null && heldSlot < inventory.Length)
                {
                    return inventory[heldSlot];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // A value without a known skill is not stored and leaves nothing held. An item
                // already in the bag is selected in place. Otherwise it goes into the first empty
                // slot, and if the bag is full nothing is held.
                heldSkill = null;
                if (value != null && SKILLBAG.skills.ContainsKey(value.skillID))
                {
                    if (inventory != null)
                    {
                        for (int i = 0; i < inventory.Length; i++)
                        {
                            if (inventory[i] == value)
                            {
                                heldSlot = i;
                                heldSkill = SKILLBAG.skills[value.skillID];
                                return;
                            }
                        }

                        for (int i = 0; i < inventory.Length; i++)
                        {
                            if (inventory[i] == null)
                            {
                                inventory[i] = value;
                                heldSlot = i;
                                heldSkill = SKILLBAG.skills[value.skillID];
                                return;
                            }
                        }
                    }
                    else
                    {
                        // With no bag yet, a fresh 16-slot bag is made, the item goes into slot 0,
                        // and that slot becomes the held one.
                        inventory = new InventoryItem[invsize];
                        inventory[0] = value;
                        heldSlot = 0;
                        heldSkill = SKILLBAG.skills[value.skillID];
                    }
                }
                else
                {
                    heldSlot = -1;
                }
            }
        }

        

        /// <summary>
        /// Kept apart from the bag. `countItemOfType` and `containsItemOfType` add it to their
        /// totals, and `writeData` saves it on its own.
        /// </summary>
        public InventoryItem heldUtility;
        private CrewArmor _heldArmor;
        /// <summary>
        /// Armor affects walking speed, damage reduction, shield charging, oxygen use outside and
        /// the bars drawn. Setting it reapplies the whole look.
        /// </summary>
        public CrewArmor heldArmor
        {
            get
            {
                return _heldArmor;
            }
            set
            {
                // Equipment is reapplied in a fixed order: base look, then shirt, then armor.
                // Armor pieces override the shirt wherever both define a part.
                _heldArmor = value;
                applyBase();
                applyVanity();
                applyArmor();
            }
        }
        /// <summary>
        /// Backing field for the shirt. `applyVanity` reads it directly, so assigning it without
        /// the property would leave the look unchanged.
        /// </summary>
        private Shirt _vanityItem;
        public Shirt vanityItem
        {
            get
            {
                return _vanityItem;
            }
            set
            {
                _vanityItem = value;
                applyBase();
                applyVanity();
                applyArmor();
            }
        }
        /// <summary>
        /// Skill of the held item, looked up in `SKILLBAG` by `skillID`. The AI compares its
        /// runtime type to `RepairLathe` or `HitScanShoot` to decide whether it can repair or
        /// shoot.
        /// </summary>
        public Skill heldSkill;
        /// <summary>
        /// Sprite rotation in radians, with zero pointing up. Every place that sets it from a
        /// direction adds PI/2 to the `Atan2` result.
        /// </summary>
        public float rotation = 0;

        /// <summary>
        /// Number of waypoints left on `path`. Each path assignment sets it to `path.Count`, and
        /// `goTo` completes the goal once a waypoint is reached while it is 1.
        /// </summary>
        public int ETA = 0;
        public int cosmFlag;

        //ort of a pool for stun locks and invincable frames during damage
        public uint shieldPoints = 0;
        /// <summary>
        /// Whether this crew is in the cosm being viewed. It is refreshed every 61 updates and
        /// decides whether `update` calls `updateArt`.
        /// </summary>
        private bool canBeSeen;
        /// <summary>
        /// Position at the end of the last `updateArt`. The difference from the current position
        /// gives the step length and direction.
        /// </summary>
        public Vector2 lastPos;

        private float _speed;
        /// <summary>
        /// Effective walking speed in pixels per second: the stored base times the armor
        /// multiplier, times the gun multiplier only while aiming. For example, base 175 with an
        /// armor multiplier of 0.8 and a gun multiplier of 0.5 while pointing gives 70.
        /// </summary>
        public float speed
        {
            get
            {
                float tru_speed = _speed;
                if (heldArmor != null && heldArmor.type == InventoryItemType.armor)
                {
                    CrewArmor armor = heldArmor;
                    tru_speed *= armor.moveSpeedMultiplier;
                }
                if (bodyPointing && heldItem != null && heldItem.type == InventoryItemType.gun)
                {
                    Gun gun = heldItem as Gun;
                    tru_speed *= gun.moveSpeedMultiplier;
                }
                return tru_speed;
            }
            set
            {
                _speed = value;
            }
        }

        /// <summary>
        /// Uses one quality for both gun and armor, so a value of 0 or less forces a pistol and
        /// gives no armor.
        /// </summary>
        public void outfit(float quality)
        {
            outfit(quality, quality);
        }
        /// <summary>
        /// Does nothing for dead crew. The new gun is assigned through `heldItem`, so it lands in
        /// the first empty bag slot and becomes held if that works. Armor is only given for a
        /// positive armor quality.
        /// </summary>
        public void outfit(float gunQuality, float armorQuality)
        {
            if (state != CrewState.dead)
            {
                // Both flags are taken before clamping, because the clamp raises any value of 0 or
                // less to 10.
                bool forcePistol = gunQuality <= 0;
                bool giveArmor = armorQuality > 0;
                gunQuality = MathHelper.Clamp(gunQuality, 10, 39.9f);
                armorQuality = MathHelper.Clamp(armorQuality, 10, 39.9f);
                if (forcePistol)
                {
                    // A non-positive gun quality still spawns a gun at the clamped quality 10, but
                    // forced to be a pistol.
                    heldItem = new Gun(gunQuality, GunSpawnFlags.force_pistol);
                }
                else
                {
                    heldItem = new Gun(gunQuality, GunSpawnFlags.no_oneshot);
                }
                // Better guns give tighter aim. For example, quality 10 gives 100 px and quality
                // 39.9 gives 40 px. The clamp keeps this above the floor of 30.
                accuracy = Math.Max(30, (int)(120 - 2 * gunQuality));
                if (giveArmor)
                {
                    // Assigning through the property also reapplies the base, shirt and armor
                    // look.
                    heldArmor = new CrewArmor(armorQuality, ArmorSpawnFlags.no_oxygen);
                }
            }
        }

        /// <summary>
        /// Resets the sheets, head column and body origins to the plain look, ready for the shirt
        /// and armor to be layered on. It sets both origins to (41, 41), replacing the (32, 32) set
        /// by the constructors, as soon as any equipment setter runs.
        /// </summary>
        private void applyBase()
        {
            torsoSheet = 20;
            legSheet = 10;
            headSource.X = 0;
            torsoOrigin = new Vector2(41, 41);
            legOrigin = new Vector2(41, 41);
        }
        /// <summary>
        /// Overrides only the parts the shirt defines. A null shirt leaves the base look as it is.
        /// </summary>
        private void applyVanity()
        {
            if (_vanityItem != null)
            {
                if (_vanityItem.hasShirt)
                {
                    torsoSheet = _vanityItem.shirtSheet;
                }
                if (_vanityItem.hasLegs)
                {
                    legSheet = _vanityItem.legSheet;
                }
                if (_vanityItem.hasHelm)
                {
                    // Head sprites sit side by side, 32 px apart. The offset selects a column.
                    headSource.X = 32 * _vanityItem.headOffset;
                }
            }
        }
        /// <summary>
        /// Runs after `applyVanity`, so any torso, leg or head part the armor defines replaces the
        /// shirt's.
        /// </summary>
        private void applyArmor()
        {
            if (_heldArmor != null)
            {
                if (_heldArmor.hasShirt)
                {
                    torsoSheet = _heldArmor.shirtSheet;
                }
                if (_heldArmor.hasLegs)
                {
                    legSheet = _heldArmor.legSheet;
                }
                if (_heldArmor.hasHelm)
                {
                    headSource.X = 32 * _heldArmor.headOffset;
                }
            }
        }

        /// <summary>
        /// Player-controlled crew skip `think`, get null from `plotPath` and `plotPath2`, and are
        /// left out of most AI branches in `animate`.
        /// </summary>
        public bool isPlayer = false;
        /// <summary>
        /// Only checked for teamed crew. A passive teamed crew skips the crew search in
        /// `findTargets` but can still pick a monster.
        /// </summary>
        public bool isPassive = false;
        /// <summary>
        /// Saved and loaded in the extended optional block of the fourth and fifth formats.
        /// </summary>
        public bool holdsCosmOpen = false;
        /// <summary>
        /// Drives `animate`. `readData4` and `readData5` restore only the dead state and reset
        /// every other state to idle.
        /// </summary>
        public CrewState state = CrewState.idle;
        /// <summary>
        /// `goalCompleted` takes the next goal from this queue, and `goalFailed` clears it
        /// completely.
        /// </summary>
        public Queue<object> plan;
        //queue goals actions you need to do in order
        //this will be units being repaired in this case

        public ulong faction;
        public float errorRefresh = 0;
        /// <summary>
        /// Measured in pixels. `outfit` sets it from gun quality, with a floor of 30.
        /// </summary>
        public float accuracy = 90;//in px

        /// <summary>
        /// Set from outside this class. `think` switches to `looking_for_air` while it is set, and
        /// it is cleared once air is reached or while outside.
        /// </summary>
        public bool suffocating = false;
        /// <summary>
        /// Result of the last line-of-sight test in `attack`, reused on the frames between tests.
        /// </summary>
        private bool targetLOS = false;
        public ConsoleThought conThoughts;

        /// <summary>
        /// Null for crew without a team. `findTargets` and `chooseIdleTask` take different branches
        /// depending on it.
        /// </summary>
        public CrewTeam team;

        private Vector2 headOrigin;
        private Vector2 legOrigin, torsoOrigin, weaponOrigin;

        /// <summary>
        /// Extra origin shifts for the head and legs. The head shift is only set for gun arm type
        /// 0, and both are zeroed whenever the torso is not in a gun pose.
        /// </summary>
        private Vector2 headExtraOffset;
        private Vector2 legsExtraOffset;

        /// <summary>
        /// Frames on the sprite sheets, chosen every call to `updateArt` and read by all draw
        /// methods.
        /// </summary>
        private Rectangle legsource;
        private Rectangle torsoSource;
        private Rectangle weaponSource;
        private Rectangle headSource;

        /// <summary>
        /// Indices into `SCREEN_MANAGER.AnimSheets`, set by `applyBase`, `applyVanity` and
        /// `applyArmor`. `torsoSheet` picks the torso sheet in every draw method.
        /// </summary>
        private int legSheet = 10;
        private int torsoSheet = 20;
        /// <summary>
        /// Frame in the forward walk cycle, 0 to 28, or `walkIdleFrame` (64) while standing still.
        /// </summary>
        private int forewardWalkIndex;
        /// <summary>
        /// Frame in the strafe cycle, 0 to 30. It resets to 0 while standing.
        /// </summary>
        private int sideStepIndex;

        /// <summary>
        /// Sheet index for the weapon sprite. Its rows are 100 px per arm type, with row 300 used
        /// for the extinguisher pose.
        /// </summary>
        private int weaponSheet = 23;

        /// <summary>
        /// Pixels walked since the forward or strafe frame last advanced.
        /// </summary>
        public float legStepDist = 0;
        public float strafeStepDist = 0;

        /// <summary>
        /// Computed each `updateArt` from `moveDirection`, `rotation` and the two pointing lerps.
        /// </summary>
        public float legRotation = 0;
        public float torsoRotation = 0;
        public float headRotation = 0;
        /// <summary>
        /// Heading of the last step, from `SCREEN_MANAGER.VectorToAngle`. `updateArt` keeps it
        /// within PI of `rotation` before blending.
        /// </summary>
        public float moveDirection = 0;

        /// <summary>
        /// 0 means facing the walking direction and 1 means facing `rotation`. The weapon sprite is
        /// only drawn at exactly 1, which the clamp in `updateArt` reaches.
        /// </summary>
        public float pointingLerp = 0, legPointLerp = 0;

        /// <summary>
        /// Offsets into the leg sheet: left strafe frames start at 58 and right strafe frames at
        /// 89. `walkIdleFrame` is also used as the 64 px size of the initial source rectangles.
        /// </summary>
        const int walkBackStartOffset = 29, 
            walkLeftStartOffset = 58, walkRightStartOffset = 89, walkIdleFrame = 64, 
            strafeIdleFrame = 0;
        /// <summary>
        /// Frame counts per cycle. `updateArt` wraps the forward and strafe indices at these
        /// values, and the backward strip begins right after the 29 forward frames.
        /// </summary>
        private const int walkForewardFrameCount = 29, walkBackwardFrameCount = 29, StrafeFrameCount = 31;
        private const float stepDist = 10, stepStrafDist = 2;
        /// <summary>
        /// Draw scales for the body layers and the head in `draw`. The external views use their own
        /// smaller fixed scales.
        /// </summary>
        private const float bodyScale = 0.5f, headScale = 0.48f;

        /// <summary>
        /// Offset of the small recharge marker drawn 2 px above the top of a continuous shield bar.
        /// </summary>
        private Vector2 shieldHDoffset = new Vector2(0, 2);

        /// <summary>
        /// Seconds since the last team status report. It resets after passing 0.5.
        /// </summary>
        private float reportTimer;
        // Contructors

        public enum CrewAnimType
        {
            none,
            useTool
        }

        /// <summary>
        /// Builds a fresh crew with base speed 175 and accuracy 90. `faction` stays at its default
        /// 0 here, so `setPersonality` falls back to the general faction defaults unless stats are
        /// set later.
        /// </summary>
        public Crew()
        {
            plan = new Queue<object>();
            speed = 175;
            state = CrewState.idle;
            accuracy = 90;
            torsoSheet = 20;

            legsource = new Rectangle(0, 0, walkIdleFrame, walkIdleFrame);
            torsoSource = new Rectangle(0, 0, walkIdleFrame, walkIdleFrame);
            weaponSource = new Rectangle(0, 0, 82, 100);
            weaponOrigin = new Vector2(41, 50);

            weaponSheet = 23;

            headExtraOffset = Vector2.Zero;
            if (CONFIG.rendering)
            {
                // The head source is a square whose side is the texture height, so it selects one
                // column of a horizontal strip; shirts and armor move its X in 32 px steps.
                // Without rendering, the head rectangles stay at their defaults.
                headSource = new Rectangle(0, 0, SCREEN_MANAGER.GameArt[69].Height, SCREEN_MANAGER.GameArt[69].Height);
                headOrigin = new Vector2(SCREEN_MANAGER.GameArt[69].Height / 2, SCREEN_MANAGER.GameArt[69].Height / 2);
            }
            legOrigin = new Vector2(32, 32);
            torsoOrigin = new Vector2(32, 32);

            // The health fill starts at the full 36 px and the oxygen fill starts empty.
            // `drawBars` recomputes both before drawing.
            crewHpScaler = new Rectangle(0, 0, 9, 36);
            crewOxygenScaler = new Rectangle(0, 0, 9, 0);
            shieldChargeScaler = new Rectangle(0, 0, 2, 2);

            // The gun is equipped first, so it takes slot 0 before the tools fill later slots.
            heldItem = new Gun(10, GunSpawnFlags.no_oneshot);

            factionless = true;
            // Random initial boredom staggers when newly created crew first wander.
            boredom = (float)(RANDOM.NextDouble() * 6);

            // Each tool takes the next free slot after the gun. The grey goo stack would merge
            // into a matching stack if one were already present.
            placeInFirstSlot(new RepairGun());
            placeInFirstSlot(new Extinguisher());
            InventoryItem fire = new InventoryItem(InventoryItemType.grey_goo);
            fire.stackSize = 20;
            placeInFirstSlot(fire);

            // Setting the shirt through the property also applies the base look.
            vanityItem = new Shirt(vanityItemType.crew_shirt);

            setPersonality();//name and aggressivity
        }
        /// <summary>
        /// Rebuilds a crew from a save record. It uses the same rendering setup as the plain
        /// constructor but accuracy 30 and no starting items, then the version number picks the
        /// reader. `setPersonality` runs last, so it sees the loaded faction, name and stats.
        /// </summary>
        public Crew(BinaryReader r)
        {
            plan = new Queue<object>();
            speed = 175;
            state = CrewState.idle;
            accuracy = 30;
            torsoSheet = 20;
            legSheet = 10;

            legsource = new Rectangle(0, 0, walkIdleFrame, walkIdleFrame);
            torsoSource = new Rectangle(0, 0, walkIdleFrame, walkIdleFrame);
            weaponSource = new Rectangle(0, 0, 82, 100);
            weaponOrigin = new Vector2(41, 50);

            weaponSheet = 23;

            headExtraOffset = Vector2.Zero;

            if (CONFIG.rendering)
            {
                headSource = new Rectangle(0, 0, SCREEN_MANAGER.GameArt[69].Height, SCREEN_MANAGER.GameArt[69].Height);
                headOrigin = new Vector2(SCREEN_MANAGER.GameArt[69].Height / 2, SCREEN_MANAGER.GameArt[69].Height / 2);
            }

            legOrigin = new Vector2(32, 32);
            torsoOrigin = new Vector2(32, 32);

            crewHpScaler = new Rectangle(0, 0, 9, 36);
            crewOxygenScaler = new Rectangle(0, 0, 9, 0);
            shieldChargeScaler = new Rectangle(0, 0, 2, 2);

            // Unknown version numbers leave the crew with the defaults set above.
            uint ver = r.ReadUInt32();
            switch ((BinarySaveDataType)ver)
            {
                case BinarySaveDataType.crewdata_first_draft:
                    readData1(r);
                    break;
                case BinarySaveDataType.crewdata_second_draft:
                    readData2(r);
                    break;
                case BinarySaveDataType.crewdata_third_draft:
                    readData3(r);
                    break;
                case BinarySaveDataType.crewdata_fourth_draft:
                    readData4(r);
                    break;
                case BinarySaveDataType.crewdata_fifth_draft:
                    readData5(r);
                    break;
            }

            // Formats before the fifth never set `aggressivity` or `cleverness`, so they are still
            // -1 here and this call assigns faction defaults and, if needed, a random name.
            setPersonality();
        }
        /// <summary>
        /// On a stream that cannot seek, only the negative check applies, and any non-negative
        /// count is accepted.
        /// </summary>
        private static int readInventorySize(BinaryReader r)
        {
            int size = r.ReadInt32();
            // Every slot costs at least one byte (its present flag), so a count larger than the
            // bytes left is rejected before allocating.
            if (size < 0 || (r.BaseStream.CanSeek && size > r.BaseStream.Length - r.BaseStream.Position))
            {
                throw new InvalidDataException();
            }
            return size;
        }
        /// <summary>
        /// First format: the held item is stored as a whole item and no shirt is saved, so the
        /// shirt is chosen from `isPlayer` after everything else is read.
        /// </summary>
        public void readData1(BinaryReader r)
        {
            id = r.ReadByte();
            // Position is read X then Y, the order `writeData` uses.
            position = new Vector2(r.ReadSingle(), r.ReadSingle());
            rotation = r.ReadSingle();
            health = r.ReadByte();

            shieldPoints = r.ReadUInt32();
            shieldTimer = r.ReadSingle();

            faction = r.ReadUInt64();
            factionless = r.ReadBoolean();
            isPlayer = r.ReadBoolean();
            // The local hides the 16-slot constant, so the bag takes whatever size was saved. A
            // count of 0 leaves `inventory` null.
            int invsize = readInventorySize(r);
            if (invsize != 0)
            {
                inventory = new InventoryItem[invsize];
                for (int i = 0; i < invsize; i++)
                {
                    if (r.ReadBoolean())
                    {
                        inventory[i] = ITEMBAG.readItem(r);
                    }
                }
            }

            if (r.ReadBoolean())
            {
                // `readItem` returns a new object, so the `heldItem` setter does not find it in
                // the bag. A known skill puts it into the first empty bag slot, and an item with
                // no known skill is not kept.
                heldItem = ITEMBAG.readItem(r);
            }
            if (r.ReadBoolean())
            {
                heldUtility = ITEMBAG.readItem(r);
            }
            if (r.ReadBoolean())
            {
                // `as CrewArmor` yields null for any other item type, and assigning null through
                // the property leaves no armor and resets the look.
                heldArmor = ITEMBAG.readItem(r) as CrewArmor;
            }
            if (r.ReadBoolean())
            {
                name = r.ReadString();
            }

            if (isPlayer)
            {
                vanityItem = new Shirt(vanityItemType.captain_shirt);
            }
            else
            {
                vanityItem = new Shirt(vanityItemType.crew_shirt);
            }
        }
        /// <summary>
        /// Second format: the same layout as the first, plus an optional saved shirt. When no shirt
        /// is stored, `vanityItem` stays null for crew built by the reading constructor.
        /// </summary>
        public void readData2(BinaryReader r)
        {
            id = r.ReadByte();
            position = new Vector2(r.ReadSingle(), r.ReadSingle());
            rotation = r.ReadSingle();
            health = r.ReadByte();

            shieldPoints = r.ReadUInt32();
            shieldTimer = r.ReadSingle();

            faction = r.ReadUInt64();
            factionless = r.ReadBoolean();
            isPlayer = r.ReadBoolean();
            int invsize = readInventorySize(r);
            if (invsize != 0)
            {
                inventory = new InventoryItem[invsize];
                for (int i = 0; i < invsize; i++)
                {
                    if (r.ReadBoolean())
                    {
                        inventory[i] = ITEMBAG.readItem(r);
                    }
                }
            }

            if (r.ReadBoolean())
            {
                heldItem = ITEMBAG.readItem(r);
            }
            if (r.ReadBoolean())
            {
                heldUtility = ITEMBAG.readItem(r);
            }
            if (r.ReadBoolean())
            {
                heldArmor = ITEMBAG.readItem(r) as CrewArmor;
            }
            if (r.ReadBoolean())
            {
                name = r.ReadString();
            }

            // The shirt is assigned after the armor, but the setter reapplies base, shirt and
            // armor in that order, so armor parts still win.
            if (r.ReadBoolean())
            {
                vanityItem = ITEMBAG.readItem(r) as Shirt;
            }
        }
        //differnt version due to how heldItems use to work
        public void readData3(BinaryReader r)
        {
            // From the third format on, the held item is saved as a bag slot index and restored
            // through `equip`, not as a separate item.
            id = r.ReadByte();
            position = new Vector2(r.ReadSingle(), r.ReadSingle());
            rotation = r.ReadSingle();
            health = r.ReadByte();

            shieldPoints = r.ReadUInt32();
            shieldTimer = r.ReadSingle();

            faction = r.ReadUInt64();
            factionless = r.ReadBoolean();
            isPlayer = r.ReadBoolean();
            int invsize = readInventorySize(r);
            if (invsize != 0)
            {
                inventory = new InventoryItem[invsize];
                for (int i = 0; i < invsize; i++)
                {
                    if (r.ReadBoolean())
                    {
                        inventory[i] = ITEMBAG.readItem(r);
                    }
                }
            }

            int toolSlot = r.ReadInt32();
            // `equip` returns false and changes nothing for indices outside 0 to 15, a missing
            // bag, or an empty slot. A utility, armor or shirt item at that index is moved into
            // its equipment slot instead of being held.
            equip(toolSlot);
            if (r.ReadBoolean())
            {
                heldUtility = ITEMBAG.readItem(r);
            }
            if (r.ReadBoolean())
            {
                heldArmor = ITEMBAG.readItem(r) as CrewArmor;
            }
            if (r.ReadBoolean())
            {
                name = r.ReadString();
            }

            if (r.ReadBoolean())
            {
                vanityItem = ITEMBAG.readItem(r) as Shirt;
            }
        }
        //differnt version due to how heldItems use to work
        public void readData4(BinaryReader r)
        {
            // Fourth format: adds the crew state, the corpse index and an extended optional block
            // after the shirt.
            id = r.ReadByte();
            position = new Vector2(r.ReadSingle(), r.ReadSingle());
            rotation = r.ReadSingle();
            health = r.ReadByte();

            shieldPoints = r.ReadUInt32();
            shieldTimer = r.ReadSingle();

            faction = r.ReadUInt64();
            factionless = r.ReadBoolean();
            isPlayer = r.ReadBoolean();
            int invsize = readInventorySize(r);
            if (invsize != 0)
            {
                inventory = new InventoryItem[invsize];
                for (int i = 0; i < invsize; i++)
                {
                    if (r.ReadBoolean())
                    {
                        inventory[i] = ITEMBAG.readItem(r);
                    }
                }
            }

            int toolSlot = r.ReadInt32();
            equip(toolSlot);
            if (r.ReadBoolean())
            {
                heldUtility = ITEMBAG.readItem(r);
            }
            if (r.ReadBoolean())
            {
                heldArmor = ITEMBAG.readItem(r) as CrewArmor;
            }
            if (r.ReadBoolean())
            {
                name = r.ReadString();
            }

            if (r.ReadBoolean())
            {
                vanityItem = ITEMBAG.readItem(r) as Shirt;
            }
            // The byte is cast straight to `CrewState`; any value other than dead is replaced by
            // idle just below.
            state = (CrewState)r.ReadByte();
            // Only death survives a load. Every other state restarts as idle.
            if (state != CrewState.dead)
            {
                state = CrewState.idle;
            }
            // Assigned through the property, which also computes `corpseOrigin` when corpse
            // textures are loaded and the index is in range.
            corpseID = r.ReadInt32();
            if (r.ReadBoolean())
            {
                holdsCosmOpen = r.ReadBoolean();
                // The second extended flag is read and discarded. The writer always stores false
                // there.
                r.ReadBoolean();
            }
        }
        //the latest version
        //differnt version due to how heldItems use to work
        public void readData5(BinaryReader r)
        {
            // Fifth format, the one `writeData` produces: the fourth format followed by the two
            // personality stats and the aiming preference byte.
            id = r.ReadByte();
            position = new Vector2(r.ReadSingle(), r.ReadSingle());
            rotation = r.ReadSingle();
            health = r.ReadByte();

            shieldPoints = r.ReadUInt32();
            shieldTimer = r.ReadSingle();

            faction = r.ReadUInt64();
            factionless = r.ReadBoolean();
            isPlayer = r.ReadBoolean();
            int invsize = readInventorySize(r);
            if (invsize != 0)
            {
                inventory = new InventoryItem[invsize];
                for (int i = 0; i < invsize; i++)
                {
                    if (r.ReadBoolean())
                    {
                        inventory[i] = ITEMBAG.readItem(r);
                    }
                }
            }

            int toolSlot = r.ReadInt32();
            equip(toolSlot);
            if (r.ReadBoolean())
            {
                heldUtility = ITEMBAG.readItem(r);
            }
            if (r.ReadBoolean())
            {
                heldArmor = ITEMBAG.readItem(r) as CrewArmor;
            }
            if (r.ReadBoolean())
            {
                name = r.ReadString();
            }

            if (r.ReadBoolean())
            {
                vanityItem = ITEMBAG.readItem(r) as Shirt;
            }
            state = (CrewState)r.ReadByte();
            if (state != CrewState.dead)
            {
                state = CrewState.idle;
            }
            corpseID = r.ReadInt32();
            if (r.ReadBoolean())
            {
                holdsCosmOpen = r.ReadBoolean();
                r.ReadBoolean();
            }
            // Stored as saved. Values above 1 are capped, and negative ones replaced, when the
            // reading constructor calls `setPersonality` afterwards.
            aggressivity = r.ReadSingle();
            cleverness = r.ReadSingle();
            aimingBehaviorPreference = (AimingBehaviorType)r.ReadByte();
        }
        public void writeData(BinaryWriter w)
        {
            // Always written as the fifth format. The field order must match `readData5` exactly.
            w.Write((uint)BinarySaveDataType.crewdata_fifth_draft);
            w.Write(id);
            w.Write(position.X);
            w.Write(position.Y);
            w.Write(rotation);
            w.Write(health);

            w.Write(shieldPoints);
            w.Write(shieldTimer);

            w.Write(faction);
            w.Write(factionless);
            w.Write(isPlayer);
            // A null bag is written as count 0, which the readers turn back into a null bag.
            if (inventory == null)
            {
                // The literal 0 is an `int`, so it writes the four bytes that `readInventorySize`
                // reads back with `ReadInt32`.
                w.Write(0);
            }
            else
            {
                w.Write(inventory.Length);
                for (int i = 0; i < inventory.Length; i++)
                {
                    if (inventory[i] != null)
                    {
                        w.Write(true);
                        ITEMBAG.writeItem(inventory[i], w);
                    }
                    else
                    {
                        w.Write(false);
                    }
                }
            }
            // Stores the held slot index, not the item. Readers pass it to `equip`, which ignores
            // out-of-range values.
            w.Write(heldSlot);
            if (heldUtility != null)
            {
                w.Write(true);
                ITEMBAG.writeItem(heldUtility, w);
            }
            else
            {
                w.Write(false);
            }
            if (heldArmor != null)
            {
                w.Write(true);
                ITEMBAG.writeItem(heldArmor, w);
            }
            else
            {
                w.Write(false);
            }
            if (name != null)
            {
                w.Write(true);
                w.Write(name);
            }
            else
            {
                w.Write(false);
            }

            if (vanityItem != null)
            {
                w.Write(true);
                ITEMBAG.writeItem(vanityItem, w);
            }
            else
            {
                w.Write(false);
            }
            // The state is written as one byte. The readers keep only the dead state when loading.
            w.Write((byte)state);
            w.Write(corpseID);
            //extended optional data
            {
                // Extended block: a present flag, `holdsCosmOpen`, and one spare flag.
                w.Write(true);
                w.Write(holdsCosmOpen);
                w.Write(false);
            }
            // Personality values go out exactly as held, including -1 for unset. The reading
            // constructor normalizes them after loading.
            w.Write(aggressivity);
            w.Write(cleverness);
            w.Write((byte)aimingBehaviorPreference);
        }

        /// <summary>
        /// Sets both stats directly, with no capping and no replacement of negative values.
        /// </summary>
        public void setPersonality(float aggressivity, float cleverness)
        {
            this.aggressivity = aggressivity;
            this.cleverness = cleverness;
        }
        /// <summary>
        /// Gives the crew a name if it has none and normalizes its personality. `customFaction`
        /// only matters when the stats are unset. On a dead-ship faction with no custom faction it
        /// stays -1 and reaches the `default` case.
        /// </summary>
        public void setPersonality(int customFaction = -1)
        {
            if (faction != CONFIG.deadShipFaction)
            {
                // Without a custom faction, the crew's own faction picks its AI defaults, except
                // on dead ships.
                if (customFaction == -1)
                {
                    customFaction = (int)faction;
                }
            }
            if (name == null)
            {
                // Picks a random name from the generic list, each entry equally likely.
                name = AGENTBAG.genericCrewNames[RANDOM.Next(AGENTBAG.genericCrewNames.Length)];
            }
            // Saved values above 1 are capped. A negative value marks the stats as unset, and both
            // are then replaced by defaults.
            aggressivity = Math.Min(aggressivity, 1);
            cleverness = Math.Min(cleverness, 1);
            if (aggressivity < 0 || cleverness < 0)
            {
                aggressivity = 0.5f;
                cleverness = 0.5f;
                // Without a loaded world the stats remain 0.5 each and no faction lookup happens.
                if (PLAYER.currentWorld != null)
                {
                    // Faction numbers 3, 4, 5, 7 and 8 each have their own defaults. Every other
                    // value, including -1 and 0, uses the general controller defaults.
                    switch (customFaction)
                    {
                        case 3:
                            SSCFactionRev2.getDefaultAIStats(out aggressivity, out cleverness);
                            break;
                        case 4:
                            PirateFactionRev2.getDefaultAIStats(out aggressivity, out cleverness);
                            break;
                        case 5:
                            FreelancerFactionRev2.getDefaultAIStats(out aggressivity, out cleverness);
                            break;
                        case 7:
                            FactionControllerRev2.getDefaultAIStats(out aggressivity, out cleverness);
                            break;
                        case 8:
                            FriendlyPirateFaction.getDefaultAIStats(out aggressivity, out cleverness);
                            break;
                        default:
                            FactionControllerRev2.getDefaultAIStats(out aggressivity, out cleverness);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// -1 marks the stat as unset, and `setPersonality` replaces it with defaults.
        /// </summary>
        public float aggressivity = -1;
        public float cleverness = -1;
        public float paranoia = -1;
        /// <summary>
        /// Only stores the preference; `writeData` saves it as one byte.
        /// </summary>
        public void setAimingPreference(AimingBehaviorType type)
        {
            aimingBehaviorPreference = type;
        }

        // Action group- think, interoplate, animate and activate

        public void setGoal(ModTile doIt)
        {
            // Every order first drops the current goal and plan through `goalFailed`. The tile is
            // then handled by its condition, checked in this order: burning, damaged, a working
            // console, another working module, and otherwise just walking next to it.
            goalFailed();
            if (state != CrewState.dead)
            {
                state = CrewState.idle;
                // A burning tile within repair range is put out in place. Out of range, only AI
                // crew walk to it. The tile waits in `plan`, so `goalCompleted` on arrival makes
                // it the goal again for `think` to act on.
                if (doIt.burning>0)
                {
                    if (checkRange(doIt))
                    {
                        goal = doIt;
                        floatRegister = 0;
                        state = CrewState.extinguishing;
                    }
                    else if (!isPlayer)
                    {
                        // A tolerance of 3 becomes 5 nodes inside `plotTilePath`. If no path is
                        // found, the crew stays idle with no goal.
                        path = this.plotTilePath(doIt.X, 3);
                        if (path != null)
                        {
                            plan.Clear();
                            plan.Enqueue(doIt);
                            // While moving, `goal` holds the tile's index as an int. The tile
                            // object itself waits in `plan`.
                            goal = doIt.X;
                            ETA = path.Count;
                            state = CrewState.moving;
                        }
                    }
                }
                else if (doIt.repairable &&
                    (doIt.A < 255 || 
                    doIt.owner != null && doIt.owner.hitpoints < doIt.owner.hitpointsMax))
                {
                    // A repairable tile counts as damaged when its `A` is below 255 or its module
                    // is below full hitpoints. Only AI crew act on it, and only once a
                    // `RepairLathe` skill is held after `selectRepairGun`.
                    if (!isPlayer)
                    {
                        selectRepairGun();
                        if (heldSkill != null && heldSkill.GetType() == typeof(RepairLathe))
                        {
                            if (checkRange(doIt))
                            {
                                goal = doIt;
                                floatRegister = 0;
                                state = CrewState.repairing;
                            }
                            else
                            {
                                path = this.plotTilePath(doIt.X, 3);
                                if (path != null)
                                {
                                    plan.Clear();
                                    plan.Enqueue(doIt);
                                    goal = doIt.X;
                                    ETA = path.Count;
                                    state = CrewState.moving;
                                }
                            }
                        }
                    }
                }
                else if (doIt.owner != null && doIt.owner.GetType() == typeof(ConsoleAccess) && doIt.owner.functioning)
                {
                    // With no node, `d` stays at 128, so neither branch below runs and the order
                    // has no effect.
                    ConsoleAccess con = doIt.owner as ConsoleAccess;

                    float d = 128;

                    if (con.node != null)
                    {
                        d = Vector2.Distance(position, currentCosm.walkingLocation(con.node.index));
                    }

                    // Within 128 px, the console is used only while `selfDestructTimer` is below
                    // -1. Otherwise the crew walks to it.
                    if (d < 128)
                    {
                        if (con.console != null)
                        {
                            if (currentCosm.selfDestructTimer < -1)
                            {
                                //control panel
                                con.tryUse(this);
                            }
                        }
                    }
                    else if (con.node != null)
                    {
                        // The node index is used directly with tolerance 1. The console is both
                        // the goal and the queued plan entry, so `think` tries it again on
                        // arrival.
                        path = plotPath(con.node.index, 1);
                        if (path != null)
                        {
                            plan.Clear();
                            plan.Enqueue(con);
                            goal = con;
                            ETA = path.Count;
                            state = CrewState.moving;
                        }
                    }
                }
                else if (doIt.owner != null && doIt.owner.GetType() == typeof(Module) && doIt.owner.functioning)
                {
                    // An airlock is used only when it is in range and docked. Otherwise the order
                    // fails at once, without walking there.
                    Module a = doIt.owner;
                    if (a.type == ModuleType.airlock)
                    {
                        if (checkRange(doIt))
                        {
                            Airlock al = a as Airlock;
                            if (al.spot.docked != null)
                            {
                                al.tryUse(this);
                            }
                            else
                            {
                                goalFailed();
                            }
                        }
                        else
                        {
                            goalFailed();
                        }
                    }
                    else
                    {
                        // For other modules the crew just walks next to the tile, with no
                        // follow-up plan.
                        goal = doIt.X;
                        path = this.plotTilePath(doIt.X, 1);
                        if (path != null)
                        {
                            ETA = path.Count;
                            state = CrewState.moving;
                        }
                    }
                }
                else
                {
                    // For a plain tile, the crew walks to within reach of it. `walkTimer` is
                    // cleared so the first step does not include time left over from earlier.
                    this.goal = doIt.X;
                    this.path = this.plotTilePath(doIt.X, 1);
                    if (path != null)
                    {
                        ETA = path.Count;
                        state = CrewState.moving;
                        walkTimer = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Nothing changes when a `RepairLathe` is already held. The loop keeps going after a
        /// successful equip, so the last repair gun in the bag is the one left held.
        /// </summary>
        private void selectRepairGun()
        {
            // Every repair gun in the bag is equipped in turn until one fails. A crew with no bag
            // goes idle.
            if (heldSkill == null || heldSkill.GetType() != typeof(RepairLathe) )
            {
                if (inventory != null)
                {
                    for (int i = 0; i < inventory.Length; i++)
                    {
                        if (inventory[i] != null)
                        {
                            if (inventory[i].type == InventoryItemType.repair_gun)
                            {
                                if (!equip(i))
                                {
                                    this.state = CrewState.idle;
                                    return;
                                }
                            }
                        }
                    }
                }
                else
                {
                    this.state = CrewState.idle;
                    return;
                }
            }
        }
        /// <summary>
        /// A bag with no guns in it still returns true. The caller then simply finds no
        /// `HitScanShoot` skill held on the next frame.
        /// </summary>
        private bool selectGun()
        {
            // Returns false only when equipping fails or the crew has no bag.
            if (heldSkill == null || heldSkill.GetType() != typeof(HitScanShoot))
            {
                if (inventory != null)
                {
                    for (int i = 0; i < inventory.Length; i++)
                    {
                        if (inventory[i] != null)
                        {
                            if (inventory[i].type == InventoryItemType.gun)
                            {
                                if (!equip(i))
                                {
                                    this.state = CrewState.idle;
                                    return false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    this.state = CrewState.idle;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the airlock when standing on its node. Otherwise the crew walks onto that exact
        /// node (tolerance 0) with the airlock queued in `plan`, so `think` uses it on arrival.
        /// </summary>
        public void useAirlock(Airlock c)
        {
            if (currentCosm.nodeAt(this.position) == c.node)
            {
                c.tryUse(this);
            }
            else
            {
                path = this.plotPath(c.node, 0);
                if (path != null)
                {
                    plan.Clear();
                    plan.Enqueue(c);
                    this.goal = c;

                    ETA = path.Count;
                    state = CrewState.moving;
                }
            }
        }

        /// <summary>
        /// Takes `count` units of a type out of the bag. Equipment slots are never consumed here.
        /// </summary>
        public bool consumeItemByType(InventoryItemType type, int count)
        {
            if (inventory == null)
            {
                return false;
            }
            // The total is checked first, so the method either consumes everything or changes
            // nothing. With a count of zero or less the check is skipped, nothing is removed, and
            // the method still reports success.
            if (count > 0)
            {
                // Only bag slots are counted here, unlike `containsItemOfType`, which also counts
                // equipment.
                uint stacks = 0;
                for (int i = 0; i < inventory.Length; i++)
                {
                    if (inventory[i] != null && inventory[i].type == type)
                    {
                        stacks += inventory[i].stackSize;
                    }
                }
                if (stacks < count)
                {
                    return false;
                }
            }
            int reg = 0;
            // Removes one unit per pass from the first matching stack, emptying that slot when its
            // last unit goes.
            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < inventory.Length; j++)
                {
                    if (inventory[j] != null && inventory[j].type == type)
                    {
                        reg++;
                        if (inventory[j].stackSize > 1)
                        {
                            inventory[j].stackSize--;
                            break;
                        }
                        else
                        {
                            
                            inventory[j] = null;
                            break;
                        }
                    }
                }
            }
            // The player's inventory is saved after every change.
            if (this == PLAYER.avatar)
            {
                CHARACTER_DATA.writeCrew(this);
            }
            return true;
        }
        /// <summary>
        /// Equipment slots are not touched. For example, asking for 30 from stacks of 20 and 15
        /// empties the first stack, takes 10 from the second and returns 30. With no bag it returns
        /// 0 without saving.
        /// </summary>
        public int deleteByType(InventoryItemType type, int quantity)
        {
            int remove = quantity;
            int purge = 0;
            if (inventory == null)
            {
                return purge;
            }
            // Removes up to `quantity` units, emptying whole stacks first, and returns how many
            // were actually removed. That can be fewer than asked.
            for (int j = 0; j < inventory.Length && remove > 0; j++)
            {
                if (inventory[j] != null && inventory[j].type == type)
                {
                    if (inventory[j].stackSize <= remove)
                    {
                        purge += (int)inventory[j].stackSize;
                        remove -= (int)inventory[j].stackSize;
                        inventory[j] = null;
                    }
                    else
                    {
                        inventory[j].stackSize -= (uint)remove;
                        purge += remove;
                        remove = 0;
                    }
                }
            }
            if (this == PLAYER.avatar)
            {
                CHARACTER_DATA.writeCrew(this);
            }
            return purge;
        }

        /// <summary>
        /// With a count of zero or less, any crew that has a bag reports true.
        /// </summary>
        public bool containsItemOfType(InventoryItemType type, int count)
        {
            if (inventory != null)
            {
                if (count >0)
                {
                    uint stacks = 0;
                    for (int i = 0; i < inventory.Length; i++)
                    {
                        if (inventory[i] != null && inventory[i].type == type)
                        {
                            stacks += inventory[i].stackSize;
                        }
                    }
                    // Equipment slots count toward the total as well as the bag. A crew with no
                    // bag array always reports false, even when the count is zero.
                    if (heldUtility != null && heldUtility.type == type)
                    {
                        stacks += heldUtility.stackSize;
                    }
                    if (heldArmor != null && heldArmor.type == type)
                    {
                        stacks += heldArmor.stackSize;
                    }
                    if (vanityItem != null && vanityItem.type == type)
                    {
                        stacks += vanityItem.stackSize;
                    }
                    if (stacks < count)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// True when at least one unit exists in the bag or the equipment slots. With no bag it is
        /// always false, even if equipment holds the type.
        /// </summary>
        public bool containsItemOfType(InventoryItemType type)
        {
            return countItemOfType(type) > 0;
        }
        /// <summary>
        /// Sums stack sizes over the bag and the utility, armor and vanity slots. Equipment only
        /// counts when a bag exists; with no bag the result is 0.
        /// </summary>
        public int countItemOfType(InventoryItemType type)
        {
            if (inventory != null)
            {
                int stacks = 0;
                for (int i = 0; i < inventory.Length; i++)
                {
                    if (inventory[i] != null && inventory[i].type == type)
                    {
                        stacks += (int)inventory[i].stackSize;
                    }
                }
                if (heldUtility != null && heldUtility.type == type)
                {
                    stacks += (int)heldUtility.stackSize;
                }
                if (heldArmor != null && heldArmor.type == type)
                {
                    stacks += (int)heldArmor.stackSize;
                }
                if (vanityItem != null && vanityItem.type == type)
                {
                    stacks += (int)vanityItem.stackSize;
                }
                return stacks;
            }
            return 0;
        }

        /// <summary>
        /// Slot 32 and any number other than those listed return null without changing anything.
        /// </summary>
        public InventoryItem getItem(int slot)
        {
            if (inventory != null)
            {
                // Slot numbering shared by the item methods: 0 to 15 are bag slots, 32 is the held
                // item, 33 utility, 34 armor, 35 vanity. Bag slots are cleared when taken, and
                // equipment slots are emptied.
                if (slot < invsize)
                {
                    // Clearing a bag slot does not touch `heldSlot`, so if this was the held item,
                    // `heldItem` now reads null.
                    InventoryItem item = inventory[slot];
                    inventory[slot] = null;
                    return item;
                }
                else if (slot == 33)
                {
                    InventoryItem item = heldUtility;
                    heldUtility = null;
                    return item;
                }
                else if (slot == 34)
                {
                    CrewArmor item = heldArmor;
                    // Clearing armor through the property resets the look to the base plus the
                    // shirt.
                    heldArmor = null;
                    return item;
                }
                else if (slot == 35)
                {
                    Shirt item = vanityItem;
                    vanityItem = null;
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// Splits a bag stack. The new item is built from the type alone and gets the rounded-down
        /// half, and the slot keeps the rest; for example, 7 becomes 3 taken and 4 left. A single
        /// item is taken whole, an empty slot gives null, and equipment slots behave as in
        /// `getItem`.
        /// </summary>
        public InventoryItem getHalfStack(int slot)
        {
            if (inventory != null)
            {
                if (slot < invsize)
                {
                    InventoryItem item1 = inventory[slot];
                    if (item1 != null && item1.stackSize > 1)
                    {
                        InventoryItem item2 = new InventoryItem(item1.type);
                        item2.stackSize = item1.stackSize / 2;
                        item1.stackSize -= item2.stackSize;
                        inventory[slot] = item1;
                        return item2;
                    }
                    inventory[slot] = null;
                    return item1;
                }
                else if (slot == 33)
                {
                    InventoryItem item = heldUtility;
                    heldUtility = null;
                    return item;
                }
                else if (slot == 34)
                {
                    CrewArmor item = heldArmor;
                    heldArmor = null;
                    return item;
                }
                else if (slot == 35)
                {
                    Shirt item = vanityItem;
                    vanityItem = null;
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes a single unit: `takeOne` for stacks of more than one, otherwise the whole item
        /// leaves its slot. Equipment slots follow the same rule, and an empty equipment slot gives
        /// null.
        /// </summary>
        public InventoryItem getOneOf(int slot)
        {
            if (inventory != null)
            {
                if (slot < invsize)
                {
                    if (inventory[slot].stackSize > 1)
                    {
                        return inventory[slot].takeOne();
                    }
                    else
                    {
                        InventoryItem item = inventory[slot];
                        inventory[slot] = null;
                        return item;
                    }
                }
                else if (slot == 33)
                {
                    InventoryItem item1 = heldUtility;
                    if (item1 == null)
                    {
                        return null;
                    }
                    if (item1.stackSize > 1)
                    {
                        return item1.takeOne();
                    }
                    else
                    {
                        heldUtility = null;
                        return item1;
                    }
                }
                else if (slot == 34)
                {
                    InventoryItem item1 = heldArmor;
                    if (item1 == null)
                    {
                        return null;
                    }
                    if (item1.stackSize > 1)
                    {
                        return item1.takeOne();
                    }
                    else
                    {
                        heldArmor = null;
                        return item1;
                    }
                }
                else if (slot == 35)
                {
                    InventoryItem item1 = vanityItem;
                    if (item1 == null)
                    {
                        return null;
                    }
                    if (item1.stackSize > 1)
                    {
                        return item1.takeOne();
                    }
                    else
                    {
                        vanityItem = null;
                        return item1;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Read-only counterpart of `getItem` that also covers slot 32, the held item. With no bag
        /// it returns null even for equipment slots.
        /// </summary>
        public InventoryItem seeItem(int slot)
        {
            if (inventory != null)
            {
                if (slot < invsize)
                {
                    return inventory[slot];
                }
                else if (slot == 32)
                {
                    return heldItem;
                }
                else if (slot == 33)
                {
                    return heldUtility;
                }
                else if (slot == 34)
                {
                    return heldArmor;
                }
                else if (slot == 35)
                {
                    return vanityItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes one unit from the first occupied bag slot. Equipment slots are never taken from.
        /// </summary>
        public InventoryItem getFirstItem()
        {
            if (inventory != null)
            {
                for (int i = 0; i < inventory.Length; i++)
                {
                    if (inventory[i] != null)
                    {
                        if (inventory[i].stackSize > 1)
                        {
                            return inventory[i].takeOne();
                        }
                        else
                        {
                            InventoryItem item = inventory[i];
                            inventory[i] = null;
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Slot 32 clears the bag slot holding the held item, then the `heldItem` setter with null
        /// sets `heldSlot` to -1. Equipment slots are cleared through their properties, and armor
        /// and shirt changes reapply the look.
        /// </summary>
        public void removeItemAtSlot(int slot)
        {
            if (slot == 32)
            {
                if (heldItem != null)
                {
                    inventory[heldSlot] = null;
                }
                heldItem = null;
            }
            else if (slot == 33)
            {
                heldUtility = null;
            }
            else if (slot == 34)
            {
                heldArmor = null;
            }
            else if (slot == 35)
            {
                vanityItem = null;
            }
            else
            {
                inventory[slot] = null;
            }
        }

        /// <summary>
        /// For example, with a stack limit of 20, one empty slot and a matching stack of 15 give 20
        /// + 5 = 25.
        /// </summary>
        public int countSpaceForItem(InventoryItemType type)
        {
            // Each empty slot counts as a full stack. Each matching stack counts its free room.
            // Equipment slots are not counted.
            int stack = (int)ITEMBAG.getStackSize(type);
            if (inventory == null)
            {
                return 0;
            }
            int sum = 0;
            for (int i = 0; i < inventory.Length; i++)
            {
                if (inventory[i] == null)
                {
                    sum += stack;
                    continue;
                }
                else if (inventory[i].type == type)
                {
                    sum += (stack - (int)inventory[i].stackSize);
                    continue;
                }
            }
            return sum;
        }

        /// <summary>
        /// Moves bag contents into storage. Slots 0 to 3 are never transferred.
        /// </summary>
        public void transferAllItems(Storage dest)
        {
            if (inventory == null)
            {
                return;
            }
            // The first four bag slots are kept. Every other stack is moved one unit at a time.
            // When the storage is full, the unit goes back to its slot and the method moves on to
            // the next slot.
            for (int i = 4; i < inventory.Length; i++)
            {
                if (inventory[i] != null)
                {
                    while (inventory[i] != null)
                    {
                        InventoryItem bit = getOneOf(i);
                        if (bit == null)
                        {
                            break;
                        }
                        if (!dest.placeInFirstSlot(bit))
                        {
                            // The unit taken out goes back into what is left of its stack, or into
                            // the slot just emptied.
                            placeInSlot(bit, i);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A crew with no bag reports room, because `placeInFirstSlot` would create one.
        /// </summary>
        public bool slotAvailable()
        {
            if (inventory == null)
            {
                return true;
            }
            for (int i = 0; i < inventory.Length; i++)
            {
                if (inventory[i] == null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With no bag, one is created and the item goes into slot 0. For example, with a stack
        /// limit of 20, an existing stack of 15 and 8 incoming, 5 move across, the stack becomes
        /// 20, and 3 go on to the next matching stack or empty slot.
        /// </summary>
        public bool placeInFirstSlot(InventoryItem item)
        {
            if (inventory == null)
            {
                inventory = new InventoryItem[invsize];
                inventory[0] = item;
                return true;
            }
            for (int i = 0; i < inventory.Length; i++)
            {
                if (inventory[i] != null)
                {
                    if (inventory[i].type == item.type)
                    {
                        // Free room in the existing stack, as an unsigned count. If the incoming
                        // amount fits, the stacks merge. Otherwise the existing stack is topped up
                        // and the remainder keeps looking for another stack or an empty slot.
                        uint overflow = ITEMBAG.getStackSize(item.type) - inventory[i].stackSize;
                        if (overflow >= item.stackSize)
                        {
                            inventory[i].stackSize += item.stackSize;
                            return true;
                        }
                        else if (overflow > 0)
                        {
                            item.stackSize -= overflow;
                            inventory[i].stackSize += overflow;
                        }
                    }
                }
            }
            // Only after every matching stack has been topped up is the remainder put in the first
            // empty slot.
            for (int i = 0; i < inventory.Length; i++)
            {
                if (inventory[i] == null)
                {
                    inventory[i] = item;
                    return true;
                }
            }

            // With a full bag, gear may still go straight into an empty utility, armor or vanity
            // slot.
            if (item.isUtility && heldUtility == null)
            {
                heldUtility = item;
                return true;
            }
            if (item.isArmor && heldArmor == null)
            {
                try
                {
                    heldArmor = item as CrewArmor;
                }
                catch
                {
                    return false;
                }
                return true;
            }
            if (item.GetType() == typeof(Shirt) && vanityItem == null)
            {
                try
                {
                    vanityItem = item as Shirt;
                }
                catch
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public bool placeInSlot(InventoryItem item, int slot)
        {
            // Slots below 32 are bag slots. 33, 34 and 35 are utility, armor and vanity. The held
            // item (32) cannot be placed through this method.
            if (slot < 32)
            {
                if (inventory == null)
                {
                    inventory = new InventoryItem[invsize];
                    inventory[slot] = item;
                    return true;
                }

                // An empty target slot takes the item whole, whatever its stack size.
                if (inventory[slot] == null)
                {
                    inventory[slot] = item;
                    return true;
                }
                else if (inventory[slot].type == item.type)
                {
                    uint overflow = ITEMBAG.getStackSize(item.type) - inventory[slot].stackSize;
                    if (overflow >= item.stackSize)
                    {
                        inventory[slot].stackSize += item.stackSize;
                        return true;
                    }
                    else if(overflow > 0)
                    {
                        // Partial merge: the target stack is filled and `item` keeps the
                        // remainder. The method returns false, so the caller still owns the
                        // leftover item.
                        item.stackSize -= overflow;
                        inventory[slot].stackSize += overflow;
                        return false;
                    }
                }
                else
                {
                    // A different item type already in the slot refuses the item and leaves it
                    // with the caller.
                    return false;
                }
            }
            else
            {
                if (slot == 33)
                {
                    if (item.isUtility)
                    {
                        if (heldUtility == null)
                        {
                            heldUtility = item;
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                else if (slot == 34)
                {
                    if (item.isArmor)
                    {
                        if (heldArmor == null)
                        {
                            heldArmor = item as CrewArmor;
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                else if (slot == 35)
                {
                    // Slot 35 takes only `vanity_shirt` items, checked by item type, while
                    // `placeInFirstSlot` checks for the `Shirt` class.
                    if (item.type == InventoryItemType.vanity_shirt)
                    {
                        if (vanityItem == null)
                        {
                            vanityItem = item as Shirt;
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
            }
            // Also reached when a matching stack is already full (no free room), and for slot 32
            // or any number above 35.
            return false;
        }

        /// <summary>
        /// Because `heldItem` only reads bag indices, a slot of 32 or more leaves `heldItem` null
        /// while `heldSkill` may still be set from an equipment item.
        /// </summary>
        public void quickSlot(int slotToEquip)
        {
            heldSkill = null;
            // Selects the slot without checking its range or contents. The held skill stays null
            // unless the item there has a known skill.
            heldSlot = slotToEquip;

            InventoryItem item = seeItem(slotToEquip);
            if (item != null && SKILLBAG.skills.ContainsKey(item.skillID))
            {
                heldSkill = SKILLBAG.skills[item.skillID];
            }
        }
        /// <summary>
        /// Returns true when a skill item becomes held or a gear item moves into its equipment
        /// slot. Returns false for bad indices, no bag, an empty slot, or an item that is neither.
        /// </summary>
        public bool equip(int slotToEquip)
        {
            if (slotToEquip < 0)
            {
                return false;
            }
            if (slotToEquip >= invsize)
            {
                return false;
            }
            if (inventory == null)
            {
                return false;
            }

            // The item is taken out so it can be routed. Skill items and unusable items are put
            // back in the same slot, and only the held index changes.
            InventoryItem item = getItem(slotToEquip);
            if (item == null)
            {
                return false;
            }
            if (SKILLBAG.skills.ContainsKey(item.skillID))
            {
                // The slot was emptied by `getItem`, so `placeInSlot` puts the same item straight
                // back.
                placeInSlot(item, slotToEquip);
                heldSlot = slotToEquip;
                heldSkill = SKILLBAG.skills[item.skillID];
                return true;
            }
            else if (item.isUtility)
            {
                // The old utility, armor or shirt goes into the first bag slot that accepts it. If
                // none does, the new item replaces it anyway.
                if (heldUtility != null)
                {
                    for (int i = 0; i < invsize; i++)
                    {
                        if (placeInSlot(heldUtility, i))
                        {
                            break;
                        }
                    }
                    heldUtility = item;
                    return true;
                }
                else
                {
                    heldUtility = item;
                    return true;
                }
            }
            else if (item.isArmor)
            {
                CrewArmor ar = item as CrewArmor;
                if (heldArmor != null)
                {
                    for (int i = 0; i < invsize; i++)
                    {
                        if (placeInSlot(heldArmor, i))
                        {
                            break;
                        }
                    }
                    heldArmor = ar;
                    return true;
                }
                else
                {
                    heldArmor = ar;
                    return true;
                }
            }
            else if(item.type == InventoryItemType.vanity_shirt)
            {
                Shirt shirt = item as Shirt;
                if (vanityItem != null)
                {
                    for (int i = 0; i < invsize; i++)
                    {
                        if (placeInSlot(vanityItem, i))
                        {
                            break;
                        }
                    }
                    vanityItem = shirt;
                    return true;
                }
                else
                {
                    vanityItem = shirt;
                    return true;
                }
            }
            else
            {
                // An item that cannot be equipped goes back into its slot, and `heldSlot` is not
                // changed.
                placeInSlot(item, slotToEquip);
                return false;
            }
        }
        /// <summary>
        /// Set by `kill` and cleared by `_kill`, which does the actual death work.
        /// </summary>
        public bool timeToDie = false;
        public void kill()
        {
            // Death is deferred. The flag is handled at the start of the next update, or at the
            // end of an external update.
            timeToDie = true;
        }
        public void _kill()
        {
            // The flag is cleared first, and the dead state is set last, so a repeated call does
            // nothing.
            timeToDie = false;
            if (state != CrewState.dead)
            {
                goalFailed();
                // The death sound only plays when sound is on and the dying crew is in the cosm
                // being viewed.
                if(CONFIG.sound && currentCosm == PROCESS_REGISTER.currentCosm)
                {
                    SCREEN_MANAGER.GameSounds[2].play();
                }
                if (!isPlayer)
                {
                    if (currentCosm != null)
                    {
                        // Only non-player deaths are announced to the cosm and added to a death
                        // queue.
                        currentCosm.announce("-crew", 90);
                    }
                    // Faction 2 deaths go to the team-death queue. All other non-player deaths go
                    // to the other queue.
                    if (faction == 2)
                    {
                        if (PLAYER.currentGame != null)
                        {
                            PLAYER.currentGame.teamDeaths.Enqueue(this);
                        }
                    }
                    else
                    {
                        if (PLAYER.currentGame != null)
                        {
                            PLAYER.currentGame.otherDeaths.Enqueue(this);
                        }
                    }
                }
                // Every drop below needs a ship to dump cargo into, so crew outside a ship drop
                // nothing.
                if (currentCosm != null)
                {
                    if (currentCosm.ship != null)
                    {
                        if (inventory != null)
                        {
                            foreach (InventoryItem item in inventory)
                            {
                                if (item != null)
                                {
                                    if (item.type == InventoryItemType.ship_unlock)
                                    {
                                        currentCosm.ship.threadDumpCargo(item);
                                        // Only the first ship-unlock or trophy item found is
                                        // dropped, then the scan stops.
                                        break;
                                    }
                                    if (item.type == InventoryItemType.trophy)
                                    {
                                        currentCosm.ship.threadDumpCargo(item);
                                        break;
                                    }
                                }
                            }
                        }
                        
                        // Random loot is only rolled when not rendering.
                        if (!CONFIG.rendering)
                        {
                            if (!isPlayer)
                            {
                                // `CONFIG.lootChance` decides only whether the random material
                                // drops. The biomass drop below does not depend on it.
                                if (RANDOM.chance(CONFIG.lootChance))
                                {
                                    if (name == "Pirate king")
                                    {
                                        if (currentCosm != null && currentCosm.ship != null)
                                        {
                                            Vector2 curCell = new Vector2(currentCosm.ship.grid.X, currentCosm.ship.grid.Y);
                                            Vector2 center = new Vector2(GridRegion.MPStartGrid.X, GridRegion.MPStartGrid.Y);
                                            double dist = Vector2.Distance(curCell, center);
                                            // Artifact level grows with grid distance from the
                                            // start cell: 1 at the start cell, and one more per
                                            // cell size away.
                                            double rLvl = 1d + dist / GridRegion.cellSize;
                                            currentCosm.ship.threadDumpCargo(new ArtifactItem((float)rLvl));
                                            currentCosm.ship.threadDumpCargo(new TuningKit(12));
                                            currentCosm.ship.threadDumpCargo(new TuningKit(12));
                                        }

                                    }
                                    // Rank names raise the roll. Base odds are 1% field coils, 2%
                                    // nanotubes, 21% components, otherwise parts. As an example,
                                    // "Admiral" makes it 10 to 109, so field coils come up 11
                                    // times in 100.
                                    int lootType = RANDOM.Next(100);
                                    switch (name)
                                    {
                                        case "Officer":
                                            lootType += 1;
                                            break;
                                        case "Ensign":
                                            lootType += 2;
                                            break;
                                        case "Lieutenant":
                                            lootType += 3;
                                            break;
                                        case "Commander":
                                            lootType += 4;
                                            break;
                                        case "Captain":
                                            lootType += 6;
                                            break;
                                        case "Admiral":
                                            lootType += 10;
                                            break;
                                        case "Pirate king":
                                            lootType += 5;
                                            break;
                                    }
                                    if (lootType > 98)
                                    {
                                        currentCosm.ship.threadDumpCargo(new InventoryItem(InventoryItemType.field_coils));
                                    }
                                    else if (lootType > 96)
                                    {
                                        currentCosm.ship.threadDumpCargo(new InventoryItem(InventoryItemType.carbon_nanotubes));
                                    }
                                    else if (lootType > 75)
                                    {
                                        currentCosm.ship.threadDumpCargo(new InventoryItem(InventoryItemType.electronic_components));
                                    }
                                    else
                                    {
                                        currentCosm.ship.threadDumpCargo(new InventoryItem(InventoryItemType.assorted_parts));
                                    }
                                }
                                // The biomass amount grows with rank. Names not listed keep the
                                // default stack of 1.
                                InventoryItem spares = new InventoryItem(InventoryItemType.biomass);
                                switch (name)
                                {
                                    case "Officer":
                                        spares.stackSize = 4;
                                        break;
                                    case "Ensign":
                                        spares.stackSize = 6;
                                        break;
                                    case "Lieutenant":
                                        spares.stackSize = 8;
                                        break;
                                    case "Commander":
                                        spares.stackSize = 11;
                                        break;
                                    case "Captain":
                                        spares.stackSize = 15;
                                        break;
                                    case "Admiral":
                                        spares.stackSize = 20;
                                        break;
                                    case "Pirate king":
                                        spares.stackSize = 20;
                                        break;
                                }
                                // Biomass is only dropped when one of the named ranks above
                                // changed the stack size from 1.
                                if (spares.stackSize != 1)
                                {
                                    currentCosm.ship.threadDumpCargo(spares);
                                }
                            }
                        }
                    }
                }

                state = CrewState.dead;
            }
        }

        /// <summary>
        /// One tick for this crew. A pending death is handled first. Living crew then run AI
        /// (non-players only), animation and movement, item updates and shield charging. The
        /// visibility test, sprite refresh and team report run even for dead crew.
        /// </summary>
        public void update(float elapsed)
        {
            if (timeToDie)
            {
                _kill();
            }

            if (state != CrewState.dead)
            {
                if (evaGrace > 0)
                {
                    // May go slightly below zero. Only a positive value is ever tested.
                    evaGrace -= elapsed;
                }
                // The 18 by 18 box is centered on the position.
                bbox.X = (int)position.X - 9;
                bbox.Y = (int)position.Y - 9;
                if (!isPlayer)
                {
                    this.think(elapsed);
                }
                animate(elapsed);

                if (heldItem != null)
                {
                    // Items are told their slot number. 32 and 33 match the equipment numbers used
                    // by `getItem` and `seeItem`, and bag items get their index.
                    heldItem.update(elapsed, this, 32);
                }

                if (heldUtility != null)
                {
                    heldUtility.update(elapsed, this, 33);
                }

                if (inventory != null)
                {
                    for (int i = 0; i < inventory.Length; i++)
                    {
                        if (inventory[i] != null)
                        {
                            inventory[i].update(elapsed, this, i);
                        }
                    }
                }

                if (heldArmor != null)
                {
                    if (heldArmor.shieldSize > 0)
                    {
                        if (shieldPoints < heldArmor.shieldSize)
                        {
                            shieldTimer += elapsed;
                            // One shield point is regained per `shieldChargeDelay` seconds of
                            // charging. Leftover time carries over. When full, the timer is held
                            // at zero.
                            if (shieldTimer >= heldArmor.shieldChargeDelay)
                            {
                                shieldTimer -= heldArmor.shieldChargeDelay;
                                shieldPoints++;
                            }
                        }
                        else
                        {
                            shieldTimer = 0;
                        }
                    }
                    else
                    {
                        // Armor without shields clears any stored points.
                        shieldPoints = 0;
                        shieldTimer = 0;
                    }
                }
            }
            canBeSeentestCounter++;
            // Visibility is refreshed once every 61 updates. Only crew in the cosm being viewed
            // get their art updated.
            if (canBeSeentestCounter > 60)
            {
                canBeSeentestCounter = 0;
                canBeSeen = currentCosm == PROCESS_REGISTER.currentCosm;
            }
            if (canBeSeen)
            {
                updateArt(elapsed);
            }
            reportTimer += elapsed;
            // Team crew with a name report status twice a second.
            if (reportTimer > 0.5f)
            {
                reportTimer = 0;
                if (!isPlayer)
                {
                    if (faction == 2)
                    {
                        if (PLAYER.currentGame != null)
                        {
                            if (name != null)
                            {
                                PLAYER.currentGame.team.reportStatus(this);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Turns the movement since `lastPos` and the aim flag into rotations and sheet frames for
        /// the draw methods. `lastPos` is only updated here, so skipped calls make the next step
        /// measure all movement since the last call.
        /// </summary>
        public void updateArt(float elapsed)
        {
            if (bodyPointing)
            {
                // Raising the weapon takes 0.25 s for the torso (rate 4) and about 0.33 s for the
                // legs (rate 3). Lowering uses the same rates, and both lerps stay within 0 to 1.
                pointingLerp += elapsed * 4;
                legPointLerp += elapsed * 3;
                if (pointingLerp > 1)
                {
                    pointingLerp = 1;
                }
                if (legPointLerp > 1)
                {
                    legPointLerp = 1;
                }
            }
            else
            {
                pointingLerp -= elapsed * 4;
                legPointLerp -= elapsed * 3;
                if (pointingLerp < 0)
                {
                    pointingLerp = 0;
                }
                if (legPointLerp < 0)
                {
                    legPointLerp = 0;
                }
            }
            if (position != lastPos)
            {
                // The step length feeds both frame counters, so faster movement advances the
                // frames sooner.
                float d = Vector2.Distance(position, lastPos);
                legStepDist += d;
                strafeStepDist += d;
                // Only updated while moving, so a standing crew keeps the heading of its last
                // step.
                moveDirection = SCREEN_MANAGER.VectorToAngle(position - lastPos);
                // The forward cycle advances one frame per 5 px walked and the strafe cycle one
                // frame per 1 px. Both wrap at their frame counts.
                if (legStepDist > 5)
                {
                    forewardWalkIndex++;
                    if (forewardWalkIndex >= walkForewardFrameCount)
                    {
                        forewardWalkIndex = 0;
                    }
                    legStepDist = 0;
                }
                if (strafeStepDist > 1)
                {
                    sideStepIndex++;
                    if (sideStepIndex >= StrafeFrameCount)
                    {
                        sideStepIndex = 0;
                    }
                    strafeStepDist = 0;
                }
            }
            else
            {
                // While standing still the forward index is set to the idle frame, which lies
                // outside the walk cycle.
                forewardWalkIndex = walkIdleFrame;
                sideStepIndex = 0;
            }
            // Brings `moveDirection` within PI of `rotation` so the lerps below turn the short
            // way. For example, a move direction of 6.0 against a rotation of 0.2 becomes about
            // -0.28.
            if (Math.Abs(moveDirection - rotation) > Math.PI)
            {
                if (moveDirection > rotation)
                {
                    moveDirection -= (float)(Math.PI * 2);
                }
                else
                {
                    moveDirection += (float)(Math.PI * 2);
                }
            }

            // At a lerp of 0 the legs and torso follow the walking direction. At 1 they face the
            // aim rotation. The legs turn slower than the torso (rates 3 and 4 above).
            legRotation = MathHelper.Lerp(moveDirection, rotation, legPointLerp);
            torsoRotation = MathHelper.Lerp(moveDirection, rotation, pointingLerp);
            // The head always turns with the torso.
            headRotation = torsoRotation;

            // Arm and weapon frames are only used once the torso is fully turned to aim. While
            // turning, the walking torso frames are kept.
            if (pointingLerp == 1)
            {
                if (this.heldItem != null && heldItem.type == InventoryItemType.gun)
                {
                    Gun gun = heldItem as Gun;
                    // Gun arm poses follow the forward walk frames on the torso sheet, one per
                    // `armType`. The weapon sheet has 100 px rows per arm type.
                    torsoSource = SCREEN_MANAGER.getSheetAnimSource(walkForewardFrameCount + gun.armType, 1, 82, 82);
                    weaponSource.Y = gun.armType * 100;
                    switch (gun.armType)
                    {
                        case 0:
                            {
                                // Arm type 0 shifts the head origin by (-2, -3). Other arm types
                                // keep the previous offset.
                                headExtraOffset.Y = -3;
                                headExtraOffset.X = -2;
                            }
                            break;
                        default:
                            break;
                    }
                }
                else if (this.heldItem != null && heldItem.type == InventoryItemType.fire_extinguisher_2)
                {
                    // The extinguisher pose uses torso frame 31 (`StrafeFrameCount`) and the 300
                    // px row of the weapon sheet.
                    torsoSource = SCREEN_MANAGER.getSheetAnimSource(StrafeFrameCount, 1, 82, 82);
                    weaponSource.Y = 300;
                }
                else
                {
                    torsoSource = SCREEN_MANAGER.getSheetAnimSource(forewardWalkIndex, 1, 82, 82);
                    headExtraOffset = Vector2.Zero;
                    legsExtraOffset = Vector2.Zero;
                }
            }
            else
            {
                torsoSource = SCREEN_MANAGER.getSheetAnimSource(forewardWalkIndex, 1, 82, 82);
                headExtraOffset = Vector2.Zero;
                legsExtraOffset = Vector2.Zero;
            }

            // Angle between the facing of the legs and the walking direction selects the leg
            // strip: under 45 degrees walks forward, over 135 degrees walks backward, anything
            // between uses the left or right strafe frames.
            float deltaLeg = (legRotation - moveDirection);
            if (deltaLeg > Math.PI)
            {
                deltaLeg -= (float)Math.PI * 2;
            }
            if (Math.Abs(deltaLeg) < Math.PI / 4)
            {
                legsource = SCREEN_MANAGER.getSheetAnimSource(forewardWalkIndex, 6, 82, 82);
            }
            else if (Math.Abs(deltaLeg) > Math.PI * 3.0f / 4.0f)
            {
                // Backward frames follow the forward ones on the sheet, so the forward index is
                // offset by `walkBackwardFrameCount`.
                legsource = SCREEN_MANAGER.getSheetAnimSource(walkBackwardFrameCount + forewardWalkIndex, 6, 82, 82);
            }
            else if (deltaLeg > 0)
            {
                legsource = SCREEN_MANAGER.getSheetAnimSource(walkRightStartOffset + sideStepIndex, 6, 82, 82);
            }
            else if (deltaLeg < 0)
            {
                legsource = SCREEN_MANAGER.getSheetAnimSource(walkLeftStartOffset + sideStepIndex, 6, 82, 82);
            }

            // Recorded last, so the next call measures only this frame's movement.
            lastPos = position;
        }

        
        public void think(float elapsed)
        {
            // Suffocation overrides other work. An idle crew goes looking for air straight away,
            // and a busy one only after health drops below 100. The player is never redirected
            // this way.
            if (suffocating)
            {
                if (state == CrewState.idle)
                {
                    state = CrewState.looking_for_air;
                }
                else if (health < 100 && state != CrewState.looking_for_air && !isPlayer)
                {
                    this.goalFailed();
                    state = CrewState.looking_for_air;
                }
            }
            else if (state == CrewState.idle)
            {
                // An idle crew with a goal resumes it. An idle AI crew without one picks a new
                // task.
                if(goal != null)
                {
                    // `goal` holds different kinds of target: an int is a tile index to walk to,
                    // and the other branches resume use of a console, airlock or tile.
                    if(goal.GetType() == typeof(int))
                    {
                        if (path != null)
                        {
                            state = CrewState.moving;
                        }
                        else
                        {
                            // A tolerance of 2 becomes 4 nodes inside `plotTilePath`. A failed
                            // plot drops the goal so the crew can pick another task.
                            path = this.plotTilePath((int)goal, 2);
                            if (path != null)
                            {
                                ETA = path.Count;
                                state = CrewState.moving;
                            }
                            else
                            {
                                this.goalFailed();
                            }
                        }
                    }
                    else if (goal.GetType() == typeof(ConsoleAccess))
                    {
                        ConsoleAccess cue = goal as ConsoleAccess;
                        // A console is used from within 128 px of its walking location. A failed
                        // use drops the goal.
                        float d = Vector2.Distance(position, currentCosm.walkingLocation(cue.node.index));
                    
                        if ( d < 128)
                        {
                            if(!cue.tryUse(this))
                            {
                                goalFailed();
                            }
                        }
                    }
                    else if (goal.GetType() == typeof(Airlock))
                    {
                        Airlock a = goal as Airlock;
                        // The goal is completed before use, so using the airlock starts from an
                        // idle state.
                        goalCompleted();
                        a.tryUse(this);
                    }
                    else if (goal.GetType() == typeof(ModTile))
                    {
                        ModTile mt = goal as ModTile;

                        // A tile that is no longer damaged, or is out of reach, completes the goal
                        // instead of repairing it.
                        if (mt.A < 255 && checkRange(mt))
                        {
                            goal = mt;
                            floatRegister = 0;
                            state = CrewState.repairing;
                        }
                        else
                        {
                            goalCompleted();
                        }
                    }

                }
                else if(!isPlayer)
                {
                    chooseIdleTask(elapsed);
                }
            }
        }


        /// <summary>
        /// Picks idle work in this order: travel to another ship named by the team, probe one
        /// nearby cell for fire or damage, then follow the player when homing or wander when bored.
        /// Each task found returns at once; the follow and wander steps only run when nothing
        /// earlier did.
        /// </summary>
        private void chooseIdleTask(float elapsed)
        {
            if (currentCosm == null)
            {
                return;
            }
            if (currentCosm.ship == null)
            {
                return;
            }
            ulong location = 0;
            bool homing = false;
            bool displaced = false;
            if (team != null)
            {
                // A team order outranks the home ship. The crew only homes when there is no order.
                if (team.orderid > 0)
                {
                    location = team.orderid;
                }
                else if (team.homeid > 0)
                {
                    homing = true;
                    location = team.homeid;
                }
                // A team order or home on another ship sends the crew to the docked airlock joined
                // to that ship. The airlock is queued in the plan so it is used on arrival.
                if(location != 0 && location != currentCosm.ship.id)
                {
                    //find the transporter pad you need to appear on
                    if (currentCosm.portals != null)
                    {
                        foreach (InsideDockSpot portal in currentCosm.portals)
                        {
                            if (portal.lockToUse != null)
                            {
                                if (portal.lockToUse.spot != null)
                                {
                                    if (portal.lockToUse.spot.docked != null)
                                    {
                                        if (portal.lockToUse.spot.docked.parent.id == location)
                                        {
                                            ModTile mt = null;
                                            // The first tile of the airlock whose lower-right node
                                            // is passable is used to pick a node to walk to.
                                            foreach (ModTile tile in portal.lockToUse.tiles)
                                            {
                                                if (tile.botRight != null && tile.botRight.passable)
                                                {
                                                    mt = tile;
                                                    break;
                                                }
                                            }
                                            if (mt != null)
                                            {
                                                // The crew walks to that node, with tolerance 1, not
                                                // to the tile itself.
                                                path = this.plotPath(mt.botRight.index, 1);
                                                if (path != null)
                                                {
                                                    plan.Clear();
                                                    plan.Enqueue(portal.lockToUse);
                                                    // The goal is the `ModTile` while walking. On
                                                    // arrival `goalCompleted` replaces it with the
                                                    // airlock from `plan`, which `think` then uses.
                                                    this.goal = mt;

                                                    ETA = path.Count;
                                                    state = CrewState.moving;
                                                    return;
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                else if (PLAYER.currentGame != null)
                {
                    // On its own team's ship without orders, the crew is not displaced and keeps
                    // scanning for tiles to fix.
                    if(team.ownedShip != currentCosm.ship.id)
                    {
                        displaced = true;
                    }
                }
            }
            
            // Idle crew never scan stations for repairs, and displaced crew skip the scan but may
            // still follow or wander.
            if(!displaced && !currentCosm.isStation)
            {
                // Walks `nextCheckX` from -6 to 6, then steps `nextCheckY`. After 169 idle thinks
                // the whole window has been probed once and the scan starts over.
                nextCheckX++;
                if (nextCheckX > randomCheckRange)
                {
                    nextCheckX = -randomCheckRange;
                    nextCheckY++;
                    if (nextCheckY > randomCheckRange)
                    {
                        nextCheckY = -randomCheckRange;
                    }
                }

                // Probes one cell of a 13 by 13 window around the crew's node each idle think. The
                // offsets use the node stride `width - 1`, so at the window's edge the index can
                // wrap onto the previous or next row. Out-of-range indices are skipped.
                int index = currentCosm.nodeAt(position) + nextCheckX + (nextCheckY * (currentCosm.width - 1));
                SmartNode node = null;
                if (index >= 0 && index < currentCosm.smartNodes.Length)
                {
                    node = currentCosm.smartNodes[index];
                }
                // In each corner a burning tile is handled before a damaged one. The first match
                // is taken and also handed to the manager.
                if (node != null)
                {
                    if(node.topLeft != null && node.topLeft.repairable)
                    {
                        if (node.topLeft.burning > 0)
                        {
                            setGoal(node.topLeft);
                            currentCosm.manager.order(node.topLeft);
                            return;
                        }
                        if (node.topLeft.A < 255)
                        {
                            setGoal(node.topLeft);
                            currentCosm.manager.order(node.topLeft);
                            return;
                        }
                    }
                    if (node.topRight != null && node.topRight.repairable)
                    {
                        if (node.topRight.burning > 0)
                        {
                            setGoal(node.topRight);
                            currentCosm.manager.order(node.topRight);
                            return;
                        }
                        if (node.topRight.A < 255)
                        {
                            setGoal(node.topRight);
                            currentCosm.manager.order(node.topRight);
                            return;
                        }
                    }
                    if (node.botLeft != null && node.botLeft.repairable)
                    {
                        if (node.botLeft.burning > 0)
                        {
                            setGoal(node.botLeft);
                            currentCosm.manager.order(node.botLeft);
                            return;
                        }
                        if (node.botLeft.A < 255)
                        {
                            setGoal(node.botLeft);
                            currentCosm.manager.order(node.botLeft);
                            return;
                        }
                    }
                    if (node.botRight != null && node.botRight.repairable)
                    {
                        if (node.botRight.burning > 0)
                        {
                            setGoal(node.botRight);
                            currentCosm.manager.order(node.botRight);
                            return;
                        }
                        if (node.botRight.A < 255)
                        {
                            setGoal(node.botRight);
                            currentCosm.manager.order(node.botRight);
                            return;
                        }
                    }
                }
            }
            // Homing crew follow the player through the flow field when the player is more than 64
            // px away.
            if (homing && state == CrewState.idle)
            {
                wandering = false;
                path = null;
                // Following only happens in the cosm being viewed, with a player avatar, and on
                // the ship the shared flow field was built for.
                if (PROCESS_REGISTER.currentCosm == currentCosm && PLAYER.avatar != null)
                {
                    if (currentCosm.ship != null)
                    {
                        if (currentCosm.ship.id == PROCESS_REGISTER.flowField.id)
                        {
                            float d = Vector2.Distance(position, PLAYER.avatar.position);
                            if (d > 64)
                            {
                                // The rate grows with distance: 64 px or less does not move, 214
                                // px gives 0.5, and 364 px or more gives full speed. It is clamped
                                // to at least 0.35.
                                float rateMod = (d - 64) / 300;
                                rateMod = MathHelper.Clamp(rateMod, 0.35f, 1);
                                flowTowards(rateMod, elapsed, PROCESS_REGISTER.flowField);
                                // Clearing `walkTimer` keeps this following time out of the next
                                // `goTo` move.
                                walkTimer = 0;
                            }
                        }
                    }
                }
            }
            else
            {
                boredom += elapsed;
                // Every 3 s of idleness, idle crew wander to a random node within a 160 px square.
                if (boredom > 3)
                {
                    boredom = 0;
                    if (!wandering)
                    {
                        // `nodeAt` gives -1 off the node grid, which skips this wander.
                        int travel = currentCosm.nodeAt(position + RANDOM.squareVector(160));
                        if (travel != -1)
                        {
                            path = this.plotPath(travel, 1);
                            if (path != null)
                            {
                                ETA = path.Count;
                                // `wandering` lets `animate` walk this path at half speed while
                                // the state stays idle.
                                wandering = true;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Takes one step along the flow field's direction at the current position, scaled by
        /// speed, `elapsed` and `rateMod`, then checks the step against every other crew in the
        /// cosm.
        /// </summary>
        private void flowTowards(float rateMod, float elapsed, FlowField flow)
        {
            Vector2 velo = flow.getPath(position);
            if (velo != Vector2.Zero)
            {
                // A zero field vector means no step this call.
                velo = velo * speed * elapsed * rateMod;
                if (!(float.IsNaN(velo.X) || float.IsNaN(velo.Y)))
                {
                    bool moveGood = true;
                    Vector2 spot = position + velo;
                    {
                        float moveDist;
                        foreach (Crew crew in currentCosm.crew.Values)
                        {
                            if (crew != this)
                            {
                                moveDist = Vector2.Distance(crew.position, spot);
                                // Closing on another crew member within 25 px slows the step to a
                                // fifth. Within 20 px the step is cancelled and the crew is pushed
                                // apart instead.
                                if (moveDist < 25f)
                                {
                                    velo *= 0.2f;
                                }
                                if (moveDist < 20f)
                                {
                                    moveGood = false;
                                    moveDist = Vector2.Distance(crew.position, position);
                                    if (moveDist == 0)
                                    {
                                        // Crew on exactly the same spot are jittered by up to 0.25
                                        // px, because no direction can be normalized between them.
                                        position.X += (float)(RANDOM.NextDouble() - 0.5) * 0.5f;
                                        position.Y += (float)(RANDOM.NextDouble() - 0.5) * 0.5f;
                                        // The first crew that is too close ends the loop, so at
                                        // most one jitter or push happens per step.
                                        break;
                                    }
                                    else if (moveDist < 20f)
                                    {
                                        velo = Vector2.Normalize(position - crew.position) * (speed / 4) * elapsed;
                                        position += velo;
                                        break;
                                    }
                                    break;
                                }
                            }
                        }
                        if (moveGood)
                        {
                            position += velo;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Carries out the current state for one frame, then lets the tiles around the crew react
        /// to it if it is still alive.
        /// </summary>
        public void animate(float elapsed)
        {
            if (!isPlayer)
            {
                // For non-player crew, aiming is recomputed every frame from the current state.
                bodyPointing = false;
            }

            switch (state)
            {
                // Idle AI crew walk any wander path and look for targets. Player crew do nothing
                // here.
                case CrewState.idle:
                    if (!isPlayer)
                    {
                        if (wandering)
                        {
                            if (path != null)
                            {
                                this.goTo(0.5f, elapsed);
                            }
                        }
                        floatRegister += elapsed;
                        // Idle crew look for targets twice a second.
                        if (floatRegister > 0.5f)//idle thinking speed
                        {
                            floatRegister = 0;
                            findTargets();
                        }
                    }
                    break;
                case CrewState.attacking:
                    if (!isPlayer)
                    {
                        bodyPointing = true;
                        attack(elapsed);
                    }
                    break;
                // Punching needs a living `Crew` goal, or the crew goes idle. Beyond 28 px with no
                // path, nothing happens this frame.
                case CrewState.punching:
                    if (goal == null || goal.GetType() != typeof(Crew))
                    {
                        goal = null;
                        state = CrewState.idle;
                    }
                    else
                    {
                        Crew c = goal as Crew;
                        if (c.state == CrewState.dead)
                        {
                            goal = null;
                            state = CrewState.idle;
                        }
                        else
                        {
                            // Within 28 px the punching crew stands still.
                            if (Vector2.Distance(this.position, c.position) < 28)
                            {

                            }
                            else if (path != null)
                            {
                                int index = currentCosm.nodeAt(c.position);
                                // The path is plotted again only when the target has moved to a
                                // different node than the path's end.
                                if (index != path.Last())
                                {
                                    path = plotPath(index, 0);
                                    if (path != null)
                                    {
                                        ETA = path.Count;
                                    }
                                    else
                                    {
                                        goal = null;
                                        state = CrewState.idle;
                                    }
                                }
                                else
                                {
                                    // The crew only walks once the path already ends at the
                                    // target's node. A re-plotted path takes effect on a later
                                    // frame.
                                    this.goTo(1, elapsed);
                                }
                            }
                        }
                    }
                    break;
                case CrewState.looking_for_air:
                    // `findAir` plots the path and sets the goal. Walking starts on the next
                    // frame.
                    if (path == null)
                    {
                        findAir();
                        if (path != null)
                        {
                            ETA = path.Count;
                        }
                    }
                    else
                    {
                        this.goTo(1f, elapsed);
                        // Arriving completes the goal and sets the state to idle, which is the
                        // sign that air was reached.
                        if (state == CrewState.idle)
                        {
                            suffocating = false;
                        }
                    }
                    break;
                case CrewState.moving:
                    this.goTo(1f, elapsed);
                    break;
                case CrewState.repairing:
                    {
                        // The goal must be a `ModTile` in this state.
                        ModTile mk = goal as ModTile;
                        Module owner = mk.owner;

                        if (mk.burning > 0)
                        {
                            state = CrewState.extinguishing;
                        }
                        else if (heldSkill != null && heldSkill.GetType() == typeof(RepairLathe))
                        {
                            RepairLathe laser = heldSkill as RepairLathe;
                            // Module damage is repaired before tile damage.
                            if (owner != null && owner.hitpoints < owner.hitpointsMax)//Module repair should take precidence
                            {
                                // A false result from `activate` ends module repair for this crew.
                                if (!laser.activate(this, currentCosm, mk.X))
                                {
                                    goalCompleted();
                                }
                            }
                            else
                            {
                                if (mk.A < 255)
                                {
                                    // A damaged tile with no neighbours completes the goal instead
                                    // of being repaired.
                                    if (mk.hasNeighbors())
                                    {
                                        // The tile repair result is not checked. The state ends
                                        // once `A` reaches 255 or the tile loses its neighbours.
                                        laser.activate(this, currentCosm, mk.X);
                                    }
                                    else
                                    {
                                        goalCompleted();
                                    }
                                }
                                else
                                {
                                    goalCompleted();
                                }
                            }
                        }
                        else
                        {
                            selectRepairGun();
                        }
                    }
                    break;
                case CrewState.extinguishing:
                    {
                        ModTile mk = goal as ModTile;
                        if (mk.burning > 0)
                        {
                            floatRegister += elapsed;
                            // A fire takes 1.5 s to put out. If the tile is still damaged, a
                            // repair task for it is registered.
                            if (floatRegister >= 1.5f)
                            {
                                floatRegister = 0;
                                mk.burning = 0;
                                // The publisher is told that the fire on this tile is out.
                                currentCosm.publisher.igniteRemovedCosm((uint)mk.X);
                                if (mk.A < 255)
                                {
                                    goalCompleted();
                                    currentCosm.manager.registerTask(mk.X);
                                }
                                else
                                {
                                    goalCompleted();
                                }
                            }
                        }
                    }
                    break;
            }
            if (state != CrewState.dead)
            {
                // Tiles are tripped for every living crew, whatever its state.
                trip();
            }
        }

        /// <summary>
        /// Any goal that is not a `ModTile` is out of range. The distance is measured to the tile's
        /// top-left pixel corner and compared against `CONFIG.repairRange`.
        /// </summary>
        public bool checkRange(object goal)
        {
            if (goal.GetType() == typeof(ModTile))
            {
                ModTile mk = goal as ModTile;
                // Tile index to pixel position, row stride `width`. For example, width 10 and tile
                // 23 give (3, 2) times `tileSize`.
                float x = (mk.X % currentCosm.width) * tileSize;
                float y = (mk.X / currentCosm.width) * tileSize;
                if (Vector2.Distance(new Vector2(x, y), position) < CONFIG.repairRange)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// The same test measured from a given point. `assignClosest` uses it with a node's walking
        /// location before the crew has moved there.
        /// </summary>
        public bool checkRange(Vector2 from, object goal)
        {
            if (goal.GetType() == typeof(ModTile))
            {
                ModTile mk = goal as ModTile;
                float x = (mk.X % currentCosm.width) * tileSize;
                float y = (mk.X / currentCosm.width) * tileSize;
                if (Vector2.Distance(new Vector2(x, y), from) < CONFIG.repairRange)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Ends the current goal and promotes the next planned one. The crew is left idle either
        /// way, so `think` picks up the new goal on its next call.
        /// </summary>
        public void goalCompleted()
        {
            wandering = false;
            boredom = 0;
            // A crew that was operating goes back into the manager's rotation.
            if (state == CrewState.operating)
            {
                currentCosm.manager.rotation.Enqueue(this);
            }
            if (plan != null)
            {
                if (plan.Count > 0)
                {
                    goal = plan.Dequeue();
                }
                else
                {
                    goal = null;
                }
            }
            else
            {
                goal = null;
            }
            state = CrewState.idle;
        }
        public void goalFailed()
        {
            // A crew leaving a console releases it.
            if (state == CrewState.operating || (goal != null && goal.GetType() == typeof(Console)))
            {
                Console c = goal as Console;
                if (c != null)
                {
                    c.crew = null;
                }
            }
            wandering = false;
            boredom = 0;
            // Unlike `goalCompleted`, this does not put the crew back into the manager's rotation.
            goal = null;
            // Clearing the plan drops every queued follow-up goal as well, not just the current
            // one.
            plan.Clear();
            if (state != CrewState.dead)
            {
                state = CrewState.idle;
            }
        }

        /// <summary>
        /// Applies a hit at `spot` from `direction`. For example, with a damage reduction of 5 and
        /// no shield points, 12 damage on 100 health removes 7, while 100 damage kills.
        /// </summary>
        public void applyDamage(int damage, Vector2 spot, Vector2 direction)
        {
            bool blood = true;
            if (heldArmor != null)
            {
                // Armor takes its reduction off each hit but lets at least 1 point through. The
                // lethal check still uses the unreduced damage, so a hit of at least `health`
                // kills regardless of armor.
                uint reduced_damage = (uint)Math.Max(damage - heldArmor.damageReduction, 1);

                // While any shield points remain, each hit costs exactly one point and no health,
                // whatever the damage.
                if (shieldPoints > 0)
                {
                    if (CONFIG.rendering)
                    {
                        PARTICLE.systems[19].addParticle(new Vector3(position, 0), Vector3.Zero, SCREEN_MANAGER.VectorToAngle(direction), 20);
                    }
                    shieldPoints -= 1;
                    blood = false;
                    // Armored crew drop repair, extinguish and operate tasks when hit. Unarmored
                    // crew drop only operate tasks.
                    if (state == CrewState.operating || state == CrewState.repairing || state == CrewState.extinguishing)
                    {
                        goalFailed();
                    }
                }
                else if (damage >= health)
                {
                    this.kill();
                }
                else
                {
                    health -= (byte)reduced_damage;
                    if (state == CrewState.operating || state == CrewState.repairing || state == CrewState.extinguishing)
                    {
                        goalFailed();
                    }
                }
            }
            else if (damage >= health)
            {
                kill();
            }
            else
            {
                health -= (byte)damage;
                if (state == CrewState.operating)
                {
                    goalFailed();
                }
            }
            // Effects only play in the cosm being viewed. Blood is skipped when a shield took the
            // hit.
            if (currentCosm == PROCESS_REGISTER.currentCosm)
            {
                if (blood)
                {
                    // Splash speed is a random value from 0.2 to 1.2, applied along the normalized
                    // direction.
                    float speed = (float)RANDOM.NextDouble() + 0.2f;
                    BloodSplash.emit(new Vector3(spot.X, spot.Y, 0), Vector2.Normalize(direction) * speed);//blood
                }
                if(this == PLAYER.avatar)
                {
                    SCREEN_MANAGER.playerDamaged();
                }
            }
        }

        /// <summary>
        /// Needs a held skill. Crew without a team attack the first living crew of another faction
        /// within 600 px. Teamed, non-passive crew do the same with extra filters. If no crew was
        /// chosen, the closest monster is chosen.
        /// </summary>
        private void findTargets()
        {
            if (heldSkill != null)
            {
                bool crewTarget = false;
                if (team == null)
                {
                    foreach (Crew crew in currentCosm.crew.Values)
                    {
                        if (crew.faction != this.faction && crew.state != CrewState.dead)
                        {
                            if (Vector2.Distance(crew.position, position) < 600)
                            {
                                // Crew do not start fights on stations that appear as economy
                                // nodes.
                                if (currentCosm.isStation)
                                {
                                    if (PLAYER.currentWorld != null)
                                    {
                                        if (PLAYER.currentWorld.economy != null)
                                        {
                                            if (currentCosm.ship != null)
                                            {
                                                foreach (EconomyNode node in PLAYER.currentWorld.economy.nodes)
                                                {
                                                    if (node.id == currentCosm.ship.id)
                                                    {
                                                        // Returning here also skips the monster search for
                                                        // this check.
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                attackTarget(crew);
                                crewTarget = true;
                                break;
                            }
                        }
                    }
                }
                else if (!isPassive)
                {
                    foreach (Crew enemy in currentCosm.crew.Values)
                    {
                        // Teamed crew ignore faction 9. On stations they only attack factions
                        // listed as team threats.
                        if (enemy.faction != this.faction && enemy.faction != 9 && enemy.state != CrewState.dead)
                        {
                            if (Vector2.Distance(enemy.position, position) < 600)
                            {
                                if (currentCosm.isStation)
                                {
                                    if (!team.threats.Contains(enemy.faction))
                                    {
                                        // As above, this return also skips the monster search.
                                        return;
                                    }
                                }
                                attackTarget(enemy);
                                crewTarget = true;
                                break;
                            }
                        }
                    }
                }
                if (!crewTarget)
                {
                    Monster monster = null;
                    foreach (Monster m in currentCosm.monsters)
                    {
                        // The first monster must be within 600 px. Any later one replaces it if
                        // closer than the current pick.
                        if (monster == null)
                        {
                            if (Vector2.Distance(m.position, position) < 600)
                            {
                                monster = m;
                            }
                        }
                        else if (Vector2.Distance(m.position, position) < Vector2.Distance(monster.position, position))
                        {
                            monster = m;
                        }
                    }
                    if (monster != null)
                    {
                        attackTarget(monster);
                    }
                }
            }
        }

        /// <summary>
        /// Clearing `strafeSpot` makes `attack` choose a fresh strafe position for the new target.
        /// </summary>
        public void attackTarget(ShipActor t)
        {
            goal = t;
            state = CrewState.attacking;
            strafeSpot = Vector2.Zero;
        }
        /// <summary>
        /// One frame of combat against `goal`: drop targets that are gone, make sure a hitscan gun
        /// is held, then either shoot and strafe while in sight or chase the target without sight.
        /// </summary>
        private void attack(float elapsed)
        {
            if (goal.GetType() == typeof(Crew))
            {
                Crew enemy = goal as Crew;
                if (enemy.state == CrewState.dead || enemy.currentCosm != currentCosm)
                {
                    goalCompleted();
                }
                else if (!currentCosm.crew.ContainsKey(enemy.id))
                {
                    goalCompleted();
                }
                else if (heldSkill != null && heldSkill.GetType() == typeof(HitScanShoot))
                {
                    floatRegister += elapsed;
                    // LOS is tested every 0.3 s. `floatRegister` is 0 only on the frame of a test,
                    // and the re-path branches below run on that frame.
                    if (floatRegister > 0.3f)
                    {
                        floatRegister = 0;
                        targetLOS = testLOS(enemy.position, currentCosm);
                    }
                    if (targetLOS)
                    {
                        target = enemy.position;
                        Vector2 dir = target - position;
                        // +PI/2 converts the atan2 heading into sprite rotation, whose zero points
                        // up.
                        rotation = (float)Math.Atan2(dir.Y, dir.X) + (float)(Math.PI / 2);
                        // `activate` is called every frame while the target is in sight.
                        heldSkill.activate(this, currentCosm, target);
                        if (strafeSpot == Vector2.Zero)
                        {
                            // The strafe spot is chosen once and walked to at a third of normal
                            // speed while still firing. When it is reached it is reset to zero, so
                            // a new one is picked.
                            int possibilities = 0;
                            int currNode = currentCosm.nodeAt(position);
                            if (currNode == -1)
                            {
                                return;
                            }
                            SmartNode nodey = currentCosm.smartNodes[currNode];
                            for (int i = 0; i < 8; i++)
                            {
                                if (nodey.neighbors[i] != null && nodey.neighbors[i].passable)
                                {
                                    possibilities++;
                                }
                            }
                            // With no passable neighbours `possibilities` is 0 and `Next(0)`
                            // yields 0. The loop then runs to index 7 unless a check below returns
                            // first.
                            int choice = RANDOM.Next(possibilities);
                            int randNode = -1;
                            int hitSomething = -1;
                            // Picks the `choice`-th passable neighbour, counting from zero. For
                            // example, with passable neighbours at 1, 4 and 6 and `choice` 1, this
                            // stops at `randNode` 4.
                            while (hitSomething < choice && randNode < 7)
                            {
                                randNode++;
                                if (nodey.neighbors[randNode] != null && nodey.neighbors[randNode].passable)
                                {
                                    hitSomething++;
                                }
                            }
                            if (nodey.neighbors[randNode] == null || !nodey.neighbors[randNode].passable)
                            {
                                // If the pick is not passable, there is no strafe spot this frame,
                                // and another pick is tried on the next frame.
                                return;
                            }
                            strafeSpot = currentCosm.walkingLocation(nodey.neighbors[randNode].index);
                        }
                        else
                        {
                            // Strafing moves at a third of walking speed and snaps onto the spot
                            // once it is within one step.
                            float moveIncrement = speed / 3 * elapsed;
                            if (Vector2.Distance(position, strafeSpot) < moveIncrement)
                            {
                                position = strafeSpot;
                                strafeSpot = Vector2.Zero;
                            }
                            else
                            {
                                position += Vector2.Normalize(strafeSpot - position) * moveIncrement;
                            }
                        }
                    }
                    else
                    {
                        // Losing sight cancels strafing and switches to chasing.
                        strafeSpot = Vector2.Zero;
                        if (path != null)
                        {
                            if (path.Count > 1)
                            {
                                //check if path is outdated;
                                if (floatRegister == 0)
                                {
                                    target = currentCosm.walkingLocation(path.First());
                                    // `First()` is the path's destination. If the target has moved
                                    // more than 16 tiles from it, a new path is plotted.
                                    if (Vector2.Distance(target, enemy.position) > tileSize * 16)
                                    {
                                        // Converts the target's pixel position to a tile index
                                        // with row stride `width`, which `plotTilePath` then turns
                                        // into a node index.
                                        int aproxIndx = (int)(enemy.position.X / tileSize);
                                        int yC = (int)(enemy.position.Y / tileSize);
                                        int tIndx = aproxIndx + yC * currentCosm.width;
                                        path = plotTilePath(tIndx, 1);
                                        if (path == null)
                                        {
                                            return;
                                        }
                                        else
                                        {
                                            ETA = path.Count;
                                        }
                                    }
                                }
                                goTo(1, elapsed);
                            }
                            else if (floatRegister == 0)
                            {
                                // With one node or fewer left on the path, test frames plot a new
                                // path instead of walking.
                                int aproxIndx = (int)(enemy.position.X / tileSize);
                                int yC = (int)(enemy.position.Y / tileSize);
                                int tIndx = aproxIndx + yC * currentCosm.width;
                                try
                                {
                                    path = plotTilePath(tIndx, 1);
                                }
                                catch
                                {
                                    return;
                                }
                                if (path == null)
                                {
                                    return;
                                }
                                ETA = path.Count;
                            }
                        }
                        else
                        {
                            if (floatRegister == 0)
                            {
                                int aproxIndx = (int)(enemy.position.X / tileSize);
                                int yC = (int)(enemy.position.Y / tileSize);
                                int tIndx = aproxIndx + yC * currentCosm.width;
                                try
                                {
                                    path = plotTilePath(tIndx, 1);
                                }
                                catch
                                {
                                    return;
                                }
                                if (path == null)
                                {
                                    return;
                                }
                                ETA = path.Count;
                            }
                        }
                    }
                }
                else
                {
                    // Without a hitscan skill, the frame is spent trying to equip a gun.
                    selectGun();
                }
            }
            else if (goal.GetType() == typeof(Monster))
            {
                // Monsters follow the same flow as crew targets, but the target is only dropped
                // when `prey.dead` is set.
                Monster prey = goal as Monster;
                if (prey.dead)
                {
                    goalCompleted();
                }
                else if (heldSkill != null && heldSkill.GetType() == typeof(HitScanShoot))
                {
                    floatRegister += elapsed;
                    if (floatRegister > 0.3f)
                    {
                        floatRegister = 0;
                        targetLOS = testLOS(prey.position, currentCosm);
                    }
                    if (targetLOS)
                    {
                        target = prey.position;
                        Vector2 dir = target - position;
                        rotation = (float)Math.Atan2(dir.Y, dir.X) + (float)(Math.PI / 2);
                        heldSkill.activate(this, currentCosm, target);
                        if (strafeSpot == Vector2.Zero)
                        {
                            int possibilities = 0;
                            int currNode = currentCosm.nodeAt(position);
                            if (currNode == -1)
                            {
                                return;
                            }
                            SmartNode nodey = currentCosm.smartNodes[currNode];
                            for (int i = 0; i < 8; i++)
                            {
                                if (nodey.neighbors[i] != null && nodey.neighbors[i].passable)
                                {
                                    possibilities++;
                                }
                            }
                            int choice = RANDOM.Next(possibilities);
                            int randNode = -1;
                            int hitSomething = -1;
                            while (hitSomething < choice && randNode < 7)
                            {
                                randNode++;
                                if (nodey.neighbors[randNode] != null && nodey.neighbors[randNode].passable)
                                {
                                    hitSomething++;
                                }
                            }
                            if (nodey.neighbors[randNode] == null || !nodey.neighbors[randNode].passable)
                            {
                                return;
                            }
                            strafeSpot = currentCosm.walkingLocation(nodey.neighbors[randNode].index);
                        }
                        else
                        {
                            float moveIncrement = speed / 3 * elapsed;
                            if (Vector2.Distance(position, strafeSpot) < moveIncrement)
                            {
                                position = strafeSpot;
                                strafeSpot = Vector2.Zero;
                            }
                            else
                            {
                                position += Vector2.Normalize(strafeSpot - position) * moveIncrement;
                            }
                        }
                    }
                    else
                    {
                        strafeSpot = Vector2.Zero;
                        if (path != null)
                        {
                            if (path.Count > 1)
                            {
                                //check if path is outdated;
                                if (floatRegister == 0)
                                {
                                    target = currentCosm.walkingLocation(path.First());
                                    if (Vector2.Distance(target, prey.position) > tileSize * 16)
                                    {
                                        int aproxIndx = (int)(prey.position.X / tileSize);
                                        int yC = (int)(prey.position.Y / tileSize);
                                        int tIndx = aproxIndx + yC * currentCosm.width;
                                        path = plotTilePath(tIndx, 1);
                                        if (path == null)
                                        {
                                            return;
                                        }
                                        else
                                        {
                                            ETA = path.Count;
                                        }
                                    }
                                }
                                goTo(1, elapsed);
                            }
                            else if (floatRegister == 0)
                            {
                                int aproxIndx = (int)(prey.position.X / tileSize);
                                int yC = (int)(prey.position.Y / tileSize);
                                int tIndx = aproxIndx + yC * currentCosm.width;
                                try
                                {
                                    path = plotTilePath(tIndx, 1);
                                }
                                catch
                                {
                                    return;
                                }
                                if (path == null)
                                {
                                    return;
                                }
                                ETA = path.Count;
                            }
                        }
                        else
                        {
                            if (floatRegister == 0)
                            {
                                int aproxIndx = (int)(prey.position.X / tileSize);
                                int yC = (int)(prey.position.Y / tileSize);
                                int tIndx = aproxIndx + yC * currentCosm.width;
                                try
                                {
                                    path = plotTilePath(tIndx, 1);
                                }
                                catch
                                {
                                    return;
                                }
                                if (path == null)
                                {
                                    return;
                                }
                                ETA = path.Count;
                            }
                        }

                    }
                }
            }
            else
            {
                // Any other goal type ends the attack.
                goalFailed();
            }
        }
        private bool testLOS(Vector2 target , MicroCosm cosm)
        {
            float d = 0;
            float nodeTest = Vector2.Distance(position, target);
            // A target on the same spot is always in sight.
            if (nodeTest == 0)
            {
                return true;
            }
            // The ray is sampled every 8 px. A tile in bounds that blocks air and has A above 0
            // blocks sight, and samples outside the map are ignored.
            float div = 8;
            Vector2 inc = Vector2.Normalize(target - position) * div;
            Vector2 current = position;
            // The last sample can fall up to 8 px beyond the target, so that tile is tested too.
            while (d < nodeTest)//raytrace the view area based on our current position
            {
                current += inc;
                d += div;
                int indx = (int)(current.X / tileSize);
                int yC = (int)(current.Y / tileSize);
                if (indx >= 0 && indx < cosm.width && yC >= 0 && yC < cosm.height)
                {
                    int tIndx = indx + yC * cosm.width;
                    // `tiles` uses a row stride of `width`, unlike the node grid's `width - 1`.
                    if (cosm.tiles[tIndx].airBlocking && cosm.tiles[tIndx].A > 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Walks the path at `speed * rateMod`. A null or empty path completes the goal at once,
        /// which is how an empty path from `plotPath` finishes.
        /// </summary>
        public void goTo(float rateMod, float elapsed)
        {
            walkTimer += elapsed;
            // Movement is applied in chunks of at least 0.01 s. `speed * walkTimer` then covers
            // every frame since the last move, and the timer is reset at the end.
            if (walkTimer > 0.01)
            {
                if (path != null)
                {
                    if (path.Count > 0)
                    {
                        // The path is stored destination-first, so `Last()` is always the next
                        // node to walk to. A node that has become impassable aborts the whole
                        // goal.
                        if (currentCosm.smartNodes[path.Last()].passable == true)
                        {
                            target = currentCosm.walkingLocation(path.Last());
                            // For example, speed 175 over 0.02 s gives a 3.5 px budget, halved for
                            // wandering crew.
                            float moveIncrement = speed * walkTimer;
                            moveIncrement *= rateMod;
                            if (moveIncrement == 0)
                            {
                                return;
                            }
                            Vector2 dir = target - position;
                            // A NaN direction means the position or the target is corrupt. The
                            // crew is parked at zero and the cosm is flagged not alive rather than
                            // moving further.
                            if (float.IsNaN(dir.X))
                            {
                                position = Vector2.Zero;
                                currentCosm.alive = false;
                                return;
                            }
                            // Spends the whole move budget for this step, hopping across as many
                            // waypoints as it covers. Each reached waypoint's distance is
                            // subtracted, so no movement is lost at corners.
                            while (dir.Length() <= moveIncrement)
                            {
                                // ETA counts the remaining waypoints. When it reaches 1 the final
                                // node has been reached, the path is dropped and the goal
                                // completes, which may dequeue the next planned goal.
                                if (ETA > 1)
                                {
                                    position = target;
                                    if (float.IsNaN(position.X))
                                    {
                                        position = Vector2.Zero;
                                        currentCosm.alive = false;
                                        return;
                                    }
                                    moveIncrement -= dir.Length();
                                    path.Remove(path.Last());
                                    ETA--;
                                    target = currentCosm.walkingLocation(path.Last());
                                    dir = (target - position);
                                    if (float.IsNaN(dir.X))
                                    {
                                        position = Vector2.Zero;
                                        currentCosm.alive = false;
                                        return;
                                    }
                                    // Sprites face up, so +PI/2 turns the atan2 angle, which is
                                    // measured from +X, into sprite rotation. The same offset is
                                    // used wherever `rotation` is set from a direction.
                                    rotation = (float)Math.Atan2(dir.Y, dir.X) + (float)(Math.PI / 2);
                                }
                                else
                                {
                                    position = target;
                                    if (float.IsNaN(position.X))
                                    {
                                        position = Vector2.Zero;
                                        currentCosm.alive = false;
                                        return;
                                    }
                                    path = null;
                                    moveIncrement = 0;
                                    goalCompleted();
                                    break;
                                }
                            }
                            // Nothing is left to move when the path finished in the loop above or
                            // the budget was used up exactly.
                            if (ETA < 1 || moveIncrement <= 0)
                            {
                                //do nothing
                            }
                            else
                            {
                                // `dir` still points at the current waypoint, so it is normalized
                                // and the remaining budget is spent moving toward it.
                                if (dir != Vector2.Zero)
                                {
                                    dir = Vector2.Normalize(dir);
                                }
                                position += dir * moveIncrement;
                                
                                rotation = (float)Math.Atan2(dir.Y, dir.X) + (float)(Math.PI / 2);
                            }
                        }
                        else
                        {
                            goalFailed();
                        }
                    }
                    else
                    {
                        goalCompleted();
                    }
                }
                else
                {
                    goalCompleted();
                }
                // Reset whenever the 0.01 s threshold was passed, whether or not the crew actually
                // moved.
                walkTimer = 0;
            }
        }
        public void interpolate(float elapsed)
        {
            if (position != interpPosition)
            {
                // Eases toward the network position at walking speed, snapping once within one
                // step.
                float moveIncrement = speed * elapsed;
                if (Vector2.Distance(position, interpPosition) < moveIncrement)
                {
                    position = interpPosition;
                }
                else
                {
                    position += Vector2.Normalize(interpPosition - position) * moveIncrement;
                }
            }
            // The sprite frames are refreshed on every call, even when the crew is not being
            // viewed.
            updateArt(elapsed);
        }

        /// <summary>
        /// Lets each of the four tiles around the crew's node react to it. Any exception here is
        /// swallowed, so a position off the node grid trips nothing.
        /// </summary>
        public void trip()
        {
            try
            {
                if (currentCosm != null)
                {
                    if (currentCosm.smartNodes != null)
                    {
                        SmartNode node = currentCosm.smartNodes[currentCosm.nodeAt(position)];
                        if (node.topLeft != null)
                        {
                            node.topLeft.trip(this, currentCosm);
                        }
                        if (node.topRight != null)
                        {
                            node.topRight.trip(this, currentCosm);
                        }
                        if (node.botLeft != null)
                        {
                            node.botLeft.trip(this, currentCosm);
                        }
                        if (node.botRight != null)
                        {
                            node.botRight.trip(this, currentCosm);
                        }
                    }
                }
            }
            catch
            {

            }
        }

        public void findAir()
        {
            if (currentCosm == null)
            {
                return;
            }
            // Node costs and parents are reset over the first `travelLength` nodes before the
            // flood.
            currentCosm.markNodesDirty();
            int yStep = currentCosm.width - 1;
            // The node grid has a row stride of `width - 1`. Subtracting `yStep + 1` moves the
            // start one row up and one column left of the pixel-derived cell. For example, width
            // 10 at tile cell (5, 4) gives 5 + 4 * 9 = 41, minus 10, so node 31.
            int start = ((int)position.X / tileSize + ((int)position.Y / tileSize) * yStep);
            start -= yStep + 1;
            bool found = false;
            List<SmartNode> scanRing = new List<SmartNode>();
            for (int i = 0; i < currentCosm.travelLength; i++)
            {
                if(currentCosm.smartNodes[i] != null)
                {
                    currentCosm.smartNodes[i].reset();
                }
            }
            if (start >= 0 && start < currentCosm.smartNodes.Length)
            {
                if (currentCosm.smartNodes[start] != null)
                {
                    // A best-first flood from the start node until a node with air is reached. The
                    // sort keeps the lowest cost first, so the nearest air is found.
                    currentCosm.smartNodes[start].cost = 10;
                    scanRing.Add(currentCosm.smartNodes[start]);
                    while (!found)
                    {
                        if (scanRing.Count > 0)
                        {
                            scanRing.Sort();

                            if (!scanRing.First().hasAir)
                            {
                                scanRing.First().visited = true;
                                scanRing.First().addNeighbors(scanRing);
                                scanRing.Remove(scanRing.First());
                            }
                            else
                            {
                                found = true;
                            }
                        }
                        else
                        {
                            // An empty scan ring means no air can be reached, and the crew is
                            // killed below.
                            found = true;
                        }
                    }
                    try
                    {
                        path = new List<int>();
                        if (scanRing.Count > 0)
                        {
                            SmartNode goss = scanRing[0];
                            // The goal becomes the air node's index. `animate` sets `ETA` from the
                            // path, and arrival through `goTo` sets the state to idle.
                            goal = goss.index;
                            // The path runs back along parents from the air node, destination
                            // first, and the start node is left out.
                            while (goss.parent != null)
                            {
                                path.Add(goss.index);
                                goss = goss.parent;
                            }
                        }
                        else
                        {
                            this._kill();
                        }
                    }
                    catch
                    {
                        this._kill();
                    }
                }
            }
        }

        /// <summary>
        /// Takes candidate tile indices and returns the one given as a goal, or -1. A candidate
        /// already in range wins at once. Otherwise the crew floods outward for the nearest node
        /// marked with a task and air, and takes the first candidate within range of that node.
        /// </summary>
        public int assignClosest(List<int> tiles)
        {
            currentCosm.markNodesDirty();
            foreach (int potential in tiles)
            {
                // An assigned tile already in reach is taken without searching.
                if (checkRange(currentCosm.tiles[potential]))
                {
                    setGoal(currentCosm.tiles[potential]);
                    return potential;
                }
            }
            int yStep = currentCosm.width - 1;
            // Same start-node arithmetic as in `findAir`: stride `width - 1`, then shifted one
            // node up and left.
            int start = ((int)position.X / tileSize + ((int)position.Y / tileSize) * yStep);
            start -= yStep + 1;
            bool found = false;
            bool taskFound = false;
            List<SmartNode> scanRing = new List<SmartNode>();
            for (int i = 0; i < currentCosm.travelLength; i++)
            {
                currentCosm.smartNodes[i].reset();
            }
            currentCosm.smartNodes[start].cost = 10;
            scanRing.Add(currentCosm.smartNodes[start]);
            while (!found && !taskFound)
            {
                if (scanRing.Count > 0)
                {
                    scanRing.Sort();

                    SmartNode swat = scanRing.First();
                    // The search walks outward to the nearest node that has both a task and air.
                    if (!swat.hasTask || !swat.hasAir)
                    {
                        scanRing.First().visited = true;
                        scanRing.First().addNeighbors(scanRing);
                        scanRing.Remove(scanRing.First());
                    }
                    else
                    {
                        taskFound = true;
                    }
                }
                else
                {
                    found = true;
                }
            }
            if (taskFound)
            {
                // The flood stops with the matching node at the front of the sorted ring.
                SmartNode goss = scanRing[0];
                Vector2 destination = currentCosm.walkingLocation(goss.index);
                foreach (int potential in tiles)
                {
                    if (checkRange(destination, currentCosm.tiles[potential]))
                    {
                        setGoal(currentCosm.tiles[potential]);
                        return potential;
                    }
                }
                //fail to get proper tasks
                scanRing[0].hasTask = false;
            }
            return -1;
        }

        /// <summary>
        /// A greedy alternative to `plotPath`: five queues ranked by how much each step closes the
        /// distance to `d`. It returns a destination-first list like `plotPath`, or null.
        /// </summary>
        public List<int> plotPath2(int d, int proximity)
        {
            if (isPlayer)
            {
                return null;
            }
            int width = currentCosm.width - 1;
            // Same start-node arithmetic as in `findAir`. The range check after it rejects
            // positions whose shifted index falls outside `smartNodes`.
            int start = ((int)position.X / tileSize + ((int)position.Y / tileSize) * width);
            start -= width + 1;
            if (start < 0 || start >= currentCosm.smartNodes.Length)
            {
                return null;
            }
            currentCosm.resetNodes();
            currentCosm.markNodesDirty();
            int xD = d % width;
            int yD = d / width;
            Queue<SmartNode> queue1 = new Queue<SmartNode>();
            Queue<SmartNode> queue2 = new Queue<SmartNode>();
            Queue<SmartNode> queue3 = new Queue<SmartNode>();
            Queue<SmartNode> queue4 = new Queue<SmartNode>();
            Queue<SmartNode> queue5 = new Queue<SmartNode>();
            SmartNode start1 = currentCosm.smartNodes[start];
            queue5.Enqueue(start1); // Enqueue the first room
            SmartNode result = null;
            bool noResult = true;
            while (noResult)
            {
                SmartNode current = null;
                if (queue5.Count > 0)
                {
                    current = queue5.Dequeue();
                }
                else if (queue4.Count > 0)
                {
                    current = queue4.Dequeue();
                }
                else if (queue3.Count > 0)
                {
                    current = queue3.Dequeue();
                }
                else if (queue2.Count > 0)
                {
                    current = queue2.Dequeue();
                }
                else if (queue1.Count > 0)
                {
                    current = queue1.Dequeue();
                }
                else
                {
                    return null;
                }
                // Nodes are marked visited when taken from a queue. Only neighbours seen for the
                // first time (cost 0) are queued.
                current.visited = true;
                int xS = Math.Abs(xD - current.index % width);
                int yS = Math.Abs(yD - current.index / width);
                int currentDist = xS + yS;
                for (int i = 0; i < 8; i++)
                {
                    if (current.neighbors[i] != null)
                    {
                        SmartNode neighbor = current.neighbors[i];
                        // Diagonal neighbours (0, 2, 5 and 7) cost 14 and straight ones cost 10,
                        // about 10 times the square root of 2 versus 10.
                        int distMod = 10;
                        switch (i)
                        {
                            case 0:
                                distMod = 14;
                                break;
                            case 1:
                                distMod = 10;
                                break;
                            case 2:
                                distMod = 14;
                                break;
                            case 3:
                                distMod = 10;
                                break;
                            case 4:
                                distMod = 10;
                                break;
                            case 5:
                                distMod = 14;
                                break;
                            case 6:
                                distMod = 10;
                                break;
                            case 7:
                                distMod = 14;
                                break;
                        }
                        if (neighbor.passable && !neighbor.visited)
                        {
                            if (neighbor.cost > current.cost + distMod)
                            {
                                neighbor.cost = current.cost + distMod;
                                neighbor.parent = current;
                            }
                            else if (neighbor.cost == 0)
                            {
                                neighbor.cost = current.cost + distMod;
                                neighbor.parent = current;
                                xS = Math.Abs(xD - neighbor.index % width);
                                yS = Math.Abs(yD - neighbor.index / width);
                                int dist = xS + yS;
                                // Reaching within `proximity` nodes of the target ends the search
                                // at that neighbour.
                                if (dist <= proximity)
                                {
                                    noResult = false;
                                    result = neighbor;
                                }
                                else
                                {
                                    // Neighbours are bucketed by how much they close the Manhattan
                                    // distance to the target. Queue 5 (closer by 2) is always
                                    // drained first, which gives a greedy search.
                                    switch (currentDist - dist)
                                    {
                                        case 2:
                                            queue5.Enqueue(neighbor);
                                            break;
                                        case 1:
                                            queue4.Enqueue(neighbor);
                                            break;
                                        case 0:
                                            queue3.Enqueue(neighbor);
                                            break;
                                        case -1:
                                            queue2.Enqueue(neighbor);
                                            break;
                                        default:
                                            queue1.Enqueue(neighbor);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (result != null)
            {
                List<int> rPath = new List<int>();
                SmartNode current = result;
                while (current.parent != null)
                {
                    rPath.Add(current.index);
                    current = current.parent;
                }
                return rPath;
            }
            return null;
        }

        public List<int> plotTilePath(int d, int proximity)
        {
            // Converts a tile index into a node index. Tiles use a row stride of
            // `currentCosm.width` and nodes use `width - 1`, so one is taken off per row. For
            // example, with width 10, tile 23 (row 2, column 3) becomes 23 - 2 = 21, which is 2 *
            // 9 + 3 in the node grid.
            int o = d - d / currentCosm.width;
            // The tolerance is widened by two nodes. The caller then only has to get within reach
            // of the tile, not onto it.
            return plotPath(o, proximity + 2);
        }
        /// <summary>
        /// Breadth-first search over the node grid from the crew's node toward node `d`, stopping
        /// at the first node taken from the queue that is within `proximity` Manhattan distance.
        /// Returns null for players, starts off the grid, no route, or any exception. A start
        /// already within range gives an empty list.
        /// </summary>
        public List<int> plotPath(int d, int proximity)
        {
            try
            {
                if (isPlayer)
                {
                    return null;
                }
                int width = currentCosm.width - 1;
                int start = currentCosm.nodeAt(position);
                if (start < 0 || start >= currentCosm.smartNodes.Length)
                {
                    return null;
                }
                int xD = d % width;
                int yD = d / width;
                bool noResult = true;
                Queue<SmartNode> queue1 = new Queue<SmartNode>();
                // Costs, parents and visited flags live on the cosm's nodes, so they are reset
                // before each search.
                currentCosm.resetNodes();
                currentCosm.markNodesDirty();
                SmartNode start1 = currentCosm.smartNodes[start];

                if (start1.passable == false)
                {
                    // Standing on an impassable node in the flow-field ship snaps the crew to the
                    // nearest passable neighbour before searching.
                    if (currentCosm.ship != null && currentCosm.ship.id == PROCESS_REGISTER.flowField.id)
                    {
                        //find the nearest valid walking position to lerp towards
                        float smallDist = 300;
                        // The 300 starting distance is replaced by the first passable neighbour
                        // found, because of the `smallSpot == null` test.
                        SmartNode smallSpot = null;
                        foreach (SmartNode neighbor in start1.neighbors)
                        {
                            if (neighbor.passable)
                            {
                                float tDist = Vector2.Distance(currentCosm.walkingLocation(neighbor.index), position);
                                if (smallSpot == null || tDist < smallDist)
                                {
                                    smallSpot = neighbor;
                                    smallDist = tDist;
                                }
                            }
                        }
                        if(smallSpot != null)
                        {
                            start1 = smallSpot;
                            position = currentCosm.walkingLocation(start1.index);
                        }
                    }
                }
                // A start cost of 10 keeps the start node from looking unreached, since 0 marks
                // nodes not yet seen.
                start1.cost = 10;
                queue1.Enqueue(start1); // Enqueue the first room
                SmartNode result = null;
                while (noResult)
                {
                    if (queue1.Count > 0)
                    {
                        SmartNode current = queue1.Dequeue();
                        // A node counts as reached when its Manhattan distance to the target in
                        // the node grid is within `proximity`.
                        if (Math.Abs(xD - current.index % width) + Math.Abs(yD - current.index / width) > proximity)
                        {
                            current.visited = true;
                            for (int i = 0; i < 8; i++)
                            {
                                if (current.neighbors[i] != null)
                                {
                                    SmartNode neighbor = current.neighbors[i];
                                    int distMod = 10;
                                    switch (i)
                                    {
                                        case 0:
                                            distMod = 14;
                                            break;
                                        case 1:
                                            distMod = 10;
                                            break;
                                        case 2:
                                            distMod = 14;
                                            break;
                                        case 3:
                                            distMod = 10;
                                            break;
                                        case 4:
                                            distMod = 10;
                                            break;
                                        case 5:
                                            distMod = 14;
                                            break;
                                        case 6:
                                            distMod = 10;
                                            break;
                                        case 7:
                                            distMod = 14;
                                            break;
                                    }
                                    if (neighbor.passable && !neighbor.visited)
                                    {
                                        // A cheaper route only updates the parent. Nodes enter the
                                        // queue once, when first reached.
                                        if (neighbor.cost > current.cost + distMod)
                                        {
                                            neighbor.cost = current.cost + distMod;
                                            neighbor.parent = current;
                                        }
                                        else if (neighbor.cost == 0)
                                        {
                                            neighbor.cost = current.cost + distMod;
                                            neighbor.parent = current;
                                            queue1.Enqueue(neighbor);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            result = current;
                            noResult = false;
                        }
                    }
                    else
                    {
                        noResult = false;
                    }
                }
                // Without a result the search ran out of nodes, and null is returned.
                if (result != null)
                {
                    List<int> rPath = new List<int>();
                    SmartNode current = result;
                    // The result is destination-first and leaves out the start node. `goTo`
                    // consumes it from the end.
                    while (current.parent != null)
                    {
                        rPath.Add(current.index);
                        current = current.parent;
                    }
                    return rPath;
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Per-tick update while outside: drifts by `velocity`, faces `rotation` with every body
        /// part, uses armor oxygen once per whole second, and keeps the state idle unless health
        /// reached 0.
        /// </summary>
        public void updateExternal(float elapsed)
        {
            position += velocity * elapsed;
            legRotation = rotation;
            headRotation = rotation;
            torsoRotation = rotation;
            // While outside, the EVA grace is kept topped up at 1.5 s. It counts down again once
            // regular updates resume.
            evaGrace = 1.5f;
            suffocating = false;

            // `walkTimer` serves here as the one-second oxygen clock.
            walkTimer += elapsed;
            if (walkTimer >= 1)
            {
                walkTimer = 0;
                // Each second outside uses 8 oxygen from the armor. Any shortfall costs 8 health
                // per missing unit. For example, with 3 oxygen left, 5 are missing and 40 health
                // is lost. The most is 64, which still fits in a byte.
                byte oxyDamage = 8;
                if (heldArmor != null)
                {
                    if (oxyDamage <= heldArmor.oxygen)
                    {
                        heldArmor.oxygen -= oxyDamage;
                        oxyDamage = 0;
                    }
                    else if (heldArmor.oxygen > 0)
                    {
                        oxyDamage -= (byte)heldArmor.oxygen;
                        heldArmor.oxygen = 0;
                    }
                }
                if (oxyDamage > 0)
                {
                    oxyDamage *= 8;
                    if (health <= oxyDamage)
                    {
                        health = 0;
                    }
                    else
                    {
                        health -= oxyDamage;
                    }
                }
            }

            // Outside, the legs always show the standing frame.
            forewardWalkIndex = walkIdleFrame;
            legsource = SCREEN_MANAGER.getSheetAnimSource(forewardWalkIndex, 6, 82, 82);
            // Running out of health outside triggers the deferred death at the end of this call.
            if (health == 0)
            {
                kill();
            }
            else
            {
                state = CrewState.idle;
            }
            if (timeToDie)
            {
                _kill();
            }
        }

        /// <summary>
        /// Origins for the external marker art, shared by every crew.
        /// </summary>
        public static Vector2 evaUnderOrig = new Vector2(57, 57);
        public static Vector2 evaUnderNeturalOrig = new Vector2(25, 25);
        public static Vector2 evaVectorOrig = new Vector2(6, 54);

        private Vector2 evaSpeedPos = new Vector2(38, 10);
        public static Vector2 evaNamePos = new Vector2(24, -6);
        private Color speedColor = new Color(130, 185, 193, 255);

        /// <summary>
        /// Draws three `MenuArt` layers at 0.8 times `scaleFactor`, the middle one turned by
        /// `legRotation`, then a speed label, then the body layers at fixed small scales that
        /// ignore `scaleFactor`.
        /// </summary>
        public void drawExternal(SpriteBatch batch, float scaleFactor)
        {
            Vector2 hold = position;
            batch.Draw(SCREEN_MANAGER.MenuArt[196],
                hold,
                null,
                Color.White,
                0,
                evaUnderOrig,
                0.8f * scaleFactor,
                SpriteEffects.None,
                0);
            batch.Draw(SCREEN_MANAGER.MenuArt[199],
                hold,
                null,
                Color.White,
                legRotation,
                evaVectorOrig,
                0.8f * scaleFactor,
                SpriteEffects.None,
                0);
            batch.Draw(SCREEN_MANAGER.MenuArt[200],
                hold,
                null,
                Color.White,
                0,
                evaUnderOrig,
                0.8f * scaleFactor,
                SpriteEffects.None,
                0);
            // The speed label is the length of the velocity, rounded to one decimal.
            SCREEN_MANAGER.DrawString(batch, SCREEN_MANAGER.FFMed, Math.Round(velocity.Length(), 1) + " m/s", hold + evaSpeedPos * scaleFactor, speedColor, 0, Vector2.Zero, scaleFactor, SpriteEffects.None, 0);
            // The legs always use sheet 10. Equipment only changes the torso sheet and the head
            // column.
            batch.Draw(SCREEN_MANAGER.AnimSheets[10],
                hold,
                legsource,
                Color.White,
                legRotation,
                legOrigin + legsExtraOffset,
                0.0625f,
                SpriteEffects.None,
                0);
            batch.Draw(SCREEN_MANAGER.AnimSheets[torsoSheet],
                hold,
                torsoSource,
                Color.White,
                torsoRotation,
                legOrigin,
                0.0625f,
                SpriteEffects.None,
                0);
            if (pointingLerp == 1)
            {
                if (this.heldItem != null && heldItem.type == InventoryItemType.gun)
                {

                    batch.Draw(SCREEN_MANAGER.AnimSheets[weaponSheet],
                        hold,
                        weaponSource,
                        Color.White,
                        torsoRotation,
                        weaponOrigin,
                        0.0625f,
                        SpriteEffects.None,
                        0);
                }
            }
            batch.Draw(SCREEN_MANAGER.GameArt[69],
                hold,
                headSource,
                Color.White,
                headRotation,
                headOrigin + headExtraOffset,
                0.06f,
                SpriteEffects.None,
                0);
        }

        /// <summary>
        /// Only advances the timer that drives the neutral fade-in and bar fill.
        /// </summary>
        public void updateExternalDraw(float elapsed)
        {
            externalTimer += elapsed;
        }

        /// <summary>
        /// The same body layers as `drawExternal`, labelled with the name in red, or "Unknown" when
        /// there is no name, instead of a speed.
        /// </summary>
        public void drawExternalNeutral(SpriteBatch batch, float scaleFactor)
        {
            Vector2 hold = position;
            string drawName;
            if (name == null)
            {
                drawName = "Unknown";
            }
            else
            {
                drawName = name;
            }
            // The name fades in between 0.3 s and 0.8 s after the external timer starts.
            Color fade = new Color(1f, 0.3f, 0.3f, MathHelper.Clamp((externalTimer - 0.3f) / 0.5f, 0, 1));
            SCREEN_MANAGER.DrawString(batch, SCREEN_MANAGER.FFMed, drawName, hold + evaNamePos * scaleFactor, fade, 0, Vector2.Zero, 0.8f * scaleFactor, SpriteEffects.None, 0);
            batch.Draw(SCREEN_MANAGER.AnimSheets[10],
                hold,
                legsource,
                Color.White,
                legRotation,
                legOrigin + legsExtraOffset,
                0.0625f,
                SpriteEffects.None,
                0);
            batch.Draw(SCREEN_MANAGER.AnimSheets[torsoSheet],
                hold,
                torsoSource,
                Color.White,
                torsoRotation,
                legOrigin,
                0.0625f,
                SpriteEffects.None,
                0);
            if (pointingLerp == 1)
            {
                if (this.heldItem != null && heldItem.type == InventoryItemType.gun)
                {

                    batch.Draw(SCREEN_MANAGER.AnimSheets[weaponSheet],
                        hold,
                        weaponSource,
                        Color.White,
                        torsoRotation,
                        weaponOrigin,
                        0.0625f,
                        SpriteEffects.None,
                        0);
                }
            }
            batch.Draw(SCREEN_MANAGER.GameArt[69],
                hold,
                headSource,
                Color.White,
                headRotation,
                headOrigin + headExtraOffset,
                0.06f,
                SpriteEffects.None,
                0);
        }

        /// <summary>
        /// The shader parameters are set just before the draw that uses them.
        /// </summary>
        public void drawExternalNeutralBars(SpriteBatch batch, float scaleFactor)
        {
            Vector2 hold = position;
            // The neutral bar fills over the first 0.5 s of the external timer.
            SCREEN_MANAGER.spriteBasic.Parameters["barValues"].SetValue(new Vector3(MathHelper.Clamp(externalTimer / 0.5f, 0, 1), 1, 1));
            SCREEN_MANAGER.spriteBasic.Parameters["maskTex"].SetValue(SCREEN_MANAGER.MenuArt[202]);
            batch.Draw(SCREEN_MANAGER.MenuArt[201],
                hold,
                null,
                Color.White,
                0,
                evaUnderNeturalOrig,
                0.8f * scaleFactor,
                SpriteEffects.None,
                0);
        }

        /// <summary>
        /// Passes health, fuel and oxygen to the shader, then draws the bar art at 0.8 times
        /// `scaleFactor`.
        /// </summary>
        public void drawExternalBars(SpriteBatch batch, float scaleFactor)
        {
            Vector2 hold = position;
            float o = 0;
            float o2 = 0;
            if (heldArmor != null)
            {
                // Oxygen and fuel are passed to the shader as fractions, and a suit with no fuel
                // storage shows 0.
                o = (float)heldArmor.oxygen / heldArmor.oxygenStorage;
                if (heldArmor.fuelStorage > 0)
                {
                    o2 = heldArmor.fuel / heldArmor.fuelStorage;
                }
            }
            // `barValues` packs health, fuel and oxygen, in that order, as fractions from 0 to 1.
            SCREEN_MANAGER.spriteBasic.Parameters["barValues"].SetValue(new Vector3((float)health / 255, o2, o));
            SCREEN_MANAGER.spriteBasic.Parameters["maskTex"].SetValue(SCREEN_MANAGER.MenuArt[198]);
            batch.Draw(SCREEN_MANAGER.MenuArt[197],
                hold,
                null,
                Color.White,
                0,
                evaUnderOrig,
                0.8f * scaleFactor,
                SpriteEffects.None,
                0);
        }

        /// <summary>
        /// Shared colors. `shieldRechargeColor` is static, and its alpha is rewritten during each
        /// avatar's bar draw.
        /// </summary>
        static public Color baseColor = new Color(0.5f, .5f, .5f, 1);
        static public Color shieldColor = new Color(0.275f, 0.431f, 0.875f, 1);
        static public Color shieldRechargeColor = new Color(0.824f, 0.941f, 1f, 1);
        /// <summary>
        /// Dead crew draw no bars. The avatar's bars and other crew's bars follow separate rules.
        /// </summary>
        public void drawBars(SpriteBatch batch)
        {
            if (state != CrewState.dead)
            {
                if (this == PLAYER.avatar)
                {
                    // The player's bars only show while health, shields or oxygen are below full.
                    if (health < 255 || heldArmor != null &&
                        (shieldPoints < heldArmor.shieldSize || heldArmor.oxygen < heldArmor.oxygenStorage))
                    {
                        //low health or low armor, draw bar

                        //hp bar
                        batch.Draw(SCREEN_MANAGER.GameArt[16], position - BarOffset, Color.White);
                        // The fill scales to a 36 px bar and is anchored at the bottom. For
                        // example, health 128 gives (128 / 255) * 36, about 18 px, drawn from y
                        // 18.
                        crewHpScaler.Height = (int)((((float)health) / 255) * BarHeight);
                        crewHpScaler.Y = BarHeight - crewHpScaler.Height;
                        HpOffset.Y = BarVerticalOff - (BarHeight - crewHpScaler.Height);
                        batch.Draw(SCREEN_MANAGER.GameArt[15], position - HpOffset, crewHpScaler, baseColor);

                        //shield bar
                        int h = 26;
                        if (heldArmor != null)
                        {
                            if (heldArmor.shieldSize > 0)
                            {
                                int limit = 0;
                                // Small shields (under 10) are drawn as separate pips in a 26 px
                                // column. For example, a shield size of 4 gives ceil(6.5) = 7 px
                                // per pip, less a 1 px gap.
                                if (heldArmor.shieldSize < 10)
                                {
                                    limit = 1;
                                }
                                int singleShield = (int)Math.Ceiling((double)(h / (float)heldArmor.shieldSize));
                                shieldChargeScaler.Height = singleShield - limit;
                                Vector2 offST = Vector2.Zero;
                                uint dspShield = shieldPoints;
                                // While charging, one extra pip is drawn for the point being
                                // charged.
                                if (shieldPoints < heldArmor.shieldSize)
                                {
                                    dspShield += 1;
                                }
                                if (heldArmor.shieldSize < 10)
                                {
                                    for (int i = 0; i < dspShield; i++)
                                    {
                                        // A pip that would run past 26 px is shortened so the
                                        // column fits.
                                        if ((i + 1) * (shieldChargeScaler.Height + limit) > h)
                                        {
                                            shieldChargeScaler.Height -= ((i + 1) * (shieldChargeScaler.Height + 1) - h);
                                            offST.Y = i * singleShield + shieldChargeScaler.Height + 2;
                                        }
                                        else
                                        {
                                            offST.Y = i * singleShield + singleShield + 1;
                                        }
                                        if (i == shieldPoints)
                                        {
                                            // The charging pip's alpha follows charge progress:
                                            // half the delay elapsed gives 127.
                                            shieldRechargeColor.A = (byte)((shieldTimer / heldArmor.shieldChargeDelay) * 255);
                                            batch.Draw(SCREEN_MANAGER.white, position - ShieldOffset - offST,
                                               shieldChargeScaler, shieldRechargeColor);
                                        }
                                        else
                                        {
                                            batch.Draw(SCREEN_MANAGER.white, position - ShieldOffset - offST,
                                               shieldChargeScaler, shieldColor);
                                        }
                                    }
                                }
                                else
                                {
                                    // Shields of 10 or more are drawn as one continuous bar,
                                    // scaled to 26 px.
                                    shieldChargeScaler.Height = (int)((26 * shieldPoints) / heldArmor.shieldSize);
                                    offST.Y += shieldChargeScaler.Height;
                                    // A zero delay would divide by zero, so the recharge marker is
                                    // hidden instead.
                                    if (heldArmor.shieldChargeDelay == 0)
                                    {
                                        shieldRechargeColor.A = 0;
                                    }
                                    else
                                    {
                                        shieldRechargeColor.A = (byte)MathHelper.Clamp((shieldTimer / heldArmor.shieldChargeDelay) * 255, 0, 255);
                                    }
                                    batch.Draw(SCREEN_MANAGER.white, position - ShieldOffset - offST,
                                               shieldChargeScaler, shieldColor);
                                    batch.Draw(SCREEN_MANAGER.white, position - ShieldOffset - offST - shieldHDoffset,
                                       new Rectangle(0, 0, 2, 2), shieldRechargeColor);
                                }

                                if (heldArmor.oxygen < heldArmor.oxygenStorage)
                                {
                                    batch.Draw(SCREEN_MANAGER.GameArt[125], position - BarRightOffset, baseColor);
                                    crewOxygenScaler.Height = (int)(BarHeight * ((float)heldArmor.oxygen / heldArmor.oxygenStorage));
                                    crewOxygenScaler.Y = BarHeight - crewOxygenScaler.Height;
                                    oxyBarOffset.Y = BarVerticalOff - (BarHeight - crewOxygenScaler.Height);
                                    batch.Draw(SCREEN_MANAGER.GameArt[124],
                                        position - oxyBarOffset, crewOxygenScaler, baseColor);

                                }
                            }
                        }
                        if (heldArmor != null)
                        {
                            if (heldArmor.oxygenStorage > 0)
                            {
                                if (heldArmor.oxygen < heldArmor.oxygenStorage)
                                {
                                    batch.Draw(SCREEN_MANAGER.GameArt[125], position - BarRightOffset, baseColor);
                                    crewOxygenScaler.Height = (int)(BarHeight * ((float)heldArmor.oxygen / heldArmor.oxygenStorage));
                                    crewOxygenScaler.Y = BarHeight - crewOxygenScaler.Height;
                                    oxyBarOffset.Y = BarVerticalOff - (BarHeight - crewOxygenScaler.Height);
                                    batch.Draw(SCREEN_MANAGER.GameArt[124],
                                        position - oxyBarOffset, crewOxygenScaler, baseColor);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Other crew show a health bar only when damaged, plus a name label when
                    // `drawPlayerName` is set.
                    Vector2 hold = position;
                    if (health < 255)
                    {
                        batch.Draw(SCREEN_MANAGER.GameArt[16], hold - BarOffset, Color.White);
                        crewHpScaler.Height = (int)((((float)health) / 255) * BarHeight);
                        crewHpScaler.Y = BarHeight - crewHpScaler.Height;
                        HpOffset.Y = BarVerticalOff - (BarHeight - crewHpScaler.Height);
                        batch.Draw(SCREEN_MANAGER.GameArt[15],
                            (hold - HpOffset) ,
                            null,
                            crewHpScaler,
                            Vector2.Zero,
                            0,
                            null,
                            baseColor,
                            SpriteEffects.None,
                            1);
                    }
                    if (drawPlayerName)
                    {
                        batch.DrawString(SCREEN_MANAGER.FF12,name,
                            position - nameOffset * CONFIG.uiScale,CONFIG.iconMpPlayer,
                            0,
                            Vector2.Zero,
                            CONFIG.uiScale,
                            SpriteEffects.None,
                            1);
                    }
                }
            }
            
        }
        /// <summary>
        /// Living crew are drawn as legs, torso, weapon and head at layer depths 0.5, 0.75, 0.8 and
        /// 1, followed by the held skill's own drawing. Dead crew draw a corpse when `_corpseID` is
        /// valid.
        /// </summary>
        public void draw(SpriteBatch batch)
        {
            if (state != CrewState.dead)
            {
                if (this == PLAYER.avatar)
                {
                    batch.Draw(SCREEN_MANAGER.AnimSheets[10],
                        this.position,
                        legsource,
                        Color.White,
                        legRotation,
                        legOrigin + legsExtraOffset,
                        bodyScale,
                        SpriteEffects.None,
                        0.5f);
                    batch.Draw(SCREEN_MANAGER.AnimSheets[torsoSheet],
                        this.position,
                        torsoSource,
                        Color.White,
                        torsoRotation,
                        legOrigin,
                        bodyScale,
                        SpriteEffects.None,
                        0.75f);
                    // Only the player's sprite also shows the extinguisher pose.
                    if (pointingLerp == 1)
                    {
                        if (this.heldItem != null)
                        {
                            if(heldItem.type == InventoryItemType.gun || heldItem.type == InventoryItemType.fire_extinguisher_2)
                            {
                                batch.Draw(SCREEN_MANAGER.AnimSheets[weaponSheet],
                                    position,
                                    weaponSource,
                                    Color.White,
                                    torsoRotation,
                                    weaponOrigin,
                                    bodyScale,
                                    SpriteEffects.None,
                                    0.8f);
                            }
                        }
                    }
                    batch.Draw(SCREEN_MANAGER.GameArt[69],
                        this.position,
                        headSource,
                        Color.White,
                        headRotation,
                        headOrigin + headExtraOffset,
                        headScale,
                        SpriteEffects.None,
                        1);
                    
                }
                else
                {
                    batch.Draw(SCREEN_MANAGER.AnimSheets[10],
                        this.position,
                        legsource,
                        Color.White,
                        legRotation,
                        legOrigin + legsExtraOffset,
                        bodyScale,
                        SpriteEffects.None,
                        0.5f);
                    batch.Draw(SCREEN_MANAGER.AnimSheets[torsoSheet],
                        this.position,
                        torsoSource,
                        Color.White,
                        torsoRotation,
                        torsoOrigin,
                        bodyScale,
                        SpriteEffects.None,
                        0.75f);
                    if (pointingLerp == 1)
                    {
                        if (this.heldItem != null && heldItem.type == InventoryItemType.gun)
                        {
                            batch.Draw(SCREEN_MANAGER.AnimSheets[weaponSheet],
                                position,
                                weaponSource,
                                Color.White,
                                torsoRotation,
                                weaponOrigin,
                                bodyScale,
                                SpriteEffects.None,
                                0.8f);
                        }
                    }
                    batch.Draw(SCREEN_MANAGER.GameArt[69],
                        this.position,
                        headSource,
                        Color.White,
                        headRotation,
                        headOrigin + headExtraOffset,
                        headScale,
                        SpriteEffects.None,
                        1);
                }
                if (heldSkill != null)
                {
                    // Drawn for both the avatar and other crew, with `target` as the aim or walk
                    // point.
                    heldSkill.draw(batch, this, PROCESS_REGISTER.currentCosm, this.target);
                }
            }
            else if(_corpseID > -1 && _corpseID < SCREEN_MANAGER.crewCorpses.Length)
            {
                // Corpses use the crew's last rotation and the texture center as origin, at full
                // scale.
                Vector2 hold = position;
                batch.Draw(SCREEN_MANAGER.crewCorpses[_corpseID], hold, null, Color.White, rotation,
                    corpseOrigin, 1f, SpriteEffects.None, 0);
            }
        }
    }
}
