/*
 * A creature that lives on a MicroCosm's tile grid, picks Crew as targets, moves toward them and
 * uses its MonsterSkill when in range. Its stats come from the MONSTERBAG tables keyed by type, or
 * from a save stream plus those tables. Each update runs the AI: targeting, line-of-sight tests,
 * and flow-field, path or strafe movement. It then sets animState, whose setter swaps in the
 * matching sprite-sheet animation. animate advances that animation, fires skill keyframes and
 * finishes deaths, and draw renders the current frame. applyDamage alerts nearby monsters and
 * starts the dying state, while the shared heartBeat timer paces retargeting and replanning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace CoOpSpRpG
{
    public class Monster : ShipActor
    {
        /// <summary>
        /// Backing field for animState. Assign through the property so the matching animation is
        /// swapped in and started.
        /// </summary>
        MonsterState _animState;
        /// <summary>
        /// Setting a state picks and starts its animation, and moving starts the walk cycle on a
        /// random frame. Attacking is entered only when attack animations exist, with one picked at
        /// random; otherwise the state stays as it was. Dying without a death animation marks the
        /// monster dead at once and leaves the state unchanged.
        /// </summary>
        public MonsterState animState
        {
            get { return _animState; }
            set
            {
                switch(value)
                {
                    case MonsterState.idle:
                        currentAnim = idleAnim;
                        _animState = value;
                        break;
                    case MonsterState.moving:
                        currentAnim = walkingAnim;
                        currentAnim.goToRandomFrame();
                        _animState = value;
                        break;
                    case MonsterState.attacking:
                        if(attackAnims != null && attackAnims.Count > 0)
                        {
                            currentAnim = attackAnims[RANDOM.Next(attackAnims.Count)];
                            currentAnim.start();
                            _animState = value;
                        }
                        break;
                    case MonsterState.dying:
                        if(deathAnim != null)
                        {
                            currentAnim = deathAnim;
                            deathAnim.start();
                            _animState = value;
                        }
                        else
                        {
                            dead = true;
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        Crew target;
        public int health;
        public int healthMax;
        /// <summary>
        /// Pacing timer for retargeting, LOS checks and replanning. It starts at a random value in
        /// [0,1), so monsters created together reach their once-a-second checks on different
        /// updates.
        /// </summary>
        float heartBeat;
        public int width;
        public int thickness = 1;
        public int halfWide;
        public int type;
        bool rotates = true;
        public Vector2 artOrigin;
        public Vector2 spawnLocation;
        float walkTimer;
        List<int> path;
        public float speed;
        public float detectRange;
        public float loseInterestRange;
        /// <summary>
        /// Cached result of the last testLOS. It is refreshed only when heartBeat fires, so between
        /// checks it can differ from the real line of sight.
        /// </summary>
        bool targetLOS;
        /// <summary>
        /// Point handed to the skill's activate, keyframe and draw calls. goTo and checkChasePath
        /// also overwrite it with the current waypoint.
        /// </summary>
        Vector2 aimSpot;
        /// <summary>
        /// Vector2.Zero means no strafe spot is chosen. update picks a passable neighbour node when
        /// it is zero and clears it again on arrival.
        /// </summary>
        Vector2 strafeSpot;
        /// <summary>
        /// Number of waypoints left on the current path. It is set to path.Count when a path is
        /// planned and decremented by goTo at each waypoint reached.
        /// </summary>
        int ETA;
        public float drawScale;
        public float attackRange;
        public float fightRange;
        public float rotation;
        public Texture2D art;
        public Rectangle bbox;
        Rectangle crewHpScaler = new Rectangle(0, 0, 0, 4);
        public MonsterSkill heldSkill;
        public bool spawned;
        public bool dead;
        public int attackDamage;
        /// <summary>
        /// Seconds left in the alerted state, set to 10 by applyDamage. While it is positive the
        /// monster keeps chasing past loseInterestRange, and findTarget accepts any living crew
        /// regardless of detectRange.
        /// </summary>
        float recentlyHit;
        /// <summary>
        /// While positive, update skips all AI and shows the idle animation. A hit clears it on
        /// this monster and on nearby ones.
        /// </summary>
        public float freezeTimer = 0;
        float glowTimer = 0;
        /// <summary>
        /// Experience value taken from monsterChallenge; it stays 0 when the table has no entry for
        /// the type.
        /// </summary>
        public uint challenge;
        bool ignoreLOS;
        /// <summary>
        /// Smoothed heading used by flowTowards to set rotation; it starts at zero.
        /// </summary>
        public Vector2 oldHeading;

        /// <summary>
        /// Offset of 0 to 8 on each axis, added to the next waypoint in goTo and rerolled whenever
        /// a waypoint is reached, so monsters on one path do not all aim at the exact same point.
        /// </summary>
        public Vector2 randomMovePoint = new Vector2((float)RANDOM.NextDouble() * 8,
            (float)RANDOM.NextDouble() * 8);

        SheetAnimation idleAnim;
        SheetAnimation walkingAnim;
        List<SheetAnimation> attackAnims;
        SheetAnimation deathAnim;
        SheetAnimation currentAnim;

        /// <summary>
        /// Restores a saved monster. readData1 supplies type, health, position, speed and ranges.
        /// Challenge, art, size, origin, damage, thickness, rotation behaviour, LOS behaviour and
        /// skill are looked up again in MONSTERBAG for that type. The art lookup is the only one
        /// here with no default.
        /// </summary>
        public Monster(BinaryReader r, int fileVersion)
        {
            readData1(r);
            if (MONSTERBAG.monsterChallenge.ContainsKey(type))
            {
                challenge = MONSTERBAG.monsterChallenge[type];
            }
            art = SCREEN_MANAGER.Content.Load<Texture2D>(MONSTERBAG.monsterArt[type]);
            heartBeat = (float)RANDOM.NextDouble();
            if (MONSTERBAG.monsterWidth.ContainsKey(type))
            {
                width = MONSTERBAG.monsterWidth[type];
            }
            else
            {
                width = 32;
            }
            bbox = new Rectangle(0, 0, width, width);
            halfWide = width / 2;
            if (MONSTERBAG.monsterOrigin.ContainsKey(type))
            {
                artOrigin = MONSTERBAG.monsterOrigin[type];
            }
            else
            {
                // Without a table origin the sprite rotates and scales about its centre; the
                // halves use integer division.
                artOrigin = new Vector2(art.Width / 2, art.Height / 2);
            }
            if (MONSTERBAG.monsterDamage.ContainsKey(type))
            {
                attackDamage = MONSTERBAG.monsterDamage[type];
            }
            else
            {
                attackDamage = 1;
            }
            if (MONSTERBAG.monsterThickness.ContainsKey(type))
            {
                thickness = MONSTERBAG.monsterThickness[type];
            }
            else
            {
                thickness = 1;
            }
            if (MONSTERBAG.monsterRotates.ContainsKey(type))
            {
                rotates = MONSTERBAG.monsterRotates[type];
            }
            else
            {
                rotates = true;
            }
            if (MONSTERBAG.monsterIgnoresLOS.ContainsKey(type))
            {
                ignoreLOS = MONSTERBAG.monsterIgnoresLOS[type];
            }
            else
            {
                ignoreLOS = false;
            }
            if (MONSTERBAG.monsterSkills.ContainsKey(type))
            {
                heldSkill = (MonsterSkill)Activator.CreateInstance(MONSTERBAG.monsterSkills[type]);
            }
            pickAnimations(type);
        }
        /// <summary>
        /// Builds a fresh monster of type t from MONSTERBAG, with a default for each stat missing
        /// from its table, such as 100 health, speed 100 and detect range 400. healthMax starts
        /// equal to health. With no fightRange entry it is attackRange minus 6: with the default
        /// attackRange of 10, the monster walks straight in until within 4 and then strafes.
        /// </summary>
        public Monster(int t)
        {
            type = t;
            if (MONSTERBAG.monsterChallenge.ContainsKey(t))
            {
                challenge = MONSTERBAG.monsterChallenge[t];
            }
            art = SCREEN_MANAGER.Content.Load<Texture2D>(MONSTERBAG.monsterArt[t]);
            heartBeat = (float)RANDOM.NextDouble();
            if (MONSTERBAG.monsterWidth.ContainsKey(t))
            {
                width = MONSTERBAG.monsterWidth[t];
            }
            else
            {
                width = 32;
            }
            bbox = new Rectangle(0, 0, width, width);
            halfWide = width / 2;
            if (MONSTERBAG.monsterOrigin.ContainsKey(t))
            {
                artOrigin = MONSTERBAG.monsterOrigin[t];
            }
            else
            {
                artOrigin = new Vector2(art.Width / 2, art.Height / 2);
            }
            if (MONSTERBAG.monsterHealth.ContainsKey(t))
            {
                health = MONSTERBAG.monsterHealth[t];
            }
            else
            {
                health = 100;
            }
            healthMax = health;
            if (MONSTERBAG.monsterSpeed.ContainsKey(t))
            {
                speed = MONSTERBAG.monsterSpeed[t];
            }
            else
            {
                speed = 100;
            }
            if (MONSTERBAG.monsterDetectRange.ContainsKey(t))
            {
                detectRange = MONSTERBAG.monsterDetectRange[t];
            }
            else
            {
                detectRange = 400;
            }
            if (MONSTERBAG.monsterInterestRange.ContainsKey(t))
            {
                loseInterestRange = MONSTERBAG.monsterInterestRange[t];
            }
            else
            {
                loseInterestRange = 1000;
            }
            if (MONSTERBAG.monsterAttackRange.ContainsKey(t))
            {
                attackRange = MONSTERBAG.monsterAttackRange[t];
            }
            else
            {
                attackRange = 10;
            }
            if (MONSTERBAG.monsterFightRange.ContainsKey(t))
            {
                fightRange = MONSTERBAG.monsterFightRange[t];
            }
            else
            {
                fightRange = attackRange - 6;
            }
            if (MONSTERBAG.monsterScale.ContainsKey(t))
            {
                drawScale = MONSTERBAG.monsterScale[t];
            }
            else
            {
                drawScale = 1;
            }
            if (MONSTERBAG.monsterDamage.ContainsKey(t))
            {
                attackDamage = MONSTERBAG.monsterDamage[t];
            }
            else
            {
                attackDamage = 1;
            }
            if (MONSTERBAG.monsterThickness.ContainsKey(t))
            {
                thickness = MONSTERBAG.monsterThickness[t];
            }
            else
            {
                thickness = 1;
            }
            if (MONSTERBAG.monsterRotates.ContainsKey(t))
            {
                rotates = MONSTERBAG.monsterRotates[t];
            }
            else
            {
                rotates = true;
            }
            if (MONSTERBAG.monsterIgnoresLOS.ContainsKey(t))
            {
                ignoreLOS = MONSTERBAG.monsterIgnoresLOS[t];
            }
            else
            {
                ignoreLOS = false;
            }
            if (MONSTERBAG.monsterSkills.ContainsKey(t))
            {
                heldSkill = (MonsterSkill)Activator.CreateInstance(MONSTERBAG.monsterSkills[t]);
            }
            pickAnimations(t);
        }

        /// <summary>
        /// Only types 6 and 7 get sprite-sheet animations, and both get the same set: idle, walk
        /// and two attack animations, from which the animState setter picks one at random.
        /// deathAnim is never set here, so killed monsters are marked dead at once. Other types
        /// keep currentAnim null, so draw uses the whole texture and animate does nothing.
        /// </summary>
        private void pickAnimations(int type)
        {
            switch(type)
            {
                case 6:
                    idleAnim = new SheetAnimation(120, 120, 9, 49, 1.0f / 30.0f, 28, true);
                    walkingAnim = new SheetAnimation(120, 120, 9, 0, 1.0f / 30.0f, 24, true);
                    attackAnims = new List<SheetAnimation>();
                    attackAnims.Add(new SheetAnimation(120, 120, 9, 25, 1.0f / 30.0f, 11, false, 1.8f / 6.75f));
                    attackAnims.Add(new SheetAnimation(120, 120, 9, 37, 1.0f / 30.0f, 11, false, 1.8f / 6.75f));
                    currentAnim = idleAnim;
                    break;
                case 7:
                    idleAnim = new SheetAnimation(120, 120, 9, 49, 1.0f / 30.0f, 28, true);
                    walkingAnim = new SheetAnimation(120, 120, 9, 0, 1.0f / 30.0f, 24, true);
                    attackAnims = new List<SheetAnimation>();
                    attackAnims.Add(new SheetAnimation(120, 120, 9, 25, 1.0f / 30.0f, 11, false, 1.8f / 6.75f));
                    attackAnims.Add(new SheetAnimation(120, 120, 9, 37, 1.0f / 30.0f, 11, false, 1.8f / 6.75f));
                    currentAnim = idleAnim;
                    break;
            }
        }

        /// <summary>
        /// Only the idle-to-moving change is made, and animateIdle only does the reverse, so
        /// movement never cuts a running attack or death animation short.
        /// </summary>
        void animateMovement()
        {
            if(animState == MonsterState.idle)
            {
                animState = MonsterState.moving;
            }
        }

        void animateIdle()
        {
            if(animState == MonsterState.moving)
            {
                animState = MonsterState.idle;
            }
        }

        /// <summary>
        /// Runs one AI tick. Timers count down first, and a frozen monster only idles. With no
        /// heldSkill nothing moves. Otherwise one of three modes runs: flow-field swarming when a
        /// flow field is given and speed is positive; wandering back toward spawn when there is no
        /// target; or chasing and attacking a held target. The moved flag then picks the walk or
        /// idle animation. Early returns on failed path planning skip the bbox update and trip for
        /// that tick.
        /// </summary>
        public void update(float elapsed, MicroCosm currentCosm, FlowField flow)
        {
            if (glowTimer > 0)
            {
                glowTimer -= elapsed;
            }
            if (recentlyHit > 0)
            {
                recentlyHit -= elapsed;
            }
            if(freezeTimer > 0)
            {
                freezeTimer -= elapsed;
                animateIdle();
            }
            else
            {
                bool moved = false;
                if(heldSkill != null)
                {
                    heldSkill.update(elapsed, this);

                    // Swarm mode: the flow field supplies the direction, so no path is planned.
                    // moved is set even when the monster stands still to attack.
                    if(flow != null && speed > 0)
                    {
                        moved = true;
                        heartBeat += elapsed;
                        // Once per second of heartBeat, retarget to the nearest living crew and
                        // refresh LOS; between checks the cached targetLOS is used.
                        if (heartBeat > 1)
                        {
                            heartBeat = 0;
                            findClosestTarget(currentCosm);
                            if (target != null)
                            {
                                if (!ignoreLOS)
                                {
                                    targetLOS = testLOS(target.position, currentCosm);
                                }
                            }
                        }

                        if(target != null)
                        {
                            float distance = Vector2.Distance(target.position, position);
                            // When in range and visible, or LOS is ignored, the monster faces the
                            // target and uses the skill instead of moving; otherwise it follows
                            // the flow field.
                            if ((targetLOS || ignoreLOS) && distance <= attackRange)
                            {
                                aimSpot = target.position;
                                if (rotates)
                                {
                                    Vector2 diff = aimSpot - position;
                                    rotation = (float)Math.Atan2(diff.Y, diff.X) + MathHelper.PiOver2; //turn to face target
                                }
                                heldSkill.activate(this, currentCosm, aimSpot);
                            }
                            else
                            {
                                flowTowards(elapsed, flow, currentCosm);
                            }
                        }
                    }
                    else if (target == null)
                    {
                        heartBeat += elapsed;
                        if (heartBeat > 1)
                        {
                            heartBeat = 0;
                            findTarget(currentCosm);
                        }
                        if(target == null && speed > 0)
                        {
                            // A path with one waypoint left is not walked; it waits for the next
                            // heartBeat reset to be replanned.
                            if(path != null && path.Count > 1)
                            {
                                goTo(elapsed, currentCosm);
                                moved = true;
                            }
                            else if(heartBeat == 0)
                            {
                                // World coordinates map to 16-unit tiles packed as x + y·width,
                                // the encoding plotPath decodes. For example, spawn (40, 56) in a
                                // width-10 cosm gives tile (2, 3) and loc 32.
                                int locx = (int)(spawnLocation.X / 16);
                                int locy = (int)(spawnLocation.Y / 16);
                                int loc = locx + locy * currentCosm.width;
                                try
                                {
                                    // A planning failure, whether an exception or a null path,
                                    // ends this update early.
                                    path = plotPath(loc, 1, currentCosm);
                                }
                                catch { return; }
                                if(path == null)
                                {
                                    return;
                                }
                                ETA = path.Count;
                            }
                        }
                    }
                    else
                    {
                        // Chase mode against the held target.
                        float distance = Vector2.Distance(target.position, position);
                        // A recent hit keeps the target even beyond loseInterestRange, but a dead
                        // target is always dropped.
                        if ((distance > (loseInterestRange) && recentlyHit <= 0) 
                            || target.state == CrewState.dead)
                        {
                            target = null;
                        }
                        else
                        {
                            if (!ignoreLOS)
                            {
                                // LOS is rechecked more often for closer targets: every 0.5 s at
                                // 256 units and every 2 s at 1024.
                                float timeout = distance / 512;
                                heartBeat += elapsed;
                                if (heartBeat > timeout)
                                {
                                    heartBeat = 0;
                                    targetLOS = testLOS(target.position, currentCosm);
                                }
                            }
                            if ((targetLOS || ignoreLOS) && distance <= attackRange)
                            {
                                aimSpot = target.position;
                                Vector2 diff = aimSpot - position;
                                if (rotates)
                                {
                                    rotation = (float)Math.Atan2(diff.Y, diff.X) + MathHelper.PiOver2;
                                }
                                heldSkill.activate(this, currentCosm, aimSpot);
                                // Inside fightRange the monster strafes around the target. Between
                                // fightRange and attackRange it walks straight at the target and
                                // drops any path.
                                if (distance <= fightRange)
                                {
                                    if (speed > 0)
                                    {
                                        if (strafeSpot == Vector2.Zero)
                                        {
                                            // Picks a uniformly random passable node among the 8
                                            // neighbours: count them, roll an index, then scan to
                                            // the roll-th one. For example, with passable slots 1,
                                            // 4 and 6 and a roll of 1, the scan stops at slot 4.
                                            int candidates = 0;
                                            SmartNode strafeNode = currentCosm.smartNodes[currentCosm.nodeAt(position)];
                                            for (int i = 0; i < 8; i++)
                                            {
                                                if (strafeNode.neighbors[i] != null && strafeNode.neighbors[i].passable)
                                                {
                                                    candidates++;
                                                }
                                            }
                                            int roll = RANDOM.Next(candidates);
                                            int candY = -1;
                                            int candX = -1;
                                            while (candX < roll && candY < 7)
                                            {
                                                candY++;
                                                if (strafeNode.neighbors[candY] != null && strafeNode.neighbors[candY].passable)
                                                {
                                                    candX++;
                                                }
                                            }
                                            // If the scan ends on a missing or blocked slot, as
                                            // when no neighbour is passable and the roll is 0, the
                                            // update returns early.
                                            if (strafeNode.neighbors[candY] == null 
                                                || !strafeNode.neighbors[candY].passable)
                                            {
                                                return;
                                            }
                                            strafeSpot = currentCosm.walkingLocation(strafeNode.neighbors[candY].index);
                                        }
                                        else
                                        {
                                            // Strafing runs at a ninth of normal speed, so speed
                                            // 90 over 0.1 s moves 1 unit. Arriving within one step
                                            // snaps to the spot and clears it so the next tick
                                            // picks a new one. The inequality check below keeps a
                                            // zero vector from being normalized.
                                            float strafeDist = speed / 9 * elapsed;
                                            if(Vector2.Distance(position, strafeSpot) < strafeDist)
                                            {
                                                position = strafeSpot;
                                                strafeSpot = Vector2.Zero;
                                            }
                                            else if (strafeSpot != position)
                                            {
                                                position += Vector2.Normalize(strafeSpot - position) * strafeDist;
                                            }
                                            moved = true;
                                        }
                                    }
                                }
                                else if (speed > 0)
                                {
                                    // A zero offset is skipped because normalizing it would give
                                    // NaN.
                                    if (diff != Vector2.Zero)
                                    {
                                        position += Vector2.Normalize(diff) * speed * elapsed;
                                        moved = true;
                                    }
                                    path = null;
                                }
                            }
                            else if (speed > 0)
                            {
                                // Out of range or out of sight: forget the strafe spot and chase
                                // along a planned path.
                                strafeSpot = Vector2.Zero;
                                if (path != null && path.Count > 1)
                                {
                                    // On the tick heartBeat was just reset, replan if the path's
                                    // goal has drifted away from the target.
                                    if(heartBeat == 0)
                                    {
                                        checkChasePath(currentCosm);
                                    }
                                    goTo(elapsed, currentCosm);
                                    moved = true;
                                }
                                else
                                {
                                    if (heartBeat == 0)
                                    {
                                        int locx = (int)(target.position.X / 16);
                                        int locy = (int)(target.position.Y / 16);
                                        int loc = locx + locy * currentCosm.width; //encoding x and y as an int
                                        try
                                        {
                                            path = plotPath(loc, 1, currentCosm);
                                        }
                                        catch { return; }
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
                }
                if (moved)
                {
                    animateMovement();
                }
                else
                {
                    animateIdle();
                }
            }
            // The bounding box and trip run every tick, frozen or not, unless an early return
            // above skipped them.
            calculateBbox();
            trip(currentCosm);
        }

        /// <summary>
        /// Calls trip on each corner object present on the smart node under the monster, passing
        /// this monster and the cosm.
        /// </summary>
        public void trip(MicroCosm currentCosm)
        {
            SmartNode stepping = currentCosm.smartNodes[currentCosm.nodeAt(position)];
            if (stepping != null)
            {
                if (stepping.topLeft != null)
                {
                    stepping.topLeft.trip(this, currentCosm);
                }
                if (stepping.topRight != null)
                {
                    stepping.topRight.trip(this, currentCosm);
                }
                if (stepping.botLeft != null)
                {
                    stepping.botLeft.trip(this, currentCosm);
                }
                if (stepping.botRight != null)
                {
                    stepping.botRight.trip(this, currentCosm);
                }
            }
        }

        /// <summary>
        /// writeData writes this first but readData1 does not read it, so whoever reads the record
        /// has to consume it before the Monster(BinaryReader, int) constructor runs.
        /// </summary>
        const uint saveStateCount = 27;
        /// <summary>
        /// Reads the fields in exactly the order writeData writes them after the count, so both
        /// methods must change together. Fields not stored here, such as attackDamage, thickness
        /// and the skill, are rebuilt from MONSTERBAG.
        /// </summary>
        void readData1(BinaryReader r)
        {
            type = r.ReadInt32();
            health = r.ReadInt32();
            healthMax = r.ReadInt32();
            position = new Vector2(r.ReadSingle(), r.ReadSingle());
            spawnLocation = new Vector2(r.ReadSingle(), r.ReadSingle());
            speed = r.ReadSingle();
            detectRange = r.ReadSingle();
            loseInterestRange = r.ReadSingle();
            drawScale = r.ReadSingle();
            attackRange = r.ReadSingle();
            fightRange = r.ReadSingle();
            rotation = r.ReadSingle();
            spawned = r.ReadBoolean();
        }
        public void writeData(BinaryWriter w)
        {
            w.Write(saveStateCount);
            w.Write(type);
            w.Write(health);
            w.Write(healthMax);
            w.Write(position.X);
            w.Write(position.Y);
            w.Write(spawnLocation.X);
            w.Write(spawnLocation.Y);
            w.Write(speed);
            w.Write(detectRange);
            w.Write(loseInterestRange);
            w.Write(drawScale);
            w.Write(attackRange);
            w.Write(fightRange);
            w.Write(rotation);
            w.Write(spawned);
        }

        /// <summary>
        /// Keeps the width-sized square bbox centred on position; its size is fixed at
        /// construction. For example, position (100, 50) with width 32 gives X 84 and Y 34.
        /// </summary>
        void calculateBbox()
        {
            bbox.X = (int)(position.X - halfWide);
            bbox.Y = (int)(position.Y - halfWide);
        }

        /// <summary>
        /// path.First() is the goal end of the list, since plotPath returns it goal-first. The path
        /// is replanned when that goal lies more than 256 units from where the target now is.
        /// </summary>
        void checkChasePath(MicroCosm currentCosm)
        {
            aimSpot = currentCosm.walkingLocation(path.First());
            if (Vector2.Distance(aimSpot, target.position) > 256)
            {
                int locx = (int)(target.position.X / 16);
                int locy = (int)(target.position.Y / 16);
                int loc = locx + locy * currentCosm.width; //encoding x and y as an int
                path = plotPath(loc, 1, currentCosm);
                if (path == null)
                {
                    return;
                }
                ETA = path.Count;
            }
        }

        /// <summary>
        /// Marches from position toward target in 8-unit steps and checks the 16-unit tile under
        /// each probe. Any tile with airBlocking and A &gt; 0 blocks sight, and probes off the grid
        /// are ignored. The last probe can land past the target: at distance 20 the probes fall at
        /// 8, 16 and 24. Equal positions return true before Normalize, which would give NaN.
        /// </summary>
        bool testLOS(Vector2 target, MicroCosm cosm)
        {
            float tested = 0;
            float maxDist = Vector2.Distance(position, target);
            if(maxDist == 0) { return true; }
            Vector2 interval = Vector2.Normalize(target - position) * 8;
            Vector2 probe = position;
            while (tested < maxDist)
            {
                probe += interval;
                tested += 8;
                int locX = (int)(probe.X / 16);
                int locY = (int)(probe.Y / 16);
                if(locX >= 0 && locX < cosm.width && locY >= 0 && locY < cosm.height)
                {
                    int loc = locX + locY * cosm.width;
                    if(cosm.tiles[loc].airBlocking && cosm.tiles[loc].A > 0) //could write this more compactly but this is the most readable way I can think of
                    {
                        return false;
                    }
                }
            }
            return true; //if we survive without hitting a blocking tile we're cleared!
        }

        /// <summary>
        /// Clears target, then keeps the nearest living crew. With no living crew, target stays
        /// null; on a tie the earlier one is kept.
        /// </summary>
        void findClosestTarget(MicroCosm cosm)
        {
            target = null;
            foreach (Crew candidate in cosm.crew.Values)
            {
                if(candidate.state != CrewState.dead)
                {
                    if (target == null)
                    {
                        target = candidate;
                    }
                    else if (Vector2.Distance(candidate.position, position) < Vector2.Distance(target.position, position))
                    {
                        target = candidate;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first living crew in enumeration order that is within detectRange, or any
        /// living crew while recently hit; this need not be the nearest. target is left untouched
        /// if no crew qualifies.
        /// </summary>
        void findTarget(MicroCosm cosm)
        {
            foreach (Crew candidate in cosm.crew.Values)
            {
                if(candidate.state != CrewState.dead)
                {
                    if(recentlyHit > 0) //annoyed
                    {
                        target = candidate;
                        return;
                    }
                    else if (Vector2.Distance(candidate.position, position) < detectRange)
                    {
                        target = candidate;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Searches the cosm's SmartNode grid from the node under the monster toward destination d,
        /// a tile index packed as x + y·width. Nodes are expanded in queue order at a cost of 10 or
        /// 14 per step, with parents recorded. The first dequeued node within proximity of the
        /// goal, by Manhattan distance in node coordinates, ends the search. Returns node indices
        /// from that goal back toward the start, without the node that has no parent. Returns null
        /// when the start is off the grid or nothing is reachable.
        /// </summary>
        public List<int> plotPath(int d, int proximity, MicroCosm currentCosm)
        {
            int columns = currentCosm.width - 1; //smart node grid is 1 smaller horizontally
            // Node indices use one fewer column and are offset one row and one column from tiles.
            // Position (40, 56) with width 10 is tile (2, 3), giving 2 + 3·9 − 10 = 19, which is
            // node column 1, row 2.
            int source = (int)position.X / 16 + (int)position.Y / 16 * columns;
            source -= columns + 1;
            if (source < 0 || source >= currentCosm.smartNodes.Length)
            {
                return null;
            }
            // d is encoded by the callers with the full tile width, so it is decoded with that
            // width and shifted by the same one-row, one-column node offset.
            int locx = d % currentCosm.width - 1;
            int locy = d / currentCosm.width - 1;
            bool finished = false;
            Queue<SmartNode> searching = new Queue<SmartNode>();
            currentCosm.resetNodes();
            currentCosm.markNodesDirty();
            SmartNode start = currentCosm.smartNodes[source];
            // An impassable start is moved only when the cosm's ship is the flow field's ship. The
            // nearest passable neighbour then becomes the start, and the monster is placed on it.
            if(!start.passable && currentCosm.ship != null && currentCosm.ship.id == PROCESS_REGISTER.flowField.id)
            {
                float dist = 300;
                SmartNode closest = null;
                foreach (SmartNode candidate in start.neighbors)
                {
                    if (candidate != null && candidate.passable)
                    {
                        float candDist = Vector2.Distance(currentCosm.walkingLocation(candidate.index), position);
                        if (closest == null || candDist < dist)
                        {
                            closest = candidate;
                            dist = candDist;
                        }
                    }
                }
                if(closest != null)
                {
                    start = closest;
                    position = currentCosm.walkingLocation(start.index);
                }
            }
            // The loop below treats cost 0 as undiscovered, so the start gets a non-zero cost like
            // every discovered node.
            start.cost = 10;
            searching.Enqueue(start);
            SmartNode target = null;
            while (!finished)
            {
                if(searching.Count > 0)
                {
                    SmartNode current = searching.Dequeue();
                    // Keep expanding while this node is farther than proximity from the goal. For
                    // example, with goal node (5, 5) and proximity 1, the search stops at (5, 4)
                    // but not at (4, 4), whose distance is 2.
                    if (Math.Abs(locx - current.index % columns) + Math.Abs(locy - current.index / columns) > proximity)
                    {
                        current.visited = true;
                        for (int i = 0; i < 8; i++)
                        {
                            if(current.neighbors[i] != null)
                            {
                                SmartNode neighbor = current.neighbors[i];
                                int cost = 10;
                                // Neighbour slots 0, 2, 5 and 7 cost 14; slots 1, 3, 4 and 6 cost
                                // 10.
                                switch(i)
                                {
                                    case 0:
                                        cost = 14;
                                        break;
                                    case 1:
                                        cost = 10;
                                        break;
                                    case 2:
                                        cost = 14;
                                        break;
                                    case 3:
                                        cost = 10;
                                        break;
                                    case 4:
                                        cost = 10;
                                        break;
                                    case 5:
                                        cost = 14;
                                        break;
                                    case 6:
                                        cost = 10;
                                        break;
                                    case 7:
                                        cost = 14;
                                        break;
                                }
                                if(neighbor.passable && !neighbor.visited)
                                {
                                    // A cheaper route to an already queued node updates its cost
                                    // and parent without queuing it again. Only a node seen for
                                    // the first time, with cost 0, is enqueued.
                                    if(neighbor.cost > current.cost + cost)
                                    {
                                        neighbor.cost = current.cost + cost;
                                        neighbor.parent = current;
                                    }
                                    else if(neighbor.cost == 0)
                                    {
                                        neighbor.cost = current.cost + cost;
                                        neighbor.parent = current;
                                        searching.Enqueue(neighbor); //newly discovered
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        target = current;
                        finished = true;
                    }
                }
                else
                {
                    finished = true; //no path possible!
                }
            }
            if (target != null)
            {
                List<int> backwards = new List<int>();
                // Walks parent links back from the goal and leaves out the node with no parent.
                // goTo consumes the list from its end.
                for(SmartNode chase = target; chase.parent != null; chase = chase.parent)
                {
                    backwards.Add(chase.index);
                }
                return backwards;
            }
            return null;
        }

        /// <summary>
        /// Ignored once dead or dying. The first hit after a calm spell alerts every monster within
        /// 500 units, this one included, for 10 s and unfreezes them. Damage of at least the
        /// remaining health kills without lowering health: 30 damage at 30 health starts dying.
        /// Blood and sound play only in the cosm being shown.
        /// </summary>
        public void applyDamage(MicroCosm cosm, int damage, Vector2 spot, Vector2 direction)
        {
            if(dead || animState == MonsterState.dying) { return; }
            glowTimer = 0.1f;
            if (recentlyHit <= 0)
            {
                foreach (Monster help in cosm.monsters)
                {
                    if (Vector2.Distance(help.position, position) < 500)
                    {
                        help.recentlyHit = 10;
                        help.freezeTimer = 0;
                    }
                }
                recentlyHit = 10;
                freezeTimer = 0;
            }
            if (damage >= health)
            {
                animState = MonsterState.dying;
                // With no death animation the dying setter sets dead at once, so experience is
                // granted here rather than in animate.
                if (dead)
                {
                    grantExp(cosm);
                }
                if (cosm == PROCESS_REGISTER.currentCosm)
                {
                    for (int i = 0; i < 16; i++)
                    {
                        float speed = (float)RANDOM.NextDouble() + 0.2f;
                        BloodSplash.emit(new Vector3(position.X, position.Y, 0),
                            Vector2.Normalize(SCREEN_MANAGER.AngleToVector(RANDOM.randomRotation())) * speed);
                    }
                    SCREEN_MANAGER.GameSounds[91].playAt(position);
                }
            }
            else
            {
                health -= damage;
                if (cosm == PROCESS_REGISTER.currentCosm)
                {
                    float speed = (float)RANDOM.NextDouble() + 0.2f;
                    BloodSplash.emit(new Vector3(spot.X, spot.Y, 0),
                        Vector2.Normalize(direction) * speed);
                }
            }
        }

        /// <summary>
        /// Steps along the flow field's direction at this position, turning gradually. Each tick
        /// the heading moves 20% toward the field direction and sets rotation. A zero field vector
        /// leaves the monster still.
        /// </summary>
        public void flowTowards(float elapsed, FlowField flow, MicroCosm currentCosm)
        {
            Vector2 path = flow.getPath(position);
            if (path != Vector2.Zero)
            {
                oldHeading = Vector2.Lerp(oldHeading, path, 0.2f);
                rotation = (float)Math.Atan2(oldHeading.Y, oldHeading.X) + MathHelper.PiOver2;
                path *= speed * elapsed;
                // Crowd avoidance samples floor(ln n) random monsters: none for 2 monsters, 1 for
                // 3 and 2 for 20. If a sampled monster within 32 units would be closer after this
                // step, the step becomes a unit vector away from it, or a random unit vector when
                // both stand on the same point. Sampling this monster itself has no effect, since
                // its distance is 0.
                if(currentCosm.monsters.Count > 1)
                {
                    int candidates = (int)Math.Log(currentCosm.monsters.Count);
                    for(int i = 0; i < candidates; i++)
                    {
                        Monster candidate = currentCosm.monsters[RANDOM.Next(currentCosm.monsters.Count)];
                        float candDist = Vector2.Distance(candidate.position, position);
                        float impactDist = Vector2.Distance(candidate.position, position + path);
                        if (candDist < 32 && impactDist < candDist)
                        {
                            if(candidate.position == position)
                            {
                                path = Vector2.Normalize(
                                    new Vector2((float)RANDOM.NextDouble() - 0.5f,
                                    (float)RANDOM.NextDouble() - 0.5f));
                            }
                            else if (position != candidate.position)
                            {
                                path = Vector2.Normalize(position - candidate.position); //move away
                            }
                        }
                    }
                }
                // A zero random vector normalizes to NaN, and such a step is dropped.
                if (!float.IsNaN(path.X) && !float.IsNaN(path.Y))
                {
                    position += path;
                }
            }
        }

        /// <summary>
        /// Moves along path from its last entry. Time accumulates until it passes 0.01 s, so each
        /// move covers speed × walkTimer; speed 100 over 0.02 s gives 2 units. Every waypoint
        /// within that budget is reached in one call, each removed as ETA counts down. On the final
        /// waypoint the monster stops there and path becomes null. The rest of the budget moves it
        /// toward the current waypoint. Nothing moves while the next waypoint's node is impassable.
        /// </summary>
        public void goTo(float elapsed, MicroCosm currentCosm)
        {
            walkTimer += elapsed;
            if (walkTimer > 0.01)
            {
                if (path != null && path.Count > 0 && currentCosm.smartNodes[path.Last()].passable)
                {
                    aimSpot = currentCosm.walkingLocation(path.Last()) + randomMovePoint;
                    float leftover = speed * walkTimer;
                    Vector2 gap = aimSpot - position;
                    while (gap.Length() <= leftover)
                    {
                        if (ETA > 1)
                        {
                            position = aimSpot;
                            leftover -= gap.Length();
                            path.Remove(path.Last());
                            randomMovePoint = new Vector2((float)(RANDOM.NextDouble()*8),
                                (float)(RANDOM.NextDouble()*8));
                            ETA--;
                            aimSpot = currentCosm.walkingLocation(path.Last());
                            gap = aimSpot - position;
                            rotation = (float)Math.Atan2(gap.Y, gap.X) + MathHelper.PiOver2;
                        }
                        else
                        {
                            position = aimSpot;
                            path = null;
                            leftover = 0;
                            break;
                        }
                    }
                    if (ETA >= 1 && leftover > 0)
                    {
                        if (gap != Vector2.Zero)
                        {
                            gap = Vector2.Normalize(gap);
                        }
                        position += gap * leftover;
                        rotation = (float)Math.Atan2(gap.Y, gap.X) + MathHelper.PiOver2;
                    }
                }
                walkTimer = 0;
            }
        }

        /// <summary>
        /// Advances the animation for the current state. A finished attack returns the monster to
        /// idle.
        /// </summary>
        public void animate(float elapsed, MicroCosm currentCosm)
        {
            switch(animState)
            {
                case MonsterState.idle:
                    if(currentAnim != null)
                    {
                        currentAnim.update(elapsed);
                    }
                    break;
                case MonsterState.moving:
                default:
                    if (currentAnim != null)
                    {
                        currentAnim.update(elapsed);
                    }
                    break;
                case MonsterState.attacking:
                    if (currentAnim != null)
                    {
                        currentAnim.update(elapsed);
                        // On an attack's keyframe the skill's keyframeCallback runs at the current
                        // aimSpot.
                        if(currentAnim.keyframe)
                        {
                            if (heldSkill != null)
                            {
                                heldSkill.keyframeCallback(this, currentCosm, aimSpot);
                            }
                        }
                        if (currentAnim.finished)
                        {
                            animState = MonsterState.idle;
                        }
                    }
                    break;
                case MonsterState.dying:
                    if (currentAnim != null)
                    {
                        currentAnim.update(elapsed);
                        if (currentAnim.finished)
                        {
                            // Experience is granted here when the death animation ends. A monster
                            // killed with no death animation is marked dead directly and is granted
                            // experience in applyDamage.
                            dead = true;
                            grantExp(currentCosm);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Grants challenge to the player's team only when this monster's cosm is the one being
        /// shown and a game with a team exists.
        /// </summary>
        void grantExp(MicroCosm currentCosm)
        {
            if (challenge == 0)
            {
                return;
            }
            if (currentCosm == PROCESS_REGISTER.currentCosm)
            {
                if (PLAYER.currentGame != null && PLAYER.currentGame.team != null)
                {
                    PLAYER.currentGame.team.grantExp(challenge);
                }
            }
        }

        /// <summary>
        /// Draws the current sprite-sheet frame, or the whole texture when there is no animation,
        /// rotated about artOrigin and scaled by drawScale. The skill then draws its own effect
        /// toward aimSpot in the cosm being shown.
        /// </summary>
        public void draw(SpriteBatch batch)
        {
            if(currentAnim != null)
            {
                batch.Draw(art, position, currentAnim.source, Color.White, rotation, artOrigin, drawScale, SpriteEffects.None, 0);
            }
            else
            {
                batch.Draw(art, position, null, Color.White, rotation, artOrigin, drawScale, SpriteEffects.None, 0);
            }
            if (heldSkill != null)
            {
                heldSkill.draw(batch, this, PROCESS_REGISTER.currentCosm, aimSpot);
            }
        }
    }
}
