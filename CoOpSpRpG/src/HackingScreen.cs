/*
 * Runs a timed attempt to take over the player's current ship. Init reads the ship's
 * hackingAvailable, decides whether the attempt is locked out and, by a random roll, whether it
 * will fail, then sets the run's length. Update first waits for a click on the hack or abort
 * button while abortCatch is true. Once the hack starts, it advances two timers and pushes status
 * lines into a rolling messages array, one stage at a time. When hackTimer reaches hackDuration,
 * the result is applied through abort, lose or win, each of which changes screen.
 */
namespace CoOpSpRpG
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    public class HackingScreen : Screen {
        private KeyboardState oldState;
        private MouseState oldMouse;

        /// <summary>
        /// Seconds since the hack button was clicked. Init resets it to zero, and it only advances
        /// while abortCatch is false.
        /// </summary>
        private float hackTimer = 0;
        private float hackDuration;
        /// <summary>
        /// Seconds between message stages. It is set only on the non-lockout path of Init, and the
        /// stage logic reads it only when not locked out.
        /// </summary>
        private float stageDuration;
        private float stageTimer = 0;
        /// <summary>
        /// Stage 0 is shown in Init. Update walks stages 1 to 7 and then stays at 8, where only the
        /// background tint changes.
        /// </summary>
        private int stage;

        /// <summary>
        /// Length of the rolling messages array. It is also subtracted from the canvas width to
        /// size the progress bar, so 574 - 20 gives 554.
        /// </summary>
        private const int messageCount = 20;
        /// <summary>
        /// Reset to black in each Init. From stage 8 on, its red channel (on failure) or green
        /// channel (on success) rises by 1 per frame until it reaches 255.
        /// </summary>
        private Color redBack = Color.Black;

        /// <summary>
        /// Rolled once in Init and only revealed from stage 6 on. It is not reassigned on a
        /// lockout, but lockout is checked first wherever the outcome is decided.
        /// </summary>
        private bool willFail = false;
        private bool lockedOut = false;
        /// <summary>
        /// Index 0 holds the newest line. Init allocates a fresh array, so lines from an earlier
        /// attempt do not carry over.
        /// </summary>
        private string[] messages;

        /// <summary>
        /// status messages at random intervals based on:
        /// 0 = start
        /// 1 = fake out waiting
        /// 2 = waiting for password
        /// 3 = random guessing
        /// 4 = at windows
        /// 5 = at security
        /// 6 = wipe checks
        /// 7 = fail
        /// 
        /// 8 = local success
        /// 9 = local fail
        /// 10 = lock out
        /// </summary>
        private string[][] statusMessages;

        /// <summary>
        /// Its width is the progress fraction times 552 pixels, and its height is taken from
        /// MenuArt[230].
        /// </summary>
        private Rectangle barFill;
        private Vector2 timerSpot;
        private Vector2 headerSpot;

        /// <summary>
        /// True while waiting on the buttons. Init sets it, and a click on hack clears it when not
        /// locked out, which starts the timers.
        /// </summary>
        private bool abortCatch = false;
        private ImageButton hack;
        private ImageButton cancel;
        private Vector2 underlaySpot;
        private Vector2 barStartSpot;
        private Vector2 barHeaderSpot;
        private Vector2 chanceSpot;
        private Vector2 textSpot;

        /// <summary>
        /// Draw renders only this element.
        /// </summary>
        private GuiElement baseCanvas;

        private static Color color = new Color(94, 99, 112, 255);

        /// <summary>
        /// Builds the status table indexed by category as listed above. Each row holds one to six
        /// lines, and displayMessage picks one of them at random.
        /// </summary>
        public HackingScreen(GraphicsDevice device, string name) : base(device, name)
        {
            statusMessages = new string[11][];

            statusMessages[0] = new string[3];
            statusMessages[0][0] = "flipping switches";
            statusMessages[0][1] = "pressing buttons";
            statusMessages[0][2] = "twisting knobs";

            statusMessages[1] = new string[2];
            statusMessages[1][0] = "waiting patiently";
            statusMessages[1][1] = "waiting impatiently";

            statusMessages[2] = new string[1];
            statusMessages[2][0] = "at a login prompt";

            statusMessages[3] = new string[5];
            statusMessages[3][0] = "trying random passwords";
            statusMessages[3][1] = "searching for postit notes";
            statusMessages[3][2] = "mashing keys";
            statusMessages[3][3] = "yelling profanity";
            statusMessages[3][4] = "applying percussive maitenance";

            statusMessages[4] = new string[5];
            statusMessages[4][0] = "staring in disbelief at contents of desktop";
            statusMessages[4][1] = "searching for a menu";
            statusMessages[4][2] = "trying to comprehend options";
            statusMessages[4][3] = "disabling irritating assistant";
            statusMessages[4][4] = "minimizing a thousand browser windows";

            statusMessages[5] = new string[5];
            statusMessages[5][0] = "accessing security";
            statusMessages[5][1] = "changing permissions";
            statusMessages[5][2] = "account management subsystem starting";
            statusMessages[5][3] = "entering cryptographic key database";
            statusMessages[5][4] = "opening user management";

            statusMessages[6] = new string[6];
            statusMessages[6][0] = "claiming ownership";
            statusMessages[6][1] = "clearing user cache";
            statusMessages[6][2] = "resetting passwords";
            statusMessages[6][3] = "generating new credentials";
            statusMessages[6][4] = "decrypting drives";
            statusMessages[6][5] = "applying permissions";

            statusMessages[7] = new string[6];
            statusMessages[7][0] = "desperately closing endless pop-up windows";
            statusMessages[7][1] = "rolling face across keyboard";
            statusMessages[7][2] = "dialing tech support";
            statusMessages[7][3] = "it is beeping a lot";
            statusMessages[7][4] = "something smells like burning";
            statusMessages[7][5] = "the screen has gone blank";

            statusMessages[8] = new string[1];
            statusMessages[8][0] = "Success! The ship is yours.";

            statusMessages[9] = new string[1];
            statusMessages[9][0] = "Security system triggered. Self destruct activated!";

            statusMessages[10] = new string[1];
            statusMessages[10][0] = "Lock out in effect. Systems disabled.";

            CreateElements();
        }

        /// <summary>
        /// Centres a 574 by 324 canvas in the viewport. On a 1920 by 1080 viewport its corner is at
        /// (960 - 287, 540 - 162) = (673, 378). The Abort button's x is 574 - 10 - 134 - 10 = 420.
        /// </summary>
        private void CreateElements()
        {
            int width = 574;
            int height = 324;
            baseCanvas = new Canvas("base", SCREEN_MANAGER.white, SCREEN_MANAGER.Device.Viewport.Width / 2 - (width / 2), SCREEN_MANAGER.Device.Viewport.Height / 2 - (height / 2), 0, 0, width, height, SortType.horizontal);
            baseCanvas.AddProgressBar("", 10, 80, width - messageCount, 32, SCREEN_MANAGER.FF14, 100, CONFIG.iconCyan);
            GuiElement buttonWrap = baseCanvas.AddCanvas("button wrap", SCREEN_MANAGER.white, 0, 0, width, 32, SortType.none);
            buttonWrap.AddButton("Hack", SCREEN_MANAGER.white, 10, 0, 134, 32);
            buttonWrap.AddButton("Abort", SCREEN_MANAGER.white, width - 10 - 134 - 10, 0, 134, 32);
        }

        /// <summary>
        /// The category must be a valid row index from 0 to 10. One of its lines is chosen at
        /// random and pushed as the newest message.
        /// </summary>
        private void displayMessage(int category)
        {
            addMessage(statusMessages[category][RANDOM.Next(statusMessages[category].Length)]);
        }

        /// <summary>
        /// Shifts every entry down one slot, dropping the oldest at index 19, before placing the
        /// new line at index 0. It needs the array allocated in Init.
        /// </summary>
        private void addMessage(string b)
        {
            for (int i = messageCount - 1; i > 0; i--)
            {
                messages[i] = messages[i - 1];
            }

            messages[0] = b;
        }

        public override bool Init()
        {
            abortCatch = true;

            redBack = Color.Black;

            messages = new string[messageCount];

            // This lockout for faction 5 docked at a Station holds whatever hackingAvailable
            // says; the test below can only add a lockout.
            lockedOut = false;
            if (PLAYER.currentShip.faction == 5 && PLAYER.currentShip.dockedAt != null
                && PLAYER.currentShip.dockedAt.GetType() == typeof(Station))
            {
                lockedOut = true;
            }

            // hackingAvailable is passed to RANDOM.chance as the odds of success. A value of zero
            // or less skips the roll and forces a lockout. lose() sets it to 0, so the next
            // attempt on that ship is locked out.
            if (PLAYER.currentShip.hackingAvailable > 0)
            {
                willFail = !RANDOM.chance(PLAYER.currentShip.hackingAvailable);
            }
            else
            {
                lockedOut = true;
            }

            if (lockedOut)
            {
                // In a lockout, the hack button ignores clicks, so the timers never start and the
                // player leaves through the abort button.
                stage = 10;
                displayMessage(stage);

                stageTimer = 0;
                hackTimer = 0;
                hackDuration = 5;
            }
            else
            {
                stage = 0;
                displayMessage(stage);
                // Stage 0 is shown at once, so the first timed stage shows category 1.
                stage++;

                stageTimer = 0;
                hackTimer = 0;
                // A weaker hackingAvailable makes the run longer. For example, with
                // hackingAvailable 0.6 and a random draw of 0.5, the length is 10 + 2.5 + 0.4 × 30
                // = 24.5 seconds.
                hackDuration = 10 + (float)(RANDOM.NextDouble() * 5) + ((1 - PLAYER.currentShip.hackingAvailable) * 30);
                // Spreads the seven timed stages over all but the last second. With 24.5 seconds,
                // each stage lasts 23.5 / 7, about 3.36 seconds.
                stageDuration = (hackDuration - 1) / 7;
            }

            positionThings();

            return base.Init();
        }

        /// <summary>
        /// Places everything from the viewport centre and the size of MenuArt[229]. It rebuilds
        /// both buttons, so each Init gets fresh button state.
        /// </summary>
        private void positionThings()
        {
            int w = SCREEN_MANAGER.Device.Viewport.Width;
            int h = SCREEN_MANAGER.Device.Viewport.Height;

            Vector2 MID = new Vector2(w / 2, h / 2);

            underlaySpot = MID - new Vector2(SCREEN_MANAGER.MenuArt[229].Width / 2, SCREEN_MANAGER.MenuArt[229].Height / 2);
            barStartSpot = underlaySpot + new Vector2(46, 55);

            barHeaderSpot = barStartSpot;
            // The header sits 13 pixels above the bar start. Update moves its X to follow the
            // fill.
            barHeaderSpot.Y -= 13;

            chanceSpot = underlaySpot + new Vector2(385, 81);

            hack = new ImageButton(SCREEN_MANAGER.MenuArt[228], null, null, 0);
            cancel = new ImageButton(SCREEN_MANAGER.MenuArt[227], null, null, 1);

            hack.position = MID + new Vector2(-100, 100);
            cancel.position = MID + new Vector2(50, 100);

            textSpot = MID + new Vector2(-300, 150);
            headerSpot = new Vector2(450, 280);
            timerSpot = MID + new Vector2(-20, -49);

            barFill = new Rectangle();
            barFill.Height = SCREEN_MANAGER.MenuArt[230].Height;
        }

        /// <summary>
        /// Clicks count on the frame the left button is released after being pressed on the
        /// previous frame. This needs oldMouse to be stored at the end of each call.
        /// </summary>
        public override void Update(float elapsed)
        {
            MouseState currentMouse = Mouse.GetState();
            KeyboardState currentState = Keyboard.GetState();

            Rectangle pointer = new Rectangle(currentMouse.X, currentMouse.Y, 1, 1);

            if (abortCatch)
            {
                hack.visible = true;
                cancel.visible = true;

                hack.hover(pointer);
                cancel.hover(pointer);

                hack.update(elapsed);
                cancel.update(elapsed);

                if (currentMouse.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
                {
                    if (pointer.Intersects(cancel.region))
                    {
                        abort();
                    }

                    // The lockout check keeps a locked-out attempt from ever starting its timers.
                    if (pointer.Intersects(hack.region) && !lockedOut)
                    {
                        abortCatch = false;
                    }
                }
            }
            else
            {
                hackTimer += elapsed;
                stageTimer += elapsed;

                float per = hackTimer / hackDuration;
                // For example, at 12.25 of 24.5 seconds the fraction is 0.5, giving a fill 276
                // pixels wide. The header then sits at the bar start plus 261.
                barFill.Width = (int)(per * 552);
                barHeaderSpot.X = barStartSpot.X + barFill.Width - 15;

                hack.visible = false;
                cancel.visible = false;

                //check win condition
                if (hackTimer >= hackDuration)
                {
                    //lockout condition
                    if (lockedOut)
                    {
                        abort();
                    }
                    else if (willFail)
                    {
                        lose();
                    }
                    else
                    {
                        win();
                    }
                }

                //advance stage
                if (!lockedOut && stageTimer >= stageDuration)
                {
                    //get ready with a random bit of a delay on the next push
                    stageTimer = (float)(RANDOM.NextDouble() * 0.2 * stageDuration);

                    //random message
                    if (stage < 5)
                    {
                        displayMessage(stage);
                        stage++;
                    }

                    //give away almost no hints
                    else if (stage == 5)
                    {
                        displayMessage(stage);
                        stage++;
                    }

                    //now highlight the failure (or not)
                    else if (stage == 6)
                    {
                        // Stage 6 is where a doomed attempt first shows: category 7 for a failure,
                        // category 6 for a success.
                        if (willFail)
                        {
                            displayMessage(7);
                        }
                        else
                        {
                            displayMessage(6);
                        }
                        stage++;
                    }
                    else if (stage == 7)
                    {
                        // Stage 7 gives the verdict. It shows category 9, plus a klaxon cue when
                        // sound is on, or category 8 for success.
                        if (willFail)
                        {
                            displayMessage(9);
                            if (CONFIG.sound)
                            {
                                SOUND.soundBanks[0].PlayCue("klaxon_loop");
                            }
                        }
                        else
                        {
                            displayMessage(8);
                        }
                        stage++;
                    }
                    else if (stage > 7)
                    {

                        if (willFail)
                        {
                            if (redBack.R < 255)
                            {
                                redBack.R += 1;
                            }
                        }
                        else
                        {
                            if (redBack.G < 255)
                            {
                                redBack.G += 1;
                            }
                        }

                        // Setting the timer to stageDuration makes the stage test pass again on
                        // the next frame. This branch therefore runs every frame and tints by 1
                        // per frame until the hack ends.
                        stageTimer = stageDuration;
                    }
                }
            }

            // These saved states are what the next frame compares against to detect releases.
            oldMouse = currentMouse;
            oldState = currentState;
        }

        /// <summary>
        /// The ship becomes the team's owned ship. Its hackingAvailable is set to 1, so a later
        /// roll on it cannot fail.
        /// </summary>
        private void win()
        {
            PLAYER.currentTeam.ownedShip = PLAYER.currentShip.id;
            PLAYER.currentShip.hackingAvailable = 1;

            SCREEN_MANAGER.goto_screen("view");
        }

        /// <summary>
        /// Starts a 30-second self-destruct on the current cosm and marks the avatar's goal failed.
        /// It also sets hackingAvailable to 0, which locks out any later attempt on this ship.
        /// </summary>
        private void lose()
        {
            PROCESS_REGISTER.currentCosm.selfDestructTimer = 30;
            PLAYER.currentShip.hackingAvailable = 0;

            PLAYER.avatar.goalFailed();

            SCREEN_MANAGER.goto_screen("Ship Navigation");
        }

        /// <summary>
        /// Marks the goal failed and returns to navigation without changing the ship.
        /// </summary>
        private void abort()
        {
            PLAYER.avatar.goalFailed();

            SCREEN_MANAGER.goto_screen("Ship Navigation");
        }

        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            baseCanvas.Draw(batch);
        }
    }
}
