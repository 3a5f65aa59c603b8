/*
 * Drives a spore missile that drifts on a random base velocity plus a slowly growing wobble, and
 * homes on the first ship it finds nearby. fire sets up the drift and a 400 second lifetime, and
 * fiddleWith runs each frame. With a session, it scans ships once per second, chases a found
 * target through standardMissileBehavior, and marks itself spent on a successful collision. It
 * also wraps its position across grid cells, returning true when the cell changes or once spent.
 * Without a session, it only drifts, and only if no session has driven it before.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;


namespace CoOpSpRpG
{
    public class BlueSporeController : DroneControlAnim
    {
        /// <summary>
        /// Once set, fiddleWith returns true at once on every later call.
        /// </summary>
        public bool spent = false;
        public Vector2 baseVelocity;
        /// <summary>
        /// A wobble that grows along its own direction by 1 unit per second until it reaches length
        /// 30, then restarts as a new random vector.
        /// </summary>
        public Vector2 floatyMovement;
        /// <summary>
        /// Set on the first frame that has a session; afterwards, frames without a session leave
        /// the spore still.
        /// </summary>
        bool sessionInteraction = false;
        float targetFindTimer = 0;
        float lifeTimer;
        public override void fire(Missile missile)
        {
            this.simpleRendering = true;

            baseVelocity = RANDOM.getCirclePoint2((float)(30 + RANDOM.NextDouble() * 20));
            floatyMovement = RANDOM.getCirclePoint2(1);
            this.grid = missile.grid;
            this.lifeTimer = 400;
            this.visible = true;
        }
        public override bool fiddleWith(Missile missile, float elapsed, BattleSession session)
        {
            if (spent) return true;
            lifeTimer -= elapsed;
            // Expiry only sets spent; this frame still runs, and the next call returns true.
            if (lifeTimer <= 0)
                spent = true;
            if (session != null)
            {
                sessionInteraction = true;
                bool result = false;

                if (missile.target != null)
                {
                    // The lifetime drains a second time here, so chasing uses it up twice as fast,
                    // and fuel is pinned at 10 each frame.
                    lifeTimer -= elapsed;
                    missile.fuel = 10;
                    //target and travel to target
                    if (missile.target.grid != missile.grid)
                    {
                        missile.target = null;
                        if (missile.trail != null)
                            missile.trail.visible = false;
                        missile.trail = null;
                    }
                    else if (Vector2.Distance(missile.position, missile.target.position) > 1000)
                    {
                        missile.target = null;
                    }
                    else
                    {
                        missile.standardMissileBehavior(elapsed);

                        //missile damage
                        if (missile.bBox.Intersects(missile.target.bBox))
                        {
                            // The target is treated as a Ship, and a true result from
                            // missileCollision ends the spore.
                            if ((missile.target as Ship).missileCollision(missile, session))
                                spent = true;

                        }
                    }
                }
                else
                {
                    targetFindTimer += elapsed;
                    // Ships are scanned once per second. A trail is added only when the player's
                    // current ship is within 6000 units, and the first ship met within 300 units
                    // becomes the target, so the order of allShips decides ties.
                    if (targetFindTimer > 1)
                    {
                        targetFindTimer = 0;
                        foreach (Ship s in session.allShips.Values)
                        {

                            if (missile.trail == null)
                            {
                                if (s == PLAYER.currentShip)
                                {
                                    if (Vector2.Distance(missile.position, s.position) < 6000f)
                                        missile.applyTrail(session);
                                }

                            }

                            if (Vector2.Distance(missile.position, s.position) < 300f)
                            {
                                missile.target = s;
                                break;
                            }
                        }
                    }
                    Vector2 dir = baseVelocity +floatyMovement;
                    missile.rotationAngle = SCREEN_MANAGER.VectorToAngle(dir);
                    missile.position += dir * elapsed;
                    // The transform and bounding box are rebuilt here, because the position was
                    // changed by hand and later collision tests read bBox.
                    missile.transform = missile.getTransform(missile.position);
                    missile.bBox = Actor.calculateBoundingRectangle(new Rectangle(0, 0, missile.art.Width, missile.art.Height), missile.transform);

                    // Crossing ±100000 moves the spore into the next grid cell and shifts it by
                    // 200000. Example: X = 100010 becomes grid.X + 1 and X = -99990. result
                    // reports the cell change to the caller.
                    if (missile.position.X > 100000)
                    {
                        missile.grid.X++;
                        missile.position.X -= 200000;
                        result = true;
                    }
                    if (missile.position.X < -100000)
                    {
                        missile.grid.X--;
                        missile.position.X += 200000;
                        result = true;
                    }
                    if (missile.position.Y > 100000)
                    {
                        missile.grid.Y++;
                        missile.position.Y -= 200000;
                        result = true;
                    }
                    if (missile.position.Y < -100000)
                    {
                        missile.grid.Y--;
                        missile.position.Y += 200000;
                        result = true;
                    }
                    if (floatyMovement == Vector2.Zero)
                    {
                        floatyMovement = RANDOM.getCirclePoint2(1);
                    }
                    else
                    {
                        if (floatyMovement.Length() < 30)
                        {
                            floatyMovement += Vector2.Normalize(floatyMovement) * elapsed;
                        }
                        else
                        {
                            floatyMovement = RANDOM.getCirclePoint2(1);
                        }
                    }
                    if (missile.trail != null)
                        missile.trail.create(missile.position, true, dir, missile.rotationAngle);
                }
                return result;
            }
            else
            {
                // Without a session, the spore only drifts on its base velocity and wraps cells
                // the same way, and it returns false even on a cell change.
                if(sessionInteraction)
                    return false;
                missile.position += baseVelocity * elapsed;
                if (missile.position.X > 100000)
                {
                    missile.grid.X++;
                    missile.position.X -= 200000;
                }
                if (missile.position.X < -100000)
                {
                    missile.grid.X--;
                    missile.position.X += 200000;
                }
                if (missile.position.Y > 100000)
                {
                    missile.grid.Y++;
                    missile.position.Y -= 200000;
                }
                if (missile.position.Y < -100000)
                {
                    missile.grid.Y--;
                    missile.position.Y += 200000;
                }
                sessionInteraction = false;
                return false;
            }
        }

    }
}
