/*
 * Draws a crystal monster's genome as a colored grid inside a tooltip. The constructor fixes the
 * element's height from a 140 pixel canvas plus a 2 pixel bottom edge. draw stretches a one pixel
 * art strip over the canvas and adds the bottom edge. It then walks the genome's tile arrays,
 * coloring each cell by whether its gene is built and by its crystal type. setTarget can swap the
 * monster with no layout change, since nothing is measured from it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Uses the base tooltip background art and populates the middle with crystal cells
    /// Doesn't not have to worry about other inventory items like ItemStatElement
    /// Just needs the target crystal monster so it can grab and read the complex genome stored on it
    /// </summary>
    public class TipCrystalElement : TipElement
    {
        CrystalMonster monster;
        Vector2 midOffset;
        Vector2 botOffset;
        Rectangle midSource;
        Rectangle sourceBot;
        int canvasHeight = 140;
        Rectangle sourceCenter;

        public TipCrystalElement(CrystalMonster target)
        {
            monster = target;

            order = 0;

            source = Rectangle.Empty;
            // sourceCenter is one pixel tall and is stretched vertically to fill the canvas.
            sourceCenter = new Rectangle(0, 64, 272, 1);
            sourceBot = new Rectangle(0, 243, 272, 2);
            botOffset = new Vector2(0, canvasHeight);
            // The element height is 142, the canvas plus the bottom edge; source width stays 0
            // from Rectangle.Empty.
            source.Height = canvasHeight + sourceBot.Height;

        }

        public void setTarget(CrystalMonster target)
        {
            monster = target;
        }

        /// <summary>
        /// Maps each listed crystal type to a fixed fill color. Any other type falls back to gray,
        /// the same gray used for unbuilt cells.
        /// </summary>
        Color pickColor(CrystalType t)
        {
            switch (t)
            {
                case CrystalType.battery:
                    {
                        return new Color(127,106,0);
                    }
                case CrystalType.iron_bulk:
                    {
                        return Color.LightBlue;
                    }
                case CrystalType.collector:
                    {
                        return Color.Green;
                    }
                case CrystalType.growth:
                    {
                        return Color.Yellow;
                    }
                case CrystalType.flower:
                    {
                        return Color.PaleVioletRed;
                    }
                case CrystalType.lense:
                    {
                        return Color.Aquamarine;
                    }
                case CrystalType.iron_facet:
                    {
                        return Color.Blue;
                    }
                case CrystalType.root:
                    {
                        return new Color(84, 47, 0);
                    }
                case CrystalType.resonator:
                    {
                        return Color.Violet;
                    }
                case CrystalType.branch:
                    {
                        return Color.Pink;
                    }
                default:
                    {
                        return Color.Gray;
                    }
            }
        }

        public override void draw(Vector2 position, SpriteBatch batch)
        {
            // The background is scaled by uiScale through the destination rectangle, since this
            // Draw overload takes no scale argument.
            batch.Draw(SCREEN_MANAGER.MenuArt[294], new Rectangle((int)position.X, (int)position.Y,(int)((float)sourceCenter.Width * CONFIG.uiScale),(int)((float)canvasHeight * CONFIG.uiScale)), sourceCenter, Color.White);
            batch.Draw(SCREEN_MANAGER.MenuArt[294], (position + botOffset * CONFIG.uiScale), sourceBot, Color.White, 0, new Vector2(0f, 0f), CONFIG.uiScale, SpriteEffects.None, 0);
            // A missing monster or genome leaves only the empty background.
            if (monster != null && monster.genome != null)
            {
                // The grid's left edge sits 64 scaled pixels left of the strip's center. Cells are
                // 14 scaled pixels wide on a 16 pixel pitch.
                Rectangle tile = new Rectangle((int)(position.X + (float)(sourceCenter.Width/2) * CONFIG.uiScale - 64f * CONFIG.uiScale), 0, (int)(14f * CONFIG.uiScale), (int)(14f * CONFIG.uiScale));
                // The outer index walks columns, because X advances after each inner loop, and the
                // inner index walks rows, so tiles[i][j] is column i, row j.
                for (int i = 0; i < monster.genome.tiles.Length; i++)
                {
                    // Each column restarts just below the height of MenuArt[44] plus 2 pixels,
                    // scaled.
                    tile.Y = (int)(position.Y + ((float)SCREEN_MANAGER.MenuArt[44].Height + 2) * CONFIG.uiScale);
                    for (int j = 0; j < monster.genome.tiles[i].Length; j++)
                    {
                             
                        CrystalGene gene = monster.genome.tiles[i][j];

                        if (gene != null)
                        {
                            if (!gene.active)
                            {
                                if (gene.cost == 0)
                                {
                                    batch.Draw(SCREEN_MANAGER.white, tile, Color.Gray);
                                }
                                else
                                {
                                    // Unbuilt genes shade from gray 50 to 200 by build progress.
                                    // Built 3 of cost 6 gives r 0.5 and b 75, so the color is
                                    // (125, 125, 125). A zero cost skips the division and draws
                                    // plain gray.
                                    float r = (float)gene.built / (float)gene.cost;
                                    r = MathHelper.Clamp(r, 0f, 1f);
                                    int b = (int)(150f * r);
                                    Color clr = new Color(50 + b, 50 + b, 50 + b);
                                    batch.Draw(SCREEN_MANAGER.white, tile, clr);
                                }
                            }
                            else
                            {
                                if (gene.crystalType == CrystalType.branch)
                                {
                                    // A gene typed branch must be a CrystalBranch, or this cast
                                    // throws.
                                    CrystalBranch cast = (CrystalBranch)gene;
                                    // Branch contents are drawn as unscaled 2 pixel cells starting
                                    // at the parent tile's top left corner. Again the outer index
                                    // is the column and the inner index the row.
                                    Rectangle miniTile = new Rectangle(tile.X, 0, 2, 2);
                                    for (int k = 0; k < cast.tiles.Length; k++)
                                    {
                                        miniTile.Y = tile.Y;
                                        for (int l = 0; l < cast.tiles[k].Length; l++)
                                        {
                                            if (cast.tiles[k][l] != null)
                                            {
                                                CrystalGene miniGene = cast.tiles[k][l];
                                                if (!miniGene.active)
                                                {
                                                    batch.Draw(SCREEN_MANAGER.white, miniTile, Color.Gray);
                                                }
                                                else
                                                {
                                                    batch.Draw(SCREEN_MANAGER.white, miniTile, pickColor(miniGene.crystalType));
                                                }
                                            }
                                            // The row advances even for null sub-genes, so gaps
                                            // keep their position.
                                            miniTile.Y += 2;
                                        }
                                        miniTile.X += 2;
                                    }
                                }
                                else
                                {
                                    batch.Draw(SCREEN_MANAGER.white, tile, pickColor(gene.crystalType));
                                }

                            }
                        }
                        // Null genes still advance the row, leaving a blank cell.
                        tile.Y += (int)(16f * CONFIG.uiScale);
                    }
                    tile.X += (int)(16f * CONFIG.uiScale);
                }
            }
        }
    }
}
