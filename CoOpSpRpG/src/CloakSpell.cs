/*
 * Puts a cloak effect on the ship when the key is pressed, provided the powering module is working
 * and full. A press sets a flag that exteriorUpdate turns into a type-10 message carrying the aim.
 * interiorUpdate checks the module and answers with type 1, which parse turns into the effect.
 * interiorUpdate also sends a type-3 power ratio about once a second, which parse keeps in charge
 * for statusOut and iconDraw.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG{
    public class CloakSpell : SystemSpell{
        Rectangle icon = new Rectangle(0,96,72,32);

        float statusTimer = 0;
        float charge = 0;
        /// <summary>
        /// Set by setKeyState and cleared when handleInput consumes it, so several presses between
        /// two updates yield a single activation.
        /// </summary>
        bool activationRequested;

        public CloakSpell():base(){
            typeFlag = SpellTypeFlag.distant_AoE;
        }

        public override float statusOut() {
            return charge; 
        }

        public override void setKeyState(bool pressed){
            if(pressed){
                activationRequested = true;
            }
        }

        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context){
            byte[] incomingMessage;
            // Only one queued message is handled per update, so a backlog drains one message per
            // frame.
            if(toExterior.TryDequeue(out incomingMessage)){
                parse(incomingMessage, session, source, console, context);
            }

            handleInput(source, session, console);
        }
        void handleInput(Ship source, BattleSession session, Console console){
            if(activationRequested){
                activationRequested = false;
                // The capacity of 1 is only a starting size; the stream grows to the 9 bytes
                // written, a type byte and two floats.
                MemoryStream ms = new MemoryStream(1);
                using(BinaryWriter bw = new BinaryWriter(ms)){
                    bw.Write((byte)10);
                    bw.Write(console.aim.X);
                    bw.Write(console.aim.Y);
                }
                sendToInterior(ms.ToArray(), source, session);
            }
        }
        void parse(byte[] data, BattleSession session, Ship source, Console console, byte context){
            using(MemoryStream ms = new MemoryStream(data)){
                using(BinaryReader br = new BinaryReader(ms)){
                    uint type = br.ReadByte();
                    switch(type){
                        case(1):
                            // Any type-1 answer adds the effect whatever the context value; only
                            // the type byte of the message is read.
                            source.status.Add(new CloackEffect(10));
                            break;
                        case(3):
                            charge = br.ReadSingle();
                            break;
                    }
                }
            }
        }

        public override void interiorUpdate(float elapsed, Module module){
            // module must be a DistantAoE; otherwise mod is null and the status step below throws.
            var mod = module as DistantAoE;
            byte[] data;
            if(toInterior.TryDequeue(out data)){
                using(MemoryStream ms = new MemoryStream(data)){
                    using(BinaryReader br = new BinaryReader(ms)){
                        var msgType = br.ReadByte();
                        if(msgType == 10){
                            Vector2 aim = new Vector2(br.ReadSingle(), br.ReadSingle());
                            // Activation needs a working module with currentPower at least
                            // capacity, and it then empties the store to 0, so each cloak costs
                            // the whole charge.
                            if(mod.functioning && mod.currentPower >= mod.capacity){
                                mod.currentPower = 0;
                                MemoryStream ms2 = new MemoryStream();
                                using(BinaryWriter bw = new BinaryWriter(ms2)){
                                    bw.Write((byte)1);
                                    bw.Write(aim.X); bw.Write(aim.Y);
                                    bw.Write(mod.home.X); bw.Write(mod.home.Y);
                                }
                                sendToExterior(ms2.ToArray(), mod.cosm);
                            }
                        }
                    }
                }
            }

            statusTimer += elapsed;
            // The timer resets to 0 rather than subtracting 1, so time past the second is dropped:
            // 0.98 accumulated plus a 0.05 step fires at 1.03 and restarts from 0.
            if(statusTimer >= 1){
                statusTimer = 0;
                sendStatus(mod);
            }
        }
        void sendStatus(DistantAoE mod){
            MemoryStream ms = new MemoryStream();
            using(BinaryWriter bw = new BinaryWriter(ms)){
                bw.Write((byte)3);
                bw.Write(mod.currentPower/mod.capacity);
            }
            sendToExterior(ms.ToArray(), mod.cosm);
        }

        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color){
            batch.Draw(
                SCREEN_MANAGER.spellTipArt,
                offset,
                icon,
                color,
                0,
                Vector2.Zero,
                CONFIG.uiScale,
                SpriteEffects.None,
                0
            );
            Vector2 chargeBarPosition = offset;
            chargeBarPosition.X += 1 * CONFIG.uiScale;
            chargeBarPosition.Y += 27 * CONFIG.uiScale;
            Rectangle chargeBarBackg = new Rectangle(0,0,0,SCREEN_MANAGER.MenuArt[107].Height);
            // Only the left part of the bar texture is drawn: with charge 0.5, a 70-pixel-wide
            // texture gives a 35-pixel source width, truncated by the int cast.
            chargeBarBackg.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * charge);
            batch.Draw(
                SCREEN_MANAGER.MenuArt[107],
                chargeBarPosition,
                chargeBarBackg,
                color,
                0,
                Vector2.Zero,
                CONFIG.uiScale,
                SpriteEffects.None,
                0
            );
        }
    }
}
