using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using Lidgren.Network;

namespace CoOpSpRpG
{
    //Missile: any ordnance that can target
    public class Missile : Actor
    {
        //graphics const
        public Texture2D art;
        //distorts rendering to imitate shock on impact
        public float scale = .25f;

        //weapon specific
        public ExplosionType explosion;
        Random randomGen;//ships use less accurate lead ahead for turreting
        public static byte[] defaultCollisionData;//colmap for .25 scale
        public byte[] collisionData;
        public ushort collisionHeight;
        public ushort collisionWidth;
        public static ushort defaultCollisionHeight;
        public static ushort defaultCollisionWidth;
        public WeaponEffectType effect;
        public float explosivePercent = 0.8f;
        public float shieldDamageMulti = 1f;
        public float armorDamageMulti = 1f;
        public float acceleration = 20;
        public float radius = 6;
        public static int hitSound;
        public static int hitInSound;

        //targeting info
        public Actor target;
        public bool smartLaunch = true;
        public Vector2 internalSpot = Vector2.Zero;
        public float fuel, rotationSpeed, topSpeed, desiredHeading;
        public float randDelay;//during smart launch, so multiple missiles spread out

        //sourece faction for nullifying damage between allied missiles, minelayers, and their ships
        public ulong sourceFaction, sourceID;

        //viewing info (so client can interpolate and anytime or prediction can function)
        public Vector2 lastPos;
        public float launchSpeed;
        public bool showsGUI;
        public float phaseGUI;
        public Color colorGUI;

        //retargeting info
        public int trailType;
        public bool retargeting;
        bool rotationBoost;
        const float mininumRetDuration = 1.5f;
        const float maximumRetDuration = 5.0f;
        float retargetingTimer;

        //trail stuff
        public MissileTrailRev2 trail;//null if external render
        public bool drawNormal;

        //customization fire logics 
        public byte hp;//for shieldy missiles, pd-killable
        public MissilePointAnim controller;

        public MissileType type;

        //micro management
        float spotSwitchTimer;
        public Vector2 destination;// when server fired a missile timestamped in the past

        private double creationTimestamp;
        private double age;

        public Missile(Texture2D sourceArt)
        {
            art = sourceArt;
            artOrigin = new Vector2(art.Width / 2, art.Height / 2);
            initRandomGen((ulong)RANDOM.Next());
        }

        //source ID helps us generate a unique seed for random num generation, for networking
        public void initRandomGen(ulong seed)
        {
            // Masking with int.MaxValue keeps only the low 31 bits, so the cast to int is never
            // negative; seeds differing only above bit 30 give the same sequence.
            ulong hash = int.MaxValue;
            int ID = (int)(seed & hash);
            randomGen = new Random(ID);
            // randDelay falls in [0,1) seconds and is drawn first, so two peers seeding with the
            // same id agree on the launch spread.
            randDelay = (float)(randomGen.NextDouble());
        }

        public void initVelocity(float rot)
        {
            rotationAngle = rot;
            velocity = new Vector2();
            //launch forward (dont start in center because could collide with item aleady there!)
            velocity.X = (float)Math.Sin(rotationAngle);
            //negative because screen Y con is opposit of trig Y con.
            velocity.Y = (float)(Math.Cos(rotationAngle + Math.PI));
            velocity *= launchSpeed;
        }

        //simulated trail begins
        public void fire(BattleSession session)
        {
            creationTimestamp = NetTime.Now;
            // Reseeding from id after the constructor's random seed makes later draws (spot picks)
            // match on every peer that fires the same missile.
            initRandomGen(id);
            if (controller == null)
                applyTrail(session);
            else
            {
                session.newAnims.Enqueue(controller);
                controller.fire(this);
            }
        }

        public void retarget(Actor newTaget)
        {
            if (controller == null)
            {
                if (trail != null)
                    trail.resetCotrail();
                target = newTaget;
                retargeting = true;
            }
        }

