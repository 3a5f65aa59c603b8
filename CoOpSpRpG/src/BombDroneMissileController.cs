/*
 * Flies a bomber drone that is launched as a missile. fire copies the missile's pose into the
 * controller's own position, direction and rotation. Each fiddleWith call then spends fuel, picks
 * an order, steers with flyToSpot, may drop a bomb shot on a ship of another faction, and writes
 * the new pose back to the missile. Orders move from attackRun to finishRun after a bomb is
 * released and the drone crosses the target's box. They go back to attackRun when the finishing
 * timer runs out, and to returnHome on low fuel, no shots left or a return request. fiddleWith
 * returns true on no target, no fuel or reaching home, and false otherwise.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class BombDroneMissileController : DroneControlAnim
    {        
        /// <summary>
        /// prevOrder holds last frame's order, so the GUI marker colour and fade restart only on
        /// the frame the order changes.
        /// </summary>
        private DroneControlAnim.DroneOrder order, prevOrder;
        private Vector2 position, origin;
        /// <summary>
        /// internalSpotAddition is the random aim jitter that shakeLaser sets and aimAtSpot adds to
        /// the lead point.
        /// </summary>
        private Vector2 internalSpotAddition, finalAimSpot, relativeMoveSpot, relativeMoveSpot2 = new Vector2();
        private Vector2 direction;
        /// <summary>
        /// Caps how much currentSpeed may change per second in flyToSpot.
        /// </summary>
        private float maxAcceleration = 0.9f;
        private float rotation;
        private float shotTimer;
        private int shots;
        private float currentSpeed;
        private Vector2 previousPosition;
        /// <summary>
        /// -1 means no trail particle exists yet; after that, each new particle is chained to the
        /// id of the last one.
        /// </summary>
        int prevID = -1;
        float trailWidth;
        Color trailStarCol, trailEndCol;
        private Color attackOrderColor = new Color(255, 10, 10, 255), passiveOrderColor = new Color(155, 182, 185, 255);

        /// <summary>
        /// Turn-rate cap in radians per second, about 72 degrees per second.
        /// </summary>
        private float maxRotation = 1.26f;

        public int trailType = 0;

        public TurretType shotType = TurretType.d_b_antimatter;
        public float shotRate = 0.8f;
        public uint muzzleFlash = 4;
        public float attackRange = 200f;

        /// <summary>
        /// Seconds the finishing run lasts outside the target's box before a new attack run starts.
        /// </summary>
        public float retargetTimer = 1.5f;
        public float finishingTimer = 0;
        private const float dockRange = 10f;
        private bool finishingRun = false;
        private Vector2 destination, destDir, targetDir;
        private bool bombReleased = false;

        public BombDroneMissileController()
            : base()
        {
            // Pivot at the sprite's centre, using integer halves of its width and height, so it
            // rotates about its middle.
            origin = new Vector2(SCREEN_MANAGER.GameArt[48].Width / 2, SCREEN_MANAGER.GameArt[48].Height / 2);
            shots = 6;
            currentSpeed = 3.8f;
            trailWidth = 20;
            trailStarCol = new Color(0.9f, 0.95f, 0.2f);
            trailEndCol = new Color(0.45f, 0.425f, 0.2f);
            simpleRendering = true;
        }

        #region override

        /// <summary>
        /// Starts from the missile's launch pose, so steering continues from where and how the
        /// missile was fired.
        /// </summary>
        public override void fire(Missile missile)
        {
            missile.art = SCREEN_MANAGER.GameArt[48];
            missile.scale = 0.12f;
            missile.showsGUI = true;
            missile.artOrigin = origin;
            position = missile.position;
            rotation = missile.rotationAngle;
            direction = SCREEN_MANAGER.AngleToVector(missile.rotationAngle);
            grid = missile.grid;
            visible = true;
        }

        /// <summary>
        /// Adds one trail particle per call and links it to the previous one, so the particles form
        /// a continuous cotrail.
        /// </summary>
        public void createTrail(Vector2 pos, Vector2 direction)
        {
            if (prevID == -1) prevID = PARTICLE.cotrailSystems[0].addParticle(pos, direction, trailWidth,
                                     trailStarCol, trailEndCol);
            else prevID = PARTICLE.cotrailSystems[0].addParticle(pos, direction, trailWidth, prevID,
                                     trailStarCol, trailEndCol);
        }

        public override bool fiddleWith(Missile missile, float elapsed, BattleSession session)
        {
            if (missile.target == null)
                return true;

            // Fuel counts down in seconds; once it reaches zero, the next call returns true
            // without moving.
            if (missile.fuel > 0)
                missile.fuel -= elapsed;
            else
                return true;

            dogKicked++;            

            // returnHome takes priority over every other order, including an active finishRun.
            if (missile.fuel < 20 || shots <= 0 || returnRequested)
            {
                order = DroneOrder.returnHome;
                if (order != prevOrder)
                {
                    missile.colorGUI = passiveOrderColor;
                    missile.phaseGUI = 1f;
                }
                prevOrder = order;
            }
            else if (order != DroneOrder.finishRun)
            {
                order = DroneOrder.attackRun;
                if (order != prevOrder)
                {
                    missile.colorGUI = attackOrderColor;
                    missile.phaseGUI = 1f;
                }
                prevOrder = order;
            }

            // fade the gui marker
            if (missile.phaseGUI > 0)
            {
                missile.phaseGUI -= elapsed;
                // The marker's alpha follows the progress 1 - phaseGUI through spikeInFadeOut,
                // clamped to the byte range before the cast.
                missile.colorGUI.A = (byte)MathHelper.Clamp(ToolBox.spikeInFadeOut(0, 140, 1f - missile.phaseGUI), 0, 255);
            }

            switch (order)
            {
                case DroneOrder.returnHome:
                    // Gets a unit vector toward home; a zero vector is left as is because
                    // normalizing it would give NaN.
                    destDir = home.position;
                    destDir -= position;

                    missile.destination = home.position;

                    if (destDir.Length() > 0)
                        destDir = Vector2.Normalize(destDir);

                    flyToSpot(missile.topSpeed, destDir, 1f, elapsed);
                    // Once within 30 units of home, the call returns before the missile's position
                    // and velocity are updated.
                    if (Vector2.Distance(home.position, position) < 30)
                    {
                        returned = true;
                        return true;
                    }

                    break;
                case DroneOrder.attackRun:
                    // target direection in space
                    targetDir = missile.target.position - position;
                    if (targetDir.Length() > 0)
                        targetDir = Vector2.Normalize(targetDir);

                    // core adjacent spot + extra randomness and spacing
                    float mTargetBoundRadius = (missile.target.bBox.Width / 2 + missile.target.bBox.Height / 2) / 2f;
                    // Aims past the target: 100 plus its average half-extent, plus 0.2 s of its
                    // velocity. For an 80x40 box, (40+20)/2 = 30, so the spot is 130 units beyond
                    // its centre.
                    destination = missile.target.position + (targetDir * (100 + mTargetBoundRadius)+missile.target.velocity*0.2f);
                    // Shifts the spot sideways along the perpendicular by up to ±100 units; this
                    // is re-rolled every frame.
                    destination = randomAlongNormal(destination, new Vector2(-targetDir.Y, targetDir.X), 100);

                    destDir = Vector2.Normalize(destination - position);

                    // only bomb ships of another faction
                    if (missile.target.GetType() == typeof(Ship))
                    {
                        // If home is not a Ship, the dead-ship faction is used as the drone's own
                        // faction.
                        ulong myFaction = CONFIG.deadShipFaction;
                        if (home != null && home.GetType() == typeof(Ship))
                            myFaction = (home as Ship).faction;

                        Ship mTargetShip = ((missile.target) as Ship);
                        // 1 - dot < 0.1 means heading within about 25.8 degrees of destDir, and
                        // the ship must be within 2 × attackRange (400 units). The timer builds
                        // only while all four conditions hold, so one bomb drops per 0.8 s of
                        // aligned flight.
                        if (1 - Math.Max(Vector2.Dot(destDir, direction), 0) < 0.1f
                            && Vector2.Distance(mTargetShip.position, position) < attackRange * 2
                            && mTargetShip.faction != myFaction && shots > 0)
                        {
                            shotTimer += elapsed;
                            if (shotTimer > shotRate)
                            {
                                bombReleased = true;
                                shotTimer = 0;
                                // Jitters the aim by up to half the ship's smaller side. aimAtSpot
                                // then sets rotation to the lead point; the bullet uses that angle
                                // before flyToSpot recomputes rotation below.
                                shakeLaser( Math.Min(mTargetShip.Width,mTargetShip.Height)/ 2);
                                aimAtSpot(mTargetShip);

                                Bullet b = BULLETBAG.makeBullet(shotType);
                                b.damageMod = 1;
                                b.aim = mTargetShip.position;
                                b.rotationAngle = rotation;
                                b.velocity = new Vector2();
                                // Angle 0 gives velocity (0, -speed), so angles are measured from
                                // the negative Y axis.
                                b.velocity.X = (float)Math.Sin(b.rotationAngle) * b.speed;
                                b.velocity.Y = (float)Math.Cos(b.rotationAngle + Math.PI) * b.speed;
                                b.grid = grid;
                                b.sourceFaction = myFaction;
                                b.position = position;

                                session.localFireShot(b);
                                shots--;
                            }

                        }
                    }

                    flyToSpot(missile.topSpeed, destDir, 1, elapsed);
                    // Tests a 3x3 box at the drone's position against the target's box; this only
                    // counts once a bomb has been released in this run.
                    if (missile.target.bBox.Intersects(
                      new Rectangle((int)position.X, (int)position.Y, 3, 3))
                      && !finishingRun && bombReleased)
                    {
                        bombReleased = false;
                        order = DroneOrder.finishRun;
                        finishingTimer = retargetTimer;
                    }

                    missile.destination = missile.target.position;
                    break;
                case DroneOrder.finishRun:
                    // The timer only runs outside the box, so the drone keeps flying through along
                    // the last destDir at 0.45 speed.
                    if (!missile.target.bBox.Intersects(
                      new Rectangle((int)position.X, (int)position.Y, 3, 3)))
                        finishingTimer -= elapsed;

                    if (finishingTimer <= 0)
                        order = DroneOrder.attackRun;
                    flyToSpot(missile.topSpeed, destDir, 0.45f, elapsed);

                    missile.destination = missile.target.position;
                    break;
            }

            missile.rotationAngle = rotation;
            // Velocity is taken from this frame's displacement, so the missile reports the speed
            // that steering actually produced.
            missile.velocity = (position - missile.position) / elapsed;
            missile.position = position;

            createTrail(position, Vector2.Normalize(position - previousPosition));
            previousPosition = position;
            return false;
        }

        /// <summary>
        /// Wraps both angles to [0, 2π) and the difference to [-π, π]. For example, dest 0.1 and
        /// mine 6.2 give -6.1, which wraps to +0.18. Turns over 72 degrees halve the speed. Both
        /// the turn and the speed change are clamped per second.
        /// </summary>
        private void flyToSpot(float topSpeed, Vector2 desiredDir, float speedMulti, float elapsed)
        {
            float destAngle = SCREEN_MANAGER.VectorToAngle(desiredDir);
            if (destAngle < 0) destAngle += MathHelper.Pi * 2;

            float myAngle = SCREEN_MANAGER.VectorToAngle(direction);
            if (myAngle < 0) myAngle += MathHelper.Pi * 2;

            float rotDiff = destAngle - myAngle;
            if (rotDiff > MathHelper.Pi) rotDiff -= MathHelper.Pi * 2;
            if (rotDiff < -MathHelper.Pi) rotDiff += MathHelper.Pi * 2;
            if (Math.Abs(rotDiff) > MathHelper.Pi * 0.4f) speedMulti = 0.5f;
            rotDiff = MathHelper.Clamp(rotDiff, -maxRotation * elapsed, maxRotation * elapsed);

            rotation = myAngle + rotDiff;
            direction = SCREEN_MANAGER.AngleToVector(rotation);

            float absMaxSpeed = topSpeed * speedMulti;
            float spdDiff = currentSpeed - absMaxSpeed;
            spdDiff = MathHelper.Clamp(spdDiff, -maxAcceleration * elapsed, maxAcceleration * elapsed);
            currentSpeed -= spdDiff;

            // The move is scaled by elapsed, so currentSpeed is in units per second.
            position += direction * currentSpeed * elapsed;
        }

        #endregion

        /// <summary>
        /// Sets each axis to a random value in about [-wide/2, wide/2), using integer halving.
        /// </summary>
        private void shakeLaser(int wide)
        {
            internalSpotAddition.X = (float)(RANDOM.NextDouble() * wide) - (wide / 2);
            internalSpotAddition.Y = (float)(RANDOM.NextDouble() * wide) - (wide / 2);
        }

        /// <summary>
        /// Offset in [-length, length) along normal, added to position.
        /// </summary>
        private Vector2 randomAlongNormal(Vector2 position, Vector2 normal, float length)
        {
            return position + normal * ((float)RANDOM.NextDouble() - 0.5f) * length * 2;
        }

        private void pickRandomSpot(int wide)
        {
            // Keeps the previous spot, then picks a new circle point with radius wide plus up to
            // half of attackRange.
            relativeMoveSpot2 = relativeMoveSpot;
            relativeMoveSpot = RANDOM.getCirclePoint2(wide + attackRange * (float)(0.5 * RANDOM.NextDouble()));
        }

        // calc by target lead
        private void aimAtSpot(Ship t)
        {
            // Leads the target by 0.4 s of its velocity plus the jitter, and turns rotation
            // straight at that point.
            finalAimSpot = t.position + (t.velocity * 0.4f) + internalSpotAddition;
            rotation = SCREEN_MANAGER.VectorToAngle(
                finalAimSpot - position);
        }

        public override void draw(SpriteBatch batch)
        {

        }
    }
}
