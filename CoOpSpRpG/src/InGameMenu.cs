/*
 * Pause menu shown during play. Init pauses the current session if there is one, hides the system
 * cursor when hardwareCursor is off, and lays out six buttons in a column. Shutdown unpauses the
 * session and restores the cursor. Update animates the buttons every frame, reads input only while
 * the game window is active, and still calls the world and session updates each frame. Every
 * action fires on a key or mouse-button release, found by comparing against the previous frame's
 * states, and a timed arrow-key sequence turns on debug mode.
 */
namespace CoOpSpRpG
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    public class InGameMenu : Screen
    {
        /// <summary>
        /// Previous frame's input, used to detect releases.
        /// </summary>
        private KeyboardState oldState;
        private MouseState oldMouse;

        //special rectangles
        private Rectangle quitBackground;
        /// <summary>
        /// Inset 2 pixels on each side of quitBackground: 196 by 56 inside 200 by 60, both centred
        /// on the screen.
        /// </summary>
        private Rectangle quitBackground2;
        private static Rectangle quitBackSource = new Rectangle(5, 5, 1, 1);

        /// <summary>
        /// Rebuilt by positionThings on every Init and resize, so their hover and glow state starts
        /// fresh each time.
        /// </summary>
        private AnimatedButton quit, quickSave, save, suicide, settings, goback;

        /// <summary>
        /// A 24 by 27 region of the cursor sheet. mouseOrigin shifts it by 4 pixels each way so the
        /// pointer's hotspot sits inside the image.
        /// </summary>
        private Rectangle mouseSource;
        private Vector2 mouseOrigin, mousePos;
        private Vector2 screenCenter;
        private int screenWidth, screenHeight;

        private FancyRectangle2 buttonBacker;

        public InGameMenu(GraphicsDevice device, string name) : base(device, name)
        {
            mouseOrigin = new Vector2(4, 4);
            mouseSource = new Rectangle(0, 0, 24, 27);
        }

        /// <summary>
        /// Clears any partly entered key sequence, so progress never carries over from a previous
        /// opening of the menu.
        /// </summary>
        public override bool Init()
        {
            if (!CONFIG.hardwareCursor)
            {
                SCREEN_MANAGER.game.IsMouseVisible = false;
            }

            if (PLAYER.currentSession != null)
            {
                PLAYER.currentSession.pause();
            }

            SCREEN_MANAGER.toolTip = null;

            positionThings();

            konamiTimer = 0;
            konamiStage = 0;

            return base.Init();
        }

        /// <summary>
        /// The buttons are 50 pixels apart, at odd multiples of 25 around centre minus 18. With a
        /// centre Y of 540, their tops run 397, 447, 497, 547, 597 and 647. Each button's width is
        /// set before its region is read, so the centring uses the 80-pixel width.
        /// </summary>
        private void positionThings()
        {
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            screenCenter = new Vector2(screenWidth / 2, screenHeight / 2);

            buttonBacker = new FancyRectangle2((int)screenCenter.X - 70, (int)screenCenter.Y - 135, 140, 270);

            goback = new AnimatedButton("Continue", Vector2.Zero, 0);
            goback.width = 80;
            goback.position = new Vector2(screenCenter.X - goback.region.Width / 2, screenCenter.Y - (18) - 25 * 5);

            suicide = new AnimatedButton("Respawn", Vector2.Zero, 0);
            suicide.width = 80;
            // Glow marks the respawn button as not yet armed. It is restored here on every layout.
            suicide.glow = true;
            suicide.position = new Vector2(screenCenter.X - suicide.region.Width / 2, screenCenter.Y - (18) - 25 * 3);
            quickSave = new AnimatedButton("Quicksave", Vector2.Zero, 0);
            quickSave.width = 80;
            quickSave.position = new Vector2(screenCenter.X - quickSave.region.Width / 2, screenCenter.Y - (18) - 25 * 1);
            save = new AnimatedButton("Save as", Vector2.Zero, 0);
            save.width = 80;
            save.position = new Vector2(screenCenter.X - save.region.Width / 2, screenCenter.Y - (18) + 25 * 1);
            settings = new AnimatedButton("Settings", Vector2.Zero, 0, true);
            settings.width = 80;
            settings.position = new Vector2(screenCenter.X - settings.region.Width / 2, screenCenter.Y - (18) + 25 * 3);
            quit = new AnimatedButton("Save + exit", Vector2.Zero, 0, true);
            quit.width = 80;
            quit.position = new Vector2(screenCenter.X - quit.region.Width / 2, screenCenter.Y - (18) + 25 * 5);

            quitBackground = new Rectangle(screenWidth / 2 - 100, screenHeight / 2 - 34, 200, 60);
            quitBackground2 = new Rectangle(screenWidth / 2 - 98, screenHeight / 2 - 32, 196, 56);
        }

        /// <summary>
        /// The cursor is made visible unconditionally, whatever Init did.
        /// </summary>
        public override void Shutdown()
        {
            if (PLAYER.currentSession != null)
            {
                PLAYER.currentSession.unpause();
            }

            SCREEN_MANAGER.game.IsMouseVisible = true;
            base.Shutdown();
        }

        /// <summary>
        /// Rebuilding the layout also resets the respawn arming.
        /// </summary>
        public override void resize()
        {
            positionThings();

            base.resize();
        }

        /// <summary>
        /// Game1.instance.IsActive gates only input, so clicks and keys made while another window
        /// has focus are ignored. The world and session keep getting updates regardless.
        /// </summary>
        public override void Update(float elapsed)
        {
            suicide.update(elapsed);
            quit.update(elapsed);
            quickSave.update(elapsed);
            save.update(elapsed);
            settings.update(elapsed);
            goback.update(elapsed);

            if (Game1.instance.IsActive)
            {
                updateInput(elapsed);
            }

            if (PLAYER.currentSession != null)
            {
                PLAYER.currentWorld.update(elapsed);
                PLAYER.currentSession.update(elapsed);
            }
        }

        private float konamiTimer;
        private int konamiStage;

        private void updateInput(float elapsed)
        {
            KeyboardState currentState = Keyboard.GetState();
            MouseState currentMouse = Mouse.GetState();
            Rectangle pointer = new Rectangle(currentMouse.X, currentMouse.Y, 1, 1);

            mousePos.X = currentMouse.X;
            mousePos.Y = currentMouse.Y;

            // Alt+Enter toggles full screen on release. Nothing happens while both are held. On
            // the first frame they are no longer both held, the previous frame's Enter and Alt
            // trigger the toggle, whichever key was let go first.
            if (currentState.IsKeyDown(Keys.Enter) && (currentState.IsKeyDown(Keys.LeftAlt) || currentState.IsKeyDown(Keys.RightAlt)))
            {

            }
            else
            {
                if (oldState.IsKeyDown(Keys.Enter))
                {
                    if (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt))
                    {
                        CONFIG.toggleFullScreen();
                    }
                }
            }

            goback.hover(pointer);
            suicide.hover(pointer);
            quickSave.hover(pointer);
            quit.hover(pointer);
            save.hover(pointer);
            settings.hover(pointer);

            // Escape acts on release, so one press closes the menu only once.
            if (!currentState.IsKeyDown(Keys.Escape) && oldState.IsKeyDown(Keys.Escape))
            {
                SCREEN_MANAGER.pop_screen("Ship Navigation");
            }

            // Each button is tested on its own, so a release outside every region does nothing.
            if (currentMouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
            {
                // Respawn takes two clicks. The first only clears glow to arm the button, and the
                // second kills the avatar and returns to navigation. Both need a current game.
                if (pointer.Intersects(suicide.region) && PLAYER.currentGame != null)
                {
                    if (suicide.glow)
                    {
                        SCREEN_MANAGER.GameSounds[1].play();
                        suicide.glow = false;
                    }
                    else
                    {
                        SCREEN_MANAGER.GameSounds[1].play();
                        PLAYER.avatar.state = CrewState.dead;
                        SCREEN_MANAGER.pop_screen("Ship Navigation");
                    }
                }

                if (pointer.Intersects(quit.region))
                {
                    SCREEN_MANAGER.GameSounds[1].play();

                    // Without a current game, this returns to the main menu. With a game in
                    // progress, the game is saved first and the exit goes through the loading
                    // screen in database_shutdown mode, which then shows the main menu.
                    if (PLAYER.currentGame == null)
                    {
                        SCREEN_MANAGER.goto_screen("menu");
                    }
                    else
                    {
                        PLAYER.currentSession.unpause();
                        PLAYER.currentGame.save(PLAYER.currentGame.defaultFileName);
                        ((LoadingWorldScreen)SCREEN_MANAGER.get_screen("loadWorld")).mode = LoadScreenType.database_shutdown;
                        SCREEN_MANAGER.goto_screen("loadWorld");
                    }

                    // debug1 is the string Draw prints at the top left.
                    SCREEN_MANAGER.debug1 = "";
                }


                // The session is unpaused before saving, in the same order as the exit path, and
                // the menu then closes.
                if (pointer.Intersects(save.region) && PLAYER.currentGame != null)
                {
                    SCREEN_MANAGER.GameSounds[1].play();
                    PLAYER.currentSession.unpause();
                    PLAYER.currentGame.save(PLAYER.currentGame.defaultFileName);
                    SCREEN_MANAGER.pop_screen("Ship Navigation");
                }

                if (pointer.Intersects(settings.region))
                {
                    SCREEN_MANAGER.GameSounds[1].play();
                    // Settings is pushed on top, so this menu remains beneath it.
                    SCREEN_MANAGER.push_screen("settings");
                }

                if (pointer.Intersects(goback.region))
                {
                    SCREEN_MANAGER.GameSounds[1].play();
                    SCREEN_MANAGER.pop_screen("Ship Navigation");
                }
            }

            //do Konami code
            if (konamiStage > 0)
            {
                konamiTimer += elapsed;
                if (konamiTimer > 1)
                {
                    konamiStage = 0;
                }
            }
            else
            {
                konamiTimer = 0;
            }
            if (!PLAYER.debugMode)
            {
                // The sequence is Up Up Down Down Left Right Left Right B A, each counted on
                // release. A wrong key does not reset progress; only the timeout does. The check
                // is skipped once debug mode is on.
                switch (konamiStage)
                {
                    case 0:
                        if (!currentState.IsKeyDown(Keys.Up) && oldState.IsKeyDown(Keys.Up))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 1:
                        if (!currentState.IsKeyDown(Keys.Up) && oldState.IsKeyDown(Keys.Up))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 2:
                        if (!currentState.IsKeyDown(Keys.Down) && oldState.IsKeyDown(Keys.Down))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 3:
                        if (!currentState.IsKeyDown(Keys.Down) && oldState.IsKeyDown(Keys.Down))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 4:
                        if (!currentState.IsKeyDown(Keys.Left) && oldState.IsKeyDown(Keys.Left))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 5:
                        if (!currentState.IsKeyDown(Keys.Right) && oldState.IsKeyDown(Keys.Right))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 6:
                        if (!currentState.IsKeyDown(Keys.Left) && oldState.IsKeyDown(Keys.Left))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 7:
                        if (!currentState.IsKeyDown(Keys.Right) && oldState.IsKeyDown(Keys.Right))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 8:
                        if (!currentState.IsKeyDown(Keys.B) && oldState.IsKeyDown(Keys.B))
                        {
                            konamiStage++;
                            konamiTimer = 0;
                        }
                        break;
                    case 9:
                        if (!currentState.IsKeyDown(Keys.A) && oldState.IsKeyDown(Keys.A))
                        {
                            konamiStage = 0;
                            PLAYER.debugMode = true;
                            SCREEN_MANAGER.GameSounds[1].play();
                            SCREEN_MANAGER.alerts.Enqueue("Debug mode activated");
                        }
                        break;
                }
            }

            // Stored last, so every release test in this call compared against the previous frame.
            oldState = currentState;
            oldMouse = currentMouse;
        }

        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            // Clearing to black means nothing from the game is drawn behind the menu.
            SCREEN_MANAGER.Device.Clear(Color.Black);

            batch.Begin(SpriteSortMode.Deferred,
                        BlendState.NonPremultiplied,
                        SamplerState.PointWrap,
                        DepthStencilState.Default,
                        RasterizerState.CullNone);

            buttonBacker.Draw(batch);

            // Respawn, quicksave and save are drawn only when a game is loaded. The respawn and
            // save click handlers are also gated on the current game.
            if (PLAYER.currentGame != null)
            {
                suicide.Draw(batch);
                quickSave.Draw(batch);
                save.Draw(batch);
            }

            quit.Draw(batch);
            settings.Draw(batch);
            goback.Draw(batch);


            // SpriteBatch.DrawString throws on a null string or on characters the font lacks. The
            // catch empties debug1, so the next frame draws nothing instead of failing again.
            try
            {
                batch.DrawString(SCREEN_MANAGER.Font1, SCREEN_MANAGER.debug1, Vector2.Zero, CONFIG.textColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            }
            catch
            {
                SCREEN_MANAGER.debug1 = "";
            }

            // The software cursor is drawn last so it sits above every button.
            if (!CONFIG.hardwareCursor)
            {
                batch.Draw(SCREEN_MANAGER.AnimSheets[14], mousePos - mouseOrigin, mouseSource, Color.White);
            }

            batch.End();

            base.Draw(gameTime, batch);
        }
    }
}
