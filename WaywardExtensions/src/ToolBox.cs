using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace WaywardExtensions
{
/// <summary>
/// A toolbox of general helper functions.
/// </summary>
	public static class ToolBox
	{
		/// <summary>
		/// A quarter-turn about Z. VectorToAngle applies it before Atan2 so that the angle's zero
		/// points along a different axis than Atan2's default.
		/// </summary>
		private static Matrix m = Matrix.CreateRotationZ((float)Math.PI / 2);

		/// <summary>
		/// These are scratch buffers shared by XYZtoRGB and RGBtoXYZ. Every call overwrites both
		/// arrays, so their contents only mean something until the next conversion.
		/// </summary>
		public static double[] rgb = new double[3];
		public static double[] xyz = new double[3];
		
		#region lerps
		public static int test;
		/// <summary>
		/// This is one shared static buffer. Rectangle is a struct, so callers receive a copy, but
		/// the lerp methods write all four fields here on every call.
		/// </summary>
		public static Rectangle output;
		public static Rectangle lerpRectangle(Rectangle rectangleA, Rectangle rectangleB, float phase)
		{
			
			output.X = (int)MathHelper.Lerp(rectangleA.X, rectangleB.X, phase);
			output.Y = (int)MathHelper.Lerp(rectangleA.Y, rectangleB.Y, phase);
			output.Width = (int)MathHelper.Lerp(rectangleA.Width, rectangleB.Width, phase);
			output.Height = (int)MathHelper.Lerp(rectangleA.Height, rectangleB.Height, phase);
			return output;
		}
		
		public static double Frac(double value)
		{
			return value - Math.Truncate(value);
		}
		
		public static Rectangle lerpRectangleEsInEsOut(Rectangle rectangleA, Rectangle rectangleB, float phase)
		{
			// could probably do one vector but this is more verbose and readable
			output.X = (int)easeInEaseOut(rectangleA.X, rectangleB.X, phase);
			output.Y = (int)easeInEaseOut(rectangleA.Y, rectangleB.Y, phase);
			output.Width = (int)easeInEaseOut(rectangleA.Width, rectangleB.Width, phase);
			output.Height = (int)easeInEaseOut(rectangleA.Height, rectangleB.Height, phase);
			return output;
		}
		#endregion
		
		#region rect and circle stuff

		/// <summary>
		/// Takes a rectangle in world space, returns the equivalent as a rectangle in screen space.
		/// </summary>
		public static Rectangle TransformRectangle(Rectangle rectangle, Matrix viewProjection, Viewport viewport)
		{
			Vector4 tl = new Vector4(
				rectangle.X,
				rectangle.Y,
				0,
				1);
			Vector4 tr = new Vector4(
				rectangle.X + rectangle.Width,
				rectangle.Y,
				0,
				1);
			Vector4 bl = new Vector4(
				rectangle.X,
				rectangle.Y + rectangle.Height,
				0,
				1);
			Vector4 br = new Vector4(
				rectangle.X + rectangle.Width,
				rectangle.Y + rectangle.Height,
				0,
				1);

			tl = Vector4.Transform(tl, viewProjection);
			// Perspective divide, then a remap of NDC from -1..1 to 0..1. For example, NDC x = -1
			// becomes 0 and x = 1 becomes 1, which is then scaled by the viewport size. Y gets the
			// same remap with no flip.
			tl = tl / tl.W;
			tl = tl + Vector4.One;
			tl = tl / 2;

			Vector4 tr_t = Vector4.Transform(tr, viewProjection);
			tr_t = tr_t / tr_t.W;
			tr_t = tr_t + Vector4.One;
			tr_t = tr_t / 2;

			bl = Vector4.Transform(bl, viewProjection);
			bl = bl / bl.W;
			bl = bl + Vector4.One;
			bl = bl / 2;

			br = Vector4.Transform(br, viewProjection);
			br = br / br.W;
			br = br + Vector4.One;
			br = br / 2;

			// Only the top-left and bottom-right corners set the result; tr_t and bl are computed
			// but never read.
			return new Rectangle(
				(int)(tl.X * viewport.Width),
				(int)(tl.Y * viewport.Height),
				(int)((br.X - tl.X) * viewport.Width),
				(int)((br.Y - tl.Y) * viewport.Height));
		}

		/// <summary>
		/// Takes two rectangles and returns rectangles of at most the size of the original boundaries param.
		/// </summary>
		public static void ClipRectangle(Rectangle boundries, Rectangle target, Rectangle source, ref Rectangle newTarget, ref Rectangle newSource)
		{
			// The target sticks out past the left boundary, so target.X - boundries.X is negative.
			// Subtracting it moves the source start right, and adding it shrinks both widths.
			// Example: target.X = -10, boundary X = 0, so source X grows by 10 and both widths
			// shrink by 10.
			if (target.X < boundries.X)
			{
				// newTarget.X is set absolutely, but the other fields are adjusted relative to
				// their current values. The caller must pass newTarget and newSource pre-filled
				// with target and source.
				newTarget.X = boundries.X;
				newSource.X -= (target.X - boundries.X);
				newTarget.Width += (target.X - boundries.X);
				newSource.Width += (target.X - boundries.X);
			}
			if (target.Right > boundries.Right)
			{
				// The target width is floored at 0 here, but the source width is not.
				newTarget.Width = (Math.Max(0, newTarget.Width - (target.Right - boundries.Right)));
				newSource.Width -= (target.Right - boundries.Right);
			}
		}

		/// <summary>
		/// Finds the circle that touches all three points.
		/// https://www.codeproject.com/Articles/1077998/3-Point-Circle-in-csharp
		/// </summary>
		public static void FindCircle(Vector2 a, Vector2 b, Vector2 c, out Vector2 center, out float radius)
		{
			// Get the perpendicular bisector of (x1, y1) and (x2, y2).
			float mid_ax = (b.X + a.X) / 2;
			float mid_ay = (b.Y + a.Y) / 2;
			float dx1 = b.X - a.X;
			// The negated dy, placed in the X slot, gives a direction perpendicular to a->b. The
			// line from center1 to center2 is therefore the perpendicular bisector.
			float dy1 = -(b.Y - a.Y);
			Vector2 center1 = new Vector2(mid_ax, mid_ay);
			Vector2 center2 = new Vector2(mid_ax + dy1, mid_ay + dx1);

			// Get the perpendicular bisector of (x2, y2) and (x3, y3).
			float mid_bx = (c.X + b.X) / 2;
			float mid_by = (c.Y + b.Y) / 2;
			float dx2 = c.X - b.X;
			float dy2 = -(c.Y - b.Y);
			Vector2 center3 = new Vector2(mid_bx, mid_by);
			Vector2 center4 = new Vector2(mid_bx + dy2, mid_by + dx2);

			// See where the lines intersect.
			bool lines_intersect;
			bool segments_intersect;
			Vector2 intersection, close1, close2;
			FindIntersection(center1, center2, center3, center4,
				out lines_intersect, out segments_intersect,
				out intersection, out close1, out close2);
			// Collinear points give parallel bisectors. The result is then a zero center with
			// radius 0, not a failure.
			if (!lines_intersect)
			{
				center = new Vector2(0, 0);
				radius = 0;
				return;
			}

			// The intersection is the center.
			center = intersection;

			// The distance from the point to the center is the radius.
			float dx = center.X - a.X;
			float dy = center.Y - a.Y;
			radius = (float)Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// Find the point of intersection between
		/// the lines p1 --> p2 and p3 --> p4.
		/// </summary>
		/// <param name="lines_intersect">True if the lines intersect.</param>
		/// <param name="segments_intersect">True if the line segments intersect.</param>
		/// <param name="close_p1">The point on line p1 --> p2 closest to the other lines.</param>
		/// <param name="close_p2">The point on line p3 --> p4 closest to the other lines.</param>
		private static void FindIntersection(
			Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4,
			out bool lines_intersect, out bool segments_intersect,
			out Vector2 intersection,
			out Vector2 close_p1, out Vector2 close_p2)
		{
			// Get the segments' parameters.
			float dx12 = p2.X - p1.X;
			float dy12 = p2.Y - p1.Y;
			float dx34 = p4.X - p3.X;
			float dy34 = p4.Y - p3.Y;

			// Solve for t1 and t2
			float denominator = (dy12 * dx34 - dx12 * dy34);

			float t1 =
				((p1.X - p3.X) * dy34 + (p3.Y - p1.Y) * dx34)
					/ denominator;
			// A zero denominator (parallel lines) makes the division produce infinity rather than
			// throw. This check relies on that.
			if (float.IsInfinity(t1))
			{
				// The lines are parallel (or close enough to it).
				lines_intersect = false;
				segments_intersect = false;
				intersection = new Vector2(float.NaN, float.NaN);
				close_p1 = new Vector2(float.NaN, float.NaN);
				close_p2 = new Vector2(float.NaN, float.NaN);
				return;
			}
			lines_intersect = true;

			// The sign of the denominator is flipped because t2 solves the same system from the
			// second line's point of view.
			float t2 =
				((p3.X - p1.X) * dy12 + (p1.Y - p3.Y) * dx12)
					/ -denominator;

			// Find the point of intersection.
			intersection = new Vector2(p1.X + dx12 * t1, p1.Y + dy12 * t1);

			// The segments intersect if t1 and t2 are between 0 and 1.
			segments_intersect =
				((t1 >= 0) && (t1 <= 1) &&
				 (t2 >= 0) && (t2 <= 1));

			// Find the closest points on the segments.
			if (t1 < 0)
			{
				t1 = 0;
			}
			else if (t1 > 1)
			{
				t1 = 1;
			}

			if (t2 < 0)
			{
				t2 = 0;
			}
			else if (t2 > 1)
			{
				t2 = 1;
			}

			close_p1 = new Vector2(p1.X + dx12 * t1, p1.Y + dy12 * t1);
			close_p2 = new Vector2(p3.X + dx34 * t2, p3.Y + dy34 * t2);
		}
		#endregion

		#region colors and such
		/// <summary>
		/// Straight XYZ to RGB conversion. These two work in tandem.
		/// https://www.opticsplanet.com/how-to-convert-between-xyy-and-rgb-color-model.html
		/// </summary>
		public static Vector3 XYZtoRGB(Vector3 color)
		{
			// normalize
			xyz[0] = color.X / 100d;
			xyz[1] = color.Y / 100d;
			xyz[2] = color.Z / 100d;
			rgb[0] = xyz[0] * 3.2404789924621582f + xyz[1] * -1.5371500253677368f + xyz[2] * -0.49853500723838806f;
			rgb[1] = xyz[0] * -0.9692559838294983f + xyz[1] * 1.875991940498352f + xyz[2] * 0.041556000709533691f;
			rgb[2] = xyz[0] * 0.055647998303174973f + xyz[1] * -0.20404300093650818f + xyz[2] * 1.0573110580444336f;
			// gamma correct
			rgb[0] = Math.Pow(Math.Max(rgb[0], 0), 1.0 / 2.19921875);
			rgb[1] = Math.Pow(Math.Max(rgb[1], 0), 1.0 / 2.19921875);
			rgb[2] = Math.Pow(Math.Max(rgb[2], 0), 1.0 / 2.19921875);
			return new Vector3((float)rgb[0], (float)rgb[1], (float)rgb[2]);
		}
		/// <summary>
		/// Straight RGB to XYZ conversion. These two work in tandem.
		/// https://www.opticsplanet.com/how-to-convert-between-xyy-and-rgb-color-model.html
		/// </summary>
		public static Vector3 RGBtoXYZ(Vector3 color)
		{
			// undo gamma
			rgb[0] = Math.Pow(color.X, 2.19921875f) * 100;
			rgb[1] = Math.Pow(color.Y, 2.19921875f) * 100;
			rgb[2] = Math.Pow(color.Z, 2.19921875f) * 100;
			// transform
			xyz[0] = rgb[0] * 0.4124530 + rgb[1] * 0.35758 + rgb[2] * 0.180423;
			xyz[1] = rgb[0] * 0.2126710 + rgb[1] * 0.715160 + rgb[2] * 0.072169;
			xyz[2] = rgb[0] * 0.0193340 + rgb[1] * 0.119193 + rgb[2] * 0.950227;
			return new Vector3((float)xyz[0], (float)xyz[1], (float)xyz[2]);
		}
		#endregion
		
		#region interpolation stuff
		public static float easeInEaseOut(float origin, float target, float phase)
		{
			float t2 = phase * phase;

			// This computes t²/(2t²-2t+1). 0 maps to 0, 1 maps to 1, and 0.5 maps to 0.25/0.5 =
			// 0.5. The curve is flat at both ends and symmetric about the middle.
			phase = t2 / (2.0f * (t2 - phase) + 1.0f);
			return MathHelper.Lerp(origin, target, phase);
		}

		public static float spikeInFadeOut(float origin, float target, float phase)
		{
			// 256/27 scales the peak to exactly 1. The peak is at phase 0.25, where 0.25·0.75³ =
			// 27/256. The value is 0 at phase 0 and at phase 1.
			phase = phase * (1 - phase) * (1 - phase) *(1-phase) * (256f / 27f);
			return MathHelper.Lerp(origin, target, phase);
		}

		public static Vector3[] GenerateField(int size, float xD, float yD, float zD, Vector3 origin, Random random)
		{
			Vector3[] field = new Vector3[size];

			for (var i = 0; i < size; i++)
			{
				field[i] = getRandomInBlock(origin, new Vector3(xD, yD, zD), random);
			}

			return field;
		}

		public static Vector3 getRandomInBlock(Vector3 origin, Vector3 field, Random random)
		{
			Vector3 newV;
			newV.X = (float)getRandomNumber(origin.X, origin.X + field.X,random);
			newV.Y = (float)getRandomNumber(origin.Y, origin.Y + field.Y,random);
			// Unlike X and Y, the Z range runs from origin.Z downward to origin.Z - field.Z.
			newV.Z = (float)getRandomNumber(origin.Z, origin.Z-field.Z,random);
			
			return newV;
		}

		private static double getRandomNumber(double minimum, double maximum,Random random)
		{
			
			// NextDouble is in [0, 1), so the maximum itself is never returned.
			return random.NextDouble() * (maximum - minimum) + minimum;
		}

		public static float sinHill(float origin, float target, float phase)
		{
			// The phase is scaled by 10/π before the sine. The result swings across -1..1, so the
			// output can go past target or below origin.
			phase = (float)Math.Sin(phase / Math.PI * 10);
			return MathHelper.Lerp(origin, target, phase);
		}

		public static Vector2 easeInEaseOut(Vector2 origin, Vector2 target, float phase)
		{
			float t2 = phase * phase;

			phase = t2 / (2.0f * (t2 - phase) + 1.0f);
			return Vector2.Lerp(origin, target, phase);
		}

		public static Vector3 easeInEaseOut(Vector3 origin, Vector3 target, float phase)
		{
			float t2 = phase * phase;

			phase = t2 / (2.0f * (t2 - phase) + 1.0f);
			return Vector3.Lerp(origin, target, phase);
		}
		#endregion

		#region math stuff

		public static float spikeFunction(this float phase)
		{
			
			// This is phase² · 100^(-2.8·phase) · 310. It starts at 0 and peaks at about 1.0 near
			// phase 0.155, then decays toward 0.
			return (float)(phase * phase * (Math.Pow(100, -phase*2.8)) * 310);
		}

		#endregion

		#region Colour conversion functions
		/// <summary>
		/// https://stackoverflow.com/questions/359612/how-to-change-rgb-color-int-to-yiq
		/// Converts hue, saturation and luminosity (each 0 to 1) to a colour.
		/// </summary>
		public static Color HSLtoRGB(double hue, double saturation, double luminosity)
		{
			double r = 0;
			double g = 0;
			double b = 0;
			// Zero luminosity leaves r, g and b at 0 (black) whatever the hue and saturation.
			if (luminosity != 0)
			{
				if (saturation == 0)
				{
					b=g=r = luminosity;
				}
				else
				{
					double temp2 = GetTemp2(hue, saturation, luminosity);
					double temp1 = 2.0 * luminosity - temp2;

					// Each channel reads the hue shifted by a third of a turn. MoveIntoRange wraps
					// by one step only, so this holds for hue in 0..1.
					r = GetColorComponent(temp1, temp2, hue + 1.0 / 3.0);
					g = GetColorComponent(temp1, temp2, hue);
					b = GetColorComponent(temp1, temp2, hue - 1.0 / 3.0);
				}
			}
			return new Color((float)r, (float)g, (float)b, 1f);
		}

		private static double GetTemp2(double hue, double saturation, double luminosity)
		{
			double temp2;
			if (luminosity < 0.5)
			{
				temp2 = luminosity * (1.0 + saturation);
			}
			else
			{
				temp2 = luminosity + saturation - (luminosity * saturation);
			}
			return temp2;
		}

		public static Vector3 HSVHelper(float H)
		{
			// This builds a fully saturated colour from hue alone. Example: H = 0 gives r = 2 → 1,
			// g = 0, b = -2 → 0, which is pure red.
			var r = Math.Abs(H * 6 - 3) - 1;
			var g = 2 - Math.Abs(H * 6 - 2);
			var b = 2 - Math.Abs(H * 6 - 4);
			return new Vector3()
			{
				X=MathHelper.Clamp(r, 0f,1f),
				Y=MathHelper.Clamp(g, 0f,1f),
				Z=MathHelper.Clamp(b, 0f,1f)
			};
		}
		public static Vector3 HSVtoRGB(Vector3 HSV)
		{
			// The hue colour is lerped from white by saturation, then scaled by value. Saturation
			// 0 gives grey at level value.
			return ((HSVHelper(HSV.X) - Vector3.One) * HSV.Y + Vector3.One) * HSV.Z; // Do some lerp thing
		}

		public static Vector3 HSVtoRGB(float hue, float saturation, float value)
		{
			return ((HSVHelper(hue) - Vector3.One) *saturation + Vector3.One) * value; // Do some lerp thing
		}

		public static Vector3 RGBtoHSV(Color color)
		{
			var maxVal = Math.Max(color.R, Math.Max(color.G, color.B));
			var minVal = Math.Min(color.R, Math.Min(color.G, color.B));
			// Colour channels are bytes, so a zero range means all three are equal. Grey returns
			// zero hue and saturation, with value taken from the channel level.
			if (maxVal - minVal == 0) // It's grey
				return new Vector3(0f, 0f, maxVal / 255f);
			var H = 0f;
			// Don't divide by zero
			if (maxVal == color.R)
				H = 43 * (color.G - color.B) / (maxVal - minVal);
			else if (maxVal == color.G)
				H = 85 + 43 * (color.B - color.R) / (maxVal - minVal);
			else
				H = 171 + 43 * (color.R - color.G) / (maxVal - minVal);
			if (H < 0)
				H += 255;
			// Saturation is 1 - min/max, and value is the largest channel scaled to 0..1.
			return new Vector3(H / 255f, (float)(maxVal == 0 ? 0 : (1 - (1 * (minVal / (double)maxVal)))), maxVal/255f);
		}


		/// <summary>
		/// Used for the HSL to RGB conversion.
		/// This helps to determine what colour equation this
		/// component needs to be calculated in
		/// </summary>
		private static double GetColorComponent(double temp1, double temp2, double temp3)
		{
			temp3 = MoveIntoRange(temp3);

			if (temp3 < 1.0 / 6.0) return (temp1 + (temp2 - temp1) * 6.0 * temp3);
			if (temp3 < 0.5) return temp2;
			if (temp3 < 2.0 / 3.0) return temp1 + ((temp2 - temp1) * ((2.0 / 3.0) - temp3) * 6.0);
			return temp1;

		}

		/// <summary>
		/// Used for the HSL to RGB conversion
		/// when a value may be below 0 or above
		/// 1, this will adjust it to be in
		/// the correct range.
		/// </summary>
		private static double MoveIntoRange(double temp3)
		{
			if (temp3 < 0)
				temp3 += 1.0;
			else if (temp3 > 1)
				temp3 -= 1.0;

			return temp3;
		}
		#endregion

		#region alpha nonsense

		public static void AnimateAlpha(ref Color color,byte min, byte max, bool direction, float elapsed, float delta = 400)
		{
			if (direction)
			{
				// The change is elapsed·delta per call. It is clamped to min..max before the byte
				// cast, so it cannot wrap.
				color.A = (byte)MathHelper.Clamp(color.A + (elapsed * delta), min, max);
			}
			else
			{
				color.A = (byte)MathHelper.Clamp(color.A - (elapsed * delta), min, max);
			}
		}
		#endregion

		#region UI helpers
		public static Rectangle insetRectangle(this Rectangle input, int offset)
		{
			// An offset above half the width or height yields a negative size.
			return new Rectangle(input.X + offset, input.Y + offset, input.Width - (offset * 2), input.Height - (offset * 2));

		}
		public static string WrapText(SpriteFont spriteFont, string text, float maxLineWidth)
		{
			// The text is split on spaces only, so a newline is honoured only when it stands alone
			// between spaces.
			string[] words = text.Split(' ');

			StringBuilder sb = new StringBuilder();

			float lineWidth = 0f;

			float spaceWidth = spriteFont.MeasureString(" ").X;

			bool wasNewLine = false;
			foreach (string word in words)
			{
				Vector2 size = spriteFont.MeasureString(word);

				if (word == "\n" || word=="\n\r") // is it our newline
				{
					// A standalone newline token emits a blank line, that is, a paragraph gap.
					sb.Append("\n\n"); //append a line
					lineWidth = 0f; // reset the line-width
					wasNewLine = true; // set wasNewLine, so we know to not add a space at the beginning
					continue; // jump out
				}
					// if the line width + our next word is smaller than our max line width
				else if (lineWidth + size.X < maxLineWidth)
				{
					if (wasNewLine) //if wasNewLine is true, we don't want to append a space before the word, so we just append the word with its trailing space and reset the wasNewLine param.
					{
						sb.Append(word + " ");
						lineWidth += size.X + spaceWidth;
						wasNewLine = false;
					}
					else // else we append the word, and add the space after that for new words. Then we add the word-length and space-length to the width of the line.
					{
						sb.Append(word + " ");
						lineWidth += size.X + spaceWidth;
					}
				}
				else // it's bigger than the max line width, so we start a new line.
				{
					sb.Append("\n" + word + " ");
					lineWidth = size.X + spaceWidth;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Takes a string and breaks it into lines that are under the maxLineWidth.
		/// </summary>
		public static DynamicText WrapDynamicText(SpriteFont spriteFont, string text, float maxLineWidth, float borders, float lineDuration)
		{
			string[] words = text.Split(' ');

			float lineWidth = 0f;

			float spaceWidth = spriteFont.MeasureString(" ").X;

			float lineHeight = spriteFont.LineSpacing;

			DynamicText textAndTimer = new DynamicText();
			textAndTimer.textLines = new List<string>();
			textAndTimer.timers = new List<float>();
			textAndTimer.offsets = new List<Vector2>();

			// The border is taken off both sides, and each line is then offset right by one
			// border.
			maxLineWidth -= 2 * borders;

			textAndTimer.textLines.Add("");
			textAndTimer.timers.Add(0f);
			textAndTimer.offsets.Add(new Vector2(borders, 0f));

			int timerOffset = 0;

			foreach (string word in words)
			{
				Vector2 size = spriteFont.MeasureString(word);
				if (word == "\n" || word == "\n\r") // is it our newline
				{
					// Start a new line for drawing
					textAndTimer.textLines.Add("");
					// increase the timer offset by one
					timerOffset += 1;
					// add the new line's timer
					textAndTimer.timers.Add(-(textAndTimer.textLines.Count - 1 - (timerOffset * 0.5f)) * lineDuration);
					// add the new line's offset
					textAndTimer.offsets.Add(new Vector2(borders, (textAndTimer.textLines.Count - 1) * lineHeight));
					// reset the line width
					lineWidth = 0f;
					continue; // jump out
				}
				// if the line width + our next word is smaller than our max line width
				else if (lineWidth + size.X < maxLineWidth)
				{
						textAndTimer.textLines[textAndTimer.textLines.Count - 1] += (word + " ");
						lineWidth += (size.X + spaceWidth);
				}
				else // it's bigger than the max line width, so we start a new line.
				{
					textAndTimer.textLines.Add("");
					// Wrapped lines use the same timer rule, so each explicit newline earlier in
					// the text pulls later lines half a lineDuration sooner.
					textAndTimer.timers.Add(-(textAndTimer.textLines.Count - 1 - (timerOffset * 0.5f)) * lineDuration);
					textAndTimer.offsets.Add(new Vector2(borders, (textAndTimer.textLines.Count - 1) * lineHeight));
					textAndTimer.textLines[textAndTimer.textLines.Count - 1] += (word  + " ");
					lineWidth = size.X + spaceWidth;
				}
			}
			return textAndTimer;
		}

		/// <summary>
		/// Dynamic text wrapping with a set delay before the first line.
		/// </summary>
		public static DynamicText WrapDynamicText(SpriteFont spriteFont, string text, float maxLineWidth, float borders, float lineDuration, float firstDelay)
		{
			string[] words = text.Split(' ');

			float lineWidth = 0f;

			float spaceWidth = spriteFont.MeasureString(" ").X;

			float lineHeight = spriteFont.LineSpacing;

			DynamicText textAndTimer = new DynamicText();
			textAndTimer.textLines = new List<string>();
			textAndTimer.timers = new List<float>();
			textAndTimer.offsets = new List<Vector2>();

			maxLineWidth -= 2 * borders;

			textAndTimer.textLines.Add("");
			// Only the first line uses firstDelay. Later lines get -i·lineDuration, and standalone
			// newline tokens are treated as ordinary words here.
			textAndTimer.timers.Add(firstDelay);
			textAndTimer.offsets.Add(new Vector2(borders, 0f));

			foreach (string word in words)
			{
				Vector2 size = spriteFont.MeasureString(word);
				// if the line width + our next word is smaller than our max line width
				if (lineWidth + size.X < maxLineWidth)
				{
					textAndTimer.textLines[textAndTimer.textLines.Count - 1] += (word + " ");
					lineWidth += (size.X + spaceWidth);
				}
				else // it's bigger than the max line width, so we start a new line.
				{
					textAndTimer.textLines.Add("");
					textAndTimer.timers.Add((float)-(textAndTimer.textLines.Count - 1) * lineDuration);
					textAndTimer.offsets.Add(new Vector2(borders, (textAndTimer.textLines.Count - 1) * lineHeight));
					textAndTimer.textLines[textAndTimer.textLines.Count - 1] += (word + " ");
					lineWidth = size.X + spaceWidth;
				}
			}
			return textAndTimer;
		}

		#endregion

		#region mouse stuff
		public static Vector3 GetMouseWorld(int screenHeight,MouseState newMouse, GraphicsDevice device, Matrix projection, Matrix view)
		{
			// The mouse Y is flipped, since the screen grows downward and this mapping expects Y
			// growing upward.
			var screenMousePos = new Vector2(newMouse.X, -(newMouse.Y - screenHeight));

			// Three points at Z = 0 define the XY plane. Picks are always returned on Z = 0.
			Plane plane = new Plane(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0));
			Vector3 nearsource = new Vector3(screenMousePos.X, screenMousePos.Y, 0f);
			Vector3 farsource = new Vector3(screenMousePos.X, screenMousePos.Y, 1f);

			Vector3 nearPoint = device.Viewport.Unproject(nearsource,
				 projection, view, Matrix.Identity);

			Vector3 farPoint = device.Viewport.Unproject(farsource,
				 projection, view, Matrix.Identity);

			// Create a ray from the near clip plane to the far clip plane.
			Vector3 direction = farPoint - nearPoint;
			direction.Normalize();
			Ray pickRay = new Ray(nearPoint, direction);

			// Calculate the distance.
			float? result = pickRay.Intersects(plane);
			// A ray that is parallel to the plane or pointing away from it returns Vector3.Zero.
			// This cannot be told apart from a hit at the origin.
			if (!result.HasValue)
			{
				return Vector3.Zero;
			}

			// Transform the mouse's position on the screen into a world position.
			return pickRay.Position + pickRay.Direction * result.Value;
		}

		public static Vector3 GetMouseWorld(Vector2 screenMousePos, GraphicsDevice device, Matrix projection, Matrix view)
		{
	
			// This flips Y the same way as the other overload, but uses the device viewport
			// height.
			var screenMouseHeight = (-(screenMousePos.Y - device.Viewport.Height));

			Plane plane = new Plane(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0));
			Vector3 nearsource = new Vector3(screenMousePos.X, screenMouseHeight, 0f);
			Vector3 farsource = new Vector3(screenMousePos.X, screenMouseHeight, 1f);
			Vector3 nearPoint = device.Viewport.Unproject(nearsource,
				 projection, view, Matrix.Identity);

			Vector3 farPoint = device.Viewport.Unproject(farsource,
				 projection, view, Matrix.Identity);

			// Create a ray from the near clip plane to the far clip plane.
			Vector3 direction = farPoint - nearPoint;
			direction.Normalize();
			Ray pickRay = new Ray(nearPoint, direction);

			// Calculate the distance.
			float? result = pickRay.Intersects(plane);
			if (!result.HasValue)
			{
				return Vector3.Zero;
			}

			// Transform the mouse's position on the screen into a world position.
			return pickRay.Position + pickRay.Direction * result.Value;
		}
		#endregion

		/// <summary>
		/// Project a design position into screen space.
		/// </summary>
		public static Vector3 GetDesignToScreen(GraphicsDevice device, Vector2 DesignPos,Matrix projection, Matrix view)
		{
            // Design Y is negated going in and the projected Y is flipped back below, so design
            // and screen coordinates both grow downward.
            Vector3 objectSpace = new Vector3(DesignPos.X, -DesignPos.Y, 0f);

            Vector3 screenSpace = device.Viewport.Project(objectSpace,
	             projection, view, Matrix.Identity);
	        screenSpace.Y = -(screenSpace.Y - device.Viewport.Height);

	        return screenSpace;
		}

		#region misc helpers

		/// <summary>
		/// Returns the angle of a vector, with zero pointing up.
		/// </summary>
		public static float VectorToRadians(Vector2 angleVector)
		{
			// Atan2(x, -y) puts zero at negative Y (up on screen) and increases clockwise.
			// Example: (1, 0) gives π/2.
			return (float)Math.Atan2(angleVector.X, -angleVector.Y);
		}

		public static float Gethypotenuse(this float A, float B)
		{
			return (float)Math.Sqrt(A * A + B * B);
		}

		public static Vector2 RadiansToVector(float angle)
		{
			// Angle 0 gives (1, 0) and positive angles turn toward negative Y. This convention
			// differs from VectorToRadians and AngleToVector.
			return new Vector2((float)Math.Cos(angle), -(float)Math.Sin(angle));
		}

		public static string FirstLetterToUpper(this string str)
		{
			if (str == null)
			{
				return null;
			}
			if (str.Length > 1)
			{
				return char.ToUpper(str[0]) + str.Substring(1);
			}
			return str.ToUpper();
		}

		/// <summary>
		/// Takes a position in world space and returns it relative to the given world matrix.
		/// </summary>
		public static Vector2 WorldSpaceToLocal(this Vector2 worldPos, Matrix worldMatrix)
		{
			Matrix inverse = Matrix.Invert(worldMatrix);
			return Vector2.Transform(worldPos, inverse);
		}

		public static float BoundingboxToRadius(this Rectangle boundingBox)
		{
			// This returns the full diagonal, not half of it. Example: 30×40 gives 50.
			return (float)Math.Sqrt(boundingBox.Width * boundingBox.Width + boundingBox.Height * boundingBox.Height);
		}

		/// <summary>
		/// Returns true if the circle overlaps the box.
		/// </summary>
		public static bool IntersectBoxCircle(Vector2 circlePos, float radius, Rectangle boundingBox)
		{
			// The circle centre is clamped into the box to find the nearest box point. The test is
			// a strict less-than, so exact touching is not an overlap.
			float deltaX = circlePos.X - Math.Max(boundingBox.X, Math.Min(circlePos.X, boundingBox.X + boundingBox.Width));
			float deltaY = circlePos.Y - Math.Max(boundingBox.Y, Math.Min(circlePos.Y, boundingBox.Y + boundingBox.Height));
			return deltaX * deltaX + deltaY * deltaY < radius * radius;
		}

		/// <summary>
		/// Returns how many world units are visible across the field of view at the given camera distance.
		/// </summary>
		public static float GetVisibleWorldUnits(float fov, float cameraZ)
		{
			float halfFov = fov / 2f;
			// Example: fov π/2 at cameraZ 10 gives 2·tan(π/4)·10 = 20 units.
			return (float)(2 * (Math.Tan(halfFov) * cameraZ));
		}

		public static string FormatTime(float totalSeconds)
		{
			// Example: 3725 seconds gives "01h 02m 05s ". Hours are omitted when zero, and the
			// result always ends in a space.
			string seconds = ((int)Math.Floor(totalSeconds % 60f)).ToString("00");
			string minutes = (Math.Floor(totalSeconds / 60f) % 60).ToString("00");
			float hours = (float)Math.Floor(totalSeconds / 60f / 60f);
			if (hours == 0f)
			{
				return minutes + "m " + seconds + "s ";
			}
			return hours.ToString("00") + "h " + minutes + "m " + seconds + "s ";
		}
		#endregion

		#region rotation and vectors

		/// <summary>
		/// Returns a direction for a given angle assuming certain directions for angles.
		/// </summary>
		public static Vector2 AngleToVector(float angle)
		{
			return Vector2.Normalize(new Vector2
			{
				X = (float)Math.Sin(angle),
				Y = (float)-Math.Cos(angle)
			});
		}

		/// <summary>
		/// Takes a vector and returns the angle of that vector in a clockwise order.
		/// </summary>
		public static float VectorToAngle(this Vector2 vector)
		{
			// resolved div by zero error in fringe cases
			if (vector == Vector2.Zero)
			{
				return 0;
			}
			Vector2 transformed = Vector2.Transform(vector, m);
			return (float)Math.Atan2(transformed.Y, transformed.X);
		}
		#endregion
		#region Misc math

		public static string FormatNumber(float number)
		{
			// Thresholds are tested on the unrounded value, so 999.6 prints "1000" and 999960
			// prints "1000k". ToString uses the current culture, so the decimal separator can
			// vary.
			if (number < 1000)
			{
				number = (float)Math.Round(number);
				return number.ToString();
			}
			else if (number < 1000000)
			{
				number = (float)Math.Round(number / 1000, 1);
				return number.ToString() + "k";
			}
			else if (number < 1000000000)
			{
				number = (float)Math.Round(number / 1000000, 1);
				return number.ToString() + "m";
			}
			else if (number < 1000000000000f)
			{
				number = (float)Math.Round(number / 1000000000, 1);
				return number.ToString() + "b";
			}
			else
			{
				number = (float)Math.Round(number / 1000000000000, 1);
				return number.ToString() + "t";
			}
		}

		/// <summary>
		/// Overload for integers.
		/// </summary>
		public static string FormatNumber(int number)
		{
			return FormatNumber((float)number);
		}
		#endregion

		/// <summary>
		/// Parses a hex string into a color.
		/// </summary>
		public static Color ParseColor(this string hexString)
		{
			// remove the # at the front
			if (hexString.StartsWith("#"))
			{
				hexString = hexString.Substring(1);
			}

			// The string is parsed before its length is checked. Lengths other than 6 or 8 hex
			// digits parse but then throw. Eight digits are read as AARRGGBB.
			uint rgba = uint.Parse(hexString, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture);

			Color color = Color.White;
			if (hexString.Length == 8) // If it has alpha in the string
			{
				color.A = (byte)(rgba >> 24);
				color.R = (byte)(rgba >> 16);
				color.G = (byte)(rgba >> 8);
				color.B = (byte)rgba;
			}
			else if (hexString.Length == 6) // If it doesn't have alpha in the string(so it must be in the format "RRGGBB")
			{
				color.R = (byte)(rgba >> 16);
				color.G = (byte)(rgba >> 8);
				color.B = (byte)rgba;
			}
			else
			{
				throw new InvalidOperationException();
			}
			return color;
		}
		
		public static float AngleBetween(Vector2 value1, Vector2 value2)
		{
			// Acos gives an unsigned angle in 0..π. A zero-length vector makes the division NaN.
			return (float)Math.Acos(MathHelper.Clamp(Vector2.Dot(value1, value2) / (value1.Length() * value2.Length()), -1f, 1f));
		}

		public static Vector2 RotateTowards(Vector2 direction, Vector2 targetDirection, float radStep)
		{
			// AngleBetween is unsigned, so the sign of the cross product picks which way to turn
			// about Z.
			radStep = Math.Min(ToolBox.AngleBetween(direction,targetDirection),radStep);
			if (direction.X * targetDirection.Y - direction.Y * targetDirection.X < 0)
				radStep = -radStep;
			Matrix rotationMatrix = Matrix.CreateFromAxisAngle(new Vector3(0,0,1),radStep);
			return Vector2.Transform(direction, rotationMatrix);
		}
		
		#region raycasting
		/// Returns true if intersection is made. Intersect points are returned in the two ref parameters.
		public static bool RaycastCircle(Vector2 p1, Vector2 direction, Vector2 center, float radius, ref Vector2 intersectA, ref Vector2 intersectB)
		{
			float qA, qB, qC, disc;
			var d = direction;
			// These are the coefficients of |p1 + u·d - center|² = r² as a quadratic in u. qC
			// expands to |p1 - center|² - r².
			qA = (d.X*d.X) + (d.Y*d.Y);
			qB = 2*((d.X*(p1.X-center.X)) + (d.Y * (p1.Y-center.Y)));
			qC = ((center.X * center.X) + (center.Y * center.Y));
			qC += (p1.X*p1.X) + (p1.Y*p1.Y);
			qC -= (2 * ((center.X * p1.X) + (center.Y*p1.Y)));
			qC -= (radius * radius);
			disc = (qB * qB) - (4 * qA * qC);
			// A zero-length direction or a negative discriminant means no intersection, and both
			// points are set to NaN.
			if (Math.Abs(qA)<float.Epsilon || disc < 0)
			{
				intersectA = new Vector2(float.NaN, float.NaN);
				intersectB = new Vector2(float.NaN, float.NaN);
				return false;
			}
			// These roots lie on the infinite line. u can be negative, so a point can be behind
			// p1. A tangent gives two equal points.
			var u1A = (-qB + (float)Math.Sqrt(disc)) / (2 * qA);
			var u1B = (-qB - (float)Math.Sqrt(disc)) / (2 * qA);
			intersectA = new Vector2(p1.X + u1A*direction.X, p1.Y + u1A*direction.Y);
			intersectB = new Vector2(p1.X + u1B*direction.X, p1.Y + u1B*direction.Y);
			return true;

		}

		#endregion
	}
}