        //creates synced missile trail
        //local info stores target and missile again thanks to target sending syned
        public void applyTrail(BattleSession session)
        {
            //use recycled trail!
            if (CONFIG.rendering && trail == null && grid == session.grid)
            {
                if (MissileTrailRev2.storage.Count > 0)
                {
                    trail = MissileTrailRev2.storage.Dequeue();
                    trail.reset(2);
                }
                else
                    trail = new MissileTrailRev2(trailType);
                trail.init(position, velocity);
                session.newAnims.Enqueue(trail);
            }
        }

        private void pickTargetPix()
        {
            // spotSwitchTimer encodes two phases: below -100 the missile coasts straight for up to
            // 0.4s, above 100 it homes on a spot for 1 to 2s; each call flips to the other phase.
            if (spotSwitchTimer > 0)
                spotSwitchTimer = -100 - (float)(randomGen.NextDouble() * .4);
            else
            {
                spotSwitchTimer = 100 + 1 + (float)(randomGen.NextDouble());
            }

            if (target != null && target.GetType() == typeof(Ship))
            {
                Ship s = target as Ship;
                // Up to three random pixels are tried; if all are transparent internalSpot keeps
                // its previous value.
                int bIndex = randomGen.Next(s.topD.Length);
                for (int i = 0; i < 3; i++)
                {
                    if (s.botD[bIndex].A > 0)
                    {
                        // Converts a flat pixel index to x,y using the ship width, e.g. index 205
                        // with width 100 gives (5,2), then shifts it relative to the art origin.
                        internalSpot.X = bIndex % s.Width;
                        internalSpot.Y = bIndex / s.Width;//did think about saving tille width and height..
                        internalSpot -= s.artOrigin;
                        break;
                    }
                    else
                        bIndex = randomGen.Next(s.topD.Length);
                }
            }
        }

        #region SimulatedUpdate methods

        //returns true IFF loc hu was blown up by this missile
        public bool update(float elapsed, BattleSession session)
        {
            bool rVal = false;
            if (controller == null)
                rVal = standardMissileBehavior(elapsed);
            else
                rVal = controller.fiddleWith(this, elapsed, session);
            age += elapsed;
            return rVal;
        }

        //7.1
        //course correction is based on a DESTINATION POINT occupied by hu at time stamp of creation
        public bool netGuide(float elapsed, Vector2 goal, BattleSession session)
        {
            // Until the missile is closer to the target than the goal point is, it flies straight
            // at goal; after that normal seeking takes over.
            float dDistance = Vector2.Distance(goal, target.position);
            float distance = Vector2.Distance(position, target.position);
            // fuel is increased by elapsed here, so this catch-up flight does not use up fuel.
            fuel += elapsed;
            if (distance < dDistance)
            {
                if (controller == null)
                    return standardMissileBehavior(elapsed);
                return controller.fiddleWith(this, elapsed, session);
            }

            //turn and accellerate
            rotationAngle = SCREEN_MANAGER.VectorToAngle(goal - position);
            accelForward(elapsed);

            //complete perfect update
            lastPos = position;
            position += velocity * elapsed;
            transform = getTransform(position);
            bBox = calculateBoundingRectangle(new Rectangle(0, 0, art.Width, art.Height), transform);
            return false;
        }

        #region Position Correction Parameters

        private const float PositionCorrectionScaleNear = 0.8f; //determines how quickly missile position error is smoothed out when near last received state
        private const float PositionCorrectionScaleFar = 6f;    //determines how quickly missile position error is smoothed out when far from last received state
        private const float RotationCorrectionScale = 0.9f;    //determines how quickly missile rotation error is smoothed out.
        private const float MaxPositionCorrectionDistance = 5000f; //"far" for calculation of interpolated correction scaling (100 to 1000 recommended)
        
        #endregion
        
        #region Simulated Update Variables
        
        private Vector2 positionError = Vector2.Zero;
        private Vector2 velocityError = Vector2.Zero;
        private float rotationError = 0;
        
        //ActorStateRecord struct not quite appropriate for this case, as rotational velocity is unknown for missiles
        private LinkedList<MissileStateRecord> stateRecords = null;
        private const float recordFrequency = 10f;
        private const double maxStateRecordAge = 4.0;
        private float stateRecordTimer = recordFrequency * 1000f; //initially set to record first tick

        private byte lastUpdateID = 0;
        private double lastUpdateTimestamp = 0;

        #endregion
        
