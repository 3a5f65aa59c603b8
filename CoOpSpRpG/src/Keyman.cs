/*
 * Three drone controllers steer a missile each frame through fiddleWith, which returns true to end
 * the drone's run and false to keep it going. fire copies the missile's position and rotation into
 * the controller's private state; each frame fiddleWith moves that private position and then
 * writes position and velocity back to the missile. The two combat controllers orbit a target ship
 * at a random offset, picking a new one every five seconds, and fire bullets through
 * session.localFireShot until fuel drops below 20, shots run out or a return is requested; then
 * they fly home and dock. The supply controller flies to a ship, sets its rearm or reload flag,
 * and then returns home.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Combat drone with three orders (returnHome, defend, attackRun), chosen again every frame
    /// from fuel, ammunition, returnRequested and the target ship's faction. It also lays a
    /// particle trail behind itself.
    /// </summary>
    public class RailDroneMissileController : DroneControlAnim
    {
        public TurretType shotType = TurretType.m_b_railarray;
        /// <summary>
        /// Seconds between shots; shotTimer adds up elapsed time and fires on the first frame it
        /// passes this value.
        /// </summary>
        public float shotRate = 0.42f;
        public uint muzzleFlash = 4u;
        /// <summary>
        /// Shots are allowed within twice this distance (400 by default), and up to half of it is
        /// added to the orbit radius in pickRandomSpot.
        /// </summary>
        public float attackRange = 200f;

        /// <summary>
        /// -1 means no trail particle has been added yet; after that it holds the last particle's
        /// id so the next particle links to it.
        /// </summary>
        private int prevID = -1;
        private DroneControlAnim.DroneOrder order;
        /// <summary>
        /// Compared with order so that the GUI colour and fade are reset only on the frame the
        /// order changes.
        /// </summary>
        private DroneControlAnim.DroneOrder prevOrder;
        private Color attackOrderColor = new Color(255, 10, 10, 255);
        private Color passiveOrderColor = new Color(155, 182, 185, 255);
        private Vector2 position;
        private Vector2 origin;

        /// <summary>
        /// Random jitter added to the aim point, set by shakeLaser before each aimed shot.
        /// </summary>
        private Vector2 internalSpotAddition;
        private Vector2 finalAimSpot;
        /// <summary>
        /// Current orbit offset from the target, in world units, relative to the target's position;
        /// relativeMoveSpot2 holds the previous offset so movement can blend from one to the other.
        /// </summary>
        private Vector2 relativeMoveSpot;
        private Vector2 relativeMoveSpot2;
        private Vector2 direction;
        private float rotation;
        /// <summary>
        /// Starts at 20, so the first attack or defend frame passes the 5-second check and picks an
        /// offset at once. Both offsets are zero before then, so a blend factor of 4 still gives
        /// zero.
        /// </summary>
        private float repositionTimer;
        private float shotTimer;
        private int shots;
        private const float dockRange = 10f;
        /// <summary>
        /// Last frame's drone position, used to derive the trail direction; it starts at the zero
        /// vector.
        /// </summary>
        Vector2 previousPosition;
        private float trailWidth;
        private Color trailStarCol;
        private Color trailEndCol;
        private Color lightColor;
        public int trailType;

        public RailDroneMissileController()
        {


            // Centre of the drone sprite, used as its rotation origin; the integer division rounds
            // odd sizes down, e.g. width 33 gives 16.
            origin = new Vector2((float)(SCREEN_MANAGER.GameArt[48].Width / 2), (float)(SCREEN_MANAGER.GameArt[48].Height / 2));
            shots = 60;
            // The trail width reuses the docking constant's value of 10.
            trailWidth = dockRange;
            trailStarCol = new Color(0.75f, 0.95f, 1f);
            trailEndCol = new Color(0.65f, 0.85f, 1f);

            simpleRendering = true;
            repositionTimer = 20f;
            if (PLAYER.currentSession != null)
            {
                lightColor = PLAYER.currentSession.lightColor;
            }
            else
            {
                lightColor = Color.White;
            }
        }

        /// <summary>
        /// Called at launch: gives the missile the drone sprite at scale 0.12, centred, and seeds
        /// the controller's position and rotation from the missile, so the first fiddleWith starts
        /// where the missile is.
        /// </summary>
        public override void fire(Missile missile)
        {
            missile.art = SCREEN_MANAGER.GameArt[48];
            missile.scale = 0.12f;
            missile.showsGUI = true;
            missile.artOrigin = origin;
            position = missile.position;
            rotation = missile.rotationAngle;
            grid = missile.grid;
            visible = true;

        }

        /// <summary>
        /// Does nothing when rendering is off. The first call starts a new trail and stores its id;
        /// each later call passes the previous id so the particles chain into one trail.
        /// </summary>
        public void createTrail(Vector2 pos, Vector2 direction)
        {
            if (!CONFIG.rendering)
            {
                return;
            }
            if (prevID == -1)
            {
                prevID = PARTICLE.cotrailSystems[0].addParticle(pos, direction, trailWidth, trailStarCol, trailEndCol);
            }
            else
            {
                prevID = PARTICLE.cotrailSystems[0].addParticle(pos, direction, trailWidth, prevID, trailStarCol, trailEndCol);
            }
        }

        /// <summary>
        /// The steps run in a fixed order: target check, fuel burn, order choice, GUI fade,
        /// movement and firing for the order, then writing the results back to the missile.
        /// </summary>
        public override bool fiddleWith(Missile missile, float elapsed, BattleSession session)
        {
            // With no target the run ends at once, with no docking, so returned stays unset.
            if (missile.target == null)
            {
                //target destroyed or somesuch

                return true;
            }

            //burn fuel
            if (missile.fuel > 0)
            {
                // Fuel is checked before it is reduced, so fuel of 0.1 with elapsed 0.5 becomes
                // -0.4 and the run ends on the next frame.
                missile.fuel -= elapsed;
            }
            else
            {
                return true;
            }

            //drones will self destruct if the missile is destroyed
            dogKicked += 1;

            //fuel reserve
            if (missile.fuel < 20 || shots <= 0 || returnRequested)
            {
                // The reserve rule wins over the faction-based orders: once fuel is below 20,
                // shots reach 0 or a return is requested, the drone heads home.
                order = DroneControlAnim.DroneOrder.returnHome;
                if (order != prevOrder)
                {
                    missile.colorGUI = passiveOrderColor;
                    missile.phaseGUI = 1;
                }
                prevOrder = order;
            }
            else
            {
                // GetType equality matches Ship exactly, not subclasses. For any other target,
                // order keeps last frame's value.
                if (missile.target.GetType() == typeof(Ship))
                {
                    // A target ship of the missile's own faction is escorted (defend); any other
                    // faction is attacked.
                    if (((Ship)missile.target).faction == missile.sourceFaction)
                    {

                        order = DroneControlAnim.DroneOrder.defend;
                        if (order != prevOrder)
                        {
                            missile.colorGUI = passiveOrderColor;
                            missile.phaseGUI = 1;
                        }
                    }
                    else
                    {
                        order = DroneControlAnim.DroneOrder.attackRun;
                        if (order != prevOrder)
                        {
                            missile.colorGUI = attackOrderColor;
                            missile.phaseGUI = 1;
                        }
                    }
                }


                prevOrder = order;
            }
            // phaseGUI counts down from 1 over about one second, and 1 - phaseGUI feeds the fade
            // curve. The result is clamped to 0..255 before it is cast to the alpha byte.
            if (missile.phaseGUI > 0)
            {
                missile.phaseGUI -= elapsed;
                missile.colorGUI.A = (byte)MathHelper.Clamp(WaywardExtensions.ToolBox.spikeInFadeOut(0, 140, 1 - missile.phaseGUI), 0, 255);
            }

            switch (order)
            {
                case DroneControlAnim.DroneOrder.returnHome:
                    // Without a home there is nowhere to dock, so the run ends.
                    if (home == null)
                    {
                        return true;
                    }
                    direction = home.position;
                    direction -= position;
                    missile.destination = home.position;
                    // The length check keeps Normalize away from the zero vector when the drone
                    // already sits on home's position.
                    if (direction.Length() > 0)
                    {
                        direction = Vector2.Normalize(direction) * missile.topSpeed;
                        position += direction * elapsed;
                    }
                    rotation = SCREEN_MANAGER.VectorToAngle(home.position - position);

                    // Within 10 units of home the drone counts as docked: returned is set and the
                    // run ends.
                    if (Vector2.Distance(home.position, position) < dockRange)
                    {
                        returned = true;
                        return true;
                    }
                    break;

                case DroneControlAnim.DroneOrder.attackRun:

                    // The blend factor grows from 0 to 1 as repositionTimer runs from 0 to 5. At
                    // 2.5 s it is 0.5, halfway between the old and new offset. Because the offset
                    // is relative to the target, the drone follows a moving target.
                    float actualLerp = repositionTimer / 5;

                    Vector2 relativePosCombined = new Vector2(MathHelper.Lerp(relativeMoveSpot2.X, relativeMoveSpot.X, actualLerp),
                        MathHelper.Lerp(relativeMoveSpot2.Y, relativeMoveSpot.Y, actualLerp));

                    direction = missile.target.position + relativePosCombined;

                    float dist = missile.topSpeed * elapsed;
                    // When the goal is closer than one frame's travel (e.g. topSpeed 100 × elapsed
                    // 0.016 = 1.6 units), the drone snaps onto it instead of overshooting and
                    // oscillating.
                    if (Vector2.Distance(direction, position) < dist)
                    {
                        position = direction;
                    }
                    else
                    {
                        direction -= position;
                        if (direction.Length() > 0)
                        {
                            direction = Vector2.Normalize(direction) * missile.topSpeed;
                            position += direction * elapsed;
                        }
                    }
                    // Faces the target's centre; aimAtSpot overwrites this rotation on frames that
                    // fire.
                    rotation = SCREEN_MANAGER.VectorToAngle(missile.target.position - position);
                    repositionTimer += elapsed;
                    // Every five seconds the offset is picked again, with a radius from the larger
                    // of the target's width and height. For non-Ship targets only the timer
                    // resets, and the old offsets stay.
                    if (repositionTimer > 5)
                    {
                        repositionTimer = 0;
                        //repoint
                        if (missile.target.GetType() == typeof(Ship))
                        {
                            Ship t = ((Ship)missile.target);
                            pickRandomSpot(Math.Max(t.Width, t.Height));
                        }
                    }
                    if (missile.target.GetType() == typeof(Ship))
                    {
                        missile.destination = missile.target.position;

                        // The drone's own side: home's faction when home is a Ship, otherwise the
                        // missile's source faction. Both branches overwrite the initial value. It
                        // is used to skip targets of the same faction and as the bullet's faction.
                        ulong targetFaction = CONFIG.deadShipFaction;

                        if (home != null && home.GetType() == typeof(Ship))
                        {
                            targetFaction = ((Ship)home).faction;
                        }
                        else
                        {
                            targetFaction = missile.sourceFaction;
                        }

                        Ship sh = (Ship)missile.target;

                        // shotTimer advances only while the target is in range, hostile and shots
                        // remain, and it resets after each shot.
                        if (Vector2.Distance(sh.position, position) < attackRange * 2 && sh.faction != targetFaction && shots > 0)
                        {
                            shotTimer += elapsed;
                            if (shotTimer > shotRate)
                            {
                                shotTimer = 0;

                                // Jitter spans half the smaller ship dimension: an 80×40 ship
                                // gives wide 20, so each axis is offset by about -10..10.
                                shakeLaser(Math.Min(sh.Width, sh.Height) / 2);
                                aimAtSpot(sh);



                                //add bullet
                                Bullet fireBullet;
                                fireBullet = BULLETBAG.makeBullet(shotType);
                                fireBullet.damageMod = 1;
                                fireBullet.aim = sh.position;
                                fireBullet.rotationAngle = rotation;
                                fireBullet.velocity = new Vector2();
                                // X = sin(a)·speed and Y = cos(a+π)·speed = -cos(a)·speed, so
                                // angle 0 points toward negative Y. For example, a = π/2 gives
                                // (speed, 0), pointing right.
                                fireBullet.velocity.X = (float)Math.Sin((double)fireBullet.rotationAngle) * fireBullet.speed;
                                fireBullet.velocity.Y = (float)Math.Cos((double)fireBullet.rotationAngle + Math.PI) * fireBullet.speed;
                                fireBullet.grid = grid;
                                fireBullet.sourceFaction = targetFaction;
                                fireBullet.position = position;
                                session.localFireShot(fireBullet);

                                // The muzzle flash is only created when rendering is on.
                                if (CONFIG.rendering)
                                {
                                    SimplePointAnim a = ANIMBAG.getSimpleAnim(muzzleFlash);
                                    a.position = fireBullet.position;
                                    a.velocity = Vector2.Zero;
                                    a.rotationAngle = fireBullet.rotationAngle;
                                    a.rotationVelocity = 0;
                                    session.animations.Add(a);
                                }
                                shots--;
                            }
                        }
                    }
                    break;
                // Holds the same blended orbit around a friendly ship and shoots down hostile
                // missiles near it.
                case DroneControlAnim.DroneOrder.defend:

                    float l = repositionTimer / 5;

                    Vector2 relativePosCombinedD = new Vector2(MathHelper.Lerp(relativeMoveSpot2.X, relativeMoveSpot.X, l),
                        MathHelper.Lerp(relativeMoveSpot2.Y, relativeMoveSpot.Y, l));

                    direction = missile.target.position + relativePosCombinedD;

                    float distD = missile.topSpeed * elapsed;
                    if (Vector2.Distance(direction, position) < distD)
                    {
                        position = direction;
                    }
                    else
                    {
                        direction -= position;
                        if (direction.Length() > 0)
                        {
                            direction = Vector2.Normalize(direction) * missile.topSpeed;
                            position += direction * elapsed;
                        }
                    }
                    rotation = SCREEN_MANAGER.VectorToAngle(missile.target.position - position);
                    repositionTimer += elapsed;
                    if (repositionTimer > 5)
                    {
                        repositionTimer = 0;
                        //repoint
                        if (missile.target.GetType() == typeof(Ship))
                        {
                            Ship t = ((Ship)missile.target);
                            pickRandomSpot(Math.Max(t.Width, t.Height));
                        }
                    }

                    //missiles need to defend rally points, like many units need to defend their home ship
                    if (shots > 0)
                    {
                        shotTimer += elapsed;
                        if (shotTimer > shotRate)
                        {
                            //look for missiles in range
                            Missile target = null;
                            // Linear scan that shrinks range to each closer hit, so the nearest
                            // hostile missile within 400 wins, and ties keep the earlier one.
                            // Distances are measured from missile.position, which still holds last
                            // frame's position until the write-back at the end.
                            float range = attackRange * 2;

                            for (int i = 0; i < session.allMissiles.Count; i++)
                            {
                                if (session.allMissiles[i].sourceFaction != missile.sourceFaction)
                                {
                                    float d = Vector2.Distance(session.allMissiles[i].position, missile.position);
                                    if (d < range)
                                    {
                                        target = session.allMissiles[i];

                                        range = d;
                                    }
                                }
                            }


                            if (target != null)
                            {
                                shotTimer = 0;
                                Bullet fireBullet;
                                fireBullet = BULLETBAG.makeBullet(shotType);

                                // Target position relative to the drone's missile, and the
                                // target's velocity, as inputs to the intercept time.
                                Vector2 t_t = target.position - missile.position;
                                Vector2 t_v = target.velocity;



                                float t_a = SCREEN_MANAGER.VectorToAngle(t_t) - missile.rotationAngle;
                                Console.getArcIndex(t_a);

                                float intercept_time = ConsoleThought.firstOrderInterceptTime(fireBullet.speed, t_t, t_v);


                                // Lead point: the target's position advanced by intercept_time
                                // times its velocity. A velocity of (40, 0) and a time of 0.5 put
                                // the aim 20 units ahead in X.
                                Vector2 targPos = target.position + (intercept_time * t_v);


                                //aim
                                shakeLaser(2);
                                aimAtSpot(targPos);

                                //add bullet

                                fireBullet.damageMod = 1;
                                fireBullet.aim = targPos;
                                fireBullet.rotationAngle = rotation;
                                fireBullet.velocity = new Vector2();
                                fireBullet.velocity.X = (float)Math.Sin((double)fireBullet.rotationAngle) * fireBullet.speed;
                                fireBullet.velocity.Y = (float)Math.Cos((double)fireBullet.rotationAngle + Math.PI) * fireBullet.speed;
                                fireBullet.grid = grid;
                                // Interception bullets take the missile's source faction, not the
                                // home-derived faction used in the attack branches.
                                fireBullet.sourceFaction = missile.sourceFaction;
                                fireBullet.position = position;
                                session.localFireShot(fireBullet);


                                SimplePointAnim a = ANIMBAG.getSimpleAnim(muzzleFlash);
                                a.position = fireBullet.position;
                                a.velocity = Vector2.Zero;
                                a.rotationAngle = fireBullet.rotationAngle;
                                a.rotationVelocity = 0;
                                session.animations.Add(a);
                                shots--;
                            }
                        }
                    }
                    // Defend is chosen only when the target ship's faction equals
                    // missile.sourceFaction. So this block can fire only when home is a Ship of a
                    // different faction. It shares shotTimer and shots with missile interception.
                    if (missile.target.GetType() == typeof(Ship))
                    {
                        missile.destination = missile.target.position;

                        ulong targetFaction = CONFIG.deadShipFaction;

                        if (home != null && home.GetType() == typeof(Ship))
                        {
                            targetFaction = ((Ship)home).faction;
                        }
                        else
                        {
                            targetFaction = missile.sourceFaction;
                        }

                        Ship sh = (Ship)missile.target;

                        if (Vector2.Distance(sh.position, position) < attackRange * 2 && sh.faction != targetFaction && shots > 0)
                        {
                            shotTimer += elapsed;
                            if (shotTimer > shotRate)
                            {
                                shotTimer = 0;

                                shakeLaser(Math.Min(sh.Width, sh.Height) / 2);
                                aimAtSpot(sh);



                                //add bullet
                                Bullet fireBullet;
                                fireBullet = BULLETBAG.makeBullet(shotType);
                                fireBullet.damageMod = 1;
                                fireBullet.aim = sh.position;
                                fireBullet.rotationAngle = rotation;
                                fireBullet.velocity = new Vector2();
                                fireBullet.velocity.X = (float)Math.Sin((double)fireBullet.rotationAngle) * fireBullet.speed;
                                fireBullet.velocity.Y = (float)Math.Cos((double)fireBullet.rotationAngle + Math.PI) * fireBullet.speed;
                                fireBullet.grid = grid;
                                fireBullet.sourceFaction = targetFaction;
                                fireBullet.position = position;
                                session.localFireShot(fireBullet);

                                SimplePointAnim a = ANIMBAG.getSimpleAnim(muzzleFlash);
                                a.position = fireBullet.position;
                                a.velocity = Vector2.Zero;
                                a.rotationAngle = fireBullet.rotationAngle;
                                a.rotationVelocity = 0;
                                session.animations.Add(a);
                                shots--;
                            }
                        }
                    }
                    break;
                default:
                    break;
            }

            // The write-back must come last. Velocity is derived from this frame's displacement,
            // e.g. 2 units in 0.02 s gives 100 units/s, so elapsed must be nonzero.
            missile.rotationAngle = rotation;
            missile.velocity = (position - missile.position) / elapsed;
            missile.position = position;
            //update trails

            createTrail(position, Vector2.Normalize(position - previousPosition));//calculate direction
            // Stored after the trail call, so the next frame's trail direction runs from this
            // frame's position.
            previousPosition = position;
            return false;
        }

        /// <summary>
        /// Sets the aim jitter on each axis from a random fraction of wide minus wide/2. The
        /// halving is integer division, so an odd wide like 5 subtracts 2.
        /// </summary>
        private void shakeLaser(int wide)
        {
            internalSpotAddition.X = (float)(RANDOM.NextDouble() * wide) - wide / 2;
            internalSpotAddition.Y = (float)(RANDOM.NextDouble() * wide) - wide / 2;
        }


        /// <summary>
        /// Moves the current offset into the previous slot so the blend starts from it. The new
        /// radius is wide plus up to half of attackRange (0–100), e.g. a 120-unit ship gives
        /// 120–220.
        /// </summary>
        private void pickRandomSpot(int wide)
        {
            relativeMoveSpot2 = relativeMoveSpot;
            relativeMoveSpot = RANDOM.getCirclePoint2(wide + attackRange * (float)(0.5 * RANDOM.NextDouble()));
        }

        /// <summary>
        /// Turns the drone toward the ship's centre plus the jitter; the next bullet takes this
        /// rotation.
        /// </summary>
        private void aimAtSpot(Ship t)
        {
            finalAimSpot = t.position + internalSpotAddition;
            rotation = SCREEN_MANAGER.VectorToAngle(finalAimSpot - position);
        }

        private void aimAtSpot(Vector2 t)
        {
            finalAimSpot = t + internalSpotAddition;
            rotation = SCREEN_MANAGER.VectorToAngle(finalAimSpot - position);
        }


        /// <summary>
        /// Draws nothing itself; fire puts the sprite on missile.art instead.
        /// </summary>
        public override void draw(SpriteBatch batch)
        {
        }
    }

    /// <summary>
    /// A simpler combat drone with no orders and no trail: it either returns home or orbits the
    /// target, and it shoots any target ship not of its home's faction. It draws its own sprite.
    /// </summary>
    public class BulletDroneMissileController : DroneControlAnim
    {
        public TurretType shotType = TurretType.f_b_machinegun1;
        public float shotRate = 0.5f;
        public uint muzzleFlash = 4u;
        public float attackRange = 200f;

        private Vector2 position;
        private Vector2 origin;

        private Vector2 internalSpotAddition;
        private Vector2 finalAimSpot;
        private Vector2 relativeMoveSpot;
        private Vector2 relativeMoveSpot2;
        private float rotation;
        private float repositionTimer;
        private float shotTimer;
        private int shots;
        private const float dockRange = 10f;

        public BulletDroneMissileController()
        {
            origin = new Vector2((float)(SCREEN_MANAGER.GameArt[48].Width / 2), (float)(SCREEN_MANAGER.GameArt[48].Height / 2));
            shots = 60;
            simpleRendering = true;
            repositionTimer = 20f;
        }


        /// <summary>
        /// Leaves the missile's art alone; this controller draws the sprite itself in draw.
        /// </summary>
        public override void fire(Missile missile)
        {
            position = missile.position;
            rotation = missile.rotationAngle;
            grid = missile.grid;
            visible = true;

        }

        public override bool fiddleWith(Missile missile, float elapsed, BattleSession session)
        {
            if (missile.target == null)
            {
                //target destroyed or somesuch

                return true;
            }


            //burn fuel
            if (missile.fuel > 0)
            {
                missile.fuel -= elapsed;
            }
            else
            {
                return true;
            }

            //drones will self destruct if the missile is destroyed
            dogKicked += 1;

            // Same reserve rule as the rail drone: fuel under 20, no shots or a requested return
            // sends the drone home. Home is read here without a null check.
            if (missile.fuel < 20 || shots <= 0 || returnRequested)
            {
                Vector2 direction = home.position;
                direction -= position;
                if (direction.Length() > 0)
                {
                    direction = Vector2.Normalize(direction) * missile.topSpeed;
                    position += direction * elapsed;
                }
                rotation = SCREEN_MANAGER.VectorToAngle(home.position - position);

                if (Vector2.Distance(home.position, position) < dockRange)
                {
                    returned = true;
                    return true;
                }
            }
            else
            {

                // The same five-second blend between the previous and current orbit offsets as in
                // the rail drone.
                float actualLerp = repositionTimer / 5;

                Vector2 relativePosCombined = new Vector2(MathHelper.Lerp(relativeMoveSpot2.X, relativeMoveSpot.X, actualLerp),
                    MathHelper.Lerp(relativeMoveSpot2.Y, relativeMoveSpot.Y, actualLerp));

                Vector2 direction = missile.target.position + relativePosCombined;

                float dist = missile.topSpeed * elapsed;
                if (Vector2.Distance(direction, position) < dist)
                {
                    position = direction;
                }
                else
                {
                    direction -= position;
                    if (direction.Length() > 0)
                    {
                        direction = Vector2.Normalize(direction) * missile.topSpeed;
                        position += direction * elapsed;
                    }
                }
                rotation = SCREEN_MANAGER.VectorToAngle(missile.target.position - position);
                repositionTimer += elapsed;
                if (repositionTimer > 5)
                {
                    repositionTimer = 0;
                    //repoint
                    if (missile.target.GetType() == typeof(Ship))
                    {
                        Ship t = ((Ship)missile.target);
                        pickRandomSpot(Math.Max(t.Width, t.Height));
                    }
                }
            }

            // The firing check runs in both movement branches, so a drone heading home for low
            // fuel can still shoot on the way if shots remain and the target is in range.
            if (missile.target.GetType() == typeof(Ship))
            {
                // Falls back to deadShipFaction when home is not a Ship, where the rail drone uses
                // the missile's source faction instead.
                ulong targetFaction = CONFIG.deadShipFaction;

                if (home != null && home.GetType() == typeof(Ship))
                {
                    targetFaction = ((Ship)home).faction;
                }

                Ship sh = (Ship)missile.target;

                if (Vector2.Distance(sh.position, position) < attackRange * 2 && sh.faction != targetFaction && shots > 0)
                {
                    shotTimer += elapsed;
                    if (shotTimer > shotRate)
                    {
                        shotTimer = 0;

                        shakeLaser(Math.Min(sh.Width, sh.Height) / 2);
                        aimAtSpot(sh);



                        //add bullet
                        Bullet fireBullet;
                        fireBullet = BULLETBAG.makeBullet(shotType);
                        fireBullet.damageMod = 1;
                        fireBullet.aim = sh.position;
                        fireBullet.rotationAngle = rotation;
                        fireBullet.velocity = new Vector2();
                        fireBullet.velocity.X = (float)Math.Sin((double)fireBullet.rotationAngle) * fireBullet.speed;
                        fireBullet.velocity.Y = (float)Math.Cos((double)fireBullet.rotationAngle + Math.PI) * fireBullet.speed;
                        fireBullet.grid = grid;
                        fireBullet.sourceFaction = targetFaction;
                        fireBullet.position = position;
                        session.localFireShot(fireBullet);

                        SimplePointAnim a = ANIMBAG.getSimpleAnim(muzzleFlash);
                        a.position = fireBullet.position;
                        a.velocity = Vector2.Zero;
                        a.rotationAngle = fireBullet.rotationAngle;
                        a.rotationVelocity = 0;
                        session.animations.Add(a);
                        shots--;
                    }
                }
            }

            // Velocity comes from this frame's displacement divided by elapsed. Rotation is kept
            // only in the controller, where draw reads it.
            missile.velocity = (position - missile.position) / elapsed;
            missile.position = position;
            return false;
        }

        private void shakeLaser(int wide)
        {
            internalSpotAddition.X = (float)(RANDOM.NextDouble() * wide) - wide / 2;
            internalSpotAddition.Y = (float)(RANDOM.NextDouble() * wide) - wide / 2;
        }

        private void pickRandomSpot(int wide)
        {
            relativeMoveSpot2 = relativeMoveSpot;
            relativeMoveSpot = RANDOM.getCirclePoint2(wide + attackRange * (float)(0.5 * RANDOM.NextDouble()));
        }

        private void aimAtSpot(Ship t)
        {
            finalAimSpot = t.position + internalSpotAddition;
            rotation = SCREEN_MANAGER.VectorToAngle(finalAimSpot - position);
        }
        /// <summary>
        /// Draws the drone sprite at its own position and rotation, at scale 0.12 around the
        /// centred origin.
        /// </summary>
        public override void draw(SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.GameArt[48], position, null, Color.White, rotation, origin, 0.12f, SpriteEffects.None, 0);
        }
    }


    /// <summary>
    /// Delivery drone: flies to a target ship at a fixed 60 units/s, flags it for rearming on
    /// contact, then flies back and docks.
    /// </summary>
    public class SupplyDroneControllerAnim : DroneControlAnim
    {
        private Vector2 position;
        private Vector2 origin;
        private float rotation;
        private bool delivered;
        /// <summary>
        /// Seconds since the first update; after 30 the drone turns home even if it has not
        /// delivered.
        /// </summary>
        private float duration;

        private const float dockRange = 10f;

        public SupplyDroneControllerAnim()
        {

            origin = new Vector2((float)(SCREEN_MANAGER.GameArt[48].Width / 2), (float)(SCREEN_MANAGER.GameArt[48].Height / 2));
            simpleRendering = true;
        }


        public override void fire(Missile missile)
        {
            // Resets the delivery state so a controller object can be fired again.
            delivered = false;
            position = missile.position;
            rotation = missile.rotationAngle;
            grid = missile.grid;
            visible = true;

        }
        public override void draw(SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.GameArt[48], position, null, Color.White, rotation, origin, 0.12f, SpriteEffects.None, 0);
        }

        public override bool fiddleWith(Missile missile, float elapsed, BattleSession session)
        {
            // A null target ends the run at once, without docking.
            if (missile.target == null)
            {
                //target destroyed or somesuch

                return true;
            }
            dogKicked += 1;
            // Measured before any movement this frame. The same distance serves both the 1000-unit
            // leash and the docking test on the way back.
            float dist = Vector2.Distance(home.position, position);
            if (dist > 1000)
            {
                // Straying more than 1000 units from home counts as delivered, so the drone turns
                // back without rearming anyone.
                delivered = true;
            }

            duration += elapsed;
            if (delivered || duration > 30 || returnRequested)
            {


                // Docking uses the home distance taken at the start of the frame, so the drone
                // docks one frame after it comes within 10 units.
                if (dist <= dockRange)
                {
                    returned = true;
                    return true;
                }
                Vector2 direction = home.position;
                direction -= position;
                if (direction.Length() > 0)
                {


                    // The fixed speed of 60 ignores the missile's topSpeed.
                    direction = Vector2.Normalize(direction) * 60;
                    position += direction * elapsed;
                }
            }
            else if (missile.target.GetType() == typeof(Ship))
            {
                Ship targetShip = ((Ship)missile.target);

                dist = Vector2.Distance(targetShip.position, position);
                // Contact within 10 units delivers the supply: a sound plays and delivered is set,
                // so the next frame starts the trip home.
                if (dist <= dockRange)
                {
                    SCREEN_MANAGER.GameSounds[67].playAt(position);

                    delivered = true;
                    // Ships with a cosm get the rearm flag; otherwise the reload flag is set on
                    // data, which is created first if missing.
                    if (targetShip.cosm != null)
                    {


                        targetShip.cosm.rearm = true;
                    }
                    else
                    {
                        if (targetShip.data == null)
                        {
                            targetShip.data = new CosmMetaData();
                        }
                        targetShip.data.reload = true;
                    }
                }
                else
                {
                    Vector2 direction = targetShip.position;
                    direction -= position;
                    if (direction.Length() > 0)
                    {


                        direction = Vector2.Normalize(direction) * 60;
                        position += direction * elapsed;
                    }
                }
            }

            // Writes the moved position back to the missile, with velocity derived from this
            // frame's displacement over elapsed.
            missile.velocity = (position - missile.position) / elapsed;
            missile.position = position;

            return false;
        }
    }
}
