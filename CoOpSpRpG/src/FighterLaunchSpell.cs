/*
 * Runs a drone-bay ability as two halves that talk only through byte messages. The interior half,
 * driven by interiorUpdate with a DroneLauncher module, builds and recharges each drone slot from
 * module power and grey goo, and reports progress and finished drones outward. The exterior half,
 * driven by exteriorUpdate, turns the player's press-and-drag into a ring around a point or ship
 * and sends the chosen order inward. When the order comes back out, it launches ready drones as
 * missiles steered by FighterMissileController. It then watches each launched drone, reports its
 * return or loss back inward, and in the guard modes hands idle drones enemy missiles or ships
 * near the guarded point. Per-slot state on both sides lives in parallel arrays indexed by drone
 * number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections.Concurrent;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Steamworks;

namespace CoOpSpRpG
{
    /// <summary>
    /// Message codes, in the first byte of each payload: 10 carries a target order and 20 a recall;
    /// both go inward and are echoed outward unchanged. Outward, 30 carries one progress float per
    /// slot and 40 an int slot that is built and armed. Inward, 30 means a slot's drone was
    /// destroyed, 40 that it returned and 50 that it launched, each followed by the int slot index.
    /// </summary>
    public class FighterLaunchSpell : SystemSpell
    {
        /// <summary>
        /// Starts true so the first once-per-second status tick does its extra announce pass;
        /// cleared during that tick.
        /// </summary>
        bool dataRequested = true;

        /// <summary>
        /// Chosen by the targetType byte of message 10: 1 sets attackShip, 2 guardArea and 3
        /// guardShip. Only the two guard modes get automatic target picking in exteriorUpdate.
        /// </summary>
        public enum LauncherMode : ushort { attackShip, guardArea, guardShip };

        /// <summary>
        /// Seconds since the last status message; it is reset once it reaches 1.
        /// </summary>
        float statusTimer = 0f;

        /// <summary>
        /// Slot count, used to size the module's arrays on the first interiorUpdate that finds them
        /// missing.
        /// </summary>
        int droneCount = 0;

        MissileType type;

        /// <summary>
        /// Parallel per-slot arrays of length quantity on the exterior side. A slot with a
        /// controller is out in the world. A slot with a drone, no controller and ready set can be
        /// launched. This same controllers array is handed to each launched controller as its
        /// swarm.
        /// </summary>
        FighterMissileController[] controllers;
        Missile[] drones;
        bool[] ready;
        /// <summary>
        /// Per-slot bar fill taken from status message 30: build progress while a slot is under
        /// construction, otherwise its armament charge.
        /// </summary>
        float[] constructionDisplay = new float[0];

        /// <summary>
        /// Set to 120 seconds after a goo-shortage chat message, so the build and charge warnings
        /// together appear at most once per 120 seconds.
        /// </summary>
        float gooWarningTimer = 0f;
        /// <summary>
        /// Read only by iconDraw, as the fill of the yellow bar measured against
        /// recallHoldDuration.
        /// </summary>
        float recallTimer = 0f;
        const float recallHoldDuration = 1f;

        /// <summary>
        /// Primary and alt key states, set by setKeyState and setAltKeyState and polled on each
        /// update by handleInput.
        /// </summary>
        bool activationRequested = false;
        bool activationAltRequested = false;
        /// <summary>
        /// Set on the first held frame once the ring center is fixed, and cleared on release after
        /// the order is sent, so one press-drag-release yields exactly one code 10 message.
        /// </summary>
        bool targetDragged = false;
        /// <summary>
        /// Launch offsets relative to the ship's rotation, copied from the DroneLauncher module the
        /// first time the interior side handles message 10. While this is null, drones launch at a
        /// small random offset from the ship.
        /// </summary>
        public Vector2[] launchPoints = null;

        /// <summary>
        /// Defaults to guardArea. With guardRadius still 0, the automatic scan covers 300 units
        /// around circleCenter until an order arrives.
        /// </summary>
        LauncherMode mode = LauncherMode.guardArea;
        /// <summary>
        /// Scratch lists, cleared and refilled on every guard update.
        /// </summary>
        List<Missile> missilesInArea = new List<Missile>();
        List<Ship> shipsInArea = new List<Ship>();

        Vector2[] launchTubes = new Vector2[0];

        Vector4 ringColor;
        Vector4 arrowColor;

        /// <summary>
        /// Fade level of the targeting ring, from 0 to 1. It rises by elapsed while the key is held
        /// and falls while it is not, so a full fade takes one second; it scales the ring's alpha.
        /// </summary>
        float ringPhase = 0f;
        float arrowPhase = 0f;

        /// <summary>
        /// The ship under the aim when the drag began, or null for an area order; handleInput keeps
        /// circleCenter on its position.
        /// </summary>
        Ship targetShip = null;

        Rectangle icon;

        /// <summary>
        /// Tunables used by interiorUpdate. Progress rises by amount over cost while power falls by
        /// amount, so buildCost and batterySize are also the total power one full build or full
        /// charge uses. gooBuildCost and gooChargeCost are the goo used per full build or full
        /// charge.
        /// </summary>
        public float batterySize = 200f;
        public float chargeRate = 30f;
        public float buildRate = 20f;
        public float lifeDuration = 130f;
        public float buildCost = 200f;
        public float gooBuildCost = 1f;
        public float gooChargeCost = .2f;
        
        /// <summary>
        /// The ring center and the aim point it is dragged to; their distance, doubled and clamped,
        /// gives size.
        /// </summary>
        Vector2 circleCenter;
        Vector2 circleEdge;
        Primitive modelCircle;
        Primitive modelArrow;

        bool guiPositivePhase = false;
        /// <summary>
        /// absoluteAngle is the world angle of the vector from the drag point to the center, and it
        /// rotates the ring and arrow. relativeAngle is that same angle minus the target ship's
        /// rotationAngle, and it is what ship orders carry.
        /// </summary>
        float absoluteAngle;
        float relativeAngle;

        /// <summary>
        /// Ring diameter in world units, sent with every code 10 order; the receiver halves it to
        /// get a radius.
        /// </summary>
        float size;

        /// <summary>
        /// Radius of the guarded circle, set to half the ordered size; the guard scan adds 300 to
        /// it.
        /// </summary>
        float guardRadius = 0;

        /// <summary>
        /// quantity fixes the slot count for every per-slot array, and art is the source rectangle
        /// of the ability icon in spellTipArt.
        /// </summary>
        public FighterLaunchSpell(MissileType t, int quantity, Rectangle art)
        {
            typeFlag = SpellTypeFlag.attack_fighter;

            // Twelve-sided primitives for the ring and the direction arrow. The arrow uses the
            // flat color technique, and handleInput sets its color to all zero for area and
            // friendly-ship orders.
            modelCircle = Primitive.CreateNgon(12, .5f);
            modelArrow = Primitive.CreateNgon(12, .2f, 1.4f);

            modelArrow.technique = SCREEN_MANAGER.primitivesEffect.Techniques["FlatColorTechnique"];

            droneCount = quantity;

            type = t;

            controllers = new FighterMissileController[quantity];
            drones = new Missile[quantity];
            ready = new bool[quantity];
            constructionDisplay = new float[quantity];
            for (int i = 0; i < quantity; i++)
            {
                constructionDisplay[i] = 0;
                ready[i] = false;
            }

            icon = art;

            // Both goliath types use the same stats. A build of cost 40 at rate 20 takes 2 seconds
            // and a charge of 300 at rate 15 takes 20 seconds, against 10 and about 6.7 seconds
            // with the defaults.
            switch (t)
            {
                case MissileType.goliath_fighter_t2:
                    typeFlag = SpellTypeFlag.attack_fighter;
                    batterySize = 300;
                    buildCost = 40;
                    buildRate = 20;
                    chargeRate = 15;
                    lifeDuration = 530;
                    break;
                case MissileType.goliath_support_t2:
                    typeFlag = SpellTypeFlag.attack_fighter;
                    batterySize = 300;
                    buildCost = 40;
                    buildRate = 20;
                    chargeRate = 15;
                    lifeDuration = 530;
                    break;
            }
        }

        /// <summary>
        /// Only records the key state; handleInput acts on it during exteriorUpdate.
        /// </summary>
        public override void setKeyState(bool pressed)
        {
            if (pressed)
            {
                activationRequested = true;
            }
            else
            {
                activationRequested = false;
            }
        }

        /// <summary>
        /// While this stays pressed, handleInput sends a recall message on every update.
        /// </summary>
        public override void setAltKeyState(bool pressed)
        {
            if (pressed)
            {
                activationAltRequested = true;
            }
            else
            {
                activationAltRequested = false;
            }
        }

        /// <summary>
        /// Handles at most one queued outward message per call, then input, then, outside context
        /// 1, slot upkeep and guard targeting.
        /// </summary>
        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {
            if (toExterior.TryDequeue(out byte[] b))
            {
                // In context 1 outward messages are dequeued but never parsed, so this method
                // creates, launches and updates no drones in that context.
                if (context != (byte)1) 
                {
                    // A short or malformed payload throws inside parse. The exception is
                    // discarded, so input handling and slot upkeep still run this update.
                    try
                    {
                        parse(b, session, source, console, context);
                    }
                    catch (Exception)
                    { }
                }
            }

            handleInput(elapsed, source, session, console);

            if (context != (byte)1)
            {
                // On each update, every live slot is found returned, destroyed, or still out and
                // counting down.
                for (int i = 0; i < drones.Length; i++)
                {
                    if (controllers[i] != null)
                    {
                        DroneControlAnim c = controllers[i];

                        //the missile's code handles us destroying it
                        //so we just remove it from memory
                        if (c.returned == true)
                        {
                            // Clearing all three entries frees the slot. Code 40 tells the
                            // interior the drone came back, so the slot is kept as built and only
                            // recharged.
                            controllers[i] = null;
                            drones[i] = null;
                            ready[i] = false;

                            MemoryStream ms = new MemoryStream();
                            BinaryWriter writer = new BinaryWriter(ms);
                            writer.Write((byte)40);
                            writer.Write(i);

                            sendToInterior(ms.ToArray(), source, session);
                        }
                        else if (c.destroyed == true)
                        {
                            // A lost drone sends code 30. The interior then rebuilds the slot from
                            // zero, because its construction was reset when it launched.
                            drones[i] = null;
                            controllers[i] = null;
                            ready[i] = false;

                            MemoryStream ms = new MemoryStream();
                            BinaryWriter writer = new BinaryWriter(ms);
                            writer.Write((byte)30);
                            writer.Write(i);

                            sendToInterior(ms.ToArray(), source, session);
                        }
                        else
                        {
                            // dogKicked drops by one per update, and shutDown is called once it
                            // reaches zero or below. The check below takes a second step off when
                            // the drone is on the source's grid and beyond both scanRange and
                            // viewRange.
                            c.dogKicked--;

                            if (c.dogKicked <= 0)
                            {
                                c.shutDown();
                            }
                            else
                            {
                                Missile m = drones[i];

                                if (m != null)
                                {
                                    if (m.grid == source.grid)
                                    {
                                        float dist = Vector2.Distance(m.position, source.position);

                                        if (dist > source.scanRange && dist > console.viewRange)
                                        {
                                            c.dogKicked--;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // attackShip has no case here, so drones on attack orders keep whatever order they
                // were given.
                switch (mode)
                {
                    case LauncherMode.guardArea:
                    case LauncherMode.guardShip:
                        #region 
                        missilesInArea.Clear();
                        shipsInArea.Clear();

                        // The scan reaches 300 units past the guarded radius. For example,
                        // guardRadius 400 gives radius 700, and distances are compared squared
                        // against 490000 so no square roots are taken.
                        float radius = guardRadius + 300;

                        float radiusSquared = radius * radius;

                        // Gathers every missile not fired by the source's faction inside that
                        // circle around circleCenter. In guardShip mode, handleInput keeps
                        // circleCenter on the selected ship.
                        foreach (Missile m in session.allMissiles)
                        {
                            if (m.sourceFaction != source.faction && Vector2.DistanceSquared(circleCenter, m.position) <= radiusSquared)
                            {
                                missilesInArea.Add(m);
                            }
                        }

                        // Hands missiles out from the end of the list, one to each launched
                        // controller that has no targetMissile, skipping empty slots and
                        // controllers already engaged. If the list runs out, actual stops at the
                        // first idle controller left without a missile. If it never runs out,
                        // actual ends at the slot count and no ship is looked for.
                        int actual = 0;
                        for (; actual < controllers.Length; actual++)
                        {
                            if (controllers[actual] != null)
                                if (controllers[actual].targetMissile == null)
                                {
                                    if (missilesInArea.Count == 0)
                                        break;

                                    controllers[actual].targetMissile = missilesInArea.Last();

                                    missilesInArea.RemoveAt(missilesInArea.Count - 1);
                                }
                        }

                        // At most one ship is picked: the first enemy, non-dead ship found within
                        // the radius of circleCenter in guardArea, or of the selected targetShip
                        // in guardShip. In guardShip mode with no selected ship, nothing is
                        // picked.
                        if (actual < controllers.Length)
                        {
                            if (mode == LauncherMode.guardArea)
                            {
                                foreach (Ship s in session.allShips.Values)
                                {
                                    if (s.faction != source.faction && Vector2.DistanceSquared(circleCenter, s.position) <= radiusSquared && s.faction != CONFIG.deadShipFaction)
                                    {
                                        shipsInArea.Add(s);
                                        break;
                                    }
                                }
                            }
                            else if (targetShip != null)
                            {
                                foreach (Ship s in session.allShips.Values)
                                {
                                    if (s.faction != source.faction && Vector2.DistanceSquared(targetShip.position, s.position) <= radiusSquared && s.faction != CONFIG.deadShipFaction)
                                    {
                                        shipsInArea.Add(s);
                                        break;
                                    }
                                }
                            }
                        }

                        // Every remaining controller from actual onward that still has no
                        // targetMissile gets that ship as its target; with no ship, the loop does
                        // not run.
                        while (actual < controllers.Length && shipsInArea.Count > 0)
                        {
                            if (controllers[actual] != null)
                                if (controllers[actual].targetMissile == null)
                                    controllers[actual].target = shipsInArea.Last();

                            actual++;
                        }
                        #endregion
                        break;
                }
            }
        }

        /// <summary>
        /// Turns the two keys into the targeting ring and order messages. Holding the primary key
        /// fixes a center on the first frame, either on the ship under the aim or at the aim point,
        /// then follows the aim as the ring edge. Releasing sends a single code 10 order inward.
        /// Each call that gets past the early returns repositions the ring and arrow models.
        /// </summary>
        void handleInput(float elapsed, Ship source, BattleSession session, Console console)
        {
            // While boostStage is nonzero the whole method is skipped, so neither the keys nor the
            // ring change.
            if (source.boostStage != 0)
                return;

            Vector4 color;

            // Alt takes priority over the primary key. It returns before the ring is updated and
            // sends a recall code 20 on every update while it stays held.
            if (activationAltRequested)
            {
                MemoryStream ms = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(ms);
                writer.Write((byte)20);

                sendToInterior(ms.ToArray(), source, session);

                return;
            }

            // Default pale ring color, used for area and friendly-ship orders; an enemy ship
            // replaces it with red.
            color = new Vector4(.75f, .95f, 1f, .35f);
            // Runs once, on the first update after the primary key is released following a drag.
            if (!activationRequested && targetDragged)
            {
                guiPositivePhase = true;

                targetDragged = false;

                MemoryStream ms = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(ms);
                writer.Write((byte)10);

                // The target type byte is 3 for a ship of the source's own faction (guard it), 1
                // for any other ship (attack it) and 2 for an area. Ship orders carry id,
                // relativeAngle and size; area orders carry the center X and Y and size, in the
                // order parse reads them.
                if (targetShip != null)
                {
                    if (targetShip.faction == source.faction)
                    {
                        writer.Write((byte)3);
                    }
                    else
                    {
                        writer.Write((byte)1);
                    }

                    writer.Write(targetShip.id);
                    writer.Write(relativeAngle);
                    writer.Write(size);
                }
                else
                {
                    writer.Write((byte)2);
                    writer.Write(circleCenter.X);
                    writer.Write(circleCenter.Y);
                    writer.Write(size);
                }

                sendToInterior(ms.ToArray(), source, session);
            }
            else if (activationRequested)
            {
                // Default ring limits for an area order: size 200 to 800.
                float minSize = 200, maxSize = 800;
                ringPhase += elapsed;

                // On the first held frame only, the ring centers on the first ship whose bounding
                // box contains the aim point, or else on the aim point itself.
                if (activationRequested && !targetDragged)
                {
                    targetShip = null;

                    circleCenter = new Vector2(console.aim.X, console.aim.Y);
                    
                    Rectangle aim = new Rectangle((int)console.aim.X, (int)console.aim.Y, 1, 1);
                    foreach(Ship s in session.allShips.Values)
                    {
                        if (s.bBox.Intersects(aim))
                        {
                            // A ship's minimum ring size is its bounding-box diagonal, so the
                            // clamp below never lets the ring be smaller than that diagonal.
                            minSize = (float)Math.Sqrt((s.bBox.Width * s.bBox.Width) + (s.bBox.Height * s.bBox.Height));

                            targetShip = s;

                            circleCenter = targetShip.position;

                            break;
                        }
                    }

                    targetDragged = true;
                }
                if (activationRequested && targetDragged)
                {
                    circleEdge = new Vector2(console.aim.X, console.aim.Y);
                }

                guiPositivePhase = true;
                Vector2 vector = circleCenter - circleEdge;

                // With a ship, the range becomes diagonal to diagonal plus 225; for a 300 by 400
                // box that is 500 to 725. Size is twice the drag distance, so a 100-unit drag
                // gives 200, clamped up to 500. With no ship, a 250-unit drag gives 500, inside
                // the 200 to 800 range.
                if (targetShip != null)
                {
                    minSize = (float)Math.Sqrt((targetShip.bBox.Width * targetShip.bBox.Width) + (targetShip.bBox.Height * targetShip.bBox.Height));
                    maxSize = minSize + 225;
                }

                absoluteAngle = SCREEN_MANAGER.VectorToAngle(vector);
                if (targetShip != null)
                    relativeAngle = SCREEN_MANAGER.VectorToAngle(vector) - targetShip.rotationAngle;

                size = MathHelper.Clamp(Vector2.Distance(circleCenter, circleEdge) * 2f, minSize, maxSize);
            }
            else
            {
                // With the key up, the ring fades out over at most one second.
                ringPhase -= elapsed;
            }

            ringPhase = MathHelper.Clamp(ringPhase, 0f, 1f);

            // A friendly ship keeps the pale ring and the arrow color is set to zero. An enemy
            // ship gets a red ring and an arrow of the same red. Both alphas are scaled by
            // ringPhase.
            if (targetShip != null)
            {
                if (targetShip.faction == source.faction)
                {
                    color.W *= ringPhase;
                    modelArrow.color = Vector4.Zero;
                }
                else
                {
                    color = new Vector4(.8f, 0f, 0f, .65f);
                    color.W *= ringPhase;
                    modelArrow.color = color;
                }

                circleCenter = targetShip.position; //we always trust this over whatever player does
            }
            else
            {
                color.W *= ringPhase;
                modelArrow.color = Vector4.Zero;
            }

            modelCircle.color = color;
            // The ring is drawn 10 percent larger than size. The arrow is offset by half that
            // scaled size, the same distance as the ring's radius, because the ring primitive has
            // radius .5. Both turn by absoluteAngle.
            modelCircle.SetPosition(new Vector3(circleCenter, 0), size * 1.1f, absoluteAngle);
            modelArrow.SetPosition(new Vector3(circleCenter, 0), new Vector3(0, ((size / 2f) * 1.1f), 0), 200, absoluteAngle);
        }

        /// <summary>
        /// Slots wrap around the launch points, so with 2 points slots 0 to 4 use points 0, 1, 0,
        /// 1, 0. The chosen offset is rotated with the ship and added to its position. launchPoints
        /// must be non-null and non-empty.
        /// </summary>
        public Vector2 GetLaunchPosition(int i, Ship source, Matrix rotationMatrix)
        {
            i = i % launchPoints.Count();
            return Vector2.Transform(launchPoints[i], rotationMatrix) + source.position;
        }

        /// <summary>
        /// Applies one outward message. Ship orders resolve the id against session.allShips and
        /// drop the whole message if that ship is gone. For each slot, a ready drone with no
        /// controller is placed, fired through session.localFireShot and reported inward with code
        /// 50. A slot whose drone is already out gets the new order without being relaunched.
        /// </summary>
        void parse(byte[] data, BattleSession session, Ship source, Console console, byte context)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    byte messageType = reader.ReadByte();

                    switch (messageType)
                    {
                        case (byte)10: //assign target and launch
                            {
                                if (context == (byte)1)
                                    return;

                                byte targetType = reader.ReadByte();

                                // Launch offsets turn with the ship, and every launched drone
                                // starts with the ship's heading.
                                Matrix rotationMatrix = Matrix.CreateRotationZ(source.rotationAngle);

                                if (targetType == 1)
                                {
                                    mode = LauncherMode.attackShip;

                                    ulong id = reader.ReadUInt64();
                                    float relativeAngle = reader.ReadSingle();
                                    float diameter = reader.ReadSingle();
                                    // The ring size is a diameter, and the orders take half of it.
                                    diameter /= 2f;

                                    if (!session.allShips.ContainsKey(id))
                                        return;

                                    Ship s = session.allShips[id];

                                    for (int i = 0; i < drones.Length; i++)
                                    {
                                        Missile m = drones[i];

                                        // Launches only a built, armed drone that is not already
                                        // out.
                                        if(m != null && controllers[i] == null && ready[i] == true)
                                        {
                                            if (launchPoints != null)
                                            {
                                                m.position = GetLaunchPosition(i, source, rotationMatrix);
                                            }
                                            else
                                            {
                                                m.position = source.position + RANDOM.squareVector(10f);
                                            }
                                            m.grid = source.grid;
                                            // Only attack launches set launchSpeed; all three
                                            // kinds set the controller's currentSpeed to 200.
                                            m.launchSpeed = 200;
                                            m.initVelocity(source.rotationAngle);
                                            m.target = s;
                                            m.sourceFaction = source.faction;

                                            session.localFireShot(m);

                                            if (m.controller != null)
                                            {
                                                FighterMissileController controller = m.controller as FighterMissileController;
                                                controller.home = source;
                                                // Every launched controller holds a reference to
                                                // this same per-slot controllers array, which
                                                // exteriorUpdate edits as slots free up.
                                                controller.swarm = controllers;
                                                controller.SetAttackOrder(s, diameter, relativeAngle);
                                                controller.currentSpeed = 200;
                                                controllers[i] = controller;
                                            }

                                            MemoryStream ms = new MemoryStream();
                                            BinaryWriter writer = new BinaryWriter(ms);

                                            // Code 50 makes the interior zero the slot's
                                            // construction and armament and mark it deployed.
                                            writer.Write((byte)50);
                                            writer.Write(i);

                                            sendToInterior(ms.ToArray(), source, session);
                                        }
                                        else if (m != null)
                                        {
                                            // A drone already out gets the new target and attack
                                            // order, keeping its position and speed.
                                            m.target = s;
                                            if (m.controller != null)
                                            {
                                                FighterMissileController controller = m.controller as FighterMissileController;
                                                controller.home = source;
                                                controller.swarm = controllers;
                                                controller.SetAttackOrder(s, diameter, relativeAngle);
                                                controllers[i] = controller;
                                            }
                                        }
                                    }
                                }
                                else if (targetType == 2)
                                {
                                    // Area launches give each drone the source ship as its missile
                                    // target and steer it with SetAreaOrder around the received
                                    // center, using half the ring size as the radius.
                                    mode = LauncherMode.guardArea;

                                    Vector2 cirlceCenter = new Vector2(reader.ReadSingle(), reader.ReadSingle());

                                    guardRadius = reader.ReadSingle();
                                    guardRadius /= 2f;

                                    for (int i = 0; i < drones.Length; i++)
                                    {
                                        Missile m = drones[i];

                                        if (m != null && controllers[i] == null && ready[i] == true)
                                        {
                                            if (launchPoints != null)
                                            {
                                                m.position = GetLaunchPosition(i, source, rotationMatrix);
                                            }
                                            else
                                            {
                                                m.position = source.position + RANDOM.squareVector(10f);
                                            }
                                            m.grid = source.grid;
                                            m.initVelocity(source.rotationAngle);
                                            m.target = source;
                                            m.sourceFaction = source.faction;

                                            session.localFireShot(m);

                                            if (m.controller != null)
                                            {
                                                FighterMissileController controller = m.controller as FighterMissileController;
                                                controller.home = source;
                                                controller.swarm = controllers;
                                                controller.currentSpeed = 200;
                                                controller.SetAreaOrder(cirlceCenter, guardRadius);
                                                controllers[i] = controller;
                                            }

                                            MemoryStream ms = new MemoryStream();
                                            BinaryWriter writer = new BinaryWriter(ms);

                                            writer.Write((byte)50);
                                            writer.Write(i);

                                            sendToInterior(ms.ToArray(), source, session);
                                        }
                                        else if (m !=null)
                                        {
                                            if (m.controller != null)
                                            {
                                                (m.controller as FighterMissileController).SetAreaOrder(cirlceCenter, guardRadius);
                                            }
                                        }
                                    }
                                }
                                else if (targetType == 3)
                                {
                                    // Guard orders also store half the ring size in guardRadius,
                                    // for the guard scan in exteriorUpdate.
                                    mode = LauncherMode.guardShip;

                                    ulong id = reader.ReadUInt64();
                                    float relativeAngle = reader.ReadSingle();
                                    float diameter = reader.ReadSingle();
                                    diameter /= 2f;
                                    guardRadius = diameter;

                                    if (!session.allShips.ContainsKey(id))
                                        return;

                                    Ship s = session.allShips[id];

                                    for (int i = 0; i < drones.Length; i++)
                                    {
                                        Missile m = drones[i];

                                        if (m != null && controllers[i] == null && ready[i] == true)
                                        {
                                            if (launchPoints != null)
                                            {
                                                m.position = GetLaunchPosition(i, source, rotationMatrix);
                                            }
                                            else
                                            {
                                                m.position = source.position + RANDOM.squareVector(10f);
                                            }
                                            m.grid = source.grid;
                                            m.initVelocity(source.rotationAngle);
                                            m.target = s;
                                            m.sourceFaction = source.faction;

                                            session.localFireShot(m);

                                            if (m.controller != null)
                                            {
                                                FighterMissileController controller = m.controller as FighterMissileController;
                                                controller.home = source;
                                                controller.swarm = controllers;
                                                controller.currentSpeed = 200;
                                                controller.SetGuardOrder(s, diameter, relativeAngle);
                                                controllers[i] = controller;
                                            }

                                            MemoryStream ms = new MemoryStream();
                                            BinaryWriter writer = new BinaryWriter(ms);

                                            writer.Write((byte)50);
                                            writer.Write(i);

                                            sendToInterior(ms.ToArray(), source, session);
                                        }
                                        else if (m != null)
                                        {
                                            m.target = s;
                                            if (m.controller != null)
                                            {
                                                FighterMissileController controller = m.controller as FighterMissileController;
                                                controller.home = source;
                                                controller.swarm = controllers;
                                                controller.SetGuardOrder(s, diameter, relativeAngle);
                                                controllers[i] = controller;
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case (byte)20: //recall
                            {
                                if (context == (byte)1)
                                    return;

                                // Recall orders home every drone that is out; a slot is freed only
                                // later, when its controller reports returned.
                                for (int i = 0; i < drones.Length; i++)
                                {
                                    if (controllers[i] != null)
                                    {
                                        controllers[i].SetReturnOrder();
                                    }
                                }
                            }
                            break;
                        case (byte)30: //construction status
                            {
                                // Reads exactly one float per slot, so the sender must write the
                                // same number of slots.
                                for (int i = 0; i < constructionDisplay.Length; i++)
                                {
                                    constructionDisplay[i] = reader.ReadSingle();
                                }
                            }
                            break;
                        case (byte)40: //drone finished and ready
                            {
                                // Code 40 marks the slot ready. Outside context 1, it also gives
                                // the slot a fresh missile object from MISSILEBAG.
                                int id = reader.ReadInt32();
                                if (context != (byte)1)
                                    drones[id] = MISSILEBAG.createMissile(type);
                                ready[id] = true;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the module side on each update. It handles at most one inward message, makes
        /// sure the module's per-slot arrays exist, and recomputes loaded. It then advances
        /// building or charging for every slot not deployed, and sends the status once a second.
        /// </summary>
        public override void interiorUpdate(float elapsed, Module module)
        {
            DroneLauncher mod = module as DroneLauncher;

            if (gooWarningTimer > 0)
            {
                gooWarningTimer -= elapsed;
            }

            if (toInterior.TryDequeue(out byte[] b))
            {
                // Codes 10 and 20 are passed straight back outward, where parse acts on them;
                // every other code carries a slot index and updates the module's arrays.
                switch (b[0])
                {
                    case (byte)10:
                        // Launch points are taken from the module once, before the order is echoed
                        // outward, so parse already has them when it launches.
                        if (this.launchPoints == null)
                        {
                            if (mod.launchPoints != null)
                            {
                                launchPoints = mod.launchPoints;
                            }
                        }
                        sendToExterior(b, module.cosm);
                        break;
                    case (byte)20:
                        sendToExterior(b, module.cosm);
                        break;
                    default:
                        using (MemoryStream stream = new MemoryStream(b))
                        {
                            using (BinaryReader reader = new BinaryReader(stream))
                            {
                                byte type = reader.ReadByte();
                                int i = reader.ReadInt32();

                                if (type == 30)
                                {
                                    mod.deployed[i] = false;
                                }
                                // A returned drone counts as built but keeps the armament that
                                // code 50 zeroed, so it is recharged rather than rebuilt.
                                if (type == 40)
                                {
                                    mod.construction[i] = 1;
                                    mod.deployed[i] = false;
                                }
                                if (type == 50)
                                {
                                    mod.construction[i] = 0;
                                    mod.armament[i] = 0;
                                    mod.deployed[i] = true;
                                }
                            }
                        }
                        break;

                }
            }

            // The arrays are created on the first update that finds them missing, sized by
            // droneCount, with every slot empty and not deployed.
            if (mod.construction == null)
            {
                mod.construction = new float[droneCount];
                mod.armament = new float[droneCount];
                mod.deployed = new bool[droneCount];

                for (int i = 0; i < droneCount; i++)
                {
                    mod.construction[i] = 0;
                    mod.armament[i] = 0;
                    mod.deployed[i] = false;
                }
            }

            // loaded stays true only when every slot is built and none is deployed.
            mod.loaded = true;
            for (int i = 0; i < mod.construction.Length; i++)
            {
                if (mod.construction[i] < 1 | mod.deployed[i] == true)
                {
                    mod.loaded = false;
                }
            }

            for (int i = 0; i < mod.construction.Length; i++)
            {
                // Deployed slots make no progress. A slot not yet built is built, and a built slot
                // with armament under 1 is charged.
                if (mod.deployed[i] == false)
                {
                    if (mod.construction[i] < 1)
                    {
                        #region goocheck
                        //build
                        // Build progress per second is buildRate divided by buildCost. With the
                        // defaults, 20 over 200 is 0.1, so a build takes 10 seconds. Goo is
                        // charged in proportion, 0.1 goo per second out of 1 goo per build.
                        float buildAmount = buildRate * elapsed;
                        float fraction = buildAmount / buildCost;
                        double gooCost = gooBuildCost * fraction;

                        // When goo runs short, requestTakeGoo(1) is called and whatever it returns
                        // is added. A warning appears only if goo is still short and this cosm is
                        // PROCESS_REGISTER.currentCosm, and the step is then skipped for this
                        // update.
                        if (mod.goo < gooCost)
                        {
                            mod.goo += mod.cosm.requestTakeGoo(1);

                            if (mod.goo < gooCost)
                            {
                                if (mod.cosm == PROCESS_REGISTER.currentCosm)
                                {
                                    if (gooWarningTimer <= 0)
                                    {
                                        SCREEN_MANAGER.widgetChat.AddMessage("A drone bay failed to find sufficient grey goo in ship cargo to manufacture its drone", MessageTarget.Ship);
                                        gooWarningTimer = 120f;
                                    }
                                }
                            }
                        }

                        // Progress is made only when both the power and the goo for this step are
                        // available; otherwise the slot waits with no partial step.
                        if (mod.currentPower >= buildAmount && mod.goo >= gooCost)
                        {
                            mod.currentPower -= buildAmount;
                            mod.goo -= gooCost;
                            mod.construction[i] += buildAmount / buildCost;
                            // A finished build sets armament to 1, so a newly built drone is
                            // announced ready with code 40 at once and never enters the charge
                            // branch.
                            if (mod.construction[i] >= 1)
                            {
                                mod.armament[i] = (ushort)1;

                                MemoryStream ms = new MemoryStream();
                                BinaryWriter writer = new BinaryWriter(ms);
                                writer.Write((byte)40);
                                writer.Write(i);
                                sendToExterior(ms.ToArray(), mod.cosm);
                            }
                        }
                        #endregion
                    }
                    else if (mod.armament[i] < 1)
                    {
                        #region goocheck
                        //charge
                        float chargeAmount = chargeRate * elapsed;
                        // With the defaults, a charge advances 30 over 200, which is 0.15 per
                        // second, and uses 0.2 times 0.15, which is 0.03 goo per second.
                        float fraction = chargeAmount / batterySize;
                        double gooCost = gooChargeCost * fraction;

                        if (mod.goo < gooCost)
                        {
                            mod.goo += mod.cosm.requestTakeGoo(1);

                            if (mod.goo < gooCost)
                            {
                                if (mod.cosm == PROCESS_REGISTER.currentCosm)
                                {
                                    if (gooWarningTimer <= 0)
                                    {
                                        SCREEN_MANAGER.widgetChat.AddMessage("A drone bay failed to find sufficient grey goo in ship cargo to arm its drone's weaponry", MessageTarget.Ship);
                                        gooWarningTimer = 120f;
                                    }
                                }
                            }
                        }

                        if (mod.currentPower >= chargeAmount && mod.goo >= gooCost)
                        {
                            mod.currentPower -= chargeAmount;
                            mod.goo -= gooCost;
                            mod.armament[i] += chargeAmount / batterySize;
                            // A full charge announces the slot with code 40, just as a finished
                            // build does.
                            if (mod.armament[i] >= 1)
                            {
                                MemoryStream ms = new MemoryStream();
                                BinaryWriter writer = new BinaryWriter(ms);
                                writer.Write((byte)40);
                                writer.Write(i);
                                sendToExterior(ms.ToArray(), mod.cosm);
                            }
                        }
                        #endregion
                    }
                }
            }

            //check in every so often just to make sure it's not making up stats
            statusTimer += elapsed;
            if (statusTimer >= 1f)
            {
                statusTimer = 0f;
                sendStatus(mod);

                // On the first status tick only, every slot that is both built and armed is
                // announced with code 40, so slots the module already shows as complete also get a
                // missile on the exterior side.
                if (dataRequested == true)
                {
                    dataRequested = false;
                    for (int i = 0; i < mod.construction.Length; i++)
                    {
                        if (mod.construction[i] >= 1 && mod.armament[i] >= 1)
                        {
                            MemoryStream ms = new MemoryStream();
                            BinaryWriter writer = new BinaryWriter(ms);
                            writer.Write((byte)40);
                            writer.Write(i);
                            sendToExterior(ms.ToArray(), mod.cosm);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After code 30, writes one float per slot: the build fraction while construction is under
        /// 1, otherwise the armament fraction. One bar therefore shows building and then charging.
        /// </summary>
        void sendStatus(DroneLauncher mod)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);
            writer.Write((byte)30);
            for (int i = 0; i < mod.construction.Length; i++)
            {
                if (mod.construction[i] < 1)
                {
                    writer.Write(mod.construction[i]);
                }
                else
                {
                    writer.Write(mod.armament[i]);
                }
            }
            sendToExterior(ms.ToArray(), mod.cosm);
        }

        /// <summary>
        /// Draws the ring and arrow where handleInput last placed them; their fading is carried in
        /// the alpha of their colors.
        /// </summary>
        public override void WorldGuiDraw()
        {
            modelCircle.Draw();
            modelArrow.Draw();
        }

        /// <summary>
        /// Draws the icon and, below it, one bar per slot, stepping down 6 units each. A slot that
        /// is out shows a full red bar, or, while the primary key is held, a yellow bar filled by
        /// recallTimer over recallHoldDuration. A ready slot shows a green bar, and any other slot
        /// shows its progress in the given color; a fill of 0.35 on a 40-pixel-wide texture draws
        /// 14 pixels.
        /// </summary>
        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            batch.Draw(SCREEN_MANAGER.spellTipArt, offset, icon, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            offset.Y += 2;
            for (int i = 0; i < constructionDisplay.Length; i++)
            {
                Rectangle r = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[107].Height);
                if (controllers[i] != null && drones[i] != null)
                {
                    if (activationRequested)
                    {
                        r.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * (recallTimer / recallHoldDuration));
                        batch.Draw(SCREEN_MANAGER.MenuArt[107], offset, r, Color.Yellow, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                    }
                    else
                    {
                        r.Width = SCREEN_MANAGER.MenuArt[107].Width;
                        batch.Draw(SCREEN_MANAGER.MenuArt[107], offset, r, Color.Red, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                    }
                }
                else if (ready[i])
                {
                    r.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * constructionDisplay[i]);
                    batch.Draw(SCREEN_MANAGER.MenuArt[107], offset, r, Color.Green, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                }
                else
                {
                    r.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * constructionDisplay[i]);
                    batch.Draw(SCREEN_MANAGER.MenuArt[107], offset, r, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                }

                offset.Y += 6;
            }
        }
    }
}
