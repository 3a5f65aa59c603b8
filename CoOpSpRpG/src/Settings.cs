/*
 * Shows the settings screen, where the player edits the windowed and borderless resolutions, the
 * SFX and music volume sliders and a column of on/off options. The constructor lays out every
 * control at fixed screen coordinates, and Init fills them from CONFIG and subscribes to the
 * window's text events. Update then polls mouse and keyboard each frame while the game window is
 * active and sends each click on a control to a switch on its action number. Most changes go
 * straight into CONFIG, SOUND or SCREEN_MANAGER. Init must run before Update or Draw, because the
 * sliders and backdrop are created there, and Shutdown undoes the subscription and saves CONFIG.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectFrankenstein;

namespace CoOpSpRpG {
    public class Settings : Screen {
        /// <summary>
        /// Percent strings shown under the two slider labels. They are rebuilt from CONFIG on every
        /// active Update, so they start empty until the first frame.
        /// </summary>
        string volLabel = "";
        string musvolLabel = "";
        /// <summary>
        /// Input from the previous frame. Clicks and Alt+Enter act on the release edge, by
        /// comparing these with the current state.
        /// </summary>
        KeyboardState oldState;
        MouseState oldMouse;
        /// <summary>
        /// Holds both the three AnimatedButtons and every CheckBox. All of them are hovered,
        /// updated, drawn and dispatched through the same loop by their action number.
        /// </summary>
        List<Clickable> buttons;
        List<TextInput> textBoxes;
        /// <summary>
        /// Windowed resolution fields, parsed into CONFIG.preferredResX and preferredResY on save.
        /// </summary>
        TextInput screenWidthInput;
        TextInput screenHeightInput;

        /// <summary>
        /// Borderless resolution fields (labelled in Draw), parsed into CONFIG.fpreferredResX and
        /// fpreferredResY on save.
        /// </summary>
        TextInput fscreenWidthInput;
        TextInput fscreenHeightInput;

        Vector2 logoPos;
        Vector2 resolutPos;
        Vector2 fResolutPos;
        Vector2 resWarnPos;

        /// <summary>
        /// The number passed to each CheckBox below matches the case in UpdateInput's switch that
        /// flips its setting, for example sound 0, camLock 6, floatyText 18.
        /// </summary>
        CheckBox sound;
        CheckBox camLock;
        CheckBox bloom;
        CheckBox hwCursor;
        CheckBox borderless;
        CheckBox showUI;
        CheckBox shafts;
        CheckBox fxaa;
        CheckBox autoSave;
        CheckBox arrowDrag;
        CheckBox floatyText;

        Vector2 volPos;
        Vector2 volPosLabel;
        Vector2 musvolPos;
        Vector2 musvolPosLabel;
        /// <summary>
        /// SFX slider (scroll) and music slider (musicScroll). They are built in Init rather than
        /// the constructor, so they are null until Init has run.
        /// </summary>
        VerticleScroll scroll;
        VerticleScroll musicScroll;

        FancyRectangle2 buttonBacker;

        /// <summary>
        /// Created in Init and set to null in Shutdown. Update, Draw and resize all use it without
        /// a null check.
        /// </summary>
        ScrollingBackdrop backdrop;
        /// <summary>
        /// Graphics adapter description, drawn at the top-left corner.
        /// </summary>
        string usedAdaptor;

        public Settings(GraphicsDevice device, string name)
            : base(device, name) {
            logoPos = new Vector2(280, 60);
            textBoxes = new List<TextInput>();

            screenWidthInput = new TextInput(new Vector2(630, 350), 80);
            screenHeightInput = new TextInput(new Vector2(740, 350), 80);

            resolutPos = new Vector2(620, 300);
            fResolutPos = new Vector2(620, 380);
            resWarnPos = new Vector2(620, 430);

            fscreenWidthInput = new TextInput(new Vector2(630, 400), 80);
            fscreenHeightInput = new TextInput(new Vector2(740, 400), 80);

            textBoxes.Add(screenWidthInput);
            textBoxes.Add(screenHeightInput);
            textBoxes.Add(fscreenWidthInput);
            textBoxes.Add(fscreenHeightInput);

            volPos = new Vector2(480, 300);
            volPosLabel = new Vector2(475, 250);
            musvolPos = new Vector2(560, 300);
            musvolPosLabel = new Vector2(555, 250);

            buttons = new List<Clickable>();
            // Shared width for the three buttons, which sit in one column at x = 300.
            int startwidth = 115;
            buttonBacker = new FancyRectangle2(300, 108, 719, 420);
            // The third argument is the action number handled in UpdateInput: 5 opens the key
            // bindings screen, 3 saves and closes, 4 closes without saving the resolutions.
            AnimatedButton click = new AnimatedButton("Keybindings", new Vector2(300, 350), 5);
            click.width = startwidth;
            buttons.Add(click);
            click = new AnimatedButton("Save and exit", new Vector2(300, 450), 3);
            click.width = startwidth;
            buttons.Add(click);
            click = new AnimatedButton("Exit", new Vector2(300, 500), 4, true);
            click.width = startwidth;
            buttons.Add(click);

            // Checkbox column layout: MouseX is the column x and MouseY the row step, not mouse
            // values. Ten rows from y = 120 in steps of 35 put autoSave at 120 and floatyText at
            // 435.
            int startY = 120;
            int MouseY = 35;
            int MouseX = 875;

            autoSave = new CheckBox("Auto save", new Vector2(MouseX, startY), 16);
            startY += MouseY;
            fxaa = new CheckBox("Anti-aliasing", new Vector2(MouseX, startY), 15);
            startY += MouseY;
            sound = new CheckBox("Sound", new Vector2(MouseX, startY), 0);
            startY += MouseY;
            camLock = new CheckBox("Locked camera", new Vector2(MouseX, startY), 6);
            startY += MouseY;
            bloom = new CheckBox("bloom", new Vector2(MouseX, startY), 10);
            startY += MouseY;
            hwCursor = new CheckBox("hardware cursor", new Vector2(MouseX, startY), 11);
            startY += MouseY;
            borderless = new CheckBox("borderless mode", new Vector2(MouseX, startY), 12);
            startY += MouseY;
            showUI = new CheckBox("Show UI", new Vector2(MouseX, startY), 13);
            startY += MouseY;
            arrowDrag = new CheckBox("One hand travel", new Vector2(MouseX, startY), 17);
            startY += MouseY;
            floatyText = new CheckBox("Floaty text", new Vector2(MouseX, startY), 18);
            startY += MouseY;
            // The order in the list differs from the on-screen order. It only sets the order of
            // hover, update, draw and click checks, not where a box appears.
            buttons.Add(fxaa);
            buttons.Add(camLock);
            buttons.Add(sound);
            buttons.Add(bloom);
            buttons.Add(hwCursor);
            buttons.Add(borderless);
            buttons.Add(showUI);
            buttons.Add(autoSave);
            buttons.Add(arrowDrag);
            buttons.Add(floatyText);
        }

        public override bool Init() {
            usedAdaptor = "Currently running on: " + GraphicsAdapter.DefaultAdapter.Description;
            backdrop = new NebShadBackdrop();

            CONFIG.configChanged = true;
            // The text boxes start with the current CONFIG values, so saving without edits writes
            // the same resolutions back.
            screenWidthInput.text = CONFIG.preferredResX.ToString();
            screenHeightInput.text = CONFIG.preferredResY.ToString();


            fscreenWidthInput.text = CONFIG.fpreferredResX.ToString();
            fscreenHeightInput.text = CONFIG.fpreferredResY.ToString();

            // Only these three glows are set here. Sound and camLock are otherwise changed only by
            // their own click cases, while the other boxes are re-synced from CONFIG every Update.
            sound.glow = CONFIG.sound;
            bloom.glow = CONFIG.bloom;
            camLock.glow = CONFIG.lockViewCam;
            scroll = new VerticleScroll(150, new Vector2(490, 340));
            // Both current and setValue are given the stored volume, so the slider starts at the
            // saved level before any drag.
            scroll.current = CONFIG.volume;
            scroll.setValue(CONFIG.volume);
            musicScroll = new VerticleScroll(150, new Vector2(565, 340));
            musicScroll.current = CONFIG.musicVolume;
            musicScroll.setValue(CONFIG.musicVolume);
            // Typed characters come from the window TextInput event, not from polling, so
            // the text boxes get OS key repeat and layout-aware characters. Shutdown removes this
            // same handler. Init must not run twice without a Shutdown in between, or each key
            // would be delivered twice.
            SCREEN_MANAGER.game.winForm.TextInput += Window_TextInput;
            return base.Init();
        }

        void Window_TextInput(object sender, TextInputEventArgs e) {
            // Forwards each character from the window event. Escape and Enter are filtered in
            // keyboardCharacterEntered.
            keyboardCharacterEntered(e.Character);
        }

        public override void Update(float elapsed) {
            // Input, labels and control updates run only while the game window has focus. The
            // backdrop below still animates when it does not.
            if (Game1.instance.IsActive) {
                // Truncates to a whole percent, for example 0.756 becomes 75 and shows as "75%".
                int i = (int)(CONFIG.volume * 100);
                int mi = (int)(CONFIG.musicVolume * 100);
                volLabel = i.ToString() + "%";
                musvolLabel = mi.ToString() + "%";

                UpdateInput();

                // Most toggle cases only flip CONFIG, so the glows are copied back here every
                // frame. A click shows on the next frame, and changes made elsewhere also show.
                bloom.glow = CONFIG.bloom;

                hwCursor.glow = CONFIG.hardwareCursor;
                borderless.glow = CONFIG.borderless;
                showUI.glow = SCREEN_MANAGER.showUI;
                fxaa.glow = CONFIG.fxaa;
                autoSave.glow = CONFIG.autoSave;
                arrowDrag.glow = CONFIG.arrowDragging;
                floatyText.glow = CONFIG.floatyNumbers;
                foreach (TextInput t in textBoxes) {
                    t.update(elapsed);
                }
                foreach (Clickable button in buttons) {
                    button.update(elapsed);
                }
            }


            // Runs whether or not the window is active, so the background keeps moving behind an
            // unfocused game.
            backdrop.Update(Vector2.Zero, Vector2.Zero, 1f, elapsed, false);

            base.Update(elapsed);
        }

        private void UpdateInput() {
            MouseState now = Mouse.GetState();
            KeyboardState keyboard = Keyboard.GetState();

            //Create a rectangle where the mouse is at
            Rectangle mouse = new Rectangle(now.X, now.Y, 1, 1);

            // Dragging is cleared on release and set on any frame the button is held over a
            // slider. A press that starts elsewhere and then moves onto a slider also begins a
            // drag.
            if (now.LeftButton == ButtonState.Released) {
                scroll.dragging = false;
                musicScroll.dragging = false;
            }
            if (now.LeftButton == ButtonState.Pressed) {
                if (mouse.Intersects(scroll.region))
                    scroll.dragging = true;
                if (mouse.Intersects(musicScroll.region))
                    musicScroll.dragging = true;
            }
            // Both sliders get the pointer Y every frame, and their current values are pushed into
            // SOUND every frame. The slider positions therefore set the playing volume while this
            // screen is open.
            scroll.setY(now.Y);
            musicScroll.setY(now.Y);
            SOUND.setVolume(scroll.current);
            SOUND.setMusicVolume(musicScroll.current);
            // && binds tighter than ||, so this holds whenever Alt+Enter is not held now. Together
            // with the two checks below it on the previous frame, the toggle fires once, on the
            // frame the combo is released. Holding Alt+Enter for many frames does nothing until
            // Enter or both Alt keys come up.
            if (!keyboard.IsKeyDown(Keys.Enter) || !keyboard.IsKeyDown(Keys.LeftAlt) && !keyboard.IsKeyDown(Keys.RightAlt)) {
                if (oldState.IsKeyDown(Keys.Enter)) {
                    if (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt)) {
                        CONFIG.toggleFullScreen();
                    }
                }
            }//fist loop, if mousePos intersects, cursor goes pointy
            // Hover runs each frame for every control, with no click needed.
            foreach (Clickable button in buttons) {
                button.hover(mouse);
            }

            // A click counts when the left button is released this frame after being pressed the
            // frame before. Holding the button down does not repeat the action.
            if (now.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed) {
                // A click on a visible box clears focus on all boxes, then focuses that one. A
                // click elsewhere leaves the existing focus unchanged.
                foreach (TextInput t in textBoxes) {
                    if (t.visible) {
                        if (mouse.Intersects(t.region)) {
                            foreach (TextInput t2 in textBoxes) {
                                t2.hasFocus = false;
                            }
                            t.hasFocus = true;
                        }
                    }
                }
                // Every visible control under the pointer is dispatched. Overlapping controls
                // would each fire on one click.
                foreach (Clickable button in buttons) {
                    //if mouseclick, check all clickables for positions, act appropriately
                    if (button.visible) {
                        if (mouse.Intersects(button.region)) {
                            switch (button.action) {
                                case 0:
                                    // Turning sound off mutes SoundEffect.MasterVolume and stops
                                    // the music. Turning it on restores MasterVolume from
                                    // CONFIG.volume.
                                    if (sound.glow) {
                                        CONFIG.sound = false;
                                        sound.glow = false;
                                        sound.text = "Sound: off";
                                        SoundEffect.MasterVolume = 0;
                                        // stop the music
                                        SOUND.stopMusic();
                                    } else {
                                        SCREEN_MANAGER.GameSounds[1].play();
                                        CONFIG.sound = true;
                                        sound.glow = true;
                                        sound.text = "Sound: on ";
                                        SoundEffect.MasterVolume = CONFIG.volume;
                                    }
                                    break;
                                case 1:
                                    // volume up
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    SOUND.increaseVolume();
                                    break;
                                case 2:
                                    // volume down
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    SOUND.decreaseVolume();
                                    break;
                                case 3:
                                    //save and close
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    // Parses the four fields in order and assigns each one as it
                                    // goes. If a later field fails, for example a height of "abc"
                                    // or a number past Int32.MaxValue, the earlier CONFIG values
                                    // are already changed. The exception message goes to debug1
                                    // and the screen stays open.
                                    try {
                                        CONFIG.preferredResX = Int32.Parse(screenWidthInput.text);
                                        CONFIG.preferredResY = Int32.Parse(screenHeightInput.text);

                                        CONFIG.fpreferredResX = Int32.Parse(fscreenWidthInput.text);
                                        CONFIG.fpreferredResY = Int32.Parse(fscreenHeightInput.text);

                                        // Runs only when all four parses succeed. The screen is
                                        // popped after the resolution is applied.
                                        CONFIG.applyResolution();
                                        SCREEN_MANAGER.pop_screen("menu");
                                    } catch (Exception ex) {
                                        SCREEN_MANAGER.debug1 = "I didn't like the settings you entered" + "\n" + ex.Message;
                                    }
                                    break;
                                case 4:
                                    //discard and close
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    // Discards only the typed resolutions. Toggle changes were
                                    // already written to CONFIG at the moment of each click.
                                    SCREEN_MANAGER.pop_screen("menu");
                                    break;
                                case 5:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    SCREEN_MANAGER.push_screen("keys");
                                    break;
                                case 6:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    // Unlike the other toggles, camLock's glow and text are set
                                    // here directly, because Update never re-syncs it from CONFIG.
                                    if (camLock.glow) {
                                        CONFIG.lockViewCam = false;
                                        camLock.glow = false;
                                        camLock.text = "Camera: unlocked";
                                    } else {
                                        CONFIG.lockViewCam = true;
                                        camLock.glow = true;
                                        camLock.text = "Camera: locked";
                                    }
                                    break;
                                case 7:
                                    //Top AA toggle
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    CONFIG.topAA = !CONFIG.topAA;
                                    break;
                                case 8:
                                    //Bot AA toggle
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    CONFIG.botAA = !CONFIG.botAA;
                                    break;
                                case 9:
                                    //animAA toggle
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    CONFIG.animAA = !CONFIG.animAA;
                                    break;
                                case 10:
                                    //bloom toggle
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    CONFIG.bloom = !CONFIG.bloom;
                                    break;
                                case 11:
                                    //toggles hardware cursor (true) / software cursor (false)
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    CONFIG.hardwareCursor = !CONFIG.hardwareCursor;
                                    break;
                                case 12:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    CONFIG.borderless = !CONFIG.borderless;
                                    break;

                                case 13:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    SCREEN_MANAGER.showUI = !SCREEN_MANAGER.showUI;
                                    break;
                                case 15:
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    CONFIG.fxaa = !CONFIG.fxaa;
                                    break;
                                case 16:
                                    //auto save
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    CONFIG.autoSave = !CONFIG.autoSave;
                                    break;
                                case 17:
                                    //one hand drag
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    CONFIG.arrowDragging = !CONFIG.arrowDragging;
                                    break;
                                case 18:
                                    //floaty numbers
                                    SCREEN_MANAGER.GameSounds[1].play();
                                    CONFIG.floatyNumbers = !CONFIG.floatyNumbers;
                                    break;

                            }
                        }
                    }
                }
            }
            // Stored last, so the next frame compares against this frame's full input after all
            // checks have run.
            oldMouse = now;
            oldState = keyboard;
        }

        void keyboardCharacterEntered(char character) {
            // Character 27 is the Escape control character. It leaves to the menu without parsing
            // the resolution fields, just like Exit.
            if (character == 27) {
                SCREEN_MANAGER.pop_screen("menu");
                return;
            }
            // Carriage return from Enter is dropped so it never lands in a text box. Every other
            // character goes to each visible box that has focus, which the click logic keeps to at
            // most one.
            if (character != '\r') {
                foreach (TextInput t in textBoxes) {
                    if (t.visible) {
                        if (t.hasFocus) {
                            t.CharacterEntered(character);
                        }
                    }
                }
            }
        }

        public override void resize() {
            // Keeps the backdrop matched to the new viewport size after a window or resolution
            // change.
            backdrop.resize(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height);
        }

        public override void Shutdown() {
            // Removes the same handler Init added, so a later Init does not deliver each key
            // twice.
            SCREEN_MANAGER.game.winForm.TextInput -= Window_TextInput;

            // CONFIG is saved on every Shutdown, whichever way the screen was left.
            CONFIG.save();
            backdrop = null;
            base.Shutdown();
        }

        public override void Draw(GameTime gameTime, SpriteBatch batch) {
            // The backdrop draws first, outside the batch below. Everything else then draws in one
            // Immediate batch, where the 0.5 layer depths have no sorting effect and draw order is
            // call order.
            SCREEN_MANAGER.Device.Clear(Color.Black);
            backdrop.drawUnder(batch, Rectangle.Empty);
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);
            buttonBacker.Draw(batch);
            batch.DrawString(SCREEN_MANAGER.Font1, "SFX\nVolume", volPosLabel, CONFIG.textColor, 0f, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            batch.DrawString(SCREEN_MANAGER.Font1, "Music\nVolume", musvolPosLabel, CONFIG.textColor, 0f, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            batch.DrawString(SCREEN_MANAGER.Font1, volLabel, volPos, CONFIG.textColor, 0f, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            batch.DrawString(SCREEN_MANAGER.Font1, musvolLabel, musvolPos, CONFIG.textColor, 0f, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

            batch.DrawString(SCREEN_MANAGER.Font1, "Borderless resolution", fResolutPos, CONFIG.textColor, 0f, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            batch.DrawString(SCREEN_MANAGER.Font1, "Windowed resolution\nWidth   x   Height", resolutPos, CONFIG.textColor, 0f, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            batch.DrawString(SCREEN_MANAGER.Font1, "Toggle full screen with Alt + Enter.", resWarnPos, CONFIG.textColor, 0f, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

            foreach (TextInput textBox in textBoxes) {
                textBox.Draw(batch);
            }
            foreach (Clickable button in buttons) {
                button.Draw(batch);
            }
            scroll.Draw(batch);
            musicScroll.Draw(batch);
            // If drawing the adapter description throws, the line is skipped, debug1 is cleared
            // and the rest of the frame still draws.
            try {
                batch.DrawString(SCREEN_MANAGER.Font1, usedAdaptor, Vector2.Zero, CONFIG.textColor, 0f, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            } catch {
                SCREEN_MANAGER.debug1 = "";
            }
            batch.End();
            base.Draw(gameTime, batch);
        }

    }
}