        public double getCurrentTimestamp()
        {
            return creationTimestamp + age;
        }
        
        //adds current state of missile to front of LinkedList
        private void recordCurrentMissileState()
        {
            if (stateRecords == null)
                stateRecords = new LinkedList<MissileStateRecord>();
            //using current creation timestamp + age so as to interpolate between last update and current time
            stateRecords.AddFirst(new MissileStateRecord(getCurrentTimestamp(), this));
        }
        
        //removes records older than predefined max
        private void pruneOldStatesRecords()
        {
            if (stateRecords == null)
                return;
            while (stateRecords.Count > 0)
            {
                if (stateRecords.Last().timestamp + maxStateRecordAge < getCurrentTimestamp())
                    stateRecords.RemoveLast();
                else
                    break;
            }
        }
        
        //runs simulation forward, adding small discrepancies between simulated & received states back into local simluation
        public bool predictedUpdate(float elapsed, BattleSession session)
        {
            // Client copies keep fuel pinned at recordFrequency, so they never run out locally.
            fuel = recordFrequency;
            //correct for errors in simulation all nice and smooth while updating position
            if (velocityError != Vector2.Zero)
            {
                float velError = velocityError.Length();
                if (!(velError < 0.5f)) //if velocity error is large, smooth it out
                {
                    //calculating scaling for velocity correction based on how close actor is pointed towards target
                    Vector2 forwardVector = SCREEN_MANAGER.AngleToVector(rotationAngle);
                    // Dot of two unit vectors is -1..1, so the scale becomes 0..1 after halving,
                    // then 0.1..1.1; corrections along the heading apply faster.
                    float angularScale = 1f + Vector2.Dot(forwardVector, Vector2.Normalize(velocityError));
                    angularScale /= 2f; //brings value from 0 (angle between vectors = 180) to 1 (angle between vectors = 0)
                    angularScale += .1f;

                    //calculating scaling for velocity correction based on current velocity
                    float primaryScale = velError / topSpeed;
                    // The floor keeps a tiny but nonzero correction rate even when the error is
                    // small relative to topSpeed.
                    primaryScale = Math.Max(.001f, primaryScale);
                    primaryScale = MathHelper.Clamp(primaryScale * angularScale, 0f, 1f);

                    //applying velocity correction
                    velError = MathHelper.Lerp(0f, velError,
                        MathHelper.Clamp(primaryScale * elapsed, 0f, 1f));
                    Vector2 velErrorToApply = velError * Vector2.Normalize(velocityError);
                    velocity += velErrorToApply;
                    velocityError -= velErrorToApply;
                }
                else //smoothing out small discrepancies
                {
                    velocity += velocityError;
                    velocityError = Vector2.Zero;
                }
            }
            if (positionError != Vector2.Zero)
            {
                float posError = positionError.Length();
                // Errors under 0.5 or beyond MaxPositionCorrectionDistance are applied in one step
                // instead of smoothed, so very large errors snap.
                if (posError >= 0.5f && posError <= MaxPositionCorrectionDistance)
                {
                    //calculating scaling for position correction based on how close actor is pointed towards target
                    Vector2 forwardVector = SCREEN_MANAGER.AngleToVector(rotationAngle);
                    float angularScale = 1f + Vector2.Dot(forwardVector, Vector2.Normalize(positionError));
                    angularScale /= 2f; //brings value from 0 (angle between vectors = 180) to 1 (angle between vectors = 0)
                    angularScale += .1f;

                    //calculating scaling for position correction based on current position error
                    float primaryScale = posError / MaxPositionCorrectionDistance;
                    // Blends from the near rate 0.8 at zero error to 6 at 5000 units, e.g. 2500
                    // units gives 3.4 before angular scaling.
                    primaryScale = MathHelper.Lerp(PositionCorrectionScaleNear, PositionCorrectionScaleFar, primaryScale);
                    primaryScale = MathHelper.Clamp(primaryScale * angularScale, 0f, 1f);
                    primaryScale = Math.Max(.001f, primaryScale);

                    //applying position correction
                    posError = MathHelper.Lerp(0f, posError,
                        MathHelper.Clamp(primaryScale * elapsed, 0f, 1f));
                    Vector2 posErrorToApply = posError * Vector2.Normalize(positionError);
                    position += posErrorToApply;
                    positionError -= posErrorToApply;
                }
                else //smoothing out small discrepancies
                {
                    position += positionError;
                    positionError = Vector2.Zero;
                }
            }

            //Note: turning error causes significant desynchronization. For now, it simply rotates
            //as controlled by the simulation, to avoid noticable "jumps" in the movement of the
            //actor. Turning error is only applied when it is very small.
            if (rotationError != 0)
            {
                float turnError = 0;
                if (Math.Abs(rotationError) < .25f * (float)(Math.PI / 180f)) //less than 0.25 degree error, just keep it
                {
                    turnError = rotationError;
                    rotationError = 0;
                    rotationAngle += turnError;
                }
                else
                {
                    //still have to simulate rotation like in the non-simulated update function
                    turnError = MathHelper.Lerp(0f, rotationError,
                        MathHelper.Clamp(RotationCorrectionScale * elapsed, 0f, 1f));
                    rotationError -= turnError;
                    rotationAngle += turnError;
                }
            }
            // Heading is always rebuilt from velocity, which overrides any rotation correction
            // applied above.
            rotationAngle = SCREEN_MANAGER.VectorToAngle(velocity);
            bool rVal = false;
            if (controller == null)
                rVal = standardMissileBehavior(elapsed);
            else
                rVal = controller.fiddleWith(this, elapsed, session);
            age += elapsed;
            stateRecordTimer += elapsed;
            // Records about every 0.1s despite the recordFrequency name; the initial huge timer
            // value forces a record on the first tick.
            if (stateRecordTimer >= 0.1f)
            {
                stateRecordTimer = 0;
                recordCurrentMissileState();
                pruneOldStatesRecords();
            }
            return rVal;
        }
        
