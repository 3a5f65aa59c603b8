/*
 * Launches a mine from the module's home point on the ship toward the aim point, using the
 * exterior and interior message exchange shared by these spells. A press is accepted only if the
 * ship is not boosting and the one-second cooldown has run out; it then sends the aim as a type-10
 * message. interiorUpdate spends useCost power and answers with type 1, carrying the aim and the
 * module's home point. parse converts that home point to world space and fires the mine from
 * there. interiorUpdate also reports the power ratio about once a second as type 3, which parse
 * stores in charge for iconDraw.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG {

    public class GuidedMineSpell : SystemSpell{
        Rectangle icon = new Rectangle(0,416,72,32);
        const float range = 1000;
        float statusTimer = 0;
        float charge = 0;
        /// <summary>
        /// Seconds left before another press is accepted; set to 1 after each request that is
        /// actually sent.
        /// </summary>
        float cooldown = 0;
        bool activationRequested;

        public GuidedMineSpell():base(){
            typeFlag = SpellTypeFlag.lrds;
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
                // Exceptions from parse are swallowed; the message has already been dequeued, so a
                // malformed one is simply dropped.
                try{
                    parse(incomingMessage, session, source, console, context);
                } catch{}
            }

            // While cooldown is positive it counts down by elapsed, and pending presses are
            // discarded rather than deferred; at 60 updates a second, a 1-second cooldown blocks
            // about 60 frames.
            if(cooldown <= 0){
                handleInput(source, session, console);
            } else {
                cooldown -= elapsed;
                activationRequested = false;
            }
        }
        void handleInput(Ship source, BattleSession session, Console console){
            if(activationRequested){
                activationRequested = false;
                // A press made while boostStage is not 0 is consumed without sending anything and
                // without starting the cooldown.
                if(source.boostStage == 0){
                    MemoryStream ms = new MemoryStream();
                    using(BinaryWriter bw = new BinaryWriter(ms)){
                        bw.Write((byte)10);
                        bw.Write(console.aim.X);
                        bw.Write(console.aim.Y);
                    }
                    sendToInterior(ms.ToArray(), source, session);
                    cooldown = 1;
                }
            }
        }
        void parse(byte[] data, BattleSession session, Ship source, Console console, byte context){
            using(MemoryStream ms = new MemoryStream(data)){
                using(BinaryReader br = new BinaryReader(ms)){
                    uint type = br.ReadByte();
                    switch(type){
                        case 1:
                            Vector2 origin = new Vector2(br.ReadSingle(), br.ReadSingle());
                            // With context 1 the home coordinates are left unread and no mine is
                            // fired.
                            if(context != 1) {
                                Vector2 relTarget = new Vector2(br.ReadSingle(), br.ReadSingle());
                                // The home point is relative to the ship art: it is shifted by
                                // artCenter minus artOrigin, rotated by the ship angle, then
                                // offset by the ship position to give the world launch point.
                                Matrix m = Matrix.CreateRotationZ(source.rotationAngle);
                                Vector2 actTarget = Vector2.Transform(relTarget + (source.artCenter - source.artOrigin), m) + source.position;

                                // mine is an offset added to the mineCanister turret type; 0
                                // selects that type itself.
                                int mine = 0;

                                var bullet = BULLETBAG.makeBullet((TurretType)((int)TurretType.x_x_mineCanister+mine));
                                bullet.sourceFaction = source.faction;
                                bullet.rotationAngle = source.rotationAngle;
                                bullet.velocity = new Vector2();
                                // Sin for X and cos(angle+pi) for Y give (sin a, -cos a) times
                                // speed, so angle 0 heads toward negative Y; the ship's velocity
                                // is added afterwards.
                                bullet.velocity.X = (float)Math.Sin(bullet.rotationAngle) * bullet.speed;
                                bullet.velocity.Y = (float)Math.Cos(bullet.rotationAngle + Math.PI) * bullet.speed;
                                // The mine is aimed at the requested point but spawned at the
                                // module's world position.
                                bullet.aim = origin;
                                bullet.position = actTarget;
                                bullet.grid = source.grid;
                                bullet.velocity += source.velocity;
                                session.localFireShot(bullet);
                                // The mine's animation, if any, is registered with the player's
                                // current session and placed at the launch point.
                                if (bullet.anim != null){
                                    PLAYER.currentSession.animations.Add(bullet.anim);
                                    bullet.anim.position = bullet.position;
                                }
                            }
                            // Context 2 also queues a lightning ring at the aim point, with its
                            // damage multiplier set to zero.
                            if (context == 2){
                                var ring = new LightningRingAnim(origin, session, source.faction,135f,20);
                                ring.damageMult = 0f;
                                session.newAnims.Enqueue(ring);
                            }
                            break;
                        case 3:
                            charge = br.ReadSingle();
                            break;
                    }
                }
            }
        }

        public override void interiorUpdate(float elapsed, Module module){
            // module must be an LRDSystem; otherwise mod is null and the status step below throws.
            var mod = module as LRDSystem;
            byte[] data;
            if(toInterior.TryDequeue(out data)){
                using(MemoryStream ms = new MemoryStream(data)){
                    using(BinaryReader br = new BinaryReader(ms)){
                        var msgType = br.ReadByte();
                        if(msgType == 10){
                            Vector2 aim = new Vector2(br.ReadSingle(), br.ReadSingle());
                            // This gate only needs useCost in store and subtracts it, so one
                            // charge can cover several launches: a store of 100 with useCost 30
                            // allows three launches before refilling.
                            if(mod.functioning && mod.currentPower >= mod.useCost){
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
            if(statusTimer >= 1){
                statusTimer = 0;
                sendStatus(mod);
            }
        }
        void sendStatus(LRDSystem mod){
            MemoryStream ms = new MemoryStream();
            using(BinaryWriter bw = new BinaryWriter(ms)){
                bw.Write((byte)3);
                // Power is reported as a fraction of capacity, not of useCost.
                bw.Write(mod.currentPower/mod.capacity);
            }
            sendToExterior(ms.ToArray(), mod.cosm);
        }

        void originEffect(Vector2 origin, Vector2 target){
            if(CONFIG.rendering){
                Vector2 diff = target - origin;
                PARTICLE.systems[10].addParticle(new Vector3(origin, 0), 0.85f, 2.15f, 0, 400, 0.2f, 4, 5);
                for (int i = 0; i < 75; i++){
                    Vector3 pos = RANDOM.getHalfSphereSurfacePoint(200);
                    PARTICLE.systems[1].addParticle(
                        new Vector3(origin, 0), 
                        new Vector3(pos.X * 3, pos.Y * 3, pos.Z * 3),
                        100, 10);
                }
                for (int i = 0; i < 75; i++){
                    Vector3 pos = RANDOM.getHalfSphereSurfacePoint(35);
                    PARTICLE.systems[1].addParticle(
                        new Vector3(origin, 0) + pos, 
                        new Vector3(diff * 4, 0),
                        100, 10);
                }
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
            // Bar width follows charge, the last reported power ratio, not the cooldown.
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
