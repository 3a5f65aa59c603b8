/*
 * Draws one labelled stat entry as two stacked bar sprites, MenuArt[60] on top and MenuArt[61]
 * below, with the name centred over the top bar and the amount centred over the bottom bar. The
 * amount is drawn red when red is set. Setting position recomputes the bars and both text spots.
 * Setting name or amount recomputes only that text's spot. Items sort by ascending order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class DesignStatItem:IComparable
    {
        private string _name, _amount;
        private const int textVertOffset = -4;
        public bool red = false;
        public int order = 0;
        public int height = 0;
        public DesignStatItem()
        {
            amtColor = new Color(230, 245, 255, 255);
            nameColor = new Color(100, 143, 187, 255);
            redColor = new Color(165, 0, 0, 255);
            _position = Vector2.Zero;
            setBarPoses();
            // The vertical space one item takes is the two bar heights added together.
            height = SCREEN_MANAGER.MenuArt[60].Height + SCREEN_MANAGER.MenuArt[61].Height;
        }
        private Vector2 namePos, amtPos, _position, topPos, botPos;
        private Color nameColor, amtColor, redColor;
        public Vector2 position { get { return _position; } set { _position = value; setBarPoses(); setAmtpos(); setNamepos(); } }
        public string name { get { return _name; } set { _name = value; setNamepos(); } }
        public string amount { get { return _amount; } set { _amount = value; setAmtpos(); } }
        /// <summary>
        /// Each bar is right-aligned to position because its width is subtracted from X, so
        /// position acts as the top-right corner of the stack.
        /// </summary>
        void setBarPoses()
        {
            topPos = _position;
            topPos.X -= SCREEN_MANAGER.MenuArt[60].Width;
            botPos = _position;
            botPos.Y += SCREEN_MANAGER.MenuArt[60].Height;
            botPos.X -= SCREEN_MANAGER.MenuArt[61].Width;
        }
        void setNamepos()
        {
            namePos = _position;
            // If measuring the string throws, namePos keeps the unadjusted position.
            try
            {
                Vector2 TOSX = SCREEN_MANAGER.FFSmall.MeasureString(_name);
                // This centres the name inside the top bar. With position X 500, a bar 200 wide
                // and text 60 wide, X becomes 500 - 100 - 30 = 370, then it is truncated to a
                // whole pixel.
                namePos.X -= SCREEN_MANAGER.MenuArt[60].Width / 2;
                namePos.X -= TOSX.X / 2;
                namePos.X = (int)(namePos.X);
                namePos.Y += textVertOffset;
            }
            catch { }
        }
        void setAmtpos()
        {
            amtPos = _position;
            try
            {
                Vector2 TOSX = SCREEN_MANAGER.FFSmall.MeasureString(_amount);
                amtPos.X -= SCREEN_MANAGER.MenuArt[61].Width / 2;
                amtPos.X -= TOSX.X / 2;
                amtPos.X = (int)(amtPos.X);
                // The amount goes one top-bar height down, onto the bottom bar, and is lifted by
                // the same 4-pixel offset as the name.
                amtPos.Y += SCREEN_MANAGER.MenuArt[60].Height + textVertOffset;
            }
            catch { }
        }


        public int CompareTo(object obj)
        {
            // A null counts as smaller, so nulls sort ahead of items.
            if(obj == null)
                return 1;
            DesignStatItem other = obj as DesignStatItem;
            return order.CompareTo(other.order);
        }

        public void draw(SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.MenuArt[60], topPos, Color.White);
            batch.Draw(SCREEN_MANAGER.MenuArt[61], botPos, Color.White);
            batch.DrawString(SCREEN_MANAGER.FFSmall, _name, namePos, nameColor);
            if (red) batch.DrawString(SCREEN_MANAGER.FFSmall, _amount, amtPos, redColor);
            else batch.DrawString(SCREEN_MANAGER.FFSmall, _amount, amtPos, amtColor);
        }
    }
}
