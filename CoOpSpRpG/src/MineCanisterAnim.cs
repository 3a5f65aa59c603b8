/*
 * Steers a mine-canister bullet along a circular arc to its aim point, then bursts it into quick
 * mines. On the first visible update fiddleWith clamps the aim's angle and range, fits a circle
 * through the launch spot, the clamped target and a mirrored point, and derives flight time, turn
 * rate and a 21-point preview arc; later updates turn the velocity along that arc and count the
 * time down. When it runs out, Detonate adds an explosion and records the bullet, after which step
 * hides the animation and fires 24 quick mines from there.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

using CoOpSpRpG;
using WaywardExtensions;



namespace CoOpSpRpG
{
    public class MineCanisterAnim : BulletPointAnim
    {

        float timer = 0;

        /// <summary>
        /// Set by Detonate; while it is non-null, step hides the animation and fires the mine burst
        /// from this bullet's position.
        /// </summary>
        protected Bullet detonateNow;

        /// <summary>
        /// Things to Draw
        /// </summary>
        protected Color guiColor = new Color(197, 250, 255, 40);

        /// <summary>
        /// Remaining flight time rounded to one decimal, drawn at targetPos by drawAdd.
        /// </summary>
        protected string ETAtimer = "";
        protected Vector2 targetPos;
        /// <summary>
        /// The three points the arc circle is fitted through: target, launch spot and mirrored
        /// deflection point.
        /// </summary>
        protected Vector2 testpoint1, testpoint2, testpoint3;

        protected float maxRange = 3000;
        protected float minRange = 200;
        protected float maxDivergence = 0.32f;

        float prevDist = 100000000;
        protected float flashScale;

        bool fired = false;

        /// <summary>
        /// Preview arc of 21 points around Center, filled once when the flight is planned and drawn
        /// by drawLine.
        /// </summary>
        Vector2[] linePoints;
        Vector2 Center;
        float rotationRate;
        /// <summary>
        /// Seconds left until detonation, counted down by each update.
        /// </summary>
        float lifeSpan;

        public MineCanisterAnim(float minRange, float maxRange, float maxDivergence)
        {
            this.maxDivergence = maxDivergence;
            this.maxRange = maxRange;
            this.minRange = minRange;
            linePoints = new Vector2[21];
            showBullet = true; visible = true;
            prevDist = 100000000;
            timer = 0;
        }

        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {

            if (visible == true)
            {
                // Planning runs on the first visible update only; fired keeps the arc from being
                // recomputed later.
                if (!fired) //Set target range
                {
                    Vector2 dist = bullet.aim - bullet.position;
                    Vector2 velocityDir = Vector2.Normalize(bullet.velocity);
                    float dist2 = Vector2.Distance(bullet.aim, bullet.position);

                    float vecAngle = MathHelper.WrapAngle(SCREEN_MANAGER.VectorToAngle(dist));
                    float ballisticAngle = SCREEN_MANAGER.VectorToAngle(velocityDir);
                    ballisticAngle = MathHelper.WrapAngle(ballisticAngle);

                    // Clamps the aim's bearing to within maxDivergence of the current heading;
                    // heading 0, target bearing 1.0 rad and maxDivergence 0.32 give newAIM 0.32.
                    // Wrapping the difference first picks the short way round across the ±π seam.
                    float newAIM = ballisticAngle + MathHelper.Clamp(MathHelper.WrapAngle(vecAngle - ballisticAngle), -maxDivergence, maxDivergence);

                    dist = SCREEN_MANAGER.AngleToVector(newAIM); dist.Normalize();
                    // Range is clamped as well, so a target 100 units away with minRange 200 is
                    // pushed out to 200 along the clamped direction.
                    dist2 = MathHelper.Clamp(dist2, minRange, maxRange);

                    bullet.aim = bullet.position + dist * dist2;

                    Vector2 _Targ = bullet.aim;
                    targetPos = _Targ;

                    Vector2 _AIMDIR = dist;

                    Vector2 _velPerp = new Vector2(-velocityDir.Y, velocityDir.X);
                    Vector2 _velInverse = -_AIMDIR;
                    // Reflecting the reversed aim direction across the heading axis puts
                    // deflectionPointB at the target's mirror image across the line through the
                    // launch spot perpendicular to the heading, so the fitted circle's center lies
                    // on that perpendicular and the circle is tangent to the current heading at
                    // launch.
                    Vector2 _bounceoptB = _velInverse - 2 * Vector2.Dot(_velInverse, _velPerp) * _velPerp;

                    Vector2 deflectionPointB = bullet.position + _bounceoptB * dist2;

                    testpoint1 = _Targ;
                    testpoint2 = bullet.position;
                    testpoint3 = deflectionPointB;

                    float r;
                    Vector2 p;

                    // FindCircle gives the center p and radius r of the circle through the three
                    // points; the bullet follows it from the launch spot to the target.
                    WaywardExtensions.ToolBox.FindCircle(_Targ, bullet.position, deflectionPointB, out p, out r);

                    Center = p;

                    Vector2 dist1 = (Center - _Targ);
                    Vector2 dist2m = (Center - bullet.position);

                    dist1.Normalize();
                    dist2m.Normalize();

                    float angle2Targ = MathHelper.WrapAngle(SCREEN_MANAGER.VectorToAngle(dist1));

                    float newbullAngle = SCREEN_MANAGER.VectorToAngle(dist2m);
                    newbullAngle = MathHelper.WrapAngle(newbullAngle);

                    // Arc length from launch spot to target is the angle between the two radii
                    // times r; r = 1000 and 0.64 rad give q = 640.
                    float q = Math.Abs(MathHelper.WrapAngle(Math.Abs(angle2Targ - newbullAngle)) * r);


                    // Flight time is arc length over speed, e.g. 640 / 320 = 2 s; the bullet's own
                    // lifespan gets 2 s more so the countdown, not expiry, ends the flight.
                    lifeSpan = q / bullet.speed;
                    bullet.lifespan = lifeSpan + 2f;
                    float deltaTheta = (newAIM - ballisticAngle);
                    deltaTheta = MathHelper.WrapAngle(deltaTheta);
                    // deltaTheta is the angle between the heading and the chord to the target,
                    // which is half of a circular arc's total heading change.
                    rotationRate = deltaTheta / lifeSpan;

                    // Angular step between preview points: the arc spans 2·deltaTheta around the
                    // center, split into 21 steps.
                    float o = (MathHelper.WrapAngle(deltaTheta) * 2f) / (float)linePoints.Length;

                    float displacementStart = SCREEN_MANAGER.VectorToAngle(bullet.position - Center);
                    displacementStart = MathHelper.WrapAngle(displacementStart);


                    for (int i = 0; i < linePoints.Length - 1; i++)
                    {
                        linePoints[i] = p + SCREEN_MANAGER.AngleToVector(o * i + displacementStart) * r;
                    }

                    linePoints[20] = p + SCREEN_MANAGER.AngleToVector(o * 21 + displacementStart) * r;


                    fired = true;
                }

                timer += elapsed;
                lifeSpan -= elapsed;

                // Spins the sprite at 3 rad/s regardless of its heading.
                bullet.rotationAngle = timer * 3;
                ETAtimer = Math.Round(lifeSpan, 1).ToString();

                // Pulses between 0 and 0.4 with a period of about 1.26 s (2π/5), resting at 0
                // during the sine's negative half.
                flashScale = Math.Max(0f, (float)Math.Sin(timer * 5)) * 0.4f;

                Vector2 dir = Vector2.Normalize(bullet.velocity);

                float velAngle = SCREEN_MANAGER.VectorToAngle(dir);
                // Moves negative angles into [0, 2π) before the turn is added.
                if (velAngle < 0)
                {
                    velAngle += MathHelper.TwoPi;
                }

                // The heading turns by 2·rotationRate per second, so across lifeSpan it rotates
                // 2·deltaTheta, matching the arc's full heading change.
                float angularDistance = rotationRate * elapsed * 2;

                dir = SCREEN_MANAGER.AngleToVector(velAngle + angularDistance);
                position = bullet.position;

                // Speed is kept; only the direction changes.
                bullet.velocity = dir * bullet.speed;

                // Fires on the update where less than one frame's time remains, zeroing the
                // bullet's lifespan at the same moment.
                if (lifeSpan <= elapsed)
                {
                    bullet.lifespan = 0;
                    Detonate(session, bullet);
                }
            }
        }

        public virtual void Detonate(BattleSession session, Bullet bullet)
        {
            // Explosion at the bullet's spot with zero velocity on the bullet's grid; the mine
            // burst itself is left to step.
            ExplosionRev3 detonate = new ExplosionRev3(ExplosionType.small_missile, bullet.position, Vector2.Zero, bullet.grid);

            session.animations.Add(detonate);
            detonateNow = bullet;
        }

        public override void step(float elapsed, BattleSession session)
        {
            if (detonateNow != null)
            {
                visible = false;

                if (CONFIG.sound == true)
                {
                    SCREEN_MANAGER.GameSounds[22].playAt(detonateNow.position);
                }

                int numberOfProjectiles = 6 * 4;

                for (int i = 0; i < numberOfProjectiles; i++)
                {
                    Bullet newbullet = BULLETBAG.makeBullet(TurretType.x_x_quickMine);
                    newbullet.position = detonateNow.position;

                    newbullet.rotationAngle = (float)(Math.PI * 2 * RANDOM.NextDouble());
                    newbullet.speed = (float)RANDOM.getRandomNumber(80, 175);
                    newbullet.velocity = new Vector2();
                    // Since cos(a+π) = −cos a, velocity is (sin a, −cos a)·speed; a = 0 sends a
                    // mine toward negative Y, at a random speed of 80–175.
                    newbullet.velocity.X = (float)Math.Sin(newbullet.rotationAngle) * newbullet.speed;
                    newbullet.velocity.Y = (float)Math.Cos(newbullet.rotationAngle + Math.PI) * newbullet.speed;
                    // Each mine carries the parent bullet's faction, source ID and grid.
                    newbullet.sourceFaction = detonateNow.sourceFaction;
                    newbullet.sourceID = detonateNow.sourceID;
                    newbullet.grid = detonateNow.grid;

                    // Shots go through the player's current session, not the session passed to
                    // step; any animation the mine has is queued there too.
                    PLAYER.currentSession.localFireShot(newbullet);

                    if (newbullet.anim != null)
                        PLAYER.currentSession.newAnims.Enqueue(newbullet.anim);
                }
            }
        }
        public override void drawAdd(SpriteBatch batch)
        {
            var flash = new Rectangle(128 * 3, 128, 128, 128);
            var origin = new Vector2(128 / 2, 128 / 2);

            // Sprite cell at (384, 128) drawn centred on its 64,64 origin, tinted red and scaled
            // by flashScale, so it disappears while the pulse sits at 0.
            batch.Draw(SCREEN_MANAGER.GameArt[138], new Vector2(position.X, position.Y), flash, new Color(255, 50, 50), 0, origin, 1 * flashScale, SpriteEffects.None, 1);

            batch.DrawString(SCREEN_MANAGER.FF14, ETAtimer, targetPos, guiColor);
        }

        public override void drawLine(LineBatch line)
        {
            // Writes alpha 100 into the shared guiColor field, which the ETA text in drawAdd also
            // uses from then on.
            guiColor.A = 100;
            line.Draw(linePoints, guiColor, 4f);
        }

        public static Queue<MineCanisterAnim> storage = new Queue<MineCanisterAnim>();



    }



}
