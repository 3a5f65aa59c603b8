/*
 * Flies a drone that belongs to a swarm of missiles sharing one array. fire copies the missile's
 * launch pose. Each fiddleWith call spends fuel, picks an order, steers toward home when
 * returning, and then, unless the call ended early, moves the missile by the sum of alignment,
 * cohesion and separation vectors. Those vectors come from the other members of the array. Each
 * frame the controller finds its own slot in the array so that the neighbour loops skip it. The
 * velocity it writes to the missile is what other members read for alignment. fiddleWith returns
 * true on no target, no fuel or reaching home, and false otherwise.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class SwarmDroneMissileController : DroneControlAnim
    {
        /// <summary>
        /// prevOrder lets the GUI marker colour and fade restart only when the order changes.
        /// </summary>
        private DroneControlAnim.DroneOrder order, prevOrder;
        private Vector2 position, origin;
        private Vector2 internalSpotAddition, finalAimSpot, relativeMoveSpot, relativeMoveSpot2 = new Vector2();
        private Vector2 direction;
        /// <summary>
        /// Caps how much currentSpeed may change per call in flyToSpot, scaled by elapsed.
        /// </summary>
        private float maxAcceleration = 0.9f;
        private float rotation;
        private float repositionTimer = 20;
        private float shotTimer;
        private int shots;
        private float currentSpeed;
        private float targetSpeed;
        private Vector2 previousPosition;
        /// <summary>
        /// -1 means no trail particle exists yet; later particles chain to the last id.
        /// </summary>
        int prevID = -1;
        float trailWidth;
        Color trailStarCol, trailEndCol;
        private Color lightColor;
        private Color attackOrderColor = new Color(255, 10, 10, 255), passiveOrderColor = new Color(155, 182, 185, 255);

        private float maxRotation = 1.26f;

        public int trailType = 0;

        public TurretType shotType = TurretType.d_b_antimatter;
        public float shotRate = 0.8f;
        public uint muzzleFlash = 4;
        public float attackRange = 200f;

        public float retargetTimer = 1.5f;
        public float finishingTimer = 0;
        private const float dockRange = 10f;
        private bool finishingRun = false;
        private Vector2 destination, destDir, targetDir;
        private bool aimAtTarget = false;
        private bool bombReleased = false;
        /// <summary>
        /// Flocking radii in world units.
        /// </summary>
        private float separationRadius = 15, cohesionRadius = 15, aligmentRadius = 15;
        /// <summary>
        /// Squared copies let the neighbour tests use DistanceSquared without a square root.
        /// </summary>
        private float separationRadiusSq, cohesionRadiusSq, aligmentRadiusSq;

        /// <summary>
        /// Missiles of the swarm; null slots are skipped. It must be assigned before fiddleWith
        /// runs, because the loops read its length.
        /// </summary>
        public Missile[] swarm;
        /// <summary>
        /// Index of this drone's missile in swarm, from Array.IndexOf; it is -1 if the missile is
        /// absent, and then no slot is skipped.
        /// </summary>
        private int ownId;

        public SwarmDroneMissileController()
            : base()
        {
            origin = new Vector2(SCREEN_MANAGER.GameArt[48].Width / 2, SCREEN_MANAGER.GameArt[48].Height / 2);
            shots = 6;
            currentSpeed = 3.8f;
            trailWidth = 20;
            trailStarCol = new Color(0.9f, 0.95f, 0.2f);
            trailEndCol = new Color(0.45f, 0.425f, 0.2f);
            simpleRendering = true;
            repositionTimer = 20;
            separationRadiusSq = separationRadius * separationRadius;
            cohesionRadiusSq = cohesionRadius * cohesionRadius;
            aligmentRadiusSq = aligmentRadius * aligmentRadius;
        }

        /// <summary>
        /// Weights each close neighbour's offset by (r - d) / r, so nearer ones push harder. A
        /// neighbour 5 units away gets weight (15-5)/15 = 2/3. The offsets are averaged and negated
        /// to point away. The result is zero when there are no neighbours or the offsets cancel,
        /// which avoids normalizing a zero vector.
        /// </summary>
        public Vector2 CalculateSeparation()
        {
            Vector2 result = Vector2.Zero;
            int numNeighbours = 0;

            for(int i = 0; i < swarm.Length; i++)
            {
                if (i != ownId && swarm[i] != null)
                {
                    if (Vector2.DistanceSquared(swarm[i].position, position) < separationRadiusSq)
                    {
                        float dist = Vector2.Distance(swarm[i].position, position);
                        numNeighbours++;

                        result += (swarm[i].position - position)*((separationRadius - dist) / separationRadius);
                    }
                }
            }

            if (numNeighbours == 0 || result == Vector2.Zero)
                return Vector2.Zero;

            result /= numNeighbours;

            return Vector2.Normalize(-result);
        }

        /// <summary>
        /// Averages the velocities of neighbours within separationRadiusSq and returns their unit
        /// direction, or zero if none or they cancel.
        /// </summary>
        public Vector2 CalculateAligment()
        {
            Vector2 result = Vector2.Zero;
            int numNeighbours = 0;

            for (int i = 0; i < swarm.Length; i++)
            {
                if (i != ownId && swarm[i] != null)
                {
                    if (Vector2.DistanceSquared(swarm[i].position, position) < separationRadiusSq)
                    {
                        numNeighbours++;
                        result += swarm[i].velocity;
                    }
                }
            }

            if (numNeighbours == 0)
                return Vector2.Zero;


            if (numNeighbours == 0 || result == Vector2.Zero)
                return Vector2.Zero;

            result /= numNeighbours;

            return Vector2.Normalize(result);
        }

        /// <summary>
        /// Averages nearby neighbours' positions and returns the unit vector from this drone to
        /// that centre. It returns zero if there are none or this drone's own direction is zero.
        /// </summary>
        public Vector2 CalculateCohesion()
        {
            Vector2 result = Vector2.Zero;
            int numNeighbours = 0;

            for (int i = 0; i < swarm.Length; i++)
            {
                if (i != ownId && swarm[i] != null)
                {
                    if (Vector2.DistanceSquared(swarm[i].position, position) < separationRadiusSq)
                    {
                        numNeighbours++;
                        result += swarm[i].position;
                    }
                }
            }

            if (numNeighbours == 0 || direction == Vector2.Zero)
                return Vector2.Zero;


            result /= numNeighbours;



            return Vector2.Normalize(result - position);
        }

        #region override

        public override void fire(Missile missile)
        {
            // Sets the missile's art and pose; position, rotation and direction then continue from
            // the launch values.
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
        /// One particle per call, linked to the previous one, so the trail stays continuous.
        /// </summary>
        public void createTrail(Vector2 pos, Vector2 direction)
        {
            if (prevID == -1) prevID = PARTICLE.cotrailSystems[0].addParticle(pos, direction, trailWidth,
                                     trailStarCol, trailEndCol);
            else prevID = PARTICLE.cotrailSystems[0].addParticle(pos, direction, trailWidth, prevID,
                                     trailStarCol, trailEndCol);
        }

        /// <summary>
        /// Fuel counts down in seconds; at zero, the next call returns true.
        /// </summary>
        public override bool fiddleWith(Missile missile, float elapsed, BattleSession session)
        {
            if (missile.target == null)
                return true;

            if (missile.fuel > 0)
                missile.fuel -= elapsed;
            else
                return true;

            dogKicked++;

            // returnHome takes priority over every other order.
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
                // Alpha follows 1 - phaseGUI through spikeInFadeOut, clamped to 0-255.
                missile.colorGUI.A = (byte)MathHelper.Clamp(ToolBox.spikeInFadeOut(0, 140, 1f - missile.phaseGUI), 0, 255);
            }

            switch (order)
            {
                case DroneOrder.returnHome:
                    // Unit vector toward home; a zero vector is left as is to avoid NaN.
                    destDir = home.position;
                    destDir -= position;

                    missile.destination = home.position;

                    if (destDir.Length() > 0)
                        destDir = Vector2.Normalize(destDir);

                    flyToSpot(missile.topSpeed, destDir, 1f, elapsed);
                    // Writes the steered position to the missile, so the flocking move below
                    // starts from it.
                    missile.position = position;
                    // Within 30 units of home, the call returns before flocking or the trail
                    // update.
                    if (Vector2.Distance(home.position, position) < 30)
                    {
                        returned = true;
                        return true;
                    }

                    break;
                // Neither order steers here, so movement comes only from flocking.
                case DroneOrder.attackRun:
                case DroneOrder.finishRun:
                    break;
            }

            // Looked up every frame, so the swarm array may change between calls.
            ownId = Array.IndexOf(swarm, missile);
            CalculateAligment();
            CalculateCohesion();
            CalculateSeparation();
            // Sum of up to three unit vectors times dockRange (10). For example, all three aligned
            // give speed 30 and all zero give 0. This velocity is also what other members read for
            // alignment.
            missile.velocity = (CalculateAligment() + CalculateCohesion() + CalculateSeparation()) * dockRange;
            missile.position += missile.velocity * elapsed;
            position = missile.position;
            // rotation changes only in flyToSpot, so outside returnHome it keeps the last steered
            // or launch angle.
            missile.rotationAngle = rotation;

            // Skips the trail when the drone did not move, since normalizing a zero difference
            // gives NaN.
            if (position != previousPosition)
                createTrail(position, Vector2.Normalize(position - previousPosition));
            previousPosition = position;

            return false;
        }

        /// <summary>
        /// Wraps the angle difference to [-π, π], halves speed for turns over 72 degrees, and
        /// clamps the turn to maxRotation × elapsed.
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

            // Moves by currentSpeed per call, without scaling by elapsed.
            position += direction * currentSpeed;
        }

        #endregion

        private void shakeLaser(int wide)
        {
            // Each axis gets a random value in about [-wide/2, wide/2), using integer halving.
            internalSpotAddition.X = (float)(RANDOM.NextDouble() * wide) - (wide / 2);
            internalSpotAddition.Y = (float)(RANDOM.NextDouble() * wide) - (wide / 2);
        }

        // not used...
        private Vector2 randomAlongNormal(Vector2 position, Vector2 normal, float length)
        {
            // Offset in [-length, length) along normal, added to position.
            return position + normal * ((float)RANDOM.NextDouble() - 0.5f) * length * 2;
        }

        private void pickRandomSpot(int wide)
        {
            // Keeps the previous spot, then picks a circle point with radius wide plus up to half
            // of attackRange.
            relativeMoveSpot2 = relativeMoveSpot;
            relativeMoveSpot = RANDOM.getCirclePoint2(wide + attackRange * (float)(0.5 * RANDOM.NextDouble()));
        }

        // calc by target lead
        private void aimAtSpot(Ship t)
        {
            // Leads the target by 0.4 s of its velocity plus jitter, and sets rotation toward that
            // point.
            finalAimSpot = t.position + (t.velocity * 0.4f) + internalSpotAddition;
            rotation = SCREEN_MANAGER.VectorToAngle(
                finalAimSpot - position);
        }

        public override void draw(SpriteBatch batch)
        {

        }
    }
}
