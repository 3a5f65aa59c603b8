/*
 * Fetches a module by color and prepares its preview. A module with several tiles is drawn once
 * into its own render target, sized to the box around all its tiles, and scaled down to fit the
 * given size. A single tile is drawn straight from its tile sheet. Draw chooses between these two
 * paths, and Dispose or the finalizer releases the render target.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
	public class ModPreview : IDisposable
	{
		public Module module;
		public Vector2 position;
		public Vector2 originalTileSize;
		RenderTarget2D previewArt;
		Vector2 previewOrigin;
		bool multiTile;
		float scale;
		Rectangle tileRect;

		public ModPreview(int height, int width, Color c)
		{
			tileRect = new Rectangle(0, 0, 16, 16);
			module = TILEBAG.getModule(c);

			if (module != null)
			{
				if (module.tiles.Length > 1)
				{
					multiTile = true;

					// Calculate the size of the texture to create
					int tMinX = 0, tMaxX = 0, tMinY = 0, tMaxY;
					// The bounds start at zero, so the box always includes the origin even when
					// every tile lies to one side of it.
					tMaxY = tMinY;

					foreach (ModTile tile in module.tiles)
					{
						if (tile.X < tMinX)
							tMinX = tile.X;
						if (tile.X > tMaxX)
							tMaxX = tile.X;
						if (tile.Y < tMinY)
							tMinY = tile.Y;
						if (tile.Y > tMaxY)
							tMaxY = tile.Y;
					}

					// Tiles are 16 pixels, so the maximum is widened to cover the far tile. For
					// example, tiles at X 0 and 32 give a width of 48 and an originalTileSize.X of
					// 3.
					tMaxX += 16;
					tMaxY += 16;

					int tStructureHeight = tMaxY - tMinY;
					int tStructureWidth = tMaxX - tMinX;

					originalTileSize = new Vector2((float)Math.Ceiling((float)tStructureWidth / 16f), (float)Math.Ceiling((float)tStructureHeight / 16f));

					previewArt = new RenderTarget2D(SCREEN_MANAGER.Device, tStructureWidth, tStructureHeight);
					SCREEN_MANAGER.Device.SetRenderTarget(previewArt);
					SCREEN_MANAGER.Device.Clear(Color.Transparent);

					SCREEN_MANAGER.artMakerGlobal.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

					// Shifts each tile so that the smallest X and Y land at pixel zero in the
					// texture.
					Vector2 tStructureDelta = new Vector2(-tMinX, -tMinY);

					for (int t = 0; t < module.tiles.Count(); t++)
					{
						Vector2 tPos = tStructureDelta;
						tPos.X += module.tiles[t].X;
						tPos.Y += module.tiles[t].Y;

						tileRect.X = module.tiles[t].U;
						tileRect.Y = module.tiles[t].V;

						// With a negative sheet index nothing is drawn, so the preview stays
						// transparent.
						if (module.tileSheet >= 0)
							SCREEN_MANAGER.artMakerGlobal.Draw(SCREEN_MANAGER.TileArt[module.tileSheet], tPos, tileRect, Color.White);
					}

					SCREEN_MANAGER.artMakerGlobal.End();
					// Restores the back buffer so that later drawing is not sent into previewArt.
					SCREEN_MANAGER.Device.SetRenderTarget(null);


					// Get the scale to fit the screen to preview the structure
					previewOrigin = new Vector2(previewArt.Width / 2, previewArt.Height / 2);

					float tHeightScale = (float)width / (float)previewArt.Width;
					float tWidthScale = (float)height / (float)previewArt.Height;

					scale = 1.0f;

					// The scale only shrinks the art and never enlarges it. A width of 100 against
					// art 200 wide gives a scale of 0.5.
					if (tHeightScale < 1.0f || tWidthScale < 1.0f)
						scale = Math.Min(tHeightScale, tWidthScale);
				}
				else
				{
					// Centers the single 16×16 tile on position.
					previewOrigin = new Vector2(8f, 8f);
					tileRect.X = module.tiles[0].U;
					tileRect.Y = module.tiles[0].V;
					scale = 1.0f;
				}
			}
		}

		~ModPreview()
		{
			Dispose(false);
		}

		public Texture2D getTexture() { return previewArt; }

		public void Dispose()
		{
			Dispose(true);
		}

		public void Dispose(bool disposing)
		{
			if (previewArt != null)
			{
				try
				{
					previewArt.Dispose();
				}
				catch
				{

				}
			}
		}

		public void Draw(SpriteBatch batch)
		{
			// When module is null, neither branch draws anything.
			if (multiTile)
			{
				batch.Draw(previewArt, position, null, Color.White, 0.0f, previewOrigin, scale, SpriteEffects.None, 0.0f);
			}
			else if (module != null && module.tileSheet >= 0)
			{
				batch.Draw(SCREEN_MANAGER.TileArt[module.tileSheet], position, tileRect, Color.White, 0.0f, previewOrigin, scale, SpriteEffects.None, 0.0f);
			}
		}
	}
}
