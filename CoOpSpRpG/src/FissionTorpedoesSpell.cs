/*
 * Fires a fan of four fission torpedoes from a ship module. The work is split between an exterior
 * side that runs with the ship in battle and an interior side that runs with the module.
 * setKeyState latches a press, and exteriorUpdate turns it into a type-10 aim message for the
 * interior. interiorUpdate pays the module's use cost and answers with a type-1 firing message
 * carrying the aim, the module home and its rotation, which parse turns into four spawned bullets.
 * About once a second the interior also sends a type-3 message with the power fraction, which
 * iconDraw shows as a charge bar.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class FissionTorpedoesSpell : SystemSpell
    {
        /// <summary>
        /// Travel distance for each torpedo; spawnProjectile divides it by bullet speed to get the
        /// lifespan.
        /// </summary>
        public const float range = 2200;

        /// <summary>
        /// Seconds gathered on the interior side toward the next status message.
        /// </summary>
        private float statusTimer;

        /// <summary>
        /// Power fraction last reported by the interior in a type-3 message; statusOut returns it
        /// and iconDraw draws it.
        /// </summary>
        private float charge;

        /// <summary>
        /// Seconds left before another press is accepted; set to 1 each time an aim message is
        /// sent.
        /// </summary>
        private float cooldown;

        /// <summary>
        /// Latched by a press and consumed by handleInput, or thrown away while the cooldown runs.
        /// </summary>
        private bool activationRequested;

        /// <summary>
        /// Angles in radians of the inner and outer torpedo pairs on each side of the mount
        /// direction.
        /// </summary>
        private float angleOffsetNarrow = 0.03f;
        private float angleOffsetWide = 0.095f;

        /// <summary>
        /// Source rectangle of this spell's icon on the shared tip art sheet.
        /// </summary>
        private Rectangle icon = new Rectangle(0, 448, 72, 32);

        public FissionTorpedoesSpell() : base()
        {
            typeFlag = SpellTypeFlag.torpedoes;
        }

        public override float statusOut()
        {
            return charge;
        }

        /// <summary>
        /// Only a press sets the request; a release never clears a pending one.
        /// </summary>
        public override void setKeyState(bool pressed)
        {
            if (pressed)
            {
                activationRequested = true;
            }
        }

        /// <summary>
        /// Handles at most one incoming message per call, and a message that fails to parse is
        /// dropped without stopping the update. Presses made during the cooldown are discarded
        /// rather than kept. Example: after a send with 0.25 s frames, the next four calls bring
        /// the cooldown from 1 to 0, and the fifth call can fire again.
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
            if (cooldown <= 0)
            {
                handleInput(source, session, console);
            }
            else
            {
                cooldown -= elapsed;
                activationRequested = false;
            }
        }

        /// <summary>
        /// Sends the aim point only when the ship's boostStage is 0. At any other stage the press
        /// is consumed with no message and no cooldown. The cooldown starts as soon as the message
        /// is sent, whether or not the interior later has the power to fire.
        /// </summary>
        private void handleInput(Ship source, BattleSession session, Console console)
        {
            if (activationRequested)
            {
                activationRequested = false;
                if (source.boostStage == 0)
                {
                    // Aim message layout: byte 10, then the console aim X and Y as floats.
                    MemoryStream writer = new MemoryStream();
                    using (BinaryWriter write = new BinaryWriter(writer))
                    {
                        write.Write((byte)10);
                        write.Write(console.aim.X);
                        write.Write(console.aim.Y);
                    }
                    sendToInterior(writer.ToArray(), source, session);
                    cooldown = 1;
                }
            }
        }

        /// <summary>
        /// Type 1 carries fire spot, module origin and mount point and spawns the salvo. Type 3
        /// carries the power fraction, and other types are ignored. When context is 1, a type-1
        /// message is read but nothing is spawned.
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
                            Vector2 fireSpot = new Vector2(read.ReadSingle(), read.ReadSingle());
                            Vector2 originSpot = new Vector2(read.ReadSingle(), read.ReadSingle());                            
                            // The mount point selects a quarter turn added to the ship's rotation:
                            // 0 adds nothing, 1 adds half pi, 2 adds pi and 3 subtracts half pi.
                            // Any other value is treated like 0.
                            uint mountPoint = read.ReadByte();
                            if (context != 1)
                            {
                                float startAngle = 0;
                                switch (mountPoint)
                                {
                                    case 1:
                                        startAngle = MathHelper.PiOver2;
                                        break;
                                    case 2:
                                        startAngle = MathHelper.Pi;
                                        break;
                                    case 3:
                                        startAngle = -MathHelper.PiOver2;
                                        break;
                                    default:
                                    case 0:
                                        break;
                                }
                                var startAngle2 = source.rotationAngle + startAngle;
                                var mat = Matrix.CreateRotationZ(startAngle2);
                                // The module origin, shifted by the ship's art center minus art
                                // origin, is rotated by the combined angle and then moved to the
                                // ship's world position. Example: with a combined angle of 0 and a
                                // shifted origin of (10, 0), a ship at (500, 500) spawns from
                                // (510, 500).
                                Vector2 spawnPoint = Vector2.Transform(originSpot + (source.artCenter - source.artOrigin), mat) + source.position;
                                // Each torpedo starts 6 units from the spawn point along the
                                // vector AngleToVector gives for its own offset. That vector is
                                // added after the rotation, so it does not turn with the ship. The
                                // four bullets fan out at plus and minus 0.03 and 0.095 radians
                                // from the mount direction.
                                spawnProjectile(source, spawnPoint + SCREEN_MANAGER.AngleToVector(angleOffsetNarrow) * 6, angleOffsetNarrow, session, startAngle2);
                                spawnProjectile(source, spawnPoint + SCREEN_MANAGER.AngleToVector(-angleOffsetNarrow) * 6, -angleOffsetNarrow, session, startAngle2);
                                spawnProjectile(source, spawnPoint + SCREEN_MANAGER.AngleToVector(angleOffsetWide) * 6, angleOffsetWide, session, startAngle2);
                                spawnProjectile(source, spawnPoint + SCREEN_MANAGER.AngleToVector(-angleOffsetWide) * 6, -angleOffsetWide, session, startAngle2);
                            }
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
        /// Builds one torpedo heading at startAngle + angleOffset. Velocity is (sin a, -cos a)
        /// times speed, so angle 0 points toward negative Y and pi/2 toward positive X; the ship's
        /// own velocity is then added. Lifespan is range over speed, so a speed of 1100 gives a
        /// lifespan of 2.
        /// </summary>
        private void spawnProjectile(Ship source, Vector2 position, float angleOffset, BattleSession session, float startAngle)
        {
            Bullet newBullet = BULLETBAG.makeBullet(TurretType.x_x_fissionTorpedo);                            
            newBullet.sourceFaction = source.faction;
            newBullet.rotationAngle = startAngle + angleOffset;
            newBullet.velocity = new Vector2();
            newBullet.velocity.X = (float)Math.Sin(newBullet.rotationAngle) * newBullet.speed;
            newBullet.velocity.Y = (float)Math.Cos(newBullet.rotationAngle + Math.PI) * newBullet.speed;
            newBullet.position = position;
            newBullet.grid = source.grid;
            newBullet.velocity += source.velocity;
            newBullet.lifespan = FissionTorpedoesSpell.range / newBullet.speed;
            // The bullet is both fired locally and reported to the session.
            session.localFireShot(newBullet);
            session.reportBulletCreated(newBullet);
            // A bullet with an animation also has it registered with the session and placed at the
            // spawn position.
            if (newBullet.anim != null)
            {
                session.animations.Add(newBullet.anim);
                newBullet.anim.position = newBullet.position;
            }
        }

        /// <summary>
        /// Treats module as a FissionTorpedos. An aim message fires only if the module is
        /// functioning and holds at least useCost power. The cost is taken first, then the firing
        /// message goes to the exterior. Without enough power the request is dropped with no reply.
        /// </summary>
        public override void interiorUpdate(float elapsed, Module module)
        {
            FissionTorpedos mod = module as FissionTorpedos;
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
                                Vector2 target = new Vector2(read.ReadSingle(), read.ReadSingle());
                                if (mod.functioning && mod.currentPower >= mod.useCost)
                                {
                                    mod.currentPower -= mod.useCost;
                                    MemoryStream writer = new MemoryStream();
                                    using (BinaryWriter write = new BinaryWriter(writer))
                                    {
                                        // Firing message layout: byte 1, aim X and Y, module home
                                        // X and Y, then the module rotation, which parse reads as
                                        // the mount point.
                                        write.Write((byte)1);
                                        write.Write(target.X);
                                        write.Write(target.Y);
                                        write.Write(mod.home.X);
                                        write.Write(mod.home.Y);
                                        write.Write(mod.rotation);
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
            // The timer resets to 0 instead of subtracting 1, so any time past a second is
            // dropped. With 0.3 s frames, status goes out every 1.2 s.
            statusTimer += elapsed;
            if (statusTimer >= 1)
            {
                statusTimer = 0;
                sendStatus(mod);
            }
        }

        private void sendStatus(FissionTorpedos mod)
        {
            MemoryStream writer = new MemoryStream();
            using (BinaryWriter write = new BinaryWriter(writer))
            {
                write.Write((byte)3);
                // Charge is current power over capacity, so 30 of 120 sends 0.25.
                write.Write(mod.currentPower / mod.capacity);
            }
            sendToExterior(writer.ToArray(), mod.cosm);
        }

        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            // The icon is drawn first, then the charge bar over it.
            batch.Draw(SCREEN_MANAGER.spellTipArt, offset, icon, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

            Vector2 chargeOffset = offset;
            chargeOffset.X += 1 * CONFIG.uiScale;
            chargeOffset.Y += 27 * CONFIG.uiScale;
            // The bar's source rectangle keeps the full art height and cuts the width by charge,
            // so it fills from the left. With art 70 wide and a charge of 0.5, the rectangle is 35
            // wide. Both draws are scaled by uiScale, and so is the 1, 27 offset.
            var chargeRect = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[107].Height);
            chargeRect.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * charge);
            batch.Draw(SCREEN_MANAGER.MenuArt[107], chargeOffset, chargeRect, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
        }
    }
}
