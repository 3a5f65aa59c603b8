/*
 * Runs a dodge ability: a key press, limited to one request per unit of cooldown, asks the
 * interior module to spend its use cost. If it can, the interior replies with tag 1. The exterior
 * then adds a dodge status whose chance depends on ship mass. Separately, the interior reports its
 * power fraction as tag 3 about once per unit of elapsed time, and iconDraw draws that fraction as
 * a charge bar.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    public class DistortionSpell : SystemSpell
    {
        float statusTimer, cooldown;
        bool activationRequested;

        Rectangle icon;
        float charge;

        public DistortionSpell()
        {
            typeFlag = SpellTypeFlag.dodge;
            icon = new Rectangle(0, 128, 72, 32);
        }
        /// <summary>
        /// Both constructors set the icon and typeFlag, so
        /// each instance gets both.
        /// </summary>
        public DistortionSpell(int tier)
        {
            typeFlag = SpellTypeFlag.dodge;
            icon = new Rectangle(0, 128, 72, 32);
        }

        public override void setKeyState(bool pressed)
        {
            // Any update with the key held sets the request; only the cooldown in exteriorUpdate
            // limits how often it is sent.
            if (pressed)
                activationRequested = true;
        }
        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {
            byte[] bytes;
            if (toExterior.TryDequeue(out bytes))
            {
                try { parse(bytes, session, source, console, context); }
                catch { }
            }

            // Requests made during cooldown are discarded rather than queued, so a press only
            // counts once cooldown has run out.
            if (cooldown <= 0)
                handleInput(source, session, console);
            else
            {
                cooldown -= elapsed;
                activationRequested = false;
            }
        }
        private void handleInput(Ship source, BattleSession session, Console console)
        {
            if (activationRequested)
            {
                activationRequested = false;
                MemoryStream memStr = new MemoryStream();
                using (BinaryWriter writer = new BinaryWriter(memStr)) { writer.Write((byte)10); }

                sendToInterior(memStr.ToArray(), source, session);

                // The cooldown starts when the request is sent, whether or not the interior
                // approves it.
                cooldown = 1;
            }
        }

        private void parse(byte[] data, BattleSession session, Ship source, Console console, byte context)
        {
            using (MemoryStream mem = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(mem))
                {
                    switch (reader.ReadByte())
                    {
                        case 1:
                            // A context of 1 skips the dodge status entirely.
                            if (context == 1) break;

                            // Lighter ships get a higher chance: mass 7500 gives 0.15 and mass
                            // 3000 gives 0.2. From 10000 up it stays 0.1, since the 20000 branch
                            // repeats the default.
                            float chance = 0.1f;
                            ulong lowMass = source.checkMassFast();
                            if (lowMass < 5000) chance = 0.2f;
                            else if (lowMass < 10000) chance = 0.15f;
                            else if (lowMass < 20000) chance = 0.1f;

                            // Reuses a pooled status from the shared buffer when one is available,
                            // resetting it with the same arguments a new one would get.
                            if (DodgeChanceStatus.buffer.Count > 0)
                            {
                                DodgeChanceStatus status = DodgeChanceStatus.buffer.Dequeue();
                                status.reset(10, chance);
                                source.status.Add(status);
                            }
                            else
                                source.status.Add(new DodgeChanceStatus(10, chance));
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
            EnergyUseActivate mod = module as EnergyUseActivate;
            byte[] bytes;
            if (toInterior.TryDequeue(out bytes))
            {
                using (MemoryStream mem = new MemoryStream(bytes))
                {
                    using (BinaryReader reader = new BinaryReader(mem))
                    {
                        switch (reader.ReadByte())
                        {
                            case 10:
                                // Nothing is sent back when power is short or the module is not
                                // functioning, so the exterior simply gets no buff.
                                if (mod.functioning && mod.currentPower >= mod.useCost)
                                {
                                    mod.currentPower -= mod.useCost;
                                    MemoryStream memStr = new MemoryStream();
                                    using (BinaryWriter writer = new BinaryWriter(memStr)) { writer.Write((byte)1); }
                                    sendToExterior(memStr.ToArray(), mod.cosm);
                                }
                                break;
                        }
                    }
                }
            }

            statusTimer += elapsed;
            // Resetting to 0 discards any overshoot past 1, so reports come no more often than
            // once per unit of elapsed time.
            if (statusTimer >= 1)
            {
                statusTimer = 0;
                sendStatus(mod);
            }
        }

        private void sendStatus(EnergyUseActivate mod)
        {
            MemoryStream memStr = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(memStr))
            {
                writer.Write((byte)3);
                // Power as a fraction of capacity: 30 out of 120 sends 0.25, and the bar is drawn
                // at a quarter width.
                writer.Write(mod.currentPower / mod.capacity);
            }
            sendToExterior(memStr.ToArray(), mod.cosm);
        }
        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            batch.Draw(SCREEN_MANAGER.spellTipArt, offset, icon, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            Vector2 pos = offset;
            pos.X += 1 * CONFIG.uiScale;
            pos.Y += 27 * CONFIG.uiScale;
            Rectangle bar = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[107].Height);
            // Truncated to whole pixels; a charge of 1 draws the full bar art width.
            bar.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * charge);

            batch.Draw(SCREEN_MANAGER.MenuArt[107], pos, bar, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
        }
    }
}
