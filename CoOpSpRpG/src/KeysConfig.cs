/*
 * Shows a key-binding screen with one text label and one picker button for each entry of
 * CONFIG.keyBindings, laid out in columns, plus Exit and Apply buttons over a scrolling backdrop.
 * Clicking a picker starts a capture mode. In that mode the next input that KeyBind.makeBind
 * recognises replaces that entry and rebuilds its picker. Escape cancels capture, or leaves the
 * screen when nothing is being captured. Edge detection compares against oldState and oldMouse,
 * which UpdateInput stores at the end of each call. Captured bindings go into CONFIG at once, but
 * only Apply saves them, and Shutdown calls CONFIG.linkBindings.
 */
namespace CoOpSpRpG {
	// Imports.
	// System imports.
	using System;
	using System.Collections.Generic;

	// Monogame imports.
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;

	public class KeysConfig : Screen {
		private String instructions;

		private KeyboardState oldState;

		private MouseState oldMouse;

		private List<Clickable> buttons;

		private Clickable[] pickers;

		private Vector2[] stringPoses;

		private String[] controlNames;

		private ScrollingBackdrop backdrop;

		private FancyRectangle2 buttonBacker;

		/// <summary>
		/// Index into pickers, controlNames and CONFIG.keyBindings of the binding being captured;
		/// it comes from the clicked picker's action and is read only while setMode is true.
		/// </summary>
		private Int32 currentlySetting;

		/// <summary>
		/// True from a picker click until either a bind is captured or Escape is released; it
		/// switches UpdateInput between capture handling and normal menu handling.
		/// </summary>
		private Boolean setMode;

		private Vector2 tempTextOffset = new Vector2(texOffset, vertPadding + 5);

		private Vector2 instructPos;

		private const Int32 pickerWidth = 50;

		private const Int32 topBarWidth = 100;

		private const Int32 horizPadding = 360;

		private const Int32 texOffset = 100;

		private const Int32 vertPadding = 35;

		private const Int32 horizStart = 50;

		private const Int32 bottomPad = 250;

		public KeysConfig(GraphicsDevice device, String name) : base(device, name) {
			instructions = "";
			// The label array is sized from the binding table so that controlNames[i] describes
			// CONFIG.keyBindings[i]; the assignments below fill slots 0 to 50 in that order.
			int a = CONFIG.keyBindings.Length;
			controlNames = new String[a];
			controlNames[00] = "Move up / accelerate ship";
			controlNames[01] = "Move left";
			controlNames[02] = "Move right";
			controlNames[03] = "Move down / decelerate ship";
			controlNames[04] = "Activate";
			controlNames[05] = "Use held item (crew)";
			controlNames[06] = "Crew commands modifier (hold + MB1)";
			controlNames[07] = "Command crew";
			controlNames[08] = "Open Inventory";
			controlNames[09] = "Aim mode (crew)";
			controlNames[10] = "Aim mode (ship)";
			controlNames[11] = "Fire primary weapons";
			controlNames[12] = "Fire beam weapon";
			controlNames[13] = "Launch missiles";
			controlNames[14] = "unused";
			controlNames[15] = "Toggle travel drive";
			controlNames[16] = "Toggle docking mode";
			controlNames[17] = "Undock";
			controlNames[18] = "Dock";
			controlNames[19] = "Toggle cargo scoop";
			controlNames[20] = "Open Map";
			controlNames[21] = "Zoom in";
			controlNames[22] = "Zoom out";
			controlNames[23] = "Quick save";
			controlNames[24] = "System slot 1";
			controlNames[25] = "System slot 2";
			controlNames[26] = "System slot 3";
			controlNames[27] = "System slot 4";
			controlNames[28] = "System slot 5";
			controlNames[29] = "Exit console";
			controlNames[30] = "Open research screen";
			controlNames[31] = "Toggle volley fire";
			controlNames[32] = "Toggle ammo conservation";
			controlNames[33] = "Toggle User Interface";
			controlNames[34] = "Manual turret reload";
			controlNames[35] = "Open pilot mastery";
			controlNames[36] = "Toggle route 1";
			controlNames[37] = "Toggle route 2";
			controlNames[38] = "Toggle route 3";
			controlNames[39] = "Toggle route 4";
			controlNames[40] = "Toggle route 5";
			controlNames[41] = "Toggle route 6";
			controlNames[42] = "Toggle route 7";
			controlNames[43] = "Toggle route 8";
			controlNames[44] = "Target ship";
			controlNames[45] = "Strafe left";
			controlNames[46] = "Strafe right";
			controlNames[47] = "Lock Camera on Target";
			controlNames[48] = "Battle stations";
			controlNames[49] = "Send Hail";
			controlNames[50] = "Split stack";
		}

