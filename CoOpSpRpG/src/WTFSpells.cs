/*
 * Spell and skill behaviour for ship systems and crew consumables. The spells split their work
 * across two queues. The exterior side (exteriorUpdate, with ship, session and console) turns a
 * key press into a request sent with sendToInterior. The interior side (interiorUpdate, with the
 * module) checks and spends the module's power, then answers with sendToExterior, and the exterior
 * side parses that answer into animations or projectiles. Each shown message starts with a type
 * byte: 10 is a request, 1 a firing event and 3 a charge fraction, sent about once a second and
 * drawn as the icon's bar; UseConsumable applies patch and extinguish items.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class InhibitorPulseSpell : SystemSpell
    {
        /// <summary>
        /// Source rectangle within spellTipArt for the button, drawn at CONFIG.uiScale by iconDraw.
        /// </summary>
        private Rectangle icon = new Rectangle(72, 192, 72, 32);
        /// <summary>
        /// Seconds accumulated on the interior side since the last status message; it is reset to
        /// zero rather than reduced, so any overshoot past 1 is dropped.
        /// </summary>
        private float statusTimer;
        /// <summary>
        /// Charge fraction from the last type 3 message, normally currentPower / capacity;
        /// statusOut returns it and iconDraw scales the bar width by it.
        /// </summary>
        public float charge;
        /// <summary>
        /// Passed to each InhibitorPulseCharge created in parse.
        /// </summary>
        public float range = 8500f;
        /// <summary>
        /// Set by setKeyState on a press and consumed by the next handleInput, so several presses
        /// between updates produce a single request.
        /// </summary>
        private bool activationRequested;

        public InhibitorPulseSpell()
        {
            typeFlag = SpellTypeFlag.inhibitor_pulse;
        }

        public override float statusOut()
        {
            return charge;
        }

        /// <summary>
        /// Only presses are recorded; a release never clears a pending request.
        /// </summary>
        public override void setKeyState(bool pressed)
        {
            if (pressed)
                activationRequested = true;
        }

        /// <summary>
        /// Handles at most one queued message per call, then sends any pending request. An
        /// exception while parsing, such as a truncated message, drops that message and the update
        /// continues.
        /// </summary>
        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {
            byte[] bytes;
            if (toExterior.TryDequeue(out bytes))
            {
                try { parse(bytes, session, source, console, context); }
                catch { }
            }
            handleInput(source, session, console);
        }

        private void handleInput(Ship source, BattleSession session, Console console)
        {
            if (activationRequested)
            {
                activationRequested = false;
                // The request is the bare type byte 10 with no payload; the interior side decides
                // whether the pulse fires.
                MemoryStream stream = new MemoryStream(1);
                using (BinaryWriter writer = new BinaryWriter(stream))
                    writer.Write((byte)10);

                sendToInterior(stream.ToArray(), source, session);
            }
        }

        /// <summary>
        /// Type 1 starts the pulse animation at the module's home position sent by the interior
        /// side, aimed at the console's current aim; type 3 updates the stored charge. Other types
        /// are read and ignored.
        /// </summary>
        private void parse(byte[] data, BattleSession session, Ship source, Console console, byte context)
        {
            using (MemoryStream stream = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                uint type = reader.ReadByte();
                switch (type)
                {
                    case 1:
                        Vector2 powerpos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                        // The local named charge hides the field, which is why case 3 writes
                        // through this.charge.
                        InhibitorPulseCharge charge = new InhibitorPulseCharge(console.aim, powerpos, session, source, range);
                        charge.visible = true;
                        session.animations.Add(charge);
                        break;
                    case 3:
                        this.charge = reader.ReadSingle();
                        break;
                }
            }
        }

        /// <summary>
        /// Expects module to be an InhibitorPulse. The pulse fires only when currentPower has
        /// reached capacity and then drains all of it, unlike the projectile spells, which subtract
        /// a use cost.
        /// </summary>
        public override void interiorUpdate(float elapsed, Module module)
        {
            InhibitorPulse mod = module as InhibitorPulse;
            byte[] bytes;
            if (toInterior.TryDequeue(out bytes))
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    if (reader.ReadByte() == 10)
                        if (mod.functioning && mod.currentPower >= mod.capacity)
                        {
                            mod.currentPower = 0;
                            MemoryStream outputstream = new MemoryStream();
                            using (BinaryWriter writer = new BinaryWriter(outputstream))
                            {
                                writer.Write((byte)1);
                                // The module's home position becomes the powerpos that case 1 of
                                // parse reads.
                                writer.Write(mod.home.X);
                                writer.Write(mod.home.Y);
                            }
                            sendToExterior(outputstream.ToArray(), mod.cosm);
                        }
                }
            }

            // Example: with elapsed 0.4 per call the timer goes 0.4, 0.8, 1.2, so a status goes
            // out every third call and the timer restarts at 0.
            statusTimer += elapsed;
            if (statusTimer >= 1f)
            {
                statusTimer = 0f;
                sendStatus(mod);
            }
        }

        private void sendStatus(InhibitorPulse mod)
        {
            MemoryStream outputStream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(outputStream))
            {
                writer.Write((byte)3);
                // Fraction of full power; for example, currentPower 50 of capacity 200 gives 0.25,
                // which fills a quarter of the bar in iconDraw.
                writer.Write(mod.currentPower / mod.capacity);
            }
            sendToExterior(outputStream.ToArray(), mod.cosm);
        }

        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            batch.Draw(CoOpSpRpG.SCREEN_MANAGER.spellTipArt, offset, icon, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0f);
            // The bar sits 1 by 27 unscaled units from the icon's corner and is scaled like the
            // icon, so it stays aligned at any uiScale.
            Vector2 chagApos = offset;
            chagApos.X += (1 * CONFIG.uiScale);
            chagApos.Y += (27 * CONFIG.uiScale);
            Rectangle chagARect = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[107].Height);
            // Cropping the source rectangle instead of scaling the sprite shows only the left part
            // of the bar; a 70 pixel wide texture with charge 0.5 draws 35 pixels.
            chagARect.Width = (int)((float)SCREEN_MANAGER.MenuArt[107].Width * charge);
            batch.Draw(SCREEN_MANAGER.MenuArt[107], chagApos, chagARect, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0f);
        }
    }

    public class BurstRailgunSpell : SystemSpell
    {

    }

    public class WarheadConversionSpell : SystemSpell
    {
        private Rectangle icon = new Rectangle(72, 192, 72, 32);
    }

    /// <summary>
    /// Reuses ProjectilSpell's key handling, cooldown and exteriorUpdate, which calls this parse
    /// through the virtual method. It replaces the module side and draws a charge animation instead
    /// of spawning a bullet.
    /// </summary>
    public class WarpLanceSpell : ProjectilSpell
    {
        public override void interiorUpdate(float elapsed, Module module)
        {
            // Expects module to be a FissionTorpedos.
            FissionTorpedos mod = module as FissionTorpedos;
            byte[] bytes;
            if (toInterior.TryDequeue(out bytes))
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    if (reader.ReadByte() == 10)
                    {
                        // The aim point is read before the power check, so the whole request is
                        // consumed whether or not it fires.
                        Vector2 target = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                        // Only useCost is spent, so with capacity 100 and useCost 25 a full module
                        // can fire up to four shots.
                        if (mod.functioning && mod.currentPower >= mod.useCost)
                        {
                            mod.currentPower -= mod.useCost;
                            MemoryStream outputstream = new MemoryStream();
                            using (BinaryWriter writer = new BinaryWriter(outputstream))
                            {
                                // Layout: type 1, aim X and Y, module home X and Y, then the
                                // module rotation; parse reads the first four values as floats in
                                // that order.
                                writer.Write((byte)1);
                                writer.Write(target.X);
                                writer.Write(target.Y);
                                writer.Write(mod.home.X);
                                writer.Write(mod.home.Y);
                                writer.Write(mod.rotation);
                            }
                            sendToExterior(outputstream.ToArray(), mod.cosm);
                        }
                    }
                }
            }

            statusTimer += elapsed;
            if (statusTimer >= 1f)
            {
                statusTimer = 0f;
                sendStatus(mod);
            }
        }

        protected override void parse(byte[] data, BattleSession session, Ship source, Console console, byte context)
        {
            using (MemoryStream stream = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                uint type = reader.ReadByte();
                switch (type)
                {
                    case 1:
                        Vector2 targetPos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                        Vector2 powerpos = new Vector2(reader.ReadSingle(), reader.ReadSingle());

                        // Consumes one byte following the four floats without using it.
                        reader.ReadByte();
                        // No animation is created when context is 1; status messages in case 3
                        // still apply.
                        if (context != 1)
                        {
                            Matrix rot = Matrix.CreateRotationZ(source.rotationAngle);
                            // Converts the module position from ship art space to world space:
                            // offset by artCenter minus artOrigin, rotate by the ship angle, then
                            // add the ship position. With zero offset, powerpos (10, 0) at angle
                            // π/2 rotates to (0, 10) before the ship position is added.
                            Vector2 loc = Vector2.Transform(powerpos + (source.artCenter - source.artOrigin), rot) + source.position;
                            SpinalLanceCharge charge = new SpinalLanceCharge(loc, powerpos, session, source);
                            charge.visible = true;
                            PLAYER.currentSession.animations.Add(charge);
                        }
                        break;
                    case 3:
                        // Writes the charge field inherited from ProjectilSpell, which statusOut
                        // and iconDraw read.
                        charge = reader.ReadSingle();
                        break;
                }
            }
        }

        private void sendStatus(FissionTorpedos mod)
        {
            MemoryStream outputStream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(outputStream))
            {
                writer.Write((byte)3);
                writer.Write(mod.currentPower / mod.capacity);
            }
            sendToExterior(outputStream.ToArray(), mod.cosm);
        }
    }

    /// <summary>
    /// Base for aimed shots. Key presses become requests carrying the console aim, and a one second
    /// client-side cooldown limits how often they are sent. Firing messages spawn a bullet at a
    /// ship-relative position; subclasses supply interiorUpdate and may replace parse and
    /// spawnProjectile.
    /// </summary>
    public class ProjectilSpell : SystemSpell
    {
        private Rectangle icon = new Rectangle(0, 448, 72, 32);
        protected float statusTimer;
        protected float charge;
        /// <summary>
        /// Seconds until another request may be sent; set to 1 when a request goes out and counted
        /// down by exteriorUpdate.
        /// </summary>
        private float cooldown;
        private bool activationRequested;

        public ProjectilSpell()
        {
            typeFlag = SpellTypeFlag.projectile;
        }

        public override float statusOut()
        {
            return charge;
        }

        public override void setKeyState(bool pressed)
        {
            if (pressed)
                activationRequested = true;
        }

        protected void handleInput(Ship source, BattleSession session, Console console)
        {
            if (activationRequested)
            {
                activationRequested = false;

                // No request is sent while boostStage is non-zero; the press is still consumed and
                // no cooldown starts.
                if (source.boostStage == 0)
                {
                    MemoryStream outputstream = new MemoryStream();
                    using (BinaryWriter writer = new BinaryWriter(outputstream))
                    {
                        writer.Write((byte)10);
                        writer.Write(console.aim.X);
                        writer.Write(console.aim.Y);
                    }
                    sendToInterior(outputstream.ToArray(), source, session);
                    // The cooldown starts as soon as the request is sent, whether or not the
                    // module then has enough power to fire.
                    cooldown = 1f;
                }
            }
        }

        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {
            byte[] bytes;
            if (toExterior.TryDequeue(out bytes))
            {
                try { parse(bytes, session, source, console, context); }
                catch { }
            }

            // Presses made during the cooldown are discarded, not kept. With elapsed 0.25 the
            // cooldown goes 1, 0.75, 0.5, 0.25, 0, so input is ignored for four calls and accepted
            // on the fifth.
            if (cooldown <= 0)
                handleInput(source, session, console);
            else
            {
                cooldown -= elapsed;
                activationRequested = false;
            }
        }

        protected virtual void parse(byte[] data, BattleSession session, Ship source, Console console, byte context)
        {
            using (MemoryStream stream = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                uint type = reader.ReadByte();
                switch (type)
                {
                    case 1:
                        // Only the second float pair is used as the spawn point; in WarpOrbSpell's
                        // message that pair is the module's home position and the first pair is
                        // the aim point.
                        Vector2 source_power_pos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                        Vector2 targetPos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                        
                        // Consumes one byte after the four floats without using it.
                        reader.ReadByte();
                        if (context != 1)
                        {
                            Matrix rot = Matrix.CreateRotationZ(source.rotationAngle);
                            
                            // Same ship-art-to-world transform as in WarpLanceSpell.parse, applied
                            // to the second float pair.
                            Vector2 loc = Vector2.Transform(targetPos + (source.artCenter - source.artOrigin), rot) + source.position;
                            spawnProjectile(source, loc, session);
                        }
                        break;
                    case 3:
                        charge = reader.ReadSingle();
                        break;
                }
            }
        }

        /// <summary>
        /// Launches along the ship's heading, not toward the aim point.
        /// </summary>
        protected virtual void spawnProjectile(Ship source, Vector2 position, BattleSession session)
        {
            Matrix rot = Matrix.CreateRotationZ(source.rotationAngle);

            Bullet bullet = BULLETBAG.makeBullet(TurretType.x_x_warpOrb);
            bullet.sourceFaction = source.faction;
            bullet.rotationAngle = source.rotationAngle;
            bullet.velocity = Vector2.Zero;
            // Velocity is (sin θ, -cos θ) times speed, since cos(θ + π) = -cos θ; angle 0 moves
            // toward negative Y and π/2 toward positive X.
            bullet.velocity.X = ((float)Math.Sin((double)bullet.rotationAngle)) * bullet.speed;
            bullet.velocity.Y = ((float)Math.Cos(bullet.rotationAngle + Math.PI)) * bullet.speed;
            bullet.position = position;
            bullet.grid = source.grid;
            // Adding the ship's velocity makes the shot inherit the ship's motion.
            bullet.velocity += source.velocity;

            session.localFireShot(bullet);
            // If the bullet has an animation, it is registered with the session and placed at the
            // bullet's starting position.
            if (bullet.anim != null)
            {
                session.animations.Add(bullet.anim);
                bullet.anim.position = bullet.position;
            }
        }

        public override void interiorUpdate(float elapsed, Module module)
        {
        }

        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            batch.Draw(CoOpSpRpG.SCREEN_MANAGER.spellTipArt, offset, icon, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0f);
            Vector2 chagApos = offset;
            chagApos.X += (1 * CONFIG.uiScale);
            chagApos.Y += (27 * CONFIG.uiScale);
            Rectangle chagARect = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[107].Height);
            chagARect.Width = (int)((float)SCREEN_MANAGER.MenuArt[107].Width * charge);
            batch.Draw(SCREEN_MANAGER.MenuArt[107], chagApos, chagARect, color, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0f);
        }
    }

    /// <summary>
    /// Orb projectile fired from an LRDSystem module; it relies on ProjectilSpell's parse to place
    /// the orb at the module.
    /// </summary>
    public class WarpOrbSpell : ProjectilSpell
    {
        private Rectangle icon = new Rectangle(0, 448, 72, 32);

        public WarpOrbSpell()
        {
            typeFlag = SpellTypeFlag.warpOrb;
        }

        /// <summary>
        /// Same steps as the base spawnProjectile: a warp orb bullet along the ship heading, plus
        /// the ship's velocity.
        /// </summary>
        protected override void spawnProjectile(Ship source, Vector2 position, BattleSession session)
        {
            Matrix rot = Matrix.CreateRotationZ(source.rotationAngle);

            Bullet bullet = BULLETBAG.makeBullet(TurretType.x_x_warpOrb);
            bullet.sourceFaction = source.faction;
            bullet.rotationAngle = source.rotationAngle;
            bullet.velocity = Vector2.Zero;
            bullet.velocity.X = ((float)Math.Sin((double)bullet.rotationAngle)) * bullet.speed;
            bullet.velocity.Y = ((float)Math.Cos(bullet.rotationAngle + Math.PI)) * bullet.speed;
            bullet.position = position;
            bullet.grid = source.grid;
            bullet.velocity += source.velocity;

            session.localFireShot(bullet);
            if (bullet.anim != null)
            {
                session.animations.Add(bullet.anim);
                bullet.anim.position = bullet.position;
            }
        }

        public override void interiorUpdate(float elapsed, Module module)
        {
            // Expects module to be an LRDSystem; apart from that the handling matches
            // WarpLanceSpell.interiorUpdate.
            LRDSystem mod = module as LRDSystem;
            byte[] bytes;
            if (toInterior.TryDequeue(out bytes))
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    if (reader.ReadByte() == 10)
                    {
                        Vector2 target = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                        if (mod.functioning && mod.currentPower >= mod.useCost)
                        {
                            mod.currentPower -= mod.useCost;
                            MemoryStream outputstream = new MemoryStream();
                            using (BinaryWriter writer = new BinaryWriter(outputstream))
                            {
                                // The home X and Y written here are the second float pair that the
                                // base parse uses as the spawn point.
                                writer.Write((byte)1);
                                writer.Write(target.X);
                                writer.Write(target.Y);
                                writer.Write(mod.home.X);
                                writer.Write(mod.home.Y);
                                writer.Write(mod.rotation);
                            }
                            sendToExterior(outputstream.ToArray(), mod.cosm);
                        }
                    }
                }
            }

            statusTimer += elapsed;
            if (statusTimer >= 1f)
            {
                statusTimer = 0f;
                sendStatus(mod);
            }
        }

        private void sendStatus(LRDSystem mod)
        {
            MemoryStream outputStream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(outputStream))
            {
                writer.Write((byte)3);
                writer.Write(mod.currentPower / mod.capacity);
            }
            sendToExterior(outputStream.ToArray(), mod.cosm);
        }
    }

    /// <summary>
    /// Applies consumables: patch queues a repair effect on the cosm's ship, and extinguish sets
    /// burning to 0 on every non-null tile. Items are recognised only when their exact type is
    /// Consumable.
    /// </summary>
    public class UseConsumable : Skill
    {
        public override void activate(Crew source, MicroCosm cosm, Vector2 target)
        {
            // Comparing GetType excludes subclasses of Consumable.
            if (source.heldItem.GetType() == typeof(Consumable))
            {
                Consumable c = source.heldItem as Consumable;
                // Clears every inventory slot that holds this same item, so the used item leaves
                // all slots that reference it.
                if (source.inventory != null)
                    for (int q = 0; q < source.inventory.Length; q++)
                        if (source.inventory[q] == c)
                            source.inventory[q] = null;

                switch (c.action)
                {
                    case ConsumableType.patch:
                        // Duration and rate come from the item itself here, while the inventory
                        // paths below use the fixed values 60 and 20.
                        cosm.ship.newEffects.Enqueue(new RepairingEffect(c.duration, c.pixelsPersec));
                        break;
                    case ConsumableType.extinguish:
                        for (int q = 0; q < cosm.tiles.Length; q++)
                            if (cosm.tiles[q] != null)
                                cosm.tiles[q].burning = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Forwards the target to the session with a null second argument; nothing is applied
        /// locally.
        /// </summary>
        public override void netActivate(Crew source, MicroCosm cosm, Vector2 target, BattleSessionSC session)
        {
            session.itemActivation(target, null);
        }

        /// <summary>
        /// On a BattleSessionSC session, the slot is only passed to the session, the sound plays
        /// and true is returned; the effect and removal are left to that session. In every other
        /// case the effect is applied here.
        /// </summary>
        public override bool useFromInventory(Crew source, MicroCosm cosm, int slot, InventoryItem item, BattleSession session)
        {
            if (session != null)
                if (session.GetType() == typeof(BattleSessionSC))
                {
                    (session as BattleSessionSC).itemActivation(slot);

                    if (CONFIG.sound)
                        SCREEN_MANAGER.GameSounds[1].play();

                    return true;
                }

            // Slot -1 means no inventory slot, and the item is reported as unused.
            if (slot == -1)
                return false;

            if (item.GetType() == typeof(Consumable))
            {
                try
                {
                    switch ((item as Consumable).action)
                    {
                        case ConsumableType.patch:
                            cosm.ship.newEffects.Enqueue(new RepairingEffect(60f, 20f));
                            break;
                        case ConsumableType.extinguish:
                            for (int q = 0; q < cosm.tiles.Length; q++)
                                if (cosm.tiles[q] != null)
                                    cosm.tiles[q].burning = 0;
                            break;
                    }
                }
                catch
                {
                }
                // Removal comes after the try block, so the item is used up even if applying its
                // effect threw.
                source.removeItemAtSlot(slot);

                if (CONFIG.sound)
                    SCREEN_MANAGER.GameSounds[1].play();

                return true;
            }
            // Non-consumables fall through to the base Skill handling.
            return base.useFromInventory(source, cosm, slot, item, session);
        }

        /// <summary>
        /// Same effect, removal and sound as useFromInventory, but without the branch that forwards
        /// to the session.
        /// </summary>
        public override bool useFromInventoryServer(Crew source, MicroCosm cosm, int slot, InventoryItem item, BattleSession session)
        {
            if (slot == -1)
                return false;

            if (item.GetType() == typeof(Consumable))
            {
                try
                {
                    switch ((item as Consumable).action)
                    {
                        case ConsumableType.patch:
                            cosm.ship.newEffects.Enqueue(new RepairingEffect(60f, 20f));
                            break;
                        case ConsumableType.extinguish:
                            for (int q = 0; q < cosm.tiles.Length; q++)
                                if (cosm.tiles[q] != null)
                                    cosm.tiles[q].burning = 0;
                            break;
                    }
                }
                catch
                {
                }
                source.removeItemAtSlot(slot);

                if (CONFIG.sound)
                    SCREEN_MANAGER.GameSounds[1].play();

                return true;
            }
            return base.useFromInventoryServer(source, cosm, slot, item, session);
        }
    }
}
