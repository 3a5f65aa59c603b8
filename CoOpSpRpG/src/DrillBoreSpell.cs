/*
 * Runs a drill bore ability split between an exterior side, which reads key input and fires
 * missiles, and an interior side, which checks the module; the two sides exchange byte messages
 * whose first byte is a code. A key press sends code 10 with the console aim inward. The interior
 * answers with code 1 and the same point only if the module is functioning and loaded. The
 * exterior then launches a drill_bore missile at each terrain piece under that point and sends
 * code 20 back, which clears the module's loaded flag. On a timer, the interior reports loaded as
 * code 3, which the exterior keeps for statusOut and the icon.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace CoOpSpRpG
{
    public class DrillBoreSpell : SystemSpell
    {
        /// <summary>
        /// Set by setKeyState and consumed by the next handleInput, so several presses between
        /// updates send a single request.
        /// </summary>
        bool activationRequested = false;

        /// <summary>
        /// Source rectangle in spellTipArt for the icon, 72 by 32, drawn at uiScale.
        /// </summary>
        Rectangle icon = new Rectangle(0, 0, 72, 32);

        /// <summary>
        /// Starts at 95, so the first status message goes out after 5 more units of elapsed time
        /// instead of a full 100.
        /// </summary>
        float statusTimer = 95;

        /// <summary>
        /// Exterior copy of the module's loaded flag, replaced whenever a code 3 status arrives; it
        /// stays true until the first status says otherwise.
        /// </summary>
        bool loaded = true;

        public DrillBoreSpell()
            : base()
        {
            typeFlag = SpellTypeFlag.drillbore;
        }

        /// <summary>
        /// Reports 1 when the last known state is loaded and 0 otherwise, with nothing in between.
        /// </summary>
        public override float statusOut()
        {
            if (loaded)
            {
                return 1f;
            }
            else
            {
                return 0f;
            }
        }

        /// <summary>
        /// Only a press sets the request; a release does not clear it.
        /// </summary>
        public override void setKeyState(bool pressed)
        {
            if (pressed)
            {
                activationRequested = true;
            }
        }

        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {
            byte[] newCommand;
            // At most one queued message is handled per update; any exception while parsing it is
            // swallowed and the message is dropped.
            if (toExterior.TryDequeue(out newCommand))
            {
                try
                {
                    parse(newCommand, session, source, console, context);
                }
                catch
                {
                }
            }

            handleInput(source, session, console);
        }

        void handleInput(Ship source, BattleSession session, Console console)
        {
            if (activationRequested)
            {
                activationRequested = false;
                // The message is code 10 followed by the aim X and Y as two floats, which the
                // interior reads back in that order.
                MemoryStream m = new MemoryStream();
                using (BinaryWriter w = new BinaryWriter(m))
                {
                    w.Write((byte)10);
                    w.Write(console.aim.X);
                    w.Write(console.aim.Y);
                }
                sendToInterior(m.ToArray(),source,session);
            }
        }

        void parse(byte[] data, BattleSession session, Ship source, Console console, byte context)
        {
            using (MemoryStream m = new MemoryStream(data))
            {
                using (BinaryReader r = new BinaryReader(m))
                {
                    uint dataCode = r.ReadByte();

                    switch (dataCode)
                    {
                        case 1://Drill found target
                            // When context is 1, the point is left unread and nothing is fired.
                            if(context != 1){
                                Vector2 targetPosition = new Vector2(r.ReadSingle(),r.ReadSingle());
                                // The same 1 by 1 rectangle at the truncated aim point is used to
                                // query the terrain index and to test each returned box, so only
                                // terrain covering that point is hit; e.g. aim (10.7, -3.2)
                                // becomes the rectangle at (10, -3).
                                Rectangle target = new Rectangle((int)targetPosition.X, (int)targetPosition.Y,1,1);

                                foreach (SpaceTerrain t in session.terrain.GetItems(target))
                                {
                                    if (t.bBox.Intersects(target))
                                    {
                                        // One missile and one code 20 message go out per
                                        // intersecting terrain piece; if no piece covers the
                                        // point, nothing is sent and the module stays loaded.
                                        Missile newMissile = MISSILEBAG.createMissile(MissileType.drill_bore);

                                        newMissile.position = source.position;

                                        newMissile.grid = source.grid;

                                        newMissile.initVelocity(source.rotationAngle);

                                        newMissile.target = t;

                                        newMissile.sourceFaction = source.faction;

                                        session.localFireShot(newMissile);

                                        MemoryStream m2 = new MemoryStream();
                                        using (BinaryWriter w = new BinaryWriter(m2))
                                        {
                                            // Code 20 carries no payload.
                                            w.Write((byte)20);//Toggle
                                        }
                                        sendToInterior(m2.ToArray(), source, session);
                                    }
                                }
                            }
                            break;
                        case 3:
                            loaded = r.ReadBoolean();
                            break;
                        default:
                            break;
                    }

                    
                }
            }
        }

        public override void interiorUpdate(float elapsed, Module module)
        {
            // The module is cast without a check, and the code below assumes it is a DrillBore.
            DrillBore mod = module as DrillBore;

            byte[] newCommand;
            if (toInterior.TryDequeue(out newCommand))
            {
                using (MemoryStream m = new MemoryStream(newCommand))
                {
                    using (BinaryReader r = new BinaryReader(m))
                    {
                        byte dataCode = r.ReadByte();

                        if (dataCode == 10)
                        {
                            Vector2 clickPosition = new Vector2(r.ReadSingle(), r.ReadSingle());

                            // The aim point is echoed back as code 1 only when the module can
                            // fire; otherwise the request is dropped.
                            if (mod.functioning && mod.loaded)
                            {
                                MemoryStream m2 = new MemoryStream();
                                using (BinaryWriter w = new BinaryWriter(m2))
                                {
                                    w.Write((byte)1);
                                    w.Write(clickPosition.X);
                                    w.Write(clickPosition.Y);
                                }
                                sendToExterior(m2.ToArray(), mod.cosm);
                            }
                        }
                        else if (dataCode == 20)
                        {
                            mod.loaded = false;

                            // Pushing the timer past 100 makes the check below send the new
                            // unloaded state on this same update.
                            statusTimer += 100;
                        }
                    }
                }
            }

            // Status goes out each time the accumulated value reaches 100, after which the timer
            // restarts at zero and any excess is discarded.
            statusTimer += elapsed;
            if (statusTimer >= 100)
            {
                statusTimer = 0;
                sendStatus(mod);
            }
        }

        void sendStatus(DrillBore mod)
        {
            MemoryStream m = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(m))
            {
                // Code 3 is followed by one boolean, which the exterior parse stores into loaded.
                w.Write((byte)3);
                w.Write(mod.loaded);
            }
            sendToExterior(m.ToArray(), mod.cosm);
        }
        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            //Draw the icon row
            batch.Draw(SCREEN_MANAGER.spellTipArt, offset, icon, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

            Vector2 barLoc = offset;
            barLoc.X += 1 * CONFIG.uiScale;
            barLoc.Y += 27 * CONFIG.uiScale;

            //Draw the status bar at the bottom
            if (loaded)
            {
                // The bar is the whole MenuArt 107 texture, drawn 1 and 27 scaled units from the
                // icon corner, and only while loaded.
                Rectangle loadBar = new Rectangle(0, 0, SCREEN_MANAGER.MenuArt[107].Width, SCREEN_MANAGER.MenuArt[107].Height);
                batch.Draw(SCREEN_MANAGER.MenuArt[107], barLoc, loadBar, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            }
        }
    }
}
