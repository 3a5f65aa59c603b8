/*
 * Lays out the navigation screen's on-screen interface from the current screen size and
 * CONFIG.uiScale, and rebuilds the full-screen render targets at that size. positionThings fills
 * in the anchor points (debuffsStart, buffsStart, the hot bar slots) that placeStatusIcons then
 * uses to lay out buff and debuff icons, so it has to run before placeStatusIcons. disposeTargets
 * releases the render targets; positionThings calls it before creating new ones, and Shutdown
 * calls it on exit. sectorChange moves the camera when the ship crosses sectors, and
 * updateMouseAction reduces two mouse snapshots to a single MouseAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CoOpSpRpG;

namespace CoOpSpRpG
{
    public partial class VNavigationRev3 : Screen
    {

        /// <summary>
        /// Every position here is fixed when the method runs, from screenWidth/screenHeight, the
        /// viewport and CONFIG.uiScale. If the size or scale changes, these values are stale until
        /// the method runs again. Widgets, the minimap and the clickables are created anew on each
        /// call and replace the earlier instances.
        /// </summary>
        private void positionThings()
        {
            // If either dimension is zero or negative, nothing is changed. That includes the
            // render targets, so any existing ones are kept.
            if (screenWidth > 0 && screenHeight > 0)
            {
                if (!CONFIG.hardwareCursor)
                {
                    SCREEN_MANAGER.game.IsMouseVisible = false;
                }
                else
                {
                    SCREEN_MANAGER.game.IsMouseVisible = true;
                }

                // Clamps the camera's minimum distance to at least 400; for example, a configured
                // value of 250 becomes 400.
                minScale = Math.Max(400, CONFIG.minCameraDist);
                // The routes widget's height comes from the viewport height, not screenHeight; for
                // example, a 1080 viewport at uiScale 1 gives 1080 - 500 = 580.
                this.widget_routes = new WidgetRoutes(this.screenWidth, (int)(SCREEN_MANAGER.Device.Viewport.Height - 500 * CONFIG.uiScale));
                widgetRadialMenu = new WidgetRadialMenu((ushort)PROCESS_REGISTER.currentCosm.routes);
                this.widget_routes.setInactives(PROCESS_REGISTER.currentCosm.routes);
                this.screenCenter = new Vector2(this.screenWidth / 2, this.screenHeight / 2);
                // Each text box sits 5 scaled pixels left of and 3 above its text position, so the
                // text lands inside the box frame.
                this.budgetPos = new Vector2(this.screenCenter.X - 280 * CONFIG.uiScale, SCREEN_MANAGER.Device.Viewport.Height - 35 * CONFIG.uiScale);
                this.budgetBox.position = new Vector2(this.screenCenter.X - 285 * CONFIG.uiScale, SCREEN_MANAGER.Device.Viewport.Height - 38 * CONFIG.uiScale);
                this.speedPos = new Vector2(this.screenCenter.X + 61 * CONFIG.uiScale, SCREEN_MANAGER.Device.Viewport.Height - 35 * CONFIG.uiScale);
                this.speedBox.position = new Vector2(this.screenCenter.X + 56 * CONFIG.uiScale, SCREEN_MANAGER.Device.Viewport.Height - 38 * CONFIG.uiScale);

                // Places the boost gauge three eighths of the screen height below centre; for
                // example, a height of 1080 puts Y at 540 + 405 = 945. It is then moved left by
                // half the scaled width of art 87 so that it is centred horizontally.
                this.boostGagePos = this.screenCenter;
                this.boostGagePos.Y += 3 * (screenHeight / 8);
                this.boostGagePos.X -= ((((SCREEN_MANAGER.MenuArt[87].Width/2))) * CONFIG.uiScale);
                // The boost bar is drawn from the same point as the gauge.
                this.boostBarPos = this.boostGagePos;

                // Anchors the fire-mode widget to the left edge, 300 scaled pixels above the
                // bottom.
                fireModeWidget.position = new Vector2(0, screenHeight - (300 * CONFIG.uiScale));
                minimap = new MiniMap();

                // Art 99 is pinned to the bottom-right corner. The scoop, travel and docking glows
                // and the speed label and text below are all offsets from this point, so moving it
                // moves the whole group.
                this.speedUnderPos = new Vector2(this.screenWidth - (SCREEN_MANAGER.MenuArt[99].Width * CONFIG.uiScale), this.screenHeight - (SCREEN_MANAGER.MenuArt[99].Height * CONFIG.uiScale));
                this.scoopGlowPos = this.speedUnderPos;
                this.scoopGlowPos.X += 79 * CONFIG.uiScale;
                this.scoopGlowPos.Y += 3 * CONFIG.uiScale;
                this.travelGlowPos = speedUnderPos;
                this.travelGlowPos.X -= 5 * CONFIG.uiScale;
                this.travelGlowPos.Y += 14 * CONFIG.uiScale;
                this.dockingGlowPos = speedUnderPos;
                this.dockingGlowPos.X -= 5 * CONFIG.uiScale;
                this.dockingGlowPos.Y += 36 * CONFIG.uiScale;
                this.speedLabelPos = this.speedUnderPos; ;
                this.speedLabelPos.X += 120 * CONFIG.uiScale;
                this.speedLabelPos.Y += 28 * CONFIG.uiScale;
                this.speedTextPos = this.speedUnderPos;
                this.speedTextPos.X += 100 * CONFIG.uiScale;
                this.speedTextPos.Y += 32 * CONFIG.uiScale;

                // Pins the speedometer art to the bottom-right corner, with an extra 5 px
                // horizontal and 17 px vertical margin before scaling.
                this.speedo.position = new Vector2(this.screenWidth - (SCREEN_MANAGER.MenuArt[100].Width +5) * CONFIG.uiScale, this.screenHeight - (SCREEN_MANAGER.MenuArt[100].Height +17)* CONFIG.uiScale);
                this.engineBar.position = this.speedUnderPos;
                this.engineBar.position.X += 10 * CONFIG.uiScale;
                this.engineBar.position.Y += 9 * CONFIG.uiScale;

                // The docking and travel hit boxes are derived from the glow positions set above,
                // so they must be built after those positions. Each is inset by 5 and 4 scaled
                // pixels and measures 80 by 21 scaled pixels.
                this.docking = new Clickable();
                this.docking.region = new Rectangle((int)(this.dockingGlowPos.X + 5 * CONFIG.uiScale), (int)(this.dockingGlowPos.Y + 4 * CONFIG.uiScale), (int)(80 * CONFIG.uiScale), (int)(21 * CONFIG.uiScale));
                this.travel = new Clickable();
                this.travel.region = new Rectangle((int)(this.travelGlowPos.X + 5 * CONFIG.uiScale), (int)(this.travelGlowPos.Y + 4 * CONFIG.uiScale), (int)(80 * CONFIG.uiScale), (int)(21 * CONFIG.uiScale));

                this.scoopClicker = new Clickable();
                // The scoop hit box starts exactly at the scoop glow position and measures 58 by
                // 22 scaled pixels.
                this.scoopClicker.region = new Rectangle((int)this.scoopGlowPos.X, (int)this.scoopGlowPos.Y, (int)(58 * CONFIG.uiScale), (int)(22 * CONFIG.uiScale));
                // The team panel is only placed when a game exists; its X is the screen's right
                // edge.
                if (PLAYER.currentGame != null)
                {
                    PLAYER.currentGame.team.position = new Vector2(this.screenWidth, 300 * CONFIG.uiScale);
                }
                // The prompts are rebuilt from the current key binding tips at indices 18 and 17,
                // so a changed binding shows up on the next call.
                this.dockString = "Press" + CONFIG.keyBindings[18].tip + "to Dock";
                this.undockString = "Press" + CONFIG.keyBindings[17].tip + "to Undock";
                dockStringOffset = new Vector2(56, 8);

                // Stays -1 when there is no console, no systems, or a slot count of zero; this
                // decides which buff/debuff layout branch is used below.
                int finalSpell = -1;
                // The Y worked out here is overwritten two lines down. X is moved left by two and
                // a half scaled slot widths; for example, with a slot width of 40, uiScale 1 and
                // centre X 960, it starts at 860.
                Vector2 hotBarStart = new Vector2(screenCenter.X, screenCenter.Y + (SCREEN_MANAGER.MenuArt[108].Height / 2));
                hotBarStart.X -= (int)(SCREEN_MANAGER.MenuArt[108].Width * 2.5f * CONFIG.uiScale);
                hotBarStart.Y = screenHeight - 24 * CONFIG.uiScale;
                // The first system bracket sits half a slot plus 3 px left of the first slot's
                // position and half a slot plus 10 px above it.
                Vector2 systemPosition = hotBarStart;
                systemPosition.X -= SCREEN_MANAGER.MenuArt[108].Width / 2 * CONFIG.uiScale;
                systemPosition.X -= 3 * CONFIG.uiScale;
                systemPosition.Y -= SCREEN_MANAGER.MenuArt[108].Height / 2 * CONFIG.uiScale;
                systemPosition.Y -= 10 * CONFIG.uiScale;
                systemBracket1 = systemPosition;
                if (PLAYER.currentConsole != null)
                {
                    Vector2 baseOffset = new Vector2(SCREEN_MANAGER.MenuArt[108].Width * CONFIG.uiScale, 0);
                    Vector2 spacing = new Vector2(8 * CONFIG.uiScale, 0);

                    // Every slot is hidden first, so slots beyond the current systemSlotCount stay
                    // hidden. systemSlotCount must not exceed hotBar.Length, or the indexing below
                    // fails.
                    for (int i = 0; i < hotBar.Length; i++)
                    {
                        hotBar[i].visible = false;
                    }
                    if (PLAYER.currentConsole.systems != null)
                    {
                        for (int i = 0; i < PLAYER.currentConsole.systemSlotCount; i++)
                        {
                            // Slot i is placed i steps of (slot width + 8) scaled pixels to the
                            // right; for example, with width 40 at uiScale 1, slot 2 is 96 px from
                            // hotBarStart.
                            hotBar[i].position = hotBarStart + ((baseOffset + spacing) * i);
                            hotBar[i].visible = true;
                            finalSpell = i;
                        }
                    }
                }


                // When there are slots, debuffs start half a slot plus 5 px left of the first slot
                // and buffs start half a slot plus 7 px right of the last, both 16 px higher. The
                // second bracket is aligned so that art 106 ends 3 px past the last slot's right
                // edge.
                if (finalSpell!=-1)
                {
                    debuffsStart = this.hotBar[0].position;
                    buffsStart = this.hotBar[finalSpell].position;
                    debuffsStart.X -= SCREEN_MANAGER.MenuArt[108].Width / 2 * CONFIG.uiScale;
                    debuffsStart.X -= 5 * CONFIG.uiScale;
                    debuffsStart.Y -= 16 * CONFIG.uiScale;
                    buffsStart.X += SCREEN_MANAGER.MenuArt[108].Width / 2 * CONFIG.uiScale;
                    buffsStart.X += 7 * CONFIG.uiScale;
                    buffsStart.Y -= 16 * CONFIG.uiScale;
                    systemPosition = this.hotBar[finalSpell].position;
                    systemPosition.X += SCREEN_MANAGER.MenuArt[108].Width / 2 * CONFIG.uiScale;
                    systemPosition.X -= SCREEN_MANAGER.MenuArt[106].Width * CONFIG.uiScale;
                    systemPosition.X += 3 * CONFIG.uiScale;
                    systemPosition.Y -= SCREEN_MANAGER.MenuArt[108].Height / 2 * CONFIG.uiScale;
                    systemPosition.Y -= 10 * CONFIG.uiScale;
                    systemBracket2 = systemPosition;
                }
                else
                {
                    // With no slots, both lists hang off hotBarStart, a net 12 scaled pixels above
                    // it (up 16, then down 4), split left and right by half a slot width.
                    debuffsStart = hotBarStart - new Vector2(0, 16 * CONFIG.uiScale);
                    buffsStart = hotBarStart - new Vector2(0, 16 * CONFIG.uiScale);
                    debuffsStart.X -= SCREEN_MANAGER.MenuArt[108].Width / 2 * CONFIG.uiScale;
                    debuffsStart.X -= 5 * CONFIG.uiScale;
                    debuffsStart.Y += 4 * CONFIG.uiScale;
                    buffsStart.X += SCREEN_MANAGER.MenuArt[108].Width / 2 * CONFIG.uiScale;
                    buffsStart.X += 7 * CONFIG.uiScale;
                    buffsStart.Y += 4 * CONFIG.uiScale;
                }
                // One 48x48 box per route, spaced 100 px apart and 180 px above debuffsStart.
                // These offsets are not multiplied by uiScale.
                this.routesButtons = new List<Rectangle>();
                for (int i = 0; i < PROCESS_REGISTER.currentCosm.routes; i++)
                {
                    Rectangle box = new Rectangle((int)debuffsStart.X + i * 100, (int)debuffsStart.Y - 180, 48, 48);
                    this.routesButtons.Add(box);
                }
                // For example, a 1920x1080 viewport gives about 1.78.
                aspectRatio = (float)SCREEN_MANAGER.Device.Viewport.Width / (float)SCREEN_MANAGER.Device.Viewport.Height;
                Vector2 viewport = new Vector2(screenWidth, screenHeight);

                // The same screen-size vector goes to the "viewport" parameter of each effect.
                // Parameters[...] returns null for a name the effect lacks, so SetValue would then
                // throw.
                SCREEN_MANAGER.lights.Parameters["viewport"].SetValue(viewport);
                SCREEN_MANAGER.depthTest.Parameters["viewport"].SetValue(viewport);
                SCREEN_MANAGER.shields.Parameters["viewport"].SetValue(viewport);
                SCREEN_MANAGER.arcShader.Parameters["viewport"].SetValue(viewport);
                SCREEN_MANAGER.reflections.Parameters["viewport"].SetValue(viewport);

                SCREEN_MANAGER.spriteBasicViewport.SetValue(viewport);
                // The X scale is 0.5 divided by the aspect ratio and the Y scale is negative; for
                // example, 1920x1080 gives roughly (0.281, -0.5).
                SCREEN_MANAGER.spriteBasicViewportscale.SetValue(new Vector2(0.5f / SCREEN_MANAGER.Device.Viewport.AspectRatio, -0.5f));



                // The heat, capacity and shield bars are anchored at the right edge, at 140, 95
                // and 83 scaled pixels above the bottom. capacityUnderLeft is the left edge of art
                // 192 on the capacity row.
                heatUnderPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height - 140 * CONFIG.uiScale);
                capacityUnderPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height - 95 * CONFIG.uiScale);
                capacityUnderLeft = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - (SCREEN_MANAGER.MenuArt[192].Width * CONFIG.uiScale), SCREEN_MANAGER.Device.Viewport.Height - 95 * CONFIG.uiScale);
                shittyShieldBarPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height - 83 * CONFIG.uiScale);
                // Sets the origins to the centres of arts 185 and 193.
                heatCdotOrigin = new Vector2(SCREEN_MANAGER.MenuArt[185].Width / 2, SCREEN_MANAGER.MenuArt[185].Height / 2);
                capacityDotOrigin = new Vector2(SCREEN_MANAGER.MenuArt[193].Width / 2, SCREEN_MANAGER.MenuArt[193].Height / 2);

                // Each tooltip entry holds an art, an anchor position, an origin within the art,
                // and a hover region. Unlike the elements above, these positions and regions are
                // in unscaled pixels.
                tooltipArray[0].info = SCREEN_MANAGER.MenuArt[176];
                tooltipArray[0].position.X = 0;
                tooltipArray[0].position.Y = SCREEN_MANAGER.Device.Viewport.Height - 30;
                tooltipArray[0].origin.X = 0;
                tooltipArray[0].origin.Y = SCREEN_MANAGER.MenuArt[177].Height + 20;
                tooltipArray[0].region = new Rectangle(0, SCREEN_MANAGER.Device.Viewport.Height - 300, 120, 300);
                tooltipArray[1].info = SCREEN_MANAGER.MenuArt[177];
                tooltipArray[1].position.X = SCREEN_MANAGER.Device.Viewport.Width;
                tooltipArray[1].position.Y = SCREEN_MANAGER.Device.Viewport.Height;
                tooltipArray[1].origin.X = SCREEN_MANAGER.MenuArt[177].Width;
                tooltipArray[1].origin.Y = SCREEN_MANAGER.MenuArt[177].Height + 30;
                tooltipArray[1].region = new Rectangle(SCREEN_MANAGER.Device.Viewport.Width - 137, SCREEN_MANAGER.Device.Viewport.Height - 61, 137, 61);
                tooltipArray[2].info = SCREEN_MANAGER.MenuArt[178];
                tooltipArray[2].position.X = SCREEN_MANAGER.Device.Viewport.Width / 2 - 320;
                tooltipArray[2].position.Y = SCREEN_MANAGER.Device.Viewport.Height;
                tooltipArray[2].origin.X = 0;
                tooltipArray[2].origin.Y = SCREEN_MANAGER.MenuArt[178].Height + 20;
                tooltipArray[2].region = new Rectangle(SCREEN_MANAGER.Device.Viewport.Width / 2 - 250, SCREEN_MANAGER.Device.Viewport.Height - 48, 500, 48);
                tooltipArray[3].info = SCREEN_MANAGER.MenuArt[179];
                tooltipArray[3].position.X = SCREEN_MANAGER.Device.Viewport.Width;
                tooltipArray[3].position.Y = SCREEN_MANAGER.Device.Viewport.Height / 2;
                tooltipArray[3].origin.X = SCREEN_MANAGER.MenuArt[179].Width;
                tooltipArray[3].origin.Y = 140;
                tooltipArray[3].region = new Rectangle(SCREEN_MANAGER.Device.Viewport.Width - 54, SCREEN_MANAGER.Device.Viewport.Height - 600, 54, 200);
                tooltipArray[4].info = SCREEN_MANAGER.MenuArt[204];
                tooltipArray[4].position.X = SCREEN_MANAGER.Device.Viewport.Width;
                tooltipArray[4].position.Y = SCREEN_MANAGER.Device.Viewport.Height - 250;
                tooltipArray[4].origin.X = SCREEN_MANAGER.MenuArt[204].Width;
                tooltipArray[4].origin.Y = 0;
                tooltipArray[4].region = new Rectangle(SCREEN_MANAGER.Device.Viewport.Width - 123, SCREEN_MANAGER.Device.Viewport.Height - 116, 123, 68);
                tooltipArray[5].info = SCREEN_MANAGER.MenuArt[205];
                tooltipArray[5].position.X = SCREEN_MANAGER.Device.Viewport.Width;
                tooltipArray[5].position.Y = SCREEN_MANAGER.Device.Viewport.Height - 400;
                tooltipArray[5].origin.X = SCREEN_MANAGER.MenuArt[205].Width;
                tooltipArray[5].origin.Y = 0;
                tooltipArray[5].region = new Rectangle(SCREEN_MANAGER.Device.Viewport.Width - 123, SCREEN_MANAGER.Device.Viewport.Height - 334, 123, 218);
                tooltipArray[6].info = SCREEN_MANAGER.MenuArt[203];
                tooltipArray[6].position.X = SCREEN_MANAGER.Device.Viewport.Width / 2;
                tooltipArray[6].position.Y = SCREEN_MANAGER.Device.Viewport.Height / 2;
                tooltipArray[6].origin.X = SCREEN_MANAGER.MenuArt[203].Width / 2;
                tooltipArray[6].origin.Y = SCREEN_MANAGER.MenuArt[203].Height / 2;
                // A 0x0 region contains no point, so entry 6 never triggers from hovering.
                tooltipArray[6].region = new Rectangle(0, 0, 0, 0);

                // The back buffer's format is read and then replaced. Diffuse, emission, light and
                // shields use HalfVector4; normal, arcs and clouds use Color; depth uses Vector4.
                PresentationParameters pp = SCREEN_MANAGER.Device.PresentationParameters;
                SurfaceFormat format = pp.BackBufferFormat;
                format = SurfaceFormat.HalfVector4;
                // Releases the previous targets before new ones are made, so repeated calls do not
                // pile up GPU surfaces.
                disposeTargets();
                // Only the diffuse target uses PreserveContents, so its pixels survive being
                // switched away from and back to. The other targets are discarded when they are
                // set again.
                this.diffuseRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.PreserveContents);
                this.normalRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                this.emissionRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                this.depthRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Vector4, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                this.lightRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                this.shieldsRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                this.arcsRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
                this.cloudsRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            }
        }

        /// <summary>
        /// Rebuilds status and statusPhase as parallel lists, in the order of
        /// PLAYER.currentShip.status, so index i in both describes the same effect. It reads
        /// debuffsStart and buffsStart, which positionThings sets, so those must already be placed.
        /// Debuffs grow leftward and buffs grow rightward.
        /// </summary>
        private void placeStatusIcons()
        {
            status.Clear();
            statusPhase.Clear();
            this.debuffCount = 0;
            this.buffCount = 0;

            foreach (StatusEffect se in PLAYER.currentShip.status)
            {
                if (se.isDebuff)
                {
                    // The debuff count is raised before the offset is computed, so the first
                    // debuff sits 34 scaled pixels left of debuffsStart. The buff count is raised
                    // afterwards, so the first buff sits exactly at buffsStart; at uiScale 1,
                    // debuffs fall at -34, -68 and buffs at 0, 34, 68.
                    this.debuffCount += 1;

                    Vector2 offset = debuffsStart;
                    offset.X -= 34 * debuffCount * CONFIG.uiScale;
                    Rectangle icon = new Rectangle((int)offset.X, (int)offset.Y, (int)(32*CONFIG.uiScale), (int)(32*CONFIG.uiScale));
                    status.Add(icon);
                    // The phase is 1 when the timer is 0 and falls to 0 when the timer reaches the
                    // duration. The duration > 0 test avoids dividing by zero, and effects without
                    // a visible timer get 0.
                    if(se.visibleTimer && se.duration >0)
                    {
                        statusPhase.Add(1f - (se.timer / se.duration));
                    }
                    else
                    {
                        statusPhase.Add(0f);
                    }
                    // Because this runs for each debuff, the bracket ends up 2 px up-left of the
                    // last (leftmost) debuff. If there are no debuffs, it keeps its earlier value.
                    debuffBracket = offset;
                    debuffBracket.X -= 2 * CONFIG.uiScale;
                    debuffBracket.Y -= 2 * CONFIG.uiScale;
                }
                else
                {
                    Vector2 offset = buffsStart;
                    offset.X += 34 * buffCount * CONFIG.uiScale;
                    Rectangle icon = new Rectangle((int)offset.X, (int)offset.Y, (int)(32 * CONFIG.uiScale), (int)(32 * CONFIG.uiScale));
                    status.Add(icon);
                    if (se.visibleTimer && se.duration > 0)
                    {
                        statusPhase.Add(1f - (se.timer / se.duration));
                    }
                    else
                    {
                        statusPhase.Add(0f);
                    }
                    this.buffCount++;
                    // Ends up 28 px right of and 2 px above the last (rightmost) buff. If there
                    // are no buffs, it keeps its earlier value.
                    buffBracket = offset;
                    buffBracket.X += 28 * CONFIG.uiScale;
                    buffBracket.Y -= 2 * CONFIG.uiScale;
                }
            }
        }

        /// <summary>
        /// Only diffuseRT is tested, because positionThings creates all of these targets together.
        /// cloudsRT is checked on its own as well. The fields still point at the disposed objects
        /// afterwards.
        /// </summary>
        private void disposeTargets()
        {
            if (this.diffuseRT != null)
            {
                this.diffuseRT.Dispose();
                this.normalRT.Dispose();
                this.emissionRT.Dispose();
                this.depthRT.Dispose();
                this.lightRT.Dispose();
                this.shieldsRT.Dispose();
                this.arcsRT.Dispose();
                if (this.cloudsRT != null)
                {
                    this.cloudsRT.Dispose();
                }
            }
        }

        /// <summary>
        /// Each grid step shifts the camera 200000 units opposite to the change; for example,
        /// moving from (3,5) to (4,5) gives an offset of (-1,0), so X drops by 200000.
        /// </summary>
        public void sectorChange(Point oldGrid, Point newGrid)
        {
            Point offset = oldGrid - newGrid;
            cameraCurrentPos.X += 200000 * offset.X;
            cameraCurrentPos.Y += 200000 * offset.Y;
        }

        /// <summary>
        /// Restores the system cursor and detaches the sector handler. Removing a newly built
        /// delegate works because delegate removal matches on target and method. The method also
        /// drops the fire-mode widget and frees the render targets.
        /// </summary>
        public override void Shutdown()
        {
            cameraTargetLock = false;
            SCREEN_MANAGER.debug1 = "";
            SCREEN_MANAGER.game.IsMouseVisible = true;
            EVENTS.sectorChange -= new SectorChange(sectorChange);
            fireModeWidget = null;
            disposeTargets();
        }

        /// <summary>
        /// Every check runs in turn and the last one that matches wins. The priority is therefore
        /// shift-left-click, then right click, right drag, left drag, left click, left release, and
        /// finally none. An idle frame reports leftRelease. none is only left when the left button
        /// goes down this frame and the right button shows no drag or click; a right click while
        /// left is held reports rightClick.
        /// </summary>
        private void updateMouseAction(MouseState currentMouse, MouseState lastMouse)
        {
            mouseClickState = MouseAction.none;
            if (currentMouse.LeftButton == ButtonState.Released)
            {
                mouseClickState = MouseAction.leftRelease;
            }
            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed)
            {
                mouseClickState = MouseAction.leftClick;
            }
            if (currentMouse.LeftButton == ButtonState.Pressed && lastMouse.LeftButton == ButtonState.Pressed)
            {
                mouseClickState = MouseAction.leftDrag;
            }
            if (currentMouse.RightButton == ButtonState.Pressed && lastMouse.RightButton == ButtonState.Pressed)
            {
                mouseClickState = MouseAction.rightDrag;
            }
            if (currentMouse.RightButton == ButtonState.Released && lastMouse.RightButton == ButtonState.Pressed)
            {
                mouseClickState = MouseAction.rightClick;
            }

            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed)
            {
                // Shift is read from the live keyboard state, not from a snapshot passed in by the
                // caller.
                if (Keyboard.GetState().IsKeyDown(Keys.LeftShift))
                {
                    mouseClickState = MouseAction.shiftLeftClick;
                }
            }

        }

    }
}
