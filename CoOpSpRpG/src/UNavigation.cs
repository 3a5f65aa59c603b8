/*
 * Runs a zoomable map screen centred on the player's session grid cell. The camera is held as a
 * whole cell (cameraX, cameraY) plus a sub-cell offset, cameraPos, measured in units where 16 make
 * one cell; scale turns those units into screen pixels. Update reads input while the window is
 * active and no dialogue is open, recomputes viewableArea in cells, ticks the world and session,
 * and pops the screen once PLAYER.goInside is set. Draw paints grid lines, the player's ship, a
 * fixed-cell icon, debug text and an optional pause overlay. Init must run first, since it sets
 * the screen size, button and lists that later calls use.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace CoOpSpRpG
{
    public class UNavigation : Screen
    {
        /// <summary>
        /// Input from the previous frame. Most actions fire on release, that is, when a key was
        /// down in oldState and is up now.
        /// </summary>
        private KeyboardState oldState;
        private Keys[] oldKeys;
        private MouseState oldMouse;

        /// <summary>
        /// A one-pixel source rectangle in TileArt[0], stretched to fill the dim layer and the
        /// boxes of the pause overlay.
        /// </summary>
        static Rectangle quitBackSource = new Rectangle(5, 5, 1, 1);
        /// <summary>
        /// Black at half alpha, drawn over the whole screen behind the pause box.
        /// </summary>
        static Color dim = new Color(0, 0, 0, 128);
        private Vector2 quitOffset = new Vector2(-55, -15);

        private Color grid = Color.Gray;

        
        /// <summary>
        /// Origins passed to SpriteBatch.Draw, so an icon is placed and rotated about that point
        /// rather than its top-left corner. iconOffset is used for the ship and iconHomeffset for
        /// the GameArt[32] icon.
        /// </summary>
        public static Vector2 iconOffset = new Vector2(12.5f, 21.5f);
        public static Vector2 icon2Offset = new Vector2(28, 28);
        public static Vector2 icon3Offset = new Vector2(28, 28);
        public static Vector2 cargoOffset = new Vector2(21, 21);
        public static Vector2 iconHomeffset = new Vector2(17, 17);
        /// <summary>
        /// The sub-cell camera offset. updateInput keeps it within 16 units of zero by moving whole
        /// cells into cameraX and cameraY.
        /// </summary>
        private Vector2 cameraPos;
        private int cameraX;
        private int cameraY;

        
        /// <summary>
        /// A cell offset that cullStars subtracts from each star's cell position.
        /// </summary>
        private int mapCenterX;
        private int mapCenterY;
        private Vector2 offsetVector;
        private Vector2 mousePos;

        

        private Vector2 screenCenter;
        private Vector2 debugPos;
        /// <summary>
        /// The visible region in whole cells, recomputed on each Update from the camera and scale.
        /// </summary>
        public Rectangle viewableArea;
        public Rectangle screenRect;

        private Rectangle loadedArea = new Rectangle(0, 0, 0, 0);
    
        
        private float aspectRatio;

        private Rectangle quitBackground;
        private Rectangle quitBackground2;

        /// <summary>
        /// Zoom in screen pixels per camera unit, clamped between minScale and maxScale after every
        /// change; one cell spans 16 * scale pixels.
        /// </summary>
        public float scale;
        public float maxScale;
        public float minScale;
        /// <summary>
        /// The fraction of scale added per unit of wheel delta: a delta of +120 multiplies scale by
        /// 1.06.
        /// </summary>
        public float scrollFactor;
        private Matrix view;
        private Matrix project;
        private Vector3 cameraTarget;
        private bool returnToMenu = false;

        public List<StellarObject> stars;
        public List<StellarObject> detail;
        private bool pause;
        private int screenHeight;
        private int screenWidth;

        private Button quit;


        /// <summary>
        /// Sets only camera and zoom defaults. Init later resets scale and puts the camera on the
        /// session cell.
        /// </summary>
        public UNavigation(GraphicsDevice device, string name)
            : base(device, name)
        {
            cameraPos = new Vector2(0, 0);
            mousePos = new Vector2(0, 0);
            screenCenter = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, SCREEN_MANAGER.Device.Viewport.Height / 2);
            viewableArea = new Rectangle(0, 0, SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height);
            debugPos = new Vector2(300, 0);
            gridlines = new Rectangle();

            scale = 10f;
            maxScale = 50f;
            minScale = .02f;
            scrollFactor = .0005f;
        }


        private Rectangle gridlines;

        /// <summary>
        /// Chunk rectangles in cell coordinates. addAdjacent checks loadedChunks, loadingChunks and
        /// prospectiveChunks, so a rectangle is never queued twice.
        /// </summary>
        private List<Rectangle> loadedChunks;
        private List<Rectangle> loadingChunks;
        private List<Rectangle> prospectiveChunks;
        private List<Rectangle> garbage;

        /// <summary>
        /// Queues the four same-sized neighbours of region, one chunk width each way along X and
        /// one chunk height each way along Y. A neighbour already in loadedChunks,
        /// prospectiveChunks or loadingChunks is skipped. For region (0, 0, 100, 100) the
        /// candidates are at (100, 0), (-100, 0), (0, 100) and (0, -100). Rectangle equality
        /// compares both position and size.
        /// </summary>
        private void addAdjacent(Rectangle region)
        {
            Rectangle north = new Rectangle(region.X + region.Width, region.Y, region.Width, region.Height);
            if ((!loadedChunks.Contains(north)) && (!prospectiveChunks.Contains(north)) && (!loadingChunks.Contains(north)))
            {
                prospectiveChunks.Add(north);
            }
            Rectangle south = new Rectangle(region.X - region.Width, region.Y, region.Width, region.Height);
            if ((!loadedChunks.Contains(south)) && (!prospectiveChunks.Contains(south)) && (!loadingChunks.Contains(south)))
            {
                prospectiveChunks.Add(south);
            }
            Rectangle east = new Rectangle(region.X, region.Y + region.Height, region.Width, region.Height);
            if ((!loadedChunks.Contains(east)) && (!prospectiveChunks.Contains(east)) && (!loadingChunks.Contains(east)))
            {
                prospectiveChunks.Add(east);
            }
            Rectangle west = new Rectangle(region.X, region.Y - region.Height, region.Width, region.Height);
            if ((!loadedChunks.Contains(west)) && (!prospectiveChunks.Contains(west)) && (!loadingChunks.Contains(west)))
            {
                prospectiveChunks.Add(west);
            }

        }


        /// <summary>
        /// Resets the screen for a fresh visit: layout from the viewport, the camera cell set to
        /// the session's grid cell, new chunk and star lists, and zoom back to 10.
        /// PLAYER.currentSession must be non-null here.
        /// </summary>
        public override bool Init()
        {
            pause = false;

            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            screenCenter = new Vector2(screenWidth / 2, screenHeight / 2);
            quit = new Button("SAVE AND QUIT", screenCenter + quitOffset, 0);

            PLAYER.goInside = false;
            returnToMenu = false;

            scale = 10;

            cameraX = PLAYER.currentSession.grid.X;
            cameraY = PLAYER.currentSession.grid.Y;

            // A 200 by 60 pixel box centred 4 pixels above the screen centre, with a 196 by 56 box
            // 2 pixels inside it, so drawing both leaves a 2-pixel border.
            quitBackground = new Rectangle(((screenWidth / 2) - 100), ((screenHeight / 2) - 30 - 4), 200, 60);
            quitBackground2 = new Rectangle(((screenWidth / 2) - 100 + 2), ((screenHeight / 2) - 30 + 2 - 4), 196, 56);

            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);
            loadedChunks = new List<Rectangle>();
            loadingChunks = new List<Rectangle>();
            prospectiveChunks = new List<Rectangle>();
            garbage = new List<Rectangle>();
            // The first chunk is 100 by 100 cells with the camera cell at its centre; camera cell
            // (5, 5) gives a chunk starting at (-45, -45). Its neighbours are queued at once.
            Rectangle startChunk = new Rectangle(cameraX - 50, cameraY - 50, 100, 100);
            loadedChunks.Add(startChunk);
            addAdjacent(startChunk);
            stars = new List<StellarObject>();
            detail = new List<StellarObject>();



            // The current input becomes the previous state, so a key recorded as down during an
            // earlier visit does not register as released on the first frame.
            KeyboardState state = Keyboard.GetState();
            MouseState mouse = Mouse.GetState();

            oldState = state;
            oldMouse = mouse;

            aspectRatio = (float)(SCREEN_MANAGER.Device.Viewport.Width) / (float)(SCREEN_MANAGER.Device.Viewport.Height);
            return base.Init();
        }
        



        /// <summary>
        /// Clears the debug text that this screen writes each frame and drops the star list.
        /// </summary>
        public override void Shutdown()
        {
            SCREEN_MANAGER.debug1 = "";
            stars = null;
        }


        /// <summary>
        /// When the window is inactive or a dialogue is open, input is skipped, but the world and
        /// session still tick.
        /// </summary>
        public override void Update(float elapsed)
        {
            if (returnToMenu)
            {
                SCREEN_MANAGER.goto_screen("menu");
            }
            else
            {

                if (Game1.instance.IsActive && SCREEN_MANAGER.dialogue == null)
                {
                    updateInput(elapsed);
                    
                    

                }
                // The viewable size in cells is pixels / scale / 16, so a 1600-pixel-wide screen
                // at scale 10 shows 10 cells. The left edge is cameraX + (cameraPos.X - 800 / 10)
                // / 16; with cameraPos.X at 0 that is cameraX - 5, and the int cast truncates
                // toward zero.
                viewableArea.Height = (int)(screenHeight / scale / 16);
                viewableArea.Width = (int)(screenWidth / scale / 16);
                viewableArea.X = cameraX + (int)((cameraPos.X - (screenCenter.X / scale)) / 16);
                viewableArea.Y = cameraY + (int)((cameraPos.Y - (screenCenter.Y / scale)) / 16);

            }


            if (PLAYER.currentSession != null)
            {
                PLAYER.currentWorld.update(elapsed);
                PLAYER.currentSession.update(elapsed);
            }

            // Because && binds tighter than ||, this reads as a console whose crew is null, or no
            // current world. Either case sets goInside, and the check below then pops this screen.
            if (PLAYER.currentConsole != null && PLAYER.currentConsole.crew == null || PLAYER.currentWorld == null)
            {
                PLAYER.goInside = true;
            }
            if (PLAYER.goInside)
            {
                SCREEN_MANAGER.pop_screen("Ship Navigation");
            }

        }

        /// <summary>
        /// Reads keyboard and mouse once, applies camera movement, zoom and screen actions, then
        /// stores the states so the next call can detect releases.
        /// </summary>
        public void updateInput(float elapsed)
        {
            KeyboardState state = Keyboard.GetState();
            MouseState mouse = Mouse.GetState();
            Keys[] newKeys = state.GetPressedKeys();

            if ((state.IsKeyDown(Keys.D) || state.IsKeyDown(Keys.Right)))
            {
                // Movement is 1600 units per second divided by scale, rounded each frame. At 60
                // frames per second and scale 10 a frame moves 3 units (2.67 rounded); at scale 50
                // it moves 1.
                cameraPos.X += (float) Math.Round(1600f * elapsed / scale);
            }
            if ((state.IsKeyDown(Keys.A) || state.IsKeyDown(Keys.Left)))
            {
                cameraPos.X -= (float)Math.Round(1600f * elapsed / scale);
            }
            if ((state.IsKeyDown(Keys.S) || state.IsKeyDown(Keys.Down)))
            {
                cameraPos.Y += (float)Math.Round(1600f * elapsed / scale);
            }
            if ((state.IsKeyDown(Keys.W) || state.IsKeyDown(Keys.Up)))
            {
                cameraPos.Y -= (float)Math.Round(1600f * elapsed / scale);
            }

            // Alt+Enter toggles full screen on the frame the combination stops being held, so it
            // fires once per press.
            if (!(state.IsKeyDown(Keys.Enter) && (state.IsKeyDown(Keys.LeftAlt) || state.IsKeyDown(Keys.RightAlt))))
            {
                if (oldState.IsKeyDown(Keys.Enter) && (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt)))
                {
                    CONFIG.toggleFullScreen();
                }
               


            }

            // Carries whole cells from cameraPos into cameraX and cameraY; 35 becomes 3 and
            // cameraX rises by 2. X ends strictly inside ±16, while Y may rest at exactly 16 or
            // -16.
            while (cameraPos.X >= 16)
            {
                cameraPos.X -= 16;
                cameraX += 1;
            }
            while (cameraPos.X <= -16)
            {
                cameraPos.X += 16;
                cameraX -= 1;
            }
            while (cameraPos.Y > 16)
            {
                cameraPos.Y -= 16;
                cameraY += 1;
            }
            while (cameraPos.Y < -16)
            {
                cameraPos.Y += 16;
                cameraY -= 1;
            }


            // Releasing either of these two configured bindings sets goInside, which Update turns
            // into popping this screen.
            if (CONFIG.keyBindings[20].wasJustReleased(oldKeys, newKeys, oldMouse, mouse))
            {
                PLAYER.goInside = true;
            }

            if (CONFIG.keyBindings[29].wasJustReleased(oldKeys, newKeys, oldMouse, mouse))
            {
                PLAYER.goInside = true;
            }

            // PageUp zooms in by 20% once per release. PageDown zooms out continuously while held,
            // losing elapsed / 4 of scale each frame, which is about 22% per second.
            if (!state.IsKeyDown(Keys.PageUp) && (oldState.IsKeyDown(Keys.PageUp)))
            {
                scale += 0.2f * scale;
                scale = MathHelper.Clamp(scale, minScale, maxScale);
            }
            if (state.IsKeyDown(Keys.PageDown))
            {
                scale -= elapsed * scale/4;
                scale = MathHelper.Clamp(scale, minScale, maxScale);
            }

            if (!state.IsKeyDown(Keys.Escape) && (oldState.IsKeyDown(Keys.Escape)))
            {
                SCREEN_MANAGER.push_screen("pause");
            }

            if (mouse.ScrollWheelValue != oldMouse.ScrollWheelValue)
            {
                scale += ((mouse.ScrollWheelValue - oldMouse.ScrollWheelValue)) * scrollFactor*scale;


                scale = MathHelper.Clamp(scale, minScale, maxScale);
            }

            
            // The cell coordinates under the cursor: the pixel distance from the screen centre
            // divided by 16 * scale, plus the camera cell and its sub-cell offset. At scale 10,
            // with cameraPos.X at 0, a cursor 160 pixels right of centre reads cameraX + 1.
            mousePos.X = ((mouse.X - screenCenter.X) / 16) / scale + ((cameraX) + (cameraPos.X / 16));
            mousePos.Y = ((mouse.Y - screenCenter.Y) / 16) / scale + ((cameraY) + (cameraPos.Y / 16));

            // The debug text is rebuilt here every frame, and Draw renders it at the top-left.
            SCREEN_MANAGER.debug1 = "Ship: X=" + PLAYER.currentSession.grid.X + " Y=" + PLAYER.currentSession.grid.Y;
            SCREEN_MANAGER.debug1 +="\nCamera: X="+cameraX+" Y="+cameraY;
                    SCREEN_MANAGER.debug1 +="\nMouse: X="+mousePos.X+" Y="+mousePos.Y;

                    
                    // In debug mode, releasing E moves the player's ship to the rounded cursor
                    // cell with its in-cell position zeroed, and moves the session to the same
                    // cell.
                    if (!state.IsKeyDown(Keys.E) && (oldState.IsKeyDown(Keys.E)))
                    {
                        if (PLAYER.debugMode && PLAYER.currentShip != null)
                        {
                       // The old session cell is captured before the move, so refreshObjects
                       // receives the cell the session was in.
                       Point grid = PLAYER.currentSession.grid;

                       PLAYER.currentShip.position.X = 0;
                       PLAYER.currentShip.position.Y = 0;
                       PLAYER.currentShip.grid.X = (int)Math.Round(mousePos.X);
                       PLAYER.currentShip.grid.Y = (int)Math.Round(mousePos.Y);
                       PLAYER.currentSession.grid.X = PLAYER.currentShip.grid.X;
                       PLAYER.currentSession.grid.Y = PLAYER.currentShip.grid.Y;
   

                             PLAYER.currentSession.refreshObjects(grid);
                        }
                    }

            // These are saved last, after every comparison above has used the previous frame's
            // values.
            oldKeys = newKeys;
            oldState = state;
            oldMouse = mouse;
        }

        /// <summary>
        /// Removes from stars and detail each object whose cell falls inside region, tested as a 1
        /// by 1 rectangle. The cell is position / 16 minus the mapCenter offset; the cast applies
        /// before the division, so it truncates toward zero. Matches are collected first and
        /// removed afterwards, since removing from a List during foreach throws.
        /// </summary>
        private void cullStars(Rectangle region)
        {
            Rectangle r = new Rectangle(0, 0, 1, 1);
            List<StellarObject> starsToDelete = new List<StellarObject>();
            foreach (StellarObject s in stars)
            {
                r.X = (int)s.position.X / 16 - mapCenterX;
                r.Y = (int)s.position.Y / 16 - mapCenterY;
                if (r.Intersects(region))
                {
                    starsToDelete.Add(s);
                }
            }
            foreach (StellarObject s in starsToDelete)
            {
                stars.Remove(s);
            }
            starsToDelete.Clear();

            foreach (StellarObject s in detail)
            {
                r.X = (int)s.position.X / 16 - mapCenterX;
                r.Y = (int)s.position.Y / 16 - mapCenterY;
                if (r.Intersects(region))
                {
                    starsToDelete.Add(s);
                }
            }
            foreach (StellarObject s in starsToDelete)
            {
                detail.Remove(s);
            }
        }

        /// <summary>
        /// Recomputes the viewport-dependent layout as Init does, but leaves the camera, zoom and
        /// chunk lists as they are.
        /// </summary>
        public override void resize()
        {
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            screenCenter = new Vector2(screenWidth / 2, screenHeight / 2);
            quit = new Button("SAVE AND QUIT", screenCenter + quitOffset, 0);


            quitBackground = new Rectangle(((screenWidth / 2) - 100), ((screenHeight / 2) - 30 - 4), 200, 60);
            quitBackground2 = new Rectangle(((screenWidth / 2) - 100 + 2), ((screenHeight / 2) - 30 + 2 - 4), 196, 56);

            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);

            aspectRatio = (float)(SCREEN_MANAGER.Device.Viewport.Width) / (float)(SCREEN_MANAGER.Device.Viewport.Height);
            base.resize();
        }

        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            SCREEN_MANAGER.Device.Clear(Color.Black);

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null);

            // Grid lines fade in with zoom: alpha is 16 * scale below scale 8 (64 at scale 4) and
            // 128 from 8 upward. At scale 1 or less no lines are drawn.
            if (scale < 8)
                grid.A = (byte)(16*scale);
            else
                grid.A = (byte)128;

            if (scale > 1)
            {
                for (int i = -viewableArea.Width / 2-1; i < viewableArea.Width; i++)
                {
                    // Lines sit 16 * scale pixels apart, half a cell (8 units) before each cell
                    // position, shifted by the sub-cell offset. At scale 10 with cameraPos at 0,
                    // line i = 0 falls at screenCenter.X - 80.
                    gridlines.X = (int)(((i * 16) - 8) * scale - cameraPos.X * scale + screenCenter.X);
                    gridlines.Y = 0;
                    gridlines.Height = screenHeight;
                    gridlines.Width = 1;
                    batch.Draw(SCREEN_MANAGER.white, gridlines, grid);
                }

                for (int i = -viewableArea.Height / 2 - 1; i < viewableArea.Height + 1; i++)
                {
                    gridlines.Y = (int)(((i * 16) - 8) * scale - cameraPos.Y * scale + screenCenter.Y);
                    gridlines.X = 0;
                    gridlines.Width = screenWidth;
                    gridlines.Height = 1;
                    batch.Draw(SCREEN_MANAGER.white, gridlines, grid);
                }
            }



            offsetVector.X = (mapCenterX - cameraX) * 16;
            offsetVector.Y = (mapCenterY - cameraY) * 16;
            offsetVector *= scale;

            // The pixel offset between the camera cell and the session's cell. With the camera 2
            // cells right of the session at scale 10 it is 320, which shifts the ship that far
            // left of centre.
            offsetVector.X = (cameraX - PLAYER.currentSession.grid.X) * 16;
            offsetVector.Y = (cameraY - PLAYER.currentSession.grid.Y) * 16;

            offsetVector *= scale;


            if (PLAYER.currentShip != null)
            {
                // The ship's in-cell position is divided by 12500 before scaling. Its icon is
                // rotated by the ship's angle about iconOffset and drawn at half size.
                batch.Draw(SCREEN_MANAGER.GameArt[18], PLAYER.currentShip.position / 12500f * scale - cameraPos * scale + screenCenter - offsetVector, null, Color.White, PLAYER.currentShip.rotationAngle, iconOffset, .5f, SpriteEffects.None, 0f);
            }


            // The same offset scheme anchors the GameArt[32] icon at cell X = 392, Y = -363, plus
            // a small (-3.2, 3.2) shift.
            offsetVector.X = (cameraX - 392) * 16;
            offsetVector.Y = (cameraY + 363) * 16;

            offsetVector *= scale;
            batch.Draw(SCREEN_MANAGER.GameArt[32], new Vector2(-3.2f, 3.2f) * scale - cameraPos * scale + screenCenter - offsetVector, null, Color.White, 0f, iconHomeffset, 1, SpriteEffects.None, .3f);
            
            // If drawing the debug text throws, the text is cleared and drawing continues.
            try
            {
                batch.DrawString(SCREEN_MANAGER.Font1, SCREEN_MANAGER.debug1, Vector2.Zero, CONFIG.textColor, 0, Vector2.Zero, 1.0f, SpriteEffects.None, .5f);
            }
            
            catch
            {
                SCREEN_MANAGER.debug1 ="";
            }

            // The pause overlay is drawn last in a fresh batch: the dim layer over the whole
            // screen, then the white and black boxes that form a framed panel, then the quit
            // button.
            if (pause)
            {
                batch.End();


                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null);
                batch.Draw(SCREEN_MANAGER.TileArt[0], screenRect, quitBackSource, dim);
                batch.Draw(SCREEN_MANAGER.TileArt[0], quitBackground, quitBackSource, Color.White);
                batch.Draw(SCREEN_MANAGER.TileArt[0], quitBackground2, quitBackSource, Color.Black);
                quit.Draw(batch);

            }

            batch.End();
        }
    }
}
