/*
 * Moves the ship toward the aim point, up to 1400 units away, and fires a spread of beam shards
 * along the jump. A press is accepted only when the ship is not boosting and the one-second
 * cooldown is over; it then sends the aim as a type-10 message. interiorUpdate spends useCost from
 * an EnergyUseActivate module and answers with type 1, carrying the aim. parse then moves the
 * ship, plays effects or spawns shards, depending on the context value and the console. A type-3
 * status with the power ratio arrives about once a second and is stored in charge for iconDraw.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG {
    public class HadronTeleportSpell : SystemSpell{
        /// <summary>
        /// Longest jump in world units; farther aims are pulled back onto this radius.
        /// </summary>
        const float range = 1400;
        /// <summary>
        /// Number of beam shards spawned per jump.
        /// </summary>
        const int shardCount = 12;
        Color baseColor = new Color(110,252,255);
        Rectangle icon = new Rectangle(0,192,72,32);

        float statusTimer = 0;
        float cooldown = 0;
        bool activationRequested;
        float charge = 0;
        public override void setKeyState(bool pressed){
            if(pressed){
                activationRequested = true;
            }
        }

        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context){
            byte[] incomingMessage;
            if(toExterior.TryDequeue(out incomingMessage)){
                // A parse failure is swallowed after the message has already left the queue.
                try{
                    parse(incomingMessage, session, source, console, context);
                } catch {
                    //just to make sure everythign gets cleared
                }
            }

            // Presses made during the cooldown are dropped, not queued.
            if(cooldown <= 0){
                handleInput(source, session, console);
            } else {
                cooldown -= elapsed;
                activationRequested = false;
            }
        }

        void parse(byte[] data, BattleSession session, Ship source, Console console, byte context){
            using(MemoryStream ms = new MemoryStream(data)){
                using(BinaryReader br = new BinaryReader(ms)){
                    uint type = br.ReadByte();
                    switch(type){
                        case 1:
                            Vector2 target = new Vector2(br.ReadSingle(), br.ReadSingle());
                            // direction and angle come from the unclamped target; mag also keeps
                            // the unclamped distance and later sets shard lifespan.
                            Vector2 direction = Vector2.Normalize(target - source.position);
                            float angle = SCREEN_MANAGER.VectorToAngle(direction);
                            float mag = Vector2.Distance(source.position, target);
                            // Example: a ship at (0,0) aiming at (2000,0) gives mag 2000, so
                            // target becomes (1400,0).
                            if(mag > range){
                                target = source.position
                                    + direction * range;
                            }
                            // With any context other than 1, the ship is moved after a 0.1-second
                            // delay, leaving with velocity direction*80 and its current rotation
                            // velocity; with context 1 only the departure and arrival effects
                            // play.
                            if (context != 1){
                                DelayedAction da = new DelayedAction(0.1f, s => session.setShipPosition(s as Ship, target, direction * 80f, angle, (s as Ship).rotationVelocity), source);
                                session.newAnims.Enqueue(da);
                            } else {
                                originEffect(source.position, target);
                                // Arrival particles start on a 260-radius half-sphere around the
                                // target and move inward; the sound needs both rendering and sound
                                // enabled.
                                if (CONFIG.rendering){
                                    PARTICLE.systems[10].addParticle(new Vector3(target, 0), 0.85f, 2.15f, 400, 0, 0.1f, 4, 5);
                                    for (int i = 0; i < 75; i++){
                                        Vector3 pos = RANDOM.getHalfSphereSurfacePoint(260);
                                        PARTICLE.systems[1].addParticle(
                                            new Vector3(target, 0) + pos, 
                                            new Vector3(pos.X * -4, pos.Y * -4, pos.Z * -4),
                                            100, 10);
                                    }
                                    if (CONFIG.sound){
                                        SCREEN_MANAGER.GameSounds[25].playAt(source.position);
                                    }
                                }
                            }

                            // Shards are spawned for context 0, when this console is the local
                            // player's, or for context 2 when the crew is not a player.
                            if (context == 0 || console == PLAYER.currentConsole || (context == 2 && !console.crew.isPlayer)){
                                for (int i = 0; i < shardCount; i++) {
                                    // Each shard starts within 35 units of the ship, with a speed
                                    // of 1600 plus a random offset between -800 and 800.
                                    Vector2 diff = RANDOM.getCirclePoint2(35);
                                    float offset = (float)RANDOM.getRandomNumber(-800,800);
                                    var bullet = BULLETBAG.makeBullet(TurretType.b_e_beamshard);
                                    bullet.sourceFaction = source.faction;
                                    bullet.rotationAngle = angle;
                                    bullet.speed = 1600f + offset;
                                    bullet.velocity = new Vector2();
                                    bullet.velocity.X = (float)Math.Sin(bullet.rotationAngle) * bullet.speed;
                                    bullet.velocity.Y = (float)Math.Cos(bullet.rotationAngle + Math.PI) * bullet.speed;
                                    bullet.position = source.position + diff;
                                    bullet.grid = source.grid;
                                    // Lifespan is distance over speed, so speed times lifespan
                                    // equals mag: mag 1000 at speed 1600 lives 0.625 seconds.
                                    bullet.lifespan = mag/bullet.speed;
                                    var anim = new BeamShardEmitter(
                                        PARTICLE.tSystems[5],
                                        3.4f,
                                        baseColor);
                                    // The emitter is attached to the bullet, registered with the
                                    // player's current session and placed at the start point
                                    // before the shot is fired and reported.
                                    bullet.anim = anim;
                                    anim.visible = true;
                                    PLAYER.currentSession.animations.Add((Animation)bullet.anim);
                                    bullet.anim.position = bullet.position;
                                    session.localFireShot(bullet);
                                    session.reportBulletCreated(bullet);
                                    // A lightning bolt from ship to target is drawn on even
                                    // iterations, which makes six per jump with twelve shards.
                                    if (CONFIG.rendering && i % 2 == 0){
                                        PARTICLE.ligSystems[0].CreateBolt(
                                            new Vector3(source.position,0),
                                            new Vector3(target, 0),
                                            20f,
                                            baseColor);
                                    }
                                }
                            }
                            break;
                        case 3:
                            charge = br.ReadSingle();
                            break;
                    }
                }
            }
        }

        void handleInput(Ship source, BattleSession session, Console console){
            if(activationRequested){
                activationRequested = false;
                if(source.boostStage == 0){
                    // The capacity of 1 is only a starting size; the stream grows to the 9 bytes
                    // written.
                    MemoryStream ms = new MemoryStream(1);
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
        public override void interiorUpdate(float elapsed, Module module){
            // module must be an EnergyUseActivate; otherwise mod is null and the status step below
            // throws.
            var mod = module as EnergyUseActivate;
            byte[] data;
            if(toInterior.TryDequeue(out data)){
                using(MemoryStream ms = new MemoryStream(data)){
                    using(BinaryReader br = new BinaryReader(ms)){
                        var msgType = br.ReadByte();
                        if(msgType == 10){
                            Vector2 aim = new Vector2(br.ReadSingle(), br.ReadSingle());
                            if(mod.functioning && mod.currentPower >= mod.useCost){
                                mod.currentPower -= mod.useCost;
                                MemoryStream ms2 = new MemoryStream();
                                using(BinaryWriter bw = new BinaryWriter(ms2)){
                                    // The reply holds only the type byte and the aim, with no home
                                    // position.
                                    bw.Write((byte)1);
                                    bw.Write(aim.X); bw.Write(aim.Y);
                                }
                                sendToExterior(ms2.ToArray(), mod.cosm);
                            }
                        }
                    }
                }
            }

            statusTimer += elapsed;
            // Status goes out once a second has accumulated, and the timer is reset to 0.
            if(statusTimer >= 1){
                statusTimer = 0;
                sendStatus(mod);
            }
        }
        void sendStatus(EnergyUseActivate mod){
            MemoryStream ms = new MemoryStream();
            using(BinaryWriter bw = new BinaryWriter(ms)){
                bw.Write((byte)3);
                bw.Write(mod.currentPower/mod.capacity);
            }
            sendToExterior(ms.ToArray(), mod.cosm);
        }

        /// <summary>
        /// Departure burst: one particle from system 10 at the origin, 75 particles flung outward
        /// from a 200-radius half-sphere, and 75 more near the origin drifting along four times the
        /// origin-to-target vector.
        /// </summary>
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
            // Bar width follows the last reported power ratio.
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
