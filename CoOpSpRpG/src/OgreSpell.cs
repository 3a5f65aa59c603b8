/*
 * Runs a ship volley weapon split into an exterior half, which lives with the ship in the battle
 * session, and an interior half, which runs against the ship's OgreSystem module; the halves talk
 * only through one-byte-tagged messages on the inherited queues. A key press becomes command 10 to
 * the interior, which starts a volley that clears one loaded slot per launch and sends order 1
 * with that slot's spot so the exterior spawns an aimed bullet there. Between volleys the interior
 * turns module power into loaded slots one at a time and sends an order 3 status each second,
 * which the exterior keeps to draw ammo pips. When the module breaks, every loaded slot is dumped
 * as order 2, and the exterior spawns scattered bullets with random direction, speed and lifetime.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;

namespace CoOpSpRpG
{
    public class OgreSpell: SystemSpell
    {
        /// <summary>
        /// Multiplied by a random value in [-0.5, 0.5), so an aimed shot deviates from the ship
        /// angle by less than 0.02 radians either way.
        /// </summary>
        const float inaccuracy= 0.04f;
        /// <summary>
        /// Most launches per activation; a volley ends sooner when no loaded slot is found.
        /// </summary>
        const int volleyCount= 4;
        /// <summary>
        /// Power that must build up in constructionProgress before the slot being built is marked
        /// loaded.
        /// </summary>
        const float constructCost= 50f;
        /// <summary>
        /// A new slot is only started while fewer than this many slots are loaded.
        /// </summary>
        const int ammoStorage= 34;

        float statusTimer;
        /// <summary>
        /// Counts down between launches in a volley; it keeps its value between volleys, so a
        /// volley starts at once when it is already at or below zero.
        /// </summary>
        float launchTimer;
        int launchCount;
        /// <summary>
        /// Round-robin index into loaded that carries over between volleys, so launches spread
        /// across slots instead of always taking the first loaded one.
        /// </summary>
        int nextSpot;

        /// <summary>
        /// Index of the slot under construction, or -1 when none is being built.
        /// </summary>
        int constructing= -1;
        float constructionProgress;

        /// <summary>
        /// Set by moduleBroken and consumed by the next interiorUpdate, which dumps the ammo
        /// instead of running its normal step.
        /// </summary>
        bool broken;
        bool launching;
        /// <summary>
        /// Exterior copy of the loaded flags from the last status message; it stays null until the
        /// first one arrives, and iconDraw draws no pips until then.
        /// </summary>
        bool[] extLoadedInfo;

        bool activationRequested;

        /// <summary>
        /// Only presses are latched and a release does nothing, so a press made between updates is
        /// not lost.
        /// </summary>
        public override void setKeyState(bool pressed)
        {
            if (pressed) { activationRequested= true; }
        }

        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {
            // Takes at most one message per update; any exception from a malformed message is
            // swallowed, so that message is dropped and the update carries on.
            if (toExterior.TryDequeue(out byte[] data))
            {   try{parse(data, session, source, console, context);}catch{}   }

            handleInput(source, session);
        }

        void handleInput(Ship source, BattleSession session)
        {
            if (activationRequested)
            {
                // The flag is cleared before the boost check, so a press made while boostStage is
                // non-zero is discarded, not deferred.
                activationRequested= false;

                if (source.boostStage == 0)
                {
                    // The single byte 10 is what interiorUpdate tests at data[0] to start a
                    // volley.
                    MemoryStream m= new MemoryStream(1);
                    using (BinaryWriter w= new BinaryWriter(m))
                    {   w.Write((byte)10);  }
                    sendToInterior(m.ToArray(), source, session);
                }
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
                    case 1:
                    // The bullet is spawned when context is 0, when this console is the player's
                    // current one, or when context is 2 and the crew is not a player; otherwise
                    // the spot coordinates are left unread and nothing happens.
                    if (context==0 || (object)console == (object)PLAYER.currentConsole || (context==(byte)2 && !console.crew.isPlayer))
                    {
                        Vector2 local= new Vector2(r.ReadSingle(), r.ReadSingle());
                        Matrix rot= Matrix.CreateRotationZ(source.rotationAngle);
                        // The spot is offset by artCenter minus artOrigin, rotated by the ship
                        // angle, then moved to the ship position to get a world point.
                        Vector2 rPos= Vector2.Transform(local + source.artCenter-source.artOrigin, rot) + source.position;

                            Bullet fired= BULLETBAG.makeBullet(TurretType.x_x_ogre);
                            // With r1 = 0.25 the shot angle is the ship angle plus 0.01 radians.
                            float r1= (float)RANDOM.NextDouble() -0.5f;
                            fired.sourceFaction= source.faction;
                            fired.rotationAngle= source.rotationAngle + r1*inaccuracy;
                            fired.velocity= new Vector2();
                            // X is sin(a)·speed and Y is cos(a+π)·speed, which is -cos(a)·speed,
                            // so angle 0 gives (0, -speed), heading toward negative Y.
                            fired.velocity.X= (float)Math.Sin((double)fired.rotationAngle)*fired.speed;
                            fired.velocity.Y= (float)Math.Cos((double)fired.rotationAngle+Math.PI)*fired.speed;

                            if (CONFIG.sound) {   SCREEN_MANAGER.GameSounds[32].playAt(rPos);  }

                            fired.position= rPos;
                            fired.grid= source.grid;
                            // The ship velocity is added after the direction is set, so the bullet
                            // inherits the ship's motion.
                            fired.velocity += source.velocity;

                        session.localFireShot(fired);
                        session.reportBulletCreated(fired);

                        if (fired.anim != null)
                        {   session.animations.Add(fired.anim);   fired.anim.position= fired.position;   }
                    }
                    break;

                    case 2:
                    if (context == 2)
                    {
                        Vector2 local= new Vector2(r.ReadSingle(), r.ReadSingle());
                        Matrix rot= Matrix.CreateRotationZ(source.rotationAngle);
                        Vector2 rPos= Vector2.Transform(local + source.artCenter-source.artOrigin, rot) + source.position;

                            Bullet fired= BULLETBAG.makeBullet(TurretType.x_x_ogre);
                            // Next(3) gives 0, 1 or 2, so two times in three the debris bullet
                            // takes the dead-ship faction instead of the ship's own.
                            if (RANDOM.Next(3) > 0)
                            {   fired.sourceFaction= CONFIG.deadShipFaction;   }
                            else
                            {   fired.sourceFaction= source.faction;   }

                            // The angle is anywhere on the full circle, and the lifespan is cut to
                            // a random fraction of its default.
                            fired.rotationAngle = (float)RANDOM.NextDouble()*2*(float)Math.PI;
                            if (fired.anim != null)
                            {   ((ParameterBulletAnim)fired.anim).rotateRate= (float)RANDOM.NextDouble()*5f;   }
                            fired.lifespan *= (float)RANDOM.NextDouble();

                            fired.velocity= new Vector2();
                            // X and Y are each scaled by their own random factor, so the velocity
                            // direction generally differs from rotationAngle and the speed is
                            // below the bullet's full speed.
                            fired.velocity.X= (float)(Math.Sin((double)fired.rotationAngle)*fired.speed*RANDOM.NextDouble());
                            fired.velocity.Y= (float)(Math.Cos((double)fired.rotationAngle+Math.PI)*fired.speed*RANDOM.NextDouble());

                            fired.position= rPos;
                            fired.grid= source.grid;
                            fired.velocity += source.velocity;

                        session.localFireShot(fired);
                        session.reportBulletCreated(fired);

                        if (fired.anim!=null)
                        {   session.animations.Add(fired.anim);   fired.anim.position= fired.position;   }
                    }
                    break;

                    case 3: // Status report
                    // Payload is an Int32 count followed by one byte per slot; a negative count or
                    // one larger than the bytes left throws, which exteriorUpdate swallows.
                    int fCount= r.ReadInt32();
                    if (fCount < 0 || fCount > s.Length - s.Position) {   throw new EndOfStreamException();   }
                    // The array is reused when the slot count is unchanged and replaced only when
                    // it differs.
                    if (extLoadedInfo==null || extLoadedInfo.Length != fCount) {   extLoadedInfo= new bool[fCount];  }
                    for (int i=0; i<fCount; i++)
                    {   extLoadedInfo[i]= r.ReadBoolean();   }
                    break;

                    default: break;
                }
            }
        }

        /// <summary>
        /// Only raises a flag; the slot dump happens in the next interiorUpdate.
        /// </summary>
        public override void moduleBroken()
        {   broken= true;   }

        public override void interiorUpdate(float elapsed, Module module)
        {
            OgreSystem mod= module as OgreSystem;

            if (broken)
            {
                // Cleared at once so the dump runs a single time; in that update there is no
                // construction, launch or status message.
                broken= false;

                for (int i=0; i<mod.loaded.Length; i++)
                {
                    if (mod.loaded[i])
                    {
                        // There may be more slots than spots, so the index wraps: with 6 slots and
                        // 4 spots, slot 5 fires from spot 1.
                        int actual= i%mod.spots.Length;
                        MemoryStream m= new MemoryStream(33);
                        using(BinaryWriter w= new BinaryWriter(m))
                        {
                            w.Write((byte)2);
                            w.Write(mod.spots[actual].X);
                            w.Write(mod.spots[actual].Y);
                        }
                        sendToExterior(m.ToArray(), module.cosm);
                    }
                    // Every slot ends unloaded, whether or not it sent a message.
                    mod.loaded[i]= false;
                }
            }
            else
            {
                if (toInterior.TryDequeue(out byte[] data))
                {
                    // Only the first byte is checked; a command received mid-volley resets the
                    // remaining launches to volleyCount.
                    if (data[0] == 10 && module.functioning)
                    {
                        launching= true;
                        launchCount= volleyCount;
                    }
                }

                int loadedCount= 0;
                for (int i=0; i<mod.loaded.Length; i++)
                {
                    if (mod.loaded[i])
                    {   loadedCount++;   }
                }

                // Each update moves all current module power into construction, and the slot is
                // marked loaded on the update after progress reaches constructCost: with 20 power
                // per update, progress goes 20, 40, 60, then the slot is loaded on the next
                // update.
                if (constructing != -1)
                {
                    if (constructionProgress >= constructCost)
                    {   mod.loaded[constructing]= true; constructionProgress= 0f;   constructing= -1;  }
                    else
                    {   constructionProgress+= mod.currentPower;  mod.currentPower= 0f;   }
                }
                else if (loadedCount < ammoStorage)
                {
                    // Picks the first unloaded slot; no power is taken during the update in which
                    // it is picked.
                    for (int i=0; i<mod.loaded.Length; i++)
                    {
                        if (!mod.loaded[i])
                        {   constructing= i;   break;   }
                    }
                }

                if (launching)
                {
                    if (launchCount>0)
                    {
                        launchTimer -= elapsed;
                        if (launchTimer <= 0f)
                        {
                            // The next launch waits a random 0.02 to 0.22 seconds.
                            launchTimer= (float)(RANDOM.NextDouble()*0.2 + 0.02);
                            // A failed launch means no slot is loaded, which ends the volley even
                            // if launches remain.
                            if (this.tryLaunchOne(mod))
                            {   launchCount--;   }
                            else
                            {   launching= false;   }
                        }
                    }
                    else
                    {   launching= false;   }
                }

                // The timer is reset to zero, not reduced by one, so leftover time past each
                // second is dropped.
                statusTimer += elapsed;
                if (statusTimer >= 1f)
                {   statusTimer= 0f; this.sendStatus(mod);   }
            }
        }

        void sendStatus(OgreSystem mod)
        {
            // Writes order 3, the slot count as Int32 and one byte per slot, which is the layout
            // parse case 3 reads.
            MemoryStream m= new MemoryStream(mod.loaded.Length + 1);
            using (BinaryWriter w= new BinaryWriter(m))
            {
                w.Write((byte)3);
                w.Write(mod.loaded.Length);
                for (int i=0; i<mod.loaded.Length; i++)
                {   w.Write(mod.loaded[i]);   }
            }

            sendToExterior(m.ToArray(), mod.cosm);
        }

        /// <summary>
        /// Checks at most loaded.Length slots starting at nextSpot and wraps to 0 at the end; with
        /// 4 slots, nextSpot 2 and only slot 0 loaded, it checks 2 and 3, fires slot 0 and leaves
        /// nextSpot at 1. It returns false after a full pass with nothing loaded.
        /// </summary>
        bool tryLaunchOne(OgreSystem mod)
        {
            for (int i=0; i<mod.loaded.Length; i++)
            {
                if (nextSpot>= mod.loaded.Length) {   nextSpot= 0;   }
                if (mod.loaded[nextSpot])
                {
                    mod.loaded[nextSpot]= false;

                    int actual= nextSpot%mod.spots.Length;
                    MemoryStream m= new MemoryStream(33);
                    using(BinaryWriter w= new BinaryWriter(m))
                    {
                        // Order 1 with the spot's X and Y, which parse case 1 turns into an aimed
                        // shot.
                        w.Write((byte)1);
                        w.Write(mod.spots[actual].X);
                        w.Write(mod.spots[actual].Y);
                    }
                    sendToExterior(m.ToArray(), mod.cosm);

                    nextSpot++;
                    return true;
                }
                else {   nextSpot++;   }
            }
            return false;
        }

        /// <summary>
        /// Source rectangle of this spell's tile within spellTipArt.
        /// </summary>
        Rectangle icon= new Rectangle(72, 0, 72, 32);
        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            batch.Draw(SCREEN_MANAGER.spellTipArt, offset, icon, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0f);

            // Pips zigzag: each step moves 2 right and alternately 5 up or down, giving (3,10),
            // (5,5), (7,10), (9,5) from the offset; an unloaded slot still advances the position,
            // which leaves a gap.
            bool right= true;
            Vector2 rOffset= new Vector2(2f, 5f);   Vector2 lOffset= new Vector2(2f,-5f);
            Vector2 rPos= offset; rPos.X+=3f; rPos.Y+=10f;
            if (extLoadedInfo != null)
            {
                for (int i=0; i<extLoadedInfo.Length; i++)
                {
                    if (extLoadedInfo[i])
                    {   batch.Draw(SCREEN_MANAGER.GameArt[95], rPos, color);   }

                    if (right)
                    {   rPos += lOffset;   }
                    else
                    {   rPos+= rOffset;   }
                    right= !right;
                }
            }
        }
    }
}
