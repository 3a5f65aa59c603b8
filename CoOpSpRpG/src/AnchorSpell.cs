/*
 * Runs an anchor ability split between the ship's exterior and its interior module. The exterior
 * drives a standby, deploying, active, packing state machine with an animation and status effects;
 * the interior approves requests and drains power. A key release flips toggleState and sends a tag
 * 10 request inward, and the interior answers with tag 1 messages saying whether the anchor may
 * stay on. A refusal makes the exterior back out of deploying or active. Tag 3 status messages set
 * the value drawn as the icon's charge bar.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    public class AnchorSpell : SystemSpell
    {
        /// <summary>
        /// Interior-side flag: while true, power is drained every interior update and the approval
        /// stays in force.
        /// </summary>
        bool requestActive;
        float statusTimer;

        /// <summary>
        /// Fraction drawn as the charge bar's width in iconDraw; written only by tag 3 status
        /// messages.
        /// </summary>
        float charge;
        /// <summary>
        /// Deploying and packing each take 5 units of accumulated elapsed time; the phase fields
        /// hold progress from 0 to 1.
        /// </summary>
        float deployingDuration = 5, deployingPhase = 0;

        float packingDuration = 5, packingPhase = 0;

        /// <summary>
        /// debuff is applied from deploying through packing; buff only while active.
        /// </summary>
        StatusEffect debuff, buff;

        AnchorCharge animation;

        bool active;

        /// <summary>
        /// toggle marks a key release not yet handled; toggleState is a pending flip that the state
        /// machine consumes on a later update.
        /// </summary>
        bool toggle;
        public bool toggleState;

        Rectangle icon;

        TrailSystem trailSystem;

        Color color = new Color(75, 150, 185, 50) * 0.15f;

        AnchorState anchorState;

        Vector2 homeSpot = Vector2.Zero;
        Vector2 target = Vector2.Zero;

        bool oldPressed = false;

        /// <summary>
        /// Elapsed time within the current state, reset on each state change except deploying to
        /// active.
        /// </summary>
        float timer = 0;

        /// <summary>
        /// Power drained per unit of elapsed time while requestActive holds.
        /// </summary>
        const float maintainCost = 1;

        public AnchorSpell(SpellTypeFlag anchorType)
        {
            // Both handled flags get the same icon and a MiningAnchorEffect buff; any other flag
            // leaves typeFlag, icon and buff unassigned here.
            switch (anchorType)
            {
                case SpellTypeFlag.mining_anchor:
                    this.typeFlag = SpellTypeFlag.mining_anchor;
                    this.icon = new Rectangle(0, 224, 72, 32);
                    this.buff = new MiningAnchorEffect();
                    break;
                case SpellTypeFlag.siege_anchor:
                    this.typeFlag = SpellTypeFlag.siege_anchor;
                    this.icon = new Rectangle(0, 224, 72, 32);
                    this.buff = new MiningAnchorEffect();
                    break;
            }

            this.debuff = new AnchoredEffect();
        }

        public override void setKeyState(bool pressed)
        {
            // Fires on the release edge only: the presses true, true, false give exactly one
            // toggle.
            if (oldPressed && !pressed)
                toggle = true;

            oldPressed = pressed;
        }
        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {
            byte[] bytes;
            // At most one queued message is handled per update, and any exception from parse is
            // discarded.
            if (toExterior.TryDequeue(out bytes))
            {
                try { parse(bytes, session, source, console, context); }
                catch { }
            }

            switch (anchorState)
            {
                case AnchorState.standby:
                    if (toggleState)
                    {
                        toggleState = false;
                        // The animation is created on the first deploying update, not here.
                        anchorState = AnchorState.deploying;
                    }

                    if (animation != null)
                        animation.StepExternal(0, session);
                    break;

                case AnchorState.deploying:
                    if (animation == null)
                    {
                        // Created once at homeSpot and never cleared in this class, so later
                        // states reuse it.
                        animation = new AnchorCharge(homeSpot, session, source);
                        animation.visible = true;
                        session.animations.Add(animation);
                    }

                    // A toggle during deploying cancels straight back to standby and restarts the
                    // timer without packing.
                    if (toggleState)
                    {
                        toggleState = false;
                        anchorState = AnchorState.standby;
                        timer = 0;
                    }
                    else
                    {
                        timer += elapsed;
                        // With elapsed 0.016 per update, timer reaches 5 after about 313 updates,
                        // and the phase goes from 0 to 1 over that span.
                        deployingPhase = timer / deployingDuration;

                        // Only enqueued when absent from status, and its timer is reset every
                        // update so it keeps running while deploying.
                        if (!source.status.Contains(debuff))
                            source.newEffects.Enqueue(debuff);
                        debuff.timer = 0;
                        // Completing deployment keeps timer at 5 or above, so active starts with
                        // the animation at full phase.
                        if (timer >= deployingDuration)
                        {
                            deployingPhase = 1;
                            anchorState = AnchorState.active;
                            if (animation != null)
                                animation.FirePulse(session);
                        }

                        if (animation != null)
                            animation.StepExternal(deployingPhase, session);
                    }
                    break;

                case AnchorState.active:
                    // Capped at 5.2, so the phase passed to the animation stops at 1.04. animation
                    // is set here because deploying always creates it first.
                    timer = Math.Min(timer + elapsed, deployingDuration + 0.2f);
                    animation.StepExternal(timer / deployingDuration, session);
                    if (!source.status.Contains(debuff))
                        source.newEffects.Enqueue(debuff);
                    if (!source.status.Contains(buff))
                        source.newEffects.Enqueue(buff);
                    debuff.timer = 0;
                    buff.timer = 0;

                    // A toggle while active starts packing; the animation is snapped to phase 1
                    // before packing runs it back down.
                    if (toggleState)
                    {
                        toggleState = false;
                        anchorState = AnchorState.packing;
                        animation.StepExternal(1, session);
                        timer = 0;
                    }
                    break;

                case AnchorState.packing:
                    // A toggle during packing is consumed and ignored, so packing always runs to
                    // completion.
                    if (toggleState)
                    {
                        toggleState = false;
                    }
                    else
                    {
                        timer += elapsed;
                        packingPhase = timer / packingDuration;

                        if (!source.status.Contains(debuff))
                            source.newEffects.Enqueue(debuff);
                        // The debuff is only refreshed while the remaining packing time exceeds
                        // its duration. For example, with a duration of 2 the resets stop once
                        // timer passes 3, letting the effect run out near the end.
                        if (packingDuration - timer > debuff.duration)
                            debuff.timer = 0;

                        if (animation != null)
                            animation.StepExternal(1 - packingPhase, session);

                        if(timer >= packingDuration)
                        {
                            packingPhase = 0;
                            anchorState = AnchorState.standby;
                            timer = 0;
                        }
                    }
                    break;

                default:
                    break;
            }

            // Runs after the state machine, so a toggle flipped here is acted on during the next
            // update.
            handleInput(source, session, console);
        }
        private void handleInput(Ship source, BattleSession session, Console console)
        {
            if (toggle)
            {
                toggle = false;
                toggleState = !toggleState;
                MemoryStream memStr = new MemoryStream();
                using (BinaryWriter writer = new BinaryWriter(memStr))
                {
                    writer.Write((byte)10);
                    // Asks the interior to keep the anchor on. From standby a flip to true sends
                    // true; from deploying or active a flip to true sends false. Packing always
                    // sends false. A second flip before consumption reverses the request.
                    writer.Write(anchorState != AnchorState.packing && (anchorState == AnchorState.standby) == toggleState);
                }

                sendToInterior(memStr.ToArray(), source, session);
            }
        }

        private void parse(byte[] data, BattleSession session, Ship source, Console console, byte context)
        {
            using (MemoryStream mem = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(mem))
                {
                    switch (reader.ReadByte())
                    {
                        case 1:
                            active = reader.ReadBoolean();
                            // A refusal while deploying or active sets toggleState, which the
                            // state machine turns into a cancel or a start of packing.
                            if (!active && (anchorState == AnchorState.deploying || anchorState == AnchorState.active))
                                toggleState = true;
                            target = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                            homeSpot = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                            break;
                        case 3:
                            charge = reader.ReadSingle();
                            break;
                    }
                }
            }
        }

        public override void interiorUpdate(float elapsed, Module module)
        {
            Anchor mod = module as Anchor;
            byte[] bytes;
            if (toInterior.TryDequeue(out bytes))
            {
                using (MemoryStream mem = new MemoryStream(bytes))
                {
                    using (BinaryReader reader = new BinaryReader(mem))
                    {
                        switch (reader.ReadByte())
                        {
                            case 10:
                                requestActive = reader.ReadBoolean();
                                // A true request from a functioning module is approved with tag 1
                                // true. A false request, or one from a non-functioning module,
                                // gets tag 1 false.
                                if (requestActive)
                                {
                                    // A request on a non-functioning module is cleared and the
                                    // exterior is told it is inactive.
                                    if (mod.functioning)
                                    {
                                        MemoryStream memStr = new MemoryStream();
                                        using (BinaryWriter writer = new BinaryWriter(memStr))
                                        {
                                            writer.Write((byte)1);
                                            writer.Write(true);
                                        }
                                        sendToExterior(memStr.ToArray(), mod.cosm);
                                    }
                                    else
                                    {
                                        requestActive = false;
                                        MemoryStream memStr = new MemoryStream();
                                        using (BinaryWriter writer = new BinaryWriter(memStr))
                                        {
                                            writer.Write((byte)1);
                                            writer.Write(false);
                                        }
                                        sendToExterior(memStr.ToArray(), mod.cosm);
                                    }
                                }
                                else
                                {
                                    MemoryStream memStr = new MemoryStream();
                                    using (BinaryWriter writer = new BinaryWriter(memStr))
                                    {
                                        writer.Write((byte)1);
                                        writer.Write(false);
                                    }
                                    sendToExterior(memStr.ToArray(), mod.cosm);
                                }
                                break;
                        }
                    }
                }
            }

            if (requestActive)
            {
                // With elapsed 0.5 the cost is 0.5. When the module stops functioning or holds
                // less than that, approval is withdrawn and the exterior is told.
                float cost = maintainCost * elapsed;
                if (mod.functioning && mod.currentPower >= cost)
                    mod.currentPower -= cost;
                else
                {
                    requestActive = false;
                    MemoryStream memStr = new MemoryStream();
                    using (BinaryWriter writer = new BinaryWriter(memStr))
                    {
                        writer.Write((byte)1);
                        writer.Write(false);
                    }
                    sendToExterior(memStr.ToArray(), mod.cosm);
                }
            }

            statusTimer += elapsed;
            // Resetting to 0 drops any overshoot: 0.6 plus 0.6 gives 1.2, and the extra 0.2 is
            // lost.
            if (statusTimer >= 1)
            {
                statusTimer = 0;
                sendStatus(mod);
            }
        }

        private void sendStatus(Anchor mod)
        {
            MemoryStream memStr = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(memStr))
            {
                writer.Write((byte)3);
                writer.Write(1);
            }
            sendToExterior(memStr.ToArray(), mod.cosm);
        }

        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            batch.Draw(SCREEN_MANAGER.spellTipArt, offset, icon, color,
                0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            Vector2 pos = offset;
            // The bar sits 1 by 27 unscaled pixels from the icon's corner, scaled like the icon.
            pos.X += 1 * CONFIG.uiScale;
            pos.Y += 27 * CONFIG.uiScale;
            Rectangle bar = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[107].Height);
            // Truncated to whole pixels: with charge 0.5 a 60-pixel-wide bar art shows 30 pixels.
            bar.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * charge);

            batch.Draw(
                SCREEN_MANAGER.MenuArt[107], pos, bar, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
        }
    }
}