		public override Boolean Init() {
			this.backdrop = new NebShadBackdrop();
			this.positionThings();
			return base.Init();
		}

		/// <summary>
		/// Rebuilds the buttons, the backing panel and every picker from the current viewport size
		/// and current binding tips, which is why both Init and resize call it.
		/// </summary>
		private void positionThings() {
			// Create the Clickables for the screen.
			this.buttons = new List<Clickable>();
			this.buttons.Add(new AnimatedButton("Exit", new Vector2(horizStart + 10, SCREEN_MANAGER.Device.Viewport.Height - 75), 0));
			this.buttons.Add(new AnimatedButton("Apply", new Vector2(horizStart + 120, SCREEN_MANAGER.Device.Viewport.Height - 75), 1, false));

			this.instructPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2 - 200, 40);

			this.stringPoses = new Vector2[this.controlNames.Length];
			this.pickers = new Clickable[this.controlNames.Length];
			this.buttonBacker = new FancyRectangle2(horizStart, horizStart, SCREEN_MANAGER.Device.Viewport.Width - horizStart * 2, SCREEN_MANAGER.Device.Viewport.Height - horizStart * 2);
			// Entries fill a column until their offset reaches verticalSpace pixels, then wrap
			// into a new column 360 pixels further right.
			Int32 verticalSpace = SCREEN_MANAGER.Device.Viewport.Height - bottomPad;
			for (Byte i = 0; i < this.controlNames.Length; i++) {
				// With a 720 pixel viewport, verticalSpace is 470; entry 14 gives y = 490, div =
				// 1, y = 20 + 100 = 120 and x = 410, so its picker sits at (410, 120) and its
				// label at (510, 125), at the top of the second column.
				Int32 y = i * vertPadding;
				Int32 div = y / verticalSpace;
				y %= verticalSpace;
				y += topBarWidth;
				Int32 x = horizStart + horizPadding * div;
				this.stringPoses[i] = new Vector2(x + texOffset, y + 5);
				// The loop index becomes the picker's action, which UpdateInput later reads back
				// as the slot to rebind; the caption is that binding's current tip.
				Clickable c = new InventoryButton(CONFIG.keyBindings[i].tip, new Vector2(x, y), i, pickerWidth);
				this.pickers[i] = c;
			}
		}

		// event
		public override void resize() {
			this.backdrop.resize(SCREEN_MANAGER.Device.Viewport.Width, SCREEN_MANAGER.Device.Viewport.Height);
			this.positionThings();
		}

		// event
		public override void Shutdown() {
			// Called on leaving the screen, after any edits this screen made to
			// CONFIG.keyBindings.
			CONFIG.linkBindings();
			this.backdrop = null;
		}

		public override void Update(Single elapsed) {
			// Input is read only while the game window is active, so oldState and oldMouse keep
			// their last active values; buttons, pickers and backdrop still animate every frame.
			if (Game1.instance.IsActive) {
				this.UpdateInput();
			}
			foreach (Clickable item in this.buttons) {
				item.update(elapsed);
			}
			foreach (Clickable c in this.pickers) {
				c.update(elapsed);
			}
			this.backdrop.Update(Vector2.Zero, Vector2.Zero, 1f, elapsed, false);

			base.Update(elapsed);
		}

