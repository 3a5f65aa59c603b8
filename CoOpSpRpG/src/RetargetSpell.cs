/*
 * Lets the player pick a ship under the aim point and redirect, at that ship, the session missiles
 * whose source faction matches the ship's own. handleInput hit-tests the aim, sends the chosen
 * ship's id as a type-1 message and starts a 30-second cooldown. interiorUpdate passes that
 * message straight back to the exterior side without a power check. parse then looks the id up in
 * the session and retargets the matching missiles.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG{
    public class RetargetSpell : SystemSpell{
        /// <summary>
        /// Static, so it is shared by all instances, and changing it alters every later cooldown.
        /// </summary>
        public static float cooldownTime = 30;
        Rectangle icon = new Rectangle(0,160,72,32);

        float cooldown = 0;
        bool activationRequested;

        public override void setKeyState(bool pressed){
            if(pressed){
                activationRequested = true;
            }
        }

        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context){
            byte[] incomingMessage;
            if(toExterior.TryDequeue(out incomingMessage)){
                try{
                    parse(incomingMessage, session, source, console, context);
                } catch{}
            }

            // While cooldown is positive it counts down, and presses are discarded.
            if(cooldown <= 0){
                handleInput(source, session, console);
            } else {
                cooldown -= elapsed;
                activationRequested = false;
            }
        }
        void handleInput(Ship source, BattleSession session, Console console){
            if(activationRequested){
                // The aim becomes a 1-by-1 rectangle; the first ship in allShips.Values whose
                // bounding box intersects it is chosen, and the loop stops there.
                Rectangle check = new Rectangle((int)console.aim.X, (int)console.aim.Y, 1, 1);
                Ship target = null;
                foreach(var s in session.allShips.Values){
                    if(s.bBox.Intersects(check)){
                        target = s;
                        MemoryStream ms = new MemoryStream(1);
                        using(BinaryWriter bw = new BinaryWriter(ms)){
                            bw.Write((byte)1);
                            bw.Write(target.id);
                        }
                        sendToInterior(ms.ToArray(), source, session);
                        break;
                    }
                }
                // The cooldown starts even when no ship was hit, so a miss still costs the full
                // cooldown.
                cooldown = cooldownTime;
            }
            activationRequested = false;
        }
        void parse(byte[] data, BattleSession session, Ship source, Console console, byte context){
            // With context 1 the message is ignored entirely.
            if(context == 1){
                return;
            }
            using(MemoryStream ms = new MemoryStream(data)){
                using(BinaryReader br = new BinaryReader(ms)){
                    uint type = br.ReadByte();
                    
                    if(type == 1){
                        ulong id = br.ReadUInt64();
                        // An id missing from allShips changes nothing.
                        if(session.allShips.ContainsKey(id)){
                            var target = session.allShips[id];
                            foreach(var m in session.allMissiles){
                                if(m.sourceFaction == source.faction){
                                    m.retarget(target);
                                }
                            }
                        } 
                    }
                }
            }
        }

        public override void interiorUpdate(float elapsed, Module module){
            byte[] data;
            if(toInterior.TryDequeue(out data)){
                // The bytes are forwarded unchanged, so the exterior side receives the same type-1
                // id message that was sent.
                sendToExterior(data, module.cosm);
            }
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
            // Bar width is cooldown over 30: full right after activation, half with 15 seconds
            // left, and empty once the cooldown expires.
            chargeBarBackg.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * (cooldown/30));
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
