/*
 * Starts a TachyonBurstCharge effect at the aim point, at most 2500 units from the ship. A press
 * sends the aim as a type-10 message. Once its DistantAoE module holds a full charge,
 * interiorUpdate deducts useCost and answers with type 1, carrying the aim and the module's home
 * position. parse clamps the aim and queues the animation between the two points. A type-3 status
 * about once a second keeps charge current for statusOut and iconDraw.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG {

    public class TachyonBurstSpell : SystemSpell{
        Rectangle icon = new Rectangle(0,288,72,32);
        public const float range = 2500;
        float statusTimer = 0;
        public float charge = 0;
        /// <summary>
        /// Duration handed to each TachyonBurstCharge; it is public, so a change affects later
        /// activations.
        /// </summary>
        public float chargeDuration = 3f;
        bool activationRequested;

        public TachyonBurstSpell():base(){
            typeFlag = SpellTypeFlag.tachyon_ecm;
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
            if(toExterior.TryDequeue(out incomingMessage)){
                parse(incomingMessage, session, source, console, context);
            }

            // There is no cooldown here: every update with a pending press sends a request, and
            // the module's power gate decides.
            handleInput(source, session, console);
        }
        void handleInput(Ship source, BattleSession session, Console console){
            if(activationRequested){
                activationRequested = false;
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
                            Vector2 origin = new Vector2(br.ReadSingle(), br.ReadSingle());
                            Vector2 target = new Vector2(br.ReadSingle(), br.ReadSingle());

                            // Example: a ship at (0,0) with aim (0,3000) is 3000 away, so origin
                            // becomes (0,2500); a closer aim is kept as it is.
                            if(Vector2.Distance(source.position, origin) > range){
                                origin = source.position
                                    + Vector2.Normalize(origin - source.position) * range;
                            }
                            // target is the module home position exactly as received, with no ship
                            // rotation or offset applied, and the animation is queued in newAnims
                            // for every context value.
                            var anim = new TachyonBurstCharge(origin, target, session, source,chargeDuration);
                            session.newAnims.Enqueue(anim);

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
                            // The gate needs currentPower at least capacity, but only useCost is
                            // deducted: with capacity 100 and useCost 40, a full store drops to 60
                            // and must refill before the next burst.
                            if(mod.functioning && mod.currentPower >= mod.capacity){
                                mod.currentPower -= mod.useCost;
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
            // The timer resets to 0 rather than subtracting 1, so any excess past a second is
            // dropped.
            if(statusTimer >= 1){
                statusTimer = 0;
                sendStatus(mod);
            }
        }
        void sendStatus(DistantAoE mod){
            MemoryStream ms = new MemoryStream();
            using(BinaryWriter bw = new BinaryWriter(ms)){
                bw.Write((byte)3);
                // Sends currentPower divided by capacity, which parse stores as charge.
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
            // The drawn width is the texture width times charge, truncated to int: charge 0.25 on
            // an 80-pixel texture gives 20.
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
