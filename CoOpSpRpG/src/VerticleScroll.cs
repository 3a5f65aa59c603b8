/*
 * A vertical scrollbar widget. The constructor renders a bar texture once: two end caps from menu
 * art plus a striped track drawn pixel by pixel. It also sets the track bounds (screenMin,
 * screenMax) and the value-per-pixel ratio. setY and setValue share these with the box rectangle
 * to convert in both directions between the box's Y and the current value. Draw paints the cached
 * bar and then the box.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
	public class VerticleScroll
	{
		public bool visible = true;

		private static Rectangle topEndSource = new Rectangle (0, 0, 17, 15);

		private static Rectangle botEndSource = new Rectangle (0, 15, 17, -15);

		private static Rectangle boxSource = new Rectangle (0, 15, 17, 15);

		public Vector2 position;

		public Texture2D barTexture;

		public float minVal;

		public float maxVal;

		public float current;

		public float ratio;

		public int length;

		public int absBoxY;

		public int x;

		public int y;

		public int screenMin;

		public int screenMax;

		public Rectangle region;

		public bool dragging;

		public bool reversed;

		private Rectangle topEnd;

		private Rectangle botEnd;

		private Rectangle box;

		public VerticleScroll (int visualLength, Vector2 where, float minValue = 0, float maxValue = 1)
		{
			position = where;
			x = (int) where.X;
			y = (int) where.Y;
			length = visualLength;
			// Odd lengths are rounded up to even, e.g. 101 becomes 102.
			length += visualLength % 2;
			minVal = minValue;
			maxVal = maxValue;
			// Value change per pixel of box travel; with range 0..1 and length 100 this is 1/97.
			ratio = (maxVal - minVal) / (length - 3f);
			screenMin = y + 9;
			screenMax = y + length + 6;
			current = minValue;
			absBoxY = y + 8 + box.Height / 2;
			region = new Rectangle (x, y, 17, length + 30);
			topEnd = new Rectangle (0, 0, topEndSource.Width, topEndSource.Height);
			botEnd = new Rectangle (0, topEndSource.Height + length, topEndSource.Width, topEndSource.Height);
			box = new Rectangle (x, screenMin, boxSource.Width, boxSource.Height);
			SpriteBatch spriteBatch = new SpriteBatch (SCREEN_MANAGER.Device);
			RenderTarget2D renderTarget2D = new RenderTarget2D (SCREEN_MANAGER.Device, 17, 30 + length);
			SCREEN_MANAGER.Device.SetRenderTarget (renderTarget2D);
			SCREEN_MANAGER.Device.Clear (Color.Transparent);
			spriteBatch.Begin ();
			spriteBatch.Draw (SCREEN_MANAGER.MenuArt [4], topEnd, topEndSource, Color.White);
			spriteBatch.Draw (SCREEN_MANAGER.MenuArt [4], botEnd, botEndSource, Color.White);
			spriteBatch.End ();
			SCREEN_MANAGER.Device.SetRenderTarget (null);
			// 17 columns times (30 + length) rows, exactly the render target's pixel count, so
			// GetData fills the whole array.
			Color[] pixels = new Color[510 + (17 * length)];
			renderTarget2D.GetData (pixels);
			bool evenRow = false;
			for (int i = 0; i < length; i++) {
				if (evenRow) {
					evenRow = false;
				} else {
					evenRow = true;
				}
			}
			Color stripeColor = new Color (133, 176, 180, 80);
			evenRow = true;
			bool stripeRow = false;
			// evenRow flips every row, and stripeRow flips on each even row. Rows j = 0, 4, 8 …
			// are painted, and j = -2, 2, 6 … are skipped.
			for (int j = -2; j < length + 2; j++) {
				if (evenRow) {
					if (stripeRow) {
						// Index is column + 17 * row; the +15 shifts past the top cap's 15 rows.
						int pixel = 3 + 17 * (j + 15);
						pixels [pixel] = stripeColor;
						pixel = 4 + 17 * (j + 15);
						pixels [pixel] = stripeColor;
						pixel = 12 + 17 * (j + 15);
						pixels [pixel] = stripeColor;
						pixel = 13 + 17 * (j + 15);
						pixels [pixel] = stripeColor;
						pixel = 5 + 17 * (j + 15);
						pixels [pixel] = stripeColor;
						pixel = 6 + 17 * (j + 15);
						pixels [pixel] = stripeColor;
						pixel = 10 + 17 * (j + 15);
						pixels [pixel] = stripeColor;
						pixel = 11 + 17 * (j + 15);
						pixels [pixel] = stripeColor;
						stripeRow = false;
					} else {
						stripeRow = true;
					}
					evenRow = false;
				} else {
					evenRow = true;
				}
			}
			barTexture = new Texture2D (SCREEN_MANAGER.Device, 17, 30 + length);
			barTexture.SetData<Color> (pixels);
		}

		public void setY (int yval)
		{
			// Only moves the box while a drag is active; otherwise the pointer Y is ignored.
			if (dragging) {
				absBoxY = yval;
				box.Y = absBoxY - box.Width / 2;
				if (box.Y < screenMin) {
					box.Y = screenMin;
				}
				if (box.Y > screenMax) {
					box.Y = screenMax;
				}
				// E.g. y = 0 gives screenMin 9; box.Y 59 with ratio 1/97 gives minVal + 50/97.
				current = minVal + (box.Y - screenMin) * ratio;
				if (reversed) {
					// Mirrors the value so the top end maps to maxVal when minVal is 0.
					current = maxVal - current;
				}
			}
		}

		public void setValue (float value)
		{
			if (reversed) {
				// The clamp bounds are ordered so a range with minVal above maxVal still clamps
				// correctly.
				if (minVal > maxVal) {
					current = MathHelper.Clamp (value, maxVal, minVal);
				} else {
					current = MathHelper.Clamp (value, minVal, maxVal);
				}
				// Exact endpoints snap the box to the ends rather than going through the ratio.
				if (current == maxVal) {
					box.Y = screenMin;
					return;
				}
				if (current == minVal) {
					box.Y = screenMax;
					return;
				}
				// In reversed mode the offset is measured upward from screenMax.
				box.Y = screenMax - (int)((current - minVal) / ratio);
				return;
			}
			if (minVal > maxVal) {
				current = MathHelper.Clamp (value, maxVal, minVal);
			} else {
				current = MathHelper.Clamp (value, minVal, maxVal);
			}
			if (current == maxVal) {
				box.Y = screenMax;
				return;
			}
			if (current == minVal) {
				box.Y = screenMin;
				return;
			}
			box.Y = screenMin + (int)((current - minVal) / ratio);
		}

		public void Draw (SpriteBatch batch)
		{
			if (visible) {
				// The bar is drawn at its stored position, and the box at its own absolute
				// rectangle, on top of it.
				batch.Draw (barTexture, position, Color.White);
				batch.Draw (SCREEN_MANAGER.MenuArt [4], box, boxSource, Color.White);
			}
		}
	}
}
