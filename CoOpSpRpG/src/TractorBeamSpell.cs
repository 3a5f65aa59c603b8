/*
 * Implements three ship abilities on SystemSpell: a toggled tractor beam, a one-shot guided fusion
 * shot and a heat vent. Each one is split into an exterior side and an interior side. On the
 * exterior side, key input sets a flag, and exteriorUpdate's handleInput writes a key-10 request
 * through sendToInterior. On the interior side, interiorUpdate reads that request, checks the
 * module's power, and answers with a key-1 message through sendToExterior, which the exterior
 * parse then applies. Each update takes at most one queued message. Each interior side also sends
 * a key-3 power ratio roughly every second, and iconDraw shows that ratio as a bar.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// A channelled beam switched by key releases. While the interior side keeps it active, it
    /// pulls cargo lying in a narrow cone toward the emitter and drains power every interior tick.
    /// </summary>
    public class TractorBeamSpell : SystemSpell
    {
        /// <summary>
        /// The largest distance from emitter to target at which exteriorUpdate keeps the beam up
        /// and pulls cargo.
        /// </summary>
        public const float maxRange = 850.0f;

        /// <summary>
        /// Power drained per second while active, multiplied by elapsed. For example, a 0.016 s
        /// tick costs 0.016 power.
        /// </summary>
        const float maintainCost = 1.0f;

        Rectangle icon;
        /// <summary>
        /// The base beam tint, scaled again by visualPhase so the beam fades in as it starts.
        /// </summary>
        Color color = new Color(75,150,185,50) * 0.15f;

        TrailSystem trailSystem;
        /// <summary>
        /// The trail currently being drawn. Null means newTrail is called on the next active
        /// rendering frame.
        /// </summary>
        TrailItem trailRef;

        //status
        private bool requestActive;
        /// <summary>
        /// Adds up elapsed time in interiorUpdate until it reaches 1, and then a status message is
        /// sent.
        /// </summary>
        private float statusTimer;
        /// <summary>
        /// The power fraction from the last key-3 message, which sets the width of the bar in
        /// iconDraw.
        /// </summary>
        private float charge;
        private StatusEffect debuff;

        //variables
        private float visualPhase;
        /// <summary>
        /// The key state from the previous setKeyState call, used to find the release edge.
        /// </summary>
        private bool oldPressed;
        /// <summary>
        /// Set only by parse from the interior's key-1 reply, so the beam appears only after the
        /// interior side has accepted it.
        /// </summary>
        private bool active;

        /// <summary>
        /// A one-shot flag set on key release and cleared by handleInput.
        /// </summary>
        private bool toggle = false;
        /// <summary>
        /// The on/off state this side last asked for, which can differ from active.
        /// </summary>
        public bool toggleState = false;

        /// <summary>
        /// The module position in ship coordinates, taken from the activation reply.
        /// </summary>
        private Vector2 homeSpot = Vector2.Zero;
        private Vector2 target = Vector2.Zero;

        /// <summary>
        /// Type 1 and type 2 select their own setup, and any other value falls to the default
        /// branch. trailSystem is only assigned when rendering, and exteriorUpdate only touches it
        /// under the same check.
        /// </summary>
        public TractorBeamSpell(ushort type)
        {
            //init
            if (CONFIG.rendering)
                trailSystem = PARTICLE.tSystems[14];
            typeFlag = SpellTypeFlag.cargo_tractor;

            // Default and type 2 both pass 1.0 to GravitonWebEffect but differ in icon row. Type 1
            // uses the default icon and passes 0.5.
            switch (type)
            {
                default:
                    icon = new Rectangle(0, 224, 72, 32);
                    debuff = new GravitonWebEffect(1.0f);
                    break;

                case 1:
                    icon = new Rectangle(0, 224, 72, 32);
                    debuff = new GravitonWebEffect(0.5f);
                    break;

                case 2:
                    icon = new Rectangle(0, 256, 72, 32);
                    debuff = new GravitonWebEffect(1.0f);
                    break;
            }
        }
        /// <summary>
        /// Fires only on a transition from pressed to released, so holding the key does nothing and
        /// one press-and-release gives exactly one toggle.
        /// </summary>
        public override void setKeyState(bool pressed)
        {
            if (oldPressed == true && pressed == false)
                toggle = true;
            oldPressed = pressed;
        }
        /// <summary>
        /// Clearing the reference makes the next activation create a fresh trail, and resetting
        /// visualPhase restarts the fade-in.
        /// </summary>
        private void DeactiveExterior()
        {
            trailRef = null;
            visualPhase = 0;
        }
        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {
            byte[] data;
            // Any exception from parse is discarded here, including one from a message that is
            // shorter than the layout parse reads.
            if (toExterior.TryDequeue(out data))
            {
                try
                {
                    parse(data, session, source, console, context);
                }
                catch { }
            }

            if (active == true)
            {
                // Finds the emitter's world position: homeSpot plus the art centre offset, rotated
                // by the ship angle and added to the ship position. For example, homeSpot (10,0)
                // with no art offset at angle π/2 becomes (0,10).
                Matrix rotMat = Matrix.CreateRotationZ(source.rotationAngle);
                Vector2 sourceOffset = Vector2.Transform(homeSpot + (source.artCenter - source.artOrigin), rotMat);
                Vector2 actualOrigin = source.position + sourceOffset;

                // This distance is also the radius of the cargo search below, so only cargo nearer
                // than the target is pulled.
                float distance = Vector2.Distance(target, actualOrigin);
                // Beyond maxRange the beam drops, the module is asked to stop and toggleState is
                // cleared, so the next key release toggles back to true and sends a fresh
                // activation request.
                if (distance <= maxRange)
                {
                    if (CONFIG.rendering)
                    {
                        float angle = SCREEN_MANAGER.VectorToAngle(target - actualOrigin);
                        // Ramps from 0 to 1 over 0.5 s and is then held at 1. After 0.25 s it is
                        // 0.5, so the colour is half strength and the pull speed is 40.
                        visualPhase += elapsed * 2.0f;
                        if (visualPhase > 1.0f)
                            visualPhase = 1.0f;

                        if (trailRef == null)
                            trailRef = trailSystem.newTrail(new Vector3(actualOrigin, 0), angle, 12.5f, color * visualPhase);

                        // newTrail can hand back null, so the update is guarded separately.
                        if (trailRef != null)
                            trailSystem.updateTrail(trailRef, new Vector3(actualOrigin, 0), new Vector3(target, 0), angle, color * visualPhase);
                    }

                    // The cone edges run from the emitter to points 65 units either side of the
                    // target, so it narrows with range. The half-angle is about 4.4° at 850 units
                    // and about 33° at 100 units.
                    float cone = 65f;

                    Vector2 center = Vector2.Normalize(target - actualOrigin);
                    // A unit vector perpendicular to the beam direction, used to offset the target
                    // sideways.
                    Vector2 little = new Vector2(-center.Y, center.X);

                    Vector2 left = Vector2.Normalize(target - little * cone - actualOrigin);
                    Vector2 right = Vector2.Normalize(target + little * cone - actualOrigin);

                    // Both normals point into the cone. For a beam along +X, a point straight
                    // ahead gives a positive dot with each normal, and a point on an edge gives
                    // zero.
                    Vector2 rightNormal = new Vector2(right.Y, -right.X);
                    Vector2 leftNormal = new Vector2(-left.Y, left.X);

                    //loop through cargo
                    foreach (var p in session.cargo)
                    {
                        // Squared distances avoid a square root and give the same ordering.
                        if (Vector2.DistanceSquared(p.position, actualOrigin) < distance * distance)
                        {
                            Vector2 diff = Vector2.Normalize(p.position - actualOrigin);
                            float dotProduct = Vector2.Dot(rightNormal, diff);
                            float dotProduct2 = Vector2.Dot(leftNormal, diff);

                            // Both dots positive means the cargo lies strictly between the two
                            // edges.
                            if (dotProduct > 0 && dotProduct2 > 0)
                            {
                                // Replaces the velocity instead of adding to it, pointing at the
                                // emitter with a speed of 80 times visualPhase. tractored is set
                                // here and never cleared in this class.
                                p.velocity = -diff * 80f * visualPhase;
                                p.tractored = true;
                            }
                        }
                    }
                }
                else//deactive
                {
                    // Sends an off request only if this side still thinks the beam is on. It uses
                    // the same key-10 layout as handleInput, and the interior ignores the point
                    // when the flag is false.
                    if (toggleState)
                    {
                        MemoryStream ms = new MemoryStream();
                        using (BinaryWriter writer = new BinaryWriter(ms))
                        {
                            writer.Write((byte)10);
                            writer.Write(false);
                            writer.Write(target.X);
                            writer.Write(target.Y);
                        }
                        sendToInterior(ms.ToArray(), source, session);
                    }
                    toggleState = false;
                    DeactiveExterior();
                }
            }
            else
            {
                // While inactive, the trail and fade are cleared on every frame.
                DeactiveExterior();
            }

            // Runs after the beam logic, so a toggle made here only shows once the interior reply
            // is parsed on a later update.
            handleInput(source, session, console);
        }
      
        /// <summary>
        /// Flips toggleState and sends it with the current aim. The layout is a key byte, a bool,
        /// then two floats, in the order interiorUpdate reads them.
        /// </summary>
        private void handleInput(Ship source, BattleSession session, Console console)
        {
            if (toggle == true)
            {
                toggle = false;
                toggleState = !toggleState;

                MemoryStream ms = new MemoryStream();
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    writer.Write((byte)10);
                    writer.Write(toggleState);
                    writer.Write(console.aim.X);//target.X
                    writer.Write(console.aim.Y);//target.Y
                }
                sendToInterior(ms.ToArray(), source, session);
            }
        }
        /// <summary>
        /// A key-1 message carries active, then the target, then the home spot. Off replies from
        /// interiorUpdate carry only the key and false, so the reads after active throw and are
        /// caught in exteriorUpdate. By then active is already false, and target and homeSpot keep
        /// their old values. Unknown keys are ignored.
        /// </summary>
        private void parse(byte[] data, BattleSession session, Ship source, Console console, byte context)
        {
            using (MemoryStream ms = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(ms))
            {
                uint key = reader.ReadByte();
                switch (key)
                {
                    case 1:
                        active = reader.ReadBoolean();
                        target = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                        homeSpot = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                        break;

                    case 3://status
                        charge = reader.ReadSingle();
                        break;
                }
            }
        }

        /// <summary>
        /// Works in three steps each tick: it handles one queued request, drains power while
        /// active, and sends the status when the timer is due.
        /// </summary>
        public override void interiorUpdate(float elapsed, Module module)
        {
            ChanneledDebuff tmodule = module as ChanneledDebuff;

            //process incoming requests from other player
            byte[] data;
            if (toInterior.TryDequeue(out data))
            {
                using (MemoryStream ms = new MemoryStream(data))
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    uint key = reader.ReadByte();
                    if (key == 10)
                    {
                        requestActive = reader.ReadBoolean();
                        Vector2 point = new Vector2(reader.ReadSingle(), reader.ReadSingle());

                        if (requestActive == true)
                        {
                            // Activation needs a working module and enough power for this tick's
                            // drain. If refused, no reply is sent, so exterior active stays false
                            // while its toggleState stays true, and the next key release sends an
                            // off request.
                            if (tmodule.functioning == true && tmodule.currentPower >= maintainCost * elapsed)
                            {
                                MemoryStream response = new MemoryStream();
                                using (BinaryWriter writer = new BinaryWriter(response))
                                {
                                    // The reply echoes the requested aim point as the beam target
                                    // and adds the module's home position.
                                    writer.Write((byte)1);
                                    writer.Write(true);
                                    writer.Write(point.X);
                                    writer.Write(point.Y);
                                    writer.Write(tmodule.home.X);
                                    writer.Write(tmodule.home.Y);

                                }
                                sendToExterior(response.ToArray(), tmodule.cosm);
                            }
                            else
                            {
                                requestActive = false;
                            }
                        }
                        else
                        {
                            // An off request is always answered with a deactivation.
                            MemoryStream response = new MemoryStream();
                            using (BinaryWriter writer = new BinaryWriter(response))
                            {
                                writer.Write((byte)1);
                                writer.Write(false);
                            }
                            sendToExterior(response.ToArray(), tmodule.cosm);
                        }
                    }
                }
            }

            if (requestActive == true)
            {
                // Uses the same elapsed value as the activation check. For example, with 0.01
                // power left and a 0.016 s tick, the drain is not possible and the beam is shut
                // down.
                float drained = maintainCost * elapsed;
                if (tmodule.functioning == true && tmodule.currentPower >= drained)
                    tmodule.currentPower -= drained;
                else
                {
                    requestActive = false;

                    MemoryStream response = new MemoryStream();
                    using (BinaryWriter writer = new BinaryWriter(response))
                    {
                        writer.Write((byte)1);
                        writer.Write(false);

                    }
                    sendToExterior(response.ToArray(), tmodule.cosm);
                }
            }

            //status
            statusTimer += elapsed;
            // Resetting to 0 instead of subtracting 1 drops the overshoot, so the interval is at
            // least one second.
            if (statusTimer >= 1)
            {
                statusTimer = 0;
                sendStatus(tmodule);
            }
        }
        /// <summary>
        /// Sends key 3 followed by currentPower divided by capacity, which parse stores in charge.
        /// </summary>
        private void sendStatus(ChanneledDebuff mod)
        {
            MemoryStream response = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(response))
            {
                writer.Write((byte)3);
                writer.Write(mod.currentPower / mod.capacity);

            }
            sendToExterior(response.ToArray(), mod.cosm);
        }

        /// <summary>
        /// Draws the icon, then the power bar 27 scaled pixels below it. The source width is the
        /// art width times charge, truncated, so a 64-pixel bar at 0.5 charge uses 32 pixels.
        /// </summary>
        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            batch.Draw(SCREEN_MANAGER.spellTipArt, offset, icon, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

            offset.X += 1 * CONFIG.uiScale;
            offset.Y += 27 * CONFIG.uiScale;

            Rectangle section = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[107].Height);
            section.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * charge);
            batch.Draw(SCREEN_MANAGER.MenuArt[107], offset, section, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
        }
    }

    /// <summary>
    /// A one-shot weapon. Each accepted press spends useCost from the LRD module and fires one
    /// fusion canister that is given the aim point.
    /// </summary>
    public class GuidedFusionSpell : SystemSpell
    {
        const float range = 1000f;
        Rectangle icon = new Rectangle(0, 384, 72, 32);

        private float statusTimer;

        /// <summary>
        /// The power fraction from key-3 status, also returned by statusOut.
        /// </summary>
        private float charge;

        /// <summary>
        /// Set while the key is pressed and cleared once handled, so several presses in one frame
        /// count as one.
        /// </summary>
        private bool activationRequested;
        /// <summary>
        /// Seconds left before another request may be sent. It counts down by elapsed and may end
        /// slightly below zero.
        /// </summary>
        private float cooldown;

        public GuidedFusionSpell()
        {
            typeFlag = SpellTypeFlag.lrds;
        }
        public override float statusOut()
        {
            return charge;
        }
        public override void setKeyState(bool pressed)
        {
            if(pressed)
            {
                activationRequested = true;
            }
        }
        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {
            byte[] data;
            if (toExterior.TryDequeue(out data))
            {
                try
                {
                    parse(data, session, source, console, context);
                }
                catch { }
            }

            // During cooldown, requests are thrown away instead of queued, so presses made then
            // never fire.
            if(cooldown <= 0)
                handleInput(source, session, console);
            else
            {
                cooldown -= elapsed;
                activationRequested = false;
            }
        }
        private void handleInput(Ship source, BattleSession session, Console console)
        {
            if (activationRequested == true)
            {
                activationRequested = false;
                // A request is only sent when boostStage is 0, and the pending flag is cleared
                // either way.
                if (source.boostStage == 0 && source.boostStage == 0)
                {
                    MemoryStream response = new MemoryStream();
                    using (BinaryWriter writer = new BinaryWriter(response))
                    {
                        // The layout is the key byte and then the aim as two floats, as
                        // interiorUpdate reads it.
                        writer.Write((byte)10);                      
                        writer.Write(console.aim.X);
                        writer.Write(console.aim.Y);
                    }

                    sendToInterior(response.ToArray(), source, session);

                    // Cooldown starts when the request is sent, even if the interior later refuses
                    // it for lack of power.
                    cooldown = 1;
                }
            }
        }

        /// <summary>
        /// A key-1 message carries the target and then the home spot. When context is 1 the home
        /// spot is never read and no bullet is made. Key-3 status is skipped when context is 2.
        /// </summary>
        private void parse(byte[] data, BattleSession session, Ship source, Console console, byte context)
        {
            using (MemoryStream ms = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(ms))
            {
                uint key = reader.ReadByte();
                switch (key)
                {                 
                    case 1:
                        Vector2 target = new Vector2(reader.ReadSingle(), reader.ReadSingle());

                        if (context != 1)//client sided version, only has to update animations and debuffs
                        {
                            Vector2 ox = new Vector2(reader.ReadSingle(), reader.ReadSingle());

                            // Turns the module home into a world position in the same way as the
                            // tractor beam emitter.
                            Matrix rotMat = Matrix.CreateRotationZ(source.rotationAngle);
                            Vector2 sourceOffset = Vector2.Transform(ox + (source.artCenter - source.artOrigin), rotMat);
                            Vector2 actualOrigin = source.position + sourceOffset;

                            Bullet bullet = BULLETBAG.makeBullet(TurretType.x_x_fusionCanister);
                            bullet.sourceFaction = source.faction;

                            bullet.rotationAngle = source.rotationAngle;
                            bullet.velocity = new Vector2();
                            // The start direction follows the ship facing: X is sin(angle)·speed
                            // and Y is −cos(angle)·speed. Angle 0 gives (0, −speed), and the
                            // ship's velocity is added afterwards.
                            bullet.velocity.X = (float)Math.Sin(bullet.rotationAngle) * bullet.speed;
                            bullet.velocity.Y = (float)Math.Cos(bullet.rotationAngle + Math.PI) * bullet.speed;

                            // The bullet is given the requested aim point as its target.
                            bullet.aim = target;
                            bullet.position = actualOrigin;
                            bullet.grid = source.grid;
                            bullet.velocity += source.velocity;

                            session.localFireShot(bullet);

                            // The bullet's animation goes into PLAYER.currentSession, not the
                            // session passed in, and is placed at the spawn point.
                            if (bullet.anim != null)
                            {
                                PLAYER.currentSession.animations.Add(bullet.anim);
                                bullet.anim.position = bullet.position;
                            }
                        }
                        break;

                    case 3:
                        if (context != 2)
                        {
                            charge = reader.ReadSingle();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// A request is accepted only when the module works and holds at least useCost. The cost is
        /// taken once per shot, and refused requests get no reply.
        /// </summary>
        public override void interiorUpdate(float elapsed, Module module)
        {
            LRDSystem tmodule = module as LRDSystem;

            //process incoming requests from other player
            byte[] data;
            if (toInterior.TryDequeue(out data))
            {
                using (MemoryStream ms = new MemoryStream(data))
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    uint key = reader.ReadByte();
                    if (key == 10)
                    {
                        Vector2 point = new Vector2(reader.ReadSingle(), reader.ReadSingle());

                        if (tmodule.functioning == true && tmodule.currentPower >= tmodule.useCost)
                        {
                            tmodule.currentPower -= tmodule.useCost;

                            MemoryStream response = new MemoryStream();
                            using (BinaryWriter writer = new BinaryWriter(response))
                            {
                                // The reply echoes the aim point and then the module home,
                                // matching the order parse reads.
                                writer.Write((byte)1);
                                writer.Write(point.X);
                                writer.Write(point.Y);

                                writer.Write(tmodule.home.X);
                                writer.Write(tmodule.home.Y);
                            }

                            sendToExterior(response.ToArray(), tmodule.cosm);
                        }
                    }
                }
            }

            //status
            statusTimer += elapsed;
            if (statusTimer >= 1)
            {
                statusTimer = 0;
                sendStatus(tmodule);
            }
        }
        /// <summary>
        /// Sends key 3 followed by currentPower divided by capacity.
        /// </summary>
        private void sendStatus(LRDSystem mod)
        {
            MemoryStream response = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(response))
            {
                writer.Write((byte)3);
                writer.Write(mod.currentPower / mod.capacity);

            }
            sendToExterior(response.ToArray(), mod.cosm);
        }
        /// <summary>
        /// Adds one flash at the origin and two sets of 75 sparks: one thrown in random half-sphere
        /// directions, the other scattered within 35 units and sent along target minus origin times
        /// 4. That vector is not normalised, so spark speed grows with range. A target 100 units
        /// away gives speed 400.
        /// </summary>
        private void originEffect(Vector2 origin, Vector2 target)
        {
            if (CONFIG.rendering)
            {
                Vector2 norm = target - origin;

                PARTICLE.systems[10].addParticle(new Vector3(origin, 0), 0.85f, 2.15f, 0, 400, 0.2f, 4, 5);

                //sparks
                for (int i = 0; i < 75; i++)
                {
                    Vector3 rand = RANDOM.getHalfSphereSurfacePoint(200);
                    PARTICLE.systems[1].addParticle(new Vector3(origin, 0), new Vector3(rand.X * 3, rand.Y * 3, rand.Z * 3), 100.0f, 10.0f);
                }

                //sparks 2
                for (int i = 0; i < 75; i++)
                {
                    Vector3 rand = RANDOM.getHalfSphereSurfacePoint(35);
                    PARTICLE.systems[1].addParticle(new Vector3(origin, 0) + rand, new Vector3(norm * 4, 0), 100.0f, 10.0f);
                }
            }
        }

        /// <summary>
        /// Draws the icon and then a power bar sized by charge, as in the tractor beam's iconDraw.
        /// </summary>
        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            batch.Draw(SCREEN_MANAGER.spellTipArt, offset, icon, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

            offset.X += 1 * CONFIG.uiScale;
            offset.Y += 27 * CONFIG.uiScale;

            Rectangle section = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[107].Height);
            section.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * charge);
            batch.Draw(SCREEN_MANAGER.MenuArt[107], offset, section, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
        }
    }

    /// <summary>
    /// A one-shot vent that needs a fully charged HeatVent module. It empties both power and heat,
    /// and exterior sides draw particle puffs whose pattern depends on the container count.
    /// </summary>
    public class HeatventSpell : SystemSpell
    {
        Rectangle icon = new Rectangle(0, 352, 72, 32);

        /// <summary>
        /// The container count. It picks the icon and the vent pattern, and only 2 and 6 draw
        /// particles.
        /// </summary>
        int count;

        float statusTimer;

        bool activationRequested;

        /// <summary>
        /// Heat fraction from the last key-3 message, which sets the width and colour of the heat
        /// bar.
        /// </summary>
        public float heatDisplay;
        public float charge;

        /// <summary>
        /// More than two containers use the icon row at 352, otherwise row 320, which replaces the
        /// field initializer.
        /// </summary>
        public HeatventSpell(int containersCount)
        {
            typeFlag = SpellTypeFlag.heat_vent;
            count = containersCount;
            if(containersCount > 2)
                icon = new Rectangle(0, 352, 72, 32);
            else
                icon = new Rectangle(0, 320, 72, 32);
        }

        public override void setKeyState(bool pressed)
        {
            if (pressed)
            {
                activationRequested = true;
            }
        }
        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {
            byte[] data;
            if (toExterior.TryDequeue(out data))
            {
                try
                {
                    parse(data, session, source, console, context);
                }
                catch { }
            }
            handleInput(source, session, console);
        }
        private void handleInput(Ship source, BattleSession session, Console console)
        {
            if (activationRequested == true)
            {
                activationRequested = false;
                // The argument is only an initial capacity, and the stream grows as the writer
                // adds the key and two floats.
                MemoryStream ms = new MemoryStream(1);
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    writer.Write((byte)10);                  
                    writer.Write(console.aim.X);
                    writer.Write(console.aim.Y);
                }

                this.sendToInterior(ms.ToArray(), source, session);
            }
        }

        /// <summary>
        /// A key-1 message carries the module home, then ventPower, which is the heat fraction just
        /// before venting. That fraction scales a value passed to every particle. When context is 2
        /// nothing is read or drawn.
        /// </summary>
        private void parse(byte[] data, BattleSession session, Ship source, Console console, byte context)
        {
            using (MemoryStream ms = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(ms))
            {
                uint key = reader.ReadByte();
                switch (key)
                {
                    case 1://vent
                        if (context != 2) //no client side side effect
                        {
                            Vector2 ox = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                            float ventPower = reader.ReadSingle();

                            Matrix rotMat = Matrix.CreateRotationZ(source.rotationAngle);
                            Vector2 sourceOffset = Vector2.Transform(ox + (source.artCenter - source.artOrigin), rotMat);
                            Vector2 actualOrigin = source.position + sourceOffset;

                            //effect
                            switch (count)
                            {
                                // Two puffs on opposite sides. angleIncrement is π, so i=0 gives
                                // rotation − π/2 and i=1 gives rotation + π/2. Each starts 6 units
                                // out and moves at 20 plus the ship velocity.
                                case 2:
                                    for (int i = 0; i < count; i++)
                                    {
                                        float angleIncrement = (float)(Math.PI * 2 / count);

                                        Vector2 preCenter = SCREEN_MANAGER.AngleToVector(source.rotationAngle - (float)(Math.PI / 2) + angleIncrement * i);
                                        Vector2 center = preCenter * 6.0f;
                                        Vector2 speed = preCenter * 20f + source.velocity;

                                        PARTICLE.systems3D[0].addParticle(new Vector3(actualOrigin + center, 0), new Vector3(speed.X, speed.Y, 0), new Vector3(1.0f, 1.0f, 1.0f), 3500.0f * ventPower, 5);
                                    }
                                    break;

                                // Makes two fans of three puffs each. angleIncrement is
                                // (2π/6)·0.35 ≈ 0.367 rad, and i runs 0..2 giving offsets −0.367,
                                // 0 and +0.367 around rotation − π/2 and around rotation + π/2.
                                case 6:
                                    for (int i = 0; i < count / 2; i++)
                                    {
                                        float angleIncrement = (float)(Math.PI * 2 / count) * 0.35f;

                                        Vector2 preCenter = SCREEN_MANAGER.AngleToVector(source.rotationAngle - (float)(Math.PI / 2) + angleIncrement * i - angleIncrement);
                                        Vector2 center = preCenter * 6.0f;
                                        Vector2 speed = preCenter * 20 + source.velocity;

                                        PARTICLE.systems3D[0].addParticle(new Vector3(actualOrigin + center, 0), new Vector3(speed.X, speed.Y, 0), new Vector3(1.0f, 1.0f, 1.0f), 3500.0f * ventPower, 5);

                                        Vector2 preCenter2 = SCREEN_MANAGER.AngleToVector(source.rotationAngle + (float)(Math.PI / 2) + angleIncrement * i - angleIncrement);
                                        center = preCenter2 * 6.0f;
                                        speed = preCenter2 * 20f + source.velocity;

                                        PARTICLE.systems3D[0].addParticle(new Vector3(actualOrigin + center, 0), new Vector3(speed.X, speed.Y, 0), new Vector3(1.0f, 1.0f, 1.0f), 3500.0f * ventPower, 5);
                                    }
                                    break;
                            }
                        }
                        break;

                    // Reads two floats, charge then heat, in the order sendStatus writes them.
                    // Skipped when context is 2.
                    case 3:
                            if (context != 2) //no client sided changes
                            {
                                charge = reader.ReadSingle();
                                heatDisplay = reader.ReadSingle();
                            }
                        break;
                }
            }
        }

        /// <summary>
        /// Vents only when the module works and power is at least capacity. Power and heat are both
        /// zeroed, and refused requests get no reply.
        /// </summary>
        public override void interiorUpdate(float elapsed, Module module)
        {
            HeatVent tmodule = module as HeatVent;

            //process incoming requests from other player
            byte[] data;
            if (toInterior.TryDequeue(out data))
            {
                using (MemoryStream ms = new MemoryStream(data))
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    uint key = reader.ReadByte();
                    if (key == 10)
                    {
                        //process requests
                        if (tmodule.functioning == true && tmodule.currentPower >= tmodule.capacity)
                        {
                            MemoryStream response = new MemoryStream();
                            using (BinaryWriter writer = new BinaryWriter(response))
                            {
                                writer.Write((byte)1);
                                writer.Write(tmodule.home.X);
                                writer.Write(tmodule.home.Y);
                                // The heat fraction must be written before the zeroing below, or
                                // ventPower would always be 0.
                                writer.Write(tmodule.heat / tmodule.heatCapacity);
                            }
                            tmodule.currentPower = 0;
                            tmodule.heat = 0;
                            this.sendToExterior(response.ToArray(), tmodule.cosm);
                        }
                    }
                }
            }

            //status
            statusTimer += elapsed;
            if (statusTimer >= 1)
            {
                statusTimer = 0;
                sendStatus(tmodule);
            }
        }
        /// <summary>
        /// Sends key 3 followed by the power fraction and then the heat fraction.
        /// </summary>
        private void sendStatus(HeatVent mod)
        {
            MemoryStream response = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(response))
            {
                writer.Write((byte)3);
                writer.Write(mod.currentPower / mod.capacity);
                writer.Write(mod.heat / mod.heatCapacity);
            }
            sendToExterior(response.ToArray(), mod.cosm);
        }

        /// <summary>
        /// Draws the power bar as the other spells do, then a heat bar 4 scaled pixels above it.
        /// The heat bar's colour blends from green to red: 0 gives (0,255,0), 0.5 gives (127,127,0)
        /// and 1 gives (255,0,0).
        /// </summary>
        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            batch.Draw(SCREEN_MANAGER.spellTipArt, offset, icon, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

            offset.X += 1 * CONFIG.uiScale;
            offset.Y += 27 * CONFIG.uiScale;

            Rectangle section = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[107].Height);
            section.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * charge);
            batch.Draw(SCREEN_MANAGER.MenuArt[107], offset, section, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

            offset.Y -= 4 * CONFIG.uiScale;
            section.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * heatDisplay);
            Color heatColor = new Color((int)(255 * heatDisplay), (int)(255 - 255 * heatDisplay), 0);
            batch.Draw(SCREEN_MANAGER.MenuArt[107], offset, section, heatColor, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
        }
    }
}
