/*
 * Runs a sweeping pair of pulse beams while the key is held. Pressing and releasing the key each
 * send a type-10 on/off request to the interior, which drains power per second and answers with a
 * type-1 active flag and the module home. While active, exteriorUpdate fires two beams every 0.1
 * s, mirrored about the ship's heading, and swings their angle back and forth. After a release,
 * the sweep angle is restored once a reset delay passes. Type-3 messages carry the power fraction
 * into charge.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class ScytheRaySpell : SystemSpell
    {
        /// <summary>
        /// Interior flag for a beam the module is paying for; cleared when the module cannot pay
        /// for a frame.
        /// </summary>
        private bool requestActive;

        private float statusTimer;

        private float charge;

        /// <summary>
        /// Exterior view of whether the interior has the beam on; set only from type-1 messages.
        /// </summary>
        private bool active;

        /// <summary>
        /// Set whenever the key state changes and consumed by handleInput.
        /// </summary>
        private bool toggle;

        /// <summary>
        /// Latest key state, which is sent as the on/off request.
        /// </summary>
        private bool toggleState;

        private Vector2 homeSpot = Vector2.Zero;        

        private Rectangle icon;

        /// <summary>
        /// Radians each beam sits from the heading at the start of a sweep; also the limit past
        /// which the sweep reverses.
        /// </summary>
        private float startAngleOffset = 0.3f;

        private float currentAngleOffset = 0.3f;

        /// <summary>
        /// Change in the angle per firing cycle.
        /// </summary>
        private float angleOffsetStep = 0.05f;

        private float cycleTimer;

        /// <summary>
        /// Seconds between firings.
        /// </summary>
        private float cycleDuration = 0.1f;

        private float resetTimer;

        /// <summary>
        /// Seconds after a release before the sweep angle and direction are restored.
        /// </summary>
        private float resetDuration = 0.55f;

        private bool resetting;

        /// <summary>
        /// True moves the offset down toward negative values; false moves it up.
        /// </summary>
        private bool direction = true;

        /// <summary>
        /// Power drained per second while the beam is on.
        /// </summary>
        private const float maintainCost = 1;

        /// <summary>
        /// Reports a change in either direction, so a press sends on and a release sends off;
        /// repeated calls with the same state send nothing.
        /// </summary>
        public override void setKeyState(bool pressed)
        {
            if (toggleState != pressed)
            {
                toggleState = pressed;
                toggle = true;
            }
        }

        /// <summary>
        /// Handles at most one message per call and drops any that fails to parse. Only one firing
        /// cycle runs per call, and the timer keeps its remainder, so a 0.15 s frame fires once and
        /// leaves 0.05 toward the next firing.
        /// </summary>
        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {
            byte[] input;
            if (toExterior.TryDequeue(out input))
            {
                try
                {
                    parse(input, session, source, console, context);
                }
                catch
                {
                }
            }
            if (active)
            {
                cycleTimer += elapsed;
                if (cycleTimer >= cycleDuration)
                {
                    // Both beams start from the same point: module home plus the art center
                    // offset, rotated by the ship angle and placed at the ship's position.
                    var mat = Matrix.CreateRotationZ(source.rotationAngle);
                    Vector2 spawnPoint = Vector2.Transform(homeSpot + (source.artCenter - source.artOrigin), mat);

                    BulletBeam beam = BULLETBAG.makeBulletBeam(TurretType.l_e_lrgpulsebeam);
                    // The first beam is turned by plus the offset and the second by minus it. They
                    // mirror each other about the heading and cross once the offset goes below
                    // zero.
                    beam.rotationAngle = source.rotationAngle + currentAngleOffset;
                    beam.range = 800;
                    beam.position = source.position + spawnPoint;
                    beam.grid = source.grid;
                    beam.direction = new Vector2();
                    // Direction is (sin a, -cos a), so angle 0 points toward negative Y; the
                    // vector is already unit length before Normalize.
                    beam.direction.X = (float)Math.Sin(beam.rotationAngle);
                    beam.direction.Y = (float)Math.Cos(beam.rotationAngle + Math.PI);
                    beam.direction = Vector2.Normalize(beam.direction);
                    beam.source = source;
                    beam.visible = true;
                    session.animations.Add(beam);
                    beam.activate(session);

                    beam = BULLETBAG.makeBulletBeam(TurretType.l_e_lrgpulsebeam);
                    beam.rotationAngle = source.rotationAngle - currentAngleOffset;
                    beam.range = 800;
                    beam.position = source.position + spawnPoint;
                    beam.grid = source.grid;
                    beam.direction = new Vector2();
                    beam.direction.X = (float)Math.Sin(beam.rotationAngle);
                    beam.direction.Y = (float)Math.Cos(beam.rotationAngle + Math.PI);
                    beam.direction = Vector2.Normalize(beam.direction);
                    beam.source = source;
                    beam.visible = true;
                    session.animations.Add(beam);
                    beam.activate(session);

                    cycleTimer -= cycleDuration;
                    // Starting at 0.3 with direction true, the offset steps to 0.25, then 0.2, and
                    // on down through 0. Once it moves outside plus or minus 0.3, the direction
                    // flips and it heads back, so the beams keep sweeping across each other.
                    if (!direction)
                    {
                        currentAngleOffset += angleOffsetStep;
                    }
                    else
                    {
                        currentAngleOffset -= angleOffsetStep;
                    }
                    if (currentAngleOffset > startAngleOffset || currentAngleOffset < -startAngleOffset)
                    {
                        direction = !direction;
                    }
                }
            }
            // This must run before handleInput, which clears toggle; a release seen while active
            // starts the reset timer.
            if (active && !toggleState && toggle)
            {
                resetting = true;
            }
            // The sweep keeps firing during the reset while active. When resetDuration passes, the
            // offset returns to 0.3 and direction to true, so the next activation starts from the
            // outer angle.
            if (resetting)
            {
                resetTimer += elapsed;
                if (resetTimer >= resetDuration)
                {
                    resetTimer = 0;
                    resetting = false;
                    direction = true;
                    currentAngleOffset = startAngleOffset;
                }
            }
            handleInput(source, session, console);
        }

        /// <summary>
        /// Request layout: byte 10, then the key state as a bool.
        /// </summary>
        private void handleInput(Ship source, BattleSession session, Console console)
        {
            if (toggle)
            {
                toggle = false;
                MemoryStream writer = new MemoryStream();
                using (BinaryWriter write = new BinaryWriter(writer))
                {
                    write.Write((byte)10);
                    write.Write(toggleState);
                }
                sendToInterior(writer.ToArray(), source, session);
            }
        }

        /// <summary>
        /// Type 1 sets active and reads the module home; type 3 stores the power fraction. An off
        /// message holds only the type byte and false. In that case active is set, the following
        /// home read throws, and exteriorUpdate's catch absorbs it, so homeSpot keeps its old
        /// value.
        /// </summary>
        private void parse(byte[] data, BattleSession session, Ship source, Console console, byte context)
        {
            using (MemoryStream reader = new MemoryStream(data))
            {
                using (BinaryReader read = new BinaryReader(reader))
                {
                    var identity = read.ReadByte();
                    switch (identity)
                    {
                        case 1:
                            active = read.ReadBoolean();
                            homeSpot = new Vector2(read.ReadSingle(), read.ReadSingle());
                            break;
                        case 3:
                            charge = read.ReadSingle();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Treats module as an LRDSystem. An on request is accepted only if the module is
        /// functioning and can pay one frame of upkeep, and it is echoed back with the module home.
        /// A refused request clears requestActive and sends no reply, while an off request always
        /// gets an inactive reply.
        /// </summary>
        public override void interiorUpdate(float elapsed, Module module)
        {
            LRDSystem mod = module as LRDSystem;
            byte[] data;
            if (toInterior.TryDequeue(out data))
            {
                using (MemoryStream reader = new MemoryStream(data))
                {
                    using (BinaryReader read = new BinaryReader(reader))
                    {
                        var comm = read.ReadByte();
                        switch (comm)
                        {
                            case 10:
                                requestActive = read.ReadBoolean();
                                if (requestActive)
                                {
                                    if (mod.functioning && mod.currentPower >= maintainCost * elapsed)
                                    {
                                        MemoryStream writer2 = new MemoryStream();
                                        using (BinaryWriter write = new BinaryWriter(writer2))
                                        {
                                            write.Write((byte)1);
                                            write.Write(true);
                                            write.Write(mod.home.X);
                                            write.Write(mod.home.Y);
                                        }
                                        sendToExterior(writer2.ToArray(), mod.cosm);
                                    }
                                    else
                                    {
                                        requestActive = false;
                                    }
                                }
                                else
                                {
                                    MemoryStream writer = new MemoryStream();
                                    using (BinaryWriter write = new BinaryWriter(writer))
                                    {
                                        write.Write((byte)1);
                                        write.Write(false);
                                    }
                                    sendToExterior(writer.ToArray(), mod.cosm);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            // Upkeep is maintainCost per second, so 0.05 s frames cost 0.05 power each. When a
            // frame cannot be paid, the beam stops and the exterior is told.
            if (requestActive)
            {
                float cost = maintainCost * elapsed;
                if (mod.functioning && mod.currentPower >= cost)
                {
                    mod.currentPower -= cost;
                }
                else
                {
                    requestActive = false;
                    MemoryStream writer = new MemoryStream();
                    using (BinaryWriter write = new BinaryWriter(writer))
                    {
                        write.Write((byte)1);
                        write.Write(false);
                    }
                    sendToExterior(writer.ToArray(), mod.cosm);
                }
            }
            // Status goes out about once a second, and leftover time is discarded.
            statusTimer += elapsed;
            if (statusTimer >= 1)
            {
                statusTimer = 0;
                sendStatus(mod);
            }
        }

        private void sendStatus(LRDSystem mod)
        {
            MemoryStream writer = new MemoryStream();
            using (BinaryWriter write = new BinaryWriter(writer))
            {
                write.Write((byte)3);
                // Charge is current power over capacity.
                write.Write(mod.currentPower / mod.capacity);
            }
            sendToExterior(writer.ToArray(), mod.cosm);
        }
    }
}
