/*
 * Draws a single line of text, taken from name, inside a rectangular region, with its colour's
 * alpha scaled by alphaMultiplier. Each constructor measures the text with the font and turns the
 * chosen vertical and horizontal alignment into textPosition, an offset from the region's top-left
 * corner. setText remeasures the text and recomputes that offset through repositionText. Because
 * textPosition is relative, a move requested through reposition only animates region, which update
 * advances each frame through moveRegion. mouseCheck sets mouseOver from the mouse rectangle and
 * update clears it again, so the flag holds only between a mouseCheck and the following update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WaywardExtensions;

namespace CoOpSpRpG {
	public class Label : GuiElement {
		public delegate void ClickEvent();
		public ClickEvent clickEvent;

		SpriteFont font;
		Vector2 textSize;
		Vector2 textPosition, textOrigin, textTarget;
		/// <summary>
		/// Vertical placement rule, kept so that repositionText can apply it again when the text
		/// changes.
		/// </summary>
		VerticalAlignment verticalAligment;
		/// <summary>
		/// Vertical nudge in pixels. It is added for top and center alignment and subtracted for
		/// bottom alignment.
		/// </summary>
		int textOffset;
		int horizontalOffset;
		HorizontalAlignment horizontalAlignment;

		/// <summary>
		/// Uses center vertical alignment and left horizontal alignment, with a fixed textOffset of
		/// 5 and no horizontal offset.
		/// </summary>
		public Label(string name, SpriteFont font, int posX, int posY, int offsetX, int offsetY, int width, int height, Color color) {
			this.name = name;
			this.width = width;
			this.height = height;
			baseColor = color;
			this.font = font;
			this.offsetX = offsetX;
			this.offsetY = offsetY;
			baseColor = color;
			this.posX = posX;
			this.posY = posY;
			region = new Rectangle(posX, posY, width, height);
			verticalAligment = VerticalAlignment.center;
			// If measuring throws, for instance when the font is null or lacks a character in the
			// text, a size of half the region plus 4 pixels is used so that alignment can still be
			// computed.
			try {
				textSize = font.MeasureString(name);
			} catch {
				textSize = new Vector2(region.Width / 2 + 4, region.Height / 2 + 4);
			}
			textOffset = 5;
			// region.Height / 2 is integer division. Example: height 31 and text height 13 give 15
			// - 6.5 = 8.5, which Math.Round rounds to even as 8; adding the offset of 5 gives 13.
			textPosition = new Vector2(0, (float)Math.Round(region.Height / 2 - textSize.Y / 2f) + textOffset);
			horizontalOffset = 0;
			horizontalAlignment = HorizontalAlignment.left;
		}

		public Label(string name, SpriteFont font, int posX, int posY, int offsetX, int offsetY, int width, int height, Color color, VerticalAlignment verticalAligment, int textOffset) {
			this.name = name;
			this.width = width;
			this.height = height;
			baseColor = color;
			this.font = font;
			this.offsetX = offsetX;
			this.offsetY = offsetY;
			baseColor = color;
			this.posX = posX;
			this.posY = posY;
			region = new Rectangle(posX, posY, width, height);
			try {
				textSize = font.MeasureString(name);
			} catch {
				textSize = new Vector2(region.Width / 2 + 4, region.Height / 2 + 4);
			}
			this.textOffset = textOffset;
			this.verticalAligment = verticalAligment;
			switch(verticalAligment) {
				case VerticalAlignment.top:
					// Top-aligned text here starts textOffset pixels below the top edge, while the
					// third constructor and repositionText also add the text height.
					textPosition = new Vector2(0, textOffset);
					break;
				case VerticalAlignment.center:
					textPosition = new Vector2(0, (float)Math.Round(region.Height / 2 - textSize.Y / 2f) + textOffset);
					break;
				case VerticalAlignment.bottom:
					textPosition = new Vector2(0, (float)Math.Round(region.Height - textSize.Y) - textOffset);
					break;
			}
			horizontalOffset = 0;
			horizontalAlignment = HorizontalAlignment.left;
		}

		public Label(string name, SpriteFont font, int posX, int posY, int offsetX, int offsetY, int width, int height, Color color, VerticalAlignment verticalAligment, int textOffset, HorizontalAlignment horizontalAlignment, int horizontalOffset) {
			this.name = name;
			this.width = width;
			this.height = height;
			baseColor = color;
			this.font = font;
			this.offsetX = offsetX;
			this.offsetY = offsetY;
			baseColor = color;
			this.posX = posX;
			this.posY = posY;
			region = new Rectangle(posX, posY, width, height);
			try {
				textSize = font.MeasureString(name);
			} catch {
				textSize = new Vector2(region.Width / 2 + 4, region.Height / 2 + 4);
			}
			this.textOffset = textOffset;
			this.verticalAligment = verticalAligment;
			switch(verticalAligment) {
				case VerticalAlignment.top:
					textPosition = new Vector2(0, (float)Math.Round( textSize.Y) + textOffset);
					break;
				case VerticalAlignment.center:
					textPosition = new Vector2(0, (float)Math.Round(region.Height / 2 - textSize.Y / 2f) + textOffset);
					break;
				case VerticalAlignment.bottom:
					textPosition = new Vector2(0, (float)Math.Round(region.Height - textSize.Y) - textOffset);
					break;
			}
			this.horizontalOffset = horizontalOffset;
			this.horizontalAlignment = horizontalAlignment;
			// textPosition.X is still 0 from the vertical step, so left alignment amounts to
			// horizontalOffset.
			switch(horizontalAlignment) {
				case HorizontalAlignment.left:
					textPosition.X = ((int)textPosition.X + horizontalOffset);
					break;
				case HorizontalAlignment.center:
					textPosition.X = (float)Math.Round(region.Width / 2 - textSize.X / 2f) + horizontalOffset;
					break;
				case HorizontalAlignment.right:
					// Right alignment subtracts horizontalOffset, so a positive offset moves the
					// text inward from the right edge.
					textPosition.X = (float)Math.Round(region.Width - textSize.X) - horizontalOffset;
					break;

			}
		}

		/// <summary>
		/// Recomputes textPosition from the stored alignments and the current textSize. The left
		/// case sets X directly to horizontalOffset.
		/// </summary>
		void repositionText() {
			switch(verticalAligment) {
				case VerticalAlignment.top:
					textPosition = new Vector2(0, (float)Math.Round(textSize.Y) + textOffset);
					break;
				case VerticalAlignment.center:
					textPosition = new Vector2(0, (float)Math.Round(region.Height / 2 - textSize.Y / 2f) + textOffset);
					break;
				case VerticalAlignment.bottom:
					textPosition = new Vector2(0, (float)Math.Round(region.Height - textSize.Y) - textOffset);
					break;
			}
			switch(horizontalAlignment) {
				case HorizontalAlignment.left:
					textPosition.X = horizontalOffset;
					break;
				case HorizontalAlignment.center:
					textPosition.X = (float)Math.Round(region.Width / 2 - textSize.X / 2f) + horizontalOffset;
					break;
				case HorizontalAlignment.right:
					textPosition.X = (float)Math.Round(region.Width - textSize.X) - horizontalOffset;
					break;

			}
		}

		/// <summary>
		/// Starts an animated move to posX, posY that keeps the current width and height.
		/// originRegion is the region as it is now, so a move begun partway through another
		/// continues from the current spot.
		/// </summary>
		public override void reposition(int posX, int posY, bool autoscale) {
			this.posX = posX;
			this.posY = posY;
			originRegion = region;
			targetRegion = new Rectangle(posX, posY, width, height);
			elapsedRegion = 0f;
			animateRegion = true;
		}

		public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState) {
			moveRegion(elapsed);
			mouseOver = false;
		}
		/// <summary>
		/// name doubles as the drawn text, so replacing it changes what Draw renders and what is
		/// measured.
		/// </summary>
		public void setText(string text) {
			name = text;
			try {
				textSize = font.MeasureString(name);
			} catch {
				textSize = new Vector2(region.Width / 2 + 4, region.Height / 2 + 4);
			}
			repositionText();
		}

		public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick) {
			if(region.Intersects(mousePos)) {
				mouseOver = true;
			} else {
				mouseOver = false;
			}
		}
		public override void Draw(SpriteBatch spriteBatch) {
			try {
				if(isVisible) {
					if(alphaMultiplier < 1f) {
						// Color is a struct, so only the copy's alpha is scaled. Example: A 255
						// with a multiplier of 0.25 gives 63, because the cast drops the fraction.
						var tempColor = baseColor;
						tempColor.A = (byte)(tempColor.A * alphaMultiplier);
						spriteBatch.DrawString(font, name, region.Location.ToVector2() + textPosition, tempColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
					} else {
						spriteBatch.DrawString(font, name, region.Location.ToVector2() + textPosition, baseColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
					}
				}
			} catch {
				// If drawing fails, a fixed white message is drawn in place of the text. Any error
				// from that is also swallowed, so Draw does not throw.
				try {
					spriteBatch.DrawString(font, "Something went wrong", region.Location.ToVector2() + textPosition, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
				} catch { }
			}
		}
	}
}
