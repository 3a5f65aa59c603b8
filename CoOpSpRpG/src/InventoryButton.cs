/*
 * A text button drawn in a three-part ScaleBox. Its label is centred horizontally and placed 6
 * pixels below the top. One constructor sizes the box to the label's LCDFont width. The other
 * fixes the width and sets fix, so later text changes keep that width. Changing text or position
 * recomputes region from the box, then recomputes the label position.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class InventoryButton : Clickable
    {

        private String _text;
        private Vector2 _position;
        private Vector2 textPos;
        private ScaleBox box;

        private Color color;

        private bool fix;

        public InventoryButton(String whatSay, Vector2 where, byte whatDo)
        {
            color = new Color(206, 253, 255, 255);
            _text = whatSay;
            _position = where;
            action = whatDo;

            box = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[9], SCREEN_MANAGER.ScaleBoxes[10],
                SCREEN_MANAGER.ScaleBoxes[11]);

            try
            {
                // If measuring throws, the box keeps its default width.
                box.width = (int)SCREEN_MANAGER.LCDFont.MeasureString(_text).X;
            }
            catch { }
            box.position = _position;
            region = box.region;
            setTextPosition();
        }

        public InventoryButton(String whatSay, Vector2 where, byte whatDo, int width)
        {
            color = new Color(206,253,255,255);
            _text = whatSay;
            _position = where;
            action = whatDo;

            box = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[9], SCREEN_MANAGER.ScaleBoxes[10],
                SCREEN_MANAGER.ScaleBoxes[11]);
            box.width = width;
            fix = true;
            box.position = _position;
            region = box.region;
            setTextPosition();

           
        }

        /// <summary>
        /// The label's offset is half the region width minus half the text width: a 120-wide region
        /// with 80-wide text puts the label 20 pixels right of _position. If measuring throws, the
        /// label starts at the left edge.
        /// </summary>
        private void setTextPosition()
        {
            try
            {
                Vector2 textdim = SCREEN_MANAGER.LCDFont.MeasureString(_text);
                int scaleCenter = region.Width / 2;
                scaleCenter -= (int)textdim.X / 2;
                textPos = new Vector2(_position.X + scaleCenter, _position.Y + 6);
            }
            catch
            {
                textPos = new Vector2(_position.X, _position.Y + 6);
            }
        }

        /// <summary>
        /// A button without a fixed width resizes to the new text and refreshes region, so
        /// hit-tests match the new size. A fixed-width button only re-centres its label.
        /// </summary>
        public String text { 
            get
            {
                return _text;
            } 
            set 
            {
                _text = value;
                if (!fix)
                {
                    try
                    {
                        box.width = (int)SCREEN_MANAGER.LCDFont.MeasureString(_text).X;
                    }
                    catch { }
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
                box.position = _position;
                region = box.region;
                setTextPosition();
            }
        }

        /// <summary>
        /// Glow tints only the box blue. The label keeps its colour.
        /// </summary>
        public override void Draw(SpriteBatch batch)
        {
            if (visible)
            {
                if (glow)
                {
                    box.draw(batch, Color.Blue);
                }
                else
                {
                    box.draw(batch, Color.White);
                }
                batch.DrawString(SCREEN_MANAGER.LCDFont, _text, textPos,color);

            }

        }





    }
}
