/*
 * Steers a missile as a fighter or support drone. The constructor picks guns, trail colours, top
 * speed and whether a graviton web is carried from the MissileType, fire binds the controller to
 * its missile, and the Set*Order methods choose the order that fiddleWith reads each frame.
 * fiddleWith works out a destination for that order and lets flyToSpot turn and accelerate the
 * controller's own position, blended with nearby swarm members by AlignFlock unless flocking is
 * suppressed. On arrival it switches attack and guard orders to orbit orders, calls TryFire, then
 * copies position, rotation and velocity onto the missile and lays trail particles. The missile's
 * pose is overwritten from the controller's own fields, so fire must run before fiddleWith, and
 * every swarm member must have been fired too.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class FighterMissileController : DroneControlAnim
    {
        DroneControlAnim.FighterOrder order, prevOrder;
        /// <summary>
        /// finalAimSpot holds the last lead point computed by CreateBullet or aimAtSpot.
        /// </summary>
        private Vector2 position, origin, internalSpotAddition, finalAimSpot;
        private Vector2 relativeMoveSpot, relativeMoveSpot2, direction;
        /// <summary>
        /// flyToSpot sets this to 60 before each use, so steering changes speed by at most 60 units
        /// per second whatever this initializer says.
        /// </summary>
        public float maxAcceleration = 0.9f;
        private float rotation, shotTimer;
        /// <summary>
        /// Starts at 3.8 in the constructor and is eased toward the missile's top speed by
        /// flyToSpot.
        /// </summary>
        public float currentSpeed;
        /// <summary>
        /// The position from the previous frame, used only to give the trail its heading.
        /// </summary>
        private Vector2 previousPosition;
        float trailWidth;
        Color attackOrderColor = new Color(255, 10, 10, 255);
        Color passiveOrderColor = new Color(155, 182, 185, 255);
        private Color trailStarCol, trailEndCol;
        /// <summary>
        /// Shared with the other drones of the group. Null entries and this instance are skipped by
        /// AlignFlock, and every other entry must already have its missile set, because its
        /// velocity is read.
        /// </summary>
        public FighterMissileController[] swarm;
        /// <summary>
        /// A buffer that AlignFlock clears and refills on each call.
        /// </summary>
        private List<FighterMissileController.SwarmMember> swarmInRange;
        /// <summary>
        /// The missile the main gun shoots at. The order setters clear it, and TryFire drops it
        /// once its hp or fuel reaches zero.
        /// </summary>
        public Missile targetMissile;
        /// <summary>
        /// flyToSpot overwrites this with 3 radians per second before clamping the turn.
        /// </summary>
        float maxRotation = 1.26f;
        private float mainFireRate;
        private float secondaryFireRate;
        private float secondaryWeaponCooldown;
        /// <summary>
        /// The last particle IDs of the two trail lines; -1 means the next particle starts a new
        /// chain instead of linking to a previous one.
        /// </summary>
        private int prevIDA = -1;
        private int prevIDB = -1;

        public TurretType shotType = TurretType.d_b_antimatter;
        public float shotRate = 0.8f;
        public uint muzzleFlash = 4;
        public int trailType;
        /// <summary>
        /// Guns only fire at targets closer than twice this value, so a fighter with 400 reaches
        /// 800 units.
        /// </summary>
        public float attackRange = 200;
        public float retargetTimer = 1.5f;
        public float finishingTimer = 0f;
        /// <summary>
        /// Recall ends when the drone is within this distance of home; the test compares against 40
        /// squared, which is 1600.
        /// </summary>
        const float dockRange = 40;
        public Ship target;
        public Ship guardTarget;
        /// <summary>
        /// The radius of the circle flown around the target. An area order uses half the guard
        /// radius it is given.
        /// </summary>
        float orbitDistance;
        Vector2 arenaCenter;
        float attackAngle;
        /// <summary>
        /// While true, the next frame picks a fresh side of the orbit circle. It is set by every
        /// order and again every 2.5 seconds by fiddleWith.
        /// </summary>
        bool refreshCandidate;
        /// <summary>
        /// The side of the circle, +1 or -1, chosen when a candidate is refreshed and reused on
        /// later frames until the next refresh.
        /// </summary>
        float normalDor;
        float refreshCanTimer;
        /// <summary>
        /// Seconds between main gun shots, the inverse of the fire rate.
        /// </summary>
        float mainWeaponCooldown;
        private bool hasGravWeb;
        private float gravWebRange = 300;
        Color webColor = new Color(75, 150, 185, 50) * 0.15f;
        private TurretType mainWeapon;
        private TurretType secondaryWeapon;
        bool mainIsBeam;
        bool secondaryIsBeam;
        /// <summary>
        /// Beams use 500000 here, so the intercept lead becomes almost nothing and the aim is close
        /// to a straight shot.
        /// </summary>
        float mainWeaponVelocity;
        float secondaryWeaponVelocity;
        private float secondaryShotTimer;
        /// <summary>
        /// The bearing, relative to the target's rotation, at which the secondary gun may fire. It
        /// is set from the attackAngle argument of the order methods.
        /// </summary>
        private float secondaryWeaponAngle;
        /// <summary>
        /// TryFire resets this to 0.1 radians, about 5.7 degrees, on every call.
        /// </summary>
        private float secondaryWeaponTolerance = 0.2f;
        private Missile missile;

        /// <summary>
        /// True while a drone that started inside the orbit circle flies out along its heading, so
        /// that AlignFlock cannot bend that path.
        /// </summary>
        bool suppressFlock = false;
        TrailSystem webParticleSystem;
        GravitonWebEffect debuff;
        /// <summary>
        /// Fades the web in: it grows by twice the elapsed time up to 1, so full strength is
        /// reached after 0.5 s in range.
        /// </summary>
        float visualPhase;
        /// <summary>
        /// The web trail being drawn. Null means a new trail is created the next time the target is
        /// in web range.
        /// </summary>
        TrailItem trailRef;

        /// <summary>
        /// Replaced per MissileType in the constructor and copied into missile.topSpeed by fire.
        /// </summary>
        float topSpeed = 5;
        public FighterMissileController(MissileType type)
        {
            origin = new Vector2(SCREEN_MANAGER.GameArt[48].Width / 2, SCREEN_MANAGER.GameArt[48].Height / 2);
            currentSpeed = 3.8f;
            trailWidth = 20;
            this.simpleRendering = true;
            // Only these two types are configured here; any other type keeps the field
            // initializers, for example topSpeed 5 and no web.
            switch (type)
            {
                case (MissileType.goliath_fighter_t2):
                    {
                        mainWeapon = TurretType.m_b_am_machinegun;
                        secondaryWeapon = TurretType.d_b_antimatter;
                        trailWidth = 20;
                        trailStarCol= new Color(0.9f, 0.45f, 0.2f);
                        trailEndCol = new Color(0.45f, 0.125f, 0.040000003f);
                        mainFireRate = 1.25f;
                        // With rate 1.25 the main gun waits 1 / 1.25 = 0.8 s between shots; the
                        // secondary at 0.25 waits 4 s.
                        mainWeaponCooldown = 1f / mainFireRate;
                        secondaryFireRate = 0.25f;
                        secondaryWeaponCooldown = 1f / secondaryFireRate;
                        attackRange = 400;
                        topSpeed = 380;
                        hasGravWeb = false;
                        break;
                    }
                case (MissileType.goliath_support_t2):
                    {
                        // The support drone carries no guns and instead gets the graviton web,
                        // which TryFire puts on any target within gravWebRange.
                        mainWeapon = TurretType.none;
                        secondaryWeapon = TurretType.none;
                        trailWidth = 20;
                        trailStarCol = new Color(0.9f, 0.45f, 0.2f);
                        trailEndCol = new Color(0.45f, 0.125f, 0.040000003f);
                        topSpeed = 310;
                        hasGravWeb = true;
                        break;
                    }
            }
            swarmInRange = new List<SwarmMember>();
            // A scratch Turret is configured only to read isBeam and bulletSpeed, which
            // CreateBullet later needs for the intercept calculation.
            Turret T = new Turret();
            TURRET_BAG.configTurret(mainWeapon, T);
            mainWeaponVelocity = T.isBeam ? 500000 : T.bulletSpeed;
            mainIsBeam = T.isBeam;
            T = new Turret();
            TURRET_BAG.configTurret(secondaryWeapon, T);
            secondaryWeaponVelocity = T.isBeam ? 500000 : T.bulletSpeed;
            secondaryIsBeam = T.isBeam;

            // The web particle system and the debuff exist only for web carriers, and TryFire
            // touches them only when hasGravWeb is set.
            if (hasGravWeb)
            {
                webParticleSystem = PARTICLE.tSystems[12];
                debuff = new GravitonWebEffect(0.5f);
            }
        }
        /// <summary>
        /// Binds this controller to the missile: it pushes topSpeed onto the missile (which
        /// flyToSpot is later given), takes the missile's starting pose and keeps the missile for
        /// CreateBullet's source faction and AlignFlock's velocity reads.
        /// </summary>
        public override void fire(Missile missile)
        {
            missile.showsGUI = true;
            missile.topSpeed = topSpeed;
            position = missile.position;
            rotation = missile.rotationAngle;
            direction = SCREEN_MANAGER.AngleToVector(missile.rotationAngle);
            this.grid = missile.grid;
            this.visible = true;
            this.missile = missile;
        }
        /// <summary>
        /// Lays two parallel trail lines, each offset 2 units to one side of the path along the
        /// perpendicular of direction. Passing the previous ID links each new particle to the last
        /// one of its line.
        /// </summary>
        public void createTrail(Vector2 pos, Vector2 direction)
        {
            Vector2 prespendicular = new Vector2(direction.Y, -direction.X);

            if (prevIDA == -1)
            {
                prevIDA = PARTICLE.cotrailSystems[2].addParticle(pos + prespendicular * 2, direction, trailWidth, trailStarCol, trailEndCol);
            }
            else
            {
                prevIDA = PARTICLE.cotrailSystems[2].addParticle(pos + prespendicular * 2, direction, trailWidth, prevIDA, trailStarCol, trailEndCol);
            }
            if (prevIDB == -1)
            {
                prevIDB = PARTICLE.cotrailSystems[2].addParticle(pos - prespendicular * 2, direction, trailWidth, trailStarCol, trailEndCol);
            }
            else
            {
                prevIDB = PARTICLE.cotrailSystems[2].addParticle(pos - prespendicular * 2, direction, trailWidth, prevIDB, trailStarCol, trailEndCol);
            }
        }
        /// <summary>
        /// Turns the attackAngle argument into the secondary gun's firing bearing. Setting
        /// refreshCandidate makes the next frame choose an orbit side from scratch, and the guard
        /// target and anti-missile target are cleared.
        /// </summary>
        public void SetAttackOrder(Ship target, float orbitDistance, float attackAngle)
        {
            order = FighterOrder.attackShip;

            this.orbitDistance = orbitDistance;
            this.target = target;
            guardTarget = null;
            secondaryWeaponAngle = attackAngle;
            refreshCandidate = true;//first time, create a new slot
            targetMissile = null;
        }

        /// <summary>
        /// Unlike SetAttackOrder, this leaves target as it is, so a ship set by an earlier attack
        /// order can still be fired at by TryFire.
        /// </summary>
        public void SetGuardOrder(Ship target, float orbitDistance, float attackAngle)
        {
            order = FighterOrder.guardShip;
            this.orbitDistance = orbitDistance;
            this.secondaryWeaponAngle = attackAngle;
            
            guardTarget = target;
            refreshCandidate = true;
            targetMissile = null;
        }

        /// <summary>
        /// Only the order and refresh flag change; fiddleWith then flies toward home until within
        /// dockRange.
        /// </summary>
        public void SetReturnOrder()
        {
            order = FighterOrder.recall;
            refreshCandidate = true;
            targetMissile = null;
        }
        /// <summary>
        /// The orbit circle has half the given radius; a radius of 600 gives a 300 unit circle
        /// around position.
        /// </summary>
        public void SetAreaOrder(Vector2 position, float guardRadius)
        {
            order = FighterOrder.guardArea;
            orbitDistance = guardRadius * 0.5f; 
            arenaCenter = position;
            target = null;
            guardTarget = null;
            secondaryWeaponAngle = attackAngle;
            refreshCandidate = true;
        }
      
        /// <summary>
        /// Runs one frame and returns true when the missile has no target, has run out of fuel, or
        /// has docked after a recall; otherwise it returns false after moving, maybe firing, and
        /// laying trail.
        /// </summary>
        public override bool fiddleWith(Missile missile, float elapsed, BattleSession session)
        {
            if (null == missile.target) return true;   
            // Fuel counts down in seconds; once it is at or below zero, the frame returns true
            // without moving.
            if (missile.fuel > 0)
            {
                missile.fuel-=elapsed;
            }
            else
            {
                return true;
            }

            dogKicked++;
            // While phaseGUI is positive, it counts down and drives the GUI alpha through
            // spikeInFadeOut, clamped to a byte range of 0 to 255.
            if (missile.phaseGUI > 0)
            {
                missile.phaseGUI -= elapsed;
                missile.colorGUI.A = (byte)MathHelper.Clamp(ToolBox.spikeInFadeOut(0, 140, 1f-missile.phaseGUI), 0, 255);
            }
            // Every 2.5 seconds, the orbit side is picked again so that it follows the drone's
            // current heading.
            refreshCanTimer += elapsed;
            if (refreshCanTimer >= 2.5)
            {
                refreshCanTimer = 0;
                refreshCandidate = true;
            }
            Vector2 destination = Vector2.Zero;
            switch (order)
            {
                case FighterOrder.recall:
                    // The destination tracks home every frame; arrival compares squared distance
                    // against dockRange squared.
                    missile.destination = home.position;
                    if (Vector2.DistanceSquared(home.position, position) < dockRange * dockRange)
                    {
                        returned = true;
                        return true;
                    }
                    else
                    {
                        flyToSpot(missile.topSpeed, Vector2.Normalize(missile.destination - position), 1, elapsed);
                    }
                    break;

                case FighterOrder.guardShip:

                    // A target that has moved to the dead-ship faction is dropped, which stops
                    // TryFire from shooting at it.
                    if (target != null && target.faction == CONFIG.deadShipFaction)
                    {
                        target = null;
                    }
                    if (refreshCandidate)
                    {
                        {
                            // guardTarget must be non-null here. When inside the orbit circle, a
                            // ray along the heading is cast to the circle and the crossing farther
                            // ahead (larger dot product) is chosen, so the drone flies on out
                            // instead of turning back. refreshCandidate stays true, so this
                            // repeats each frame until the drone is outside.
                            if (Vector2.DistanceSquared(position, guardTarget.position) < orbitDistance * orbitDistance)
                            {
                                Vector2 rollPoint1 = Vector2.Zero;
                                Vector2 rollPoint2 = Vector2.Zero;
                                ToolBox.RaycastCircle(position, direction, guardTarget.position, orbitDistance, ref rollPoint1, ref rollPoint2);
                                if (Vector2.Dot(direction, rollPoint1 - position) > Vector2.Dot(direction, rollPoint2 - position))
                                    destination = rollPoint1;
                                else
                                    destination = rollPoint2;

                                this.suppressFlock = true;
                            }
                            else
                            {
                                // When outside the circle, the two points at orbitDistance along
                                // the perpendicular of the heading are candidates. The nearer one
                                // wins and its sign is kept in normalDor. Example: heading (1,0),
                                // perpendicular (0,1), target at origin, radius 100: candidates
                                // are (0,100) and (0,-100); a drone at (-200,30) picks (0,100) and
                                // normalDor 1.
                                Vector2 perpThing = new Vector2(-direction.Y, direction.X);
                                Vector2 p1 = guardTarget.position + perpThing * orbitDistance;
                                Vector2 p4 = guardTarget.position - perpThing * orbitDistance;
                                normalDor = -1;
                                if (Vector2.DistanceSquared(position, p1) < Vector2.DistanceSquared(position, p4))
                                {
                                    destination = p1;
                                    normalDor = 1;
                                }
                                else
                                    destination = p4;

                                this.suppressFlock = false;

                                refreshCandidate = false;
                            }
                        }
                    }
                    else
                    {
                        if (Vector2.DistanceSquared(position, guardTarget.position) < orbitDistance * orbitDistance)
                        {
                            Vector2 rollPoint1 = Vector2.Zero;
                            Vector2 rollPoint2 = Vector2.Zero;
                            ToolBox.RaycastCircle(position, direction, guardTarget.position, orbitDistance, ref rollPoint1, ref rollPoint2);
                            if (Vector2.Dot(direction, rollPoint1 - position) > Vector2.Dot(direction, rollPoint2 - position))
                                destination = rollPoint1;
                            else
                                destination = rollPoint2;
                        }
                        else
                        {
                            // The perpendicular is rebuilt from the current heading on each frame,
                            // so the aim point turns as the drone turns, which curves its path
                            // around the ship on the side stored in normalDor.
                            Vector2 perpThing = new Vector2(-direction.Y, direction.X);
                            destination = guardTarget.position + normalDor * perpThing * orbitDistance;

                        }
                    }
                    missile.destination = destination;
                    flyToSpot(missile.topSpeed, Vector2.Normalize(missile.destination - position), 1, elapsed);
                    break;
                case FighterOrder.attackShip:
                    if (refreshCandidate)
                    {
                        {
                            // target must be non-null; the steps match the guard case above but
                            // are centred on the attack target.
                            if (Vector2.DistanceSquared(position, target.position) < orbitDistance * orbitDistance)
                            {
                                Vector2 rollPoint1 = Vector2.Zero;
                                Vector2 rollPoint2 = Vector2.Zero;
                                ToolBox.RaycastCircle(position, direction, target.position, orbitDistance, ref rollPoint1, ref rollPoint2);
                                if (Vector2.Dot(direction, rollPoint1 - position) > Vector2.Dot(direction, rollPoint2 - position))
                                    destination = rollPoint1;
                                else
                                    destination = rollPoint2;

                                this.suppressFlock = true;
                            }
                            else
                            {
                                Vector2 perpThing = new Vector2(-direction.Y, direction.X);
                                Vector2 p1 = target.position + perpThing * orbitDistance;
                                Vector2 p4 = target.position - perpThing * orbitDistance;
                                normalDor = -1;
                                if (Vector2.DistanceSquared(position, p1) < Vector2.DistanceSquared(position, p4))
                                {
                                    destination = p1;
                                    normalDor = 1;
                                }
                                else
                                    destination = p4;

                                this.suppressFlock = false;

                                refreshCandidate = false;
                            }
                        }
                    }
                    else
                    {
                        if (Vector2.DistanceSquared(position, target.position) < orbitDistance * orbitDistance)
                        {
                            Vector2 rollPoint1 = Vector2.Zero;
                            Vector2 rollPoint2 = Vector2.Zero;
                            ToolBox.RaycastCircle(position, direction, target.position, orbitDistance, ref rollPoint1, ref rollPoint2);
                            if (Vector2.Dot(direction, rollPoint1 - position) > Vector2.Dot(direction, rollPoint2 - position))
                                destination = rollPoint1;
                            else
                                destination = rollPoint2;
                        }
                        else
                        {
                            Vector2 perpThing = new Vector2(-direction.Y, direction.X);
                            destination = target.position + normalDor * perpThing * orbitDistance;

                        }
                    }
                    missile.destination = destination;
                    flyToSpot(missile.topSpeed, Vector2.Normalize(missile.destination - position), 1, elapsed);
                    break;
                // The same side-picking rules as the ship orders apply around arenaCenter, without
                // the inside-circle ray case, and flocking always stays on.
                case FighterOrder.guardArea:
                    {
                        if (target != null && target.faction == CONFIG.deadShipFaction)
                        {
                            target = null;
                        }
                        this.suppressFlock = false;
                        if (refreshCandidate)
                        {
                            {
                                Vector2 perpThing = new Vector2(-direction.Y, direction.X);
                                Vector2 p1 = arenaCenter + perpThing * orbitDistance;
                                Vector2 p4 = arenaCenter - perpThing * orbitDistance;
                                normalDor = -1;
                                if (Vector2.DistanceSquared(position, p1) < Vector2.DistanceSquared(position, p4))
                                {
                                    destination = p1;
                                    normalDor = 1;
                                }
                                else
                                    destination = p4;
                                refreshCandidate = false;
                            }
                        }
                        else
                        {
                            Vector2 perpThing = new Vector2(-direction.Y, direction.X);
                            destination = arenaCenter + normalDor * perpThing * orbitDistance;
                        }
                        missile.destination = destination;
                        flyToSpot(missile.topSpeed, Vector2.Normalize(missile.destination - position), 1, elapsed);
                        break;
                    }
                case FighterOrder.orbitArea:
                case FighterOrder.orbitShip:
                case FighterOrder.orbitGuardedShip:
                    {
                        Vector2 destinationHigher;
                        // With neither ship set, the orbit centre is arenaCenter; orbitShip uses
                        // target, and the other orbit orders use guardTarget.
                        if(null == target && null == guardTarget)
                        {
                            destinationHigher = arenaCenter;
                        }
                        else if (order == FighterOrder.orbitShip)
                        {
                            destinationHigher = target.position;
                        }
                        else
                        {
                            destinationHigher = guardTarget.position;
                            if (target != null && target.faction == CONFIG.deadShipFaction)
                            {
                                target = null;
                            }
                        }
                        // The radial vector from the centre is rotated a quarter turn to a
                        // tangent. Its sign against the current heading picks clockwise or
                        // counter-clockwise, so the drone keeps circling the way it already faces.
                        Vector2 dir = position - destinationHigher;
                        dir.Normalize();
                        dir = new Vector2(dir.Y, -dir.X);
                        int clockwise;
                        if (Vector2.Dot(dir, direction) >= 0)
                            clockwise = -1;
                        else
                            clockwise = 1;

                        float angle = SCREEN_MANAGER.VectorToAngle(position - destinationHigher);
                        // angleLength is the time for one lap, and angleInc = topSpeed /
                        // orbitDistance is the angular speed. The aim point is set 8 frames of
                        // that speed ahead of the drone's own angle. Example: radius 200, top
                        // speed 380: a lap takes 3.31 s, angleInc is 1.9 rad/s, and at 1/60 s the
                        // aim point is about 0.25 rad ahead.
                        float angleLength = MathHelper.TwoPi * orbitDistance / missile.topSpeed;
                        float angleInc = MathHelper.TwoPi / angleLength;
                        float destinationAngle = clockwise * angleInc * elapsed * 8 + angle;
                        missile.destination = (SCREEN_MANAGER.AngleToVector(destinationAngle) * orbitDistance) + destinationHigher;
                        flyToSpot(missile.topSpeed, Vector2.Normalize(missile.destination - position), 1, elapsed);
                        break;
                    }
            }
            switch (order)
            {
                case (FighterOrder.attackShip):
                    // An attack order becomes orbitShip once the drone is within about 28 units of
                    // its destination (squared 800) or within half orbitDistance of the target.
                    // Only orbitShip lets the secondary gun fire.
                    if (Vector2.DistanceSquared(position, missile.destination) < 40 * 20 || (target != null && Vector2.Distance(position, target.position) < (orbitDistance / 2)))
                    {
                        order = FighterOrder.orbitShip;
                        this.suppressFlock = false;
                    }
                    break;
                case (FighterOrder.guardShip):
                    // The same test applies to the guard order, but the second condition is only
                    // evaluated when target is set, even though it measures distance to
                    // guardTarget.
                    if (Vector2.DistanceSquared(position, missile.destination) < 40 * 20 || (target != null && Vector2.Distance(position, guardTarget.position) < (orbitDistance / 2)))
                    {
                        order = FighterOrder.orbitGuardedShip;
                        this.suppressFlock = false;
                    }
                    break;

            }
            TryFire(elapsed, missile.sourceFaction, session);
            missile.rotationAngle = this.rotation;
            // Velocity is derived from the frame's displacement, which AlignFlock on other drones
            // reads as this drone's heading.
            missile.velocity = (this.position - missile.position)/elapsed;
            missile.position = this.position;
            createTrail(position, Vector2.Normalize(position - previousPosition));
            previousPosition = position;

            return false;
        }
        /// <summary>
        /// Pushes the desired direction away from swarm members within 500 units. Each neighbour
        /// adds the unit vector pointing from it to this drone, so every neighbour counts equally
        /// whatever its distance. The sum, scaled by 0.1, is added to the direction before
        /// normalising. Example: one neighbour straight behind adds 0.1 forward, and two neighbours
        /// on opposite sides cancel.
        /// </summary>
        public Vector2 AlignFlock(float elapsed, Vector2 direction)//Flock 
        {
            float r = 500 * 500;
            swarmInRange.Clear();
            for (int i = 0; i < swarm.Length; i++)
            {

                if (swarm[i] != null)
                {
                    // Squared distance is floored at 1, so a neighbour on the same spot gives a
                    // distance of at least 1 and no division by zero below.
                    float dist = Math.Max(1, Vector2.DistanceSquared(position, swarm[i].position));
                    if (swarm[i] != this)
                        if (dist < r)
                            swarmInRange.Add(new SwarmMember(swarm[i].position, (float)Math.Sqrt(dist), swarm[i].missile.velocity));
                }
            }
            Vector2 center = Vector2.Zero;
            Vector2 heading = Vector2.Zero;
            Vector2 dispersion = Vector2.Zero;
            int localCount = swarmInRange.Count;
            for (int i = 0; i < localCount; i++)
            {
                dispersion += (this.position - swarmInRange[i].position) / swarmInRange[i].distance;
                center += swarmInRange[i].position;
                heading += swarmInRange[i].velocity;
            }
            if (swarmInRange.Count > 0)
            {
                center /= swarmInRange.Count;
                heading /= swarmInRange.Count;
            }

            Vector2 diss = dispersion;
            Vector2 gather = center - position;
            direction += (diss) * .1f;
            direction.Normalize();
            return direction;
        }
        /// <summary>
        /// Aims at a first-order intercept computed with bulletVelocity. Beams are placed, sourced
        /// from the ship of this missile's source faction, added to session animations and
        /// activated. Bullets get their velocity from their own bullet.speed along the aim
        /// direction and are passed to session.localFireShot.
        /// </summary>
        void CreateBullet(TurretType weapon, float bulletVelocity, Actor target, ulong faction, bool isBeam, BattleSession session)
        {
            finalAimSpot = ConsoleThought.firstOrderIntercept(bulletVelocity, position, target);
            Vector2 directionBullet = finalAimSpot - position;
            float bangle = SCREEN_MANAGER.VectorToAngle(directionBullet);
            directionBullet.Normalize();
            if (isBeam)
            {
                BulletBeam beam = BULLETBAG.makeBulletBeam(weapon);
                float recoilArc = 0;
                beam.position = position;
                beam.rotationAngle = (bangle + recoilArc);
                beam.direction = directionBullet;
                beam.source = session.allShips[missile.sourceFaction];
                beam.grid = session.grid;
                beam.visible = true;
                session.animations.Add(beam);
                beam.activate(session);
            }
            else
            {
                directionBullet.Normalize();
                Bullet bullet = BULLETBAG.makeBullet(weapon);
                bullet.damageMod = 1;
                bullet.aim = finalAimSpot;
                bullet.rotationAngle = SCREEN_MANAGER.VectorToAngle(directionBullet);
                bullet.velocity = directionBullet * bullet.speed;
                bullet.grid = session.grid;
                bullet.sourceFaction = faction;
                bullet.position = position;
                session.localFireShot(bullet);
            }
        }
        /// <summary>
        /// Both shot timers grow every frame whether or not anything fires. The anti-missile shot
        /// and the ship shot share shotTimer, so a missile shot resets the timer and blocks a ship
        /// shot in the same frame.
        /// </summary>
        public void TryFire(float elapsed, UInt64 faction, BattleSession session)
        {
            shotTimer += elapsed;
            secondaryShotTimer += elapsed;
            if((ushort)mainWeapon != 0)
            {
                if(targetMissile!=null && Vector2.Distance(targetMissile.position,this.position) < attackRange * 2)
                {

                    if(targetMissile.hp <= 0 || targetMissile.fuel <= 0)
                    {
                        targetMissile = null;
                    }
                    else
                    {
                        if (shotTimer >= mainWeaponCooldown)
                        {
                            shotTimer = 0;
                            CreateBullet(mainWeapon, mainWeaponVelocity, targetMissile, faction, mainIsBeam, session);
                        }
                    }
                }
            }
            // Ship targets must be within twice attackRange and of another faction than the one
            // passed in.
            if (target != null && Vector2.Distance(target.position, this.position) < attackRange * 2 && target.faction != faction)
            {
                Vector2 dir = target.position - this.position;
                dir.Normalize();
                float angle = SCREEN_MANAGER.VectorToAngle(dir);
                if ((ushort)mainWeapon != 0) {
                    if (shotTimer >= mainWeaponCooldown)
                    {
                        shotTimer = 0;

                        CreateBullet(mainWeapon, mainWeaponVelocity, target, faction, mainIsBeam, session);
                    }
                }
                // angleDelta compares the bearing to the target, measured from the target's own
                // rotation, with secondaryWeaponAngle. The secondary fires only when the two
                // differ by less than 0.1 rad and the order is orbitShip, so the drone shoots when
                // it passes the chosen side of the target.
                float angleDelta = (MathHelper.WrapAngle(angle - target.rotationAngle)) - (MathHelper.WrapAngle(secondaryWeaponAngle));//get the difference...can be negative but wrapAngle Handles that
                secondaryWeaponTolerance = 0.1f;
                if ((ushort)secondaryWeapon != 0 && Math.Abs(angleDelta) < secondaryWeaponTolerance && order == DroneControlAnim.FighterOrder.orbitShip)
                {
                    if (secondaryShotTimer >= secondaryWeaponCooldown)
                    {
                        secondaryShotTimer = 0;

                        CreateBullet(secondaryWeapon, secondaryWeaponVelocity, target, faction, secondaryIsBeam, session);
                        
                    }
                }
            }
            // The web has no faction check; any target within 300 units is affected while the
            // drone carries it.
            if(target != null && hasGravWeb && Vector2.Distance(target.position, this.position) < gravWebRange)
            {
                if (CONFIG.rendering)
                {
                    float angle = SCREEN_MANAGER.VectorToAngle(target.position - this.position);
                    visualPhase += elapsed * 2;
                    if (visualPhase > 1)
                    {
                        visualPhase = 1f;
                    }
                    // The trail is created once, then updated each frame from the drone to the
                    // target, with alpha scaled by visualPhase.
                    if (trailRef == null)
                    {
                        trailRef = webParticleSystem.newTrail(new Vector3(position, 0), angle, 12.50f, webColor * visualPhase);
                    }
                    if (trailRef != null)
                    {
                        webParticleSystem.updateTrail(trailRef, new Vector3(position, 0), new Vector3(target.position, 0), angle, webColor * visualPhase);
                    }
                }
                // One debuff instance per drone is enqueued only if the target does not already
                // carry it; setting refresh each frame in range keeps it active.
                if (!target.status.Contains(debuff))
                    target.newEffects.Enqueue(debuff);
                debuff.refresh = true;
            }
            else
            {
                // Leaving range forgets the trail and resets the fade, so the next contact starts
                // a new trail at zero alpha.
                trailRef = null;
                visualPhase = 0;
            }
        }
        /// <summary>
        /// Turns and accelerates the controller's own position. Both angles are moved into 0..2π,
        /// and their difference is wrapped to -π..π, so the turn takes the short way. A turn over
        /// 0.4π (72 degrees) halves the target speed. The turn is limited to 3 rad/s, and speed
        /// changes by at most 60 per second. Example: at speed 3.8, top speed 380 and 1/60 s, the
        /// speed rises by 1 to 4.8, reaching 380 after about 6.3 s.
        /// </summary>
        void flyToSpot( float topSpeed, Vector2 desiredDir, float speedMulti, float elapsed)
        {
            //follow allies
            if (swarm != null)
            {
                if (!suppressFlock)
                    desiredDir = AlignFlock(elapsed, desiredDir);
            }
            float aimer = SCREEN_MANAGER.VectorToAngle(desiredDir);
            if (aimer < 0)
                aimer += MathHelper.TwoPi;
            float oldAngle = SCREEN_MANAGER.VectorToAngle(direction);
            if (oldAngle < 0)
                oldAngle += MathHelper.TwoPi;
            float rotationDifference = aimer - oldAngle;
            rotationDifference = MathHelper.WrapAngle(rotationDifference);
            if (Math.Abs(rotationDifference) > Math.PI * 0.4f)
                speedMulti = 0.5f;
            maxRotation = 3;
            rotationDifference = MathHelper.Clamp(rotationDifference, -maxRotation * elapsed, maxRotation * elapsed);
            rotation = oldAngle + rotationDifference;
            direction = SCREEN_MANAGER.AngleToVector(rotation);
            maxAcceleration = 60;
            float agh = currentSpeed - topSpeed * speedMulti;
            agh = MathHelper.Clamp(agh, -maxAcceleration * elapsed, maxAcceleration * elapsed);
            currentSpeed -= agh;
            this.position += direction * currentSpeed * elapsed;
        }
        /// <summary>
        /// Returns a point on the line through position along normal, offset by a random amount
        /// between -length and +length.
        /// </summary>
        Vector2 randomAlongNormal(Vector2 position, Vector2 normal, float length)
        {
            return position + normal * ((float)RANDOM.NextDouble() - 0.5f) * length * 2;
        }
        /// <summary>
        /// Keeps the previous spot in relativeMoveSpot2 and draws a new one from getCirclePoint2,
        /// with an argument of wide plus up to half attackRange.
        /// </summary>
        void pickRandomSpot(int wide)
        {
            relativeMoveSpot2 = relativeMoveSpot;
            relativeMoveSpot = RANDOM.getCirclePoint2(wide + attackRange * (float)(0.5 * RANDOM.NextDouble()));
        }
        /// <summary>
        /// Leads the target by 0.4 s of its velocity, plus internalSpotAddition, and faces the
        /// controller at that point.
        /// </summary>
        void aimAtSpot(Actor t)
        {
            finalAimSpot = t.position + t.velocity * 0.4f + internalSpotAddition;
            rotation = SCREEN_MANAGER.VectorToAngle(finalAimSpot - position);
        }
        public override void draw(SpriteBatch batch)
        {
        }
        /// <summary>
        /// A snapshot of one neighbour for AlignFlock; distance is the true distance, not the
        /// squared one, so dividing by it gives a unit vector.
        /// </summary>
        private struct SwarmMember
        {
            public Vector2 position;
            public float distance;
            public Vector2 velocity;

            public SwarmMember(Vector2 pos, float d, Vector2 vel)
            {
                position = pos;
                distance = d;
                velocity = vel;
            }   

            
        }
    }
}
