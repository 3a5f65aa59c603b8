/*
 * Runs a thruster boost ability as an exterior half and an interior half. A key press sends
 * command 10 to the interior and starts a three-second cooldown; on that command the interior
 * spends the module's use cost and queues a thrust boost effect on the ship, reusing a pooled
 * instance when one is available. Each second the interior sends its charge fraction as order 3,
 * which the exterior stores and draws as a bar under the icon.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class TOBISpell: SystemSpell
    {
        Rectangle icon= new Rectangle(0, 32, 72, 32);

        /// <summary>
        /// Strength passed to each boost effect; the constructor sets it to 3 regardless of the
        /// multiplier.
        /// </summary>
        float boost= 3f;
        float statusTimer;
        float cooldown;

        bool activationRequested;
        float charge;

        /// <summary>
        /// The multiplier only picks the icon: above 4 the tile from the next row is used.
        /// </summary>
        public TOBISpell(float multiplier)
        {
            boost= 3f;
            if (multiplier > 4f)
            {   icon= new Rectangle(0, 64, 72, 32);   }
        }

        public override void setKeyState(bool pressed)
        {
            if (pressed) { activationRequested= true; }
        }

        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {
            if (toExterior.TryDequeue(out byte[] data))
            {   try{parse(data, session, source, console, context);}catch{}   }

            // While the cooldown is above zero, presses are thrown away every update rather than
            // queued.
            if (cooldown<=0f)
            {   handleInput(source, session, console);   }
            else
            {   cooldown-= elapsed;   activationRequested= false;   }
        }

        void handleInput(Ship source, BattleSession session, Console console)
        {
            if (activationRequested)
            {
                activationRequested= false;

                MemoryStream m= new MemoryStream(1);
                using (BinaryWriter w= new BinaryWriter(m))
                {   w.Write((byte)10);  }
                sendToInterior(m.ToArray(), source, session);
                // The cooldown starts on sending, even if the interior later refuses for lack of
                // power.
                cooldown= 3f;
            }
        }

        void parse(byte[] data, BattleSession session, Ship source, Console console, byte context)
        {
            using (MemoryStream s= new MemoryStream(data))
            using (BinaryReader r= new BinaryReader(s))
            {
                uint order= r.ReadByte();
                switch (order)
                {
                    case 3: // Report charge
                    charge= r.ReadSingle();
                    break;

                    default: break;
                }
            } 
        }

        public override void interiorUpdate(float elapsed, Module module)
        {
            EnergyUseActivate mod= module as EnergyUseActivate;
            if (toInterior.TryDequeue(out byte[] data))
            {
                using(MemoryStream s= new MemoryStream(data))
                using(BinaryReader r= new BinaryReader(s))
                {
                    uint command= r.ReadByte();
                    // Too little power drops the command; with 30 power and a cost of 25, 5
                    // remains after activation.
                    if (command==10 && mod.functioning && mod.currentPower>= mod.useCost)
                    {
                        mod.currentPower-= mod.useCost;
                        // Reuses a pooled effect from the shared buffer and resets it to this
                        // boost before queuing it.
                        if (ThrusterBoostStatus.buffer.Count > 0)
                        {
                            ThrusterBoostStatus tbs= ThrusterBoostStatus.buffer.Dequeue();
                            tbs.reset(boost);
                            mod.cosm.ship.newEffects.Enqueue(tbs);
                        }
                        else
                        {   mod.cosm.ship.newEffects.Enqueue(new ThrusterBoostStatus(boost));   }
                    }
                }
            }

            statusTimer += elapsed;
            if (statusTimer>= 1f)
            {   statusTimer= 0f;   sendStatus(mod);   }
        }

        void sendStatus(EnergyUseActivate mod)
        {
            MemoryStream m= new MemoryStream();
            using (BinaryWriter w= new BinaryWriter(m))
            {
                w.Write((byte)3);
                // Charge as a fraction of capacity: 30 of 60 sends 0.5.
                w.Write(mod.currentPower/mod.capacity);
            }

            sendToExterior(m.ToArray(), mod.cosm);
        }

        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            batch.Draw(SCREEN_MANAGER.spellTipArt, offset, icon, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0f);

            Vector2 barPos= offset;
            // The bar offset is scaled by uiScale so it lines up with the scaled icon.
            barPos.X+= 1f*CONFIG.uiScale; barPos.Y+= 27f*CONFIG.uiScale;
            Rectangle amount= new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[107].Height);
            // Width is the texture width times charge, truncated: with charge 0.5 and a 40-pixel
            // texture, 20 pixels are drawn.
            amount.Width= (int)(SCREEN_MANAGER.MenuArt[107].Width*charge);
            batch.Draw(SCREEN_MANAGER.MenuArt[107], barPos, amount, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
        }
    }
}
