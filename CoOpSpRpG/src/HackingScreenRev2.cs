/*
 * Runs an overlay that lets the player take ownership of the hull they are currently on. Init
 * decides whether the attempt is blocked and resets the timer, the log and the decoding text
 * lines. The Hack button only sets hackingInProgress. After that, Update advances timer toward
 * hackingDuration and turns it into hackingPhase, which drives both the progress bar and the
 * shader intensity used in Draw. When the timer reaches the duration, win hands the hull over and
 * pops the screen. The Abort button instead runs Close, which cuts the hull's remaining hacking
 * allowance, and Shutdown clears the unfocus flag that Init set.
 */
using CoOpSpRpG.UI.Dynamic_GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace CoOpSpRpG
{
    /// <summary>
    /// A minigame / timer to allow the player to access a currenlty unowned hull
    /// </summary>
    public class HackingScreenRev2 : Screen
    {
        KeyboardState oldState;
        MouseState oldMouse;
        float hackTimer;
        float hackDuration;
        float stageDuration;
        float stageTimer;
        int stage;
        bool willFail;
        /// <summary>
        /// Set by Init when any blocking check fails. While it is true the Hack button does
        /// nothing, so Abort is the only way out.
        /// </summary>
        bool lockedOut;
        /// <summary>
        /// Rolling log of messageCount lines with the newest at index 0. Init allocates it, so
        /// addMessage must not run before Init.
        /// </summary>
        string[] messages;
        /// <summary>
        /// Nine categories of flavour lines, filled in the constructor. GetRandomMessage draws from
        /// them to seed the decoders.
        /// </summary>
        string[][] statusMessages;
        Rectangle barFill;
        Vector2 timerSpot;
        Vector2 headerSpot;
        const int messageCount = 20;
        Color redBack = Color.Black;
        /// <summary>
        /// Seconds the hack takes once started. Update divides the timer by it, so at 3 seconds the
        /// phase is 0.5 and the bar shows 50.
        /// </summary>
        float hackingDuration = 6;
        /// <summary>
        /// Subtracted from the mouse position when the software cursor is drawn, shifting the
        /// sprite 4 pixels up and left.
        /// </summary>
        Vector2 mouseOrigin = new Vector2(4, 4);
        Vector2 mousePosVec;
        Rectangle mouseSource = new Rectangle(0, 0, 24, 27);
        bool abortCatch;
        ImageButton hack;
        ImageButton cancel;


        Vector2 underlaySpot;
        Vector2 barStartSpot;
        Vector2 barHeaderSpot;
        Vector2 chanceSpot;
        Vector2 textSpot;


        Vector2 screenCenter;
        Vector2 encryptPos;

        List<TextDecodeAnim> decoders = new List<TextDecodeAnim>();

        /// <summary>
        /// Panel size in pixels. CreateElements and positionThings both center it on the viewport,
        /// and Draw also uses width for the ship image area.
        /// </summary>
        int width = 574;
        int height = 324;


        /// <summary>
        /// Static textures read only by Draw: the interior is drawn as the sprite, and the other
        /// two go to the hacking technique as mask and normal textures. They must be assigned
        /// before this screen draws.
        /// </summary>
        public static Texture2D shipInterior;
        public static Texture2D shipInteriorID;
        public static Texture2D shipBot; 

        /// <summary>
        /// Progress from 0 to 1. It sets the progress bar value and the shader intensity.
        /// </summary>
        float hackingPhase;
        float timer;
        GuiElement baseCanvas;
        bool hackingInProgress;
        ProgressBar progressbar;
        ImageButton continueButton;

        /// <summary>
        /// isOverlay is set first. CreateElements runs before the four decoders are added, and the
        /// decoders only get their text later, in Init.
        /// </summary>
        public HackingScreenRev2(GraphicsDevice device, string name)
            : base(device, name)
        {
            isOverlay = true;

            statusMessages = new string[9][];
            statusMessages[0] = new string[] { "flipping switches", "pressing buttons", "twisting knobs" };
            statusMessages[1] = new string[] { "waiting patiently", "waiting impatiently" };
            statusMessages[2] = new string[] { "at a login prompt" };
            statusMessages[3] = new string[] { "trying random passwords", "searching for postit notes", "mashing keys", "yelling profanity", "applying percussive maitenance" };
            statusMessages[4] = new string[] { "staring in disbelief at contents of desktop", "searching for a menu", "trying to comprehend options", "disabling irritating assistant", "minimizing a thousand browser windows" };
            statusMessages[5] = new string[] { "accessing security", "changing permissions", "account management subsystem starting", "entering cryptographic key database", "opening user management" };
            statusMessages[6] = new string[] { "claiming ownership", "clearing user cache", "resetting passwords", "generating new credentials", "decrypting drives", "applying permissions" };
            statusMessages[7] = new string[] { "desperately closing endless pop-up windows", "rolling face across keyboard", "dialing tech support", "it is beeping a lot", "something smells like burning", "the screen has gone blank" };
            statusMessages[8] = new string[] { "Success! Ship data received." };


            CreateElements();

            decoders.Add(new TextDecodeAnim(new Color(197, 250, 255, 160)));
            decoders.Add(new TextDecodeAnim(new Color(197, 250, 255, 160)));
            decoders.Add(new TextDecodeAnim(new Color(197, 250, 255, 160)));
            decoders.Add(new TextDecodeAnim(new Color(197, 250, 255, 160)));
        }

        /// <summary>
        /// Two-step pick: a category index, then a line index computed from that category's length.
        /// Init calls it once per decoder.
        /// </summary>
        string GetRandomMessage()
        {
            int index = RANDOM.getRandomNumber(7);
            return statusMessages[index][RANDOM.getRandomNumber(statusMessages[index].Length - 1)];
            
        }

        /// <summary>
        /// Builds the GUI tree once. baseCanvas sorts its children vertically, so the header, hash
        /// row, progress bar and button row stack in that order. The progress bar is kept in a
        /// field because Update writes its value every frame.
        /// </summary>
        void CreateElements()
        {
            baseCanvas = new Canvas("base", SCREEN_MANAGER.white, SCREEN_MANAGER.Device.Viewport.Width / 2 - width/2,
                SCREEN_MANAGER.Device.Viewport.Height / 2 - height/2, 0, 0, width, height, SortType.vertical);

            GuiElement header = baseCanvas.AddCanvas("Label wrap", SCREEN_MANAGER.white, 0, 0, width, 28, SortType.horizontal);
            Label headerText = (Label)header.AddLabel("Schematic decryption ready", SCREEN_MANAGER.FF14, 10, 2, 60, 24, CONFIG.textBrightColor,
                VerticalAlignment.bottom, 0, HorizontalAlignment.left, 0);

            GuiElement nextHash = baseCanvas.AddCanvas("Label wrap", SCREEN_MANAGER.white, 0, 200, width, 22, SortType.horizontal, CONFIG.transparentBlack);
            nextHash.AddLabel("Hash: ", SCREEN_MANAGER.FF12reg, 10, 0, 60, messageCount, CONFIG.textBrightColor,
                VerticalAlignment.bottom, 0, HorizontalAlignment.left, 0);
            nextHash.AddLabel("DASdW5--d4sdACAS546weqw89-ewASDascac ", SCREEN_MANAGER.FF12, 10, 0, 60, messageCount, CONFIG.textBrightColor,
                VerticalAlignment.bottom, 0, HorizontalAlignment.left, 0);

            progressbar = (ProgressBar)baseCanvas.AddProgressBar("", 10, 2, width - messageCount, 32, SCREEN_MANAGER.FF14, 100, CONFIG.iconCyan);

            GuiElement buttons = baseCanvas.AddCanvas("button wrap", SCREEN_MANAGER.white, 0, 4, width, 28, SortType.horizontal, CONFIG.transparentBlack);
            buttons.AddButton("Hack", SCREEN_MANAGER.white, 10, 0, 
                134, 28, Action_StartHack, 
                SCREEN_MANAGER.FF14, CONFIG.textBrightColor);
            // Abort's x works out to 574 - 288 = 286, which places it to the right of Hack in the
            // horizontal row. It calls Close rather than Shutdown directly.
            buttons.AddButton("Abort", SCREEN_MANAGER.white, width - 10 - 134 - 10 - 134, 0,
                134, 28, Close,
                SCREEN_MANAGER.FF14, CONFIG.textBrightColor);

        }

        /// <summary>
        /// Only flips the flag; the timing happens in Update. A click while the screen is locked
        /// out is ignored, and a second click while hacking changes nothing.
        /// </summary>
        public void Action_StartHack(GuiElement sender)
        {
            if (!lockedOut)
            {
                hackingInProgress = true;
            }
        }

        void displayMessage(int category)
        {
            addMessage(statusMessages[category][RANDOM.Next(statusMessages[category].Length)]);
        }

        public override void resize()
        {
            positionThings();
        }

        

        /// <summary>
        /// Shifts the log by one slot so index 0 takes the new line and the line at index 19 is
        /// dropped. The 19 matches messageCount - 1.
        /// </summary>
        void addMessage(string b)
        {
            //we iterate backward so we copy the next element into the def element wherein it rises one step closer to zero
            for (int i = 19; i > 0; i--)
            {
                messages[i] = messages[i - 1];
            }
            //we add our new element into the first available space
            messages[0] = b;
        }

        /// <summary>
        /// Runs each time the screen opens. It resets the log, timer and phase and marks the player
        /// unfocused, then runs three independent checks; each failed check adds its reason to the
        /// log and sets bail.
        /// </summary>
        public override bool Init()
        {
            bool bail = false;

            redBack = Color.Black;

            // Must be allocated before the checks below, because each failed check writes to it
            // through addMessage.
            messages = new string[messageCount];

            timer = 0f;
            hackingPhase = 0f;

            PLAYER.unfocus = true;

            // The station-security block is assigned before the hackingAvailable check, which can
            // only set bail, never clear it.
            if (PLAYER.currentShip.faction == 5 && PLAYER.currentShip.dockedAt != null && PLAYER.currentShip.dockedAt.GetType() == typeof(Station))
            {
                bail = true;
                addMessage("Hacking prevented by station security");
            }

            // A hull with no allowance left is refused. Close drives the allowance to 0 after a
            // second abort, so this check ends further attempts.
            if (PLAYER.currentShip.hackingAvailable <= 0)
            {
                bail = true;
                addMessage("This hull can not be unlocked via hacking");
            }

            // All five texture layers must exist for the unlock to go ahead.
            if (PLAYER.currentShip.top == null ||
                 PLAYER.currentShip.bot == null ||
                 PLAYER.currentShip.emit == null ||
                 PLAYER.currentShip.spec == null ||
                 PLAYER.currentShip.bump == null)
            {
                bail = true;
                addMessage("Hull is missing asset layers, unlock impossible");
            }

            lockedOut = bail;

            if (bail)
            {
                hackTimer = 5;
                hackDuration = 5;
            }

            // Each decoder gets a fresh random line and restarts its animation, so reopening the
            // screen shows new text.
            foreach (TextDecodeAnim anim in decoders)
            {
                string q = GetRandomMessage();
                anim.SetDecoder(q, q.Length * 2, 4);
            }

            positionThings();

            return base.Init();
        }

        /// <summary>
        /// Recomputes every screen-space position from the current viewport. Init and resize both
        /// call it, so the panel stays centered after the window size changes. It also builds a new
        /// continueButton on each call.
        /// </summary>
        void positionThings()
        {
            int screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            int screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            screenCenter = new Vector2(screenWidth / 2, screenHeight / 2);
            encryptPos = screenCenter - new Vector2(274, 110);

            baseCanvas.reposition(screenWidth / 2 - width / 2, screenHeight / 2 - height / 2, false);

            underlaySpot = screenCenter - new Vector2(SCREEN_MANAGER.MenuArt[229].Width / 2, SCREEN_MANAGER.MenuArt[229].Height / 2);
            barStartSpot = underlaySpot + new Vector2(46, 55);
            barHeaderSpot = barStartSpot;
            barHeaderSpot.Y -= 13;

            continueButton = new ImageButton(SCREEN_MANAGER.MenuArt[228], null, null);
            continueButton.position = screenCenter + new Vector2(-100, 100);

            textSpot = screenCenter + new Vector2(-300, 150);

            headerSpot = new Vector2(450, 280);
            timerSpot = screenCenter + new Vector2(-20, -49);

 
            barFill = new Rectangle();
            barFill.Height = SCREEN_MANAGER.MenuArt[230].Height;
        }



        public override void Update(float elapsed)
        {
            MouseState ms = Mouse.GetState();
            KeyboardState ks = Keyboard.GetState();
            Rectangle mouseRectangle = new Rectangle(ms.X, ms.Y, 1, 1);
            mousePosVec.X = ms.X;
            mousePosVec.Y = ms.Y;

            // Later checks overwrite earlier ones, so precedence runs bottom-up. Left release with
            // Left Shift held beats right click, then right drag, left drag, left click and plain
            // left release.
            MouseAction action = MouseAction.none;
            if (ms.LeftButton == ButtonState.Released) action = MouseAction.leftRelease;
            if (ms.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed) action = MouseAction.leftClick;
            if (ms.LeftButton == ButtonState.Pressed && oldMouse.LeftButton == ButtonState.Pressed) action = MouseAction.leftDrag;
            if (ms.RightButton == ButtonState.Pressed && oldMouse.RightButton == ButtonState.Pressed) action = MouseAction.rightDrag;
            if (ms.RightButton == ButtonState.Released && oldMouse.RightButton == ButtonState.Pressed) action = MouseAction.rightClick;
            if (ms.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
            {
                if (Keyboard.GetState().IsKeyDown(Keys.LeftShift))
                {
                    action = MouseAction.shiftLeftClick;
                }
            }

            // The canvas updates every frame, but hit-testing through mouseCheck is skipped while
            // the game window is not active.
            baseCanvas.update(elapsed, mouseRectangle, action);

            if (Game1.instance.IsActive)
            {
                baseCanvas.mouseCheck(mouseRectangle, action);
            }

            // The decoder text only animates while a hack is running.
            if (hackingInProgress)
            {
                foreach (TextDecodeAnim anim in decoders)
                {
                    anim.Update(elapsed);
                }

                timer += elapsed;
                hackingPhase = timer / hackingDuration;
                // Once the timer reaches the duration, the phase is pinned to 1 and
                // hackingInProgress is cleared before win, so win runs once.
                if (timer >= hackingDuration)
                {
                    hackingInProgress = false;
                    hackingPhase = 1f;
                    win();
                }
            }

            // Written every frame, so the bar follows hackingPhase even when idle. It keeps the
            // last value until Init resets the phase.
            progressbar.currentValue = hackingPhase * 100f;

            // Stored for edge detection on the next frame.
            oldMouse = ms;
            oldState = ks;
        }

        /// <summary>
        /// Grants the hull. It records the hull as the team's owned ship and zeroes its allowance
        /// so it cannot be hacked again. It then unlocks the hull in character data, awards 250
        /// experience and returns to the view screen.
        /// </summary>
        void win()
        {
            PLAYER.currentTeam.ownedShip = PLAYER.currentShip.id;
            PLAYER.currentShip.hackingAvailable = 0;

            CHARACTER_DATA.unlockHull(PLAYER.currentShip);
            CHARACTER_DATA.exp += 250;

            SCREEN_MANAGER.pop_screen("view");
        }

        /// <summary>
        /// Restores cursor visibility to match the config and clears the unfocus flag set in Init.
        /// </summary>
        public override void Shutdown()
        {
            if (CONFIG.hardwareCursor)
            {
                SCREEN_MANAGER.game.IsMouseVisible = true;
            }
            else
            {
                SCREEN_MANAGER.game.IsMouseVisible = false;
            }

            PLAYER.unfocus = false;

            base.Shutdown();
        }

        /// <summary>
        /// Abort handler. Trace: an allowance of 3 becomes 0.1 and a floating message says one
        /// attempt remains. Aborting again at 0.1 sets it to 0, and the next Init then refuses the
        /// hull.
        /// </summary>
        public void Close(GuiElement sender)
        {
            PLAYER.currentTeam.ownedShip = PLAYER.currentShip.id;

            if (PLAYER.currentShip.hackingAvailable > 0.1f)
            {
                PLAYER.currentShip.hackingAvailable = 0.1f;
                PLAYER.currentShip.floatyText.Enqueue("Hacking attempts remaining: 1");
            }
            else if (PLAYER.currentShip.hackingAvailable <= 0.1f)
            {
                PLAYER.currentShip.hackingAvailable = 0f;
            }
            
            SCREEN_MANAGER.pop_screen("view");
        }

        /// <summary>
        /// Returns a destination rectangle that fits size inside targetRec, keeps the aspect ratio,
        /// never scales up and is centered on targetRec. Example: 1148x200 in a 574x200 target
        /// gives ratios 2 and 1, so the ratio is 2 and the result is 574x100, centered. A 400x100
        /// image fits as is and is only centered.
        /// </summary>
        public Rectangle GetImageOffset(Vector2 size, Rectangle targetRec)
        {
            Rectangle sourceRec;
            float ratio;

            if (size.X <= targetRec.Width && size.Y <= targetRec.Height)
            {
                sourceRec = new Rectangle(0, 0, (int)size.X, (int)size.Y);
            }
            else if (size.X / targetRec.Width > size.Y / targetRec.Height)
            {
                ratio = (size.X / targetRec.Width);
                sourceRec = new Rectangle(0, 0, (int)(size.X / ratio), (int)(size.Y / ratio));
            }
            else
            {
                ratio = (size.Y / targetRec.Height);
                sourceRec = new Rectangle(0, 0, (int)(size.X / ratio), (int)(size.Y / ratio));
            }

            Vector2 center = new Vector2(targetRec.X + targetRec.Width / 2, targetRec.Y + targetRec.Height / 2);
            sourceRec.X = (int)center.X - sourceRec.Width / 2;
            sourceRec.Y = (int)center.Y - sourceRec.Height / 2;
            return sourceRec;
        }

        private static Color color = new Color(94, 99, 112, 255);
        /// <summary>
        /// Immediate sort mode applies the effect on each draw call, which lets the technique and
        /// its parameters change between the canvas, the ship image and the text within one batch.
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicScreen;

            baseCanvas.Draw(batch);

            // The hacking technique's intensity follows hackingPhase, so the ship image changes as
            // the hack progresses.
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasic.Techniques["hacking"];
            SCREEN_MANAGER.spriteBasic.Parameters["maskTex"].SetValue(shipInteriorID);
            SCREEN_MANAGER.spriteBasic.Parameters["normalTex"].SetValue(shipBot);
            SCREEN_MANAGER.spriteBasic.Parameters["intensity"].SetValue(hackingPhase);


            // The image area is as wide as the panel and 200 tall, centered 30 pixels above screen
            // center.
            Rectangle boundsTarget = new Rectangle((int)screenCenter.X - width/2, (int)screenCenter.Y - 100 - 30, width, 200);
            
            // The aspect test uses half of the interior texture's width.
            Vector2 texSize = new Vector2(shipInterior.Width/2, shipInterior.Height);
            // A tall image is fitted into the swapped box and drawn rotated a quarter turn about
            // its center. It is placed at screen center, raised by 30, so it lies across the wide
            // area.
            if (texSize.Y > texSize.X)
            {
                int tempW = boundsTarget.Width;
                boundsTarget.Width = boundsTarget.Height;
                boundsTarget.Height = tempW;
                boundsTarget = GetImageOffset(texSize, boundsTarget);
                boundsTarget.X = (int)screenCenter.X;
                boundsTarget.Y = (int)screenCenter.Y - 30;
                batch.Draw(shipInterior, boundsTarget, null, Color.White, (float)Math.PI / 2f, new Vector2(boundsTarget.Width/2, boundsTarget.Height/2), SpriteEffects.None, 1f);
            }
            else
            {
                batch.Draw(shipInterior, GetImageOffset(texSize, boundsTarget), Color.White);
            }
            
            // Switches back to the plain technique so the decoder text and cursor do not go
            // through the hacking effect.
            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicScreen;

            for (int i = 0; i < decoders.Count; i++)
            {
                batch.DrawString(SCREEN_MANAGER.FF12, decoders[i].outputString, encryptPos + new Vector2(0, i * 30), decoders[i].currentColor);
            }

            // The software cursor is drawn only when the hardware cursor is off.
            if (!CONFIG.hardwareCursor)
            {
                batch.Draw(SCREEN_MANAGER.AnimSheets[14], mousePosVec - mouseOrigin, mouseSource, Color.White);
            }

            batch.End();
        }
    }
}