        //7.1
        public void receiveNetUpdate_Target(double localTimestamp, BattleSession session, byte updateID, ulong targetID, Vector2 pos, Vector2 newVelocity, float newRotation, Vector2 hitSpot)
        {
            if (session == null)
                return;
            // Updates stamped in the future, older than the last accepted one, or non-positive are
            // dropped.
            if (NetTime.Now < localTimestamp || localTimestamp < lastUpdateTimestamp)
                return;
            if (localTimestamp <= 0f)
                return;
            // An unknown target id falls back to the no-target update rather than being dropped.
            if (!session.allShips.ContainsKey(targetID))
            {
                receiveNetUpdate_NoTarget(localTimestamp, session, updateID, pos, newVelocity, newRotation);
                return;
            }
            if (!validateUpdateID(updateID))
                return;
            target = session.allShips[targetID];
            internalSpot = hitSpot;
            
            bool recalSuccess = recalcSimulationErrors(localTimestamp, pos, newRotation, newVelocity);
            // lastUpdateTimestamp only advances when the state history could bracket the update.
            if (recalSuccess)
                lastUpdateTimestamp = localTimestamp;
        }

        public void receiveNetUpdate_NoTarget(double localTimestamp, BattleSession session, byte updateID, Vector2 newPosition, Vector2 newVelocity, float newRotation)
        {
            if (NetTime.Now < localTimestamp || localTimestamp < lastUpdateTimestamp)
                return;
            if (localTimestamp <= 0f)
                return;
            if (!validateUpdateID(updateID))
                return;
            target = null;
            internalSpot = Vector2.Zero;

            bool recalSuccess = recalcSimulationErrors(localTimestamp, newPosition, newRotation, newVelocity);
            if (recalSuccess)
                lastUpdateTimestamp = localTimestamp;
        }
        
        private bool validateUpdateID(byte newUpdateID)
        {
            // 255 bypasses the check and does not update lastUpdateID.
            if (newUpdateID == 255) //always incorporate full updates
                return true;
            // Wraparound ordering for byte ids: an id at most 127 behind the last one is stale,
            // e.g. last 10, new 250 counts as newer.
            if (newUpdateID <= lastUpdateID && lastUpdateID < newUpdateID + 128)
                return false;
            else
            {
                lastUpdateID = newUpdateID;
                return true;
            }
        }
        
