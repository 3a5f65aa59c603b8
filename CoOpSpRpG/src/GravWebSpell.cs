/*
 * Keeps a channeled graviton web on a targeted ship. A key release toggles the request, the
 * interior side drains power for as long as it stays on, and the exterior side applies a debuff
 * and draws a beam while the target is within 850 units. The two sides talk through byte messages.
 * Type 10 goes from exterior to interior and turns the channel on or off for a target id. Type 1
 * comes back with the active flag plus target and module home, and type 3 carries the power
 * fraction shown by iconDraw. The exterior's active flag changes only when a type-1 message
 * arrives.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class GravWebSpell : SystemSpell
    {
        /// <summary>
        /// Largest distance from the emitter point to the target at which the debuff and beam are
        /// kept.
        /// </summary>
        public const float maxRange = 850;

        /// <summary>
        /// Interior flag for a channel the module is paying for; cleared when power or function
        /// runs out.
        /// </summary>
        private bool requestActive;

        private float statusTimer;

        private float charge;

        /// <summary>
        /// Module home from the last activation message, used to find the beam's emitter point on
        /// the ship.
        /// </summary>
        private Vector2 homeSpot = Vector2.Zero;

        private Vector2 target = Vector2.Zero;

        /// <summary>
        /// A single effect instance, built in the constructor and reused for every application.
        /// </summary>
        private StatusEffect debuff;

        /// <summary>
        /// Fade-in level of the beam, from 0 to 1; reset whenever the beam stops.
        /// </summary>
        private float visualPhase;

        /// <summary>
        /// Beam tint, which is multiplied again by visualPhase when drawn.
        /// </summary>
        private Color color = new Color(75, 150, 185, 50) * 0.15f;

        /// <summary>
        /// Exterior view of whether the interior has the channel running; set only from type-1
        /// messages.
        /// </summary>
        private bool active;

        /// <summary>
        /// Ship looked up from the last type-1 message; it keeps its old value when the id is not
        /// in the session.
        /// </summary>
        private Ship targetShip;

        /// <summary>
        /// Set on a key release and consumed by handleInput.
        /// </summary>
        private bool toggle;

        /// <summary>
        /// Local on/off state that handleInput flips. It is forced back to false when there is no
        /// ship target or the target leaves range.
        /// </summary>
        public bool toggleState;

        private Rectangle icon;

        private TrailSystem trailSystem;

        /// <summary>
        /// Handle of the beam trail in trailSystem; null means a new trail must be created.
        /// </summary>
        private TrailItem trailRef;

        /// <summary>
        /// Key state from the previous call, used to spot the change from pressed to released.
        /// </summary>
        private bool oldPressed;

        /// <summary>
        /// Power drained per second while the channel is on.
        /// </summary>
        private const float maintainCost = 1;

        /// <summary>
        /// Type 1 picks the first icon and an effect built with 0.5. Type 2 picks the second icon
        /// and 1, and any other value gets the first icon with 1. The trail system is fetched only
        /// when rendering is on, and every use of it sits inside the same check.
        /// </summary>
        public GravWebSpell(ushort type) : base()
        {
            if (CONFIG.rendering)
            {
                trailSystem = PARTICLE.tSystems[12];
            }
            typeFlag = SpellTypeFlag.graviton_web;
            switch (type)
            {
                case 1:
                    icon = new Rectangle(0, 224, 72, 32);
                    debuff = new GravitonWebEffect(0.5f);
                    break;
                case 2:
                    icon = new Rectangle(0, 256, 72, 32);
                    debuff = new GravitonWebEffect(1f);
                    break;
                default:
                    icon = new Rectangle(0, 224, 72, 32);
                    debuff = new GravitonWebEffect(1f);
                    break;
            }
        }

        /// <summary>
        /// Only a press followed by a release counts, so holding the key toggles once, when it is
        /// let go.
        /// </summary>
        public override void setKeyState(bool pressed)
        {
            if (oldPressed && !pressed)
            {
                toggle = true;
            }
            oldPressed = pressed;
        }

        private void DeactiveExterior()
        {
            trailRef = null;
            visualPhase = 0;
        }

        /// <summary>
        /// Handles at most one message per call and drops any that fails to parse. While active
        /// with a known target, the emitter point is module home plus the art center offset,
        /// rotated by the ship angle and moved to the ship's position. The target's distance from
        /// that point decides whether the web is kept or shut down. Input is handled last, after
        /// this range check.
        /// </summary>
        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {
            byte[] input;
            if (toExterior.TryDequeue(out input))
            {
                try
                {
                    parse(input, session, source, console, context);
                }
                catch
                {
                }
            }
            if (active && targetShip != null)
            {
                var mat = Matrix.CreateRotationZ(source.rotationAngle);
                Vector2 spawnPoint = Vector2.Transform(homeSpot + (source.artCenter - source.artOrigin), mat);
                Vector2 spawnPos = source.position + spawnPoint;
                if (Vector2.Distance(targetShip.position, spawnPos) <= GravWebSpell.maxRange)
                {
                    if (CONFIG.rendering)
                    {
                        // The beam fades in over half a second: visualPhase rises by twice the
                        // elapsed time and stops at 1, so 0.25 s gives 0.5.
                        visualPhase += elapsed * 2;
                        if (visualPhase > 1)
                        {
                            visualPhase = 1;
                        }
                        var rotOffset = SCREEN_MANAGER.VectorToAngle(targetShip.position - spawnPos);
                        Vector3 start = new Vector3(spawnPos, 0);
                        Vector3 end = new Vector3(targetShip.position, 0);
                        // A trail is created once and then updated each frame from emitter to
                        // target; the update is skipped while the handle is still null.
                        if (trailRef == null)
                        {
                            trailRef = trailSystem.newTrail(start, rotOffset, 12.5f, color * visualPhase);
                        }
                        if (trailRef != null)
                        {
                            trailSystem.updateTrail(trailRef, start, end, rotOffset, color * visualPhase);
                        }
                    }
                    // The effect is queued only when the target's status does not already contain
                    // it, and refresh is set on every frame in range.
                    if (!targetShip.status.Contains(debuff))
                    {
                        targetShip.newEffects.Enqueue(debuff);
                    }
                    debuff.refresh = true;
                }
                else
                {
                    // Leaving range clears the local toggle and asks the module to stop; active
                    // stays set until the module says otherwise.
                    if (toggleState)
                    {
                        // The stop message has the same layout as a toggle: byte 10, false, then
                        // the target id.
                        MemoryStream writer = new MemoryStream();
                        using (BinaryWriter write = new BinaryWriter(writer))
                        {
                            write.Write((byte)10);
                            write.Write(false);
                            write.Write(targetShip.id);
                        }
                        sendToInterior(writer.ToArray(), source, session);
                    }
                    toggleState = false;
                    DeactiveExterior();
                }
            }
            else
            {
                // Without an active channel or a known target, the beam handle and fade are
                // cleared, so the next activation starts a fresh trail.
                DeactiveExterior();
            }
            handleInput(source, session, console);
        }

        /// <summary>
        /// Each pending toggle flips toggleState and sends it with the current console target's id.
        /// With no target, or one that is not a Ship, nothing is sent and toggleState ends false.
        /// </summary>
        private void handleInput(Ship source, BattleSession session, Console console)
        {
            if (toggle)
            {
                toggle = false;
                toggleState = !toggleState;
                if (console.target != null && console.target is Ship)
                {
                    MemoryStream writer = new MemoryStream();
                    using (BinaryWriter write = new BinaryWriter(writer))
                    {
                        write.Write((byte)10);
                        write.Write(toggleState);
                        write.Write(((Ship)console.target).id);
                    }
                    sendToInterior(writer.ToArray(), source, session);
                }
                else
                {
                    toggleState = false;
                }
            }
        }

        /// <summary>
        /// Type 1 sets active, looks up the target id in session.allShips and reads the module
        /// home; type 3 stores the power fraction. An off message from the interior holds only the
        /// type byte and false. In that case active is set, the following id read runs past the end
        /// and throws, and the catch in exteriorUpdate absorbs it. targetShip and homeSpot keep
        /// their old values.
        /// </summary>
        private void parse(byte[] data, BattleSession session, Ship source, Console console, byte context)
        {
            using (MemoryStream reader = new MemoryStream(data))
            {
                using (BinaryReader read = new BinaryReader(reader))
                {
                    var identity = read.ReadByte();
                    switch (identity)
                    {
                        case 1:
                            active = read.ReadBoolean();
                            var targetId = read.ReadUInt64();
                            if (session.allShips.ContainsKey(targetId))
                            {
                                targetShip = session.allShips[targetId];
                            }
                            homeSpot = new Vector2(read.ReadSingle(), read.ReadSingle());
                            break;
                        case 3:
                            charge = read.ReadSingle();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Treats module as a ChanneledDebuff. A turn-on request is accepted only if the module is
        /// functioning and holds at least one frame of upkeep (maintainCost times elapsed). An
        /// accepted request is echoed back as active with the target id and module home. A refused
        /// request clears requestActive and sends no reply, while a turn-off request always gets an
        /// inactive reply.
        /// </summary>
        public override void interiorUpdate(float elapsed, Module module)
        {
            ChanneledDebuff mod = module as ChanneledDebuff;
            byte[] data;
            if (toInterior.TryDequeue(out data))
            {
                using (MemoryStream reader = new MemoryStream(data))
                {
                    using (BinaryReader read = new BinaryReader(reader))
                    {
                        var comm = read.ReadByte();
                        switch (comm)
                        {
                            case 10:
                                requestActive = read.ReadBoolean();
                                var targetId = read.ReadUInt64();
                                if (requestActive)
                                {
                                    if (mod.functioning && mod.currentPower >= maintainCost * elapsed)
                                    {
                                        MemoryStream writer2 = new MemoryStream();
                                        using (BinaryWriter write = new BinaryWriter(writer2))
                                        {
                                            write.Write((byte)1);
                                            write.Write(true);
                                            write.Write(targetId);
                                            write.Write(mod.home.X);
                                            write.Write(mod.home.Y);
                                        }
                                        sendToExterior(writer2.ToArray(), mod.cosm);
                                    }
                                    else
                                    {
                                        requestActive = false;
                                    }
                                }
                                else
                                {
                                    MemoryStream writer = new MemoryStream();
                                    using (BinaryWriter write = new BinaryWriter(writer))
                                    {
                                        write.Write((byte)1);
                                        write.Write(false);
                                    }
                                    sendToExterior(writer.ToArray(), mod.cosm);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            // Upkeep is charged on every update while the channel is requested, so 0.02 s frames
            // cost 0.02 power each. When a frame cannot be paid, the channel stops and the
            // exterior is told it is inactive.
            if (requestActive)
            {
                float cost = maintainCost * elapsed;
                if (mod.functioning && mod.currentPower >= cost)
                {
                    mod.currentPower -= cost;
                }
                else
                {
                    requestActive = false;
                    MemoryStream writer = new MemoryStream();
                    using (BinaryWriter write = new BinaryWriter(writer))
                    {
                        write.Write((byte)1);
                        write.Write(false);
                    }
                    sendToExterior(writer.ToArray(), mod.cosm);
                }
            }
            statusTimer += elapsed;
            if (statusTimer >= 1)
            {
                statusTimer = 0;
                sendStatus(mod);
            }
        }

        /// <summary>
        /// Charge is current power over capacity.
        /// </summary>
        private void sendStatus(ChanneledDebuff mod)
        {
            MemoryStream writer = new MemoryStream();
            using (BinaryWriter write = new BinaryWriter(writer))
            {
                write.Write((byte)3);
                write.Write(mod.currentPower / mod.capacity);
            }
            sendToExterior(writer.ToArray(), mod.cosm);
        }

        /// <summary>
        /// Same layout as the other spell icons: the icon, then a bar from MenuArt[107] cut to
        /// charge times its width, offset by 1 and 27 scaled by uiScale.
        /// </summary>
        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            batch.Draw(SCREEN_MANAGER.spellTipArt, offset, icon, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

            Vector2 chargeOffset = offset;
            chargeOffset.X += 1 * CONFIG.uiScale;
            chargeOffset.Y += 27 * CONFIG.uiScale;
            var chargeRect = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[107].Height);
            chargeRect.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * charge);
            batch.Draw(SCREEN_MANAGER.MenuArt[107], chargeOffset, chargeRect, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
        }
    }
}
