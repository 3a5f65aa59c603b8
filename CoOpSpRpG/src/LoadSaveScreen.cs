/*
 * Shows a start menu with four buttons (New Game, Continue, Load save, Exit) drawn over a
 * scrolling nebula backdrop and a framed panel. Init and resize both call positionThings, which
 * rebuilds the button list centered on the current viewport. Update reads input only while the
 * game window is active, and UpdateInput compares each frame's keyboard and mouse with the
 * previous frame's so that actions fire on release. Each button's action number picks a branch:
 * New Game, Continue and Load save set up the "loadWorld" screen and switch to it, while Exit pops
 * back to "menu". Load save opens a file picker on a separate STA thread and waits for it before
 * continuing.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using Steamworks;

namespace CoOpSpRpG
{
    public class LoadSaveScreen : Screen
    {
        /// <summary>
        /// Keyboard state from the previous frame, kept so that key actions fire once, on the frame
        /// a key is released.
        /// </summary>
        KeyboardState oldState;
        /// <summary>
        /// Mouse state from the previous frame; a click counts when the left button goes from
        /// Pressed to Released.
        /// </summary>
        MouseState oldMouse;

        ScrollingBackdrop backdrop;

        /// <summary>
        /// Rebuilt from scratch by positionThings; UpdateInput dispatches on each button's action
        /// number (0 Exit, 1 Continue, 2 Load save, 3 New Game).
        /// </summary>
        List<Clickable> buttons;

        /// <summary>
        /// Positions of the two description strings, offset from the Continue and Load save button
        /// anchors.
        /// </summary>
        Vector2 loadDesc;
        Vector2 revertDesc;

        /// <summary>
        /// Init clears this, but positionThings then sets it to true, so after Init the Load save
        /// description is drawn.
        /// </summary>
        bool showRevert;

        string loadDescription;
        string revertDescription;

        FancyRectangle2 buttonBacker;

        /// <summary>
        /// Written by loadSelectDialogue on the worker thread and read by UpdateInput only after
        /// that thread has ended; loadSelectName holds only the file name, without its folder.
        /// </summary>
        bool loadSelectWorked;
        string loadSelectName;

        public LoadSaveScreen(GraphicsDevice device, string name)
            : base(device, name)
        {
            loadDescription = "Continue the most recent game session.";
            revertDescription = "Loads a saved game session from a file.";
        }

        public override bool Init()
        {
            showRevert = false;
            backdrop = new NebShadBackdrop();
            positionThings();
            return base.Init();
        }

        /// <summary>
        /// Example on a 1920x1080 viewport: center x = 960, New Game anchor y = 240, Continue 340,
        /// Load save 540, Exit 740. Width / 2 is integer division before the float cast, so odd
        /// widths round down.
        /// </summary>
        private void positionThings()
        {
            buttons = new List<Clickable>();
            Vector2 buttonPosition = new Vector2((float)(SCREEN_MANAGER.Device.Viewport.Width / 2), 200f);
            // Panel inset 100 pixels on every side; at 1920x1080 it covers 1720x880 starting at
            // (100,100).
            buttonBacker = new FancyRectangle2(100, 100, SCREEN_MANAGER.Device.Viewport.Width - 200, SCREEN_MANAGER.Device.Viewport.Height - 200);
            buttonPosition = new Vector2((float)(SCREEN_MANAGER.Device.Viewport.Width / 2), (float)(SCREEN_MANAGER.Device.Viewport.Height / 2 - 200));
            AnimatedButton ab = new AnimatedButton("Continue", buttonPosition, 1, false);
            // Shifts the button left by half its region width so it is centered on the anchor x.
            ab.position = new Vector2(buttonPosition.X - ab.region.Width / 2, buttonPosition.Y);
            this.buttons.Add(ab);

            // Continue's description sits 60 pixels below its anchor and 120 pixels left of
            // center.
            loadDesc = buttonPosition;
            loadDesc.Y += 60;
            loadDesc.X -= 120;

            buttonPosition = new Vector2((float)(SCREEN_MANAGER.Device.Viewport.Width / 2), (float)(SCREEN_MANAGER.Device.Viewport.Height / 2 - 300));
            ab = new AnimatedButton("New Game", buttonPosition, 3, false);
            ab.position = new Vector2(buttonPosition.X - ab.region.Width / 2, buttonPosition.Y);
            this.buttons.Add(ab);

            showRevert = true;
            buttonPosition = new Vector2((float)(SCREEN_MANAGER.Device.Viewport.Width / 2), (float)(SCREEN_MANAGER.Device.Viewport.Height / 2));
            ab = new AnimatedButton("Load save", buttonPosition, 2, false);
            ab.position = new Vector2(buttonPosition.X - ab.region.Width / 2, buttonPosition.Y);
            this.buttons.Add(ab);

            revertDesc = buttonPosition;
            revertDesc.Y += 60;
            revertDesc.X -= 130;

            buttonPosition = new Vector2((float)(SCREEN_MANAGER.Device.Viewport.Width / 2), (float)(SCREEN_MANAGER.Device.Viewport.Height / 2 + 200));
            ab = new AnimatedButton("Exit", buttonPosition, 0, false);
            ab.position = new Vector2(buttonPosition.X - ab.region.Width / 2, buttonPosition.Y);
            this.buttons.Add(ab);
        }

        /// <summary>
        /// Button positions depend on the viewport, so a resize replaces the button list with new
        /// objects.
        /// </summary>
        public override void resize()
        {
            backdrop.resize(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height);
            positionThings();
        }

        /// <summary>
        /// Update and Draw both use backdrop, so Init must run again before this screen is updated
        /// or drawn after shutdown.
        /// </summary>
        public override void Shutdown()
        {
            backdrop = null;
        }

        public override void Update(float elapsed)
        {
            // While the window is inactive, oldState and oldMouse are not refreshed, so the first
            // active frame compares against the state from before focus was lost.
            if (Game1.instance.IsActive) { UpdateInput(); };

            foreach (Clickable ab in buttons) { ab.update(elapsed); }
            backdrop.Update(Vector2.Zero, Vector2.Zero, 1.0f, elapsed, false);

            base.Update(elapsed);
        }

        /// <summary>
        /// Runs on the worker thread started by UpdateInput. It only sets loadSelectWorked when the
        /// user confirms, so a cancel leaves it false.
        /// </summary>
        void loadSelectDialogue()
        {
            var fileDialog = new System.Windows.Forms.OpenFileDialog();

            // Limits the picker to .wsav files and opens it in the worldsaves folder under the
            // current directory.
            fileDialog.Filter = "WTF Save files|*.wsav";
            fileDialog.Title = "Select a save";
            fileDialog.Multiselect = false;

            fileDialog.InitialDirectory = Path.Combine(Directory.GetCurrentDirectory(), "worldsaves");

            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                loadSelectName = Path.GetFileName(fileDialog.FileName);
                loadSelectWorked = true;
            }

            return;
        }

        void UpdateInput()
        {
            KeyboardState ks = Keyboard.GetState();
            MouseState ms = Mouse.GetState();
            Rectangle mouseRect = new Rectangle(ms.X, ms.Y, 1, 1);

            // Alt+Enter toggles fullscreen on the frame the combination stops being held (Enter
            // released or both Alts released) after it was fully held the frame before.
            if (!ks.IsKeyDown(Keys.Enter) || !(ks.IsKeyDown(Keys.LeftAlt) || ks.IsKeyDown(Keys.RightAlt)))
                if (oldState.IsKeyDown(Keys.Enter))
                    if (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt))
                    {
                        CONFIG.toggleFullScreen();
                    }

            if (!ks.IsKeyDown(Keys.Escape))
                if (oldState.IsKeyDown(Keys.Escape))
                {
                    SCREEN_MANAGER.pop_screen("menu");
                }

            foreach (Clickable ab in buttons) { ab.hover(mouseRect); }
            // Clicks act on release, and a button is hit when the 1x1 cursor rectangle intersects
            // its region.
            if (ms.LeftButton == ButtonState.Released)
                if (oldMouse.LeftButton == ButtonState.Pressed)
                {
                    foreach (Clickable ab in buttons)
                    {
                        if (mouseRect.Intersects(ab.region))
                        {
                            switch (ab.action)
                            {
                                case 0:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    SCREEN_MANAGER.pop_screen("menu");
                                    break;
                                // Holding Left Shift at release turns on debug mode and shows an
                                // alert; otherwise debug mode is cleared. loadSelectSet = false
                                // tells the loading screen that no specific file was chosen.
                                case 1:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    if (ks.IsKeyDown(Keys.LeftShift))
                                    {
                                        PLAYER.debugMode = true;
                                        SCREEN_MANAGER.alerts.Enqueue("debug mode active");
                                    }
                                    else
                                    {
                                        PLAYER.debugMode = false;
                                    }

                                    LoadingWorldScreen lws = SCREEN_MANAGER.get_screen("loadWorld") as LoadingWorldScreen;
                                    lws.mode = LoadScreenType.load_game;
                                    lws.loadSelectSet = false;

                                    SCREEN_MANAGER.goto_screen("loadWorld");
                                    break;
                                case 2:
                                    SCREEN_MANAGER.GameSounds[1].play();

                                    System.Threading.Thread loaderThread;

                                    this.loadSelectWorked = false;
                                    // Windows Forms dialogs need an STA thread. Polling every 100
                                    // ms blocks Update, so this screen does not update until the
                                    // dialog closes.
                                    loaderThread = new System.Threading.Thread(loadSelectDialogue);
                                    loaderThread.SetApartmentState(System.Threading.ApartmentState.STA);
                                    loaderThread.Start();

                                    while (loaderThread.IsAlive) { System.Threading.Thread.Sleep(100); }
                                    // On cancel, nothing changes and debug mode keeps its previous
                                    // value.
                                    if (!loadSelectWorked)
                                    {
                                        break;
                                    }

                                    // ks was captured before the dialog opened, so this reads
                                    // Shift as it was on the click frame.
                                    if (ks.IsKeyDown(Keys.LeftShift))
                                    {
                                        PLAYER.debugMode = true;
                                        SCREEN_MANAGER.alerts.Enqueue("debug mode active");
                                    }
                                    else
                                    {
                                        PLAYER.debugMode = false;
                                    }

                                    LoadingWorldScreen lws1 = SCREEN_MANAGER.get_screen("loadWorld") as LoadingWorldScreen;
                                    lws1.mode = LoadScreenType.load_game;
                                    lws1.loadSelectName = loadSelectName;
                                    lws1.loadSelectSet = true;

                                    SCREEN_MANAGER.goto_screen("loadWorld");

                                    break;
                                // Unlike Continue and Load save, this branch only sets debugMode
                                // and never clears it, so an earlier true value carries over when
                                // Shift is not held.
                                case 3:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    if (ks.IsKeyDown(Keys.LeftShift))
                                    {
                                        PLAYER.debugMode = true;
                                        SCREEN_MANAGER.alerts.Enqueue("debug mode active");
                                    }
                                    (SCREEN_MANAGER.get_screen("loadWorld") as LoadingWorldScreen).mode = LoadScreenType.make_new_game;
                                    SCREEN_MANAGER.goto_screen("loadWorld");
                                    break;

                            }
                        }
                    }
                }

            // Stored after all checks so that the next frame's release detection compares against
            // this frame.
            oldState = ks;
            oldMouse = ms;
        }

        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            SCREEN_MANAGER.Device.Clear(Color.Black);
            // The backdrop draws before and outside this batch, so the panel and buttons layer
            // above it.
            backdrop.drawUnder(batch, Rectangle.Empty);

            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp,
                    DepthStencilState.None, RasterizerState.CullCounterClockwise, null);

            buttonBacker.Draw(batch);

            // If drawing debug1 throws, for example on a character the font lacks, the string is
            // cleared so the failure does not repeat every frame.
            try
            {
                batch.DrawString(SCREEN_MANAGER.Font1, SCREEN_MANAGER.debug1, Vector2.Zero, CONFIG.textColor, 0, Vector2.Zero, 1f, SpriteEffects.None, .5f);
            }
            catch
            {
                SCREEN_MANAGER.debug1 = "";
            }

            foreach (Clickable ab in buttons) { ab.Draw(batch); }

            batch.DrawString(SCREEN_MANAGER.Font1, loadDescription, loadDesc, CONFIG.textColor);
            // The Continue description is always drawn; the Load save description only when
            // showRevert is set.
            if (showRevert)
            {
                batch.DrawString(SCREEN_MANAGER.Font1, revertDescription, revertDesc, CONFIG.textColor);
            }

            batch.End();

            base.Draw(gameTime, batch);
        }
    }
}
