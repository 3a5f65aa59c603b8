/*
 * Menu button that draws a scalable text box, a glow overlay and two side pieces that slide toward
 * the box while the pointer is over it. Each frame the owner calls hover with the pointer
 * rectangle and then update with elapsed seconds. update moves a 0 to 0.3 second state, turns it
 * into glow alpha and slide offset, and clears the hover flag. The width, text and position
 * setters keep the box, glow box, hit region, slide gap and centred text in step.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// buttons that expand when the mouse hovers over them.
    /// </summary>
    public class AnimatedButton : Clickable
    {

        private string _text;
        private Vector2 _position, slideOffset, slideGap, slideWide, slidePosition, textPos;

        private float state;
        private const float duration = 0.3f;
        private const float slideAmount = 6;

        private ScaleBox box;
        private ScaleBox glowBox;
        /// <summary>
        /// fix is set once width is assigned directly; after that, text changes keep that width
        /// instead of measuring the text again.
        /// </summary>
        private bool fix, hovering;
        private Color glowColor, color;

        private Texture2D left, right;

        public AnimatedButton(string whatSay, Vector2 where, byte whatDo = 0, bool red = false)
        {
            _text = whatSay;
            _position = where;
            action = whatDo;
            // The red variant takes a different set of box, glow and side-piece art and a pinker
            // text color.
            if (red)
            {
                box = new ScaleBox(SCREEN_MANAGER.MenuArt[31], SCREEN_MANAGER.MenuArt[32], SCREEN_MANAGER.MenuArt[33]);
                glowBox = new ScaleBox(SCREEN_MANAGER.MenuArt[37], SCREEN_MANAGER.MenuArt[38], SCREEN_MANAGER.MenuArt[39]);
                left = SCREEN_MANAGER.MenuArt[42];
                right = SCREEN_MANAGER.MenuArt[43];
                color = new Color(255, 219, 219, 255);
            }
            else
            {
                box = new ScaleBox(SCREEN_MANAGER.MenuArt[28], SCREEN_MANAGER.MenuArt[29], SCREEN_MANAGER.MenuArt[30]);
                glowBox = new ScaleBox(SCREEN_MANAGER.MenuArt[34], SCREEN_MANAGER.MenuArt[35], SCREEN_MANAGER.MenuArt[36]);
                left = SCREEN_MANAGER.MenuArt[40];
                right = SCREEN_MANAGER.MenuArt[41];
                color = new Color(230, 245, 255, 255);
            }
            // If measuring the text throws, both boxes keep the width they already had and
            // construction goes on.
            try
            {
                box.width = (int)SCREEN_MANAGER.FFMed.MeasureString(_text).X;
                glowBox.width = (int)SCREEN_MANAGER.FFMed.MeasureString(_text).X;
            }
            catch
            {
            }

            box.position = _position;
            glowBox.position = _position;
            region = box.region;
            glowColor = new Color(255, 255, 255, 0);
            // Distance from the slide position to the right side piece: the text width plus the
            // widths of the box's first and third pieces, less 2. For example, text 100 wide with
            // 8-pixel pieces gives 114.
            slideGap = new Vector2(box.width + SCREEN_MANAGER.MenuArt[28].Width + SCREEN_MANAGER.MenuArt[30].Width - 2, 0);
            slideOffset = new Vector2(0, 0);
            slideWide = new Vector2(SCREEN_MANAGER.MenuArt[31].Width, 0);
            slidePosition = _position;
            // Both side pieces are placed relative to a point 6 pixels left of the button, and
            // setValues adds the sliding part on top of that.
            slidePosition.X -= slideAmount;
            
            setTextPosition();
        }

        private void setTextPosition()
        {
            try
            {
                Vector2 dims = SCREEN_MANAGER.FFMed.MeasureString(_text);
                // Centres the text in the hit region using integer halves: a region 120 wide with
                // text 80 wide gives an offset of 60 - 40 = 20. If measuring fails, the text sits
                // at the button's left edge.
                int LW = region.Width / 2;
                LW -= (int)dims.X / 2;
                textPos = new Vector2(_position.X + LW, _position.Y);
            }
            catch
            {
                textPos = new Vector2(_position.X, _position.Y);
            }
        }

        public override bool hover(Rectangle test)
        {
            hovering = base.hover(test);
            // When glow is set, the hit result is inverted, so the hover animation runs while the
            // pointer is away.
            if (glow)
            {
                hovering = !(hovering);
            }
            return hovering;
        }

        public override void update(float elapsed)
        {
            if (hovering)
            {
                if (state < duration)
                {
                    state += elapsed;
                    if (state > duration)
                    {
                        state = duration;
                    }
                }
            }
            else
            {
                if (state > 0)
                {
                    state -= elapsed;
                    if (state < 0)
                    {
                        state = 0;
                    }
                }
            }
            setValues();
            // The flag is cleared after every update, so the button stays hovered only if hover is
            // called again before the next update.
            hovering = false;

        }

        private void setValues()
        {
            float percent = (state / duration);
            // Glow appears only in the second half of the animation: percent 0.5 gives 255 - 256 =
            // -1, which is clamped to 0, and percent 1 gives 511 - 256 = 255.
            int glowAlpha = (int)(percent * 511.0f);
            glowAlpha -= 256;
            if (glowAlpha > 0)
            {
                glowColor.A = (byte)glowAlpha;
            }
            else
            {
                glowColor.A = 0;
            }
            // The slide finishes in the first half: the offset goes from 6 at percent 0 to 0 at
            // percent 0.5 and stays there, moving each side piece 6 pixels toward the box.
            float tryOffSet = (slideAmount * 2 * percent);
            if (tryOffSet > slideAmount)
            {
                tryOffSet = slideAmount;
            }
            slideOffset.X = slideAmount - tryOffSet;
        }

        public int width
        {
            get
            {
                return box.width;
            }
            set
            {
                box.width = value;
                glowBox.width = value;
                region = box.region;
                // Marks the width as fixed, so later text changes only recentre the text.
                fix = true;
                slideGap = new Vector2(box.width + SCREEN_MANAGER.MenuArt[28].Width + SCREEN_MANAGER.MenuArt[30].Width - 2, 0);
                setTextPosition();
            }
        }
        public string text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                if (!(fix))
                {
                    try
                    {
                        box.width = (int)SCREEN_MANAGER.FFMed.MeasureString(_text).X;
                    }
                    catch
                    {
                    }

                    slideGap = new Vector2(box.width + SCREEN_MANAGER.MenuArt[28].Width + SCREEN_MANAGER.MenuArt[30].Width - 2, 0);
                    glowBox.width = box.width;
                    region = box.region;
                }
                setTextPosition();
            }
        }

        public Vector2 position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
                _position.X = (int)_position.X;
                _position.Y = (int)_position.Y;
                box.position = _position;
                glowBox.position = _position;
                region = box.region;
                setTextPosition();
                slidePosition = _position;
                slidePosition.X -= slideAmount;
            }
        }


        public override void Draw(SpriteBatch batch)
        {

            if (visible)
            {
                // Side pieces are drawn first and the glow box after the plain box, so the glow
                // and the text lie on top.
                batch.Draw(left, slidePosition - slideOffset, Color.White);
                batch.Draw(right, slidePosition + slideGap + slideOffset, Color.White);
                box.draw(batch, Color.White);
                glowBox.draw(batch, glowColor);
                batch.DrawString(SCREEN_MANAGER.FFMed, _text, textPos, color);
            }
        }
    }
}
