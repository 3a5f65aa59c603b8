/*
 * A single-line text box that builds its string one character at a time from CharacterEntered.
 * Gaining focus clears placeholder text. update() places a blinking caret after the measured text.
 * Draw() paints a three-slice frame from art sheet 2 with the text over it. The frame rectangles
 * and the hover region all come from position and len through setBoxes().
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG {
    public class TextInput : Clickable {
        public string text;
        public Vector2 blinkpos;

        private Rectangle left;
        private Rectangle mid;
        private Rectangle right;
        public bool blink;
        public bool hasPreviewText;
        private bool _hasFocus;

        private float blinkTimer;
        private float blinkDuration;

        /// <summary>
        /// Focusing a box that holds placeholder text clears the text and the flag once. Losing
        /// focus does not bring the placeholder back.
        /// </summary>
        public bool hasFocus {
            get { return _hasFocus; }
            set {
                _hasFocus = value;
                if (_hasFocus == true && hasPreviewText == true) {
                    hasPreviewText = false;
                    text = "";
                }
            }
        }

        private Vector2 _position;
        /// <summary>
        /// Hides the inherited member so that assigning it rebuilds the frame. Code that reaches
        /// this object through a Clickable reference gets the base member instead.
        /// </summary>
        public new Vector2 position {
            get { return _position; }
            set {
                _position = value;
                setBoxes();
            }
        }

        private static Rectangle textLeft = new Rectangle(0, 0, 3, 16);
        private static Rectangle textMid = new Rectangle(3, 0, 3, 16);
        private static Rectangle textRight = new Rectangle(6, 0, 3, 16);
        private static Rectangle blinkRect = new Rectangle(0, 0, 2, 18);
        private int len = 50;

        public TextInput(Vector2 where, int length) {
            blinkDuration = 0.7f;
            text = "";
            this.position = where;
            this.visible = true;
            len = length;
            // The position assignment above ran setBoxes() with the default len of 50, so the
            // boxes are rebuilt here with the real length.
            setBoxes();
        }

        private void setBoxes() {
            // Example: at x 200 with len 100, the left cap spans 192–195, the middle 195–305 and
            // the right cap 305–308. The hit region spans 190–310.
            left = new Rectangle((int)position.X - 8, (int)position.Y + 5, 3, 16);
            mid = new Rectangle((int)position.X - 5, (int)position.Y + 5, len + 10, 16);
            right = new Rectangle((int)position.X + len + 5, (int)position.Y + 5, 3, 16);

            region = new Rectangle((int)position.X - 10, (int)position.Y - 1, len + 20, 24);
        }
        public void CharacterEntered(char character) {
            // Accepts letters, digits, punctuation and whitespace other than tab. Symbols such as
            // '+' and control characters are dropped, and backspace falls through to the next
            // branch.
            if (character != '\t' && (char.IsLetterOrDigit(character) || char.IsWhiteSpace(character) || char.IsPunctuation(character)))
                text += character.ToString();
            else if (character == '\b') {//handle backspaceing
                if (text.Length > 0)
                    text = text.Substring(0, text.Length - 1);
            }
        }

        public override bool hover(Rectangle test) {
            return test.Intersects(region);
        }

        public override void update(float elapsed) {
            if (hasFocus) {
                try {
                    // Puts the caret just past the rendered text. If measuring throws, it falls
                    // back to the start of the box.
                    blinkpos.X = position.X + SCREEN_MANAGER.Font1.MeasureString(text).X;
                } catch {
                    blinkpos.X = position.X;
                }
                blinkpos.Y = position.Y;

                blinkTimer += elapsed;
                // Toggles the caret every 0.7 seconds of accumulated elapsed time. Without focus
                // the caret is forced off.
                if (blinkTimer >= blinkDuration) {
                    blinkTimer = 0;
                    blink = !blink;
                }
            } else {
                blink = false;
            }
        }

        public override void Draw(SpriteBatch batch) {
            if (visible) {
                // Three 3-by-16 slices of the same art: fixed caps at each end and a middle
                // stretched to len + 10.
                batch.Draw(SCREEN_MANAGER.MenuArt[2], left, textLeft, Color.White);
                batch.Draw(SCREEN_MANAGER.MenuArt[2], mid, textMid, Color.White);
                batch.Draw(SCREEN_MANAGER.MenuArt[2], right, textRight, Color.White);

                if (hasFocus) {
                    batch.DrawString(SCREEN_MANAGER.Font1, text, position, Color.Orange, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    // The caret texture is drawn only once the screen manager reports it is
                    // loaded.
                    if (blink && SCREEN_MANAGER.loaded) {
                        batch.Draw(SCREEN_MANAGER.white, blinkpos, blinkRect, Color.Orange);
                    }
                } else
                    batch.DrawString(SCREEN_MANAGER.Font1, text, position, Color.SandyBrown, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            }
        }

    }
}
