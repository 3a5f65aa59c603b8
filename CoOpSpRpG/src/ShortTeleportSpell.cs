/*
 * Short-range teleport spell split between the ship's exterior and its interior module, which talk
 * through byte messages on the toInterior and toExterior queues. A key press latches a request,
 * and when off cooldown exteriorUpdate sends code 10 with the console aim. interiorUpdate checks
 * and spends module power, then replies with code 1 and the target. parse clamps the target to
 * range, schedules the ship move and plays effects. Every second the interior also sends code 3
 * with its power fraction, which becomes the charge bar drawn in iconDraw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Collections.Concurrent;

namespace CoOpSpRpG
{
    public class ShortTeleportSpell : SystemSpell
    {
        /// <summary>
        /// Maximum teleport distance; farther targets are pulled back onto this radius.
        /// </summary>
        const float range = 1000;

        /// <summary>
        /// Seconds accumulated toward the next status message.
        /// </summary>
        float statusTimer;

        /// <summary>
        /// Seconds left before another request may be sent.
        /// </summary>
        float cooldown = 0;
        bool activationRequested = false;

        /// <summary>
        /// Last power fraction reported by the interior, used for the icon's bar.
        /// </summary>
        float charge = 0;

        /// <summary>
        /// Source rectangle of this spell's icon within spellTipArt.
        /// </summary>
        Rectangle icon = new Rectangle(0, 96, 72, 32);

        public ShortTeleportSpell()
        {
            typeFlag = SpellTypeFlag.teleport;
        }

        public override float statusOut()
        {
            return charge;
        }

        public override void setKeyState(bool pressed)
        {
            // A release does not clear the flag. A press stays latched until handleInput consumes
            // it or the cooldown discards it.
            if (pressed)
                activationRequested = true;
        }

        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {
            byte[] payload;
            // At most one message is handled per update; parse errors are dropped.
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

            // While cooling down, presses are discarded, so presses during cooldown do not queue
            // up a teleport.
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
                // The cooldown starts when the request is sent, whether or not the interior has
                // enough power to accept it.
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
                            Vector2 target = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                            // Clamp example: from (0, 0) toward (3000, 4000), a distance of 5000,
                            // the target becomes (600, 800).
                            if (Vector2.Distance(source.position, target) > range)
                                target = source.position + Vector2.Normalize(target - source.position) * range;

                            // Context 1 skips the move and context 2 skips the effects; any other
                            // value does both.
                            if (context != 1)
                            {
                                // The position change is deferred by 0.1 seconds and applied
                                // through the session, keeping the ship's velocity and rotation.
                                DelayedAction t = new DelayedAction(0.1f, new SimpleGameContextAction((Object s) =>
                                {
                                    session.setShipPosition(s as Ship, target, (s as Ship).velocity, (s as Ship).rotationAngle, (s as Ship).rotationVelocity);
                                }), source);
                                session.newAnims.Enqueue(t);
                            }

                            if (context != 2)
                            {
                                // The origin effect uses the position before the move, since the
                                // move is still pending.
                                originEffect(source.position, target);

                                if (CONFIG.rendering)
                                {
                                    PARTICLE.systems[(int)ParticleSystemType.shock_ring].addParticle(new Vector3(target, 0), 0.85f, 2.15f, 400, 0, 0.1f, (byte)4, (byte)5);
                                    //ring 
                                    for (int n = 0; n < 75; n++)
                                    {
                                        // Particles start on a half sphere of radius 260 around
                                        // the target and move at -4 times their offset, so they
                                        // collapse inward onto the arrival point.
                                        Vector3 r = RANDOM.getHalfSphereSurfacePoint(260);

                                        PARTICLE.systems[(int)ParticleSystemType.bloom].addParticle(new Vector3(target, 0) + r, new Vector3(r.X * -4, r.Y * -4, r.Z * -4), 100, 10);
                                    }

                                    if (CONFIG.sound)
                                    {
                                        SCREEN_MANAGER.GameSounds[(int)SoundCue.short_teleport].playAt(source.position);
                                    }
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
            EnergyUseActivate td = module as EnergyUseActivate;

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
                                // The request is dropped unless the module works and holds at
                                // least one use's worth of power; only an accepted request is
                                // charged.
                                if (td.functioning && td.currentPower >= td.useCost)
                                {
                                    td.currentPower -= td.useCost;

                                    MemoryStream outStream = new MemoryStream();
                                    using (BinaryWriter writer = new BinaryWriter(outStream))
                                    {
                                        writer.Write((byte)(1));
                                        writer.Write(target.X);
                                        writer.Write(target.Y);
                                    }

                                    sendToExterior(outStream.ToArray(), td.cosm);
                                }
                                break;
                        }
                    }
                }
            }

            statusTimer += elapsed;
            // When the second passes, the timer resets to zero rather than keeping the excess.
            // With 0.4-second steps, the status goes out on the third update (1.2 s).
            if(statusTimer >=1)
            {
                statusTimer = 0;
                sendStatus(td);
            }
        }

        void sendStatus(EnergyUseActivate mod)
        {
            MemoryStream outStream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(outStream))
            {
                writer.Write((byte)(3));
                // Sent as a fraction of capacity; for example, 30 power of 120 gives a charge of
                // 0.25.
                writer.Write(mod.currentPower / mod.capacity);
            }
            sendToExterior(outStream.ToArray(), mod.cosm);
        }

        void originEffect(Vector2 origin, Vector2 target)
        {
            if (CONFIG.rendering)
            {
                Vector2 relative = target - origin;
                // Shock ring at the departure point, with its argument order differing from the
                // arrival ring in parse.
                PARTICLE.systems[(int)ParticleSystemType.shock_ring].addParticle(new Vector3(origin, 0), 0.85f, 2.15f, 0,400, 0.2f, (byte)4, (byte)5);

                //ring 
                for (int n = 0; n < 75; n++)
                {
                    Vector3 r = RANDOM.getHalfSphereSurfacePoint(200);
                    // Ring particles all start at the origin and fly outward at three times their
                    // sphere offset.
                    PARTICLE.systems[(int)ParticleSystemType.bloom].addParticle(new Vector3(origin, 0), new Vector3(r.X * 3, r.Y * 3, r.Z * 3), 100, 10);
                }
                //pillar
                for (int n = 0; n < 75; n++)
                {
                    Vector3 r = RANDOM.getHalfSphereSurfacePoint(35);
                    // Pillar particles start within 35 units of the origin and all move along four
                    // times the vector to the target.
                    PARTICLE.systems[(int)ParticleSystemType.bloom].addParticle(new Vector3(origin, 0) + r, new Vector3(relative *4, 0), 100, 10);
                }
            }
        }

        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            batch.Draw(SCREEN_MANAGER.spellTipArt, offset, icon, color, 0f, Vector2.Zero , CONFIG.uiScale, SpriteEffects.None, 0f);

            Vector2 coff = offset;
            // The charge bar sits 1 and 27 units (scaled by uiScale) from the icon's corner.
            coff.X += 1 * CONFIG.uiScale;
            coff.Y += 27 * CONFIG.uiScale;

            Rectangle cr = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[(int)UIImageID.status_bar].Height);
            // The bar art is cropped to the charge fraction; with a 64-pixel-wide bar and a charge
            // of 0.25, 16 pixels are drawn.
            cr.Width = (int)(SCREEN_MANAGER.MenuArt[(int)UIImageID.status_bar].Width * charge);

            batch.Draw(SCREEN_MANAGER.MenuArt[(int)UIImageID.status_bar], coff, cr, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0f);
        }
    }
}