		private void UpdateInput() {
			// New keyboard state.
			KeyboardState newState = Keyboard.GetState();
			MouseState mouseState = Mouse.GetState();
			Rectangle mouseClick = new Rectangle(mouseState.X, mouseState.Y, 1, 1);

			#region Fullscreen-Toggle
			// Fullscreen toggles on release: the previous frame held Enter together with an Alt
			// key, and this frame no longer holds that combination.
			if (!newState.IsKeyDown(Keys.Enter) || (!newState.IsKeyDown(Keys.LeftAlt) && !newState.IsKeyDown(Keys.RightAlt))) {
				if (this.oldState.IsKeyDown(Keys.Enter)) {
					if (this.oldState.IsKeyDown(Keys.LeftAlt) || this.oldState.IsKeyDown(Keys.RightAlt)) {
						CONFIG.toggleFullScreen();
					}
				}
			}
			#endregion

			// Capture mode: the chosen picker keeps glowing until a bind is taken or capture is
			// cancelled.
			if (this.setMode) {
				this.pickers[this.currentlySetting].glow = true;
				// Nothing is captured while Escape is held, so Escape itself never becomes a
				// binding.
				if (!newState.IsKeyDown(Keys.Escape)) {
					// Releasing Escape cancels capture and leaves the binding unchanged.
					if (!newState.IsKeyDown(Keys.Escape) && this.oldState.IsKeyDown(Keys.Escape)) {
						this.setMode = false;
						this.instructions = "";
					} else {
						// A null result means no usable input this frame, so capture stays active
						// and the check repeats on the next frame.
						KeyBind bind = KeyBind.makeBind(newState, mouseState);
						if (bind != null) {
							CONFIG.keyBindings[this.currentlySetting] = bind;
							// Repeats the column layout from positionThings so that the
							// replacement picker lands where the old one was and shows the new
							// tip.
							Int32 verticalSpace = SCREEN_MANAGER.Device.Viewport.Height - bottomPad;
							Int32 y = this.currentlySetting * vertPadding;
							Int32 div = y / verticalSpace;
							y %= verticalSpace;
							y += topBarWidth;
							Int32 x = horizStart + horizPadding * div;
							InventoryButton c = new InventoryButton(CONFIG.keyBindings[this.currentlySetting].tip, new Vector2(x, y), (Byte)this.currentlySetting, pickerWidth);
							this.pickers[this.currentlySetting] = c;
							this.instructions = "Bound " + this.controlNames[this.currentlySetting] + " to: " + bind.tip;
							this.setMode = false;
						}
					}
				}
			} else {
				// Normal mode: glow is cleared and hover state is refreshed for every button and
				// picker.
				for (var i = 0; i < this.pickers.Length; i++) {
					this.pickers[i].glow = false;
				}
				foreach (Clickable c in this.buttons) {
					c.hover(mouseClick);
				}
				foreach (Clickable c in this.pickers) {
					c.hover(mouseClick);
				}
				// An Escape release returns to the settings screen without saving.
				if (!newState.IsKeyDown(Keys.Escape) && this.oldState.IsKeyDown(Keys.Escape)) {
					SCREEN_MANAGER.pop_screen("settings");
				}
				// Clicks act on left-button release, meaning the button was pressed last frame and
				// is released now.
				if (mouseState.LeftButton == ButtonState.Released && this.oldMouse.LeftButton == ButtonState.Pressed) {
					foreach (Clickable c in this.buttons) {
						if (c.visible && mouseClick.Intersects(c.region)) {
							switch (c.action) {
								default:
									break;
								case 0:
									SCREEN_MANAGER.GameSounds[soundNames.menu_click].play();
									SCREEN_MANAGER.pop_screen("settings");
									break;
								case 1:
									SCREEN_MANAGER.GameSounds[soundNames.menu_click].play();
									// Apply flags the configuration as changed and saves it;
									// bindings captured earlier are already stored in
									// CONFIG.keyBindings.
									CONFIG.configChanged = true;
									CONFIG.save();
									break;
							}
						}
					}
					foreach (Clickable c in this.pickers) {
						if (c.visible && mouseClick.Intersects(c.region)) {
							SCREEN_MANAGER.GameSounds[soundNames.menu_click].play();
							// The picker's action is its binding index, assigned in
							// positionThings.
							this.currentlySetting = c.action;
							this.setMode = true;
							this.instructions = "Select a key for: " + this.controlNames[this.currentlySetting] + "\nOr hit escape to cancel.";
							this.pickers[this.currentlySetting].glow = true;
						}
					}
				}
			}

			// Update localized copies of input states.
			this.oldState = newState;
			// Stored last so the next call detects releases against this frame.
			this.oldMouse = mouseState;
		}

		public override void Draw(GameTime gameTime, SpriteBatch batch) {
			// Clear the backbuffer first.
			SCREEN_MANAGER.Device.Clear(Color.Black);

			#region Stars and nebula.
			this.backdrop.drawUnder(batch, Rectangle.Empty);
			#endregion

			// Immediate sorting draws items in call order, so the panel ends up beneath the labels
			// and pickers drawn after it.
			batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);

			this.buttonBacker.Draw(batch);

			// Do the string.
			try {
				// If drawing the debug text throws, the text is cleared so it is not attempted
				// again on the next frame.
				batch.DrawString(SCREEN_MANAGER.Font1, SCREEN_MANAGER.debug1, Vector2.Zero, CONFIG.textColor, 0, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
			} catch {
				SCREEN_MANAGER.debug1 = "";
			}
			for (Int32 i = 0; i < this.controlNames.Length; i++) {
				// Write the text.
				batch.DrawString(SCREEN_MANAGER.Font1, this.controlNames[i], this.stringPoses[i], CONFIG.textColor);
			}
			foreach (Clickable b in this.buttons) {
				b.Draw(batch);
			}
			foreach (Clickable c in this.pickers) {
				c.Draw(batch);
			}
			// The instruction line is empty when idle, shows the prompt during capture, and
			// reports the new bind after a capture.
			batch.DrawString(SCREEN_MANAGER.Font1, this.instructions, this.instructPos, CONFIG.textColor);

			batch.End();
			base.Draw(gameTime, batch);
		}
	}
}
