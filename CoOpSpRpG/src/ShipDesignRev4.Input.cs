/*
 * Turns one frame of keyboard and mouse state into actions on the ship design screen. Widgets and
 * GUI canvases are checked first and raise wasButtonHovered or wasButtonClicked, which then keep
 * clicks from reaching the design grid for the rest of the frame. An open context menu is modal
 * and skips everything else. Otherwise the method handles camera pan, zoom and middle-drag, the
 * keyboard shortcuts, and finally painting, conduit drawing, selection and right-click on the grid
 * cell under the cursor. Edge detection compares against oldState, oldMouse and lastMouse, which
 * are only refreshed at the very end.
 */
#region using statements

using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#endregion

namespace CoOpSpRpG
{
    public partial class ShipDesignRev4 : Screen
    {
        /// <summary>
        /// Runs once per frame with the frame's elapsed time. Every press, release, wheel or
        /// key-release test compares against states saved on the last lines, so an early return
        /// added anywhere above them would leave the previous states stale and make the next frame
        /// repeat or miss edges. The hover flags raised here are also only cleared at the end.
        /// </summary>
        private void updateInput(float elapsed)
        {
            Vector2 mwStart, mwEnd;
            KeyboardState currentState = Keyboard.GetState();
            MouseState ms = Mouse.GetState();
            // A 1x1 rectangle at the cursor in screen pixels, used by the widget codex and the
            // screen-space canvas through their hit tests.
            Rectangle mouseClick = new Rectangle(0, 0, 1, 1);
            currentMouse = ms;
            mouseClick.X = currentMouse.X;
            mouseClick.Y = currentMouse.Y;
            // Idle time keeps growing every frame and is zeroed by the activity test near the end
            // of the method.
            noInput += elapsed;
            // This world position comes from the stored globalProjection and globalView, not from
            // the view matrix rebuilt further down. It feeds the world canvas, the metaData hit
            // tests and the context menu, while the grid cell is picked separately from the
            // rebuilt matrix.
            mouseWorldPos = WaywardExtensions.ToolBox.GetMouseWorld(screenHeight, currentMouse, SCREEN_MANAGER.Device, globalProjection, globalView);
            // The cast truncates toward zero: 12.7 becomes 12 and -3.7 becomes -3.
            mouseWorldClick.X = (int)mouseWorldPos.X;
            mouseWorldClick.Y = (int)mouseWorldPos.Y;

            // Keeps last frame's screen position before mousePos is overwritten with this frame's.
            oldMousePos.X = mousePos.X;
            oldMousePos.Y = mousePos.Y;

            mousePos.X = ms.X;
            mousePos.Y = ms.Y;

            // Alt+Enter fires once, on the first frame the combination is no longer fully held
            // after it was held the frame before. Releasing Enter while keeping Alt toggles, and
            // so does releasing Alt first.
            if (!currentState.IsKeyDown(Keys.Enter) || (!currentState.IsKeyDown(Keys.LeftAlt) && !currentState.IsKeyDown(Keys.RightAlt)))
            {
                if (oldState.IsKeyDown(Keys.Enter))
                {
                    if (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt))
                    {
                        CONFIG.toggleFullScreen();
                    }
                }
            }

            // Each later match overwrites click, so right-button states beat left ones. Left held
            // while right is released this frame gives rightClick, not leftDrag. A fresh left
            // press with right up matches nothing and stays none.
            MouseAction click = MouseAction.none;
            if (currentMouse.LeftButton == ButtonState.Released)
            {
                click = MouseAction.leftRelease;
            }
            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed)
            {
                click = MouseAction.leftClick;
            }
            if (currentMouse.LeftButton == ButtonState.Pressed && lastMouse.LeftButton == ButtonState.Pressed)
            {
                click = MouseAction.leftDrag;
            }
            if (currentMouse.RightButton == ButtonState.Pressed && lastMouse.RightButton == ButtonState.Pressed)
            {
                click = MouseAction.rightDrag;
            }
            if (currentMouse.RightButton == ButtonState.Released && lastMouse.RightButton == ButtonState.Pressed)
            {
                click = MouseAction.rightClick;
            }


