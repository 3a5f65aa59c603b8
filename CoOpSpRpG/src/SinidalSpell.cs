/*
 * Ship spell that fires a sinidal bullet, using the same exterior–interior message pattern as the
 * teleport spell. A latched key press sends code 10 with the aim when off cooldown.
 * interiorUpdate, for a powered SinidalCascade module, spends power and replies with code 1
 * carrying the aim, the module's home and its rotation. parse turns the home position into a world
 * point and spawns the bullet there. The interior also sends a code 3 power fraction every second,
 * which feeds the charge bar.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Collections.Concurrent;

namespace CoOpSpRpG
{
    public class SinidalSpell : SystemSpell
    {
        const float range = 1000;

        /// <summary>
        /// Seconds accumulated toward the next status message to the exterior.
        /// </summary>
        float statusTimer;
        /// <summary>
        /// Last power fraction reported by the interior, drawn as the icon's bar.
        /// </summary>
        float charge = 0;


        /// <summary>
        /// Seconds left before another request may be sent; presses during this time are discarded.
        /// </summary>
        float cooldown = 0;
        bool activationRequested = false;

        float angleOffsetNarrow = 0.03f;
        float angleOffsetWide = 0.095f;

        Rectangle icon = new Rectangle(72, 192, 72, 32);

        public SinidalSpell()
        {
            typeFlag = SpellTypeFlag.sinidal_cascade;
        }

        public override float statusOut()
        {
            return charge;
        }

        public override void setKeyState(bool pressed)
        {
            // Only a press sets the flag; it is cleared when consumed or thrown away during
            // cooldown.
            if (pressed)
                activationRequested = true;
        }

        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {
            byte[] payload;
            // One queued message per update; any exception from parse is discarded.
            if (toExterior.TryDequeue(out payload))
            {
                try
                {
                    parse(payload, session, source, console, context);
                }
                catch
                {
                }
            }

            if (cooldown <= 0)
                handleInput(source, session, console);
            else
            {
                cooldown -= elapsed;
                activationRequested = false;
            }
        }

        void handleInput(Ship source, BattleSession session, Console console)
        {
            if (activationRequested)
            {
                activationRequested = false;
                MemoryStream outStream = new MemoryStream();
                using (BinaryWriter writer = new BinaryWriter(outStream))
                {
                    writer.Write((byte)(10));
                    writer.Write(console.aim.X);
                    writer.Write(console.aim.Y);
                }
                sendToInterior(outStream.ToArray(), source, session);
                // The cooldown starts as soon as the request is sent, even if the interior later
                // refuses it for lack of power.
                cooldown = 1f;
            }
        }

        void parse(byte[] data, BattleSession session, Ship source, Console console, byte context)
        {
            using (MemoryStream inStream = new MemoryStream(data))
            {
                using (BinaryReader reader=  new BinaryReader(inStream))
                {
                    uint code = reader.ReadByte();
                    switch(code)
                    {
                        case 1:
                            // The first pair is the aim that was sent in the request; the second
                            // pair is the module's home position.
                            Vector2 origin = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                            Vector2 target = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                            byte direction = reader.ReadByte();

                            // Context 1 skips firing; every other context spawns the bullet.
                            if (context != 1)
                            {
                                Matrix tr = Matrix.CreateRotationZ(source.rotationAngle);
                                // Converts the module's home from ship-art coordinates to world
                                // space: it shifts by artCenter minus artOrigin, rotates by the
                                // ship's angle and adds the ship position.
                                Vector2 tip = Vector2.Transform((target + source.artCenter - source.artOrigin), tr) + source.position;
                                Bullet b = BULLETBAG.makeBullet(TurretType.x_x_sinidal);

                                b.sourceFaction = source.faction;

                                b.rotationAngle = source.rotationAngle;
                                b.velocity = new Vector2();
                                // Angle 0 gives velocity (0, -speed), so the bullet heads toward
                                // -Y; at π/2 it heads toward +X.
                                b.velocity.X = ((float)Math.Sin(b.rotationAngle)) * b.speed;
                                b.velocity.Y = ((float)Math.Cos(b.rotationAngle + Math.PI)) * b.speed;
                                b.position = tip;

                                b.grid = source.grid;
                                // Adding the ship's velocity makes the bullet keep the ship's
                                // motion.
                                b.velocity += source.velocity;

                                session.localFireShot(b);
                                // When the bullet has an animation, it is added to the current
                                // session's animation list and placed at the muzzle point.
                                if (b.anim != null)
                                {
                                    PLAYER.currentSession.animations.Add(b.anim);
                                    b.anim.position = b.position;
                                }
                            }

                            break;

                        case 3:
                            charge = reader.ReadSingle();
                            break;
                    }
                }
            }
            
        }

        public override void interiorUpdate(float elapsed, Module module)
        {
            // td is the firing module; its power, home and rotation drive the request handling
            // below.
            SinidalCascade td = module as SinidalCascade;

            byte[] payload;
            if (toInterior.TryDequeue(out payload))
            {
                using (MemoryStream inStream = new MemoryStream(payload))
                {
                    using (BinaryReader reader = new BinaryReader(inStream))
                    {
                        uint code = reader.ReadByte();
                        switch (code)
                        {
                            case 10:
                                Vector2 target = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                                // The shot is charged and forwarded only when the module works and
                                // holds at least one use's worth of power.
                                if (td.functioning && td.currentPower >= td.useCost)
                                {
                                    td.currentPower -= td.useCost;

                                    MemoryStream outStream = new MemoryStream();
                                    using (BinaryWriter writer = new BinaryWriter(outStream))
                                    {
                                        writer.Write((byte)(1));
                                        writer.Write(target.X);
                                        writer.Write(target.Y);
                                        // The module's home and rotation are appended after the
                                        // aim so the exterior can place the bullet at the module.
                                        writer.Write(td.home.X);
                                        writer.Write(td.home.Y);
                                        writer.Write(td.rotation);
                                    }

                                    sendToExterior(outStream.ToArray(), td.cosm);
                                }
                                break;
                        }
                    }
                }
            }

            statusTimer += elapsed;
            // The timer resets to zero when it fires, so status goes out at most once per update
            // and roughly once per second.
            if(statusTimer >=1)
            {
                statusTimer = 0;
                sendStatus(td);
            }
        }

        void sendStatus(SinidalCascade mod)
        {
            MemoryStream outStream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(outStream))
            {
                writer.Write((byte)(3));
                // Power as a fraction of capacity, e.g. 45 of 90 gives a charge of 0.5.
                writer.Write(mod.currentPower / mod.capacity);
            }
            sendToExterior(outStream.ToArray(), mod.cosm);
        }

        void originEffect(Vector2 origin, Vector2 target)
        {
            if (CONFIG.rendering)
            {
                Vector2 relative = target - origin;
                // Shock ring centred on the origin point.
                PARTICLE.systems[(int)ParticleSystemType.shock_ring].addParticle(new Vector3(origin, 0), 0.85f, 2.15f, 0,400,0.2f, (byte)4, (byte)5);

                //ring 
                for (int n = 0; n < 75; n++)
                {
                    Vector3 r = RANDOM.getHalfSphereSurfacePoint(200);
                    // Ring particles leave the origin at three times a random half-sphere offset
                    // of radius 200.
                    PARTICLE.systems[(int)ParticleSystemType.bloom].addParticle(new Vector3(origin, 0), new Vector3(r.X * 3, r.Y * 3, r.Z * 3), 100, 10);
                }
                //pillar
                for (int n = 0; n < 75; n++)
                {
                    Vector3 r = RANDOM.getHalfSphereSurfacePoint(35);
                    // Pillar particles start within 35 units of the origin and drift along four
                    // times the origin-to-target vector.
                    PARTICLE.systems[(int)ParticleSystemType.bloom].addParticle(new Vector3(origin, 0) + r, new Vector3(relative *4, 0), 100, 10);
                }
            }
        }

        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            batch.Draw(SCREEN_MANAGER.spellTipArt, offset, icon, color, 0f, Vector2.Zero , CONFIG.uiScale, SpriteEffects.None, 0f);

            Vector2 coff = offset;
            coff.X += 1 * CONFIG.uiScale;
            // Offsets the charge bar by 1 and 27 units, scaled by uiScale, from the icon's corner.
            coff.Y += 27 * CONFIG.uiScale;

            Rectangle cr = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[(int)UIImageID.status_bar].Height);
            // The bar is cropped to charge times its full width, so a charge of 0 draws nothing
            // and 1 draws the whole bar.
            cr.Width = (int)(SCREEN_MANAGER.MenuArt[(int)UIImageID.status_bar].Width * charge);

            batch.Draw(SCREEN_MANAGER.MenuArt[(int)UIImageID.status_bar], coff, cr, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0f);
        }
    }
}
