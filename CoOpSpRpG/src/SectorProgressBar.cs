using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// The sector progress bar of the exterior widgets: the rank bar's eased fill and milestone
    /// markers, showing progress through the current sector.
    /// </summary>
    public class SectorProgressBar : GloryProgressBar
    {
        public SectorProgressBar(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, SpriteFont font, int max, Color color, ClickThresh clickTreshAction)
            : base(name, textureBase, posX, posY, offsetX, offsetY, width, height, font, max, color, clickTreshAction)
        {
        }
    }
}
