/*
 * Runs a menu screen that lists the saved ship profiles as clickable pickers with their top art,
 * and lets the player create a new profile by typing a name and choosing a hull. Init builds the
 * fixed buttons, one picker and art position per profile, and the scrollbar, and Update polls
 * mouse and keyboard each frame through UpdateInput, which dispatches clicks by action id.
 * Clicking New profile attaches a window text handler that feeds keyboardCharacterEntered and
 * reveals Confirm, Next and Prev. Next and Prev walk first through the unlocked hulls, then
 * through actors loaded from flotilla files. Submitting appends a Profile to
 * PROGRESS.ShipProfiles, selects and saves it, and opens the fitting screen, while Shutdown
 * detaches the text handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace CoOpSpRpG
{
    public class ProfileSelection : Screen
    {
		/// <summary>
		/// Previous frame's keyboard and mouse states, overwritten at the end of UpdateInput;
		/// comparing them with the current states detects chord releases, wheel movement and click
		/// releases.
		/// </summary>
		KeyboardState oldState;
        MouseState oldMouse;
		/// <summary>
		/// Fixed buttons with action ids 0 to 4 (New profile, Exit, Confirm, Next, Prev); the
		/// switch in UpdateInput depends on these ids.
		/// </summary>
		List<AnimatedButton> buttons;
		/// <summary>
		/// One picker per saved profile, in ShipProfiles order, with action ids starting at 5 so
		/// that action minus 5 is the profile index.
		/// </summary>
		List<Button> pickers;
		/// <summary>
		/// Top-left position of each profile's top art, parallel to pickers and ShipProfiles; the
		/// art is drawn shifted by selectedOffset so it scrolls with the pickers.
		/// </summary>
		List<Vector2> artPoses;
        /// <summary>
        /// Where the candidate hull art is drawn during profile creation; only X is recomputed, to
        /// center the art, and Y stays at 200.
        /// </summary>
        Vector2 selectArtPos;
        /// <summary>
        /// selectedPos places the Choose Hull heading; selectedOffset is the vertical scroll shift,
        /// set to minus the scroll value on every active frame.
        /// </summary>
        Vector2 selectedPos, selectedOffset;
		AnimatedButton confirm;
		AnimatedButton next;
		AnimatedButton prev;
		Vector2 artpos1, artpos2, artpos3, artpos4;
        /// <summary>
        /// Name entry field; it starts with placeholder text that creatSubmitAction refuses as a
        /// name.
        /// </summary>
        TextInput addr;

        /// <summary>
        /// Index into hulls of the candidate hull, or -1 when the candidate is an actor from a
        /// flotilla file, which openFlotilla, flotillaIndex and flotillaInternalIndex then
        /// identify.
        /// </summary>
        int selectedHull;
        /// <summary>
        /// Ship ids copied from PROGRESS.ShipsUnlocked, rebuilt in Init and again on every Update
        /// so newly unlocked ships can be picked.
        /// </summary>
        int[] hulls;
        VerticleScroll scroll;
        ScrollingBackdrop backdrop;

        /// <summary>
        /// The flotilla file at flotillaFiles[flotillaIndex], loaded, whose actor at
        /// flotillaInternalIndex is the current flotilla candidate.
        /// </summary>
        FlotillaCache openFlotilla;
        int flotillaIndex;
        int flotillaInternalIndex;
        string[] flotillaFiles;
        /// <summary>
        /// GPU texture built from openActor's top pixels; it is disposed and rebuilt whenever Next
        /// or Prev moves the selection.
        /// </summary>
        Texture2D flotillaTop;
        WorldActor openActor;
		
		/// <summary>
		/// Centers the Choose Hull heading on x = 330 by subtracting half its measured width.
		/// artPoses is created only here and cleared in Init, so re-running Init refills it rather
		/// than appending.
		/// </summary>
		public ProfileSelection(GraphicsDevice device, string name) : base(device, name)
		{
            selectedPos = new Vector2(330 - SCREEN_MANAGER.Font1.MeasureString("Choose Hull").X / 2, 160);
			selectArtPos = new Vector2(0, 200);
			artPoses = new List<Vector2>();
		}
		
		/// <summary>
		/// Rebuilds the screen state from PROGRESS and PLAYER; the button and picker lists are
		/// replaced, so calling it again starts the layout fresh.
		/// </summary>
		public override bool Init()
		{
            backdrop = new NebShadBackdrop();
            // Copies the unlocked ship set into an array so that selectedHull can index it.
            hulls = new int[PROGRESS.ShipsUnlocked.Count];
            int c = 0;

            foreach (int i in PROGRESS.ShipsUnlocked)
            {
                hulls[c] = i;
                c++;
            }
            selectedOffset = Vector2.Zero;
            addr = new TextInput(new Vector2(300, 100), 220);
            addr.text = "Enter Character Name";
			buttons = new List<AnimatedButton>();
			pickers = new List<Button>();
			// The ids passed here must match the cases in UpdateInput's switch.
			buttons.Add(new AnimatedButton("New profile", new Vector2(100, 100), 0));
			buttons.Add(new AnimatedButton("Exit", new Vector2(100, 150), 1));
			// Confirm, Next and Prev start hidden, and clicks on hidden buttons are ignored;
			// clicking New profile reveals them.
			confirm = new AnimatedButton("Confirm", new Vector2(100, 600), 2);
			confirm.visible = false;
			buttons.Add(confirm);
			next = new AnimatedButton("Next", new Vector2(450, 200), 3);
			next.visible = false;
			buttons.Add(next);
			prev = new AnimatedButton("Prev", new Vector2(100, 200), 4);
            prev.visible = false;
			buttons.Add(prev);
            // Lays the pickers out in a column at x = 600 from y = 150, each row as tall as that
            // profile's top art plus a 20 pixel gap; tops 64 and 96 high start rows at 150 and 234
            // and leave y0 at 350.
            int y0 = 150;
            int profileIndex = 0;
            // Picker ids start right after the five fixed buttons.
            byte actionId = 5;
            artPoses.Clear();
            while (PROGRESS.ShipProfiles.Count() > profileIndex)
            {
                Button b = new Button(PROGRESS.ShipProfiles[profileIndex].name, new Vector2(600, y0), actionId);
                pickers.Add(b);
                float xDist = 700;
                try
                {
                    // The art sits 30 pixels right of the picker text, which starts at x = 600; if
                    // measuring throws, a fixed x of 700 is used.
                    xDist = 630 + SCREEN_MANAGER.Font1.MeasureString(b.text).X;
                }
                catch
                {
                    xDist = 700;
                }
                artPoses.Add(new Vector2(xDist, y0));
                y0 += PROGRESS.ShipProfiles[profileIndex].top.Height;
                y0 += 20;
                profileIndex++;
                actionId++;

            }
            // The scrollbar is the viewport height less 200 tall, and its range ends at the list
            // height minus the viewport height, e.g. y0 = 510 on a 720 high viewport gives -210.
            scroll = new VerticleScroll(SCREEN_MANAGER.Device.Viewport.Height - 200, new Vector2(550, 100), 0, y0 - SCREEN_MANAGER.Device.Viewport.Height);
            // Flotilla files in the data folder supply the further hull candidates reached past
            // the last unlocked hull.
            flotillaFiles = DATA_FOLDER.getFiles("*.flt");
            // Highlights every picker whose text equals the current player's profile name; with no
            // profile, none glow.
            foreach(Button b in pickers)
            {
                if (PLAYER.profile != null && b.text == PLAYER.profile.name)
                {
                    b.glow = true;
                }
                else
                {
                    b.glow = false;
                }

            }
			return base.Init();
		}

        /// <summary>
        /// Recomputes the same list height as Init without rebuilding the pickers, and replaces the
        /// scrollbar so it fits the new viewport size.
        /// </summary>
        public override void resize()
        {
            int y0 = 150;
            int profileIndex = 0;
            while (PROGRESS.ShipProfiles.Count() > profileIndex)
            {

                y0 += PROGRESS.ShipProfiles[profileIndex].top.Height;
                y0 += 20;
                profileIndex++;
            }
            scroll = new VerticleScroll(SCREEN_MANAGER.Device.Viewport.Height - 200, new Vector2(550, 100), 0, y0 - SCREEN_MANAGER.Device.Viewport.Height);
            base.resize();
        }
		
        public override void Update(float elapsed)
        {
            // Rebuilt every frame so hulls tracks PROGRESS.ShipsUnlocked even while this screen is
            // open.
            hulls = new int[PROGRESS.ShipsUnlocked.Count];
            int c = 0;

            foreach (int i in PROGRESS.ShipsUnlocked)
            {
                hulls[c] = i;
                c++;
            }
            // Input is read only while the game window is active, so the pickers and scroll offset
            // freeze when it loses focus, while the fixed buttons and backdrop keep updating.
            if (Game1.instance.IsActive)
            {
                UpdateInput();
                // Pickers and profile art move up by the scroll value; a value of 40 draws them 40
                // pixels higher.
                selectedOffset.Y = -scroll.current;
                foreach (Button b in pickers)
                {
                    b.offset.Y = -scroll.current;
                    b.update(elapsed);
                }
            }
			foreach (AnimatedButton b in buttons)
			{
				b.update(elapsed);
			}
            backdrop.Update(Vector2.Zero, Vector2.Zero, 1, elapsed, false);
            base.Update(elapsed);
		}
		
        /// <summary>
        /// Receives characters from the window TextInput event: Escape (27) returns to the menu,
        /// Enter (13) submits the name, punctuation is dropped, and any other character goes to the
        /// name field.
        /// </summary>
        private void keyboardCharacterEntered(char character)
        {
            if (character == (char)27)
            {
                SCREEN_MANAGER.goto_screen("menu");
                return;
            }
            else if (character == (char)13)
            {
                creatSubmitAction();
                return;

            }
            else if (Char.IsPunctuation(character))
            {
                return;
            }
            addr.CharacterEntered(character);
        }
		
		void UpdateInput()
		{
            KeyboardState currState = Keyboard.GetState();
			MouseState newState = Mouse.GetState();
			Rectangle cursor = new Rectangle(newState.X, newState.Y, 1, 1);
            // Alt+Enter toggles full screen once, on the first frame the chord is no longer held
            // after being held the frame before, so holding it down does not toggle repeatedly.
            if (!(currState.IsKeyDown(Keys.Enter) && (currState.IsKeyDown(Keys.LeftAlt) || currState.IsKeyDown(Keys.RightAlt))))
            {
                if (oldState.IsKeyDown(Keys.Enter) && (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt)))
                {
                    CONFIG.toggleFullScreen();
                }

            }
            // Dragging ends whenever the left button is up and begins when it is pressed over the
            // scrollbar region; setY receives the cursor Y every frame regardless.
            if (newState.LeftButton == ButtonState.Released)
            {
                scroll.dragging = false;
            }

            if (newState.LeftButton == ButtonState.Pressed && cursor.Intersects(scroll.region))
            {
                scroll.dragging = true;

            }
            scroll.setY(newState.Y);
            if (newState.ScrollWheelValue != oldMouse.ScrollWheelValue)
            {
                // The wheel delta is divided by 5 and subtracted, so one upward notch of 120
                // lowers the scroll value by 24 and moves the list down.
                scroll.setValue(scroll.current - (newState.ScrollWheelValue - oldMouse.ScrollWheelValue) / 5);

            }
			// Hover state is refreshed for every button each frame, visible or not.
			foreach (AnimatedButton b in buttons)
			{
				b.hover(cursor);
			}
			// A click counts on the frame the left button is released after being pressed, tested
			// at the release position.
			if (newState.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
			{
				foreach (AnimatedButton b in buttons)
				{
					if (b.visible && cursor.Intersects(b.region))
					{
                        switch (b.action)
                        {
                            case (0):
                                {
                                    // The visibility guard ensures the TextInput handler is
                                    // attached only once. Shutdown detaches it under the same
                                    // confirm.visible condition.
                                    if (confirm.visible || !SCREEN_MANAGER.loaded)
                                    {
                                        break;
                                    }
                                    // Clears the placeholder, reveals the creation buttons and
                                    // centers the current candidate's art. Init does not reset
                                    // selectedHull, so the candidate is whatever was last chosen,
                                    // starting at index 0.
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    SCREEN_MANAGER.game.winForm.TextInput += Window_TextInput;
                                    addr.text = "";
                                    confirm.visible = true;
                                    next.visible = true;
                                    prev.visible = true;
                                    if (selectedHull == -1)
                                    {
                                        // Centers the art between x = 150 + next.width and x =
                                        // 460: with next.width 60 and art 100 wide, w2 = 210, w3 =
                                        // 250, rx = 335 and X = 285.
                                        int w1 = flotillaTop.Width;
                                        int w2 = 150 + next.width;
                                        int w3 = 460 - w2;
                                        int rx = 460 - (w3 / 2);
                                        selectArtPos.X = rx - w1 / 2;
                                    }
                                    else
                                    {
                                        int w1 = SCREEN_MANAGER.ShipTops[hulls[selectedHull]].Width;
                                        int w2 = 150 + next.width;
                                        int w3 = 460 - w2;
                                        int rx = 460 - (w3 / 2);
                                        selectArtPos.X = rx - w1 / 2;
                                    }

                                    
                                    break;
                                }
                            case (1):
                                {
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    SCREEN_MANAGER.goto_screen("menu");
                                    break;
                                }
                            case (2):
                                {
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    creatSubmitAction();
                                    break;
                                }
                            case (3):
                                {
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    pickNextHull();
                                    break;
                                }
                            case (4):
                                {
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    pickPrevHull();
                                    break;
                                }
                        }
						
					}
				}
                // Picker action minus 5 gives the profile index; clicking a picker switches the
                // active profile without leaving the screen.
                foreach (Button b in pickers)
                {
                    if (b.visible && cursor.Intersects(b.region))
                    {
                        SCREEN_MANAGER.GameSounds[1].play();
                        selectProfile(b.action - 5);
                    }
                }
			}
            // Stored last so that the next frame compares against this one.
            oldState = currState;
            oldMouse = newState;
		}

        /// <summary>
        /// Advances the candidate through the unlocked hulls in order, then through each actor of
        /// each flotilla file in turn, and wraps back to hull 0 after the last file or when no
        /// later file holds an actor.
        /// </summary>
        private void pickNextHull()
        {
            // Frees the previous candidate's texture before a new one is built.
            if (flotillaTop != null)
            {
                flotillaTop.Dispose();
                flotillaTop = null;
            }
            if (selectedHull == -1)
            {
                flotillaInternalIndex++;

                // Past the last actor of this file, move to the first actor of the next file.
                if (flotillaInternalIndex >= openFlotilla.actors.Count)
                {
                    flotillaInternalIndex = 0;
                    flotillaIndex++;

                    if (flotillaIndex < flotillaFiles.Length)
                    {
                        string filename = flotillaFiles[flotillaIndex];
                        openFlotilla = new FlotillaCache(filename);
                        openFlotilla.load();
                        // Files that load with no actors are skipped; running out of files wraps
                        // to hull 0.
                        while (openFlotilla.actors == null || openFlotilla.actors.Count == 0)
                        {
                            flotillaIndex++;
                            if (flotillaIndex < flotillaFiles.Length)
                            {
                                filename = flotillaFiles[flotillaIndex];
                                openFlotilla = new FlotillaCache(filename);
                                openFlotilla.load();
                            }
                            else
                            {
                                selectedHull = 0;
                                return;
                            }
                            
                        }
                        openActor = openFlotilla.actors[flotillaInternalIndex];
                        //load
                        flotillaTop = new Texture2D(SCREEN_MANAGER.Device, openActor.width, openActor.height);
                        flotillaTop.SetData<Color>(openActor.top);
                    }
                    else
                    {
                        selectedHull = 0;
                    }

                }
                else
                {
                    openActor = openFlotilla.actors[flotillaInternalIndex];
                    //load
                    flotillaTop = new Texture2D(SCREEN_MANAGER.Device, openActor.width, openActor.height);
                    flotillaTop.SetData<Color>(openActor.top);
                }

            }
            else
            {
                // Past the last unlocked hull, switch to flotilla mode at the first actor of the
                // first file, or wrap to 0 when there are no flotilla files.
                selectedHull++;
                if (selectedHull == hulls.Length)
                {
                    if (flotillaFiles.Length != 0)
                    {
                        selectedHull = -1;
                        flotillaInternalIndex = 0;
                        flotillaIndex = 0;
                        string filename = flotillaFiles[flotillaIndex];
                        openFlotilla = new FlotillaCache(filename);
                        openFlotilla.load();

                        // An empty first file is skipped by recursing in flotilla mode: the index
                        // 0 is incremented past the empty list, so the next file with actors is
                        // opened or the selection wraps to hull 0.
                        if (openFlotilla.actors.Count == 0)
                        {
                            pickNextHull();
                            return;
                        }

                        openActor = openFlotilla.actors[flotillaInternalIndex];
                        //load
                        flotillaTop = new Texture2D(SCREEN_MANAGER.Device, openActor.width, openActor.height);
                        flotillaTop.SetData<Color>(openActor.top);
                    }
                    else
                    {
                        selectedHull = 0;
                    }
                }
            }

            // Recenters the art for whichever candidate is now selected, with the same formula as
            // the New profile click.
            if (selectedHull == -1)
            {
                int w1 = flotillaTop.Width;
                int w2 = 150 + next.width;
                int w3 = 460 - w2;
                int rx = 460 - (w3 / 2);
                selectArtPos.X = rx - w1 / 2;
            }
            else
            {
                int w1 = SCREEN_MANAGER.ShipTops[hulls[selectedHull]].Width;
                int w2 = 150 + next.width;
                int w3 = 460 - w2;
                int rx = 460 - (w3 / 2);
                selectArtPos.X = rx - w1 / 2;
            }

        }

        /// <summary>
        /// Mirror of pickNextHull: steps back through flotilla actors and files, moves from hull 0
        /// into the last actor of the last flotilla file, and returns to the last unlocked hull
        /// after the first file.
        /// </summary>
        private void pickPrevHull()
        {
            if (flotillaTop != null)
            {
                flotillaTop.Dispose();
                flotillaTop = null;
            }
            if (selectedHull == -1)
            {
                flotillaInternalIndex--;

                if (flotillaInternalIndex < 0)
                {
                    
                    flotillaIndex--;

                    if (flotillaIndex >= 0)
                    {
                        string filename = flotillaFiles[flotillaIndex];
                        openFlotilla = new FlotillaCache(filename);
                        openFlotilla.load();
                        // Files with no actors are skipped going backwards; running out of files
                        // wraps to the last unlocked hull.
                        while (openFlotilla.actors == null || openFlotilla.actors.Count == 0)
                        {
                            flotillaIndex--;
                            if (flotillaIndex >= 0)
                            {
                                filename = flotillaFiles[flotillaIndex];
                                openFlotilla = new FlotillaCache(filename);
                                openFlotilla.load();
                            }
                            else
                            {
                                selectedHull = hulls.Length - 1;
                                return;
                            }

                        }
                        // A file entered from its end starts at its last actor.
                        flotillaInternalIndex = openFlotilla.actors.Count - 1;
                        openActor = openFlotilla.actors[flotillaInternalIndex];
                        //load
                        flotillaTop = new Texture2D(SCREEN_MANAGER.Device, openActor.width, openActor.height);
                        flotillaTop.SetData<Color>(openActor.top);
                    }
                    else
                    {
                        selectedHull = hulls.Length - 1;
                    }

                }
                else
                {
                    openActor = openFlotilla.actors[flotillaInternalIndex];
                    //load
                    flotillaTop = new Texture2D(SCREEN_MANAGER.Device, openActor.width, openActor.height);
                    flotillaTop.SetData<Color>(openActor.top);
                }

            }
            else
            {
                selectedHull--;
                // Before hull 0, switch to flotilla mode at the end of the last file, or wrap to
                // the last hull when there are no flotilla files.
                if (selectedHull < 0)
                {
                    if (flotillaFiles.Length != 0)
                    {
                        selectedHull = -1;
                        flotillaIndex = flotillaFiles.Length - 1;
                        string filename = flotillaFiles[flotillaIndex];
                        openFlotilla = new FlotillaCache(filename);
                        openFlotilla.load();

                        if (openFlotilla.actors.Count == 0)
                        {
                            pickPrevHull();
                            return;
                        }

                        flotillaInternalIndex = openFlotilla.actors.Count - 1;
                        openActor = openFlotilla.actors[flotillaInternalIndex];
                        //load
                        flotillaTop = new Texture2D(SCREEN_MANAGER.Device, openActor.width, openActor.height);
                        flotillaTop.SetData<Color>(openActor.top);
                    }
                    else
                    {
                        selectedHull = hulls.Length - 1;
                    }
                }
            }

            // Recenters the art for the new candidate.
            if (selectedHull == -1)
            {
                int w1 = flotillaTop.Width;
                int w2 = 150 + next.width;
                int w3 = 460 - w2;
                int rx = 460 - (w3 / 2);
                selectArtPos.X = rx - w1 / 2;
            }
            else
            {
                int w1 = SCREEN_MANAGER.ShipTops[hulls[selectedHull]].Width;
                int w2 = 150 + next.width;
                int w3 = 460 - w2;
                int rx = 460 - (w3 / 2);
                selectArtPos.X = rx - w1 / 2;
            }

        }

        private void previousHull()
        {

        }

        /// <summary>
        /// Forwards window TextInput characters, which are attached on New profile, to the
        /// name field handler.
        /// </summary>
        private void Window_TextInput(object sender, TextInputEventArgs e)
        {
            this.keyboardCharacterEntered(e.Character);
        }

        /// <summary>
        /// Builds a profile from the typed name and the current candidate, appends it to
        /// PROGRESS.ShipProfiles, makes it the player's profile, saves it and opens the fitting
        /// screen; the placeholder text or an empty name does nothing.
        /// </summary>
        private void creatSubmitAction()
        {
            // One fixed name is refused: the field is cleared and a message is shown through
            // debug1 instead of creating a profile.
            if (addr.text == "tacotaco" || addr.text.Equals("tacotaco"))
            {
                SCREEN_MANAGER.debug1 = "I disregard your taco flavor kisses...";
                addr.text = "";
            }
            else if (addr.text != "Enter Character Name" && addr.text != "")
            {
                Profile newprof = new Profile(addr.text);
                if (selectedHull == -1)
                {
                    // In flotilla mode nothing happens until an actor has been loaded.
                    if (openActor != null)
                    {
                        // The candidate texture itself becomes the top; each other layer gets a
                        // new texture of the actor's size, filled from the actor's data only when
                        // that layer exists.
                        newprof.setTop(flotillaTop);
                        Texture2D emissive = new Texture2D(SCREEN_MANAGER.Device, openActor.width, openActor.height);
                        if (openActor.emit != null)
                        {
                            emissive.SetData<Color>(openActor.emit);
                        }
                        newprof.emit = emissive;
                        Texture2D specular = new Texture2D(SCREEN_MANAGER.Device, openActor.width, openActor.height);
                        if (openActor.spec != null)
                        {
                            specular.SetData<Color>(openActor.spec);
                        }
                        newprof.spec = specular;
                        Texture2D bump = new Texture2D(SCREEN_MANAGER.Device, openActor.width, openActor.height);
                        if (openActor.bump != null)
                        {
                            bump.SetData<Color>(openActor.bump);
                        }
                        newprof.bump = bump;
                        Texture2D bottom = new Texture2D(SCREEN_MANAGER.Device, openActor.width, openActor.height);
                        if (openActor.bot != null)
                        {
                            bottom.SetData<Color>(openActor.bot);
                        }
                        newprof.setBot(bottom);
                        // With no profiles yet a one-element array is created; otherwise the array
                        // is copied into one a slot larger with the new profile last, so three
                        // profiles become four and index 3 is selected.
                        if (PROGRESS.ShipProfiles.Count() < 1)
                        {
                            PROGRESS.ShipProfiles = new Profile[1];
                            PROGRESS.ShipProfiles[0] = newprof;
                            selectProfile(0);
                            PLAYER.profile.save();
                            SCREEN_MANAGER.goto_screen("fitting");
                        }
                        else
                        {
                            int p1 = PROGRESS.ShipProfiles.Count();
                            Profile[] newShipProfiles = new Profile[p1 + 1];
                            newShipProfiles[p1] = newprof;
                            for (int i = 0; i < PROGRESS.ShipProfiles.Count(); i++)
                            {
                                newShipProfiles[i] = PROGRESS.ShipProfiles[i];
                            }
                            PROGRESS.ShipProfiles = newShipProfiles;
                            selectProfile(p1);
                            PLAYER.profile.save();
                            SCREEN_MANAGER.goto_screen("fitting");
                        }
                    }
                }
                else
                {
                    // An unlocked hull reuses the shared ship textures: the bottom comes from
                    // SHIPBAG.bestMatchBot when it maps this ship id, and makeBot builds one
                    // otherwise.
                    newprof.setTop(SCREEN_MANAGER.ShipTops[hulls[selectedHull]]);
                    if (SHIPBAG.bestMatchBot.ContainsKey(hulls[selectedHull]))
                    {
                        newprof.setBot(SCREEN_MANAGER.ShipBots[SHIPBAG.bestMatchBot[hulls[selectedHull]]]);
                    }
                    else
                    {

                        newprof.makeBot();
                    }
                    // Emit, spec and bump are set only when SHIPBAG.shaderLayers maps the ship id
                    // to a layer index, which then indexes all three texture lists.
                    if (SHIPBAG.shaderLayers.ContainsKey(hulls[selectedHull]))
                    {
                        int p1 = hulls[selectedHull];
                        int p2 = SHIPBAG.shaderLayers[p1];
                        newprof.emit = SCREEN_MANAGER.ShipEmits[p2];
                        newprof.spec = SCREEN_MANAGER.ShipSpecs[p2];
                        newprof.bump = SCREEN_MANAGER.ShipNorms[p2];
                    }
                    if (PROGRESS.ShipProfiles.Count() < 1)
                    {
                        PROGRESS.ShipProfiles = new Profile[1];
                        PROGRESS.ShipProfiles[0] = newprof;
                        selectProfile(0);
                        PLAYER.profile.save();
                        SCREEN_MANAGER.goto_screen("fitting");
                    }
                    else
                    {
                        int p1 = PROGRESS.ShipProfiles.Count();
                        Profile[] newShipProfiles = new Profile[p1 + 1];
                        newShipProfiles[p1] = newprof;
                        for (int i = 0; i < PROGRESS.ShipProfiles.Count(); i++)
                        {
                            newShipProfiles[i] = PROGRESS.ShipProfiles[i];
                        }
                        PROGRESS.ShipProfiles = newShipProfiles;
                        selectProfile(p1);
                        PLAYER.profile.save();
                        SCREEN_MANAGER.goto_screen("fitting");
                    }
                }
                
            }
        }
        
        public override void Shutdown()
        {
            //free our event handler since having more than one of them will mean 
            //that any one keypress fires multiple events
            if (confirm.visible)
            {
                SCREEN_MANAGER.game.winForm.TextInput -= Window_TextInput;
            }
            base.Shutdown();
        }
        /// <summary>
        /// Makes the profile at index the player's profile and moves the glow to every picker whose
        /// text matches its name, so duplicate names all glow; an index outside ShipProfiles
        /// throws.
        /// </summary>
        public void selectProfile(int index)
        {
            PLAYER.profile = PROGRESS.ShipProfiles[index];
            foreach (Button b in pickers)
            {
                if (b.text == PLAYER.profile.name)
                {
                    b.glow = true;
                }
                else
                {
                    b.glow = false;
                }

            }
        }
		
		/// <summary>
		/// Clears to black and draws the backdrop, then in one immediate-mode batch draws the debug
		/// text, name field, buttons, pickers with their art, the candidate hull with its heading
		/// during creation, and the scrollbar.
		/// </summary>
		public override void Draw (GameTime gameTime, SpriteBatch batch) 
		{
			SCREEN_MANAGER.Device.Clear(Color.Black);
            backdrop.drawUnder(batch, Rectangle.Empty);
			batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);
			// If drawing debug1 throws, for instance on a character the font lacks, the message is
			// cleared so later frames do not hit the same error.
			try {
				batch.DrawString(SCREEN_MANAGER.Font1, SCREEN_MANAGER.debug1, 
					Vector2.Zero, CONFIG.textColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
			} catch {SCREEN_MANAGER.debug1 = "";}
			addr.Draw(batch);
			foreach (AnimatedButton b in buttons)
			{
				b.Draw(batch);
			}

            foreach (Button b in pickers)
			{
				b.Draw(batch);

			}
            // Index i addresses the same profile in pickers, artPoses and ShipProfiles because
            // Init built them together.
            for (int i = 0; i < pickers.Count; i++)
            {
                batch.Draw(PROGRESS.ShipProfiles[i].top, artPoses[i] + selectedOffset, Color.White);
            }
			// A visible Next marks creation mode; in flotilla mode the actor's index within its
			// file is drawn just below the heading.
			if (next.visible)
			{
                if (selectedHull != -1)
                {
                    batch.Draw(SCREEN_MANAGER.ShipTops[hulls[selectedHull]], selectArtPos, Color.White);
                }
                else
                {
                    if (flotillaTop != null)
                    {
                        batch.Draw(flotillaTop, selectArtPos, Color.White);
                        batch.DrawString(SCREEN_MANAGER.Font1, flotillaInternalIndex.ToString(), 
                            selectedPos + new Vector2(-10, 30), CONFIG.textColor);

                    }

                }
					
				batch.DrawString(SCREEN_MANAGER.Font1, "Choose Hull", 
					selectedPos, CONFIG.textColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
				
			}
            scroll.Draw(batch);
            batch.End();
			base.Draw(gameTime, batch);
		}
    }
}
