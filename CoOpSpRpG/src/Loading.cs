/*
 * Shows a centred loading message while SCREEN_MANAGER.loaded is false and switches to the menu
 * screen once it becomes true. The work runs on a 0.3 second tick. Each tick either changes
 * screens or rebuilds the message from percentComplete, re-centres it and checks Escape, which
 * also jumps straight to the menu.
 */
namespace CoOpSpRpG {
	// Imports.
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Input;
	using Microsoft.Xna.Framework.Graphics;

	internal class Loading : Screen {
		/// <summary>
		/// Keyboard info for the last poll.
		/// </summary>
		private KeyboardState oldState;

		private String loadMSG;

		private Vector2 msgPos;

		private Vector2 msgOrigin;

		private Single percentComplete;

		private LoaderProc loader;

		private Single timer;

		public Loading(GraphicsDevice device, String name) : base(device, name) {
			this.loadMSG = "Loading: Just Kidding";
			// The message position is the viewport centre, taken once when the screen is
			// constructed.
			this.msgPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width / 2, SCREEN_MANAGER.Device.Viewport.Height / 2);
			this.msgOrigin = Vector2.Zero;
			this.percentComplete = 0;
			this.loader = new LoaderProc();
			this.loader.init();
		}

		public override Boolean Init() {
			return base.Init();
		}

		public override void Update(Single elapsed) {
			this.timer += elapsed;
			// The timer is reset to zero rather than reduced by 0.3, so any time beyond 0.3 s is
			// dropped.
			if (this.timer > 0.3f) {
				this.timer = 0;
				if (SCREEN_MANAGER.loaded) {
					SCREEN_MANAGER.goto_screen("menu");
				} else {
					this.loadMSG = "Loading: " + this.percentComplete.ToString();
					try {
						// Using half the measured size as the origin centres the text on msgPos;
						// if measuring throws, the previous origin is kept.
						this.msgOrigin = SCREEN_MANAGER.Font1.MeasureString(this.loadMSG) / 2;

					} catch { }
					this.UpdateInput();
				}
			}
			base.Update(elapsed);
		}

		private void UpdateInput() {
			// New keyboard state.
			KeyboardState newState = Keyboard.GetState();

			// Escape is tested as held rather than released, and only on ticks while loading is
			// unfinished.
			if (newState.IsKeyDown(Keys.Escape)) {
				SCREEN_MANAGER.goto_screen("menu");
			}

			// Update localized copy of Keyboard.
			this.oldState = newState;
		}

		public override void Draw(GameTime gameTime, SpriteBatch batch) {
			// Clear the backbuffer first.
			SCREEN_MANAGER.Device.Clear(Color.Black);

			batch.Begin(SpriteSortMode.Deferred, null, null, null, null);
			batch.DrawString(SCREEN_MANAGER.Font1, this.loadMSG, this.msgPos, Color.Red, 0f, this.msgOrigin, 1f, SpriteEffects.None, 0.5f);
			batch.End();

			base.Draw(gameTime, batch);
		}
	}
}
