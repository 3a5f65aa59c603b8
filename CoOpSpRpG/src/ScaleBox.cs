/*
 * Draws a box that stretches horizontally from three textures: a left cap, a middle stretched to a
 * chosen width, and a right cap. The left, mid and right rectangles and the overall region are
 * kept in screen coordinates. The width setter resizes the middle and moves the right cap; the
 * position setter moves every part. Both setters compute the right cap from _position and _width,
 * so setting them in either order gives the same layout. With scaling on, screen sizes are
 * multiplied by CONFIG.uiScale while midSource stays in texture pixels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace CoOpSpRpG
{
    public class ScaleBox
    {
        Texture2D leftArt;
        Texture2D rightArt;
        Texture2D midArt;

        /// <summary>
        /// Screen-space destination rectangles for the three parts.
        /// </summary>
        Rectangle left;
        Rectangle right;
        Rectangle mid;
        /// <summary>
        /// Texture-space source for the middle, so its width follows the unscaled width value.
        /// </summary>
        Rectangle midSource;

        Vector2 _position;
        int _width;

        public Rectangle region;
        public bool scaling;

        public ScaleBox(Texture2D l, Texture2D m, Texture2D r, bool scale) {
            this.scaling = scale;
            if (scaling) {
                leftArt = l;
                rightArt = r;
                midArt = m;

                // Each part's screen size is its texture size times uiScale; a 10-pixel cap at
                // uiScale 1.5 becomes 15.
                left = new Rectangle(0, 0, (int)((float)(leftArt.Width) * CONFIG.uiScale), (int)((float)(leftArt.Height) * CONFIG.uiScale));
                mid = new Rectangle((int)((float)leftArt.Width * CONFIG.uiScale), 0, (int)((float)(midArt.Width) * CONFIG.uiScale), (int)((float)(midArt.Height) * CONFIG.uiScale));
                // The right cap's X scales the summed texture widths in one step, so rounding can
                // differ by a pixel from adding the separately scaled parts.
                right = new Rectangle((int)((float)(leftArt.Width + midArt.Width) * CONFIG.uiScale), 0, (int)((float)(rightArt.Width) * CONFIG.uiScale), (int)((float)(rightArt.Height) * CONFIG.uiScale));
                midSource = new Rectangle(0, 0, midArt.Width, midArt.Height);

                // Part widths are already scaled, so they are summed as they are.
                region = new Rectangle(0, 0, left.Width + mid.Width + right.Width, (int)((float)(leftArt.Height) * CONFIG.uiScale));

                _position = new Vector2(0, 0);
            } else {
                leftArt = l;
                rightArt = r;
                midArt = m;

                left = new Rectangle(0, 0, leftArt.Width, leftArt.Height);
                mid = new Rectangle(leftArt.Width, 0, midArt.Width, midArt.Height);
                right = new Rectangle(leftArt.Width + midArt.Width, 0, rightArt.Width, rightArt.Height);
                midSource = new Rectangle(0, 0, midArt.Width, midArt.Height);

                region = new Rectangle(0, 0, left.Width + mid.Width + right.Width, leftArt.Height);

                _position = new Vector2(0, 0);
            }
            
        
        }
        /// <summary>
        /// Unscaled layout; scaling stays false, so the setters use texture pixels directly.
        /// </summary>
        public ScaleBox(Texture2D l, Texture2D m, Texture2D r) {
            leftArt = l;
            rightArt = r;
            midArt = m;

            left = new Rectangle(0, 0, leftArt.Width, leftArt.Height);
            mid = new Rectangle(leftArt.Width, 0, midArt.Width, midArt.Height);
            right = new Rectangle(leftArt.Width + midArt.Width, 0, rightArt.Width, rightArt.Height);
            midSource = new Rectangle(0, 0, midArt.Width, midArt.Height);

            region = new Rectangle(0, 0, left.Width + mid.Width + right.Width, leftArt.Height);

            _position = new Vector2(0, 0);
        }


        /// <summary>
        /// Sets the width of the scale box.
        /// </summary>
        public int width {
            // In scaling mode the stored value is the scaled width, so reading it back returns the
            // value times uiScale.
            get {
                return _width;
            }
            set {
                if (scaling) {
                    // Example at uiScale 1.5 and value 100: _width and mid.Width become 150 while
                    // midSource.Width becomes 100.
                    _width = (int)((float)(value) * CONFIG.uiScale);
                    mid.Width = (int)((float)(value) * CONFIG.uiScale);
                    midSource.Width = value;
                    // Right cap follows the scaled left cap and the middle. Example: position X
                    // 20, a left texture 10 wide, uiScale 1.5 and width 100 give 20 + 15 + 150 =
                    // 185.
                    right.X = (int)_position.X + (int)((float)(leftArt.Width) * CONFIG.uiScale) + _width;
                    region.Width = left.Width + mid.Width + right.Width;
                } else {
                    _width = value;
                    mid.Width = value;
                    midSource.Width = value;
                    right.X = (int)_position.X + leftArt.Width + _width;
                    region.Width = left.Width + mid.Width + right.Width;
                }
            }
        }

        /// <summary>
        /// Sets the position on the scalebox. Is Vector2(X,Y) of the top left corner.
        /// </summary>
        public Vector2 position {
            get {
                return _position;
            }
            set {
                if (scaling) {
                    // The position is cut to whole pixels before being stored.
                    this._position.X = (int)value.X;
                    this._position.Y = (int)value.Y;
                    left.X = (int)value.X;
                    left.Y = (int)value.Y;
                    mid.X = (int)value.X + (int)((float)(leftArt.Width) * CONFIG.uiScale);
                    mid.Y = (int)value.Y;
                    // The right cap starts after the scaled left cap and the already scaled width,
                    // matching the width setter.
                    right.X = (int)value.X + (int)((float)(leftArt.Width) * CONFIG.uiScale) + _width;
                    right.Y = (int)value.Y;

                    // The region follows the left cap's corner; its size is left unchanged.
                    region.X = left.X;
                    region.Y = left.Y;
                } else {
                    this._position.X = (int)value.X;
                    this._position.Y = (int)value.Y;
                    left.X = (int)value.X;
                    left.Y = (int)value.Y;
                    mid.X = (int)value.X + leftArt.Width;
                    mid.Y = (int)value.Y;
                    right.X = (int)value.X + leftArt.Width + _width;
                    right.Y = (int)value.Y;

                    region.X = left.X;
                    region.Y = left.Y;
                }
            }
        }

        /// <summary>
        /// Draws the ScaleBox using the given SpriteBatch.
        /// </summary>
        public void draw(SpriteBatch batch, Color drawColor) {
            batch.Draw(leftArt, left, drawColor);
            // The middle is drawn through midSource, so its texture is stretched or cut to fill
            // mid.
            batch.Draw(midArt, mid, midSource, drawColor);
            batch.Draw(rightArt, right, drawColor);
        }
    }
}
