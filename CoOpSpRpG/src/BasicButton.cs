/*
 * A hoverable, clickable GUI button that fades its background alpha on mouse-over and can also
 * draw a tinted preview image or a centred text label. Each frame, mouseCheck sets mouseOver and
 * fires the click and mouse-over delegates when the mouse rectangle intersects region. update then
 * moves the alpha and preview phase toward their hovered or idle values, steps the region
 * animation, and clears mouseOver. Draw renders with the colours update produced, so mouseCheck
 * must run before update for hover fading to rise.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
	public class BasicButton : GuiElement
	{
		public delegate void ClickEvent(GuiElement sender);
		public delegate void MouseOverEvent(GuiElement sender);

		public ClickEvent clickEvent;
		public MouseOverEvent mouseOverEvent;

		/// <summary>
		/// Bounds for the hover fade in update; each constructor sets its own pair.
		/// </summary>
		public byte lowAlpha, highAlpha;

		public Color fontColor, previewColor, previewBaseColor;

		Texture2D blankTexture, textureBase2;
		Vector2 textSize;
		/// <summary>
		/// Kept in [0, 1]; used as the lerp weight from previewBaseColor to white.
		/// </summary>
		float phase;

		SpriteFont font;

		public BasicButton(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickEvent method)
		{
			this.name = name;
			this.textureBase = textureBase;
			this.width = width;
			this.height = height;
			this.offsetX = offsetX;
			this.offsetY = offsetY;

			clickEvent = method;

			baseColor = new Color(196, 250, 255, 50);
			previewBaseColor = new Color(196, 250, 255, 80);


			this.posX = posX;
			this.posY = posY;

			region = new Rectangle(posX, posY, width, height);

			highAlpha = 80;
			lowAlpha = 20;

			blankTexture = SCREEN_MANAGER.white;
		}

		public BasicButton(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickEvent method, Color baseColor)
		{
			this.name = name;
			this.textureBase = textureBase;
			this.width = width;
			this.height = height;
			this.offsetX = offsetX;
			this.offsetY = offsetY;

			clickEvent = method;

			this.baseColor = baseColor;
			previewBaseColor = new Color(196, 250, 255, 80);

			this.posX = posX;
			this.posY = posY;

			region = new Rectangle(posX, posY, width, height);

			highAlpha = 240;
			lowAlpha = 120;

			blankTexture = SCREEN_MANAGER.white;
		}

		/// <summary>
		/// This is the only constructor that sets isPreviewing, which lets Draw overlay
		/// textureBase2 and lets hovering brighten it.
		/// </summary>
		public BasicButton(string name, Texture2D textureBase, Texture2D textureBase2, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickEvent method, Color baseColor)
		{
			this.name = name;
			this.textureBase = textureBase;
			this.textureBase2 = textureBase2;
			this.width = width;
			this.height = height;
			this.offsetX = offsetX;
			this.offsetY = offsetY;

			clickEvent = method;

			this.baseColor = baseColor;
			previewBaseColor = new Color(196, 250, 255, 210);

			this.posX = posX;
			this.posY = posY;
			this.isPreviewing = true;

			region = new Rectangle(posX, posY, width, height);

			highAlpha = 240;
			lowAlpha = 120;

			blankTexture = SCREEN_MANAGER.white;
		}

		public BasicButton(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickEvent method, SpriteFont font, Color fontColor)
		{
			this.name = name;
			this.textureBase = textureBase;
			this.width = width;
			this.height = height;
			this.offsetX = offsetX;
			this.offsetY = offsetY;

			clickEvent = method;

			baseColor = new Color(124, 162, 167, 110);

			this.posX = posX;
			this.posY = posY;

			this.font = font;
			this.fontColor = fontColor;

			// If measuring fails, for example when font is null or lacks a character of name, an
			// estimated size is used so construction still finishes.
			try
			{
				textSize = font.MeasureString(name);
			}
			catch
			{
				textSize = new Vector2(region.Width / 2 + 4, region.Height / 2 + 4);
			}

			region = new Rectangle(posX, posY, width, height);


			highAlpha = 220;
			lowAlpha = 80;

			blankTexture = SCREEN_MANAGER.white;
		}

		public BasicButton(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickEvent method, MouseOverEvent overMethod, SpriteFont font, Color fontColor)
		{
			this.name = name;
			this.textureBase = textureBase;
			this.width = width;
			this.height = height;
			this.offsetX = offsetX;
			this.offsetY = offsetY;

			clickEvent = method;
			mouseOverEvent = overMethod;

			baseColor = new Color(124, 162, 167, 110);


			this.posX = posX;
			this.posY = posY;


			this.font = font;
			this.fontColor = fontColor;

			try
			{
				textSize = font.MeasureString(name);
			}
			catch
			{
				textSize = new Vector2(region.Width / 2 + 4, region.Height / 2 + 4);
			}

			region = new Rectangle(posX, posY, width, height);

			highAlpha = 230;
			lowAlpha = 100;

			blankTexture = SCREEN_MANAGER.white;
		}

		/// <summary>
		/// region is not moved here; the current region becomes the origin, and moveRegion in
		/// update animates toward the target.
		/// </summary>
		public override void reposition(int posX, int posY, bool autoscale)
		{
			this.posX = posX;
			this.posY = posY;

			originRegion = region;
			targetRegion = new Rectangle(posX, posY, width, height);
			elapsedRegion = 0;
			animateRegion = true;
		}

		public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
		{
			// alpha is an int, so subtracting below zero cannot wrap before the clamp. For
			// example, with alpha 100, elapsed 0.016 and hovering, (byte)6.4 is 6, giving 106,
			// which is then clamped to [lowAlpha, highAlpha].
			int alpha = baseColor.A;

			if (mouseOver)
				alpha += (byte)(elapsed * 400);
			else
				alpha -= (byte)(elapsed * 250);

			alpha = (byte)(MathHelper.Clamp(alpha, lowAlpha, highAlpha));

			baseColor.A = (byte)alpha;


			// The preview brightens only while a previewing button is hovered. At 2 per second it
			// fully lightens in 0.5s, and at 1.2 per second it fades back in about 0.83s.
			if (mouseOver && isPreviewing)
				phase += elapsed * 2;
			else
				phase -= elapsed * 1.2f;

			phase = MathHelper.Clamp(phase, 0, 1);

			previewColor = Color.Lerp(previewBaseColor, Color.White, phase);

			moveRegion(elapsed);

			// Hover lasts one frame unless mouseCheck sets it again before the next update.
			mouseOver = false;
		}

		public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
		{
			// Both plain and shift left clicks invoke clickEvent without a null check, so the
			// button needs a non-null method. Other mouse actions only register hover.
			if (region.Intersects(mousePos) && isVisible)
			{
				mouseOver = true;

				switch (mouseClick)
				{
					case MouseAction.leftClick:
						clickEvent(this);
						break;
					case MouseAction.shiftLeftClick:
						clickEvent(this);
						break;
				}

				if (mouseOverEvent != null)
					mouseOverEvent(this);
			}
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			if (isVisible)
			{
				if (isPreviewing && textureBase2 != null)
				{
					spriteBatch.Draw(textureBase, region, baseColor);

					int width, height;
					// The preview is scaled to fit the region while keeping its aspect ratio. For
					// example, a 50x100 texture in an 80x40 region becomes 20x40, centred 30
					// pixels in from the left.
					if (textureBase2.Height > textureBase2.Width)
					{
						width = (int)(textureBase2.Width * ((float)region.Height / textureBase2.Height));
						height = region.Height;
					}
					else
					{
						width = region.Width;
						height = (int)(textureBase2.Height * ((float)region.Width / textureBase2.Width));
					}

					spriteBatch.Draw(textureBase2, new Rectangle(region.X + region.Width / 2 - width / 2, region.Y + region.Height / 2 - height / 2, width, height), previewColor);
				}
				else if (alphaMultiplier != 1)
				{
					// Only a copy's alpha is scaled, so the baseColor fade state in update is
					// untouched.
					Color c = baseColor;
					c.A = (byte)(c.A * alphaMultiplier);
					spriteBatch.Draw(textureBase, region, c);
				}
				else
					spriteBatch.Draw(textureBase, region, baseColor);

				if (font != null)
				{
					if (alphaMultiplier != 1)
					{
						Color c = fontColor;
						c.A = (byte)(fontColor.A * alphaMultiplier);
						// The label is centred in region and rounded to whole pixels. textSize may
						// be the fallback estimate if measuring failed.
						spriteBatch.DrawString(font, name, new Vector2((float)Math.Round((double)(region.X + (region.Width / 2 - textSize.X / 2))), (float)Math.Round((double)(region.Y + (region.Height / 2 - textSize.Y / 2)))), c);
					}
					else
						spriteBatch.DrawString(font, name, new Vector2((float)Math.Round((double)(region.X + (region.Width / 2 - textSize.X / 2))), (float)Math.Round((double)(region.Y + (region.Height / 2 - textSize.Y / 2)))), fontColor);

				}
			}
		}
	}
}
