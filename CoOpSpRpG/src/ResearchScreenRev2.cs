/*
 * A research screen that lists the available research in a paged menu, shows the details of the
 * entry the player clicks, and lets them start or pause researching it. Init resets the selection,
 * builds the station stat items and calls positionThings, which lays everything out from the
 * viewport size and rebuilds the buttons, stat bar and menu. Update polls input while the game
 * window is active, advances the world and session when one exists, and refreshes the detail panel
 * and stats. When the running research completes, Update clears it and rebuilds the layout.
 * Setting PLAYER.goInside is how every exit path leaves: Update then pops back to "Ship
 * Navigation".
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using WaywardExtensions;

namespace CoOpSpRpG
{
    public class ResearchScreenRev2 : Screen
    {
        /// <summary>
        /// Rebuilt on every positionThings call in the order back, previous page, next page, start,
        /// pause. Clicks dispatch on each button's action id (0 to 4), not on its list index.
        /// </summary>
        List<Clickable> buttons;

        protected Color clearColor = new Color(5, 10, 19);
        /// <summary>
        /// Overwritten in the constructor and reset every Update, then turned red when credits are
        /// below the selected item's cost.
        /// </summary>
        protected Color costColor = new Color(5, 10, 19);

        /// <summary>
        /// Kept as fields so Update can switch their visibility. The same objects are also in
        /// buttons.
        /// </summary>
        ImageButton start;
        ImageButton pause;

        /// <summary>
        /// Previous-frame input snapshots. The keyboard and mouse actions fire on release, by
        /// comparing these with the current state.
        /// </summary>
        KeyboardState oldState;
        MouseState oldMouse;
        Keys[] oldKeys;

        Vector2 researchDetailPos, pagePos, creditsPos, pageTextPos, pageTextOrigin;
        Vector2 selectedNamePos, selectedNameOrigin;
        Vector2 selectedImagePos, selectedImageOrigin;
        Vector2 descriptionPos, imagePos;
        Vector2 topPos, progressPos, progressBarPos;
        Vector2 selectedCostOrigin;
        Vector2 selectedDurationPos;

        int screenWidth;
        int screenHeight;

        const int vertTextSpacer = 30;
        /// <summary>
        /// The selected name is centred 82 px left of the screen centre and 30 px below the top of
        /// the header art.
        /// </summary>
        const int hoizTextSpacer = -82;
        /// <summary>
        /// Pixel width passed to wrapText for the description text.
        /// </summary>
        const int descriptTextWrapWide = 440;

        string pageText;
        string descriptText;
        string selectedName;
        string selectedCost;
        string selectedDuration;

        /// <summary>
        /// Source rectangle that crops the progress bar art to the paid fraction. Its height is set
        /// once in Init and its width every Update while an item is selected.
        /// </summary>
        Rectangle scaleBar;
        Texture2D selectedImage;
        /// <summary>
        /// Scale and rotation are set only when the selected item is a ship; they apply only to
        /// selectedImage.
        /// </summary>
        float selectedImageScale = 1f;
        float previewRotation;

        /// <summary>
        /// Module preview, created in select and disposed in disposeImage.
        /// </summary>
        ModPreview preview;

        /// <summary>
        /// 128x128 area with its top-left at selectedImagePos, matching the preview size. Hovering
        /// it shows the module tooltip.
        /// </summary>
        Rectangle previewRegion;
        Vector2 mouseOrigin, mousePos;
        /// <summary>
        /// The software cursor is drawn from the first 24x27 area of its sheet and offset by
        /// mouseOrigin so its tip sits on the mouse point.
        /// </summary>
        Rectangle mouseSource;

        /// <summary>
        /// selected is the entry shown in the detail panel. researching mirrors
        /// CHARACTER_DATA.currentResearch so Update can notice when it completes.
        /// </summary>
        ResearchProgress selected;
        ResearchProgress researching;

        ModMenuList menu;

        /// <summary>
        /// The stat items outlive the bar: positionThings creates a new bar and adds the same items
        /// to it, and Update rewrites their amounts.
        /// </summary>
        DesignStatBar statBar;
        DesignStatItem creditStat;
        DesignStatItem refineryStat, refineryRateStat;
        DesignStatItem capacityStat, generationStat;

        public
            ResearchScreenRev2(GraphicsDevice device, string name) : base(device, name)
        {
            mouseOrigin = new Vector2(4, 4);
            mouseSource = new Rectangle(0, 0, 24, 27);

            costColor = new Color(131, 184, 236, 255);
        }

        /// <summary>
        /// Order matters: the menu and stat items must exist before positionThings, which adds the
        /// items to the bar and builds the menu category. scaleBar starts at width 0.
        /// </summary>
        public override
            bool Init()
        {
            // With a software cursor the OS cursor is hidden and Draw paints its own. Shutdown
            // restores the OS cursor unconditionally.
            if (!CONFIG.hardwareCursor)
            {
                SCREEN_MANAGER.game.IsMouseVisible = false;
            }

            selected = null;
            menu = new ModMenuList(false);
            scaleBar = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[76].Height);

            // Clearing the flag keeps a leftover true from making the first Update pop this screen
            // straight away.
            PLAYER.goInside = false;

            creditStat = new DesignStatItem();
            creditStat.name = "Mass Credits";
            creditStat.amount = SCREEN_MANAGER.formatCreditString(CHARACTER_DATA.credits);

            refineryStat = new DesignStatItem();
            refineryStat.name = "Mass In Refinery";
            refineryStat.amount = PLAYER.currentGame.furnaceContent.ToString();

            refineryRateStat = new DesignStatItem();
            refineryRateStat.name = "Refinery Output";
            refineryRateStat.amount = PLAYER.currentGame.furnaceCount.ToString();

            capacityStat = new DesignStatItem();
            capacityStat.name = "Energy Capacity";
            capacityStat.amount = CHARACTER_DATA.capacity.ToString();

            generationStat = new DesignStatItem();
            generationStat.name = "Reactor Output";
            generationStat.amount = "NA";

            positionThings();

            // Picks up research already in progress, so the completion check in Update works for
            // it.
            researching = CHARACTER_DATA.currentResearch;

            return base.Init();
        }

        public override
            void resize()
        {
            // Rebuilds the whole layout from the new viewport. That also replaces the buttons and
            // stat bar, and start and pause stay hidden until the next Update.
            positionThings();
        }

        public override
            void Shutdown()
        {
            SCREEN_MANAGER.game.IsMouseVisible = true;
            disposeImage();

            base.Shutdown();
        }

        /// <summary>
        /// Every position comes from the viewport size and the MenuArt sizes, using integer
        /// division. For example, with width 1280 and art 72 500 px wide, descriptionPos.X = 640 -
        /// 250 = 390.
        /// </summary>
        void positionThings()
        {
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            statBar = new DesignStatBar("Station Resources");
            statBar.position = new Vector2(screenWidth, 0);
            statBar.addStat(creditStat);
            statBar.addStat(refineryStat);
            statBar.addStat(refineryRateStat);
            statBar.addStat(capacityStat);
            statBar.addStat(generationStat);

            buttons = new List<Clickable>();

            // Exit button, action 0.
            AnimatedButton backButton = new AnimatedButton("Exit", new Vector2(screenWidth - 120, screenHeight - 45), 0, false);
            backButton.width = 50;

            // The last ImageButton argument is the action id: 1 is previous page, 2 next page, 3
            // start, 4 pause.
            ImageButton prevPage = new ImageButton(SCREEN_MANAGER.MenuArt[21], SCREEN_MANAGER.MenuArt[23], null, 1);
            prevPage.glowAdd = true;
            prevPage.position = new Vector2(6, screenHeight - 70);

            ImageButton nextPage = new ImageButton(SCREEN_MANAGER.MenuArt[22], SCREEN_MANAGER.MenuArt[24], null, 2);
            nextPage.glowAdd = true;
            nextPage.position = new Vector2(255, screenHeight - 70);

            // The description panel is centred horizontally with its top at the vertical centre.
            // Its text is inset 25 px right and 5 px down.
            descriptionPos = new Vector2(screenWidth / 2 - SCREEN_MANAGER.MenuArt[72].Width / 2, screenHeight / 2);
            researchDetailPos = descriptionPos;
            researchDetailPos.X += 25;
            researchDetailPos.Y += 5;

            // The image frame sits directly above the centre line. selectedImagePos is its centre,
            // which is the ship sprite's rotation point and the preview's position.
            imagePos = new Vector2(screenWidth / 2 - SCREEN_MANAGER.MenuArt[73].Width / 2, screenHeight / 2 - SCREEN_MANAGER.MenuArt[73].Height);
            selectedImagePos = new Vector2(screenWidth / 2, screenHeight / 2 - SCREEN_MANAGER.MenuArt[73].Height / 2);

            previewRegion = new Rectangle((int)selectedImagePos.X, (int)selectedImagePos.Y, 128, 128);

            // The header art is stacked above the image frame, and the name sits 30 px below its
            // top.
            topPos = new Vector2(screenWidth / 2 - SCREEN_MANAGER.MenuArt[74].Width / 2, screenHeight / 2 - SCREEN_MANAGER.MenuArt[73].Height - SCREEN_MANAGER.MenuArt[74].Height);
            selectedNamePos = new Vector2(screenWidth / 2 + hoizTextSpacer, topPos.Y + vertTextSpacer);

            // The progress frame sits under the description panel, with the bar 3 px lower inside
            // it.
            progressPos = new Vector2(screenWidth / 2 - SCREEN_MANAGER.MenuArt[75].Width / 2, screenHeight / 2 + SCREEN_MANAGER.MenuArt[72].Height);
            progressBarPos = new Vector2(screenWidth / 2 - SCREEN_MANAGER.MenuArt[76].Width / 2, screenHeight / 2 + SCREEN_MANAGER.MenuArt[72].Height + 3);
            // The duration text sits at the bar's left end. The cost text is right-aligned to the
            // bar's right end through selectedCostOrigin.
            selectedDurationPos = progressBarPos;
            selectedDurationPos.X += 8;
            selectedDurationPos.Y -= 4;

            creditsPos = progressBarPos;
            creditsPos.X += SCREEN_MANAGER.MenuArt[76].Width;
            creditsPos.Y -= 4;

            // Start and pause share one position. Update makes at most one of them visible.
            start = new ImageButton(SCREEN_MANAGER.MenuArt[69], SCREEN_MANAGER.MenuArt[71], null, 3);
            start.position = new Vector2(screenWidth / 2 - SCREEN_MANAGER.MenuArt[69].Width / 2, progressPos.Y + SCREEN_MANAGER.MenuArt[75].Height);
            start.visible = false;
            pause = new ImageButton(SCREEN_MANAGER.MenuArt[70], SCREEN_MANAGER.MenuArt[77], null, 4);
            pause.position = new Vector2(screenWidth / 2 - SCREEN_MANAGER.MenuArt[70].Width / 2, progressPos.Y + SCREEN_MANAGER.MenuArt[75].Height);
            pause.visible = false;

            buttons.Add(backButton);
            buttons.Add(prevPage);
            buttons.Add(nextPage);

            buttons.Add(start);
            buttons.Add(pause);

            pagePos = new Vector2(8 + SCREEN_MANAGER.MenuArt[22].Width, screenHeight - 70);
            pageTextPos = pagePos;
            pageTextPos.X += SCREEN_MANAGER.MenuArt[25].Width / 2;
            pageTextPos.Y += SCREEN_MANAGER.MenuArt[25].Height / 2 - 25;

            // Fills the menu with the research available now. This is why completion triggers a
            // rebuild.
            menu.buildCategory(screenHeight, "Research", CHARACTER_DATA.availableResearch());

            // The page label is one-based, for example "1/3". If measuring the text throws, a
            // fixed origin is used instead.
            pageText = (menu.pageNumber + 1).ToString() + "/" + menu.pages.Count.ToString();
            try
            {
                pageTextOrigin = SCREEN_MANAGER.LCDFont.MeasureString(pageText) / 2;
            }
            catch
            {
                pageTextOrigin = new Vector2(10, 5);
            }
        }

        public override
            void Update(float elapsed)
        {
            // Input is ignored while the game window is inactive, but buttons, the world and the
            // session keep updating.
            if (Game1.instance.IsActive)
            {
                updateInput(elapsed);
            }

            for (int c = 0; c < buttons.Count; c++)
            {
                buttons[c].update(elapsed);
            }

            // The world and session advance only when a session exists, so the game keeps running
            // while this screen is open.
            if (PLAYER.currentSession != null)
            {
                PLAYER.currentWorld.update(elapsed);
                PLAYER.currentSession.update(elapsed);
            }

            // On completion the finished item is deselected if it was the one shown. The layout
            // and menu are rebuilt so the available list updates, and the page the player was on
            // is reselected.
            if (researching != null && researching.complete)
            {
                if (selected == researching)
                {
                    selected = null;
                }

                researching = null;
                int page = menu.pageNumber;

                positionThings();
                menu.selectPage(page);
            }

            costColor = new Color(131, 184, 236, 255);
            if (selected == null)
            {
                start.visible = false;
                pause.visible = false;
            }
            else
            {
                if (CHARACTER_DATA.credits < selected.cost)
                {
                    costColor = Color.Red;
                }

                // Fraction paid times the bar width. For example, with 250 paid of 1000 and a 200
                // px bar, the width is 50 px.
                scaleBar.Width = (int)(((float)selected.paid / (float)selected.cost) * SCREEN_MANAGER.MenuArt[76].Width);

                // Remaining seconds, truncated. For example, with cost 1000, paid 250 and 5 per
                // second: 750 / 5 = 150 s, shown as "2m30s".
                int seconds = (int)((float)(selected.cost - selected.paid) / selected.costpersec);
                selectedDuration = (seconds / 60).ToString() + "m" + (seconds % 60).ToString() + "s";
                // Pause shows while this item is the current research, otherwise start.
                if (CHARACTER_DATA.currentResearch == selected)
                {
                    pause.visible = true;
                    start.visible = false;
                }
                else
                {
                    start.visible = true;
                    pause.visible = false;
                }
            }

            // Stats are refreshed every frame so they track credits and refinery changes made
            // elsewhere.
            creditStat.amount = SCREEN_MANAGER.formatCreditString(CHARACTER_DATA.credits);

            refineryStat.amount = PLAYER.currentGame.furnaceContent.ToString();
            refineryRateStat.amount = PLAYER.currentGame.furnaceCount.ToString();

            capacityStat.amount = CHARACTER_DATA.capacity.ToString();
            generationStat.amount = "NA";

            // Every exit path only sets this flag. The pop happens here, after the frame's
            // updates.
            if (PLAYER.goInside)
            {
                SCREEN_MANAGER.pop_screen("Ship Navigation");
            }
        }

        void updateInput(float elapsed)
        {
            KeyboardState newState = Keyboard.GetState();
            MouseState newMouse = Mouse.GetState();

            Keys[] keys = newState.GetPressedKeys();

            // Alt+Enter toggles full screen once, on the first frame after the combination stops
            // being held, rather than on every held frame.
            if (!newState.IsKeyDown(Keys.Enter) || !(newState.IsKeyDown(Keys.LeftAlt) || newState.IsKeyDown(Keys.RightAlt)))
            {
                if (oldState.IsKeyDown(Keys.Enter))
                {
                    if (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt))
                    {
                        CONFIG.toggleFullScreen();
                    }
                }
            }

            // The release of key binding 4 also exits the screen.
            if (CONFIG.keyBindings[4].wasJustReleased(oldKeys, keys, oldMouse, newMouse))
            {
                PLAYER.goInside = true;
            }

            if (oldState.IsKeyDown(Keys.Escape) && !newState.IsKeyDown(Keys.Escape))
            {
                PLAYER.goInside = true;
            }

            // In debug mode, releasing N adds one million credits.
            if (oldState.IsKeyDown(Keys.N) && !newState.IsKeyDown(Keys.N) && PLAYER.debugMode)
            {
                CHARACTER_DATA.credits += 1000000;
            }

            // A 1x1 rectangle at the mouse point, used for all hit tests.
            Rectangle mouse = new Rectangle(newMouse.X, newMouse.Y, 1, 1);
            // Menu hover is worked out every frame, before the click check, so a click uses the
            // entry under the mouse this frame.
            MenuListItem hover = menu.hover(mouse);
            for (int c = 0; c < buttons.Count; c++)
            {
                buttons[c].hover(mouse);
            }

            // A click is a left button release after a press in the previous frame.
            if (newMouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
            {
                for (int c = 0; c < buttons.Count; c++)
                {
                    // Hidden buttons are skipped, so the hidden one of start and pause can't fire
                    // even though they overlap.
                    if (buttons[c].visible && mouse.Intersects(buttons[c].region))
                    {
                        switch (buttons[c].action)
                        {
                            case 0:
                                SCREEN_MANAGER.GameSounds[1].play();
                                PLAYER.goInside = true;
                                break;
                            case 1:
                                SCREEN_MANAGER.GameSounds[1].play();
                                menu.prevPage();
                                // Recomputes the label and its centring origin after the page
                                // changes. Case 2 does the same.
                                pageText = (menu.pageNumber + 1).ToString() + "/" + menu.pages.Count.ToString();
                                try
                                {
                                    pageTextOrigin = SCREEN_MANAGER.LCDFont.MeasureString(pageText) / 2;
                                }
                                catch
                                {
                                    pageTextOrigin = new Vector2(10, 5);
                                }
                                break;
                            case 2:
                                SCREEN_MANAGER.GameSounds[1].play();
                                menu.nextPage();
                                pageText = (menu.pageNumber + 1).ToString() + "/" + menu.pages.Count.ToString();
                                try
                                {
                                    pageTextOrigin = SCREEN_MANAGER.LCDFont.MeasureString(pageText) / 2;
                                }
                                catch
                                {
                                    pageTextOrigin = new Vector2(10, 5);
                                }
                                break;
                            case 3:
                                // Starting is allowed when the item is already partly paid or the
                                // credits cover its full cost. For example, with cost 1000,
                                // credits 400 and paid 0, it is refused without a sound; with paid
                                // 10, it starts.
                                if (selected != null && (selected.paid > 0 || selected.cost <= CHARACTER_DATA.credits))
                                {
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    CHARACTER_DATA.currentResearch = selected;
                                    researching = selected;
                                }
                                break;
                            case 4:
                                SCREEN_MANAGER.GameSounds[1].play();
                                // Pausing only clears the current research. The item's paid amount
                                // is not touched here.
                                CHARACTER_DATA.currentResearch = null;
                                researching = null;
                                break;
                        }
                    }
                }

                // After the buttons, a click over a menu entry selects that entry's research item.
                if (hover != null)
                {
                    ResearchSelector select = hover as ResearchSelector;
                    if (select.item != null)
                    {
                        this.select(select.item);
                    }
                }
            }

            // The tooltip is cleared every frame and set only while hovering a previewed module
            // with a tip. Its position uses mousePos, which still holds last frame's mouse point
            // here.
            SCREEN_MANAGER.toolTip = null;
            if (mouse.Intersects(previewRegion) && preview != null && preview.module != null && preview.module.tip != null)
            {
                SCREEN_MANAGER.toolTip = preview.module.tip;
                SCREEN_MANAGER.toolTip.position = mousePos;
            }

            // Snapshots are stored last so the next frame's release checks compare against this
            // frame.
            mousePos.X = newMouse.X;
            mousePos.Y = newMouse.Y;
            oldKeys = keys;
            oldState = newState;
            oldMouse = newMouse;
        }

        void disposeImage()
        {
            // The ship texture comes from SHIPBAG.aiTops, so only the reference is dropped. The
            // module preview is disposed.
            if (selectedImage != null)
            {
                selectedImage = null;
            }

            if (preview != null)
            {
                preview.Dispose();
                preview = null;
            }
        }

        /// <summary>
        /// Fills the detail panel. The name comes from LOOTBAG.tips, otherwise a module label,
        /// otherwise a generic label. A LOOTBAG.description entry replaces any module text. The
        /// cost lookup indexes researchCosts directly, so the id must be present there.
        /// </summary>
        void select(ResearchProgress item)
        {
            disposeImage();
            selected = item;

            Module mod = null;
            // Only module research gets a preview and the module's tip.
            if (LOOTBAG.modules.ContainsKey(item.id))
            {
                mod = TILEBAG.getModule(LOOTBAG.modules[item.id]);
                preview = new ModPreview(128, 128, LOOTBAG.modules[item.id]);
                preview.position = selectedImagePos;
            }

            descriptText = "";
            if (LOOTBAG.tips.ContainsKey(item.id))
            {
                selectedName = LOOTBAG.tips[item.id];
                try
                {
                    selectedNameOrigin = SCREEN_MANAGER.FFLarge.MeasureString(selectedName) / 2;
                }
                catch
                {

                }
            }
            else if (mod != null)
            {
                selectedName = "Module research";
                if (mod.tip != null)
                {
                    descriptText = "Research to unlock the following module:";
                    descriptText += "\n  - " + mod.tip.tip;
                    descriptText += "\n  - You will be able to remove this module from existing designs";
                    descriptText += "\n  - You will be able to add this module to any ship design";
                }
                else
                {
                    descriptText = "Research to unlock this module which is apparently missing a description";
                }
            }
            else
            {
                selectedName = "Research item";
                try
                {
                    selectedNameOrigin = SCREEN_MANAGER.FFLarge.MeasureString(selectedName) / 2;
                }
                catch
                {

                }
            }

            if (LOOTBAG.description.ContainsKey(item.id))
            {
                // Wrapped to 440 px in the small font, replacing any module text set above.
                descriptText = SCREEN_MANAGER.wrapText(SCREEN_MANAGER.FFSmall, LOOTBAG.description[item.id], descriptTextWrapWide);
            }

            selectedCost = LOOTBAG.researchCosts[item.id].ToString();
            try
            {
                // The origin X is the text width plus 8, so the cost ends 8 px left of creditsPos.
                // If measuring throws, 28 is used.
                selectedCostOrigin = new Vector2(SCREEN_MANAGER.FFMed.MeasureString(selectedCost).X + 8, 0);
            }
            catch
            {
                selectedCostOrigin = new Vector2(28, 0);
            }

            // Ship images are rotated 90 degrees, so their width is compared with the frame
            // height. For example, a 400 px wide image in a 200 px high frame gets scale 0.5.
            if (LOOTBAG.ships.ContainsKey(item.id))
            {
                previewRotation = (float)Math.PI / 2;
                selectedImage = SHIPBAG.aiTops[LOOTBAG.ships[item.id]];
                selectedImageOrigin = new Vector2(selectedImage.Width / 2, selectedImage.Height / 2);
                if (selectedImage.Width > SCREEN_MANAGER.MenuArt[73].Height)
                {
                    selectedImageScale = (float)SCREEN_MANAGER.MenuArt[73].Height / (float)selectedImage.Width;
                }
                else
                {
                    selectedImageScale = 1f;
                }
            }
        }

        /// <summary>
        /// Draws everything in one batch with non-premultiplied blending and point sampling. The
        /// detail panel appears only while an item is selected, and the cursor is drawn last so it
        /// stays on top.
        /// </summary>
        public override
            void Draw(GameTime gameTime, SpriteBatch batch)
        {
            SCREEN_MANAGER.Device.Clear(clearColor);
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullCounterClockwise);

            menu.draw(batch);
            statBar.draw(batch);

            for (int c = 0; c < buttons.Count; c++)
            {
                buttons[c].Draw(batch);
            }

            if (selected != null)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[74], topPos, Color.White);
                batch.DrawString(SCREEN_MANAGER.FFLarge, selectedName, selectedNamePos - selectedNameOrigin, Color.White);

                batch.Draw(SCREEN_MANAGER.MenuArt[73], imagePos, Color.White);
                if (selectedImage != null)
                {
                    batch.Draw(selectedImage, selectedImagePos, null, Color.White, previewRotation, selectedImageOrigin, selectedImageScale, SpriteEffects.None, 0);
                }

                batch.Draw(SCREEN_MANAGER.MenuArt[72], descriptionPos, Color.White);
                batch.DrawString(SCREEN_MANAGER.FFSmall, descriptText, researchDetailPos, Color.White);

                batch.Draw(SCREEN_MANAGER.MenuArt[75], progressPos, Color.White);
                // scaleBar as the source rectangle shows only the paid part of the bar art.
                batch.Draw(SCREEN_MANAGER.MenuArt[76], progressBarPos, scaleBar, Color.White);

                batch.DrawString(SCREEN_MANAGER.FFMed, selectedCost, creditsPos - selectedCostOrigin, costColor);
                batch.DrawString(SCREEN_MANAGER.FFMed, selectedDuration, selectedDurationPos, costColor);

                if (preview != null)
                {
                    preview.Draw(batch);
                }
            }

            batch.Draw(SCREEN_MANAGER.MenuArt[25], pagePos, Color.White);
            // The page label is drawn at 1.5x scale around its centred origin.
            batch.DrawString(SCREEN_MANAGER.FFLarge, pageText, pageTextPos, Color.White, 0, pageTextOrigin, 1.5f, SpriteEffects.None, 0);

            if (!CONFIG.hardwareCursor)
            {
                batch.Draw(SCREEN_MANAGER.AnimSheets[14], mousePos - mouseOrigin, mouseSource, Color.White);
            }

            batch.End();

            base.Draw(gameTime, batch);
        }
    } // end class ResearchScreenRev2
} // end namespace CoOpSpRpG