        private bool recalcSimulationErrors(double receivedTimestamp, Vector2 newPosition, float newRotation, Vector2 newVelocity)
        {
            if (stateRecords == null)
                return false;
            if (stateRecords.Count == 0)
                return false;
            if (receivedTimestamp < 0)
                return false;
            
            LinkedListNode<MissileStateRecord> currentNode;
            LinkedListNode<MissileStateRecord> nextNode;

            currentNode = stateRecords.First;
            nextNode = null;

            // Stamp falls between the newest record and now, so the live state serves as the upper
            // bound of the lerp.
            if (getCurrentTimestamp() > receivedTimestamp && currentNode.Value.timestamp <= receivedTimestamp)
            {
                float lerpValue = (float)((receivedTimestamp - currentNode.Value.timestamp) / (getCurrentTimestamp() - currentNode.Value.timestamp));
                if (lerpValue > 1f || lerpValue < 0)
                    return false;
                Vector2 lerpPos = Vector2.Lerp(currentNode.Value.position, position, lerpValue);
                float lerpRot = MathHelper.Lerp(currentNode.Value.rotationAngle, rotationAngle, lerpValue);
                Vector2 lerpVel = Vector2.Lerp(currentNode.Value.velocity, velocity, lerpValue);

                recalcPositionError(lerpPos, newPosition);
                recalcRotationError(lerpRot, newRotation);
                recalcVelocityError(lerpVel, newVelocity);

                return true;
            }
            
            if (currentNode.Next == null)
                return false;
            nextNode = currentNode.Next;

            // Records run newest first; walks until the stamp lies between a newer currentNode and
            // an older nextNode, stopping before the last node.
            for ( ; nextNode != null && nextNode.Next != null; nextNode = nextNode.Next)
            {
                if (currentNode.Value.timestamp >= receivedTimestamp && nextNode.Value.timestamp <= receivedTimestamp)
                    break;
                currentNode = nextNode;
            }

            // If no bracketing pair was found, the lerpValue range check below rejects the update.
            if (currentNode != null && nextNode != null)
            {
                float lerpValue = (float)((receivedTimestamp - nextNode.Value.timestamp) / (currentNode.Value.timestamp - nextNode.Value.timestamp));
                if (lerpValue > 1f || lerpValue < 0)
                    return false;
                Vector2 lerpPos = Vector2.Lerp(nextNode.Value.position, currentNode.Value.position, lerpValue);
                float lerpRot = MathHelper.Lerp(nextNode.Value.rotationAngle, currentNode.Value.rotationAngle, lerpValue);
                Vector2 lerpVel = Vector2.Lerp(nextNode.Value.velocity, currentNode.Value.velocity, lerpValue);

                recalcPositionError(lerpPos, newPosition);
                recalcRotationError(lerpRot, newRotation);
                recalcVelocityError(lerpVel, newVelocity);
                
                // Drops every record newer than the bracket and inserts the interpolated state at
                // the received time, so later updates compare against corrected history.
                currentNode = stateRecords.First;
                while (currentNode != nextNode)
                {
                    stateRecords.RemoveFirst();
                    currentNode = stateRecords.First;
                }
                
                MissileStateRecord newStateRecord = new MissileStateRecord();
                newStateRecord.timestamp = receivedTimestamp;
                newStateRecord.position = lerpPos;
                newStateRecord.rotationAngle = lerpRot;
                newStateRecord.velocity = lerpVel;
                stateRecords.AddFirst(newStateRecord);

                return true;
            }
            return false;   
        }

        private void recalcPositionError(Vector2 currentPosition, Vector2 newPosition)
        {
            positionError = newPosition - currentPosition;
            if (positionError.Length() > 200f)
            {
                SCREEN_MANAGER.debug1 = "                           Update for missile: " + id.ToString() + " generated large position error: " + positionError.Length().ToString();
            }
        }

        private void recalcRotationError(float currentRotation, float newRotation)
        {
        }

        private void recalcVelocityError(Vector2 currentVelocity, Vector2 newVelocity)
        {
            velocityError = newVelocity - currentVelocity;
        }

        #endregion

        //call for objects like minefields to nullify their missiles
        public void finalize()
        {
            hp = 0;
            if (controller != null)
                controller.shutDown();
        }

        

