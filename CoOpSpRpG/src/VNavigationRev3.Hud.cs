/*
 * Draws the navigation screen's heads-up display and runs the sequence of render passes that
 * builds the frame. drawUI expects a SpriteBatch that is already begun, draws every overlay into
 * it, and ends and restarts it around pieces that draw on their own, such as the speedometer and
 * the target box. Each restart uses the same settings, so the caller's batch is still open when
 * drawUI returns. drawPasses copies the shared view and projection matrices into the effect
 * parameters held by SCREEN_MANAGER, runs the passes, and then clears the texture slots they
 * bound.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG {
	public partial class VNavigationRev3 : Screen {

		/// <summary>
		/// Draws every HUD element on top of the world. The batch must be begun on entry, and it is
		/// left begun on exit.
		/// </summary>
		void drawUI(SpriteBatch batch) {
			if (PLAYER.greenArrows.Count > 0) {
				foreach (GreenArrow g in PLAYER.greenArrows.Values) {
					// Arrows with no source are always shown, while arrows tied to a source are
					// shown only while that source is tracked.
					if (g.source == null || (g.source != null && g.source.tracked)) {
						// An arrow at the ship's exact position is skipped, so the direction below
						// never normalizes a zero vector.
						if (g.position != PLAYER.currentShip.position) {
							if (g.grid == PLAYER.currentSession.grid) {
								float distance = Vector2.Distance(PLAYER.currentShip.position, g.position);
								String str = SCREEN_MANAGER.formatDistanceString(distance);
								// The arrow sits on a ring around the screen center with radius
								// screenHeight / 3 - 15, pointing toward the target; for example,
								// a height of 900 gives a 285-pixel radius.
								Vector2 pos = screenCenter + Vector2.Normalize(g.position - PLAYER.currentShip.position) * (float)(screenHeight / 3 - 15);
								distanceBox.position = pos;
								// Shifts the label left by 4 pixels per character to roughly
								// center it, so a 6-character string gets an offset of -24.
								distBoxTextOffset.X = -str.Length * 4;
								batch.Draw(SCREEN_MANAGER.GameArt[131], pos - arrowUnderOffset, Color.LightGreen * uiAlphaPhase);
								try {
									batch.DrawString(SCREEN_MANAGER.FF14reg,
										str, distanceBox.position + distBoxTextOffset, Color.LightGreen * uiAlphaPhase);
								} catch { }
								if (SCREEN_MANAGER.questJournal != null) {
									// The journal receives the same distance string and raw
									// distance for the arrow's source on every frame the arrow is
									// drawn.
									SCREEN_MANAGER.questJournal.AssignDistance(str, distance, g.source);
								}
							}
							else {
								// For an arrow in another grid, the grid difference is scaled by
								// 200000 and added to the arrow's local position. For example,
								// grid (3,1) seen from grid (2,1) with position (500,0) gives
								// (200500,0).
								Vector2 loc = new Vector2(g.grid.X - PLAYER.currentShip.grid.X, g.grid.Y - PLAYER.currentShip.grid.Y) * 200000.0f;
								loc += g.position;
								float distance = Vector2.Distance(PLAYER.currentShip.position, loc);
								String str = SCREEN_MANAGER.formatDistanceString(distance);
								Vector2 pos = screenCenter + Vector2.Normalize(loc - PLAYER.currentShip.position) * (float)(screenHeight / 3 - 15);
								distanceBox.position = pos;
								distBoxTextOffset.X = -str.Length * 4;
								// Off-grid arrows use the configured text color instead of light
								// green, so they stand out from arrows in the current grid.
								batch.Draw(SCREEN_MANAGER.GameArt[131], pos - arrowUnderOffset, CONFIG.textColor * uiAlphaPhase);
								try {
									batch.DrawString(SCREEN_MANAGER.FF14reg,
										str, distanceBox.position + distBoxTextOffset, CONFIG.textColor * uiAlphaPhase);
								} catch { }
								if (SCREEN_MANAGER.questJournal != null) {
									SCREEN_MANAGER.questJournal.AssignDistance(str, distance, g.source);
								}
							}
						}
					}
				}
			}

			minimap.draw(batch, uiAlpha);
			fireModeWidget.draw(batch, uiAlpha);

			// The route widget and the radial menu appear only when the current cosm has at least
			// one route.
			if (PROCESS_REGISTER.currentCosm.routes > 0) {
				widget_routes.Draw(batch);
				widgetRadialMenu.Draw(batch);
			}

			SCREEN_MANAGER.widgetExterior.Draw(batch);
			if (SCREEN_MANAGER.questJournal != null) { SCREEN_MANAGER.questJournal.Draw(batch, uiAlphaPhase); }
			if (SCREEN_MANAGER.widgetChat != null) { SCREEN_MANAGER.widgetChat.Draw(batch); }
			if (SCREEN_MANAGER.widgetParty != null) { SCREEN_MANAGER.widgetParty.Draw(batch); }
			if (SCREEN_MANAGER.widgetResources != null) { SCREEN_MANAGER.widgetResources.Draw(batch); }
			if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC) && SCREEN_MANAGER.widgetSectorProgress != null) {
				SCREEN_MANAGER.widgetSectorProgress.Draw(batch);
			}

			int systems = 0;
			for (int i = 0; i < hotBar.Length; i++) {
				hotBar[i].draw(batch, uiAlpha);
				// A hotbar slot shows a system icon only when the console has a system at that
				// same index, and extra slots are drawn empty.
				if (PLAYER.currentConsole != null && PLAYER.currentConsole.systems != null && i < PLAYER.currentConsole.systems.Length) {
					if (PLAYER.currentConsole.systems[i] != null) { PLAYER.currentConsole.systems[i].iconDraw(batch, hotBar[i].position1, uiAlpha); }
				}
			}
			if (systems > 0) {
				batch.Draw(SCREEN_MANAGER.MenuArt[105],
					systemBracket1,
					null, uiAlpha, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
			}
			if (systems > 1) {
				batch.Draw(SCREEN_MANAGER.MenuArt[106],
					systemBracket2,
					null, uiAlpha, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
			}

			// Only as many effects as there are status slots are drawn, so any extra effects on
			// the ship are not shown.
			int stop = Math.Min(status.Count, PLAYER.currentShip.status.Count);
			for (int i = 0; i < stop; i++) {
				StatusEffect s = PLAYER.currentShip.status[i];
				try {
					if (s.isDebuff) {
						batch.Draw(SCREEN_MANAGER.effectDebuffArt, status[i], s.icon, uiAlpha);
						// The tinted overlay's height scales with statusPhase[i], and so do the
						// source rows it reads. For example, a phase of 0.5 on a 32-pixel slot
						// draws 16 pixels using source rows 1 to 16. The overlay alpha of 30 is
						// further scaled by uiAlpha's own alpha.
						batch.Draw(SCREEN_MANAGER.effectBuffArt,
							new Microsoft.Xna.Framework.Rectangle(status[i].X, status[i].Y, status[i].Width, (int)(status[i].Height * statusPhase[i])),
							new Microsoft.Xna.Framework.Rectangle(0, 1, 32, (int)(32.0f * statusPhase[i])),
							new Color(255, 127, 127, 30) * ((float)uiAlpha.A / (float)255));
					}
					else {
						batch.Draw(SCREEN_MANAGER.effectBuffArt, status[i], s.icon, uiAlpha);
						batch.Draw(SCREEN_MANAGER.effectBuffArt,
							new Microsoft.Xna.Framework.Rectangle(status[i].X, status[i].Y, status[i].Width, (int)(status[i].Height * statusPhase[i])),
							new Microsoft.Xna.Framework.Rectangle(0, 1, 32, (int)(32.0f * statusPhase[i])),
							new Color(197, 250, 255, 30) * ((float)uiAlpha.A / (float)255));
					}
				} catch { }
			}

			if (debuffCount > 0) {
				batch.Draw(SCREEN_MANAGER.MenuArt[103],
					debuffBracket,
					null, uiAlpha, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
			}
			if (buffCount > 0) {
				batch.Draw(SCREEN_MANAGER.MenuArt[104],
					buffBracket,
					null, uiAlpha, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
			}

			if (PLAYER.currentGame != null) { PLAYER.currentGame.team.draw(batch, uiAlpha); }
			// Switches sampler 0 to linear filtering before the navigation console elements are
			// drawn.
			SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp;

			if (isNavConsole) {
				batch.Draw(SCREEN_MANAGER.MenuArt[99],
					speedUnderPos,
					null, uiAlpha, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

				engineBar.draw(batch, uiAlpha);

				if (PLAYER.currentShip.dockingActive) {
					batch.Draw(SCREEN_MANAGER.MenuArt[94], dockingGlowPos, null, uiAlpha, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
				}

				if (travel.glow) {
					batch.Draw(SCREEN_MANAGER.MenuArt[94], travelGlowPos, null, uiAlpha, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
				}
				if (PLAYER.currentShip.scoopMode) {
					batch.Draw(SCREEN_MANAGER.MenuArt[100], scoopGlowPos, null, uiAlpha, 0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
				}

				try {
					batch.DrawString(SCREEN_MANAGER.FFMed, travelRead, speedTextPos, turretBarColor,
						0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0.5f);
					batch.DrawString(SCREEN_MANAGER.FFTiny, travelLabel, speedLabelPos, turretBarColor,
						0f, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0.5f);
				} catch { }

				// The speedometer draws outside this batch, so the batch is ended first. It is
				// then restarted with the same deferred, non-premultiplied, point-clamp settings
				// used elsewhere in this method.
				batch.End();
				speedo.draw(batch, uiAlpha);
				batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);
			}


			try {
				batch.DrawString(SCREEN_MANAGER.Font1, SCREEN_MANAGER.debug1,
					new Vector2(10, 100), CONFIG.textColor, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
			}
			catch {
				// If the debug text cannot be drawn, for example because of a character the font
				// lacks, it is cleared so the failure does not repeat every frame.
				SCREEN_MANAGER.debug1 = "";
			}

			if (PLAYER.currentConsole.target != null) {
				// The target box is drawn only when the target is still among the session's ships
				// or is a Station.
				if (PLAYER.currentSession.allShips.ContainsKey(PLAYER.currentConsole.target.id)
						|| PLAYER.currentConsole.target.GetType() == typeof(Station)) {
					// Ends the batch and sets up the sprite effect's screen technique, blend and
					// rasterizer states, and its texture and mask inputs before targetBox draws.
					// The batch is restarted afterwards.
					batch.End();
					SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicScreen;
					SCREEN_MANAGER.Device.BlendState = BlendState.AlphaBlend;
					SCREEN_MANAGER.Device.RasterizerState = RasterizerState.CullNone;
					SCREEN_MANAGER.spriteBasic.Parameters["texture01"].SetValue((Texture2D)normalRT);
					SCREEN_MANAGER.spriteBasic.Parameters["maskTex"].SetValue(SCREEN_MANAGER.MenuArt[263]);

					targetBox.Draw(lineBatch, batch, uiAlpha);

					batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp,
						DepthStencilState.None, RasterizerState.CullCounterClockwise);
				}
			}

			// GUI particles are drawn last, so they appear above the other HUD elements.
			PARTICLE.drawGuiSet();
		}

		/// <summary>
		/// Runs the frame's render passes using the screen's current view and projection matrices
		/// and damageGlowPulse as the time value.
		/// </summary>
		private void drawPasses(SpriteBatch batch) {
			SCREEN_MANAGER.baseView.SetValue(view);
			SCREEN_MANAGER.baseProject.SetValue(project);
			SCREEN_MANAGER.baseTime.SetValue(damageGlowPulse);
			SCREEN_MANAGER.lightView.SetValue(view);
			SCREEN_MANAGER.lightProject.SetValue(project);
			SCREEN_MANAGER.depthView.SetValue(view);
			SCREEN_MANAGER.depthProject.SetValue(project);
			SCREEN_MANAGER.arcView.SetValue(view);
			SCREEN_MANAGER.arcProject.SetValue(project);

			// Samplers 0 through 5 all use point filtering with clamping for the passes below.
			SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.PointClamp;
			SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.PointClamp;
			SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.PointClamp;
			SCREEN_MANAGER.Device.SamplerStates[3] = SamplerState.PointClamp;
			SCREEN_MANAGER.Device.SamplerStates[4] = SamplerState.PointClamp;
			SCREEN_MANAGER.Device.SamplerStates[5] = SamplerState.PointClamp;

			drawBumpyStuff(batch);
			drawLightMap(batch);
			drawArcs();

			// combinePasses and applyToScreen run after the bump, light-map and arc passes.
			combinePasses(batch);
			applyToScreen(batch);

			// Unbinds texture slots 1 through 5 after the passes, so those textures are no longer
			// bound to the device when later drawing starts.
			SCREEN_MANAGER.Device.Textures[1] = null;
			SCREEN_MANAGER.Device.Textures[2] = null;
			SCREEN_MANAGER.Device.Textures[3] = null;
			SCREEN_MANAGER.Device.Textures[4] = null;
			SCREEN_MANAGER.Device.Textures[5] = null;
		}
	}
}
