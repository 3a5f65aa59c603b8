/*
 * A ModSelectorRow that draws a header graphic with a text label centred on it. The row is placed
 * 22 pixels above the given position, and its height is the art height minus 44.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class HeaderRow: ModSelectorRow
    {
        public String text;

        private Vector2 offset;
        private Vector2 origin;
        private Color color;

        public HeaderRow(Vector2 pos, String t): base()
        {
            color = CONFIG.textBrightColor;
            position = pos;
            position.Y -= 22;
            height = SCREEN_MANAGER.MenuArt[17].Height - 44;
            text = t;
            offset = new Vector2(SCREEN_MANAGER.MenuArt[17].Width / 2, SCREEN_MANAGER.MenuArt[17].Height / 2);
            // The origin is half the measured text size, truncated to whole pixels, with X shifted
            // 4 more pixels. If measuring throws, the origin stays zero and the text starts at the
            // art's centre.
            try
            {
                origin = SCREEN_MANAGER.FF16.MeasureString(text) / 2;
                origin.X = (int)origin.X + 4;
                origin.Y = (int)origin.Y;
            }
            catch { }
        }


        public override void draw(SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.MenuArt[17], position, Color.White);
            batch.DrawString(SCREEN_MANAGER.FF14, text, position + offset - origin, color);
        }
    }
}