        //may 26 completed refactorring. its efficient! :D
        public bool standardMissileBehavior(float elapsed)
        {
            if (randDelay <= 0)
            {
                if (fuel > 0)		//moving and seeking
                {
                    // fuel can end slightly below zero; zero or less means the next tick reports a
                    // hit.
                    fuel -= elapsed; //leave 0 so abs value FOR trail drawing to work.
                    bool randomVectors = true;//newly needed so spot switch timer can overide it
                    if (target == null)
                        accelForward(elapsed);
                    else if (retargeting)
                    {
                        // Retargeting turns at boosted rate for at least 1.5s and until within 0.1
                        // rad of the heading, but never past 5s.
                        if (retargetingTimer < mininumRetDuration || Math.Abs(desiredHeading - rotationAngle) > .1)
                        {
                            if (retargetingTimer < maximumRetDuration)
                            {
                                retargetingTimer += elapsed;
                                findHeading(target);
                                turnTowardsTarget(elapsed);
                                rotationBoost = true;
                                randomVectors = false;
                            }
                            else
                            {
                                retargeting = false;
                                rotationBoost = false;
                            }
                        }
                        else
                        {
                            retargeting = false;
                            rotationBoost = false;
                        }
                    }
                    else if (spotSwitchTimer < -100)
                    {
                        spotSwitchTimer += elapsed;
                        accelForward(elapsed);
                    }
                    else if (spotSwitchTimer > 100)
                    {
                        findHeading(target);
                        // A true return means the heading is still far off, so random vectoring is
                        // suppressed.
                        if(turnTowardsTarget(elapsed))
                            randomVectors = false;
                         
                        accelForward(elapsed);
                        
                        spotSwitchTimer -= elapsed;
                    }
                    else
                    {
                        pickTargetPix();
                    }

                    lastPos = position;
                    position += velocity * elapsed;

                    transform = getTransform(position);
                    bBox = calculateBoundingRectangle(new Rectangle(0, 0, art.Width, art.Height), transform);
                }
                else//hit  // disappear and run trail backward!
                {//it doesnt matter for updatetick and serverfollow to be confused...
                    // Returns true once fuel is spent, which the caller treats as the missile
                    // having ended.
                    return true;
                }
                if (trail != null)
                {
                    if (!retargeting)
                        trail.create(position, true, velocity, rotationAngle);
                    else
                        trail.create(position, false, velocity, rotationAngle);
                }
            }
            else//waiting to launch
            {
                randDelay -= elapsed;
                lastPos = position;
                if (velocity != Vector2.Zero)
                    position += Vector2.Normalize(velocity) * launchSpeed * elapsed;

                if (smartLaunch && target != null)
                {
                    findHeading(target);
                    turnTowardsTarget(elapsed);
                    transform = getTransform(position);
                    bBox = calculateBoundingRectangle(new Rectangle(0, 0, art.Width, art.Height), transform);
                }
                else
                {
                    transform = getTransform(position);
                    bBox = calculateBoundingRectangle(new Rectangle(0, 0, art.Width, art.Height), transform);
                    if (trail != null)
                        trail.create(position, false, velocity, rotationAngle);
                }
            }
            return false;
        }

        public bool doCollision(Bullet bullet)
        {
            float dist2 = Vector2.DistanceSquared(bullet.position, position);
            bool rVal = false;
            // Bullets with z 5 and same-faction bullets never hurt the missile.
            if (bullet.z != 5 && bullet.sourceFaction != sourceFaction && dist2 < radius * radius)
            {
                //reverse detonation cause could cause detonation on an enemy ship
                //and MAKES SENSE to want missiles to fly through eachother
                if(hp > 0)//prevent explosion on serer on death spiral?
                    hp--;
                if (hp == 0)
                {
                    detonate();//doesnt apply to shielded missile because they are pd killable
                    rVal = true;
                }
            }
            return rVal;
        }

        public void detonate()
        {
            fuel = 0;
            // Visual and sound effects only play when the missile is on the local player's grid;
            // fuel is zeroed regardless.
            if (explosion != ExplosionType.none && PLAYER.currentSession != null && grid == PLAYER.currentSession.grid)
            {
                ExplosionRev3 anim = new ExplosionRev3(explosion, position, velocity / 2, grid);
                PLAYER.currentSession.animations.Add(anim);
                if (CONFIG.sound)
                    SCREEN_MANAGER.GameSounds[hitSound].playAt(position);
            }
        }

