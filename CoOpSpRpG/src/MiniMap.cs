/*
 * Draws the minimap in the top-right corner of the screen: the frame, highlights for four buttons,
 * the home base, point-of-interest icons, resource deposits, other ships on the same grid, a
 * masked grid overlay and the player's grid coordinates. makeTransform must run before draw each
 * frame, because it builds the world-to-screen matrix and the maxRange cutoff that every placement
 * in draw uses. hover sets the glow flags that draw reads. draw also changes game state: it marks
 * icons as seen, calls EVENTS.scanIcon on first discovery and writes each updated icon back into
 * the session's list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
	public class MiniMap
	{
		//this is the location of the Minimap's "0,0" the center of the minimap image
		private Vector2 position;
		/// <summary>
		/// Half the frame texture's size in unscaled texels, used as the draw origin so the frame
		/// is centered on position.
		/// </summary>
		private Vector2 origin;
		/// <summary>
		/// Half the grid texture's size, so the grid overlay is centered on the same point as the
		/// frame.
		/// </summary>
		private Vector2 gridOrigin;
		/// <summary>
		/// Added to position to place the coordinate text left of and below the minimap center.
		/// </summary>
		private Vector2 coordsOffset = new Vector2 (-26, 94);

		/// <summary>
		/// Screen-space images of TLsector and BRsector, recomputed each time makeTransform runs.
		/// </summary>
		private Vector2 TL;
		private Vector2 BR;
		private Vector2	TLsector; //Top-Left corner of the active sector.
		private Vector2 BRsector; //Bottom-Right corner of the active sector.

		/// <summary>
		/// World-space distance from the player ship beyond which draw skips stations, icons,
		/// deposits and ships; set only by makeTransform.
		/// </summary>
		private float maxRange;

        // these serve to allow maintaining relative position on the screen
        private Vector2 menuGlowSpot;
        private Vector2 plusGlowSpot;
        private Vector2 minusGlowSpot;
        private Vector2 accessGlowSpot;

		/// <summary>
		/// Written by hover and read by draw; each true flag adds its highlight sprite.
		/// </summary>
		private bool menuGlow;
		private bool plusGlow;
		private bool minusGlow;
		private bool accessGlow;

		/// <summary>
		/// Button hit rectangles in screen pixels, placed at offsets from the frame's top-left and
		/// scaled by uiScale; hover tests against them.
		/// </summary>
		public Rectangle menu;
        public Rectangle plus;
        public Rectangle minus;
		public Rectangle access;

		public Vector2 dropDownSpot;

        /// <summary>
        /// Limit in unscaled minimap pixels for how far content may sit from the center;
        /// makeTransform turns it into the world-space maxRange.
        /// </summary>
        public float drawRadius;

        public static Vector2 neutralIconOffset;
		
		/// <summary>
		/// World-to-screen matrix rebuilt by makeTransform; draw uses it for every placed icon.
		/// </summary>
		private Matrix transform;
		
		public MiniMap ()
		{
            // Right-aligns the frame at the top of the screen: with a viewport 1920 wide, a frame
            // 240 wide and uiScale 1, topLeft is (1680, 0).
            Vector2 topLeft = new Vector2((SCREEN_MANAGER.Device.Viewport.Width - (SCREEN_MANAGER.MenuArt[111].Width * CONFIG.uiScale)), 0);
            // Frame center, half the scaled frame width in from the right edge and half its scaled
            // height down; Width / 2 is integer division before scaling.
            position = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - (int)(SCREEN_MANAGER.MenuArt [111].Width / 2 * CONFIG.uiScale), (int)(SCREEN_MANAGER.MenuArt [111].Height / 2 * CONFIG.uiScale));
            origin = new Vector2 (SCREEN_MANAGER.MenuArt [111].Width / 2, SCREEN_MANAGER.MenuArt [111].Height / 2);
            gridOrigin = new Vector2 (SCREEN_MANAGER.MenuArt [224].Width / 2, SCREEN_MANAGER.MenuArt [224].Height / 2);
            drawRadius = 116;
            // Each rectangle is topLeft plus a scaled offset; with topLeft.X 1680 and uiScale 1,
            // the menu button covers x 1891 to 1912 and y 26 to 46.
            menu = new Rectangle((int)topLeft.X + (int)(211 * CONFIG.uiScale), (int)topLeft.Y + (int)(26 * CONFIG.uiScale), (int)(21 * CONFIG.uiScale), (int)(20 * CONFIG.uiScale));

                    plus = new  Rectangle ((int)topLeft.X + (int)(23 * CONFIG.uiScale), (int)topLeft.Y + (int)(201 * CONFIG.uiScale), (int)(17 * CONFIG.uiScale), (int)(13 * CONFIG.uiScale));
                    minus = new  Rectangle ((int)topLeft.X + (int)(10 * CONFIG.uiScale), (int)topLeft.Y + (int)(201 * CONFIG.uiScale), (int)(13 * CONFIG.uiScale), (int)(13 * CONFIG.uiScale));
                    access = new  Rectangle ((int)topLeft.X + (int)(10 * CONFIG.uiScale), (int)topLeft.Y + (int)(214 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale), (int)(22 * CONFIG.uiScale));



            // Glow sprites are drawn with a zero origin, so these are their top-left corners.
            menuGlowSpot = new Vector2(topLeft.X + 199 * CONFIG.uiScale, topLeft.Y + 26 * CONFIG.uiScale);
            minusGlowSpot = new Vector2(topLeft.X + 11 * CONFIG.uiScale, topLeft.Y + 202 * CONFIG.uiScale);
            plusGlowSpot = new Vector2(topLeft.X + 24 * CONFIG.uiScale, topLeft.Y + 202 * CONFIG.uiScale);
            accessGlowSpot = new Vector2(topLeft.X + 11 * CONFIG.uiScale, topLeft.Y + 215 * CONFIG.uiScale);


                    // Y is not offset by topLeft.Y, which is 0 here in any case.
                    dropDownSpot = new Vector2 (topLeft.X + 10 * CONFIG.uiScale, 246 * CONFIG.uiScale);

			// The sector corners start at ±100000 world units.
			TLsector = new Vector2(-100000, -100000);
			BRsector = new Vector2(100000, 100000);
		}
		
		
		/// <summary>
		/// Rebuilds the transform and maxRange from the zoom scale and the wanted world range max,
		/// centered on the player ship's current position.
		/// </summary>
		public void makeTransform(float scale, float max)
		{

			// Shifts the ship to the origin, scales, then moves to the minimap center; with the
			// ship at (1000, 500), scale 0.05 and uiScale 1, a point at (1200, 500) lands 10
			// pixels right of position.
			transform = 
			Matrix.CreateTranslation
			(
				new Vector3(-(PLAYER.currentShip.position), 0.0f)
			)*
			Matrix.CreateScale
			(
				scale*CONFIG.uiScale
			)*
			Matrix.CreateTranslation
			(
				new Vector3(position, 0.0f)
			);
			// Feeds the same scale and ship position to the shared spriteBasic effect.
			SCREEN_MANAGER.spriteBasic.Parameters["scale"].SetValue(scale);
			SCREEN_MANAGER.spriteBasic.Parameters["shipPos"].SetValue(PLAYER.currentShip.position);

            //this trick restricts the map's drawing region to what will fit in the minimap section of the RI
            if (max * scale > this.drawRadius)
            {
                // Example: max 5000 at scale 0.05 would reach 250 pixels, over the 116 limit, so
                // maxRange becomes 116 / 0.05 = 2320; uiScale is not part of this clamp.
                this.maxRange = this.drawRadius / scale;
            }
            else
            {
                this.maxRange = max;
            }
			
			// Maps the sector corners into screen space with the matrix just built.
			TL = Vector2.Transform(TLsector, transform);
			BR = Vector2.Transform(BRsector, transform);
		}

		/// <summary>
		/// Each flag is set on its own, so overlapping rectangles can glow together, and a call
		/// that touches no button clears all four.
		/// </summary>
		public void hover(Rectangle clickPos)
		{
			menuGlow = clickPos.Intersects(menu);
			plusGlow = clickPos.Intersects(plus);
			minusGlow = clickPos.Intersects(minus);
			accessGlow = clickPos.Intersects(access);
		}

		/// <summary>
		/// Draw order sets layering: frame, button highlights, home base, icons, player ship,
		/// deposits, other ships, then the grid overlay and the coordinate text.
		/// </summary>
		public void draw(SpriteBatch batch, Color color)
		{
			batch.Draw (SCREEN_MANAGER.MenuArt [111], position, null, color, 0, origin, CONFIG.uiScale, SpriteEffects.None, 0);

			if (menuGlow)
			{
                batch.Draw(SCREEN_MANAGER.MenuArt[115], menuGlowSpot, null, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
			}
			if (minusGlow)
			{
                batch.Draw(SCREEN_MANAGER.MenuArt[112], minusGlowSpot, null, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
			}
			if (plusGlow)
			{
                batch.Draw(SCREEN_MANAGER.MenuArt[113], plusGlowSpot, null, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
			}
			if (accessGlow)
			{
                batch.Draw(SCREEN_MANAGER.MenuArt[114], accessGlowSpot, null, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
			}


            // home base
            if (PLAYER.currentGame != null)
            {
                // Only the station whose id equals the game's home base id gets an icon, and only
                // within maxRange.
                foreach (Station abs in PLAYER.currentSession.stations)
                {
                    float dist = Vector2.Distance(abs.position, PLAYER.currentShip.position);
                    if (dist <= maxRange)
                    {
                        Vector2 newSpot = Vector2.Transform(abs.position, transform);
                        if (abs.id == PLAYER.currentGame.homeBaseId)
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[32], newSpot, null, color, 0, UNavigation.iconHomeffset, 0.55f * CONFIG.uiScale, SpriteEffects.None, 0);
                        }
                    }
                }
            }


			// Icons need a ship and a console because discovery uses the ship's scanRange and the
			// console's viewRange.
			if (PLAYER.currentSession.icons != null && PLAYER.currentShip != null && PLAYER.currentConsole != null)
			{
				Vector2 newSpot;
				
				int numIcons = PLAYER.currentSession.icons.Count;
				WaywardExtensions.POEIcon currentIcon;

				float dist;
				
				for (int i = 0; i < numIcons; i++)
				{
					
					currentIcon = PLAYER.currentSession.icons[i];

					dist = Vector2.Distance(currentIcon.position, PLAYER.currentShip.position);
					
					// Known icons are drawn within maxRange and then skip the discovery checks; a
					// known icon beyond maxRange falls through to them, where its seen flag blocks
					// a second scan.
					if (currentIcon.globallyVisible || currentIcon.seen)
					{	

						if (dist <= maxRange)
						{
		
							newSpot = Vector2.Transform(currentIcon.position, transform);
							batch.Draw (SCREEN_MANAGER.MenuArt [225], newSpot, new Rectangle? (currentIcon.artSource), Color.White, 0, UNavigationRev2.iconEconOffset, 0.35f * CONFIG.uiScale, SpriteEffects.None, 0);
							continue;
						}
					}

					// An unknown icon is discovered when it is sensor-visible within scanRange, or
					// otherwise when it is within the console's viewRange.
					if (currentIcon.sensorVisible && dist <= PLAYER.currentShip.scanRange)
					{

						newSpot = Vector2.Transform(currentIcon.position, transform);
						
						// scanIcon runs only on the first discovery of an icon.
						if (!currentIcon.seen)
						{

							EVENTS.scanIcon(currentIcon, PLAYER.currentSession.grid);

						}
						currentIcon.seen = true;

						// The changed copy is stored back at index i, so the seen flag holds for
						// later frames.
						PLAYER.currentSession.icons[i] = currentIcon;
						

						if (dist <= maxRange)
						{

							batch.Draw (SCREEN_MANAGER.MenuArt [225], newSpot, new Rectangle? (currentIcon.artSource), Color.White, 0, UNavigationRev2.iconEconOffset, 0.35f * CONFIG.uiScale, SpriteEffects.None, 0);
						}
					}
					else if (dist <= PLAYER.currentConsole.viewRange)
					{
						newSpot = Vector2.Transform(currentIcon.position, transform);
						if (!currentIcon.seen)
						{
							currentIcon.seen = true;
							EVENTS.scanIcon(currentIcon, PLAYER.currentSession.grid);
						}
						PLAYER.currentSession.icons[i] = currentIcon;
						if (dist <= maxRange)
						{
						batch.Draw (SCREEN_MANAGER.MenuArt [225], newSpot, new Rectangle? (currentIcon.artSource), Color.White, 0, UNavigationRev2.iconEconOffset, 0.35f * CONFIG.uiScale, SpriteEffects.None, 0);
						}
					}
				}
			}
			if (PLAYER.currentShip != null)
			{

                // The player's ship sits at the minimap center, where the transform maps its world
                // position, and is rotated to its heading.
                batch.Draw(SCREEN_MANAGER.ShipIcons[8], position, null, color, PLAYER.currentShip.rotationAngle, SCREEN_MANAGER.ShipIconOrigins[0], 0.4f * CONFIG.uiScale, SpriteEffects.None, 0);

				// Deposits within maxRange use the shared icon sheet with a fixed (32, 32) origin
				// and their own tint.
				foreach (DepositeBasic item in PLAYER.currentSession.deposits)
				{
					if (Vector2.Distance(item.position, PLAYER.currentShip.position) <= maxRange)
					{
						Vector2 newSpot = Vector2.Transform(item.position, transform);
						batch.Draw(SCREEN_MANAGER.MenuArt[225], newSpot, new Rectangle? (item.iconSource), item.iconColor, 0, new Vector2(32, 32), 0.35f * CONFIG.uiScale, SpriteEffects.None, 0.3f);
					}
				}

				foreach (Ship item in PLAYER.currentSession.allShips.Values)
				{
					// Skips the player's own ship and any ship on another grid.
					if (item != PLAYER.currentShip && item.grid == PLAYER.currentSession.grid)
					{
						if (item.icon != null && Vector2.Distance(item.position, PLAYER.currentShip.position) <= maxRange)
						{
							Vector2 newSpot = Vector2.Transform(item.position, transform);
							batch.Draw(item.icon, newSpot, new Rectangle? (item.iconSource), item.iconColor, item.rotationAngle, item.iconOrigin, 0.5f * CONFIG.uiScale, SpriteEffects.None, 0.3f);
						}
					}
				}
			}

			// Wrap sampling is set just before the grid texture is drawn.
			SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearWrap;
			

                //don't touch - screen masking avoids background flickering artifacts
				SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicScreenMasked;
				SCREEN_MANAGER.spriteBasic.Parameters["maskTex"].SetValue(SCREEN_MANAGER.MenuArt[243]);
				SCREEN_MANAGER.spriteBasic.Parameters["GridSize"].SetValue(PLAYER.currentSession.width);
				SCREEN_MANAGER.spriteBasic.Parameters["MinimapOffset"].SetValue(1f);
			// The grid is drawn with the masked technique set just above; the technique is
			// switched back right after, so later draws use the normal screen technique.
			batch.Draw (SCREEN_MANAGER.MenuArt [224], position, null, color, 0f, gridOrigin, CONFIG.uiScale, SpriteEffects.None, 0f);
			SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicScreen;
			if (PLAYER.currentShip != null)
			{
				// Shows the grid cell the ship is in, not its world position.
				batch.DrawString(SCREEN_MANAGER.FF12, "X:" + PLAYER.currentShip.grid.X.ToString() + " Y:" + PLAYER.currentShip.grid.Y.ToString(), position + coordsOffset, CONFIG.textBrightColor);
			}



		}




	}
}
