/*
 * Runs the AI of one crew member at a ship console: navUpdate is the pilot's per-frame tick and
 * gunUpdate the gunner's. navUpdate first advances its timers and rereads the ship through
 * assesShip. It then handles queued alerts and refreshes nearby enemies and friendlies, and
 * finally runs a ConsoleState machine; the attacking and mining states hand off to CombatBehavior
 * and its ConsoleCombatPlan sub-machine. Every moving branch follows one order:
 * UpdateActualDestination turns desiredDestination into a reachable actualDestination and fills
 * moveUpdateData, UpdatePathfinding reads those flags to request or adopt a path, and aimMove and
 * strafeMove steer the ship. Firing, drones and modules share target, aimTarget, aimingBehavior
 * and futurePos.
 */
using CoOpSpRpG.Actors.Misc;
using CoOpSpRpG.Ai.Combat;
using CoOpSpRpG.Gameplay_Management;
using CoOpSpRpG.Static;
using CoOpSpRpG.Structs;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    /// <summary>
    /// Each instance belongs to the Crew passed to the constructor and keeps its timers, targets,
    /// current path, combat plans and weapon assessment between ticks. The tick methods therefore
    /// build on what earlier frames left behind rather than recomputing from scratch; for example,
    /// the enemy lists and the path survive until their own timers refresh them.
    /// </summary>
    public class ConsoleThought
    {
        //the smallest ship that can slow the player down with aoe attacks
        const int smallShipMass=3000;

        //when an ai might this target push through to reach it's actual destination?
        const float pushThroughCoeff=0.3f;

        /// <summary>
        /// Seconds between pathfinding refreshes in every moving state. Waypoint skipping through
        /// updateNavigationPath runs three times as often, every third of this period.
        /// </summary>
        private static float navigationUpdatePeriod = 1f;

        public Crew owner;
        /// <summary>
        /// Set by ActiveTargedSystem after it writes console.aim directly. The next SetAim call is
        /// swallowed and clears the flag, so the aim given to a targeted system is not overwritten
        /// later in the same frame. While the flag is set, further ActiveTargedSystem calls and the
        /// tachyon ECM rule in UpdateSimpleModules do nothing.
        /// </summary>
        bool suppressReAim;
        public ConsoleState state=ConsoleState.idle;
        /// <summary>
        /// The plan that CombatBehavior runs this frame. Alternate actions such as gain_distance,
        /// reposition and follow_at_range overwrite it for a while, and resetCombatPlan copies
        /// mainCombatPlan back into it.
        /// </summary>
        public ConsoleCombatPlan currentCombatPlan;
        public ConsoleGoalType goalType=ConsoleGoalType.kill_enemies;
        /// <summary>
        /// The plan chosen by chooseAttackPlan, or none after RunAway. resetCombatPlan returns
        /// currentCombatPlan to this value whenever an alternate action ends.
        /// </summary>
        ConsoleCombatPlan mainCombatPlan=ConsoleCombatPlan.orbit;
        /// <summary>
        /// Turret arc index that should face the target. ReassesEngagement picks it from turret or
        /// beam output and turns it into preferredOrientationMatrix. It starts at 3, which is also
        /// the arc that the arc scoring favours when outputs are equal.
        /// </summary>
        int targetOrientationPreferenceID=3;
        /// <summary>
        /// Ore rock being mined. It is assigned in the mine_deposit goal and copied into target
        /// while the mining state runs. It is kept until it falls below 20% of its maximum mass.
        /// </summary>
        OreRock targetOreRock;
        /// <summary>
        /// Accumulates elapsed time for UpdateSimpleModules, which runs its rules once every
        /// simpleModulesCycle seconds.
        /// </summary>
        float simpleModulesTimer=0;
        const float simpleModulesCycle=1;
        /// <summary>
        /// Rotation applied to the ship-to-target vector before ship.aim in keep_away,
        /// stationary_mining, orbit and follow_at_range. The ship therefore turns its preferred
        /// arc, not necessarily its nose, toward the target. It stays the identity until
        /// ReassesEngagement runs.
        /// </summary>
        Matrix preferredOrientationMatrix=Matrix.Identity;
        float randomOrientationError=0;
        /// <summary>
        /// True when aggressivity exceeds 0.8. It shortens combat distance by 30% and makes lead
        /// calculations and range preference use the fire-all turret figures instead of the optimal
        /// ones.
        /// </summary>
        bool wantsToBrawl=false;
        bool isMissileBoat;
        bool isBeamShip;
        bool isCargoShip;
        /// <summary>
        /// Preferred engagement range before CalculateCombatDistance subtracts the nav radius and
        /// applies personality factors. It starts at 500 and ReassesEngagement overwrites it from
        /// the ship's weapons.
        /// </summary>
        float rangePreference=500;
        /// <summary>
        /// Mass change, in checkMassFast units, that must build up between checks before
        /// ReassesEngagement runs again. Damage and repair both count, since the difference is
        /// taken as an absolute value.
        /// </summary>
        const long recalcEngagementOnHPdiff=300;
        /// <summary>
        /// Mass seen at the last engagement reassessment. The large starting value means the first
        /// comparison differs by far more than 300 for any ship lighter than it. As a result the
        /// first five-second check reassesses at once.
        /// </summary>
        ulong lastCheckOnHP=1000000000;
        /// <summary>
        /// Counts up to the periodic reassessment. Starting above both thresholds (60 s in
        /// navUpdate, 2 s in gunUpdate) makes the very first tick of either method reassess
        /// immediately.
        /// </summary>
        float assesmentTimer=120;
        /// <summary>
        /// Counts toward the five-second mass check in navUpdate. Starting at 10 makes the first
        /// tick perform the check.
        /// </summary>
        float engagementTimer=10;
        /// <summary>
        /// Seconds since EnterCombat started the combat clock. LeaveCombat refuses to end combat
        /// until this passes 10, so a ship stays in combat for at least ten seconds even if enemies
        /// drop out of detection sooner.
        /// </summary>
        public float combatDuration=0;
        public bool isInCombat=false;
        /// <summary>
        /// Set by RunAway and cleared only by LeaveCombat. While it is true, navChooseTask returns
        /// at once and UpdateCombatState does not start another retreat.
        /// </summary>
        public bool isRunningAway=false;
        /// <summary>
        /// Where the current state wants to go. Combat plans recompute it every frame from the
        /// target's position, while travel, patrol and mining goals take it from the team's
        /// destination grid and in-grid destination.
        /// </summary>
        public Vector2 desiredDestination;
        /// <summary>
        /// The point actually steered toward this frame. UpdateActualDestination sets it to the
        /// current path waypoint, to a visible point clamped back along the path, to a point away
        /// from an obstacle, or to desiredDestination itself.
        /// </summary>
        public Vector2 actualDestination;
        /// <summary>
        /// Offset from a moving reference point. In escorting it is the escort slot around the
        /// escortee; in the reposition plan it is the orbit point relative to the target. Adding it
        /// to the reference's current position each frame makes the destination follow the
        /// reference as it moves.
        /// </summary>
        Vector2 desiredTargetOffset;
        /// <summary>
        /// Own mass as measured by assesShip and chooseAttackPlan.
        /// </summary>
        public ulong myMass=0;
        public uint targetMass=0;
        public float averageTurretFacing;
        public float averageArcSize;
        public bool armed=false;
        public bool assessed = false;
        public float maneuverability;
        /// <summary>
        /// Random aim jitter added to the turret aim point. Firing routines regenerate it whenever
        /// they find newError set.
        /// </summary>
        public Vector2 lastError;
        public Vector2 beamError;
        /// <summary>
        /// Raised roughly every 0.8 to 0.9 s by navUpdate. Besides regenerating lastError, several
        /// states use it as a once-a-second trigger and clear it when they act on it, so the first
        /// consumer in a frame takes it.
        /// </summary>
        public bool newError=false;
        public bool newBeamError=false;
        /// <summary>
        /// Per-frame movement flags. Each moving branch calls Init, sets bInDesiredRange and
        /// PathEnd, and then UpdateActualDestination fills in the path and visibility flags. The
        /// steering code and UpdatePathfinding read those flags later in the same frame.
        /// </summary>
        MovementUpdateData moveUpdateData;
        /// <summary>
        /// Timer for newError; see navUpdate for how its random restart sets the period.
        /// </summary>
        float errorRefresh=0;
        float beamErrorRefresh=0;
        /// <summary>
        /// Seconds since the last missile launch in FiringActions, compared against missileFreq.
        /// Both start at 16, so the first FiringActions call with a positive elapsed time already
        /// exceeds the period and launches at once.
        /// </summary>
        float missileTimer=16;
        /// <summary>
        /// Seconds between missile launches in FiringActions. assesShip divides 16 s among the
        /// console's launchers.
        /// </summary>
        float missileFreq=16;
        bool hasGuns=true;
        /// <summary>
        /// Longest turret or beam range found by assesShip. It is the gunner's firing cutoff, the
        /// distance beyond which aimTarget replaces the main target for aiming, and the search
        /// radius of randomEnemyInRange. randomEnemyInQuadRange searches ten times this distance.
        /// </summary>
        float maxShotRange;
        float minShotRange;
        /// <summary>
        /// Countdown for the short-range teleport in CombatBehavior. It only ticks while the ship
        /// carries the matching particle emitter.
        /// </summary>
        float warpTimer = 20;
        /// <summary>
        /// Mean bullet speed of the console's non-beam turrets. Zero means FiringActions aims at
        /// the aim point without ballistic lead.
        /// </summary>
        float avgBulletSpeed;
        /// <summary>
        /// Last predicted aim point, shared by the flak, gun and mining routines and
        /// GetPredictedTargetAimLoc. FiringActions also uses last frame's value to choose the arc
        /// for its flak range check.
        /// </summary>
        Vector2 futurePos;
        /// <summary>
        /// Accumulates time between flyAvoid calls while approaching a dock. flyAvoid runs every
        /// 0.25 s, and flyDir holds its answer in between.
        /// </summary>
        float terrainCheckTimer=0;
        bool hasFlak;
        int shipCheck = 0;
        public Ship target;
        /// <summary>
        /// Indices into console.systems for attack drones, attack fighters and repair drones
        /// respectively. assesShip clears and rebuilds all three on every assessment, so they
        /// follow equipment changes.
        /// </summary>
        List<int> offensiveDroneSlots = new List<int>();
        List<int> offensiveFighterSlots = new List<int>();
        List<int> repairDroneSlots = new List<int>();
        /// <summary>
        /// Terrain pieces tested by rockBounce, flyAvoid and marchTest. The mine_deposit goal has a
        /// local list of ore rocks with the same name, which is a separate variable.
        /// </summary>
        List<SpaceTerrain> rocks=new List<SpaceTerrain>();
        /// <summary>
        /// Fixed per instance at construction. Its parity picks the fly-by side in the charging
        /// plan and the aiming style in makeAimingBehavior. Divisibility by 3 lets clever small
        /// ships orbit instead of charge.
        /// </summary>
        int randomSeed;
        /// <summary>
        /// True for 15 s after a drone launch, during which UpdateDroneLaunching does not launch
        /// again. navUpdate also clears it when it forces idle after 100 s.
        /// </summary>
        bool dronesOut;
        bool hasBeam;
        float beamRange;
        /// <summary>
        /// Last direction returned by flyAvoid, reused on every frame until the next 0.25 s terrain
        /// check.
        /// </summary>
        Vector2 flyDir;
        Vector2 awarenessCenter;
        /// <summary>
        /// Set when orbit switches to reposition, so that reposition computes its orbit offset once
        /// on its first frame. While it is true, getAltActionChance returns 0.
        /// </summary>
        bool alternateActionToggle;
        /// <summary>
        /// Seconds spent in the current combat plan. Plans switch to an alternate action once it
        /// passes getAltActionPeriod, and navUpdate forces idle when it passes 100.
        /// </summary>
        float alternateActionTimer;
        float droneTimer = 0;
        /// <summary>
        /// Airlock close countdown in seconds. -100 marks it as not running; any value below -1
        /// lets the periodic reassessment start it again at 120 while docking is active.
        /// </summary>
        float closeAirlockCountdown = -100;

        /// <summary>
        /// Chooses which point of the aimed ship to shoot at. It is rebuilt by makeAimingBehavior
        /// whenever the object being aimed at changes.
        /// </summary>
        public AimingBehavior aimingBehavior;
        /// <summary>
        /// Secondary target inside weapon range, used for aiming while the main target is beyond
        /// maxShotRange. It is cleared when the main target comes back into range or dies.
        /// </summary>
        private Ship aimTarget;
        /// <summary>
        /// Rebuilt every targetsUpdatePeriod by updateTargetsAndAggro from detectable, crewed
        /// ships. The lists are cleared and refilled rather than reallocated.
        /// </summary>
        private readonly List<Ship> nearbyEnemies = new List<Ship>(10);
        private readonly List<Ship> nearbyFriendlies = new List<Ship>(10);
        /// <summary>
        /// Completed path adopted from the pathfinding manager; Path[nextPathTarget] is the
        /// waypoint being flown to. Null means the ship flies directly at desiredDestination.
        /// </summary>
        public PathfindingRequest navigationPath;
        public int nextPathTarget = 0;
        private float navigationTimer = 0;
        /// <summary>
        /// Handle of the outstanding pathfinding request, or -1 when none. notifyAddedToSession
        /// resets it so a handle issued by another session is never queried.
        /// </summary>
        int pendingPathfindingHandle = -1;
        /// <summary>
        /// Beam firing hysteresis flag. It stays true while firing until energy drops below 1% of
        /// capacity, then stays false while recharging until the resume threshold in FiringActions
        /// or gunUpdate is met.
        /// </summary>
        private bool beamFiringSwitch = true;
        private float pathfidingUpdateTimer = 0;
        /// <summary>
        /// Game time of the last chatter message; messages are throttled to one per 10 s. Starting
        /// 10 s in the past lets the first message go out as soon as any game time has passed.
        /// </summary>
        private double lastMessageTimestamp;
        private float fighterTimer = 0;
        private bool fightersDrag;
        private bool fightersOut;
        private float targetsUpdateTimer = 4; //this is 4 so the first update has a high chance to happen when the actual target update time is 0.5
        /// <summary>
        /// Enemy and friendly lists refresh twice a second.
        /// </summary>
        private const float targetsUpdatePeriod = 0.5f;

        public ConsoleThought(Crew owner)
        {
            // The owning crew supplies aggressivity, cleverness, accuracy, faction and team to
            // every decision below.
            this.owner = owner;
            // Backdated by 10 s so the chatter throttle does not hold back the first message.
            lastMessageTimestamp = SCREEN_MANAGER.game.gameTime.TotalGameTime.TotalSeconds - 10;
            // Drawn once so the personality choices that depend on it stay fixed for this
            // instance's life.
            randomSeed = RANDOM.Next();
        }

        /// <summary>
        /// Pilot tick, called every frame with the frame's elapsed seconds. The order matters:
        /// timers and reassessment come first, then queued alerts, the retreat check, error refresh
        /// and target refresh, and only then the state machine, which reads everything those steps
        /// set. Each branch of the switch leaves throttle, aim and strafe set for this frame.
        /// </summary>
        public void navUpdate(ConcurrentQueue<CrewInteriorAlert> interiorAlerts, BattleSession session, Ship ship, Console console, float elapsed)
        {
            // Every 60 s the crew rereads the ship. Ammo conservation goes back on and assessed is
            // cleared so assesShip runs again below. A team goal that changed is adopted with a
            // return to idle, so navChooseTask picks the matching state next.
            assesmentTimer += elapsed;
            //there's a certain amount of HP you can loose before you get a chance to reassess
            if (assesmentTimer > 60)
            {
                assesmentTimer = 0;
                // The console may be null here, so the conservation flag is only set when one
                // exists.
                if (console != null)
                {
                    console.ammoConservation = true;
                }
                assessed = false;
                if (owner.team != null && owner.team.goalType != goalType)
	            {
                    goalType = owner.team.goalType;
                    state=ConsoleState.idle;
	            }
                // Starts the 120 s airlock close countdown if docking is on and the countdown is
                // not already running.
                if (ship.dockingActive && closeAirlockCountdown < -1)
                {
                    closeAirlockCountdown = 120;
                }
            }

            engagementTimer += elapsed;
            // Every 5 s the current mass is compared with the mass at the last reassessment, and a
            // change of at least 300 reruns ReassesEngagement.
            if (engagementTimer > 5)
            {
                engagementTimer = 0;
                ulong hpOnCheck = ship.checkMassFast();
                // Subtracting two ulongs wraps when mass fell. The cast to long turns that wrapped
                // value back into the negative difference before Math.Abs, so a loss of 400 and a
                // gain of 400 both count as 400.
                if (Math.Abs((long)(hpOnCheck - lastCheckOnHP)) >= ConsoleThought.recalcEngagementOnHPdiff)
                {
                    this.ReassesEngagement(ship, console);
                    lastCheckOnHP = hpOnCheck;
                }
            }

            // Outside BattleSessionSC sessions, crews not of faction 2 count the airlock timer
            // down and switch docking off when it expires, then return it to the -100 marker.
            // Faction 2 crews instead switch docking on every frame.
            if (closeAirlockCountdown > 0 && owner.faction != 2 && session.GetType() != typeof(BattleSessionSC))
            {
                closeAirlockCountdown -= elapsed;
                if (closeAirlockCountdown <= 0)
                {
                    closeAirlockCountdown = -100;
                    ship.toggleDocking(false);
                }
            }
            else if (owner.faction == 2 && session.GetType() != typeof(BattleSessionSC))
            {
                ship.toggleDocking(true);
            }

            // assesShip returns true when the armed state or strafe acceleration changed, which
            // makes the current plan stale, so the crew drops back to idle and chooses again.
            if (!assessed && this.assesShip(ship, console, true))
            {
                state=ConsoleState.idle;
            }

            //respond to alerts
            CrewInteriorAlert alert;
            // Drains every alert queued since the last tick; handleInteriorAlert only produces
            // chatter.
            while (interiorAlerts.TryDequeue(out alert))
            {
                this.handleInteriorAlert(alert,ship);
            }

            // Runs before updateTargetsAndAggro, so its retreat and leave-combat decisions use the
            // enemy list from the previous refresh, which is at most half a second old.
            this.UpdateCombatState(session, ship, console, elapsed);

            // A plan that has gone 100 s without an alternate action resetting its timer is
            // abandoned: the crew returns to idle, and dronesOut is cleared so drones may launch
            // again.
            if (alternateActionTimer > 100)
            {
                alternateActionTimer = 0;
                this.state = ConsoleState.idle;
                this.dronesOut = false;
            }

            // Baseline throttle; most states overwrite it below.
            ship.throttle = .7f;

            errorRefresh += elapsed;
            // When 0.9 s have built up, the timer restarts at a random 0 to 0.1 s instead of 0, so
            // newError rises every 0.8 to 0.9 s and crews do not act in lockstep.
            if (errorRefresh >= .9f)
            {
                errorRefresh = (float)(RANDOM.NextDouble() * .1);
                newError = true;
            }
            beamErrorRefresh += elapsed;
            // Same scheme for beams with a 6 s threshold and a 0 to 1 s restart, giving a 5 to 6 s
            // period.
            if (beamErrorRefresh >= 6)
            {
                beamErrorRefresh = (float)(RANDOM.NextDouble() * 1);
                newBeamError = true;
            }

            // alternateActionTimer, the pathfinding timer and the waypoint timer advance here once
            // per frame whatever the state; the states that use them reset them.
            alternateActionTimer += elapsed;
            pathfidingUpdateTimer += elapsed;
            navigationTimer += elapsed;

            // Refreshes nearbyEnemies, nearbyFriendlies, aimTarget and aimingBehavior at most
            // twice a second.
            this.updateTargetsAndAggro(session, ship, console, elapsed);

            //pick a target ship for aggro reasons
            if (this.target != null)
            {
                // A target that has turned into the dead-ship faction is dropped and the ship's
                // aggro cleared, so no state below acts on a wreck. Otherwise ship.aggroTarget
                // mirrors the target's id.
                if (this.target.faction == CONFIG.deadShipFaction)
                {
                    this.target = null;
                    ship.aggroTarget=0;
                }
                else
                {
                    ship.aggroTarget = this.target.id;
                }
            }
            else
            {
                // No target means no aggro; 0 is the "none" id.
                ship.aggroTarget = 0;
            }
            // A dead aim target is dropped too. updateTargetsAndAggro picks a new one on its next
            // refresh if the main target is still out of range.
            if (this.aimTarget != null && this.aimTarget.faction == CONFIG.deadShipFaction)
            {
                this.aimTarget = null;
            }

            switch (this.state)
            {
                case ConsoleState.idle:
                    {
                        // Idle cruises at 0.7 and aims 1000 units straight ahead while
                        // navChooseTask maps the goal to a state. The chosen state runs from the
                        // next frame.
                        ship.throttle = .7f;
                        SetAim(console, ship.position + SCREEN_MANAGER.AngleToVector(ship.rotationAngle) * 1000);
                        this.navChooseTask(session, ship, console);
                    } break;
                case ConsoleState.approach_for_dock:
                    {
                        // A missing team, missing own docking spots or missing dock target sends
                        // the crew back to idle from the next frame.
                        if (owner.team == null || ship.docking == null || ship.docking.Count == 0 || this.target == null)
                        {
                            state = ConsoleState.idle;
                        }
                        
                        // Distance to the alignment point computed by pickDockAlignPosOrIdle.
                        float distToDock = Vector2.Distance(desiredDestination, ship.position);
                        SetAim(console, ship.position + SCREEN_MANAGER.AngleToVector(ship.rotationAngle) * 1000);

                        // Within 1000 units the throttle falls linearly at twice the distance
                        // fraction: at 250 units it is 0.5, at 600 it clamps to 1. It never drops
                        // below 0.01, so the ship keeps creeping in.
                        if (distToDock < 1000)
                        {
                            ship.throttle = distToDock / 1000 * 2f;
                            ship.throttle = MathHelper.Clamp(ship.throttle, .01f, 1f);
                        }

                        terrainCheckTimer += elapsed;
                        // flyAvoid runs only every 0.25 s, and flyDir carries its answer between
                        // runs, so the steering direction changes four times a second.
                        if (terrainCheckTimer >= .25f)
                        {
                            terrainCheckTimer = 0;
                            flyDir = this.flyAvoid(session, ship, console, desiredDestination);
                        }
                        // Flies in the avoided direction rather than straight at the point.
                        ship.flyInDirection(flyDir);

                        // About once a second the alignment point is recomputed, since the target
                        // may have moved or its free spots changed. Only on other frames does
                        // arrival within 3 units stop the ship and move on to alignment.
                        if (newError)
                        {
                            this.pickDockAlignPosOrIdle(session, ship);
                            newError = false;
                        }
                        else if (distToDock < 3)
                        {
                            // Zeroing velocity lets the alignment step rotate the ship in place.
                            ship.velocity = Vector2.Zero;
                            this.state = ConsoleState.align_for_dock;
                            // Only a group-0 console speaks, at most once per 10 s and then only
                            // 20% of the time.
                            if (console.group == 0 && SCREEN_MANAGER.game.gameTime.TotalGameTime.TotalSeconds - this.lastMessageTimestamp > 10
                                 && RANDOM.chance(.2))
                            {
                                ship.AddChatMessage(AiChatter.GetDockingMessage());
                            }
                            
                        }
                    }break;
                #region align_for_dock
                case ConsoleState.align_for_dock:
                    {
                        // Alignment needs a team and own docking spots; without them the crew goes
                        // back to idle from the next frame.
                        if (owner.team == null || ship.docking == null || ship.docking.Count == 0)
                        {
                            state = ConsoleState.idle;
                        }
                        // Aims straight ahead so the turrets do not track anything while aligning.
                        SetAim(console, ship.position + SCREEN_MANAGER.AngleToVector(ship.rotationAngle) * 1000);
                        if (owner.team != null)
                        {
                            this.target = null;
                            // The dock target is resolved afresh from the team focus id each
                            // frame, first among ships and then among stations, where the last
                            // station with a matching id wins.
                            if (session.allShips.ContainsKey(owner.team.focus))
                            {
                                this.target = session.allShips[owner.team.focus];
                            }
                            else
                            {
                                foreach (Station station in session.stations)
                                {
                                    if (station.id == owner.team.focus)
                                    {
                                        this.target = station;
                                    }
                                }
                            }
                            if (this.target != null)
                            {
                                // Takes the first free, visible and active spot on the target, and
                                // the first free, visible spot on this ship.
                                DockSpot target = null;
                                DockSpot source = null;
                                if (this.target.docking != null && this.target.docking.Count > 0)
                                {
                                    foreach (DockSpot d in this.target.docking)
                                    {
                                        if (d != null && d.visible && d.active && d.docked == null)
                                        {
                                            target = d;
                                            break;
                                        }
                                    }
                                }
                                if (ship.docking != null && ship.docking.Count > 0)
                                {
                                    foreach (DockSpot d in ship.docking)
                                    {
                                        if (d != null && d.visible && d.docked == null)
                                        {
                                            if (!d.active)
                                            {
                                                // An inactive own spot is usable once this ship's
                                                // docking is switched on.
                                                ship.toggleDocking(true);
                                            }
                                            source = d;
                                            break;
                                        }
                                    }
                                }
                                if (target != null && source != null)
                                {
                                    //check target spot
                                    float d2 = Vector2.Distance(source.position, target.position);
                                    // If the two spots are farther apart than the target's width
                                    // plus height, the approach drifted; the alignment point is
                                    // recomputed and the crew restarts from idle.
                                    if (d2 > this.target.Width + this.target.Height)
                                    {
                                        //the target spot int he wrong distance, just end it here and recalc target spot
                                        this.pickDockAlignPosOrIdle(session, ship);
                                        state = ConsoleState.idle;
                                    }
                                    else
                                    {
                                        //the spot is in the expected distance, this is probably fine
                                        //figure out the rotation angle
                                        float desiredRot = this.target.rotationAngle + target.rotationOffset + MathHelper.Pi - source.rotationOffset;
                                        // desiredRot makes the two spots face each other: target
                                        // heading plus its spot's offset plus π, minus this ship's
                                        // spot offset. These two lines fold it into the range -π
                                        // to π. For example, a target heading of 0, a target spot
                                        // of π/2 and an own spot of 0 give 3π/2, folded to -π/2.
                                        if (desiredRot > MathHelper.Pi) { desiredRot -= MathHelper.TwoPi; }
                                        if (desiredRot < -MathHelper.Pi) { desiredRot += MathHelper.TwoPi; }
                                        // The heading is handed over as desiredHeading with aimed
                                        // set, and the ship turns toward it while the position
                                        // check waits.
                                        ship.aimed = true;
                                        ship.desiredHeading = desiredRot;
                                        // Within 0.08 rad of the docking heading, the spot
                                        // positions must match within 4 units, or the alignment
                                        // point is recomputed from idle. In tolerance, heading and
                                        // spin are set exactly and performDock attaches the ship,
                                        // so no residual rotation is docked in.
                                        if (Math.Abs((ship.rotationAngle - desiredRot) % MathHelper.TwoPi) < .08f)
                                        {
                                            if (Vector2.Distance(source.position, target.position) > 4)
                                            {
                                                //position error
                                                this.pickDockAlignPosOrIdle(session, ship);
                                                state = ConsoleState.idle;
                                            }
                                            else
                                            {
                                                //should be perfectly in place
                                                ship.rotationAngle = desiredRot;
                                                ship.rotationVelocity = 0;
                                                ship.performDock(false, session);
                                                state = ConsoleState.docked;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // No matching pair of free spots: give up on this target.
                                    this.target = null;
                                    state = ConsoleState.idle;
                                }
                            }
                        }
                        else
                        {
                            // Without a team there is nothing to dock with.
                            this.target = null;
                            state = ConsoleState.idle;
                        }
                        if (newError)
                        {
                            // About once a second, a target that is moving or rotating aborts the
                            // alignment, since the alignment point only holds for a still target.
                            if (this.target == null || this.target.rotationVelocity != 0 || this.target.velocity != Vector2.Zero)
                            {
                                state = ConsoleState.idle;
                            }
                            newError = false;
                        }
                    } break;
                #endregion
                case ConsoleState.docked:
                    {
                        // Docked: aiming is released and the ship holds with tryStop while aiming
                        // straight ahead.
                        ship.aimed = false;
                        ship.throttle = 1;
                        ship.tryGo = false;
                        ship.tryStop = true;
                        SetAim(console, ship.position + SCREEN_MANAGER.AngleToVector(ship.rotationAngle) * 1000);
                        //generous goal completion trigger
                        if (newError)
                        {
                            // About a second after docking, idle lets navChooseTask check the
                            // docking spots again. It returns to docked if still attached to the
                            // focus, or reacts to a changed goal.
                            state = ConsoleState.idle;
                            newError = false;
                        }
                    } break;
                case ConsoleState.patrolling:
                    {
                        // Patrolling flies to the team's patrol point and polls for enemies about
                        // once a second.
                        float desiredPathRange = Vector2.Distance(ship.position, this.desiredDestination);
                        this.moveUpdateData.Init();
                        // Travel states have no range to hold, so bInDesiredRange starts true.
                        this.moveUpdateData.bInDesiredRange = true; //this will be set to false only if a visibility check fails
                        this.moveUpdateData.PathEnd = this.desiredDestination;
                        // With a path, the returned range becomes the distance to the current
                        // waypoint; without one it is the distance to the destination.
                        desiredPathRange = UpdateActualDestination(session, ship, desiredPathRange);
                        // Pathfinding runs every navigationUpdatePeriod. It also restarts the
                        // waypoint timer so skipping does not run a second time in the same frame.
                        if (this.pathfidingUpdateTimer > ConsoleThought.navigationUpdatePeriod)
                        {
                            this.pathfidingUpdateTimer = 0;
                            this.navigationTimer = 0;
                            this.UpdatePathfinding(session, ship, console, elapsed);
                        }
                        // Between pathfinding refreshes, the next waypoint is skipped when it is
                        // already visible.
                        if (this.navigationTimer > ConsoleThought.navigationUpdatePeriod / 3)
                        {
                            this.navigationTimer = 0;
                            updateNavigationPath(session, ship, console, false);
                        }
                        // Cruise throttle scales with aggressivity, from 0.6 for a timid crew up
                        // to 1.0 at aggressivity 1.
                        ship.throttle = 0.6f + 0.4f * owner.aggressivity;

                        bool collaindingTargetVisible = false;
                        if (target != null)
                        {
                            // A target counts as visible when the line trace to it is clear.
                            collaindingTargetVisible = !session.LineTrace(ship.position, target.position);
                        }

                        float desiredControlRange = 0;
                        float velMag = ship.velocity.Length();

                        Vector2 shipAim = (this.actualDestination - ship.position);
                        // shipAim becomes a unit vector toward actualDestination, so the min with
                        // 50 below always gives 1 and desiredControlVector starts out as that unit
                        // vector.
                        shipAim.Normalize();
                        // Push away from nearby obstacles from calculateAvoidanceVector. Its
                        // length also lowers the throttle and decides whether the avoidance block
                        // below runs.
                        Vector2 avoidance = calculateAvoidanceVector(ship); 
                        //calculate new ship control vector based on path details
                        desiredControlRange = Math.Min(shipAim.Length(), 50);

                        Vector2 desiredControlVector = Vector2.Normalize(shipAim) * desiredControlRange;

                        //if the current vector of movement is different from the desired one we fly perpendicular to the ship for a bit
                        float alignment = Vector2.Dot(Vector2.Normalize(ship.velocity), shipAim);
                        // alignment is the cosine between current velocity and the wanted
                        // direction. w8 is how much sideways drift to cancel, 1 - max(0.3,
                        // alignment): alignment 0 gives 0.7, 0.5 gives 0.5, and full alignment
                        // gives 0.
                        float w8 = 1f-Math.Max(ConsoleThought.pushThroughCoeff, alignment);
                        // Obstacles lower the throttle in proportion to the avoidance length, but
                        // never below 0.5.
                        ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()) * ship.throttle);
                        // aimMove turns toward the destination and drives forward at the throttle
                        // set above.
                        ship.aimMove(this.actualDestination);
                        // More than about 37 degrees off course (alignment below 0.8), the ship
                        // strafes against its velocity at half of w8 to kill drift; at alignment 0
                        // that is 0.35. Otherwise it does not strafe.
                        if(alignment<0.8f)
                        {
                            desiredControlVector = 0.5f  * - Vector2.Normalize(ship.velocity) * w8 ;
                        }
                        else
                        {
                            desiredControlVector = Vector2.Zero;
                        }
                        ship.strafeMove(desiredControlVector);
                     
                        // With obstacles present the throttle drops to 0.5. It rises again with a
                        // visible target, and jumps to 0.99 with avoidance shrunk to 30% when a
                        // path is being followed or the destination is in sight, so the ship leans
                        // through rather than stalls.
                        if (avoidance != Vector2.Zero)
                        {
                            //we only end up here when we couldn't find path to follow or a direct route otherwise
                            ship.throttle = 0.5f;
                            if (collaindingTargetVisible)
                            {
                                ship.throttle = .8f + .2f * owner.aggressivity;
                            }
                            else
                            {
                                //we're into someone, we want to push through dammit
                                if (moveUpdateData.bIsOnPath || moveUpdateData.bCanSeeDestination)
                                {
                                    //get ahead of avoidance
                                    ship.throttle = .99f;
                                    // Scaling by pushThroughCoeff keeps the obstacle push from
                                    // dominating the course.
                                    avoidance *= ConsoleThought.pushThroughCoeff;
                                }
                                
                            }
                            // This strafe replaces the earlier one. It is drift cancelling at full
                            // w8 plus avoidance, except when in range with the target visible,
                            // where only avoidance is applied. The bool & evaluates both sides but
                            // gives the same result as &&.
                            if (alignment < 0.8f && !(moveUpdateData.bInDesiredRange & collaindingTargetVisible))
                            {
                                ship.strafeMove(-(Vector2.Normalize(ship.velocity) * w8) + avoidance);
                            }
                            else
                            {
                                ship.strafeMove(avoidance);
                            }
                        }

                        if (newError)
                        {
                            // Once a second the patrol looks for enemies. An aggro radius above
                            // 10000 uses the ranged scan with that radius; otherwise the unranged
                            // scan runs, which also falls back to targets shared by same-faction
                            // ships.
                            Ship newTarget = null;
                            if (owner.team != null)
                            {
                                //aggroRadius can be infinity and the loop to find the nearest will complete faster this way: 
                                if (owner.team.aggroRadius > 10000)
                                {
                                    newTarget = this.scanForBadguy(session, ship, owner, owner.team.aggroRadius);
                                }
                                else
                                {
                                    newTarget = this.scanForBadguy(session, ship, owner);
                                }
                            }
                            
                            
                            // An enemy switches the goal to kill_enemies_patrol and drops to idle.
                            // navChooseTask then keeps this target and starts an attack plan next
                            // frame.
                            if (newTarget != null)
                            {
                                //fight mode
                                this.goalType = ConsoleGoalType.kill_enemies_patrol;
                                state = ConsoleState.idle;
                                this.target = newTarget;
                                this.lockTarget(console);
                            }
                            else if (owner.team != null)
                            {
                                //patrol
                                this.desiredDestination = new Vector2((owner.team.destinationGrid.X - session.grid.X) * 200000, (owner.team.destinationGrid.Y - session.grid.Y) * 200000);
                                // With no enemy the patrol point is refreshed. Grid offsets count
                                // in 200000-unit cells: destination grid (3,1) seen from grid
                                // (2,1) gives (200000, 0), plus the team's in-cell destination.
                                this.desiredDestination += owner.team.destination;
                            }
                            // Consumes the once-a-second trigger.
                            newError = false;
                        }
                    } break;
                case ConsoleState.escorting:
                    {
                        // Escorting keeps no personal target. The destination tracks the focus
                        // ship plus desiredTargetOffset; owner.team is read without a check, so
                        // this state requires a team.
                        this.target = null;
                        this.aimingBehavior = null;
                        Ship escortTarget = null;
                        // The escortee is looked up by the team's focus id every frame.
                        if (session.allShips.TryGetValue(owner.team.focus, out escortTarget))
                        {
                            this.desiredDestination = escortTarget.position + this.desiredTargetOffset;
                        }
                        else
                        {
                            // If the escortee is gone, head for a far-off exit point.
                            this.plotEscapeSession(ship);
                        }


                        float desiredPathRange = Vector2.Distance(ship.position, this.desiredDestination);
                        // navDifficulty below 1 means within two nav radii of the escort slot,
                        // where the ship only matches the escortee's heading instead of steering.
                        float navDifficulty = desiredPathRange / (ship.navRadius * 2f);
                        this.moveUpdateData.Init();
                        this.moveUpdateData.bInDesiredRange = true; //this will be set to false only if a visibility check fails
                        this.moveUpdateData.PathEnd = this.desiredDestination;
                        desiredPathRange = UpdateActualDestination(session, ship, desiredPathRange);
                        if (this.pathfidingUpdateTimer > ConsoleThought.navigationUpdatePeriod)
                        {
                            this.pathfidingUpdateTimer = 0;
                            this.navigationTimer = 0;
                            this.UpdatePathfinding(session, ship, console, elapsed);
                        }
                        if (this.navigationTimer > ConsoleThought.navigationUpdatePeriod / 3)
                        {
                            this.navigationTimer = 0;
                            updateNavigationPath(session, ship, console, false);
                        }
                        // Escorts run at near-full throttle to keep up.
                        ship.throttle = .99f;


                        bool collaindingTargetVisible = false;
                        if (target != null)
                        {
                            collaindingTargetVisible = !session.LineTrace(ship.position, target.position);
                        }
                        // A clear line to the slot drops any path, so the ship flies straight.
                        if (!session.LineTrace(ship.position, this.desiredDestination))
                        {
                            //if we have an explicit destination and we have a clear line, clear the path.
                            this.navigationPath = null;
                            this.nextPathTarget = 0;
                        }


                        float desiredControlRange = 0;
                        float velMag = ship.velocity.Length();

                        Vector2 shipAim = (this.actualDestination - ship.position);
                        shipAim.Normalize();
                        Vector2 avoidance = calculateAvoidanceVector(ship);
                        //calculate new ship control vector based on path details
                        desiredControlRange = Math.Min(shipAim.Length(), 50);

                        Vector2 desiredControlVector = Vector2.Normalize(shipAim) * desiredControlRange;

                        //if the current vector of movement is different from the desired one we fly perpendicular to the ship for a bit
                        float alignment = Vector2.Dot(Vector2.Normalize(ship.velocity), shipAim);
                        // Same drift weight as in the other states.
                        float w8 = 1 - Math.Max(ConsoleThought.pushThroughCoeff, alignment);

                        // At the slot the ship faces 500 units along the escortee's heading,
                        // matching its orientation. Without an escortee it faces the destination.
                        // Strafing stops in both cases.
                        if (navDifficulty < 1)
                        {
                            if (escortTarget != null)
                            {
                                ship.aim(ship.position + SCREEN_MANAGER.AngleToVector(escortTarget.rotationAngle) * 500);
                            }
                            else {
                                ship.aim(desiredDestination);
                            }
                            ship.strafeMove(Vector2.Zero);
                        }
                        else
                        {
                            // Away from the slot it steers with throttle max(0.5, 1 - avoidance)
                            // and the usual drift cancelling.
                            ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()));
                            ship.aimMove(this.actualDestination);
                            if (alignment < .8f)
                            {
                                desiredControlVector = .5f * -Vector2.Normalize(ship.velocity) * w8 ;
                            }
                            else
                            {
                                desiredControlVector =  Vector2.Zero;
                            }
                            ship.strafeMove(desiredControlVector);
                        }
                        

                        
                        if (avoidance != Vector2.Zero)
                        {
                            //we only end up here when we couldn't find path to follow or a direct route otherwise
                            ship.throttle = 0.5f;
                            if (collaindingTargetVisible)
                            {
                                // A visible target keeps the escort at 0.9 when pushing past
                                // obstacles.
                                ship.throttle = 0.9f ;
                            }
                            else
                            {
                                //we're into someone, we want to push through dammit
                                if (moveUpdateData.bIsOnPath || moveUpdateData.bCanSeeDestination)
                                {
                                    //get ahead of avoidance
                                    ship.throttle = .99f;
                                    avoidance *= ConsoleThought.pushThroughCoeff;
                                }
                            }
                            if (alignment < 0.8f && !(moveUpdateData.bInDesiredRange & collaindingTargetVisible))
                            {
                                ship.strafeMove(-(Vector2.Normalize(ship.velocity) * w8) + avoidance);
                            }
                            else
                            {
                                ship.strafeMove(avoidance);
                            }
                        }

                        // Escorts fire at whatever target the firing routine holds while they
                        // move.
                        this.FiringActions(session, ship, console, elapsed, true, true, true);
                        if (newError)
                        {
                            // About once a second, an enemy found by scan or inside aggro range
                            // switches the goal to kill_enemies_escort and drops to idle.
                            if (this.scanForBadguy(session, ship, owner) != null || this.AreEnemiesInAggroRange(ship, console))
                            {
                                this.goalType = ConsoleGoalType.kill_enemies_escort;
                                state = ConsoleState.idle;
                            }
                            else
                            {
                                // If the slot has drifted more than 1500 units from the escortee,
                                // it is led by 10 s of the escortee's velocity and a new offset of
                                // 2 to 6 nav radii is drawn (4 × 0.5 to 4 × 1.5).
                                if (owner.team != null && escortTarget != null && Vector2.Distance(this.desiredDestination, escortTarget.position) > 1500)
                                {
                                    this.desiredDestination = escortTarget.position;
                                    this.desiredDestination += escortTarget.velocity * 10;
                                    this.desiredTargetOffset = RANDOM.getCirclePoint2(ship.navRadius * 4 * ((float)RANDOM.NextDouble() + 0.5f));
                                }
                            }
                            newError = false;
                        }
                    } break;
                case ConsoleState.traveling:
                    {
                        // Traveling uses the same path-following steering toward the team
                        // destination, firing along the way but not starting fights.
                        float desiredPathRange = Vector2.Distance(ship.position, this.desiredDestination);
                        this.moveUpdateData.Init();
                        this.moveUpdateData.bInDesiredRange = true; //this will be set to false only if a visibility check fails
                        this.moveUpdateData.PathEnd = this.desiredDestination;
                        desiredPathRange = UpdateActualDestination(session, ship, desiredPathRange);
                        if (this.pathfidingUpdateTimer > ConsoleThought.navigationUpdatePeriod)
                        {
                            this.pathfidingUpdateTimer = 0;
                            this.navigationTimer = 0;
                            this.UpdatePathfinding(session, ship, console, elapsed);
                        }
                        if (this.navigationTimer > ConsoleThought.navigationUpdatePeriod / 3)
                        {
                            this.navigationTimer = 0;
                            updateNavigationPath(session, ship, console, false);
                        }
                        // Throttle 0.75 to 1.0 by aggressivity.
                        ship.throttle = 0.75f + 0.25f * owner.aggressivity ;

                        bool collaindingTargetVisible = false;
                        if (target != null)
                        {
                            collaindingTargetVisible = !session.LineTrace(ship.position, target.position);
                        }

                        float desiredControlRange = 0;
                        float velMag = ship.velocity.Length();

                        Vector2 shipAim =   (this.actualDestination - ship.position);
                        shipAim.Normalize();
                        Vector2 avoidance = calculateAvoidanceVector(ship);
                        //calculate new ship control vector based on path details
                        desiredControlRange = Math.Min(shipAim.Length(), 50);

                        Vector2 desiredControlVector = Vector2.Normalize(shipAim) * desiredControlRange;

                        //if the current vector of movement is different from the desired one we fly perpendicular to the ship for a bit
                        float alignment = Vector2.Dot(Vector2.Normalize(ship.velocity), shipAim);
                        float w8 = 1f-Math.Max(ConsoleThought.pushThroughCoeff, alignment);
                        ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()) * ship.throttle);
                        ship.aimMove(this.actualDestination);
                        if(alignment<0.8f)
                        {
                            desiredControlVector = 0.5f *  -Vector2.Normalize(ship.velocity) * w8 ;
                        }
                        else
                        {
                            desiredControlVector = Vector2.Zero;
                        }
                        ship.strafeMove(desiredControlVector);
                        

                        if (avoidance != Vector2.Zero)
                        {
                            //we only end up here when we couldn't find path to follow or a direct route otherwise
                            ship.throttle = 0.5f;
                            if (collaindingTargetVisible)
                            {
                                // A visible target keeps the travel throttle when pushing past
                                // obstacles.
                                ship.throttle = .75f + .25f * owner.aggressivity;
                            }
                            else
                            {
                                //we're into someone, we want to push through dammit
                                if (moveUpdateData.bIsOnPath || moveUpdateData.bCanSeeDestination)
                                {
                                    //get ahead of avoidance
                                    ship.throttle = .99f;
                                    avoidance *= ConsoleThought.pushThroughCoeff;
                                }
                                
                            }
                            if (alignment < 0.8f && !(moveUpdateData.bInDesiredRange & collaindingTargetVisible))
                            {
                                ship.strafeMove(-(Vector2.Normalize(ship.velocity) * w8) + avoidance);
                            }
                            else
                            {
                                ship.strafeMove(avoidance);
                            }
                        }
                        //fire guns
                        this.FiringActions(session, ship, console, elapsed, true, true, true);

                    } break;
                #region hunting
                case ConsoleState.hunting:
                    {
                        // Hunting flies toward the last known target position until the target is
                        // seen; without a target there is nothing to hunt.
                        if (target == null)
                        {
                            state = ConsoleState.idle;
                            break;
                        }
                        // Distance to the hunt point and to the target itself; the second decides
                        // whether an attack can start.
                        float desiredPathRange = Vector2.Distance(ship.position, this.desiredDestination);
                        float enemyRange = Vector2.Distance(target.position, ship.position);

                        bool collaindingTargetVisible = false;
                        if (target != null)
                        {
                            collaindingTargetVisible = !session.LineTrace(ship.position, target.position);
                        }
                        // A visible target inside the team's aggro radius ends the hunt, and
                        // chooseAttackPlan switches to attacking with a plan.
                        if (collaindingTargetVisible && enemyRange < owner.team.aggroRadius)
                        {
                            this.chooseAttackPlan(ship, console);
                            break;
                        }

                        // At the hunt point, within two nav radii, the target is refreshed from
                        // the focus id. The crew attacks if it is inside aggro radius, keeps
                        // hunting toward its current position with probability equal to
                        // cleverness, or gives up to idle.
                        if (desiredPathRange < ship.navRadius * 2)
                        {
                            if (session.allShips.ContainsKey(owner.team.focus))
                            {
                                this.target = session.allShips[owner.team.focus];
                                this.lockTarget(console);
                            }
                            if (this.target != null && enemyRange < owner.team.aggroRadius)
                            {
                                if (this.target.faction != CONFIG.deadShipFaction)
                                {
                                    this.chooseAttackPlan(ship, console);
                                    break;
                                }
                                else
                                {
                                    state = ConsoleState.idle;
                                }
                            }
                            else if (this.target != null && RANDOM.NextDouble() < owner.cleverness)
                            {
                                // Retarget the hunt point to where the target is now.
                                this.desiredDestination = target.position;
                                this.state = ConsoleState.hunting;
                            }
                            else
                            {
                                state = ConsoleState.idle;
                            }
                        }
                        this.moveUpdateData.Init();
                        this.moveUpdateData.bInDesiredRange = true; //this will be set to false only if a visibility check fails
                        this.moveUpdateData.PathEnd = this.desiredDestination;
                        desiredPathRange = UpdateActualDestination(session, ship, desiredPathRange);
                        if (this.pathfidingUpdateTimer > ConsoleThought.navigationUpdatePeriod)
                        {
                            this.pathfidingUpdateTimer = 0;
                            this.navigationTimer = 0;
                            this.UpdatePathfinding(session, ship, console, elapsed);
                        }
                        if (this.navigationTimer > ConsoleThought.navigationUpdatePeriod / 3)
                        {
                            this.navigationTimer = 0;
                            updateNavigationPath(session, ship, console, false);
                        }
                        // Hunting runs at 0.9 to 1.0 throttle.
                        ship.throttle = .9f + .1f * owner.aggressivity ;

                        float desiredControlRange = 0;
                        float velMag = ship.velocity.Length();

                        Vector2 shipAim =  (this.actualDestination - ship.position);
                        shipAim.Normalize();
                        Vector2 avoidance = calculateAvoidanceVector(ship);
                        //calculate new ship control vector based on path details
                        desiredControlRange = Math.Min(shipAim.Length(), 50);

                        Vector2 desiredControlVector = Vector2.Normalize(shipAim) * desiredControlRange;

                        //if the current vector of movement is different from the desired one we fly perpendicular to the ship for a bit
                        float alignment = Vector2.Dot(Vector2.Normalize(ship.velocity), shipAim);
                        float w8 = 1f-Math.Max(ConsoleThought.pushThroughCoeff, alignment);
                        ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()) * ship.throttle);
                        ship.aimMove(this.actualDestination);
                        if (alignment < 0.8f)
                        {
                            desiredControlVector =0.5f * - Vector2.Normalize(ship.velocity) * w8;
                        }
                        else
                        {
                            desiredControlVector = Vector2.Zero;
                        }
                        ship.strafeMove(desiredControlVector);


                        if (avoidance != Vector2.Zero)
                        {
                            //we only end up here when we couldn't find path to follow or a direct route otherwise
                            ship.throttle = 0.5f;
                            if (collaindingTargetVisible)
                            {
                                // A visible target keeps the hunting throttle through obstacles.
                                ship.throttle = .9f + .1f * owner.aggressivity ;
                            }
                            else
                            {
                                //we're into someone, we want to push through dammit
                                if (moveUpdateData.bIsOnPath || moveUpdateData.bCanSeeDestination)
                                {
                                    //get ahead of avoidance
                                    ship.throttle = .99f;
                                    avoidance *= ConsoleThought.pushThroughCoeff;
                                }
                                
                            }
                            if (alignment < 0.8f && !(moveUpdateData.bInDesiredRange && collaindingTargetVisible))
                            {
                                ship.strafeMove(-(Vector2.Normalize(ship.velocity) * w8) + avoidance);
                            }
                            else
                            {
                                ship.strafeMove(avoidance);
                            }
                        }
                        //fire guns
                        this.FiringActions(session, ship, console, elapsed, true, true, true);
                    }
                    break;
                #endregion
                case ConsoleState.mining:
                    {
                        // Mining makes the ore rock the target and the console target.
                        // stationary_mining then drives CombatBehavior, which both positions the
                        // ship and fires.
                        target = targetOreRock;
                        console.target = target;
                        if (target != null)
                        {
                            this.currentCombatPlan = ConsoleCombatPlan.stationary_mining;
                            // A rock on another grid ends mining.
                            if (target.grid != ship.grid)
                            {
                                target = null;
                                state = ConsoleState.idle;
                                break;
                            }
                            this.CombatBehavior(session, ship, console, elapsed);
                            break;
                        }
                        state = ConsoleState.idle;
                    }
                    break;
                case ConsoleState.attacking:
                    {
                        // Attacking only pursues a live target on this grid; otherwise the crew
                        // goes back to idle. The plan must already be set by chooseAttackPlan,
                        // since CombatBehavior only carries it out.
                        if (target != null && target.faction != CONFIG.deadShipFaction)
                        {
                            if (target.grid != ship.grid)
                            {
                                target = null;
                                state = ConsoleState.idle;
                                break;
                            }
                            //states should not be chosen before attack function
                            this.CombatBehavior(session, ship, console, elapsed);
                            break;
                        }
                        state=ConsoleState.idle;
                    } break;
                case ConsoleState.warping:
                    {
                        // Warping boosts toward the destination until within 300 units, then ends
                        // the boost and resets the goal to kill_enemies.
                        if (Vector2.Distance(desiredDestination, ship.position) > 300)
                        {
                            ship.warpTowards(desiredDestination);
                        }
                        else
                        {
                            ship.endBoost();
                            this.state = ConsoleState.idle;
                            this.goalType = ConsoleGoalType.kill_enemies;
                        }
                    }
                    break;
                case ConsoleState.running:
                    {
                        float desiredPathRange = Vector2.Distance(ship.position,this.desiredDestination );
                        // Running needs an enemy inside aggro radius; only then does it fly, and
                        // only until within one nav radius of the escape point.
                        bool enemyInAggroRange=this.AreEnemiesInAggroRange(ship, console);
                        if (enemyInAggroRange && desiredPathRange>ship.navRadius)
                        {
                            float desiredControlRange = this.CalculateCombatDistance(ship);
                            // desiredPathRange becomes the distance to the fled target, or
                            // infinity without one, so bInDesiredRange is true when the pursuer is
                            // within combat distance.
                            desiredPathRange = float.PositiveInfinity;
                            if (this.target != null)
                            {
                                desiredPathRange = (target.position - ship.position).Length();
                            }

                            this.moveUpdateData.Init();
                            this.moveUpdateData.bInDesiredRange = (desiredPathRange <= desiredControlRange);
                            this.moveUpdateData.PathEnd = this.desiredDestination;
                            desiredPathRange = UpdateActualDestination(session, ship, desiredPathRange);

                            //update pathfinding
                            if (this.pathfidingUpdateTimer > ConsoleThought.navigationUpdatePeriod)
                            {
                                this.pathfidingUpdateTimer = 0;
                                this.navigationTimer = 0;
                                this.UpdatePathfinding(session, ship, console, elapsed);
                            }
                            if (this.navigationTimer > ConsoleThought.navigationUpdatePeriod / 3)
                            {
                                this.navigationTimer = 0;
                                updateNavigationPath(session, ship, console, false);
                            }

                            //Running away by default means you want to arrive over there
                            ship.throttle = .99f;

                            // RunAway sets target from closestEnemy, which can return null, so a
                            // missing target counts as not visible.
                            bool collaindingTargetVisible = target != null && !session.LineTrace(ship.position, target.position);

                            float desiredPathControlRange = 0;
                            float velMag = ship.velocity.Length();

                            Vector2 shipAim = (this.actualDestination - ship.position);
                            shipAim.Normalize();
                            Vector2 avoidance = calculateAvoidanceVector(ship);
                            //calculate new ship control vector based on path details
                            desiredPathControlRange = Math.Min(shipAim.Length(), 50);

                            Vector2 desiredControlVector = Vector2.Normalize(shipAim) * desiredPathControlRange;

                            //if the current vector of movement is different from the desired one we fly perpendicular to the ship for a bit
                            float alignment = Vector2.Dot(Vector2.Normalize(ship.velocity), shipAim);
                            float w8 = 1f-Math.Max(ConsoleThought.pushThroughCoeff, alignment);
                            // With the pursuer close and visible, the ship runs at full throttle
                            // straight at the escape point without strafing.
                            if (moveUpdateData.bInDesiredRange && collaindingTargetVisible)
                            {
                                ship.throttle = .99f;
                                ship.strafeMove(Vector2.Zero);
                                ship.aimMove(this.actualDestination);
                            }
                            else
                            {
                                // Otherwise it uses the standard steering with drift cancelling.
                                ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()) * ship.throttle);
                                ship.aimMove(this.actualDestination);
                                if(alignment < 0.8f)
                                {
                                    desiredControlVector = 0.5f  * - Vector2.Normalize(ship.velocity) * w8;
                                }
                                else
                                {
                                    desiredControlVector =  Vector2.Zero;
                                }
                                ship.strafeMove(desiredControlVector);
                            }

                            if (avoidance != Vector2.Zero)
                            {
                                //we only end up here when we couldn't find path to follow or a direct route otherwise
                                ship.throttle = 0.5f;
                                if (collaindingTargetVisible)
                                {
                                    // Visible pursuer: 0.8 through obstacles.
                                    ship.throttle = .8f ;
                                }
                                else
                                {
                                    //we're into someone, we want to push through dammit
                                    if (moveUpdateData.bIsOnPath || moveUpdateData.bCanSeeDestination)
                                    {
                                        //get ahead of avoidance
                                        ship.throttle = .99f;
                                        avoidance *= ConsoleThought.pushThroughCoeff;
                                    }
                                    
                                }
                                if (alignment < 0.8f && !(moveUpdateData.bInDesiredRange & collaindingTargetVisible))
                                {
                                    ship.strafeMove(-(Vector2.Normalize(ship.velocity) * w8) + avoidance);
                                }
                                else
                                {
                                    ship.strafeMove(avoidance);
                                }
                            }
                            // A fleeing ship keeps firing at its target.
                            this.FiringActions(session, ship, console, elapsed, true, true, true);

                        }
                        else if (enemyInAggroRange)
                        {
                            //some dude has cleared
                            this.desiredDestination = this.GetRunAwayLoc(session, ship, console);
                        }
                        else
                        {
                            //we lost your priority enemies. we want to get outta here
                            console.crew.goalCompleted();
                            // With no enemies in aggro range, the crew reports its goal complete,
                            // is detached from the console and leaves combat. LeaveCombat only
                            // clears isRunningAway after 10 s of combat time.
                            console.crew = null;
                            this.state = ConsoleState.idle;
                            this.LeaveCombat();
                        }
                    }
                    break;
                case ConsoleState.defending:
                default: break;
            }
        }

        private void updateNavigationPath(BattleSession session, Ship ship,Console console, bool bSkipPathWhenTargetInLOS)
        {
            // Refines the current path between pathfinding refreshes. It advances at most one
            // waypoint per call, and only on completed paths.
            if (session == null || ship == null)
            {
                return;
            }
            if (navigationPath == null || navigationPath.Path == null)
            {
                return;
            }
            // Paths still being computed are left alone.
            if (navigationPath.state != PathfindingRequest.State.Completed)
            {
                return;
            }
            if (target != null)
            {
                // If target is visible, skip the path (we don't need it).
                if (bSkipPathWhenTargetInLOS && !session.SphereTrace(ship.position, target.position,ship.navRadius))
                {
                    // With skipping enabled and the target visible to a sphere of the ship's nav
                    // radius, the path is dropped, so combat plans fly straight at the target.
                    navigationPath = null;
                    nextPathTarget = 0;
                    return;
                }
            }

            // If the target waypoint is visible, skip it (go to next path node).
            int nextTargetCandidate = nextPathTarget + 1;
            // Count() is LINQ over the path. The check keeps the candidate inside the path: a
            // 4-point path at waypoint 2 may move to 3 but not past it.
            if (navigationPath.Path.Count() - 1 >= nextTargetCandidate) {
                // A next waypoint that a nav-radius sphere can already reach becomes the target,
                // cutting corners.
                if (!session.SphereTrace(ship.position, navigationPath.Path.ElementAt(nextTargetCandidate),ship.navRadius))
                {
                    nextPathTarget = nextTargetCandidate;
                }
            }
        }

        public void notifyAddedToSession()
        {
            // Called when the ship joins a session. The pending request handle and path belong to
            // the previous session's navigation manager, so both are forgotten.
            this.pendingPathfindingHandle = -1;
            this.navigationPath = null;
            this.nextPathTarget = 0;
        }

        /// <summary>
        /// calls back any drone currently out. activating a drone when it's already out will do this.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="ship"></param>
        /// <param name="console"></param>
        /// <param name="elapsed"></param>
        private void CallBackRepairDrones(BattleSession session, Ship ship, Console console, float elapsed)
        {
            // Without repair slots there is nothing to recall.
            if (repairDroneSlots.Count <= 0)
            {
                return;
            }

            // Aims at the ship's own position before activating every repair slot.
            SetAim(console, ship.position);
            for (int i = 0; i < repairDroneSlots.Count; i++)
            {
                console.aiActivateSystem(this.repairDroneSlots[i]);
            }
            
        }

        /// <summary>
        /// When s battle starts, launch the drones!
        /// </summary>
        /// <param name="session"></param>
        /// <param name="ship"></param>
        /// <param name="console"></param>
        /// <param name="elapsed"></param>
        private void LaunchRepairDrones(BattleSession session, Ship ship, Console console, float elapsed)
        {
            // Picks who gets repair drones, the best-scoring nearby friendly or this ship, then
            // aims at that ship and activates every repair slot.
            if (repairDroneSlots.Count <= 0)
            {
                return;
            }

            int bestCandidateIndex = -1;
            float bestCandidateValue = 0;
            float mass = 0;
            float healingValue = 0;
            float healingCandidateValue = 0;
            // With enemies near, a friendly scores 1 - |0.85 - massRatio|, peaking at 85% mass; a
            // friend at 50% scores 0.65. With no enemies it scores 1 - massRatio, the missing
            // fraction, so a friend at 50% scores 0.5. The highest positive score wins, and on
            // ties the earlier friendly stays.
            for (int i = 0; i < nearbyFriendlies.Count; i++)
            {
                if (nearbyFriendlies[i] != null)
                {
                    mass = (float)(nearbyFriendlies[i].checkMassFast()) / (float)(nearbyFriendlies[i].shipMetric.MaxMass);
                    if (nearbyEnemies.Count > 0)
                    {
                        healingCandidateValue = 1 - Math.Abs(0.85f - mass);
                    }
                    else
                    {
                        healingCandidateValue = Math.Abs(1 - mass);
                    }
                    if (healingCandidateValue > bestCandidateValue)
                    {
                        bestCandidateIndex = i;
                        bestCandidateValue = healingCandidateValue;
                    }
                }
            }

            // Own score peaks at 86% mass and gets a bonus of up to 10% for low cleverness. Crews
            // below 0.2 cleverness score themselves 2, above any friendly score from a mass ratio
            // between 0 and 1.
            mass = (float)(ship.checkMassFast()) / (float)(ship.shipMetric.MaxMass);
            healingCandidateValue = healingValue = 1 - Math.Abs(0.86f - mass);
            healingCandidateValue *= 1 + ((1 - owner.cleverness) * 0.1f);
            if(owner.cleverness<0.2f)
            {
                healingCandidateValue = 2;
            }

            // Nothing to do when alone and at 99% mass or more.
            if(nearbyFriendlies.Count==0 && mass>=.99f)
            {
                return;
            }

            // Self wins ties and also wins when no friendly scored above zero.
            if (bestCandidateIndex == -1 || healingCandidateValue>=bestCandidateValue)
            {
                SetAim(console, ship.position);
                for (int n = 0; n < repairDroneSlots.Count; n++)
                {
                    console.aiActivateSystem(this.repairDroneSlots[n]);
                }
            }
            else
            {
                // Drones are aimed at the chosen friendly's position.
                SetAim(console, nearbyFriendlies[bestCandidateIndex].position);
                for (int n = 0; n < repairDroneSlots.Count; n++)
                {
                    console.aiActivateSystem (this.repairDroneSlots[n]);
                }
            }


        }
        private void CombatBehavior(BattleSession session, Ship ship, Console console, float elapsed)
        {
            // Carries out currentCombatPlan for one frame: destination, path and steering, then
            // firing. Every plan reads target.position, so callers must pass a live target. Ships
            // without forward, strafe or turn ability skip movement and only fire.
            if (ship.particleEmitters != null)
            {
                foreach (var item in ship.particleEmitters)
                {
                    // Ships with the torment glow emitter teleport near their target. The
                    // countdown runs once per frame, because the loop stops at the first such
                    // emitter.
                    if (item.type == PixelParticleEmissionType.torment_glow_flakes)
                    {
                        warpTimer -= elapsed;
                        // When the countdown expires with the target within 2000 units, a point
                        // 400 units out is tried. Each time terrain blocks the point, the radius
                        // grows by 10 and a new square-sampled point is tried.
                        if (warpTimer <= 0 && this.target!=null && Vector2.Distance(ship.position, target.position) < 2000)
                        {
                            float warpCircle = 400;
                            Vector2 warpPoint = target.position + RANDOM.getCirclePoint2(warpCircle);
                            while (session.terrain.highLevelCollideTest(warpPoint))
                            {
                                warpCircle += 10;
                                warpPoint = target.position + RANDOM.squareVector(warpCircle);
                            }
                            // The sound and 80 pairs of glow particles at the departure and
                            // arrival points are only produced in the player's current session.
                            if (session == PLAYER.currentSession)
                            {
                                SCREEN_MANAGER.GameSounds[(int)GAME.gameSFXs.ice_ball_blow].playAt(ship.position);
                                for (int i = 0; i < 80; i++)
                                {
                                    Vector3 partJitter = new Vector3(RANDOM.squareVector(100), 0);
                                    PARTICLE.systems[(int)particleGroups.warpGlow].addParticle(new Vector3(warpPoint, 0) + partJitter, partJitter * -2, 2.2f, 1.8f);
                                    PARTICLE.systems[(int)particleGroups.warpGlow].addParticle(new Vector3(ship.position, 0) + partJitter, partJitter, 2.2f, 1.8f);
                                }
                            }
                            ship.position = warpPoint;
                            // Next teleport in 30 to 90 s.
                            warpTimer = 30 + (float)(RANDOM.NextDouble() * 60);
                        }
                        break;
                    }
                }

            }

            bool fireGuns = true;
            // Only ships that can move or turn run a plan; the rest just fire.
            if (ship.forwardAccel > 0 || ship.straffAccel > 0 || ship.turnRate > 0)
            {
                float desiredPathRange = 0;
                switch (this.currentCombatPlan)
                {
                    #region it's coming right for us!
                    case ConsoleCombatPlan.charging:
                        {
                            // Charging flies past the target at a fly-by point from
                            // GetFlyByLocation offset by one nav radius. randomSeed parity picks
                            // the sign, so each instance always passes on the same side.
                            float desiredControlRange = this.CalculateCombatDistance(ship);
                            Vector2 shipForwardVector = target.position - ship.position;
                            desiredPathRange = shipForwardVector.Length();
                            // Inside 1.5 nav radii of the target the charge is over and the plan
                            // switches to gain_distance.
                            if (desiredPathRange > ship.navRadius * 1.5f)
                            {
                                // offsetRatio is distance over combat distance: 1 at the ideal
                                // range, above 1 when too far.
                                float offsetRatio = desiredPathRange / desiredControlRange;

                                this.moveUpdateData.Init();
                                // In range means within combat distance of the target itself, not
                                // of the fly-by point.
                                this.moveUpdateData.bInDesiredRange = (desiredPathRange <= desiredControlRange);
                                if (this.randomSeed % 2 == 0)
                                {
                                    this.desiredDestination = UTILITIES.AI.GetFlyByLocation(ref ship.position, ref target.position, ship.navRadius);
                                }
                                else
                                {
                                    this.desiredDestination = UTILITIES.AI.GetFlyByLocation(ref ship.position, ref target.position, -ship.navRadius);
                                }
                                this.moveUpdateData.PathEnd = this.desiredDestination;
                                desiredPathRange = UpdateActualDestination(session, ship, desiredPathRange);

                                //update pathfinding
                                if (this.pathfidingUpdateTimer > ConsoleThought.navigationUpdatePeriod)
                                {
                                    this.pathfidingUpdateTimer = 0;
                                    this.navigationTimer = 0;
                                    this.UpdatePathfinding(session, ship, console, elapsed);
                                }
                                if (this.navigationTimer > ConsoleThought.navigationUpdatePeriod / 3)
                                {
                                    this.navigationTimer = 0;
                                    // true: a visible target makes updateNavigationPath drop the
                                    // path and fly direct.
                                    updateNavigationPath(session, ship, console, true);
                                }
                                // Throttle 0.7 plus 0.3 times the larger of aggressivity and
                                // cleverness, so 0.7 to 1.0.
                                ship.throttle = .7f + ConsoleThought.pushThroughCoeff * Math.Max(owner.aggressivity, owner.cleverness);
                                bool collaindingTargetVisible = !session.LineTrace(ship.position, target.position);
                                float desiredPathControlRange = 0;
                                float velMag = ship.velocity.Length();

                                Vector2 shipAim = (this.actualDestination - ship.position);
                                shipAim.Normalize();
                                Vector2 avoidance =calculateAvoidanceVector(ship);
                                //calculate new ship control vector based on path details
                                desiredPathControlRange = Math.Min(shipAim.Length(), 50);

                                Vector2 desiredControlVector = Vector2.Normalize(shipAim) * desiredPathControlRange;

                                //if the current vector of movement is different from the desired one we fly perpendicular to the ship for a bit
                                float alignment = Vector2.Dot(Vector2.Normalize(ship.velocity), shipAim);
                                float w8 = 1f-Math.Max(ConsoleThought.pushThroughCoeff, alignment);

                                // In range and visible: beyond 20% of combat distance, aim at the
                                // predicted lead point with no strafe. Closer than that, aim ahead
                                // along velocity plus twice the fly-by offset, steering past the
                                // target.
                                if (moveUpdateData.bInDesiredRange && collaindingTargetVisible)
                                {
                                    ship.throttle = .7f + ConsoleThought.pushThroughCoeff * Math.Max(owner.aggressivity, owner.cleverness);
                                    if (offsetRatio > 0.2f)
                                    {
                                        desiredControlVector = Vector2.Normalize(shipForwardVector);
                                        ship.strafeMove(Vector2.Zero);
                                        ship.aimMove(GetPredictedTargetAimLoc(ship, console));
                                    }
                                    else
                                    {
                                        ship.strafeMove(Vector2.Zero);
                                        desiredControlVector = this.desiredDestination - this.target.position;
                                        ship.aim(ship.position + ship.velocity + 2*desiredControlVector);
                                    }
                                }
                                else
                                {
                                    ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()) * ship.throttle);
                                    // Out of range the ship faces the lead point when the target
                                    // is visible, else the waypoint.
                                    if (collaindingTargetVisible)
                                    {
                                        ship.aimMove(this.GetPredictedTargetAimLoc(ship, console));
                                    }
                                    else
                                    {
                                        ship.aimMove(this.actualDestination);
                                    }
                                    if (alignment<0.8f)
                                    {
                                        desiredControlVector = 0.5f *  -Vector2.Normalize(ship.velocity) * w8 ;
                                        // Just beyond ideal range (ratio 1 to 1.1) with the target
                                        // visible, half a unit toward the destination is added to
                                        // close the last bit.
                                        if (collaindingTargetVisible && offsetRatio > 1 && offsetRatio < 1.1f)
                                        {
                                            desiredControlVector += 0.5f * shipAim;
                                        }
                                    }
                                    else
                                    {
                                        desiredControlVector = Vector2.Zero;
                                    }
                                    ship.strafeMove(desiredControlVector);
                                }

                                if (avoidance != Vector2.Zero)
                                {
                                    //we only end up here when we couldn't find path to follow or a direct route otherwise
                                    ship.throttle = 0.5f;
                                    if (!collaindingTargetVisible)
                                    {
                                        if (moveUpdateData.bIsOnPath || moveUpdateData.bCanSeeDestination)
                                        {
                                            //get ahead of avoidance
                                            ship.throttle = .99f;
                                            avoidance *= ConsoleThought.pushThroughCoeff;
                                        }
                                    }
                                    if (alignment < 0.8f && !(moveUpdateData.bInDesiredRange & collaindingTargetVisible))
                                    {
                                        ship.strafeMove(-(Vector2.Normalize(ship.velocity) * w8) + avoidance);
                                    }
                                    else
                                    {
                                        ship.strafeMove(avoidance);
                                    }
                                }

                                //alternate action none
                                if (alternateActionTimer > getAltActionPeriod())
                                {
                                    // Charging ends after getAltActionPeriod seconds (8 to 10);
                                    // the ship backs off with gain_distance and the timer
                                    // restarts.
                                    this.alternateActionTimer = 0;
                                    this.currentCombatPlan = ConsoleCombatPlan.gain_distance;
                                }
                            }
                            else
                            {
                                // Too close, inside 1.5 nav radii: back off.
                                this.currentCombatPlan = ConsoleCombatPlan.gain_distance;
                            }
                        } break;
                    #endregion
                    #region gain some kilometers
                    case ConsoleCombatPlan.gain_distance:
                        {
                            // gain_distance heads for an approach point at twice combat distance
                            // while the ship is closer than 1.5 combat distances. Past that it
                            // switches back to charging, so the two plans alternate into repeated
                            // attack runs.
                            float desiredControlRange = this.CalculateCombatDistance(ship);
                            Vector2 shipForwardVector = target.position - ship.position;
                            desiredPathRange = shipForwardVector.Length();
                            if (desiredPathRange < desiredControlRange * 1.5f)
                            {
                                float offsetRatio = desiredPathRange / desiredControlRange;

                                this.moveUpdateData.Init();
                                this.moveUpdateData.bInDesiredRange = (desiredPathRange <= desiredControlRange);

                                // The retreat point lies twice the combat distance from the
                                // target, beyond where the plan hands back to charging.
                                this.desiredDestination = UTILITIES.AI.GetApproachLocation(ref ship.position, ref target.position, desiredControlRange * 2);
                                this.moveUpdateData.PathEnd = this.desiredDestination;
                                desiredPathRange = UpdateActualDestination(session, ship, desiredPathRange);

                                //update pathfinding
                                if (this.pathfidingUpdateTimer > ConsoleThought.navigationUpdatePeriod)
                                {
                                    this.pathfidingUpdateTimer = 0;
                                    this.navigationTimer = 0;
                                    this.UpdatePathfinding(session, ship, console, elapsed);
                                }
                                if (this.navigationTimer > ConsoleThought.navigationUpdatePeriod / 3)
                                {
                                    this.navigationTimer = 0;
                                    updateNavigationPath(session, ship, console, false);
                                }

                                // Same 0.7 to 1.0 throttle as charging.
                                ship.throttle = .7f + ConsoleThought.pushThroughCoeff * Math.Max(owner.aggressivity,owner.cleverness)  ;
                                bool collaindingTargetVisible = !session.LineTrace(ship.position, target.position);

                                float desiredPathControlRange = 0;
                                float velMag = ship.velocity.Length();

                                Vector2 shipAim =  (this.actualDestination - ship.position);
                                shipAim.Normalize();
                                Vector2 avoidance = calculateAvoidanceVector(ship);
                                //calculate new ship control vector based on path details
                                desiredPathControlRange = Math.Min(shipAim.Length(), 50);

                                Vector2 desiredControlVector = Vector2.Normalize(shipAim) * desiredPathControlRange;

                                //if the current vector of movement is different from the desired one we fly perpendicular to the ship for a bit
                                float alignment = Vector2.Dot(Vector2.Normalize(ship.velocity), shipAim);
                                float w8 = 1f-Math.Max(ConsoleThought.pushThroughCoeff, alignment);
                                if (moveUpdateData.bInDesiredRange && collaindingTargetVisible)
                                {
                                    // In range and visible, the ship flies at the retreat point
                                    // without strafing.
                                    ship.strafeMove(Vector2.Zero);
                                    ship.aimMove(this.actualDestination);
                                }
                                else
                                {
                                    if (offsetRatio > 5)
                                    {
                                        ship.strafeMove(Vector2.Zero);
                                        if (navigationPath != null)
                                        {
                                            navigationPath = null;
                                            nextPathTarget = 0;
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise it uses standard retreat steering with the
                                        // near-range nudge.
                                        ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()) * ship.throttle);
                                        ship.aimMove(this.actualDestination);
                                        if(alignment<0.8f)
                                        {
                                            desiredControlVector = 0.5f  * -Vector2.Normalize(ship.velocity) * w8 ;
                                            if (collaindingTargetVisible && offsetRatio > 1 && offsetRatio < 1.1f)
                                            {
                                                desiredControlVector += 0.5f * shipAim;
                                            }
                                        }
                                        else
                                        {
                                            desiredControlVector = Vector2.Zero;
                                        }
                                        ship.strafeMove(desiredControlVector);
                                    }
                                }

                                if (avoidance != Vector2.Zero)
                                {
                                    //we only end up here when we couldn't find path to follow or a direct route otherwise
                                    ship.throttle = 0.5f;
                                    if (collaindingTargetVisible)
                                    {
                                        // A visible target keeps 0.8 through obstacles.
                                        ship.throttle = .8f ;
                                    }
                                    else
                                    {
                                        //we're into someone, we want to push through dammit
                                        if (moveUpdateData.bIsOnPath || moveUpdateData.bCanSeeDestination)
                                        {
                                            //get ahead of avoidance
                                            ship.throttle = .99f;
                                            avoidance *= ConsoleThought.pushThroughCoeff;
                                        }
                                        
                                    }
                                    if (alignment < 0.8f && !(moveUpdateData.bInDesiredRange & collaindingTargetVisible))
                                    {
                                        ship.strafeMove(-(Vector2.Normalize(ship.velocity) * w8) + avoidance);
                                    }
                                    else
                                    {
                                        ship.strafeMove(avoidance);
                                    }
                                }
                            }
                            else
                            {
                                // Beyond 1.5 combat distances the ship turns and charges; a
                                // group-0 console announces it 20% of the time.
                                this.currentCombatPlan = ConsoleCombatPlan.charging;
                                if (console.group == 0)
                                {
                                    if (RANDOM.chance(.2))
                                    {
                                        ship.AddChatMessage(AiChatter.GetChargMessage());
                                    }
                                }
                            }
                        } break;
                    #endregion
                    case ConsoleCombatPlan.keep_away:
                        {
                            //should provide the answer to keeping away from stuff and to stay outta trouble
                            float desiredControlRange = CalculateCombatDistance(ship);
                            // Keep away heads for an approach point five combat distances from the
                            // target. The ship stops to shoot as soon as it is within one combat
                            // distance with a clear line.
                            Vector2 shipForwardVector = target.position - ship.position;
                            desiredPathRange = shipForwardVector.Length();
                            float offsetRatio = desiredPathRange / desiredControlRange;

                            this.moveUpdateData.Init();
                            this.moveUpdateData.bInDesiredRange = (desiredPathRange <= desiredControlRange);
                            // The far point keeps the ship moving outward until it is in range, so
                            // it ends up near the edge of its range.
                            this.desiredDestination = UTILITIES.AI.GetApproachLocation(ref ship.position, ref target.position, desiredControlRange * 5);
                            this.moveUpdateData.PathEnd = this.desiredDestination;
                            desiredPathRange = UpdateActualDestination(session, ship, desiredPathRange);

                            //update pathfinding
                            if (this.pathfidingUpdateTimer > ConsoleThought.navigationUpdatePeriod)
                            {
                                this.pathfidingUpdateTimer = 0;
                                this.navigationTimer = 0;
                                this.UpdatePathfinding(session, ship, console, elapsed);
                            }
                            if (this.navigationTimer > ConsoleThought.navigationUpdatePeriod / 3)
                            {
                                this.navigationTimer = 0;
                                updateNavigationPath(session, ship, console, false);
                            }
                            // Throttle 0.6 to 1.0 by the larger of aggressivity and cleverness.
                            ship.throttle = 0.6f + 0.4f * Math.Max(owner.aggressivity,owner.cleverness) ;
                            bool collaindingTargetVisible = !session.LineTrace(ship.position, target.position);

                            float desiredPathControlRange = 0;
                            float velMag = ship.velocity.Length();

                            Vector2 shipAim =  (this.actualDestination - ship.position);
                            shipAim.Normalize();
                            Vector2 avoidance = calculateAvoidanceVector(ship);
                            //calculate new ship control vector based on path details
                            desiredPathControlRange = Math.Min(shipAim.Length(), 50);

                            Vector2 desiredControlVector = Vector2.Normalize(shipAim) * desiredPathControlRange;

                            //if the current vector of movement is different from the desired one we fly perpendicular to the ship for a bit
                            float alignment = Vector2.Dot(Vector2.Normalize(ship.velocity), shipAim);
                            float w8 = 1f-Math.Max(ConsoleThought.pushThroughCoeff, alignment);

                            // In range and visible: the path is dropped, strafing stops, and the
                            // ship turns so the preferred arc, via preferredOrientationMatrix,
                            // faces the target or its predicted position.
                            if (this.moveUpdateData.bInDesiredRange && collaindingTargetVisible)
                            {
                                //let's sit out of range controlling myself
                                if (this.navigationPath != null)
                                {
                                    navigationPath = null;
                                    nextPathTarget = 0;
                                }
                                ship.strafeMove(Vector2.Zero);
                                desiredControlVector = target.position - ship.position;
                                // The lead point is only used once an aiming behavior exists.
                                if (this.aimingBehavior != null)
                                {
                                    desiredControlVector = GetPredictedTargetAimLoc(ship, console) - ship.position;
                                }
                                desiredControlVector = Vector2.Transform(desiredControlVector, this.preferredOrientationMatrix);
                                ship.aim(ship.position + desiredControlVector);
                            }
                            else
                            {
                                // Out of range or blocked: beyond 8 combat distances the ship
                                // flies toward the retreat point; from 5 to 8 it sits still
                                // without a path; under 5 it steers normally with the near-range
                                // nudge.
                                if (offsetRatio>8)
                                {
                                    ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()) * ship.throttle);
                                    ship.aimMove(this.actualDestination);
                                    if (alignment < 0.8f)
                                    {
                                        desiredControlVector = 0.5f  * -Vector2.Normalize(ship.velocity) * w8 ;
                                    }
                                    else
                                    {
                                        desiredControlVector = Vector2.Zero;
                                    }
                                    ship.strafeMove(desiredControlVector);
                                    
                                }
                                else if(offsetRatio>5)
                                {
                                    //sit out of line
                                    ship.strafeMove(Vector2.Zero);
                                    // Dropping the path makes the next pathfinding refresh start
                                    // fresh.
                                    if (this.navigationPath != null)
                                    {
                                        navigationPath = null;
                                        nextPathTarget = 0;
                                    }
                                }
                                else
                                {
                                    ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()) * ship.throttle);
                                    ship.aimMove(this.actualDestination);
                                    if (alignment < 0.8f)
                                    {
                                        desiredControlVector = 0.5f * -Vector2.Normalize(ship.velocity) * w8;
                                        if (collaindingTargetVisible && offsetRatio > 1 && offsetRatio < 1.1f)
                                        {
                                            desiredControlVector += 0.5f * shipAim;
                                        }
                                    }
                                    else
                                    {
                                        desiredControlVector = Vector2.Zero;
                                    }
                                    ship.strafeMove(desiredControlVector);
                                }
                            }

                            if (avoidance != Vector2.Zero)
                            {
                                //we only end up here when we couldn't find path to follow or a direct route otherwise
                                ship.throttle = 0.5f;
                                if (collaindingTargetVisible)
                                {
                                    // A visible target keeps 0.8 through obstacles.
                                    ship.throttle = 0.8f;
                                }
                                else
                                {
                                    //we're into someone, we want to push through dammit
                                    if (moveUpdateData.bIsOnPath || moveUpdateData.bCanSeeDestination)
                                    {
                                        //get ahead of avoidance
                                        ship.throttle = .99f;
                                        avoidance *= ConsoleThought.pushThroughCoeff;
                                    }
                                    
                                }
                                if (alignment < 0.8f && !(moveUpdateData.bInDesiredRange & collaindingTargetVisible))
                                {
                                    ship.strafeMove(-(Vector2.Normalize(ship.velocity) * w8) + avoidance);
                                }
                                else
                                {
                                    ship.strafeMove(avoidance);
                                }
                            }
                        }
                        break;
                    #region stationary dude, chillin
                    case ConsoleCombatPlan.stationary_mining:
                        {
                            // Near the mining site, within 2000 units, the crew checks 800 units
                            // for enemies. One found switches the goal to kill_enemies_mining and
                            // drops to idle with that target locked.
                            if (Vector2.Distance(ship.position, desiredDestination) < 2000)
                            {
                                Ship newTarget = null;
                                if (owner.team != null)
                                {
                                    newTarget = this.scanForBadguy(session, ship, owner, 800f);
                                }
                                if (newTarget != null)
                                {
                                    //fight mode
                                    this.goalType = ConsoleGoalType.kill_enemies_mining;
                                    state = ConsoleState.idle;
                                    this.target = newTarget;
                                    this.lockTarget(console);
                                }
                                else
                                {
                                    //patrol
                                    this.desiredDestination = new Vector2((owner.team.destinationGrid.X - session.grid.X) * 200000, (owner.team.destinationGrid.Y - session.grid.Y) * 200000);
                                    // With no enemy the site position is refreshed from the team's
                                    // grid and destination.
                                    this.desiredDestination += owner.team.destination;
                                }
                                newError = false;
                            }

                            // Here target is the ore rock, so the ship positions itself relative
                            // to the rock.
                            float desiredControlRange = this.CalculateCombatDistance(ship);
                            Vector2 shipForwardVector = target.position - ship.position;
                            desiredPathRange = shipForwardVector.Length();
                            float offsetRatio = desiredPathRange / desiredControlRange;

                            this.moveUpdateData.Init();
                            // bInDesiredRange is true only between 30% and 100% of combat
                            // distance, so a ship hugging the rock also counts as out of range and
                            // moves.
                            this.moveUpdateData.bInDesiredRange = (desiredPathRange <= desiredControlRange) && !(desiredPathRange <= desiredControlRange * pushThroughCoeff);
                            // The mining stand-off point is 70% of combat distance from the rock.
                            this.desiredDestination = UTILITIES.AI.GetApproachLocation(ref ship.position, ref target.position, desiredControlRange*.7f);

                            this.moveUpdateData.PathEnd = this.desiredDestination;
                            desiredPathRange = UpdateActualDestination(session, ship, desiredPathRange);

                            //update pathfinding
                            if (this.pathfidingUpdateTimer > ConsoleThought.navigationUpdatePeriod)
                            {
                                this.pathfidingUpdateTimer = 0;
                                this.navigationTimer = 0;
                                this.UpdatePathfinding(session, ship, console, elapsed);
                            }
                            if (this.navigationTimer > ConsoleThought.navigationUpdatePeriod / 3)
                            {
                                this.navigationTimer = 0;
                                updateNavigationPath(session, ship, console, false);
                            }
                            // Throttle 0.6 to 1.0 by the larger trait.
                            ship.throttle = 0.6f + 0.4f * (Math.Max(owner.aggressivity, owner.cleverness));
                            bool collaindingTargetVisible = !session.LineTrace(ship.position, target.position);

                            float desiredPathControlRange = 0;
                            float velMag = ship.velocity.Length();

                            Vector2 shipAim =  (this.actualDestination - ship.position);
                            shipAim.Normalize();
                            Vector2 avoidance = calculateAvoidanceVector(ship);
                            //calculate new ship control vector based on path details
                            desiredPathControlRange = Math.Min(shipAim.Length(), 50);

                            Vector2 desiredControlVector = Vector2.Normalize(shipAim) * desiredPathControlRange;

                            //if the current vector of movement is different from the desired one we fly perpendicular to the ship for a bit
                            float alignment = Vector2.Dot(Vector2.Normalize(ship.velocity), shipAim);
                            float w8 = 1f-Math.Max(ConsoleThought.pushThroughCoeff, alignment);

                            // Within the band and visible: the path is dropped, the ship holds
                            // still and presents the preferred arc to the rock.
                            if (this.moveUpdateData.bInDesiredRange && collaindingTargetVisible)
                            {
                                if (this.navigationPath != null)
                                {
                                    navigationPath = null;
                                    nextPathTarget = 0;
                                }
                                ship.strafeMove(Vector2.Zero);
                                //we're close enough to shoot and the target is visible, let's strafe around a bit to get a neat shooting angle
                                desiredControlVector = target.position - ship.position;
                                if (this.aimingBehavior != null)
                                {
                                    desiredControlVector = GetPredictedTargetAimLoc(ship, console) - ship.position;
                                }
                                desiredControlVector = Vector2.Transform(desiredControlVector, this.preferredOrientationMatrix);
                                ship.aim(ship.position + desiredControlVector);
                            }
                            else
                            {
                                // Outside the band the same distance tiers as keep_away apply:
                                // above 8 fly, 5 to 8 sit, below 5 steer with the nudge.
                                if (offsetRatio>8)
                                {
                                    ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()) * ship.throttle);
                                    ship.aimMove(this.actualDestination);
                                    if (alignment < 0.8f)
                                    {
                                        desiredControlVector = 0.5f *  -Vector2.Normalize(ship.velocity) * w8 ;
                                    }
                                    else
                                    {
                                        desiredControlVector = Vector2.Zero;
                                    }
                                    ship.strafeMove(desiredControlVector);
                                }
                                else if (offsetRatio > 5)
                                {
                                    //sit out of line
                                    ship.strafeMove(Vector2.Zero);
                                    if (this.navigationPath != null)
                                    {
                                        navigationPath = null;
                                        nextPathTarget = 0;
                                    }
                                }
                                else
                                {
                                    ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()) * ship.throttle);
                                    ship.aimMove(this.actualDestination);
                                    if (alignment < 0.8f)
                                    {
                                        desiredControlVector = 0.5f * -Vector2.Normalize(ship.velocity) * w8;
                                        if (collaindingTargetVisible && offsetRatio > 1 && offsetRatio < 1.1f)
                                        {
                                            desiredControlVector += 0.5f * shipAim;
                                        }
                                    }
                                    else
                                    {
                                        desiredControlVector = Vector2.Zero;
                                    }
                                    ship.strafeMove(desiredControlVector);
                                }
                            }

                            if (avoidance != Vector2.Zero)
                            {
                                //we only end up here when we couldn't find path to follow or a direct route otherwise
                                ship.throttle = 0.5f;
                                if (collaindingTargetVisible)
                                {
                                    // A visible rock keeps 0.8 through obstacles.
                                    ship.throttle = 0.8f;
                                }
                                else
                                {
                                    //we're into someone, we want to push through dammit
                                    if (moveUpdateData.bIsOnPath || moveUpdateData.bCanSeeDestination)
                                    {
                                        //get ahead of avoidance
                                        ship.throttle = .99f;
                                        avoidance *= ConsoleThought.pushThroughCoeff;
                                    }
                                    
                                }
                                if (alignment < 0.8f && !(moveUpdateData.bInDesiredRange & collaindingTargetVisible))
                                {
                                    ship.strafeMove(-(Vector2.Normalize(ship.velocity) * w8) + avoidance);
                                }
                                else
                                {
                                    ship.strafeMove(avoidance);
                                }
                            }
                        }
                        break;
                    #endregion
                    case ConsoleCombatPlan.reposition:
                        {
                            // Reposition moves to a new point on an orbit around the target at the
                            // current distance. It uses half the usual combat distance as its
                            // in-range test.
                            float desiredControlRange = CalculateCombatDistance(ship) * .5f;
                            Vector2 shipForwardVector = target.position - ship.position;
                            desiredPathRange = shipForwardVector.Length();
                            // With the halved distance, ratios run twice as high as in the other
                            // plans.
                            float offsetRatio = desiredPathRange / desiredControlRange;

                            // On the first frame after orbit selects this plan, the orbit point is
                            // fixed as an offset from the target, so the destination moves with
                            // the target.
                            if (alternateActionToggle)
                            {
                                this.alternateActionToggle = false;
                                this.desiredTargetOffset = UTILITIES.AI.GetPointOnOrbit(ref ship.position, ref target.position, desiredPathRange, .8f) - target.position;
                            }

                            this.moveUpdateData.Init();
                            this.moveUpdateData.bInDesiredRange = (desiredPathRange <= desiredControlRange);

                            // Target position plus the stored offset gives this frame's point.
                            this.desiredDestination = target.position + (desiredTargetOffset);
                            this.moveUpdateData.PathEnd = this.desiredDestination;
                            desiredPathRange = UpdateActualDestination(session, ship, desiredPathRange);

                            //update pathfinding
                            if (this.pathfidingUpdateTimer > ConsoleThought.navigationUpdatePeriod)
                            {
                                this.pathfidingUpdateTimer = 0;
                                this.navigationTimer = 0;
                                this.UpdatePathfinding(session, ship, console, elapsed);
                            }
                            if (this.navigationTimer > ConsoleThought.navigationUpdatePeriod / 3)
                            {
                                this.navigationTimer = 0;
                                updateNavigationPath(session, ship, console, true);
                            }

                            // Throttle 0.7 to 1.0 by the larger trait.
                            ship.throttle = .7f + ConsoleThought.pushThroughCoeff * Math.Max(owner.aggressivity,owner.cleverness)   ;
                            bool collaindingTargetVisible = !session.LineTrace(ship.position, target.position);

                            float desiredPathControlRange = 0;
                            float velMag = ship.velocity.Length();

                            Vector2 shipAim =  (this.actualDestination - ship.position);
                            shipAim.Normalize();
                            Vector2 avoidance = calculateAvoidanceVector(ship);
                            //calculate new ship control vector based on path details
                            desiredPathControlRange = Math.Min(shipAim.Length(), 50);

                            Vector2 desiredControlVector = Vector2.Normalize(shipAim) * desiredPathControlRange;

                            //if the current vector of movement is different from the desired one we fly perpendicular to the ship for a bit
                            float alignment = Vector2.Dot(Vector2.Normalize(ship.velocity), shipAim);
                            float w8 = 1f-Math.Max(ConsoleThought.pushThroughCoeff, alignment);

                            // Copied before the avoidance block; this plan has no hold-and-aim
                            // branch and always steers toward the point.
                            bool inDesiredRange= this.moveUpdateData.bInDesiredRange ;

                            ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()) * ship.throttle);
                            ship.aimMove(this.actualDestination);
                            if(alignment<0.8f)
                            {
                                desiredControlVector = 0.5f * -Vector2.Normalize(ship.velocity) * w8 ;
                                if (collaindingTargetVisible && offsetRatio > 1 && offsetRatio < 1.1f)
                                {
                                    desiredControlVector += 0.5f * shipAim;
                                }
                            }
                            else
                            {
                                desiredControlVector = Vector2.Zero;
                            }
                            ship.strafeMove(desiredControlVector);

                            if (avoidance != Vector2.Zero)
                            {
                                //we only end up here when we couldn't find path to follow or a direct route otherwise
                                ship.throttle = 0.5f;
                                // Pushing through here uses 0.8 rather than 0.99.
                                if (!collaindingTargetVisible)
                                {
                                    if (moveUpdateData.bIsOnPath || moveUpdateData.bCanSeeDestination)
                                    {
                                        //get ahead of avoidance
                                        ship.throttle = .8f;
                                        avoidance *= ConsoleThought.pushThroughCoeff;
                                    }
                                }
                                if (alignment < 0.8f && !(inDesiredRange && collaindingTargetVisible))
                                {
                                    ship.strafeMove(-(Vector2.Normalize(ship.velocity) * w8) + avoidance);
                                }
                                else
                                {
                                    ship.strafeMove(avoidance);
                                }
                            }

                            //alternate action none
                            float dist = Vector2.DistanceSquared(desiredDestination, ship.position);
                            // Distances are compared squared. Within one nav radius of the point
                            // the move is done; farther than twice the halved combat distance
                            // (squared, times 4) it is abandoned.
                            if (dist < ship.navRadius * ship.navRadius)
                            {
                                // On arrival the plan continues with follow_at_range with chance
                                // getAltActionChance, or returns to the main plan.
                                if ((float)RANDOM.NextDouble() < this.getAltActionChance())
                                {
                                    this.currentCombatPlan = ConsoleCombatPlan.follow_at_range;
                                    this.alternateActionToggle = false;
                                }
                                else
                                {
                                    this.resetCombatPlan();
                                }
                                break;
                            }
                            else if(dist>desiredControlRange*desiredControlRange*4)
                            {
                                // Too far from the point: return to the main plan.
                                this.resetCombatPlan();
                                break;
                            }

                            // The move also times out after getAltActionPeriod seconds, with the
                            // same random choice.
                            if (alternateActionTimer > getAltActionPeriod())
                            {
                                alternateActionTimer = 0;
                                if ((float)RANDOM.NextDouble() < this.getAltActionChance())
                                {
                                    this.currentCombatPlan = ConsoleCombatPlan.follow_at_range;
                                    this.alternateActionToggle = false;
                                }
                                else
                                {
                                    this.resetCombatPlan();
                                }
                                break;
                            }
                        }
                        break;
                    case ConsoleCombatPlan.avoid_terrain:
                        {
                            // avoid_terrain does nothing itself and returns straight to the main
                            // plan; avoidStuff is what sets it.
                            resetCombatPlan();
                        } break;
                    #region orbit!
                    case ConsoleCombatPlan.orbit:
                        {
                            // Orbit approaches to one combat distance when farther than 1.2 combat
                            // distances. Otherwise it follows orbit points around the target at
                            // that distance, from GetOrbitingDestination.
                            float desiredControlRange = CalculateCombatDistance(ship);
                            Vector2 shipForwardVector = target.position - ship.position;
                            desiredPathRange = shipForwardVector.Length();
                            float offsetRatio = desiredPathRange / desiredControlRange;

                            this.moveUpdateData.Init();
                            this.moveUpdateData.bInDesiredRange = (desiredPathRange <= desiredControlRange);
                            if (desiredPathRange > desiredControlRange * 1.2f)
                            {
                                this.desiredDestination = UTILITIES.AI.GetApproachLocation(ref ship.position, ref target.position, desiredControlRange );
                            }
                            else
                            {
                                this.desiredDestination = UTILITIES.AI.GetOrbitingDestination(ref ship.position, ref target.position, desiredControlRange);
                            }
                            this.moveUpdateData.PathEnd = this.desiredDestination;
                            desiredPathRange = UpdateActualDestination(session, ship, desiredPathRange);

                            //update pathfinding
                            if (this.pathfidingUpdateTimer > ConsoleThought.navigationUpdatePeriod)
                            {
                                this.pathfidingUpdateTimer = 0;
                                this.navigationTimer = 0;
                                this.UpdatePathfinding(session, ship, console, elapsed);
                            }
                            if (this.navigationTimer > ConsoleThought.navigationUpdatePeriod / 3)
                            {
                                this.navigationTimer = 0;
                                updateNavigationPath(session, ship, console, true);
                            }

                            // Throttle 0.7 + 0.3 × max(0.5 × aggressivity, cleverness), so
                            // aggressivity counts only half here.
                            ship.throttle = 0.7f + ConsoleThought.pushThroughCoeff * Math.Max(0.5f*owner.aggressivity,owner.cleverness);
                            bool collaindingTargetVisible = !session.LineTrace(ship.position, target.position);

                            float desiredPathControlRange = 0;
                            float velMag = ship.velocity.Length();

                            Vector2 shipAim =  (this.actualDestination - ship.position);
                            shipAim.Normalize();
                            Vector2 avoidance = calculateAvoidanceVector(ship);
                            //calculate new ship control vector based on path details
                            desiredPathControlRange = Math.Min(shipAim.Length(), 50);

                            Vector2 desiredControlVector = Vector2.Normalize(shipAim) * desiredPathControlRange;

                            //if the current vector of movement is different from the desired one we fly perpendicular to the ship for a bit
                            float alignment = Vector2.Dot(Vector2.Normalize(ship.velocity), shipAim);
                            float w8 = 1f-Math.Max(ConsoleThought.pushThroughCoeff, alignment);

                            // In range and visible: strafe along the orbit, then aim the preferred
                            // arc at the target or its predicted position.
                            if (this.moveUpdateData.bInDesiredRange && collaindingTargetVisible)
                            {
                                // Just inside range (80% to 100%), the strafe is 80% along the
                                // path and 20% toward the target.
                                if (offsetRatio > .8f && offsetRatio < 1)
                                {
                                    desiredControlVector = .8f * desiredControlVector + .2f * Vector2.Normalize(shipForwardVector);
                                }
                                ship.strafeMove(desiredControlVector);
                                desiredControlVector = target.position - ship.position;
                                if (this.aimingBehavior != null)
                                {
                                    desiredControlVector = GetPredictedTargetAimLoc(ship, console) - ship.position;
                                }
                                desiredControlVector = Vector2.Transform(desiredControlVector, this.preferredOrientationMatrix);
                                ship.aim(ship.position + desiredControlVector);
                            }
                            else
                            {
                                // Out of range or blocked: 0.9 to 1.0 throttle, scaled down by
                                // avoidance.
                                ship.throttle = .9f + .1f * owner.aggressivity ;
                                ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()) * ship.throttle);
                                ship.aimMove(this.actualDestination);
                                if (alignment < 0.8f)
                                {
                                    desiredControlVector =0.5f  * - Vector2.Normalize(ship.velocity) * w8;
                                    if (collaindingTargetVisible && offsetRatio > 1 && offsetRatio < 1.1f)
                                    {
                                        desiredControlVector += 0.5f * shipAim;
                                    }
                                }
                                else
                                {
                                    desiredControlVector = Vector2.Zero;
                                }
                                ship.strafeMove(desiredControlVector);
                            }

                            if (avoidance != Vector2.Zero)
                            {
                                //we only end up here when we couldn't find path to follow or a direct route otherwise
                                ship.throttle = 0.5f;
                                if (collaindingTargetVisible)
                                {
                                    // With the target visible, the obstacle push is cut to 80% and
                                    // half a unit toward the target is added, keeping the orbit
                                    // tight through clutter.
                                    ship.throttle = .8f;
                                    avoidance *= .8f;
                                    avoidance += Vector2.Normalize(target.position - ship.position) * .5f;
                                }
                                else
                                {
                                    //we're into someone, we want to push through dammit
                                    if (moveUpdateData.bIsOnPath || moveUpdateData.bCanSeeDestination)
                                    {
                                        //get ahead of avoidance
                                        ship.throttle = .8f;
                                        avoidance *= ConsoleThought.pushThroughCoeff;
                                    }
                                }
                                if (alignment < 0.8f && !(moveUpdateData.bInDesiredRange & collaindingTargetVisible))
                                {
                                    // Drift cancelling here is half as strong as in the other
                                    // plans.
                                    ship.strafeMove(-(Vector2.Normalize(ship.velocity)* w8*.5f) + avoidance);
                                }
                                else
                                {
                                    ship.strafeMove(avoidance);
                                }
                            }

                            //alternate action none
                            if (alternateActionTimer > getAltActionPeriod())
                            {
                                // Every getAltActionPeriod seconds: reposition with chance
                                // getAltActionChance, setting alternateActionToggle so its offset
                                // is computed once; otherwise the main plan restarts.
                                alternateActionTimer = 0;
                                if ((float)RANDOM.NextDouble() < this.getAltActionChance())
                                {
                                    this.currentCombatPlan = ConsoleCombatPlan.reposition;
                                    this.alternateActionToggle = true;
                                }
                                else
                                {
                                    this.resetCombatPlan();
                                }
                                break;
                            }
                        }
                        break;
                    #endregion
                    #region polite follow
                    case ConsoleCombatPlan.follow_at_range:
                        {
                            // Follow at range stays near combat distance behind or beside the
                            // target, using GetFollowLocation between 75% and 100% of combat
                            // distance.
                            desiredPathRange = Vector2.Distance(ship.position, target.position);
                            float desiredControlRange = CalculateCombatDistance(ship);
                            Vector2 shipForwardVector = target.position - ship.position;
                            desiredPathRange = shipForwardVector.Length();
                            float offsetRatio = desiredPathRange / desiredControlRange;

                            this.moveUpdateData.Init();
                            this.moveUpdateData.bInDesiredRange = (desiredPathRange <= desiredControlRange);
                            // The destination is recomputed from the target every frame.
                            this.desiredDestination = UTILITIES.AI.GetFollowLocation(ref ship.position, ref target.position, desiredControlRange*0.75f, desiredControlRange);

                            this.moveUpdateData.PathEnd = this.desiredDestination;
                            desiredPathRange = UpdateActualDestination(session, ship, desiredPathRange);

                            //update pathfinding
                            if (this.pathfidingUpdateTimer > ConsoleThought.navigationUpdatePeriod)
                            {
                                this.pathfidingUpdateTimer = 0;
                                this.navigationTimer = 0;
                                this.UpdatePathfinding(session, ship, console, elapsed);
                            }
                            if (this.navigationTimer > ConsoleThought.navigationUpdatePeriod / 3)
                            {
                                this.navigationTimer = 0;
                                updateNavigationPath(session, ship, console, true);
                            }

                            // Same throttle formula as orbit.
                            ship.throttle = 0.7f + ConsoleThought.pushThroughCoeff * Math.Max(0.5f*owner.aggressivity,owner.cleverness);
                            bool collaindingTargetVisible = !session.LineTrace(ship.position, target.position);

                            float desiredPathControlRange = 0;
                            float velMag = ship.velocity.Length();

                            Vector2 shipAim =  (this.actualDestination - ship.position);
                            shipAim.Normalize();
                            Vector2 avoidance = calculateAvoidanceVector(ship);
                            //calculate new ship control vector based on path details
                            desiredPathControlRange = Math.Min(shipAim.Length(), 50);

                            Vector2 desiredControlVector = Vector2.Normalize(shipAim) * desiredPathControlRange;

                            //if the current vector of movement is different from the desired one we fly perpendicular to the ship for a bit
                            float alignment = Vector2.Dot(Vector2.Normalize(ship.velocity), shipAim);
                            float w8 = 1f-Math.Max(ConsoleThought.pushThroughCoeff, alignment);


                            // In range and visible: back straight away from the target when under
                            // half the combat distance or when the nav radii overlap, otherwise
                            // hold. The preferred arc then faces the target.
                            if (this.moveUpdateData.bInDesiredRange && collaindingTargetVisible)
                            {
                                //if it's too close, move away
                                if (offsetRatio < 0.5f || desiredPathRange<(ship.navRadius+target.navRadius))
                                {
                                    desiredControlVector = -Vector2.Normalize(shipForwardVector);
                                }
                                else
                                {
                                    desiredControlVector = Vector2.Zero;
                                }
                                ship.strafeMove(desiredControlVector);
                                desiredControlVector = target.position - ship.position;
                                if (this.aimingBehavior != null)
                                {
                                    desiredControlVector = GetPredictedTargetAimLoc(ship, console) - ship.position;
                                }
                                desiredControlVector = Vector2.Transform(desiredControlVector, this.preferredOrientationMatrix);
                                ship.aim(ship.position + desiredControlVector);
                            }
                            else
                            {
                                // Out of range: standard steering with the near-range nudge.
                                ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()) * ship.throttle);
                                ship.aimMove(this.actualDestination);
                                if (alignment < 0.8f)
                                {
                                    desiredControlVector = 0.5f * -Vector2.Normalize(ship.velocity) * w8;
                                    if (collaindingTargetVisible && offsetRatio > 1 && offsetRatio < 1.1f)
                                    {
                                        desiredControlVector += 0.5f * shipAim;
                                    }
                                }
                                else
                                {
                                    desiredControlVector = Vector2.Zero;
                                }
                                ship.strafeMove(desiredControlVector);
                            }

                            if (avoidance != Vector2.Zero)
                            {
                                //we only end up here when we couldn't find path to follow or a direct route otherwise
                                ship.throttle = 0.5f;
                                // Pushing through here uses 0.8.
                                if (!collaindingTargetVisible)
                                {
                                    if (moveUpdateData.bIsOnPath || moveUpdateData.bCanSeeDestination)
                                    {
                                        //get ahead of avoidance
                                        ship.throttle = .8f;
                                        avoidance *= ConsoleThought.pushThroughCoeff;
                                    }
                                }
                                if (alignment < 0.8f && !(moveUpdateData.bInDesiredRange & collaindingTargetVisible))
                                {
                                    ship.strafeMove(-(Vector2.Normalize(ship.velocity) * w8) + avoidance);
                                }
                                else
                                {
                                    ship.strafeMove(avoidance);
                                }
                            }

                            //alternate action none
                            if (alternateActionTimer > getAltActionPeriod())
                            {
                                // The follow ends after getAltActionPeriod seconds and the main
                                // plan resumes.
                                alternateActionTimer = 0;
                                this.resetCombatPlan();
                                break;
                            }
                        }
                        break;
                    #endregion
                    #region ram through with sinidal Ma!
                    case ConsoleCombatPlan.use_sinidal:
                        {
                            // The sinidal plan follows like follow_at_range with combat distance
                            // capped at 1000, then fires sinidal systems once lined up.
                            desiredPathRange = Vector2.Distance(ship.position, target.position);
                            float desiredControlRange = CalculateCombatDistance(ship);

                            Vector2 shipForwardVector = target.position - ship.position;
                            desiredPathRange = shipForwardVector.Length();
                            float offsetRatio = desiredPathRange / desiredControlRange;

                            this.moveUpdateData.Init();
                            this.moveUpdateData.bInDesiredRange = (desiredPathRange <= desiredControlRange);
                            this.desiredDestination = UTILITIES.AI.GetFollowLocation(ref ship.position, ref target.position, desiredControlRange * 0.75f, desiredControlRange);

                            this.moveUpdateData.PathEnd = this.desiredDestination;
                            desiredPathRange = UpdateActualDestination(session, ship, desiredPathRange);

                            //update pathfinding
                            if (this.pathfidingUpdateTimer > ConsoleThought.navigationUpdatePeriod)
                            {
                                this.pathfidingUpdateTimer = 0;
                                this.navigationTimer = 0;
                                this.UpdatePathfinding(session, ship, console, elapsed);
                            }
                            if (this.navigationTimer > ConsoleThought.navigationUpdatePeriod / 3)
                            {
                                this.navigationTimer = 0;
                                updateNavigationPath(session, ship, console, true);
                            }

                            ship.throttle = 0.7f + ConsoleThought.pushThroughCoeff * Math.Max(0.5f*owner.aggressivity,owner.cleverness);
                            bool collaindingTargetVisible = !session.LineTrace(ship.position, target.position);

                            float desiredPathControlRange = 0;
                            float velMag = ship.velocity.Length();

                            Vector2 shipAim =  (this.actualDestination - ship.position);
                            shipAim.Normalize();
                            Vector2 avoidance = calculateAvoidanceVector(ship);
                            //calculate new ship control vector based on path details
                            desiredPathControlRange = Math.Min(shipAim.Length(), 50);

                            Vector2 desiredControlVector = Vector2.Normalize(shipAim) * desiredPathControlRange;

                            //if the current vector of movement is different from the desired one we fly perpendicular to the ship for a bit
                            float alignment = Vector2.Dot(Vector2.Normalize(ship.velocity), shipAim);
                            float w8 = 1f-Math.Max(ConsoleThought.pushThroughCoeff, alignment);


                            // In range and visible: the ship backs off when under 30% of combat
                            // distance, otherwise holds position.
                            if (this.moveUpdateData.bInDesiredRange && collaindingTargetVisible)
                            {
                                if (offsetRatio < pushThroughCoeff)
                                {
                                    desiredControlVector = -Vector2.Normalize(shipForwardVector);
                                }
                                else
                                {
                                    desiredControlVector = Vector2.Zero;
                                }
                                ship.strafeMove(desiredControlVector);
                                // (Y, -X) is the forward vector turned a quarter turn. Normalized
                                // and scaled by the target's nav radius, it moves the aim point to
                                // one side of the target.
                                desiredControlVector.X = shipForwardVector.Y;
                                desiredControlVector.Y = -shipForwardVector.X;
                                desiredControlVector.Normalize();
                                desiredControlVector = shipForwardVector + target.navRadius * desiredControlVector;
                                // The ship faces that side point.
                                ship.aim(ship.position + desiredControlVector);
                            }
                            else
                            {
                                ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()) * ship.throttle);
                                ship.aimMove(this.actualDestination);
                                if (alignment < 0.8f)
                                {
                                    desiredControlVector = 0.5f * -Vector2.Normalize(ship.velocity) * w8;
                                    if (collaindingTargetVisible && offsetRatio > 1 && offsetRatio < 1.1f)
                                    {
                                        desiredControlVector += 0.5f * shipAim;
                                    }
                                }
                                else
                                {
                                    desiredControlVector = Vector2.Zero;
                                }
                                ship.strafeMove(desiredControlVector);
                            }

                            {
                                if (avoidance != Vector2.Zero)
                                {
                                    //we only end up here when we couldn't find path to follow or a direct route otherwise
                                    ship.throttle = 0.5f;
                                    if (!collaindingTargetVisible)
                                    {
                                        if (moveUpdateData.bIsOnPath || moveUpdateData.bCanSeeDestination)
                                        {
                                            //get ahead of avoidance
                                            ship.throttle = .8f;
                                            avoidance *= ConsoleThought.pushThroughCoeff;
                                        }
                                    }
                                    if (alignment < 0.8f && !(moveUpdateData.bInDesiredRange & collaindingTargetVisible))
                                    {
                                        ship.strafeMove(-(Vector2.Normalize(ship.velocity) * w8) + avoidance);
                                    }
                                    else
                                    {
                                        ship.strafeMove(avoidance);
                                    }
                                }

                                //alternate action none
                                if (alternateActionTimer > getAltActionPeriod())
                                {
                                    // Fire only when the target is visible and in range and the
                                    // heading is within 0.3 rad of the target direction.
                                    float diff = Math.Abs(ship.rotationAngle - SCREEN_MANAGER.VectorToAngle(shipForwardVector));
                                    if (collaindingTargetVisible && moveUpdateData.bInDesiredRange && diff < ConsoleThought.pushThroughCoeff)
                                    {
                                        // Each sinidal slot whose metric value is 1 is activated,
                                        // and the plan resets.
                                        ShipConsoleMetric metric = ship.shipMetric.ConsoleMetrics[console];
                                        if (metric != null)
                                        {
                                            var keys = metric.sinidals.Keys;
                                            foreach (var item in keys)
                                            {
                                                if (metric.sinidals[item] == 1)
                                                {
                                                    console.aiActivateSystem(item);
                                                    alternateActionTimer = 0;
                                                    this.resetCombatPlan();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without a metric for this console the plan resets
                                            // anyway.
                                            alternateActionTimer = 0;
                                            this.resetCombatPlan();
                                        }
                                        break;
                                    }

                                    // Not lined up: wait for the next frame; the timer keeps
                                    // running.
                                    break;
                                }
                            }
                        }
                        #endregion
                        break;
                    #region ram through with LOTS OF ACCELERATION FORCE
                    case ConsoleCombatPlan.use_ram_teleport:
                        {
                            // Ram teleport closes to within 100 units, the cap on combat distance
                            // for this plan, and jumps through the target with hadron teleports.
                            float desiredControlRange = CalculateCombatDistance(ship);
                            Vector2 shipForwardVector = target.position - ship.position;
                            desiredPathRange = shipForwardVector.Length();
                            float offsetRatio = desiredPathRange / desiredControlRange;

                            this.moveUpdateData.Init();
                            this.moveUpdateData.bInDesiredRange = (desiredPathRange <= desiredControlRange);
                            // Follow location between 75 and 100 units from the target.
                            this.desiredDestination = UTILITIES.AI.GetFollowLocation(ref ship.position, ref target.position, desiredControlRange * 0.75f, desiredControlRange);

                            this.moveUpdateData.PathEnd = this.desiredDestination;
                            desiredPathRange = UpdateActualDestination(session, ship, desiredPathRange);

                            //update pathfinding
                            if (this.pathfidingUpdateTimer > ConsoleThought.navigationUpdatePeriod)
                            {
                                this.pathfidingUpdateTimer = 0;
                                this.navigationTimer = 0;
                                this.UpdatePathfinding(session, ship, console, elapsed);
                            }
                            if (this.navigationTimer > ConsoleThought.navigationUpdatePeriod / 3)
                            {
                                this.navigationTimer = 0;
                                updateNavigationPath(session, ship, console, true);
                            }

                            ship.throttle = 0.7f + ConsoleThought.pushThroughCoeff * Math.Max(0.5f*owner.aggressivity,owner.cleverness);
                            bool collaindingTargetVisible = !session.LineTrace(ship.position, target.position);

                            float desiredPathControlRange = 0;
                            float velMag = ship.velocity.Length();

                            Vector2 shipAim =  (this.actualDestination - ship.position);
                            shipAim.Normalize();
                            Vector2 avoidance = calculateAvoidanceVector(ship);
                            //calculate new ship control vector based on path details
                            desiredPathControlRange = Math.Min(shipAim.Length(), 50);

                            Vector2 desiredControlVector = Vector2.Normalize(shipAim) * desiredPathControlRange;

                            //if the current vector of movement is different from the desired one we fly perpendicular to the ship for a bit
                            float alignment = Vector2.Dot(Vector2.Normalize(ship.velocity), shipAim);
                            float w8 = 1f-Math.Max(ConsoleThought.pushThroughCoeff, alignment);


                            // In range and visible: back off when under 30% of that distance, and
                            // face the target.
                            if (this.moveUpdateData.bInDesiredRange && collaindingTargetVisible)
                            {
                                if (offsetRatio < pushThroughCoeff)
                                {
                                    desiredControlVector = -Vector2.Normalize(shipForwardVector);
                                }
                                else
                                {
                                    desiredControlVector = Vector2.Zero;
                                }
                                ship.strafeMove(desiredControlVector);
                                desiredControlVector.X = shipForwardVector.Y;
                                desiredControlVector.Y = -shipForwardVector.X;
                                desiredControlVector.Normalize();
                                desiredControlVector = shipForwardVector;
                                ship.aim(ship.position + desiredControlVector);
                            }
                            else
                            {
                                ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()) * ship.throttle);
                                ship.aimMove(this.actualDestination);
                                if (alignment < 0.8f)
                                {
                                    desiredControlVector = 0.5f * -Vector2.Normalize(ship.velocity) * w8;
                                    if (collaindingTargetVisible && offsetRatio > 1 && offsetRatio < 1.1f)
                                    {
                                        desiredControlVector += 0.5f * shipAim;
                                    }
                                }
                                else
                                {
                                    desiredControlVector = Vector2.Zero;
                                }
                                ship.strafeMove(desiredControlVector);
                            }

                            {
                                if (avoidance != Vector2.Zero)
                                {
                                    //we only end up here when we couldn't find path to follow or a direct route otherwise
                                    ship.throttle = 0.5f;
                                    if (!collaindingTargetVisible)
                                    {
                                        if (moveUpdateData.bIsOnPath || moveUpdateData.bCanSeeDestination)
                                        {
                                            //get ahead of avoidance
                                            ship.throttle = .8f;
                                            avoidance *= ConsoleThought.pushThroughCoeff;
                                        }
                                    }
                                    if (alignment < 0.8f && !(moveUpdateData.bInDesiredRange & collaindingTargetVisible))
                                    {
                                        ship.strafeMove(-(Vector2.Normalize(ship.velocity) * w8) + avoidance);
                                    }
                                    else
                                    {
                                        ship.strafeMove(avoidance);
                                    }
                                }

                                //alternate action none
                                if (alternateActionTimer > getAltActionPeriod())
                                {
                                    // The jump needs a visible target 50 to 1200 units away. It is
                                    // aimed 400 units past the target along the line from the
                                    // ship.
                                    if (collaindingTargetVisible && desiredPathRange >= 50 && desiredPathRange <= 1200)
                                    {
                                        ShipConsoleMetric metric = ship.shipMetric.ConsoleMetrics[console];
                                        if (metric != null)
                                        {
                                            var keys = metric.hadronTeleports.Keys;
                                            foreach (var item in keys)
                                            {
                                                // Slots with a metric value of at least 0.5 qualify.
                                                // Only the first activates in a frame, since
                                                // ActiveTargedSystem sets suppressReAim and ignores
                                                // later calls until the next SetAim clears it.
                                                if (metric.hadronTeleports[item] >= 0.5f)
                                                {
                                                    ActiveTargedSystem(ship.position + Vector2.Normalize(target.position - ship.position) * (desiredPathRange+400), console, item);
                                                    alternateActionTimer = 0;
                                                    this.resetCombatPlan();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without a metric for this console the plan resets
                                            // anyway.
                                            alternateActionTimer = 0;
                                            this.resetCombatPlan();
                                        }
                                        break;
                                    }

                                    break;
                                }
                            }
                        }
                        #endregion
                        break;
                    #region torpedo boooooooooooooooooooooooooooooooooooooooooooooooooooo
                    case ConsoleCombatPlan.use_torpedoes:
                        {
                            // The torpedo plan follows at up to 1000 units, leads the target and
                            // launches when the target is slow.
                            desiredPathRange = Vector2.Distance(ship.position, target.position);
                            //use this as a polite follow
                            float desiredControlRange = CalculateCombatDistance(ship);
                            Vector2 shipForwardVector = target.position - ship.position;
                            desiredPathRange = shipForwardVector.Length();
                            float offsetRatio = desiredPathRange / desiredControlRange;

                            // Torpedoes are launched only at targets slower than 240 units per
                            // second.
                            float firingSpeedThreshold = 240;

                            this.moveUpdateData.Init();
                            this.moveUpdateData.bInDesiredRange = (desiredPathRange <= desiredControlRange);
                            this.desiredDestination = UTILITIES.AI.GetFollowLocation(ref ship.position, ref target.position, desiredControlRange * 0.75f, desiredControlRange);

                            this.moveUpdateData.PathEnd = this.desiredDestination;
                            desiredPathRange = UpdateActualDestination(session, ship, desiredPathRange);

                            //update pathfinding
                            if (this.pathfidingUpdateTimer > ConsoleThought.navigationUpdatePeriod)
                            {
                                this.pathfidingUpdateTimer = 0;
                                this.navigationTimer = 0;
                                this.UpdatePathfinding(session, ship, console, elapsed);
                            }
                            if (this.navigationTimer > ConsoleThought.navigationUpdatePeriod / 3)
                            {
                                this.navigationTimer = 0;
                                updateNavigationPath(session, ship, console, true);
                            }

                            ship.throttle = 0.7f + ConsoleThought.pushThroughCoeff * Math.Max(0.5f*owner.aggressivity,owner.cleverness);
                            bool collaindingTargetVisible = !session.LineTrace(ship.position, target.position);

                            float desiredPathControlRange = 0;
                            float velMag = ship.velocity.Length();

                            Vector2 shipAim =  (this.actualDestination - ship.position);
                            shipAim.Normalize();
                            Vector2 avoidance = calculateAvoidanceVector(ship);
                            //calculate new ship control vector based on path details
                            desiredPathControlRange = Math.Min(shipAim.Length(), 50);

                            Vector2 desiredControlVector = Vector2.Normalize(shipAim) * desiredPathControlRange;

                            //if the current vector of movement is different from the desired one we fly perpendicular to the ship for a bit
                            float alignment = Vector2.Dot(Vector2.Normalize(ship.velocity), shipAim);
                            float w8 = 1f-Math.Max(ConsoleThought.pushThroughCoeff, alignment);


                            // In range and visible, the ship aims at the lead point without
                            // changing its strafe.
                            if (this.moveUpdateData.bInDesiredRange && collaindingTargetVisible)
                            {
                                // Lead assumes 400 units per second of projectile speed: a target
                                // 800 units away is led by two seconds of its velocity.
                                float projVel = 400;
                                float timeToImpactProp = desiredPathRange / projVel;
                                desiredControlVector = target.velocity * timeToImpactProp;
                                ship.aim(target.position + desiredControlVector);
                            }
                            else
                            {
                                ship.throttle = Math.Max(0.5f, (1f - avoidance.Length()) * ship.throttle);
                                ship.aimMove(this.actualDestination);
                                if (alignment < 0.8f)
                                {
                                    desiredControlVector = 0.5f * -Vector2.Normalize(ship.velocity) * w8;
                                    if (collaindingTargetVisible && offsetRatio > 1 && offsetRatio < 1.1f)
                                    {
                                        desiredControlVector += 0.5f * shipAim;
                                    }
                                }
                                else
                                {
                                    desiredControlVector = Vector2.Zero;
                                }
                                ship.strafeMove(desiredControlVector);
                            }

                            if (avoidance != Vector2.Zero)
                            {
                                //we only end up here when we couldn't find path to follow or a direct route otherwise
                                ship.throttle = 0.5f;
                                if (!collaindingTargetVisible)
                                {
                                    if (moveUpdateData.bIsOnPath || moveUpdateData.bCanSeeDestination)
                                    {
                                        //get ahead of avoidance
                                        ship.throttle = .8f;
                                        avoidance *= ConsoleThought.pushThroughCoeff;
                                    }
                                }
                                if (alignment < 0.8f && !(moveUpdateData.bInDesiredRange & collaindingTargetVisible))
                                {
                                    ship.strafeMove(-(Vector2.Normalize(ship.velocity) * w8) + avoidance);
                                }
                                else
                                {
                                    ship.strafeMove(avoidance);
                                }
                            }

                            //alternate action none
                            if (alternateActionTimer > getAltActionPeriod())
                            {
                                // Launch when visible, in range and slow: every torpedo slot with
                                // metric value 1 activates, then the plan resets.
                                if (collaindingTargetVisible && moveUpdateData.bInDesiredRange && target.velocity.Length() < firingSpeedThreshold)
                                {
                                    ShipConsoleMetric metric = ship.shipMetric.ConsoleMetrics[console];
                                    if (metric != null)
                                    {
                                        var keys = metric.torpedoes.Keys;
                                        foreach (var item in keys)
                                        {
                                            if (metric.torpedoes[item] == 1)
                                            {
                                                console.aiActivateSystem(item);
                                                alternateActionTimer = 0;
                                                this.resetCombatPlan();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a metric for this console the plan resets
                                        // anyway.
                                        alternateActionTimer = 0;
                                        this.resetCombatPlan();
                                    }
                                    break;
                                }

                                break;
                            }
                        }
                        #endregion
                        break;
                    default: break;
                }

                //actual movement execution section is done
            }
            // Every plan ends by running FiringActions for turrets, missiles and beams.
            if (fireGuns)
            {
                this.FiringActions(session, ship, console, elapsed, true, true, true);
            }
            
        }

        /// <summary>
        /// makes the ai navigate around obstacles as they approach a destination
        /// </summary>
        /// <param name="session"></param>
        /// <param name="ship"></param>
        /// <param name="range">distance to the destination</param>
        /// <returns></returns>
        private float UpdateActualDestination(BattleSession session, Ship ship, float range)
        {
            // Path mode: PathEnd becomes the final waypoint and actualDestination the current one.
            // search is the previous waypoint, or the first on waypoint 0: the start of the
            // segment being flown.
            if (this.navigationPath != null && this.navigationPath.Path != null)
            {
                //follow the pathfind path for a radius of 50
                Vector2 search = ship.position;
                moveUpdateData.PathEnd = navigationPath.Path[navigationPath.Path.Length - 1];
                //if we can't see the path points we're heading to, figure out what region and recalc if our ship is offpath
                this.actualDestination = this.navigationPath.Path[this.nextPathTarget];

                //if we can't see the first couple points, we check that we're off path/far away from them
                if (nextPathTarget == 0)
                {
                    // On the first waypoint there is no segment yet, so the ship is not treated as
                    // on the path.
                    search = navigationPath.Path[0];
                    moveUpdateData.bIsOnPath = false;
                }
                else
                {
                    search = navigationPath.Path[nextPathTarget - 1];
                    
                    // bIsOnPath is set when the direction to the waypoint is within about 37
                    // degrees (dot above 0.8) of the segment's own direction, meaning the ship is
                    // roughly on the segment.
                    if(Vector2.Dot(Vector2.Normalize(actualDestination - ship.position),Vector2.Normalize(actualDestination - search))>.8f)
                    {
                        moveUpdateData.bIsOnPath = true;
                    }
                }

                //update next target if we're reached in range or very close to the point
                range = Vector2.Distance(this.actualDestination, ship.position);

                // Within the nav radius or 50 units the ship advances to the next waypoint. After
                // the last one the path is dropped and the ship flies at desiredDestination. The
                // returned range was measured before this advance.
                if (range < ship.navRadius || range<50)
                {
                    if (nextPathTarget + 1 < this.navigationPath.Path.Length)
                    {
                        nextPathTarget++;
                        this.actualDestination = this.navigationPath.Path[this.nextPathTarget];
                    }
                    else
                    {
                        this.navigationPath = null;
                        this.nextPathTarget = 0;
                        this.actualDestination = this.desiredDestination;
                    }
                }
                Vector2 hit;
                // A trace records whether the waypoint is in sight and where the line is blocked.
                moveUpdateData.bCanSeeDestination = !session.LineHitTrace(ship.position, this.actualDestination,out hit);
                // A hit at the ship's own position means it is already inside an obstacle and
                // cannot follow.
                if (!moveUpdateData.bCanSeeDestination)
                {
                    //move the destination on the line between non-visible stretch to ship
                    if (hit == ship.position)
                    {
                        moveUpdateData.bCanFollowPath = false;
                    }
                    else
                    {

                        // Otherwise the destination is pulled back to the point of the segment
                        // nearest the hit. It is only used if it lies more than a nav radius away,
                        // and then followability is rechecked with a line trace.
                        Vector2 clampPos = UTILITIES.ClosestPointOnLineSegment(ref hit, ref search, ref actualDestination);

                        if (Vector2.DistanceSquared(clampPos, ship.position) > (ship.navRadius * ship.navRadius))
                        {
                            actualDestination = clampPos;
                            moveUpdateData.bCanFollowPath = !session.LineTrace(ship.position, actualDestination);
                        }
                        else
                        {
                            moveUpdateData.bCanFollowPath = true;
                        }
                    }
                }
            }
            else
            {
                // No path: fly straight at the destination.
                this.actualDestination = this.desiredDestination;
                moveUpdateData.bCanFollowPath = false;
                Vector2 hit = new Vector2();
                // If the line is blocked within about 7.7 units (squared distance 60) while
                // holding range and obstacles are nearby, the ship retargets 800 units directly
                // away from a randomly chosen nearby obstacle.
                moveUpdateData.bCanSeeDestination = !session.LineHitTrace(ship.position, this.actualDestination,out hit);
                //if you're close enough and the destination is not reachable, adjust to be reachable:
                if (!moveUpdateData.bCanSeeDestination	
                    && Vector2.DistanceSquared(hit, ship.position) < (60)
                    && moveUpdateData.bInDesiredRange
                    && ship.NearbyObstacles.Count > 0)
                {
                    if (ship.NearbyObstacles != null && ship.NearbyObstacles.Count > 0)
                    {
                        ObstaclePoint v = ship.NearbyObstacles[RANDOM.Next(ship.NearbyObstacles.Count)];
                        actualDestination = ship.position + Vector2.Normalize((ship.position - v.Position)) * (800);
                    }
                    else
                    {
                        actualDestination = ship.position + Vector2.Normalize((ship.position - hit)) * (800);
                    }
                }
            }
            // range is the distance to the waypoint in path mode, otherwise the caller's value
            // unchanged.
            return range;
        }
        /// <summary>
        /// calculates the desired range for a combat plan based on the weapon ranges of a ship
        /// </summary>
        /// <param name="ship"></param>
        /// <returns></returns>
        private float CalculateCombatDistance(Ship ship)
        {
            // Example: rangePreference 1000, nav radius 100, aggressivity 0.5 gives (1000 - 100) ×
            // 0.9 = 810, then × 0.9 = 729. A non-brawling beam ship takes 85% of that, 619.65, and
            // a brawler 70%.
            float result = Math.Max(0, rangePreference - ship.navRadius) * 0.9f;

            result *= (1f - 0.2f * owner.aggressivity);
            if (this.isBeamShip && !this.wantsToBrawl)
            {
                //beam ships don't back off as far, but give enough maneuver room to escape if they're too close.
                result *= 0.85f;
            }
            if (wantsToBrawl)
            {
                result *= .7f;
            }
            // Special weapon plans cap the distance and return before the minimum below: 1000 for
            // sinidals and torpedoes, 100 for ram teleports.
            if (this.currentCombatPlan == ConsoleCombatPlan.use_sinidal)
            {
                return Math.Min(result, 1000);
            }
            if (this.currentCombatPlan == ConsoleCombatPlan.use_ram_teleport)
            {
                return Math.Min(result, 100);
            }
            if (this.currentCombatPlan == ConsoleCombatPlan.use_torpedoes)
            {
                return Math.Min(result, 1000);
            }
            // Otherwise the distance is never below 2.5 times the two nav radii summed, or 3.5 own
            // nav radii without a target.
            if (this.target != null)
            {
                result = Math.Max(result, (ship.navRadius + target.navRadius) * 2.5f);
            }
            else
            {
                result = Math.Max(result, (ship.navRadius) * 3.5f);
            }

            return result;
        }

        /// <summary>
        /// Sends out a request to the pathfinding system, and if we get a result, updates the existing navigation path
        /// </summary>
        /// <param name="session"></param>
        /// <param name="ship"></param>
        /// <param name="console"></param>
        /// <param name="elapsed"></param>
        private void UpdatePathfinding(BattleSession session, Ship ship, Console console, float elapsed)
        {
            // Only ships with both forward and strafe acceleration use paths; others discard any
            // pending request in the else branch.
            if (ship.forwardAccel > 0 && ship.straffAccel > 0)
            {
                bool targetIsInWayOfPath = false;
                if (this.target != null)
                {
                    // For plans that close on the target, a path whose end has no clear line to
                    // the target counts as stale and is replaced.
                    if (this.state != ConsoleState.hunting && this.currentCombatPlan != ConsoleCombatPlan.keep_away
                        && this.currentCombatPlan != ConsoleCombatPlan.gain_distance && this.state != ConsoleState.running)
                    {
                        targetIsInWayOfPath = session.LineTrace(moveUpdateData.PathEnd, target.position);
                    }
                }

                // A new path is wanted in three cases: the ship cannot follow its path and either
                // cannot see the destination or has no path; the target is hidden from the path
                // end; or the destination is hidden and the ship is out of range.
                if ((!moveUpdateData.bCanFollowPath && (!moveUpdateData.bCanSeeDestination || (this.navigationPath == null || navigationPath.Path == null)))
                    || targetIsInWayOfPath
                    || (!moveUpdateData.bCanSeeDestination && !moveUpdateData.bInDesiredRange))
                {
                    // With no request pending, one is started with a width of two nav radii.
                    if (!session.NavManager.HasPathfindingRequest(this.pendingPathfindingHandle))
                    {
                        //request a new path
                        if (state == ConsoleState.escorting
                                 || state == ConsoleState.hunting
                                 || state == ConsoleState.patrolling
                                 || state == ConsoleState.traveling
                                 || currentCombatPlan == ConsoleCombatPlan.keep_away
                                 || currentCombatPlan == ConsoleCombatPlan.gain_distance
                                 || state == ConsoleState.running)
                        {
                            // Travel, escort, hunt, patrol, run, keep_away and gain_distance route
                            // to desiredDestination; other combat plans route to the target
                            // itself.
                            this.pendingPathfindingHandle = session.NavManager.Pathfind(ship.position, this.desiredDestination, 2 * ship.navRadius, true);
                        }
                        else
                        {
                            this.pendingPathfindingHandle = session.NavManager.Pathfind(ship.position, this.target.position, 2 * ship.navRadius, true);
                        }
                    }
                    else
                    {
                        // A pending request is collected once complete. A request that is not
                        // finished keeps its handle and is checked again next refresh.
                        var result = session.NavManager.TakeRequest(this.pendingPathfindingHandle);
                        if (result != null && result.state == PathfindingRequest.State.Completed)
                        {
                            this.navigationPath = result;
                            if (this.navigationPath.Path != null)
                            {
                                //hopefully take the path, start with 1, since path 0 is just our current position
                                this.pendingPathfindingHandle = -1;
                                nextPathTarget = 0;
                                int pathTargets = this.navigationPath.Path.Count();

                                if (this.navigationPath.Path != null && pathTargets > 0)
                                {
                                    nextPathTarget=1;
                                    if (pathTargets > 2)
                                    {
                                        if (Vector2.Distance(this.navigationPath.Path[nextPathTarget], ship.position) < ship.navRadius)
                                        {
                                            nextPathTarget = 2;
                                        }
                                    }

                                    // The two skipping passes may advance up to two more waypoints
                                    // at once. Skipping straight to the target is off while
                                    // retreating, running or keeping away.
                                    this.updateNavigationPath(session, ship, console, 
                                        (currentCombatPlan != ConsoleCombatPlan.keep_away && 
                                        currentCombatPlan!=ConsoleCombatPlan.gain_distance && 
                                        state!=ConsoleState.running));
                                    this.updateNavigationPath(session, ship, console,
                                        (currentCombatPlan != ConsoleCombatPlan.keep_away &&
                                        currentCombatPlan != ConsoleCombatPlan.gain_distance &&
                                        state!=ConsoleState.running));
                                }
                            }
                        }
                    }
                }
            }

            else if (session.NavManager.HasPathfindingRequest(this.pendingPathfindingHandle))
            {
                // Ships that cannot path collect and discard a pending request, so the handle is
                // freed.
                var result = session.NavManager.TakeRequest(this.pendingPathfindingHandle);
                if (result != null)
                {
                    this.pendingPathfindingHandle = -1;
                    nextPathTarget=0;
                }
                
                //and drop whatever the result is going to be...
            }
        }

        private static Vector2 calculateAvoidanceVector(Ship ship)
        {
            // Sums pushes away from ship.NearbyObstacles. The gap is centre distance minus both
            // radii, floored at 0.
            Vector2 result = new Vector2(0);

            Vector2 tmp;
            float closestObstacle = float.PositiveInfinity;
            float distance = 0;
            float contributors = 0;
            // Reach is 1.5 nav radii but at least 50. With nav radius 100 the reach is 150; a gap
            // of 75 gives 1 - 75/225 = 2/3, squared ≈ 0.44.
            float maximumAvoidanceDistance = Math.Max(50, ship.navRadius * 1.5f);
            for (int i = 0; i < ship.NearbyObstacles.Count; i++)
            {
                ObstaclePoint obstacle = ship.NearbyObstacles[i];
                tmp = ship.position - obstacle.Position;
                distance = Math.Max(tmp.Length() - obstacle.Radius - ship.navRadius, 0);
                if (distance < closestObstacle)
                {
                    closestObstacle = distance;
                }
                // An overlapping obstacle adds a full unit push straight away from it and is not
                // counted as a contributor.
                if (distance == 0)
                {
                    tmp.Normalize();
                    result += tmp;
                }
                else if (distance <= maximumAvoidanceDistance)
                {
                    contributors++;
                    // Gaps within reach add a unit push scaled by the square of 1 - gap/(1.5 ×
                    // reach).
                    distance = MathHelper.Lerp(0, 1, 1 - MathHelper.Clamp(distance / (maximumAvoidanceDistance * 1.5f), 0, 1));
                    tmp.Normalize();
                    result += tmp * (distance) * distance;

                }
            }
            // When any obstacle lies in reach, the total is scaled by 1 - closestGap/reach, so it
            // fades as the nearest obstacle recedes and stays full when something overlaps. With
            // only overlaps it is returned unscaled; with nothing near it is zero.
            if (contributors != 0)
            {
                if (!float.IsInfinity(closestObstacle))
                {
                    //since navigation should be figuring out path to follow the ships should be able to just sample the velocity of the vector they're going
                    //to try to follow so only the obstacles are needed to see wether they're breaching on the lane that's desired
                    return result * MathHelper.Lerp(0, 1, 1 - MathHelper.Clamp(closestObstacle / maximumAvoidanceDistance, 0, 1));
                }
                return result;
            }
            return result;
        }

        private void ActiveTargedSystem(Vector2 aim, Console console, int index)
        {
            // Aims a targeted system at a point and activates it, then blocks the next SetAim so
            // the aim holds for this frame. While still blocked, further calls do nothing.
            if (!this.suppressReAim)
            {
                console.aim = aim;
                this.suppressReAim = true;
                console.aiActivateSystem(index);
            }
            
        }

        private void UpdateSimpleModules(BattleSession session, Ship ship, Console console, float elapsed)
        {
            // Scans console systems once per second and applies simple firing rules to ECM, heat
            // vent, inhibitor pulse and graviton web modules.
            simpleModulesTimer += elapsed;
            if (simpleModulesTimer > simpleModulesCycle)
            {
                // Subtracting 1 instead of zeroing keeps the overshoot, so the average period
                // stays one second.
                simpleModulesTimer -= 1;
                if (console.systems != null)
                {
                    for (int i = 0; i < console.systems.Length; i++)
                    {
                        if (console.systems[i] != null)
                        {
                            SpellTypeFlag flag=console.systems[i].typeFlag;
                            
                            if(flag==SpellTypeFlag.tachyon_ecm)
                            {
                                // While another targeted system holds the aim, the ECM waits.
                                if (suppressReAim)
                                {
                                    continue;
                                }
                                TachyonBurstSpell ecm = console.systems[i] as TachyonBurstSpell;
                                //realtime deterimnes aim, this one goes with bias of what should be flying into the ecm
                                Vector2 ecmAim = target.position + target.velocity* ecm.chargeDuration;
                                float d = Vector2.Distance(ship.position, ecmAim);
                                if (ecm != null && ecm.charge >= 1 && target!=null && target.velocity.Length()<300 && d<2500)
                                {
                                    ActiveTargedSystem(ecmAim, console, i);
                                }
                            }
                            else
                            {
                                if (flag == SpellTypeFlag.heat_vent)
                                {
                                    HeatventSpell heat=console.systems[i] as HeatventSpell;
                                    // The heat vent fires when charged and heat reads at least
                                    // 95%.
                                    if(heat!=null && heat.charge>=1 && heat.heatDisplay>=0.95)
                                    {
                                        console.aiActivateSystem(i);
                                    }
                                }
                                else
                                {
                                    if (flag == SpellTypeFlag.inhibitor_pulse)
                                    {
                                        InhibitorPulseSpell inhib=console.systems[i] as InhibitorPulseSpell;
                                        // The inhibitor pulse fires when charged and the target is
                                        // at least 400 units inside its range.
                                        if (target != null && inhib != null && inhib.charge >= 1 && Vector2.Distance(ship.position, target.position) <= inhib.range-400)
                                        {
                                            console.aiActivateSystem(i);
                                        }
                                    }
                                    else
                                    {
                                        if(flag == SpellTypeFlag.graviton_web)
                                        {
                                            GravWebSpell grab=console.systems[i] as GravWebSpell;
                                            // Graviton web: within 850 units and not already
                                            // toggled on, it is activated and released in the same
                                            // call.
                                            if(Vector2.Distance(ship.position, target.position)<850 && !grab.toggleState)
                                            {
                                                console.aiActivateSystem(i);
                                                console.aiReleaseActiveSystem(i);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }

        private void UpdateDroneLaunching(BattleSession session, Ship ship, Console console, float elapsed)
        {
            // With no drone or fighter slots, all launch timers and flags are cleared.
            if (offensiveDroneSlots.Count == 0 && repairDroneSlots.Count == 0 && offensiveFighterSlots.Count == 0 && offensiveFighterSlots.Count == 0)
            {
                fighterTimer = 0;
                fightersDrag = false;
                this.droneTimer = 0;
                dronesOut = false;
                return;
            }
            // Drone cycle: after 5 s of calls, attack drones launch at the target (only when there
            // is one) and repair drones through LaunchRepairDrones. dronesOut then stays set for
            // 15 s before the cycle can repeat.
            if ((offensiveDroneSlots.Count > 0 || repairDroneSlots.Count>0) && dronesOut==false)
            {
                droneTimer += elapsed;
                if (droneTimer >= 5)
                {
                    if (target != null)
                    {
                        SetAim(console, target.position);
                        foreach (int i in offensiveDroneSlots)
                        {
                            console.aiActivateSystem(i);
                        }
                        
                    }
                    LaunchRepairDrones(session, ship, console, elapsed);
                    dronesOut = true;
                    droneTimer = 0;
                }
            }
            else if (dronesOut)
            {
                droneTimer += elapsed;
                if (droneTimer >= 15)
                {
                    this.dronesOut = false;
                    droneTimer = 0;
                }
            }

            // Fighters: after 5 s of calls the fighter slots are aimed and activated once. After
            // that fightersDrag stays set and every call releases the fighter systems.
            if (offensiveFighterSlots.Count >0 && !fightersDrag)
            {
                fighterTimer += elapsed;
                if (fighterTimer >= 5)
                {
                    if (target != null)
                    {
                        this.SetAim(console, target.position);
                        foreach (int i in offensiveFighterSlots)
                        {
                            console.aiActivateSystem(i);
                        }

                    }
                    fightersDrag = true;
                    fighterTimer = 0;
                }
            }
            else if (fightersDrag)
            {
                fighterTimer += elapsed;
                foreach (int i in offensiveFighterSlots)
                {
                    console.aiReleaseActiveSystem(i);
                }
                this.fightersOut = true;
            }
        }

        private void UpdateCombatState(BattleSession session, Ship ship, Console console, float elapsed)
        {
            //in combat
            if (isInCombat)
            {
                // The combat clock only runs while in combat.
                combatDuration += elapsed;
            }
            //finding enemies
            if (this.nearbyEnemies.Count == 0)
            {
                //leaving combat
                if (LeaveCombat())
                {
                    state = ConsoleState.idle;
                }
            }
            else
            {
                string goalTypeStr = goalType.ToString().ToLower();
                // Only goals without "kill" in their name flee, such as patrol, escort, mining or
                // travel, and only when already in combat.
                if (isInCombat && !goalTypeStr.Contains("kill"))
                {
                    // Example at aggressivity 0.4: safeMassRatio is sqrt(1 - 0.2) - 0.2 ≈ 0.69 and
                    // safeMassDiff is 9000.
                    float massRatio = (float)ship.checkMassFast() / (float)ship.shipMetric.MaxMass;
                    int massDiff = (int)ship.shipMetric.MaxMass - (int)ship.checkMassFast();
                    float safeMassRatio = (float)Math.Sqrt(1 - (0.5f * owner.aggressivity)) - 0.2f;
                    int safeMassDiff = (int)(owner.aggressivity * 10000) + 5000;
                    // The ship runs after losing more than safeMassDiff mass, dropping below
                    // safeMassRatio of maximum, or being unarmed; crews at 0.9 aggressivity or
                    // more never run here.
                    if (!isRunningAway && owner.aggressivity < .9f)
                    {
                        if ((massDiff > safeMassDiff || massRatio < safeMassRatio || !this.armed))
                        {
                            this.RunAway(session, ship, console);
                            if (console.group == 0)
                            {
                                ship.AddChatMessage(AiChatter.GetRetreatMessage());
                            }
                        }
                    }
                }
            }
        }

        private Vector2 GetRunAwayLoc(BattleSession session, Ship ship, Console console)
        {
            // Escape point away from nearbyEnemies within the team's aggro radius, taking nearby
            // obstacles into account; console.crew.team must be set.
            return UTILITIES.AI.GetRunAwayLocation(ship.position, this.nearbyEnemies, console.crew.team.aggroRadius, ship.NearbyObstacles);
        }
        /// <summary>
        /// find a place to run, and do it.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="ship"></param>
        /// <param name="console"></param>
        private void RunAway(BattleSession session, Ship ship, Console console)
        {
            // Without crew there is no team to read the escape radius from.
            if (console.crew == null)
            {
                return;
            }
            //heads the damn right out of the combat area
            this.state = ConsoleState.running;
            // Both plans are cleared so resetCombatPlan has nothing to return to.
            this.currentCombatPlan = ConsoleCombatPlan.none;
            this.mainCombatPlan = ConsoleCombatPlan.none;
            // The closest enemy becomes the target to flee from, and firing still uses it.
            this.target = closestEnemy(session, ship, owner);
            this.lockTarget(console);
            this.isRunningAway = true;
            //flee the target
            this.desiredDestination = this.GetRunAwayLoc(session, ship, console);
            // The escape point is snapped to the nearest pathable location, and the old path is
            // dropped so a new one is requested.
            session.NavManager.FindNearestPathableLocation(this.desiredDestination, out this.desiredDestination);
            this.navigationPath = null;
            this.nextPathTarget = 0;
        }

        private void lockTarget(Console console)
        {
            // Puts the target on the console and restarts lock progress; nothing changes for a
            // null target.
            if (this.target != null)
            {
                console.target = target;
                console.lockProgress = 0;
                console.setLockDuration();
            }
        }
        /// <summary>
        /// point and fire turrets, together and randomly?
        /// </summary>
        /// <param name="console"></param>
        /// <param name="elapsed"></param>
        private void FiringActions(BattleSession session, Ship ship, Console console, float elapsed, bool fireTurrets, bool fireMissiles, bool fireBeams)
        {
            // Per-frame weapons for the pilot: drones, module rules, point defence against
            // missiles and crew, then guns, missiles and beams.
            if (!fireTurrets && !fireMissiles && !fireBeams)
            {
                //nothing to fire
                return;
            }

            this.UpdateDroneLaunching(session, ship, console, elapsed);
            if (this.target != null)
            {
                // If the console's target differs from this one, something outside the AI
                // retargeted it. The AI yields by going idle, complaining at most once per 10 s
                // with 80% chance.
                if (console.target != this.target)
                {
                    if (SCREEN_MANAGER.game.gameTime.TotalGameTime.TotalSeconds - lastMessageTimestamp > 10 && RANDOM.chance(.8))
                    {
                        lastMessageTimestamp = SCREEN_MANAGER.game.gameTime.TotalGameTime.TotalSeconds;
                        ship.AddChatMessage(AiChatter.GetTargetLostMessage());
                    }
                    this.state = ConsoleState.idle;
                    //the player initiated aiming and ais
                    return;
                }
                // Module rules need a target, so they run only here.
                UpdateSimpleModules(session, ship, console, elapsed);
            }

            ShipConsoleMetric info = ship.shipMetric.ConsoleMetrics[console];

            bool guns = true;
            bool useTheGuns = true;
            // Flak is used only while the main target is beyond the point-defence range of the arc
            // it sits in. The arc comes from last frame's aim point.
            if (this.target != null && hasFlak && info.turrets != null)
            {
                float targetDistance = Vector2.Distance(ship.position, target.position);
                int i = Console.getArcIndex(SCREEN_MANAGER.VectorToAngle(futurePos + this.lastError - ship.position) - ship.rotationAngle);

                useTheGuns = (targetDistance > info.turrets[i].MaximumPD_Range);
            }
            if (hasFlak && useTheGuns)
            {
                Missile toIntercept = null;
                float nearestProjectile = -1;
                //check for incoming missiles
                for (int i = 0; i < session.allMissiles.Count; i++)
                {
                    // Finds the nearest hostile missile regardless of distance.
                    if (session.allMissiles[i].sourceFaction != ship.faction)
                    {
                        float toshoot = Vector2.Distance(session.allMissiles[i].position, ship.position);
                        if (nearestProjectile == -1 || toshoot < nearestProjectile)
                        {
                            toIntercept = session.allMissiles[i];
                            nearestProjectile = toshoot;
                        }

                    }
                }
                //if there is a target shoot at it
                if (toIntercept != null)
                {
                    Vector2 rel = toIntercept.position - ship.position;
                    Vector2 rVel = toIntercept.velocity - ship.velocity;
                    int arcIndex = Console.getArcIndex(SCREEN_MANAGER.VectorToAngle(rel) - ship.rotationAngle);
                    if (info != null && info.turrets != null)
                    {
                        // The missile is led at point-defence bullet speed. If the intercept point
                        // is inside point-defence range, flak fires and the guns are skipped this
                        // frame.
                        float accurateInterceptTime = firstOrderInterceptTime(info.turrets[arcIndex].OptimalPD_BulletSpeed, rel, rVel);
                        futurePos = toIntercept.position + accurateInterceptTime * rVel;
                        if (Vector2.DistanceSquared(ship.position, futurePos) < (info.turrets[arcIndex].MaximumPD_Range * info.turrets[arcIndex].MaximumPD_Range))
                        {
                            console.ammoConservation = true;
                            console.salvoMode = true;
                            SetAim(console, futurePos);
                            console.fireIfGood(.1f, session);
                            guns = false;
                        }
                    }
                }
                else
                {
                    //if there are no missiles, look for other projectiles -- intentionally limited to crewmen
                    foreach (Crew item in session.corpses)
                    {
                        // With no missiles, live hostile crew within 1000 units listed in
                        // session.corpses are the flak targets; the first interceptable one is
                        // engaged.
                        if (item.state!= CrewState.dead && item.faction != ship.faction && Vector2.Distance(item.position, ship.position) < 1000)
                        {
                            Vector2 rel = item.position - ship.position;
                            Vector2 rVel = item.velocity - ship.velocity;
                            int arcIndex = Console.getArcIndex(SCREEN_MANAGER.VectorToAngle(rel) - ship.rotationAngle);
                            if (info != null && info.turrets != null)
                            {
                                float accurateInterceptTime = firstOrderInterceptTime(info.turrets[arcIndex].OptimalPD_BulletSpeed, rel, rVel);
                                futurePos = item.position + accurateInterceptTime * rVel;
                                
                                if (Vector2.DistanceSquared(ship.position, futurePos) < (info.turrets[arcIndex].MaximumPD_Range * info.turrets[arcIndex].MaximumPD_Range))
                                {
                                    console.ammoConservation = true;
                                    console.salvoMode = true;
                                    SetAim(console, futurePos);
                                    console.fireIfGood(.1f, session);
                                    guns = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            if (guns)
            {
                // Everything below needs a main target.
                if (this.target == null)
                {
                    return;
                }
                // Aim at aimTarget when set, else at the target. A new AimingBehavior is built
                // whenever the aimed object changes.
                Ship aimFor=this.aimTarget != null ? this.aimTarget : this.target;
                if (this.aimingBehavior == null || this.aimingBehavior.Target != aimFor)
                {
                    this.aimingBehavior = this.makeAimingBehavior(owner, ship);
                    this.aimingBehavior.Start(aimFor);
                }
                if (this.aimingBehavior != null)
                {
                    this.aimingBehavior.Update(elapsed);
                }
                Vector2 targPos =this.aimingBehavior.GetAimLoc();
                float targetDistance = Vector2.Distance(ship.position, targPos);

                //recalc rand err
                if (this.newError)
                {
                    // Jitter is accuracy × (-0.5 to 0.5) per axis, then ×5 when unlocked or ×0.2
                    // when locked. With accuracy 100 a locked shot is off by up to 10 units, an
                    // unlocked one by up to 250.
                    lastError.X = (float)((RANDOM.NextDouble() - 0.5) * owner.accuracy);
                    lastError.Y = (float)((RANDOM.NextDouble() - 0.5) * owner.accuracy);
                    if (this.target != console.target || console.targetLocked != true)
                    {
                        lastError *= 5;
                    }
                    else { lastError *= .2f; }
                    this.newError = false;
                }

                // The aim point is led by the intercept time at the arc's bullet speed, using
                // relative velocity.
                if (avgBulletSpeed > 0)
                {
                    Vector2 rel = targPos - ship.position;
                    Vector2 rVel = aimFor.velocity - ship.velocity;
                    int arcIndex = Console.getArcIndex(SCREEN_MANAGER.VectorToAngle(rel) - ship.rotationAngle);
                    float accurateInterceptTime;
                    if(wantsToBrawl)
                    {
                        accurateInterceptTime = firstOrderInterceptTime(info.turrets[arcIndex].FireAll_BulletSpeed, rel, rVel);
                    }
                    else
                    {
                        accurateInterceptTime = firstOrderInterceptTime(info.turrets[arcIndex].Optimal_BulletSpeed, rel, rVel);
                    }
                    futurePos = targPos + aimFor.velocity * accurateInterceptTime - ship.velocity * accurateInterceptTime;
                }
                else
                {
                    futurePos = targPos;
                }
                missileTimer += elapsed;
                // Missiles launch every missileFreq seconds at the main target.
                if (missileTimer > missileFreq)
                {
                    missileTimer = 0;
                    if (fireMissiles)
                    {
                        console.tempTarget = target;
                        if (target != null)
                        {
                            console.fireMissile(session);
                        }
                    }
                }
                // Turrets aim at the jittered lead point and fire when the aim point is within the
                // arc's maximum range.
                if(fireTurrets && info.turrets!=null)
                {
                    int arcIndex = Console.getArcIndex(SCREEN_MANAGER.VectorToAngle(futurePos + this.lastError - ship.position) - ship.rotationAngle);
                    SetAim(console, futurePos + this.lastError);
                    if (targetDistance < info.turrets[arcIndex].MaximumRange)
                    {
                        console.fireIfGood(.2f, session);
                    }
                }
                if (fireBeams && hasBeam)
                {
                    // Beams fire until available energy drops below 1% of capacity. They then wait
                    // until energy exceeds (0.9 + charge-up estimate) × cost per second or reaches
                    // 90% of capacity; with cost 100 and a 0.5 s charge-up, firing resumes at 140.
                    if (targetDistance < beamRange)
                    {
                        float currentPower = console.getBeamAvailableEnergy(aimFor.position + beamError);
                        float maxPower = console.getBeamCapacity(aimFor.position + beamError, false);
                        float chargeUpWasteTime = BeamParticleRev3.GetChargeTimeEstimate(console.fireModes);
                        float costPerSecond = info.BeamCost;
                        if (this.beamFiringSwitch)
                        {
                            if (maxPower > 0)
                            {
                                console.fireBeam(targPos + this.beamError, session);

                                if (currentPower < maxPower * .01f)
                                {
                                    this.beamFiringSwitch = false;
                                }
                            }
                            else
                            {
                                this.beamFiringSwitch = false;
                            }
                        }
                        else
                        {
                            if (currentPower > ((.9f + chargeUpWasteTime) * costPerSecond) || currentPower>=(maxPower*0.9f))
                            {
                                this.beamFiringSwitch = true;
                            }
                        }
                    }
                }
            }
        }

        private Vector2 GetPredictedTargetAimLoc(Ship ship, Console console)
        {
            // Returns the lead point for the target, creating an aiming behavior on first use.
            // Without turrets the intercept time stays 0 and the aim point itself is returned; the
            // result is also stored in futurePos.
            ShipConsoleMetric info = ship.shipMetric.ConsoleMetrics[console];
            if (this.aimingBehavior == null)
            {
                this.aimingBehavior = this.makeAimingBehavior(owner, ship);
                this.aimingBehavior.Start(target);
            }
            Vector2 targPos = this.aimingBehavior.GetAimLoc();
            Vector2 rel = targPos - ship.position;
            Vector2 rVel = target.velocity - ship.velocity;
            int arcIndex = Console.getArcIndex(SCREEN_MANAGER.VectorToAngle(rel) - ship.rotationAngle);
            float accurateInterceptTime = 0;
            if (info.turrets != null && info.turrets.Length > 0)
            {
                if (wantsToBrawl)
                {
                    accurateInterceptTime = firstOrderInterceptTime(info.turrets[arcIndex].FireAll_BulletSpeed, rel, rVel);
                }
                else
                {
                    accurateInterceptTime = firstOrderInterceptTime(info.turrets[arcIndex].Optimal_BulletSpeed, rel, rVel);
                }
            }
            this.futurePos.X = targPos.X + target.velocity.X * accurateInterceptTime- ship.velocity.X * accurateInterceptTime;
            this.futurePos.Y = targPos.Y + target.velocity.Y * accurateInterceptTime - ship.velocity.Y * accurateInterceptTime;
            return futurePos;
        }
        /// <summary>
        /// selects a target to use for aim and target lock.
        /// </summary>
        /// <param name="console"></param>
        /// <param name="elapsed"></param>
        private void updateTargetsAndAggro(BattleSession session, Ship ship, Console console, float elapsed)
        {
            // Every 0.5 s: rebuild the enemy and friendly lists, update combat status, copy the
            // pilot's target onto group consoles and choose aimTarget. Without crew or team the
            // lists stay empty.
            targetsUpdateTimer += elapsed;
            if (targetsUpdateTimer > ConsoleThought.targetsUpdatePeriod)
            {
                targetsUpdateTimer = 0;
                nearbyEnemies.Clear();
                this.nearbyFriendlies.Clear();
                if (console.crew == null || console.crew.team == null)
                {
                    return;
                }
                var enemies = console.crew.team.threats;
                // The team focus ship goes in first when it belongs to a threat faction, found by
                // searching all ships.
                if (console.crew.team.focus != 0)
                {
                    //find the target first.
                    foreach (Ship iship in session.recurseIterateAllShips())
                    {
                        if (iship != null)
                        {
                            if (iship.id == console.crew.team.focus)
                            {
                                if (enemies.Contains(iship.faction))
                                {
                                    nearbyEnemies.Add(iship);
                                }
                                break;
                            }
                        }
                    }
                }
                for (int j = 0; j < session.allShips.Keys.Count; j++)
                {
                    ulong key = session.allShips.Keys.ElementAt(j);
                    Ship iship = session.allShips[key];

                    // Other crewed, detectable ships are sorted: threat factions become enemies.
                    // Same-faction ships whose console-0 team does not list this ship's faction as
                    // a threat become friendlies.
                    if (iship != ship && iship != null && iship.consoles != null && iship.crewCount > 0)
                    {
                        if (ship.canDetect(iship))
                        {
                            if (enemies.Contains(iship.faction))
                            {
                                this.nearbyEnemies.Add(iship);
                            }
                            else if (iship.consoles != null && iship.consoles.Count > 0 &&
                           iship.consoles.ContainsKey((byte)0) &&
                           iship.consoles[(byte)0].crew != null &&
                           iship.consoles[(byte)0].crew.team != null &&
                           !iship.consoles[(byte)0].crew.team.threats.Contains(ship.faction) &&
                           !enemies.Contains(iship.faction) &&
                           iship.faction == ship.faction)
                            {
                                this.nearbyFriendlies.Add(iship);
                            }
                        }
                    }
                }
                //aggro toward targets only
                if (nearbyEnemies.Count > 0)
                {
                    // Any enemy starts the combat clock; none lets combat end once 10 s have
                    // passed.
                    this.EnterCombat();
                }
                else
                {
                    this.LeaveCombat();
                }

                // Group consoles, those in a non-zero group, take the target of console 0's AI and
                // lock it.
                if (console.group != 0 && ship.consoles.ContainsKey(0)
                    && ship.consoles[0].crew != null
                    && ship.consoles[0].crew.conThoughts != null
                    && ship.consoles[0].crew.conThoughts.target != null)
                {
                    //crew on group consoles copy the aggro of the ai toon on console 0 (called "pilots" on my nomenclature)
                    //set the target to console 0's target
                    target = ship.consoles[0].crew.conThoughts.target;
                    this.lockTarget(console);
                }

                if (target != null)
                {
                    // Beyond maxShotRange from the main target, a random enemy in range becomes
                    // aimTarget if none is set. Back in range, aimTarget is cleared.
                    if (Vector2.DistanceSquared(target.position, ship.position) >
                        maxShotRange * maxShotRange)
                    {
                        if (aimTarget == null)
                        {
                            aimTarget = this.randomEnemyInRange(session, ship, owner);
                        }
                    }
                    else
                    {
                        aimTarget = null;
                    }
                }
                if (aimTarget != null)
                {
                    // An aimTarget that drifts out of range is replaced, possibly by null.
                    if (Vector2.DistanceSquared(aimTarget.position, ship.position) >
                        maxShotRange * maxShotRange)
                    {
                        aimTarget = this.randomEnemyInRange(session, ship, owner);
                    }
                }

                // An existing aiming behavior is dropped when there is nothing to aim at, or
                // restarted on aimTarget or target when that has changed. When both are set it is
                // left for FiringActions to rebuild.
                if (aimingBehavior != null)
                {
                    if (target == null && aimTarget == null)
                    {
                        aimingBehavior = null;
                        return;
                    }
                    else
                    {
                        if (target == null && aimTarget != null)
                        {
                            if (aimingBehavior.Target != aimTarget)
                            {
                                aimingBehavior.Start(aimTarget);
                            }
                            return;
                        }
                        else
                        {
                            if (target != null && aimTarget == null)
                            {
                                if (aimingBehavior.Target != target)
                                {
                                    aimingBehavior.Start(target);
                                }
                                return;
                            }
                            return;
                        }

                    }
                }
            }
        }

        private bool AreEnemiesInAggroRange(Ship ship, Console console)
        {
            // True if any nearby enemy is within the team's aggro radius. Without a team, any
            // nearby enemy counts; without crew, none does.
            if (nearbyEnemies.Count == 0)
            {
                return false;
            }
            if (console.crew == null)
            {
                return false;
            }
            if (console.crew.team == null)
            {
                return nearbyEnemies.Count > 0;
            }
            for (int i = 0; i < nearbyEnemies.Count; i++)
            {
                if (Vector2.Distance(ship.position, nearbyEnemies[i].position) < console.crew.team.aggroRadius)
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// yes...there's a message for that.
        /// </summary>
        /// <param name="alert"></param>
        /// <param name="ship"></param>
        private void handleInteriorAlert(CrewInteriorAlert alert, Ship ship)
        {
            // Chatter for hull breach, cargo loss and fire alerts, sharing the 10 s message
            // throttle. Intruder alerts produce nothing.
            switch (alert)
            {
                
                case CrewInteriorAlert.decompression:
                    if (SCREEN_MANAGER.game.gameTime.TotalGameTime.TotalSeconds - lastMessageTimestamp > 10)
                    {
                        lastMessageTimestamp = SCREEN_MANAGER.game.gameTime.TotalGameTime.TotalSeconds;
                        ship.AddChatMessage(AiChatter.GetHullbreachMessage());
                    }
                    break;
                case CrewInteriorAlert.cargo_lost:
                    if (SCREEN_MANAGER.game.gameTime.TotalGameTime.TotalSeconds - lastMessageTimestamp > 10)
                    {
                        lastMessageTimestamp = SCREEN_MANAGER.game.gameTime.TotalGameTime.TotalSeconds;
                        ship.AddChatMessage(AiChatter.GetCargoSpillMessage());
                    }
                    break;
                case CrewInteriorAlert.fire:
                    if (SCREEN_MANAGER.game.gameTime.TotalGameTime.TotalSeconds - lastMessageTimestamp > 10)
                    {
                        lastMessageTimestamp = SCREEN_MANAGER.game.gameTime.TotalGameTime.TotalSeconds;
                        ship.AddChatMessage(AiChatter.GetCargoSpillMessage());
                    }
                    break;
                case CrewInteriorAlert.intruders: 
                default: break;
            }
        }
        /// <summary>
        /// Gunner updates for the tactical console
        /// </summary>
        /// <param name="session"></param>
        /// <param name="ship"></param>
        /// <param name="console"></param>
        /// <param name="elapsed"></param>
        public void gunUpdate(ConcurrentQueue<CrewInteriorAlert> interiorAlerts, BattleSession session, Ship ship, Console console, float elapsed)
        {
            // Gunner tick for secondary consoles: reassess every 2 s, pick a random enemy in shot
            // range when idle and armed, then run flak, mining fire or attack fire.
            assesmentTimer += elapsed;
            if (assesmentTimer > 2)
            {
                assesmentTimer = 0;
                if (console != null)
                {
                    console.ammoConservation = true;
                }
                assessed = false;
                if (owner.team != null && owner.team.goalType != goalType)
                {
                    goalType = owner.team.goalType;
                    state = ConsoleState.idle;
                }
            }
            // The gunner assessment marks the console armed and detects flak turrets.
            if (!assessed && this.assesShip(ship, console, false))
            {
                state = ConsoleState.idle;
            }

            if (this.state == ConsoleState.idle)
            {
                if (this.armed)
                {
                    // An idle, armed gunner picks a random enemy within maxShotRange and starts
                    // attacking it.
                    this.target = this.randomEnemyInRange(session, ship, owner);
                    if (this.target != null)
                    {
                        this.lockTarget(console);
                        state = ConsoleState.attacking;
                    }
                }
            }
            else
            {
                // If someone else changed the console's target, the gunner stops and waits in
                // idle.
                if (this.target != null && console.target != this.target)
                {
                    this.state = ConsoleState.idle;
                    return;
                }
            }

            this.updateTargetsAndAggro(session, ship, console, elapsed);
            // An armed gunner fills in the ship's aggro target if the pilot has none.
            if (this.armed && ship.aggroTarget == 0 && target != null)
            {
                ship.aggroTarget = target.id;
            }

            this.UpdateDroneLaunching(session, ship, console, elapsed);
            bool guns = true;
            // Same flak logic as FiringActions, but always active when the console has flak.
            if (hasFlak)
            {
                Missile toIntercept = null;
                float nearestProjectile = -1;
                //check for incoming missiles
                for (int i = 0; i < session.allMissiles.Count; i++)
                {
                    if (session.allMissiles[i].sourceFaction != ship.faction)
                    {
                        float toshoot = Vector2.Distance(session.allMissiles[i].position, ship.position);
                        if (nearestProjectile == -1 || toshoot < nearestProjectile)
                        {
                            toIntercept = session.allMissiles[i];
                            nearestProjectile = toshoot;
                        }

                    }
                }
                //if there is a target shoot at it
                if (toIntercept != null)
                {
                    ShipConsoleMetric info = ship.shipMetric.ConsoleMetrics[console];
                    Vector2 rel = toIntercept.position - ship.position;
                    Vector2 rVel = toIntercept.velocity - ship.velocity;
                    int arcIndex = Console.getArcIndex(SCREEN_MANAGER.VectorToAngle(rel) - ship.rotationAngle);
                    if (info != null && info.turrets != null)
                    {
                        float accurateInterceptTime = firstOrderInterceptTime(info.turrets[arcIndex].OptimalPD_BulletSpeed, rel, rVel);
                        futurePos = toIntercept.position + accurateInterceptTime * rVel;
                        float finalDistance = Vector2.DistanceSquared(ship.position, futurePos);

                        // A missile within point-defence range is fired on; one within twice that
                        // range (four times the squared range) is only pre-aimed.
                        if (finalDistance < (info.turrets[arcIndex].MaximumPD_Range * info.turrets[arcIndex].MaximumPD_Range))
                        {
                            console.ammoConservation = true;
                            console.salvoMode = true;
                            SetAim(console, futurePos);
                            console.fireIfGood(.1f, session);
                            guns = false;
                        }
                        else if(finalDistance<(info.turrets[arcIndex].MaximumPD_Range * info.turrets[arcIndex].MaximumPD_Range)*4)
                        {
                            //if we can't shoot it so far away, might as well try to aim just in case it gets close
                            SetAim(console, futurePos);
                        }
                    }
                }
            }
            if (state == ConsoleState.mining)
            {
                // Mining fire at the ore rock, which is assignable to Ship here; aimingBehavior
                // must already exist.
                Ship targetAsTarget = targetOreRock;

                if (targetOreRock == null)
                {
                    this.state = ConsoleState.idle;
                    return;
                }
                Vector2 rel = targetOreRock.position - ship.position;
                Vector2 rVel = targetOreRock.velocity - ship.velocity;

                ShipConsoleMetric info = ship.shipMetric.ConsoleMetrics[console];
                int arcIndex = Console.getArcIndex(MathHelper.WrapAngle((
                    SCREEN_MANAGER.VectorToAngle(rel) - ship.rotationAngle)));

                float targetDistance = rel.Length();

                Vector2 aimLoc = this.aimingBehavior.GetAimLoc();

                //recalc rand err
                if (this.newError)
                {
                    // Jitter is regenerated as in FiringActions.
                    lastError.X = (float)((RANDOM.NextDouble() - 0.5) * owner.accuracy);
                    lastError.Y = (float)((RANDOM.NextDouble() - 0.5) * owner.accuracy);
                    if (this.target != console.target || console.targetLocked != true)
                    {
                        lastError *= 5;
                    }
                    else { lastError *= .2f; }
                    this.newError = false;
                }

                float accurateInterceptTime;
                if (info.turrets != null)
                {
                    // With ballistic turrets the rock's motion is led; otherwise the gunner aims
                    // at its position.
                    if (info.turrets[arcIndex].Optimal_BulletSpeed > 0)
                    {
                        if (wantsToBrawl)
                        {
                            accurateInterceptTime = firstOrderInterceptTime(info.turrets[arcIndex].FireAll_BulletSpeed, rel, rVel);
                        }
                        else
                        {
                            accurateInterceptTime = firstOrderInterceptTime(info.turrets[arcIndex].Optimal_BulletSpeed, rel, rVel);
                        }
                        futurePos = aimLoc + targetAsTarget.velocity * accurateInterceptTime - ship.velocity * accurateInterceptTime;
                    }
                    else
                    {
                        accurateInterceptTime = 0;
                        futurePos = targetAsTarget.position;
                    }
                    // Gunners launch missiles every 0.5 s while the console has turret data.
                    missileTimer += elapsed;
                    if (missileTimer > .5f)
                    {
                        missileTimer = 0;
                        console.tempTarget = target;
                        if (target != null)
                        {
                            console.fireMissile(session);
                        }
                    }
                }
                // Guns fire only within maxShotRange.
                if (targetDistance < maxShotRange)
                {
                    SetAim(console, futurePos + this.lastError);
                    console.fireIfGood(.2f, session);

                }
            }
            //if we have a target, actually activate the console turret fire routine
            if (guns && state == ConsoleState.attacking)
            {
                //states should not be chosen before attack function
                if (target == null || target.faction == CONFIG.deadShipFaction)
                {
                    // Attack fire first validates the target: a dead target or one on another grid
                    // ends the attack.
                    state = ConsoleState.idle;
                    return;
                }
                if (target.grid != ship.grid)
                {
                    target = null;
                    state = ConsoleState.idle;
                    return;
                }
                // Aims at aimTarget when set, else at the target, with an aiming behavior rebuilt
                // on change.
                Ship targetAsTarget = this.aimTarget != null ? this.aimTarget : this.target;
                
                if(this.aimingBehavior==null || this.aimingBehavior.Target!=targetAsTarget)
                {
                    this.aimingBehavior = this.makeAimingBehavior(owner, ship);
                    this.aimingBehavior.Start(targetAsTarget);
                }
                if (this.aimingBehavior != null)
                {
                    this.aimingBehavior.Update(elapsed);
                }
                Vector2 aimLoc = this.aimingBehavior.GetAimLoc();
                Vector2 rel = targetAsTarget.position - ship.position;
                Vector2 rVel = targetAsTarget.velocity - ship.velocity;

                ShipConsoleMetric info = ship.shipMetric.ConsoleMetrics[console];
                int arcIndex = Console.getArcIndex(MathHelper.WrapAngle((
                    SCREEN_MANAGER.VectorToAngle(rel) - ship.rotationAngle)));

                float targetDistance = rel.Length();

                //recalc rand err
                if (this.newError)
                {
                    lastError.X = (float)((RANDOM.NextDouble() - 0.5) * owner.accuracy);
                    lastError.Y = (float)((RANDOM.NextDouble() - 0.5) * owner.accuracy);
                    if (this.target != console.target || console.targetLocked != true)
                    {
                        lastError *= 5;
                    }
                    else { lastError *= .2f; }
                    this.newError = false;
                }

                if (info.turrets != null)
                {
                    float accurateInterceptTime;
                    // Lead uses the fire-all bullet speed when brawling, the optimal speed
                    // otherwise, and none when the arc has no ballistic speed.
                    if (info.turrets[arcIndex].Optimal_BulletSpeed > 0)
                    {
                        if (wantsToBrawl)
                        {
                            accurateInterceptTime = firstOrderInterceptTime(info.turrets[arcIndex].FireAll_BulletSpeed, rel, rVel);
                        }
                        else
                        {
                            accurateInterceptTime = firstOrderInterceptTime(info.turrets[arcIndex].Optimal_BulletSpeed, rel, rVel);
                        }
                        futurePos = aimLoc + targetAsTarget.velocity * accurateInterceptTime - ship.velocity * accurateInterceptTime;
                    }
                    else
                    {
                        accurateInterceptTime = 0;
                        futurePos = targetAsTarget.position;
                    }
                    missileTimer += elapsed;
                    if (missileTimer > .5f)
                    {
                        missileTimer = 0;
                        console.tempTarget = target;
                        if (target != null)
                        {
                            console.fireMissile(session);
                        }
                    }

                }

                // Leaving maxShotRange returns the gunner to idle to pick a closer enemy.
                if (targetDistance < maxShotRange)
                {
                    SetAim(console, futurePos + this.lastError);
                    console.fireIfGood(.2f, session);
                }
                else
                {
                    this.state = ConsoleState.idle;
                }


                // Beams use the arc's beam range and the same hysteresis as FiringActions.
                if (info.beams != null && (targetDistance < info.beams[arcIndex].MaxRange))
                {
                    float currentPower = console.getBeamAvailableEnergy(targetAsTarget.position + beamError);
                    float maxPower = console.getBeamCapacity(targetAsTarget.position + beamError, false);
                    float chargeUpWasteTime = BeamParticleRev3.GetChargeTimeEstimate(console.fireModes);
                    float costPerSecond = info.BeamCost;
                    if (this.beamFiringSwitch)
                    {
                        if (maxPower > 0)
                        {
                            console.fireBeam(aimLoc + beamError, session);

                            if (currentPower < maxPower * .01)
                            {
                                this.beamFiringSwitch = false;
                            }
                        }
                        else
                        {
                            this.beamFiringSwitch = false;
                        }
                    }
                    else
                    {
                        if (currentPower > (0.9f + chargeUpWasteTime) * costPerSecond  || currentPower >= maxPower * .9f)
                        {
                            this.beamFiringSwitch = true;
                        }
                    }
                }
            }
        }

        private void updateAwareness(BattleSession session, Vector2 position)
        {
        }
        /// <summary>
        /// push the ship away from nearby terrain
        /// </summary>
        /// <param name="ship"></param>
        /// <param name="elapsed"></param>
        private void rockBounce(Ship ship, float elapsed)
        {
            // Pushes the ship away from rocks in rocks whose surface, taken at 80% of radius, lies
            // within 600 units.
            if (rocks.Count > 0)
            {
                // A ship without forward acceleration is not pushed.
                if (ship.forwardAccel == 0)
                {
                    return;
                }
                // Fast ships (over 30) test the position 2 s ahead and are pushed by 200000/d²,
                // capped at forward acceleration; d = 100 gives 20 per second.
                if (ship.velocity.Length() > 30)
                {
                    Vector2 expectedPosition = ship.position + ship.velocity * 2f;
                    foreach (var item in rocks)
                    {
                        float d = Vector2.Distance(expectedPosition, item.position) - (item.radius * .8f);
                        if (d < 600 && d > 0)
                        {
                            float rejectionForce = Math.Min(200000f / (d * d), ship.forwardAccel);
                            ship.velocity += Vector2.Normalize(ship.position - item.position) * rejectionForce * elapsed;
                        }
                    }
                }
                else
                {
                    // Slow ships test their current position and are pushed by 50000/d², capped at
                    // a quarter of forward acceleration; d = 100 gives 5.
                    float decelFactor = ship.forwardAccel / 4;
                    foreach (var item in rocks)
                    {
                        float d = Vector2.Distance(ship.position, item.position) - (item.radius * .8f);
                        if (d < 600 && d > 0)
                        {
                            float rejectionForce = Math.Min(50000 / (d * d), decelFactor);
                            ship.velocity += Vector2.Normalize(ship.position - item.position) * rejectionForce * elapsed;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// makes the ship move towards a direction it's not heading somehow
        /// </summary>
        /// <param name="session"></param>
        /// <param name="ship"></param>
        /// <param name="console"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        private Vector2 flyAvoid(BattleSession session, Ship ship, Console console, Vector2 target)
        {
            // Returns a steering direction toward target that avoids terrain. When already at the
            // target, a random direction is returned.
            if(target==ship.position)
            {
                return new Vector2((float)RANDOM.NextDouble(), (float)RANDOM.NextDouble());
            }
            // Probes are 25-unit steps along the direct line.
            Vector2 move = Vector2.Normalize(target - ship.position) * 25;

            // A clear 2000-unit probe (80 steps) gives the direct vector.
            if (!marchTest(ship.position, move, 80, false, session))
            {
                return (target - ship.position);
            }
            // When the ship is already near a rock or station, probes use strict collision instead
            // of proximity, so it can still find a way out.
            bool hardState = false;
            foreach (var item in rocks)
            {
                if (item.testProximity(ship.position,session))
                {
                    hardState = true;
                    break;
                }
            }
            if (!hardState)
            {
                foreach (var item in PLAYER.currentSession.stations)
                {
                    if (item.testProximity(ship.position))
                    {
                        hardState = true;
                        break;
                    }
                }
            }
            Matrix rotL = Matrix.CreateRotationZ(-0.2f);
            Matrix rotR = Matrix.CreateRotationZ(0.2f);
            Vector2 result = move;
            Vector2 resultRight = move;
            // Three rounds of 13, 13 and 15 tries, probing 2000, 500 and 125 units, sweep up to
            // about 2.6, 2.6 and 3.0 radians to each side in 0.2 rad steps, alternating left and
            // right.
            int i = 13;
            while (i > 0)
            {
                i--;
                result = Vector2.Transform(result, rotL);
                if (!marchTest(ship.position, result, 80, hardState, session))
                {

                    // A found direction is turned one more step for margin before it is returned.
                    result = Vector2.Transform(result, rotL);
                    return result;
                }
                resultRight = Vector2.Transform(resultRight, rotR);
                if (!marchTest(ship.position, resultRight, 80, hardState, session))
                {

                    resultRight = Vector2.Transform(resultRight, rotR);
                    return resultRight;
                }
            }
            result = move;
            resultRight = move;
            i = 13;
            while (i > 0)
            {
                i--;
                result = Vector2.Transform(result, rotL);
                if (!marchTest(ship.position, result, 20, hardState, session))
                {

                    result = Vector2.Transform(result, rotL);
                    return result;
                }
                resultRight = Vector2.Transform(resultRight, rotR);
                if (!marchTest(ship.position, resultRight, 20, hardState, session))
                {

                    resultRight = Vector2.Transform(resultRight, rotR);
                    return resultRight;
                }
            }
            result = move;
            resultRight = move;
            i = 15;
            while (i > 0)
            {
                i--;
                result = Vector2.Transform(result, rotL);
                if (!marchTest(ship.position, result, 5, hardState, session))
                {

                    result = Vector2.Transform(result, rotL);
                    return result;
                }
                resultRight = Vector2.Transform(resultRight, rotR);
                if (!marchTest(ship.position, resultRight, 5, hardState, session))
                {

                    resultRight = Vector2.Transform(resultRight, rotR);
                    return resultRight;
                }
            }
            // Nothing is clear: head directly away from the target.
            return (ship.position - target);
        }

        private AimingBehavior makeAimingBehavior(Crew owner, Ship ship)
        {
            // Uses the crew's preferred aiming style if one is set.
            AimingBehavior ass = null;

            if (owner != null)
            {
                if (owner.aimingBehaviorPreference != AimingBehaviorType.None)
                {
                    ass = new AimingBehavior(owner.aimingBehaviorPreference, owner, ship);
                }
                else
                {
                    // Otherwise, clever crews (above 0.5) aim at propulsion when aggressive and
                    // randomSeed is even, else at weapons. Others focus fire, and very dull crews
                    // (below 0.15) aim randomly.
                    AimingBehaviorType chosen = AimingBehaviorType.FocusFire;
                    if (owner.cleverness > 0.5)
                    {
                        if (owner.aggressivity > 0.5 && randomSeed % 2 == 0)
                        {
                            chosen = AimingBehaviorType.TargetPropulsion;
                        }
                        else
                        {
                            chosen = AimingBehaviorType.TargetWeapons;
                        }
                    }
                    else
                    {
                        if (owner.aggressivity > 0.5)
                        {
                            chosen = AimingBehaviorType.FocusFire;
                        }
                        if (owner.cleverness < 0.15f)
                        {
                            chosen = AimingBehaviorType.Randomized;
                        }
                    }

                    ass = new AimingBehavior(chosen, owner, ship);

                }
            }

            if (ass == null)
            {
                ass = new AimingBehavior(AimingBehaviorType.Randomized, owner, ship);
            }

            // Sliding speed runs from 15 at cleverness 0 to 60 at cleverness 1.
            ass.AimSlidingSpeed = 15 + owner.cleverness * 45;
            return ass;
        }

        private bool marchTest(Vector2 start, Vector2 step, int count, bool hardmode, BattleSession session)
        {
            // Steps count times by step from start and returns true at the first point that hits
            // terrain or a station. Hard mode uses collision tests, otherwise proximity tests.
            Vector2 p = start;
            for (int i = 0; i < count; i++)
            {
                p += step;
                if (hardmode)
                {
                    foreach (var item in rocks)
                    {
                        if (item.testCollision(p, session))
                        {
                            return true;
                        }
                    }
                    foreach (var item in session.stations)
                    {
                        if (item.testCollision(p, session))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    foreach (var item in rocks)
                    {
                        if (item.testProximity(p, session))
                        {
                            return true;
                        }
                    }
                    foreach (var item in session.stations)
                    {
                        if (item.testProximity(p))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        private void plotEscapeSession(Ship ship)
        {
            // Sets an exit point 150000 units out on the side of X where the ship is.
            if (ship.position.X > 0)
            {
                desiredDestination.X = 150000;
            }
            else
            {
                desiredDestination.X = -150000;

            }
            if (ship.position.Y > 0)
            {
                desiredDestination.Y = -150000;
            }
            else
            {
                desiredDestination.Y = -150000;

            }
        }

        private void chooseAttackPlan(Ship ship, Console console)
        {
            // Starts attacking and picks the plan from mass, personality and equipment; later
            // checks override earlier ones.
            target.checkMassFast();
            myMass = ship.checkMassFast();

            this.state = ConsoleState.attacking;
            this.EnterCombat();
            ShipMetric metric = ship.shipMetric;
            uint mass = metric.MaxMass;
            // Above 3000 max mass: orbit by default, follow_at_range for cleverness under 0.6 or
            // mass over 40000, and orbit again above 0.9 cleverness. For example, 20000 mass at
            // cleverness 0.7 orbits and at 0.5 follows.
            if (mass > ConsoleThought.smallShipMass)
            {
                currentCombatPlan = ConsoleCombatPlan.orbit;
                if (owner.cleverness < 0.6f || mass > 40000)
                {
                    //follow the target
                    currentCombatPlan = ConsoleCombatPlan.follow_at_range;
                }
                if (owner.cleverness > 0.9f)
                {
                    currentCombatPlan = ConsoleCombatPlan.orbit;
                }
            }
            else
            {
                // Light ships charge; clever ones whose randomSeed is divisible by 3 orbit
                // instead.
                currentCombatPlan = ConsoleCombatPlan.charging;
                if(owner.cleverness>0.6f && randomSeed%3==0)
                {
                    currentCombatPlan = ConsoleCombatPlan.orbit;
                }
            }
            // Missile boats keep their distance, and a group-0 console may announce it.
            if(this.isMissileBoat)
            {
                currentCombatPlan = ConsoleCombatPlan.keep_away;
                if(console.group==0 && RANDOM.chance(.2))
                {
                    ship.AddChatMessage(AiChatter.GetFallbackMessage());
                }
            }

            //handling the use of fancy guns that require lining the shot before firing, attack straight towards target when they're around
            if (metric.ConsoleMetrics[console].sinidals.Keys.Count > 0)
            {
                currentCombatPlan = ConsoleCombatPlan.use_sinidal;
            }
            if (metric.ConsoleMetrics[console].hadronTeleports.Keys.Count > 0)
            {
                currentCombatPlan = ConsoleCombatPlan.use_ram_teleport;
            }
            //handling missile acquisition, charge straight to shoot when target is slow
            if (metric.ConsoleMetrics[console].torpedoes.Keys.Count > 0 && target!=null && target.velocity.Length()<200)
            {
                currentCombatPlan = ConsoleCombatPlan.use_torpedoes;
            }

            // Remembered so alternate actions can return to it.
            mainCombatPlan = currentCombatPlan;
        }

        private void reassessAttackPlan()
        {

        }

        private void resetCombatPlan()
        {
            // Clears the toggle and the timer so the main plan starts a fresh alternate-action
            // period.
            this.currentCombatPlan = this.mainCombatPlan;
            this.alternateActionToggle = false;
            this.alternateActionTimer = 0;
        }
        //harder these pilots use up their secondary moves as normal play and use less at higher level.
        private float getAltActionChance()
        {
            // Chance per check to take an alternate action: 0.8 at cleverness 0, 0.05 at 1, and
            // zero while alternateActionToggle is set.
            if(alternateActionToggle)
            {
                return 0;
            }
            return 0.8f - owner.cleverness * 0.75f;
        }
        private float getAltActionPeriod()
        {
            // Seconds between alternate actions: 10 at cleverness 0, 8 at 1.
            return 10 - owner.cleverness * 2;
        }

        /// <summary>
        /// returns if coms just started.
        /// </summary>
        private bool EnterCombat()
        {
            // Starts the combat clock on first entry and reports whether combat just began.
            if (!isInCombat)
            {
                isInCombat = true;
                this.combatDuration = 0;
                return true;
            }
            return false;
        }
        /// <summary>
        /// returns if com just ended
        /// </summary>
        private bool LeaveCombat()
        {
            // Ends combat only after 10 s, also clearing the retreat flag, and reports whether it
            // just ended.
            if (isInCombat)
            {
                if (combatDuration > 10)
                {
                    isInCombat = false;
                    isRunningAway = false;
                    return true;
                }
            }
            return false;
        }

        private void navChooseTask(BattleSession session, Ship ship, Console console)
        {
            // Maps the goal to a state and destination; called from idle. Retreating crews return
            // at once and keep running.
            if (this.isRunningAway)
            {
                return;
            }

            switch (goalType)
            {
                case ConsoleGoalType.dock_with_target:
                    {
                        // Docking needs own docking spots and a team; on another grid the ship
                        // undocks and travels there first.
                        if (ship.docking != null && ship.docking.Count > 0)
                        {
                            this.state = ConsoleState.approach_for_dock;

                            if (owner.team != null)
                            {
                                if (owner.team.destinationGrid != ship.grid)
                                {
                                    this.state = ConsoleState.traveling;
                                    ship.performUndock(session);
                                    this.desiredDestination = new Vector2((owner.team.destinationGrid.X - session.grid.X) * 200000, (owner.team.destinationGrid.Y - session.grid.Y) * 200000);
                                    this.desiredDestination += owner.team.destination;
                                }
                                else
                                {
                                    // Already docked to the focus: stay docked. Docked to anything
                                    // else: undock. Then head for the focus ship or station.
                                    foreach (DockSpot d in ship.docking)
                                    {
                                        if (d.docked != null)
                                        {
                                            if (d.docked.parent.id == owner.team.focus)
                                            {
                                                state = ConsoleState.docked;
                                                return;
                                            }
                                            else
                                            {
                                                ship.performUndock(session);
                                            }
                                        }
                                    }
                                    if (session.allShips.ContainsKey(owner.team.focus))
                                    {
                                        target = session.allShips[owner.team.focus];
                                        desiredDestination = target.position;
                                    }
                                    else
                                    {
                                        foreach (Station item in session.stations)
                                        {
                                            if (item.id == owner.team.focus)
                                            {
                                                target = item;
                                                desiredDestination = target.position;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                this.state = ConsoleState.idle;
                            }
                        }
                        else
                        {
                            this.state = ConsoleState.idle;
                        }
                    } break;
                case ConsoleGoalType.kill_target:
                    {
                        // Armed crews attack the team focus when it is within aggro radius and
                        // hunt toward it otherwise. A dead focus is dropped; with no focus ship
                        // the crew heads for an exit point.
                        if (this.armed)
                        {
                            if (owner.team == null)
                            {
                                break;
                            }
                            if (session.allShips.TryGetValue(owner.team.focus, out target))
                            {

                                lockTarget(console);
                                if (target.faction == CONFIG.deadShipFaction)
                                {
                                    target = null;
                                    break;
                                }
                            }
                            if (target != null)
                            {
                                if (Vector2.Distance(target.position, ship.position) < owner.team.aggroRadius)
                                {
                                    this.chooseAttackPlan(ship, console);
                                    break;
                                }
                                else
                                {
                                    desiredDestination = target.position;
                                    state = ConsoleState.hunting;
                                    break;
                                }
                            }
                            else
                            {
                                plotEscapeSession(ship);
                            }
                        }
                        else
                        {
                            this.state = ConsoleState.idle;
                        }
                    } break;
                case ConsoleGoalType.kill_enemies:
                    {
                        // Armed crews attack the first enemy scanForBadguy finds; unarmed ones
                        // retreat.
                        if (this.armed && !this.isRunningAway)
                        {
                            target = scanForBadguy(session, ship, owner);
                            lockTarget(console);
                            if (target != null && target.faction != CONFIG.deadShipFaction)
                            {
                                this.chooseAttackPlan(ship, console);
                            }
                        }
                        else
                        {
                            //if you're fighting but you can't(like you just left combat, have no weapons etc), go run away:
                            this.RunAway(session, ship, console);
                            if(console.group == 0)
                            {
                                ship.AddChatMessage(AiChatter.GetRetreatMessage());
                            }
                            // The flight target is the closest enemy, and the escape point is
                            // recomputed away from it.
                            target = closestEnemy(session, ship, owner);
                            lockTarget(console);

                            if (target != null && target.faction != CONFIG.deadShipFaction)
                            {
                                this.desiredDestination = this.GetRunAwayLoc(session, ship, console);
                            }
                        }
                    } break;
                case ConsoleGoalType.kill_enemies_patrol:
                    {
                        // Armed: keep the current target or pick a random enemy within ten shot
                        // ranges; with none left, go back to patrol.
                        if (this.armed)
                        {
                            if (target == null)
                            {
                                this.target = this.randomEnemyInQuadRange(session, ship, owner);
                                this.lockTarget(console);
                            }
                            if (target != null && target.faction != CONFIG.deadShipFaction)
                            {

                                this.chooseAttackPlan(ship, console);
                            }
                            else
                            {
                                this.goalType = ConsoleGoalType.patrol;
                                this.state = ConsoleState.idle;
                            }
                        }
                        else
                        {
                            // Unarmed: flee if an enemy is near.
                            target = this.closestEnemy(session, ship, owner);
                            this.lockTarget(console);
                            if (target != null)
                            {
                                this.RunAway(session, ship, console);
                                if (console.group == 0)
                                {
                                    ship.AddChatMessage(AiChatter.GetRetreatMessage());
                                }
                            }
                        }
                    } break;
                case ConsoleGoalType.kill_enemies_mining:
                    {
                        //this command is specifically for mining guard ships to fight enemies when they come up 
                        //while engaging in duty
                        Vector2 desiredDestination = new Vector2((owner.team.destinationGrid.X - session.grid.X) * BattleSession.sessionSize, (owner.team.destinationGrid.Y - session.grid.Y) * BattleSession.sessionSize);
                        desiredDestination += owner.team.destination;
                        float dist=Vector2.Distance(ship.position, desiredDestination);
                        if (this.armed && dist < 2000)
                        {
                            if (target == null)
                            {
                                this.target = this.randomEnemyInQuadRange(session, ship, owner);
                                this.lockTarget(console);
                            }
                            if (target != null && target.faction != CONFIG.deadShipFaction)
                            {

                                this.chooseAttackPlan(ship, console);
                            }
                            else
                            {
                                this.goalType = ConsoleGoalType.mine_deposit;
                                this.state = ConsoleState.idle;
                            }
                        }
                        else
                        {
                            this.goalType = ConsoleGoalType.mine_deposit;
                            this.state = ConsoleState.idle;
                        }
                    }
                    break;
                case ConsoleGoalType.kill_enemies_escort:
                    {
                        // Armed: attack a random enemy nearby, else resume escort. Unarmed: escort
                        // if the focus ship exists, else fall back to kill_enemies.
                        if (this.armed)
                        {
                            //let's just particularily search for enemies here 
                            target = this.randomEnemyInQuadRange(session, ship, owner);
                            this.lockTarget(console);
                            if (target != null && target.faction != CONFIG.deadShipFaction)
                            {

                                this.chooseAttackPlan(ship, console);
                            }
                            else
                            {
                                this.goalType = ConsoleGoalType.escort;
                                this.state = ConsoleState.idle;
                            }
                        }
                        else
                        {
                            //escort
                            if (owner.team != null)
                            {
                                if (session.allShips.ContainsKey(owner.team.focus))
                                {
                                    this.goalType = ConsoleGoalType.escort;
                                    this.state = ConsoleState.idle;
                                }
                                else
                                {
                                    this.goalType = ConsoleGoalType.kill_enemies;
                                    this.state = ConsoleState.idle;
                                }
                            }
                            else
                            {
                                this.goalType = ConsoleGoalType.kill_enemies;
                                this.state = ConsoleState.idle;
                            }
                        }
                    } break;
                case ConsoleGoalType.reach_destination:
                    {
                        // Travel to the team's destination, converting grid cells at 200000 units.
                        this.state = ConsoleState.traveling;

                        if (owner.team != null)
                        {
                            desiredDestination = new Vector2((owner.team.destinationGrid.X - session.grid.X) * 200000, (owner.team.destinationGrid.Y - session.grid.Y) * 200000);
                            desiredDestination += owner.team.destination;
                        }
                        else
                        {
                            this.goalType = ConsoleGoalType.kill_enemies;
                            this.state = ConsoleState.idle;
                        }
                    } break;
                case ConsoleGoalType.warp_jump:
                    {
                        // Warp to the team destination; without a team, fall back to kill_enemies.
                        this.state = ConsoleState.warping;

                        if (owner.team != null)
                        {
                            desiredDestination = new Vector2((owner.team.destinationGrid.X - session.grid.X) * BattleSession.sessionSize, (owner.team.destinationGrid.Y - session.grid.Y) * BattleSession.sessionSize);
                            desiredDestination += owner.team.destination;
                        }
                        else
                        {
                            this.goalType = ConsoleGoalType.kill_enemies;
                            this.state = ConsoleState.idle;
                        }
                    }
                    break;
                case ConsoleGoalType.patrol:
                    {
                        // Patrol toward the team destination; without a team, stay idle.
                        this.state = ConsoleState.patrolling;
                        if (owner.team != null)
                        {
                            desiredDestination = new Vector2((owner.team.destinationGrid.X - session.grid.X) * BattleSession.sessionSize, (owner.team.destinationGrid.Y - session.grid.Y) * BattleSession.sessionSize);
                            desiredDestination += owner.team.destination;
                        }
                        else
                        {
                            this.state = ConsoleState.idle;
                        }
                    } break;
                case ConsoleGoalType.mine_deposit:
                    {
                        // Travel to the mining site; within 2000 units, scan 1200 units for
                        // enemies and switch to kill_enemies_mining if one is found.
                        desiredDestination = new Vector2((owner.team.destinationGrid.X - session.grid.X) * BattleSession.sessionSize, (owner.team.destinationGrid.Y - session.grid.Y) * BattleSession.sessionSize);
                        desiredDestination += owner.team.destination;
                        this.state = ConsoleState.traveling;
                        if (owner.team != null)
                        {
                            //heads up to the deposit point
                            
                            //fight when you get nearly there
                            if ((Vector2.Distance(ship.position, desiredDestination) < 2000))
                            {
                                Ship newTarget = null;
                                if (owner.team != null)
                                {
                                    newTarget = this.scanForBadguy(session, ship, owner, 1200f);
                                }
                                if (newTarget != null)
                                {
                                    //fight mode
                                    this.goalType = ConsoleGoalType.kill_enemies_mining;
                                    state = ConsoleState.idle;
                                    this.target = newTarget;
                                    this.lockTarget(console);
                                }
                                else if (owner.team != null)
                                {
                                    //patrol
                                    this.desiredDestination = new Vector2((owner.team.destinationGrid.X - session.grid.X) * 200000, (owner.team.destinationGrid.Y - session.grid.Y) * 200000);
                                    this.desiredDestination += owner.team.destination;
                                }
                                newError = false;
                            }

                            //tries to mine the nearest deposit, this only starts in range.
                            if ((Vector2.Distance(ship.position, desiredDestination) < 1500) && this.goalType == ConsoleGoalType.mine_deposit)
                            {
                                // Within 1500 units and still mining, pick the nearest deposit
                                // within 400000.
                                DepositeBasic bestdepo = null;
                                float distance = 400000;
                                foreach (var item in session.deposits)
                                {
                                    float d = Vector2.Distance(item.position, ship.position);
                                    if (d < distance)
                                    {
                                        distance = d;
                                        bestdepo = item;
                                    }
                                }
                                List<OreRock> rocks = new List<OreRock>();
                                if (bestdepo == null)
                                {
                                    return;
                                }
                                // A new rock is chosen only when there is none or the current one
                                // is below 20% of its mass; candidates are rocks above 20%.
                                if (targetOreRock == null || (targetOreRock.maxMass > 0 && (float)targetOreRock.checkMassFast() / (float)targetOreRock.maxMass < .2f))
                                {
                                    for (int i = 0; i < bestdepo.oreSlots.Count; i++)
                                    {
                                        if (bestdepo.oreSlots[i].oreRock != null && (float)bestdepo.oreSlots[i].oreRock.checkMassFast() / (float)bestdepo.oreSlots[i].oreRock.maxMass > .2f)
                                        {
                                            rocks.Add(bestdepo.oreSlots[i].oreRock);
                                        }
                                    }
                                }

                                this.state = ConsoleState.mining;
                                // The rock is chosen at random. With none left and no current
                                // rock, the ship is handed to its faction's mining return.
                                if (rocks.Count > 0)
                                {
                                    ship.AddChatMessage(AiChatter.GetMiningMessage());
                                    targetOreRock = RANDOM.GetRandomFromList<OreRock>(rocks);
                                    state = ConsoleState.mining;
                                }
                                else
                                {
                                    if(this.targetOreRock==null)
                                    {
                                        //if there's nothing to mine nearby go back ot base.
                                        ship.AddChatMessage(AiChatter.GetEndMiningMessage());
                                        foreach(var item in PLAYER.currentWorld.factions)
                                        {
                                            if(item.faction==ship.faction)
                                            {
                                                item.receiveMiningReturnShip(ship);
                                                return;
                                            }
                                        }
                                    }
                                }
                            }


                        }
                        else
                        {
                            this.state = ConsoleState.idle;
                        }

                    } break;
                case ConsoleGoalType.wander:
                    {
                        // Patrols around. On reaching within 2.5 nav radii of the point, 10% of
                        // the time it goes to the first crewed same-faction ship, otherwise it
                        // picks a new patrol point, which is also written back to the team when
                        // there is one.
                        this.state = ConsoleState.patrolling;

                        if (owner.team != null)
                        {
                            desiredDestination = new Vector2((owner.team.destinationGrid.X - session.grid.X) * BattleSession.sessionSize, (owner.team.destinationGrid.Y - session.grid.Y) * BattleSession.sessionSize);
                            desiredDestination += owner.team.destination;
                            if (Vector2.Distance(ship.position, desiredDestination) < ship.navRadius * 2.5f)
                            {

                                if ((float)RANDOM.NextDouble() < .1f && console.crew != null)
                                {
                                    foreach (var item in session.allShips.Values)
                                    {
                                        if (item != null && item.crewCount > 0 && item.consoles.ContainsKey(0) && item.consoles[0].crew != null && item.consoles[0].crew.faction != CONFIG.deadShipFaction && item.consoles[0].crew.faction == console.crew.faction)
                                        {
                                            this.desiredDestination = item.position;
                                            return;
                                        }
                                    }
                                }
                                else
                                {

                                    desiredDestination = selectNewPatrolDestination(session, ship, console);
                                    owner.team.destination = desiredDestination;

                                }

                            }
                        }
                        else
                        {
                            if (Vector2.Distance(ship.position, desiredDestination) < ship.navRadius * 2.5f)
                            {

                                if ((float)RANDOM.NextDouble() < .1f && console.crew != null)
                                {
                                    foreach (var item in session.allShips.Values)
                                    {
                                        if (item != null && item.crewCount > 0 && item.consoles.ContainsKey(0) && item.consoles[0].crew != null && item.consoles[0].crew.faction != CONFIG.deadShipFaction && item.consoles[0].crew.faction == console.crew.faction)
                                        {
                                            this.desiredDestination = item.position;
                                            return;
                                        }
                                    }
                                }
                                else
                                {
                                    desiredDestination = selectNewPatrolDestination(session, ship, console);
                                }

                            }
                        }




                    } break;
                case ConsoleGoalType.escort:
                    //escort function brain:
                    {
                        // Joins the focus ship with a jitter of ±500 units per axis and an offset
                        // of 2 to 6 nav radii.
                        this.state = ConsoleState.escorting;
                        if (owner.team != null)
                        {
                            if (session.allShips.ContainsKey(owner.team.focus))
                            {
                                desiredDestination = session.allShips[owner.team.focus].position;
                                desiredDestination.X += (float)(RANDOM.Next(1000) - 500);
                                desiredDestination.Y += (float)(RANDOM.Next(1000) - 500);
                                desiredTargetOffset = RANDOM.getCirclePoint2(ship.navRadius * 4 * ((float)RANDOM.NextDouble() + 0.5f));
                            }
                            else
                            {
                                this.goalType = ConsoleGoalType.patrol;
                                this.state = ConsoleState.idle;
                            }
                        }
                        else
                        {
                            this.goalType = ConsoleGoalType.kill_enemies;
                            this.state = ConsoleState.idle;
                        }
                    } break;
                case ConsoleGoalType.phase_to:
                default: break;
            }
        }

        private Vector2 selectNewPatrolDestination(BattleSession session, Ship ship, Console console)
        {
            // Without session, ship or console the result is the origin.
            if (session == null || ship == null || console == null)
            {
                return Vector2.Zero;
            }
            Vector2 destination = Vector2.Zero;
            // Near the edge, beyond 85% of half the session size on either axis, a random point
            // within the central 90% is chosen.
            if (Math.Max(Math.Abs(ship.position.X), Math.Abs(ship.position.Y)) > (BattleSession.sessionSize / 2f) * .85f)
            {
                destination.X = RANDOM.Next((int)BattleSession.sessionSize) - BattleSession.sessionSize / 2;
                destination.Y = RANDOM.Next((int)BattleSession.sessionSize) - BattleSession.sessionSize / 2;
                destination *= .9f;
                return destination;
            }

            // Otherwise the ship goes forward within ±45 degrees, at least 1000 units and up to a
            // quarter of the session size. The point is clamped to the session area and pulled 10%
            // inward if it lands near the edge.
            float randomAngle = (float)RANDOM.NextDouble() * MathHelper.PiOver2 - MathHelper.PiOver4;
            destination = SCREEN_MANAGER.AngleToVector(ship.rotationAngle + randomAngle);
            destination *= Math.Max(1000, (float)RANDOM.NextDouble() * (BattleSession.sessionSize / 4));
            destination += ship.position;
            destination=UTILITIES.ClampPositionToRectangle(destination, ref BattleSession.sessionArea);
            if (Math.Max(Math.Abs(destination.X), Math.Abs(destination.Y)) > (BattleSession.sessionSize / 2f) * .85f)
            {
                destination *= .9f;
            }
            return destination;
        }

        private void pickDockAlignPosOrIdle(BattleSession session, Ship ship)
        {
            // Computes desiredDestination for docking with the team focus, resolved among ships
            // and then stations.
            target = null;
            if (owner.team != null)
            {
                if (session.allShips.ContainsKey(owner.team.focus))
                {
                    target = session.allShips[owner.team.focus];
                }
                else
                {
                    foreach (Station station in session.stations)
                    {
                        if (station.id == owner.team.focus)
                        {
                            target = station;
                        }
                    }
                }
                if (target != null)
                {
                    DockSpot targetDock = null;
                    DockSpot sourceDock = null;
                    if (target.docking != null && target.docking.Count > 0)
                    {
                        foreach (DockSpot d in target.docking)
                        {
                            if (d != null && d.visible && d.active && d.docked == null)
                            {
                                targetDock = d;
                                break;
                            }
                        }
                    }
                    if (ship.docking != null && ship.docking.Count > 0)
                    {
                        foreach (DockSpot d in ship.docking)
                        {
                            if (d != null && d.visible && d.docked == null)
                            {
                                sourceDock = d;
                                break;
                            }
                        }
                    }
                    if (targetDock != null && sourceDock != null)
                    {
                        float targVel = target.velocity.Length();
                        // A moving or rotating target: just head for its centre.
                        if (target.rotationVelocity != 0 || targVel > .1f)
                        {
                            desiredDestination = target.position;
                            return;
                        }
                        // A still target: one unit out from the target spot along its facing,
                        // minus this ship's spot offset from its art origin rotated to the docking
                        // angle, so the two spots meet.
                        desiredDestination = targetDock.position - SCREEN_MANAGER.AngleToVector(targetDock.rotationOffset + target.rotationAngle);
                        Matrix m = Matrix.CreateRotationZ(target.rotationAngle + targetDock.rotationOffset + MathHelper.Pi - sourceDock.rotationOffset);
                        desiredDestination -= Vector2.Transform(sourceDock.offset - ship.artOrigin, m);
                        return;
                    }
                    else
                    {
                        // No free pair: jitter the destination by up to 1000 per axis if it sits
                        // on the target centre.
                        if (desiredDestination == target.position)
                        {
                            desiredDestination.X += (float)(RANDOM.Next(2000) - 1000);
                            desiredDestination.Y += (float)(RANDOM.Next(2000) - 1000);
                        }
                        return;
                    }
                }
            }
            else
            {
                // Without a team there is nothing to dock with.
                target = null;
                this.state = ConsoleState.idle;
            }

        }

        private void SetAim(Console console, Vector2 aim)
        {
            // Skips exactly one aim after ActiveTargedSystem has set the console's aim.
            if (suppressReAim)
            {
                suppressReAim = false;
                return;
            }
            console.setAim(aim);
        }

        private bool avoidStuff(BattleSession session, Ship ship, Console console)
        {
            // Marches toward desiredDestination in 32-unit steps, over the nearer of the
            // destination and six seconds of travel.
            bool result = false;
            Vector2 step = Vector2.Normalize(desiredDestination - ship.position) * 32;
            Vector2 focus = ship.position;
            float borderDist = ship.velocity.Length() * 6;
            float dist = Math.Min(Vector2.Distance(ship.position, desiredDestination), borderDist);
            while (dist > 32)
            {
                focus += step;
                dist -= 32;
                foreach (SpaceTerrain item in session.terrain.GetItems(new Point((int)focus.X, (int)focus.Y)))
                {
                    // The first terrain piece in proximity is approached in quarter steps to the
                    // closest point. The destination is then moved out from it by 1.5 times the
                    // remaining penetration, and attacking switches to avoid_terrain.
                    if (item.testProximity(focus,session))
                    {
                        step /= 4;
                        float nearestDist = Vector2.Distance(focus, item.position);
                        bool nearing = true;
                        while (nearing)
                        {
                            focus += step;
                            float newDist = Vector2.Distance(focus, item.position);
                            if (newDist < nearestDist)
                            {
                                nearestDist = newDist;
                            }
                            else
                            {
                                nearing = false;
                            }
                        }
                        result = true;
                        desiredDestination = focus + Vector2.Normalize(focus - item.position) * (item.radius - nearestDist) * 1.5f;
                        if (this.state == ConsoleState.attacking)
                        {
                            this.currentCombatPlan = ConsoleCombatPlan.avoid_terrain;
                        }
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// pick if we should be attacking this ship up close
        /// </summary>
        /// <param name="source"></param>
        /// <param name="console"></param>
        /// <param name="navConsole"></param>
        /// <returns></returns>
        private bool assesShip(Ship source, Console console, bool navConsole)
        {
            // Rereads the console's weapons and systems. Flak is cleared, beam use is decided from
            // fire modes and emitters, and the drone and fighter slot lists are rebuilt.
            // navConsole selects pilot or gunner rules.
            bool armmentChange = false;
            hasFlak = false;
            this.hasBeam = console.fireModes.Count > 0 && source.emitters != null && source.emitters.Length > 0;
            if (hasBeam)
            {
                beamRange = BeamParticleRev3.estimateRange(console.fireModes);
            }
            offensiveDroneSlots.Clear();
            repairDroneSlots.Clear();
            offensiveFighterSlots.Clear();
            if (console.systems != null)
            {
                for (int i = 0; i < console.systems.Length; i++)
                {
                    SystemSpell slot = console.systems[i];
                    if (slot != null)
                    {
                        if (slot.typeFlag == SpellTypeFlag.attack_drone)
                        {
                            this.offensiveDroneSlots.Add(i);
                        }
                        if (slot.typeFlag == SpellTypeFlag.repair_drone)
                        {
                            this.repairDroneSlots.Add(i);
                        }
                        if (slot.typeFlag == SpellTypeFlag.attack_fighter)
                        {
                            this.offensiveFighterSlots.Add(i);
                        }
                    }
                }
            }
            if (navConsole)
            {
                bool localArmed = false;
                averageTurretFacing = 0;
                averageArcSize = 0;
                avgBulletSpeed = 0;
                float realMaxRange = 0;
                float realMinRange = 0;
                int turretCount = 0;

                #region turret checks
                //no turret array
                if (console.turrets == null || console.turrets.Length == 0)
                {
                    hasGuns = false;
                    localArmed = true;
                    maxShotRange = 850 + RANDOM.Next(300);
                    minShotRange = maxShotRange - 100;
                }
                //checking for full turrets
                if (!localArmed)
                {
                    // Any visible turret on the ship or console makes it armed.
                    if (source.turrets != null)
                    {
                        foreach (Turret item in source.turrets)
                        {
                            if (item != null)
                            {
                                if (item.visible)
                                {
                                    localArmed = true;
                                }
                            }
                        }
                    }
                }

                //getting parameters from turrets, this doesn't really reliably work for missiles because the data is discarded probably.
                if (console.turrets != null)
                {
                    foreach (Turret item in console.turrets)
                    {
                        if (item != null)
                        {
                            if (item.visible)
                            {
                                localArmed = true;
                            }
                            turretCount++;
                            averageTurretFacing += item.direction;
                            averageArcSize += item.arc;
                            if (item.isBeam)
                            {
                                BulletBeam kb = BULLETBAG.makeBulletBeam(item.type);
                                if (kb.range > realMaxRange)
                                {
                                    realMaxRange = kb.range;
                                }
                                if (realMinRange == 0 || (kb.range < realMinRange))
                                {
                                    realMinRange = realMaxRange;
                                }
                            }
                            else
                            {
                                avgBulletSpeed += item.bulletSpeed;
                                if (item.range > realMaxRange)
                                {
                                    realMaxRange = item.range;
                                }
                                if (realMinRange == 0 || realMinRange > item.range)
                                {
                                    realMinRange = realMaxRange;
                                }
                            }
                        }
                    }
                }
                // Averages over the counted turrets; maxShotRange grows to the ship's beam range
                // if that is longer.
                if (turretCount > 0)
                {
                    avgBulletSpeed /= turretCount;
                    averageTurretFacing /= turretCount;
                    averageArcSize /= turretCount;
                    maxShotRange = realMaxRange;
                    minShotRange = realMinRange;
                    if (source.shipMetric.hasBeams)
                    {
                        if (source.shipMetric.MaxBeamRange > maxShotRange)
                        {
                            maxShotRange = source.shipMetric.MaxBeamRange;
                        }
                    }
                }
                #endregion

                #region launcher check
                if (console.launchers != null)
                {
                    // 16 seconds shared across the launchers, e.g. 4 launchers give 4 s; an empty
                    // array keeps the 16 s period.
                    this.missileFreq = 16f / Math.Max(1, console.launchers.Length);
                    // Any launcher with a loaded tube also counts as armed.
                    foreach (LaunchPoint item in console.launchers)
                    {
                        if (item != null && item.tube.Count > 0)
                        {
                            localArmed = true;
                            break;
                        }
                    }

                }
                #endregion

                #region copying and noting haveibeendisarmedchange
                // A change in strafe acceleration or armed state is reported to the caller.
                myMass = source.checkMass();
                float tmpManeuver = source.straffAccel;
                if (tmpManeuver != this.maneuverability || this.armed != localArmed)
                {
                    armmentChange = true;
                }
                this.armed = localArmed;
                this.maneuverability = tmpManeuver;
                #endregion

                // Same mass-change reassessment as navUpdate.
                ulong hpOnCheck = source.checkMassFast();
                if (Math.Abs((long)(hpOnCheck - lastCheckOnHP)) >= ConsoleThought.recalcEngagementOnHPdiff)
                {
                    ReassesEngagement(source, console);
                    lastCheckOnHP = hpOnCheck;
                }
            }
            else
            {
                // Gunner consoles always count as armed; visible flak turrets set hasFlak.
                this.armed = true;
                averageTurretFacing = 0;
                averageArcSize = 0;
                avgBulletSpeed = 0;
                float realMaxRange = 0;
                float realMinRange = 0;
                int turretCount = 0;
                //no turret array
                if (console.turrets == null || console.turrets.Length == 0)
                {
                    hasGuns = false;
                    this.armed = true;
                    maxShotRange = 850 + RANDOM.Next(300);
                    minShotRange = maxShotRange - 100;
                }


                if (console.turrets != null)
                {
                    foreach (Turret item in console.turrets)
                    {
                        if (item != null)
                        {
                            if (item.visible)
                            {
                                this.armed = true;
                                if(TURRET_BAG.isFlak.Contains(item.type))
                                {
                                    this.hasFlak = true;
                                }
                            }
                            turretCount++;
                            averageTurretFacing += item.direction;
                            averageArcSize += item.arc;
                            if (item.isBeam)
                            {
                                BulletBeam kb = BULLETBAG.makeBulletBeam(item.type);
                                if (kb.range > realMaxRange)
                                {
                                    realMaxRange = kb.range;
                                }
                                if (realMinRange == 0 || (kb.range < realMinRange))
                                {
                                    realMinRange = realMaxRange;
                                }
                            }
                            else
                            {
                                avgBulletSpeed += item.bulletSpeed;
                                if (item.range > realMaxRange)
                                {
                                    realMaxRange = item.range;
                                }
                                if (realMinRange == 0 || realMinRange > item.range)
                                {
                                    realMinRange = realMaxRange;
                                }
                            }
                        }
                    }

                    if (turretCount > 0)
                    {
                        avgBulletSpeed /= turretCount;
                        averageTurretFacing /= turretCount;
                        averageArcSize /= turretCount;
                        maxShotRange = realMaxRange;
                        minShotRange = realMinRange;
                    }
                }
                if (console.launchers != null)
                {
                    // Missile period is shared among launchers as in the pilot branch.
                    this.missileFreq = 16f / Math.Max(1, console.launchers.Length);
                    foreach (LaunchPoint item in console.launchers)
                    {
                        if (item != null && item.tube.Count > 0)
                        {
                            this.armed = true;
                            break;
                        }
                    }
                }
            }
            // Returns true only when the pilot branch saw a change.
            assessed = true;
            return armmentChange;
        }
        /// <summary>
        /// pick up if this ship should brawl or go for broke on attack range
        /// </summary>
        /// <param name="ship"></param>
        /// <param name="console"></param>
        private void ReassesEngagement(Ship ship, Console console)
        {

            // Sets brawling, range preference, preferred arc and ship type flags from ShipMetric.
            wantsToBrawl = owner.aggressivity > 0.8f;
            rangePreference = ship.navRadius * 2.5f;
            this.targetOrientationPreferenceID = 3;
            isBeamShip = false;
            isCargoShip = false;
            isMissileBoat = false;
            ShipMetric metric = ship.shipMetric;
            bool areGuns = false;

            //should AI brawl or snipe?
            if (metric.hasBeams || metric.turrets!= null)
            {
                if (!metric.hasBeams && metric.turrets != null)
                {
                    //pick firearm, then adjust
                    float turretPriority = 1;
                    float highestEPS = 0;
                    int bestTurretArc = 3;
                    for (int i = metric.turrets.Length - 1; i >= 0; i--)
                    {
                        // turretPriority is a tiny tie-break toward arc 3: 1 - |3 - i|/4 × 0.01,
                        // so arc 1 gets 0.995. Arcs are scanned from last to first and only
                        // strictly higher scores replace the best.
                        turretPriority = 1 - (Math.Abs(3 - i)) / 4f *.01f;
                        if (wantsToBrawl)
                        {
                            if (metric.turrets[i].FireAll_EPS*turretPriority > highestEPS)
                            {
                                bestTurretArc = i;
                                highestEPS = metric.turrets[i].FireAll_EPS * turretPriority;
                            }
                        }
                        else
                        {
                            if (metric.turrets[i].Optimal_EPS * turretPriority > highestEPS)
                            {
                                bestTurretArc = i;
                                highestEPS = metric.turrets[i].Optimal_EPS * turretPriority;
                            }
                        }
                    }
                    // Range preference is that arc's fire-all range when brawling, else its
                    // optimal range.
                    if (wantsToBrawl)
                    {
                        this.rangePreference = metric.turrets[bestTurretArc].FireAll_Range;
                    }
                    else
                    {
                        this.rangePreference = metric.turrets[bestTurretArc].Optimal_Range;
                    }
                    this.targetOrientationPreferenceID = bestTurretArc;
                    areGuns = true;
                }
                else if (metric.hasBeams && metric.turrets == null)
                {
                    // Beam-only ships use 500, or the strongest beam's maximum range when it has
                    // firing time.
                    this.rangePreference = 500;
                    if (metric.CurrentStrongestBeamConsole != null && metric.ConsoleMetrics[metric.CurrentStrongestBeamConsole].beams[metric.CurrentStrongestBeamArc].CurrentFiringTime > 0)
                    {
                        this.rangePreference = metric.ConsoleMetrics[metric.CurrentStrongestBeamConsole].beams[metric.CurrentStrongestBeamArc].MaxRange;
                        this.targetOrientationPreferenceID = metric.CurrentStrongestBeamArc;
                    }
                    isBeamShip = true;
                }
                else //both
                {
                    //pick firearm, then adjust
                    //not viable to use the higest ranged gun unless it has the highest output
                    float turretPriority = 1;
                    float highestEPS = 0;
                    int bestTurretArc = 3;
                    // Guns and beams: the best gun arc is chosen as above. The beam takes over
                    // when its cost per second meets or beats the gun's score, and a brawling beam
                    // ship closes to that arc's fire-all gun range if shorter.
                    bool hasBeamConsole = metric.CurrentStrongestBeamConsole != null && metric.ConsoleMetrics.ContainsKey(metric.CurrentStrongestBeamConsole);
                    float beamCost = hasBeamConsole ? metric.ConsoleMetrics[metric.CurrentStrongestBeamConsole].BeamCost : 0;
                    int beamPriorityArc = metric.CurrentStrongestBeamArc;
                    float beamAdjust=1;

                    for (int i = metric.turrets.Length - 1; i >= 0; i--)
                    {
                        turretPriority = 1 - (Math.Abs(3 - i)) / 4f * .01f;

                        if (wantsToBrawl)
                        {
                            if (metric.turrets[i].FireAll_EPS * turretPriority > highestEPS)
                            {
                                bestTurretArc = i;
                                highestEPS = metric.turrets[i].FireAll_EPS * turretPriority;

                            }
                        }
                        else
                        {
                            if (metric.turrets[i].Optimal_EPS * turretPriority > highestEPS)
                            {
                                bestTurretArc = i;
                                highestEPS = metric.turrets[i].Optimal_EPS * turretPriority;

                            }
                        }
                    }
                    if (wantsToBrawl)
                    {
                        this.rangePreference = metric.turrets[bestTurretArc].FireAll_Range;
                    }
                    else
                    {
                        this.rangePreference = metric.turrets[bestTurretArc].Optimal_Range;
                    }
                    this.targetOrientationPreferenceID = bestTurretArc;

                    if (hasBeamConsole && beamCost >= highestEPS)
                    {
                        isBeamShip = true;
                        this.targetOrientationPreferenceID = beamPriorityArc;
                        this.rangePreference = metric.ConsoleMetrics[metric.CurrentStrongestBeamConsole].beams[metric.CurrentStrongestBeamArc].MaxRange;
                        if (wantsToBrawl) 
                        {
                            if (metric.turrets[metric.CurrentStrongestBeamArc].WeaponCount>0)
                            {
                                if (metric.turrets[metric.CurrentStrongestBeamArc].FireAll_Range < rangePreference)
                                {
                                    this.rangePreference = metric.turrets[metric.CurrentStrongestBeamArc].FireAll_Range;
                                }
                            }
                            else
                            {
                                this.rangePreference = metric.ConsoleMetrics[metric.CurrentStrongestBeamConsole].beams[metric.CurrentStrongestBeamArc].MaxRange;
                            }
                        }
                    }
                }
            }
            //cargo tile count = floaters
            //tile count = mass (except floaters)
            float capRatio = 0;
            if (ship.cosm != null)
            {
                capRatio = ((float)ship.cosm.cargoTileCount) / ((float)metric.MaxMass);
            }

            // A ship with both missile factories and launchers is a missile boat, which
            // chooseAttackPlan sends to keep_away.
            if (metric.MaxMissileFactoryCount > 0 && metric.MaxMissileLauncherCount > 0)
            {
                isMissileBoat = true;
            }
            // A non-finite range falls back to 4 nav radii for brawlers, 7 otherwise.
            if (Single.IsInfinity(rangePreference) || Single.IsNaN(rangePreference))
            {
                if (wantsToBrawl)
                {
                    rangePreference = ship.navRadius * 4;
                }
                else
                {
                    rangePreference = ship.navRadius * 7;
                }
            }
            //large vessels are engineered for combat in larger distances so it's less appropraite to use them as desired ranges
            //this is to use their destruction power effectively but keep their vulnerability low.
            if (metric.MaxMass > 10000)
            {
                // Ships over 10000 mass keep preferred range at or below 1500.
                rangePreference = Math.Min(rangePreference, 1500);
            }
            if (metric.MaxMass > 25000)
            {
                rangePreference = Math.Min(rangePreference, 2500);
            }
            // The preferred arc becomes a rotation by minus its angle, used to present that arc to
            // the target.
            float angle = Console.getAngleFromArcIndex(targetOrientationPreferenceID);
            this.preferredOrientationMatrix = Matrix.CreateRotationZ(-angle);
        }

        /// <summary>
        /// Find the closest ship, enemy or not, that the user considers an enemy
        /// </summary>
        /// <param name="session"></param>
        /// <param name="source"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        private Ship closestEnemy(BattleSession session, Ship source, Crew user)
        {
            Ship result = null;
            float dist = -1;
            foreach (Ship ship in session.allShips.Values)
            {
                
                // Nearest detectable enemy on the same grid: threat factions with a team, any
                // other faction without. The player's own ship is skipped for the player's team.
                if (ship != source && ship.faction!= CONFIG.deadShipFaction && (ship.grid == source.grid))
                {
                    if (user.team != null && user.team.threats != null)
                    {
                        if (user.team.threats.Contains(ship.faction))
                        {
                            if (user.team != PLAYER.currentTeam || ship != PLAYER.currentShip)
                            {
                                float d = Vector2.Distance(source.position, ship.position);
                                if (source.canDetect(ship,d))
                                {
                                    if (dist == -1 || d < dist)
                                    {
                                        dist = d;
                                        result = ship;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //of you don't have teams, just go in aggro
                        if (ship.faction != user.faction)
                        {
                            float d = Vector2.Distance(source.position, ship.position);
                            if (source.canDetect(ship,d))
                            {
                                if (dist == -1 || d < dist)
                                {
                                    dist = d;
                                    result = ship;
                                }
                            }
                        }
                    }
                }
            }

            //aggro share
            if (result == null)
            {
                // No enemy: borrow the target of console 0 on the first same-faction ship on this
                // grid whose target is exactly a Ship (the type check excludes subclasses), with
                // acknowledgement chatter.
                foreach (Ship ship in session.allShips.Values)
                {
                    Console con;
                    if ((ship.faction == user.faction) && ship != source && (ship.grid == source.grid))
                    {
                        if (ship.consoles.TryGetValue(0, out con))
                        {
                            if (con.target != null)
                            {
                                if (con.target.GetType() == typeof(Ship))
                                {
                                    result = con.target as Ship;
                                    //share aggro
                                    if (con != PLAYER.currentConsole)
                                    {
                                        ship.AddChatMessage(AiChatter.GetTargetShareMessage());
                                    }
                                    source.AddChatMessage(AiChatter.GetPositiveAcknowledgement());
                                    break;
                                }
                            }
                        }


                    }
                }
            }
            return result;
        }

        private Ship randomEnemyInQuadRange(BattleSession session, Ship source, Crew user)
        {
            // Random detectable enemy on this grid within ten times maxShotRange; null if none.
            Ship result = null;
            List<Ship> dats = new List<Ship>();
            foreach (Ship ship in session.allShips.Values)
            {
                if (ship != source && ship.faction!=CONFIG.deadShipFaction && (ship.grid == source.grid))
                {
                    if (user.team != null && user.team.threats != null)
                    {
                        if (user.team.threats.Contains(ship.faction))
                        {
                            if (user.team != PLAYER.currentTeam || ship != PLAYER.currentShip)
                            {
                                float d = Vector2.Distance(source.position, ship.position);
                                if (d < this.maxShotRange * 10 && source.canDetect(ship))
                                {
                                    dats.Add(ship);
                                }
                            }
                        }
                    }
                    else
                    {
                        //of you don't have teams, just go in aggro
                        if (ship.faction != user.faction)
                        {
                            float d = Vector2.Distance(source.position, ship.position);
                            if (d < this.maxShotRange*10 && source.canDetect(ship,d))
                            {
                                dats.Add(ship);
                            }
                        }
                    }
                }
            }
            if (dats.Count > 0)
            {
                result = dats[RANDOM.Next(dats.Count)];
                return result;
            }
            return result;
        }

        private Ship randomEnemyInRange(BattleSession session, Ship source, Crew user)
        {
            Ship result = null;
            List<Ship> dats = new List<Ship>();
            float range = maxShotRange;

            if (offensiveDroneSlots.Count > 0 && !this.dronesOut)
            {
                //this is to ensure that the drones areout ebfore the enemis are engaged. has no effect if you;re fighting something that's in drone range.
                range += 3000;
            }

            // Random detectable enemy on this grid within maxShotRange; null if none.
            foreach (Ship ship in session.allShips.Values)
            {
                if (ship != source && ship.faction != CONFIG.deadShipFaction && (ship.grid == source.grid))
                {
                    if (user.team != null && user.team.threats != null)
                    {
                        if (user.team.threats.Contains(ship.faction))
                        {
                            if (user.team != PLAYER.currentTeam || ship != PLAYER.currentShip)
                            {
                                float d = Vector2.Distance(source.position, ship.position);
                                if (d < this.maxShotRange && source.canDetect(ship,d))
                                {
                                    dats.Add(ship);
                                }
                            }
                        }
                    }
                    else
                    {
                        //of you don't have teams, just go in aggro
                        if (ship.faction != user.faction)
                        {
                            float d = Vector2.Distance(source.position, ship.position);
                            if (d < this.maxShotRange && source.canDetect(ship,d))
                            {
                                dats.Add(ship);
                            }
                        }
                    }
                }
            }
            if (dats.Count > 0)
            {
                result = dats[RANDOM.Next(dats.Count)];
                return result;
            }
            return result;
        }

        private Ship scanForBadguy(BattleSession session, Ship source, Crew user)
        {
            // First detectable enemy in dictionary order, not the nearest, on any grid; falls back
            // to shared aggro.
            Ship result = null;
            foreach (Ship ship in session.allShips.Values)
            {
                if (ship != source && ship.faction != CONFIG.deadShipFaction && source.canDetect(ship))
                {

                    if (user.team != null && user.team.threats != null)
                    {
                        if (user.team.threats.Contains(ship.faction))
                        {
                            if (user.team != PLAYER.currentTeam || ship != PLAYER.currentShip)
                            {
                                return ship;
                            }
                            else
                            {
                                if (ship == PLAYER.currentShip && user.team != PLAYER.currentTeam)
                                {
                                    return ship;
                                }
                            }
                        }
                    }
                    else
                    {
                        //of you don't have teams, just go in aggro
                        if (ship != source && ship.faction != user.faction)
                        {
                            return ship;
                        }
                    }
                }
            }
            if (result == null)
            {
                foreach (Ship ship in session.allShips.Values)
                {
                    Console con;
                    if (ship.faction == user.faction && (ship != source) && (ship.grid == source.grid))
                    {
                        if (ship.consoles.TryGetValue(0, out con))
                        {
                            if (con.target != null)
                            {
                                if (con.target.GetType() == typeof(Ship))
                                {
                                    result = con.target as Ship;
                                    //share aggro
                                    if (con != PLAYER.currentConsole)
                                    {
                                        ship.AddChatMessage(AiChatter.GetTargetShareMessage());
                                    }
                                    source.AddChatMessage(AiChatter.GetPositiveAcknowledgement());
                                    break;
                                }
                            }
                        }

                    }
                }
            }
            return result;
        }

        private Ship scanForBadguy(BattleSession session, Ship source, Crew user, float range)
        {
            // First enemy on this grid within range; the no-team branch skips the detection test.
            foreach (Ship ship in session.allShips.Values)
            {
                if (ship != source && ship.faction != CONFIG.deadShipFaction && (ship.grid == source.grid))
                {

                    if (user.team != null && user.team.threats != null)
                    {
                        if (user.team.threats.Contains(ship.faction))
                        {
                            if (user.team != PLAYER.currentTeam || ship != PLAYER.currentShip)
                            {
                                float d = Vector2.Distance(source.position, ship.position);
                                if (d < range && source.canDetect(ship,d))
                                {
                                    return ship;
                                }
                            }
                            else
                            {
                                if (ship == PLAYER.currentShip && user.team != PLAYER.currentTeam)
                                {
                                    float d = Vector2.Distance(source.position, ship.position);
                                    if (d < range && source.canDetect(ship, d))
                                    {
                                        return ship;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //of you don't have teams, just go in aggro
                        if (ship != source && ship.faction != user.faction)
                        {
                            float d = Vector2.Distance(source.position, ship.position);
                            if (d < range)
                            {
                                return ship;
                            }
                        }
                    }
                }
            }
            // Fallback: a target shared by a same-faction console 0 on this grid.
            foreach (Ship ship in session.allShips.Values)
            {
                Console con;
                if (ship.faction == user.faction && (ship != source) && ship.grid == source.grid)
                {
                    if (ship.consoles.TryGetValue(0, out con))
                    {
                        if (con.target != null)
                        {
                            if (con.target.GetType() == typeof(Ship))
                            {
                                //share aggro
                                if (con != PLAYER.currentConsole)
                                {
                                    ship.AddChatMessage(AiChatter.GetTargetShareMessage());
                                }
                                source.AddChatMessage(AiChatter.GetPositiveAcknowledgement());
                                return (Ship)con.target;
                            }
                        }
                    }
                }
            }
            return null;
        }

        public void SetGunnerIdle()
        {
            // Clears state, target and aiming so the next gunUpdate picks afresh.
            this.state = ConsoleState.idle;
            this.target = null;
            this.aimingBehavior = null;
            aimTarget = null;
        }

        /// <summary>
        /// Predict a very generic posisiton for where an entities will be in the near future.
        /// </summary>
        /// <param name="shotSpeed">the speed of the shot/attack in question (it'll hit real real soon if this is INF)</param>
        /// <param name="position">the position of the ship taking the shot</param>
        /// <param name="threat">the targeted entity</param>
        /// <returns>the future position of en entity</returns>
        public static Vector2 firstOrderIntercept(float shotSpeed, Vector2 position,Actor threat)
        {
            // Position-only variant: the shooter is treated as still, so only the threat's own
            // velocity is used.
            Vector2 targetRelativePosition = threat.position - position;
            float t = firstOrderInterceptTime(shotSpeed, targetRelativePosition, threat.velocity);
            
            return threat.position + t * threat.velocity;
        }

        public static Vector2 firstOrderIntercept(float shotSpeed, Actor ship,Actor threat)
        {
            // Shooter-aware variant using relative velocity; the point adds relative motion to the
            // threat's position.
            Vector2 targetRelativePosition = threat.position - ship.position;
            Vector2 targetRelativeVelocity = threat.velocity - ship.velocity;
            float t = firstOrderInterceptTime(shotSpeed, targetRelativePosition, targetRelativeVelocity);
            
            return threat.position + t * targetRelativeVelocity;
        }

        /// <summary>
        /// Predict when your shot will hit a target
        /// </summary>
        /// <param name="shotSpeed"></param>
        /// <param name="targetRelativePosition"></param>
        /// <param name="targetRelativeVelocity"></param>
        /// <returns></returns>
        public static float firstOrderInterceptTime(float shotSpeed, Vector2 targetRelativePosition, Vector2 targetRelativeVelocity)
        {
            // Solves |P + Vt| = st, that is (V·V - s²)t² + 2(V·P)t + P·P = 0, for the earliest
            // positive t. A nearly stationary relative target or infinite shot speed returns 0.
            float velocitySquared = targetRelativeVelocity.LengthSquared();
            if (velocitySquared < .001f)
            {
                return 0;
            }
            if (shotSpeed == float.PositiveInfinity)
            {
                return 0f;
            }
            float a = velocitySquared - shotSpeed * shotSpeed;

            //handle similar velocities
            if (Math.Abs(a) < .001f)
            {
                // Equal speeds make it linear: t = -P·P / (2 V·P), floored at 0.
                return Math.Max(-targetRelativePosition.LengthSquared() / (2f * Vector2.Dot(targetRelativeVelocity, targetRelativePosition)), 0);
            }
            float b = 2f * Vector2.Dot(targetRelativeVelocity, targetRelativePosition);
            float c = targetRelativePosition.LengthSquared();
            float determinant = b * b - 4f * a * c;
            

            // Example: P = (300, 0), V = (0, 40), s = 50 give a = -900, b = 0, c = 90000 and a
            // determinant root of 18000. The roots are -10 and 10, so t = 10; the target is then
            // at (300, 400), 500 units away, which the shot covers in 10 s.
            if (determinant > 0f)
            { //determinant > 0; two intercept paths (most common)
                float t1 = 2f * a;
                float sqrt = (float)Math.Sqrt(determinant);
                float float1 = (-b + sqrt) / t1;
                float float2 = (-b - sqrt) / t1;
                if (float1 > 0)
                {
                    if (float2 > 0)
                    {
                        return Math.Min(float1, float2);
                    }
                    return float1;
                }
                else
                {
                    return Math.Max(float2, 0);
                } //return 0, i.e. shoot now, if float is solution is negative (past) or complex.
            }
            else if (determinant < 0)
            {//determinant < 0; no intercept path
                // No real root means the shot cannot catch it, so the time is 0 and the current
                // position is aimed at.
                return 0;
            }
            else
            {//determinant = 0; one intercept path, pretty much never happens
                return Math.Max(-b / (2f * a), 0);
            }
        }
    }
}
