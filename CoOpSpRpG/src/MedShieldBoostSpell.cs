/*
 * Triggers a one-shot medium shield boost. A key press on the exterior side sends a one-byte
 * type-10 request. The interior side pays the module's use cost and hands the effect to
 * SKILLBAG.medShieldBoostSpellDelegate. Only type-3 status messages come back, carrying the power
 * fraction that iconDraw turns into a charge bar; the exterior gets no confirmation that the boost
 * happened.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class MedShieldBoostSpell : SystemSpell
    {
        private float statusTimer;

        /// <summary>
        /// Seconds left before another press is accepted; set to 1 when a request is sent.
        /// </summary>
        private float cooldown;

        /// <summary>
        /// Latched by a press; cleared when the request is sent or when it arrives during the
        /// cooldown.
        /// </summary>
        private bool activationRequested;

        private float charge;

        private Rectangle icon = new Rectangle(72, 160, 72, 32);

        public MedShieldBoostSpell() : base()
        {
        }

        public override void setKeyState(bool pressed)
        {
            if (pressed)
            {
                activationRequested = true;
            }
        }

        /// <summary>
        /// Handles at most one message per call and drops any that fails to parse. Presses made
        /// during the cooldown are discarded, not deferred.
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
        /// The request is the single byte 10. The cooldown starts when it is sent, even if the
        /// interior later lacks the power.
        /// </summary>
        private void handleInput(Ship source, BattleSession session, Console console)
        {
            if (activationRequested)
            {
                activationRequested = false;

                
                        MemoryStream writer = new MemoryStream(1);
                        using (BinaryWriter write = new BinaryWriter(writer))
                        {
                            write.Write((byte)10);
                        }
                        sendToInterior(writer.ToArray(), source, session);
                        cooldown = 1;
                    
                
            }
        }

        /// <summary>
        /// Only type 3, the power fraction, is read; other types are ignored.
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
        /// Treats module as an EnergyUseActivate. If the module is functioning and holds at least
        /// useCost power, the cost is deducted before the delegate is called with the module's cosm
        /// and the module. Otherwise the request is dropped silently. Status goes out when the
        /// timer reaches a second, and the leftover time is discarded.
        /// </summary>
        public override void interiorUpdate(float elapsed, Module module)
        {
            EnergyUseActivate mod = module as EnergyUseActivate;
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
                                if (mod.functioning && mod.currentPower >= mod.useCost)
                                {
                                    mod.currentPower -= mod.useCost;
                                    SKILLBAG.medShieldBoostSpellDelegate(mod.cosm, mod);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            statusTimer += elapsed;
            if (statusTimer >= 1)
            {
                statusTimer = 0;
                sendStatus(mod);
            }
        }

        private void sendStatus(EnergyUseActivate mod)
        {
            MemoryStream writer = new MemoryStream();
            using (BinaryWriter write = new BinaryWriter(writer))
            {
                write.Write((byte)3);
                // Charge fraction; 45 of 90 power sends 0.5.
                write.Write(mod.currentPower / mod.capacity);
            }
            sendToExterior(writer.ToArray(), mod.cosm);
        }

        /// <summary>
        /// The bar width is charge times the width of MenuArt[107], drawn at 1, 27 scaled by
        /// uiScale from the icon's corner.
        /// </summary>
        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            batch.Draw(SCREEN_MANAGER.spellTipArt, offset, icon, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

            Vector2 chargeOffset = offset;
            chargeOffset.X += 1 * CONFIG.uiScale;
            chargeOffset.Y += 27 * CONFIG.uiScale;
            var chargeRect = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[107].Height);
            chargeRect.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * charge);
            batch.Draw(SCREEN_MANAGER.MenuArt[107], chargeOffset, chargeRect, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
        }
    }
}
