/*
 * Map marker node that draws a fixed 16x16 tile from TileArt[0] stretched over its region, with
 * its position taken from the region's top-left corner.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Concurrent;

namespace CoOpSpRpG
{
    public class TrackIndicator : MetaNode
    {
        private static Rectangle source = new Rectangle(0, 32, 16, 16);
        private Color botDraw;

        public TrackIndicator(Rectangle reg, int dex)
        {
            position = new Vector2(reg.X, reg.Y);
            region = reg;
            botDraw = Color.White;
            botDraw.A = (byte)255;
            index = dex;
            type = MetaNodeType.TrackIndicator;
        }

        public override void draw(SpriteBatch batch)
        {
            // Scales the tile to fill the whole region rather than drawing it at native size.
            batch.Draw(SCREEN_MANAGER.TileArt[0], region, source, botDraw);
        }
    }
}