        public void netExplode()
        {
            if (explosion != ExplosionType.none)
            {
                ExplosionRev3 anim = new ExplosionRev3(explosion, position, velocity / 2, grid);
                PLAYER.currentSession.animations.Add(anim);
            }
            if (CONFIG.sound)
                SCREEN_MANAGER.GameSounds[hitSound].playAt(position);
        }

        public Matrix getTransform(Vector2 pos)
        {
            //to make matrix should proceed as if sprite was at 0,0 and take out origin last.
            return Matrix.CreateTranslation(new Vector3(-artOrigin, 0)) *
                Matrix.CreateRotationZ(rotationAngle) * 
                Matrix.CreateTranslation(new Vector3(pos, 0));
        }

        private void accelForward(float elapsed)
        {
            float newvel = velocity.Length();
            // Speed grows linearly and is clamped to [0, topSpeed]; a zero result leaves velocity
            // unchanged.
            newvel = MathHelper.Clamp(newvel + acceleration * elapsed, 0, topSpeed);
            if (newvel != 0)
            {
                // Velocity is rebuilt along the heading, so any sideways drift is discarded each
                // acceleration.
                velocity.X = (float)Math.Sin(rotationAngle) * newvel;
                velocity.Y = (float)(-Math.Cos(rotationAngle)) * newvel;
            }
        }

        public void findHeading(Actor t)
        {
            //leading ahead for distance traveled
            Matrix transform = Matrix.CreateRotationZ(t.rotationAngle);
            Vector2 ti = Vector2.Transform(internalSpot, transform);
            // Aim point is the target's intercept position plus the chosen hull spot rotated with
            // the target.
            ti += ConsoleThought.firstOrderIntercept(velocity.Length(), position, t);
            
            //calculate current heading
            desiredHeading = SCREEN_MANAGER.VectorToAngle(ti - position);

            //fix range
            if (desiredHeading > Math.PI)
                desiredHeading -= (float)(2 * Math.PI);
            if (desiredHeading < Math.PI * -1)
                desiredHeading += (float)(2 * Math.PI);
        }

	private bool turnTowardsTarget(float elapsed)
        {
            //fix range
            if (rotationAngle > Math.PI)
                rotationAngle -= (float)(2 * Math.PI);
            if (rotationAngle < Math.PI * -1)
                rotationAngle += (float)(2 * Math.PI);
            
            float turnAm = 0;
            
            if (rotationBoost)
                turnAm = rotationSpeed * elapsed * 2.5f;
            else
                turnAm = rotationSpeed * elapsed;
            
		    float difference = Math.Abs(desiredHeading - rotationAngle);
		   //difference cannot exceed one circle, so 
		    bool wrapAround = false;
		    // When the raw gap exceeds pi the short way crosses the ±pi seam, so the turn
		    // direction is flipped.
		    if (difference > Math.PI)
			{
				wrapAround = true;
				difference = (float)(2 * Math.PI) - difference;
			}
    		// A target more than 90 degrees off within 600 units reports "far off" without
    		// turning, so the missile overshoots and comes around.
    		if (randDelay <= 0 && Math.Abs(difference )> Math.PI * .5 && Vector2.Distance(position, target.position) < 600)
			{
		    	 	return true;
		    }
		    if(turnAm < difference ){//dangers floating piont rounding error on server / clien?
				if(rotationAngle < desiredHeading){
					if(wrapAround)
						rotationAngle -= turnAm;	
					else rotationAngle += turnAm;
				}
				else{
					if(wrapAround)
						rotationAngle += turnAm;
						
					else rotationAngle -= turnAm;
				}
				// Still far off when the remaining gap exceeds 30 ticks of turning.
				if(turnAm * 30f < difference)
		    	 		return true;
		   }
		   else{
		   	// Snaps exactly to the heading when one step would overshoot.
		   	rotationAngle = desiredHeading;
		   }
    	   return false;
        }
	
    }
}
