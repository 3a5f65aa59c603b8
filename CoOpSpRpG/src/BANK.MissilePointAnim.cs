/*
 * Lets missiles carry custom behaviour through three hooks. fire runs at launch, fiddleWith runs
 * on every update and can end the missile, and shutDown hides the animation.
 * RepairDroneMissileController moves its own position and copies it back into the missile's
 * position and velocity on each update. It heads home when fuel drops below 20, when shots run out
 * or when a return is requested. Otherwise it drifts around its target. Within 200 units of a Ship
 * target it fires 100-step beam volleys. Every fifth step of a volley raises tile alpha in the
 * ship's pixel data and publishes the changes.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    //handles extra logic for missiles
    //charging up, special trails, etc
    public class MissilePointAnim : Animation
    {
        /// <summary>
        /// When true, the animation is drawn through the simpler draw passes named here; the repair
        /// drone sets it in its constructor.
        /// </summary>
        public bool simpleRendering; //use drawAdd/drawUnderAdd/drawOver

        //when  a missile launches, fire is called
        public virtual void fire(Missile missile) {}
        //fiddle with the missile's data. return true if the missile is destroyed by the animation
        //false if normal logic continues
        public virtual bool fiddleWith(Missile missile, float elapsed, BattleSession session) { return false; }
        //turn off the missile animation
        public virtual void shutDown() { this.visible = false; }
    }
    public class DroneControlAnim : MissilePointAnim
    {
        public enum DroneOrder : ushort
        {
            returnHome = 0,
            attackRun = 1,
            defend = 2,
            finishRun = 3
        }
        public enum FighterOrder : ushort
        {
            guardArea = 0,
            orbitArea = 1,
            attackShip = 2,
            guardShip = 3,
            orbitShip = 4,
            recall = 5,
            orbitGuardedShip = 6,
        }
        /// <summary>
        /// returned is set only after docking, returnRequested sends the drone home on its next
        /// update, and destroyed is set by shutDown.
        /// </summary>
        public bool returned;
        public bool returnRequested;
        public bool destroyed;
        //drones fly back to mothership.  Fighters fly back to nearest allied dock.
        public Actor home;
        /// <summary>
        /// Starts at 600 and is incremented once per repair-drone update.
        /// </summary>
        public int dogKicked = 600;
        /// <summary>
        /// Besides hiding the animation, marks the drone as destroyed so its state can be told
        /// apart from a drone that returned.
        /// </summary>
        public override void shutDown()
        {
            this.visible= false;
            destroyed = true;
        }
    }
    public class RepairDroneMissileController : DroneControlAnim
    {
        Vector2 position;
        Vector2 origin;
        Vector2 internalSpotAddition;
        Vector2 internalSpot;
        Vector2 finalAimSpot;
        Vector2 relativeMoveSpot;
        Vector2 relativeMoveSpot2;
        float rotation;
        float hitRot;
        /// <summary>
        /// Distance from the target ship's centre inside which volleys can start, and distance from
        /// home inside which the drone counts as docked.
        /// </summary>
        const float repRange = 200;
        const float dockRange = 10;

        //beam animation
        //timers, positions
        float inTimer;
        float outTimer;
        float repositionTimer;
        /// <summary>
        /// shots is the total number of beam steps the drone has left; volley counts down the steps
        /// of the current 100-step burst.
        /// </summary>
        int shots;
        int volley;
        bool beamActive;
        Vector2 artOriginIn;
        Vector2 artOriginOut;
        Vector2 hitOrigin;
        Vector2 emitOrigin;

        Vector2 glowAtten;

        Texture2D beamInner;
        Texture2D beamOuter;
        Texture2D beamHit;
        Texture2D beamEmit;
        Color inCol;
        Color outCol;
        Color hitCol;

        Rectangle artScalerIn;
        Rectangle artScalerOut;
        Vector2 wideScaleIn;
        Vector2 wideScaleOut;

        /// <summary>
        /// Counts consecutive updates on which three random tile picks all failed.
        /// </summary>
        int failCount;

        public RepairDroneMissileController()
        {
            origin = new Vector2(SCREEN_MANAGER.GameArt[48].Width / 2,SCREEN_MANAGER.GameArt[48].Height / 2);
            // 3000 beam steps allow 30 full volleys, because a volley starts only when at least
            // 100 shots remain.
            shots = 3000;
            glowAtten = new Vector2(1.6f, 40f);
            inCol = Color.Green;
            outCol = Color.Green;
            hitCol = Color.Green;

            simpleRendering = true;
            beamInner = SCREEN_MANAGER.GameArt[64];
            beamOuter = SCREEN_MANAGER.GameArt[67];
            beamEmit = SCREEN_MANAGER.AnimSheets[6];
            beamHit = SCREEN_MANAGER.AnimSheets[6];
            artScalerIn = new Rectangle(0, 0, beamInner.Width, 0);
            artScalerOut = new Rectangle(0, 0, beamOuter.Width, 0);
            artOriginIn = new Vector2(beamInner.Width/2, 0);
            artOriginOut = new Vector2(beamOuter.Width / 2, 0);
            emitOrigin = new Vector2(beamEmit.Width / 2, beamEmit.Height / 2);
            hitOrigin = new Vector2(beamHit.Width / 2, beamHit.Height / 2);
            // The x scale squeezes each beam texture to a fixed on-screen width: 2 pixels for the
            // inner strip and 5 for the outer one.
            wideScaleIn = new Vector2(2f/beamInner.Width,1);
            wideScaleOut = new Vector2(5f / beamOuter.Width, 1);
            // Starting above 5 makes the first orbit update roll the timer over at once. With both
            // move spots still zero the drift offset is zero, and a Ship target then gets a fresh
            // spot immediately.
            repositionTimer = 20f;
        }

        /// <summary>
        /// Gives the missile the drone art, scale and GUI flag, and copies its launch position and
        /// angle. From here on the controller owns the movement.
        /// </summary>
        public override void fire(Missile missile)
        {
            missile.art = SCREEN_MANAGER.GameArt[48];
            missile.scale = 0.12f;
            missile.showsGUI = true;

            missile.artOrigin = origin;
            position = missile.position;

            rotation = missile.rotationAngle;

            this.grid = missile.grid;
            this.visible = true;
        }

        public override bool fiddleWith(Missile missile, float elapsed, BattleSession session)
        {
            // A true result ends the missile, so losing the target or running out of fuel finishes
            // the drone.
            if (missile.target == null)
                return true;
                
            //if fuel runs out, deactivate
            if (missile.fuel > 0)
                missile.fuel -= elapsed;
            else return true;

            dogKicked += 1;
            // Cleared every update, so the beam is lit and drawn only on updates where a volley
            // step actually runs.
            this.beamActive = false;
            // Return home when fuel drops below 20, when fewer than 1 shot remains, or when a
            // repair scan found nothing.
            if (missile.fuel < 20 || shots <= 0 || returnRequested)
            {
                //return home
                Vector2 vveccc = home.position;
                vveccc -= position;
                // Skips the move when already exactly at home, which avoids normalising a zero
                // vector.
                if (vveccc.Length() > 0)
                {
                    vveccc = Vector2.Normalize(vveccc) * (missile.topSpeed);
                    position += vveccc * elapsed;
                }
                rotation = SCREEN_MANAGER.VectorToAngle(home.position - position);
                //check docked condtion
                if (Vector2.Distance(home.position, position) < dockRange)
                {
                    returned = true;
                    return true;
                }

            }
            else
            {
                
                //sit around target and repair.  Periodically move to a new spot, maybe on a timer or hovering a certain distance from target
                float percentAlong = repositionTimer / 5;

                Vector2 holder = new Vector2(MathHelper.Lerp(relativeMoveSpot2.X, relativeMoveSpot.X, percentAlong), MathHelper.Lerp(relativeMoveSpot2.Y, relativeMoveSpot.Y, percentAlong));
                Vector2 vvec = missile.target.position + holder;
                float movement = missile.topSpeed * elapsed;
                // If the goal is within one step's travel, snap to it instead of overshooting and
                // moving back.
                if (Vector2.Distance(vvec, position) < movement)
                    position = vvec;
                else
                {
                    vvec -= position;
                    if (vvec.Length() > 0)
                    {
                        vvec = Vector2.Normalize(vvec) * (missile.topSpeed);
                        position += vvec * elapsed;
                    }
                }

                rotation = SCREEN_MANAGER.VectorToAngle(missile.target.position - position);

                
                repositionTimer += elapsed;
                if (repositionTimer > 5)
                {
                    repositionTimer = 0f;
                    // New drift offsets are picked only for Ship targets and are scaled to the
                    // ship's top image width; other targets keep the last offset.
                    if(missile.target.GetType() == typeof(Ship))
                    {
                        Ship shippy = missile.target as Ship;
                        pickRandomSpot(shippy.top.Width);
                    }
                }
            }

            if (missile.target.GetType() == typeof(Ship))
            {
                Ship targetShip = missile.target as Ship;
                //check distance.  If repair distance ok, then pick a target tile and attempt to repair
                if (Vector2.Distance(targetShip.position, position) < repRange)
                {
                    // A new volley needs a repairable tile. After more than 240 failed random
                    // picks, one full scan runs, and if that also fails the drone asks to return
                    // home.
                    if (volley == 0 && shots >= 100)
                    {
                        if (tryRandomSpot(targetShip))
                        {
                            volley = 100;
                            failCount = 0;
                        }
                        else
                        {
                            failCount += 1;
                            if (failCount > (4 * 60))
                            {
                                if (tryEverySpot(targetShip))
                                {
                                    volley = 100;
                                    failCount = 0;
                                }
                                else returnRequested = true;
                            }
                        }
                    }

                    else if (volley > 0)
                    {
                        beamActive = true;

                        //a repair cycle on every fifth step of the volley
                        if (volley % 5 == 0)
                        {
                            //readjust final aim by a slight random amount
                            shakeLaser();
                            //do the repair on the visual map
                            doRepair(targetShip);
                        }

                        aimAtSpot(targetShip);
                        prepareBeam(elapsed);
                        volley -= 1;
                        shots -= 1;
                    }

                }
            }



            // Velocity is derived from this update's displacement, so the missile's reported
            // motion matches the controller's movement.
            missile.velocity = (position - missile.position) / elapsed;
            missile.position = position;
            return false;
        }

        private void shakeLaser()
        {
            // Jitters the aim point by up to 3 pixels on each axis.
            internalSpotAddition.X = (float)(RANDOM.NextDouble() * 6.0d) - 3.0f;
            internalSpotAddition.Y = (float)(RANDOM.NextDouble() * 6.0d) - 3.0f;
        }

        private void pickRandomSpot(int wide)
        {
            // Keeps the old offset as the blend start, then picks a new one in [−wide, wide) on
            // each axis.
            relativeMoveSpot2 = relativeMoveSpot;
            relativeMoveSpot.X = (float)(RANDOM.NextDouble() * (wide * 2)) - wide;
            relativeMoveSpot.Y = (float)(RANDOM.NextDouble() * (wide * 2)) - wide;
        }

        private bool tryRandomSpot(Ship t)
        {
            // Makes up to three random guesses. A pixel qualifies when the combined top and bottom
            // alpha is above 0 and below 510, meaning the layers are not both empty and not both
            // full, and its bottom colour is not the one excluded RGB value.
            int tryFind = RANDOM.Next(t.topD.Length);
            for (int count = 0; count < 3; count += 1)
            {
                int adder = t.botD[tryFind].A + t.topD[tryFind].A;
                if (adder > 0 && adder < 510)
                {
                    Color temp = t.botD[tryFind];

                    if (temp.R != 10 || temp.G != 116 || temp.B != 255)
                    {
                        // Converts the flat pixel index to coordinates; with width 100, index 2345
                        // gives x 45, y 23.
                        internalSpot.X = tryFind % t.top.Width;
                        internalSpot.Y = tryFind / t.top.Width;
                        return true;
                    }
                }
                tryFind = RANDOM.Next(t.topD.Length);
            }
            return false;
        }

        private bool tryEverySpot(Ship t)
        {
            
            // Scans pixels in index order and takes the first one that passes the same test as
            // tryRandomSpot.
            for (int count = 0; count < t.botD.Length; count += 1)
            {
                int adder = t.botD[count].A + t.topD[count].A;
                if (adder > 0 && adder < 510)
                {
                    Color temp = t.botD[count];

                    if (temp.R != 10 || temp.G != 116 || temp.B != 255)
                    {
                        internalSpot.X = count % t.Width;
                        internalSpot.Y = count / t.Width;
                        return true;
                    }
                }
            }
            return false;
        }

        private void aimAtSpot(Ship t)
        {

            Matrix orient = Matrix.CreateRotationZ(t.rotationAngle);
            // Maps the chosen pixel plus jitter to world space: shift by the ship's art origin,
            // rotate by the ship's angle, then add the ship's position.
            finalAimSpot = t.position + Vector2.Transform((internalSpot + internalSpotAddition - t.artOrigin), orient);
            rotation = SCREEN_MANAGER.VectorToAngle(finalAimSpot - position);
            // hitRot points from the aim spot back toward the drone and is used to orient both
            // beam strips and the hit glow.
            hitRot = SCREEN_MANAGER.VectorToAngle(position - finalAimSpot);
        }

        private void prepareBeam(float elapsed)
        {
            // Beam strips are stretched to the drone-to-target distance by setting the source
            // height.
            artScalerIn.Height = (int)Vector2.Distance(position, finalAimSpot);
            artScalerOut.Height = artScalerIn.Height;

            // The inner strip scrolls 120 source pixels per second and the outer one 240. At 1/60
            // s per update, that is 2 and 4 pixels per update.
            inTimer += elapsed * 120.0f;
            outTimer += elapsed * 240.0f;

            //re-locate the scaler Y value to scroll it
            if (inTimer >= 1.0f)
            {
                artScalerIn.Y -= (int)inTimer;
                inTimer = 0;
            }
            if (outTimer >= 1.0f)
            {
                artScalerOut.Y -= (int)outTimer;
                outTimer = 0;
            }
        }

        private void doRepair(Ship t)
        {
            // Stamps the first damage map as a brush centred on the aim spot and turned to the
            // drone's rotation, and maps it into the ship's pixel grid through the inverse of the
            // ship's transform.
            Matrix ship2Cell;
            int scale = 0;
            
            
            int x;
            int y;
            Color botRef;
            Color topRef;

            //do the translation
            ProceduralDamageMap map = BULLETBAG.damageMaps[0];
            // The brush is square, scale cells per side, and the first translation centres it on
            // the aim spot.
            scale = BULLETBAG.damageMaps[0].width;
            //create a transformation for polygon-local coords with rotation and move to aim spot
            ship2Cell = Matrix.CreateTranslation(new Vector3(-scale / 2, -scale / 2, 0f)) *
                Matrix.CreateRotationZ(rotation) *
                Matrix.CreateTranslation(new Vector3(finalAimSpot, 0f)) *
                Matrix.Invert(t.transform);
            //after this transform, transform the east, south, and origin vectors (done by transformation, centered at grid start)
            Vector2 xTrans = Vector2.TransformNormal(Vector2.UnitX, ship2Cell);
            Vector2 yTrans = Vector2.TransformNormal(Vector2.UnitY, ship2Cell);
            Vector2 startOrigin = Vector2.Transform(Vector2.Zero, ship2Cell);
            Vector2 damageReg = startOrigin;
            SpriteUpdate outgoing = SpriteUpdate.newPooled();
            for (int row = 0; row < scale; row += 1)
            {
                Vector2 rowBegin = damageReg;
                for (int col = 0; col < scale; col += 1)
                {
                    x = (int)Math.Round(rowBegin.X);
                    y = (int)Math.Round(rowBegin.Y);
                    // Each brush cell restores half of its damage value as alpha.
                    uint val = map.getDamage(col, row) / 2;

                    // Skips empty brush cells and cells that land outside the ship's pixel grid.
                    if (val > 0 && 0 <= x && x < t.Width && 0 <= y && y < t.Height)
                    {
                        topRef = t.topD[x + y * t.Width];
                        botRef = t.botD[x + y * t.Width];
                        if (botRef.R != 10 || botRef.G != 116 || botRef.B != 255)
                        {
                            int castVal = botRef.R + botRef.B + botRef.G;
                            // Pure black bottom pixels are left alone.
                            if (castVal > 0)
                            {
                                // Repair fills the bottom layer's alpha first; only the part that
                                // does not fit spills over into the top layer.
                                if (255 - botRef.A >= val)
                                {
                                    byte vvvv = (byte)(val);
                                    botRef.A += vvvv;
                                    outgoing.add(x + y * t.Width, false, false, vvvv);
                                    //update them!
                                    t.botD[x + y * t.Width] = botRef;
                                }
                                else
                                {
                                    // For example, bottom alpha 250 and val 20 give adj 5: the
                                    // bottom becomes 255 and 15 is left for the top. A top alpha
                                    // of 100 then becomes 115.
                                    byte adj = (byte)(255 - botRef.A);
                                    if (adj > 0)
                                    {
                                        val -= adj;
                                        outgoing.add(x + y * t.Width, false, false, adj);
                                        botRef.A = 255;
                                        t.botD[x + y * t.top.Width] = botRef;
                                    }

                                    adj = (byte)(255 - topRef.A);
                                    // The top layer's alpha is capped at 255; any remainder beyond
                                    // that is dropped.
                                    if (adj >= val)
                                    {
                                        byte vvvv = (byte)(val);
                                        topRef.A += vvvv;
                                        outgoing.add(x + y * t.Width, true, false, vvvv);
                                        t.topD[x + y * t.bot.Width] = topRef;
                                    }
                                    else
                                    {
                                        outgoing.add(x + y * t.Width, true, false, adj);
                                        topRef.A = 255;
                                        t.topD[x + y * t.bot.Width] = topRef;
                                    }
                                }
                            }
                        }
                    }
                    rowBegin += xTrans;
                }
                damageReg += yTrans;
            }
            // The recorded per-pixel alpha changes go to clients in one update, and both layers
            // are flagged as changed.
            t.publisher.publishClient(outgoing);
            t.dataChangedT = true;
            t.dataChangedB = true;
        }
        
         /// <summary>
         /// Adds lights at both ends of the beam, but only on updates where a volley step ran.
         /// </summary>
         public override void bid()
        {
            if (beamActive)
            {
                LIGHTBAG.bid(position, outCol, glowAtten);
                LIGHTBAG.bid(finalAimSpot, outCol, glowAtten);
            }
        }

        /// <summary>
        /// Draws the inner and outer beam strips from the drone toward the aim spot, a glow at the
        /// drone and a glow where the beam hits.
        /// </summary>
        public override void drawAdd(SpriteBatch batch)
        {
            if (beamActive)
            {
                batch.Draw(beamInner, position, artScalerIn, inCol, hitRot, artOriginIn, wideScaleIn, SpriteEffects.None, 0f);
                batch.Draw(beamOuter, position, artScalerOut, outCol, hitRot, artOriginOut, wideScaleOut, SpriteEffects.None, 0f);
                batch.Draw(beamEmit, position, null, inCol, rotation, emitOrigin, 0.2f, SpriteEffects.None, 0f);
                batch.Draw(beamHit, finalAimSpot, null, hitCol, hitRot, hitOrigin, 0.2f, SpriteEffects.None, 0f);
            }
        }
    }
}