            // Runs last, so a shift-click overrides even a right-button result. It polls the
            // keyboard again and only looks at LeftShift.
            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed)
            {
                KeyboardState ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.LeftShift))
                {
                    click = MouseAction.shiftLeftClick;
                }
            }

            // The widget codex sees the screen-space click rectangle and the classified action
            // before any canvas does.
            widgetCodex.Update(elapsed, click, mouseClick, 1);
            // The tooltip is rebuilt from scratch each frame. Only the inspect hover below can set
            // it, and several later checks clear it again, so it never lingers from a previous
            // frame.
            SCREEN_MANAGER.toolTip = null;

            // mouseIndex still holds last frame's value here, because it is recomputed further
            // down. The hover tip needs the inspect tool with neither a colour brush nor a module
            // brush active.
            if (currentToolState == ToolState.inspect && this.brushColor == Color.Transparent && brushMod == null && currentModuleBrush == null && isInBounds(mouseIndex))
            {
                Module mod = null;
                mod = getModuleOn(mouseIndex);
                if (mod != null)
                {
                    // The module is resolved again from the design colour at its first tile's
                    // index, mapped through getBaseRotationColor. Shield modules get no tip.
                    mod = TILEBAG.getModule(TILEBAG.getBaseRotationColor(design[mod.tiles[0].X]));
                    if (mod != null && mod.type != ModuleType.shield)
                    {
                        SCREEN_MANAGER.toolTip = mod.tip;
                        if (SCREEN_MANAGER.toolTip != null)
                        {
                            // This position does not last the frame. Further down it is replaced
                            // by mousePos when no context menu is open, and the tip is cleared
                            // when one is.
                            SCREEN_MANAGER.toolTip._position.X = cameraPos.X + (mousePos.X * 16f);
                            SCREEN_MANAGER.toolTip._position.Y = cameraPos.Y + (mousePos.Y * 16f);
                        }
                    }
                }
            }
            // Hovering the stats panel hides the tip, but only while the game window is active.
            if (Game1.instance.IsActive && statsMenu.region.Contains(currentMouse.X, currentMouse.Y))
            {
                SCREEN_MANAGER.toolTip = null;
            }
            // Screen-space elements are hit-tested with mouseClick. mouseCheck only runs while the
            // window is active, but update runs every frame either way. Any hovered element raises
            // wasButtonHovered, which keeps clicks from reaching the grid for the rest of the
            // frame.
            foreach (GuiElement element in baseCanvas)
            {
                if (Game1.instance.IsActive)
                {
                    element.mouseCheck(mouseClick, click);
                }
                element.update(elapsed, mouseClick, click);
                if (element.mouseOver)
                {
                    wasButtonHovered = true;
                    SCREEN_MANAGER.toolTip = null;
                }
            }
            // Same as the screen canvas, but elements here are hit-tested with the truncated world
            // position instead of screen pixels.
            foreach (GuiElement element in worldCanvas)
            {
                if (Game1.instance.IsActive)
                {
                    element.mouseCheck(mouseWorldClick, click);
                }
                element.update(elapsed, mouseWorldClick, click);
                if (element.mouseOver)
                {
                    wasButtonHovered = true;
                    SCREEN_MANAGER.toolTip = null;
                }
            }

            // Assumed true and only recomputed when the cursor is on the grid, so it stays true
            // while the cursor is off the design.
            canPlace = true;
            // Zoom moves zoomOutFactor between three stops, 0, 0.5 and 1.0, at 3 units per unit of
            // elapsed time. The destination is picked each frame from the current factor. Zooming
            // out from 0.0 aims at 0.5 and gets there in about 0.17 time units, then 0.5 aims at
            // 1.0, and at 1.0 it clamps at once. Extra wheel notches during a step only re-set the
            // flag, so a single step never skips a stop.
            float zoomDestination = 0.0f;
            if (zoomingOut)
            {
                if (zoomOutFactor < 0.5f)
                {
                    zoomDestination = 0.5f;
                }
                if (zoomOutFactor >= 0.5f)
                {
                    zoomDestination = 1.0f;
                }
                zoomOutFactor = zoomOutFactor + (elapsed * 3);
                if (zoomOutFactor >= zoomDestination)
                {
                    zoomingOut = false;
                    zoomOutFactor = zoomDestination;
                }
            }
            // Zooming in aims at 0.0 from any factor up to 0.5 and at 0.5 from anything above. So
            // 1.0 goes to 0.5, then 0.5 goes to 0.0, and passing the target clamps the factor to
            // it.
            if (zoomingIn)
            {
                if (zoomOutFactor <= 0.5f)
                {
                    zoomDestination = 0.0f;
                }
                if (zoomOutFactor > 0.5f)
                {
                    zoomDestination = 0.5f;
                }
                zoomOutFactor = zoomOutFactor - (elapsed * 3);
                if (zoomOutFactor <= zoomDestination)
                {
                    zoomingIn = false;
                    zoomOutFactor = zoomDestination;
                }
            }

            // The wheel is read after the animation step, so a new notch only starts moving the
            // zoom on the next frame. Holding LeftControl blocks wheel zoom; RightControl does
            // not. Scrolling the other way mid-step swaps the flags, so zooming out at 0.3 and
            // then scrolling in heads back to 0.0.
            if (ms.ScrollWheelValue < oldMouse.ScrollWheelValue)
            {
                KeyboardState ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.LeftControl) == false)
                {
                    zoomingOut = true;
                    zoomingIn = false;
                }
            }
            if (ms.ScrollWheelValue > oldMouse.ScrollWheelValue)
            {
                KeyboardState ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.LeftControl) == false)
                {
                    zoomingOut = false;
                    zoomingIn = true;
                }
            }

            // Same screen position as mouseClick. It is used for the buttons, the history previews
            // and the module menu.
            Rectangle mouseDot = new Rectangle(ms.X, ms.Y, 1, 1);

            // The hold time is compared with 0.2 when a multiselect drag ends, to decide whether
            // that release plays a sound.
            if (isLeftMouseHeld)
            {
                leftMousePressedTime = leftMousePressedTime + elapsed;
            }

            // Updates every button's hover state for display. Whether a button blocks the grid is
            // decided separately, below.
            foreach (Clickable b in buttons)
            {
                b.hover(mouseDot);
            }
            // Hovering a history preview blocks grid input. Releasing the left button over one
            // picks its colour, and break then skips the remaining previews, including their hover
            // update, for this frame.
            foreach (ModSelector b in this.historyPreviews)
            {
                if (b.hover(mouseDot))
                {
                    wasButtonHovered = true;
                    SCREEN_MANAGER.toolTip = null;
                    if (ms.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
                    {
                        this.selectModSelectorByColor(ref b.color);
                        wasButtonClicked = true;
                        break;
                    }
                }
            }
            // While a context menu is open, everything in the else branch is skipped until it
            // closes: panning, zoom height, shortcuts, grid editing and the idle test. The menu
            // gets the world-space click plus a screen point projected from the world position
            // with Y negated.
            if (this.activeMenu != null)
            {
                SCREEN_MANAGER.toolTip = null;
                this.activeMenu.hover(mouseWorldClick, WaywardExtensions.ToolBox.GetDesignToScreen(SCREEN_MANAGER.Device, new Vector2(mouseWorldPos.X, -mouseWorldPos.Y), this.globalProjection, this.globalView));
                // Any left release closes the menu, even when processClick returns null. A
                // selection is only applied for a non-null pick whose callback node is a
                // MountMenu.
                if (ms.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
                {
                    string pick = this.activeMenu.processClick(mouseWorldClick);
                    if (pick != null && this.menuCallback != null && menuCallback.type == MetaNodeType.MountMenu)
                    {
                        MountMenu mmenu = (menuCallback as MountMenu);
                        mmenu.select(pick);
                        SCREEN_MANAGER.GameSounds[97].play();
                    }
                    this.activeMenu = null;
                    this.menuCallback = null;
                    this.redraw = true;
                }
            }
            else
            {
                // wasButtonClicked is raised whenever the cursor is merely over a visible button,
                // pressed or not. That alone stops mount menus from opening and blocks grid edits
                // this frame.
                foreach (Clickable b in buttons)
                {
                    if (b.visible && mouseDot.Intersects(b.region))
                    {
                        wasButtonClicked = true;
                        SCREEN_MANAGER.toolTip = null;
                    }
                }
                // The as cast turns any hovered element that is not a ModSelector into null.
                ModSelector s = modMenu.hover(mouseDot) as ModSelector;
                if (s != null)
                {
                    wasButtonHovered = true;
                }
                // With no menu open, the tip is placed at the cursor's screen position.
                if (SCREEN_MANAGER.toolTip != null)
                {
                    SCREEN_MANAGER.toolTip.position = mousePos;
                }

                // Everything in this block happens on the frame the left button is released.
                if (ms.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
                {
                    // isPlacementBlocked is raised when a press commits a conduit path. It is only
                    // cleared on release, so painting cannot resume within the same press.
                    this.isPlacementBlocked = false;
                    if (!wasButtonClicked)
                    {
                        // There is no break, so every node whose region holds the world click is
                        // visited. If several mount menus overlap, the last one in metaData wins.
                        // Once activeMenu is set, the modal branch takes over from the next frame.
                        foreach (MetaNode t in this.metaData)
                        {
                            if (mouseWorldClick.Intersects(t.region))
                            {
                                if (t.type == MetaNodeType.MountMenu)
                                {
                                    MountMenu m = t as MountMenu;
                                    activeMenu = m.getMenu();
                                    this.menuCallback = m;
                                    SCREEN_MANAGER.GameSounds[97].play();
                                }
                            }
                        }
                    }
                    // Clicking the selector that is already selected turns it off and drops the
                    // brush. Clicking another moves the glow to it and loads its module through
                    // pickModuleByColor. disableModuleUnlocking runs in both cases.
                    if (s != null)
                    {
                        if (s == this.selected)
                        {
                            if (this.selected != null)
                            {
                                this.selected.glow = false;
                            }
                            this.clearSelectedModuleBrush();
                            SCREEN_MANAGER.GameSounds[104].play();
                        }
                        else
                        {
                            if (this.selected != null)
                            {
                                this.selected.glow = false;
                            }
                            this.selected = s;
                            this.pickModuleByColor(ref this.selected.color);
                            this.selected.glow = true;
                            SCREEN_MANAGER.GameSounds[100].play();
                        }
                        disableModuleUnlocking();
                    }

                }

                // Each held pan key adds round(1600 * elapsed). Opposite keys cancel, while WASD
                // and the arrows add up. At elapsed 1/60, 26.67 rounds to 27 per key, so D plus
                // Right moves 54.
                if (currentState.IsKeyDown(Keys.D))
                {
                    cameraPos.X = cameraPos.X + (float)Math.Round(1600 * elapsed);
                }
                if (currentState.IsKeyDown(Keys.A))
                {
                    cameraPos.X = cameraPos.X - (float)Math.Round(1600 * elapsed);
                }
                if (currentState.IsKeyDown(Keys.S))
                {
                    cameraPos.Y = cameraPos.Y + (float)Math.Round(1600 * elapsed);
                }
                if (currentState.IsKeyDown(Keys.W))
                {
                    cameraPos.Y = cameraPos.Y - (float)Math.Round(1600 * elapsed);
                }
                if (currentState.IsKeyDown(Keys.Right))
                {
                    cameraPos.X = cameraPos.X + (float)Math.Round(1600 * elapsed);
                }
                if (currentState.IsKeyDown(Keys.Left))
                {
                    cameraPos.X = cameraPos.X - (float)Math.Round(1600 * elapsed);
                }
                if (currentState.IsKeyDown(Keys.Down))
                {
                    cameraPos.Y = cameraPos.Y + (float)Math.Round(1600 * elapsed);
                }
                if (currentState.IsKeyDown(Keys.Up))
                {
                    cameraPos.Y = cameraPos.Y - (float)Math.Round(1600 * elapsed);
                }
                // Clamping comes before the view is built, so the matrix below and the drag warp
                // both use the clamped cameraPos.
                this.ClampCamera();
                float zFactor = WaywardExtensions.ToolBox.easeInEaseOut(1.0f, 4.0f, zoomOutFactor);
                // 1/tan(π/8) is about 2.414. With zFactor 1 and screenHeight 1080, zpos is about
                // 2.414 * 540 ≈ 1304, and zFactor scales it linearly. The trailing * 1 changes
                // nothing.
                zpos = (float)(1 / Math.Tan(MathHelper.Pi / 8f)) * (screenHeight / 2) * 1 * zFactor;
                // The camera looks straight down the Z axis at cameraPos offset by screenCenter.
                // This local matrix drives the drag math, grid picking and the input buffer; it is
                // not written back to globalView here.
                Vector3 camTarget = new Vector3(cameraPos.X + screenCenter.X, cameraPos.Y + screenCenter.Y, 0);
                Matrix viewMatrix = Matrix.CreateLookAt(new Vector3(camTarget.X, camTarget.Y, zpos), camTarget, Vector3.Up);

                // On a middle press the world point under the cursor is stored with Y negated. The
                // cursor is then warped to that point's screen position, so the drag is measured
                // from a point both conversions agree on.
                if (ms.MiddleButton == ButtonState.Pressed && oldMouse.MiddleButton == ButtonState.Released)
                {
                    this.isDraggingCamera = true;
                    calculateWorldCoordinate(ref ms, ref viewMatrix, out mwStart.X, out mwStart.Y);
                    this.dragStartWorldPos.X = mwStart.X;
                    this.dragStartWorldPos.Y = -mwStart.Y;
                    int dx, dy;
                    calculateScreenCoordinate(this.dragStartWorldPos, ref viewMatrix, out dx, out dy);
                    Mouse.SetPosition(dx, dy);
                }
                // Releasing the middle button ends the drag and calls SnapCamera.
                if (ms.MiddleButton == ButtonState.Released && oldMouse.MiddleButton == ButtonState.Pressed)
                {
                    this.isDraggingCamera = false;
                    this.SnapCamera();
                }
                // Each held frame takes the world delta from the drag start to the cursor, flips
                // X, adds it to the camera and clamps. The view is then rebuilt and the cursor
                // warped back to where the drag start now shows, so each frame's delta only covers
                // the movement since the last warp. Grid picking and the input buffer below see
                // this rebuilt view.
                if (ms.MiddleButton == ButtonState.Pressed && oldMouse.MiddleButton == ButtonState.Pressed)
                {
                    if (this.isDraggingCamera)
                    {
                        calculateWorldCoordinate(ref ms, ref viewMatrix, out mwEnd.X, out mwEnd.Y);
                        mwEnd.X = mwEnd.X;
                        mwEnd.Y = -mwEnd.Y;
                        Vector2 mDelta = mwEnd - this.dragStartWorldPos;
                        mDelta.X = mDelta.X * -1;
                        cameraPos = cameraPos + mDelta;
                        ClampCamera();

                        camTarget = new Vector3(cameraPos.X + screenCenter.X, cameraPos.Y + screenCenter.Y, 0);
                        viewMatrix = Matrix.CreateLookAt(new Vector3(camTarget.X, camTarget.Y, zpos), camTarget, Vector3.Up);
                        int dx, dy;
                        calculateScreenCoordinate(this.dragStartWorldPos, ref viewMatrix, out dx, out dy);
                        Mouse.SetPosition(dx, dy);
                    }
                }
                // Trimming happens before the append, so the list can hold inputStateBufferLength
                // + 1 records. With a length of 10, a count of 11 drops to 10 and goes back to 11.
                if (this.inputStateBuffer.Count > this.inputStateBufferLength)
                {
                    this.inputStateBuffer.RemoveAt(0);
                }
                // Stores this frame's elapsed time, mouse, keys and view. Freehand conduit drawing
                // reads the second-last entry to recover the grid cell from the last time this
                // branch ran.
                this.inputStateBuffer.Add(new InputStateRecord(elapsed, ms, currentState, viewMatrix));
                // Undo fires when Z is released, if either Control key is down on that frame.
                if (currentState.IsKeyUp(Keys.Z) && oldState.IsKeyDown(Keys.Z))
                {
                    if (currentState.IsKeyDown(Keys.LeftControl) || currentState.IsKeyDown(Keys.RightControl))
                    {
                        undo();
                    }
                }

                // The visible tile range uses 16 units per tile with a two-tile margin before the
                // start, and the cast truncates toward zero. cameraPos.X 100 gives 6 - 2 = 4, and
                // -40 gives -2 - 2 = -4, then 0. The end is taken from the start before it is
                // clamped, so raising a negative start to 0 does not widen the range.
                drawXStart = (int)(cameraPos.X / 16f) - 2;
                drawYStart = (int)(cameraPos.Y / 16f) - 2;
                drawXEnd = drawXStart + screenXSize;
                drawYEnd = drawYStart + screenYSize;
                if (drawXStart < 0)
                {
                    drawXStart = 0;
                }
                if (drawYStart < 0)
                {
                    drawYStart = 0;
                }
                if (drawXEnd > designWidth)
                {
                    drawXEnd = designWidth;
                }
                if (drawYEnd > designHeight)
                {
                    drawYEnd = designHeight;
                }

                // Releasing X without Control toggles mirroring. Ctrl+X is cut, handled below.
                // symmetryMode.glow, which single-module mirroring reads, and mirrorOn, which
                // module-brush mirroring reads, are set to the same value. The "Mirror ON" element
                // inside "top menu" is synced when both are found.
                if (oldState.IsKeyDown(Keys.X))
                {
                    if (currentState.IsKeyDown(Keys.X) == false)
                    {
                        if (currentState.IsKeyDown(Keys.LeftControl) == false && currentState.IsKeyDown(Keys.RightControl) == false)
                        {
                            symmetryMode.glow = !symmetryMode.glow;
                            this.mirrorOn = symmetryMode.glow;
                            GuiElement sym = this.baseCanvas.Find(x => x.name == "top menu");
                            if (sym != null)
                            {
                                GuiElement s1 = sym.elementList.Find(x => x.name == "Mirror ON");
                                if (s1 != null)
                                {
                                    s1.state = this.mirrorOn;
                                }
                            }
                            SCREEN_MANAGER.GameSounds[97].play();
                        }
                    }
                }

                // On release, E steps forward and Q steps back. With an armor or shield brush they
                // cycle through the tile brushes; otherwise they rotate the current brush.
                if (oldState.IsKeyDown(Keys.E))
                {
                    if (currentState.IsKeyDown(Keys.E) == false)
                    {
                        if(this.isArmorShieldBrushCurrent())
                        {
                            this.SetNextTileBrush();
                        }
                        else
                        {
                            this.nextRotation();
                        }
                    }
                }

                if (oldState.IsKeyDown(Keys.Q))
                {
                    if (currentState.IsKeyDown(Keys.Q) == false)
                    {
                        if (this.isArmorShieldBrushCurrent())
                        {
                            this.SetPreviousTileBrush();
                        }
                        else
                        {
                            this.prevRotation();
                        }
                    }
                }

                // The grid cell comes from this frame's mouse and the local view, which already
                // includes any drag this frame. The -1 defaults mark it as off the grid.
                int mouseDesignX = -1, mouseDesignY = -1;
                calculateGridCoordinate(ref ms, ref viewMatrix, out mouseDesignX, out mouseDesignY);
                // An else-if chain, so at most one clipboard action runs per frame, in the order
                // cut, copy, paste. Control is read on the release frame.
                bool ctrlHeld = currentState.IsKeyDown(Keys.LeftControl) || currentState.IsKeyDown(Keys.RightControl);
                if (oldState.IsKeyDown(Keys.X) && currentState.IsKeyDown(Keys.X) == false && ctrlHeld)
                {
                    cutCurrentSelection();
                }
                else if (oldState.IsKeyDown(Keys.C) && currentState.IsKeyDown(Keys.C) == false && ctrlHeld)
                {
                    copyCurrentSelection();
                }
                else if (oldState.IsKeyDown(Keys.V) && currentState.IsKeyDown(Keys.V) == false && ctrlHeld)
                {
                    this.pasteSelection();
                }
                // Delete acts only in multiselect, with a non-empty selection and the cursor not
                // over any UI. Each stored index is turned into x and y using designWidth as the
                // row stride, then cleared with a null module.
                if (oldState.IsKeyDown(Keys.Delete))
                {
                    if (currentState.IsKeyDown(Keys.Delete) == false)
                    {
                        if (!wasButtonClicked && !wasButtonHovered && this.currentToolState == ToolState.multiselect && selectedIndices.Count > 0)
                        {
                            int tx, ty;
                            // ToArray takes a snapshot, so changes to selectedIndices during the
                            // removals cannot disturb the loop.
                            foreach (int at in selectedIndices.ToArray())
                            {
                                TILE_HELPERS.getTileXY(at, this.designWidth, out tx, out ty);
                                antiPlaceModTiles(null, tx, ty);
                            }
                        }
                    }
                }
                // Space is handled by priority: first it commits a pending conduit path, otherwise
                // it drops the active brush, otherwise it does what the current tool asks for.
                if (oldState.IsKeyDown(Keys.Space) && currentState.IsKeyUp(Keys.Space) && !wasButtonClicked && !wasButtonHovered)
                {
                    if (this.isPathingConduits())
                    {
                        this.finishConduits();
                        this.endPathingConduits();
                    }
                    else if (this.currentModuleBrush != null || this.brushColor != Color.Transparent)
                    {
                        this.clearSelectedModuleBrush();
                        SCREEN_MANAGER.GameSounds[104].play();
                    }
                    else
                    {
                        if (currentToolState == ToolState.inspect || currentToolState == ToolState.eyedropper)
                        {
                            if (tryPickModuleColorOn(mouseDesignX, mouseDesignY))
                            {
                                SCREEN_MANAGER.GameSounds[100].play();
                            }
                            else
                            {
                                SCREEN_MANAGER.GameSounds[101].play();
                            }
                        }
                        if (currentToolState == ToolState.multiselect)
                        {
                            if (tryPickModuleColorOn(mouseDesignX, mouseDesignY))
                            {
                                SCREEN_MANAGER.GameSounds[100].play();
                            }
                            else
                            {
                                SCREEN_MANAGER.GameSounds[101].play();
                            }
                        }
                        // Audio is switched off around ToolToInspect so the switch makes no sound.
                        // The inspect button's state is then set by hand to match.
                        if (currentToolState == ToolState.unlock)
                        {
                            isAudioEnabled = false;
                            ToolToInspect(null);
                            isAudioEnabled = true;
                            this.inspectButton.state = true;
                        }
                    }
                }
                // Debug shortcuts need both Control keys held at once and CONFIG.debugDesign on.
                // Each fires when its key is released.
                if (currentState.IsKeyDown(Keys.LeftControl) && currentState.IsKeyDown(Keys.RightControl))
                {
                    if (oldState.IsKeyDown(Keys.T))
                    {
                        if (currentState.IsKeyUp(Keys.T))
                        {
                            if (CONFIG.debugDesign)
                            {
                                // For every TrackIndicator, the tile is found by integer division
                                // of its region by the tile size, so region.X 96 with tileWidth 16
                                // gives column 6. The module is placed there only if testPlacement
                                // allows it.
                                Color tc = new Color(127, 127, 70);
                                Module tm = TILEBAG.getModule(tc);
                                int tx = -1, ty = -1;
                                foreach (MetaNode n in this.metaData)
                                {
                                    TrackIndicator tk = n as TrackIndicator;
                                    if (tk != null)
                                    {
                                        tx = tk.region.X / this.tileWidth;
                                        ty = tk.region.Y / this.tileHeight;
                                        if (testPlacement(tm, tx, ty))
                                        {
                                            placeModTiles(tc, tm, tx, ty, false, false);
                                        }
                                    }
                                }
                                SCREEN_MANAGER.GameSounds[1].play();
                            }
                        }
                    }
                    if (oldState.IsKeyDown(Keys.G))
                    {
                        if (currentState.IsKeyUp(Keys.G))
                        {
                            if (CONFIG.debugDesign)
                            {
                                // Every armor tile is cleared and then re-laid as the T1 armor
                                // colour where testPlacement passes. A tile that fails the test
                                // stays cleared.
                                Color atc = TILEBAG.getT1ArmorTileColor();
                                Module tm = TILEBAG.getModule(atc);
                                int tx = -1, ty = -1;
                                for (int i = 0; i < design.Length; i++)
                                {
                                    TILE_HELPERS.getTileXY(i, this.designWidth, out tx, out ty);
                                    if (TILEBAG.isAnyArmorTileColor(ref design[i]))
                                    {
                                        antiPlaceModTiles(tm, tx, ty);
                                        if (testPlacement(tm, tx, ty))
                                        {
                                            placeModTiles(atc, tm, tx, ty, false, false);
                                        }
                                    }
                                }
                                SCREEN_MANAGER.GameSounds[1].play();
                            }
                        }
                    }
                    if (oldState.IsKeyDown(Keys.H))
                    {
                        if (currentState.IsKeyUp(Keys.H))
                        {
                            if (CONFIG.debugDesign)
                            {
                                // Same as the T1 pass, but each armor tile is re-laid with the T2
                                // armor colour.
                                Color btc = TILEBAG.getT2ArmorTileColor();
                                Module tm = TILEBAG.getModule(btc);
                                int tx = -1, ty = -1;
                                for (int i = 0; i < design.Length; i++)
                                {
                                    TILE_HELPERS.getTileXY(i, this.designWidth, out tx, out ty);
                                    if (TILEBAG.isAnyArmorTileColor(ref design[i]))
                                    {
                                        antiPlaceModTiles(tm, tx, ty);
                                        if (testPlacement(tm, tx, ty))
                                        {
                                            placeModTiles(btc, tm, tx, ty, false, false);
                                        }
                                    }
                                }
                                SCREEN_MANAGER.GameSounds[1].play();
                            }
                        }
                    }
                }

                // Tiles are stored row-major: with designWidth 100, cell (5,3) is index 305. Off
                // the grid the index is -1, and all grid editing below is skipped. Next frame's
                // hover tooltip also reads this value.
                if (mouseDesignX < designWidth && mouseDesignY < designHeight && mouseDesignY >= 0 && mouseDesignX >= 0)
                {
                    mouseIndex = mouseDesignX + (mouseDesignY * designWidth);
                }
                else
                {
                    mouseIndex = -1;
                }
                if (mouseIndex != -1)
                {
                    // brushMod is looked up from brushColor again every frame, so changing the
                    // colour anywhere takes effect here.
                    brushMod = TILEBAG.getModule(this.brushColor);
                    if (symmetryMode.glow)
                    {
                        findMirrorRotation();
                        mirrorMod = TILEBAG.getModule(mirrorColor);
                    }
                    // A module brush works out which of its cells fit at the cursor. The mirror
                    // brush goes on the reflected side: findAltPlaceX, given a single-tile module,
                    // returns the reflected column of the cursor, and subtracting Width - 1 puts
                    // the stamp's right edge on it. Reflected column 40 with Width 3 gives alx 38,
                    // covering columns 38 to 40.
                    if (currentModuleBrush != null)
                    {
                        currentModuleBrush.UpdatePlaceability(this, mouseDesignX, mouseDesignY);
                        if (this.mirrorOn && this.mirrorModuleBrush != null)
                        {
                            Module singleTileModule = TILEBAG.getModule(TILEBAG.getT1ArmorTileColor());
                            int alx = findAltPlaceX(singleTileModule, singleTileModule, mouseDesignX, mouseDesignY, this.reflectionPoint);
                            alx -= this.mirrorModuleBrush.Width - 1;
                            mirrorModuleBrush.UpdatePlaceability(this, alx, mouseDesignY);
                        }
                    }
                    else
                    {
                        // For a single module, canPlace is tested at the cursor.
                        // figureOutMirrorPlacement returns the mirrored column altX and whether it
                        // can be placed, altPlace, after altIndex is reset.
                        canPlace = testPlacement(brushMod, mouseDesignX, mouseDesignY);
                        altIndex = -1;
                        figureOutMirrorPlacement(brushMod, symmetryMode.glow, mouseDesignX, mouseDesignY, out altIndex, out altX, out altPlace);
                    }
                    figureOutModuleBrushOverlaps();
                    // A pending conduit path is re-targeted to the cursor every frame and advanced
                    // again, so the search keeps following the mouse.
                    if (this.isPathingConduits())
                    {
                        this.conduitPathingRequest.setEnd(mouseDesignX, mouseDesignY);
                        this.conduitPathingRequest.advancePath(50);
                    }
                    outOfBounds = false;
                    if (mouseDesignX < designWidth && mouseDesignY < designHeight && mouseDesignY >= 0 && mouseDesignX >= 0)
                    {
                        outOfBounds = false;
                    }
                    else
                    {
                        canPlace = false;
                        outOfBounds = true;
                    }
                    // actionPerformed marks the left button's work for this frame as done, which
                    // stops later fallbacks such as the empty-tile sound. actionPerformed2 does
                    // the same for the right button.
                    bool actionPerformed = false;
                    bool actionPerformed2 = false;

                    if (this.brushColor != Color.Transparent || this.currentModuleBrush != null)
                    {
                        if (ms.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed && !wasButtonClicked && !wasButtonHovered && currentToolState == ToolState.eyedropper && this.brushColor == Color.Transparent && currentModuleBrush == null)
                        {
                            if (tryPickModuleColorOn(mouseDesignX, mouseDesignY))
                            {
                                if (isAudioEnabled)
                                {
                                    SCREEN_MANAGER.GameSounds[100].play();
                                }
                            }
                            else
                            {
                                if (isAudioEnabled)
                                {
                                    SCREEN_MANAGER.GameSounds[101].play();
                                }
                            }
                            actionPerformed = true;
                        }
                        // Runs on every frame the left button is held over the grid with no UI
                        // under it, not just on the press frame.
                        if (ms.LeftButton == ButtonState.Pressed && !wasButtonClicked && !wasButtonHovered)
                        {
                            // Only the first frame of a press can commit or start a conduit path.
                            if (oldMouse.LeftButton == ButtonState.Released)
                            {
                                if (currentToolState == ToolState.inspect || currentToolState == ToolState.empty || currentToolState == ToolState.multiselect)
                                {
                                    isLeftMouseHeld = true;
                                    // A press while a path is pending commits it. advancePath(0)
                                    // runs before the state is read, and tiles are only placed for
                                    // a non-empty path in PathFound. isPlacementBlocked stops the
                                    // drag painting below from adding tiles until release.
                                    if (isPathingConduits())
                                    {
                                        actionPerformed = true;
                                        this.isPlacementBlocked = true;
                                        this.conduitPathingRequest.advancePath(0);
                                        if (conduitPathingRequest.CurrentPath.Count > 0 && conduitPathingRequest.RequestState == PathingRequestState.PathFound)
                                        {
                                            // The path counts as dirty when it has at least two
                                            // entries and the tile at its last entry is currently
                                            // empty.
                                            bool dirty = false;
                                            int dirtyCheck = conduitPathingRequest.CurrentPath.Count - 1;
                                            if (conduitPathingRequest.CurrentPath.Count >= 2 && TILEBAG.isEmptyTileColor(ref design[conduitPathingRequest.CurrentPath[dirtyCheck]]))
                                            {
                                                dirty = true;
                                            }
                                            // Performance settings are switched on around the bulk
                                            // placement and back off afterwards.
                                            powerManager.setPerformanceSettings(true);
                                            bool ecp = false, ecp2 = false;
                                            int mp, mv, icp2, ticp;
                                            // Places from the last entry down to the first,
                                            // testing each cell on its own. With mirroring on, a
                                            // copy goes into the same row at the column returned
                                            // by figureOutMirrorPlacement.
                                            for (int i = conduitPathingRequest.CurrentPath.Count - 1; i >= 0; i--)
                                            {
                                                TILE_HELPERS.getTileXY(conduitPathingRequest.CurrentPath[i], this.designWidth, out mp, out mv);
                                                ecp = testPlacement(brushMod, mp, mv);
                                                placeConduits(ecp, mp, mv);
                                                if (symmetryMode.glow)
                                                {
                                                    figureOutMirrorPlacement(brushMod, symmetryMode.glow, mp, mv, out icp2, out ticp, out ecp2);
                                                    placeConduits2(ecp2, ticp, mv);
                                                }
                                            }
                                            finishConduits();
                                            // For a dirty path, the last entry's tile and its
                                            // mirror are removed. Then the second-to-last entry is
                                            // placed again, then the last, so the final tile is
                                            // laid after its neighbour. For a 5-entry path, index
                                            // 4 is removed, then 3 and 4 are placed.
                                            if (dirty)
                                            {
                                                int dirtyLogic = dirtyCheck - 1;
                                                ecp = false; ecp2 = false;
                                                TILE_HELPERS.getTileXY(conduitPathingRequest.CurrentPath[dirtyCheck], this.designWidth, out mp, out mv);
                                                antiPlaceModTiles(brushMod, conduitPathingRequest.CurrentPath[dirtyCheck]);
                                                if (symmetryMode.glow)
                                                {
                                                    figureOutMirrorPlacement(brushMod, symmetryMode.glow, mp, mv, out icp2, out ticp, out ecp2);
                                                    antiPlaceModTiles(brushMod, ticp, mv);
                                                }
                                                TILE_HELPERS.getTileXY(conduitPathingRequest.CurrentPath[dirtyLogic], this.designWidth, out mp, out mv);
                                                ecp = testPlacement(brushMod, mp, mv);
                                                placeConduits(ecp, mp, mv);
                                                if (symmetryMode.glow)
                                                {
                                                    figureOutMirrorPlacement(brushMod, symmetryMode.glow, mp, mv, out icp2, out ticp, out ecp2);
                                                    placeConduits2(ecp2, ticp, mv);
                                                }
                                                TILE_HELPERS.getTileXY(conduitPathingRequest.CurrentPath[dirtyCheck], this.designWidth, out mp, out mv);
                                                ecp = testPlacement(brushMod, mp, mv);
                                                placeConduits(ecp, mp, mv);
                                                if (symmetryMode.glow)
                                                {
                                                    figureOutMirrorPlacement(brushMod, symmetryMode.glow, mp, mv, out icp2, out ticp, out ecp2);
                                                    placeConduits2(ecp2, ticp, mv);
                                                }
                                            }
                                            powerManager.setPerformanceSettings(false);
                                            statManager.recalculateStats_SelectedModule();
                                            if (isAudioEnabled)
                                            {
                                                SCREEN_MANAGER.GameSounds[98].play();
                                            }
                                        }
                                        // Pathing ends whether or not a path was found, so a press
                                        // discards a search that failed.
                                        endPathingConduits();
                                    }
                                    // Shift plus a press with the conduit brush starts a new path
                                    // at the cursor. This can happen right after a path was ended
                                    // above in the same press. actionPerformed is raised even if
                                    // starting fails, so this press paints nothing. A successful
                                    // start is advanced with advancePath(300) straight away.
                                    if (currentState.IsKeyDown(Keys.LeftShift) || currentState.IsKeyDown(Keys.RightShift))
                                    {
                                        if (isConduitDrawingSelected())
                                        {
                                            actionPerformed = true;
                                            if (!isPathingConduits())
                                            {
                                                if (startPathingConduits(ref brushColor, mouseDesignX, mouseDesignY))
                                                {
                                                    if (isAudioEnabled)
                                                    {
                                                        SCREEN_MANAGER.GameSounds[98].play();
                                                    }
                                                    this.conduitPathingRequest.advancePath(300);
                                                }
                                                else
                                                {
                                                    if (isAudioEnabled)
                                                    {
                                                        SCREEN_MANAGER.GameSounds[101].play();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Freehand conduit drawing joins the cell from the previous buffered
                            // record to the current cell, so a fast mouse leaves no gaps. It needs
                            // at least two records: the current one and the one before it.
                            if (isConduitDrawingSelected() && !isPathingConduits() && !actionPerformed && !isPlacementBlocked && !wasButtonClicked && !wasButtonHovered)
                            {
                                if (inputStateBuffer.Count > 1)
                                {
                                    Point cvs = new Point(mouseDesignX, mouseDesignY);
                                    Point cpts = new Point();
                                    InputStateRecord x = inputStateBuffer[inputStateBuffer.Count - 2];
                                    this.calculateGridCoordinate(ref x.mouseState, ref x.viewMatrix, out cpts.X, out cpts.Y);
                                    int mov2 = Math.Abs(cvs.X - cpts.X) + Math.Abs(cvs.Y - cpts.Y);
                                    if (mov2 >= 0)
                                    {
                                        bool acp = false;
                                        Point delt = cvs - cpts;
                                        // A move with no X change is treated as vertical. For any
                                        // other move the slope dy/dx is computed.
                                        bool im = delt.X == 0;
                                        float slo = 0.0f;
                                        if (!im)
                                        {
                                            slo = (float)delt.Y / (float)delt.X;
                                        }
                                        int ax = cpts.X, ay = cpts.Y;
                                        powerManager.setPerformanceSettings(true);
                                        // If the cursor has not changed cell, only that one cell
                                        // is placed.
                                        if (ax == cvs.X && ay == cvs.Y)
                                        {
                                            int icp2 = -1, tcp = -1;
                                            bool ecp = this.testPlacement(brushMod, ax, ay), ecp2 = false;
                                            this.figureOutMirrorPlacement(brushMod, symmetryMode.glow, ax, ay, out icp2, out tcp, out ecp2);
                                            placeConduits(ecp, ax, ay);
                                            if (ecp) { acp = true; }
                                            if (symmetryMode.glow)
                                            {
                                                placeConduits2(ecp2, tcp, ay);
                                                if (ecp2) { acp = true; }
                                            }
                                        }
                                        else if (im)
                                        {
                                            int stepy = Math.Sign(delt.Y);
                                            for (int ty = ay; ty != cvs.Y; ty += stepy)
                                            {
                                                int icp2 = -1, tcp = -1;
                                                bool ecp = this.testPlacement(brushMod, ax, ty), ecp2 = false;
                                                this.figureOutMirrorPlacement(brushMod, symmetryMode.glow, ax, ty, out icp2, out tcp, out ecp2);
                                                placeConduits(ecp, ax, ty);
                                                if (ecp) { acp = true; }
                                                if (symmetryMode.glow)
                                                {
                                                    placeConduits2(ecp2, tcp, ty);
                                                    if (ecp2) { acp = true; }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Walks one column at a time and adds the slope to an
                                            // accumulator. Each time it reaches magnitude 1, one
                                            // more cell is placed a row further on. From (0,0) to
                                            // (2,3), with slope 1.5, this places (0,0), (0,1),
                                            // (1,1), (1,2) and (1,3); the final column is left
                                            // out.
                                            int stepx = Math.Sign(delt.X);
                                            int stepy = Math.Sign(delt.Y);
                                            float aaccy = slo;
                                            for (int tx = ax; tx != cvs.X; tx += stepx)
                                            {
                                                int icp2 = -1, tcp = -1;
                                                bool ecp = this.testPlacement(brushMod, tx, ay), ecp2 = false;
                                                this.figureOutMirrorPlacement(brushMod, symmetryMode.glow, tx, ay, out icp2, out tcp, out ecp2);
                                                placeConduits(ecp, tx, ay);
                                                if (ecp) { acp = true; }
                                                if (symmetryMode.glow)
                                                {
                                                    placeConduits2(ecp2, tcp, ay);
                                                    if (ecp2) { acp = true; }
                                                }
                                                // Subtracting the slope's sign pulls the accumulator
                                                // toward zero, so negative slopes work too, with
                                                // stepy -1.
                                                for (; Math.Abs(aaccy) >= 1.0f; aaccy -= Math.Sign(slo))
                                                {
                                                    ay += stepy;
                                                    icp2 = -1;
                                                    tcp = -1; ecp = this.testPlacement(brushMod, tx, ay); ecp2 = false;
                                                    this.figureOutMirrorPlacement(brushMod, symmetryMode.glow, tx, ay, out icp2, out tcp, out ecp2);
                                                    placeConduits(ecp, tx, ay);
                                                    if (ecp) { acp = true; }
                                                    if (symmetryMode.glow)
                                                    {
                                                        placeConduits2(ecp2, tcp, ay);
                                                        if (ecp2) { acp = true; }
                                                    }
                                                }
                                                aaccy += slo;
                                            }
                                        }

                                        // At most one placement sound per frame, however many
                                        // cells were laid.
                                        if (acp && isAudioEnabled)
                                        {
                                            SCREEN_MANAGER.GameSounds[98].play();
                                        }
                                    }
                                }
                            }
                            else if (!isPathingConduits() && !actionPerformed && !isPlacementBlocked)
                            {
                                // While held, the module brush stamps on every frame. An undo step
                                // is saved first. isAudioEnabled is switched off during stamping
                                // and restored afterwards, and a single sound follows if anything
                                // was placed.
                                if (currentModuleBrush != null)
                                {
                                    bool acp = false;
                                    actionPerformed = true;
                                    // The dev flag, set when the brush is one of tileBrushes, is
                                    // passed only for the main stamp. The mirror stamp always
                                    // passes false.
                                    bool dev = tileBrushes.Contains(this.currentModuleBrush);
                                    bool aa = isAudioEnabled;
                                    isAudioEnabled = false;
                                    saveUndoStep();
                                    int bx, by;
                                    TILE_HELPERS.getTileXY(mouseIndex, this.designWidth, out bx, out by);
                                    int tdex;
                                    for (int bdx = 0; bdx < currentModuleBrush.Width; bdx++)
                                    {
                                        for (int bdy = 0; bdy < currentModuleBrush.Height; bdy++)
                                        {
                                            // Cache keys use designWidth as the row stride, so
                                            // brush cell (2,1) with designWidth 100 has key 102.
                                            // Only cells present in ColorCache and marked true in
                                            // PlacementCache, which UpdatePlaceability fills, are
                                            // placed.
                                            TILE_HELPERS.getTileIndex(bdx, bdy, this.designWidth, out tdex);
                                            if (currentModuleBrush.ColorCache.ContainsKey(tdex) && currentModuleBrush.PlacementCache.ContainsKey(tdex) && currentModuleBrush.PlacementCache[tdex])
                                            {
                                                acp = true;
                                                placeModTiles(currentModuleBrush.ColorCache[tdex], bdx + bx, bdy + by, dev);
                                            }
                                        }
                                    }
                                    // The mirror stamp is skipped when the two brushes overlap.
                                    // Its origin column is reflected and shifted left by Width -
                                    // 1, and it keeps the same row as the main stamp.
                                    if (mirrorModuleBrush != null && mirrorOn && !areBrushesOverlapping)
                                    {
                                        bx = findMirrorX(bx, reflectionPoint);
                                        bx -= mirrorModuleBrush.Width - 1;
                                        for (int bdx = 0; bdx < mirrorModuleBrush.Width; bdx++)
                                        {
                                            for (int bdy = 0; bdy < mirrorModuleBrush.Height; bdy++)
                                            {
                                                TILE_HELPERS.getTileIndex(bdx, bdy, this.designWidth, out tdex);
                                                if (mirrorModuleBrush.ColorCache.ContainsKey(tdex) && mirrorModuleBrush.PlacementCache.ContainsKey(tdex) && mirrorModuleBrush.PlacementCache[tdex])
                                                {
                                                    acp = true;
                                                    placeModTiles(mirrorModuleBrush.ColorCache[tdex], bdx + bx, bdy + by, false);
                                                }
                                            }
                                        }
                                    }
                                    isAudioEnabled = aa;
                                    if (acp && isAudioEnabled)
                                    {
                                        SCREEN_MANAGER.GameSounds[98].play();
                                    }
                                }
                                // Single-module painting runs on each held frame when the cell
                                // fits and nothing else has acted. The mirror copy goes to altX in
                                // the same row when altPlace is true.
                                if (canPlace && !actionPerformed)
                                {
                                    actionPerformed = true;
                                    placeModTiles(brushColor, brushMod, mouseDesignX, mouseDesignY, true, true);
                                    if (altPlace)
                                    {
                                        placeModTiles(mirrorColor, mirrorMod, altX, mouseDesignY, false, true);
                                    }
                                    if (isAudioEnabled)
                                    {
                                        SCREEN_MANAGER.GameSounds[98].play();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // This branch runs when the left button is up, or held over UI.
                            // Pending conduits are finished on each such frame, and the release
                            // resets the hold tracking.
                            finishConduits();
                            if (ms.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed && isLeftMouseHeld)
                            {
                                leftMousePressedTime = 0.0f;
                                isLeftMouseHeld = false;
                            }
                        }
                        // A right press with a brush goes to processRightClick. actionPerformed2
                        // is raised whatever it returns, so the general right-click handling below
                        // never calls it a second time this frame.
                        if (ms.RightButton == ButtonState.Pressed && !wasButtonClicked && !wasButtonHovered)
                        {
                            actionPerformed2 = true;
                            processRightClick(ref currentState, mouseDesignX, mouseDesignY, ref actionPerformed);
                        }
                    }
                    else
                    {
                        // With no brush active, a press in multiselect starts a rectangle at the
                        // cursor if none is running.
                        if (ms.LeftButton == ButtonState.Pressed && !wasButtonClicked && !wasButtonHovered)
                        {
                            if (oldMouse.LeftButton == ButtonState.Released)
                            {
                                isLeftMouseHeld = true;
                            }
                            if (!isRectangleSelectionActive && currentToolState == ToolState.multiselect)
                            {
                                startDragSelection(new Vector2(mouseDesignX, mouseDesignY));
                                if (isAudioEnabled)
                                {
                                    SCREEN_MANAGER.GameSounds[97].play();
                                }
                            }
                        }
                        if (ms.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed && !wasButtonClicked && !wasButtonHovered)
                        {
                            if (currentToolState == ToolState.unlock)
                            {
                                // A successful unlock plays a sound, queues an alert and rebuilds
                                // the current module category into a fresh loadQueue, so the list
                                // is regenerated after the unlock.
                                if (tryUnlockModuleOn(mouseDesignX, mouseDesignY))
                                {
                                    if (isAudioEnabled)
                                    {
                                        SCREEN_MANAGER.GameSounds[108].play();
                                    }
                                    SCREEN_MANAGER.alerts.Enqueue("Module unlocked");
                                    loadQueue = new Queue<ModSelector>();
                                    modMenu.buildCategory(screenHeight, currentCategory, categories[currentCategory], loadQueue);
                                }
                                else
                                {
                                    if (isAudioEnabled)
                                    {
                                        SCREEN_MANAGER.GameSounds[102].play();
                                    }
                                }
                            }
                            if (currentToolState == ToolState.eyedropper)
                            {
                                if (tryPickModuleColorOn(mouseDesignX, mouseDesignY))
                                {
                                    if (isAudioEnabled)
                                    {
                                        SCREEN_MANAGER.GameSounds[100].play();
                                    }
                                }
                                else
                                {
                                    if (isAudioEnabled)
                                    {
                                        SCREEN_MANAGER.GameSounds[101].play();
                                    }
                                }
                            }
                            // Stopping the rectangle comes before the check below, so that check
                            // sees the state stopDragSelection leaves behind.
                            if (isRectangleSelectionActive)
                            {
                                stopDragSelection();
                            }
                            // The release applies the held tool. Inspect looks at the tile under
                            // the cursor. Multiselect uses selectionStart and selectionEnd,
                            // truncated to ints: Shift adds to the selection, Alt removes from it,
                            // and otherwise the selection is replaced.
                            if (!isRectangleSelectionActive && isLeftMouseHeld)
                            {
                                if (currentToolState == ToolState.inspect)
                                {
                                    actionPerformed = true;
                                    if (inspectTile(new Vector2(mouseDesignX, mouseDesignY)) && isAudioEnabled)
                                    {
                                        SCREEN_MANAGER.GameSounds[97].play();
                                    }
                                }
                                else if (currentToolState == ToolState.multiselect)
                                {
                                    Point selStart = new Point((int)selectionStart.X, (int)selectionStart.Y);
                                    Point selEnd = new Point((int)selectionEnd.X, (int)selectionEnd.Y);
                                    if (currentState.IsKeyDown(Keys.LeftShift) || currentState.IsKeyDown(Keys.RightShift))
                                    {
                                        addToSelection(selStart, selEnd);
                                    }
                                    else if (currentState.IsKeyDown(Keys.LeftAlt) || currentState.IsKeyDown(Keys.RightAlt))
                                    {
                                        removeFromSelection(selStart, selEnd);
                                    }
                                    else
                                    {
                                        selectedIndices.Clear();
                                        addToSelection(selStart, selEnd);
                                    }
                                    // Only holds longer than 0.2 play a sound, so a quick click
                                    // that selects stays silent.
                                    if (leftMousePressedTime > 0.2f && isAudioEnabled)
                                    {
                                        SCREEN_MANAGER.GameSounds[97].play();
                                    }
                                }
                            }
                            if (isLeftMouseHeld)
                            {
                                leftMousePressedTime = 0.0f;
                                isLeftMouseHeld = false;
                            }
                        }
                        // The rectangle's end follows the cursor on every frame it is active,
                        // including the frame it started.
                        if (isRectangleSelectionActive)
                        {
                            updateSelectionEndPoint(new Vector2(mouseDesignX, mouseDesignY));
                        }
                    }
                    // A right release in multiselect with no module brush clears a non-empty
                    // selection and marks the right button as handled.
                    if (ms.RightButton == ButtonState.Released && oldMouse.RightButton == ButtonState.Pressed && !wasButtonClicked && !wasButtonHovered && !actionPerformed2 && currentToolState == ToolState.multiselect && currentModuleBrush == null && selectedIndices.Count > 0)
                    {
                        selectedIndices.Clear();
                        actionPerformed2 = true;
                    }
                    // A right button held over the grid that nothing has handled yet goes to
                    // processRightClick. Its return value decides whether later checks treat the
                    // right button as handled.
                    if (ms.RightButton == ButtonState.Pressed && !wasButtonClicked && !wasButtonHovered && !actionPerformed2)
                    {
                        if (processRightClick(ref currentState, mouseDesignX, mouseDesignY, ref actionPerformed))
                        {
                            actionPerformed2 = true;
                        }
                    }
                    // A fresh left press that nothing acted on, with inspect or empty on an empty
                    // or transparent tile, plays a sound. mouseIndex is inside the grid here
                    // because this whole block needs it.
                    if (ms.LeftButton == ButtonState.Pressed && oldMouse.LeftButton == ButtonState.Released)
                    {
                        if (!actionPerformed && !wasButtonClicked && !wasButtonHovered)
                        {
                            if ((currentToolState == ToolState.inspect || currentToolState == ToolState.empty))
                            {
                                if (TILEBAG.isEmptyTileColor(ref design[mouseIndex]) || design[mouseIndex] == Color.Transparent)
                                {
                                    if (isAudioEnabled)
                                    {
                                        SCREEN_MANAGER.GameSounds[103].play();
                                    }
                                }
                            }
                        }
                    }
                    // A fresh right press that nothing handled plays a sound for the inspect,
                    // empty and multiselect tools.
                    if (ms.RightButton == ButtonState.Pressed && oldMouse.RightButton == ButtonState.Released)
                    {
                        if (!actionPerformed2 && !wasButtonClicked && !wasButtonHovered)
                        {
                            if ((currentToolState == ToolState.inspect || currentToolState == ToolState.empty || currentToolState == ToolState.multiselect))
                            {
                                if (isAudioEnabled)
                                {
                                    SCREEN_MANAGER.GameSounds[103].play();
                                }
                            }
                        }
                    }
                }
                // Any held key, mouse button, visible tooltip or button under the cursor counts as
                // activity and zeroes noInput. Otherwise the frame is idle: noInput wraps back to
                // 0 once it passes 1, performance settings are switched off, and highlights are
                // updated, on idle frames only.
                if (wasButtonClicked || currentState.GetPressedKeys().Length > 0 || SCREEN_MANAGER.toolTip != null || ms.LeftButton == ButtonState.Pressed || ms.RightButton == ButtonState.Pressed || ms.MiddleButton == ButtonState.Pressed)
                {
                    noInput = 0.0f;
                }
                else
                {
                    if (noInput > 1.0f)
                    {
                        noInput = 0.0f;
                    }
                    powerManager.setPerformanceSettings(false);
                    highlightingManager.updateHighlights();
                }
                // The context help is refreshed each frame the menu is closed.
                updateContextControlsHelp();
            }
            // The per-frame UI flags are cleared so the next call starts fresh, even when a menu
            // was open.
            wasButtonClicked = false;
            wasButtonHovered = false;
            oldState = currentState;
            oldMouse = ms;
            // lastMouse is assigned after oldMouse, so both hold this frame's mouse state when the
            // next call compares against them.
            lastMouse = oldMouse;
        }
    }
}
